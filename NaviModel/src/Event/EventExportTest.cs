/*
 * Builds one polygon event and one point event, exports them to a fixed path with saveEventsAsXml,
 * and passes that path to GlobalSingleton.DataModel.OnDragDrop.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Event
{
    public class EventExportTest
    {
        public static void s_onSaveMinimalEvents() { 
        
            var l = new List<EventExport.EventInfo>();
            // The polygon is added first, so it is named EVENTNAME 1 and the point is named
            // EVENTNAME 2.
            createPolygonEvent(l, 12);
            createPointEvent(l, 13);

            var outputfn = "c:\\temp\\events.xml";
            EventExport.saveEventsAsXml(outputfn, l, "TYPENAME", "EVENTNAME");
            GlobalSingleton.DataModel.OnDragDrop(outputfn, false);
        }

        private static void createPolygonEvent(List<EventExport.EventInfo> v, double easting_m)
        {
            var e = new EventExport.EventInfo();
            e.pin_m = new EVector3D(easting_m, 0, 0);
            e.outline_m = makebox(easting_m, 0, 0, 0.5);
            e.staticdata["AA"] = "VAA";
            e.staticdata["BB"] = "VBB";
            v.Add(e);
        }

        /// <summary>
        /// No outline is set, so outline_m stays null, which the exporter treats as a point event.
        /// </summary>
        private static void createPointEvent(List<EventExport.EventInfo> v, double easting_m)
        {
            var e = new EventExport.EventInfo();
            e.pin_m = new EVector3D(easting_m, 0, 0);
            e.staticdata["AA"] = "VAA";
            e.staticdata["BB"] = "VBB";
            v.Add(e);
        }

        /// <summary>
        /// Returns the four corners of a square of side size centred on e, n, in the order (-,-),
        /// (+,-), (+,+), (-,+). For example, size 0.5 at easting 12 gives eastings 11.75 and 12.25.
        /// </summary>
        private static List<EVector3D> makebox(double e, double n, double z, double size)
        {
            double s2 = size / 2;
            List<EVector3D> v = new List<EVector3D>();
            LocalGeometry.Add(v, e - s2, n - s2, 0);
            LocalGeometry.Add(v, e + s2, n - s2, 0);
            LocalGeometry.Add(v, e + s2, n + s2, 0);
            LocalGeometry.Add(v, e - s2, n + s2, 0);
            return v;
        }
    }

}
