/*
 * Exports a mission as a plain-text command file. OnExport asks for a target file, gathers the
 * Spice command string of each direct child of the owner that supports it, writes them one per
 * line and tells the user where the file is. SpiceExportStringLonLatMove is a helper that turns
 * the waypoints under an item into LATLNG_MOVE lines.
 */
using Alvetro.Utils;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionItems;
using System;
using System.Linq;
using System.IO;

namespace NaviModel.MissionPlan.ExportBehaviors
{
    public class MissionPlanExportSpice : IMissionPlanExport
    {
        /// <summary> get owner </summary>
        private ENMSelectable Owner { get { return _owner?.Target; } }
        /// <summary> get/set owning model </summary>
        private NMReference<ENMSelectable> _owner = new NMReference<ENMSelectable>();

        public MissionPlanExportSpice(ENMSelectable o)
        {
            _owner.Target = o;
        }

        public string[] GetFilters()
        {
            // Joined with "|" in OnExport, these form the dialog filter "Mission (.txt)|*.txt|All
            // Files (*.*)|*.*".
            return new string[] { "Mission (.txt)|*.txt", "All Files (*.*)|*.*" };
        }

        public void OnExport()
        {
            string txt = EFile.saveFileDialog(string.Join("|",GetFilters()), GlobalSingleton.DataModel.ExportPath, "missionFolder", "upload");

            // A null result means the dialog was cancelled, so nothing is written.
            if (txt == null)
                return;

            string exportText = "";


            // Only direct children implementing ISpiceBehavior are exported, in child order; with
            // no owner the export stops silently.
            var commands = Owner?.GetChildren<ENMSelectable>().OfType<ISpiceBehavior>().ToList();
            if (commands == null)
                return;

            // With no matching children the loop adds nothing and an empty file is still written.
            foreach (var child in commands)
            {
                // A command string that already ends in a newline, as
                // SpiceExportStringLonLatMove's does, leaves an empty line after it.
                exportText += child.GetSpiceExportString()+"\n";
            }


            // A failed write is logged, not rethrown, and the ready message below is then not shown.
            try
            {
                File.WriteAllText(txt, exportText);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("ERR5107: " + e.Message);
                ECrashLog.writeLogLine(e.ToString());
                return;
            }
            EUtil.showFileReadyMessage(txt, "Export Mission Commands", true, true);
        }

        public static string SpiceExportStringLonLatMove(ENMSelectable sel)
        {
            string exportText = "LATLNG_MOVE";

            string waypointText = "";
            // Two waypoints give "LATLNG_MOVE a\nLATLNG_MOVE b\n"; with none the result is an
            // empty string.
            foreach (MissionWaypoint mwp in sel.GetChildren<MissionWaypoint>())
            {
                string latLon = mwp.GetSpiceLonLat();
                waypointText += exportText + " " + latLon + "\n";
            }

            return waypointText;
        }

        public void Abort()
        {
            // Hands the same filters and folder key used for export to the mission's empty-file
            // abort.
            Mission.AbortWithEmptyFile(GetFilters(), "missionFolder");
        }

    }
}
