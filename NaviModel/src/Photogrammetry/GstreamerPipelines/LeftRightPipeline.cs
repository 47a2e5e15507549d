/*
 * Runs two independent JPEG decode pipelines, one for each stereo side, which publish raw frames
 * on the fixed inter-video channels "Left" and "Right". Initialize must run before any push,
 * because the push methods use the pipelines directly. It takes the frame size so the caps match
 * the incoming images, and it sets IsInitialized once both pipelines have started.
 */
using EGstreamer;
using EGstreamer.Pipelines;
using Gst.App;
using System;

namespace NaviModel.Photogrammetry.GstreamerPipelines
{
    internal class LeftRightPipeline : IDisposable
    {
        /// <summary>
        /// Set only after both pipelines have started; the camera checks it so that it can
        /// initialize on the first stereo still.
        /// </summary>
        public bool IsInitialized;

        private AppPipeline leftPipeline;
        private AppPipeline rightPipeline;

        public LeftRightPipeline()
        {
        }

        public void PushLeftByteArray(byte[] jpegByteArray)
        {
            leftPipeline.PushBuffer(jpegByteArray);
        }

        public void PushRightByteArray(byte[] jpegByteArray)
        {
            rightPipeline.PushBuffer(jpegByteArray);
        }

        public void Initialize(string serialNumber, int width, int height)
        {
            InitializeLeft(serialNumber, width, height);
            InitializeRight(serialNumber, width, height);
            IsInitialized = true;
        }

        private void InitializeLeft(string serialNumber, int width, int height)
        {
            AppSrc appSrc = GStreamerManager.CreateAppSrc("left-app" + serialNumber);
            // Width and height come from the caller, such as the first still's intrinsics, and
            // they stay fixed for the life of the pipeline.
            appSrc.Caps = Gst.Caps.FromString($"image/jpeg, width={width}, height={height}");
            appSrc.Format = Gst.Format.Time;
            // One buffered frame per side, with the oldest dropped when a new one arrives, so only
            // the latest still is kept.
            appSrc["max-buffers"] = 1;
            appSrc["leaky-type"] = 2;

            Gst.Element jpegdec = GStreamerManager.CreateElement("jpegdec");
            Gst.Element intervideosink = GStreamerManager.CreateElement("intervideosink");
            intervideosink["sync"] = false;
            // The channel name is fixed, while the app source name carries the serial number.
            intervideosink["channel"] = "Left";

            Gst.Pipeline new_pipe = GStreamerManager.CreatePipeline();
            new_pipe.Add(appSrc, jpegdec, intervideosink);

            appSrc.Link(jpegdec);
            jpegdec.Link(intervideosink);

            leftPipeline = GStreamerManager.CreateAppPipeline(new_pipe, appSrc);
            leftPipeline.Start();
        }

        private void InitializeRight(string serialNumber, int width, int height)
        {
            AppSrc appSrc = GStreamerManager.CreateAppSrc("right-app" + serialNumber);
            appSrc.Caps = Gst.Caps.FromString($"image/jpeg, width={width}, height={height}");
            appSrc.Format = Gst.Format.Time;
            appSrc["max-buffers"] = 1;
            appSrc["leaky-type"] = 2;

            Gst.Element jpegdec = GStreamerManager.CreateElement("jpegdec");
            Gst.Element intervideosink = GStreamerManager.CreateElement("intervideosink");
            intervideosink["sync"] = false;
            intervideosink["channel"] = "Right";

            Gst.Pipeline new_pipe = GStreamerManager.CreatePipeline();
            new_pipe.Add(appSrc, jpegdec, intervideosink);

            appSrc.Link(jpegdec);
            jpegdec.Link(intervideosink);

            rightPipeline = GStreamerManager.CreateAppPipeline(new_pipe, appSrc);
            rightPipeline.Start();
        }

        /// <summary>
        /// The null-conditional calls let Dispose run even if Initialize never did.
        /// </summary>
        public void Dispose()
        {
            leftPipeline?.Dispose();
            rightPipeline?.Dispose();
        }
    }
}
