/*
 * Writes the owner's mission commands as a plain-text file. After the save dialog, every child
 * that implements IFlatFishBehavior supplies its export string, and each string is followed by a
 * newline. The whole text is written in one call. A write error is logged and ends the export. A
 * separate static helper turns the waypoints of an item into LATLNG_MOVE lines.
 */
using System;
using System.IO;
using System.Linq;
using Alvetro.Utils;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionItems;

namespace NaviModel.MissionPlan.ExportBehaviors
{
	public class MissionPlanExportFlatfish : IMissionPlanExport
	{
		/// <summary>
		/// The null-conditional access makes Owner read as null rather than throw when the
		/// reference field itself is null.
		/// </summary>
		private ENMSelectable Owner => _owner?.Target;
		private NMReference<ENMSelectable> _owner = new NMReference<ENMSelectable>();

		public MissionPlanExportFlatfish(ENMSelectable o) { _owner.Target = o; }

		public string[] GetFilters()
		{
			return new[]{
				"Mission (.txt)|*.txt",
				"All Files (*.*)|*.*"};
		}

		public void OnExport()
		{
			string fileName = EFile.saveFileDialog(string.Join("|", GetFilters()), GlobalSingleton.DataModel.ExportPath, "missionFolder", "upload"); if (fileName == null) return;
			var str = "";
			var behaviors = Owner?.GetChildren<ENMSelectable>().OfType<IFlatFishBehavior>().ToList();
			// Only a null Owner stops here, silently, after a file name was already chosen; an
			// owner with no matching children still writes an empty file.
			if (behaviors == null) return;
			foreach (var b in behaviors) 
				str += b.GetFlatfishExportString() + "\n";
			// A write failure is logged, and the ready message below is then not shown.
			try
			{
				File.WriteAllText(fileName, str);
			}
			catch(Exception e)
			{
				GlobalSingleton.LogError($"ERR5107: {e.Message}");
				ECrashLog.writeLogLine(e.ToString());
				return;
			}
			EUtil.showFileReadyMessage(fileName, "Export Mission Commands");
		}


        #region spice stuff
        /// <summary>
        /// Builds one LATLNG_MOVE line per waypoint of the given item
        /// </summary>
        public static string SpiceExportStringLonLatMove(ENMSelectable sel)
		{
			string cmdGuideID = "LATLNG_MOVE";
			string str = "";
			// Example: two waypoints give two lines, each "LATLNG_MOVE " followed by that
			// waypoint's GetSpiceLonLat text; an item without waypoints gives an empty string.
			foreach (var w in sel.GetChildren<MissionWaypoint>())
			{
				string lonLat = w.GetSpiceLonLat();

				str += cmdGuideID + " " + lonLat + "\n";

			}

			return str;
		}
		#endregion

		public void Abort()
		{
			Mission.AbortWithEmptyFile(GetFilters(), "missionFolder");
		}
		


	}
}
