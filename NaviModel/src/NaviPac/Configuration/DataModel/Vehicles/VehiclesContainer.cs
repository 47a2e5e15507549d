/*
 * Every Vehicle child element, matched with that exact capitalisation, becomes one entry of
 * VehicleList.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.Vehicles
{
	public class VehiclesContainer
	{
		[XmlElement("Vehicle")]
		public List<Vehicle> VehicleList { get; set; }

		// Default Ctors
		public VehiclesContainer() : base() { }

	} // VehiclesContainer

} // Ns
