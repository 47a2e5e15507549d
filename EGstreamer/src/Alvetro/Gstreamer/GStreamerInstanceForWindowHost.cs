/*
 * Variant of GStreamerInstance that renders into an existing native window. Unlike the base Start,
 * it uses the APipelineData given to the constructor rather than rebuilding one from pipelineArgs.
 * It also hooks a synchronous bus handler before going to Playing, so the sink's
 * prepare-window-handle request is answered with the stored handle.
 */
using System;
using System.Threading;
using Alvetro.Gstreamer.Native;
using Gst;
using Gst.Video;
using Element = Gst.Element;

namespace Alvetro.Gstreamer
{
    public class GStreamerInstanceForWindowHost : GStreamerInstance
    {
        // Use VideoOverlayAdapter to place video on window handler
        private IntPtr windowHandle;

        public GStreamerInstanceForWindowHost(IntPtr WindowHandle, APipelineData pipeline_data) : base(pipeline_data)
        {
            this.windowHandle = WindowHandle;
        }

        public IntPtr GetWindowHandler()
        {
            return windowHandle;
        }

        public override void Start()
        {
            string[] args = { "-e" };
            Configuration.Initialize();
            Gst.Application.Init(ref args);

            pipeline_data.Init();

            pipeline = pipeline_data.pipeline;

            // For video sink not to open a window
            bus = pipeline.Bus;
            bus.EnableSyncMessageEmission();
            // Sync messages are delivered on the thread that posts them, so the handler must be
            // attached before the state change that makes the sink ask for a window.
            bus.SyncMessage += new SyncMessageHandler(BusSyncMessage);


            if (pipeline.SetState(State.Playing) == StateChangeReturn.Failure) { return; }

            if (busStreamLoopThread != null && busStreamLoopThread.IsAlive)
            {
                KillThread();
            }
            source = new CancellationTokenSource();
            busStreamLoopThread = new Thread(BusLoop);
            busStreamLoopThread.IsBackground = true;
            busStreamLoopThread.Start();
        }

        private void BusSyncMessage(object o, SyncMessageArgs args)
        {
            if ((Gst.Video.Global.IsVideoOverlayPrepareWindowHandleMessage(args.Message)) && (args.Message.Src != null))
            {
                // Sinks without force-aspect-ratio throw PropertyNotFoundException, which is
                // ignored so the handle is still assigned.
                try { ((Element)args.Message.Src)["force-aspect-ratio"] = true; }
                catch (PropertyNotFoundException) { }

                // Exceptions while binding the handle are caught and ignored.
                try
                {
                    var adapter = new VideoOverlayAdapter(args.Message.Src.Handle);
                    adapter.WindowHandle = windowHandle;
                    adapter.HandleEvents(true);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
