using System;
using System.Linq;

using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using Alvetro.Common.Utils;

namespace NaviModel
{
	public static class CliImageSeries
	{

		public class ImagingSeries
		{
			public string Name { get; set; }

			public List<string> Paths { get; set; }
		}

		/// <summary>
		/// Builds an ImagingSeries element holding the NAME and the image folder paths
		/// </summary>
		/// <param name="imagingSeries"></param>
		public static XElement ConvertImagingSeriesToXml(ImagingSeries imagingSeries)
		{
			// Elements written here are NAME and imgFolders/S, which SerializeImagingSeries reads
			// back on load.
			XElement root = new XElement("ImagingSeries");
			XElement nameElem = new XElement("NAME");
			nameElem.Value = imagingSeries.Name;
			root.Add(nameElem);
			XElement pathListElem = new XElement("imgFolders");
			foreach (string path in imagingSeries.Paths) {
				XElement pathElem = new XElement("S");
				pathElem.Value = path;
				pathListElem.Add(pathElem);
			}
			root.Add(pathListElem);
			return root;
		}

		/// <summary>
		/// Reads the imaging series (name and paths) from the tagged elements, or writes the imaging series into root
		/// </summary>
		/// <param name="root"></param>
		/// <param name="load"></param>
		/// <param name="tag"></param>
		/// <param name="imagingSeries"> </param>
		public static void SerializeImagingSeries(XElement root, bool load,string tag,ref List<ImagingSeries> imagingSeries) {
			if (load) {
				List<XElement> imagingSeriesElement = root.Descendants(tag).ToList();
				
				imagingSeries = new List<ImagingSeries>();
				foreach (XElement element in imagingSeriesElement) {
					// Each tagged element needs a NAME (or Name) child, or Value throws a
					// NullReferenceException.
					XElement nameElement = element.Element("NAME") ?? element.Element("Name");
					IEnumerable<XElement> path = element.Descendants("S").Concat(element.Descendants("Path"));
					imagingSeries.Add(new ImagingSeries() {
						Name = nameElement.Value,
						Paths = XmlNodeListToStringList(path.ToList())
					});
				}
			}
			else {
				// Exporting list of directories to file
				foreach (var series in imagingSeries) {
					var element = ConvertImagingSeriesToXml(series);
					root.Add(element);
				}
			}
		}
		/// <summary>
		/// Adds into template file the "ImagingSeries" elements under the xpath node; unless duplicates are accepted, only those whose name is not already present.
		/// </summary>
		/// <param name="xml_file"> Target xml file (should be a project template).</param>
		/// <param name="xpath"></param>
		/// <param name="imagingSeries"></param>
		/// <param name="acceptDuplicate"></param>
		public static void AppendImageSeriesElement(string xml_file, string xpath, List<ImagingSeries> imagingSeries, bool acceptDuplicate = true)
		{
			if (xml_file == null)
				throw new Exception("XML file path not found");

			var document = new XmlDocument();
			// Loads in memory the target file
			document.Load(xml_file);

			var node = document.SelectSingleNode(xpath);
			if (node == null)
				throw new Exception(xpath + " Not found in template file");

			foreach (var series in imagingSeries) {
				// The duplicate check uses the series name, before any conversion, and also sees
				// the series appended earlier in this loop.
				if (acceptDuplicate || !IsElementPresent(node, series.Name)) {
					var newElementAsXmlElement = ConvertImagingSeriesToXml(series).ToXmlElement(document);
					node.AppendChild(newElementAsXmlElement);
				}
			}
				
			// write to the file
			document.Save(xml_file);
		}

		/// <summary>
		/// Evaluates if specific element (basically a collection element) is present in the collections xml element of the project template file.
		/// Inner "NAME" element value determines presence. 
		/// </summary>
		/// <param name="xmlNode">A xml element node that represent the camera list element on project templat</param>
		/// <param name="elementName">"NAME" value fromo collection to be evaluated</param>
		/// <returns></returns>
		static bool IsElementPresent(XmlNode xmlNode, string elementName)
		{
			bool result = false;
			foreach (var cameraNode in xmlNode.ChildNodes)
			{
				if (((XmlNode)cameraNode).SelectSingleNode("NAME").InnerText == elementName)
				{
					result = true;
				}
			}
			return result;
		}

		private static List<string> XmlNodeListToStringList(List<XElement> nodeList)
		{
			var list = new List<string>();
			foreach (var item in nodeList)
			{
				list.Add(item.Value);
			}
			return list;
		}


	}

}
