/*
 * Collects named polylines and writes them as a KML document, each as a Placemark holding a
 * LineString, inside one Folder in the order they were added.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.IO;

//https://developers.google.com/kml/documentation/kmlreference#model-altitudemode

namespace Alvetro.Utils {
	public class GoogleEarthFile {
		private class Element {
			public string name;
			public virtual void save(StreamWriter sw) { }
		}

		private class LineString : Element {
			public override void save(StreamWriter sw) {
				sw.WriteLine("<Placemark>");
				// The name is escaped before it goes into the XML.
				sw.WriteLine("   <name>" + System.Security.SecurityElement.Escape(name) + "</name>");
				sw.WriteLine("   <LineString>");
				sw.WriteLine("      <tessellate>0</tessellate>");
				sw.WriteLine("      <coordinates>");
				// Each point goes on its own line, formatted by EVector3D.ToString with a comma
				// separator.
				foreach (var pos in v)
					sw.WriteLine("         " + pos.ToString(","));
				sw.WriteLine("      </coordinates>");
				sw.WriteLine("   </LineString>");
				sw.WriteLine("</Placemark>");
			}
			public List<EVector3D> v = new List<EVector3D>();
		}

		List<Element> elements = new List<Element>();
		public GoogleEarthFile() {
		}

		public void Save(string fn) {
			StreamWriter sw = EFile.writeFile(fn);
			// When EFile.writeFile returns null, Save returns without writing anything.
			if (sw == null)
				return;

			sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			sw.WriteLine("<kml xmlns=\"http://earth.google.com/kml/2.0\">");
			sw.WriteLine("<Folder>");

			foreach (Element el in elements)
				el.save(sw);

			sw.WriteLine("</Folder>");
			sw.WriteLine("</kml>");

			sw.Close();
		}

		public void addPolyline_LL(List<EVector3D> line, string name) {
			LineString ls = new LineString();
			ls.name = name;
			// The caller's list itself is stored, so points added to it later still appear in the
			// file at Save.
			ls.v = line;
			elements.Add(ls);
		}
	}
}
