using System.Collections.Generic;

namespace NaviModel.VideoDisplay.InterfacesAbstractsStructs
{
    /// <summary>
    /// used for after server is restartting to initialize the right settings
    /// </summary>
    public struct CameraManagerSettingsBackup
    {
        public string name;
        public bool visible;
        public string recordParth;
        public int recordtimeMin;
        public bool record;
        /// <summary>
        /// Copying this struct copies only the reference, so copies share one list; it is null in a
        /// default instance.
        /// </summary>
        public List<CameraInstanceSettingsBackup> cameraInstanceSettingsBackups;
    }


    public enum GstreamerProtocol
    {
        rtspsrc,
        uridecodebin,
        uridecodebinWithAudioSettings
    }
}
