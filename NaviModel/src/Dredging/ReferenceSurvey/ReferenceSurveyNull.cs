/*
 * A data-free survey that satisfies the whole BaseSurvey contract, so any code holding a
 * BaseSurvey can call it like a real one. The only state is the display name in EModel.Name and a
 * Guid field that only ever holds Guid.Empty. The name is set during construction: the
 * parameterless constructor runs first through :this() and sets "NONE", and then the second
 * constructor may overwrite it. After that nothing changes: height queries give NaN, collection
 * getters build a new empty instance on each call, flags report false, and mutators, event
 * handlers and Serialize drop their input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using static SelroNor.InfoWindow;
using Alvetro.Utils;
using static Alvetro.Utils.UnitScheme;
using CaltaTec;

namespace NaviModel.Dredging.ReferenceSurvey
{
    /// <summary>
    /// Stands in for a reference survey that holds no data. Every query returns NaN, empty, false,
    /// null or -1, and every mutator does nothing, so callers can keep one code path without null
    /// checks.
    /// </summary>
    public class ReferenceSurveyNull : BaseSurvey
    {
		/// <summary>
		/// Assigned only Guid.Empty, both here and in the parameterless constructor.
		/// </summary>
		Guid _guidRef = Guid.Empty;

		public ReferenceSurveyNull()
		{ 
			_guidRef = Guid.Empty;
			// "NONE" is the label shown when no name is passed, because GetLabel returns
			// EModel.Name.
			EModel.Name = "NONE";
		}

		/// <summary>
		/// tinSurvey is never read; only a non-empty sName replaces the "NONE" label.
		/// </summary>
		public ReferenceSurveyNull(BaseSurvey tinSurvey, string sName = "") :this()
		{
            // Example: new ReferenceSurveyNull(s, "") keeps "NONE" from :this(), while new
            // ReferenceSurveyNull(s, "Survey A") makes GetLabel return "Survey A".
            if (!string.IsNullOrEmpty(sName))
            {
                EModel.Name = sName;
            }
        }

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

        /// <summary>
        /// Private, so only GetTypeName reaches it. The string matches the class name exactly.
        /// </summary>
        static string s_GetTypeName()
		{
			return "ReferenceSurveyNull";
		}

        /// <summary>
        /// An empty result rather than null, so report code can read it without a null check.
        /// </summary>
        public override VolumeReportResult CalculateDifference(BaseSurvey sur, progressCallback cb)
        {
            // A new instance on each call, so one caller changing the result cannot affect what
            // another caller gets.
            return new VolumeReportResult();
        }

        /// <summary>
        /// vEND_cm is not touched, so its z values keep whatever they held before the call. The
        /// iBeg..iEnd range and nSampleSize are ignored.
        /// </summary>
        public override void GetDTMZ(List<EVector3D> vEND_cm, string surface, int iBeg, int iEnd, int nSampleSize, geometryProgress progressCallback)
        {
		}

		/// <summary>
		/// NaN instead of zero, so a missing surface is never taken for a real depth of zero.
		/// </summary>
		public override double GetDTMZ(double x, double y)
		{
			return Double.NaN;
        }

        /// <summary>
        /// The map is not written, so its cells keep their previous contents.
        /// </summary>
        public override void GetDTMZ(IntMap map, Transform t, EPolygon2D bounding, geometryProgress cb)
        {
        }

        /// <summary>
        /// All four add overloads discard the child, so GetChildElements stays empty and no refresh
        /// runs, whatever doRefresh or Position is passed.
        /// </summary>
        public override void AddChild(ESelectable sel)
        {
        }

        public override void AddChild(ESelectable sel, bool doRefresh)
        {
        }

        public override void AddChildAt(ESelectable sel, int Position)
        {
        }

        public override void AddChildNoLog(ESelectable sel)
        {
        }

        public override void BeginRender(GLParameters Glp)
        {
        }

        /// <summary>
        /// No distribution is offered, in line with the other capability checks below.
        /// </summary>
        public override bool CanDistribute()
        {
            return false;
        }

        /// <summary>
        /// Together with CanRemoveChild and canBeDeleted returning false, no removal check on this
        /// node or its children passes.
        /// </summary>
        public override bool CanRemove()
        {
            return false;
        }

        public override bool CanRemoveChild(ESelectable sel)
        {
            return false;
        }

        /// <summary>
        /// The points and name are ignored, and nothing is cleaned or recorded for undo.
        /// </summary>
        public override void CleanPlane(List<EVector3D> points_cm, string name)
        {
        }

        public override void CleanPlaneCanceled()
        {
        }

        public override void ClearChildren()
        {
        }

        public override void CollectNearestRoots(EVector3D p, List<NearestCandidate> v)
        {
        }

        /// <summary>
        /// Returns 0 for any ReferenceSurveyNull, itself included, and -1 for every other argument,
        /// so this type sorts before whatever else it is compared with.
        /// </summary>
        public override int CompareTo(object obj)
        {
            return obj is ReferenceSurveyNull ? 0 : -1;
        }

        public override void Create()
        {
        }

        /// <summary>
        /// False for every surface name, including the "Average" default that GetBestZ takes.
        /// </summary>
        public override bool DoMapExist(string surface)
        {
            return false;
        }

        public override void DrawGL(GLParameters Glp)
        {
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
        }

        public override void EC3DCanceled()
        {
        }

        public override void EC3DClean(List<EVector3D> points_cm)
        {
        }

        public override void Expand(ESelectable item)
        {
        }

        public override void ExposeGui(Handler v)
        {
        }

        /// <summary>
        /// surface and maxCellsize are ignored. Any coordinate, inside or outside any area, gives
        /// NaN.
        /// </summary>
        public override double GetBestZ(double x, double y, string surface = "Average", int maxCellsize = 100000)
        {
            return Double.NaN;
        }

        /// <summary>
        /// Sets every vector's z to NaN in place, as the single-point GetBestZ returns, and keeps
        /// its x and y. An empty list is left as it is.
        /// </summary>
        public override void GetBestZ(ref List<EVector3D> vVectors, string surface = "Average")
        {
            // vVectors must not be null, because foreach over a null list throws. Only the z of
            // the existing elements is changed, and the list itself is not replaced.
            foreach(var v in vVectors)
                v.z = double.NaN;
        }

        /// <summary>
        /// A vector of NaNs rather than null, so callers that do arithmetic on it get NaN instead
        /// of an exception.
        /// </summary>
        public override EVector3D GetCenterPositionENZ_cm()
        {
            return new EVector3D(Double.NaN, Double.NaN, Double.NaN);
		}

        public override System.Collections.ArrayList GetChildElements()
        {
            // A new list on each call, so a caller adding to it changes nothing in later results.
            return new System.Collections.ArrayList();
        }

        /// <summary>
        /// The context-menu host is this object itself, but HasContextMenu returns false, so no
        /// menu is built.
        /// </summary>
        public override ENMSelectable GetContextMenuHost()
        {
            return this;
        }

        public override Image GetContextMenuItemDeleteIcon()
        {
            // Null icons go with HasContextMenuItemDelete, MoveUp and MoveDown all returning
            // false.
            return null;
        }

        public override Image GetContextMenuItemMoveDownIcon()
        {
            return null;
        }

        public override Image GetContextMenuItemMoveUpIcon()
        {
            return null;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
        }

        /// <summary>
        /// cd is left as passed, and the Antal count is not used.
        /// </summary>
        public override void GetDataOfType(ENMSelectable.ColumnData cd, int Antal)
        {
        }

        public override void GetDataTypes(AsciiExportForm.ExportTypes et)
        {
        }

        /// <summary>
        /// Returns null rather than an empty array, so callers must check for null before
        /// iterating.
        /// </summary>
        public override string[] GetDefaultChildren()
        {
            return null;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
        }

        void OnClick()
        {
        }

        public override System.Collections.Generic.List<NaviModel.Event.Event> GetEvents()
        {
            return new System.Collections.Generic.List<NaviModel.Event.Event>();
        }

        public override System.Collections.Generic.List<EVector3D> GetExportPointList(out string sName, out bool bInterpolate, double step)
        {
            // Out parameters must be assigned before returning, so the name is empty and
            // interpolation is off. step is ignored.
            sName = String.Empty;
            bInterpolate = false;
            return new System.Collections.Generic.List<EVector3D>();
        }

        public override System.Collections.Generic.List<EVector3D> GetExportPointListNoGui(out string sName, out bool bInterpolate, double step)
        {
            sName = String.Empty;
            bInterpolate = false;
            return new System.Collections.Generic.List<EVector3D>();
        }

        public override LengthUnits? GetExportPointUnit(out string specialName)
        {
            // A null nullable unit together with an empty specialName means no unit is given for
            // export.
            specialName = String.Empty;
            return null;
        }

        public override ENMSelectable.ExtraInfo GetExtraInfoForType(ENMSelectable.ColumnData cd)
        {
            // A default ExtraInfo built fresh on each call, carrying nothing from cd.
            return new ExtraInfo();
        }

        public override double GetFastZInterpolated(double x, double y)
        {
            // NaN, the same as GetFastZ, GetDTMZ and GetBestZ, so every height lookup on this
            // survey agrees.
            return Double.NaN;
        }

        public override void GetFlyRoute(out System.Collections.Generic.List<EVector3D> vRoute, out string sName)
        {
            // The route is an empty list rather than null, so callers can count or loop over it
            // directly.
            vRoute = new System.Collections.Generic.List<EVector3D>();
            sName = System.String.Empty;
        }

        public override string GetHelpURL()
        {
            return String.Empty;
        }

        public override int GetImage()
        {
            // Returns the same -1 as GetSelectedImage, so selection does not change the icon
            // index.
            return -1;
        }

        public override string GetLabel()
        {
            // The name set by the constructors: "NONE" unless a non-empty sName was given.
            return EModel.Name;
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            return null;
        }

        public override DateTime GetMySyncDateTime()
        {
            // DateTime.MinValue is the earliest DateTime, so any real sync time compares as later.
            // SetMySyncDateTime discards its argument, so this value never changes.
            return DateTime.MinValue;
        }

        public override void GetParentList(ref System.Collections.ArrayList lParents)
        {
        }

        public override int GetSelectedImage()
        {
            return -1;
        }

        public override AutoForm.Host GetSettings(int settings)
        {
            // No settings host for any settings value, so callers must check for null before using
            // it.
            return null;
        }

        public override System.Collections.Generic.List<ENMSelectable.SortingMethod> GetSortingMethods()
        {
            return new System.Collections.Generic.List<ENMSelectable.SortingMethod>();
        }

        public override string GetSurface()
        {
            // SetSurface ignores its argument, so this stays empty even after a surface is set.
            return String.Empty;
        }

        public override System.Drawing.Color GetTextColor()
        {
            // Color.Empty is a struct value, not null, and its IsEmpty property is true, so
            // callers can test IsEmpty to fall back to a default colour.
            return System.Drawing.Color.Empty;
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
        }

        public override bool HasContextMenu()
        {
            // With no menu, GetContextMenuItems adds nothing and OnContextMenuCommand does not run
            // any command.
            return false;
        }

        public override bool HasContextMenuItemDelete()
        {
            return false;
        }

        public override bool HasContextMenuItemMoveDown()
        {
            return false;
        }

        public override bool HasContextMenuItemMoveUp()
        {
            return false;
        }

        public override bool IsAlive()
        {
            return false;
        }

        public override bool IsBold()
        {
            return false;
        }

        public override bool IsEditable()
        {
            return false;
        }

        public override bool IsExpanded()
        {
            return false;
        }

        public override bool IsTypeName(string sType)
        {
            // False for every string, even "ReferenceSurveyNull", which GetTypeName returns.
            return false;
        }

        public override bool IsValidData()
        {
            return false;
        }

        public override bool IsValidLabel(string label)
        {
            return false;
        }

        public override bool IsVisible()
        {
            // Hidden in views and in the tree, matching getNewViewSettingsInstance starting with
            // visible false.
            return false;
        }

        public override bool IsVisibleInTree()
        {
            return false;
        }

        public override bool LevelAdjust(ENMSelectable.LevelAdjuster.Adjuster Adjuster)
        {
            return false;
        }

        public override void LoadLine(string sFile)
        {
        }

        public override void LostInputListener()
        {
        }

        public override void Notify(NotificationType nEvent, object o)
        {
        }

        public override void OnAdded()
        {
        }

        public override void OnChildRemoved(ESelectable sel)
        {
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // Returns -1 for any nIndex without calling the base class, so no menu index is passed
            // on.
            return -1;
        }

        public override void OnDelete(object sender, EventArgs e)
        {
        }

        public override bool OnDoubleClick(GLParameters glp, EventArgs e)
        {
            return false;
        }

        public override void OnF2Renamed(string newName)
        {
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            return false;
        }

        public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
        {
            return false;
        }

        public override bool OnMouseMove(GLParameters glp, MouseEventArgs e)
        {
            return false;
        }

        public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
            return false;
        }

        public override bool OnMouseWheel(GLParameters Glp, MouseEventArgs e)
        {
            return false;
        }

        public override void OnMoveDown(object sender, EventArgs e)
        {
        }

        public override void OnMoveUp(object sender, EventArgs e)
        {
        }

        public override void OnNameChangedFromGUI()
        {
        }

        public override void OnPropertyChanged(ref int index)
        {
        }

        public override void OnRemoved(RemoveEvents mode)
        {
        }

        public override void OnSelected()
        {
        }

        public override void OnSmooth(int nAxisMask, int nNumTimes)
        {
        }

        /// <summary>
        /// The timer tick is not handled, and false is returned on every tick.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            return false;
        }

        public override void OnTreeNodeChecked(bool newState)
        {
        }

        public override void Redo(UserEvent ue)
        {
        }

        public override void Refresh()
        {
        }

        public override void Refresh(ESelectable selectedObject)
        {
        }

        public override void RemoveChild(ESelectable sel, RemoveEvents mode)
        {
        }

        public override void RemoveChildNoLog(ESelectable sel, RemoveEvents mode)
        {
        }

        public override void ResetChildren()
        {
        }

        public override bool SaveData(string sPath, string sFileName)
        {
            // Nothing is written to sPath, and false reports that no data was saved.
            return false;
        }

        public override void SaveLine(string sFile)
        {
        }

        public override void SaveLine(Stream stream)
        {
        }

        public override System.Collections.Generic.List<string> ScriptCallFunction(string name, params string[] vals)
        {
            return new System.Collections.Generic.List<string>();
        }

        public override Alvetro.Common.Utils.Calculator.Scripter.IScriptable ScriptLookupNamespace(string name)
        {
            return null;
        }

        public override void Select(ESelectable selectedObject)
        {
        }

        /// <summary>
        /// Nothing is written or read, so neither the name nor _guidRef is saved, and loading
        /// leaves the constructor's "NONE" or sName in place.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
        }

        public override void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
        }

        public override void SetMySyncDateTime(DateTime dt)
        {
        }

        public override void SetSelected(bool bSelected)
        {
        }

        public override void SetSurface(string surface)
        {
        }

        public override void Undo(UserEvent ue)
        {
        }

        public override void Update(ESelectable selectedObject)
        {
        }

        public override moveToOptions ableToMoveTo()
        {
            // moveToOptions.none offers no move target, so onMoveTo is never given a place to go.
            return moveToOptions.none;
        }

        public override void addToProject()
        {
        }

        public override bool canBeDeleted()
        {
            return false;
        }

        public override void cleanProfile(EProfile.profileDefinition eProfile, List<EVector2D> localCorrds, bool accept)
        {
        }

        public override System.Collections.Generic.List<string> collectDatabases()
        {
            return new System.Collections.Generic.List<string>();
        }

        public override void collectKpAxisObjects(System.Collections.Generic.List<KpAxisDrawable> v)
        {
        }

        public override System.Collections.Generic.List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(string sNames, double kp0, double kp1)
        {
            // Empty for any names and any kp0..kp1 range, even a reversed one.
            return new System.Collections.Generic.List<KpAxisWindow.KPAxisRange>(); 
        }

        public override bool collectMinMaxZOnScreen(int currentFrame, ref int min, ref int max)
        {
            // min and max are left unchanged, and false tells the caller no z range was found on
            // screen.
            return false;
        }

        public override void collectMouseTouch(GLParameters glp, System.Collections.Generic.List<TouchedObject> v)
        {
        }

        public override bool deleteWhenLastChildIsDeleted()
        {
            return false;
        }

        public override void drawProfile(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile)
        {
        }

        public override void drawSolidProfile(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile)
        {
        }

        public override void drawTouchOverlays(GLParameters glp)
        {
        }

        public override bool expandToSelection()
        {
            return false;
        }

        public override System.Collections.Generic.List<EVector3D> getCrossProfile(EVector2D begin, EVector2D end)
        {
            // Empty for any begin and end, including begin equal to end.
            return new List<EVector3D>();
        }

        public override ENMSelectable getDefaultLocationInTree()
        {
            // No default tree location, so callers must place the node themselves or handle null.
            return null;
        }

        /// <summary>
        /// Returns null while getFollowHeading returns NaN, so a follow view must handle both kinds
        /// of empty value.
        /// </summary>
        public override EVector3D getFollowCenter()
        {
            return null;
        }

        public override double getFollowHeading()
        {
            // NaN compares false with every number, so any heading comparison on this value is
            // false.
            return double.NaN;
        }

        public override EDockForm getForm()
        {
            return null;
        }

        public override void getInfo(InfoWindowItems iw)
        {
        }

        /// <summary>
        /// New view settings start hidden, in line with IsVisible returning false.
        /// </summary>
        public override ENMSelectable.ENMSelectableViewSettings getNewViewSettingsInstance()
        {
            return new ENMSelectable.ENMSelectableViewSettings() { EModel = { visible = false } };
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            return false;
        }

        public override int getPolylineCollectionHash()
        {
            // Returns the same -1 on each call, so a caching caller sees the hash as never
            // changing, while getPolylineCollection still returns false.
            return -1;
        }

        public override bool getPolylineCollectionInit()
        {
            return false;
        }

        public override void getStripNames(System.Collections.Generic.List<string> v)
        {
        }

        public override string getSyncFile()
        {
            return string.Empty;
        }

        public override string getSyncName()
        {
            return string.Empty;
        }

        public override Alvetro.Utils.TimeRange getTimeRange()
        {
            // Null here, while the ref overload leaves t0 and t1 as the caller passed them.
            return null;
        }

        public override void getTimeRange(ref DateTime t0, ref DateTime t1)
        {
        }

        public override string getTouchInfoText(TouchedObject to)
        {
            return string.Empty;
        }

        public override bool isGroup()
        {
            // Not a group, so callers do not treat it as a container even though AddChild exists.
            return false;
        }

        public override bool logWindowCommand(string command, logWindowParams param)
        {
            // Every log command is declined, and logWindowHelp adds no lines.
            return false;
        }

        public override void logWindowHelp(System.Collections.Generic.List<logHelpItem> Lines)
        {
        }

        public override void onMoveTo()
        {
        }

        public override void onProfileClickToMove(EProfile.profileDefinition profile, EVector3D p, EProfile.ElementInfo ei)
        {
        }

        public override void onRobotReport()
        {
        }

        public override void sortChildren()
        {
        }

        /// <summary>
        /// The empty string here differs from GetLabel, which returns EModel.Name.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Even the same instance is not equal to itself through this overload.
        /// </summary>
        public bool Equals(ReferenceSurveyNull other)
        {
            return false;
        }

        /// <summary>
        /// Every instance hashes to -1, so all instances land in one bucket of a hash-based
        /// collection.
        /// </summary>
        public override int GetHashCode()
        {
            return -1;
        }

        public override EBoundingBox GetBoundingBox()
        {
            // A default bounding box built fresh on each call, independent of any coordinates.
            return new EBoundingBox();
        }

        public override Double GetFastZ(Double x, Double y)
        {
            return Double.NaN;
        }

        /// <summary>
        /// eaterGetRawPoints is never called and progress is never reported.
        /// </summary>
        public override void GetRawPoints(EPolygon2D boundary, RawPointEater eaterGetRawPoints, geometryProgress progress = null)
        {
        }

        public override bool IsValid()
        {
            // Returns false, the same as IsValidData, so either check rejects this survey.
            return false;
        }

        public override int GetCellsize()
        {
            // Returns the same -1 as the image indices, never a positive cell size.
            return -1;
        }

        public override void LoadFiles(System.Collections.Generic.List<string> files)
        {
        }

        public override EMouseIntersectionPoint3D getMouseIntersection(GLParameters Glp)
        {
            return null;
        }

        /// <summary>
        /// There is nothing to release, so calling Dispose more than once has no effect.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
