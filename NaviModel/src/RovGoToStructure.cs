/*
 * Defines a mission behavior that sends an ROV to a structure position and hovers there. The
 * target position comes from a linked waypoint when one is set, and from manual X/Y/Z otherwise.
 * The EModel holds the settings: depth or altitude mode, speed, obstacle avoidance, search radius,
 * distance threshold, heading and hover time. The settings form writes these values, the
 * serializer stores them, and the SaberTooth export turns them into a Route XML element. The
 * settings form shows fields only when the behavior sits under a SaberTooth parent.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.MissionPlan.MissionTypes;
using Alvetro.MGeodesy.Definitions;
using NaviModel.MissionPlan;
using static NaviModel.Mission;

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace NaviModel
{
    public class RovGoToStructure : RovMission.MissionBehavior, iSaberToothBehavior
    {
        /// <summary>
        /// Hides the base EModel with the typed model. The explicit cast throws
        /// InvalidCastException if the base holds a model of another type, so the constructor must
        /// install a RovGoToStructureModel first.
        /// </summary>
        public new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGoToStructureModel EModel
        {
            get
            {
                return (MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGoToStructureModel)base.EModel;
            }
            set
            {
                base.EModel = value;
            }
        }

        /// <summary>
        /// Optional link to a waypoint. While its Target is set, the waypoint's centre replaces the
        /// manual X/Y in the export, and replaces X/Y/Z in GetPoints_m.
        /// </summary>
        private NMReference<Waypoint> waypointRef = new NMReference<Waypoint>();
        public RovGoToStructure() : base()
        {
            // Wraps the model the base constructor created. Each default here matches the default
            // the serializer passes for the same field. UseHeading and UseHoverTime are not set
            // here; the serializer defaults both to false.
            EModel = new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGoToStructureModel(base.EModel)
            {
                _x = 0,
                _y = 0,
                _z = 0,
                heading = 0,
                zmode = "depth",
                speed_mps = 1,
                obstacleAvoidance = true,
                SearchAreaRadius = 25,
                DistanceThreshold = 5,
                HoverTime = 0,
                AvoidanceRadius_m = 5,
                minDepthorAltitude = 1.5,
            };
        }

        /// <summary>
        /// Static so the name can be read without an instance; GetTypeName returns the same string
        /// for instances.
        /// </summary>
        public new static string s_GetTypeName()
        {
            return "GoToStructureBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public new static string GetMenuName()
        {
            return "Go To Structure";
        }

        public Waypoint WaypointPosition => waypointRef.Target;

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            // Adds a Settings entry that calls OnSettings, then the shared mission upload action
            // for this behavior.
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
        {
            // Without a SaberTooth ancestor, the handler receives no fields at all.
            var saberToothParent = base.getParent<SaberTooth>();
            if (saberToothParent != null)
            {
                AutoFormObjectSelecter.Selectable(v, "Position", waypointRef, "Waypoint", true);
                // Keys the check on the linked waypoint's name, with an empty string when nothing
                // is linked. Linking, unlinking or switching waypoints therefore changes the value
                // and sets v.dirty.
                if (DirtyCheck.begin(this, "RovMoveAbsWaypoint") // Need to be called once before DirtyCheck.add
                    .add(waypointRef?.Target?.Name ?? "")
                    .isDirty())
                {
                    v.dirty = true;
                }


                // Manual X/Y are offered only when no waypoint is linked, because a linked
                // waypoint's centre overrides them.
                if (waypointRef?.Target == null)
                {
                    v.JekDoubleXY("X", () => EModel._x, (newValue) => EModel._x = newValue);
                    v.JekDoubleXY("Y", () => EModel._y, (newValue) => EModel._y = newValue);
                }

                v.Combo("Z Mode", () => EModel.zmode, (newValue) => EModel.zmode = newValue, new string[] { "depth", "altitude" });

                // The same two fields change meaning with the mode. In depth mode, _z is depth
                // (0–3000) and minDepthorAltitude is minimum altitude (1–80); in altitude mode the
                // ranges swap. Switching modes keeps the values, so a depth of 200 becomes an
                // altitude of 200, which is outside the 1–80 range passed to GetError.
                if (EModel.zmode == "depth")
                {
                    v.JekDoubleZ("Depth", () => EModel._z, (newValue) => EModel._z = newValue, MissionPlanningUtils.GetError(EModel._z, 0, 3000));
                    v.JekDoubleZ("Min Altitude", () => EModel.minDepthorAltitude, (newValue) => EModel.minDepthorAltitude = newValue, MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 1, 80));
                }
                else
                {
                    v.JekDoubleZ("Altitude", () => EModel._z, (newValue) => EModel._z = newValue, MissionPlanningUtils.GetError(EModel._z, 1, 80));
                    v.JekDoubleZ("Max Depth", () => EModel.minDepthorAltitude, (newValue) => EModel.minDepthorAltitude = newValue, MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 0, 3000));
                }

                v.JekDoubleSpeed("Speed", () => EModel.speed_mps, (newValue) => EModel.speed_mps = newValue, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));
                v.Check2("Obstacle Avoidance", () => EModel.obstacleAvoidance, newValue => EModel.obstacleAvoidance = newValue);
                v.JekDoubleXY("Avoidance Radius", () => EModel.AvoidanceRadius_m, newValue => EModel.AvoidanceRadius_m = newValue,
                    MissionPlanningUtils.GetError(EModel.AvoidanceRadius_m, 5, 25));
                v.Check2("Use Heading", () => EModel.UseHeading, newValue => EModel.UseHeading = newValue, true, true);
                if (EModel.UseHeading)
                {
                    // Heading is edited and exported only while UseHeading is on; the stored value
                    // stays when the flag is off.
                    v.Int("Heading to structure(deg)", () => EModel.heading, (newValue) => EModel.heading = newValue, "deg", 1, MissionPlanningUtils.GetError(EModel.heading, 0, 360));
                }
                v.JekDoubleXY("Search Radius", () => EModel.SearchAreaRadius, newValue => EModel.SearchAreaRadius = newValue,
                    MissionPlanningUtils.GetError(EModel.SearchAreaRadius, 0, 30));
                v.JekDoubleXY("Distance Threshold", () => EModel.DistanceThreshold, newValue => EModel.DistanceThreshold = newValue,
                    MissionPlanningUtils.GetError(EModel.DistanceThreshold, 0, 50));
                v.Check2("Use Hover Time", () => EModel.UseHoverTime, newValue => EModel.UseHoverTime = newValue, true, true);
                if (EModel.UseHoverTime)
                {
                    // Hover time in seconds, with a range of 0 to 36000 (ten hours).
                    v.Int("Hover Time", () => EModel.HoverTime, newValue => EModel.HoverTime = newValue, "s", 1, MissionPlanningUtils.GetError(EModel.HoverTime, 0, 36000));
                }

            }
        }

        /// <summary>
        /// Base data goes first, then the waypoint reference, then each model field under its own
        /// key. The heading is stored under "RelativeHeading" while the export writes "HeadingDeg".
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference<Waypoint>(waypointRef, "Waypoint");
            ser.SerializeDouble(() => EModel._x, (newValue) => EModel._x = newValue, "x", 0);
            ser.SerializeDouble(() => EModel._y, (newValue) => EModel._y = newValue, "y", 0);
            ser.SerializeDouble(() => EModel._z, (newValue) => EModel._z = newValue, "z", 0);
            ser.SerializeDouble(() => EModel.speed_mps, (newValue) => EModel.speed_mps = newValue, "Speed", 1);
            ser.SerializeInt(() => EModel.heading, (newValue) => EModel.heading = newValue, "RelativeHeading", 0);
            ser.SerializeString(() => EModel.zmode, (newValue) => EModel.zmode = newValue, "zmode", "depth");
            ser.SerializeBool(() => EModel.obstacleAvoidance, (newValue) => EModel.obstacleAvoidance = newValue, "ObstacleAvoidance", true);
            ser.SerializeBool(() => EModel.UseHeading, (newValue) => EModel.UseHeading = newValue, "UseHeading", false);
            ser.SerializeDouble(() => EModel.SearchAreaRadius, (newValue) => EModel.SearchAreaRadius = newValue, "SearchAreaRadius", 25);
            ser.SerializeDouble(() => EModel.DistanceThreshold, (newValue) => EModel.DistanceThreshold = newValue, "DistanceThreshold", 5);
            ser.SerializeBool(() => EModel.UseHoverTime, (newValue) => EModel.UseHoverTime = newValue, "UseHoverTime", false);
            ser.SerializeInt(() => EModel.HoverTime, (newValue) => EModel.HoverTime = newValue, "HoverTime", 0);

            ser.SerializeDouble(() => EModel.minDepthorAltitude, (newValue) => EModel.minDepthorAltitude = newValue, "MinDepthOrAltitude", 1.5);
            ser.SerializeDouble(() => EModel.AvoidanceRadius_m, (newValue) => EModel.AvoidanceRadius_m = newValue, "AvoidanceRadius", 5);

        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public override bool isvalid()
        {
            return true;

        }

        /// <summary>
        /// Builds a GoToStructure element inside a Route element. Children are added in a fixed
        /// order, so moving an Add call changes the order of elements in the output.
        /// </summary>
        public XElement GetSaberToothExportString()
        {
            var realposition = new EVector3D(EModel._x, EModel._y, EModel._z);

            if (WaypointPosition != null)
            {
                // The waypoint centre is in centimetres (east, north, z); scaling by 0.01 gives
                // metres, e.g. 12345 cm east becomes 123.45 m. The exported depth or altitude
                // still comes from EModel._z, not from this z.
                realposition = WaypointPosition.GetCenterPositionENZ_cm() * 0.01;
            }

            // Latitude is the y of the converted position and longitude the x. Both are written
            // with seven decimals.
            var WGS84position = MissionPlanningUtils.EVector3dToWGS84_deg(GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(realposition));
            // In depth mode the pair is exported as Depth and MinAltitude, in altitude mode as
            // Altitude and MaxDepth. For example, altitude mode with _z 10 and minDepthorAltitude
            // 200 gives <Altitude>10</Altitude> and <MaxDepth>200</MaxDepth>.
            var DepthName = EModel.zmode == "depth" ? "MinAltitude" : "MaxDepth";
            var ZAltitudeName = EModel.zmode == "depth" ? "Depth" : "Altitude";
            // Converts metres per second to knots, e.g. 1 m/s is about 1.94 knots, written as
            // "1.94" by the F2 format.
            var speedKnots = EUtil.mps2knots(EModel.speed_mps);

            // Invariant culture keeps '.' as the decimal separator under every locale. The inner
            // name is left empty because the Route element carries EModel.Name.
            var behaviorElement = new XElement("GoToStructure",
                            new XAttribute("name", ""),
                            new XElement("Latitude", WGS84position.y.ToString("F7", CultureInfo.InvariantCulture)),
                            new XElement("Longitude", WGS84position.x.ToString("F7", CultureInfo.InvariantCulture)),
                            new XElement(ZAltitudeName, EModel._z.ToString(CultureInfo.InvariantCulture)),
                            new XElement(DepthName, EModel.minDepthorAltitude.ToString(CultureInfo.InvariantCulture)),
                            new XElement("SpeedKnots", speedKnots.ToString("F2", CultureInfo.InvariantCulture)),
                            new XElement("DistanceThreshold", EModel.DistanceThreshold.ToString(CultureInfo.InvariantCulture)));

            // The search radius is exported under the name ProximityRadius.
            behaviorElement.Add(new XElement("ProximityRadius", EModel.SearchAreaRadius.ToString(CultureInfo.InvariantCulture)));

            if (EModel.UseHoverTime)
            {
                behaviorElement.Add(new XElement("HoverTime", EModel.HoverTime.ToString(CultureInfo.InvariantCulture)));
            }
            if (EModel.UseHeading)
            {
                behaviorElement.Add(new XElement("HeadingDeg", EModel.heading.ToString(CultureInfo.InvariantCulture)));
            }

            // Instrument power channels and instrument settings go inside the behavior element;
            // their finished events go on the Route.
            behaviorElement.Add(GetInstrumentsExportStringSaberToothPowerChannels());
            behaviorElement.Add(GetInstrumentsSettingsExportSaberTooth());

            XElement rootElement = new XElement("Route",
                new XAttribute("id", Id),
                new XAttribute("type", "GoToStructure"),
                new XAttribute("name", EModel.Name),
                behaviorElement);

            // GetSaberToothEvents is always called, but its elements are appended only when the
            // model's sabertoothEvents list has entries.
            var saberToothEvents = GetSaberToothEvents();
            if (EModel.sabertoothEvents.Any())
            {
                foreach (var saberToothEvent in saberToothEvents)
                {
                    rootElement.Add(saberToothEvent);
                }
            }

            // Avoidance settings are written on the Route, not inside GoToStructure. The bool
            // content is written as "true" or "false".
            rootElement.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
            rootElement.Add(new XElement("AvoidanceRadius", EModel.AvoidanceRadius_m.ToString(CultureInfo.InvariantCulture)));
            rootElement.Add(GetInstrumentsFinishedEventsExportSaberTooth());
            rootElement.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());
            return rootElement;
        }

        /// <summary>
        /// Returns a single point in metres. With a waypoint linked, this point uses the waypoint's
        /// z as well.
        /// </summary>
        public override List<EVector3D> GetPoints_m()
        {
            EVector3D absPos = new EVector3D(EModel._x, EModel._y, EModel._z);
            if (WaypointPosition != null)
            {
                absPos = WaypointPosition.GetCenterPositionENZ_cm() * 0.01;
            }
            return new List<EVector3D>() { absPos };
        }

        /// <summary>
        /// Returns the stored hover seconds; no travel time from distance or speed is added here.
        /// </summary>
        public override double GetTime()
        {
            return EModel.HoverTime;
        }
    }
}
