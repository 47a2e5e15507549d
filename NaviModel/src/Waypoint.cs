/*
 * Models one navigation waypoint in the 3D scene and the data model. It names and colours itself
 * from global settings when created, saves its ID and altitude flag, and offers context-menu
 * actions for camera moves, drop positions, GeoJSON export and confinement zones. A position
 * change runs OnPositionChanged, which on the supervisor forwards the waypoint to the master while
 * any vessel is surveying or navigating to it. The same vessel check blocks deletion. Go-to, orbit
 * and look-at requests are not handled here but raised through the static OnWaypointAction event,
 * and stored positional-fix lists are turned into a unit-scaled table for display.
 */
using DataIO;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.Geofences;
using NaviModel.GeoFences.ConfinementZones;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using CaltaTec;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace NaviModel
{
    public class Waypoint : E3DLink, NaviPacStaticObjects.INavigatableStaticObject
    {
        private string _relativePathOfContainer;
        /// <summary>
        /// Bound by name in the dynamic grid and saved by Serialize; when false, Z is treated as
        /// depth, as the grid description states.
        /// </summary>
        public bool ZIsAltitude;
        /// <summary>
        /// Static so the type name can be read without an instance; GetTypeName returns the same
        /// value.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "STATICOBJECT";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        #region Strings
        #endregion

        #region Private Properties
        /// <summary>
        /// -1 marks no ID; Serialize also uses -1 as its default when loading.
        /// </summary>
        public int _id = -1;
        #endregion

        #region Constructors
        /// <summary>
        /// The name counts the waypoints already in the data model, so with three present the new
        /// one is "Waypoint3"; the colour comes from the waypoint settings.
        /// </summary>
        public Waypoint()
            : base("Waypoint")
        {
            EModel.Name = "Waypoint" + GlobalSingleton.DataModel.getSelectables<Waypoint>().Count;
            WPColor = GlobalSingleton.NaviModelOptions.GetWaypointSettings().waypointColor;
        }

        /// <summary>
        /// Passes a new GlobalSingletonWrapper, so it behaves like the injected constructor backed
        /// by the global instances.
        /// </summary>
        public Waypoint(EVector3D pos_m, EVector3D transformation_deg = null)
        : this(pos_m, transformation_deg, new GlobalSingletonWrapper())
        {
        }

        /// <summary>
        /// Takes the data model, options and live-data handler from the wrapper instead of
        /// GlobalSingleton, so callers can supply their own; naming and colour follow the same rule
        /// as the parameterless constructor.
        /// </summary>
        public Waypoint(EVector3D pos_m, EVector3D transformation_deg, IGlobalSingletonWrapper globalSingletonWrapper)
            : base("Waypoint", pos_m, transformation_deg, globalSingletonWrapper.GetLiveDataHandler()
        )
        {
            EModel.Name = "Waypoint" + globalSingletonWrapper.GetDataModel().getSelectables<Waypoint>().Count;
            WPColor = globalSingletonWrapper.GetNaviModelOptions().GetWaypointSettings().waypointColor;

            // Update live data.
            this.updateLivaeDataPosition();
        }
        #endregion

        #region ENM
        /// <summary>
        /// Returns false without a camera; otherwise returns the camera's own result from targeting
        /// the centre in ENZ centimetres.
        /// </summary>
        public override bool doMoveTo(CaltaTec.ECamera cam)
        {
            if (cam == null) return false;
            return cam.SetTarget(GetCenterPositionENZ_cm());
        }

        /// <summary>
        /// Centres the camera on the bounding box and stops quietly if there is no camera or no
        /// valid box. When the move-video setting is on and the video window is visible, the video
        /// jumps to the time the data model links to the new target position.
        /// </summary>
        private void onMoveToObject()
        {
            ECamera cam = GlobalSingleton.glp?.Camera;
            if (cam == null) return;
            EBoundingBox bb = this.GetBoundingBox();
            if (bb == null || !bb.IsValid) return;
            cam.SetTarget(bb.Center);

            ENMSelectable.logMovedTo(cam);

            if (GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bMoveVideo && VideoWindow.FormVisible)
            {
                DateTime time = GlobalSingleton.DataModel.getTimeForPosition(cam.TargetENZ_cm);
                VideoWindow.Instance.JumpToTimePosition(time);
            }
        }
        //abstract class ENMSelectable
        public override moveToOptions ableToMoveTo() { return moveToOptions.withinMyParentType; }
        protected override bool addToLiveData() { return true; }
        //abstract class E3DSelectable
        protected override void drawFarAwayDirectionIndicator(CaltaTec.GLParameters Glp, EVector3D p)
        {
        }
        //abstract class ESelectable
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.add("ID", ID.ToString()).setReadOnly(true).setDescription("Consecutive waypoint ID");
            dgc.addBool("Z is altitude", "ZIsAltitude", "Determines if Z should be treated as altitude. If false, Z will be treated as depth");
            base.GetDynamicGrid(dgc);
        }

        public override void updateLivaeDataPosition()
        {
        }

        /// <summary>
        /// Base removal runs first; the deletion notice is sent for every mode except Expired and
        /// TooMuchData.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            if (mode != RemoveEvents.Expired && mode != RemoveEvents.TooMuchData)
            {
                GlobalSingleton.DataModel.Notify(NotificationType.OnWaypointDeleted, this);
            }
        }

        /// <summary>
        /// Refuses deletion while any vessel has this waypoint as its target and is surveying or
        /// navigating, and also whenever IamLocal reports that the waypoint is not local.
        /// </summary>
        public override bool canBeDeleted()
        {
            List<Vessel> vessels = GlobalSingleton.DataModel.getSelectables<Vessel>();
            List<Vessel> surveyingVessels = vessels.Where(x => x.Waypoint == this && (x.CurrentSurveyingState == SurveyingState.Surveying || x.CurrentSurveyingState == SurveyingState.Navigating)).ToList();
            if (surveyingVessels.Any()) return false;

            if (this.IamLocal(out ENMSelectable master) == false) return false;

            return true;
        }
        #endregion ENM

        #region INavigatableStaticObject implementation
        public int ID { get => _id; set { _id = value; } }
        public string GetID()
        {
            return ID.ToString();
        }

        /// <summary>
        /// Reads the parent node's name, so m_Parent must be set.
        /// </summary>
        public string GetParentName() => m_Parent.EModel.Name;
        public double GetStartKP() => 0;
        public double GetEndKP() => 0;

        /// <summary>
        /// Only stored here and handed back by GetRelativePathOfContainer.
        /// </summary>
        public void SetRelativePath(string relativePath)
        {
            _relativePathOfContainer = relativePath;
        }

        public string GetRelativePathOfContainer()
        {
            return _relativePathOfContainer;
        }
        #endregion


        /// <summary>
        /// Runs the base position update first, then checks whether navigating vessels must be
        /// told.
        /// </summary>
        public override void OnPositionChanged()
        {
            base.OnPositionChanged();
            OnChangedWhileNavigating();
        }
        /// <summary>
        /// Only the supervisor forwards changes, and only while VesselsNavigatingMe finds a vessel;
        /// that method returns null rather than an empty list, so both checks are needed.
        /// </summary>
        private void OnChangedWhileNavigating()
        {
            if (!SyncRoot.IsSupervisor())
                return;

            var vesselsNavigatingMe = VesselsNavigatingMe();

            if (vesselsNavigatingMe == null || !vesselsNavigatingMe.Any())
                return;

            SendToMaster();
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no vessels or none has this waypoint as
        /// its target in the Surveying or Navigating state; callers must check for null.
        /// </summary>
        public List<Vessel> VesselsNavigatingMe()
        {
            List<Vessel> vessels = GlobalSingleton.DataModel.getSelectables<Vessel>();
            if (!vessels.Any())
                return null;
            var navigatingVessels = vessels?.Where(x => x?.Waypoint == this && (x?.CurrentSurveyingState == SurveyingState.Surveying || x?.CurrentSurveyingState == SurveyingState.Navigating)).ToList();
            if (!navigatingVessels.Any())
                return null;
            return navigatingVessels;
        }


        #region GetActions
        /// <summary>
        /// Static, so subscribers receive go-to, orbit and look-at requests from every waypoint,
        /// with the waypoint passed as the second argument.
        /// </summary>
        public static event WaypointAction OnWaypointAction;

        /// <summary>
        /// Builds the context menu in three groups. SetVisible hides Move to object when no 3D
        /// object is loaded, hides the fix editor when there is no PositionalFixAttribute, and
        /// hides the exclusion export unless GeoJson reports an exclusion zone.
        /// </summary>
        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);

            ac.AddSeparator();

            ac.Add("Move to object", this.onMoveToObject, DataModel.programFeatures.Load3DModel).SetVisible(m_Object != null);
            ac.Add("Create Drop Positions", this.onCreateDropPositions);
            ac.Add("Edit Position Fix Data", this.onEditPositionFixData).SetVisible(GetAttributesOfType<PositionalFixAttribute>().Any());

            ac.AddSeparator();

            ac.Add("Go to waypoint", OnGoToWaypoint, DataModel.programFeatures.Go2Waypoint);
            ac.Add("Orbit waypoint", OnOrbitWaypoint, DataModel.programFeatures.OrbitWaypoint);
            ac.Add("Look at waypoint", OnLookAtWaypoint, DataModel.programFeatures.LookAtWaypoint);

            ac.AddSeparator();

            ac.Add("Export GeoJSON", onExportGeojson);
            ac.Add("Export Exclusion Zone .geojson", onExportExclusionZoneGeojson).SetVisible(new GeoJson(this).HasExclusionZone());
        }

        public enum ClickedWaypointAction
        {
            Go2Waypoint,
            OrbitWaypoint,
            LookAt,
        }

        public delegate void WaypointAction(ClickedWaypointAction action, Waypoint waypoint);

        /// <summary>
        /// These three handlers act only through the event; with no subscriber, the
        /// null-conditional call does nothing.
        /// </summary>
        private void OnGoToWaypoint()
        {
            OnWaypointAction?.Invoke(ClickedWaypointAction.Go2Waypoint, this);
        }

        private void OnOrbitWaypoint()
        {
            OnWaypointAction?.Invoke(ClickedWaypointAction.OrbitWaypoint, this);
        }

        private void OnLookAtWaypoint()
        {
            OnWaypointAction?.Invoke(ClickedWaypointAction.LookAt, this);
        }

        private void onExportGeojson()
        {
            GeoJson exporter = new GeoJson(this);
            exporter.SaveAsGeoJson();
        }

        private void onExportExclusionZoneGeojson()
        {
            GeoJson exporter = new GeoJson(this);
            exporter.SaveExclusionZoneAsGeoJSON(DataModel.programFeatures.LineExportGeoJson);
            
        }
        #endregion GetActions

        #region Override Binary Serializer
        /// <summary>
        /// Base data is handled first, then ID and ZIsAltitude with defaults -1 and false. After
        /// loading, Position is reset from the centre in centimetres, so 12345 cm becomes 123.45.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeInt(ref _id, "ID", -1);

            ser.SerializeBool(ref ZIsAltitude, "ZIsAltitude", false);

            if (ser.IsLoading())
            {
                Position = GetCenterPositionENZ_cm() * 0.01;
            }
        }
        #endregion Override Binary Serializer

        #region Drop Positions
        /// <summary>
        /// Dialog model for the drop offset. The constructor fills dE and dN with the last values
        /// saved under those keys (0 if none), and ExposeGui binds both fields by reference so the
        /// dialog edits them in XY units.
        /// </summary>
        private class DropSettings : AutoForm.Host
        {
            public double dE = 0, dN = 0;
            public DropSettings()
            {
                dE = Alvetro.Utils.Recent.getDouble("dE", 0);
                dN = Alvetro.Utils.Recent.getDouble("dN", 0);
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                v.DoubleWithXYUnit("delta Easting", ref dE);
                v.DoubleWithXYUnit("delta Northing", ref dN);
            }
        }

        /// <summary>
        /// Cancelling the dialog changes nothing. Otherwise the offsets are remembered for next
        /// time and a new waypoint is placed at the same depth, shifted by them: Easting 1000,
        /// Northing 2000, dE 5 and dN -3 give 1005, 1997. The new waypoint is named after this one
        /// plus "Drop_Position" and is added only when the parent is a WaypointFile.
        /// </summary>
        private void onCreateDropPositions()
        {
            DropSettings p = new DropSettings();
            AutoForm af = new AutoForm(p, "Drop Delta Vector Offset", 300, false, null, null, 600);
            if (af.ShowDialog(GlobalSingleton.MF) == false) return;
            Alvetro.Utils.Recent.setDouble("dE", p.dE);
            Alvetro.Utils.Recent.setDouble("dN", p.dN);

            DataModel dm = GlobalSingleton.DataModel;
            dm.GetWaypointManager(true);


            WaypointFile wf = m_Parent as WaypointFile;
            Waypoint wp = new Waypoint(new EVector3D(Easting + p.dE, Northing + p.dN, Depth))
            {
                Name = Name + "Drop_Position"
            };

            if (wf == null)
                return;
            wf.AddChild(wp);
        }
        #endregion Drop Positions

        public void onEditPositionFixData()
        {
        }





        public System.Data.DataTable GetPositionalAttributeTableForViewing()
        {
            var easting_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "Easting List");
            var northing_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "Northing List");
            var depth_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "Depth List");

            var trueheading_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "TrueHeading List");
            var gridheading_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "GridHeading List");
            var range_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "waypointRange List");
            var bearing_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "waypointBearing List");
            var kp_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "KP List");
            var dcc_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "DCC List");
            var eol_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "EOL List");
            var sol_list_attr = GetAttributesOfType<PositionalFixAttribute>().FirstOrDefault(o => o.Name == "SOL List");

            // Easting, northing and depth are the required lists. The other lists are optional,
            // and a missing list or value leaves its cell empty.
            if (easting_list_attr == null || northing_list_attr == null || depth_list_attr == null)
                return null;

            var easting_list = easting_list_attr.value.Split(',').Select(Convert.ToDouble).ToList();
            var northing_list = northing_list_attr.value.Split(',').Select(Convert.ToDouble).ToList();
            var depth_list = depth_list_attr.value.Split(',').Select(Convert.ToDouble).ToList();

            var trueheading_list = trueheading_list_attr?.value.Split(',').Select(Convert.ToDouble).ToList() ?? new List<double>();
            var gridheading_list = gridheading_list_attr?.value.Split(',').Select(Convert.ToDouble).ToList() ?? new List<double>();
            var range_list = range_list_attr?.value.Split(',').Select(Convert.ToDouble).ToList() ?? new List<double>();
            var bearing_list = bearing_list_attr?.value.Split(',').Select(Convert.ToDouble).ToList() ?? new List<double>();
            var kp_list = kp_list_attr?.value.Split(',').Select(Convert.ToDouble).ToList() ?? new List<double>();
            var dcc_list = dcc_list_attr?.value.Split(',').Select(Convert.ToDouble).ToList() ?? new List<double>();
            var eol_list = eol_list_attr?.value.Split(',').Select(Convert.ToDouble).ToList() ?? new List<double>();
            var sol_list = sol_list_attr?.value.Split(',').Select(Convert.ToDouble).ToList() ?? new List<double>();


            System.Data.DataTable positionalAttributeTable = new System.Data.DataTable("Samples");
            positionalAttributeTable.Columns.Add("Easting", typeof(double));
            positionalAttributeTable.Columns.Add("Northing", typeof(double));
            positionalAttributeTable.Columns.Add("Depth", typeof(double));

            positionalAttributeTable.Columns.Add("True Heading", typeof(double));
            positionalAttributeTable.Columns.Add("Grid Heading", typeof(double));
            positionalAttributeTable.Columns.Add("Waypoint Range", typeof(double));
            positionalAttributeTable.Columns.Add("Waypoint Bearing", typeof(double));
            positionalAttributeTable.Columns.Add("KP", typeof(double));
            positionalAttributeTable.Columns.Add("DCC", typeof(double));
            positionalAttributeTable.Columns.Add("EOL", typeof(double));
            positionalAttributeTable.Columns.Add("SOL", typeof(double));




            for (int i = 0; i < easting_list.Count; i++)
            {
                if (easting_list.Count > i && northing_list.Count > i && depth_list.Count > i)
                {
                    // Easting, northing, range, DCC, EOL and SOL use the XY unit scale and depth
                    // the Z scale. Headings and bearing stay as stored, and KP goes through
                    // GetKPValue.
                    object KP_m = i < kp_list.Count ? (object)GlobalUnitScheme.GetKPValue(kp_list[i]) : DBNull.Value;

                    positionalAttributeTable.Rows.Add(
                        easting_list[i] * GlobalUnitScheme.GetXYUnitScale(),
                        northing_list[i] * GlobalUnitScheme.GetXYUnitScale(),
                        depth_list[i] * GlobalUnitScheme.GetZUnitScale(),
                        ValueAt(trueheading_list, i, 1.0),
                        ValueAt(gridheading_list, i, 1.0),
                        ValueAt(range_list, i, GlobalUnitScheme.GetXYUnitScale()),
                        ValueAt(bearing_list, i, 1.0),
                        KP_m,
                        ValueAt(dcc_list, i, GlobalUnitScheme.GetXYUnitScale()),
                        ValueAt(eol_list, i, GlobalUnitScheme.GetXYUnitScale()),
                        ValueAt(sol_list, i, GlobalUnitScheme.GetXYUnitScale())
                        );
                }

            }



            return positionalAttributeTable;
        }

        /// <summary>
        /// Returns the scaled value at index i, or DBNull when the list is shorter, so the cell
        /// stays empty instead of failing: a 2-value list at i = 3 gives DBNull.
        /// </summary>
        private static object ValueAt(List<double> list, int i, double scale)
        {
            if (i < list.Count)
                return list[i] * scale;
            return DBNull.Value;
        }

        /// <summary>
        /// Needs at least one value. The middle indices come from (count - 1) / 2: 4 values give
        /// 1.5, so sorted indices 1 and 2 are averaged; 3 values give 1, so both point at the
        /// middle value.
        /// </summary>
        public double Median(IEnumerable<double> values)
        {
            var width = (values.Count() - 1) / 2.0;
            var lower = (int)Math.Floor(width);
            var upper = (int)Math.Ceiling(width);

            return (values.OrderBy(x => x).ToArray()[lower] + values.OrderBy(x => x).ToArray()[upper]) / 2.0;
        }



        /// <summary>
        /// Welford's single-pass method for the sample standard deviation, dividing by count - 1.
        /// Null gives double.MinValue and fewer than two values give 0. For 2 then 4: after 2 the
        /// mean is 2 and M2 is 0; after 4 the mean is 3 and M2 is 2 * 1 = 2, so the result is
        /// sqrt(2 / 1), about 1.41.
        /// </summary>
        public static double StdDev(IEnumerable<double> values)
        {
            if (values == null)
                return double.MinValue;
            double ret = 0;
            double M2 = 0;
            double average = 0;
            int count = 0;
            foreach (var x in values)
            {
                count++;
                double delta = x - average;
                average = average + delta / count;
                M2 += delta * (x - average);
            }
            if (count > 1)
            {
                ret = Math.Sqrt(M2 / (count - 1));
            }
            return ret;
        }


        protected override void addAttributeMenu(ToolStripItemCollection m)
        {
            base.addAttributeMenu(m);

            // The zone is a node under the confinement zones (as ConfinementZoneAttribute files it), not an attribute.
            m.Add("Add " + ConfinementZone.s_GetMenuName(), null, (s, e) => GlobalSingleton.DataModel.GetManager<GeofencesManager>(true).GetChild<ConfinementZonesManager>(true).AddChild(new ConfinementZoneWaypoint(this)));
        }

        /// <summary>
        /// Delegates to GeoJson's static helper for this waypoint.
        /// </summary>
        public string GetGeoJsonCoordinates(double minSegmentLength_m)
        {
            return GeoJson.GetGeoJsonCoordinates(this);
        }

    }
}
