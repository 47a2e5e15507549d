/*
 * Specializes the inherited path behavior for pipe tracking. It reuses the inherited path and
 * model and names the exported behavior PipeTrack. It also adds editing actions to the header. The
 * path is exported either as SaberTooth XML or as one Spice move command per path point.
 */
using System;
using Alvetro;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.Xml.Linq;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using Alvetro.Common.Model;
using Alvetro.GeneralObject;

using NaviModel;
namespace NaviModel
{
    public class RovPipeTracker : RovPath, ISpiceBehavior, iSaberToothBehavior
    {
        public static string s_GetTypeName()
        {
            return "PipeTrackerBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string GetMenuName()
        {
            return "PipeTrack";
        }

        protected override string SaberToothExportType()
        {
            return "PipeTrack";
        }

        /// <summary>
        /// Starts from the base island element and appends, in order: a PipeTrack element carrying
        /// instrument settings and power channels, a second bare PipeTrack element, and then the
        /// instrument and power channel finished events.
        /// </summary>
        public override XElement GetSaberToothExportString()
        {
            XElement island = base.GetSaberToothExportString();
            XElement newBehavior = new XElement(SaberToothExportType(), new XAttribute("name", ""));
            newBehavior.Add(base.GetInstrumentsSettingsExportSaberTooth());
            newBehavior.Add(base.GetInstrumentsExportStringSaberToothPowerChannels());
            island.Add(newBehavior);
            island.Add(new XElement(SaberToothExportType(), new XAttribute("name", "")));
            island.Add(base.GetInstrumentsFinishedEventsExportSaberTooth());
            island.Add(base.GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());
            return island;
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            ac.Add("Edit line", onEdit, "E");
            ac.Add("Line", onImportLine);
            ac.Add("Reverse", ReverseLine);
            Mission.GetUploadAction(this, ac);
        }

        public string GetSpiceExportString()
        {
            string sMoveType = "MOVE";
            string sServoMode = "GDP";
            // The servo mode is GDP unless zmode is exactly altitude, which switches it to GAT;
            // the comparison is case sensitive.
            if(EModel.zmode == "altitude")
            {
                sServoMode = "GAT";
            }
            string s = "";
            // The converted speed is the same for every point; it and Z use default invariant
            // formatting, unlike X and Y, which are given seven decimals.
            double g_mps = EUtil.mps2knots(EModel.speed_mps);

            foreach (EVector3D pp_cm in path.m_vPoints)
            {
                EVector3D pp_LatLon = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pp_cm);
                string sPosXYZG = "[" + pp_LatLon.X.ToString("F7", System.Globalization.CultureInfo.InvariantCulture) + ", " +
                                  pp_LatLon.Y.ToString("F7", System.Globalization.CultureInfo.InvariantCulture) + ", " + pp_LatLon.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", "
                                  + g_mps.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                // No space separates servo mode and move type, so each line reads like GATMOVE [x,
                // y, z, speed]; an empty path leaves only the SIGNAL line, if there is one.
                s = s + sServoMode + sMoveType + " " + sPosXYZG + "\n";
            }
            string p = GetInstrumentsExportString();
            if (!String.IsNullOrEmpty( p))
            {
                s = "SIGNAL " + p + "\n" + s;
            }
            return s;
        }
    }
}
