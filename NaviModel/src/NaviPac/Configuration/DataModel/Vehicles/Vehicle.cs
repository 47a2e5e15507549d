/*
 * One vehicle as XmlSerializer reads it. Its id, name, type, Kalman flag and expacc are
 * attributes, while instruments, pois and Model3D are single child elements, and every value child
 * element is added to Values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.Vehicles
{
	public class Vehicle
	{
		[XmlAttribute("id")]
		public int Id { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("type")]
		public string Type { get; set; }

		[XmlAttribute("usekalman")]
		public bool UseKalman { get; set; }

		[XmlAttribute("expacc")]
		public double ExpAcc { get; set; }

		[XmlElement("instruments")]
		public Instruments Instruments { get; set; }

		[XmlElement("pois")]
		public Pois.PoisContainer Pois { get; set; }

		[XmlElement("Model3D")]
		public Model3D.Model3DContainer Model3D { get; set; }

		[XmlElement("value")]
		public List<Shared.Value> Values { get; set; }

		// Default Ctors
		public Vehicle() : base() { }

	} // Vehicle

} // Ns
