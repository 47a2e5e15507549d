/*
 * Describes the root of a project document that XmlSerializer maps to a NaviPacProject element: a
 * version attribute plus child elements for vehicles, project settings and geodesy.
 */
using System.Xml.Serialization;
using NaviModel.NaviPac.Configuration.DataModel.Vehicles;
using NaviModel.NaviPac.Configuration.DataModel.ProjectSettings;
using NaviModel.NaviPac.Configuration.DataModel.Geodesy;

namespace NaviModel.NaviPac.Configuration.DataModel
{
    [XmlRoot("NaviPacProject")]
    public class NaviPacProject
    {
        [XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>
        /// With no attribute, each container property is written as a child element named after the
        /// property.
        /// </summary>
        public VehiclesContainer Vehicles { get; set; }

        public ProjectSettingsContainer ProjectSettings { get; set; }

        public GeodesyContainer Geodesy { get; set; }
    }
}
