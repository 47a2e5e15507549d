/*
 * Each poi child element is deserialized directly into PoiList, with no list element wrapped
 * around them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.Pois
{
	public class PoisContainer
	{
		[XmlElement("poi")]
		public List<Poi> PoiList { get; set; }

		// Default Ctors
		public PoisContainer() : base() { }

	} // PoisContainer

} // Ns
