/*
 * Defines a mission behavior that holds one target X, Y, Z plus mode and direction flags. The
 * constructor wraps the base model in a RovPipeSearchModel with zero coordinates. getLocalSettings
 * exposes the five values for editing, and Serialize persists them. GetSpiceExportString turns
 * them into a PIPE_SEARCH command line, preceded by a SIGNAL line when instruments are configured.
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

namespace NaviModel
{
    class RovPipeSearch : RovMission.MissionBehavior, ISpiceBehavior
    {
        public MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovPipeSearchModel EModel 
        {
            get => ((MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovPipeSearchModel)base.EModel);
            set => base.EModel = value;
        }
        public RovPipeSearch()
        {
            // The new model is assigned through the setter to base.EModel, so the typed EModel
            // getter and the base class see the same object from here on.
            EModel = new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovPipeSearchModel(base.EModel)
            {
                x = 0,
                y = 0,
                z = 0,
            };
        }

        public static string s_GetTypeName() { return "PipeSearchBehavior"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
		{
            v.JekDoubleXY("X", () => EModel.x, (newValue) => EModel.x = newValue);
            v.JekDoubleXY("Y", () => EModel.y, (newValue) => EModel.y = newValue);

            v.DoubleWithZUnit("Z", () => EModel.z, (newValue) => EModel.z = newValue);

            v.Check2("PS Mode", () => EModel.mode, (newValue) => EModel.mode = newValue);
            v.Check2("PS Direction", () => EModel.dir, (newValue) => EModel.dir = newValue);

        }

        /// <summary>
        /// Writes x, y and z, and the mode and direction flags.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The coordinate defaults of 0 match the constructor's start values; the same keys x,
            // y, z, mode and dir are used both to write and to read, so saved data reloads only
            // while they stay unchanged.
            ser.SerializeDouble(() => EModel.x, (newValue) => EModel.x = newValue, "x", 0);
            ser.SerializeDouble(() => EModel.y, (newValue) => EModel.y = newValue, "y", 0);
            ser.SerializeDouble(() => EModel.z, (newValue) => EModel.z = newValue, "z", 0);
            ser.SerializeBool(() => EModel.mode, (newValue) => EModel.mode = newValue, "mode", false);
            ser.SerializeBool(() => EModel.dir, (newValue) => EModel.dir = newValue, "dir", false);
        }
        public override bool isvalid()
        {
            // Every combination of settings is accepted, including all zeros.
            return true;
        }
        public string GetSpiceExportString()
        {
            int iMode = Convert.ToInt32(EModel.mode);
            int iDir = Convert.ToInt32(EModel.dir);
            string sModeDir = "";
            // There are three cases and the result is never empty: mode false with dir true gives
            // MODE=0 DIR=1; mode true gives MODE=1 whatever dir is; both false gives DIR=0.
            if(!EModel.mode && EModel.dir)
            {
                sModeDir = string.Format("MODE={0} DIR={1}", iMode, iDir);
            }
            else if (EModel.mode)
            {
                sModeDir = string.Format("MODE={0}", iMode);
            }
            else if(!EModel.dir)
            {
                sModeDir = string.Format("DIR={0}", iDir);
            }
            // Coordinates are rounded to whole numbers with invariant culture, so x=12.6, y=-3.2,
            // z=40 with mode false and dir true yields PIPE_SEARCH [13, -3, 40] MODE=0 DIR=1.
            string sXYZ = "[" + EModel.x.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + ", " +
                        EModel.y.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + ", " +
                        EModel.z.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + "] " + sModeDir;
  
            string s = "PIPE_SEARCH " + sXYZ;
            string p = GetInstrumentsExportString();
            if (!String.IsNullOrEmpty(p))
            {
                // Instrument signals go on their own line, ahead of the command.
                s = "SIGNAL " + p + "\n" + s;
            }
            return s;
         }

        public static string GetMenuName()
        {
            return "Pipe Search";
        }
    }
}
