/*
 * Models a rudder move to an absolute position typed as x, y, z, exported only as a Spice command,
 * since the class implements just ISpiceBehavior. Besides the position it carries three values,
 * rs, rRs and rDis, which the form labels Speed Limit, Conversion Speed and Offset and which the
 * serializer stores with a fallback of 0. There is no waypoint reference, depth/altitude choice or
 * attitude control, so the Z label is fixed.
 */
namespace NaviModel
{
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.MGeometry;
    using static SelroNor.AutoControl;
    using System.Globalization;
    using Alvetro.Utils;
    using CaltaTec;
    using NaviModel.ActionItems;
    using NaviModel.MissionPlan.Behaviors;
    using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
    using NaviModel.RovMission;

    public class RovMoveRudderAbs : MissionBehavior, ISpiceBehavior
    {
        new public RovMoveRudderAbsModel EModel
        {
            get
            {
                return (RovMoveRudderAbsModel)(base.EModel);
            }
            set
            {
                base.EModel = value;
            }
        }

        public RovMoveRudderAbs()
        {
            // Only the coordinates are set here; rs, rRs and rDis keep whatever the wrapped model
            // holds.
            EModel = new(base.EModel)
            {
                _x = 0,
                _y = 0,
                _z = 0
            };
        }
        public static new string s_GetTypeName()
        {
            return "MoveRudderAbsBehavior";
        }
        public override string GetTypeName() { return s_GetTypeName(); }


        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new NaviModel.ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon")); // open Settings 
            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(Handler v)
        {
            // Always "Z" because this behavior has no zmode to switch to an altitude label.
            string zUnit = "Z";
            v.JekDoubleXY("X", () => EModel._x, newValue => EModel._x = newValue);
            v.JekDoubleXY("Y", () => EModel._y, newValue => EModel._y = newValue);
            v.DoubleWithZUnit(zUnit, () => EModel._z, newValue => EModel._z = newValue);
            v.JekDoubleSpeed("Speed Limit", () => EModel.rs, newValue => EModel.rs = newValue);
            v.JekDoubleSpeed("Conversion Speed", () => EModel.rRs, newValue => EModel.rRs = newValue);
            // The offset is edited in horizontal distance units, not as a speed.
            v.DoubleWithXYUnit("Offset", () => EModel.rDis, newValue => EModel.rDis = newValue);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => EModel._x, newValue => EModel._x = newValue, "x", 0);
            ser.SerializeDouble(() => EModel._y, newValue => EModel._y = newValue, "y", 0);
            ser.SerializeDouble(() => EModel._z, newValue => EModel._z = newValue, "z", 0);
            ser.SerializeDouble(() => EModel.rs, newValue => EModel.rs = newValue, "SpeedLimit", 0);
            ser.SerializeDouble(() => EModel.rRs, newValue => EModel.rRs = newValue, "ConversionSpeed", 0);
            ser.SerializeDouble(() => EModel.rDis, newValue => EModel.rDis = newValue, "Offset", 0);
        }

        /// <summary>
        /// Accepts any settings, including zero values for all three rudder parameters.
        /// </summary>
        public override bool isvalid() { return true; }
        /// <summary>
        /// Example: rs 2, rRs 0.5, rDis 10 gives "WPMOVE_RUDDER [&lt;lon&gt;, &lt;lat&gt;,
        /// &lt;z&gt;],2,0.5,10": the position is bracketed, the three rudder values follow it
        /// unconverted and without spaces, and no speed-to-knots conversion is done.
        /// </summary>
        public string GetSpiceExportString()
        {
            const string mode = "WPMOVE_RUDDER";
            EVector3D pos_m = new EVector3D(EModel._x, EModel._y, EModel._z);
            // Typed east/north meters are converted to longitude/latitude with no waypoint
            // override.
            var lonLatDep = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pos_m);
            string parameters = "[" + lonLatDep.X.ToString(CultureInfo.InvariantCulture) + ", " + lonLatDep.Y.ToString(CultureInfo.InvariantCulture) + ", " + lonLatDep.Z.ToString(CultureInfo.InvariantCulture) + "]," + EModel.rs.ToString(CultureInfo.InvariantCulture) + "," + EModel.rRs.ToString(CultureInfo.InvariantCulture) + "," + EModel.rDis.ToString(CultureInfo.InvariantCulture);
            string spiceExportString = mode + " " + parameters;

            string instrString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrString))
            {
                // An instrument string, when present, is put on the line before the move under
                // "SIGNAL".
                spiceExportString = "SIGNAL " + instrString + "\n" + spiceExportString;
            }
            return spiceExportString;
        }

        public static new string GetMenuName()
        {
            return "Rudder";
        }
    }
}
