using System;
using System.Linq;

using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;

namespace NaviModel
{
	public static class CliEvents
	{
		/// <summary>
		/// Parse all .xml files under the "Folder" parsed as a CliEventCollection.EventCollection
		/// </summary>
		/// <param name="root"></param>
		/// <param name="load"></param>
		/// <param name="tag"></param>
		/// <param name="eventCollections"></param>
		public static void SerializeEvents(XElement root, bool load, string tag, ref List<CliEventCollection.EventCollection> eventCollections) {

			// Retrieving list of events from file
			if (load) {
				// Only the first tagged element is used; its Folder child must exist or a
				// NullReferenceException is thrown.
				string imagingSeriesToExportFolder = root.Descendants(tag).FirstOrDefault()
					.Element("Folder").Value;

				eventCollections = new List<CliEventCollection.EventCollection>();
				var fileType = "xml";
				if (Directory.Exists(imagingSeriesToExportFolder))
				{
					// The pattern "*xml" has no dot, so any file whose name ends in xml in any
					// subfolder matches.
					var files = Directory.EnumerateFiles(imagingSeriesToExportFolder, "*" + fileType,  SearchOption.AllDirectories).ToArray();
					foreach (var item in files) {
						eventCollections.Add(new CliEventCollection.EventCollection() { Path = item });
					}
				}
				else
				{
					// A missing folder throws instead of returning an empty list.
					throw new Exception("SerializeEvents - The specified folder does not exist.");
				}
			}
			else {
				// Exporting events to file
				foreach (var eventCollection in eventCollections) {
					var element = CliEventCollection.ConvertEventCollectionToXml(eventCollection);
					root.Add(element);

				}
			}
		}
	}
}
