/*
 * Writes the owner's INaviPacBehavior items as one GeoJSON FeatureCollection file. When the owner
 * is a Mission, every project no-go zone is added as an exclusion feature. OnExport asks for a
 * minimum segment length and then for a file path, and it stops quietly if either prompt is
 * cancelled. Each item builds its own feature text, and GeoJson builds the zone features. The
 * pieces are joined with ",\n" and wrapped in a features array. Abort hands the filter list to
 * Mission.AbortWithEmptyFile.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NaviModel.Geofences;
using NaviModel.MissionPlan.Behaviors;
using Alvetro.Utils;

namespace NaviModel.MissionPlan.ExportBehaviors
{
    public class MissionPlanExportNavipacGeoJson : IMissionPlanExport
    {
        /// <summary>
        /// The selected item that is being exported; the items and the collection name are all read
        /// from it.
        /// </summary>
        private NMReference<ENMSelectable> owner = new NMReference<ENMSelectable>();

        public MissionPlanExportNavipacGeoJson(ENMSelectable o)
        {
            owner.Target = o;
        }

        public string[] GetFilters()
        {
            string[] filter = { "GeoJSON (*.geojson)|*.geojson" };
            return filter;
        }

        public void OnExport()
        {
            
            // The value starts at 1 and is replaced by the user's entry; a false return means the
            // prompt was cancelled.
            double minSegLength_m = 1;
            if (!EUtil.GetUserValueUseXYUnit("Minimum Segment Length", "GeoJSON Export Runline", ref minSegLength_m, "minSegmentLengthGeoJson"))
                return;
            
            string fn = EFile.saveFileDialog(string.Join("|", GetFilters()), null, "missionFolder", "upload");
            if (string.IsNullOrEmpty(fn))
                return;

            List<ExclusionZone> zones = new List<ExclusionZone>();
            // Zones are used only for a Mission owner, and a null result becomes an empty list so
            // that zones.Any() and zones.Count are always safe.
            if (owner?.Target is Mission)
                zones = ExclusionZone.GetAllNoGoZonesInProject() ?? new List<ExclusionZone>();

            string s = "{ \"type\": \"FeatureCollection\",\"properties\": {\"name\": \"" + owner.Target.EModel.Name + "\"},\"features\": [";

            // If the owner has no INaviPacBehavior children, the owner itself is exported when it
            // implements the interface, so a single item can be exported on its own.
            var list = owner.Target.GetChildren<MissionControlItem>().OfType<INaviPacBehavior>().ToList();
            if (!list.Any())
            {
                if (owner?.Target is INaviPacBehavior navItem)
                    list.Add(navItem);
            }

            string L = "";
            for (int i = 0; i < list.Count; i++)
            {
                string res = list[i].ExportGeoJson(minSegLength_m);
                // A separator follows each non-empty feature except the last. If items return "A",
                // "B" and "", L becomes "A,\nB,\n", and the TrimEnd below leaves "A,\nB".
                if (!string.IsNullOrEmpty(res) && i < list.Count - 1)
                    res += ",\n";
                L += res;
            }
            L = L.TrimEnd(',', '\n');
            s += L;

            // A separator between the route features and the zone features is added only when both
            // groups have content.
            if (!string.IsNullOrEmpty(L) && zones.Any())
                s += ",\n";

            for (int i = 0; i < zones.Count; i++)
            {
                string res = GeoJson.GeoJsonGeoFenceZoneCoordinatesAsFeatures(zones[i], GeoJson.geoJsonPolygonType.exclusion);
                if (!string.IsNullOrEmpty(res) && i < zones.Count - 1)
                    res += ",\n";
                s += res;
            }
            // This strips any separator left trailing when the last zones return empty, so the
            // closing "]}" follows a feature directly.
            s = s.TrimEnd(',', '\n');
            s += "]}";
            // If the writer can't be created, the export ends without any message.
            StreamWriter writer = EFile.writeFile(fn);
                if (writer == null)
                    return;
            writer.WriteLine(s);
            writer.Close();
            if (!string.IsNullOrEmpty(fn))
                EUtil.showFileReadyMessage(fn, "File successfully saved");
        }

        public void Abort()
        {
            Mission.AbortWithEmptyFile(GetFilters(), "missionFolder");
        }
        

   }


}
