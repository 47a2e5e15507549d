/*
 * Builds a pipeline from a launch description when Init is called. If the description fails to
 * parse, it substitutes a black test pattern that shows the error text. In both cases it then
 * applies the stored latency.
 */
using System;
using Gst;


namespace Alvetro.Gstreamer
{
    public class DynamicPipeline : APipelineData
    {
        private string pipeline_string;

        // Latency: -1 for default 0 for no Latency, above 0 for set Latency
        private UInt64 latency = UInt64.MaxValue;

        public DynamicPipeline(string pipeline_string, double latency= -1)
        {
            this.pipeline_string = pipeline_string;
            // A negative latency keeps UInt64.MaxValue, which is GStreamer's clock-time-none
            // value; a fractional one truncates, so 2.7 becomes 2.
            if (latency >= 0)
            {
                this.latency = (UInt64)latency;
            }
        }

        public void CreateErrorPipeline(string message)
        {
            string fontPath = "Roboto 25";
            string text = "An error occured. " + message;
            string textOverlay = "textoverlay font-desc=\"" + fontPath + "\" " + "text=\"" + text + "\" ypad=100 !";
            pipeline = (Pipeline)Gst.Parse.Launch("videotestsrc pattern=black ! " + textOverlay + "autovideosink sync=false");
        }

        public override void Init()
        {
            try
            {
                pipeline = (Pipeline)Gst.Parse.Launch(pipeline_string);
            }
            catch (Exception e)
            {
                // Quotes are stripped because the message is embedded inside the quoted text
                // property of textoverlay.
                CreateErrorPipeline(e.Message.Replace("\"", ""));
            }

            pipeline.Latency = latency;
        }
        public string GetPipelineString()
        {
            return pipeline_string;
        }
    }
}
