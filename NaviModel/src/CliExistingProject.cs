/*
 * Converts an ExistingProject to and from an XElement with XmlSerializer. SerializeExistingProject
 * chooses the direction: on load it reads the first descendant carrying the tag, and on save it
 * appends the serialized element to root.
 */
using System.Linq;

using System.Xml.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace NaviModel
{
	public class ExistingProject
	{
		/// <summary>
		/// Gets or sets the ProjectDirectory.
		/// </summary>
		public string ProjectDirectory { get; set; }

		public bool AcceptDuplicatedName { get; set; }

		public XElement SerializeToXElement()
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ExistingProject));
			using (var memoryStream = new MemoryStream())
			using (var xmlWriter = XmlWriter.Create(memoryStream, new XmlWriterSettings { Indent = true }))
			{
				serializer.Serialize(xmlWriter, this);
				memoryStream.Position = 0;
				// The stream is rewound so XElement.Load reads what was just written from its
				// start.
				return XElement.Load(memoryStream);
			}
		}

		public static ExistingProject DeserializeFromXElement(XElement element)
		{
			if (element == null) return null;

			XmlSerializer serializer = new XmlSerializer(typeof(ExistingProject));
			using (var xmlReader = element.CreateReader())
			{
				return (ExistingProject)serializer.Deserialize(xmlReader);
			}
		}
	}

	public static class CliExistingProject
	{
		public static void SerializeExistingProject(XElement root, bool load, string tag, ref ExistingProject filters)
		{
			if (load)
			{
				XElement existingProject = root.Descendants(tag).FirstOrDefault();
				// With no element carrying the tag, filters becomes null instead of keeping its
				// old value; a null filters is skipped on save.
				filters = ExistingProject.DeserializeFromXElement(existingProject);
			}
			else
			{
				if (filters != null)
				{
					XElement element = filters.SerializeToXElement();
					root.Add(element);
				}
			}
		}
	}
}
