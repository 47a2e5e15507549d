/*
 * Builds a survey grid route for a mission by joining a horizontal lawn-mower path and a vertical
 * path. Both paths come from the behavior's centre position and three grid models, and the result
 * is cached as one polyline in centimetres. OnTimer hashes the models and rebuilds that line
 * through getPath whenever the hash changes or no line exists yet. Drawing, validity, bounding
 * box, timing, export and route queries all read the cached line. The two Optimize methods step a
 * heading through 360 one-degree values, rebuild the line each time and keep the shortest. Route
 * changes and removal are announced through two events.
 */
using Alvetro.Common.MGeometry;
using static SelroNor.AutoForm;
using static SelroNor.ESelectable;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using CaltaTec;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.BusinessLogic;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.MissionItems;

namespace NaviModel
{
    public class Grid3D : MovableMissionBehavior, IMobulaBehavior,IFlatFishBehavior, MissionPlan.GeoFenceManagement.IChangeableRoute, MissionPlan.GeoFenceManagement.IRoute
    {
        /// <summary>
        /// Horizontal settings, including the lawn-mower line settings whose direction OptimizeXY
        /// sweeps; unlike the other two models it has no setter.
        /// </summary>
        GridXyModel xyModel;
        /// <summary>
        /// Vertical settings; its Height, times 100, is subtracted from the centre z before either
        /// path is built.
        /// </summary>
        GridZModel zModel;
        /// <summary>
        /// Grid settings passed to both path builders; OptimizeZ sweeps its Heading_deg.
        /// </summary>
        GridModel gModel = new GridModel();

        /// <summary>
        /// Cached route in centimetres. OnTimer, Hack and both Optimize methods rebuild it;
        /// everything that draws or reports the route reads it.
        /// </summary>
        private EPolyline3D _line = new EPolyline3D(0.01);

        public Grid3D()
        {
            xyModel = new GridXyModel();
            zModel = new GridZModel();
        }

        public static new string s_GetTypeName()
        {
            return "Grid3DBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static new String GetMenuName()
        {
            return ("Grid3D");
        }

        public override void Initialize()
        {
            base.Initialize();
            // A new grid is centred on the current camera target.
            Waypoint.SetPositionEND_cm(GlobalSingleton.glp.Camera.TargetENZ_cm);
        }


        public void SetGridModel(GridModel model)
        {
            gModel = model;
        }

        public void SetGridZModel(GridZModel zModel)
        {
            this.zModel = zModel;
        }

        public override bool isvalid()
        {
            var points = GetPoints_m();

            // No cached line gives null points, so a grid counts as invalid until its first build
            // and whenever it has fewer than two points.
            return points != null && points.Count >= 2;
        }

        public override EBoundingBox GetBoundingBox()
        {
            var points = GetPoints_m();
            if(points == null)
            {
                return null;
            }

            // The box is built from the metre points and then scaled by 100, the same factor that
            // separates GetPoints_m from the centimetre line.
            var b = new EBoundingBox();
            b.Add(points);
            b.Scale(100);

            return b;
        }

        public override void GetHeaderActions(ActionItems.ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));

            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
        {
            base.getLocalSettings(v);
            v.JekDoubleSpeed("Speed", () => EModel.speed_mps, newValue => { EModel.speed_mps = newValue; });

            v.Section("Vertical");

            GridZViewModel.GetLocalSettings(v, gModel, zModel);

            v.Section("Horizontal");

            // Lawn-mower settings are offered only when the grid uses a polygon.
            if (gModel.UsePolygon)
            {
                LawnMowerModelView.ExposeGui(v, xyModel.LawnMowerLineSettings);
            }

            v.Section("Result");

            // Taken from the cached line when the form is built, so it shows the length as of the
            // last rebuild, times 0.01.
            var distanceKm = _line.getLength() * 0.01;
            v.JekDoubleXY("Distance", ref distanceKm);
            v.Button("Optimize Brute Force XY", OptimizeXY);
            v.Button("Optimize Brute Force Z", OptimizeZ);
        }

        protected override void OnOkClicked(Host h)
        {
            base.OnOkClicked(h);

            // Listeners are told about the route after the base class has handled the confirmed
            // settings.
            OnRouteChanged?.Invoke(this, this);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            GridXyViewModel.Serialize(ser, gModel, xyModel);
            GridZViewModel.Serialize(ser, gModel, zModel);
        }

