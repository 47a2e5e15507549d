/*
 * Defines a wait behavior holding a duration in minutes. Its settings form edits the time and
 * renames the behavior to match. The export produces a DELAY command in seconds, preceded by an
 * INSTRUMENTS line when instruments are configured.
 */
using System.Globalization;
using NaviModel.ActionItems;
using static SelroNor.AutoForm;
using NaviModel.MissionPlan.Behaviors;
using static SelroNor.AutoControl;
using NaviModel.MissionPlan.BusinessLogic;

namespace NaviModel
{
    class RovWait : RovRelaxReclineAndLinger, ISpiceBehavior, IFlatFishBehavior
    {
        public RovWait() : base() { }
        public static string s_GetTypeName() { return "WaitBehavior"; }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        public static string GetMenuName()
        {
            return "Wait";
        }


        protected override void getLocalSettings(Handler v)
        {
            v.Int("Minutes", () => EModel.time, x => EModel.time = x, "min", 1, "");

            // The name is rebuilt every time the form is built; a time of 5 gives "Rov wait 5
            // min".
            EModel.Name = string.Format("Rov wait {0} min", EModel.time);
        }

        public string GetFlatfishExportString()
        {
            // Minutes are converted to seconds, so 5 minutes exports as "DELAY 300".
            var ff = string.Format("DELAY {0}", (EModel.time * 60).ToString(CultureInfo.InvariantCulture));

            var prefix = GetInstrumentsExportString();
            // The INSTRUMENTS line is added only when the prefix is non-empty, and a newline
            // separates it from the DELAY line.
            if (!string.IsNullOrEmpty(prefix))
                ff = "INSTRUMENTS " + prefix + "\n" + ff;
            return ff;
        }
    }
}
