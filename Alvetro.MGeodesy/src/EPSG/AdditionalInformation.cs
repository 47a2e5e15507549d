using System.Collections.Generic;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Descriptive texts an EPSG object carries beside its values: descriptions (remarks, change
    /// list, source ...) and abbreviations per naming system. Both start empty.
    /// </summary>
    public class AdditionalInformation
    {
        public Dictionary<GeodeticDescription, string> Descriptions { get; set; } = new Dictionary<GeodeticDescription, string>();
        public Dictionary<NamingSystem, string> Abbreviations { get; set; } = new Dictionary<NamingSystem, string>();
    }
}
