/*
 * Defines the hover mission step, which has no parameters of its own. It exports a fixed command
 * in two formats, ACT2CMD for Spice and HOVER for Flatfish, and each can be preceded by an
 * instrument line.
 */
using System.Linq;
using CaltaTec;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.RovMission;

namespace NaviModel
{
    class RovHover : MissionBehavior, ISpiceBehavior, IFlatFishBehavior
    {
        public static string s_GetTypeName()
        {
            return "HoverBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public override bool isvalid()
        {
            return true;
        }
        /// <summary>
        /// Does not call base.GetHeaderActions; it adds just the Settings and upload actions
        /// itself.
        /// </summary>
        public override void GetHeaderActions(NaviModel.ActionItems.ActionCollection ac)
        {
            ac.Add(new NaviModel.ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }
        public string GetSpiceExportString()
        {
            string mode = "ACT2CMD";
            var instruments = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instruments))
            {
                mode = $"SIGNAL {instruments}\n" + mode;
            }
            return mode;
        }
        public static string GetMenuName()
        {
            return "Hover";
        }

        protected override void OnSettings()
        {
            // The Settings action opens the base settings only when the model has instruments;
            // otherwise it does nothing.
            if (EModel.Instruments.Any())
            {
                base.OnSettings();
            }
        }

        public string GetFlatfishExportString()
        {
            string mode = "HOVER";
            var instruments = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instruments))
            {
                // The Flatfish form labels the instrument line INSTRUMENTS, where the Spice form
                // uses SIGNAL.
                mode = $"INSTRUMENTS {instruments}\n" + mode;
            }
            return mode;
        }
    }
}
