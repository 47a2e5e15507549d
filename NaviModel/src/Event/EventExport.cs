/*
 * Writes a list of events to an XML text file by building each line by hand with a StreamWriter.
 * saveEventsAsXml writes the root wrapper and passes the same writer down through saveEventType
 * and saveEvent. saveEvent chooses the point or polygon writer from the outline's point count.
 * Both writers share saveProperty, which drops NaN values, and getAttributeEntry, which formats
 * each static key/value pair as a numbered S element. Numbers use the invariant culture, so the
 * decimal separator is a dot whatever the machine's locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Event
{
    public class EventExport
    {
        /// <summary>
        /// Input record for one event. The NaN defaults mark measurements that are left out of the
        /// output, and pin_m must be set or the event is skipped.
        /// </summary>
        public class EventInfo
        {
            public EVector3D pin_m;
            /// <summary>
            /// Null or empty makes a point event, and three or more points make a polygon event. An
            /// outline of one or two points causes nothing to be written for the event.
            /// </summary>
            public List<EVector3D> outline_m;
            public double width_m = double.NaN;
            public double length_m = double.NaN;
            public double heading_deg = double.NaN;
            public double height_m = double.NaN;
            public double area_m2 = double.NaN;
            public double volume_m3 = double.NaN;
            /// <summary>
            /// Each pair becomes one numbered S entry under StaticData, in the dictionary's
            /// enumeration order.
            /// </summary>
            public Dictionary<String, String> staticdata = new Dictionary<string, string>();
        }

        /// <summary>
        /// Saves a list of event info as navisuite project xml
        /// </summary>
        /// <param name="eventtypename">for example: Underwater Object event</param>
        /// <param name="eventname">for example: Underwater Object</param>
        public static void saveEventsAsXml(String fn, List<EventInfo> v, String eventtypename, String eventname)
        {
            // The StreamWriter(string) constructor creates or overwrites the file, and buffered
            // text reaches disk only once Close is called at the end.
            StreamWriter sw = new System.IO.StreamWriter(fn);
            sw.WriteLine("<Events VERSION=\"1.0.0.0\">");
            // The document name comes from the file name, so exporting to events.xml gives NAME
            // events.
            sw.WriteLine("  <NAME>" + Path.GetFileNameWithoutExtension(fn) + "</NAME>");
            sw.WriteLine("  <CHILDREN>");
            saveEventType(v, eventtypename, eventname, sw);
            sw.WriteLine("  </CHILDREN>");
            sw.WriteLine("  <DynamicData>");
            sw.WriteLine("    <S>Annotation|" + eventname + "</S>");
            sw.WriteLine("  </DynamicData>");
            sw.WriteLine("</Events>");
            sw.Close();
        }


        private static void saveEventType(List<EventInfo> v, String eventtypename, String eventname, StreamWriter sw)
        {
            // With an empty list no EventType element is written, but the caller still writes an
            // empty CHILDREN block and the DynamicData entry.
            if (!v.Any())
            {
                return;
            }

            sw.WriteLine("    <EventType>");
            sw.WriteLine("      <NAME>" + eventtypename + "</NAME>");
            sw.WriteLine("      <Color>255 255 0 0</Color>");
            sw.WriteLine("      <Symbol>Pin</Symbol>");
            sw.WriteLine("      <EventLibrary>");
            // The list index is passed on for naming, so a skipped event leaves a gap in the
            // numbering: if the second of three is skipped, the names run 1 and 3.
            for (int i = 0; i < v.Count; i++)
            {
                saveEvent(v[i], eventname, i, sw);
            }

            sw.WriteLine("      </EventLibrary>");
            sw.WriteLine("    </EventType>");
        }


        private static void saveEvent(EventInfo e, String eventname, int index, StreamWriter sw)
        {
            // Null events and events without a pin are dropped, because every output element
            // starts from the pin coordinates.
            if (e?.pin_m == null)
            {
                return;
            }
            if (isPointEvent(e))
            {
                savePointEvent(e, eventname, index, sw);
                return;
            }
            if (isPolygonEvent(e))
            {
                savePolygonEvent(e, eventname, index, sw);
                return;
            }
        }


        private static bool isPointEvent(EventInfo e)
        {
            return e.outline_m == null || e.outline_m.Count == 0;
        }

        private static bool isPolygonEvent(EventInfo e)
        {
            // Testing Count > 2 rather than > 0 means outlines of one or two points match neither
            // this test nor isPointEvent.
            return e.outline_m != null && e.outline_m.Count > 2;
        }


        private static void savePointEvent(EventInfo e, String eventname, int index, StreamWriter sw)
        {
            sw.WriteLine("        <Event>");
            sw.WriteLine("          <NAME>" + eventname + " " + (index + 1).ToString() + "</NAME>");
            saveProperty(sw, "Easting", e.pin_m.x);
            saveProperty(sw, "Northing", e.pin_m.y);
            saveProperty(sw, "Depth", e.pin_m.z);
            saveProperty(sw, "Width", e.width_m);
            saveProperty(sw, "Length", e.length_m);
            saveProperty(sw, "Rotation", e.heading_deg);
            saveProperty(sw, "Height", e.height_m);
            saveProperty(sw, "Area", e.area_m2);
            saveProperty(sw, "Volume", e.volume_m3);
            

            sw.WriteLine("          <StaticData>");
            // One builder serves every static entry of this event, and getAttributeEntry clears it
            // before each use.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            { int i = 0; foreach (var kv in e.staticdata) sw.WriteLine(getAttributeEntry(kv, ++i, sb)); }
            sw.WriteLine("          </StaticData>");

            sw.WriteLine("        </Event>");
        }

        private static void savePolygonEvent (EventInfo e, String eventname, int index, StreamWriter sw)
        {
            sw.WriteLine("        <PolygonEvent>");
            sw.WriteLine("          <NAME>" + eventname + " " + (index + 1).ToString() + "</NAME>");
            saveProperty(sw, "Easting", e.pin_m.x);
            saveProperty(sw, "Northing", e.pin_m.y);
            saveProperty(sw, "Depth", e.pin_m.z);
            saveProperty(sw, "Width", e.width_m);
            saveProperty(sw, "Length", e.length_m);
            saveProperty(sw, "Rotation", e.heading_deg);
            saveProperty(sw, "Height", e.height_m);
            saveProperty(sw, "Area", e.area_m2);
            saveProperty(sw, "Volume", e.volume_m3);

            sw.WriteLine("          <StaticData>");
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            { int i = 0; foreach (var kv in e.staticdata) sw.WriteLine(getAttributeEntry(kv, ++i, sb)); }
            sw.WriteLine("          </StaticData>");


            // Outline points are written relative to the pin and scaled by 100. For a pin at
            // easting 12 and a corner at 11.75, the easting part is (11.75 - 12) * 100 = -25.
            List<EVector3D> l = e.outline_m;
            sw.WriteLine("          <nPoints>" + l.Count.ToString() + "</nPoints>");
            for (int i = 0; i < l.Count; i++)
            {
                String tag = "relativeCoordinates_" + i.ToString();
                String e_m = ((l[i].x - e.pin_m.x) * 100.0).ToString(CultureInfo.InvariantCulture);
                String n_m = ((l[i].y - e.pin_m.y) * 100.0).ToString(CultureInfo.InvariantCulture);
                String z_m = ((l[i].z - e.pin_m.z) * 100.0).ToString(CultureInfo.InvariantCulture);
                // The three components are joined with " ; " as separators.
                String position = e_m + " ; " + n_m + " ; " + z_m;
                sw.WriteLine("          <" + tag + ">" + position + "</" + tag + ">");
            }
            sw.WriteLine("        </PolygonEvent>");
        }

        private static void saveProperty(StreamWriter sw, String name, double val)
        {
            // NaN is the unset marker from EventInfo, so such a property produces no element
            // rather than the text NaN.
            if (double.IsNaN(val))
            {
                return;
            }
            sw.WriteLine("          <" + name + ">" + val.ToString(CultureInfo.InvariantCulture) + "</" + name + ">");
        }


        /// <summary>
        /// Builds one static entry in the shared builder. With i = 1, key AA and value VAA, the
        /// line is twelve spaces followed by &lt;S1&gt;AA|VAA&lt;/S1&gt;. Callers pre-increment
        /// their counter, so numbering starts at 1.
        /// </summary>
        private static string getAttributeEntry(KeyValuePair<string, string> kv, int i, System.Text.StringBuilder sb)
        {
            sb.Clear();
            String key     = kv.Key;
            String value   = kv.Value;
            sb.Append(             "            ");
            sb.Append(           "<S");
            sb.Append(i);
            sb.Append(           ">");       
            sb.Append(key);     
            sb.Append(          "|");
            sb.Append(value);     
            sb.Append(          "</S");
            sb.Append(i);
            sb.Append(         ">");           
            return sb.ToString();
        }
    }
}
