/*
 * Snapshot of one camera's settings, produced per camera for CamerasManager backups and matched on
 * restore by channelName.
 */
namespace NaviModel.VideoDisplay.InterfacesAbstractsStructs
{
    public struct CameraInstanceSettingsBackup
    {
        public string channelName;
        public string name;
        public bool visible;
        public string pipelineArgument;
        public bool useCostumePipelineArguments;
        public string url;
        public double latency;
        public bool mute;
        public bool record;
        public bool UseChannelForCustomPipe;

        public GstreamerProtocol GstProtocol { get; set; }
    }
}
