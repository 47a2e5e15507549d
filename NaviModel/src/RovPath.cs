/*
 * Models a vehicle route as an ordered list of waypoint children, stored in centimetres, and turns
 * them into a metre-scale 3D path for display, timing, polyline export and XML export. Every
 * change to the points goes through setPoints or UpdateControlPoints, which resize the waypoint
 * list and then call getPath. getPath rebuilds the cached path field only when a hash of the
 * vertical settings and the control points changes. While the line editor is active, its live
 * points replace the waypoints as control points, and OnTimer writes each edit back to the
 * waypoints. GetSaberToothExportString writes the route settings, events and each waypoint, and
 * adds instrument power and settings entries to the first waypoint only.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.MissionPlan.MissionItems;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.RovMission;

namespace NaviModel
{
    public abstract class RovPath : MissionBehavior
    {
        /// <summary>
        /// Hides the base EModel with a typed view. The cast only holds because the constructor
        /// replaces the base model with a RovPathModel before anything reads it.
        /// </summary>
        new public RovPathModel EModel
        {
            get => (RovPathModel)base.EModel;
            set => base.EModel = value;
        }
        
        public RovPath() : base()
        {
            // Wraps the model the base constructor made, then sets route defaults. Most of these
            // match the fallback values used in Serialize.
            this.EModel = new RovPathModel(base.EModel)
            {
                zmode = "depth",
                speed_mps = 1,
                finalHeading_deg = 0,
                obstacleAvoidance = true,
                followTrack = true,
                AvoidanceRadius_m = 5,
                SluggishnessPercent = 50,
                VerticalValue_m = 0,
                horProxRadius_m = 1,
            };
        }
        /// <summary>
        /// Cached path in metres, built only by calculatePath through getPath. It stays null until
        /// getPath first runs, and most readers treat null as "no path".
        /// </summary>
        protected EPolyline3D path;
        /// <summary>
        /// A route needs at least two control points; null or fewer than two makes it invalid.
        /// </summary>
        public override bool isvalid()
        {
            var v = getControlPoints();
            if (v == null)
                return false;
            if (v.Count < 2)
                return false;
            return true;
        }

        /// <summary>
        /// The box is built from the metre path points and then has Scale(100) applied. It returns
        /// null while no path has been computed.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            var v = this.path?.m_vPoints;
            if (v == null)
                return null;
            var mybb = new EBoundingBox();
            mybb.Add(v);
            mybb.Scale(100);
            return mybb;
        }
        public void SetObstacleAvoidance(bool o)
        {
            EModel.obstacleAvoidance = o;
        }

        /// <summary>
        /// Reverses the waypoint order while keeping ids tied to positions. With ids [1,2,3] on
        /// waypoints A,B,C, the result is C=1, B=2, A=3. All children are removed first, so
        /// AddChild rebuilds the order from scratch.
        /// </summary>
        protected void ReverseLine()
        {
            var cachedPivots = GetChildren<MissionWaypoint>()
                       .ToList();
            var ids = cachedPivots.Select(x => x.Id).ToList();
            foreach (var cachedPivot in cachedPivots)
            {
                RemoveChild(cachedPivot, RemoveEvents.All);
            }
            cachedPivots.Reverse();
            for (var index = 0; index < cachedPivots.Count; index++)
            {
                var cachedPivot = cachedPivots[index];
                cachedPivot.Id = ids[index];
                AddChild(cachedPivot);
            }
            Refresh(this);
        }

        /// <summary>
        /// The full set of tunable settings, each with its allowed range, appears only when the
        /// route sits under a SaberTooth parent. Other parents get a Z slider and a speed field. Z
        /// Mode is offered in both cases.
        /// </summary>
        protected override void getLocalSettings(AutoControl.Handler v)
        {
            v.Button("Edit Line", onEdit);
            v.Button("Import Line", onImportLine);

            if (this.getParent<SaberTooth>() != null)
            {
                v.Check2("Obstacle Avoidance", () => EModel.obstacleAvoidance, res => { EModel.obstacleAvoidance = res; });
                v.JekDoubleXY("Avoidance Radius", () => EModel.AvoidanceRadius_m, newValue => { EModel.AvoidanceRadius_m = newValue; }, MissionPlanningUtils.GetError(EModel.AvoidanceRadius_m, 5, 25));
                v.Check2("Follow Track", () => EModel.followTrack, res => { EModel.followTrack = res; });
                v.JekDoubleZ("Vertical Limit", () => EModel.verticalLimit_m, newValue => { EModel.verticalLimit_m = newValue; }, MissionPlanningUtils.GetError(EModel.verticalLimit_m, 0, 3000));
                v.JekDoubleXY("Horizontal Prox. Radius", () => EModel.horProxRadius_m, newValue => { EModel.horProxRadius_m = newValue; }, MissionPlanningUtils.GetError(EModel.horProxRadius_m, 0.05, 99999));
                v.JekDoubleZ("Vertical Prox. Distance", () => EModel.verProxDistance_m, newValue => { EModel.verProxDistance_m = newValue; }, MissionPlanningUtils.GetError(EModel.verProxDistance_m, 0, 50));
                v.Int("Sluggishness Percent", () => EModel.SluggishnessPercent, newValue => { EModel.SluggishnessPercent = newValue; }, error: MissionPlanningUtils.GetError(EModel.SluggishnessPercent, 0, 90));
                v.JekDoubleXY("Vertical value", () => EModel.z_m, newValue => { EModel.z_m = newValue; }, MissionPlanningUtils.GetError(EModel.z_m, 0, 3000));
                v.JekDoubleSpeed("Speed", () => EModel.speed_mps, newValue => { EModel.speed_mps = newValue; }, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));
            }
            else
            {
                extensions.isInRange(2.2, 0.0, 2.2);
                v.SliderWithXYUnit("Z", () => EModel.z_m, newValue => { EModel.z_m = newValue; }, 0, 10, 1, false, 5);
                v.JekDoubleSpeed("Speed", () => EModel.speed_mps, newValue => { EModel.speed_mps = newValue; }, MissionPlanningUtils.GetError(EModel.speed_mps, 0, double.MaxValue));
            }
            v.Combo("Z Mode", () => EModel.zmode, newValue => { EModel.zmode = newValue; }, new[] { "depth", "altitude" });
        }

        /// <summary>
        /// Cancelling the dialog or choosing no line leaves the waypoints unchanged.
        /// </summary>
        protected void onImportLine()
        {
            var import = new ImportLineSettings();
            if (new AutoForm(import, "Import Line", 300).ShowDialog(GlobalSingleton.MF) == false)
                return;
            var target = import.LineRef?.Target;
            if (target == null)
                return;
            // The imported line is simplified with the entered minimum segment distance, then
            // multiplied by 100 into centimetres before it becomes waypoints.
            var m = target.getPolylineCollectionLine();
            m = Geometry.SimplifyPolylineImproved(m, import.minSegmentDistance_m);
            // setPoints resizes the waypoint list to the simplified point count.
            setPoints(m.Select(o => o * 100).ToList());
        }

        /// <summary>
        /// Key names and fallback values define the stored format, so renaming a key breaks loading
        /// of existing files. The cached path is not stored.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(() => EModel.zmode, newValue => { EModel.zmode = newValue; }, "zmode", "depth");
            ser.SerializeDouble(() => EModel.z_m, newValue => { EModel.z_m = newValue; }, "z");
            ser.SerializeDouble(() => EModel.speed_mps, newValue => { EModel.speed_mps = newValue; }, "Speed", 1);
            ser.SerializeDouble(() => EModel.finalHeading_deg, newValue => { EModel.finalHeading_deg = newValue; }, "FinalHeading");

            ser.SerializeBool(() => EModel.obstacleAvoidance, newValue => { EModel.obstacleAvoidance = newValue; }, "obstacleAvoidance", true);
            ser.SerializeBool(() => EModel.followTrack, newValue => { EModel.followTrack = newValue; }, "followTrack", true);
            ser.SerializeDouble(() => EModel.verticalLimit_m, newValue => { EModel.verticalLimit_m = newValue; }, "verticalLimit_m", 1);
            ser.SerializeDouble(() => EModel.horProxRadius_m, newValue => { EModel.horProxRadius_m = newValue; }, "horProxRadius_m", 1);
            ser.SerializeDouble(() => EModel.verProxDistance_m, newValue => { EModel.verProxDistance_m = newValue; }, "verProxDistance_m");
            ser.SerializeInt(() => EModel.SluggishnessPercent, newValue => { EModel.SluggishnessPercent = newValue; }, "SluggishnessPercent", 50);
            ser.SerializeDouble(() => EModel.VerticalValue_m, newValue => { EModel.VerticalValue_m = newValue; }, "VerticalValue_m");
            ser.SerializeDouble(() => EModel.AvoidanceRadius_m, newValue => { EModel.AvoidanceRadius_m = newValue; }, "AvoidanceRadius_m", 5);
        }

        /// <summary>
        /// The path is not serialized, so it is rebuilt from the loaded waypoints once a project
        /// finishes loading.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                getPath();
            }
        }

        public override void GetActions(ActionItems.ActionCollection ac)
        {
            base.GetActions(ac);
            GetHeaderActions(ac);
        }

        /// <summary>
        /// E opens the line editor, but only if the base class did not already consume the key.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.KeyCode == Keys.E)
            {
                onEdit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Path points are in metres, so the last point is multiplied by 100 before drawing the
        /// final-heading arrow. The arrow length comes from the camera's LogicSize_cm for 50 at
        /// that point.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            if (IsSelected() && this.path != null && this.path.m_vPoints.Count > 0)
            {
                var last = this.path.m_vPoints.Last() * 100;
                var heading = new EVector3D(EModel.finalHeading_deg);
                var l = Glp.Camera.LogicSize_cm(50, last);
                var a = last;
                var b = last + heading * l;
                Glp.DrawArrow(a, b);
            }

            if (path != null)
            {
                // Pushing attributes before LineWidth and popping after keeps this route's line
                // width from leaking into later drawing.
                eGl.PushAttributes(eGl.AttributeMask.ViewportBit);
                eGl.LineWidth(getCurrentLineWidth(this));
                path.m_bDrawAttributeDirection = true;
                path.SetColor(Color.LightBlue);
                this.path.DrawGL(Glp);
                eGl.PopAttributes();
                Glp.drawStartAndEndPoints(path);
            }
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.sequenceMessage = getExecutionTime();
        }

        /// <summary>
        /// The estimated duration is path length in metres divided by speed in m/s, rounded to
        /// whole seconds. For example, 150 m at 1.5 m/s gives 100 s. It returns null when no path
        /// exists.
        /// </summary>
        string getExecutionTime()
        {
            var v = this.path?.m_vPoints;
            if (v == null)
                return null;
            var length = Geometry.calculateLength(v, false);
            var duration_s = (int)Math.Round(length / EModel.speed_mps);
            return new TimeSpan(0, 0, duration_s).formatTimeSpan();
        }

        /// <summary>
        /// Touch picking is off while the line is being edited, so clicks go to the editor rather
        /// than selecting the route.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            if (editor.getEditLine() != null)
                return null;
            if (this.path == null)
                return null;
            var spcp = this.path.TouchAlong(glp);
            if (spcp == null)
                return null;
            return new TouchedObject(spcp, this);
        }

        /// <summary>
        /// The hash covers zmode, z_m, finalHeading_deg and each control point's hash code.
        /// Changing speed or other settings does not rebuild the path. The DirtyCheck key "k"
        /// scopes the check to this object.
        /// </summary>
        protected virtual EPolyline3D getPath()
        {
            var hash = new Hash();
            hash.add(EModel.zmode);
            hash.add(EModel.z_m);
            hash.add(EModel.finalHeading_deg);
            foreach (var v in getControlPoints())
            {
                hash.add(v.GetHashCode());
            }

            if (DirtyCheck.begin(this, "k").add(hash.val).isDirty())
            {
                this.path = calculatePath();
            }
            return this.path;
        }

        /// <summary>
        /// Control points arrive in centimetres and leave in metres via scale(0.01). In depth mode,
        /// every point's z becomes z_m. A zmode other than "depth" or "altitude" leaves points null
        /// and yields an empty polyline.
        /// </summary>
        private EPolyline3D calculatePath()
        {
            List<EVector3D> points = null;
            if (EModel.zmode == "depth")
            {
                points = getControlPoints().scale(0.01);
                foreach (var p in points)
                {
                    p.z = EModel.z_m;
                }
            }
            if (EModel.zmode == "altitude")
            {
                // Altitude mode needs survey terrain. Without a survey it falls back to the same
                // fixed-z handling as depth mode.
                var s = GlobalSingleton.DataModel.GetSurvey();
                if (s != null)
                {
                    var eg = getControlPoints().scale(1.0);
                    // The line is densified before terrain sampling so that z can follow the
                    // terrain between control points, not just at them.
                    eg = Geometry.interpolatePolyline(eg, 500);
                    s.getdtmz_interpolated(eg, "Average");
                    foreach (var p in eg)
                    {
                        // Terrain z is in centimetres here, so z_m is multiplied by 100. A sampled
                        // z of -4000 with z_m 3 becomes -4300, which is -43 m after scaling.
                        p.z -= EModel.z_m * 100;
                    }
                    points = eg.scale(0.01);
                }
                else
                {
                    points = getControlPoints().scale(0.01);
                    foreach (var p in points)
                    {
                        p.z = EModel.z_m;
                    }
                }
            }
            if (points == null)
                return new EPolyline3D();

            return new EPolyline3D(points)
            {
                m_aAttributeArray = Geometry.calculateDal(points),
            };
        }

        /// <summary>
        /// Holds the in-progress edit line; getEditLine returns non-null only while an edit is
        /// active.
        /// </summary>
        private LineEditor editor = new LineEditor();
        public override bool OnTimer(int ticks)
        {
            var handled = base.OnTimer(ticks);
            // Each timer tick hands any edited points to UpdateControlPoints, so waypoints follow
            // the editor live.
            editor.onTimer(v =>
            {
                UpdateControlPoints(v);
            });
            // Refreshes continuously while the settings panel is shown, so values such as the
            // execution time stay current.
            if (IsSelected() && SettingsVisible())
            {
                Refresh(this);
            }
            return handled;
        }
        /// <summary>
        /// The list is matched to the point count by dropping extra waypoints from the end or
        /// appending new ones. Positions are then copied pairwise. For example, five waypoints and
        /// three points removes indices 3 and 4, and four waypoints and six points appends "Route
        /// Point 4" and "Route Point 5".
        /// </summary>
        protected virtual List<EVector3D> UpdateControlPoints(List<EVector3D> v)
        {
            var cachedPivots = GetChildren<MissionWaypoint>();

            if (cachedPivots.Count > v.Count)
            {
                for (var index = v.Count; index < cachedPivots.Count; index++)
                {
                    var cachedPivot = cachedPivots[index];
                    RemoveChild(cachedPivot, RemoveEvents.Data);
                }
            }
            if (v.Count > cachedPivots.Count)
            {
                for (var index = cachedPivots.Count; index < v.Count; index++)
                {
                    // New waypoints take the next id from the enclosing Mission, so a route must
                    // be inside a Mission before points are added.
                    var nnn = new MissionWaypoint(v[index], getParent<Mission>().getNextid());
                    nnn.EModel.Name = string.Format("{0} Point {1}", GetMenuName(), index);
                    AddChild(nnn);
                    nnn.Initialize();
                }
            }
            // Re-read after removals and additions so the position loop below sees exactly v.Count
            // waypoints.
            cachedPivots = GetChildren<MissionWaypoint>();
            for (var index = 0; index < cachedPivots.Count; index++)
            {
                cachedPivots[index].UpdatePosition(v[index]);
            }
            this.getPath();
            // Returns the waypoint positions after the update, in centimetres.
            return cachedPivots.Select(o => o.GetCenterPositionENZ_cm()).ToList();
        }

        /// <summary>
        /// The route reports itself as read-only with a fixed point count; it counts as a single
        /// line only when valid. Collected polylines are the computed path in metres, not the raw
        /// waypoints.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = false;
                pcp.isBoundary = false;
                pcp.isSingleLine = this.isvalid();
                pcp.canChangeNumberOfPoints = false;
                return true;
            }
            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                var v = this.path?.m_vPoints;
                if (v != null)
                    pcp.addLine(this, v, GetLabel());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignored while an edit is already running. Otherwise the editor is seeded with the
        /// current waypoint positions in centimetres.
        /// </summary>
        protected virtual void onEdit()
        {
            if (editor.getEditLine() != null)
                return;
            editor.onEdit(GetChildren<MissionWaypoint>().Select(o => o.GetCenterPositionENZ_cm()).ToList());
        }

        /// <summary>
        /// During an edit, the editor's line takes precedence over the waypoints, so getPath
        /// previews unsaved edits.
        /// </summary>
        public virtual List<EVector3D> getControlPoints()
        {
            var v = editor.getEditLine();
            if (v != null)
                return v;
            return GetChildren<MissionWaypoint>()
                       .Select(o => o.GetCenterPositionENZ_cm())
                       .ToList();
        }

        /// <summary>
        /// Same resize-and-move steps as UpdateControlPoints, without returning the positions. Used
        /// by import.
        /// </summary>
        internal virtual void setPoints(List<EVector3D> v)
        {
            var cachedPivots = GetChildren<MissionWaypoint>();

            if (cachedPivots.Count > v.Count)
            {
                for (var index = v.Count; index < cachedPivots.Count; index++)
                {
                    var cachedPivot = cachedPivots[index];
                    RemoveChild(cachedPivot, RemoveEvents.Data);
                }
            }
            if (v.Count > cachedPivots.Count)
            {
                for (var index = cachedPivots.Count; index < v.Count; index++)
                {
                    var nnn = new MissionWaypoint(v[index], getParent<Mission>().getNextid());
                    nnn.EModel.Name = string.Format("{0} Point {1}", GetMenuName(), index);
                    AddChild(nnn);
                    nnn.Initialize();
                }
            }
            cachedPivots = GetChildren<MissionWaypoint>();
            for (var index = 0; index < cachedPivots.Count; index++)
            {
                cachedPivots[index].UpdatePosition(v[index]);
            }

            this.getPath();
        }

        /// <summary>
        /// Also forms the prefix of new waypoint names.
        /// </summary>
        public static string GetMenuName()
        {
            return "Route";
        }

        /// <summary>
        /// With no path, an empty coordinate list is exported rather than failing.
        /// </summary>
        public string ExportGeoJson(double minSegmentLength)
        {
            return EDigitizedLine.GeoJsonCoordinates(this.path?.m_vPoints ?? new List<EVector3D>(), minSegmentLength, EModel.Name);
        }

        /// <summary>
        /// Value written to the Route element's type attribute; subclasses can override it.
        /// </summary>
        protected virtual string SaberToothExportType()
        {
            return "Global";
        }

        /// <summary>
        /// Element order is route settings, then events, then the properties from
        /// PropertiesAfterTheOthers, then one element per waypoint.
        /// </summary>
        public virtual XElement GetSaberToothExportString()
        {
            var xml = new XElement("Route",
                new XAttribute("id", this.Id),
                new XAttribute("type", this.SaberToothExportType()),
                new XAttribute("name", EModel.Name));

            var routeSettingsXml = new XElement("RouteSettings", new XAttribute("name", ""));
            routeSettingsXml = RouteSettings(routeSettingsXml);
            xml.Add(routeSettingsXml);

            var sabertoothEvents = this.GetSaberToothEvents();
            // Events are added only when the model's event list is non-empty.
            if (EModel.sabertoothEvents.Any())
            {
                foreach (var sabertoothEvent in sabertoothEvents)
                {
                    xml.Add(sabertoothEvent);
                }
            }

            xml = this.PropertiesAfterTheOthers(xml);

            var wps = this.getSelectables<MissionWaypoint>();

            // Rebuilt on every export. This collects the enabled RovInstruments of all waypoints
            // and keeps the first instance for each Model.Id.
            EModel.UsedInstruments = new List<RovInstrument>();
            foreach (var w in wps)
            {
                var used_i = w.GetInstruments().OfType<RovInstrument>().ToList();
                EModel.UsedInstruments.AddRange(used_i.Where(o => o.GetEnabled()).ToList());
            }
            EModel.UsedInstruments = EModel.UsedInstruments
                .GroupBy(e => e.Model.Id)
                .Select(g => g.First()).ToList();

            
            for (var index = 0; index < wps.Count; index++)
            {
                var wp = wps[index];

                var waypoint_xml = wp.GetSaberToothExportString();

                // Only the first waypoint gets instrument setup: power channels for every used
                // instrument first, then settings for the enabled instruments it carries itself.
                if (index == 0)
                {
                    // Need to put all power ON and SETTINGS
                    // Put power on first
                    foreach (var ir in EModel.UsedInstruments)
                    {
                        var _xml = ir.GetInstrumentPowerChannel();
                        if (_xml != null)
                            waypoint_xml.Add(_xml);
                    }

                    // Put settings second
                    var tempoUsed = wp.GetInstruments().OfType<RovInstrument>().Where(o => EModel.UsedInstruments.Select(oo => oo.Model.Id).Contains(o.Model.Id));
                    foreach (var ir in tempoUsed.ToList())
                    {
                        if (ir.GetEnabled())
                        {
                            var _xml = ir.GetInstrumentSettings();
                            waypoint_xml.Add(_xml);
                        }

                        // Swaps the stored instrument for the first waypoint's instance with the
                        // same Model.Id. UsedInstruments then refers to the first waypoint's
                        // instances where they exist.
                        var ir_ = EModel.UsedInstruments.FirstOrDefault(o => o.Model.Id == ir.Model.Id);
                        EModel.UsedInstruments.Remove(ir_);
                        EModel.UsedInstruments.Add(ir);
                    }
                }

                xml.Add(waypoint_xml);
            }
            return xml;
        }

        /// <summary>
        /// Speed is stored in m/s but exported in knots. The other values are written as stored.
        /// </summary>
        public virtual XElement RouteSettings(XElement xml)
        {
            xml.Add(new XElement("VerticalMode", EModel.zmode));
            xml.Add(new XElement("VerticalLimit", EModel.verticalLimit_m));
            xml.Add(new XElement("VerticalValue", EModel.z_m));
            xml.Add(new XElement("SpeedKnots", EUtil.mps2knots(EModel.speed_mps)));
            xml.Add(new XElement("HorProxRadius", EModel.horProxRadius_m));
            xml.Add(new XElement("VerProxDistance", EModel.verProxDistance_m));
            return xml;
        }
        /// <summary>
        /// Written after the events and before the waypoints; subclasses can append further
        /// elements here.
        /// </summary>
        public virtual XElement PropertiesAfterTheOthers(XElement xml)
        {
            xml.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
            return xml;
        }

        /// <summary>
        /// With no path, a single point at the last mission behaviour's position stands in. That
        /// gives zero length, so GetTime returns 0.
        /// </summary>
        public override List<EVector3D> GetPoints_m()
        {
            if (this.path == null || this.path.m_vPoints.Count == 0)
            {
                return new List<EVector3D>() { LastMissionBehaviourPosition() };
            }
            return this.path?.m_vPoints;
        }
        /// <summary>
        /// Seconds, from metre path length divided by speed in m/s.
        /// </summary>
        public override double GetTime()
        {
            return Geometry.calculateLength(GetPoints_m(), false) / EModel.speed_mps;
        }


        /// <summary>
        /// Dialog settings for onImportLine. The minimum segment distance defaults to 1 m and feeds
        /// the simplification step.
        /// </summary>
        class ImportLineSettings : AutoForm.Host
        {
            public NMReference<ENMSelectable> LineRef = new NMReference<ENMSelectable>();
            public double minSegmentDistance_m = 1;

            public void ExposeGui(AutoControl.Handler v)
            {
                AutoFormObjectSelecter.SingleLine(v, "Line", LineRef);
                v.JekDoubleXY("Min Line Segment", ref minSegmentDistance_m);
            }
        }
    }
}
