/*
 * Builds a GStreamer pipeline when constructed that decodes JPEG frames pushed in as byte arrays
 * and sends the raw video to an intervideosink on the "Keyframe" channel.
 */
using EGstreamer;
using EGstreamer.Pipelines;
using Alvetro.Gstreamer.Native;
using Gst;
using Gst.App;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    class SimulatorPipeline
    {

        private AppPipeline pipeline;

        public SimulatorPipeline() {
            Initialize();
        }


        public void PushBuffer(byte[] data) {

            pipeline?.PushBuffer(data);

        }


        private void Initialize() {

            // GStreamer must be initialized before any element below is created.
            Configuration.Initialize();
            Application.Init();

            AppSrc appsrc = GStreamerManager.CreateAppSrc("app");
            appsrc.Caps = Caps.FromString("image/jpeg, width=1920, height=1080");
            appsrc.Format = Format.Time;
            // Holds at most two pending frames, and leaking downstream drops the oldest instead of
            // blocking PushBuffer.
            appsrc["max-buffers"] = 2;
            appsrc["leaky-type"] = 2; // downstream

            Element jpegdec = GStreamerManager.CreateElement("jpegdec");
            Element queue = GStreamerManager.CreateElement("queue");
            Element sink = GStreamerManager.CreateElement("intervideosink");
            // Frames pass on as soon as they arrive, ignoring timestamps.
            sink["sync"] = false;
            sink["channel"] = "Keyframe";

            Pipeline p = GStreamerManager.CreatePipeline();

            p.Add(appsrc, jpegdec, queue, sink);
            appsrc.Link(jpegdec);
            jpegdec.Link(queue);
            queue.Link(sink);

            pipeline = GStreamerManager.CreateAppPipeline(p, appsrc);
            pipeline.Start();

        }

        public void Dispose() {

            pipeline?.Dispose();

        }


    }
}
