/*
 * A selectable mission node that picks a path planner, can be created from a name prompt, and
 * offers menu actions to add behaviors, save, and export Spice commands. The export joins the
 * Spice string of each child behavior that supports Spice and writes the result to a chosen text
 * file.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using NaviModel.MissionPlan.Behaviors;
using NaviModel;
using NaviModel.Geofences;

namespace NaviModel
{
    /// <summary>
    /// Rov mission.
    /// </summary>
    public class RovMission_Not_Used : ENMSelectable
    {
        /// <summary>
        /// The Mission_id member.
        /// </summary>
        public string mission_id;

        /// <summary>
        /// Fallback planner used when the project does not supply one.
        /// </summary>
        IMerlin defaultmerlin = new LawnMowerPatternPath();

        public IMerlin getMerlin()
        {
            // Any null along the chain (no parent project, no RovControl, or no planner from it)
            // falls back to the default lawn-mower planner.
            IMerlin m = getParent<EProject>()?.getSelectable<RovControl>()?.getMerlin();

            if (m == null)
                m = this.defaultmerlin;

            return m;
        }

        public RovMission_Not_Used()
        {
        }

        public static void s_onRovMission(logWindowParams parameters)
        {
            string name = EUtil.GetUserString("Mission name?", "New mission", "Mission 1", "recentmissionname");
            // Null means the name prompt was cancelled, so nothing is created.
            if (name == null)
                return;

            RovMission_Not_Used e = new RovMission_Not_Used();
            e.EModel.Name = name;

            // The mission is added under the mission manager first so that it exists in the data
            // model when it is selected.
            GlobalSingleton.DataModel.GetManager<RovMissionManager>().AddChild(e);
            GlobalSingleton.DataModel.Select(e);
        }

        public override void GetActions(ActionItems.ActionCollection ac)
        {
            base.GetActions(ac);

            new addunder(this).getMenu(ac);

            new addunder(this).GetSpiceMenu(ac);

            ac.AddSeparator();
            ac.Add("Save mission...", onSaveMission);
            ac.Add("Export Mission (Spice)",onExportSpiceMissionCommands);
        }


        private void onExportSpiceMissionCommands()
        {

            String[] allFilters = new[] { "Mission (.txt)|*.txt", "All Files (*.*)|*.*" };
            String outfile = EFile.saveFileDialog(string.Join("|", allFilters), GlobalSingleton.DataModel.ExportPath, "missionfolder");


            if (outfile == null)
            {
                return;
            }

            // Read the Spice string from each behavior. 
            string spiceString = "";
            // Only child behaviors implementing ISpiceBehavior are exported, each followed by a
            // newline, in the order the selectables are returned.
            foreach (var behavior in getSelectables<NaviModel.RovMission.MissionBehavior>().OfType<ISpiceBehavior>())
            {
                spiceString += behavior.GetSpiceExportString() + "\n";
            }

            // A write failure is logged, and the file-ready message below is then not shown.
            try
            {
                System.IO.File.WriteAllText(outfile, spiceString);
            }
            catch (Exception e1)
            {
                GlobalSingleton.LogError(e1.ToString());
                ECrashLog.writeLogLine(e1.ToString());
                return;
            }

            EUtil.showFileReadyMessage(outfile, "Export Mission Commands");
       
        }

        private void onSaveMission()
        {

            String[] allFilters = new[] { "Mission (.m3)|*.m3", "All Files (*.*)|*.*" };
            String outfile = EFile.saveFileDialog(string.Join("|", allFilters), GlobalSingleton.DataModel.ExportPath, "missionfolder");


            if (outfile == null)
            {
                return;
            }

            EUtil.showFileReadyMessage(outfile, "Save Mission");
        }


        public void initNextId()
        {
            mission_id = "0";
        }
    }
}
