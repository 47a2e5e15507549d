/*
 * Holds the settings shared by dive and surface steps and turns them into the parameter text of a
 * controller command. The constructor wraps the base model, and the settings dialog, the
 * serializer and GetSpiceString all read and write that one model object, so a value edited in the
 * dialog is the one that is saved and exported. Subclasses put their own command word in front of
 * GetSpiceString's output, as the dive step does with WPTMOVE_DIVE.
 */
using Alvetro.Common.ESerializer;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.RovMission;
using System.Globalization;

namespace NaviModel
{
    using static SelroNor.AutoControl;


    /// <summary>
    /// Shared settings for dive and surface steps: depth, mode, three rudder angles in degrees and
    /// a timeout in seconds.
    /// </summary>
    abstract class RovDiveSurfaceBase : MissionBehavior
    {
        /// <summary>
        /// The cast succeeds because the constructor stores a RovDiveSurfaceBaseModel; if
        /// base.EModel is set to a model of another type, reading this property throws
        /// InvalidCastException.
        /// </summary>
        public new RovDiveSurfaceBaseModel EModel
        {
            get => (RovDiveSurfaceBaseModel)base.EModel;
            set => base.EModel = value;
        }
        public RovDiveSurfaceBase()
        {
            // Passing base.EModel in keeps the base fields in the same object; depth, the three
            // rudder angles and the timeout start at zero, while mode is not set here.
            EModel = new RovDiveSurfaceBaseModel(base.EModel)
            {
                depth = 0,
                rudHl = 0,
                rudHr = 0,
                rudV = 0,
                timeout = 0
            };
        }

        /// <summary>
        /// No range is checked, so a step with zero depth or zero timeout still counts as valid.
        /// </summary>
        public override bool isvalid()
        {
            return true;
        }
                
        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItem(
                "Settings",
                DataModel.programFeatures.General,
                OnSettings,
                "Armada_settings_icon"
            ));

            Mission.GetUploadAction(this, ac);
        }
        protected override void getLocalSettings(Handler v)
        {
            v.RadioEnum("Mode", () => EModel.mode, (newValue) => EModel.mode = newValue, false);
            v.JekDoubleXY("Depth", () => EModel.depth, (newValue) => EModel.depth = newValue);
            v.Int("Port Side Rudder", () => EModel.rudHl, (newValue) => EModel.rudHl = newValue, unit: "deg");
            v.Int("Starboard Side Rudder", () => EModel.rudHr, (newValue) => EModel.rudHr = newValue, unit: "deg");
            v.Int("Vertical Rudder", () => EModel.rudV, (newValue) => EModel.rudV = newValue, unit: "deg");
            v.Int("Timeout", () => EModel.timeout, (newValue) => EModel.timeout = newValue, unit: "s");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Mode defaults to Spiral when it is missing from saved data.
            ser.SerializeEnum(() => EModel.mode, (newValue) => EModel.mode = newValue, "Mode", diveSurfaceStyles.Spiral);
            // Each of these values falls back to 0 when its key is missing from saved data, which
            // matches the constructor's starting values.
            ser.SerializeInt(() => EModel.rudHl, (newValue) => EModel.rudHl = newValue, "rudHl", 0);
            ser.SerializeInt(() => EModel.rudHr, (newValue) => EModel.rudHr = newValue, "rudHr", 0);
            ser.SerializeInt(() => EModel.rudV, (newValue) => EModel.rudV = newValue, "rudV", 0);
            ser.SerializeInt(() => EModel.timeout, (newValue) => EModel.timeout = newValue, "timeout", 0);
            ser.SerializeDouble(() => EModel.depth, (newValue) => EModel.depth = newValue, "Depth", 0);
        }


        /// <summary>
        /// Spiral mode sends the rudder angles instead of the timeout; other modes send only the
        /// timeout. For example: "DEPTH=10, MODE=SPIRAL, RUD_HL=5, RUD_HR=5, RUD_V=0".
        /// </summary>
        protected string GetSpiceString()
        {
            var rest = "TIMEOUT=" + EModel.timeout.ToString(CultureInfo.InvariantCulture);
            if (EModel.mode == diveSurfaceStyles.Spiral)
            {
                rest = "RUD_HL=" + EModel.rudHl.ToString(CultureInfo.InvariantCulture) +
                    ", RUD_HR=" + EModel.rudHr.ToString(CultureInfo.InvariantCulture) +
                    ", RUD_V=" + EModel.rudV.ToString(CultureInfo.InvariantCulture);
            }
            // Depth uses an invariant culture and mode is upper-cased, so depth 10.5 in Spiral
            // mode starts "DEPTH=10.5, MODE=SPIRAL" and never carries a decimal comma.
            return "DEPTH=" + EModel.depth.ToString(CultureInfo.InvariantCulture) +
                ", MODE=" + EModel.mode.ToString().ToUpper()+
                ", " + rest.ToString(CultureInfo.InvariantCulture);
        }
    }
}
