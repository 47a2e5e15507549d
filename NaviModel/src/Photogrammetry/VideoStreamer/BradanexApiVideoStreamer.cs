/*
 * Forwards video packets from a camera API instance into a video pipeline. StartVideoStream
 * registers the packet callback. The pipeline is built on the first packet using the instance's
 * serial number, and every packet is pushed into it. StopVideoStream removes the callback, stops
 * and drops the pipeline and clears the flag, so a later start builds a new pipeline.
 */
using LanroTor;
using JalriNor.Api;
using NaviModel.Photogrammetry.GstreamerPipelines;

namespace NaviModel.Photogrammetry.VideoStreamer
{
    class BradanexApiVideoStreamer : IVideoStreamer
    {
        public bool IsStreaming { get; private set; }
        private readonly IBradanexApiInstance bradanexApiInstance;

        private BradanexApiVideoPipeline videoPipeline;
        private bool isVideoPipelineSet;

        public BradanexApiVideoStreamer(IBradanexApiInstance bradanexApiInstance)
        {
            this.bradanexApiInstance = bradanexApiInstance;
        }

        public void StartVideoStream()
        {
            bradanexApiInstance.SetCallback<VideoPacket>(
                BradanexCallbackTypes.VideoPacketCallback,
                InternalVideoStreamCallback);
            IsStreaming = true;
        }

        public void StopVideoStream()
        {
            bradanexApiInstance?.RemoveCallback<VideoPacket>(
                BradanexCallbackTypes.VideoPacketCallback,
                InternalVideoStreamCallback);
            IsStreaming = false;
            videoPipeline?.Stop();
            videoPipeline = null;
            isVideoPipelineSet = false;
        }

        private void InternalVideoStreamCallback(VideoPacket videoPacket)
        {
            if (!isVideoPipelineSet)
            {
                // The flag is set before the pipeline is built, so later packets push into this
                // pipeline instead of building another.
                isVideoPipelineSet = true;
                videoPipeline = new BradanexApiVideoPipeline(bradanexApiInstance.serialNumber);
            }
            videoPipeline?.PushBuffer(videoPacket);
        }
    }
}
