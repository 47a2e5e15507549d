/*
 * Feeds H.264 packets from the camera API into a live GStreamer pipeline whose tee splits the
 * stream in two. One branch packs it as RTP and sends it by UDP to the local host on port 5009.
 * The other branch parses and decodes it to raw video on an inter-video channel named by the
 * serial number. The constructor builds and starts the pipeline, PushBuffer ignores packets that
 * have no data, and Stop turns every later push into a no-op.
 */
using EGstreamer;
using EGstreamer.Pipelines;
using Gst.App;
using JalriNor.Api;

namespace NaviModel.Photogrammetry.GstreamerPipelines
{
    internal class BradanexApiVideoPipeline
    {
        private AppPipeline pipeline;

        public BradanexApiVideoPipeline(string serialNumber)
        {
            Initialize(serialNumber);
        }

        public void PushBuffer(VideoPacket videoPacket)
        {
            if (videoPacket.data == null)
            {
                return;
            }
            pipeline?.PushBuffer(videoPacket.data);
        }

        public void Stop()
        {
            pipeline?.Stop();
            pipeline?.Dispose();
            pipeline = null;
        }

        private void Initialize(string serialNumber)
        {
            AppSrc appSrc = GStreamerManager.CreateAppSrc(serialNumber);
            appSrc.Caps = Gst.Caps.FromString("video/x-h264, stream-format=(string)byte-stream, alignment=(string)au");
            appSrc.Format = Gst.Format.Time;
            appSrc.IsLive = true;
            // The source holds at most two buffers, and leaky-type 2 drops the oldest when it is
            // full, so a slow consumer loses old frames and does not block the API callback.
            appSrc["max-buffers"] = 2;
            appSrc["leaky-type"] = 2;

            Gst.Element tee = GStreamerManager.CreateElement("tee");
            Gst.Element queueForUdp = GStreamerManager.CreateElement("queue");
            // Each branch has a leaky queue, so a stalled UDP or decode branch drops its own
            // oldest buffers and does not hold up the tee.
            queueForUdp["leaky"] = 2;
            Gst.Element payloader = GStreamerManager.CreateElement("rtph264pay");
            Gst.Element udpSink = GStreamerManager.CreateElement("udpsink");
            udpSink["sync"] = false;
            udpSink["host"] = "127.0.0.1";
            // The record pipeline's udpsrc listens on this same port.
            udpSink["port"] = 5009;

            Gst.Element queue = GStreamerManager.CreateElement("queue", "q1");
            queue["leaky"] = 2;
            Gst.Element h264parse = GStreamerManager.CreateElement("h264parse");
            Gst.Element decoder = GStreamerManager.CreateElement("avdec_h264");
            Gst.Element intervideosink = GStreamerManager.CreateElement("intervideosink");
            // A null serial number falls back to an empty channel name.
            intervideosink["channel"] = serialNumber ?? "";
            intervideosink["sync"] = false;

            Gst.Pipeline pipe = GStreamerManager.CreatePipeline();
            pipe.Add(appSrc, tee, queueForUdp, payloader, udpSink, queue, h264parse, decoder, intervideosink);

            appSrc.Link(tee);
            tee.Link(queueForUdp);
            queueForUdp.Link(payloader);
            payloader.Link(udpSink);

            tee.Link(queue);
            queue.Link(h264parse);
            h264parse.Link(decoder);
            decoder.Link(intervideosink);

            // The wrapper pairs the pipeline with its app source so that PushBuffer can feed it.
            pipeline = GStreamerManager.CreateAppPipeline(pipe, appSrc);
            pipeline.Start();
        }
    }
}
