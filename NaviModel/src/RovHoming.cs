/*
 * Defines the dock homing mission step. It keeps an offset, a check count, the four values Ha to
 * Hd and a maximum distance in a RovHomingModel. The settings rows and the serializer both reach
 * those fields through getter and setter lambdas on EModel, so they share one model object. The
 * Spice export reads that same object each time it is called.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;
using NaviModel.MissionPlan.Behaviors;
using Newtonsoft.Json;
using NaviModel.RovMission;
using Alvetro.Common.ESerializer;
using System.Globalization;
namespace NaviModel
{
    class RovHoming : MissionBehavior, ISpiceBehavior
    {
        /// <summary>
        /// Hides the base property with a typed view. The getter casts base.EModel, so it throws
        /// InvalidCastException if the base model is not a RovHomingModel; the constructor sets one
        /// up first.
        /// </summary>
        new public MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovHomingModel EModel
        {
            get { return (MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovHomingModel)base.EModel; }
            set { base.EModel = value; }
        }
        public RovHoming()
        {
            // Because maxDis starts at 0, a fresh step exports in the HOMING2 form until a max
            // distance is set.
            EModel = new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovHomingModel(base.EModel) { Ha = 0, Hb = 0, Hc = 0, Hd = 0, maxDis = 0, offset = 0 };
        }
        public static string s_GetTypeName() { return "DockHomingBehavior"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        
        public override void GetHeaderActions(ActionItems.ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
        {
            // Each row binds a getter and a setter lambda, so edits write straight into EModel
            // with no separate apply step.
            v.JekDoubleXY("Homing Offset", () => EModel.offset, (newValue) => EModel.offset = newValue);
            v.Int("Number of Checks", () => EModel.Vc, (newValue) => EModel.Vc = newValue);
            
            v.JekDoubleXY("Ha", () => EModel.Ha, (newValue) => EModel.Ha = newValue);
            v.JekDoubleXY("Hb", () => EModel.Hb, (x) => EModel.Hb = x);
            v.JekDoubleXY("Hc", () => EModel.Hc, (x) => EModel.Hc = x);
            v.JekDoubleXY("Hd", () => EModel.Hd, (x) => EModel.Hd = x);
            v.JekDoubleXY("Max Distance", () => EModel.maxDis, (x) => EModel.maxDis = x);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Ha, Hb, Hc and Hd are each written under their own key, so they round-trip as
            // four separate values.
            ser.SerializeDouble(() => EModel.Ha, (newValue) => EModel.Ha = newValue, "ha");
            ser.SerializeDouble(() => EModel.Hb, (newValue) => EModel.Hb = newValue, "hb");
            ser.SerializeDouble(() => EModel.Hc, (newValue) => EModel.Hc = newValue, "hc");
            ser.SerializeDouble(() => EModel.Hd, (newValue) => EModel.Hd = newValue, "hd");
            // These keys are the names the values are stored under, so changing one changes where
            // the value is written and read.
            ser.SerializeDouble(() => EModel.offset, (newValue) => EModel.offset = newValue, "Offset");
            ser.SerializeInt(() => EModel.Vc, (newValue) => EModel.Vc = newValue, "Checks");
            ser.SerializeDouble(() => EModel.maxDis, (newValue) => EModel.maxDis = newValue, "MaxDis");
        }

        public override bool isvalid()
        {
            return true;
        }

        public string GetSpiceExportString()
        {
            string mode = "HOMING";
            string maxDis = ", MAX_DIS = " + EModel.maxDis.ToString(CultureInfo.InvariantCulture);
            // A zero maxDis picks the other mode: "HOMING" + 2 gives "HOMING2" and the MAX_DIS
            // part is dropped. With offset 1.5, Vc 3, Ha to Hd 0 and maxDis 10 the result is
            // "HOMING OFFSET=1.5, Vc=3,MT=(0, 0, 0, 0), MAX_DIS = 10 ", including the trailing
            // space.
            if (EModel.maxDis == 0)
            {
                mode += 2;
                maxDis = "";
            }
            // InvariantCulture keeps the decimal point a dot whatever the locale, so commas only
            // ever separate fields.
            string exp = $"{mode} OFFSET=" + EModel.offset.ToString(CultureInfo.InvariantCulture) +
                         ", Vc=" + EModel.Vc.ToString(CultureInfo.InvariantCulture) +
                         ",MT=(" + EModel.Ha.ToString(CultureInfo.InvariantCulture) +
                         ", " + EModel.Hb.ToString(CultureInfo.InvariantCulture) 
                         + ", " + EModel.Hc.ToString(CultureInfo.InvariantCulture)
                         + ", " + EModel.Hd.ToString(CultureInfo.InvariantCulture) + ")" 
                         + maxDis.ToString(CultureInfo.InvariantCulture) + " " ;
            var instruments = GetInstrumentsExportString();
            // Any instruments go on their own SIGNAL line, joined to the homing line by a newline.
            if (!string.IsNullOrEmpty(instruments))
            {
                exp = $"SIGNAL {instruments}\n" + exp;
            }
            return exp;
        }

        public static string GetMenuName()
        {
            return "Dock Homing";
        }
    }
}
