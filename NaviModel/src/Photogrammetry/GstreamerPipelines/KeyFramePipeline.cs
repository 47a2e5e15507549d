/*
 * Decodes JPEG frames to raw video and fans them out over named inter-video channels that other
 * pipelines read. The constructor builds and starts one of two layouts. The Bradanex layout feeds
 * a keyframe channel and a record channel, and the Replay layout adds a third channel named by the
 * bare serial number. Frames come in as Bitmaps, which are encoded to JPEG in memory, or as ready
 * JPEG byte arrays, and both kinds go to the same app source.
 */
using EGstreamer;
using EGstreamer.Pipelines;
using Gst.App;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace NaviModel.Photogrammetry.GstreamerPipelines
{
    internal class KeyFramePipeline
    {
        private AppPipeline pipeline;

        public KeyFramePipeline(string serialNumber, KeyFramePipelineType keyFramePipelineType)
        {
            switch (keyFramePipelineType)
            {
                case KeyFramePipelineType.Replay:
                    InitializeReplay(serialNumber);
                    break;
                case KeyFramePipelineType.Bradanex:
                    InitializeBradanex(serialNumber);
                    break;
            }
        }

        /// <summary>
        /// The codec is looked up again on every call, before the bitmap is encoded.
        /// </summary>
        public void PushBitmap(Bitmap bitmap)
        {
            ImageCodecInfo myImageCodecInfo = GetEncoderInfo(ImageFormat.Jpeg);

            using (MemoryStream stream = new MemoryStream())
            {
                // The bitmap is encoded into a memory stream and taken out with ToArray, so the
                // array that is pushed does not depend on the stream disposed below.
                bitmap.Save(stream, myImageCodecInfo, null);
                byte[] jpegByteArray = stream.ToArray();

                pipeline.PushBuffer(jpegByteArray);
            }
        }

        /// <summary>
        /// Uses the by-reference PushBuffer overload with no re-encoding, so the bytes must already
        /// be JPEG that matches the caps.
        /// </summary>
        public void PushByteArray(ref byte[] jpegByteArray)
        {
            pipeline.PushBuffer(ref jpegByteArray);
        }

        /// <summary>
        /// A plain method: the class does not implement IDisposable, so a using block cannot call
        /// it.
        /// </summary>
        public void Dispose()
        {
            pipeline.Dispose();
        }

        private void InitializeBradanex(string serialNumber)
        {
            AppSrc appSrc = GStreamerManager.CreateAppSrc("app" + serialNumber);
            // The caps fix incoming frames as 2816 by 2816 JPEG; unlike the API video pipeline,
            // this source is not marked live.
            appSrc.Caps = Gst.Caps.FromString("image/jpeg, width=2816, height=2816");
            appSrc.Format = Gst.Format.Time;
            // Up to two buffers are queued and the oldest is dropped when full, so pushes do not
            // block on a slow downstream.
            appSrc["max-buffers"] = 2;
            appSrc["leaky-type"] = 2;

            Gst.Element jpegdec = GStreamerManager.CreateElement("jpegdec");
            // The tee copies each decoded frame to every branch, and each branch's queue gives it
            // its own thread, so one slow reader does not stall the others.
            Gst.Element teeElement = GStreamerManager.CreateElement("tee");

            // Add the keyframe buffer path
            Gst.Element queueKeyframe = GStreamerManager.CreateElement("queue");
            Gst.Element  keyframeVideoSink = GStreamerManager.CreateElement("intervideosink");
            // With sync false, frames are handed on as soon as they arrive and do not wait on
            // their timestamps.
            keyframeVideoSink["sync"] = false;
            // Channel names are the serial number plus a suffix, so serial ABC gives "ABCKeyframe"
            // and "ABC_record"; readers must use exactly the same strings.
            keyframeVideoSink["channel"] = serialNumber + "Keyframe";

            // Add the recording buffer path
            Gst.Element queueRecord = GStreamerManager.CreateElement("queue");
            Gst.Element recordPipelineVideoSink = GStreamerManager.CreateElement("intervideosink");
            recordPipelineVideoSink["sync"] = false;
            recordPipelineVideoSink["channel"] = serialNumber + "_record";

            // Create the Pipeline and add the elements
            Gst.Pipeline new_pipe = GStreamerManager.CreatePipeline();
            new_pipe.Add(appSrc, jpegdec, teeElement, queueKeyframe, keyframeVideoSink, queueRecord, recordPipelineVideoSink); 

            appSrc.Link(jpegdec);
            jpegdec.Link(teeElement);

            teeElement.Link(queueKeyframe);
            queueKeyframe.Link(keyframeVideoSink);

            teeElement.Link(queueRecord);
            queueRecord.Link(recordPipelineVideoSink);

            pipeline = GStreamerManager.CreateAppPipeline(new_pipe, appSrc);
            pipeline.Start();
        }

        private void InitializeReplay(string serialNumber)
        {
            AppSrc appSrc = GStreamerManager.CreateAppSrc("app" + serialNumber);
            appSrc.Caps = Gst.Caps.FromString("image/jpeg, width=2816, height=2816");
            appSrc.Format = Gst.Format.Time;
            appSrc["max-buffers"] = 2;
            appSrc["leaky-type"] = 2;

            Gst.Element jpegdec = GStreamerManager.CreateElement("jpegdec");
            Gst.Element teeElement = GStreamerManager.CreateElement("tee");

            // Add the keyframe buffer path
            Gst.Element queueKeyframe = GStreamerManager.CreateElement("queue");
            Gst.Element keyframeVideoSink = GStreamerManager.CreateElement("intervideosink");
            keyframeVideoSink["sync"] = false;
            keyframeVideoSink["channel"] = serialNumber + "Keyframe";

            // Add the record buffer path
            Gst.Element queueRecord = GStreamerManager.CreateElement("queue");
            Gst.Element recordPipelineVideoSink = GStreamerManager.CreateElement("intervideosink");
            recordPipelineVideoSink["sync"] = false;
            recordPipelineVideoSink["channel"] = serialNumber + "_record";

            // Add the projection buffer path
            Gst.Element queueProjection = GStreamerManager.CreateElement("queue");
            Gst.Element projectionPipelineVideoSink = GStreamerManager.CreateElement("intervideosink");
            projectionPipelineVideoSink["sync"] = false;
            // Appending an empty string leaves the bare serial number, which is the channel the
            // camera's display pipeline reads with intervideosrc.
            projectionPipelineVideoSink["channel"] = serialNumber + "";

            // Create the Pipeline and add the elements
            Gst.Pipeline new_pipe = GStreamerManager.CreatePipeline();
            // The Replay layout has three tee branches where the Bradanex layout has two.
            new_pipe.Add(appSrc, jpegdec, teeElement, 
                queueKeyframe, keyframeVideoSink,
                queueRecord, recordPipelineVideoSink,
                queueProjection, projectionPipelineVideoSink);

            appSrc.Link(jpegdec);
            jpegdec.Link(teeElement);

            teeElement.Link(queueKeyframe);
            queueKeyframe.Link(keyframeVideoSink);

            teeElement.Link(queueRecord);
            queueRecord.Link(recordPipelineVideoSink);

            teeElement.Link(queueProjection);
            queueProjection.Link(projectionPipelineVideoSink);

            pipeline = GStreamerManager.CreateAppPipeline(new_pipe, appSrc);
            pipeline.Start();
        }

        /// <summary>
        /// Scans the list of installed GDI+ decoders for the first one whose format GUID matches,
        /// and returns null if none does.
        /// </summary>
        private ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders())
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }
            return null;
        }

        /// <summary>
        /// Selects which channel layout the constructor builds.
        /// </summary>
        public enum KeyFramePipelineType
        {
            Replay,
            Bradanex
        }
    }
}
