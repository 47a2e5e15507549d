/*
 * Mission behavior that follows a line inherited from RovPath and is reported valid at all times.
 * It adds header actions for settings, editing the line, importing a line, reversing it and
 * uploading the mission.
 */
using EMWCore;
using Alvetro.Utils;
using NaviModel.MissionPlan.Behaviors;
using System;
using CaltaTec;
using NaviModel.Runline;
using static SelroNor.AutoForm;
using static SelroNor.ESelectable;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using NaviModel.ProjectTree;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.MissionItems;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    public class MobulaRoute : RovPath, IMobulaBehavior
    {

        /// <summary>
        /// Identifies the behavior by type; users see the menu name Route instead.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "MobulaRouteBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static new String GetMenuName()
        {
            return ("Route");
        }

        /// <summary>
        /// Never reports invalid, whatever the line holds.
        /// </summary>
        public override bool isvalid()
        {
            return true;
        }

        public override void GetHeaderActions(ActionItems.ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            ac.Add("Edit line", onEdit, "E");
            ac.Add("Line", onImportLine);
            ac.Add("Reverse", ReverseLine);
            Mission.GetUploadAction(this, ac);
        }
    }
}
