/*
 * Base holder for a pipeline, its latest bus message, and an initializer that builds the pipeline.
 */
using Gst;

namespace Alvetro.Gstreamer
{
    public abstract class APipelineData
    {
        public Pipeline pipeline;
        public Message busMessage;

        public abstract void Init();
    }
}
