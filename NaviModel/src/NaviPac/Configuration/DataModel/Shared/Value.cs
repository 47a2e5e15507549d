using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.Shared
{
	/// <summary>
	/// One named setting ("value" element) of a NaviPac project, vehicle or instrument: its name
	/// and its text as attributes. No file shows NaviPac's own attribute names; these are this
	/// program's.
	/// </summary>
	public class Value
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("value")]
		public string Data { get; set; }

	} // Value

} // Ns
