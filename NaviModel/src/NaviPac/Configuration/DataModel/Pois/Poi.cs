using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.Pois
{
	/// <summary>
	/// A point of interest ("poi" element): its name and grid position as attributes. No file
	/// shows NaviPac's own attribute names; these are this program's.
	/// </summary>
	public class Poi
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("easting")]
		public double Easting { get; set; }

		[XmlAttribute("northing")]
		public double Northing { get; set; }

		[XmlAttribute("height")]
		public double Height { get; set; }

	} // Poi

} // Ns
