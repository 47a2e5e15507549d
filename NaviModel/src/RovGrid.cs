/*
 * Defines a back-and-forth grid survey behaviour: it keeps the grid parameters in a RovGridModel,
 * shows them in a settings form, saves and loads them through ESerializer, exports them as a Route
 * XML element and draws the planned path. The path is not built on demand. OnTimer hashes the
 * geometry inputs and, when they change, rebuilds _line through getPath. GetPoints_m, GetTime and
 * DrawGL then read that stored line. Path points are kept in centimetres and scaled to metres when
 * read. The depth and minDepthorAltitude fields serve both z modes, and zmode decides which label
 * each one gets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.Utils;
using System.Xml;
using System.Xml.Linq;
#region Armada
using Alvetro;
using SelroNor;
using static SelroNor.AutoControl;
using OpenTK; 
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using CaltaTec;
using Alvetro.Utils;
using System.Globalization;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionTypes;
#endregion

namespace NaviModel
{
    public class RovGrid : RovMission.MissionBehavior, MissionPlan.Behaviors.iSaberToothBehavior
    {
        #region Variable

        /// <summary>
        /// Casts the base model on every access, so the base must hold a RovGridModel; any other
        /// model type makes the getter throw InvalidCastException.
        /// </summary>
        public NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGridModel EModel { get { return (NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovGridModel)base.EModel; } set { base.EModel = value; } }
        
        #endregion

        // We need these for drawing and mission generation.
        private NMReference<Waypoint> waypointRef = new NMReference<Waypoint>();
        /// <summary>
        /// Holds the last computed path in centimetres, replaced only by OnTimer. Until the first
        /// rebuild it is empty, so GetPoints_m falls back to the previous behaviour's position.
        /// </summary>
        private EPolyline3D _line = new EPolyline3D(0.01);           // [m]

        #region Constructor
        public RovGrid() : base()
        {
            // Must run before the assignments below, because the EModel getter casts base.EModel
            // and would fail on the plain base model.
            EModel = new RovGridModel(base.EModel);

            EModel.speed_mps = 1.0;
            EModel.obstacleAvoidance = true;
            EModel.zmode = "depth";
            EModel.depth = 1.0;
            EModel.minDepthorAltitude = 1.0;
            EModel.AvoidanceRadius_m  = 5.0;
            // These defaults apply to new instances; Serialize supplies its own defaults, such as
            // 15 m legs, 5 m steps and 2 legs, when loaded data lacks a key.
            EModel.SluggishnessPercent = 50;
        }
        #endregion

        #region Implementation of MissionBehavior
        /// <summary>
        /// Static so callers can get the type key without an instance; GetTypeName returns the same
        /// string.
        /// </summary>
        public static string s_GetTypeName() { return "GridBehavior"; }
        public override string GetTypeName() { return RovGrid.s_GetTypeName(); }
        public Waypoint WaypointPosition { get { return waypointRef.Target; } }
        public override bool isvalid() { return WaypointPosition != null; }
        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, this.OnSettings, "Armada_settings_icon"));

            // The upload action is added after Settings, so it appears later in the header action
            // list.
            Mission.GetUploadAction(this, ac);
        }
        protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
        {
            // Position
            AutoFormObjectSelecter.Selectable<Waypoint>(v, "Position", waypointRef, "Waypoint", true);

            // Only the waypoint selector is offered outside a SaberTooth parent; every other grid
            // parameter is editable only when such a parent exists.
            if (getParent<SaberTooth>() != null)
            {
                v.Check2("Obstacle Avoidance", () => { return EModel.obstacleAvoidance; }, (newValue) => { EModel.obstacleAvoidance = newValue; });
                // The numbers passed to GetError give the accepted range, here 5 to 25 for the
                // radius.
                v.JekDoubleXY("Avoidance Radius", () => { return EModel.AvoidanceRadius_m; }, (newValue) => { EModel.AvoidanceRadius_m = newValue; }, 
                    MissionPlanningUtils.GetError(EModel.AvoidanceRadius_m, 5.0, 25.0), true, -1, null);

                v.Int("Sluggishness Percent", () => { return EModel.SluggishnessPercent; }, (newValue) => { EModel.SluggishnessPercent = newValue; }, "%", 1.0, 
                    MissionPlanningUtils.GetError(EModel.SluggishnessPercent, 0.0, 90.0));

                // Speed
                v.JekDoubleSpeed("Speed", () => { return EModel.speed_mps; }, (newValue) => { EModel.speed_mps = newValue; }, 
                    MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0.0, 20.0));

                // The depth/altitude branch below reads zmode when this method runs, so the labels
                // shown follow the value at that moment.
                v.Combo("Z Mode", ()=> { return EModel.zmode; }, (newValue) => { EModel.zmode = newValue; }, new string[] { "depth", "altitude" }, true);

                if (EModel.zmode == "depth")
                {
                    // In depth mode, depth is the target depth (0–3000) and minDepthorAltitude is
                    // a minimum altitude (1–80).
                    v.JekDoubleZ("Depth", () => { return EModel.depth; }, (newValue) => { EModel.depth = newValue; }, 
                        MissionPlanningUtils.GetError(EModel.depth, 0.0, 3000.0), true, -1, null);
                    v.JekDoubleZ("Min Altitude", () => { return EModel.minDepthorAltitude; }, (newValue) => { EModel.minDepthorAltitude = newValue; }, 
                        MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 1.0, 80.0), true, -1, null);
                }
                else
                {
                    // In altitude mode the same two fields are reused: depth becomes the altitude
                    // (0–80) and minDepthorAltitude the maximum depth (0–3000).
                    v.JekDoubleZ("Altitude", () => { return EModel.depth; }, (newValue) => { EModel.depth = newValue; }, 
                        MissionPlanningUtils.GetError(EModel.depth, 0.0, 80.0), true, -1, null);
                    v.JekDoubleZ("Max Depth", () => { return EModel.minDepthorAltitude; }, (newValue) => { EModel.minDepthorAltitude = newValue; }, 
                        MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 0.0, 3000.0), true, -1, null);
                }
                // Heading
                v.Double("Heading First Line (deg)", () => { return EModel.Heading_deg; }, (newValue) => { EModel.Heading_deg = newValue; }, "deg", 1.0, 
                    MissionPlanningUtils.GetError(EModel.Heading_deg, 0.0, 360.0));

                v.JekDoubleXY("Leg Length", () => { return EModel.SurveyedLegLength; }, (newValue) => { EModel.SurveyedLegLength = newValue; }, 
                    MissionPlanningUtils.GetError(EModel.SurveyedLegLength, 0.0, 10000.0), true, -1, null);
                v.JekDoubleXY("Step Width", () => { return EModel.StepWidth; }, (newValue) => { EModel.StepWidth = newValue; }, 
                    MissionPlanningUtils.GetError(EModel.StepWidth, 0.0, 10000.0), true, -1, null);
                // The leg count accepts 1 to 1000. getPath emits 2 points per leg, so this also
                // bounds the path's size.
                v.Int("Number of Legs", () => { return EModel.NoOfLegs; }, (newValue) => { EModel.NoOfLegs = newValue; }, MissionPlanningUtils.GetError(EModel.NoOfLegs, 1.0, 1000.0));
                v.Check2("Port Direction", () => { return EModel.portDirection; }, (newValue) => { EModel.portDirection = newValue; });
            }
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // Position
            ser.SerializeReference(this.waypointRef, "Waypoint");

            // Each call pairs a getter and setter with a key and a default, so one method handles
            // both writing and reading. The final argument is the value used when the key is
            // absent.
            ser.SerializeDouble(() => { return EModel.speed_mps; }, (newValue) => { EModel.speed_mps = newValue; }, "Speed", 1.0);
            ser.SerializeBool(() => { return EModel.obstacleAvoidance; }, (newValue) => { EModel.obstacleAvoidance = newValue; }, "ObstacleAvoidance", true);
            ser.SerializeDouble(() => { return EModel.Heading_deg; }, (newValue) => { EModel.Heading_deg = newValue; }, "Heading", 0.0);
            ser.SerializeString(() => { return EModel.zmode; }, (newValue) => { EModel.zmode = newValue; }, "zmode", "depth");
            // The obstacleAvoidance flag is written a second time here under a lower-case key, so
            // both keys carry the same value.
            ser.SerializeBool(() => { return EModel.obstacleAvoidance; }, (newValue) => { EModel.obstacleAvoidance = newValue; }, "obstacleAvoidance", true);
            ser.SerializeDouble(() => { return EModel.depth; }, (newValue) => { EModel.depth = newValue; }, "Depth", 1.0);
            ser.SerializeDouble(() => { return EModel.minDepthorAltitude; }, (newValue) => { EModel.minDepthorAltitude = newValue; }, "MinDepthMaxAltitude", 1.0);
            ser.SerializeDouble(() => { return EModel.SurveyedLegLength; }, (newValue) => { EModel.SurveyedLegLength = newValue; }, "SurveyedLegLength", 15.0);
            ser.SerializeDouble(() => { return EModel.StepWidth; }, (newValue) => { EModel.StepWidth = newValue; }, "StepWidth", 5.0);
            ser.SerializeInt(() => { return EModel.NoOfLegs; }, (newValue) => { EModel.NoOfLegs = newValue; }, "NoOfLegs", 2);
            ser.SerializeBool(() => { return EModel.portDirection; }, (newValue) => { EModel.portDirection = newValue; }, "PortDirection", true);
            ser.SerializeDouble(() => { return EModel.AvoidanceRadius_m; }, (newValue) => { EModel.AvoidanceRadius_m = newValue; }, "AvoidanceRadius", 5.0);
            ser.SerializeInt(() => { return EModel.SluggishnessPercent; }, (newValue) => { EModel.SluggishnessPercent = newValue; }, "SluggishnessPercent", 50);
        }


        public static string GetMenuName() { return "Grid"; }

        #endregion

        #region XML
        /// Exporting content of Grid behaviour
        public System.Xml.Linq.XElement GetSaberToothExportString()
        {
            // Position in worldspace. 
            if (WaypointPosition == null) return null;
            // The waypoint centre comes in centimetres; multiplying by 0.01 gives metres for the
            // geodesy conversion that follows.
            EVector3D posENZ_m = WaypointPosition.GetCenterPositionENZ_cm() * 0.01;

            // Convert to Lat/Lon
            EVector2D posLatLon_deg = MissionPlanningUtils.EVector3dToWGS84_deg(GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(posENZ_m));

            // Convert to [Knots].
            double speed_knots = EUtil.mps2knots(EModel.speed_mps);

            // The root Route element carries the behaviour id, a fixed type of "Grid" and the
            // model name. Grid settings, events and avoidance values are attached beneath it.
            XElement element = new XElement("Route",
                new XAttribute("id", Id), new XAttribute("type", "Grid"), new XAttribute("name", EModel.Name));

            // Latitude comes from y and longitude from x of the converted vector. Both use seven
            // decimals, and the invariant culture keeps a dot as the decimal separator whatever
            // the machine locale.
            XElement gridElement = new XElement("Grid",
                // empty for now
                new XAttribute("name", ""),
                // <Latitude>56.2660623</Latitude>
                new XElement("Latitude", posLatLon_deg.y.ToString("F7", CultureInfo.InvariantCulture)),
                // <Longitude>9.5365055</Longitude>
                new XElement("Longitude", posLatLon_deg.x.ToString("F7", CultureInfo.InvariantCulture)),

                // <SpeedKnots>4</SpeedKnots>
                new XElement("SpeedKnots", speed_knots.ToString("F2", CultureInfo.InvariantCulture)));

            // <HeadingDeg>0.000000</HeadingDeg>
            gridElement.Add(new XElement("HeadingDeg", EModel.Heading_deg.ToString(CultureInfo.InvariantCulture)));

            // <Depth>3.000000</Depth>
            // <MinAltitude>1.000000</MinAltitude>
            if (EModel.zmode == "depth")
            {
                // Only the exact string "depth" selects Depth/MinAltitude; any other zmode value
                // writes the same two fields as Altitude/MaxDepth.
                gridElement.Add(new XElement("Depth", EModel.depth.ToString(CultureInfo.InvariantCulture)),
                    new XElement("MinAltitude", EModel.minDepthorAltitude.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                gridElement.Add(new XElement("Altitude", EModel.depth.ToString(CultureInfo.InvariantCulture)),
                    new XElement("MaxDepth", EModel.minDepthorAltitude.ToString(CultureInfo.InvariantCulture)));
            }
            // <LegLength>30.000000</LegLength>
            gridElement.Add(new XElement("LegLength", EModel.SurveyedLegLength.ToString(CultureInfo.InvariantCulture)));

            // <StepWidth>8.000000</StepWidth>
            gridElement.Add(new XElement("StepWidth", EModel.StepWidth.ToString(CultureInfo.InvariantCulture)));

            // <NumberOfLegs>2</NumberOfLegs>
            gridElement.Add(new XElement("NumberOfLegs", EModel.NoOfLegs.ToString(CultureInfo.InvariantCulture)));

            // <PortDirection>true</PortDirection>
            gridElement.Add(new XElement("PortDirection", EModel.portDirection));


            // <BeginLeg>
            XElement beginLeg = new XElement("BeginLeg",
                // empty for now
                new XAttribute("name", ""));
            // The instrument names passed to the helper decide which instrument settings appear
            // inside BeginLeg.
            var instruments = new List<string>()
            {
                "EdgeTech", "LightCAM", "LightPU", "LightSBU", "LightPL", "LightSBL",
                "Camera1", "Camera2", "Camera3", "Camera4", "Camera5", "R2Sonic"
            };
            beginLeg.Add(GetInstrumentsSettingsExportSaberTooth(instruments));
            gridElement.Add(beginLeg);

            // <EndLeg>
            XElement endLeg = new XElement("EndLeg",
                // empty for now
                new XAttribute("name", ""));
            // The list is reassigned for each section, so each helper call sees only the names set
            // just before it.
            instruments = new List<string>()
            {
                "EdgeTech", "R2Sonic"
            };
            endLeg.Add(GetInstrumentsSettingsExportSaberTooth(instruments));
            gridElement.Add(endLeg);

            // Tilt
            instruments = new List<string>()
            {
                "EdgeTech", "R2Sonic", "Tilt"
            };
            // Unlike BeginLeg and EndLeg, these settings are added straight to the Grid element,
            // with no wrapping element.
            gridElement.Add(GetInstrumentsSettingsExportSaberTooth(instruments));


            // Power channel settings
            instruments = new List<string>()
            {
                "LightCAM", "LightPU", "LightSBU", "LightPL", "LightSBL",
                "Camera1", "Camera2", "Camera3", "Camera4", "Camera5", "EdgeTech", "R2Sonic", "Tilt"
            };
            // The power channel list adds Tilt to the BeginLeg cameras, lights and sonars, and
            // drops nothing from them.
            gridElement.Add(GetInstrumentsExportStringSaberToothPowerChannels(instruments));

            // Data capture settings
            instruments = new List<string>()
            {
                "DVL", "R2SONIC", "EDGETECH"
            };
            // These data-capture names are upper-case and are passed to the helper exactly as
            // written.
            gridElement.Add(GetInstrumentsSettingsExportSaberTooth(instruments));

            // Grid is attached to Route only after all its children are built, so it precedes the
            // elements added below.
            element.Add(gridElement);


            // ObstacleAvoidance - defect 0015572
            element.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));

            // FinishedEvents
            instruments = new List<string>()
            {
                "LightCAM", "LightPU", "LightSBU", "LightPL", "LightSBL",
                "Camera1", "Camera2", "Camera3", "Camera4", "Camera5", "EdgeTech", "R2Sonic"
            };
            element.Add(GetInstrumentsFinishedEventsExportSaberTooth(instruments));
            element.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());


            // The event elements are always built, but they are added only when the model holds at
            // least one SaberTooth event.
            List<XElement> behaviorsElement = GetSaberToothEvents();
            if (EModel.sabertoothEvents.Any())
            {
                foreach (XElement ele in behaviorsElement)
                {
                    element.Add(ele);
                }
            }

            // Added in 4.10.1
            element.Add(new XElement("AvoidanceRadius", EModel.AvoidanceRadius_m.ToString(CultureInfo.InvariantCulture)));
            // Both values are written as the last children of Route, after the events.
            element.Add(new XElement("SluggishnessPercent", EModel.SluggishnessPercent.ToString(CultureInfo.InvariantCulture)));
            return element;
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Returns the stored path in metres. With no path yet, it returns a single point at the
        /// previous behaviour's position, so callers never get an empty list.
        /// </summary>
        public override List<EVector3D> GetPoints_m()
        {
            if (_line == null || _line.m_vPoints.Count == 0)
                return new List<EVector3D>() { LastMissionBehaviourPosition() };

            return Geometry.scale(_line.m_vPoints, 0.01);
        }

        public override double GetTime()
        {
            List<EVector3D> wps_m = GetPoints_m();
            double length = Geometry.calculateLength(wps_m, false);
            // Path length in metres divided by speed in metres per second gives seconds. Depth and
            // turn time play no part.
            return length / EModel.speed_mps;
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            EPolyline3D line = _line;
            if (line != null)
            {
                // Pushing the line attribute bit lets the width change be undone by PopAttributes,
                // so later drawing keeps its own line width.
                eGl.PushAttributes(eGl.AttributeMask.LineBit);
                eGl.LineWidth(getCurrentLineWidth(this,1.0));

                line.m_bDrawAttributeDirection = true;
                line.SetColor(Color.LightBlue);

                line.DrawGL(Glp);
                eGl.PopAttributes();
                Glp.drawStartAndEndPoints(line);
            }
        }
        /// <summary>
        /// Builds the grid corners relative to the waypoint, in centimetres. Leg i runs along the
        /// second axis, positive for even i and negative for odd i. Between legs, a step along the
        /// first axis is negative when portDirection is set. Example: 2 legs, 15 m legs, 5 m step,
        /// port set, heading 0 gives S, S+(0,1500,0), S+(-500,1500,0), S+(-500,0,0). N legs give 2N
        /// points, and N ≤ 0 gives only the start point.
        /// </summary>
        private EPolyline3D getPath()
        {
            EVector3D wp = WaypointPosition?.GetCenterPositionENZ_cm();
            EVector3D start = wp;
            // With no waypoint, an empty polyline is returned, which makes GetPoints_m use its
            // fallback point.
            if (wp == null)
                return new EPolyline3D(1.0);

            List<EVector3D>  points = new List<EVector3D>();
            points.Add(start);
            int noOfLegs = EModel.NoOfLegs;
            for (int i = 0; i < noOfLegs; i++)
            {
                // from a northerly perspective  for normal exit legs first move east on port, on starboard it moves west.
                // if even leg then east - if odd leg then west 1->-1, -1->1
                int eastOrWest = ((i % 2) == 0) ? 1 : -1;
                EVector3D firstLegExitStep = new EVector3D(0,eastOrWest*(EModel.SurveyedLegLength * 100),0);
                EVector3D stepNext = points.Last() + firstLegExitStep;
                points.Add(stepNext);
                // then from normal exit point move north one leg width.
                if (i!= EModel.NoOfLegs-1)
                {
                    int portDirection = EModel.portDirection ? -1 : 1;
                    EVector3D nextLegBeginingStep = new EVector3D(EModel.StepWidth * 100 * portDirection, 0, 0);
                    stepNext = points.Last() + nextLegBeginingStep;
                    points.Add(stepNext);
                }
            }
            // Turn points in relation to start point
            for (int i = 1; i < points.Count; i++)
            {
                var rotate_dir = points[i] - start;
                // Every point but the start is rotated by the heading about the vertical axis
                // through the start, so the whole grid pivots on the waypoint.
                points[i] = (rotate_dir.rotate(EModel.Heading_deg, new EVector3D(0, 0, 1))) + start;
            }
            EPolyline3D path = new EPolyline3D(points, 0.01);
            return path;
        }
        public override bool OnTimer(int ticks)
        {
            // Dirty check
            Hash h = new Hash();
            h.add(EModel.NoOfLegs);
            h.add(EModel.StepWidth);
            h.add(EModel.SurveyedLegLength);
            h.add(EModel.portDirection);
            h.add(EModel.Heading_deg);
            EVector3D wp = WaypointPosition?.GetCenterPositionENZ_cm();
            // Waypoint x and y are truncated to whole centimetres, so moves under 1 cm may not
            // change the hash. The waypoint's z is not hashed at all. int.MinValue marks a missing
            // waypoint.
            h.add((int)(wp != null ? wp.x : int.MinValue));
            h.add((int)(wp != null ? wp.y : int.MinValue));

            // The hash is compared with the value stored under key "AA" for this object. The path,
            // its attribute array and the redraw happen only when the hash differs.
            if (DirtyCheck.begin(this, "AA")
                .add(h.val)
                .isDirty())
            {
                _line = getPath();
                // The attribute array is recomputed from the new points, so it always matches the
                // current path. DrawGL then draws the line with direction marks.
                _line.m_aAttributeArray = Geometry.calculateDal(_line.m_vPoints);
                
                Refresh(this);
            }
            return base.OnTimer(ticks);
        }

        #endregion
    }
}
