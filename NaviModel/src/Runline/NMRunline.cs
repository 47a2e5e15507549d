/*
 * NMRunline wraps a GRunline geometry (_rln) as a selectable, serializable scene object and
 * answers position questions about it. The constructor partitions the runline into KP-tagged
 * points (_poiList), which feed export, z values and the surveyed overlay. Position-to-KP, DOL and
 * DAL conversions delegate to _rln and return 1E300 when it is absent or cannot project. Many
 * properties fall back to local fields while _rln is null, so the object can also serve as a
 * settings holder. OnTimer keeps derived state current: it attaches the SurveyedOverlay, recolours
 * the partially surveyed polyline when the surveyed KP range changes, and recomputes the run-in
 * and run-out points. The context-menu items and their command handler must stay in the same
 * order, and Serialize saves and loads through the same locals in one pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Utils;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using Alvetro.Common.Model;
using NaviModel;
using NaviModel.MissionPlan.GeoFenceManagement;
using NaviModel.NaviPacStaticObjects;
using NaviModel.ProjectTree;

namespace NaviModel.Runline
{
    ///<summary> Graphic representation of runline.
    ///This class gets the EM Datamodel(unit dependent) and converts to the NMRunline, that uses
    ///"scatter"-parameters</summary>
    public partial class NMRunline : ENMSelectable, INavigatableStaticObject, IChangeableRoute
    {
        /// <summary>
        /// Drawn polyline with points in metres; GetFlyRoute scales them by 100. m_aAttributeArray
        /// is read as one value per point, so getDirtyCode and asCurvedAxis expect both lists to
        /// have the same length.
        /// </summary>
        public EPolyline3D m_Polyline3D;

        /// <summary>
        /// Built in UpdateRunline by interpolating m_Polyline3D and storing each point's KP as its
        /// attribute. DrawGL draws it instead of m_Polyline3D while a non-empty surveyed range is
        /// set and the line is not completed. SurveyedOverlay.getColorAtIndex reads those KPs to
        /// colour it.
        /// </summary>
        public EPolyline3D PartiallySurveyedPolyline;
        /// <summary>
        /// GetBoundingBox returns this unchanged; UpdateRunline copies it from the replacement
        /// runline.
        /// </summary>
        private EBoundingBox _boundingBox = null;

        /// <summary>
        /// Source geometry for every KP conversion. It is null after the two constructors that take
        /// no GRunline; then the ID, type and offset properties use the local fields below, and the
        /// Get/Set accessors that go straight to _rln throw.
        /// </summary>
        private GRunline _rln;
        private bool drawCorridor;
        /// <summary>
        /// DrawCorridor returns without drawing while this is zero or negative.
        /// </summary>
        private double corridorOffset_m = 0;
        /// <summary>
        /// Run-in and run-out lengths in metres. OnTimer extends the first and last legs by these
        /// distances to place RunIn and RunOut.
        /// </summary>
        private double _runin_m = 0;
        private double _runout_m = 0;
        /// <summary>
        /// Non-null while the runline is being edited. Drawing and mouse picking then go to this
        /// line, and the context menu offers Finish Editing and Undo Editing instead of Edit.
        /// </summary>
        private DigitizedRunline _editLine;
        /// <summary>
        /// m_type, m_id and the offset fields below hold values only while _rln is null. Each
        /// matching property routes to _rln once it exists.
        /// </summary>
        private GRunline.RunlineTypes m_type;
        private string _relativePathOfContainer;
        /// <summary>
        /// Read by DrawAttributes. The KP provider's own flag also applies to every runline that
        /// shares its parent.
        /// </summary>
        private bool showKPValuesForAllLines;
        public bool _showProjectionPoint;
        /// <summary>
        /// Only serialized; the run-in/out legs are drawn with getActualLineColor.
        /// </summary>
        private Color m_RunInOutcolor;
        private double _angleOffset;
        private double _crosslineKpOffset;
        private double _laybackDistance;
        private double _linespace;
        private double _parallelOffset;
        /// <summary>
        /// Both this field and _zpoints are regenerated from the current geometry on every save.
        /// </summary>
        private string _rlxstring;
        private double[] _zpoints;
        /// <summary>
        /// When true, getActualLineColor uses CompletionColor and DrawGL draws the full polyline.
        /// Set by SetCompleted, ResetCompletionStatus and SurveyedOverlay.SetPoints.
        /// </summary>
        private bool IsCompleted;
        public double Runin_m
        {
            get { return _runin_m; }
            set { _runin_m = value; }
        }

        public double Runout_m
        {
            get { return _runout_m; }
            set { _runout_m = value; }
        }

        /// <summary>
        /// KP-tagged partition points of _rln. The list is replaced wholesale by the constructor,
        /// UpdateRunline and PhysicallyInvertRunline, and getPoints hands out this same list rather
        /// than a copy.
        /// </summary>
        private List<ParamPoint3D> _poiList = new List<ParamPoint3D>();

        public int m_nProfileWidth_cm = 1000;
        public int m_nNumberOfPoints = 50;
        private int m_id = -1;
        /// <summary>
        /// Width and 16-bit stipple pattern for the run-in/out legs. drawRunInOut casts the pattern
        /// to ushort for GL.LineStipple.
        /// </summary>
        protected int m_DisplayLineWidth = 3;
        protected int m_DisplayLineStyle = 0xAAAA;
        [Browsable(false)]
        public Color color { get; set; }
        [Browsable(false)]
        public Color CompletionColor { get; set; }
        [Browsable(false)]
        public Color UncompletedColor { get; set; }
        [Browsable(false)]
        public double weight { get; set; }
        [Browsable(false)]
        public double pointSize_m { get; set; }
        [Browsable(false)]
        public bool drawAttributeWhenClose { get; set; }
        [Browsable(false)]
        public bool drawName { get; set; }

        [Browsable(false)]
        public bool drawSegmentIDs { get; set; }

        [Browsable(false)]
        public bool drawAttributeDirection { get; set; }

        [Browsable(false)]
        public bool showKPAtWaypoints { get; set; }

        /// <summary>
        /// Non-null only while the KP-to-position window is open; drawCalculatedPoint reads its
        /// position and show flag.
        /// </summary>
        KPToPsoitionCalculator calc = null;

        private Dictionary<GRunline.Segment, EPolyline3D> _drawSegmentCache = new Dictionary<GRunline.Segment, EPolyline3D>();
        /// <summary>
        /// Its host is attached lazily in OnTimer and not in the constructors.
        /// </summary>
        private SurveyedOverlay _surveyedOverlay = new SurveyedOverlay();


        public NMRunline() { }

        /// <summary>
        /// Applies display settings only. No geometry is set, so _rln stays null.
        /// </summary>
        public NMRunline( NaviModelOptions.RunlineSettings s )
        {
            InitProperties( s );
        }

        ///<summary> Creates a runline, visualized as a multiple 3D points( in the NM runline ) container. </summary>
        public NMRunline(GRunline rln, NaviModelOptions.RunlineSettings rs)
        {
            this._rln = rln;
            this.EModel.Name = string.IsNullOrEmpty(_rln.Name) ? "(n/a)" : _rln.Name;
            _poiList = new List<ParamPoint3D>();
            this._rln.Partition(_poiList, 0.0011);
            onPointsChanged();

            this.InitProperties( rs );
        }

        /// <summary>
        /// A null settings object leaves every property at its default; for example color stays
        /// default(Color) and weight stays 0.
        /// </summary>
        private void InitProperties( NaviModelOptions.RunlineSettings rs )
        {
            if (rs == null)
                return;
			this.color = rs.runlinecolor;
            this.CompletionColor = rs.runlineCompletioncolor;
            this.UncompletedColor = rs.runlineUncompletedcolor;
            this.weight = rs.runlineweight;
            this.pointSize_m = rs.runlinepointSize_m;
            this.drawAttributeWhenClose = rs.drawAttributeWhenClose;
            this.drawName = rs.drawName;
            this.drawSegmentIDs = rs.drawSegmentIDs;
            this.drawAttributeDirection = rs.drawAttributeDirection;
            this.showKPAtWaypoints = rs.showKPAtWaypoints;
            this._showProjectionPoint = rs._showProjectionPoint;
            this._runin_m = rs.m_dRunin;
            this._runout_m = rs.m_dRunout;
            this.m_DisplayLineWidth = rs.m_DisplayLineWidth;
            this.m_DisplayLineStyle = rs.m_DisplayLineStyle;
        }

        ///<summary> Convert geometry to a normal polyline3D"corridor" </summary>
        public CurvedAxis asCurvedAxis()
        {
            return new CurvedAxis(m_Polyline3D.m_vPoints, m_Polyline3D.m_aAttributeArray);
        }
        /// <summary>
        /// 16 bit int, 
        /// i.e    : 0xFFFF = ---------------- ( which is backwards of gui )
        /// bit to : 1111111111111111
        ///
        /// and    : 0xFF0F = --------        
        /// bit to : 1111111100001111
        ///
        /// </summary>
        [Browsable(false)]
        public string DisplayLineStyle
        {
            get { return Convert.ToString(m_DisplayLineStyle, 2).Replace("1", "-").Replace("0", " "); }
            set
            {
                string bString = value.Replace("-", "1").Replace(" ", "0");
                m_DisplayLineStyle = Convert.ToInt32(bString, 2);
            }
        }

        [Browsable(false)]
        public int ID
        {
            get { return (_rln == null) ? m_id : _rln.ID; }
            set { if (_rln == null) m_id = value; else _rln.ID = value; }
        }

        [Browsable(false)]
        public GRunline.RunlineTypes RunlineType
        {
            get { return (_rln == null) ? m_type : _rln.Type; }
            set { if (_rln == null) m_type = value; else _rln.Type = value; }
        }

        [Category("Runline Properties")]
        [DisplayName("Angle Offset")]
        [ReadOnly(true)]
        [Description("The angle value of the runline, used for Auto Runline function")]
        public double AngleOffset
        {
            get { return _rln == null ? _angleOffset : _rln._angleOffset; }
            set { if (_rln == null) _angleOffset = value; else _rln._angleOffset = value; }
        }

        [Category("Runline Properties")]
        [DisplayName("Crossline kp Offset")]
        [ReadOnly(true)]
        [Description("The kp offset value of the runline, used for Crossline runline")]
        public double CrosslineKpOffset
        {
            get { return _rln == null ? _crosslineKpOffset : _rln._crosslineKpOffset; }
            set { if (_rln == null) _crosslineKpOffset = value; else _rln._crosslineKpOffset = value; }
        }

        [Category("Runline Properties")]
        [DisplayName("Layback Distance")]
        [ReadOnly(true)]
        [Description("The Layback distance value of the runline, used for Barge runline")]
        public double LaybackDistance
        {
            get { return _rln == null ? _laybackDistance : _rln._laybackDistance; }
            set { if (_rln == null) _laybackDistance = value; else _rln._laybackDistance = value; }
        }

        [Category("Runline Properties")]
        [DisplayName("Linespace")]
        [ReadOnly(true)]
        [Description("The linespace value of the runline, used for Auto Runline function")]
        public double Linespace
        {
            get { return _rln == null ? _linespace : _rln._linespace; }
            set { if (_rln == null) _linespace = value; else _rln._linespace = value; }
        }

        [Category("Runline Properties")]
        [DisplayName("Parallel Offset")]
        [ReadOnly(true)]
        [Description("The parallel offset value of the runline, used for Parallel base offset runline")]
        public double ParallelOffset
        {
            get { return _rln == null ? _parallelOffset : _rln._parallelOffset; }
            set { if (_rln == null) _parallelOffset = value; else _rln._parallelOffset = value; }
        }

        [Browsable(false)]
        public double[] ZPoints
        {
            get { return _zpoints; }
        }

        [Browsable(false)]
        public string RLXString
        {
            get { return _rlxstring; }
            set { _rlxstring = value; }
        }

        [Category("General")]
        [DisplayName("Name")]
        [Description("Name this object")]
        [PropertyOrder(3)]
        [ReadOnly(false)]
        public new string Name
        {
            get { return this.EModel.Name; }
            set
            {
                this.EModel.Name = value;
                this.Refresh(this);
            }
        }

        ///<summary> Prints out name of runline </summary>
        public override string ToString()
        {
            return Name;
        }

        ///<summary> Returns the theme defined runline color or, if no theme is set, returns .NET Color.DarkBlue </summary>
        public static Color GetRunlineColor()
        {
            var theme = ThemeManager.current;

            return theme == null ? Color.DarkBlue :             // .Net fallback
                theme.getColor("Runline.Color", Color.Yellow);  // use theme based imp
        }

        ///<summary>  Update the representation of runline. Points, color etc.
        ///Should not change name </summary>
        public void UpdateRunline(NMRunline newRunline)
        {
            this._poiList = newRunline._poiList;
            this.m_Polyline3D = newRunline.m_Polyline3D;
            _boundingBox = newRunline._boundingBox;
            _rln = newRunline._rln;
            List<EVector3D> points = Geometry.interpolatePolyline(m_Polyline3D.m_vPoints, 1, true, false);

            PartiallySurveyedPolyline = new EPolyline3D();
            List<double> values = new List<double>();
            foreach (var pIp in points)
            {
                double kp = PositionToKp(pIp);
                values.Add(kp);
            }
            PartiallySurveyedPolyline.SetPoints(points, values.ToArray(), 1);

            int index = 0;
            OnPropertyChanged(ref index);
        }

        /// <summary>
        /// Propagates the change to the nearest ETopping ancestor, if there is one, after the base
        /// handling.
        /// </summary>
        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
            getParent<ETopping>()?.OnPropertyChanged(ref index);
        }

        /// <summary>
        /// Returns 0, meaning no type flags, when there is no geometry.
        /// </summary>
        public GRunline.RunlineTypes GetRunlineType()
        {
           return _rln?.Type ?? 0;
        }

        public void SetRunlineType(GRunline.RunlineTypes type)
        {
            _rln.Type = type;
        }

        /// <summary>
        /// Unlike the AngleOffset, Linespace and similar properties, these Get/Set pairs read and
        /// write _rln directly and throw when it is null.
        /// </summary>
        public double GetRunlineParallelOffset()
        {
            return _rln._parallelOffset;
        }

        public void SetRunlineParallelOffset(double value)
        {
            _rln._parallelOffset = value;
        }

        public double GetRunlineLineSpace()
        {
            return _rln._linespace;
        }

        public void SetRunlineLineSpace(double value)
        {
            _rln._linespace = value;
        }

        public double GetRunlineLayBackDistance()
        {
            return _rln._laybackDistance;
        }

        public void SetRunlineLayBackDistance(double value)
        {
            _rln._laybackDistance = value;
        }

        public double GetRunlineCrosslineKPOffset()
        {
            return _rln._crosslineKpOffset;
        }

        public void SetRunlineCrosslineKpOffset(double value)
        {
            _rln._crosslineKpOffset = value;
        }

        public double GetRunlineAngleOffset()
        {
            return _rln._angleOffset;
        }

        public void SetRunlineAngleOffset(double value)
        {
            _rln._angleOffset = value;
        }


        /// <summary>
        /// Both lists are null rather than empty when there is no geometry.
        /// </summary>
        public List<GRunline.Waypoint> GetWaypoints()
        {
            return _rln?.Objects.OfType<GRunline.Waypoint>().ToList();
        }

        public List<GRunline.Segment> GetSegments()
        {
            return _rln?.Objects.OfType<GRunline.Segment>().ToList();
        }

        /// <summary>
        /// First() throws if the runline has no segments. GetLastSegment also dereferences _rln
        /// without a null check.
        /// </summary>
        public GRunline.Segment GetFirstSegment()
        {
            return _rln?.Objects.OfType<GRunline.Segment>().First();
        }

        public GRunline.Segment GetLastSegment()
        {
            return _rln.Objects.OfType<GRunline.Segment>().Last();
        }

        /// <summary>
        /// Treats the object right after a segment as a waypoint and takes its Next segment. If
        /// that is null it takes the waypoint's Previous, and if that is also null it takes the
        /// first waypoint's Next. For Objects [W0,S0,W1,S1,W2]: S0 gives W1.Next = S1, while S1
        /// gives W2, whose Next is null, so S1 itself comes back. An index past the end is pulled
        /// back to the last object.
        /// </summary>
        public GRunline.Segment GetNextSegment( GRunline.Segment segment, EVector2D nextSegmentDirection )
        {
            int index = _rln.Objects.IndexOf(segment) + 1;
            if (index >= _rln.Objects.Count) //End of segment, wrap
            {
                index += -1;
            }

            GRunline.Segment next = ((GRunline.Waypoint)_rln.Objects[index]).Next;
            if (next == null)
            {
                next = ((GRunline.Waypoint)_rln.Objects[index]).Previous;
                if (next == null)
                {
                    return _rln.Objects.OfType<GRunline.Waypoint>().First().Next;
                }
            }
            return next;
        }

        /// <summary>
        /// Walks forward until the last segment or null, then appends the last segment unless the
        /// start segment is the last one, and reverses. With segments S0,S1,S2 and start S0, the
        /// walk collects S1, appends S2, and returns [S2,S1].
        /// </summary>
        public List<GRunline.Segment> GetNextSegments( GRunline.Segment segment, EVector2D nextSegmentDirection )
        {
            GRunline.Segment lastSegment = GetLastSegment();
            GRunline.Segment s = this.GetNextSegment(segment, nextSegmentDirection);
            List<GRunline.Segment> objects = new List<GRunline.Segment>();
            while (s != lastSegment && s != null)
            {
                objects.Add(s);
                s = this.GetNextSegment(s, nextSegmentDirection);
            }
            if (segment != lastSegment)
                objects.Add(lastSegment);

            //Reverse the list to get the nearest segment first.
            objects.Reverse();
            return objects;
        }

        /// <summary>
        /// Mirror of GetNextSegments. With segments S0,S1,S2 and start S2, it collects S1, appends
        /// S0, and returns [S0,S1].
        /// </summary>
        public List<GRunline.Segment> GetPreviousSegments( GRunline.Segment segment, EVector2D nextSegmentDirection )
        {
            GRunline.Segment firstSegment = GetFirstSegment();
            GRunline.Segment pre = this.GetPreviousSegment(segment, nextSegmentDirection);
            List<GRunline.Segment> objects = new List<GRunline.Segment>();
            while (pre != firstSegment && pre != null)
            {
                objects.Add(pre);
                pre = this.GetPreviousSegment(pre, nextSegmentDirection);
            }
            if (segment != firstSegment)
                objects.Add(firstSegment);

            //Reverse the list to get the nearest segment first.
            objects.Reverse();
            return objects;
        }

        /// <summary>
        /// Takes the waypoint just before the segment and returns its Previous. For the first
        /// waypoint, whose Previous is null, it falls back to Next and then to the last waypoint's
        /// Previous. An index below zero wraps to the last object. Only exceptions from the
        /// fallback branch are caught; they are logged and answered with the last waypoint's
        /// Previous.
        /// </summary>
        public GRunline.Segment GetPreviousSegment( GRunline.Segment segment, EVector2D nextSegmentDirection )
        {
            int index = _rln.Objects.IndexOf(segment) - 1;
            if (index < 0)  //End of segment, wrap
            {
                index = _rln.Objects.Count - 1;
            }

            GRunline.Segment previous = ((GRunline.Waypoint)_rln.Objects[index]).Previous;
            if (previous == null)
            {
                try
                {
                    previous = ((GRunline.Waypoint)_rln.Objects[index]).Next;
                    if (previous == null)
                    {
                        return _rln.Objects.OfType<GRunline.Waypoint>().Last().Previous;
                    }
                } catch (Exception e) {
                    GlobalSingleton.LogMessage(e.ToString());
                    return _rln.Objects.OfType<GRunline.Waypoint>().Last().Previous;
                }
            }

            return previous;
        }

        /// <summary>
        /// Only the easting and northing of the position are used.
        /// </summary>
        public GRunline.Segment GetNearestSegment(EVector3D position)
        {
            return _rln?.GetNearestSegment(new EVector2D(position));
        }

        /// <summary>
        /// Positions that cannot be projected appear as 1E300 in the result.
        /// </summary>
        public List<double> GetKP(List<EVector3D> v)
        {
            return v.Select(PositionToKp).ToList();
        }

        /// <summary>
        /// Returns 0 when the polyline or its attributes are missing or their counts differ.
        /// Otherwise it starts from the label's hash and folds in each point with the multiplier
        /// 397. Coordinates are truncated after scaling by 1000 and attributes after scaling by
        /// 10000, so changes below those steps leave the code unchanged.
        /// </summary>
        public int getDirtyCode()
        {
            List<EVector3D> points = m_Polyline3D?.m_vPoints;
            List<double> vals = m_Polyline3D?.m_aAttributeArray;
            if (points == null || vals == null || points.Count != vals.Count) return 0;
            int code = GetLabel().GetHashCode();
            for (int i = 0; i < points.Count; i++)
            {
                code = (code * 397) ^ (int)(points[i].x * 1000);
                code = (code * 397) ^ (int)(points[i].y * 1000);
                code = (code * 397) ^ (int)(points[i].z * 1000);
                code = (code * 397) ^ (int)(vals[i] * 10000);
            }
            return code;
        }

        public double GetLength()
        {
            return _rln.Length;
        }

        /// <summary>
        /// Lists local vessels whose runline is this one and that are surveying or navigating.
        /// Returns an empty list, never null, when the data model or connection node is missing.
        /// </summary>
        public List<Vessel> GetNavigatingObjects()
        {
            return GlobalSingleton.DataModel?.MyNaviSuitConnectionNode?.getSelectables<Vessel>()
                .Where( x => x.Runline == this
                && ( x.CurrentSurveyingState == SurveyingState.Surveying || x.CurrentSurveyingState == SurveyingState.Navigating )
                ).ToList() ?? new List<Vessel>();
        }


        public new static string s_GetTypeName()
        {
            return "RUNLINE_ENTRY";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Drawn bold only while this runline is the data model's KP provider.
        /// </summary>
        public override bool IsBold()
        {
            return this == GetDataModel().GetKpProvider( null );
        }

        /// <summary>
        /// Route points are converted from metres to centimetres.
        /// </summary>
        public override void GetFlyRoute( out List<EVector3D> vRoute, out string sName )
        {
            vRoute = new List<EVector3D>( m_Polyline3D.m_vPoints.Count );
            foreach (EVector3D p in m_Polyline3D.m_vPoints)
            {
                vRoute.Add( p * 100.0 );
            }
            sName = EModel.Name;
        }

        public override EBoundingBox GetBoundingBox()
        {
            return _boundingBox;
        }

        /// <summary>
        /// Any other notification type is ignored.
        /// </summary>
        public override void Notify( NotificationType nEvent, object o )
        {
            if (nEvent == NotificationType.ProjectSettingsChanged)
            {
                onPointsChanged();
            }
        }

        /// <summary>
        /// The items added here must stay in step with the decrements in OnContextMenuCommand.
        /// Separators take no index there, the Diagnostics Graphs submenu takes one, and Undo
        /// Editing exists only while _editLine is set.
        /// </summary>
        public override void GetContextMenuItems( ToolStripItemCollection items )
        {
            base.GetContextMenuItems( items );
            if (SyncRoot.HasMasterCapabilities())
            {
                items.Add(new ToolStripSeparator());
                items.Add("Add Barge Runline");
                items.Add(new ToolStripSeparator());
                addItem((_editLine == null ? "Edit" : "Finish Editing"), "Y", null, items);
                if (_editLine != null)
                    items.Add("Undo Editing");
                items.Add("Send DP Waypoint Data");
            }

            items.Add(new ToolStripSeparator());
            items.Add("Calculate Crossprofile volume...");
            ENMSelectable.addSubMenu("Diagnostics Graphs", items, getGraphItems, handleGraphClick);
            items.Add("Activate");
            items.Add("DP Export");
            items.Add("Physically Invert");
            if (DataModel.IsTestVersion() || Alvetro.Utils.TestRobotForm.playing)
                items.Add("DEBUG diagnostics");
        }

        /// <summary>
        /// The base handler consumes its own items and returns the remaining index. Each "nIndex--
        /// == 0" test fires for its item and then counts it off, so the index handed on to derived
        /// handlers is reduced by the number of items listed here. For example, with master rights
        /// 0 is Add Barge Runline and 1 is Edit.
        /// </summary>
        public override int OnContextMenuCommand( int nIndex )
        {
            nIndex = base.OnContextMenuCommand( nIndex );
            if (SyncRoot.HasMasterCapabilities())
            {
                if (nIndex-- == 0)
                    OnNewBargeRunline();
                if (nIndex-- == 0)
                    onEdit();
                if (_editLine != null)
                {
                    if (nIndex-- == 0)
                        onUndoEditing();

                }
                if (nIndex-- == 0)
                    Transmit_DP_Waypoint_Data();
            }
            
            if (nIndex-- == 0)
                onCalculateCrossProfileVolume();
           
            // Skips the Diagnostics Graphs entry; handleGraphClick handles its clicks.
            nIndex--;

            if (nIndex-- == 0)
                onActivate();
            if (nIndex-- == 0)
                onDPExport();
            if (nIndex-- == 0)
                PhysicallyInvertRunline();
            // Must use the same condition as GetContextMenuItems, or the debug item would shift
            // the indices.
            if (DataModel.IsTestVersion() || Alvetro.Utils.TestRobotForm.playing)
                if (nIndex-- == 0)
                    onDiagnostics();

            return nIndex;
        }

        /// <summary>
        /// Sums straight lengths as start-to-end distances and arc lengths as ArcLength times
        /// Radius, then logs the total next to the end KP so the two can be compared.
        /// </summary>
        private void onDiagnostics()
        {
            double length = 0;
            
            foreach (BaseObject el in _rln.Atoms)
            {
                GRunline.Straight str = el as GRunline.Straight;

                if (str != null)
                {
                    
                    EVector3D start = str.Start.Coordinate3D;
                    EVector3D end = str.End.Coordinate3D;
                    length += start.Distance(end);

                }


                GRunline.Arc arc = el as GRunline.Arc;
                if (arc != null)
                {
                    double arcLength = arc.ArcLength * arc.Radius;
                    length += arcLength;
                    
                }
            }           
            
            GlobalSingleton.LogMessage("KP end           = " + EndKP.ToString(CultureInfo.InvariantCulture));
            GlobalSingleton.LogMessage("Total length (m) = " + length.ToString(CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// Toggles editing: starts it when no edit line exists and finishes it otherwise.
        /// </summary>
        private void onEdit()
        {
            if (_editLine == null)
                onEditRunline();
            else
                onFinishEditRunline();
        }
        
       /// <summary>
       /// Modal dialog; barge runlines are created only when ShowDialog returns true.
       /// </summary>
       private void OnNewBargeRunline()
       {
            BargeRunlineSettings brs = new BargeRunlineSettings();
            AutoForm af = new AutoForm(brs, "Barge Runline Settings", 300, true, result_width: 600);
            if (af.ShowDialog(GlobalSingleton.MF)) 
                CreateNewBargeRunline(brs);
       }

        /// <summary>
        /// Builds one virtual layback runline for each offset. With useOffsets, each offset is a
        /// reference object's distance from the touchdown point (centimetres times 0.01 gives
        /// metres); with no touchdown point the list stays empty and nothing is built. Without
        /// useOffsets, the single LaybackDistance_m is used. Each straight's ends are shifted along
        /// its own direction by the offset. An exception stops the loop; runlines already added to
        /// the parent stay there.
        /// </summary>
        private void CreateNewBargeRunline(BargeRunlineSettings brs)
        {
            RunlineContainer c=new RunlineContainer();
            List<double> offsets = new List<double>();
            if (brs.useOffsets) {
                foreach (var o in brs.ReferenceOffsets) {
                    if (o != null && brs.TouchDownPoint != null) {
                        var td = brs.TouchDownPoint;
                        if (td != null)
                            offsets.Add(td.GetCenterPositionENZ_cm().Distance(o.GetCenterPositionENZ_cm())*0.01);
                    } 
                }
            }
            else
                offsets.Add(brs.LaybackDistance_m);

            var sgs = this.GetSegments();
            try
            {
                for (int barge = 0; barge < offsets.Count; barge++)
                {
                    var os = offsets[barge];
                    GRunline rln = new GRunline();
                    c.Add(rln);
                    rln.Type = GRunline.RunlineTypes.LAYBACK_RUNLINE | GRunline.RunlineTypes.VIRTUAL_RUNLINE;
                    double kpoffset = 0;
                    for (int i = 0; i < sgs.Count; i++)
                    {
                        GRunline.Segment sg = sgs[i];
                        if (sg is GRunline.Straight)
                        {
                            var p0 = sg.Start.Coordinate3D;
                            var p1 = sg.End.Coordinate3D;
                            // Segment length in metres times 0.001, converted to KP units. Without
                            // KeepKPs, KPs accumulate from 0 across the straights in order.
                            var plength = GlobalUnitScheme.GetKPValue(p0.Distance(p1) * 0.001);
                            var kpend = plength + kpoffset;
                            var startkp = brs.KeepKPs ? sg.StartKP : kpoffset;
                            var endkp = brs.KeepKPs ? sg.EndKP : kpend;
                            kpoffset = kpend;
                            // Swaps the ends and their KPs after kpoffset has advanced, so the
                            // cumulative KP count is unaffected by the inversion.
                            if (brs.InvertedDirection)
                            {
                                EVector3D n = p1;
                                p1 = p0;
                                p0 = n;
                                var dd=endkp;
                                endkp = startkp;
                                startkp = dd;
                            }
                            EVector3D np0 = PointOnALineXDistanceAlong(os, p0, p1, p0);
                            EVector3D np1 = PointOnALineXDistanceAlong(os, p0, p1, p1);

                            rln.Add(new GRunline.Waypoint(np0.x,np0.Y,startkp));
                            rln.Add(new GRunline.Straight());
                            rln.Add(new GRunline.Waypoint(np1.x,np1.Y,endkp));
                        }
                        if (sg is GRunline.Arc)
                        {
                               
                            // The arc radius is the distance from the end of the last straight
                            // already added to the arc's centre. If an arc comes before any
                            // straight, FindLast returns null and the cast dereference throws into
                            // the catch below.
                            double arcdistance=( (GRunline.Straight)rln.Objects.FindLast(o => o is GRunline.Straight)).End.Coordinate.Distance((sg as GRunline.Arc).Center);
                            if (!rln.Objects.Any() || rln.Objects.Last() is GRunline.Waypoint)
                            {
                                rln.Add(new GRunline.Arc(arcdistance, (sg as GRunline.Arc).CW));
                            }
                        }
                    }
                    c.Finalise();
                    NMRunline runline = new NMRunline(rln, GlobalSingleton.NaviModelOptions.GetRunlineSettings());
                    var rlnName = "Barge "+os.ToString();
                    if (brs.useOffsets) {
                        runline.Name = rlnName + " " + brs.ReferenceOffsets[barge];
                    }
                    runline.EModel.Name = rlnName;
                    base.getParent<NMRunlineContainer>().AddRunline(runline);
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("Error Building barge line, please send runline and parameters to Alvetro");
                ECrashLog.writeLogLine(e.ToString());
                return;
            }
        }

        /// <summary>
        /// Moves from by d_m along the unit direction start→end. Example: start (0,0,0), end
        /// (10,0,0), d_m 2 and from = end gives (12,0,0); a negative d_m moves backwards.
        /// </summary>
        static public EVector3D PointOnALineXDistanceAlong(double d_m, EVector3D start, EVector3D end, EVector3D from)
        {
            var direction = (end - start).normalize() * d_m;
            EVector3D np = from + direction;
            return np;
        }

        /// <summary>
        /// AutoForm host for the barge dialog. ExposeGui shows the offset and TDP pickers when
        /// useOffsets is set, and otherwise a layback distance field.
        /// </summary>
        class BargeRunlineSettings : AutoForm.Host
        {
            public bool InvertedDirection=false;
            

            public bool KeepKPs=true;
            public bool useOffsets =false;
            public List<E3DLink> ReferenceOffsets=new List<E3DLink>();
            public E3DLink TouchDownPoint;
            public double LaybackDistance_m = 0;

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Check("Keep "+GlobalUnitScheme.GetKPUnitShortName() + "'s",ref KeepKPs);
                v.Check("Invert Direction", ref InvertedDirection);
                v.Check("Use Offsets", ref useOffsets, true);
                if(useOffsets)
                {
                    v.Button("Offsets", GetOffsets);
                    v.Button("TDP", ClickGetTDP);
                }
                else {
                    v.DoubleWithXYUnit("Layback Distance", ref LaybackDistance_m);
                }
            }

            private void ClickGetTDP()
            {
                // A cancelled pick, which returns null, keeps the previous touchdown point.
                var p = GlobalSingleton.DataModel.getSelectableFromUser<E3DLink>("TDP", GlobalSingleton.MF);
                if (p != null)
                    TouchDownPoint = p;
                    
            }

            private void GetOffsets()
            {
                List<E3DLink> o = GlobalSingleton.DataModel.getSelectablesFromUser<E3DLink>("Offset/Object controlled deviations(s)");
                if (o != null)
                    ReferenceOffsets = o.ToList();
            }
        }

        /// <summary>
        /// If vessels are running this line, the container is saved first so the master syncs the
        /// runline, and then each vessel transmits. Otherwise only the master transmits, through a
        /// temporary Vessel(-1) in Passive state. Without a vessel and without master rights
        /// nothing is sent.
        /// </summary>
        private void Transmit_DP_Waypoint_Data()
        {
            List<Vessel> vessels = GetNavigatingObjects();
            if (vessels.Any())
            {
                //Let master sync runline
                ((NMRunlineContainer)m_Parent)?.SaveFileInProject();
                foreach (Vessel vehichle in vessels)
                    vehichle.Transmit_DP_Waypoint_Data();
            }
            else
            {
                //if this is master, and no vehicle is attached, series must transmit its own runline before transmitting commands.
                if (SyncRoot.IsMaster())
                {
                    //Let master sync runline
                    ((NMRunlineContainer)m_Parent)?.SaveFileInProject();
                    Vessel v = new Vessel(-1);
                    v.Transmit_DP_Waypoint_Data(this, false, SurveyingState.Passive);
                }
            }
        }

        /// <summary>
        /// Writes the label line and then x,y,KP rows from run-in through the partition points to
        /// run-out. An empty path or a failed writer ends the export silently.
        /// </summary>
        public void onDPExport()
        {
            var filter = "RunlineDP (*.rldp)|*.rldp";
            var path = EFile.saveFileDialog(filter, RunlineManager.GetFolderPath( true ), "DPExportPath");
            if (string.IsNullOrEmpty(path)) return;

            StreamWriter sw = EFile.writeFile( path );
            if (sw == null) return;

            WriteRlnWithRuninRunout(sw);
            sw.Close();

            if (!string.IsNullOrEmpty(path)) EUtil.showFileReadyMessage( path, "File successfully saved" );
        }

        /// <summary>
        /// Simplifies the 2D partition points so kept segments are at least minSegmentLength_m
        /// long, then converts each point from easting/northing to longitude/latitude in degrees,
        /// written [lon,lat] as GeoJSON expects. If conversion throws, the error is logged and the
        /// LineString gets no coordinates. Needs a parent, whose name becomes the collection
        /// property.
        /// </summary>
        public string GetGeoJsonCoordinates( double minSegmentLength_m )
        {
        	List<int> indexMap=new List<int>();
            var positions =getPoints().ToList().ConvertTo2D().ToList();
            var resPoints = Geometry.simplifyPolylineMinDistance(positions, minSegmentLength_m, ref indexMap);
            List<EVector2D> longLatTodege = new List<EVector2D>();
            try {
                longLatTodege = resPoints.Select( o => {
                    var lola = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg( o );
                    return new EVector2D( lola.x, lola.y );
                } ).ToList();
            } catch (Exception e) {
                GlobalSingleton.LogError("Exporting Geojson failed, converting to lat lon");
                ECrashLog.writeLogLine(e.ToString());
            }
            string geoJson = "{\n" +
                "\"type\": \"Feature\"," +
                "\"properties\": {\"name\": \"" + Name.ToString( CultureInfo.InvariantCulture ) + "\", \"collection\": \"" + m_Parent.EModel.Name.ToString( CultureInfo.InvariantCulture ) + "\"}," +
                "\"geometry\": { \"type\": \"LineString\"," +
                "\"coordinates\": [ ";

            for (int i = 0; i < longLatTodege.Count(); ++i)
            {
                var posn = longLatTodege[i];
                geoJson += "[" + posn.x.ToString( CultureInfo.InvariantCulture ) + "," + posn.y.ToString( CultureInfo.InvariantCulture ) + "]" +
                    ( i == longLatTodege.Count - 1 ? "" : ",");
                
            }
            geoJson += "]}}";
            return geoJson;
        }
        /// <summary>
        /// Coordinates are written with 3 decimals and KPs with 8, in invariant culture. The run-in
        /// and run-out KPs come from projecting those points onto _rln. RunIn and RunOut are only
        /// set by OnTimer, so before the first tick they are at the origin.
        /// </summary>
        public void WriteRlnWithRuninRunout(StreamWriter sw)
        {
            var cultureInfo = CultureInfo.InvariantCulture;
            var thisRunline = this;
            sw.WriteLine("\"" + thisRunline.GetLabel() + "\"");
            // Run in
            var rlnKPProvider = _rln;
            var position = RunIn;
            double kp = rlnKPProvider.PositionToKp(position.to2D()).KP;
            var point = (position.x.ToString("F3", cultureInfo) + "," + position.y.ToString("F3", cultureInfo) + "," + kp.ToString("F8", cultureInfo));
            sw.WriteLine(point);
            foreach (ParamPoint3D o in thisRunline.getPoints())
            {
                point = (o.x.ToString("F3", cultureInfo) + "," + o.y.ToString("F3", cultureInfo) + "," + o.KP.ToString("F8", cultureInfo));
                sw.WriteLine(point);
            }
            // Run Out
            var runoutPosition = RunOut;
            var rlnKPProviderType = rlnKPProvider;
            var runoutKp = rlnKPProviderType.PositionToKp(runoutPosition.to2D()).KP;
            point = (runoutPosition.x.ToString("F3", cultureInfo) + "," + runoutPosition.y.ToString("F3", cultureInfo) + "," + runoutKp.ToString("F8", cultureInfo));
            sw.WriteLine(point);
        }

        /// <summary>
        /// Order must match handleGraphClick: 0 DAL, 1 angle, 2 segment length.
        /// </summary>
        private void getGraphItems( List<String> v )
        {
            v.Add( "DAL vs " + GlobalUnitScheme.GetKPUnitShortName() );
            v.Add( "Angle vs " + GlobalUnitScheme.GetKPUnitShortName() );
            v.Add( "Segment Length vs " + GlobalUnitScheme.GetKPUnitShortName() );
        }

        private void handleGraphClick( int index )
        {
            if (index-- == 0)
                onDalVsKP();
            if (index-- == 0)
                onAngleVsKP();
            if (index-- == 0)
                onSegmentLengthVsKP();
        }

        ///<summary> Returns true if the line is a parallel line(will return false for reference((the original
        ///parallel line) )</summary>
        public bool TypeIsParallelLine()
        {
            return TypeOfLine(GRunline.RunlineTypes.PARALLEL);
        }

        ///<summary> Returns true if the line is a cross line(will return false for reference((the original
        ///cross line) )</summary>
        public bool TypeIsCrossLine()
        {
            return TypeOfLine( GRunline.RunlineTypes.CROSS );
        }

        ///<summary>this is where the parallel offset, line spacing, cross link space and angle offset of the original
        ///survey is set( you will find this on refernce survey if you create them from a file, load as line )
        /// </summary>
        public bool TypeIsReferenceLine()
        {
            return TypeOfLine( GRunline.RunlineTypes.HAS_OFFSETS | GRunline.RunlineTypes.HAS_LINESPACE );
        }

        /// <summary>
        /// True only when every bit of type is set in the runline type. For example
        /// TypeIsReferenceLine needs both HAS_OFFSETS and HAS_LINESPACE. Throws when _rln is null.
        /// </summary>
        private bool TypeOfLine( GRunline.RunlineTypes type )
        {
            return ( _rln.Type & type ) == type;
        }

        /// <summary>
        /// Holds the surveyed KP range of its host runline. SetPoints decides whether the host
        /// counts as completed, and getColorAtIndex colours the partially surveyed polyline point
        /// by point. The range may run in either direction; KpIsInRange and GetSurveyedLine handle
        /// both directions.
        /// </summary>
        public class SurveyedOverlay : ESerializable, dynamicGridContent.IPropertyHost
        {
            public double StartKPRange = 0;
            public double EndKPRange = 0;
            public double Epsilon = 0.003; // Barge 3m to bow
            /// <summary>
            /// Held through an NMReference and set only via SetHost, so Host stays null until
            /// OnTimer attaches it.
            /// </summary>
            private NMReference<NMRunline> rlRef = new NMReference<NMRunline>();

           

            public NMRunline Host => rlRef?.Target;

            public void SetHost( NMRunline rl )
            {
                rlRef.Target = rl;
            }

            public void SetPoints()
            {
                if (Host == null)
                    return;

                EPolyline3D partiallySurveyedPolyline = Host.PartiallySurveyedPolyline;
                if (partiallySurveyedPolyline == null)
                    return;

                if (StartKPRange <= Host.StartKP && EndKPRange >= Host.EndKP)
                {
                    Host.IsCompleted = true;
                    partiallySurveyedPolyline.getColorAtIndexFunc = null;
                    //Runline is complete
                    return;
                }

                if (Math.Abs(StartKPRange - EndKPRange) <= Math.Abs(Host.EndKP - Host.StartKP - Epsilon))
                {
                    partiallySurveyedPolyline.getColorAtIndexFunc = getColorAtIndex;
                    Host.IsCompleted = false;
                }
                else
                {
                    Host.IsCompleted = true;
                    partiallySurveyedPolyline.getColorAtIndexFunc = null;
                }

            }

            /// <summary>
            /// Writes and reads the range and Epsilon under fixed keys, in this order.
            /// </summary>
            public void Serialize( ESerializer ser )
            {
                ser.SerializeDouble( ref StartKPRange, "StartKPRange", 0 );
                ser.SerializeDouble( ref EndKPRange, "EndKPRange", 0 );
                ser.SerializeDouble( ref Epsilon, "Epsilon", 0.03 );
            }


            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) {
            }
            public string GetTypeName()
            {
                return "SurveyRange";
            }

            /// <summary>
            /// Both buttons show "..." as their text and run OnClear or OnMarkSurveyed.
            /// </summary>
            public void GetDynamicGrid( dynamicGridContent dgc )
            {
                dgc.addCategory( "Surveyed Range" );
                dgc.addDoubleWithKPUnit( "Start KP Range", nameof( StartKPRange ), "" );
                dgc.addDoubleWithKPUnit( "End KP Range", nameof( EndKPRange ), "" );
                dgc.addTextButton( "Clear Range", () => "...", OnClear, "" );
                dgc.addTextButton( "Mark Surveyed", () => "...", OnMarkSurveyed, "" );
                dgc.addDoubleWithKPUnit( "Epsilon", nameof( Epsilon ), "" );
            }

            /// <summary>
            /// Sets the range to the whole line, so the next OnTimer dirty check calls SetPoints,
            /// which marks the line complete. Without a host both ends become 0.
            /// </summary>
            private void OnMarkSurveyed()
            {
                StartKPRange = rlRef?.Target?.StartKP ?? 0;
                EndKPRange = rlRef?.Target?.EndKP ?? 0;
            }

            /// <summary>
            /// Clears both ends and resets the host's completion flag immediately instead of
            /// waiting for OnTimer.
            /// </summary>
            private void OnClear()
            {
                StartKPRange = 0;
                EndKPRange = 0;
                rlRef?.Target?.ResetCompletionStatus();
            }

            public void SetStartKP( double kp )
            {
                StartKPRange = kp;
            }

            public void SetEndKP( double kp )
            {
                EndKPRange = kp;
            }

            /// <summary>
            /// A range no wider than 0.00005 never contains a KP. A reversed range, with end below
            /// start, is tested with its ends swapped, so 10→4 contains 6.
            /// </summary>
            public bool KpIsInRange( double kp )
            {
                var startKP = StartKPRange;
                var endKP = EndKPRange;
                if (Math.Abs( endKP-startKP )<=0.00005)
                    return false;
                if (endKP - startKP < 0)
                    return kp.isInRange( EndKPRange, StartKPRange );
                return kp.isInRange( StartKPRange, EndKPRange );
            }

            public List<EVector3D> GetSurveyedLine()
            {
                var points = Host.getPoints().Where( o => KpIsInRange( o.KP ) ).Select( o => new EVector3D( o ) * 100 ).ToList();
                double startKP = StartKPRange;
                double endKP = EndKPRange;
                if (Math.Abs( endKP - startKP ) <= 0.00005) return new List<EVector3D>();
                double runlineStart = Host.StartKP;
                double runlineEnd = Host.EndKP;
                bool reverse = false;
                if (endKP - startKP < 0)
                {
                    reverse = true;
                    runlineStart = Host.EndKP;
                    runlineEnd = Host.StartKP;
                }

                if (reverse)
                {
                    points.Reverse();
                }

                EVector3D normal;
                if (Math.Abs( startKP - runlineStart ) <= Epsilon)
                {
                    var startPoint = Host.kpToPosition( runlineStart, out normal ) * 100;
                    points.Insert( 0, startPoint );
                }
                var endPoint = Host.kpToPosition( endKP, out normal ) * 100;
                points.Add( endPoint );
                return points.Distinct().ToList();
            }

            /// <summary>
            /// Used as the partially surveyed polyline's colour callback. The index points into its
            /// per-point KPs, and points inside the range get UncompletedColor while the rest get
            /// the normal line colour.
            /// </summary>
            public int getColorAtIndex( int index )
            {
                var kp = Host.PartiallySurveyedPolyline.m_aAttributeArray[index];
                if (KpIsInRange( kp ))
                    return Host.UncompletedColor.ToArgb();
                return Host.getActualLineColor().ToArgb();
            }



        }

        /// <summary>
        /// Dialog host that converts between KP with DCC and an easting/northing/depth position in
        /// metres, lays a waypoint at that position, and toggles drawing it on the map. The runline
        /// is held through an NMReference, and each action does nothing while the reference is
        /// empty.
        /// </summary>
        private class KPToPsoitionCalculator : AutoForm.Host
        {
            private NMReference<NMRunline> myRunlineReference = new NMReference<NMRunline>();
            public double KP;
            public double DCC_m;
            public EVector3D position_m = new EVector3D();
            public bool showCalculatorViewPoint = false;

            public KPToPsoitionCalculator( NMRunline runline )
            { myRunlineReference.Target = runline; }

            public NMRunline runline
            {
                get { return myRunlineReference.Target; }
            }

            public void ExposeGui( AutoControl.Handler v )
            {
                v.Section( GlobalUnitScheme.GetKPUnitShortName() + "/DCC|1", false );
                v.DoubleWithKPUnit( GlobalUnitScheme.GetKPUnitShortName() + "|2", ref KP, modifyBeforeSend: true );
                v.DoubleButtonXYUnit( "DCC", ref DCC_m, "GetPosition", OnClickActionGetPositionFromKP, modifyBeforeSend: true );
                v.Section( "Position", false );
                v.DoubleWithXYUnit( "Easting", ref position_m.x );
                v.DoubleWithXYUnit( "Northing", ref position_m.y );
                v.DoubleButtonXYUnit( "Depth", ref position_m.z, "Get " + GlobalUnitScheme.GetKPUnitShortName() + "/DCC", OnClickActionGetKPDCC, modifyBeforeSend: true );
                v.Section( "Waypoint", false );
                v.Button( "Lay Waypoint", OnClickLayWaypoint );
                v.Section( "Map View", false );
                v.Button( showCalculatorViewPoint ? "Hide" : "Show", OnClickShowCalculatedViewpoint );


                // Any edited field redraws all views, so the calculated point follows the input.
                if (v.varsChanged())
                    GlobalSingleton.updateAllViews();
            }

            private void OnClickShowCalculatedViewpoint()
            {
                showCalculatorViewPoint = !showCalculatorViewPoint;
                GlobalSingleton.updateAllViews();
            }

            private void OnClickLayWaypoint()
            {
                var waypoints = GlobalSingleton.DataModel.GetCurrentWaypointContainer( true );
                var wp = new Waypoint( position_m, null );
                // The default name is KP and DCC with their units; an empty or cancelled name adds
                // nothing.
                string name = GlobalUnitScheme.GetKPValue( KP ) + GlobalUnitScheme.GetKPUnitShortName() + " " +
                              GlobalUnitScheme.GetXYValue( DCC_m ) + GlobalUnitScheme.GetXYUnitShortName();
                name = EUtil.GetUserString( "Name", "Waypoint", name );
                if (string.IsNullOrEmpty( name ))
                    return;
                wp.Name = name;
                waypoints.AddWayPoint( wp );
            }

            /// <summary>
            /// Fills KP and DCC from the position; DCC is the runline's DOL there. Either can come
            /// back as 1E300 when the position cannot be projected.
            /// </summary>
            private void OnClickActionGetKPDCC( int obj )
            {
                if (runline == null)
                    return;
                KP = runline.PositionToKp( position_m );
                DCC_m = runline.PositionToDol( position_m );
            }

            /// <summary>
            /// A null result leaves the previous position in place.
            /// </summary>
            private void OnClickActionGetPositionFromKP( int obj )
            {
                var p = runline?.KpDolToPosition( KP, DCC_m );
                if (p != null)
                    position_m = p;
            }
        }

        /// <summary>
        /// OnRouteRemoved fires in every mode. A NEW_PROJECT removal skips the rest. Other modes
        /// clear the KP provider if it is this line, and all but SILENT also notify the data model
        /// of the deletion.
        /// </summary>
        public override void OnRemoved( RemoveEvents mode )
        {
            OnRouteRemoved?.Invoke( this, this );
            if (mode != RemoveEvents.NEW_PROJECT)
            {
                if (GetDataModel().GetKpProvider() == this)
                    GetDataModel().SetKpProvider(null);
                if (mode != RemoveEvents.SILENT)
                    GlobalSingleton.DataModel.Notify( NotificationType.OnRunlineDeleted, this );
            }
        }

        ///<summary> Calls kpToPosition which destribes the runlines Y-axis, or Normal axis </summary>
        public EVector3D KpToPosition( double kp )
        {
            EVector3D n = new EVector3D();
            return kpToPosition( kp, out n );
        }

        ///<summary> An internal method for getting the position and normal at a Kp </summary>
        internal EVector3D kpToPosition( double kp, out EVector3D normal )
        {
            // The normal is the projection's normal inverted. Both results are null when there is
            // no geometry or the KP cannot be placed; the zero vector means no offset from the
            // line.
            normal = null;
            if (_rln == null)
                return null;
            var orth = _rln.KpToPosition( kp, new EVector2D( 0, 0 ) );
            if (orth == null)
                return null;
            normal = new EVector3D( orth.Normal * -1 );
            return orth.ProjectedPoint;
        }

        ///<summary>converts a runlines position to a KP </summary>
        public double PositionToKp( EVector3D position_m )
        {
            return PositionToKp( new EVector2D( position_m ) );
        }

        /// <summary>
        /// 1E300 marks "no geometry" or "cannot project", so callers receive a number instead of an
        /// exception.
        /// </summary>
        public double PositionToKp( EVector2D position_m )
        {
            if (_rln == null)
                return 1E300;
            var orth = _rln.PositionToKp( position_m );
            if (orth == null)
                return 1E300;
            return orth.KP;
        }

        public double GetKpForGui( double kp_km )
        {
            return getKpValueAsUserWantsToSeeIt( kp_km );
        }

        ///<summary> Returns the DOL of a position </summary>
        public double PositionToDol( EVector3D position_m )
        {
            if (_rln == null)
                return 1E300;
            var orth = _rln.PositionToKp( new EVector2D( position_m ) );
            if (orth == null)
                return 1E300;
            return orth.DOL;
        }

        ///<summary> Returns the DOL of a position </summary>
        public double PositionToDol( EVector2D position_m )
        {
            if (_rln == null)
                return 1E300;
            var orth = _rln.PositionToKp( position_m );
            if (orth == null)
                return 1E300;
            return orth.DOL;
        }

        ///<summary> Returns the DAL of a position </summary>
        public double PositionToDal( EVector2D position_m )
        {
            if (_rln == null)
                return 1E300;
            var orth = _rln.PositionToKp( position_m );
            if (orth == null)
                return 1E300;
            return orth.DAL;
        }

        ///<summary> Returns Kp, Dol and Dal </summary>
        internal double positionToEverything(EVector3D position_m, ref EVector3D direction, ref double dol, ref double dal)
        {
            if (_rln == null)
                return 1E300;
            var orth = _rln.PositionToKp(new EVector2D(position_m.x, position_m.y));
            if (orth == null)
                return 1E300;
            if (direction == null)
                direction = new EVector3D();
            direction.set( orth.Normal.x, orth.Normal.y, 0.0 );
            dal = orth.DAL;
            dol = orth.DOL;
            return orth.KP;
        }

        /// <summary>
        /// While the projection point is shown, each touch query redraws all views so the projected
        /// marker follows the mouse. During editing, picking goes to the edit line.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint( GLParameters glp )
        {
            if (_showProjectionPoint)
                GlobalSingleton.updateAllViews( this );
            if (_editLine != null)
                return _editLine.GetMouseTouchPoint( glp );
            EPolyline3D pp = m_Polyline3D;
            if (pp == null)
                return null;
            EVector3D p = pp.TouchAlong( glp );
            if (p == null)
                return null;
            return new TouchedObject( p, this );
        }

        ///<summary> Reads and saves the applicable properties of runline </summary>
        public override void Serialize( ESerializer ser )
        {
            base.Serialize( ser );
            int id = -1;
            var runlineSettings = GlobalSingleton.NaviModelOptions.GetRunlineSettings();

            // runline default settings
            Color color = runlineSettings.runlinecolor;
            double weight = runlineSettings.runlineweight;
            double pointSize_m = runlineSettings.runlinepointSize_m;
            bool drawAttributeWhenClose = runlineSettings.drawAttributeWhenClose;
            bool drawAttributeDirection = runlineSettings.drawAttributeDirection;
            bool drawName = runlineSettings.drawName;
            bool drawSegmentIDs = runlineSettings.drawSegmentIDs;
            GRunline.RunlineTypes type = GRunline.RunlineTypes.NONE;
            double angleOffset = 0.0;
            double crosslineKpOffset = 0.0;
            double laybackDistance = 0.0;
            double linespace = 0;
            double parallelOffset = 0;
            if (ser.IsSaving())
            {
                if (_rln == null)
                    return;
                id = ID;
                color = this.color;
                weight = this.weight;
                pointSize_m = this.pointSize_m;
                drawAttributeWhenClose = this.drawAttributeWhenClose;
                drawAttributeDirection = this.drawAttributeDirection;
                drawName = this.drawName;
                drawSegmentIDs = this.drawSegmentIDs;
                _rlxstring = GetRunlineRLXString();
                _zpoints = GetZPoints().ToArray();
                type = _rln.Type;
                angleOffset = _rln._angleOffset;
                crosslineKpOffset = _rln._crosslineKpOffset;
                laybackDistance = _rln._laybackDistance;
                linespace = _rln._linespace;
                parallelOffset = _rln._parallelOffset;
            }
            #region out runin runout KP
            double runinKP = 0;
            double runoutKP = 0;
            #endregion
            
            ser.SerializeColor( ref color, "Color", runlineSettings.runlinecolor );            // Color         
            ser.SerializeDouble( ref weight, "Weight", runlineSettings.runlineweight );      // Weight (Width)    
            ser.SerializeDouble( ref pointSize_m, "PointSize", runlineSettings.runlinepointSize_m ); // PointSize/Width 
            // RuninKP and RunoutKP are always written as 0. On load, a non-zero stored value
            // replaces RuninM or RunoutM after being multiplied by 1000.
            ser.SerializeDouble( ref runinKP, "RuninKP", 0 );
            ser.SerializeDouble( ref runoutKP, "RunoutKP", 0 );
            ser.SerializeDouble( ref _runin_m, "RuninM", runlineSettings.m_dRunin );           // Run in and Run out
            ser.SerializeDouble( ref _runout_m, "RunoutM", runlineSettings.m_dRunout );
            ser.SerializeInt( ref m_DisplayLineStyle, "m_DisplayLineStyle", (int)m_DisplayLineStyle );
            ser.SerializeColor( ref m_RunInOutcolor, "m_RunInOutcolor", color );
            ser.SerializeInt( ref m_DisplayLineWidth, "m_DisplayLineWidth", (int)m_DisplayLineWidth );
            ser.SerializeInt( ref id, "ID", -1 );

            ser.SerializeDouble( ref angleOffset, "angleOffset", 0 );
            ser.SerializeDouble( ref laybackDistance, "laybackDistance", 0 );
            ser.SerializeDouble( ref crosslineKpOffset, "crosslineKpOffset", 0 );
            ser.SerializeDouble( ref linespace, "linespace", 0 );
            ser.SerializeDouble( ref parallelOffset, "parallelOffset", 0 );

            ser.SerializeBool( ref drawAttributeWhenClose, "DrawAttributeWhenClose", GlobalSingleton.NaviModelOptions.GetRunlineSettings().drawAttributeWhenClose );
            ser.SerializeBool( ref drawAttributeDirection, "DrawDirection", GlobalSingleton.NaviModelOptions.GetRunlineSettings().drawAttributeDirection );
            ser.SerializeBool( ref drawName, "_drawName", GlobalSingleton.NaviModelOptions.GetRunlineSettings().drawName );
            ser.SerializeBool( ref drawSegmentIDs, "_drawSegmentIDs", GlobalSingleton.NaviModelOptions.GetRunlineSettings().drawSegmentIDs );
            ser.SerializeString( ref _rlxstring, "RLXString", "" );
            ser.SerializeDoubleArray( ref _zpoints, "ZPoints" );
            ser.SerializeEnum( ref type, "Type", GRunline.RunlineTypes.NONE );
            if (ser.IsLoading())
            {
                this.ID = id;
                RunlineType = type;
                this.color = color;
                this.weight = weight;
                this.pointSize_m = pointSize_m;
                this.drawAttributeWhenClose = drawAttributeWhenClose;
                this.drawAttributeDirection = drawAttributeDirection;
                this.drawName = drawName;
                this.drawSegmentIDs = drawSegmentIDs;
                AngleOffset = angleOffset;
                CrosslineKpOffset = crosslineKpOffset;
                LaybackDistance = laybackDistance;
                Linespace = linespace;
                ParallelOffset = parallelOffset;
                if(runinKP !=0)
                    _runin_m=runinKP*1000;
                if(runoutKP !=0)
                    _runout_m =runoutKP*1000;
            }
            // Written last, after every runline field.
            _surveyedOverlay.Serialize( ser );
        }

        private void OnFileLoaded( object ob, string sFile )
        {
        }

        private void OnRunlineConverted( object ob, Alvetro.GeneralObject.Container k )
        {

        }

        /// <summary>
        /// double.MinValue stands for "no geometry" in both StartKP and EndKP.
        /// </summary>
        public double StartKP
        {
            get { return _rln?.StartKP ?? double.MinValue; }
        }

        public double EndKP
        {
            get { return _rln?.EndKP ?? double.MinValue; }
        }

        public bool DescendingKP
        {
            get { return _rln?.DescendingKP() ?? false; }
        }
        /// <summary>
        /// Stays at the origin until OnTimer first computes it; drawRunInOut skips a point at the
        /// origin.
        /// </summary>
        EVector3D _runin = new EVector3D();
        public EVector3D RunIn
        { get { return _runin; } }

        EVector3D _runout = new EVector3D();
        public EVector3D RunOut
        { get { return _runout; } }


        public static NMRunline MakeRunlineBasedOn( List<EVector3D> line, NMRunline runline )
        {
            return null;
        }

        public string GetID()
        {
            return ID.ToString();
        }

        public string GetParentName()
        {
            return m_Parent.EModel.Name;
        }

        public double GetStartKP()
        {
            return StartKP;
        }

        public double GetEndKP()
        {
            return EndKP;
        }

        public void SetRelativePath(string containersRelativePath) {
            _relativePathOfContainer = containersRelativePath;
        }

        public string GetRelativePathOfContainer()
        {
            return _relativePathOfContainer;
        }

        /// <summary>
        /// The header line holds the quoted name, the numeric type flags, the value from GetValue
        /// and the unit name. Each segment line holds start and end coordinates scaled to the XY
        /// unit, start and end KPs in KP units times kpScale, a signed radius (0 for straights),
        /// the constant 1 and the segment type flags. Segment flags keep only the PARALLEL and
        /// CROSS bits of the line type, and neither when the line is both HAS_OFFSETS and CROSS.
        /// Returns an empty string when there is no geometry.
        /// </summary>
        public string GetRunlineRLXString()
        {
            string unitface;
            double kpScale;
            GetUnitFace( GlobalUnitScheme.GetXYUnit(), out unitface, out kpScale );

            StringBuilder sb = new StringBuilder();
            GRunline.RunlineTypes type = GetRunlineType();
            string line = string.Format( CultureInfo.InvariantCulture,
                "\"{0}\"; {1}; {2}; \"{3}\"", EModel.Name, (int)type, GetValue(), unitface );
            sb.AppendLine( line );

            GRunline.RunlineTypes rlType = GetRunlineType() & ( GRunline.RunlineTypes.PARALLEL | GRunline.RunlineTypes.CROSS );
            if ((GetRunlineType() & GRunline.RunlineTypes.HAS_OFFSETS) > 0 && ( GetRunlineType() & GRunline.RunlineTypes.CROSS) > 0)
                rlType = GRunline.RunlineTypes.NONE;
            if (_rln == null)
                return "";

            foreach (GRunline.Segment seg in GetSegments())
            {
                if (seg == null)
                    continue;
                double radius = 0;
                GRunline.RunlineTypes segType = GRunline.RunlineTypes.Line_segment;
                if (seg is GRunline.Straight)
                {
                    segType = GRunline.RunlineTypes.STRAIGHT | rlType;
                }
                if (seg is GRunline.Arc)
                {
                    GRunline.Arc arc = seg as GRunline.Arc;
                    radius = arc.Radius;
                    if (!arc.CW)
                        radius *= -1; // (In RLX Positive value means right curves, negitive values means left ).
                    segType = GRunline.RunlineTypes.ARC | rlType;
                }
                string v = string.Format( CultureInfo.InvariantCulture, "{0:0.000}; {1:0.000}; {2:0.000}; {3:0.000}; {4:0.00000000}; {5:0.00000000}; {6:0.00000000}; {7}; {8}",
                    seg.Start.Coordinate.x * GlobalUnitScheme.GetXYUnitScale(), seg.Start.Coordinate.y * GlobalUnitScheme.GetXYUnitScale(),
                    seg.End.Coordinate.x * GlobalUnitScheme.GetXYUnitScale(), seg.End.Coordinate.y * GlobalUnitScheme.GetXYUnitScale(),
                    GlobalUnitScheme.GetKPValue( seg.StartKP ) * kpScale, GlobalUnitScheme.GetKPValue( seg.EndKP ) * kpScale, radius * GlobalUnitScheme.GetXYUnitScale(), 1, (int)segType );
                sb.AppendLine( v );
            }

            return sb.ToString();
        }

        ///<summary> value used when creating parallel lines and cross lines</summary>
        private double GetValue()
        {
            if ((GetRunlineType() & GRunline.RunlineTypes.PARALLEL) > 0)
            {
                if ((GetRunlineType() & GRunline.RunlineTypes.HAS_LINESPACE) > 0) //line space
                {
                    return GetRunlineLineSpace();
                }
                return GetRunlineParallelOffset(); // parallel offset
            }

            if ((GetRunlineType() & GRunline.RunlineTypes.CROSS) > 0) // crossline offset
            {
                return GetRunlineCrosslineKPOffset();
            }

            if ((GetRunlineType() & GRunline.RunlineTypes.Angle_runline) > 0) // angle offset
            {
                return GetRunlineAngleOffset();
            }


            if ((GetRunlineType() & GRunline.RunlineTypes.HAS_LINESPACE) > 0) //line space
            {
                return GetRunlineLineSpace();
            }

            if ((GetRunlineType() & GRunline.RunlineTypes.LAYBACK_RUNLINE) > 0) //layback distance
            {
                return GetRunlineLayBackDistance();
            }
            return 0;
        }

        /// <summary>
        /// Any unit other than US survey feet or yard is reported as "Meter" with a KP scale of 1.
        /// </summary>
        private static void GetUnitFace( UnitScheme.LengthUnits currentUnit, out string unitface, out double kpScale )
        {
            unitface = "Meter";
            kpScale = 1.0;
            if (currentUnit == UnitScheme.LengthUnits.USSurveyFeet)
            {
                unitface = "Feet (US Survey)";
                kpScale = 0.1;
            }
            if (currentUnit == UnitScheme.LengthUnits.Yard)
            {
                unitface = "Yard (International)";
                kpScale = 0.1;
            }
        }

        /// <summary>
        /// One z value per partition point, in line order.
        /// </summary>
        public List<double> GetZPoints()
        {
            List<double> v = new List<double> ();
            foreach (ParamPoint3D o in this.getPoints()) {
                v.Add( o.z );
            }
            return v;
        }

        /// <summary>
        /// Tests whether this line's first point lies left of the reference line's first segment
        /// direction.
        /// </summary>
        public bool IsLeftOf( NMRunline refLine )
        {
            return isLeft(refLine.GetFirstSegment().Start.Coordinate3D,refLine.GetFirstSegment().End.Coordinate3D, GetFirstSegment().Start.Coordinate3D);
        }

        /// <summary>
        /// Sign of the XY cross product of a→b and a→c. Example: a (0,0), b (1,0), c (0,1) gives
        /// 1·1 − 0·0 = 1, so the result is true. Collinear points give false.
        /// </summary>
        public static bool isLeft( EVector3D a, EVector3D b, EVector3D c )
        {
            return ( ( b.X - a.X )*( c.Y - a.Y ) - ( b.Y - a.Y )*( c.X - a.X ) ) > 0;
        }

        /// <summary>
        /// Non-modal; calc is cleared when the window is closed, which stops drawCalculatedPoint.
        /// </summary>
        public void OnKPToPositionCalculator()
        {
            calc = new KPToPsoitionCalculator(this);
            var af=new AutoForm( calc, GlobalUnitScheme.GetKPUnitShortName() + " to Position Calculator", result_width: 600);
            af.Show( GlobalSingleton.MF, false, x => OnCancelClicked( x ) );
        }
        private void OnCancelClicked( AutoForm.Host h )
        {
            calc = null;
        }

        #region quick and dirty IChangeableRoute implementation

        public event EventHandler<IChangeableRoute> OnRouteChanged;
        public event EventHandler<IChangeableRoute> OnRouteRemoved;

        public void SetCompleted()
        {
            IsCompleted = true;
            int index = 0;
            OnPropertyChanged(ref index);
        }

        /// <summary>
        /// Always returns false, the value it has just set.
        /// </summary>
        public bool ResetCompletionStatus()
        {
            IsCompleted = false;
            int index = 0;
            OnPropertyChanged(ref index);
            return IsCompleted;
        }

        public static Color GetRunlineCompletionColor()
        {
            return Color.LightGreen;
        }

        public override bool OnTimer( int ticks )
        {

            var onTimerResult= base.OnTimer( ticks );
            if (_surveyedOverlay.Host == null)
            {
                _surveyedOverlay.SetHost( this );//To avoid deadlock in serialization
            }
            // Recomputes the overlay colouring only when either end of the surveyed range has
            // changed since the last tick.
            if (DirtyCheck.begin( this, "surveyOverlay" ).add( _surveyedOverlay.StartKPRange ).add( _surveyedOverlay.EndKPRange ).isDirty())
            {
                _surveyedOverlay.SetPoints();
            }
            List<GRunline.Waypoint> waypoints = GetWaypoints();
            // Needs at least two waypoints; with fewer, RunIn and RunOut keep their last values.
            if (waypoints != null && waypoints.Count >= 2)
            {
                EVector3D rb0 = waypoints[0].Coordinate3D;
                EVector3D rb1 = waypoints[1].Coordinate3D;
                EVector3D re1 = waypoints[waypoints.Count - 1].Coordinate3D;
                EVector3D re0 = waypoints[waypoints.Count - 2].Coordinate3D;
                // Recomputed only when a run-in/out length or the hashes of the first two or last
                // two waypoints change.
                if (DirtyCheck.begin( this, "B" ).add( Runin_m ).add( Runout_m ).add( rb1.GetHashCode() ).add( rb0.GetHashCode() ).add( re1.GetHashCode() ).add( re0.GetHashCode() ).isDirty())
                {
                    
                    // Run-in extends backwards from the first waypoint, away from the second.
                    // Example: rb0 (0,0), rb1 (10,0) and Runin_m 50 give direction (−1,0) and a
                    // run-in at (−50,0). Run-out likewise extends beyond the last waypoint.
                    EVector3D direction = ( rb0 - rb1 ).normalize();
                    var runinPoint = new EVector3D( rb0.X + ( direction.X * Runin_m ), rb0.Y + ( direction.Y * Runin_m ), rb0.Z + ( direction.Z * Runin_m ) );
                    _runin = runinPoint;


                    EVector3D direction1 = ( re1 - re0 ).normalize();
                    var runoutPoint = new EVector3D( re1.X + ( direction1.X * Runout_m ), re1.Y + ( direction1.Y * Runout_m ), re1.Z + ( direction1.Z * Runout_m ) );
                    _runout = runoutPoint;

                }
            }

            return onTimerResult;
        }
        /// <summary>
        /// Reverses the existing geometry's Atoms in place and builds a new GRunline from them with
        /// the same type and ID. Arcs flip direction and straights keep their scale factor. Each
        /// new waypoint takes its coordinate from the reversed order but its ScalePoint from the
        /// waypoint at the same position in the original order. The line is then finalised,
        /// repartitioned and announced.
        /// </summary>
        private void PhysicallyInvertRunline()
        {
           
            GRunline newRln = new GRunline();
            newRln.Type = GetRunlineType();
            newRln.ID = ID;
            double start = _rln.StartKP;
            double end = _rln.EndKP;
            _rln.Atoms.Reverse();

            int count = _rln.Atoms.Count;
            for (int i = 0; i < count; i++)
            {
                BaseObject firstO = _rln.Atoms[i];
                BaseObject lastO = _rln.Atoms[_rln.Atoms.Count - 1 - i];
                GRunline.Waypoint firstPoint = firstO as GRunline.Waypoint;
                if ((object)firstPoint != null)
                {
                    GRunline.Waypoint lastPoint = lastO as GRunline.Waypoint;
                    if ((object)lastPoint != null)
                    {
                        newRln.Add( new GRunline.Waypoint( firstPoint.Coordinate, lastPoint.ScalePoint ) );
                    }
                }
                GRunline.Arc firstArc = firstO as GRunline.Arc;
                if (firstArc != null)
                {
                    newRln.Add( new GRunline.Arc( firstArc.Radius, !firstArc.CW, firstArc.ScaleFactor ) );
                }
                GRunline.Straight straight = firstO as GRunline.Straight;
                if (straight != null)
                {
                    newRln.Add( new GRunline.Straight( straight.ScaleFactor ) );
                }

            }
            _rln = newRln;
            _rln.Finalise(false);
            _poiList = new List<ParamPoint3D>();
            _rln.Partition( _poiList, 0.0011 );
            onPointsChanged();
            int index = 0;
            OnPropertyChanged(ref index);
                
        }

        /// <summary>
        /// Returns a plane through the KP's position in centimetres, oriented by the unit runline
        /// normal there, or null when the KP cannot be placed.
        /// </summary>
        public EPlane getPlaneAtKp( double kp )
        {
            EVector3D normal;
            EVector3D refPoint = this.kpToPosition(kp, out normal);
            if (refPoint == null || normal == null)
                return null;
            EVector3D planeNormal = normal.hat();
            return new EPlane(refPoint * 100, planeNormal);
        }

        public static Color GetRunlineUncompletedColor()
        {
            return Color.Yellow;
        }
       
        public IList<EVector3D> GetRoutePoints()
        {
            return this.getPolylineCollectionLine();
        }

        public Guid GetGuid()
        {
            return this.GUID;
        }
        public void SetOG_DEBUG() {
            this.EModel.Name = this.EModel.Name + " (OG)";
        }
        #endregion
    }
}
