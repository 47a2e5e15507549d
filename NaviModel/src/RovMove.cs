/*
 * Models a mission step that moves the vehicle by an x, y, z offset, held in a RovMoveModel that
 * wraps the base behavior's model. The settings form and the serializer read and write the same
 * model fields through getter/setter lambdas, so a value edited in the form is the value saved and
 * exported. The Spice and Flatfish exporters build the same bracketed parameter list and differ
 * only in the mode prefix and the keyword of the optional instrument line. GetPoints_m, GetTime
 * and DrawGL supply the step's geometry for planning and drawing.
 */
namespace NaviModel
{
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.MGeometry;
    using static SelroNor.AutoControl;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Alvetro.Utils;
    using CaltaTec;
    using NaviModel.ActionItems;
    using NaviModel.MissionPlan.Behaviors;
    using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
    using NaviModel.RovMission;

    /// <summary>
    /// Behavior model that moves the ROV by a relative offset.
    /// </summary>
    internal class RovMove : MissionBehavior, ISpiceBehavior, IFlatFishBehavior
    {
        /// <summary>
        /// Hides the base EModel with a typed view; the getter casts, so it throws if base.EModel
        /// holds a model of another type, and the setter stores straight into the base.
        /// </summary>
        new public RovMoveModel EModel
        {
            get
            {
                return (RovMoveModel)(base.EModel);
            }
            set
            {
                base.EModel = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RovMove"/> class.
        /// </summary>
        public RovMove()
        {
            // Wraps the base model in a RovMoveModel and sets defaults that match the fallbacks
            // passed to Serialize: speed 1 m/s, heading 0, zmode "depth", attitude control off,
            // zero offset.
            EModel = new(base.EModel)
            {
                useAttitudeControl = false,
                relativeHeading = 0,
                zmode = "depth",
                x = 0,
                y = 0,
                z = 0,
                speed_mps = 1
            };
        }

        /// <summary>
        /// Returns the stored type identifier, which differs from the menu label "Move(Rel)"
        /// returned by GetMenuName.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "MoveBehavior";
        }

        public override string GetTypeName() { return s_GetTypeName(); }


        /// <summary>
        /// Fills an action-collection (right-click menu) with actions
        /// </summary>
        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            // OnSettings comes from the base class and opens the form that getLocalSettings fills.
            ac.Add(new NaviModel.ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon")); // open Settings 
            Mission.GetUploadAction(this, ac);
        }

        /// <summary>
        /// The Z field label becomes "Zc" only when zmode is exactly "altitude"; the heading field
        /// is added only if attitude control is checked when the form is built.
        /// </summary>
        protected override void getLocalSettings(Handler v)
        {
            v.JekDoubleSpeed("Speed", () => EModel.speed_mps, newValue => EModel.speed_mps = newValue);
            string zUnit = "Z"; if (EModel.zmode == "altitude") { zUnit = "Zc"; }
            v.JekDoubleXY("X", () => EModel.x, newValue => EModel.x = newValue);
            v.JekDoubleXY("Y", () => EModel.y, newValue => EModel.y = newValue);
            v.DoubleWithZUnit(zUnit, () => EModel.z, newValue => EModel.z = newValue);
            v.Check2("Attitude Control", () => EModel.useAttitudeControl, newValue => EModel.useAttitudeControl = newValue);
            if (EModel.useAttitudeControl)
            {
                v.Int("Relative Heading", () => EModel.relativeHeading, newValue => EModel.relativeHeading = newValue);
            }
            // Only "depth" and "altitude" are offered; both exporters and the Z label treat any
            // zmode other than "altitude" as depth.
            v.Combo("Z Mode", () => EModel.zmode, newValue => EModel.zmode = newValue, new string[] { "depth", "altitude" });
        }

        /// <summary>
        /// Each field goes under a fixed key with a fallback value; these keys match the ones
        /// RovMoveAbs uses for its shared fields.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => EModel.speed_mps, newValue => EModel.speed_mps = newValue, "Speed", 1);
            ser.SerializeInt(() => EModel.relativeHeading, newValue => EModel.relativeHeading = newValue, "RelativeHeading", 0);

            ser.SerializeString(() => EModel.zmode, newValue => EModel.zmode = newValue, "zmode", "depth");
            ser.SerializeBool(() => EModel.useAttitudeControl, newValue => EModel.useAttitudeControl = newValue, "AttitudeControl", false);
            ser.SerializeDouble(() => EModel.x, newValue => EModel.x = newValue, "x", 0);
            ser.SerializeDouble(() => EModel.y, newValue => EModel.y = newValue, "y", 0);
            ser.SerializeDouble(() => EModel.z, newValue => EModel.z = newValue, "z", 0);
        }



