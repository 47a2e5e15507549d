/*
 * Runs one GStreamer pipeline built from a launch description and keeps a background thread
 * draining its bus. Start initialises GStreamer, builds a DynamicPipeline from pipelineArgs
 * through GStreamerManager and sets it playing. Only then does it start the bus thread, which
 * keeps the latest filtered message in pipeline_data.busMessage for callers to poll. Dispose and
 * Restart tear the pipeline down and cancel that thread. SetPipelineArgs only takes effect at the
 * next Start.
 */
using System.Threading;
using Alvetro.Gstreamer.Native;
using EGstreamer;
using Gst;
using Element = Gst.Element;

namespace Alvetro.Gstreamer
{
    public class GStreamerInstance : AGStreamer
    {
        // The entire loop is handled by the given thread
        internal Thread busStreamLoopThread;

        internal CancellationTokenSource source;

        // The gstreamer pipeline
        public Pipeline pipeline;

        // Pipeline data
        public APipelineData pipeline_data;

        internal Bus bus;

        /// <summary>
        /// Fallback description used when no arguments are given: a 1280x720 snow test pattern
        /// shown in a window.
        /// </summary>
        internal string pipelineArgs = "videotestsrc pattern=snow ! video/x-raw,width=1280,height=720 ! autovideosink sync=false";
        // Constructors
        public GStreamerInstance()
        { }

        public GStreamerInstance(string pipelineArgs)
        {
            this.pipelineArgs = pipelineArgs;
        }

        /// <summary>
        /// pipeline_data must be a DynamicPipeline, since its description is read through an
        /// as-cast; the base Start later replaces pipeline_data with a fresh object built from that
        /// description.
        /// </summary>
        public GStreamerInstance(APipelineData pipeline_data)
        {
            this.pipeline_data = pipeline_data;
            this.pipeline = pipeline_data.pipeline;

            DynamicPipeline dynamicPipeline;
            dynamicPipeline = pipeline_data as DynamicPipeline;
            this.pipelineArgs = dynamicPipeline.GetPipelineString();
        }

        public override void Start()
        {
            string[] args = { "-e" };
            Configuration.Initialize();
            Application.Init(ref args);

            pipeline_data = GStreamerManager.CreateDynamicPipeline(pipelineArgs);

            pipeline_data.Init();

            pipeline = pipeline_data.pipeline;

            bus = pipeline.Bus;

            // If the state change fails, no bus thread is started.
            if (pipeline.SetState(State.Playing) == StateChangeReturn.Failure) { return; }

            // Any previous bus thread is stopped first, so only one thread writes busMessage.
            if (busStreamLoopThread != null && busStreamLoopThread.IsAlive)
            {
                KillThread();
            }
            source = new CancellationTokenSource();
            busStreamLoopThread = new Thread(BusLoop);
            busStreamLoopThread.IsBackground = true;
            busStreamLoopThread.Start();
        }
        public override void Restart()
        {
            Dispose();
            pipeline = null;
            pipeline_data = null;
            Start();
        }
        public override void SetPipelineArgs(string args)
        {
            this.pipelineArgs = args;
        }
        public override Pipeline GetPipeline()
        {
            return pipeline;
        }
        public string GetRunningPipelingString()
        {
            DynamicPipeline dynamicPipeline;
            dynamicPipeline = pipeline_data as DynamicPipeline;
            return dynamicPipeline.GetPipelineString();
        }
        public override void Dispose()
        {
            pipeline?.SetState(State.Null);
            pipeline?.Dispose();
            pipeline_data?.busMessage?.Dispose();
            pipeline_data?.pipeline?.Dispose();
            KillThread();
        }

        internal void KillThread()
        {
            if (busStreamLoopThread == null)
            {
                return;
            }

            // Cancelling lets the loop exit at its next check; Abort covers a thread still blocked
            // in the timed pop.
            source.Cancel();
            if (busStreamLoopThread.IsAlive)
            {
                busStreamLoopThread.Abort();
            }
        }

        internal void BusLoop()
        {
            while (true)
            {
                if (source.IsCancellationRequested || pipeline == null)
                {
                    break;
                }
                // Waits up to one second (the timeout is in nanoseconds) and overwrites busMessage
                // on each pass, with null when nothing arrives in time.
                pipeline_data.busMessage = bus?.TimedPopFiltered(1000000000,
                        MessageType.Error | MessageType.Eos | MessageType.StateChanged | MessageType.AsyncDone | MessageType.StreamStart);
            }
        }
    }
}
