/*
 * Exports the owner as a GeoJSON FeatureCollection built by string concatenation. The user first
 * confirms a minimum segment length, then a path; cancelling either step ends the export. Features
 * come from the owner's children that implement IGeoJSONBehavior, or from the owner itself when it
 * has none, each rendered with that length. When the owner is a Mission, every no-go zone in the
 * project is appended as an exclusion polygon feature. Commas are placed between pieces and
 * trailing separators are trimmed, so the features array stays comma-separated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Utils;
using NaviModel.Geofences;
using NaviModel.MissionPlan.Behaviors;


namespace NaviModel.MissionPlan.ExportBehaviors
{
	public class MissionPlanExportGeoJSON : IMissionPlanExport
	{
		private NMReference<ENMSelectable> owner = new NMReference<ENMSelectable>();
		public MissionPlanExportGeoJSON(ENMSelectable o) { owner.Target = o; }

		public string[] GetFilters()
		{
			return new[]{
				"GeoJSON (*.geojson)|*.geojson"};
		}

		public void OnExport()
		{
			// This is the starting value handed to the prompt by reference; the value the user
			// confirms is what every ExportGeoJson call receives.
			double minSegmentLengthGeoJson = 1.0;

			if (!EUtil.GetUserValueUseXYUnit("Minimum Segment Length", "GeoJSON Export", ref minSegmentLengthGeoJson, "minSegmentLengthGeoJson")) return;

			var fileName = EFile.saveFileDialog(string.Join("|", GetFilters()), null, "missionFolder", "upload");
			if (string.IsNullOrEmpty(fileName)) return;

			var noGoZones = new List<ExclusionZone>();

			var selectable = owner?.Target;
			if (selectable == null) return;

			if (selectable is Mission)
			{
				// Only a Mission owner pulls in the project's no-go zones; any other owner exports
				// just its own features.
				noGoZones = ExclusionZone.GetAllNoGoZonesInProject();
			}
			string str = "{ \"type\": \"FeatureCollection\"," +
				"\"properties\": {" +
				"\"name\": \"" + selectable?.EModel.Name + "\"" +
				"}," +
				"\"features\": [";
			var descendants = selectable?.GetChildren<MissionControlItem>().OfType<IGeoJSONBehavior>().ToList();

            // This is the fallback for an owner without matching children: if the owner implements
            // IGeoJSONBehavior itself, it becomes the single feature source.
            if (!descendants.Any() && selectable is IGeoJSONBehavior selectable1)
                descendants.Add(selectable1);

            string featuresString = "";

			for(int i = 0; i < descendants.Count; i++)
			{
				var s = descendants[i].ExportGeoJson(minSegmentLengthGeoJson);
				// Separators are added only between items; a comma left by an empty last item is
				// trimmed below.
				if (!string.IsNullOrEmpty(s) && i < descendants.Count - 1) s += ",\n";
				featuresString += s;
			}
			featuresString = featuresString.TrimEnd(',', '\n');
			str += featuresString;

			// A joining comma is needed only when both feature text and zones exist; for example,
			// feature text A and one zone Z give "A,\nZ".
			if(!string.IsNullOrEmpty(featuresString) && noGoZones.Any()) str += ",\n";

            for (int j = 0; j < noGoZones.Count; j++)
			{
                var noGo = GeoJson.GeoJsonGeoFenceZoneCoordinatesAsFeatures(noGoZones[j], GeoJson.geoJsonPolygonType.exclusion);

                if (!string.IsNullOrEmpty(noGo) && j < noGoZones.Count - 1) noGo += ",\n";

                str += noGo;
            }

			// Trims a separator left by an empty last zone, then closes the features array and the
			// collection object.
			str = str.TrimEnd(',', '\n');
			str += "]}";
			StreamWriter file = EFile.writeFile(fileName);
			// A null writer from writeFile ends the export without the ready message.
			if (file == null) return;
			file.WriteLine(str);
			file.Close();

			if (!string.IsNullOrEmpty(fileName))
			{
				EUtil.showFileReadyMessage(fileName, "File successfully saved");
			}
		}

		public void Abort()
		{
			Mission.AbortWithEmptyFile(GetFilters(), "missionFolder");
		}
	}
}
