/*
 * Defines a sleep behavior that inherits its model and most of its behavior from
 * RovRelaxReclineAndLinger. It adds its own type name, menu name, Settings and upload header
 * actions, and an editor for a single seconds value that also renames the behavior.
 */
using System;
using Alvetro.Common.ESerializer;
using static SelroNor.AutoControl;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Behaviors;
using static NaviModel.DataModel;
using System.Windows.Forms;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using Alvetro.Utils;
using Newtonsoft.Json;
using NaviModel.MissionPlan.MissionTypes;

namespace NaviModel
{
    class RovSleep : RovRelaxReclineAndLinger, iSaberToothBehavior
    {
        public RovSleep() : base() 
        { }
        public static string s_GetTypeName()
        {
            return "SleepBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }


        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new ActionItem("Settings", programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }




        public static string GetMenuName()
        {
            return "Sleep";
        }



        protected override void getLocalSettings(Handler v)
        {
            // The sleep time is in seconds and checked against 0 to 36000.
            v.Int("Seconds", () => EModel.time, (int x) => EModel.time = x, "s", 1, MissionPlanningUtils.GetError(EModel.time, 0, 36000));

            // The name is rebuilt from time each time the editor is built, so a time of 30 gives
            // "Rov sleep 30 seconds". The setter above does not update it by itself.
            EModel.Name = String.Format("Rov sleep {0} seconds", EModel.time);
        }

    }

}
