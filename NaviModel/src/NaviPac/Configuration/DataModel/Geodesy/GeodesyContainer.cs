using System.Xml;
using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.Geodesy
{
	/// <summary>
	/// Value, label and editable flag are attributes; Value is an int, so a fractional false
	/// easting in the XML fails deserialization.
	/// </summary>
	public class Easting
	{
		[XmlAttribute("value")]
		public int Value { get; set; }

		[XmlAttribute("label")]
		public string Label { get; set; }

		[XmlAttribute("editable")]
		public bool Editable { get; set; }

	} // Easting

	/// <summary>
	/// With no XmlElement attribute, the child element name is the property name,
	/// "ReferenceSystem".
	/// </summary>
	public class GeodesyContainer
	{
		public ReferenceSystem ReferenceSystem { get; set; }

		// Default Ctors
		public GeodesyContainer() : base() { }

	} // GeodesyContainer

	public class Northing
	{
		[XmlAttribute("value")]
		public int Value { get; set; }

		[XmlAttribute("label")]
		public string Label { get; set; }

		[XmlAttribute("editable")]
		public bool Editable { get; set; }

	} // Northing

	/// <summary>
	/// Child elements take their property names, so renaming a property changes the XML element
	/// name it reads and writes.
	/// </summary>
	public class Projection
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("typeId")]
		public string TypeId { get; set; }

		public Longitude Longitude { get; set; }
		public Latitude Latitude { get; set; }
		public Easting Easting { get; set; }
		public Northing Northing { get; set; }
		public Scale Scale { get; set; }

		public Zone Zone { get; set; }

	} // Projection

	public class ReferenceSystem
	{
		public Ellipsoid Ellipsoid { get; set; }
		public Projection Projection { get; set; }
	}

	/// <summary>
	/// Same value, label and editable shape as Easting and Northing, with the zone number as an
	/// int.
	/// </summary>
	/// <summary>
	/// Origin longitude, origin latitude and scale of the projection, and the ellipsoid, in the
	/// same shape as the other items (value, label, editable); the values are decimal. No file
	/// shows NaviPac's own attributes for these; they are this program's.
	/// </summary>
	public class Longitude
	{
		[XmlAttribute("value")]
		public double Value { get; set; }

		[XmlAttribute("label")]
		public string Label { get; set; }

		[XmlAttribute("editable")]
		public bool Editable { get; set; }

	} // Longitude

	public class Latitude
	{
		[XmlAttribute("value")]
		public double Value { get; set; }

		[XmlAttribute("label")]
		public string Label { get; set; }

		[XmlAttribute("editable")]
		public bool Editable { get; set; }

	} // Latitude

	public class Scale
	{
		[XmlAttribute("value")]
		public double Value { get; set; }

		[XmlAttribute("label")]
		public string Label { get; set; }

		[XmlAttribute("editable")]
		public bool Editable { get; set; }

	} // Scale

	public class Ellipsoid
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("semiMajor")]
		public double SemiMajor { get; set; }

		[XmlAttribute("inverseFlattening")]
		public double InverseFlattening { get; set; }

	} // Ellipsoid

	public class Zone
	{
		[XmlAttribute("value")]
		public int Value { get; set; }

		[XmlAttribute("label")]
		public string Label { get; set; }

		[XmlAttribute("editable")]
		public bool Editable { get; set; }

	} // Zone

} // Ns
