/*
 * Abstract contract for a GStreamer wrapper: start, restart, dispose, set the pipeline description
 * and expose the pipeline.
 */
namespace Alvetro.Gstreamer
{
    public abstract class AGStreamer
    {
        // Metoderne bliver forbeholdt GStreameren
        public abstract void Start();
        public abstract void Restart();
        public abstract void Dispose();
        public abstract void SetPipelineArgs(string args);

        public abstract Gst.Pipeline GetPipeline();
    }
}
