/*
 * Models a scene object whose pose is easting, northing and depth in metres plus heading, roll and
 * pitch in degrees. Each of these is held as a linkable value that can follow other objects, and
 * the setters publish new values to a live data handler. Drawing works from that pose in cm,
 * relative to the camera target: an attached 3D model, a flat shape, or a sphere with axes stands
 * for the object, with a label, rings, a track and attributes drawn around it. The attached model
 * also answers hit tests, shadows, bounding boxes, camera coverage and point selection, using the
 * same pose. Property grids, context menus and actions edit these fields, and context menu entries
 * are matched to handlers by position, so both menu methods change together. Serialize saves and
 * loads everything with one key sequence and converts older layouts while loading.
 */
using Alvetro;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.ESelectable;
using static SelroNor.InfoWindow;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using static NaviModel.EProfile;
using Google.Protobuf.WellKnownTypes;
using NaviModel.Models3D;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Database;
using NaviModel.ProjectTree;
using NaviModel.SafetyZones;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    public abstract partial class E3DLink : ENMSelectable, IShadowObject, IManipulatable, Ixrario.ICameraCoverage, Pointcloud.PointSelectable
    {
        /// <summary>
        /// Non-null only while the object is being edited. onEdit creates and enables it, and
        /// onEdit again or SetSelected(false) disables and clears it. render3D applies its
        /// temporary transformations before drawing, draw3DModel leaves out the coordinate system
        /// while it exists, and collectMouseTouch forwards picks to it while it is enabled.
        /// </summary>
        public Manipulator manipulator;

        /// <summary>
        /// Rings drawn around the object and saved under "Ellipses". setRadius and SetEllipse
        /// replace the whole list with a single ring, OnChangedRingCount trims or pads it to the
        /// ring count, and EllipseProperties sorts it by radius in place.
        /// </summary>
        protected List<Ellipse> m_Ellipses = new List<Ellipse>();
        /// <summary>
        /// Number of rings the list should hold. AddEllipse increments it and OnRemoveEllipse
        /// decrements it before OnChangedRingCount resizes m_Ellipses to match. It is saved as
        /// "RingCount", separately from the list itself.
        /// </summary>
        int ringCount;

        /// <summary>
        /// Heading, roll and pitch in degrees. Each is a LinkedDouble, so its value can come from
        /// another object once it is linked by SetGyroLink, SetRollLink or SetPitchLink.
        /// linkedValuesDirty polls all three on every timer tick to detect changes.
        /// </summary>
        protected LinkedDouble m_dG_deg = new LinkedDouble();
        protected LinkedDouble m_dR_deg = new LinkedDouble();
        protected LinkedDouble m_dP_deg = new LinkedDouble();
        /// <summary>
        /// Position in metres: X is easting, Y is northing and Z is depth. Each component can be
        /// linked on its own, and SetPositionLink links the whole position to another E3DLink.
        /// </summary>
        protected LinkedPosition position_m = new LinkedPosition();

        protected bool m_bDrawLabel = true; // Should the ID of the object be drawn?
        protected bool m_bDrawPosition = false; // Should the actual position (Easting + Northing ) be drawn?
        protected bool m_bDrawDepth = false; // Should the depth of the position be drawn?
        protected bool m_bDrawAge = false;
        protected bool m_bDrawTracks = false; // Should the track be drawn as a polyline?
        protected DateTime m_TrackStartTime = DateTime.MinValue; // Track start time
        /// <summary>
        /// Change it through the m_nTrackLength_min property, so that the live data history time
        /// follows the new length and a property change is raised.
        /// </summary>
        int _m_nTrackLength_Min = 5; // The lengt of the track polyline (in minutes).
        public eGLLineStyle TrackStyle = new eGLLineStyle("Track") { extraOptions = true }; // The appearence of the track
        bool m_bShowAxises;

        /// <summary>
        /// Flat shape loaded by loadShapeFlat, or null when none is set or loading failed. While it
        /// is set, shouldDraw3Dobject hides the 3D model in 2D view, the grid shows the constant
        /// scale option, and GetOutline uses it when no profile shape exists.
        /// </summary>
        public NaviPacShape shapeFlat = null;
        /// <summary>
        /// Absolute path of the flat shape file. It is cleared together with shapeFlat when a load
        /// fails or the shape is set to none.
        /// </summary>
        protected string shapeFileFlat = null;
        public string ShapeFileFlat
        {
            // Callers see the path relative to the data model, but the field stores the absolute
            // form converted from the value they pass in.
            get { return GlobalSingleton.DataModel.getRelativePath(shapeFileFlat); } set { shapeFileFlat = GlobalSingleton.DataModel.getAbsolutePath(value); }
        }

        /// <summary>
        /// The profile shape file and the shape loaded from it. setShapeProfile loads them through
        /// the command queue. drawProfile draws the shape at the object's profile point, and
        /// GetOutline prefers it over every other outline source.
        /// </summary>
        protected string shapeFileProfile = null;
        public NaviPacShape shapeProfile = null;

        protected Color m_WPColor = Color.White; // Color of object sphere
        Color m_WPLabelColor = Color.FromArgb(20, 20, 20); // Color of the text label.
        public string LiveDataName = "NaviPac Object"; // This name is used to register objects with the LiveDataHandler within GlobalSingleton
        /// <summary>
        /// When true, drawName draws the label through the clustered string path; when false, it
        /// projects the centre to the screen and draws the label there directly.
        /// </summary>
        bool clusterLabels = true;
        bool m_bShowName = true;

        /// <summary>
        /// Holds the attached 3D model, and m_Object reads and writes its Target. Most
        /// model-related methods read the target once into a local and return early when it is
        /// null.
        /// </summary>
        public NMReference<NM3DObject> object_wr = new NMReference<NM3DObject>();
        /// <summary>
        /// BeginRender checks this together with visibility before the object registers as a shadow
        /// caster. The grid and Serialize refer to it by name.
        /// </summary>
        public bool m_bShadow = true;
        /// <summary>
        /// Texture built by initShadow from a ".shadow.png" file next to the model file. GetShadow
        /// hands it to the caller and enlarges the footprint only when it is valid.
        /// </summary>
        eGl.GlTextureMap shadow = new eGl.GlTextureMap();

        public EVector3D CurrentPosInWorld;
        public EVector3D CurrentRotInWorld;

        /// <summary>
        /// When true, drawFlatShape scales the shape by the camera distance instead of a fixed
        /// factor of 100. The grid edits it by field name, and it is saved last in Serialize.
        /// </summary>
        bool shapeObjectConstantScaleSize = false;

        /// <summary>
        /// Receives every value written through the Position, Gyro, Roll and Pitch setters, and is
        /// also asked to clear history and set the history time. It comes from the global wrapper
        /// unless the four-argument constructor is given one.
        /// </summary>
        private readonly ILiveDataHandler _liveDataHandler;

        /// <summary>
        /// Creates the attribute handler, then calls Init, which links position and orientation to
        /// this object's own named values.
        /// </summary>
        public E3DLink()
        {
            _liveDataHandler = new GlobalSingletonWrapper().GetLiveDataHandler();
            m_Attributes = new ECAttributeHandler(this);
            Init();
        }

        /// <summary>
        /// Same as the parameterless constructor, but passes the name to the base class.
        /// </summary>
        public E3DLink(string sName) : base(sName)
        {
            _liveDataHandler = new GlobalSingletonWrapper().GetLiveDataHandler();
            m_Attributes = new ECAttributeHandler(this);
            Init();
        }

        /// <summary>
        /// Delegates to the four-argument constructor with the handler from the global wrapper.
        /// </summary>
        public E3DLink(string sName, EVector3D posM, EVector3D transformation_deg = null)
            : this(sName, posM, transformation_deg, new GlobalSingletonWrapper().GetLiveDataHandler())
        {
        }

        /// <summary>
        /// LiveDataName is set before Position and the angles are assigned, so those first values
        /// are already published under this name. X of transformation_deg becomes roll, Y becomes
        /// pitch and Z becomes heading; when it is null, the angles keep their defaults. Init is
        /// not called on this path.
        /// </summary>
        public E3DLink(string sName, EVector3D posM, EVector3D transformation_deg, ILiveDataHandler liveDataHandler) : base(sName)
        {
            _liveDataHandler = liveDataHandler;
            m_Attributes = new ECAttributeHandler(this);
            LiveDataName = sName;
            Position = posM;
            if (transformation_deg != null)
            {
                Roll = transformation_deg.X;
                Pitch = transformation_deg.Y;
                Gyro = transformation_deg.Z;
            }
        }

        /// <summary>
        /// Links easting, northing and depth, the whole position, and the three angles to this
        /// object under their property names. Subclasses may override it. Each Set...Link call
        /// raises a property change, and the position links also clear live history when linked.
        /// </summary>
        protected virtual void Init()
        {
            SetEastingLink(this, "Position.Easting");
            SetNorthingLink(this, "Position.Northing");
            SetDepthLink(this, "Position.Depth");
            SetPositionLink(this);
            SetGyroLink((ENMSelectable)this, "Gyro");
            SetRollLink(this, "Roll");
            SetPitchLink(this, "Pitch");
        }

        /// <summary>
        /// Returns the label, so text built by string concatenation, such as "Nearest to Target
        /// (...)" in addProfileToMenu, shows it.
        /// </summary>
        public override string ToString()
        {
            return GetLabel();
        }

        /// <summary>
        /// Replaces all rings with one circle of the given radius and sets the count field directly
        /// to 1. OnChangedRingCount is not called here, so no colours are assigned and no refresh
        /// happens.
        /// </summary>
        public void setRadius(double radius_m)
        {
            ringCount = 1;
            m_Ellipses = new List<Ellipse>() { new Ellipse(this, radius_m) };
        }

        /// <summary>
        /// Same as the double overload, but the ring keeps the LinkedDouble.
        /// EllipseBackwardCompatibility uses this overload for the legacy "RADIUS" value.
        /// </summary>
        public void setRadius(LinkedDouble radius_m)
        {
            ringCount = 1;
            m_Ellipses = new List<Ellipse>() { new Ellipse(this, radius_m) };
        }

        /// <summary>
        /// Passes the three components on to the overload below, which divides each by 100.
        /// </summary>
        public void SetPositionEND_cm(EVector3D vec)
        {
            SetPositionEND_cm(vec.x, vec.y, vec.z);
        }

        public void SetPositionEND_cm(double e, double n, double d)
        {
            // Centimetres are converted to metres; for example, 12345 cm becomes 123.45 m.
            Position = new EVector3D(e / 100, n / 100, d / 100);
        }

        /// <summary>
        /// Inverse of SetPositionEND_cm: an easting of 123.45 m becomes 12345 cm. The result is
        /// used as the draw centre, for the track position and as the pick point.
        /// </summary>
        public EVector3D GetPositionEND_cm()
        {
            return new EVector3D(Easting * 100, Northing * 100, Depth * 100);
        }

        public LinkedPosition Position_m { get { return position_m; } }
        public bool ShowAxises { get { return m_bShowAxises; } set { m_bShowAxises = value; } }
        /// <summary>
        /// Text for the grid's Model field. It is "&lt;NONE&gt;" when nothing is attached;
        /// otherwise it is the model label, with " (NOT FOUND)" added when the model reports itself
        /// invalid.
        /// </summary>
        public string Model { get { if (m_Object == null) return "<NONE>"; string s = m_Object.GetLabel(); if (!m_Object.IsValid()) s += " (NOT FOUND)"; return s; } }
        /// <summary>
        /// A property despite its field-style name. It reads and writes the target of object_wr, so
        /// assigning it does not go through AttachObject and raises no change.
        /// </summary>
        public NM3DObject m_Object { get { return object_wr.Target; } set { object_wr.Target = value; } }
        public bool Visible { get { return m_bVisible; } set { m_bVisible = value; } }
        public bool ClusterLabels { get { return clusterLabels; } set { clusterLabels = value; } }
        public bool ShowName { get { return m_bShowName; } set { m_bShowName = value; } }

        /// <summary>
        /// The grid binds its Track checkbox to this property by name. DrawTrack,
        /// GetContextMenuItems and OnContextMenuCommand all read it, so the position of the context
        /// menu entries shifts when it changes.
        /// </summary>
        public bool DrawTracks { get { return m_bDrawTracks; } set { int i = -1; OnPropertyChanged(ref i); m_bDrawTracks = value; } }

        /// <summary>
        /// String form of the track length for the grid. Parsing starts from the current length,
        /// and the result goes through m_nTrackLength_min, whose setter ignores an unchanged value.
        /// </summary>
        public string TrackLength { get { return EUtil.Format(m_nTrackLength_min, "min"); } set { int i = m_nTrackLength_min; EUtil.Parse(value, ref i); m_nTrackLength_min = i; } }

        /// <summary>
        /// Reads only the first ring. With no rings, both this and Radius_m fall back to zero, and
        /// GetOutline treats a zero radius as having no ellipse.
        /// </summary>
        public EVector3D Ellipse_m => Ellipses.FirstOrDefault()?.Ellipse_m ?? new EVector3D(0, 0, 0);
        /// <summary>
        /// Returns the list itself, not a copy, so sorting in EllipseProperties and removal in
        /// OnRemoveEllipse act directly on m_Ellipses.
        /// </summary>
        public List<Ellipse> Ellipses => m_Ellipses;

        public double Radius_m => Ellipses.FirstOrDefault()?.Radius_m ?? 0;

        /// <summary>
        /// Attempts to load a 3DS from the filePath.
        /// If successful, the created object is added to the DataTree.
        /// </summary>
        /// <param name="filepath"></param>
        public void Attach3DModel(string filepath)
        {
            // A blank or whitespace path detaches the model. Otherwise the loader's result is
            // stored as it is. Unlike AttachObject, this does not look the model up by GUID,
            // update the revision or refresh views. Both paths raise a property change.
            int i = 0;
            if (string.IsNullOrWhiteSpace(filepath))
            {
                m_Object = null;
                OnPropertyChanged(ref i);
                return;
            }
            m_Object = NM3DObject.Load3DModelInfo(filepath, null, NM3DObject.ImportOptions.Target);
            OnPropertyChanged(ref i);
        }

        /// <summary>
        /// A null or empty GUID detaches the model. Otherwise the model manager's object for that
        /// GUID replaces m_Object. AttachObject calls this right after setting m_Object, so the
        /// manager's instance is the one kept.
        /// </summary>
        public void AssignGObject(string guid)
        {
            if (string.IsNullOrEmpty(guid)) m_Object = null;
            else m_Object = GlobalSingleton.DataModel.get3DModelManager(true).GetObjectByGUID(guid);
        }

        public bool IsReady() { return true; }

        /// <summary>
        /// Access the links directly (to allow live updates like "100 Northing" etc.)
        /// </summary>
        public EVector3D Position
        {
            get { return position_m.val; }
            // Outside code cannot call this setter, so it moves the object through SetPosition or
            // SetPositionEND_cm. SetPosition writes the components without publishing to live
            // data; this setter publishes them.
            protected set
            {
                position_m.X = value.x;
                // Each component is pushed to live data as it is set, then the whole position is
                // pushed once after all three are set.
                if (addToLiveData())
                    _liveDataHandler.AddData(this, value.x, "Easting", LiveDataName, "m");
                position_m.Y = value.y;
                if (addToLiveData())
                    _liveDataHandler.AddData(this, value.y, "Northing", LiveDataName, "m");
                position_m.Z = value.z;
                if (addToLiveData())
                    _liveDataHandler.AddData(this, value.z, "Depth", LiveDataName, "m");

                if (addToLiveData())
                    _liveDataHandler.AddPosition(this, value, "Position", LiveDataName);
            }
        }

        public string Name
        {
            get { return EModel.Name; }
            set { EModel.Name = value; }
        }

        /// <summary>
        /// Heading in degrees, published as "Gyro" with a degree unit. The setter is protected; the
        /// Animator, ApplyRotation, onRelocateToTarget and the constructor write through it.
        /// </summary>
        public double Gyro
        {
            get { return m_dG_deg.val; }
            protected set
            {
                m_dG_deg.val = value;
                if (addToLiveData())
                    _liveDataHandler.AddData(this, value, "Gyro", LiveDataName, "°");
            }
        }
        public double Roll
        {
            get { return m_dR_deg.val; }
            private set
            {
                m_dR_deg.val = value;
                if (addToLiveData())
                    _liveDataHandler.AddData(this, value, "Roll", LiveDataName, "°");
            }
        }
        public double Pitch
        {
            get { return m_dP_deg.val; }
            private set
            {
                m_dP_deg.val = value;
                if (addToLiveData())
                    _liveDataHandler.AddData(this, value, "Pitch", LiveDataName, "°");
            }
        }

        /// <summary>
        /// Easting coordinate
        /// </summary>
        public double Easting { get { return position_m.X; } }
        /// <summary>
        /// Northing coordinate
        /// </summary>
        public double Northing { get { return position_m.Y; } }
        /// <summary>
        /// Depth coordinate
        /// </summary>
        public double Depth { get { return position_m.Z; } }

        /// <summary>
        /// Color of the Object sphere.  
        /// </summary>
        public Color WPColor
        {
            get { return m_WPColor; }
            set { m_WPColor = value; }
        }
        /// <summary>
        /// Color of the text in the wateroint label.
        /// </summary>
        public Color WPLabelColor
        {
            get { return m_WPLabelColor; }
            set { m_WPLabelColor = value; }
        }
        /// <summary>
        /// Lifetime in minutes of the track, drawn if m_bDrawTracks is set to TRUE
        /// </summary>
        protected int m_nTrackLength_min
        {
            get { return _m_nTrackLength_Min; }
            set
            {
                // An unchanged value returns early, so the history time is not reset and no change
                // is raised.
                if (value == _m_nTrackLength_Min)
                {
                    return;
                }
                _m_nTrackLength_Min = value;
                // Live history always keeps at least 5 minutes. A 3-minute track keeps 300 s, and
                // a 10-minute track keeps 600 s.
                if (_m_nTrackLength_Min > 5)
                {
                    _liveDataHandler.SetHistoryTime<EVector3D>(this, "Position", _m_nTrackLength_Min * 60);
                }
                else
                {
                    _liveDataHandler.SetHistoryTime<EVector3D>(this, "Position", 60 * 5);
                }

                int i = 0;
                OnPropertyChanged(ref i);
            }
        }
        /// <summary>
        /// SetEllipse and OnChangedRingCount go through this property. AddEllipse, setRadius,
        /// OnRemoveEllipse and Serialize write ringCount directly.
        /// </summary>
        protected int RingCount
        {
            get => ringCount;
            // Negative counts are clamped to 0.
            set => ringCount = value >= 0 ? value : 0;
        }

        public override bool SupportsAttributes()
        {
            return true;
        }

        /// <summary>
        /// The sea floor distance attribute is always offered. Safety zones need their program
        /// feature. Ghost button targets need the Uca application type and also either a Vessel or
        /// ghost button support. CMG lines and heading lines are offered only for Vessel.
        /// </summary>
        protected override void addAttributeMenu(ToolStripItemCollection m)
        {
            m_Attributes.addNewMenuEntry(m, SeaFloorDistanceAttribute.s_GetMenuName(), typeof(SeaFloorDistanceAttribute));

            if (DataModel.CheckProgramFeature(false, DataModel.programFeatures.SafetyZones))
                m_Attributes.addNewMenuEntry(m, SafetyZone2.s_GetMenuName(), typeof(E3DLinkSafetyZone));

            if (GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.Uca)
            {
                if (this is Vessel || HasGhostButtonSupport())
                    m_Attributes.addNewMenuEntry(m, GhostButtonTargetAttribute.s_GetMenuName(), typeof(GhostButtonTargetAttribute));
            }
            
            if (this is Vessel)
                m_Attributes.addNewMenuEntry(m, CmgLineAttribute.s_GetMenuName(), typeof(CmgLineAttribute));
            if (this is Vessel)
                m_Attributes.addNewMenuEntry(m, HeadingLineAttribute.s_GetMenuName(), typeof(HeadingLineAttribute));
        }

        #region GUI
        /// <summary>
        /// Filled by GetMouseTouchPointAfterMouseStoppedMoving and read by drawCursorText. They are
        /// overwritten only when a model is attached, so otherwise they keep the last pick's
        /// values.
        /// </summary>
        EVector3D touchedPoint;
        Dictionary<string, string> hoverText;
        /// <summary>
        /// Asks the attached model to hit-test using this object's current position and angles,
        /// wrapped in a WaypointManipulation. A hit returns the touched point with this object as
        /// its owner. Without a model, or when nothing is hit, the result is null.
        /// </summary>
        public override TouchedObject GetMouseTouchPointAfterMouseStoppedMoving(GLParameters glp)
        {
            NM3DObject o = object_wr?.Target;
            if (o != null)
            {
                Models3D.E3DModelUtilities.WaypointManipulation wpLocation = new Models3D.E3DModelUtilities.WaypointManipulation(Easting, Northing, Depth, Pitch, Roll, Gyro);
                o.RetrieveTouchedPointAndInfo(glp, out hoverText, ref touchedPoint, wpLocation);
                if (touchedPoint != null)
                {
                    return new TouchedObject(touchedPoint, this, null);
                }
            }
            return null;
        }

        public override void drawTouchOverlays(GLParameters glp)
        {
            base.drawTouchOverlays(glp);

            drawCursorText(glp);
        }

        /// <summary>
        /// Translates to the touched point relative to the camera target, because all drawing here
        /// is target-relative. It then prints the name, a separator and the model's hover key-value
        /// pairs. Nothing is drawn unless track overlays are enabled and a pick has supplied both
        /// text and point.
        /// </summary>
        private void drawCursorText(GLParameters Glp)
        {
            if (!Glp.StaticPar.DrawTrackOverlay) return;
            if (hoverText == null || touchedPoint == null) return;

            EVector3D p = Glp.Camera.TargetENZ_cm;
            eGl.PushMatrix();
            eGl.glTranslate(touchedPoint.x - p.x, touchedPoint.y - p.y, touchedPoint.z - p.z);

            HoverTextFormatter hoverFormatter = new HoverTextFormatter();
            hoverFormatter.add("Name", GetLabel());
            hoverFormatter.addSeparator();
            foreach (var kv in hoverText)
            {
                hoverFormatter.add(kv.Key, kv.Value);
            }

            Glp.DrawStringPost(hoverFormatter.tostring(), -1, -1, true, true);
            eGl.PopMatrix();
        }
        #endregion

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. The position and
        /// angles used are the ones at enumeration time. A missing handler or a null result yields
        /// an empty sequence.
        /// </summary>
        public IEnumerable<CameraCoveragePoint> GetCameraCoveragePointsByBoundingBox(EBoundingBox bbox)
        {
            NM3DObject o = object_wr?.Target;
            if (o != null)
            {
                Models3D.E3DModelUtilities.WaypointManipulation wpManip = new Models3D.E3DModelUtilities.WaypointManipulation(Easting, Northing, Depth, Pitch, Roll, Gyro);
                List<CameraCoveragePoint> pointsByBBox = o.modelHandler?.GetCameraCoveragePointsByBoundingBox(bbox, wpManip);

                foreach (CameraCoveragePoint p in pointsByBBox ?? new List<CameraCoveragePoint>())
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// Forwards to the model handler; it does nothing when there is no model or handler.
        /// </summary>
        public void RefreshNodesCache()
        {
            NM3DObject o = object_wr?.Target;
            if (o == null) return;
            o.modelHandler?.RefreshNodesCache();
        }

        /// <summary>
        /// Colours the model from the given records, refreshes it and returns the handler's
        /// accumulated count. It returns 0 and leaves the colours unchanged when there is no model,
        /// handler or structure.
        /// </summary>
        public long UpdateCamCoverageColoring(IEnumerable<CameraCoveragePoint> records)
        {
            NM3DObject o = object_wr?.Target;
            E3DModelHandler handler = o?.modelHandler;
            if (handler != null && handler.Structure != null)
            {
                long accumulatedRecordCount = handler.UpdateColoring(records);
                o.RefreshColor();
                return accumulatedRecordCount;
            }
            return 0;
        }

        /// <summary>
        /// Moves to the object first, then zooms the global camera to the transformed model box.
        /// GetBoundingBox gives an empty box when no model is attached.
        /// </summary>
        public void Focus()
        {
            onMoveTo();

            GlobalSingleton.glp?.Camera?.ZoomTo(GetBoundingBox());
        }

        /// <summary>
        /// Total point count of the model's structure. It is 0 when the model, handler or structure
        /// is missing.
        /// </summary>
        public long GetAvailablePoints()
        {
            NM3DObject o = object_wr?.Target;
            if (o != null)
            {
                Model3DStructure structure = o.modelHandler?.Structure;
                if (structure == null) return 0;
                else return structure.GetTotalAmountOfPoints();
            }
            return 0;
        }

        /// <summary>
        /// Box around the model's eight transformed corners, in cm. Without a model or handler, an
        /// empty box is returned. draw3DModel's clip test, Focus and SelectPoints all receive this
        /// box.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox bbox = new EBoundingBox();
            if (m_Object == null || m_Object.modelHandler == null)
            {
                return new EBoundingBox();
            }
            double[] _corners_cm = GetTransformedCornersFrom3DModelWorldBox_cm();
            bbox.Add(_corners_cm);

            return bbox;
        }

        /// <summary>
        /// The caller must make sure m_Object and its modelHandler exist, because both are used
        /// here without checks. The world box corners in cm are mapped through a coordinate system
        /// that is rotated by the three angles and then moved to the position, using TransformC2P.
        /// </summary>
        private double[] GetTransformedCornersFrom3DModelWorldBox_cm()
        {
            ECoordSystem3D transformationMatrix = new ECoordSystem3D();
            // Rotation is applied in the order heading, pitch, roll, then moved to the position in
            // cm. The 8 box corners take 24 doubles (x, y, z each).
            transformationMatrix.Rotate(Gyro, transformationMatrix.Z);
            transformationMatrix.Rotate(Pitch, transformationMatrix.X);
            transformationMatrix.Rotate(Roll, transformationMatrix.Y);
            // The position is converted to cm to match the units of the model's world box.
            var pos_x_cm = Easting * 100;
            var pos_y_cm = Northing * 100;
            var pos_z_cm = Depth * 100;
            transformationMatrix.Move(pos_x_cm, pos_y_cm, pos_z_cm);
            double[] cornerPoints_coord = new double[24];
            double[] cornerPoints_transformed = new double[24];
            m_Object.modelHandler.worldBox_cm.GetCorners(cornerPoints_coord);
            transformationMatrix.TransformC2P(cornerPoints_coord, cornerPoints_transformed);
            return cornerPoints_transformed;
        }

        /// <summary>
        /// Links the whole position to another object's position, clears linked history so samples
        /// from the old source are dropped, and raises a change. Init passes this object itself.
        /// </summary>
        public void SetPositionLink(E3DLink newPositionLink)
        {
            position_m.setLink(newPositionLink.position_m);
            ResetLiveDataHistory();
            int i = 0;
            OnPropertyChanged(ref i);
        }

        /// <summary>
        /// Writes the three components directly and raises a change. Unlike the Position setter, it
        /// publishes nothing to live data. onEditPosition calls it, and subclasses may override it.
        /// </summary>
        public virtual void SetPosition(EVector3D newPosition_m)
        {
            position_m.X = newPosition_m.X;
            position_m.Y = newPosition_m.Y;
            position_m.Z = newPosition_m.Z;
            int i = 0;
            OnPropertyChanged(ref i);
        }

        /// <summary>
        /// Called after each position link change and by the position editor's onChanged event. It
        /// does nothing for objects whose addToLiveData returns false.
        /// </summary>
        private void ResetLiveDataHistory()
        {
            if (!addToLiveData())
            {
                return;
            }
            // History is cleared only for linked positions, so old samples from the previous
            // source do not mix with the new one.
            if (position_m.isLinked())
            {
                _liveDataHandler.Clear(this, "Position");
                _liveDataHandler.Clear(this, "Position.Easting");
                _liveDataHandler.Clear(this, "Position.Northing");
                _liveDataHandler.Clear(this, "Position.Depth");
            }
        }

        /// <summary>
        /// Relinks only the easting component. getLink hands out the three component links, so one
        /// can be pointed elsewhere without touching the others. The northing and depth methods
        /// below follow the same pattern.
        /// </summary>
        public void SetEastingLink(ENMSelectable dataProvider, string dataName = "Position.Easting")
        {
            position_m.getLink(out LinkedDouble dE, out LinkedDouble dN, out LinkedDouble dD);
            dE.setLink(dataProvider, dataName);
            ResetLiveDataHistory();
            int i = 0;
            OnPropertyChanged(ref i);
        }

        public void SetNorthingLink(ENMSelectable dataProvider, string dataName = "Position.Northing")
        {
            position_m.getLink(out LinkedDouble dE, out LinkedDouble dN, out LinkedDouble dD);
            dN.setLink(dataProvider, dataName);
            ResetLiveDataHistory();
            int i = 0;
            OnPropertyChanged(ref i);
        }

        public void SetDepthLink(ENMSelectable dataProvider, string dataName = "Position.Depth")
        {
            position_m.getLink(out LinkedDouble dE, out LinkedDouble dN, out LinkedDouble dD);
            dD.setLink(dataProvider, dataName);
            ResetLiveDataHistory();
            int i = 0;
            OnPropertyChanged(ref i);
        }

        /// <summary>
        /// Angle links do not clear live history, unlike the position links.
        /// </summary>
        public void SetGyroLink(ENMSelectable dataProvider, string dataName = "Gyro")
        {
            m_dG_deg.setLink(dataProvider, dataName);
            int i = 0;
            OnPropertyChanged(ref i);
        }

        /// <summary>
        /// Links to an existing LinkedDouble directly, instead of to a provider and a name.
        /// </summary>
        public void SetGyroLink(LinkedDouble value)
        {
            m_dG_deg.setLink(value);
            int i = 0;
            OnPropertyChanged(ref i);
        }

        public void SetRollLink(ENMSelectable dataProvider, string dataName = "Roll")
        {
            m_dR_deg.setLink(dataProvider, dataName);
            int i = 0;
            OnPropertyChanged(ref i);
        }

        public void SetPitchLink(ENMSelectable dataProvider, string dataName = "Pitch")
        {
            m_dP_deg.setLink(dataProvider, dataName);
            int i = 0;
            OnPropertyChanged(ref i);
        }

        /// <summary>
        /// The position, age and label flags are stored without raising a change. The depth and
        /// track flags raise one, and depth returns early when the value is unchanged.
        /// </summary>
        public virtual void SetDrawPosition(bool bDrawPosition) { m_bDrawPosition = bDrawPosition; }
        public virtual void SetDrawDepth(bool bDrawDepth)
        {
            if (bDrawDepth == m_bDrawDepth) return;
            m_bDrawDepth = bDrawDepth;
            int i = 0;
            OnPropertyChanged(ref i);
        }
        public virtual void SetDrawAge(bool bDrawAge) { m_bDrawAge = bDrawAge; }
        public virtual void SetDrawLabel(bool bDrawLabel) { m_bDrawLabel = bDrawLabel; }
        public virtual void SetDrawTracks(bool bDrawTracks)
        {
            m_bDrawTracks = bDrawTracks;
            int i = 0;
            OnPropertyChanged(ref i);
        }
        /// <summary>
        /// Goes through the property, so an unchanged value is ignored and a new one updates the
        /// live history time.
        /// </summary>
        public virtual void SetTrackLengthInMin(int iTrackLengthInMin) { m_nTrackLength_min = iTrackLengthInMin; }

        /// <summary>
        /// Checked before every live data write and before history is cleared. It returns true
        /// here; subclasses may return false to keep their values out of the handler.
        /// </summary>
        protected virtual bool addToLiveData() { return true; }

        #region Track Drawing
        /// <summary>
        /// Holds the recorded track and is saved with the object. DrawTrack creates a new one if
        /// this is null.
        /// </summary>
        TrackDrawing trackdrawing = new TrackDrawing();
        private partial class TrackDrawing : ESerializable, dynamicGridContent.IPropertyHost
        {
            public bool IgnoreTimeLimit = false;
            List<DateTime> trackt = new List<DateTime>();
            List<EVector3D> track = new List<EVector3D>();

            public void Clear()
            {
                track.Clear();
                trackt.Clear();
            }

            /// <summary>
            /// Points are stored as a plain list. Times are stored as text separated by ';',
            /// converted by the ToString and FromString pair below, whose format keeps all seven
            /// fractional digits of a DateTime.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeList(ref track, "TrackPoints");

                ser.SerializeList<DateTime>(ref trackt, "TrackTimes",
                new Func<DateTime, string>(ToString),
                new Func<string, DateTime>(FromString),
                ';');
            }

            private DateTime FromString(string arg)
            {
                try
                {
                    // Unparseable times load as DateTime.MinValue instead of failing the whole
                    // file.
                    return DateTime.ParseExact(arg, "yyyy-MM-ddTHH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }

            /// <summary>
            /// Invariant culture keeps the saved text the same on every machine, so FromString can
            /// parse it with the same format.
            /// </summary>
            private string ToString(DateTime arg)
            {
                return arg.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture);
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }

            public string GetTypeName()
            {
                return "TrackDrawing";
            }

            /// <summary>
            /// Makes this TrackDrawing the grid's client so the checkbox binds to its field by
            /// name. The caller sets the client back to the E3DLink afterwards.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.currentClientObject = this;
                dgc.addBool("Ignore Time Limit", "IgnoreTimeLimit", "");
            }
        }

        /// <summary>
        /// Draws only while tracks are enabled. It passes the track length in minutes, the line
        /// style and the current position in metres (the cm position times 0.01).
        /// </summary>
        public void DrawTrack(GLParameters Glp)
        {
            if (!DrawTracks) return;
            if (trackdrawing == null) trackdrawing = new TrackDrawing();

            trackdrawing.DrawGL(Glp, m_nTrackLength_min, TrackStyle, GetPositionEND_cm() * 0.01);
        }
        #endregion

        public override void OnRemoved(SelroNor.ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
        }

        /// <summary>
        /// Adds easting, northing and depth sort keys after the base ones. The lambdas read the
        /// current values each time they run.
        /// </summary>
        public override List<SortingMethod> GetSortingMethods()
        {
            var ret = base.GetSortingMethods() as List<SortingMethod>;
            ret.AddRange(new List<SortingMethod>()
            {
                new SortingMethod("Easting", ()=>{ return Easting; }),
                new SortingMethod("Northing", ()=>{ return Northing; }),
                new SortingMethod("Depth", ()=>{ return Depth; })
            });
            return ret;
        }

        /// <summary>
        /// Records the current time as the new track start and empties the stored points and times.
        /// </summary>
        public void OnClearTrack()
        {
            m_TrackStartTime = DateTime.Now;
            if (null != trackdrawing) trackdrawing.Clear();
        }

        /// <summary>
        /// Returns true if the object shoud be added to the Livedata setup view, and inlcuded in any live data logging. 
        /// Used to avoid having to many live data objects, especially at start up,
        /// when there will normaly be many objects.
        /// </summary>
        /// <returns></returns>
        public virtual bool HasLiveDataSupport()
        {
            return true;
        }
        /// <summary>
        ///  Returns false for Trails, Waypoints etc. true for objects that have dynamic properties like motions etc.
        ///  Currently used in the "Export motions" command the button will be shown only for objects with motions.
        /// </summary>
        /// <returns></returns>
        protected virtual bool HasMotionDataSupport()
        {
            return true;
        }
        /// <summary>
        /// Returns true for VesselCAST objects that has ghost button support.
        /// </summary>
        public virtual bool HasGhostButtonSupport()
        {
            return false;
        }

        /// <summary>
        /// Members are named by string here, so these strings must match the field and property
        /// names they edit. With live data support, position and angles appear as editable links;
        /// without it, they are read-only values taken when the grid is built.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Show name", "m_bShowName", "");
            dgc.addBool("Cluster labels", "clusterLabels", "");
            dgc.addBool("Show axises", "m_bShowAxises", "");
            dgc.addColor("Color", "WPColor", "Color of waypoint sphere");
            dgc.addColor("Label Color", "WPLabelColor", "Color of waypoint label");

            dgc.addCategory("Position");
            if (HasLiveDataSupport())
            {
                // Passing position_m by ref lets the editor work on this object's own position.
                // Each edit clears linked history through onChanged.
                LinkedPositionEditor p = dgc.addLinkedPositionWithXYZUnit("Position", ref position_m);
                p.onChanged += ResetLiveDataHistory;
            }
            else
            {
                dgc.addDoubleWithXYUnitReadOnly("Easting", position_m.X);
                dgc.addDoubleWithXYUnitReadOnly("Northing", position_m.Y);
                dgc.addDoubleWithZUnitReadOnly("Depth", position_m.Z);
            }
            
            if (HasMotionDataSupport())
            {
                dgc.addCategory("Orientation");
                if (HasLiveDataSupport())
                {
                    dgc.addDoubleLiveDataLinked("Heading", m_dG_deg, "deg", "Heading");
                    dgc.addDoubleLiveDataLinked("Roll", m_dR_deg, "deg", "Roll");
                    dgc.addDoubleLiveDataLinked("Pitch", m_dP_deg, "deg", "Pitch");
                }
                else
                {
                    dgc.addDoubleReadOnly("Heading", m_dG_deg.val, "deg", 1, "Heading");
                    dgc.addDoubleReadOnly("Roll", m_dR_deg.val, "deg", 1, "Roll");
                    dgc.addDoubleReadOnly("Pitch", m_dP_deg.val, "deg", 1, "Pitch");
                }
            }

            dgc.addCategory("Track");
            dynamicEntry de = dgc.addBool("Track", "DrawTracks",
                "Draw track of each object as a polyline. The length of the track line (in time) is defined below.");
            // Toggling tracks reselects the object so the grid rebuilds, and shows or hides the
            // track fields.
            de.onChanged += delegate ()
            {
                Select(this);//just to refresh the grid
                return;
            };
            if (DrawTracks)
            {
                trackdrawing.GetDynamicGrid(dgc);
                // TrackDrawing adds its checkbox with itself as the client. The client is then set
                // back to this object, so the track length and style bind here.
                dgc.currentClientObject = this;
                // The track length field is hidden while the time limit is ignored.
                if (!trackdrawing.IgnoreTimeLimit)
                {
                    dgc.addInt("Track Length", "TrackLength", "min",
                        1, "Length of the track drawn after the object.");
                }
                dgc.addClass(TrackStyle);
            }

            dgc.addCategory("Ellipses");
            // The button text comes from dsr, which gives the current ring count.
            dgc.addTextButton("Edit Ellipses", dsr, OnEditEllipses);

            dgc.addCategory("3D Object");
            dgc.addBool("Shadow", "m_bShadow", " ");
            dgc.addString("Model", "Model", "");

            // The constant scale option is shown only while a flat shape is loaded.
            if (shapeFlat != null)
            {
                dgc.addCategory("Shape object");
                dgc.addBool("Constant Scale", "shapeObjectConstantScaleSize", "Choose if scale of shape object should stay fixed no matter the zoom level.");
            }

            AddAttributeToDynamicGrid(dgc);
        }
        /// <summary>
        /// Returns the ring count as text; the null-conditional turns a null list into an empty
        /// string.
        /// </summary>
        string dsr()
        {
            return Ellipses?.Count + "";
        }

        /// <summary>
        /// Opens an ellipse form whose host calls EllipseProperties with the XYZ fields shown.
        /// </summary>
        void OnEditEllipses()
        {
            EllipseSettings s = new EllipseSettings(this);
            AutoForm af = new AutoForm(s, "Ellipse Properties", 300);
            af.Show(GlobalSingleton.MF, true);
        }

        /// <summary>
        /// Called by the Remove Ellipse buttons that EllipseProperties creates.
        /// </summary>
        public void OnRemoveEllipse(Ellipse e)
        {
            if (e != null)
                Ellipses.Remove(e);
            // The count drops even when e is null, and RingCount clamps it at 0.
            ringCount--;
            OnChangedRingCount();
        }

        /// <summary>
        /// Rings are removed from the end of the list, so the earlier ones keep their sizes. The
        /// method ends by refreshing views so the new rings are drawn.
        /// </summary>
        private void OnChangedRingCount()
        {
            // The list is trimmed or padded to RingCount. New rings start with radius 0.
            while (m_Ellipses.Count > RingCount)
            {
                m_Ellipses.Remove(m_Ellipses.Last());
            }

            while (m_Ellipses.Count < RingCount)
            {
                m_Ellipses.Add(new Ellipse(this, 0));
            }

            // Colours run from inner to outer. One ring is red, two rings are green then red, and
            // three rings are green, dark orange and red.
            if (ringCount == 0) return;
            m_Ellipses[0].Color = Color.Red;
            Ellipse e = m_Ellipses.LastOrDefault();
            if (m_Ellipses.Count >= 2)
            {
                m_Ellipses[0].Color = Color.Green;
                if (e != null) e.Color = Color.Red;
            }

            // With four or more rings, the rings between the first and the last keep whatever
            // colour they already had.
            if (m_Ellipses.Count == 3)
            {
                if (e != null) e.Color = Color.Red;
                m_Ellipses[1].Color = Color.DarkOrange;
                m_Ellipses[0].Color = Color.Green;
            }
            Refresh(this);
        }

        /// <summary>
        /// Form host that reaches its E3DLink through an NMReference and builds the form by calling
        /// EllipseProperties with the XYZ fields shown.
        /// </summary>
        public class EllipseSettings : AutoForm.Host
        {
            public NMReference<E3DLink> ownerRef = new NMReference<E3DLink>();
            public EllipseSettings(E3DLink e)
            {
                this.ownerRef.Target = e;
            }
            public void ExposeGui(AutoControl.Handler v)
            {
                ownerRef.Target.EllipseProperties(v, true);
            }
        }

        /// <summary>
        /// Called by EllipseSettings.ExposeGui. Each ring adds its own editor rows and then a
        /// Remove button. After all rings, one Add button calls AddEllipse.
        /// </summary>
        public void EllipseProperties(AutoControl.Handler v, bool showEllipseXyz)
        {
            // Sorting by radius makes the form indices follow ring size, innermost first.
            Ellipses.Sort((Ellipse a, Ellipse b) => { return a.Radius_m.CompareTo(b.Radius_m); });
            for (int i = 0; i < Ellipses.Count; i++)
            {
                Ellipse e = Ellipses[i];
                e.AutoFormEditEllipse(v, i, showEllipseXyz);
                // The index is copied so each button's delegate keeps its own value, not the
                // loop's final one.
                int ind = i;
                v.Button("Remove Ellipse", delegate ()
                {
                    // The count check stops a stale button from removing after the list has
                    // shrunk.
                    if (Ellipses.Count > ind)
                        OnRemoveEllipse(e);
                });
            }

            v.Section("Add", false);
            v.Button("Add Ellipse", AddEllipse);
            v.Separator("end");
        }

        #region Animate along line
        /// <summary>
        /// Moves its E3DLink along a chosen line. The form picks the line and the speed, and
        /// onTick, driven by the data model timer, advances a distance along the route and writes
        /// position and heading.
        /// </summary>
        private class Animator : AutoForm.Host, DataModel.TimerTarget
        {
            ENMSelectable line = null;
            E3DLink wp = null;
            bool play = false;
            double speed = 0; // meters pr second
            double pos = 0;
            /// <summary>
            /// Rebuilt from the line whenever its hash changes; both are null when no line is
            /// chosen.
            /// </summary>
            List<EVector3D> route;
            List<double> dal;
            /// <summary>
            /// newLineCheck tracks the line's hash. posDirty tracks the distance and the line
            /// label, so position is written only when one of them changed.
            /// </summary>
            DirtyCheck newLineCheck = new DirtyCheck();
            DirtyCheck posDirty = new DirtyCheck();
            #region GUI
            public Animator(E3DLink wp)
            {
                this.wp = wp;
            }
            /// <summary>
            /// The Line row shows the selected line's label, and its button opens a selector that
            /// writes into the line field by ref. The order of the Movement buttons must match the
            /// ids that buttonClicked tests.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Line", new string[] { "..." }, delegate () { return ObjectSelector.getLabel(line); },
                    delegate (int i) { ObjectSelector.selectLine(ref line); });
                v.Buttons("Movement", new string[] { "<", ">", "|<", ">|", play ? "PAUSE" : "PLAY", "RESTART" },
                    buttonClicked);
                v.Double("Speed", ref speed, "m/s", 1);
            }
            private void buttonClicked(int id)
            {
                // The id is post-decremented at each test, so exactly one line matches: 0 slows, 1
                // speeds up, 2 and 3 step back or forward by 100 × speed, 4 toggles play, 5
                // restarts at the line start.
                if (id-- == 0) speed -= 0.1;
                if (id-- == 0) speed += 0.1;
                if (id-- == 0) pos -= 100 * speed;
                if (id-- == 0) pos += 100 * speed;
                if (id-- == 0) play = !play;
                if (id-- == 0) pos = 0;
            }
            #endregion

            public void onTick()
            {
                // A new or edited line changes the hash. The route and cumulative distances are
                // then rebuilt and the position restarts at 0.
                newLineCheck.begin();
                newLineCheck.add(line == null ? 0 : line.getPolylineCollectionHash());
                if (newLineCheck.isDirty())
                {
                    if (line == null)
                    {
                        route = null;
                        dal = null;
                        pos = 0;
                    }
                    else
                    {
                        route = line.getPolylineCollectionLine();
                        dal = Geometry.calculateDal(route);
                        pos = 0;
                    }
                }

                // Each tick advances the distance by a hundredth of the speed; at 2 m/s that is
                // 0.02 per tick. The distance only moves while playing on a valid route.
                if (route != null && play) pos += speed * 0.01;

                posDirty.begin();
                posDirty.add(pos);
                // The label is part of the check, so switching to another line redraws even when
                // the distance is unchanged.
                posDirty.add(line == null ? null : line.GetLabel());
                if (posDirty.isDirty())
                {
                    EVector3D p = Geometry.PointAlongLine(route, dal, pos);
                    if (p != null)
                    {
                        // Heading comes from the point 10 × speed further along the route, so the
                        // object faces along its direction of travel. At speed 0 that point equals
                        // p and the direction is a zero vector.
                        EVector3D dir = Geometry.PointAlongLine(route, dal, pos + 10 * speed) - p;
                        // Writing through the Position and Gyro setters publishes the new values
                        // to live data before every view is updated.
                        wp.Position = p;
                        wp.Gyro = dir.heading();
                        GlobalSingleton.updateAllViews();
                    }
                }
            }
        }
        #endregion

        #region Circular reference balancing
        /// <summary>
        /// Propergate the full path of the referenced file from the serializer into the WeakReference<NM3DObject> object_wr
        /// to indicate what external file(eg. 3ds file) that needs to be reloaded into the memory
        /// </summary>
        public class UpdatePropertiesFromFilePathToWeakReference : TimerTask
        {
            /// <summary>
            /// create fills the owner and the absolute path; execute runs later as a timer task.
            /// </summary>
            E3DLink owner;
            public string file;

            public static UpdatePropertiesFromFilePathToWeakReference create(E3DLink owner, string absPath)
            {
                UpdatePropertiesFromFilePathToWeakReference t = new UpdatePropertiesFromFilePathToWeakReference();
                t.file = absPath;
                t.owner = owner;
                return t;
            }

            public override void execute()
            {
                // The model is not reloaded when the same file is already attached; the comparison
                // ignores case.
                if (owner.m_Object != null && owner.m_Object.m_sFile != null && owner.m_Object != null && owner.m_Object.m_sFile.Equals(file, StringComparison.InvariantCultureIgnoreCase)) return;

                // Attach3DModel raises a property change, then the views showing the owner are
                // updated.
                owner.Attach3DModel(file);
                GlobalSingleton.updateAllViews(owner);
            }
        }
        #endregion

        #region Ellipse Functions
        /// <summary>
        /// Used for both saving and loading: each call reads into or writes from its argument
        /// depending on the direction, so the sequence of keys must stay the same both ways. Blocks
        /// that run only when loading handle the revision check, the empty model GUID, ellipse
        /// owners, legacy fields and reloading shapes.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            if (ser.IsLoading())
            {
                int revision = 0;
                ser.SerializeInt(ref revision, "RevisionNumber", 0);
                // When the stored revision differs from the current one, existing ellipses are
                // dropped before the list is read again, so they are not duplicated.
                if (RevisionNumber != revision)
                    m_Ellipses.Clear();
            }
            base.Serialize(ser);
            // Legacy UKC fields and the model-path timer task are handled before the current
            // fields are read.
            loadVariablesFromOldFormats(ser);
            LinkedPositionExtensions.LinkedPosition(ser, position_m, "Position", new EVector3D());
            // Keys such as "HEADING" differ from the property name Gyro. Changing a key would make
            // existing files load the default of 0.
            LinkedDoubleExtensions.LinkedDouble(ser, m_dG_deg, "HEADING", 0);
            LinkedDoubleExtensions.LinkedDouble(ser, m_dR_deg, "ROLL", 0);
            LinkedDoubleExtensions.LinkedDouble(ser, m_dP_deg, "PITCH", 0);
            ser.SerializeColor(ref m_WPColor, "Color", Color.White);
            ser.SerializeColor(ref m_WPLabelColor, "LabelColor", Color.FromArgb(20, 20, 20));
            // The current flag is used as the default, so a file without this key leaves it
            // unchanged.
            ser.SerializeBool(ref m_bDrawTracks, "DrawTracks", m_bDrawTracks);
            // Loading goes through the property rather than the field, so the live data history
            // time follows the loaded track length.
            int trackLength = m_nTrackLength_min;
            ser.SerializeInt(ref trackLength, "TrackLength", trackLength);
            m_nTrackLength_min = trackLength;
            ser.SerializeClass(TrackStyle, "AssosiatedTrackLine", true, null);
            ser.SerializeBool(ref m_bShowName, "ShowName", true);
            ser.SerializeBool(ref m_bShowAxises, "ShowAxises", true);
            ser.SerializeBool(ref clusterLabels, "ClusterLabels", true);
            if (ser.IsLoading())
            {
                // A stored empty GUID detaches any current model before the reference is read.
                Guid objectGuid = Guid.Empty;
                ser.SerializeGuid(ref objectGuid, "Object3D", Guid.Empty);
                if (objectGuid.Equals(Guid.Empty))
                    Attach3DModel(null);
            }
            // The model reference is read under the same "Object3D" key as the GUID above.
            ReferenceExtensions.SerializeReference<NM3DObject>(ser, object_wr, "Object3D");
            // Track points and times are stored among this object's own keys.
            trackdrawing?.Serialize(ser);
            ser.SerializeBool(ref m_bShadow, "Shadow", true);
            NMExtensions.SerializeFileAndCopyToProject(ser, ref shapeFileProfile, "PROFILESHAPE", NMExtensions.FileUse.Shared);
            NMExtensions.SerializeFileAndCopyToProject(ser, ref shapeFileFlat, "SHAPE3D", NMExtensions.FileUse.Shared);
            // The ring count is stored separately from the list and is read before it, with 0 as
            // the default.
            ser.SerializeInt(ref ringCount, "RingCount", 0);
            ser.SerializeList<Ellipse>(ref m_Ellipses, "Ellipses");
            // Serialized ellipses carry no owner, so it is restored here after loading.
            if (ser.IsLoading())
            {
                foreach (Ellipse e in m_Ellipses)
                    e.Owner = this;
            }
            // Must run after the Ellipses list is read. Older files that stored a single radius or
            // ellipse then replace the list with one ring.
            EllipseBackwardCompatibility(ser);
            if (ser.IsLoading())
            {
                // After loading, shapes are rebuilt from the stored paths: the flat shape at once,
                // and the profile shape through the command queue.
                setShapeProfile(shapeFileProfile);
                setShapeFlat(shapeFileFlat);
                // Resets extraOptions after loading so it matches the value set in the field
                // initialiser.
                TrackStyle.extraOptions = true;
            }
            ser.SerializeBool(ref shapeObjectConstantScaleSize, "shapeObjectConstantScaleSize", false);
        }

        /// <summary>
        /// Reads the legacy keys "RADIUS", "DrapeRadius", "FixedRadiusDepth" and "ELLIPSE" when
        /// loading. A legacy ellipse vector is applied after a legacy radius, so when both are
        /// present the vector replaces the ring.
        /// </summary>
        private void EllipseBackwardCompatibility(ESerializer ser)
        {
            if (!ser.IsLoading()) return;

            LinkedDouble radius = new LinkedDouble();
            LinkedDoubleExtensions.LinkedDouble(ser, radius, "RADIUS", 0);
            bool drapeRadius = true;
            ser.SerializeBool(ref drapeRadius, "DrapeRadius", true);
            double fixedRadiusDepth = 0;
            ser.SerializeDouble(ref fixedRadiusDepth, "FixedRadiusDepth", 0);
            EVector3D ellipse = null;
            ser.SerializeVector(ref ellipse, "ELLIPSE", null);

            // A zero legacy radius means none was stored, so the ring list is left as loaded.
            if (radius.val != 0)
                setRadius(radius);
            if (ellipse != null)
                SetEllipse(ellipse);

            Ellipse first = m_Ellipses.FirstOrDefault();
            if (first == null) return;
            // DrapeRadius defaults to true, so when a file lacks the key the first ring drapes.
            // This also applies to rings loaded from the current "Ellipses" list.
            first.DrapeEllipse = drapeRadius;
            // The old fixed radius depth is kept in Z of the first ellipse.
            if (first.Ellipse_m == null) return;
            first.Ellipse_m.Z = fixedRadiusDepth;
        }

        /// <summary>
        /// Increments the count, and OnChangedRingCount then appends a ring with radius 0, assigns
        /// colours and refreshes views.
        /// </summary>
        public void AddEllipse()
        {
            ringCount++;
            OnChangedRingCount();
        }
        
        /// <summary>
        /// Runs only when loading. It queues a timer task built from the serializer, then turns the
        /// old UKC keys into a SeaFloorDistanceAttribute carrying the stored offsets.
        /// </summary>
        public void loadVariablesFromOldFormats(ESerializer ser)
        {
            if (!ser.IsLoading()) return;
            
            GetDataModel().addTimerTask(UpdateFromFilePathToWeakReference.create(this, ser));

            bool b = false;
            // The outer test is on SerializeBool's return value and the inner one on the loaded
            // flag, so the offsets are read only when both are true.
            if (ser.SerializeBool(ref b, "UKCSHOWN", false))
            {
                if (b)
                {
                    double x = 0;
                    double y = 0;
                    double z = 0;
                    ser.SerializeDouble(ref x, "UKCX");
                    ser.SerializeDouble(ref y, "UKCY");
                    ser.SerializeDouble(ref z, "UKCZ");

                    SeaFloorDistanceAttribute a = new SeaFloorDistanceAttribute();
                    a.UKCShown = true;
                    a.UKCOffsetX = x;
                    a.UKCOffsetY = y;
                    a.UKCOffsetZ = z;
                    m_Attributes.AddAttribute(a);
                }
            }
        }
        #endregion

        #region Draw Objects in OPENGL
        /// <summary>
        /// Same cm position as GetPositionEND_cm. It is used by the manipulator, labels, the
        /// nearest-waypoint search and outlines.
        /// </summary>
        public override EVector3D GetCenterPositionENZ_cm() { return new EVector3D(Easting * 100, Northing * 100, Depth * 100); }
        protected virtual bool hasRelocateToTarget() { return true; }

        /// <summary>
        /// Create Waypoint appears only for a Vessel and Edit only for other objects. The shortcuts
        /// Y and P match the keys handled in OnKeyDown.
        /// </summary>
        public override void GetActions(ActionItems.ActionCollection ac)
        {
            base.GetActions(ac);
            ac.Add("Create Waypoint", DataModel.programFeatures.General, OnCreateVesselWaypoint).SetVisible(this is Vessel);
            ac.Add("Edit", DataModel.programFeatures.General, "Y", onEdit).SetVisible(!(this is Vessel));
            ac.Add("Relocate to Target", DataModel.programFeatures.General, onRelocateToTarget).SetVisible(hasRelocateToTarget());
            ac.Add("Enter position...", DataModel.programFeatures.General, "P", onEnterPosition);
        }

        /// <summary>
        /// The Attach menu depends on the 3D models folder, and both shape menus depend on the
        /// shapes folder. Clear Track, Animate and Runline Profile get no click handlers here;
        /// OnContextMenuCommand dispatches them by position.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            if (Directory.Exists(DataModel.get3DModelsDir())) addAttachMenu(items);
            if (Directory.Exists(DataModel.get2DShapesDir()))
            {
                addFlatShapeMenu(items);
                addAttach2DMenu(items);
            }
            if (DrawTracks) items.Add("Clear Track");

            items.Add("Animate along line..");

            addProfileToMenu(items);
            items.Add("Add Runline Profile");
        }

        /// <summary>
        /// The index must be consumed in the same order and count as the items added in
        /// GetContextMenuItems. That order is: Attach 3D Model when the folder exists, the two
        /// shape menus, Clear Track only while tracks are drawn, Animate, the waypoint profile
        /// menu, then Runline Profile.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            // The base consumes its own entries and returns the index that remains for the items
            // added here.
            nIndex = base.OnContextMenuCommand(nIndex);
            // Menus that have their own click handlers are only skipped here: one step for the 3D
            // model menu and two for the two shape menus.
            if (Directory.Exists(DataModel.get3DModelsDir())) nIndex--;
            if (Directory.Exists(DataModel.get2DShapesDir()))
            {
                nIndex--;
                nIndex--;
            }
            // Clear Track is only counted when DrawTracks is set, which matches the item being
            // added only in that case.
            if (DrawTracks) if (nIndex-- == 0) OnClearTrack();

            if (nIndex-- == 0)
            {
                onAnimateAlongLine();
            }

            // This skips the "Waypoint Profile To" entry, whose own dropdown items have their own
            // click handlers.
            nIndex--;
            if (nIndex-- == 0) onAddRunlineProfile();
            // Returns the leftover index so a caller can continue matching entries after these.
            return nIndex;
        }

        /// <summary>
        /// Copies position, angles, model and flat shape onto a new Waypoint and adds it to the
        /// current waypoint container. When there is no container, the new waypoint is dropped.
        /// </summary>
        public void OnCreateVesselWaypoint()
        {
            Waypoint newWaypoint = new Waypoint(new EVector3D(Easting, Northing, Depth), null)
            {
                Roll = Roll,
                Pitch = Pitch,
                Gyro = Gyro
            };

            if (m_Object != null)
            {
                newWaypoint.m_Object = m_Object;
            }

            if (shapeFileFlat != null)
            {
                newWaypoint.loadShapeFlat(shapeFileFlat, null);
            }

            WaypointFile wpFile = GlobalSingleton.DataModel.GetCurrentWaypointContainer();
            if (wpFile == null) return;
            wpFile.AddChild(newWaypoint);
            wpFile.Refresh(wpFile);
        }

        /// <summary>
        /// Creates a runline profile that refers to this object, with thickness 10, and registers
        /// it with the data model.
        /// </summary>
        void onAddRunlineProfile()
        {
            RunlineProfile rlp = new RunlineProfile();
            rlp.m_thickness = 10;
            rlp.reference.Target = this;
            GetDataModel().addProfile(rlp);
        }

        void onAnimateAlongLine()
        {
            Animator ai = new Animator(this);
            AutoForm f = new AutoForm(ai, "Fly Along Line", 300);
            // The animator ticks only while its form is open, and closing the form unregisters it.
            GlobalSingleton.DataModel.addTimerTarget(ai);
            f.FormClosed += delegate (object x, FormClosedEventArgs y)
            {
                GlobalSingleton.DataModel.removeTimerTarget(ai);
            };
            f.Show(GlobalSingleton.MF, false);
        }

        /// <summary>
        /// The base class handles the key first; only keys it does not handle reach the Y (edit)
        /// and P (enter position) shortcuts.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (base.OnKeyDown(e)) return true;
            if (e.KeyCode == Keys.Y) { onEdit(); return true; }
            if (e.KeyCode == Keys.P) { onEnterPosition(); return true; }
            return false;
        }

        protected virtual void onEnterPosition()
        {
            onEditPosition();
        }

        /// <summary>
        /// The camera target is in cm, and multiplying by 0.01 gives metres for the Position
        /// setter, which also publishes the new values.
        /// </summary>
        void onRelocateToTarget()
        {
            EVector3D p = GlobalSingleton.glp.Camera.TargetENZ_cm;
            Position = p * 0.01;
            int i = 1;
            OnPropertyChanged(ref i);
        }

        bool fileExistsInList(string fn, List<string> files)
        {
            // The leading backslash makes "a.3ds" match only a whole file name, not "ba.3ds".
            string filenameOnly = "\\" + Path.GetFileName(fn);
            for (int i = 0; i < files.Count; i++)
            {
                if (files[i].EndsWith(filenameOnly)) return true;
            }
            return false;
        }

        /// <summary>
        /// Gathers .3ds, .fbx and .obj files, recursing into subfolders. An exception in a folder
        /// discards that folder's collected list, and its subfolders with it, without any message.
        /// </summary>
        void collect3dsFiles(string path, List<string> v)
        {
            try
            {
                List<string> l = new List<string>();
                // Files with the same name are listed once. Because l is passed into the
                // recursion, subfolders are also checked against files already found.
                string[] fs = Directory.GetFiles(path, "*.3ds").Concat(Directory.GetFiles(path, "*.fbx").Concat(Directory.GetFiles(path, "*.obj"))).ToArray();
                for (int i = 0; i < fs.Length; i++)
                    if (!fileExistsInList(fs[i], l))
                        l.Add(fs[i]);

                string[] directories = Directory.GetDirectories(path);
                foreach (string directory in directories)
                    collect3dsFiles(directory, l);

                // Each folder level is sorted before it is appended, so model manager entries stay
                // ahead of the separator.
                l.Sort();
                v.AddRange(l);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A null or empty name clears the shape. Otherwise the shape loads synchronously and views
        /// refresh. Both paths raise a change. A failed load is logged and leaves both fields null.
        /// </summary>
        public void setShapeFlat(string fn)
        {
            int i = 0;
            if ((fn == null) || (fn == ""))
            {
                shapeFileFlat = null;
                shapeFlat = null;
                OnPropertyChanged(ref i);
                return;
            }
            loadShapeFlat(fn, null);
            shapeReadyFlat(null);
            OnPropertyChanged(ref i);

        }

        /// <summary>
        /// The path is stored only after the shape has been built and converted, so a failure
        /// leaves both fields null.
        /// </summary>
        private void loadShapeFlat(object o, progressCallback pc)
        {
            string fn = (string)o;
            try
            {
                shapeFlat = new NaviPacShape(fn);
                shapeFileFlat = (string)o;
                ConvertToProjectUnit(shapeFlat);
                UpdateRevisionNumber();
            }
            catch (Exception ex)
            {
                shapeFlat = null;
                shapeFileFlat = null;
                GlobalSingleton.LogMessage("Couldn't load shape for 3D. " + ex.Message + " " + fn);
            }
        }

        void ConvertToProjectUnit(NaviPacShape shape)
        {
            // Shape coordinates are divided by the XY unit scale to bring them into project units.
            double scale = 1 / GlobalUnitScheme.GetXYUnitScale();

            // Each line's vertices are replaced by a new scaled list, and only X and Y are kept.
            // For example, with a scale of 0.5, the point (10, 4) becomes (5, 2).
            foreach (var s in shape.lines)
            {
                List<EVector2D> pp = new List<EVector2D>();
                for (int i = 0; i < s.v.Count; i++)
                {
                    EVector2D q = s.v[i];
                    double[] qq = new double[] { q.x * scale, q.y * scale, 0 };
                    pp.Add(new EVector2D(qq[0], qq[1]));
                }
                s.v.Clear();
                s.v = pp;
            }
        }

        private void shapeReadyFlat(object o)
        {
            Refresh(this);
        }

        /// <summary>
        /// Clearing updates the revision number without refreshing views. A load refreshes views
        /// when its queued command finishes, through shapeReadyProfile.
        /// </summary>
        public void setShapeProfile(string fn)
        {
            if ((fn == null) || (fn == ""))
            {
                shapeFileProfile = null;
                shapeProfile = null;
                UpdateRevisionNumber();
                return;
            }
            // Profile shapes load through the command queue, while flat shapes load synchronously
            // in setShapeFlat.
            GlobalSingleton.addCommand("Load Shape", new simpleCommand(loadShapeProfile), new GlobalSingleton.simpleDel(shapeReadyProfile), fn);
        }

        private void loadShapeProfile(object o, progressCallback pc)
        {
            string fn = (string)o;
            try
            {
                shapeProfile = new NaviPacShape(fn);
                shapeFileProfile = (string)o;
                ConvertToProjectUnit(shapeProfile);
                UpdateRevisionNumber();
            }
            catch (Exception ex)
            {
                shapeProfile = null;
                shapeFileProfile = null;
                GlobalSingleton.LogMessage("Couldn't load shape for profile. " + ex.Message + " " + fn);
            }
        }

        private void shapeReadyProfile(object o)
        {
            Refresh(this);
        }

        /// <summary>
        /// Lists the .shp files directly in the shapes folder, without subfolders, each with a
        /// thumbnail and its full path in Tag. The &lt;NONE&gt; item has no Tag, which
        /// itemFlatShape_Click treats as clearing the shape.
        /// </summary>
        void addFlatShapeMenu(ToolStripItemCollection items)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)items.Add("Attach 2D Shape");
            string dn = DataModel.get2DShapesDir();
            List<string> fn = new List<string>();
            string[] ff = Directory.GetFiles(dn, "*.shp");
            if (ff.Length > 0) fn.AddRange(ff);
            tsmi.DropDownItems.Add("<NONE>").Click += itemFlatShape_Click;
            tsmi.DropDownItems.Add("Browse...").Click += itemFlatShapeBrowse_Click;
            tsmi.DropDownItems.Add("Open Shape Folder...").Click += itemFlatShapeOpenFolder_Click;
            tsmi.DropDownItems.Add(new ToolStripSeparator());
            for (int i = 0; i < fn.Count; i++)
            {
                string filename = Path.GetFileName(fn[i]);
                var tsi = (ToolStripMenuItem)tsmi.DropDownItems.Add(filename);
                Add2dShapeMenuImage(tsi, fn[i]);
                tsi.Tag = fn[i];
                tsi.Click += itemFlatShape_Click;
            }
        }

        private void Add2dShapeMenuImage(ToolStripMenuItem item, string shapeFile)
        {
            try
            {
                item.ImageScaling = ToolStripItemImageScaling.None;
                item.Image = getThumbImage(shapeFile);
            }
            catch (Exception)
            {
                //ignore, just a missing thumbnail
            }
        }

        /// <summary>
        /// Loads the cached or newly generated white thumbnail, shrinks it to 32 by 32 pixels and
        /// recolours it with the menu text colour. Both intermediate bitmaps are disposed, and only
        /// the recoloured one is returned.
        /// </summary>
        private Bitmap getThumbImage(string shapeFile)
        {
            int thumbAssumedSize = 32;
            //load from cache (file)
            Bitmap large = loadWhiteThumbFromCache(shapeFile);
            Bitmap small = EUtil.resizeImage(large, thumbAssumedSize, thumbAssumedSize);
            var r = EUtil.scalePixels(small, SystemColors.MenuText);
            large.Dispose();
            small.Dispose();
            return r;
        }

        private static Bitmap loadWhiteThumbFromCache(string shapeFile)
        {
            string thumbPath = getThumnailFilename(shapeFile);
            Bitmap large;

            if (File.Exists(thumbPath))
            {
                // Image.FromFile keeps the file open until the bitmap is disposed; getThumbImage
                // disposes it right after resizing.
                large = (Bitmap)Image.FromFile(thumbPath);
                return large;
            }

            //generate (file)
            NaviPacShape ret = new NaviPacShape(shapeFile);
            // Thumbnails are cached as PNGs keyed only by file name, so same-named shapes in
            // different folders share one thumbnail.
            large = ret.createImage(128, Color.White);
            large.Save(thumbPath);
            return large;
        }

        /// <summary>
        /// Creates the thumbnail folder under the program data folder when it is missing, then
        /// names the PNG after the shape file without its extension.
        /// </summary>
        private static string getThumnailFilename(string shapeFile)
        {
            string filename = Path.GetFileName(shapeFile);
            string thumbFolder = Path.Combine(EUtil.GetProgramDataFolder(), "Thumbnails", "Shapes");
            Directory.CreateDirectory(thumbFolder);
            string filepathToThumb = Path.Combine(thumbFolder, EUtil.removeExtension(filename) + ".png");
            return filepathToThumb;
        }

        private void itemFlatShapeBrowse_Click(object sender, EventArgs e)
        {
            string fn = EUtil.showOpenFileDialog(DataModel.get2DShapesDir(), "ProfileShapePath", "NaviPac Shape (*.shp)|*.*|All Files (*.*)|*.*");
            if (fn == null)
                return;
            setShapeFlat(fn);
        }

        private void itemFlatShapeOpenFolder_Click(object sender, EventArgs e)
        {
            EUtil.OpenFolder(DataModel.get2DShapesDir());
        }

        /// <summary>
        /// Handles both the &lt;NONE&gt; item and the file items; an item without a Tag clears the
        /// shape.
        /// </summary>
        protected virtual void itemFlatShape_Click(object sender, EventArgs e)
        {
            ToolStripDropDownItem item = (ToolStripDropDownItem)sender;
            if (item.Tag == null)
            {
                setShapeFlat(null);
                return;
            }
            string fn = (string)item.Tag;
            setShapeFlat(fn);
        }

        private void addProfileToMenu(ToolStripItemCollection items)
        {
            // Every E3DLink in the data model is a candidate, which can include this object.
            List<E3DLink> waypoints = GetDataModel().getSelectables<E3DLink>();

            E3DLink closestWaypoint = getNearestWaypoint(waypoints);
            if (closestWaypoint == null)
                return;

            ToolStripMenuItem mdd = items.Add("Waypoint Profile To") as ToolStripMenuItem;

            if (waypoints.Count < 2)
            {
                mdd.DropDownItems.Add("No other waypoint...").Enabled = false;
                return;
            }

            // The nearest waypoint may be this object itself; the click handler rejects that case.
            ToolStripMenuItem menuItem = mdd.DropDownItems.Add("Nearest to Target (" + closestWaypoint + ")") as ToolStripMenuItem;
            menuItem.Click += onNearestClick;
            // Menu tags hold weak references, so an open menu does not keep a removed waypoint
            // alive.
            menuItem.Tag = new WeakReference(closestWaypoint);

            mdd.DropDownItems.Add(new ToolStripSeparator());

            // With more than 10 waypoints, the menu offers a selection dialog instead of listing
            // each one.
            if (waypoints.Count > 10)
            {
                mdd.DropDownItems.Add("Select another waypint...").Click += onSelectAnotherWaypoint;
                return;
            }

            foreach (E3DLink w in waypoints)
            {
                if (w == this) continue;
                ToolStripMenuItem mi = mdd.DropDownItems.Add(w.GetLabel()) as ToolStripMenuItem;
                mi.Tag = new WeakReference(w);
                mi.Click += onWaypointProfileToClick;
            }
        }

        /// <summary>
        /// This object is removed from the candidate list before the user is asked, so it cannot be
        /// picked. A null choice adds no profile.
        /// </summary>
        void onSelectAnotherWaypoint(object sender, EventArgs e)
        {
            List<E3DLink> waypoints = GetDataModel().getSelectables<E3DLink>();
            waypoints.Remove(this);
            E3DLink other = GetDataModel().getSelectableFromUser<E3DLink>("Profile to", GlobalSingleton.MF, waypoints);
            if (other == null) return;

            addWaypointProfile(other);
        }

        static E3DLink getNearestWaypoint(List<E3DLink> waypoints)
        {
            EVector3D p = GlobalSingleton.getTargetENZ_cm();
            if (p == null) return null;

            // Squared distances are compared, starting from a very large value, so the first
            // waypoint always wins the first comparison.
            double minDist = 1e300;
            E3DLink closestWaypoint = null;
            foreach (E3DLink w in waypoints)
            {
                double d = p.SquaredDistance(w.GetCenterPositionENZ_cm());
                if (d < minDist)
                {
                    minDist = d;
                    closestWaypoint = w;
                }
            }

            return closestWaypoint;
        }

        /// <summary>
        /// Menu items keep a WeakReference in Tag. Null is returned when the sender is not a menu
        /// item, the Tag is missing, or the referenced waypoint is gone.
        /// </summary>
        E3DLink getWaypointFromToolStripMenuItem(object sender)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if (mi == null) return null;
            WeakReference wr = mi.Tag as WeakReference;
            if (wr == null) return null;
            return wr.Target as E3DLink;
        }

        void onNearestClick(object sender, EventArgs e)
        {
            E3DLink w = getWaypointFromToolStripMenuItem(sender);
            if (w == null)
                return;
            if (w == this)
            {
                EMessageBox.ShowError("Please move camera target to near another waypoint, then try again.", "Waypoint Profile");
                return;
            }
            addWaypointProfile(w);
        }

        void onWaypointProfileToClick(object sender, EventArgs e)
        {
            E3DLink q = getWaypointFromToolStripMenuItem(sender);
            if (q == null)
                return;

            if (q == this)
            {
                EMessageBox.ShowError("Profile to the same waypoint is not possible. Please select two different waypoints.", "Waypoint Profile");
                return;
            }

            addWaypointProfile(q);
        }

        private void addWaypointProfile(E3DLink otherwp)
        {
            GetDataModel().addWaypointProfile(this, otherwp);
        }

        /// <summary>
        /// Mirrors addFlatShapeMenu, but its items set the profile shape through setShapeProfile.
        /// </summary>
        private void addAttach2DMenu(ToolStripItemCollection items)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)items.Add("Attach Shape for 2D (Profile)");
            string dn = DataModel.get2DShapesDir();
            List<string> fn = new List<string>();
            fn.AddRange(Directory.GetFiles(dn, "*.shp"));
            tsmi.DropDownItems.Add("<NONE>").Click += item2D_Click;
            tsmi.DropDownItems.Add("Browse...").Click += item2DBrowse_Click;
            tsmi.DropDownItems.Add("Open Shape Folder...").Click += item2DOpenFolder_Click;
            tsmi.DropDownItems.Add(new ToolStripSeparator());
            for (int i = 0; i < fn.Count; i++)
            {
                string filename = Path.GetFileName(fn[i]);
                var tsi = (ToolStripMenuItem)tsmi.DropDownItems.Add(filename);
                Add2dShapeMenuImage(tsi, fn[i]);
                tsi.Tag = fn[i];
                tsi.Click += item2D_Click;
            }
        }

        private void item2DBrowse_Click(object sender, EventArgs e)
        {
            string fn = EUtil.showOpenFileDialog(DataModel.get2DShapesDir(), "ProfileShapePath", "NaviPac Shape (*.shp)|*.*|All Files (*.*)|*.*");
            if (fn == null)
                return;
            setShapeProfile(fn);
        }

        private void item2DOpenFolder_Click(object sender, EventArgs e)
        {
            EUtil.OpenFolder(DataModel.get2DShapesDir());
        }

        private void item2D_Click(object sender, EventArgs e)
        {
            ToolStripDropDownItem item = (ToolStripDropDownItem)sender;
            if (item.Tag == null)
            {
                setShapeProfile(null);
                return;
            }
            string fn = (string)item.Tag;
            setShapeProfile(fn);
        }

        public void AssignColorMode<T>() where T : NaviModel.Pointcloud.Database.ColorModes.PointcloudColorMode
        {
            NM3DObject o = object_wr?.Target;
            if (o == null)
            {
                return;
            }
            o?.RefreshColor();
        }

        private int calculateThumbSize(List<string> models)
        {
            try
            {
                var screen = Screen.FromPoint(Cursor.Position).WorkingArea;
                // Thumbnails get 70% of the screen height divided by the entry count, clamped to
                // 16–64 px. For example, 1000 px and 20 entries gives 35 px. Any exception,
                // including an empty list, falls back to 40.
                return Geometry.limit(screen.Height / models.Count * 70 / 100, 16, 64);
            }
            catch (Exception)
            {
            }
            return 40;
        }

        /// <summary>
        /// Models known to the model manager come first, then a separator, then files found on
        /// disk. A .png with the same base name next to a model file becomes that entry's
        /// thumbnail, sized by calculateThumbSize.
        /// </summary>
        void addAttachMenu(ToolStripItemCollection items)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)items.Add("Attach 3D Model");
            string dn = DataModel.get3DModelsDir();
            List<string> fn = new List<string>();

            addModelManagerModels(ref fn);
            // The "-----" entry is a marker that the menu loop turns into a separator between
            // model manager models and files on disk.
            if (fn.Count > 0) fn.Add("-----");
            collect3dsFiles(dn, fn);
            int thumbSize = calculateThumbSize(fn);

            var ti = (ToolStripMenuItem)tsmi.DropDownItems.Add("<NONE>");
            ti.Click += item_Click;
            tsmi.DropDownItems.Add(new ToolStripSeparator());
            for (int i = 0; i < fn.Count; i++)
            {
                if (fn[i].StartsWith("----"))
                {
                    tsmi.DropDownItems.Add(new ToolStripSeparator());
                    continue;
                }
                
                string filename = Path.GetFileName(fn[i]);

                ti = (ToolStripMenuItem)tsmi.DropDownItems.Add(filename);
                try
                {
                    string pngFile = EUtil.removeExtension(fn[i]) + ".png";
                    if (File.Exists(pngFile))
                    {
                        ti.ImageScaling = ToolStripItemImageScaling.None;
                        Bitmap bmp = (Bitmap)Image.FromFile(pngFile);
                        ti.Image = EUtil.resizeImage(bmp, thumbSize, thumbSize);
                        bmp.Dispose();
                    }
                }
                catch (Exception)
                {
                }
                ti.Tag = fn[i];
                ti.Click += item_Click;
            }
        }

        /// <summary>
        /// Adds each manager model's file path once; paths already in the list are skipped.
        /// </summary>
        private void addModelManagerModels(ref List<string> models)
        {
            E3DModelManager manager = GetDataModel().get3DModelManager(false);
            if (manager == null)
                return;
            for (int i = 0; i < manager.m_Children.Count; i++)
            {
                NM3DObject o = (NM3DObject)manager.m_Children[i];
                if (!models.Contains(o.m_sFile))
                    models.Add(o.m_sFile);
            }
        }

        protected virtual void item_Click(object sender, EventArgs e)
        {
            TryAttach3DObject(sender);
        }

        /// <summary>
        /// A missing Tag means &lt;NONE&gt; and detaches the model. A file that cannot be read
        /// shows an error and leaves the current model attached.
        /// </summary>
        protected void TryAttach3DObject(object sender)
        {
            ToolStripDropDownItem item = (ToolStripDropDownItem)sender;
            if (item.Tag == null)
            {
                AttachObject(null);
                return;
            }
            string fn = (string)item.Tag;
            if (!NM3DObject.CanReadFile(fn))
            {
                EMessageBox.ShowError("Can't read file " + fn, "Can't Attach Object");
                return;
            }
            NM3DObject o = NM3DObject.Load3DModelInfo(fn, null, NM3DObject.ImportOptions.Target);
            AttachObject(o);
        }

        /// <summary>
        /// Sets the model, then AssignGObject looks it up again by GUID in the model manager.
        /// Afterwards the revision is updated, views are refreshed and Select is called with null.
        /// </summary>
        public void AttachObject(NM3DObject o)
        {
            m_Object = o;
            if (o == null)
                AssignGObject(null);
            else
                AssignGObject(o.GUID.ToString());

            UpdateRevisionNumber();
            Refresh(this);
            Select(null);
        }

        /// <summary>
        /// Registration also needs GetShadow to succeed, which requires a model with a world box.
        /// The EShadow filled in by that call is not kept.
        /// </summary>
        public override void BeginRender(GLParameters Glp)
        {
            // Hidden objects and objects with the shadow turned off are never registered as shadow
            // casters.
            if (m_bVisible && m_bShadow)
            {
                EShadow s = new EShadow();
                if (GetShadow(s))
                    Glp.m_vShadowObjects.Add(this);
            }
        }

        /// <summary>
        /// Returns true only when the model was drawn. The model is translated relative to the
        /// camera target and rotated by roll, pitch and heading. Enable and current-colour state
        /// are pushed first and restored afterwards, so the hover colour does not affect later
        /// drawing.
        /// </summary>
        protected bool draw3DModel(GLParameters glp, EVector3D p)
        {
            if (!shouldDraw3Dobject(glp))
                return false;

            // The model is culled when its transformed bounding box is fully outside the view.
            if (glp.Camera.CalculateClipCode(GetBoundingBox()) == ECamera.ClipCode.Outside)
                return false;

            if (m_Object == null)
                return false;

            if (!m_Object.IsValid())
                return false;
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit);
            eGl.PushMatrix();

            EVector3D targetENZ = glp.Camera.TargetENZ_cm;
            eGl.glTranslate(p - targetENZ);
            eGl.glRotateToMotionSensor(Roll, Pitch, Gyro);

            applyHoverColorScale();

            m_Object.Render3DModel(glp);

            if (IsSelected(this) && manipulator == null)
            {
                glp.DrawCoordinateSystem(true);
            }

            eGl.PopMatrix();
            eGl.PopAttributes();

            return true;
        }

        private void applyHoverColorScale()
        {
            // Selection and hover each double the colour, so a selected and hovered model is drawn
            // at 4×. At 1.0 the current colour is left untouched.
            var colorScale = 1.0;

            if (IsSelected())
            {
                colorScale *= 2;
            }
            if (MouseTouchInfo.isMouseTouched(this))
            {
                colorScale *= 2;
            }

            if (colorScale != 1.0)
            {
                eGl.glColor(colorScale, colorScale, colorScale);
            }
        }

        /// <summary>
        /// Each object renders in exactly one of the opaque and transparent passes; this method and
        /// DrawTransparentGL must both use shouldDrawInTransparent for that to hold.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (!shouldDrawInTransparent(Glp))
            {
                render3D(Glp);
            }
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
            if (shouldDrawInTransparent(Glp))
            {
                render3D(Glp);
            }
        }

        bool shouldDrawInTransparent(GLParameters glp)
        {
            // Fully opaque models, and objects without a model, always draw in the opaque pass.
            if (m_Object == null || m_Object.alphaValue == 1f)
            {
                return false;
            }

            // The transparent pass is only used while the camera X angle is below 90°; otherwise a
            // partly transparent model draws in the opaque pass.
            return glp.Camera.XAngle_deg < 90;
        }

        /// <summary>
        /// Inside the pushed matrix the order is: manipulator temporary transform, model, track,
        /// then shape, sphere, axes, label and rings. Attributes draw after the matrix is popped,
        /// so the manipulator transform does not apply to them.
        /// </summary>
        void render3D(GLParameters Glp)
        {
            EVector3D p = GetDrawCenter();
            if (!EVector3D.isValid(p))
                return;

            eGl.PushMatrix();
            if(manipulator != null)
            {
                manipulator.ApplyTempTransformations();
            }
            draw3DModel(Glp, p);
            DrawTrack(Glp);
            DrawLineObjects(Glp, p);
            eGl.PopMatrix();

            m_Attributes.DrawGL(Glp);
        }

        /// <summary>
        /// Draw position in cm, which subclasses may override. An invalid vector skips all drawing
        /// in render3D.
        /// </summary>
        public virtual EVector3D GetDrawCenter()
        {
            return GetPositionEND_cm();
        }

        bool shouldDraw3Dobject(GLParameters glp)
        {
            var display2D = glp.Camera.Display2D;
            var hasShapeObject = shapeFlat != null;
            // In 2D view a flat shape replaces the 3D model. In 3D view a model replaces the flat
            // shape.
            if (display2D && hasShapeObject)
                return false;
            return true;
        }

        /// <summary>
        /// Mirrors shouldDraw3Dobject. In 3D view the flat shape is hidden whenever a model is
        /// attached, even one that is not valid.
        /// </summary>
        bool shouldDraw2DObject(GLParameters glp)
        {
            var display2D = glp.Camera.Display2D;
            var has3DModel = Has3DModel();            
            if (!display2D && has3DModel)
                return false;
            return true;
        }

        public bool Has3DModel()
        {
            return m_Object != null;
        }

        void drawFlatShape(GLParameters glp, EVector3D p)
        {
            if (shapeFlat == null)
                return;

            eGl.PushMatrix();


            EVector3D targetENZ = glp.Camera.TargetENZ_cm;
            eGl.glTranslate(p - targetENZ);

            // With constant scale, the shape is scaled by the camera distance in metres, so its
            // size on screen stays about the same while zooming.
            if (shapeObjectConstantScaleSize)
            {
                // Scale is modified depending on currect distance from camera position and target position
                double distanceToTarget_m = glp.Camera.PositionENZ_cm.Distance(shapeFlat.bbox.Center) * 0.01;
                eGl.Scale(distanceToTarget_m, distanceToTarget_m, distanceToTarget_m);
            }
            else
            {
                eGl.Scale(100, 100, 100);
            }

            // Rotating around -Z turns the shape clockwise as the heading grows.
            eGl.Rotate(Gyro, 0, 0, -1);

            // Set sphere color
            var objectSphereColor = GetSphereColor();
            shapeFlat.DrawGL(glp, IsSelected(this), objectSphereColor);
            eGl.PopMatrix();
        }

        /// <summary>
        /// Counts as drawn when the model is attached and valid, regardless of culling, so the
        /// sphere and axes stay hidden even while the model is off screen.
        /// </summary>
        bool isModelDrawn()
        {
            return m_Object != null && m_Object.IsValid();
        }

        /// <summary>
        /// Lighting and texturing are turned off for the sphere, axes, label and rings, and
        /// PopAttributes restores them. The rings are drawn after the object's translation is
        /// popped.
        /// </summary>
        protected virtual void DrawLineObjects(GLParameters Glp, EVector3D p)
        {
            if (shouldDraw2DObject(Glp))
            {
                drawFlatShape(Glp, p);
            }
            
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit);

            eGl.DisableLighting();
            eGl.DisableTexture2D();

            eGl.PushMatrix();
            EVector3D targetENZ = Glp.Camera.TargetENZ_cm;
            eGl.glTranslate(p - targetENZ);

            // The axes and sphere are only drawn when no valid model stands in for the object.
            if (!isModelDrawn())
            {
                DrawLineModel(Glp, p);
                drawSphere(Glp);
            }

            if (shouldDrawName(Glp, p))
            {
                drawName(Glp, p);
            }

            eGl.PopMatrix();

            for (int i = 0; i < m_Ellipses.Count; i++)
            {
                m_Ellipses[i].DrawEllipse(Glp);
            }

            eGl.PopAttributes();
        }

        /// <summary>
        /// With clipping off, labels always draw. Otherwise they draw only near the plane through
        /// the camera target.
        /// </summary>
        private bool shouldDrawName(GLParameters Glp, EVector3D p)
        {
            if (Glp.StaticPar.ClippingMode == EStaticParameters.ClippingModes.None)
                return true;

            EVector3D normal = Glp.StaticPar.ClippingPlaneNormal;
            EPlane clippingPlane = new EPlane(Glp.Camera.TargetENZ_cm, normal);

            // The clipping thickness is in metres and the distance in cm. For example, 2 m keeps
            // labels within 200 cm of the plane.
            return Math.Abs(clippingPlane.DistanceToPoint(p)) < Glp.StaticPar.ClippingPlaneThichness_m * 100.0;
        }

        /// <summary>
        /// The text comes from GetTextInformation and can be empty when no name or value is
        /// enabled. The clustered path receives its text and colours as delegates.
        /// </summary>
        private void drawName(GLParameters Glp, EVector3D p)
        {
            string s = GetTextInformation(Glp);
            Color lableColor = WPLabelColor;

            eGl.PushMatrix();
            EVector3D centerPos = GetCenterPositionENZ_cm();

            if (clusterLabels)
            {
                Glp.DrawStringClustered(centerPos, () => s, () => Color.White, () => lableColor);
            }
            else
            {
                ECamera.ScreenProjector projector = Glp.Camera.getScreenProjecter();
                Glp.DrawStringPost(projector.projectToScreen(centerPos), s, 1, 2, true, false, Color.White, lableColor);
            }

            eGl.PopMatrix();
        }

        private void drawSphere(GLParameters Glp)
        {
            // Sphere size in pixels is 10, plus 3 when selected and 2 when hovered.
            double size = 10;
            if (IsSelected(this)) size += 3;
            if (isMouseTouched(this)) size += 2;

            Glp.CameraLightBeg();
            eGl.glColor(GetSphereColor());
            double diam = Glp.Camera.LogicSizeFast_cm(size, GetPositionEND_cm());

            Glp.DrawSphere(diam);

            Glp.CameraLightEnd();
        }

        /// <summary>
        /// Also used as the colour of the flat shape; subclasses may override it.
        /// </summary>
        protected virtual Color GetSphereColor()
        {
            return m_WPColor;
        }

        protected TouchedObject GetMouseTouchPointWithinPixelRadius(GLParameters glp, double dSize_px = 10.0)
        {
            EVector3D pos = GetPositionEND_cm();
            if (pos == null)
                return null;

            double size_cm = glp.Camera.LogicSizeFast_cm(dSize_px, pos);

            // The pick tolerance is a disc of dSize_px diameter at the object's distance, so the
            // squared radius is (size / 2)².
            double r2 = size_cm * size_cm * 0.25;
            if (pos.SquaredDistanceToLine(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection) > r2)
                return null;

            return new TouchedObject(pos, this);
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            return GetMouseTouchPointWithinPixelRadius(glp);
        }

        /// <summary>
        /// Builds the label line by line: the name when both the label and show-name flags are set,
        /// then E and N when positions are drawn, then DEPTH. Values are converted to display units
        /// first. With the name off and depth on, the text starts with a line break before "DEPTH
        /// ".
        /// </summary>
        protected virtual string GetTextInformation(GLParameters Glp)
        {
            string sResult = string.Empty;
            if (m_bDrawLabel && ShowName) sResult += this.Name;
            if (m_bDrawPosition)
            {
                string s1 = EUtil.Format(GlobalUnitScheme.GetXYValue(Easting));
                string s2 = EUtil.Format(GlobalUnitScheme.GetXYValue(Northing));
                sResult += "\n" + "E " + s1;
                sResult += "\n" + "N " + s2;
            }
            if (m_bDrawDepth)
            {
                string s3 = EUtil.Format(GlobalUnitScheme.GetZValue(Depth));
                sResult += "\n" + "DEPTH " + s3;
            }
            return sResult;
        }

        /// <summary>
        /// Draws the billboard text and the axis
        /// </summary>
        /// <param name="Glp"></param>
        /// <param name="p"></param>
        protected virtual void DrawLineModel(GLParameters Glp, EVector3D p)
        {
            eGl.PushAttributes(eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);
            eGl.PushMatrix();

            // Line width is 1, plus 1 when selected and 1 when hovered, so at most 3.
            int width = 1;
            if (IsSelected(this)) width++;
            if (isMouseTouched(this)) width++;
            eGl.LineWidth(width);

            // Each axis runs 50 units either side of the origin in the rotated frame.
            double secondlen = 50;

            eGl.glRotateToMotionSensor(Roll, Pitch, Gyro);

            Glp.Camera.ScreenSize_px(100, p);

            // The axises XYZ that go trough the object is drawn.
            if (m_bShowAxises)
            {
                eGl.BeginLines();
                eGl.glColor(255, 0, 0);//x axis is red
                eGl.glVertex(-secondlen, 0, 0);
                eGl.glVertex(secondlen, 0, 0);

                eGl.glColor(0, 255, 0);//y axis is green
                eGl.glVertex(0, -secondlen, 0);
                eGl.glVertex(0, secondlen, 0);

                eGl.glColor(0, 0, 255);//z axis is blue
                eGl.glVertex(0, 0, -secondlen);
                eGl.glVertex(0, 0, secondlen);
                eGl.End();
            }

            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Draws a closed triangle with a base 2s wide on the X axis and a tip 4s along Y, where s
        /// is the cm size that 5 pixels have at p.
        /// </summary>
        protected virtual void drawFarAwayDirectionIndicator(GLParameters Glp, EVector3D p)
        {
            double s = Glp.Camera.LogicSizeFast_cm(5, p);

            eGl.BeginLineLoop();

            eGl.glVertex(-s, 0, 0);
            eGl.glVertex(0, s * 4, 0);
            eGl.glVertex(s, 0, 0);

            eGl.End();
        }

        /// <summary>
        /// Fills s in cm. The centre is the object's position plus the rotated box centre, and the
        /// size is the box footprint, enlarged only when a shadow texture exists. The 1000 cm
        /// starting sizes are always overwritten by the box size.
        /// </summary>
        public virtual bool GetShadow(EShadow s)
        {
            if (m_Object == null)
                return false;
            if (m_Object.modelHandler == null)
                return false;
            EBoundingBox bb = m_Object.modelHandler.worldBox_cm;
            if (bb == null)
                return false;

            s.dE_cm = Easting * 100;
            s.dN_cm = Northing * 100;
            s.dSizex_cm = 1000;
            s.dSizey_cm = 1000;
            s.dHeading_cm = Gyro;

            // The bounding box centre is rotated by the heading around +Z, so an off-centre model
            // shifts its shadow with the vessel's heading.
            EVector3D p = bb.Center.rotate(Gyro, new EVector3D(0, 0, 1));
            s.dE_cm += p.x;
            s.dN_cm += p.y;
            s.dSizex_cm = bb.dx;
            s.dSizey_cm = bb.dy;

            initShadow();
            s.tname = shadow;
            if (shadow.isValid())
            {
                double sz = Math.Max(bb.dx, bb.dy);
                // The shadow is enlarged by 512 / (512 - 37). A 475 cm model footprint becomes a
                // 512 cm shadow, and both sides use the larger of dx and dy.
                s.dSizex_cm = (sz * 512) / (512 - 37);
                s.dSizey_cm = (sz * 512) / (512 - 37);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the texture only when the model file path changes, using a DirtyCheck keyed on
        /// this object. The old texture is deleted first, so a missing PNG leaves it deleted.
        /// </summary>
        private void initShadow()
        {
            if (!DirtyCheck.begin(this, "ret").add(m_Object.m_sFile).isDirty())
                return;

            shadow.delete();
            string n = m_Object.m_sFile + ".shadow.png";
            if (!File.Exists(n))
                return;

            int w, h;
            // using disposes the bitmap once its pixels have been uploaded as an alpha texture.
            using (Bitmap b = new Bitmap(n))
            {
                int[] p = EUtil.getPixelsFromBitmap(b, out w, out h);
                shadow.genTexture();
                eGl.BindTexture2D(shadow.ID);
                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
                eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
                eGl.TexImage2DAlpha(w, h, p);
            }
        }

        #endregion

        /// <summary>
        /// Draws a cross at the position in metres, labelled when ShowName is set. If drawPoint
        /// returns null, nothing else is drawn; otherwise a legend entry is added and the profile
        /// shape is drawn at the returned point.
        /// </summary>
        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            EVector3D p = new EVector3D(Easting, Northing, Depth);
            EVector2D v = profile.drawPoint(g, p, ShowName ? GetLabel() : null, profileDefinition.PointSymbol.Cross, 7, m_WPColor, true, this);
            if (v == null) return;

            profile.addLegend(new legendInfo(Color.Yellow, GetLabel(), profileDefinition.PointSymbol.Cross));

            if (shapeProfile != null)
            {
                shapeProfile.drawProfile(g, profile, v.x, v.y);
            }
        }

        /// <summary>
        /// Adds the position and orientation rows after the base entries.
        /// </summary>
        public override void getInfo(InfoWindowItems iw)
        {
            base.getInfo(iw);

            iw.addCategory("Position");
            iw.addDoubleWithXYUnit("E", Easting);
            iw.addDoubleWithXYUnit("N", Northing);
            iw.addDoubleWithZUnit("D", Depth);

            iw.addCategory("Orientation");
            iw.addDouble("Gyro", Gyro, 1, "deg");
            iw.addDouble("Roll", Roll, 1, "deg");
            iw.addDouble("Pitch", Pitch, 1, "deg");
        }

        public override bool OnTimer(int ticks)
        {
            // The non-short-circuit | makes both checks run, so the dirty state of linked values
            // is always refreshed.
            return base.OnTimer(ticks) | linkedValuesDirty();
        }

        private bool linkedValuesDirty()
        {
            var v = getLinkedDoubles();
            // With nothing linked, values only change through setters that raise their own change,
            // so no redraw is requested here.
            if (!anyLinked(v)) return false;

            // Keyed on this object and "q", so the previous six values are remembered between
            // ticks, in the order getLinkedDoubles returns them.
            DirtyCheck d = DirtyCheck.begin(this, "q");
            foreach (LinkedDouble ll in v) d.add(ll.val);

            return d.isDirty();
        }

        bool anyLinked(LinkedDouble[] a)
        {
            foreach (LinkedDouble d in a)
                if (d.IsLinked) return true;
            return false;
        }

        /// <summary>
        /// The order is roll, pitch and heading, then easting, northing and depth from the
        /// position's component links.
        /// </summary>
        LinkedDouble[] getLinkedDoubles()
        {
            position_m.getLink(out LinkedDouble dE, out LinkedDouble dN, out LinkedDouble dD);
            LinkedDouble[] a = new LinkedDouble[] { m_dR_deg, m_dP_deg, m_dG_deg, dE, dN, dD };
            return a;
        }

        #region IManipulatable
        /// <summary>
        /// Toggles editing. The first call creates a manipulator with Z tools and enables it; the
        /// next call disables and clears it.
        /// </summary>
        public virtual void onEdit()
        {
            // Editing only starts for locally owned objects.
            if (!IamLocal(out ENMSelectable licencee))
                return;
           
            if (IsInEditingMode())
            {
                manipulator.Disable();
                manipulator = null;
            }
            else
            {
                manipulator = new Manipulator(this);
                manipulator.EnableTools(Manipulator.TransformType.Z);
                manipulator.Enable();
            }
        }

        public bool IsInEditingMode()
        {
            return manipulator != null;
        }

        /// <summary>
        /// Replaces all rings with one ring sized by the vector; unlike AddEllipse, no colour is
        /// assigned.
        /// </summary>
        public void SetEllipse(EVector3D e_m)
        {
            RingCount = 1;
            m_Ellipses = new List<Ellipse>();
            m_Ellipses.Add(new Ellipse(this, e_m));
        }

        /// <summary>
        /// For example, 5 gives one ring with X and Y both 5 and Z 0.
        /// </summary>
        public void SetEllipse(double radius_m) // This function sets  a circular ellipse of x and y equal to radius (m).
        {
            // Remove ellipses if the radius is 0
            if (radius_m == 0)
            {
                RingCount = 0;
                m_Ellipses.Clear();
            }
            else
            {
                RingCount = 1;
                m_Ellipses = new List<Ellipse>()
                {
                    new Ellipse(this, new EVector3D(radius_m, radius_m, 0))
                };
            }
        }

        /// <summary>
        /// Only deselection is handled; selecting the object does nothing here.
        /// </summary>
        public override void SetSelected(bool bSelected)
        {
            if (!bSelected)
            {
                if (manipulator != null)
                {
                    manipulator.Disable();
                    manipulator = null;
                    // Leaving selection ends editing and reports the final position once.
                    UpdateRevisionNumber();
                    OnPositionChanged();
                }
            }
        }

        /// <summary>
        /// Hook for subclasses, called when editing ends because the object was deselected.
        /// </summary>
        public virtual void OnPositionChanged()
        {
        }

        /// <summary>
        /// Hook called after each manipulator pick in collectMouseTouch.
        /// </summary>
        public virtual void updateLivaeDataPosition()
        {
        }

        /// <summary>
        /// While the manipulator is enabled, its picks are collected before the base ones are
        /// added.
        /// </summary>
        public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
        {
            if(manipulator != null && manipulator.IsEnabled)
            {
                manipulator.collectMouseTouch(glp, v);
                updateLivaeDataPosition();
            }

            base.collectMouseTouch(glp, v);
        }

        /// <summary>
        /// The axis argument is not read; only heading changes.
        /// </summary>
        public void ApplyRotation(double angle, Manipulator.Axis axis)
        {
            // The manipulator angle is subtracted, so heading turns opposite to the manipulator's
            // rotation sign.
            this.Gyro -= angle;
            int i = 0;
            OnPropertyChanged(ref i);
        }

        /// <summary>
        /// Adds directly to the backing values: the X axis to pitch, Y to roll and any other axis
        /// to heading. This skips the setters, so nothing is published to live data and no change
        /// is raised.
        /// </summary>
        public void Rotate(double angle, Manipulator.Axis axis)
        {
            switch (axis)
            {
                case Manipulator.Axis.X:
                    m_dP_deg.val += angle;
                    break;
                case Manipulator.Axis.Y:
                    m_dR_deg.val += angle;
                    break;
                default:
                    m_dG_deg.val += angle;
                    break;
            }
        }
        /// <summary>
        /// For example, a drag of (250, 0, 0) cm adds 2.5 m to easting, and the Position setter
        /// publishes the new values.
        /// </summary>
        public void ApplyTransformation(EVector3D translation)
        {
            // Manipulator translations arrive in cm and are converted to metres.
            this.Position += translation * 0.01;
            int i = 0;
            OnPropertyChanged(ref i);
        }

        /// <summary>
        /// Updates the revision number each time the manipulator asks, then returns the centre in
        /// cm.
        /// </summary>
        public EVector3D GetManipulatorPosition()
        {
            UpdateRevisionNumber();
            return GetCenterPositionENZ_cm();
        }

        /// <summary>
        /// Boundary of the first ring only; null when there are no rings.
        /// </summary>
        public EPolygon2D GetEllipseBoundary_cm()
        {
            EPolygon2D p = Ellipses.FirstOrDefault()?.GetBoundary_cm();
            if (p == null) return null;
            return p;
        }

        public static EPolygon2D GetEllipseBoundary_cm(Ellipse e)
        {
            EPolygon2D p = e?.GetBoundary_cm();
            if (p == null) return null;
            return p;
        }
        #endregion

        /// <summary>
        /// The dialog starts from the current position and the format stored under
        /// "PositionFormat". Confirming applies the new position through SetPosition, which does
        /// not publish to live data.
        /// </summary>
        public void onEditPosition()
        {
            int flags = 0;
            ENBrick d = new ENBrick(Easting, Northing, Depth, flags);
            int last = Recent.getInt("PositionFormat", 0);
            d.SetFormat(last);
            AutoForm f = new AutoForm(d, "Position", 300);
            if (f.ShowDialog())
                SetPosition(d.p);
        }

        public List<EVector3D> GetOutline()
        {
            // The outline comes from the first source found: profile shape, flat shape, model box,
            // ellipse, then the centre point alone.
            if (shapeProfile != null)
            {
                var outline2d = shapeProfile?.getPoints(GetCenterPositionENZ_cm(), Gyro).getPoints();
                // Outlines are in cm at the object's depth. Shape points are taken around the
                // centre and rotated by heading.
                return Geometry.ConvertTo3D(outline2d, Depth * 100).ToList();
            }
            if (shapeFlat != null)
            {
                var outline2d = shapeFlat?.getPoints(GetCenterPositionENZ_cm(), Gyro).getPoints();
                return Geometry.ConvertTo3D(outline2d, Depth * 100).ToList();
            }
            if (m_Object != null)
            {
                double[] cornerPoints = GetTransformedCornersFrom3DModelWorldBox_cm();

                // The 24 transformed values are unpacked three at a time into the 8 corners.
                EVector3D[] outline3d = new EVector3D[8];
                for (int i = 0; i < 8; i++)
                {
                    var index = i * 3;
                    outline3d[i] = new EVector3D()
                    {
                        X = cornerPoints[index],
                        Y = cornerPoints[index + 1],
                        Z = cornerPoints[index + 2]
                    };
                }
                return outline3d.ToList();
            }
            if (Radius_m > 0)
            {
                // Radius_m > 0 means a first ellipse exists, so its boundary is not null here.
                return Geometry.ConvertTo3D(GetEllipseBoundary_cm().getPoints(), Depth * 100).ToList();
            }
            return new List<EVector3D>() { GetCenterPositionENZ_cm() };
        }

        public void ResetCameraCoverage()
        {
            object_wr?.Target?.ResetCameraCoverage();
        }

        /// <summary>
        /// Passes the model the current pose and its tree handler; returns false when there is no
        /// model or handler.
        /// </summary>
        public bool AnyPointWithinGivenBoundingBox(EBoundingBox boundingBox)
        {
            NM3DObject o = object_wr?.Target;
            if(o == null)
            {
                return false;
            }
            Models3D.E3DModelUtilities.WaypointManipulation wpManip = new Models3D.E3DModelUtilities.WaypointManipulation(Easting, Northing, Depth, Pitch, Roll, Gyro);
            E3DModelHandler handler = o.modelHandler;
            if (handler == null) return false;
            return o.AnyPointWithinGivenBoundingBox(boundingBox, wpManip, handler.treeHandler);
        }

        public bool PointsHaveBeenSelected()
        {
            NM3DObject o = object_wr?.Target;
            if (o == null)
            {
                return false;
            }
            return o.PointsHaveBeenSelected();
        }

        /// <summary>
        /// Returns the model's selected points placed with the current pose, or an empty list when
        /// no model is attached.
        /// </summary>
        public IEnumerable<EVector3D> GetCameraLinkingPoints()
        {
            NM3DObject o = object_wr?.Target;
            if (o == null)
            {
                return new List<EVector3D>();
            }
            Models3D.E3DModelUtilities.WaypointManipulation wpManip = new Models3D.E3DModelUtilities.WaypointManipulation(Easting, Northing, Depth, Pitch, Roll, Gyro);

            return o.GetSelectedPoints(wpManip);
        }

        public void DeselectAllPoints()
        {
            NM3DObject o = object_wr?.Target;
            if (o == null)
            {
                return;
            }
            o.DeselectAllPoints();
        }

        /// <summary>
        /// Also passes this object's transformed bounding box; does nothing when there is no model
        /// or handler.
        /// </summary>
        public void SelectPoints(EPlane[] boundingPlanes, SelectionModes action, EPolygon2D polygon)
        {
            NM3DObject o = object_wr?.Target;
            if (o == null)
            {
                return;
            }
            Models3D.E3DModelUtilities.WaypointManipulation wpManip = new Models3D.E3DModelUtilities.WaypointManipulation(Easting, Northing, Depth, Pitch, Roll, Gyro);
            E3DModelHandler handler = o.modelHandler;
            if (handler == null) return;
            o.SelectPoints(boundingPlanes, action, polygon, wpManip, handler.treeHandler, GetBoundingBox());
        }

        /// <summary>
        /// Gives the radius of a sphere around center that encloses every point. For example, with
        /// points 3 and 5 away from the centre, the result is 5.
        /// </summary>
        public class BoundingSphereCalculator
        {
            public static double CalculateFarthestPointDistance(EVector3D center, List<EVector3D> points)
            {
                if (points.Count == 0)
                    return 0;

                // An empty list returns 0 before the loop, so MinValue is never returned.
                double farthest = double.MinValue;
                foreach (EVector3D point in points)
                {
                    double distance = center.Distance(point);
                    farthest = Math.Max(farthest, distance);
                }
                return farthest;
            }
        }
    }
}
