/*
 * Models a move to an absolute position, given either by typed x, y, z values or by a referenced
 * Waypoint; whenever a waypoint is set, every exporter uses its center instead of the typed
 * values. The exporters convert the local east/north position in meters to longitude/latitude
 * through the data model's geodesy and emit it as Spice or Flatfish command text or as a
 * GlobalWaypoint XML element. The settings form and the serializer share the model fields and
 * waypointRef, so a waypoint picked in the form is also saved. Planning time and drawn points come
 * from the behavior's own center position rather than from the typed coordinates.
 */
namespace NaviModel
{
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.MGeometry;
    using Alvetro.Common.Utils;
    using static SelroNor.AutoControl;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Alvetro.Utils;
    using CaltaTec;
    using NaviModel.ActionItems;
    using NaviModel.MissionPlan.Behaviors;
    using NaviModel.MissionPlan.BusinessLogic;
    using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
    using NaviModel.RovMission;

    public class RovMoveAbs : MissionBehavior, ISpiceBehavior, IFlatFishBehavior
    {
        /// <summary>
        /// Typed view of the base model; the getter cast throws if base.EModel holds another model
        /// type.
        /// </summary>
        new public RovMoveAbsModel EModel
        {
            get
            {
                return (RovMoveAbsModel)(base.EModel);
            }
            set
            {
                base.EModel = value;
            }
        }

        public RovMoveAbs()
        {
            // Defaults match the fallbacks in Serialize, so a new behavior and one loaded without
            // these keys start alike.
            EModel = new(base.EModel)
            {
                _x = 0,
                _y = 0,
                _z = 0,
                useAttitudeControl = false,
                heading = 0,
                zmode = "depth",
                speed_mps = 1
            };
        }
        public static new string s_GetTypeName()
        {
            return "MoveAbsBehavior";
        }
        public override string GetTypeName() { return s_GetTypeName(); }


        /// <summary>
        /// Optional link to a Waypoint; when its Target is non-null the exporters take the
        /// waypoint's center and ignore _x, _y and _z.
        /// </summary>
        private NMReference<Waypoint> waypointRef = new();

        /// <summary>
        /// Runs the parameterless constructor first, so EModel here is the wrapped model with its
        /// defaults.
        /// </summary>
        public RovMoveAbs(double x, double y, double z) : this()
        {
            // Only the coordinates are overwritten; speed, heading, zmode and attitude control
            // keep the defaults set by the parameterless constructor.
            EModel._x = x;
            EModel._y = y;
            EModel._z = z;
        }
        /// <summary>
        /// Null when no waypoint has been picked or the reference has no target.
        /// </summary>
        public Waypoint WaypointPosition { get { return waypointRef.Target; } }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new NaviModel.ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon")); // open Settings 
            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(Handler v)
        {
            v.JekDoubleSpeed("Speed", () => EModel.speed_mps, newValue => EModel.speed_mps = newValue);
            string zUnit = "Z"; if (EModel.zmode == "altitude") { zUnit = "Zc"; }
            // After the waypoint picker is added, the handler is marked dirty when DirtyCheck,
            // keyed "RovMoveAbsWaypoint", reports the selected waypoint's name as changed; the
            // name is read as an empty string when nothing is selected.
            AutoFormObjectSelecter.Selectable(v, "Position", waypointRef, "Waypoint", true);
            bool hasChanged = DirtyCheck.begin(this, "RovMoveAbsWaypoint")
                .add(waypointRef?.Target?.Name ?? "")
                .isDirty();

            if (hasChanged)
            {
                v.dirty = true;
            }
            // The typed X/Y/Z fields are shown only without a waypoint; their values stay in the
            // model and are still serialized while hidden.
            if (waypointRef?.Target == null)
            {
                v.JekDoubleXY("X", () => EModel._x, newValue => EModel._x = newValue);
                v.JekDoubleXY("Y", () => EModel._y, newValue => EModel._y = newValue);
                v.DoubleWithZUnit(zUnit, () => EModel._z, newValue => EModel._z = newValue);
            }

            v.Check2("Attitude Control", () => EModel.useAttitudeControl, newValue => EModel.useAttitudeControl = newValue);
            if (EModel.useAttitudeControl)
            {
                // The form label says "Relative Heading", but the value is written unchanged into
                // the absolute move's command.
                v.Int("Relative Heading", () => EModel.heading, newValue => EModel.heading = newValue);
            }
            v.Combo("Z Mode", () => EModel.zmode, newValue => EModel.zmode = newValue, new string[] { "depth", "altitude" });
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The reference and the typed coordinates are both saved, so clearing the waypoint
            // later falls back to the stored x, y, z.
            ser.SerializeReference(waypointRef, "Waypoint");
            ser.SerializeDouble(() => EModel._x, newValue => EModel._x = newValue, "x", 0);
            ser.SerializeDouble(() => EModel._y, newValue => EModel._y = newValue, "y", 0);
            ser.SerializeDouble(() => EModel._z, newValue => EModel._z = newValue, "z", 0);
            ser.SerializeDouble(() => EModel.speed_mps, newValue => EModel.speed_mps = newValue, "Speed", 1);
            ser.SerializeInt(() => EModel.heading, newValue => EModel.heading = newValue, "RelativeHeading", 0);

            ser.SerializeString(() => EModel.zmode, newValue => EModel.zmode = newValue, "zmode", "depth");
            ser.SerializeBool(() => EModel.useAttitudeControl, newValue => EModel.useAttitudeControl = newValue, "AttitudeControl", false);
        }

