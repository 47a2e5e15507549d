/*
 * Records the audio and video published on one inter channel into an AVI file through a
 * GStreamerInstance. Each StartRecording tears down the previous pipeline and starts a new one,
 * with a description built from the current channel name.
 */
namespace Alvetro.Gstreamer
{
    public class GStreamerRecord
    {
        private string channelName;
        private GStreamerInstance GsInstance;
        public GStreamerRecord(string channelName)
        {
            this.channelName = channelName;
            GsInstance = new GStreamerInstance();
        }

        /// <summary>
        /// Only affects recordings started after this call, because the description is built in
        /// StartRecording.
        /// </summary>
        public void UpdateChannelName(string channelName)
        {
            this.channelName = channelName;
        }

        public void StartRecording(string fullPath)
        {
            GsInstance?.Dispose();
            GsInstance?.SetPipelineArgs(GetPipeLineArgs(fullPath + ".avi"));
            GsInstance?.Start();
        }

        public void StopRecording()
        {
            GsInstance?.KillThread();
            GsInstance?.SetPipelineArgs("");
            GsInstance?.Dispose();
        }

        private string GetPipeLineArgs(string fullPath)
        {
            // One launch line with two branches: audio encoded to AAC feeds a muxer named m, and
            // the video branch ends with m., linking its H.264 output into that same muxer.
            return "interaudiosrc " +
                "channel=\"" + channelName + "\" " +
                "! audioconvert " +
                "! voaacenc " +
                "! avimux name=m " +
                "! queue " +
                "! filesink " +
                "location=\"" + fullPath + "\" " +
                "sync=false " +

                "intervideosrc " +
                "channel=\"" + channelName + "\" " +
                "timeout=-1 ! " +
                "video/x-raw ! " +
                "videoconvert ! " +
                "x264enc " +
                "! m. ";
        }

        public void Kill()
        {
            StopRecording();
            GsInstance.Dispose();
        }
    }
}
