using Newtonsoft.Json; 
using NaviModel.MissionPlan;


namespace NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations
{
    /// <summary>
    /// Links a vessel to its mission type, instrument file and export settings.
    /// </summary>
    public class VesselConfiguration
    {
        /// <summary>
        /// The mission to link to. This mission controls the available behaviors and the export method
        /// </summary>
        public System.Type MissionType { get; set; }

        /// <summary>
        /// The name of the file where the instrument configuration is.
        /// Preferably use a relative path from the ConfigDir
        /// </summary>
        public string InstrumentConfigurationFileName { get; set; }

        public string IPAddress { get; set; }

        public int Port { get; set; }

        public ExportType ExportType { get; set; }
    }
}