        public override bool isvalid() { return true; }
        /// <summary>
        /// Example: attitude control on, heading 90, zmode "depth" gives "GDPMOVE_I [&lt;lon&gt;,
        /// &lt;lat&gt;, &lt;z&gt;,90, &lt;speed in knots&gt;]"; unlike RovMove, the heading is
        /// joined with "," and no space, and the coordinates are not rounded.
        /// </summary>
        public string GetSpiceExportString()
        {
            string moveString = "MOVE";
            string attControl = "";
            string heading = "";
            if (EModel.useAttitudeControl)
            {
                attControl = "_I";
                heading = "," + EModel.heading.ToString(CultureInfo.InvariantCulture);
            }
            string posControl = "GDP";
            if (EModel.zmode == "altitude")
            {
                posControl = "GAT";
            }

            string mode = posControl + moveString + attControl;
            EVector3D pos_m = new EVector3D(EModel._x, EModel._y, EModel._z);
            if (WaypointPosition != null)
            {
                // Waypoint centers are stored in centimeters, so they are scaled to meters before
                // the geodesy conversion, which takes meters.
                pos_m = WaypointPosition.GetCenterPositionENZ_cm() * ECoreConstants.centiMeter2Meter;
            }

            double speed_knot = EUtil.mps2knots(EModel.speed_mps);

            // X and Y of the result are written as the first two parameters and Z as the third,
            // each in invariant culture so the decimal separator is always a point.
            var lonLatDep = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pos_m);
            string parameters = "[" + lonLatDep.X.ToString(CultureInfo.InvariantCulture) + ", " + lonLatDep.Y.ToString(CultureInfo.InvariantCulture) + ", " + lonLatDep.Z.ToString(CultureInfo.InvariantCulture) + heading.ToString(CultureInfo.InvariantCulture) + ", " + speed_knot.ToString(CultureInfo.InvariantCulture) + "]";
            string spiceExportString = mode + " " + parameters;