        public override List<EVector3D> GetPoints_m()
        {
            // Converts the centimetre line to metres, or returns null while no line has been
            // built.
            return _line?.m_vPoints.scale(0.01);
        }


        public override double GetTime()
        {
            // Metres divided by metres per second gives seconds; for example, 600 m at 2 m/s is
            // 300 s. A speed of zero gives infinity.
            return GetPoints_m().calculateLength() / EModel.speed_mps;
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            EPolyline3D line = _line;
            if (line != null)
            {
                // Lighting attributes are saved before the light-blue line is drawn with direction
                // markers and restored afterwards; start and end markers are drawn last.
                eGl.PushAttributes(eGl.AttributeMask.LightingBit);
                eGl.LineWidth(getCurrentLineWidth(this));
                line.m_bDrawAttributeDirection = true;
                line.SetColor(System.Drawing.Color.LightBlue);
                line.DrawGL(Glp);
                eGl.PopAttributes();
                Glp.drawStartAndEndPoints(line);
            }
        }

        private EPolyline3D getPath()
        {
            var position = new EVector3D(GetCenterPositionENZ_cm());
            if(position == null)
            {
                return null;
            }
            // Both builders get the centre lowered by Height times 100; for example, a Height of 5
            // lowers z by 500.
            position.z -= zModel.Height * 100;
            var xyPathResult = GridXyBusinessLogic.GetPath(position, gModel, xyModel, xyModel.LawnMowerLineSettings);
            var zPathResult = GridZBusinessLogic.GetPath(position, gModel, zModel);
            var path = new List<EVector3D>();
            // Horizontal points are scaled by 100 and come first, and the vertical points are
            // appended as returned, so the route runs the horizontal grid and then the vertical
            // one.
            path.AddRange(xyPathResult.m_vPoints.scale(100));
            path.AddRange(zPathResult.m_vPoints);
            return new EPolyline3D(path,0.01);
        }

        /// <summary>
        /// Tries 360 one-degree headings on gModel and keeps the one whose line is shortest. Each
        /// pass measures the current line before stepping the heading and rebuilding, so a measured
        /// length and its recorded heading always match. The first pass measures whatever line is
        /// cached, so _line must not be null on entry. Steps wrap through % 360 (359 becomes 0), so
        /// the heading ends back at its start and is then set to the best value. The cached line
        /// still shows the start heading until the next rebuild.
        /// </summary>
        public void OptimizeZ()
        {
            double minDist = double.MaxValue;


            var bestAngle = gModel.Heading_deg;
            for (int i = 0; i < 360; i++)
            {
                var dist = _line.getLength();
                if (dist < minDist)
                {
                    minDist = dist;
                    bestAngle = gModel.Heading_deg;
                }
                gModel.Heading_deg = (gModel.Heading_deg + 1) % 360;
                _line = getPath();
            }
            gModel.Heading_deg = bestAngle;
        }

        /// <summary>
        /// Same sweep as OptimizeZ, applied to the lawn-mower line direction instead of the grid
        /// heading.
        /// </summary>
        public void OptimizeXY()
        {
            double minDist = double.MaxValue;

            var bestAngle = xyModel.LawnMowerLineSettings.direction_deg;
            for (int i = 0; i < 360; i++)
            {
                var dist = _line.getLength();
                if (dist < minDist)
                {
                    minDist = dist;
                    bestAngle = xyModel.LawnMowerLineSettings.direction_deg;
                }
                xyModel.LawnMowerLineSettings.direction_deg = (xyModel.LawnMowerLineSettings.direction_deg + 1) % 360;
                _line = getPath();
            }
            xyModel.LawnMowerLineSettings.direction_deg = bestAngle;
        }

        /// <summary>
        /// Raised with this route as its argument after the settings dialog is confirmed.
        /// </summary>
        public event EventHandler<MissionPlan.GeoFenceManagement.IChangeableRoute> OnRouteChanged;
        /// <summary>
        /// Raised after the base class has handled removal.
        /// </summary>
        public event EventHandler<MissionPlan.GeoFenceManagement.IChangeableRoute> OnRouteRemoved;

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            OnRouteRemoved?.Invoke(this, this);
        }

