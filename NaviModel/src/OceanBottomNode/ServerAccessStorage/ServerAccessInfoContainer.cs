using System.Collections.Generic;
using System.Xml.Serialization;

namespace NaviModel.OceanBottomNode.ServerAccessStorage
{
    /// <summary>
    /// Helper class needed for XML serialization
    /// </summary>
    [XmlRoot("ServerAccessInfoContainer")]
    public class ServerAccessInfoContainer
    {
        /// <summary>
        /// List of stored login information
        /// </summary>
        [XmlElement("ServerAccessInfo")]
        public List<ServerAccessInfo> ServerAccessInfoList { get; set; } = new List<ServerAccessInfo>();
    }
}