        /// <summary>
        /// Accepts any settings, including a zero or negative speed.
        /// </summary>
        public override bool isvalid() { return true; }

        /// <summary>
        /// Example: attitude control on, heading 45, zmode "altitude", x 10.4, y -3.6, z 5 gives
        /// "ATMOVE_I [10, -4, 5, 45, &lt;speed in knots&gt;]", because the offsets are rounded to
        /// whole units with F0 while the speed is written at full precision.
        /// </summary>
        public string GetSpiceExportString()
        {
            string moveString = "MOVE";
            string attControl = "";
            string heading = "";
            if (EModel.useAttitudeControl)
            {
                attControl = "_I";
                // The heading carries its own leading ", " so it falls between z and speed; with
                // attitude control off it stays empty and the list has four values.
                heading = ", " + EModel.relativeHeading.ToString(CultureInfo.InvariantCulture);
            }

            string posControl = "DP";
            if (EModel.zmode == "altitude")
            {
                posControl = "AT";
            }

            string mode = posControl + moveString + attControl;

            double speed_knot = EUtil.mps2knots(EModel.speed_mps);
            // Calling ToString with a culture on the heading string returns the same string, so it
            // adds nothing to the output.
            string parameters = "[" + EModel.x.ToString("F0", CultureInfo.InvariantCulture) + ", " + EModel.y.ToString("F0", CultureInfo.InvariantCulture) + ", " + EModel.z.ToString("F0", CultureInfo.InvariantCulture) + heading.ToString(CultureInfo.InvariantCulture) + ", " + speed_knot.ToString(CultureInfo.InvariantCulture) + "]";


            string spiceExportString = mode + " " + parameters;
            string instrString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrString))
            {
                // The instrument line goes on its own line before the move, under the "SIGNAL"
                // keyword.
                spiceExportString = "SIGNAL " + instrString + "\n" + spiceExportString;
            }
            return spiceExportString;
        }

        public static new string GetMenuName()
        {
            return "Move(Rel)";
        }

        /// <summary>
        /// Same parameter list as the Spice export, but the mode is built from "DPT"/"ALT" and
        /// "_ATT", for example "DPTMOVE_ATT [10, -4, 5, 45, &lt;speed in knots&gt;]".
        /// </summary>
        public string GetFlatfishExportString()
        {
            string moveString = "MOVE";
            string attControl = "";
            string heading = "";
            if (EModel.useAttitudeControl)
            {
                attControl = "_ATT";
                heading = ", " + EModel.relativeHeading.ToString(CultureInfo.InvariantCulture);
            }
            string posControl = "DPT";
            if (EModel.zmode == "altitude")
            {
                posControl = "ALT";
            }

            string mode = posControl + moveString + attControl;

            double speed_knot = EUtil.mps2knots(EModel.speed_mps);
            string parameters = "[" + EModel.x.ToString("F0", CultureInfo.InvariantCulture) + ", " + EModel.y.ToString("F0", CultureInfo.InvariantCulture) + ", " + EModel.z.ToString("F0", CultureInfo.InvariantCulture) + heading + ", " + speed_knot.ToString(CultureInfo.InvariantCulture) + "]";
            string flatfishExportString = mode + " " + parameters;
            string instrString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrString))
            {
                // Flatfish output uses "INSTRUMENTS" where the Spice output uses "SIGNAL".
                flatfishExportString = "INSTRUMENTS " + instrString + "\n" + flatfishExportString;
            }

            return flatfishExportString;
        }

        public override List<EVector3D> GetPoints_m()
        {
            // Uses the raw offset values as the only point, so the list always holds exactly one
            // element.
            EVector3D vector3D = new(EModel.x, EModel.y, EModel.z);
            List<EVector3D> points = new() { vector3D };
            return points;
        }

        public override double GetTime()
        {
            // Divides the length of the path from the previous behavior's position to this
            // behavior's center (converted from cm with 0.01) by the speed; a 5 m length at 2 m/s
            // gives 2.5 s. A speed of zero yields an infinite or NaN double.
            return Geometry.calculateLength(new List<EVector3D> { LastMissionBehaviourPosition(), GetCenterPositionENZ_cm() * 0.01 }, false) / EModel.speed_mps;
        }

        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);
            // GetPoints_m always returns one point, so Last never throws; the null check only
            // guards a null element.
            var last = GetPoints_m().Last();
            if (last != null)
            {
                glp.DrawPolyline(GetPoints_m());
                glp.DrawString(last, "Move");
            }
        }
    }
}