        public override bool OnTimer(int ticks)
        {
            var hash = GetHash();

            // The base hash is extended with both view-model hashes. A change to any of the three
            // models, or to anything the base hash covers, marks the route dirty under the "AA"
            // key and forces a rebuild.
            hash.add(GridZViewModel.GetHash(gModel, zModel).val);
            hash.add(GridXyViewModel.GetHash(gModel, xyModel).val);

            if (DirtyCheck.begin(this, "AA").add(hash.val).isDirty() || _line == null)
            {
                _line = getPath();
                if (_line == null)
                {
                    // When no path can be built, the tick carries on without a refresh.
                    return base.OnTimer(ticks);
                }
                // Each rebuild recomputes the attribute array from the new points before the
                // refresh.
                _line.m_aAttributeArray = Geometry.calculateDal(_line.m_vPoints);
                Refresh(this);
            }

            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Runs the same rebuild as OnTimer, but without the dirty check.
        /// </summary>
        public void Hack()
        {
            _line = getPath();
            _line.m_aAttributeArray = Geometry.calculateDal(_line.m_vPoints);
            Refresh(this);
        }

        /// <summary>
        /// Makes the child waypoints match the given points one to one. Waypoints beyond v.Count go
        /// to the recycle bin. Missing ones are created from the extra points, named "Grid point i"
        /// and given ids from the parent Mission. Then every waypoint is moved to its point. For
        /// example, 5 waypoints and 3 points removes indexes 3 and 4, while 2 waypoints and 3
        /// points adds index 2. Growing the list needs a parent Mission.
        /// </summary>
        internal virtual void setPoints(List<EVector3D> v)
        {
            var wps = GetChildren<MissionWaypoint>();

            if (wps.Count > v.Count)
            {
                // Starting at v.Count removes exactly the waypoints beyond the given points.
                for (int i = v.Count; i < wps.Count; i++)
                {
                    if (i >= 0 && i < wps.Count)
                    {
                        var p = wps[i];
                        RemoveChild(p, RemoveEvents.toRecycleBin);
                    }
                }
            }

            if (v.Count > wps.Count)
            {
                for (int i = wps.Count; i < v.Count; i++)
                {
                    var m = new MissionWaypoint(v[i] * 100, getParent<Mission>().getNextid());
                    m.EModel.Name = string.Format("Grid point {0}", i);
                    AddChild(m);
                }
            }

            // Read again so the list holds the added waypoints, and not the removed ones, before
            // positions are applied.
            wps = GetChildren<MissionWaypoint>();

            for (int i = 0; i < wps.Count; i++)
            {
                wps[i].UpdatePosition(v[i]);
            }
        }

        /// <summary>
        /// Writes one "DPTMOVE [lon, lat, z, speed]" line per route point and puts an "INSTRUMENTS"
        /// line first when the instrument string is not empty. Invariant culture keeps a dot as the
        /// decimal mark, for example "DPTMOVE [10.5, 59.9, -20, 1.5]".
        /// </summary>
        public string GetFlatfishExportString()
        {
            var MOVE_COMMAND = "MOVE";
            var SHOT_COMMAND = "DPT";
            var extraCommands = "";

            // The speed is converted once and repeated on every line.
            var speed_knots = EUtil.mps2knots(EModel.speed_mps).ToString(System.Globalization.CultureInfo.InvariantCulture);

            foreach (var pos_m in this.GetPoints_m())
            {
                // Only easting and northing are converted to longitude and latitude; the local z
                // is kept as is.
                var pos = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pos_m);
                pos.z = pos_m.z;

                var posStr = "[" + pos.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + pos.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + pos.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + speed_knots + "]";

                extraCommands += SHOT_COMMAND + MOVE_COMMAND + " " + posStr + "\n";
            }

            var INST_COMMAND = GetInstrumentsExportString();

            if (!String.IsNullOrEmpty(INST_COMMAND))
                extraCommands = "INSTRUMENTS " + INST_COMMAND + "\n" + extraCommands;


            return extraCommands;

        }

        public Guid GetGuid()
        {
            return GUID;
        }

        /// <summary>
        /// Gives route consumers the same metre points as GetPoints_m, or null before the first
        /// build.
        /// </summary>
        public IList<EVector3D> GetRoutePoints()
        {
            return GetPoints_m();
        }

        public void SetOG_DEBUG()
        {
            EModel.Name = EModel.Name + " (OG)";
        }
    }
}