            string instrString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrString))
            {
                spiceExportString = "SIGNAL " + instrString + "\n" + spiceExportString;
            }
            return spiceExportString;
        }

        public static new string GetMenuName()
        {
            return "Move(Abs)";
        }

        /// <summary>
        /// Builds a GlobalWaypoint element with the behavior's Id and model Name as attributes, and
        /// latitude and longitude to seven decimals; no depth is written. Event elements are
        /// appended only when the model's sabertoothEvents list is non-empty.
        /// </summary>
        public XElement GetSaberToothExportString()
        {
            EVector3D pos_m = new(EModel._x, EModel._y, EModel._z);
            if (WaypointPosition != null)
            {
                pos_m = WaypointPosition.GetCenterPositionENZ_cm() * ECoreConstants.centiMeter2Meter;
            }
            // The 3D geodesy result is reduced to a 2D vector whose y is written as Latitude and x
            // as Longitude.
            EVector2D lonLatDep = MissionPlanningUtils.EVector3dToWGS84_deg(GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pos_m));

            XElement globalWaypoint = new("GlobalWaypoint",
                new XAttribute("id", Id),
                new XAttribute("name", EModel.Name),
                new XElement("Latitude", lonLatDep.y.ToString("F7", CultureInfo.InvariantCulture)),
                new XElement("Longitude", lonLatDep.x.ToString("F7", CultureInfo.InvariantCulture))
            );

            var sabertoothEvents = GetSaberToothEvents();
            // The emptiness check reads EModel.sabertoothEvents, while the loop adds the elements
            // returned by GetSaberToothEvents.
            if (EModel.sabertoothEvents.Any())
            {
                foreach (XElement eventElement in sabertoothEvents)
                {
                    globalWaypoint.Add(eventElement);
                }

            }

            return globalWaypoint;
        }

        /// <summary>
        /// Uses "DPT"/"ALT" without the "G" prefix of the Spice modes, "_ATT" for attitude control,
        /// and "INSTRUMENTS" for the instrument line; otherwise it matches the Spice export.
        /// </summary>
        public string GetFlatfishExportString()
        {
            string moveString = "MOVE";
            string attControl = "";
            string heading = "";
            if (EModel.useAttitudeControl)
            {
                attControl = "_ATT";
                heading = "," + EModel.heading.ToString(CultureInfo.InvariantCulture);
            }
            string posControl = "DPT";
            if (EModel.zmode == "altitude")
            {
                posControl = "ALT";
            }

            string mode = posControl + moveString + attControl;
            EVector3D pos_m = new EVector3D(EModel._x, EModel._y, EModel._z);
            if (WaypointPosition != null)
            {
                pos_m = WaypointPosition.GetCenterPositionENZ_cm() * ECoreConstants.centiMeter2Meter;
            }

            double speed_knot = EUtil.mps2knots(EModel.speed_mps);

            EVector3D wgs84_degrees = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pos_m);
            string parameters = "[" + wgs84_degrees.X.ToString(CultureInfo.InvariantCulture) + ", " + wgs84_degrees.Y.ToString(CultureInfo.InvariantCulture) + ", " + wgs84_degrees.Z.ToString(CultureInfo.InvariantCulture) + heading + ", " + speed_knot.ToString(CultureInfo.InvariantCulture) + "]";
            string flatfishExportString = mode + " " + parameters;

            string instrString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrString))
            {
                flatfishExportString = "INSTRUMENTS " + instrString + "\n" + flatfishExportString;
            }

            return flatfishExportString;
        }

        public override List<EVector3D> GetPoints_m()
        {
            // Converts the behavior's own center from centimeters to meters rather than using the
            // typed coordinates, so it can differ from what the exporters send.
            List<EVector3D> points = new List<EVector3D> { GetCenterPositionENZ_cm() * ECoreConstants.centiMeter2Meter };

            return points;
        }

        public override double GetTime()
        {
            // Travel time is the length from the previous behavior's position to this center in
            // meters divided by speed; zero speed yields an infinite or NaN double.
            return Geometry.calculateLength(new List<EVector3D> { LastMissionBehaviourPosition(), GetCenterPositionENZ_cm() * ECoreConstants.centiMeter2Meter }, false) / EModel.speed_mps;
        }
    }
}
