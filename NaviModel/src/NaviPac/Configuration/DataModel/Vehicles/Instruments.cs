/*
 * Maps instrument entries for XmlSerializer: each instrument keeps its identifiers, name, server
 * type and clients as attributes, and its values as a nested list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.Vehicles
{
    public class Instrument
    {
        [XmlAttribute("uid")]
        public int Uid { get; set; }

        [XmlAttribute("setupId")]
        public int SetupId { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("serverType")]
        public string ServerType { get; set; }

        [XmlAttribute("clients")]
        public string Clients { get; set; }

        /// <summary>
        /// With no XmlElement attribute, the list is written inside a wrapper element named Values.
        /// </summary>
        public List<Shared.Value> Values { get; set; }
    }

    public class Instruments
    {
        /// <summary>
        /// XmlElement makes each instrument element appear directly under its parent, with no
        /// wrapper element around the list.
        /// </summary>
        [XmlElement("instrument")]
        public List<Instrument> InstrumentList { get; set; }
    }
}
