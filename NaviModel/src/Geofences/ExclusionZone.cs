/*
 * Defines a no-go zone held as centimetre loops in host. A zone is either a Column, a 2D polygon
 * built from all loops, or a Pipe, where the first loop is a 3D centreline with a diameter. Zones
 * are built from a selected waypoint, line, drawing, boundary or live distance provider through
 * the settings form and OnOkClicked, and GetAllNoGoZonesInProject finds them again under the
 * GeofencesManager and ExclusionZonesManager tree. On every hundredth timer tick each zone tests
 * the vessels against itself and sends alerts; the Alert flag this sets, together with the show
 * timestamps, decides whether DrawGL paints the zone. Static helpers test runlines and
 * vessel-to-waypoint links against all zones, and reroute lines around merged, enlarged zone
 * polygons with a path finder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using CaltaTec;
using SelroNor;
using Alvetro.Utils;
using NaviModel.CADIntegration;
using NaviModel.DrawingStructure;
using NaviModel.GeoFences;
using NaviModel.GeoFences.NoGoZones;
using NaviModel.Live_Data;
using NaviModel.Runline;
using EPolyline3D = CaltaTec.EPolyline3D;

namespace NaviModel.Geofences
{
    /// <summary>
    /// No-Go Zone
    /// </summary>
    public class ExclusionZone : ENMSelectable, ICollidableObject
    {
        #region Properties

        /// <summary>
        /// Time the Show Exclusion Zone option was last switched on for this zone;
        /// DateTime.MinValue means off. DrawGL paints the zone for 20 seconds after this stamp even
        /// when there is no alert.
        /// </summary>
        private DateTime _showMyNoGoZone = DateTime.MinValue;
        /// <summary>
        /// Shared by every zone: ShowAllNoGoZones stamps it, and DrawGL then shows each zone for 20
        /// seconds. At MinValue the elapsed time is huge, so this stamp causes no drawing.
        /// </summary>
        private static DateTime _startOfShowAllNoGoZones = DateTime.MinValue;

        /// <summary>
        /// Set by OnRemoved; once it is true, OnTimer skips the alert checks for this zone.
        /// </summary>
        protected bool m_isRemoved;

        public static Color MyColor => Color.Red;
        /// <summary>
        /// GUID of the object the zone was built from. OnOkClicked compares it to refuse a second
        /// zone on the same host, and it is Guid.Empty when there was none.
        /// </summary>
        public Guid _hostRef;

        /// <summary>
        /// Display names of the source objects: the waypoint ellipse, the pipe line, the boundary,
        /// or each boundary child.
        /// </summary>
        public List<string> HostNames = new List<string>();

        /// <summary>
        /// For Column zones each inner list is one closed loop. For Pipe zones only the first list
        /// is used, as the 3D centreline. Serialize drops null or empty loops.
        /// </summary>
        public List<List<EVector3D>> host; //3d polyline boundaryloops cm

        /// <summary>
        /// Selects between the polygon tests (Column) and the centreline-plus-radius tests (Pipe)
        /// throughout the class; Serialize uses Column as its default.
        /// </summary>
        public ExclusionZoneTypes ExclusionZoneType = ExclusionZoneTypes.Column;
        /// <summary>
        /// Cleared at the start of each OnTimer pass and set again by any alert sent during that
        /// pass, so it reflects only the latest check; DrawGL always paints a zone while this is
        /// true.
        /// </summary>
        private bool Alert = false;

        /// <summary>
        /// Fills Column zones at alpha 50; SetPolyPainter reloads its polygon from host on each
        /// timer pass.
        /// </summary>
        protected PolygonPainter polyPainter = new PolygonPainter(MyColor.WithAlpha(50));

        public ProjectSettings.GeofenceSettings.ExclusionZoneCategory Category = new ProjectSettings.GeofenceSettings.ExclusionZoneCategory();
        /// <summary>
        /// Cache of ring points around a Pipe centreline. GetBoundingBox rebuilds it only when the
        /// hash of the centreline vertices changes, and DrawGL plots it.
        /// </summary>
        private List<EVector3D> _boundingBoxPoints = new List<EVector3D>();
        /// <summary>
        /// Pipe diameter in metres. Every distance test halves it and multiplies by 100 to get a
        /// radius in cm, e.g. 2 m gives 100 cm.
        /// </summary>
        private double diameter_m;

        /// <summary>
        /// ObjectNo values of vessels allowed inside the zone; VesselAllowedInNoGoZone checks it
        /// and OnManageNoGoZone edits it.
        /// </summary>
        protected List<int> _whiteList = new List<int>();
        /// <summary>
        /// Simplified copy of the pipe centreline used for drawing; DrawPipe fills it on its first
        /// call and refills it only while it is empty.
        /// </summary>
        private List<EVector3D> simplifiedPipe = new List<EVector3D>();

        #endregion

        #region Constructor

        /// <summary>
        /// Used with object initializers, as OnOkClicked does for pipe zones; host stays null until
        /// it is set, and the host null checks elsewhere cover that.
        /// </summary>
        public ExclusionZone()
        {
        }

        /// <summary>
        /// Builds the zone geometry from a source object, trying waypoint, then pipe line, then
        /// boundary in that order; a single line that is neither a pipe nor a boundary leaves host
        /// null.
        /// </summary>
        public ExclusionZone(ENMSelectable sel)
        {
            // A null source gives an empty zone with no name and no geometry.
            if (sel == null)
                return;

            _hostRef = sel?.GUID ?? Guid.Empty;
            EModel.Name = (sel?.EModel.Name) ?? " Exclusion Zone";

            // A waypoint becomes one Column loop taken from its ellipse boundary in cm and
            // flattened to z = 0. A missing ellipse yields one empty loop, which
            // getPolylineCollection then rejects.
            if (sel is Waypoint)
            {
                host = new List<List<EVector3D>>
                    {((Waypoint) sel).GetEllipseBoundary_cm()?.getPoints().ConvertTo3D(0).ToList() ??
                     new List<EVector3D>()};


                string wpName = ((Waypoint) sel)?.Ellipses.FirstOrDefault()?.Name ?? "";

                HostNames.Add(wpName);
                return;
            }

            if (sel.isSingleLine())
            {
                // Only digitized lines typed Pipe become Pipe zones, using the line's cm points as
                // the centreline and its m_diameter as diameter_m.
                if (sel is EDigitizedLine de && de.m_type == EDigitizedLine.Types.Pipe)
                {
                    host = new List<List<EVector3D>>
                        {de.m_vPointList_cm};

                    HostNames.Add(sel.EModel.Name);

                    ExclusionZoneType = ExclusionZoneTypes.Pipe;
                    diameter_m = de.m_diameter;
                    return;
                }
            }

            // Boundaries keep all their loops. Names come from the children that are boundaries
            // when there are children, otherwise from the object itself; children that are not
            // boundaries add no name.
            if (sel.isBoundary())
            {
                host = sel.getPolylineCollectionBoundaryLoops(0.01);
                var children = sel.GetChildren<ENMSelectable>();

                if (!children.Any())
                {
                    HostNames.Add(sel.EModel.Name);
                }
                else
                {
                    foreach (var child in children)
                    {
                        if (child.isBoundary())
                        {
                            HostNames.Add(child.EModel.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Column and any other type use the bounding box of the host polygon, which is null when
        /// host is null. Pipe boxes span rings swept around the centreline, so the radius widens
        /// the box beyond the bare vertices.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            if (ExclusionZoneType == ExclusionZoneTypes.Column)
            {
                return GetHostBoundaryPolygon_cm()?.getBoundingBox();
            }
            else if (ExclusionZoneType == ExclusionZoneTypes.Pipe)
            {
                // Combining all vertex hashes lets DirtyCheck tell whether the centreline changed
                // since the last call, so the ring points are regenerated only on change.
                Hash hull = new Hash();

                var pipe = host?.FirstOrDefault();

                if (pipe == null)
                {
                    return new EBoundingBox();
                }

                // Holds the radius in cm, diameter_m × 0.5 × 100; e.g. 1.5 m gives 75 cm.
                double diameter = diameter_m * 0.5 * 100;

                foreach (EVector3D t in pipe)
                {
                    hull.add(t.GetHashCode());
                }

                if (DirtyCheck.begin(this, "boundingbox")
                    .add(hull.val)
                    .isDirty())
                {
                    _boundingBoxPoints.Clear();

                    var list = GetBoundingBoxPoints(pipe, diameter);

                    _boundingBoxPoints.AddRange(list);
                }

                // The box is built from the cached points on every call, so it matches the state
                // of the last dirty pass.
                var box = new EBoundingBox();
                box.Add(_boundingBoxPoints);

                return box;
            }
            else
            {
                return GetHostBoundaryPolygon_cm()?.getBoundingBox();
            }
        }

        /// <summary>
        /// Places a circle of the given radius at each simplified vertex, oriented by the segment
        /// leading from it. Each ring has 72 points (0 to 2π in steps of 0.0873), and the last
        /// vertex gets an extra ring. A line that stays three points after simplifying gives rings
        /// at p0, p1 and p2, 216 points; fewer than two points give an empty list.
        /// </summary>
        public static List<EVector3D> GetBoundingBoxPoints(List<EVector3D> ff, double radius)
        {
            List<EVector3D> list = new List<EVector3D>();
            // Simplifying first with tolerance 0.5 stops dense centrelines from producing one ring
            // per original vertex.
            List<EVector3D> l = Geometry.SimplifyPolylineImproved(ff, 0.5);

            int m_nCurves = l.Count;

            for (int n = 1; n < m_nCurves; n++)
            {
                EVector3D p0 = l[n - 1];
                EVector3D p1 = l[n];

                (p1 - p0).normalize();

                // The ring is centred on the segment start and lies across the p0→p1 direction.
                var newPoints = GetPointsOnEllipseFromVectors(p0, radius, radius, p0, p1);

                list.AddRange(newPoints);

                // Only the final segment adds a ring at its end point, so the last vertex is
                // covered as well.
                if (n == m_nCurves - 1)
                {
                    newPoints = GetPointsOnEllipseFromVectors(p1, radius, radius, p0, p1);
                    list.AddRange(newPoints);
                }
            }

            return list;
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Tells the polyline framework that the zone's loops are editable boundaries whose point
        /// count may change; virtual so derived zones can report other capabilities.
        /// </summary>
        public virtual void CollectCapabilities(PolylineCollectionParameters pcp)
        {
            pcp.canApplyChanges = true;
            pcp.isBoundary = true;
            pcp.canChangeNumberOfPoints = true;
        }

        /// <summary>
        /// Answers polyline framework requests; a zone with no host, or with only empty loops,
        /// returns false for every task.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (host == null ||
                !host.Any() ||
                host.All(o => !o.Any()))
            {
                return false;
            }
            switch (pcp.t)
            {
                case PolylineCollectionParameters.polylineTask.collectCapabilities:
                    CollectCapabilities(pcp);
                    return true;
                case PolylineCollectionParameters.polylineTask.getPolylines:
                    foreach (List<EVector3D> h in host)
                    {
                        // Loops are stored in cm and handed out in metres (×0.01), each labelled
                        // with GetLabel().
                        pcp.addLine(this, h.scale(0.01), GetLabel());
                    }

                    return true;
            }

            // Task kinds other than the two above are not handled and return false.
            return false;
        }

        #region ContextMenu related

        /// <summary>
        /// Opens the non-modal Add Exclusion Zone form, prefilled from the current selection, and
        /// runs OnOkClicked when the form is confirmed.
        /// </summary>
        public static void AddExclusionZone()
        {
            var mgr = GlobalSingleton.DataModel.projectSettings.geofenceSettings.CategoryManager;
            var categories = mgr?.Categories.Values;
            List<string> names = new List<string>();

            if (categories != null && categories.Any())
            {
                // Labels join the name and Id, e.g. "Zone1 : 3"; they follow the order of
                // Categories.Values, which OnOkClicked indexes with CategoryChosenIndex.
                names = categories.Select(o => $"{o?.Name} : {o?.Id}").ToList();
            }

            var s = new ExclusionZoneSettings()
            {
                Categories = names,
                ExclusionZoneCategories = mgr
            };

            var selectedBoundary = GlobalSingleton.DataModel.GetSelectedItem();

            if (selectedBoundary != null)
            {
                // Only boundaries, waypoints and live distance providers are preselected; any
                // other selection leaves the form's Boundary empty.
                if (selectedBoundary.isBoundary() ||
                    selectedBoundary is Waypoint ||
                    selectedBoundary is LiveDistanceProviderGen2)
                {
                    s.boundary.Target = selectedBoundary;

                    if (selectedBoundary is Waypoint wp)
                    {
                        // The waypoint's own radius is offered as the starting zone radius.
                        s.Radius = wp.Radius_m;
                    }
                }
            }

            var f = new AutoForm(s, "Add Exclusion Zone");

            f.Show(GlobalSingleton.MF, delegate { OnOkClicked(s); });
        }

        /// <summary>
        /// Turns the confirmed form into zones under the ExclusionZonesManager, allowing one zone
        /// per host GUID. The branch depends on the target: waypoint (cylinder pipe or ellipse
        /// column), live distance provider, single line as a cylinder, multi-layer drawing, or
        /// anything else through the ExclusionZone(sel) constructor.
        /// </summary>
        protected static void OnOkClicked(ExclusionZoneSettings s)
        {
            ENMSelectable boundaryTarget = s?.boundary?.Target;
            if (boundaryTarget == null)
                return;

            // Looks the manager up without creating it; if a zone already references this host
            // GUID, nothing new is added.
            var existingZone = GlobalSingleton
                .DataModel?
                .GetManager<GeofencesManager>(false)?
                .GetChild<ExclusionZonesManager>(false)?
                .getSelectables<ExclusionZone>()?
                .FirstOrDefault(o => o._hostRef.Equals(boundaryTarget.GUID));

            if (existingZone != null)
            {
                return;
            }

            // Passing true creates the geofence and exclusion zone managers when they are missing,
            // so the new zone gets a parent unless the data model itself is null.
            var parent =
                GlobalSingleton
                .DataModel?.GetManager<GeofencesManager>(true)?
                .GetChild<ExclusionZonesManager>(true);

            if (parent == null) 
                return;

            // Stays a new, empty category unless a valid index was chosen.
            ProjectSettings.GeofenceSettings.ExclusionZoneCategory chosen = new ProjectSettings.GeofenceSettings.ExclusionZoneCategory();

            var list = s.ExclusionZoneCategories?.Categories?.Values.ToList();

            if (list != null || s.Categories.Any())
            {
                // CategoryChosenIndex indexes the manager's Values in the same order as the labels
                // built in AddExclusionZone; an out-of-range index keeps the default category.
                if (s.CategoryChosenIndex >= 0 && s.CategoryChosenIndex < list.Count)
                {
                    chosen = list[s.CategoryChosenIndex];
                }
            }

            if (boundaryTarget is Waypoint boundaryTargetWp)
            {
                // The form radius is written back to the waypoint before any geometry is read from
                // it.
                boundaryTargetWp.setRadius(s.Radius);

                if (s.AsACylinder)
                {
                    var outline = boundaryTargetWp.GetOutline();

                    //Create a phony outline if its the single point outlined or the height is larger than zero as cylinder
                    if (outline.Count == 1 || s.Height > 0 && s.AsACylinder)
                    {
                        // && binds tighter than ||, so the outline is replaced when it has one
                        // point or when Height is above zero. Example: Height 5 with zero gyro,
                        // pitch and roll gives bottom = top − (0, 0, 500), a 5 m vertical
                        // centreline starting at the waypoint centre.
                        EVector3D top = boundaryTargetWp.GetCenterPositionENZ_cm();
                        EVector3D bottom = new EVector3D(0, 0, s.Height * 100);
                        //Rotate the offset based on the roation of the waypoint to find the point on the bottom of the phony pipe
                        bottom.rotate(boundaryTargetWp.Gyro, new EVector3D(0, 0, 1));
                        // The offset is rotated about Z by Gyro, then about X by Pitch, then about
                        // Y by Roll; once more than one angle is non-zero, changing this order
                        // changes the resulting direction.
                        bottom.rotate(boundaryTargetWp.Pitch, new EVector3D(1, 0, 0));
                        bottom.rotate(boundaryTargetWp.Roll, new EVector3D(0, 1, 0));
                        bottom = top - bottom;

                        outline.Clear();
                        outline.Add(top);
                        outline.Add(bottom);
                    }


                    // The pipe keeps the waypoint as its host reference, and its diameter is twice
                    // the form radius, e.g. a 3 m radius gives diameter_m 6.
                    var pipeObject = new ExclusionZone
                    {
                        _hostRef = boundaryTarget?.GUID ?? Guid.Empty,
                        HostNames = new List<string> {boundaryTarget?.EModel.Name ?? ""},
                        ExclusionZoneType = ExclusionZoneTypes.Pipe,
                        diameter_m = (s.Radius) * 2,
                        host = new List<List<EVector3D>> { outline },
                        Category = chosen
                    };

                    pipeObject.EModel.Name = boundaryTarget?.EModel.Name ?? " Exclusion Zone";
                    parent?.AddChild(pipeObject);
                }
                else
                {
                    // Without the cylinder option, the constructor turns the waypoint's ellipse
                    // into a Column zone.
                    var exclusionZone = new ExclusionZone((ENMSelectable)boundaryTargetWp)
                    {
                        Category = chosen
                    };

                    parent?.AddChild(exclusionZone);
                }
            }
            else if (boundaryTarget is LiveDistanceProviderGen2 liveDistanceBase)
            {
                // Live distance providers get their own zone subclass, with its corridor width
                // taken from the form.
                LiveDistanceBetweenTwoObjectsExclusionZone liveDistanceBetweenTwoObjectsExclusionZone = new LiveDistanceBetweenTwoObjectsExclusionZone(liveDistanceBase)
                {
                    Category = chosen
                };
                liveDistanceBetweenTwoObjectsExclusionZone.CorridorWidth_m = s.Corridor;
                parent?.AddChild(liveDistanceBetweenTwoObjectsExclusionZone);
            }
            else if (boundaryTarget.isSingleLine() && s.AsACylinder)
            {
                // host expects cm, so the line from getPolylineCollectionLine is scaled ×100 to
                // form the centreline.
                var parentZone = new ExclusionZone
                {
                    _hostRef = boundaryTarget?.GUID ?? Guid.Empty,
                    HostNames = new List<string> { boundaryTarget?.EModel.Name ?? "" },
                    ExclusionZoneType = ExclusionZoneTypes.Pipe,
                    diameter_m = (s.Radius) * 2,
                    host = new List<List<EVector3D>> { boundaryTarget.getPolylineCollectionLine().scale(100) },
                    Category = chosen
                };

                parentZone.EModel.Name = boundaryTarget?.EModel.Name ?? " Exclusion Zone";
                parent?.AddChild(parentZone);
            }
            //If the selected boundary is a drawing
            else if (boundaryTarget is Drawing d)
            {
                //Get all the boundary layers
                var boundaryLayers = d?.getSelectables<CADLayer>()?.Where(o => o.isBoundary())?.ToList();

                //If the count is greater than 1, we show a pop up asking if the user wants to create an 
                //exclusion zone for each child layer or just to draw around the whole drawing
                if (boundaryLayers != null && boundaryLayers.Count > 1 && EMessageBox.Show("This Drawing has many layers, would you like to split them up into individual exclusion zones?") == DialogResult.OK)
                {
                    //For each boundary layer we create an exclusion zone
                    foreach (var layer in boundaryLayers)
                    {
                        if (layer != null)
                        {
                            // Each layer becomes a separate zone whose host reference is the
                            // layer, not the drawing.
                            var exclusionZone = new ExclusionZone(layer)
                            {
                                Category = chosen
                            };

                            parent?.AddChild(exclusionZone);
                        }
                    }

                    // Returning here stops the whole-drawing zone below from also being created.
                    return;
                }

                //Otherwise, we can default and draw one exclusion zone around the whole drawing
                var exc = new ExclusionZone(boundaryTarget)
                {
                    Category = chosen
                };

                parent?.AddChild(exc);
            }
            else
            {
                var exclusionZone = new ExclusionZone(boundaryTarget)
                {
                    Category = chosen
                };

                parent?.AddChild(exclusionZone);
            }

        }
        /// <summary>
        /// Runs the alert pass on every hundredth tick, after the base timer work, and returns the
        /// base result in every case.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            var rtn = base.OnTimer(ticks);

            //Every tenth of a second do the following
            if (ticks % 100 != 0)
                return rtn;

            if (m_isRemoved)
                return rtn;

            SetHost(); //Sometimes we re-roue around an exclusion zone

            // Clearing Alert before the check makes a zone that no longer touches any vessel stop
            // being drawn as alerting.
            Alert = false;

            AlertIfBoundaryContainsPartOfVessel(this);
            // The painter is refreshed after SetHost, so a derived zone's new host is drawn in the
            // same pass.
            SetPolyPainter();

            return rtn;
        }

        /// <summary>
        /// Hook for derived zones to recompute host on each pass; the base zone's geometry does not
        /// change here.
        /// </summary>
        protected virtual void SetHost()
        {

        }

        protected virtual void SetPolyPainter()
        {
            if (host != null)
            {
                polyPainter.setPolygon(host);
            }
        }

        /// <summary>
        /// Setting true stamps the current time, and DrawGL then shows the zone for 20 seconds; the
        /// getter keeps returning true after that window until it is set to false.
        /// </summary>
        public bool ShowNoGoZone
        {
            get { return !_showMyNoGoZone.Equals(DateTime.MinValue); }
            set
            {
                if (value == false)
                {
                    _showMyNoGoZone = DateTime.MinValue;
                    return;
                }
                _showMyNoGoZone = DateTime.Now;
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            // Marking the zone removed first makes any later timer pass skip the alert checks.
            m_isRemoved = true;
            Alert = false;
            base.OnRemoved(mode);
        }

        public static string s_GetMenuName()
        {
            return "Exclusion Zone";
        }

        #region Save/Load

        public override void Serialize(ESerializer ser)
        {
            // Null or empty loops are dropped, and a null host becomes an empty list, before
            // base.Serialize and the list serialization run.
            if (host == null) //Ensures no no-polylines get loaded into Naviscan causing framework exceptions
            {
                host = new List<List<EVector3D>>();
            }
            else
            {
                // Iterating backwards keeps the indices valid while RemoveAt shifts later items.
                for (int i = host.Count - 1; i >= 0; i--)
                {
                    if (host[i] == null || host[i].Count == 0)
                    {
                        host.RemoveAt(i);
                    }
                }
            }

            base.Serialize(ser);
            // The whitelist is stored as ObjectNo values joined by '|' and read back with
            // int.Parse.
            ser.SerializeList(ref _whiteList, "WhiteList", o => o.ToString(), int.Parse, '|');
            ser.SerializeList(ref host, "boundaryLoops");
            // Column is the fallback when no type is stored.
            ser.SerializeEnum(ref ExclusionZoneType, "type", ExclusionZoneTypes.Column);
            ser.SerializeDouble(ref diameter_m, "Diameter");

            // Category is serialized after all the zone fields.
            Category.Serialize(ser);
        }

        #endregion

        #endregion

        #region Protected Methods

        public void SendAlertToNaviPac(string message)
        {
            // Forces the zone visible, appends the zone colour and centre as JSON, sends the
            // message with id 112, and marks the zone as alerting for DrawGL.
            m_bVisible = true;
            var msg = UpdateMessageWithViolationProperties(message);

            SendAlertToNaviPac(AlertAbout.AlertType.Undefined, msg ?? "", 112);
            Alert = true;
        }

        public static void SendAlertToNaviPac(AlertAbout.AlertType alertType, string message, int uniqueID)
        {
            GlobalSingleton.DataModel.SendAlertToNaviPac(alertType, message, uniqueID);
        }

        /// <summary>
        /// Returns "message|json", where the JSON holds MyColor's ARGB channels and the bounding
        /// box centre with z set to 0.
        /// </summary>
        private string UpdateMessageWithViolationProperties(string message)
        {
            Color col = MyColor;
            var bb = GetBoundingBox();
            var center = bb.Center;
            center.z = 0;

            ViolationProperties viol = new ViolationProperties()
            {
                a = col.A,
                b = col.B,
                g = col.G,
                r = col.R,
                x = center.X,
                y = center.Y,
                z = center.Z
            };

            string json = viol.ToJson();

            message += "|" + json;
            return message;
        }


        #endregion

        #endregion

        #region Static Methods

        public static List<ExclusionZone> GetAllNoGoZonesInProject()
        {
            List<ExclusionZone> zones = new List<ExclusionZone>();

            // Reads the zones inside GlobalSingleton.MF_Invoke; a missing manager gives null
            // there, which the return turns into an empty list.
            GlobalSingleton.MF_Invoke(() =>
            {
                zones = GlobalSingleton
                    .DataModel
                    .GetManager<GeofencesManager>(false)?
                    .GetChild<ExclusionZonesManager>(false)?
                    .getSelectables<ExclusionZone>();
            });

            return zones ?? new List<ExclusionZone>();
        }

        public static bool NavigationOfRunlineThroughNoGoZone(NMRunline runline, Vessel npObject)
        {
            try
            {
                // Runline points are in metres here. Any exception below is logged to the crash
                // log and reported as false.
                if (runline == null) return false;
                if (npObject == null) return false;

                List<ExclusionZone> zones = GetAllNoGoZonesInProject();
                List<EVector3D> runlinePoints = runline.getPolylineCollectionLine();
                if (runlinePoints == null) return false;
                bool entering = false;

                if (zones == null)
                    return entering;

                // entering stays true once any zone is crossed, and every zone is still checked.
                // Pipe zones here also ignore the vessel whitelist.
                foreach (var nogoZone in zones)
                {
                    if (nogoZone.ExclusionZoneType == ExclusionZoneTypes.Column)
                    {
                        entering |= EnteringNoGoZoneColumn(runline, npObject, nogoZone, runlinePoints);
                    }
                    else if (nogoZone.ExclusionZoneType == ExclusionZoneTypes.Pipe)
                    {
                        // Pipe tests work in cm, so the runline points are scaled ×100 first.
                        entering |= EnteringNoGoZonePipe(nogoZone, runlinePoints.Select(o => o * 100).ToList());
                    }
                }
                return entering;
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine(ex.ToString());
                return false;
            }
        }

        private static bool EnteringNoGoZonePipe(ExclusionZone exclusionZone, List<EVector3D> runlinePoints)
        {
            // Takes the first host loop as the centreline and uses the pipe bounding box to reject
            // far segments quickly.
            var pipe = exclusionZone.host.FirstOrDefault();
            double radius = exclusionZone.diameter_m * 0.5 * 100;

            var bb = exclusionZone.GetBoundingBox();

            return EnteringNoGoZonePipe(pipe, radius, bb, runlinePoints);
        }

        public static bool EnteringNoGoZonePipe(List<EVector3D> pipe_cm, double radius_cm, EBoundingBox pipeBoundingBox,
            List<EVector3D> runlinePoints)
        {
            // Tests consecutive segments in order and stops at the first one that comes within the
            // radius; fewer than two points means no segments and a false result.
            for (int i = 0; i < runlinePoints.Count - 1; i++)
            {
                var startPoint = runlinePoints[i];
                var endPoint = runlinePoints[i + 1];

                // Check intersection for each line segment
                if (IsLineSegmentIntersectingPipe(pipe_cm, startPoint, endPoint, pipeBoundingBox, radius_cm * radius_cm))
                {
                    return true; // Intersection found, no need to continue checking
                }
            }

            return false; // No intersection found for any line segment
        }

        private static bool IsLineSegmentIntersectingPipe(List<EVector3D> pipe_cm, EVector3D startPoint, EVector3D endPoint,
            EBoundingBox pipeBoundingBox, double rSquared_cm)
        {
            // Rejects segments whose box does not touch the pipe box, then samples the segment and
            // measures each sample's closest distance to the centreline. Adding 0.1 ten times
            // gives just under 1, so t takes eleven values and the end point is sampled. Squared
            // distances avoid a square root: a 100 cm radius compares against 10000.
            var lineSegmentBB = new EBoundingBox();

            lineSegmentBB.Add(startPoint);
            lineSegmentBB.Add(endPoint);

            if (!lineSegmentBB.Touch(pipeBoundingBox))
            {
                return false;
            }

            // Divide the line segment into smaller steps
            for (double t = 0; t <= 1; t += 0.1)
            {
                EVector3D samplePoint = startPoint + (endPoint - startPoint) * t;

                var pointOnLine =
                    Geometry.Closest3DPointOn3DPolyline(samplePoint, pipe_cm, out bool found, out _);

                // Check if the distance between the current position on the line segment and the pipe is less than the radius
                if (found && pointOnLine.SquaredDistance(samplePoint) < (rSquared_cm))
                {
                    return true; // Intersection found, no need to continue checking
                }
            }

            return false; // No intersection found for this line segment
        }

        /// <summary>
        /// Checks if runline passes through an exclusion zone that the vessel does not have access to
        /// </summary>
        /// <param name="runline"></param>
        /// <param name="npObject"></param>
        /// <param name="nogoZone"></param>
        /// <param name="runlinePoints"></param>
        /// <returns></returns>
        private static bool EnteringNoGoZoneColumn(NMRunline runline, Vessel npObject, ExclusionZone nogoZone,
            List<EVector3D> runlinePoints)
        {
            //We assume the runline does not pass through this exclusion zone by default
            bool enteringZone = false;

            //If the vessel has permission to enter this zone
            if (nogoZone.VesselAllowedInNoGoZone(npObject))
            {
                return false;
            }

            //If exclusion zone's bounding box longer intersects with the runline's bounding box
            if (!nogoZone.GetHostBoundaryPolygon_cm().Touch(runline.GetBoundingBox()))
            {
                return false;
            }

            //If any segment of the runline passes through the exlcusion zone we return true
            for (int i = 1; i < runlinePoints.Count; i++)
            {
                // Runline points come in metres and the polygon is in cm, hence ×100; one crossing
                // segment is enough.
                if (Geometry.LinePassesThroughBoundary(
                        new EVector2D(runlinePoints[i - 1] * 100),
                        new EVector2D(runlinePoints[i] * 100),
                        nogoZone.GetHostBoundaryPolygon_cm()))
                {
                    enteringZone = true;
                    break;
                }
            }

            if (!enteringZone)
            {
                return false;
            }

            // The alert is sent only once a crossing is found, so allowed vessels and runlines
            // that miss the zone raise nothing.
            string message =
                $"{nogoZone.EModel.Name} intrusion! {runline.EModel.Name}| {npObject.Name}'s {runline.EModel.Name} Route passes through {nogoZone.EModel.Name}! Cannot assign runline";

            nogoZone.SendAlertToNaviPac(message);

            return true;
        }

        /// <summary>
        /// Checks all exclusion zones to determine if a line passes through any and returns an exclusion zone if a zone has been breached.
        /// </summary>
        /// <param name="line_cm"> The line to check if it collides with any exclusion zones</param>
        /// <param name="npObject">Vessel | towpoint | tug</param>
        /// <param name="exclusionZone">Exclusion zone that is breached or null if line doesnt pass through any exclusion zones</param>
        /// <returns>If the line passes through any of the exclusion zones</returns>
        public static bool LinePassesThroughNoGoZone(List<EVector3D> line_cm, Vessel npObject, out ExclusionZone exclusionZone)
        {
            // exclusionZone stays null unless a breach is found; zones are checked in manager
            // order, and the first breached one is returned.
            exclusionZone = null;

            if (line_cm == null || !line_cm.Any())
            {
                return false;
            }

            List<ExclusionZone> zones = GetAllNoGoZonesInProject();
            bool enteringZone = false;

            if (zones == null)
                return enteringZone;

            foreach (var nogoZone in zones)
            {
                // A null vessel is never allowed, so every zone applies to it.
                if (!nogoZone.VesselAllowedInNoGoZone(npObject))
                {
                    if (nogoZone.ExclusionZoneType == ExclusionZoneTypes.Pipe)
                    {
                        enteringZone = EnteringNoGoZonePipe(nogoZone, line_cm);
                        if (enteringZone)
                        {
                            exclusionZone = nogoZone;
                            return true;
                        }
                    }
                    else if (nogoZone.ExclusionZoneType == ExclusionZoneTypes.Column)
                    {
                        // line_cm is already in cm, so its points go to the polygon test unscaled,
                        // unlike the runline checks above.
                        for (int i = 1; i < line_cm.Count; i++)
                        {
                            if (Geometry.LinePassesThroughBoundary(
                                    new EVector2D(line_cm[i - 1]),
                                    new EVector2D(line_cm[i]),
                                    nogoZone.GetHostBoundaryPolygon_cm()))
                            {
                                exclusionZone = nogoZone;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        //######  Peformance issue ######
        public static List<ExclusionZone> NoGoZonesRoutePassesThrough(Vessel npObject, List<EVector3D> runlinePoints_m)
        {
            // Drops Z and passes the points on to the 2D overload.
            return NoGoZonesRoutePassesThrough(npObject, runlinePoints_m.Select(o => new EVector2D(o)).ToList());
        }

        public static List<ExclusionZone> NoGoZonesRoutePassesThrough(Vessel npObject, List<EVector2D> runlinePoints_m)
        {
            /*
             * Get all the no go zones
             * 
             * For each zone
             *  check each line segment
             *  
             *  if segment  passes through
             *      Send alert
             *      set has passed
             *      
             */

            List<ExclusionZone> zones = GetAllNoGoZonesInProject();
            List<ExclusionZone> zonesThatTouch = new List<ExclusionZone>();

            if (zones == null)
                return zonesThatTouch;

            // The route box is built in metres and scaled to cm so it can be compared with the
            // zone polygons.
            var runlineBB = new EBoundingBox();
            runlineBB.Add(runlinePoints_m);
            runlineBB.Scale(100);

            foreach (var nogoZone in zones)
            {
                // With no vessel, every zone is considered.
                if (npObject == null || !nogoZone.VesselAllowedInNoGoZone(npObject))
                {
                    if (nogoZone.GetHostBoundaryPolygon_cm().Touch(runlineBB))
                    {
                        // Containment is tested for vertices from index 1 onwards, so a route that
                        // ends inside a zone counts even without a boundary crossing; a one-point
                        // route is never added.
                        for (int i = 1; i < runlinePoints_m.Count; i++)
                        {
                            if (Geometry.LinePassesThroughBoundary(
                                    runlinePoints_m[i - 1] * 100,
                                    runlinePoints_m[i] * 100,
                                    nogoZone.GetHostBoundaryPolygon_cm()))
                            {
                                // A zone is added at most once: the first crossing segment or
                                // inner vertex ends its loop.
                                zonesThatTouch.Add(nogoZone);
                                break;
                            }

                            //################################################ Geometry.Contains - performance problems ######################################
                            if (nogoZone.GetHostBoundaryPolygon_cm().Contains(runlinePoints_m[i] * 100))
                            {
                                zonesThatTouch.Add(nogoZone);
                                break;
                            }
                        }
                    }
                }
            }

            return zonesThatTouch;
        }

        public static bool NavigationToWaypointThroughNoGoZone(E3DLink waypoint, Vessel npObject)
        {
            // Tests the straight line from the vessel to the waypoint against every zone, alerts
            // for each zone it crosses, and returns whether any zone was crossed.
            List<ExclusionZone> zones = GetAllNoGoZonesInProject();
            bool hasPassed = false;

            if (zones == null)
                return hasPassed;

            foreach (var nogoZone in zones)
            {
                //Check if our exclusion zone is a Live_Distance_Between_Two_Object exclusion zone
                //We check that the waypoint is not in the live distance between two objects exlusion zone
                if (nogoZone is LiveDistanceBetweenTwoObjectsExclusionZone liveDistanceExclusionZone)
                {
                    // A live distance zone between exactly this waypoint and this vessel, in
                    // either direction, does not block the link it describes.
                    if (waypoint == liveDistanceExclusionZone.From && npObject == liveDistanceExclusionZone.To)
                    {
                        continue;
                    }

                    if (waypoint == liveDistanceExclusionZone.To && npObject == liveDistanceExclusionZone.From)
                    {
                        continue;
                    }
                }

                if (nogoZone.NoGoZoneLiesBetweenTwoPoints(npObject, waypoint))
                {
                    string message =
                        $"{nogoZone.EModel.Name} Violation! {waypoint.EModel.Name} | {waypoint.EModel.Name} Route to {npObject.Name} passes through {nogoZone.EModel.Name}!";

                    nogoZone.SendAlertToNaviPac(message);
                    hasPassed = true;
                }
            }

            return hasPassed;
        }

        public bool VesselAllowedInNoGoZone(Vessel v)
        {
            // Null vessels are never allowed. AIS vessels are allowed when their AIS connection
            // permits it or no such parent is found; all other vessels need their ObjectNo in the
            // whitelist.
            if (v == null)
                return false;

            if (v is AisNavipacConnectionObject && v.isAISVehicle())
            {
                var parent = v.getParent<AisConnectionType>();

                if (parent?.AllowAISInExclusionZones ?? true)
                {
                   return true;
                }
            }
            return _whiteList.Contains((int)v.ObjectNo);
        }

        public bool NoGoZoneLiesBetweenTwoPoints(Vessel p0, E3DLink p1)
        {
            // Works in 2D on the vessel and link centres in cm; a vessel centre of (0, 0, 0) is
            // taken as not yet positioned.
            var center = p0.GetCenterPositionENZ_cm();

            //Position not calculated -> return false
            if (center.Equals(new EVector3D(0, 0, 0)))
            {
                return false;
            }

            //If vessel is allowed in NoGoZone -> return false
            if (VesselAllowedInNoGoZone(p0))
            {
                return false;
            }

            //if host is not a polyline -> return false
            EPolygon2D poly = GetHostBoundaryPolygon_cm();
            if (poly == null)
            {
                return false;
            }

            EVector2D start = new EVector2D(center);
            EVector2D end = new EVector2D(p1.GetCenterPositionENZ_cm());


            return Geometry.LinePassesThroughBoundary(start, end, poly);
        }

        /// <summary>
        /// Formerly used function for calculating if a line has passed over an exclusion zone, before the creation of Geometry.LinePassesThroughBoundary()
        /// </summary>
        /// <param name="p0_cm"></param>
        /// <param name="p1_cm"></param>
        /// <param name="boundary"></param>
        /// <returns></returns>
        public static bool LinePassesThroughBoundary_old(EVector2D p0_cm, EVector2D p1_cm, EPolygon2D boundary)
        {
            var line = new List<EVector3D>() { new EVector3D(p0_cm), new EVector3D(p1_cm) };
            // Interpolates the segment at step 1 and reports a hit when any sample lies inside;
            // points between samples are not tested.
            var points = Geometry.interpolatePolyline(line, 1);

            return points.Any(boundary.Contains);
        }

        #region Circle helper methods

        public virtual EPolygon2D GetHostBoundaryPolygon_cm()
        {
            // Builds a new polygon from every host loop on each call, so callers inside loops
            // rebuild it every time; returns null when host is null.
            if (host == null)
            {
                return null;
            }

            var host2d = new EPolygon2D();

            foreach (var l in host)
            {
                host2d.addLoop(l);
            }

            return host2d;
        }

        public static EVector3D GetPointInEllipse(EVector3D center, EVector3D radius_cm, double theta, double heading_rad)
        {
            //Get heading as a vector
            double cosHeading = Math.Cos(-heading_rad);
            double sinHeading = Math.Sin(-heading_rad);

            //Get the point on unit circle rotated by passed in heading
            double cosTheta = Math.Cos(theta);
            double sinTheta = Math.Sin(theta);

            //Scale to ellipse shape
            double xRadius = radius_cm.X;
            double yRadius = radius_cm.Y;

            //return point on ellipse
            double posX = (xRadius * cosTheta * cosHeading - yRadius * sinTheta * sinHeading) + center.X;
            double posY = (xRadius * cosTheta * sinHeading + yRadius * sinTheta * cosHeading) + center.Y;
            return new EVector3D(posX, posY, 0);
        }

        public static List<EVector3D> GetPointsOnSphere(EVector3D center, double radius, double heading_deg, double pitch_deg,
            double roll_deg)
        {
            // Samples the sphere in steps of 0.0873 rad: phi from 0 to π gives 36 rings, and theta
            // from 0 to 2π gives 72 points per ring, 2592 points in all. Angles arrive in degrees;
            // heading is negated before the yaw, pitch and roll rotation matrix is applied and the
            // centre added.
            List<EVector3D> vs = new List<EVector3D>();
            double phi = 0;
            double phiIncrem = 0.0873;
            double theta = 0;
            double thetaIncrem = 0.0873;
            double yaw = -heading_deg * 0.017453292519943295;
            double ptch = pitch_deg * 0.017453292519943295;
            double rll = roll_deg * 0.017453292519943295;
            while (phi <= 3.141592653589793)
            {
                theta = 0;
                while (theta <= 6.283185307179586)
                {
                    double x = radius * Math.Cos(theta) * Math.Sin(phi);
                    double y = radius * Math.Sin(theta) * Math.Sin(phi);
                    double z = radius * Math.Cos(phi);
                    double rz = Math.Cos(yaw);
                    double sz = Math.Sin(yaw);
                    double ry = Math.Cos(ptch);
                    double sy = Math.Sin(ptch);
                    double rx = Math.Cos(rll);
                    double sx = Math.Sin(rll);
                    double newX = rz * ry * x + (-sz * rx + rz * sy * sx) * y + (sz * sx + rz * sy * rx) * z + center.X;
                    double newY = sz * ry * x + (rz * rx + sz * sy * sx) * y + (-rz * sx + sz * sy * rx) * z + center.Y;
                    double newZ = -sy * x + ry * sx * y + ry * rx * z + center.Z;
                    vs.Add(new EVector3D(newX, newY, newZ));
                    theta += thetaIncrem;
                }
                phi += phiIncrem;
            }

            return vs;
        }

        public static List<EVector3D> GetPointsOnSphere(EVector3D center, double radius, EVector3D v0, EVector3D v1)
        {
            // Uses the same 36 × 72 sampling as the heading overload, but combines each point with
            // the components of the normalised v0→v1 direction instead of a rotation matrix.
            EVector3D v = (v1 - v0).normalize();
            List<EVector3D> vs = new List<EVector3D>();
            double phi = 0;
            double phiIncrem = 0.0873;
            double theta = 0;
            double thetaIncrem = 0.0873;
            while (phi <= 3.141592653589793)
            {
                theta = 0;
                while (theta <= 6.283185307179586)
                {
                    double x = radius * Math.Cos(theta) * Math.Sin(phi);
                    double y = radius * Math.Sin(theta) * Math.Sin(phi);
                    double z = radius * Math.Cos(phi);

                    double newX = x*v.X - y * v.Y + z * v.Z + center.X;
                    double newY = x*v.Y + y * v.X + z * v.Z + center.Y;
                    double newZ = x * v.Z - z * v.X + center.Z;
                    vs.Add(new EVector3D(newX, newY, newZ));
                    theta += thetaIncrem;
                }
                phi += phiIncrem;
            }

            return vs;
        }

        public static List<EVector3D> GetPointsOnEllipse(EVector3D center, double radiusX, double radiusY, EVector3D v0, EVector3D v1)
        {
            // Samples 72 points over theta from 0 to 2π, derives phi from the two radii, and
            // combines each point with the normalised v0→v1 direction before adding the centre.
            EVector3D v = (v1 - v0).normalize();
            List<EVector3D> vs = new List<EVector3D>();
            double theta = 0;
            double thetaIncrem = 0.0873;
            const double twoPi = 2 * Math.PI;

            while (theta <= twoPi)
            {
                var phi = Math.Atan2(radiusY * Math.Sin(theta), radiusX * Math.Cos(theta));
                var x = radiusX * Math.Cos(theta) * Math.Cos(phi);
                var y = radiusY * Math.Sin(theta) * Math.Cos(phi);
                var z = radiusY * Math.Sin(phi);

                double newX = x * v.X - y * v.Y + z * v.Z + center.X;
                double newY = x * v.Y + y * v.X + z * v.Z + center.Y;
                double newZ = x * v.Z - z * v.X + center.Z;

                vs.Add(new EVector3D(newX, newY, newZ));
                theta += thetaIncrem;
            }

            return vs;
        }

        public static List<EVector3D> GetPointsOnEllipseFromVectors(EVector3D center, double majorAxis, double minorAxis, EVector3D v0, EVector3D v1)
        {
            // phi is the direction's azimuth and theta its angle from +Z, so the ring lies across
            // the direction. Example: direction (1, 0, 0) gives phi 0 and theta π/2, so the
            // offsets are (0, b, a), a ring in the YZ plane; direction (0, 0, 1) gives a ring in
            // the XY plane. Each ring has 72 points.
            var direction = (v1 - v0).normalize();
            var phi = Math.Atan2(direction.Y, direction.X);
            var theta = Math.Atan2(Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y), direction.Z);

            List<EVector3D> vs = new List<EVector3D>();
            double t = 0;
            double tIncrem = 0.0873;

            while (t <= 2 * Math.PI)
            {
                var a = majorAxis * Math.Cos(t);
                var b = minorAxis * Math.Sin(t);

                var x = a * Math.Cos(theta) * Math.Cos(phi) - b * Math.Sin(phi) + center.X;
                var y = a * Math.Cos(theta) * Math.Sin(phi) + b * Math.Cos(phi) + center.Y;
                var z = a * Math.Sin(theta) + center.Z;

                vs.Add(new EVector3D(x, y, z));
                t += tIncrem;
            }

            return vs;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws a colored polygon from Host member
        /// </summary>
        public override void DrawTransparentGL(GLParameters Glp)
        {
            // Pipes are drawn translucent through DrawPipe; Column zones through the painter's own
            // fill colour.
            base.DrawTransparentGL(Glp);
            if (ExclusionZoneType == ExclusionZoneTypes.Pipe)
            {
                DrawPipe(Glp, true);
                return;
            }

            polyPainter.DrawTransparentGL(Glp);
        }

        public override void DrawGL(GLParameters Glp)
        {
            // Pipe ring points are plotted on every call; the full zone is painted only while
            // alerting, or within 20 seconds of ShowAllNoGoZones or of ShowNoGoZone being set.
            base.DrawGL(Glp);

            double showNoGoZones = DateTime.Now.Subtract(_startOfShowAllNoGoZones).TotalSeconds;
            double showMyNoGoZone = DateTime.Now.Subtract(_showMyNoGoZone).TotalSeconds;

            if (ExclusionZoneType == ExclusionZoneTypes.Pipe)
            {
                // Called to refresh _boundingBoxPoints before they are plotted; the returned box
                // is not used.
                GetBoundingBox();

                if (_boundingBoxPoints.Any())
                {
                    TestSphereCreatingForPipe(Glp);
                }
            }

            if (!Alert)
            {
                // Example: ShowAllNoGoZones called 5 s ago makes showNoGoZones 5, below 20, so the
                // zone is drawn.
                if (!(showNoGoZones < 20 || showMyNoGoZone < 20))
                {
                    return;
                }
            }
            if (ExclusionZoneType == ExclusionZoneTypes.Pipe)
            {
                DrawPipe(Glp, false);
                return;
            }

            polyPainter.DrawTransparentGL(Glp, Color.Red);
        }

        private void TestSphereCreatingForPipe(GLParameters glp)
        {
            // Plots the cached ring points as 3-pixel red dots relative to the camera target;
            // pushing the attributes first restores point size and colour afterwards.
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.PointBit);
            eGl.PointSize(3f);
            eGl.glColor(255, 0, 0);
            eGl.BeginPoints();
            for (int i = 0; i < _boundingBoxPoints.Count; i++)
            {
                eGl.glVertex(_boundingBoxPoints[i] - glp.Camera.TargetENZ_cm);
            }
            eGl.End();
            eGl.PopAttributes();
        }

        private void DrawPipe(GLParameters Glp, bool transparent)
        {
            // Draws the simplified centreline as a tube with a diameter of diameter_m × 100 cm and
            // positions relative to the camera target, red when opaque or red at alpha 50 when
            // translucent.
            var pipe = host?.FirstOrDefault();

            if (pipe == null)
                return;

            //We draw the pipes in a single batch so we dont want to overwrite it
            eGl.PushMatrix();

            if (transparent)
            {
                eGl.glColor4(Color.Red.WithAlpha(50).ToArgb());
            }
            else
            {
                eGl.glColor(Color.Red.ToArgb());
            }


            var target = Glp.Camera.TargetENZ_cm;

            // One size entry per original vertex, each equal to the diameter in cm.
            var coordinateSizes = pipe.Select(o => diameter_m * 100).ToList();

            double diameter = diameter_m * 100;
            int nCap = 0;

            if (!simplifiedPipe.Any())
            {
                simplifiedPipe = Geometry.SimplifyPolylineImproved(pipe, 0.5);
            }

            WGle.gle.DrawPipe(eGl.newPositionArray(simplifiedPipe, target), simplifiedPipe.Count, diameter, coordinateSizes, null, nCap, 1);

            eGl.PopMatrix();
        }

        #endregion

        #region Alerts

        /*
         * An object is intruding into the Exclusion Zone if:
         * - the distance to the pipe is less than the radius of the exclusion zone + the largest dimensions of the vessel
         */
        public bool TouchPipe(List<EVector3D> pipe_cm, EVector3D vesselCenter_cm, List<EVector3D> shape_cm, double sphereRadius = 0)
        {
            try
            {
                // The polyline is built only to reject centrelines whose touch tree or vertex list
                // is empty.
                EPolyline3D polyline = new EPolyline3D(pipe_cm, 0.01);

                var points = polyline.m_vPoints;

                if (polyline.m_TouchTree == null || points == null || points.Count == 0)
                {
                    return false;
                }

                var radius = diameter_m * 100 * 0.5;

                double radiusSQR = radius * radius;

                // Single-point shapes compare only the squared centre distance against the squared
                // radius.
                if (shape_cm.Count == 1)
                {
                    var point = Geometry.Closest3DPointOn3DPolyline(vesselCenter_cm, pipe_cm, out var found, out _);

                    var totalDistance = point.SquaredDistance(vesselCenter_cm);

                    return found && (totalDistance < radiusSQR);
                }

                var closestPointToVessel = Geometry.Closest3DPointOn3DPolyline(vesselCenter_cm, pipe_cm, out var foundCenter, out var _);

                var distance = closestPointToVessel.Distance(vesselCenter_cm);

                // Beyond the centre test, the sphere bound applies: when distance − sphereRadius ≥
                // radius, no outline point can reach the pipe. Example: radius 50 cm with the
                // centre 120 cm away and sphereRadius 60 gives 60 ≥ 50, so false; with
                // sphereRadius 80, each outline point is checked.
                if (distance < radius)
                {
                    return true;
                }
                else if(sphereRadius == 0 || (distance - sphereRadius) >= radius)
                {
                    return false;
                }


                foreach (var p in shape_cm)
                {
                    EVector3D pointOnLine =
                        Geometry.Closest3DPointOn3DPolyline(p, pipe_cm, out bool foundBB, out _);

                    //Distance between bounding box and polyline
                    if (foundCenter || foundBB)
                    {
                        var totalDistance = pointOnLine.SquaredDistance(p);

                        //If any one check is within bounding box is within the no go zone we break the loop
                        if (totalDistance < radiusSQR)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // Any exception raises a warning and the method reports no touch.
                Alvetro.Common.AlertCenter.AlertAbout.Warning("ERR23371", "Exclusion zone: Touch pipe failed \n" + e);
            }
            return false;
        }
        private void AlertIfBoundaryContainsPartOfVessel(ExclusionZone zone)
        {
            // Checks every vessel under the NaviSuit connection node against this zone and calls
            // NoGoZoneAlert for each hit, skipping allowed vessels. Pipe zones use TouchPipe;
            // Column zones run five independent tests, so one vessel can raise up to five alerts
            // in a pass.
            var vessels = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>();

            if (vessels == null)
                return;


            var boundaryPoly_cm = zone.GetHostBoundaryPolygon_cm();

            if (zone.ExclusionZoneType == ExclusionZoneTypes.Pipe)
            {
                var pipeVertices = zone.host?.FirstOrDefault();

                if(pipeVertices == null)
                {
                    return;
                }

                var pipe = new EPolyline3D(pipeVertices, 0.01);
                pipe.m_dLineDiameter_cm = diameter_m;

                foreach (var vessel in vessels)
                {
                    if (zone.VesselAllowedInNoGoZone(vessel))
                        continue;

                    var outline = vessel.GetOutline();
                    // The distance from the centre to the farthest outline point gives TouchPipe
                    // its bound for skipping the per-point test.
                    var sphereRadius = E3DLink.BoundingSphereCalculator.CalculateFarthestPointDistance(vessel.GetCenterPositionENZ_cm(), outline);

                    if (TouchPipe(pipeVertices, vessel.GetCenterPositionENZ_cm(), outline, sphereRadius))
                    {
                        string message = "(Shape Is Inside)";

                        NoGoZoneAlert(zone, vessel, message);
                    }
                }

                return;
            }

            // The Column tests need the polygon, so a zone without a host stops here.
            if (boundaryPoly_cm == null)
                return;

            foreach (var vessel in vessels)
            {
                if (zone.VesselAllowedInNoGoZone(vessel))
                    continue;

                //Check center
                string message = "";

                if (boundaryPoly_cm.Contains(vessel.GetCenterPositionENZ_cm()))
                {
                    message = "(Is Inside)";

                    NoGoZoneAlert(zone, vessel, message);
                }

                //Check shape profile
                if (vessel?.shapeProfile?.getPoints(vessel.GetCenterPositionENZ_cm(), vessel.Gyro)?.Touch(boundaryPoly_cm) ?? false)
                {
                    message = "(Shape Is Inside)";

                    NoGoZoneAlert(zone, vessel, message);
                }

                //Check shapeFlat profile
                if (vessel?.shapeFlat?.getPoints(vessel.GetCenterPositionENZ_cm(), vessel.Gyro)?.Touch(boundaryPoly_cm) ?? false)
                {
                    message = "(Shape Is Inside)";

                    NoGoZoneAlert(zone, vessel, message);
                }

                //Check radius only if it is larger than 0
                if (vessel.Radius_m > 0)
                {
                    // Samples points on the vessel's radius circle; any point inside the polygon
                    // counts.
                    bool overlaps = BoundaryContainsPartCircle(vessel, boundaryPoly_cm);

                    if (overlaps)
                    {
                        message = "(Radius)";

                        NoGoZoneAlert(zone, vessel, message);
                    }
                }

                if (vessel.Ellipse_m != null && !vessel.Ellipse_m.Equals(new EVector3D(0, 0, 0)))
                {
                    // Tests points on the vessel's ellipse, rotated by its gyro.
                    bool overlaps = BoundaryContainsPartEllipse(vessel, boundaryPoly_cm);

                    if (overlaps)
                    {
                        message = "(Ellipse)";

                        NoGoZoneAlert(zone, vessel, message);
                    }
                }
            }
        }

        private void NoGoZoneAlert(ExclusionZone zone, Vessel vessel, string message)
        {
            // The message reads "zone Violation (vessel)! | zone <- vessel : reason"; sending it
            // through the instance method also appends the violation JSON and sets Alert.
            SendAlertToNaviPac($"{zone.EModel.Name} Violation ({vessel.Name})! | {zone.EModel.Name} <- {vessel.EModel.Name} : {message}");
            Alert = true;
        }

        private static bool BoundaryContainsPartCircle(E3DLink wp, EPolygon2D poly_cm)
        {
            // Walks the circle of radius Radius_m × 100 cm in steps of 0.0873 rad while theta <
            // 2π, 72 points, and returns true at the first point inside the polygon; a polygon
            // lying wholly inside the circle, with no sample point in it, gives false.
            const double unitscale = 100;
            const double thetaIncrem = 0.0873;
            const double thetaMax = 2 * Math.PI;
            double radius = wp.Radius_m * unitscale;

            bool rtn = false;
            EVector3D wpPos = wp.GetCenterPositionENZ_cm();
            //x2 = xcenter+r*cos(deg_rad)
            // y2 = ycenter+r*sin(deg_rad)
            for (double theta = 0; theta < thetaMax; theta += thetaIncrem)
            {
                double circleX = wpPos.X + radius * Math.Cos(theta);
                double circleY = wpPos.Y + radius * Math.Sin(theta);
                EVector3D v = new EVector3D(circleX, circleY, 0);
                if (poly_cm.Contains(v))
                {
                    rtn = true;
                    break;
                }
            }

            return rtn;
        }

        private static bool BoundaryContainsPartEllipse(E3DLink wp, EPolygon2D boundaryPoly_cm)
        {
            const double unitscale = 100;
            bool rtn = false;

            double ellipseX = wp.Ellipse_m.X * unitscale;
            double ellipseY = wp.Ellipse_m.Y * unitscale;
            double gyroRad = wp.Gyro * 0.017453292519943295;

            var wpPos_cm = wp.GetCenterPositionENZ_cm();
            // Eight angles from 0 to 2π; 0 and 2π give the same point, so seven distinct points
            // are tested. The ellipse radii are Ellipse_m × 100 cm, and the gyro is converted from
            // degrees.
            var t = new List<double>()
            {
                0,
                Math.PI / 4,
                Math.PI * 0.5,
                Math.PI * 3 / 4,
                Math.PI,
                Math.PI * 5 / 4,
                Math.PI * 6 / 4,
                Math.PI * 2,
            };

            foreach(var angle in t)
            {
                EVector3D elPointRel_cm = new EVector3D(ellipseX, ellipseY, 0);
                var newPoint = GetPointInEllipse(wpPos_cm, elPointRel_cm, angle, gyroRad);
                EVector3D ellipse = new EVector3D(newPoint.X, newPoint.Y, 0);
                if (boundaryPoly_cm.Contains(ellipse))
                {
                    rtn = true;
                    break;
                }
            }

            return rtn;
        }
        #endregion

        public static void ShowAllNoGoZones()
        {
            // Starts the shared 20-second window in which DrawGL shows every zone.
            _startOfShowAllNoGoZones = DateTime.Now;
        }

        public static void AlertIfRangeThroughNoGoZone(E3DLink from, E3DLink to)
        {
            // Checks the link only when one end is a vessel, trying 'from' first; the other end is
            // treated as the waypoint.
            if (from == null || to == null)
                return;

            if (from is Vessel fromVessel)
            {
                NavigationToWaypointThroughNoGoZone(to, fromVessel);
                return;
            }

            if (to is Vessel toVessel)
            {
                NavigationToWaypointThroughNoGoZone(from, toVessel);
            }
        }

        #region ReRoute around exclusion zone for autolines

        /// <summary>
        /// Reroute a line, around all existing exclusion zones,
        /// using the A path finder algorithm
        /// </summary>
        /// <param name="lineStart_cm">Starting line for alternative path</param>
        /// <param name="lineEnd_cm">End line for alternative path</param>
        /// <returns>New points that not passes through any exclusion zones</returns>
        public static List<EVector3D> ReruteLineAroundExclusionZonesAPath(List<EVector3D> lineStart_cm, List<EVector3D> lineEnd_cm, double gyro, double finalHeading, double turnRadius_cm, int offset_cm, List<EVector2D> boundaryPoints_cm = null, bool fitTightToExclusionZone = false)
        {

            // Zones are merged and enlarged by offset_cm before they act as obstacles.
            List<List<EVector3D>> zones = GetMergedEnlargedZones(GetAllNoGoZonesInProject(), offset_cm);
            #region Set up environment for path finder

            EPolygon2D zoneBoundary_cm = new EPolygon2D();

            // All merged loops go into one polygon, used both for the search-area box and as the
            // obstacle.
            foreach (List<EVector3D> host in zones)
            {
                zoneBoundary_cm.addLoop(host);
            }

            EVector2D from = new EVector2D(lineStart_cm.First());
            EVector2D to = new EVector2D(lineEnd_cm.Last());

            List<EVector3D> rerouted = new List<EVector3D>();

            EPathFinderAStar2D pf = new EPathFinderAStar2D();

            /*
             * Produce bounding box
             */

            EBoundingBox b = new EBoundingBox();
            // The limits start inverted, so the first point compared sets each of them.
            double x_min = double.MaxValue;
            double y_min = double.MaxValue;
            double x_max = double.MinValue;
            double y_max = double.MinValue;

            //############################## autoturn affects this ###############################
            if (boundaryPoints_cm == null)
            {
                // Without explicit boundary points, the search area covers both ends, every zone
                // point and both lines, padded by turnRadius_cm on each side. Example: x from 0 to
                // 5000 with a turn radius of 1000 gives −1000 to 6000.
                x_min = from.x;
                y_min = from.y;
                x_max = from.x;
                y_max = from.y;

                if (to.x < x_min)
                    x_min = to.x;
                if (to.x > x_max)
                    x_max = to.x;
                if (to.y < y_min)
                    y_min = to.y;
                if (to.y > y_max)
                    y_max = to.y;

                foreach (var p in zoneBoundary_cm.getPoints())
                {
                    if (p.x < x_min)
                        x_min = p.x;
                    if (p.x > x_max)
                        x_max = p.x;
                    if (p.y < y_min)
                        y_min = p.y;
                    if (p.y > y_max)
                        y_max = p.y;
                }

                foreach (var p in lineStart_cm)
                {
                    EVector2D tmp = (EVector2D)p;
                    if (tmp.x < x_min)
                        x_min = tmp.x;
                    if (tmp.x > x_max)
                        x_max = tmp.x;
                    if (tmp.y < y_min)
                        y_min = tmp.y;
                    if (tmp.y > y_max)
                        y_max = tmp.y;
                }

                foreach (var p in lineEnd_cm)
                {
                    EVector2D tmp = (EVector2D)p;
                    if (tmp.x < x_min)
                        x_min = tmp.x;
                    if (tmp.x > x_max)
                        x_max = tmp.x;
                    if (tmp.y < y_min)
                        y_min = tmp.y;
                    if (tmp.y > y_max)
                        y_max = tmp.y;
                }

                b.Add(new EVector2D(x_min - turnRadius_cm, y_min - turnRadius_cm));
                b.Add(new EVector2D(x_max + turnRadius_cm, y_max + turnRadius_cm));
            }
            else
            {
                // Explicit boundary points set the search area exactly, with no padding.
                foreach (var p in boundaryPoints_cm)
                {
                    if (p.x < x_min)
                        x_min = p.x;
                    if (p.x > x_max)
                        x_max = p.x;
                    if (p.y < y_min)
                        y_min = p.y;
                    if (p.y > y_max)
                        y_max = p.y;
                }

                b.Add(new EVector2D(x_min, y_min));
                b.Add(new EVector2D(x_max, y_max));
            }

            #endregion

            // Finds where the straight from→to segment meets the zones enlarged by turnRadius_cm +
            // 100. With no intersection the direct approach is clear, and the shortest turn path
            // into lineEnd_cm is returned.
            var i = new EPolygon2D(zoneBoundary_cm.GetEnlargedPolygon(turnRadius_cm + 100)).intersections(from, to);
            if (i.Count <= 0)
            {
                return Vessel.GetShortestPathIntoLine(lineEnd_cm, lineStart_cm.First().to2D(), gyro, turnRadius_cm).ToList();
            }
            else
            {
                // Orders the intersections so the first is nearer 'from'; equal distances count as
                // not closer and reverse the list.
                if (!IsFirstElementCloserToPoint(from, i))
                {
                    i.Reverse();
                }

                // The entry point is the first intersection; the exit point is the second when
                // there is one, otherwise the entry point again.
                EVector2D obsFirst = i.First();
                EVector2D obsLast = i.First();

                if (i.Count > 1)
                {
                    obsLast = i[1];
                }

                EPolygon2D boundary2D = new EPolygon2D(b);

                var startPosition = lineStart_cm.Last().to2D();
                var endPosition = lineEnd_cm.Last().to2D();

                if (fitTightToExclusionZone)
                {
                    // When fitting tight, the path finder runs only between the entry and exit
                    // points instead of between the line ends.
                    startPosition = obsFirst;
                    endPosition = obsLast;
                }

                List<EVector3D> path = pf.RunPathFinder(new EVector3D(startPosition), new EVector3D(endPosition), boundary2D
                    , new List<EPolygon2D>() { zoneBoundary_cm });

                #region Post process path
                if (path != null && path.Count >= 2)
                {
                    if (fitTightToExclusionZone)
                    {
                        // Smoothing and then simplifying with tolerance 2 rounds the path before
                        // the pieces are joined in order: start line, turn into the path, path,
                        // turn into the end line, end line.
                        path = Geometry.smooth(path, 50);
                        path = Geometry.SimplifyPolylineImproved(path, 2);

                        var shapedPath = Vessel.GetShortestPathIntoLine(path, lineStart_cm.First().to2D(), gyro,
                            turnRadius_cm).ToList();
                        rerouted.AddRange(lineStart_cm);
                        rerouted.AddRange(shapedPath);
                        rerouted.AddRange(path);

                        // Reverses the caller's lineEnd_cm list in place before the final turn is
                        // computed from the last point added so far.
                        lineEnd_cm.Reverse();
                        var andTurn = Vessel
                                        .GetShortestPathIntoLine(lineEnd_cm, rerouted.Last().to2D(), finalHeading, turnRadius_cm)
                                        .ToList();
                        rerouted.AddRange(andTurn);

                        rerouted.AddRange(lineEnd_cm);

                    }
                    else
                    {
                        rerouted.AddRange(path);
                    }
                }
                #endregion                
            }

            // A non-empty result gets a light smoothing pass; an empty one, e.g. when the path
            // finder returns fewer than two points, falls back to the direct turn path.
            if (rerouted.Any())
            {
                rerouted = Geometry.smooth(rerouted, 10);
                return rerouted;
            }

            return Vessel
                .GetShortestPathIntoLine(lineEnd_cm, lineStart_cm.First().to2D(), gyro, turnRadius_cm)
                .ToList();
        }

        private static bool IsFirstElementCloserToPoint(EVector2D point, List<EVector2D> pointList)
        {
            // Compares squared distances from the point to the first and last entries; the list
            // must not be empty.
            var distToFirst = point.SquaredDistance(pointList.First());
            var distToLast = point.SquaredDistance(pointList.Last());

            return distToFirst < distToLast;
        }

        public static List<EVector3D> GetReRoutedLine(List<EVector2D> boundaryPoints, List<EVector3D> v, double turnRadius_cm, double offsetFromExclusionZones_cm)
        {
            // Reroutes v, in cm, around every zone using the given boundary, turn radius and
            // offset, with no depth penalty; v comes back unchanged when there are no zones.
            var zones = GetAllNoGoZonesInProject();

            //If there are no exclusion zones there is no need for rerouting the line
            if (!zones.Any())
            {
                return v;
            }

            //#################### ONLY DOING THIS BECAUSE FROM AND TO IS IN THE SAME LAYER AS EXCLUSION ZONE #####################
            RemoveEndPointsInsideExclusionZone(v, zones);
            // RemoveEndPointsInsideExclusionZone has already trimmed v in place, so the 2D copy
            // starts and ends outside the zones.
            var line = v.Select(o => new EVector2D(o)).ToList();

            //If all the points are removed because they are too close to the exclusion zone we can just return now
            if (!v.Any())
            {
                return new List<EVector3D>();
            }

            var settings = new LawnMowerLineSettings()
            {
                useArchedCorners = true,
                turnRadius = turnRadius_cm
            };

            // offsetFromExclusionZones_cm enlarges the merged zones; with no survey passed, no Z
            // penalty is set.
            var zonesMerged = PrepareExclusionZonesForRoutePlanning(offsetFromExclusionZones_cm, null, zones);
            
            line = Geometry.ReruteLineAroundAvoidZonesAPath(boundaryPoints, line, zonesMerged, settings);

            return line.Select(o => new EVector3D(o)).ToList();
        }

        public static List<EVector3D> GetReRoutedLine(List<EVector3D> v, Vessel vessel, int turnRadius_cm, int offsetFromExclusionZones_cm, List<EVector2D> boundaryPoints, DBSurvey dbSurvey)
        {
            var line = v.Select(o => new EVector2D(o)).ToList();
            // Each pass finds the zones the current line crosses, trims the line's ends, and
            // reroutes around every zone met so far. The loop stops when no zone is crossed or
            // after eleven passes (tries 0 to 10), so a turn that still crosses a zone gets
            // another pass.
            List<ExclusionZone> calculatedForZones = new List<ExclusionZone>();
            int tries = 0;

            do
            {
                //Get the zones the runline passes through.

                /*
                 * Normally we would say:
                 *
                 *      if (!no-go-zones.Any()) break;
                 *  
                 *  But because we need to rerun the algorithm if the turn route still crosses the exclusion zones
                 *      we just check if we have done this calcualtion within the exclusion zone already.
                 *
                 */
                var zones = NoGoZonesRoutePassesThrough(vessel, line.Select(o => o * 0.01).ToList());

                if (!zones.Any())
                {
                    break;
                }
                // Zones build up across passes, repeats included; GetMergedEnlargedZones applies
                // Distinct to them.
                calculatedForZones.AddRange(zones);
                
                // This trims the line that gets rerouted, so it starts and ends outside the zones.
                var trimmed = line.Select(o => new EVector3D(o)).ToList();
                // The ends are trimmed only against the zones crossed in this pass.
                RemoveEndPointsInsideExclusionZone(trimmed, zones);
                line = trimmed.Select(o => new EVector2D(o)).ToList();

                //If all the points are removed because they are too close to the exclusion zone we can just return now
                if (!line.Any())
                {
                    return new List<EVector3D>();
                }

                var settings = new LawnMowerLineSettings()
                {
                    useArchedCorners = true,
                    turnRadius = turnRadius_cm
                };

                // The offset enlarges the zones, and dbSurvey may set Z penalties on their
                // vertices.
                var zonesMerged = PrepareExclusionZonesForRoutePlanning(offsetFromExclusionZones_cm, dbSurvey, calculatedForZones);

                line = Geometry.ReruteLineAroundAvoidZonesAPath(boundaryPoints, line, zonesMerged, settings);

                tries++;

            } while (tries <= 10);

            return line.Select(o => new EVector3D(o)).ToList();
        }

        private static List<List<EVector3D>> PrepareExclusionZonesForRoutePlanning(double turnRadius_cm, DBSurvey dbSurvey, 
            List<ExclusionZone> exclusionZonesForNextLine)
        {
            // Merges the zones and enlarges them by the given distance, then sets Z on their
            // vertices from the survey.
            var zonesMerged = GetMergedEnlargedZones(exclusionZonesForNextLine, turnRadius_cm);
            AddDepthPenaltyToZonePoints(ref zonesMerged, dbSurvey);

            return zonesMerged;
        }

        private static void RemoveEndPointsInsideExclusionZone(List<EVector3D> v, List<ExclusionZone> z)
        {
            // Trims the list in place: for each zone, points inside it are removed from the end,
            // then from the start, stopping at the first point outside. Example: points A, B, C, D
            // with C and D inside one zone leave A, B. Points inside a zone in the middle of the
            // list are kept.
            foreach (var zone in z)
            {
                while (v.Any())
                {
                    if (zone.GetHostBoundaryPolygon_cm().pointInside(v.Last()))
                    {
                        v.RemoveAt(v.Count - 1);
                    }
                    else
                    {
                        break;
                    }
                }

                while (v.Any() && zone.GetHostBoundaryPolygon_cm().pointInside(v.First()))
                {
                    v.RemoveAt(0);
                }
            }
        }

        private static List<List<EVector3D>> GetMergedEnlargedZones(List<ExclusionZone> exclusionZones, double offset_cm)
        {
            // Joins the host loops of distinct zones into merged polygons and grows each one by
            // offset_cm, so overlapping zones become one obstacle.
            exclusionZones = exclusionZones.Distinct().ToList();

            var polygons = exclusionZones
                .SelectMany(o => o.GetHostBoundaries_cm())
                .Select(o => new EPolygon2D(o))
                .ToList();

            return EPolygon2D.GetMergedPolygons(polygons.Select(p => p.getPoints().ConvertTo3D(0).ToList()).ToList())
                .Select(o => new EPolygon2D(o).GetEnlargedPolygon(offset_cm))
                .Select(o => o.Select(p => new EVector3D(p)).ToList())
                .ToList();
        }

        private List<List<EVector3D>> GetHostBoundaries_cm()
        {
            // Returns the host loops as stored, in cm.
            return host;
        }

        /// <summary>
        /// if the DBSurvey has terrain loaded in, there is a penalty for doing a turn
        /// above or below water
        /// </summary>
        /// <param name="mergedEnlargedZones"></param>
        /// <param name="dbSurvey"></param>
        private static void AddDepthPenaltyToZonePoints(ref List<List<EVector3D>> mergedEnlargedZones, DBSurvey dbSurvey)
        {
            // Distinct on lists compares references, so only repeated list instances are dropped.
            mergedEnlargedZones = mergedEnlargedZones.Distinct().ToList();

            if (dbSurvey == null)
                return;

            for (int i = 0; i < mergedEnlargedZones.Count; i++)
            {
                if (i < 0 || mergedEnlargedZones.Count <= i)
                {
                    continue;
                }
                for (int ii = 0; i >= 0 && mergedEnlargedZones.Count > i && ii < mergedEnlargedZones[i].Count; ii++)
                {
                    var p = mergedEnlargedZones[i][ii];
                    // Each vertex gets Z 1000 when the survey is visible and GetFastZ returns
                    // anything other than −2147483648.0, otherwise Z 0.
                    var z = dbSurvey.GetFastZ((double)p.X, (double)p.Y);

                    int additionalHeight = 1_000;

                    bool dtmVisible = false;

                    // Visibility is read inside GlobalSingleton.MF_Invoke, once per vertex.
                    GlobalSingleton.MF_Invoke(() =>
                    {
                        dtmVisible = dbSurvey.m_bVisible;
                    });

                    p.Z = dtmVisible && z != -2147483648.0 ? additionalHeight : 0;
                }
            }
        }
        #endregion

        #endregion

        public bool IsPointInside(EVector3D point_cm)
        {
            // Only Pipe zones are tested here; Column zones return false for every point. Behaves
            // like the two-argument overload with includeEdge false.
            if (ExclusionZoneType == ExclusionZoneTypes.Pipe)
            {
                var pipe = host?.FirstOrDefault();

                var radius = diameter_m * 0.5 * 100;

                return ExclusionZone_Helper.IsPointInsidePipe(point_cm, pipe, radius, false);
            }

            return false;
        }

        public bool IsPointInside(EVector3D point_cm, bool includeEdge)
        {
            if (ExclusionZoneType == ExclusionZoneTypes.Pipe)
            {
                var pipe = host?.FirstOrDefault();

                var radius = diameter_m * 0.5 * 100;

                return ExclusionZone_Helper.IsPointInsidePipe(point_cm, pipe, radius, includeEdge);
            }

            return false;
        }

        public IList<EVector3D> FindIntersectionPoints(EVector3D segmentStartPoint, EVector3D segmentEndPoint)
        {
            IList<EVector3D> intersection = new List<EVector3D>();

            // Column zones return an empty list; Pipe zones pass the first host loop and the
            // radius in cm to ExclusionZone_Helper.
            if (ExclusionZoneType == ExclusionZoneTypes.Pipe)
            {
                var pipe = host?.FirstOrDefault();

                var radius = diameter_m * 0.5 * 100;

                intersection = ExclusionZone_Helper.FindIntersectionPointsPipe(pipe, radius, segmentStartPoint, segmentEndPoint);
            }

            return intersection;
        }

        public class ExclusionZoneSettings : AutoForm.Host
        {
            /// <summary>
            /// Backing object for the Add Exclusion Zone form; ExposeGui shows the fields that fit
            /// the chosen target type.
            /// </summary>
            public NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();
            public ProjectSettings.GeofenceSettings.ExclusionZoneCategoriesManager ExclusionZoneCategories = new ProjectSettings.GeofenceSettings.ExclusionZoneCategoriesManager();
            public List<string> Categories = new List<string>();
            public bool AsACylinder;
            public double Radius;
            public double Corridor;
            public double Height;
            /// <summary>
            /// Index into Categories, in the same order as
            /// ExclusionZoneCategories.Categories.Values.
            /// </summary>
            public int CategoryChosenIndex;


            public void ExposeGui(AutoControl.Handler v)
            {
                v.Button("Draw new Boundary",
                    OnDraw);

                AutoFormObjectSelecter.GeoFenceZoneBoundary(v, "Boundary",
                    boundary);

                // Runs only when the target's string changes, so a pipe line sets Radius to half
                // its m_diameter once per selection (0.6 m gives 0.3) and later manual edits are
                // kept.
                if (DirtyCheck.begin(this, "ExclusionZoneSelector").add(boundary?.Target?.ToString() ?? "").isDirty())
                {
                    v.dirty = true;

                    if (boundary?.Target is { } selected && selected.isSingleLine())
                    {
                        // Adjust diameter of pipe

                        if(selected is EDigitizedLine de && de.m_type == EDigitizedLine.Types.Pipe)
                        {
                            Radius = de.m_diameter * 0.5;
                        }
                    }
                }

                if (boundary?.Target is Waypoint)
                {
                    v.JekDoubleXY("Radius", ref Radius);
                    v.Check2("As A Cylinder", ref AsACylinder);
                    if (AsACylinder)
                    {
                        // A negative Height shows the validation message next to the field.
                        v.JekDoubleZ("Depth Offset", ref Height, Height < 0 ? "Depth Offste cant be less than 0" : null);
                    }
                }

                if (boundary?.Target is LiveDistanceProviderGen2)
                {
                    v.JekDoubleXY("Corridor", ref Corridor);
                }

                if (boundary?.Target?.isBoundary() ?? false)
                {
                    // Boundaries can also become cylinders, in which case a radius is asked for.
                    v.Check2("As A Cylinder", ref AsACylinder);
                    if (AsACylinder)
                    {
                        v.JekDoubleXY("Radius", ref Radius);
                    }
                }

                if (Categories.Any())
                {
                    v.Combo("Category", ref CategoryChosenIndex, Categories);
                }
            }

            private void OnDraw()
            {
                // Starts a new digitized line and makes it the form's target.
                EDigitizedLine newLine = GlobalSingleton.DataModel.onNewDigitizedLine();

                boundary.Target = newLine;
            }
        }

        public class CategorySettings : AutoForm.Host
        {
            /// <summary>
            /// Backing object for the category picker in OnChangeCategory.
            /// </summary>
            public List<string> Categories = new List<string>();
            public ProjectSettings.GeofenceSettings.ExclusionZoneCategoriesManager ExclusionZoneCategories = new ProjectSettings.GeofenceSettings.ExclusionZoneCategoriesManager();
            public int CategoryChosenIndex;

            public void ExposeGui(AutoControl.Handler v)
            {
                if (Categories.Any())
                {
                    v.Combo("Category", ref CategoryChosenIndex, Categories);
                }
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory(EModel.Name);
            dgc.addString("Name", EModel, "Name");
            // "ShowNoGoZone" binds the check box to the ShowNoGoZone property by name.
            dgc.addBool("Show Exclusion Zone", "ShowNoGoZone", "Show Exclusion Zone for 20s");
            dgc.addTextButton("Category", () => Category?.Name ?? "", OnChangeCategory);
        }

        private void OnChangeCategory()
        {
            // Lists category names in manager order and preselects the current category; IndexOf
            // gives −1 when the name is missing, and the chosen index is range checked before it
            // is used.
            var mgr = GlobalSingleton.DataModel.projectSettings.geofenceSettings.CategoryManager;
            var categories = mgr.Categories.Values;
            List<string> names = new List<string>();
            int selected = 0;

            if (categories != null && categories.Any())
            {
                names = categories.Select(o => o?.Name ?? "").ToList();

                if (Category != null)
                {
                    selected = names.IndexOf(Category.Name);
                }
            }

            if(!names.Any())
            {
                // With no categories defined, a message is shown and nothing changes.
                EMessageBox.Show("No Categories Defined On Geofence Manager", "Change Category", MessageBoxButtons.OK);
                return;
            }


            var s = new CategorySettings()
            {
                Categories = names,
                ExclusionZoneCategories = mgr,
                CategoryChosenIndex = selected
            };

            var f = new AutoForm(s, "Change Geofence category");
            var result = f.ShowDialog(GlobalSingleton.MF);

            // Only a confirmed dialog changes the category, after which the zone is refreshed.
            if (result == true)
            {
                var list = s.ExclusionZoneCategories.Categories.Values.ToList();
                if (s.Categories.Any())
                {
                    if (s.CategoryChosenIndex >= 0 && s.CategoryChosenIndex < list.Count)
                    {
                        Category = list[s.CategoryChosenIndex];
                        Refresh(this);
                    }
                }
            }
        }
        

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Manage... ");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base consumes the indices of its own items and returns the rest, so 0 here means
            // "Manage..."; the decremented index is returned for any items added after it.
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                OnManageNoGoZone();
            }
            return nIndex;
        }

        private void OnManageNoGoZone()
        {
            // Lets the user pick vessels to allow into the zone, passing VesselAllowedInNoGoZone
            // to the picker as its predicate. Cancel (null) changes nothing. An empty pick clears
            // only this zone's whitelist and returns without OnPropertyChanged.
            List<Vessel> vesselX = GlobalSingleton.DataModel.getSelectablesFromUser<Vessel>("Allow to enter Exclusion Zone", null, VesselAllowedInNoGoZone);

            if (vesselX == null)
                return;

            if (!vesselX.Any())
            {
                _whiteList = new List<int>();
                return;
            }
            else
            {
                // A non-empty pick replaces this zone's whitelist and, after OK in the message
                // box, is copied into every zone in the project, this one included.
                _whiteList = new List<int>(vesselX.Select(o => (int)o.ObjectNo).ToList());

               DialogResult result = EMessageBox.Show("Apply changes to all Exclusion Zones?", "Manage Exclusion Zones");

                if (result == DialogResult.OK)
                {
                    foreach (var zone in GetAllNoGoZonesInProject())
                    {
                        // Each zone gets its own copy of the list.
                        zone._whiteList = new List<int>(vesselX.Select(o => (int)o.ObjectNo).ToList());
                    }
                }
            }
            int pC = 0;
            OnPropertyChanged(ref pC);
        }
    }
}
