/*
 * Stands in for a video streamer during replay: it always reports that it is streaming, and its
 * start and stop calls do nothing.
 */
using NaviModel.Photogrammetry.VideoStreamer;

namespace NaviModel.Photogrammetry.Replay_Flow
{
    class ReplayVideoStreamer : IVideoStreamer
    {
        public ReplayVideoStreamer() { }

        public bool IsStreaming => true;

        public void StartVideoStream()
        {
        }

        public void StopVideoStream()
        {
        }
    }
}
