/*
 * A mission behavior that carries a free-form command string and a parameter string, both edited
 * in the settings form. It exports them to the vehicle as one text line. Its only point is its
 * centre, and its time is zero, so it adds no duration to the mission.
 */
using NaviModel.RovMission;
using static NaviModel.DataModel;
using Alvetro.Common.MGeometry;
using SelroNor;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// DynamicBehavior
    /// </summary>
    class DynamicBehavior : MissionBehavior, IFlatFishBehavior
    {
        private string command;
        private string parameters;


        public static string s_GetTypeName()
        {
            return "DynamicBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override bool isvalid()
        {
            return true;
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            ac.Add(new ActionItem("Settings", programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        public static string GetMenuName()
        {
            return "Dynamic";
        }

        public override void OnSettings(SelroNor.AutoControl.Handler v)
        {
            // Base settings are exposed first. Command and Parameters are then bound by ref, so
            // the same handler both shows and stores the fields.
            base.OnSettings(v);
            v.String("Command", ref command);
            v.String("Parameters", ref parameters);
        }

        public string GetFlatfishExportString()
        {
            // For example, command "goto" and parameters "1 2" give "goto 1 2". With instruments
            // "cam", the result becomes "INSTRUMENTS cam\ngoto 1 2".
            String res = command + " " + parameters;
            string instruments = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instruments))
            {
                res = "INSTRUMENTS " + instruments + "\n" + res;
            }

            return res;
        }

        public override List<EVector3D> GetPoints_m()
        {
            // The centre position is in centimetres, and scaling by 0.01 gives metres; for
            // example, 250 cm east becomes 2.5 m.
            return new List<EVector3D>() { GetCenterPositionENZ_cm() * 0.01 };
        }

        public override double GetTime()
        {
            return 0;
        }
    }
}
