/*
 * Project settings are a flat run of value child elements, and each one becomes one Shared.Value
 * in Values.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.ProjectSettings
{
	public class ProjectSettingsContainer
	{
		[XmlElement("value")]
		public List<Shared.Value> Values { get; set; }

		// Default Ctors
		public ProjectSettingsContainer() : base() { }

	} // ProjectSettingsContainer

} // Ns
