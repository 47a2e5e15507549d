/*
 * Contract that starts and stops a video stream, with IsStreaming as read-only state.
 */
namespace NaviModel.Photogrammetry.VideoStreamer
{
    interface IVideoStreamer
    {
        bool IsStreaming { get; }
        void StartVideoStream();
        void StopVideoStream();
    }
}
