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
	/// <summary>
	/// Reads and writes EventCollection entries for command files and project templates.
	/// </summary>
	public static class CliEventCollection
	{

		public class EventCollection
		{
			/// <summary>
			/// Gets or sets the Path.
			/// </summary>
			public string Path { get; set; }
		}

		/// <summary>
		/// Loads the EventCollection element from the file at the collection's path and strips its attributes
		/// </summary>
		/// <param name="eventCollection"></param>
		public static XElement ConvertEventCollectionToXml(EventCollection eventCollection)
		{
			// Throws when the file has no EventCollection root element.
			XElement element = XDocument.Load(eventCollection.Path).Element("EventCollection");
			if (element == null) {
				throw new Exception("EventCollection not found in " + eventCollection.Path + ".");
			}
			// Attributes are dropped so only child elements are copied into the target document.
			element.RemoveAttributes();
			return element;
		}

		/// <summary>
		/// Reads the event collection paths from the tagged elements, or writes the event collections into root
		/// </summary>
		/// <param name="root"></param>
		/// <param name="load"></param>
		/// <param name="tag"></param>
		/// <param name="eventCollections"> </param>
		public static void SerializeEventCollection(XElement root, bool load,string tag, ref List<EventCollection> eventCollections) {

			// Retrieving list of directories from file
			if (load) {
				// In load mode the ref list is always replaced, and each tagged element must hold
				// a Path child or a NullReferenceException is thrown.
				List<XElement> eventCollectionElement = root.Descendants(tag).ToList();
				
				eventCollections = new List<EventCollection>();
				foreach (XElement element in eventCollectionElement) {
				
					XElement path = element.Element("Path");
					eventCollections.Add(new EventCollection() { Path = path.Value }) ;
				}
			}
			else {
				// Exporting list of directories to file
				foreach (EventCollection eventCollection in eventCollections) {
					// Every file is read from disk while saving, so a missing path fails the whole
					// export.
					var element = ConvertEventCollectionToXml(eventCollection);
					root.Add(element);
				}
			}
		}

		/// <summary>
		/// Adds into template file the "EventCollection" elements under the xpath node; unless duplicates are accepted, only those whose "NAME" is not already present.
		/// </summary>
		/// <param name="xml_file"> Target xml file (should be a project template).</param>
		/// <param name="xpath"></param>
		/// <param name="eventCollections"></param>
		/// <param name="acceptDuplicate"></param>
		public static void AppendEventCollectionElement(string xml_file, string xpath, List<EventCollection> eventCollections, bool acceptDuplicate = true)
		{
			if (xml_file == null)
				throw new Exception("XML file path not found");

			var document = new XmlDocument();
			// Loads in memory the target file
			document.Load(xml_file);

			var node = document.SelectSingleNode(xpath);
			if (node == null)
				throw new Exception(xpath + " Not found in template file");

			foreach (var eventCollection in eventCollections) {
				var newElementAsXmlElement = ConvertEventCollectionToXml(eventCollection).ToXmlElement(document);

				// Each collection file must contain a NAME element, otherwise this throws before
				// anything is saved.
				var name = newElementAsXmlElement.SelectSingleNode("NAME").InnerText;

				// With acceptDuplicate false, names appended earlier in this loop count as present
				// too, because they are already children of node.
				if (acceptDuplicate || !IsElementPresent(node, name))
					node.AppendChild(newElementAsXmlElement);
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
			// Every child node must have a NAME child; a child without one throws.
			foreach (var cameraNode in xmlNode.ChildNodes)
			{
				if (((XmlNode)cameraNode).SelectSingleNode("NAME").InnerText == elementName)
				{
					result = true;
				}
			}
			return result;
		}
	}
}
