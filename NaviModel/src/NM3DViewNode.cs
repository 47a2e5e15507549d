/*
 * Wraps one docked map window (a MapForm and its 3D view) as a selectable model node. It exposes
 * the view's camera as editable grid properties, saves and restores camera and display state, and
 * keeps the global current map view pointing at a live view. The constructor, OnAdded and
 * OnRemoved keep GlobalSingleton.currentMapView and the stored per-view settings in step with the
 * views in the data model. Serialize works in both directions: it copies camera values into
 * locals, passes them through the serializer, and writes them back on load. Follow, auto-zoom and
 * synced-camera methods feed the camera, while the paint, timer and mouse handlers draw and
 * hit-test the dashboards, tree thumb, overlay toolbar, scale bar and cycle painter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using CaltaTec;
using static CaltaTec.ECamera;
using SymeMex;
using NaviModel.Runline;
using WeifenLuo.WinFormsUI.Docking;
using DockState = WeifenLuo.WinFormsUI.Docking.DockState;

namespace NaviModel 
{
	using static OverlayToolbar;

	/// <summary>
	/// Model node for one map view; nearly all of its state lives in the form's MapView3D and
	/// camera, which the properties below forward to.
	/// </summary>
	public class NM3DViewNode : ENMSelectable, IFollowable, SyncedView 
    {
		/// <summary>
		/// Lazily fills in the six default toolbar sections whenever the list is null or empty, so
		/// the getter never returns an empty list; removing every section brings the defaults back
		/// on the next read.
		/// </summary>
		public List<OverlayToolbarSection> OverlayFunctions
        {
			get
            {
                if (_overlayToolbarFunctions == null || _overlayToolbarFunctions.Count == 0)
                    _overlayToolbarFunctions = new List<OverlayToolbarSection>()
                    {
                        new OverlayToolbarSection(2, 0, false,"newbackgroundmap"),
                        new OverlayToolbarSection(2, 0, false,"newGeoRef"),
                        new OverlayToolbarSection(2, 0, false,"measureButton|rbmeasure"),
                        new OverlayToolbarSection(2, 2, false, "OnNorthUp"),
                        new OverlayToolbarSection(2, 2, false, "toggle2DButton|toggle3DButton|toggleSideViewButton"),
                        new OverlayToolbarSection(0, 2, false, "newwaypointbutton|digitizebutton|newrunlinebutton"),
                    };
				return _overlayToolbarFunctions;
            }
			set { _overlayToolbarFunctions = value; }
        }

		/// <summary>
		/// Also replaced by Serialize on load and edited directly by the add and remove handlers,
		/// bypassing the getter's default fill.
		/// </summary>
		private List<OverlayToolbarSection> _overlayToolbarFunctions = new List<OverlayToolbarSection>();

		public NM3DViewNode()
        {
			// The form is hidden rather than disposed on close, and its owner link lets the form
			// find this node.
			frm = new MapForm();
			frm.HideOnClose = true;
			frm.owner = this;
			EModel.Name = "Map View";
			
			// Key presses in the map window are forwarded to the main form so global shortcuts
			// still work while the map has focus.
			frm.KeyDown += new KeyEventHandler((sender, eventargs) => GlobalSingleton.MF.MainForm_KeyDown(sender, eventargs));
			// Must run before currentMapView is overwritten below, because it copies the camera
			// target from the previous current view so the new view opens at the same spot.
			initTargetPosition();
			// The workspace setting defaults to "DOWN"; only "up" in any letter case makes this
			// camera positive-up, and any other value gives false.
			string z = GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("ZCONVENTION", "DOWN");
			glp.Camera.PositiveUp = z.ToLower() == "up";
			GlobalSingleton.currentMapView = frm.Map3D;
		}

		public static string s_GetTypeName()
        {
			return "MapView";
		}
		public override string GetTypeName()
        {
			return s_GetTypeName();
		}
		/// <summary>
		/// The followed object is optional in the tree, so a deleted target leaves the reference
		/// empty rather than invalid.
		/// </summary>
		readonly NMReference<ENMSelectable> followObject_wr = new() { RequiredInTree = false };
		/// <summary>
		/// Objects for auto-zoom; unlike the follow reference these require the target to stay in
		/// the tree.
		/// </summary>
		private readonly List<NMReference<E3DLink>> autoZoomReferences = new ();
		private string syncedViewsKey = ""; // Views with the same key will sync the cameras. Use this for 2D/3D.
		private readonly TreeThumb treethumb = new ();
		public IOverlayToolbar overlaytb = new NoOverlayToolbar();
		private readonly PaletteLegendBridge palette = new();
		private readonly ScaleBarOverlay scalebar = new();
		/// <summary>
		/// Painted last in onPaintOverlay and polled for dirtiness in OnTimer.
		/// </summary>
		public readonly CyclePainter cyclepainter = new();
		
		public override void OnAdded()
        {
			base.OnAdded();
			// Runs after the base has placed the node, so the view list gathered below already
			// includes this view.
			cleanupViewSettings();
		}
		
		private void cleanupViewSettings()
        {
			// Gathers the ids of every view node in the data model and passes them on, so view
			// settings are only kept for ids in that list.
			List<int> alive = GetDataModel().getSelectables<NM3DViewNode>().Select(k => k.glp.id).ToList();
			GlobalSingleton.DataModel.cleanupViewSettings(alive);
		}
		
		public void SetPaletteOptionToNone()
        {
			palette.onNone(null,null);
		}
		
		public void SetBackgroundColor(byte r, byte g, byte b)
        {
			// StaticPar can be null, in which case the call does nothing; otherwise the
			// environment is switched to a solid background before the colour is set.
			var sp = frm.Map3D.GlParam.StaticPar;
			if (sp == null) return;
			sp.SetEnvironmentType(EStaticParameters.efog.Solid);
			sp.SetBackgroundColor(Color.FromArgb(r, g, b));
		}
		
		void initTargetPosition()
        {
			// If no view is current yet, the new camera keeps its default target.
			var map = GlobalSingleton.currentMapView;
			if (map == null) return;
			EVector3D target = map.GlParam.Camera.TargetENZ_cm;
			frm.Map3D.GlParam.Camera.SetTarget(target);
		}
		
		public override void OnRemoved(ENMSelectable.RemoveEvents mode)
        {
			// Only the current view needs a replacement chosen; other views only refresh the
			// stored view settings at the end.
			if (GlobalSingleton.currentMapView == frm.Map3D)
            {
				// When the whole tree is cleared there is nothing to fall back to and no project
				// to save, so the method returns before saving and cleanup.
				if (mode == RemoveEvents.TREE_CLEARED)
                {
					GlobalSingleton.currentMapView = null;
					return;
				}
				// Bumps the project revision and saves before the current view is switched.
				GlobalSingleton.DataModel.getChild<EProject>().UpdateRevisionNumberRecursivelyAndSave();
				
				var views = GetDataModel().getSelectables<NM3DViewNode>();
				// Falls back to the first remaining view node, or to null when there is none.
				NM3DViewNode? otherView = views.Count > 0 ? views[0] : null;
				
				if (otherView != null)
                {
					GlobalSingleton.currentMapView = otherView.mapView;
				}
                else
                {
					GlobalSingleton.currentMapView = null;
				}
			}
			cleanupViewSettings();
		}

		public void onNewMapView()
        {
			frm.ShowHint = DockState.Float;
		}
		public override void SetSelected(bool bSelected)
        {
			base.SetSelected(bSelected);
			if (bSelected)
            {
				// Selecting a view in the tree makes it the current map view.
				GetDataModel().setCurrentMapView(mapView);
			}
		}
		public override EDockForm getForm()
        {
			return frm;
		}
		protected override void getPropertyFlags(PropertyFlags pf)
        {
			pf.hasVisible = false;
		}
		public ENMSelectable? getFollowObject()
        {
			return followObject_wr.Target;
		}
		/// <summary>
		/// Camera heading in degrees, read and written straight through to the camera's Z angle.
		/// </summary>
		public double hh { 
			get { return frm.Map3D.m_Camera.ZAngle_deg; }
			set { frm.Map3D.m_Camera.ZAngle_deg = value; }
		}
		/// <summary>
		/// Camera pitch in degrees, forwarded to the camera's X angle.
		/// </summary>
		public double pp { 
			get { return frm.Map3D.m_Camera.XAngle_deg; }
			set { frm.Map3D.m_Camera.XAngle_deg = value; }
		}
		/// <summary>
		/// Camera distance in metres; the camera stores centimetres, so 25000 cm reads as 250 and
		/// writing 250 stores 25000.
		/// </summary>
		public double dd { 
			get { return frm.Map3D.m_Camera.CameraDistance_cm * 0.01; }
			set { frm.Map3D.m_Camera.CameraDistance_cm = value * 100; }
		}
		private double angledif { 
			get { return frm.Map3D.m_Camera.angledif; }
			set { frm.Map3D.m_Camera.angledif = value; }
		}
		private string followObjectName
        {
			get
            {
				ENMSelectable? obj = getFollowObject();
				if (obj != null)
					return obj.GetLabel();
				return "<NONE>";
			}
		}
		private bool POSUP
        {
			get { return frm.Map3D.m_Camera.PositiveUp; }
			set { frm.Map3D.m_Camera.PositiveUp = value; }
		}
		public double circulateSpeed
        {
			get { return frm.Map3D.m_Camera.circulateSpeed; }
			set { frm.Map3D.m_Camera.circulateSpeed = value; }
		}
		/// <summary>
		/// Non-positive values are ignored, so writing 0 or -1 leaves the Z scale unchanged.
		/// </summary>
		public double VIEWSCALE
        {
			get { return frm.Map3D.m_Camera.ZScale; }
			set {
				if (value > 0) frm.Map3D.m_Camera.ZScale = value;
			}
		}
		public double VIEW_ZONE_SIZE
        {
			get { return frm.Map3D.m_Camera.viewZoneSize_pct; }
			set { frm.Map3D.m_Camera.viewZoneSize_pct = value; }
		}
		public double FollowAngle
        {
			get { return frm.Map3D.m_Camera.FollowAngle; }
			set { frm.Map3D.m_Camera.FollowAngle = value; }
		}
		public double FollowOffsetX
        {
			get { return frm.Map3D.m_Camera.followOffset.X; }
			set { frm.Map3D.m_Camera.followOffset.X = value; }
		}
		public double FollowOffsetY
        {
			get { return frm.Map3D.m_Camera.followOffset.Y; }
			set { frm.Map3D.m_Camera.followOffset.Y = value; }
		}
		public double FollowOffsetZ
        {
			get { return frm.Map3D.m_Camera.followOffset.Z; }
			set { frm.Map3D.m_Camera.followOffset.Z = value; }
		}

		private bool drapeFollowTarget;
		/// <summary>
		/// The string after each label matches a member name of dgc.currentClientObject, which is
		/// why the client object is switched to StaticPar and back to this node; renaming those
		/// members means changing these strings too.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
        {
			base.GetDynamicGrid(dgc);
			if (DataModel.IsTestVersion())
            {
				dgc.addCategory("Diagnostics");
				dgc.addStringReadOnly("View ID", glp.id.ToString());
			}
			dgc.addCategory("Setup");
			dgc.addBool("Positive up", "POSUP", "Z convention for this view.");
			dgc.addDouble("View Scale", "VIEWSCALE", "",1,"Scale of this view.");
			dgc.addDouble("Heading", "hh","deg",1,"Heading of the camera. In what direction the view is currently looking.");
			dgc.addDouble("Pitch", "pp","deg",1, "Pitch of the camera.");
			dgc.addDoubleWithXYUnit("Distance", "dd",1,"Distance from the view point to the target point in the middle of the screen.");
			dgc.addCategory("Follow");
			dgc.addString("Object", "followObjectName", "");
			// Follow tuning fields appear only while a follow object is set.
			if (getFollowObject() != null)
            {
				dgc.addBool("- Drape Target", "drapeFollowTarget", "Drape the follow target to the seafloor. Instead of following the object itself, fly along the terrain at the follow objects position.");
            	dgc.addDouble("Follow angle", "FollowAngle", "�", 1 ,0,"Angle offset for follow mode");
            	dgc.addDoubleWithXYUnit("Follow X-offset", "FollowOffsetX", 0.01f, "Offset to the side of the follow direction");
            	dgc.addDoubleWithXYUnit("Follow Y-offset", "FollowOffsetY", 0.01f, "Offset in the forward direction of the follow mode");
            	dgc.addDoubleWithXYUnit("Follow Z-offset", "FollowOffsetZ", 0.01f, "Offset in depth");
			}
			dgc.addDouble("View zone size", "VIEW_ZONE_SIZE", " %",100,0,"Size of view zone as a percentage of screen height");
			
			dgc.addCategory("Animate");
			dgc.addDouble("Circulate Speed", "circulateSpeed", "",1,"");
			
			dgc.addCategory("Sync");
			dgc.addString("Key", "syncedViewsKey","Views with the same name are synced");
			
			dgc.addCategory("Palette");
			dgc.addClass(palette);
			
			// StaticPar adds its own fields here while it is the client object; the test-version
			// flag lets it show extra entries.
			var sp = frm.Map3D.GlParam.StaticPar;
			dgc.currentClientObject = sp;
			sp.GetDynamicGrid(dgc, DataModel.IsTestVersion());
			
			dgc.currentClientObject = this;
			dgc.addCategory("Toolbar Overlay");
			dgc.addTextButton(
				"Overlay Toolbar",
				GetOverlayToolbarDisplayString,
				OnClickOverlayToolbar);
			dgc.addTextButton("Add Overlay Function", () => "Add", OnAddOverlayFunction);
			if (OverlayFunctions.Count > 0)
			{
				dgc.addTextButton("Remove Overlay Function", () => "Remove", OnClickRemoveOverlayFunction);
			}
			// Each toolbar section gets a numbered category and becomes the client object for its
			// own fields.
			int i = 0;
			foreach (var function in OverlayFunctions) {
				dgc.addCategory($"Overlay Toolbar {i++}");
				dgc.currentClientObject = function;
				function.GetDynamicGrid(dgc);
			}
		}
		
		void OnClickRemoveOverlayFunction()
		{
			// The dialog works on a copy of the list, so only the checked items removed below
			// change the view's own list.
			OverlayFunctionSettings settings = new OverlayFunctionSettings(OverlayFunctions);
			AutoForm af = new AutoForm(settings, "Remove Overlay Toolbars");
			if (!af.ShowDialog(GlobalSingleton.MF)) return;
			foreach (var item in settings.checkItems)
			{
				if(item.Checked)
					_overlayToolbarFunctions.Remove(item.Data as OverlayToolbarSection);
			}
			// Refreshes the property grid first, because the remove button and the numbered
			// categories depend on how many sections there are, then rebuilds the drawn toolbars.
			Refresh(this);
			RefreshOverlayToolbars();
		}

		private void OnAddOverlayFunction()
		{
			// The new section is added only if the dialog is confirmed; cancelling discards it.
			OverlayToolbarSection settings = new OverlayToolbarSection();
			AutoForm af = new AutoForm(settings, "Add Overlay Function");
			if (!af.ShowDialog(GlobalSingleton.MF)) return;
			_overlayToolbarFunctions.Add(settings);
			Refresh(this);
			RefreshOverlayToolbars();
		}

		void OnClickOverlayToolbar()
		{
			toggleToolbar(this);
		}
		
		private string GetOverlayToolbarDisplayString() {
			if (OverlayToolbarOn(this))
				return "Hide";
			return "Show";
		}
		
		/// <summary>
		/// Uses one method for saving and loading: each value is copied into a local, passed by
		/// reference to the serializer, and on load written back to the camera.
		/// </summary>
		public override void Serialize(ESerializer ser)
        {
			base.Serialize(ser);
			// The view id goes first and through getter and setter delegates, since glp.id is a
			// property and cannot be passed by reference.
			ser.SerializeInt(()=>glp.id, n=>glp.id=n, "ViewID", glp.id);
			ser.SerializeString(ref syncedViewsKey, "SyncedViewKey", "");
			
			ser.SerializeSerializable(palette,"Palette");
			
			var lastPos_m = new EVector3D(frm.Map3D.GlParam.Camera.PositionENZ_cm * 0.01);
			var lastTarget_m = new EVector3D(frm.Map3D.GlParam.Camera.TargetENZ_cm * 0.01);
			double lastZAngle = glp.Camera.ZAngle_deg;
			double lastXAngle = glp.Camera.XAngle_deg;
			double lastCameraDistance = glp.Camera.CameraDistance_cm * 0.01;
			bool lastDisplay2D = glp.Camera.Display2D;
			bool lastPosUp = glp.Camera.PositiveUp;
			double lastScaleZ = glp.Camera.ZScale;
			bool lastFollow = glp.Camera.following;
			double lastViewZoneSize = glp.Camera.viewZoneSize_pct;
			// The EDL and selection-filter values are written back right away in both directions,
			// with the defaults used when a key is missing on load.
			double edlShadow = mapView.EdlShadow;
			ser.SerializeDouble(ref edlShadow, "edlShadow", 200);
			mapView.EdlShadow = edlShadow;
			float edlEdge = mapView.EdlEdge;
			ser.SerializeFloat(ref edlEdge, "edlEdge", 0.6f);
			mapView.EdlEdge = edlEdge;
			bool edlEnabled = glp.StaticPar._edlEnabled;
			ser.SerializeBool(ref edlEnabled, "edlEnabled", true);
			glp.StaticPar._edlEnabled = edlEnabled;
			bool selectionFilterEnabled = glp.StaticPar._selectionFilterEnabled;
			ser.SerializeBool(ref selectionFilterEnabled, "selectionFilterEnabled", true);
			glp.StaticPar._selectionFilterEnabled = selectionFilterEnabled;
			// The target is stored in metres; a target of 150000 cm is saved as 1500 and
			// multiplied by 100 again on load.
			ser.SerializeDouble(ref lastTarget_m.x, "targetx");
			ser.SerializeDouble(ref lastTarget_m.y, "targety");
			ser.SerializeDouble(ref lastTarget_m.z, "targetz");
			ser.SerializeDouble(ref lastZAngle, "heading");
			ser.SerializeDouble(ref lastXAngle, "pitch");
			ser.SerializeDouble(ref lastCameraDistance, "distance", 1000);
			ser.SerializeBool(ref lastPosUp, "PositiveUp");
			ser.SerializeBool(ref lastDisplay2D, "Display2D");
			ser.SerializeDouble(ref lastScaleZ,"ScaleZ",1);
			ser.SerializeBool(ref lastFollow, "Following");
			ser.SerializeDouble(ref lastViewZoneSize, "ViewZoneSize", 0.5);
			
			
			ser.SerializeReference(followObject_wr, "Follow");
			// On load this replaces the toolbar list, and the getter falls back to the defaults if
			// the loaded list is empty.
			ser.SerializeList(ref _overlayToolbarFunctions, "OverlayFunctions");
			if (ser.IsLoading())
            {
				// PositiveUp and Display2D are set before SetupCamera, so the camera is built with
				// the loaded orientation convention and mode.
				glp.Camera.PositiveUp = lastPosUp;
				glp.Camera.Display2D = lastDisplay2D;
				var newTarget_cm = lastTarget_m * 100;
				var newDistance_cm = lastCameraDistance * 100;
				glp.Camera.SetupCamera(newTarget_cm, newDistance_cm, lastZAngle, lastXAngle);
				glp.Camera.ZScale = lastScaleZ;
				glp.Camera.following = lastFollow;
				glp.Camera.viewZoneSize_pct = lastViewZoneSize;
			}
			// StaticPar serializes itself last, after the camera fields.
			glp.StaticPar.Serialize(ser);
		}
		
		public override void Notify(NotificationType nEvent, object o)
        {
			// After a project loads, a camera that was saved as following is re-attached to this
			// node, or detached when the follow reference did not resolve.
			if (nEvent == NotificationType.OnNewProjectLoaded)
            {
				var obj = getFollowObject();
				if (glp.Camera.following)
                {
					frm.Map3D.m_Camera.setFollowObject(obj == null ? null : this);
				}
			}
		}
		public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
        {
			// Only hit-tests for its own view; other views get no touches from this node.
			if (ReferenceEquals(glp, this.glp))
            {
				base.collectMouseTouch(glp, v);
				var widgets = m_Children.OfType<OverlayDashboard>().ToList();
				foreach(var widget in widgets)
                {
					// Any dashboard child under the mouse adds a touch for the widget it returns.
					var blah = widget.getTouchedWidget(glp.m_nMouseX, glp.m_nMouseY);
					if (blah != null)
                    {
						v.Add(new TouchedObject(null, blah));
                    }
                }
				
				if (treethumb.touched(glp.m_nMouseX, glp.m_nMouseY))
                {
					var to = new TouchedObject(null, this, "Toggle left views");
					v.Add(to);
				}
				if (overlaytb.getTouch(glp.m_nMouseX, glp.m_nMouseY) != null)
				{
					var to = new TouchedObject(null, this, "Toolbar");
					v.Add(to);
				}
			}
		}
		
		public bool isCurrent()
        {
			return GlobalSingleton.currentMapView == frm.Map3D;
		}

		/// <summary>
		/// The camera is given this node rather than the selected object, and it reads positions
		/// through getFollowInfo; null stops following.
		/// </summary>
		internal void onSetFollowObject(ENMSelectable? sel) {
			followObject_wr.Target = sel;
			frm.Map3D.m_Camera.setFollowObject(sel == null ? null : this);
		}

		public FollowInfo? getFollowInfo()
        {
			var obj = getFollowObject();
			if (obj == null) return null; // This is a valid operation and is used during load to check if the follow object was loaded correctly so please don't add a log message here.
			// Positions are in centimetres; an object without a follow center yields no info.
			EVector3D? newpos_cm = obj.getFollowCenter();
			if (newpos_cm == null) return null;
			if (drapeFollowTarget)
            {
				BaseSurvey? survey = GetDataModel().GetSurvey();
				if (survey != null)
                {
					// Draping replaces the height with the survey surface height at the object's
					// E/N; the value equal to int.MinValue is treated as no height at that spot.
					double zvalue = survey.GetFastZ(newpos_cm.x, newpos_cm.y);
					if (zvalue != -2147483648.0)
                    {
						newpos_cm.z = zvalue;
					}
                    else
                    {
						newpos_cm.z = GlobalSingleton.glp.Camera.TargetENZ_cm.z; // when dragging on a runline keep the last known height
					}
				}
			}
			var fi = new FollowInfo();
			fi.position = newpos_cm;
			fi.gyro_deg = obj.getFollowHeading();
			// For a vessel, the gyro and CMG values replace the generic follow heading.
			if (obj is Vessel instrument)
            {
				fi.gyro_deg = instrument.Gyro;
				fi.cmg_deg = instrument.Cmg;
            }
			
			bool inverseRunline = false;
			if (obj is Vessel instr)
			{
				inverseRunline = instr.InverseRunline;
			}

			NaviModel.Runline.NMRunline? route = GetDataModel().GetKpProvider();
			if (route != null)
            {
				// The route heading is the direction between two points just behind and just ahead
				// of the object's KP; the position is passed in metres.
				double obj_kp = route.PositionToKp(newpos_cm*0.01);
				EVector3D? pos2 = route.KpToPosition(obj_kp-0.01);
				EVector3D? pos3 = route.KpToPosition(obj_kp+0.01);
				if (pos2 != null && pos3 != null)
				{
					// Points behind at (0,0) and ahead at (0,10) give a direction (0,10) along
					// increasing N; an inverse runline flips it to (0,-10).
					EVector2D direction = inverseRunline ? new EVector2D(pos2 - pos3) : new EVector2D(pos3 - pos2);
					fi.routeheading_deg = direction.heading_deg();
				}
			}
			return fi;
		}

		public AutoZoomInfo? getAutoZoomInfo()
		{
			// Returns null when no objects are set; references whose target is gone are skipped,
			// so the list can still end up empty.
			if (autoZoomReferences.Count == 0) return null;
			var azInfo = new AutoZoomInfo { ObjectsToAutoZoomTo = new List<EVector3D>() };
			foreach (var autoZoomReference in autoZoomReferences.Where(autoZoomReference => autoZoomReference.Target != null))
			{
				azInfo.ObjectsToAutoZoomTo.Add(autoZoomReference.Target.GetCenterPositionENZ_cm());
			}
			return azInfo;
		}

		public override void DrawGL(GLParameters Glp)
        {
			base.DrawGL(Glp);
			// This draws the clipping plane of this view into other views, never into itself.
			if (ReferenceEquals(glp, Glp))
				return; // Do not draw the view plane for yourself.
			// Only a 2D view that is drawing gets the outline, and only while this view uses
			// vertical clipping.
			if (Glp.Camera.Display2D && glp.StaticPar.ClippingMode == EStaticParameters.ClippingModes.Vertical)
            {
				EVector3D center = glp.Camera.TargetENZ_cm;
				EVector3D northish = glp.Camera.heading3D;
				EVector3D ewish = northish.hatcw();
				// Half the screen width in centimetres; a 200 m wide view gives 10000 cm on each
				// side of the target.
				double width = glp.Camera.screenWidth_m * 100 * 0.5;
				// The heading vector is scaled by half the clipping-plane thickness in
				// centimetres, so the four corners span the full thickness across the plane.
				northish.Scale(100 * glp.StaticPar.ClippingPlaneThichness_m * 0.5);
				EVector3D plane1 = center - ewish*width + northish;
				EVector3D plane2 = center + ewish*width + northish;
				EVector3D plane3 = center + ewish*width - northish;
				EVector3D plane4 = center - ewish*width - northish;
				Glp.DrawLine(plane1, plane2, Color.White, 2);
				Glp.DrawLine(plane2, plane3, Color.White, 2);
				Glp.DrawLine(plane3, plane4, Color.White, 2);
				Glp.DrawLine(plane4, plane1, Color.White, 2);
			}
		}
		public override void getInfo(InfoWindow.InfoWindowItems? iw)
        {
			// Errors are logged through BeginInvoke, so the call can come from any thread and
			// still return at once.
			if (iw == null){
				GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError("Tried to getInfo while infoWindowItem (iwi) was null."));
				return;
			}
			
			base.getInfo(iw);
			ECamera camera = frm.Map3D.m_Camera;
			if (camera == null){
				GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError("Tried to getInfo while camera from MapForm was null."));
				return;
			}
			
			iw.addCategory("General");
			iw.addString("View mode", camera.ViewMode.ToString());
			iw.addDouble("Scale Z", camera.ZScale, 1, "", 2);
			
			iw.addCategory("Follow");
			iw.addDouble("View angle", camera.angledif, 1, "deg", 2);
			iw.addDouble("Follow heading", camera.followHeading, 1, "deg", 2);
			
			iw.addCategory("View Orientation");
			iw.addDouble("Heading", camera.ZAngle_deg, 1, "deg", 2);
			iw.addDouble("Pitch", camera.XAngle_deg, 1, "deg", 2);
			
			camera.GetFov(out double actual_fovh, out double actual_fovv);
			
			iw.addCategory("Zoom");
			iw.addDouble("FOV H", actual_fovh, 1, "deg", 2);
			iw.addDouble("FOV V", actual_fovv, 1, "deg", 2);
			iw.addCategory("Scale");
			iw.addDoubleWithXYUnit("Eye Distance to Target", camera.CameraDistance_cm * 0.01);
			iw.addDoubleWithXYUnit("View width", camera.screenWidth_m * 1.0);
			iw.addDoubleWithXYUnit("View height", camera.screenHeight_m * 1.0);
			// The label shows 16/9 as "1.78" in the invariant culture for comparison with the
			// actual ratio.
			iw.addDouble("Aspect ratio (16/9=" + (16.0/9.0).ToString("F2", CultureInfo.InvariantCulture) + ")", camera.screenWidth_m/camera.screenHeight_m, 1, "", 2);
			
			iw.addCategory("Eye Position");
			iw.addDoubleWithXYUnit("E", camera.PositionENZ_cm.x * 0.01);
			iw.addDoubleWithXYUnit("N", camera.PositionENZ_cm.y * 0.01);
			iw.addDoubleWithZUnit("Z", camera.PositionENZ_cm.z * 0.01);
			
			iw.addCategory("Mouse Position");
			iw.addDoubleWithXYUnit("x", camera.MouseRaySource.x * 0.01);
			iw.addDoubleWithXYUnit("y", camera.MouseRaySource.y * 0.01);
			iw.addDoubleWithZUnit("z", camera.MouseRaySource.z * 0.01);
			
			iw.addCategory("Mouse Ray");
			iw.addDoubleWithXYUnit("x", camera.MouseRayDirection.x);
			iw.addDoubleWithXYUnit("y", camera.MouseRayDirection.y);
			iw.addDoubleWithZUnit("z", camera.MouseRayDirection.z);

			iw.addCategory("Target Position");
			iw.addDoubleWithXYUnit("E", camera.TargetENZ_cm.x*0.01);
			iw.addDoubleWithXYUnit("N", camera.TargetENZ_cm.y*0.01);
			iw.addDoubleWithZUnit("Z", camera.TargetENZ_cm.z*0.01);
			
			iw.addCategory("CamX");
			iw.addDouble("X", camera.m_CamX.x, 1, "", 5);
			iw.addDouble("Y", camera.m_CamX.y, 1, "", 5);
			iw.addDouble("Z", camera.m_CamX.z, 1, "", 5);

			iw.addCategory("CamY");
			iw.addDouble("X", camera.m_CamY.x, 1, "", 5);
			iw.addDouble("Y", camera.m_CamY.y, 1, "", 5);
			iw.addDouble("Z", camera.m_CamY.z, 1, "", 5);
			
			iw.addCategory("CamZ");
			iw.addDouble("X", camera.m_CamZ.x, 1, "", 5);
			iw.addDouble("Y", camera.m_CamZ.y, 1, "", 5);
			iw.addDouble("Z", camera.m_CamZ.z, 1, "", 5);
			
			// Frustum data is listed only when the first two planes and their points and normals
			// exist.
			if (FrustumPlanesValid(camera.frustumPlanes))
			{
				iw.addCategory("Frustum 0");
				iw.addDoubleWithXYUnit("posx", camera.frustumPlanes[0].m_P.x*0.01);
				iw.addDoubleWithXYUnit("posy", camera.frustumPlanes[0].m_P.y*0.01);
				iw.addDoubleWithZUnit("posz", camera.frustumPlanes[0].m_P.z*0.01);
				iw.addDouble("nx", camera.frustumPlanes[0].m_N.x, 1, "", 2);
				iw.addDouble("ny", camera.frustumPlanes[0].m_N.y, 1, "", 2);
				iw.addDouble("nz", camera.frustumPlanes[0].m_N.z, 1, "", 2);
				
				iw.addCategory("Frustum 1");
				iw.addDoubleWithXYUnit("posx", camera.frustumPlanes[1].m_P.x*0.01);
				iw.addDoubleWithXYUnit("posy", camera.frustumPlanes[1].m_P.y*0.01);
				iw.addDoubleWithZUnit("posz", camera.frustumPlanes[1].m_P.z*0.01);
				iw.addDouble("nx", camera.frustumPlanes[1].m_N.x, 1, "", 2);
				iw.addDouble("ny", camera.frustumPlanes[1].m_N.y, 1, "", 2);
				iw.addDouble("nz", camera.frustumPlanes[1].m_N.z, 1, "", 2);
			}
			double[] modelmat = new double[16];
			// The camera's matrix replaces the new array; it is read as 16 values, four per row,
			// and C# evaluates the k++ arguments left to right.
			modelmat = camera.modelMatrix;
			int k = 0;
			iw.addCategory("GL");
			iw.addString("Model Matrix", formatline(modelmat[k++],modelmat[k++],modelmat[k++],modelmat[k++]));
			iw.addString("", formatline(modelmat[k++],modelmat[k++],modelmat[k++],modelmat[k++]));
			iw.addString("", formatline(modelmat[k++],modelmat[k++],modelmat[k++],modelmat[k++]));
			iw.addString("", formatline(modelmat[k++],modelmat[k++],modelmat[k++],modelmat[k++]));
		}

		/// <summary>
		/// Checks the array is non-null, has at least two planes, and that both planes have point
		/// and normal set.
		/// </summary>
		bool FrustumPlanesValid(EPlane[] frustumPlanes)
        {
			if (frustumPlanes == null) return false;
			if (frustumPlanes.Length < 2) return false;
			if (frustumPlanes[0].m_P == null) return false;
			if (frustumPlanes[0].m_N == null) return false;
			if (frustumPlanes[1].m_P == null) return false;
			if (frustumPlanes[1].m_N == null) return false;
			return true;
		}
		
		string formatline(double a, double b, double c, double d)
        {
			string aa = formatcoord(a);
			string bb = formatcoord(b);
			string cc = formatcoord(c);
			string dd = formatcoord(d);
			return aa + "  " + bb + "  " + cc + "  " + dd;
		}
		
		/// <summary>
		/// Uses eight decimals in the current culture and prefixes non-negative values with a space
		/// so they line up with negatives: 0.5 gives " 0.50000000", -0.5 gives "-0.50000000".
		/// </summary>
		string formatcoord(double k)
        {
			string s = k.ToString("F8");
			if (k>=0)
				s = " " + s;
			return s;
		}
		/// <summary>
		/// Views whose keys match are the ones whose cameras are synced.
		/// </summary>
		public string getSyncedViewKey()
        {
			return syncedViewsKey;
		}
		/// <summary>
		/// Exports the target in metres along with the angles, screen width and 2D flag for another
		/// view to copy.
		/// </summary>
		public void getCameraDetails(CameraDetails cd)
        {
			var cam = glp.Camera;
			cd.pos_m = cam.TargetENZ_cm * 0.01;
			cd.anglex = cam.XAngle_deg;
			cd.anglez = cam.ZAngle_deg;
			cd.width_m = cam.screenWidth_m;
			cd.is2d = cam.Display2D;
		}
		/// <summary>
		/// Applies only the fields that are set, so a partial CameraDetails changes just those
		/// values; the position is converted back to centimetres.
		/// </summary>
		public void setCameraDetails(CameraDetails cd)
        {
			var cam = glp.Camera;
			if (cd.pos_m != null)
				cam.SetTarget(cd.pos_m * 100);
			if (cd.width_m.HasValue)
				cam.screenWidth_m = cd.width_m.Value;
			if (cd.anglex.HasValue)
				cam.XAngle_deg = cd.anglex.Value;
			if (cd.anglez.HasValue)
				cam.ZAngle_deg = cd.anglez.Value;
			if (cd.is2d.HasValue)
				cam.Display2D = cd.is2d.Value;
		}
		public MapView3D mapView
        {
			get { return frm.Map3D; }
		}
		public GLParameters glp
        {
			get { return frm.Map3D.GlParam; }
		}
		public new static void s_onLocalZoom3D(logWindowParams parameters)
        {
			// Toggles the flag on the global GLParameters, not on this view, and logs the new
			// state.
			bool on = !GlobalSingleton.glp.StaticPar.localzoom3D;
			GlobalSingleton.glp.StaticPar.localzoom3D = on;
			GlobalSingleton.LogMessage("Local zoom 3D is "+(on?"on":"off"));
		}
		public void onSetAutoZoomObjects(List<E3DLink>? objectsToFollow)
        {
			// Old references are always dropped; a null or empty list turns camera auto-zoom off.
			autoZoomReferences.Clear();
			if (objectsToFollow == null || objectsToFollow.Count == 0)
			{
				frm.Map3D.m_Camera.SetAutoZoomObjects(null);
				return;
			}

			foreach (var obj in objectsToFollow)
			{
				autoZoomReferences.Add(new NMReference<E3DLink>{RequiredInTree = true, Target = obj});
			}
			
			// The data model's follow object becomes this node, and the camera reads targets back
			// through getAutoZoomInfo.
			GlobalSingleton.DataModel.setFollowObject(this);
			frm.Map3D.m_Camera.SetAutoZoomObjects(this);
		}
		public override void GetContextMenuItems(ToolStripItemCollection items)
        {
			base.GetContextMenuItems(items);
			new ContextWrap(this,items)
			.add("Add screen overlay",onAddScreenOverlay);
		}
		public void onAddScreenOverlay()
        {
			var overlay = new OverlayDashboard();
			// The dashboard becomes a child, which is how onPaintOverlay and collectMouseTouch
			// find it.
			AddChild(overlay);
			Select(overlay);
		}

		public void DrawOverlay()
        {
			glp.DrawOverlay(onPaintOverlay);
		}

		public void DrawPalette()
		{
			// The view id is published for the duration of the palette draw and removed right
			// after.
			Temp.setInt("CURRENTLY_DRAWING_MAPVIEW", glp.id);
			GLParameters.DrawPalette(glp, palette.getPaletteLegend());
			Temp.remove("CURRENTLY_DRAWING_MAPVIEW");
		}

		/// <summary>
		/// Paint order sets stacking: dashboards first, then the thumb, toolbar, scale bar and
		/// cycle painter on top.
		/// </summary>
		void onPaintOverlay(GraphicsWrapper g, Overlay.Parameters args)
		{
			// Iterates every child as an OverlayDashboard.
			foreach (OverlayDashboard overlay in m_Children)
            {
				overlay.onPaint(g, args);
            }
			if (ThumbHelper.shouldDrawTreeThumb(getForm(), glp))
            {
				treethumb.draw(g, args, ThumbHelper.anythingOpen());
				
            }
            else
            {
				// Hiding empties the thumb rectangle, so clicks stop hitting it while it is not
				// drawn.
				treethumb.hide();
            }
			overlaytb.draw(g, args);
			
			if (glp.StaticPar.DrawScalebar)
            {
				scalebar.drawScalebar(g, glp);
			}
			cyclepainter.paint(g);
		}

		public int getMessageLift()
        {
			// Returns the scale bar height in pixels when it is drawn, and 0 otherwise.
			if (glp.StaticPar.DrawScalebar)
				return scalebar.height;
			return 0;
		}
		
		public new static void s_onOverlayDashboard(logWindowParams args)
        {
			// Sets the flag and then adds a new dashboard to every map view.
			Temp.setBool("OverlayDashboardEnabled", true);
			foreach (var view in GlobalSingleton.DataModel.GetViews().getSelectables<NM3DViewNode>())
            {
				view.onAddScreenOverlay();
            }
		}

		public override bool OnTimer(int ticks)
        {
			bool redraw = base.OnTimer(ticks);
			if (glp.StaticPar.ClippingMode == EStaticParameters.ClippingModes.Vertical)
            {
				var cam = glp.Camera;
				double camdist = cam.CameraDistance_cm;
				EVector3D pos = cam.TargetENZ_cm;
				// In vertical clipping mode, a change of camera distance or target since the last
				// check forces a redraw, so the clipping outline in other views follows the
				// camera.
				bool dirty = DirtyCheck.begin(this, "dfdfw").add(camdist).add(pos).isDirty();
				redraw = redraw || dirty;
			}
			// The non-short-circuit | makes sure cyclepainter.dirty() is called on every tick,
			// even when a redraw is already due.
			redraw = redraw | cyclepainter.dirty();
			return redraw;
		}
		
		public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
			// Acts only on a completed click; a thumb hit toggles the left windows and skips the
			// toolbar.
			if (glp.m_bClicked)
            {
				if (treethumb.touched(glp.m_nMouseX, glp.m_nMouseY))
                {
					ThumbHelper.toggleLeftDockedWindows();
					return true;
				}
				if (overlaytb.click(glp.m_nMouseX, glp.m_nMouseY))
                {
					// The static time is shared by all views and records the last toolbar click.
					toolbarclicktime = DateTime.Now;
				}
			}
			// Always reports the event as handled.
			return true;
		}
		/// <summary>
		/// Read and write the view id stored in glp.
		/// </summary>
		private int dxs() { return glp.id; }
		private void dxt(int n) { glp.id = n; }
		public static DateTime toolbarclicktime;

		private MapForm frm;

		/// <summary>
		/// Dialog host for removing sections; it holds a copy of the list and one unchecked
		/// CheckItem per section, with the section as its data.
		/// </summary>
		private class OverlayFunctionSettings : AutoForm.Host
		{
			public List<OverlayToolbarSection> OverlayToolbarSections;
			public List<CheckItem> checkItems = new List<CheckItem>();

			public OverlayFunctionSettings(List<OverlayToolbarSection> overlayToolbarSection)
			{
				OverlayToolbarSections = new List<OverlayToolbarSection>(overlayToolbarSection);
				checkItems = OverlayToolbarSections.Select(o => new CheckItem(o.Name, false, o)).ToList();
			}

			public void ExposeGui(AutoControl.Handler v)
			{
				v.CheckList("Items To Remove", ref checkItems, 30);
				// Checked items are removed only from the copy; the caller removes them from the
				// view's list.
				if (v.varsChanged())
				{
					foreach (var item in checkItems)
					{
						if (item.Checked)
							OverlayToolbarSections.Remove(item.Data as OverlayToolbarSection);
					}

				}
			}
		}

		private class TreeThumb
        {
			private ThumbImage imageClose;
			private ThumbImage imageOpen;
			public TreeThumb()
            {
				imageClose = new ThumbImage("thumbleft");
				imageOpen = new ThumbImage("thumbright");
			}

			private Rectangle drawnrect;
			internal void draw(GraphicsWrapper g, Overlay.Parameters args, bool anythingOpen)
            {
				ThumbImage im;
				// With left windows open it shows the image named for closing them, otherwise the
				// one for opening.
				if (anythingOpen)
					im = imageClose;
				else
					im = imageOpen;
				
				Bitmap thumb = im.bm;
				// A 20x40 rectangle is used when the theme has no bitmap.
				int w = 20;
				int h = 40;
				if (thumb != null)
				{
					w = thumb.Width;
					h = thumb.Height;
				}
				drawnrect.X = 0;
				// Centred vertically on the left edge: a 600-pixel-high area and a 40-pixel thumb
				// give Y = 280.
				drawnrect.Y = (int)((g.Height - h)/2);
				drawnrect.Width = w;
				drawnrect.Height = h;
				
				if (thumb != null)
                {
					// The image is drawn only through a form graphics wrapper; the rectangle is
					// still set, so hit-testing works either way.
					if (g is FormGraphicsWrapper fg)
                    {
						fg.g.DrawImage(thumb, drawnrect.Left, drawnrect.Top);
					}
				}
                else
                {
					g.FillRectangle(g.CreateBrush(Color.Black), drawnrect.X, drawnrect.Y, drawnrect.Width, drawnrect.Height);
				}
			}
			public bool touched(int x, int y)
            {
				return drawnrect.Contains(x, y);
			}
			
			internal void hide()
            {
				// A width and height of -1 make Contains false for every point.
				drawnrect.X = 0;
				drawnrect.Y = 0;
				drawnrect.Width = -1;
				drawnrect.Height = -1;
			}
			
			class ThumbImage
            {
				public string name;
				public Bitmap bm
                {
					get
                    {
						// Looked up from the current theme on each read, so a theme change takes
						// effect at the next draw.
						return ThemeManager.current.GetThemeBitmap(name);
					}
				}
				public ThumbImage(string name)
                {
					this.name = name;
				}
			}
		}
		
		private class ThumbHelper
        {
			/// <summary>
			/// Draws only when the general setting and screen overlays are both on and this form is
			/// a document with no other document further left on screen.
			/// </summary>
			public static bool shouldDrawTreeThumb(EDockForm f, GLParameters glp)
            {
				if (GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bDrawTreeThumb)
					if (glp.StaticPar.m_bDrawScreenOverlays)
						if (isDocument(f.DockHandler))
                        {
							int left = getleft(f);
							if (anyoneMoreLeft(left))
								return false;
							return true;
						}
				return false;
			}

			private static bool isDocument(DockContentHandler h)
            {
				// I don't know why but any object dragged away is no longer Pane.FloatWindow but Visible and Docked.
				if (h.VisibleState != DockState.Document)
					return false;
				// Both the visible state and the dock state must be Document.
				if (h.DockState != DockState.Document)
					return false;
				return true;
			}

			private static int getleft(Form f)
            {
				// Screen X of the form's client origin, used to compare documents left to right.
				return f.PointToScreen(new Point(0,0)).X;
			}

			private static bool anyoneMoreLeft(int k)
            {
				foreach (IDockContent content in GlobalSingleton.MF.DockPanel.Contents)
                {
					if (isDocument(content.DockHandler))
                    {
						int left = getleft(content.DockHandler.Form);
						// A strictly smaller X wins; documents at the same X do not hide the
						// thumb.
						if (left < k)
							return true;
					}
				}
				return false;
			}

			public static bool anythingOpen()
            {
				foreach (IDockContent content in GlobalSingleton.MF.DockPanel.Contents)
				{
					if (content.DockHandler.VisibleState == DockState.DockLeft)
                    {
						// Counts only content that is both visible and docked on the left, not
						// auto-hidden.
						if (content.DockHandler.DockState == DockState.DockLeft)
							return true;
					}
				}
				return false;
			}

			public static void toggleLeftDockedWindows()
            {
				// Read once before the loop, so every window moves in the same direction even as
				// the states change.
				bool anythingopen = anythingOpen();
				
				foreach (IDockContent content in GlobalSingleton.MF.DockPanel.Contents)
                {
					var form = content as EDockForm;
					if (form != null)
                    {
						var vs = content.DockHandler.VisibleState;
						// Both docked-left and auto-hidden-left windows are affected.
						bool windowOpen = (vs == DockState.DockLeft) || (vs == DockState.DockLeftAutoHide);
						if (windowOpen)
                        {
							if (anythingopen)
								slideformaway(form);
                            else
								slideFormOn(form);
						}
					}
				}
			}

			private static void slideformaway(EDockForm f)
            {
				// Forms not owned by a selectable close the active content of their pane;
				// selectable forms are collapsed to the left auto-hide strip.
				if (!(f.getOwner() is ENMSelectable))
				{
					f.DockHandler.Pane.CloseActiveContent();
				}
				else
				{
					f.DockHandler.VisibleState = DockState.DockLeftAutoHide;
				}
			}

			private static void slideFormOn(EDockForm f)
            {
				// Docks the form on the left and shows it again.
				f.DockHandler.VisibleState = DockState.DockLeft;
				f.DockHandler.Show();
			}
			
		}
	}
}
