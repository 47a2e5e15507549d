/*
 * Wraps another survey model, a TIN or DTM survey, so that it can sit in the project tree as a
 * reference that stands in for that model. Nearly every survey operation is forwarded to the
 * current target through GetRefSurvey, which supplies a ReferenceSurveyNull when no target is set.
 * This covers drawing, height queries, export, scripting, undo and mouse handling. The wrapper
 * keeps its own name, visibility, Active flag and auto-update flag. On load only the target's GUID
 * and name are read, and Notify rebinds the target once the project has loaded. OnTimer can switch
 * the target to the newest survey of the same kind found under the surveys manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils.Calculator.Scripter;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using static SelroNor.InfoWindow;
using Alvetro.Utils;
using static Alvetro.Utils.UnitScheme;
using CaltaTec;
using static NaviModel.EProfile;
using Host = SelroNor.AutoForm.Host;

namespace NaviModel.Dredging.ReferenceSurvey
{
    /// <summary>
    /// Geometry and data all come from the target. This class handles only naming, the Active
    /// state, the tree display, removal rules, persistence and choosing the target.
    /// </summary>
    public class ReferenceSurveyBase : BaseSurvey
    {
        /// <summary>
        /// Holds the wrapped survey. SetReferenceModel replaces its Target, and every forwarding
        /// member reads it through GetRefSurvey.
        /// </summary>
        private NMReference<BaseSurvey> _refSurvey;

        /// <summary>
        /// GUID of the target as read from a saved project or set by SetReferenceModel. Notify
        /// matches it against the loaded surveys to restore the target.
        /// </summary>
        Guid _guidRef = Guid.Empty;
        /// <summary>
        /// Target name recorded alongside the GUID. Saving writes the live target's name, not this
        /// field.
        /// </summary>
        string _surveyRefName = string.Empty;
        /// <summary>
        /// Backing field for AutomaticUpdateToLatestModel. While it is true, each OnTimer tick may
        /// switch the target.
        /// </summary>
        bool _AutomaticUpdateToLatestModel;
        /// <summary>
        /// Hash codes of DTM surveys already seen by the automatic update, so each one is picked up
        /// at most once. Entries are only added, never removed.
        /// </summary>
        readonly HashSet<int> _dtmHashCodes = new HashSet<int>();
        /// <summary>
        /// Surveys manager, looked up on a timer tick and looked up again on every tick while it is
        /// still null. While it is null the automatic updates do nothing.
        /// </summary>
        NaviModel.ProjectTree.SurveysManager _surveyList;
        /// <summary>
        /// Hash codes of TIN surveys already seen by the automatic update. They are kept apart from
        /// the DTM set so the two kinds are tracked independently.
        /// </summary>
        readonly HashSet<int> _tinHashCodes = new HashSet<int>();
        /// <summary>
        /// Backing field for IsActive. Serialize reads and writes it directly by reference.
        /// </summary>
        bool _isActive;

        /// <summary>
        /// Starts with a ReferenceSurveyNull target so forwarded calls have an object to reach
        /// before a real model is chosen. SetReferenceModel accepts a null-object only while Target
        /// is null, so this placeholder can afterwards be replaced only by a TIN or DTM survey.
        /// </summary>
        public ReferenceSurveyBase()
        {
            _refSurvey = new NMReference<BaseSurvey>
            {
                Target = new ReferenceSurveyNull()
            };

            _guidRef = Guid.Empty;
            _surveyRefName = string.Empty;
        }
        
        /// <summary>
        /// Runs the default constructor first, then replaces the target with the given survey.
        /// Unlike SetReferenceModel, no type check is applied here, and _guidRef and _surveyRefName
        /// are not filled in.
        /// </summary>
        public ReferenceSurveyBase(BaseSurvey referenceSurvey, string sName = "") : this()
        {
            _refSurvey = new NMReference<BaseSurvey>
            {
                Target = referenceSurvey
            };

            // A blank or whitespace-only name yields the target's name plus " Reference". For
            // example, a target named Survey A gives "Survey A Reference".
            if(string.IsNullOrEmpty(sName.Trim()))
                EModel.Name = $"{GetRefSurvey().GetName()} Reference";
            else
                EModel.Name = sName;
        }
        
        /// <summary>
        /// True when the target is a TinSurvey. This decides the grid labels, which picker
        /// OnSelectNewReferenceModel opens, and which automatic update runs.
        /// </summary>
        public bool IsTin()
        {
            return _refSurvey.Target is TinSurvey;
        }

        /// <summary>
        /// A DBSurvey target counts as the DTM kind, so GetModelTypeStr reports "DTM" for it.
        /// </summary>
        public bool IsDtm()
        {
            return _refSurvey.Target is DBSurvey;
        }

        /// <summary>
        /// Accepts a TinSurvey or a DBSurvey, or a ReferenceSurveyNull only while Target is null;
        /// &amp;&amp; binds tighter than ||, so the null check belongs to the null-object test
        /// alone. On success it records the new target's name and GUID and marks the cached tree
        /// text stale. Any other argument, null included, fails every type test, leaves all state
        /// unchanged and returns false. The new survey does not have to be of the same kind as the
        /// old one.
        /// </summary>
        public virtual bool SetReferenceModel(BaseSurvey referenceSurvey)
        {
            if (referenceSurvey is TinSurvey ||
                referenceSurvey is DBSurvey ||
                referenceSurvey is ReferenceSurveyNull && _refSurvey.Target == null)
            {
                _refSurvey.Target = referenceSurvey;
                _surveyRefName = referenceSurvey.GetName();
                _guidRef = referenceSurvey.GUID;

                // Forces GetTreeNodeInfo to re-read the target name on its next call.
                _treeNodeInfoIsDirty = true;

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns a fixed identifier rather than asking the target, so the wrapper reports its own
        /// type.
        /// </summary>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        static string s_GetTypeName()
        {
            return "ReferenceSurveyBase";
        }

        /// <summary>
        /// Reads the GUID from the live target, not from _guidRef. Until Notify has rebound a
        /// loaded project, it therefore reflects the placeholder rather than the saved value.
        /// </summary>
        public Guid GetReferenceSurveyGuid()
        {
            return GetRefSurvey().GUID;
        }

        /// <summary>
        /// Every forwarding member goes through this accessor. When Target is null it hands back a
        /// new ReferenceSurveyNull on each call without storing it, so callers never dereference
        /// null.
        /// </summary>
        private BaseSurvey GetRefSurvey()
        {
            if (_refSurvey.Target == null)
            {
                return new ReferenceSurveyNull();
            }
            
            return _refSurvey.Target;
        }

        /// <summary>
        /// Turns the comparison around. For a DTM, TIN or fixed-depth survey, that survey runs its
        /// own CalculateDifference with this wrapper passed in as the other surface.
        /// </summary>
        public override VolumeReportResult CalculateDifference(BaseSurvey sur, progressCallback cb)
        {
            if (sur is DBSurvey)
                return sur.CalculateDifference(this, cb);
            else if (sur is TinSurvey)
                return sur.CalculateDifference(this, cb);
            else if (sur is FixedDepthSurvey)
                return sur.CalculateDifference(this, cb);
            // Any other survey type, or null, yields an empty VolumeReportResult.
            return new VolumeReportResult();
        }
        
        /// <summary>
        /// Height queries go to the target unchanged. With no target they go to a fresh
        /// placeholder.
        /// </summary>
        public override void GetDTMZ(List<EVector3D> vEND_cm, string surface, int iBeg, int iEnd, int nSampleSize, 
            geometryProgress progressCallback)
        {
            GetRefSurvey().GetDTMZ(vEND_cm, surface, iBeg, iEnd, nSampleSize, progressCallback);
        }

        public override double GetDTMZ(double x, double y)
        {
            return GetRefSurvey().GetDTMZ(x, y);
        }

        public override void GetDTMZ(IntMap map, Transform t, EPolygon2D bounding, geometryProgress cb)
        {
            GetRefSurvey().GetDTMZ(map, t, bounding, cb);
        }

        /// <summary>
        /// Children are added to the target. GetChildElements, however, returns this wrapper's own
        /// m_Children, and CanRemoveChild refuses every removal.
        /// </summary>
        public override void AddChild(ESelectable sel)
        {
            GetRefSurvey().AddChild(sel);
        }

        public override void AddChild(ESelectable sel, bool doRefresh)
        {
            GetRefSurvey().AddChild(sel, doRefresh);
        }

        public override void AddChildAt(ESelectable sel, int Position)
        {
            GetRefSurvey().AddChildAt(sel, Position);
        }

        public override void AddChildNoLog(ESelectable sel)
        {
            GetRefSurvey().AddChildNoLog(sel);
        }

        public override void BeginRender(GLParameters Glp)
        {
            GetRefSurvey().BeginRender(Glp);
        }

        public override bool CanDistribute()
        {
            return GetRefSurvey().CanDistribute();
        }
        
        /// <summary>
        /// Removal is blocked while Active, with an error box telling the user to clear Active
        /// first. When not Active, removal is allowed.
        /// </summary>
        public override bool CanRemove()
        {
            bool bOk = !IsActive;

            if (!bOk)
                EMessageBox.ShowError("Reference target model is set to Active and cannot be removed. " +
                                      "Toggle Active to false before removal.",
                    "Reference target model cannot be removed.");

            return bOk;
        }

        public override bool CanRemoveChild(ESelectable sel)
        {
            return false;
        }

        public override void CleanPlane(List<EVector3D> points_cm, string name)
        {
            GetRefSurvey().CleanPlane(points_cm, name);
        }

        public override void CleanPlaneCanceled()
        {
            GetRefSurvey().CleanPlaneCanceled();
        }

        public override void ClearChildren()
        {
            GetRefSurvey().ClearChildren();
        }

        public override void CollectNearestRoots(EVector3D p, List<NearestCandidate> v)
        {
            GetRefSurvey().CollectNearestRoots(p, v);
        }

        /// <summary>
        /// Sorting compares exactly as the target would, so a wrapper sorts next to its model.
        /// </summary>
        public override int CompareTo(object obj)
        {
            return GetRefSurvey().CompareTo(obj);
        }

        public override void Create()
        {
            GetRefSurvey().Create();
        }

        public override bool DoMapExist(string surface)
        {
            return GetRefSurvey().DoMapExist(surface);
        }
        
        public override void DrawGL(GLParameters Glp)
        {
            GetRefSurvey().DrawGL(Glp);
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            GetRefSurvey().DrawTransparentGL(Glp);
        }

        public override void EC3DCanceled()
        {
            GetRefSurvey().EC3DCanceled();
        }

        public override void EC3DClean(List<EVector3D> points_cm)
        {
            GetRefSurvey().EC3DClean(points_cm);
        }

        public override void Expand(ESelectable item)
        {
            base.Expand(item);
        }

        public override void ExposeGui(Handler v)
        {
            GetRefSurvey().ExposeGui(v);
        }

        /// <summary>
        /// The defaults "Average" and 100 * 1000 repeat the signature. C# takes defaults from the
        /// static type at the call site, so callers holding a BaseSurvey reference get the base
        /// declaration's defaults.
        /// </summary>
        public override double GetBestZ(double x, double y, string surface = "Average", int maxCellsize = 100 * 1000)
        {
            return GetRefSurvey().GetBestZ(x, y, surface, maxCellsize);
        }

        public override void GetBestZ(ref List<EVector3D> vVectors, string surface = "Average")
        {
            GetRefSurvey().GetBestZ(ref vVectors, surface);
        }

        public override EVector3D GetCenterPositionENZ_cm()
        {
            return GetRefSurvey().GetCenterPositionENZ_cm();
        }

        /// <summary>
        /// Returns the wrapper's own child list, not the target's, even though AddChild goes to the
        /// target.
        /// </summary>
        public override System.Collections.ArrayList GetChildElements()
        {
            return m_Children;
        }

        public override ENMSelectable GetContextMenuHost()
        {
            return GetRefSurvey().GetContextMenuHost();
        }

        public override Image GetContextMenuItemDeleteIcon()
        {
            return GetRefSurvey().GetContextMenuItemDeleteIcon();
        }

        public override Image GetContextMenuItemMoveDownIcon()
        {
            return GetRefSurvey().GetContextMenuItemMoveDownIcon();
        }

        public override Image GetContextMenuItemMoveUpIcon()
        {
            return GetRefSurvey().GetContextMenuItemMoveUpIcon();
        }

        /// <summary>
        /// Menu entries and command handling come from the base class, while HasContextMenu asks
        /// the target whether a menu exists at all.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            return base.OnContextMenuCommand(nIndex);
        }

        public override void GetDataOfType(ColumnData cd, int Antal)
        {
            GetRefSurvey().GetDataOfType(cd, Antal);
        }

        public override void GetDataTypes(AsciiExportForm.ExportTypes et)
        {
            GetRefSurvey().GetDataTypes(et);
        }

        public override string[] GetDefaultChildren()
        {
            return GetRefSurvey().GetDefaultChildren();
        }

        /// <summary>
        /// Builds the property grid. Name is read-only while Active, and the reference selector and
        /// Auto Update toggle are added only when not Active. The Active toggle is always present.
        /// Changing the name or Active calls Refresh(this), which this class forwards to the
        /// target's Refresh.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("General");

            var nameEntry = (dynamicEntry)dgc.addString("Name", "Name", "Name of Object");
            nameEntry.setReadOnly(IsActive);

            nameEntry.onChanged +=
                delegate
                {
                    Refresh(this);
                };

            dgc.addBool("Visible", "m_bVisible", "Visibility");

            dgc.addCategory("Reference Model");
            
            // Words the labels. It is empty for a placeholder target, since that is neither DTM
            // nor TIN.
            var modelTypeStr = GetModelTypeStr();

            if (!IsActive)
            {
                // The button text is read from the target's name through a callback each time it
                // is shown. Pressing it opens a picker for a survey of the current kind.
                dgc.addTextButton($"Reference {modelTypeStr} Model",
                        () => GetRefSurvey().GetName(),
                        OnSelectNewReferenceModel,
                        $"Select new {modelTypeStr} reference model.")
                    .setReadOnly(IsActive);

                // Bound to the property by name; nameof keeps the binding in step if the property
                // is renamed.
                dynamicEntry de = (dynamicEntry)dgc.addBool("Auto Update", this, nameof(AutomaticUpdateToLatestModel),
                    $"Toggle to true for automatic update of the {modelTypeStr} reference model to the latest added.");
                de.setReadOnly(IsActive);
            }

            // Bound the same way to IsActive, which Serialize saves and which gates editing and
            // removal.
            dynamicEntry de2 = (dynamicEntry)dgc.addBool("Active", this, nameof(IsActive),
                "Set Active flag. Survey model reference can only be updated and removed manually when not Active. " +
                "If active updates are controlled from the Dredger Setup.");

            de2.onChanged +=
                delegate
                {
                    Refresh(this);
                };
        }

        /// <summary>
        /// Read only by PerformAutomaticUpdateToLatestModel on each timer tick. Serialize does not
        /// save it, so it starts false after a load.
        /// </summary>
        public bool AutomaticUpdateToLatestModel
        {
            get => _AutomaticUpdateToLatestModel;
            set => _AutomaticUpdateToLatestModel = value;
        }
        
        /// <summary>
        /// While true, the tree label is bold, the name and reference cannot be edited in the grid,
        /// and CanRemove refuses removal.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set => _isActive = value;
        }

        string GetModelTypeStr()
        {
            if (IsDtm())
                return "DTM";
            if (IsTin())
                return "Tin";
            return string.Empty;
        }

        /// <summary>
        /// Lets the user pick a replacement of the same kind as the current target. A placeholder
        /// target is neither kind, so no picker opens and only the refresh happens. Whatever the
        /// picker returns goes through SetReferenceModel, which rejects anything that is not a TIN
        /// or DTM survey.
        /// </summary>
        void OnSelectNewReferenceModel()
        {
            if (IsTin())
            {
                var selectableFromUser =
                    GetDataModel().getSelectableFromUser<TinSurvey>("Select Tin Survey", GlobalSingleton.MF);
                
                SetReferenceModel(selectableFromUser);
            }
            else if (IsDtm())
            {
                var selectableFromUser = GetDataModel().getSelectableFromUser<DBSurvey>("Select DTM Survey",GlobalSingleton.MF);
                
                SetReferenceModel(selectableFromUser);
            }
            
            Refresh(this);
        }

        public override List<NaviModel.Event.Event> GetEvents()
        {
            return GetRefSurvey().GetEvents();
        }

        public override List<EVector3D> GetExportPointList(out string sName, out bool bInterpolate, double step)
        {
            return GetRefSurvey().GetExportPointList(out sName, out bInterpolate, step);
        }

        public override List<EVector3D> GetExportPointListNoGui(out string sName, out bool bInterpolate, double step)
        {
            return GetRefSurvey().GetExportPointListNoGui(out sName, out bInterpolate, step);
        }

        public override LengthUnits? GetExportPointUnit(out string specialName)
        {
            return GetRefSurvey().GetExportPointUnit(out specialName);
        }

        public override ExtraInfo GetExtraInfoForType(ColumnData cd)
        {
            return GetRefSurvey().GetExtraInfoForType(cd);
        }

        public override double GetFastZInterpolated(double x, double y)
        {
            return GetRefSurvey().GetFastZInterpolated(x, y);
        }

        public override void GetFlyRoute(out List<EVector3D> vRoute, out string sName)
        {
            GetRefSurvey().GetFlyRoute(out vRoute, out sName);
        }

        public override string GetHelpURL()
        {
            return GetRefSurvey().GetHelpURL();
        }

        public override int GetImage()
        {
            return GetRefSurvey().GetImage();
        }

        /// <summary>
        /// The tree label is the wrapper's own name, not the target's. ToString, by contrast, is
        /// built from the target.
        /// </summary>
        public override string GetLabel()
        {
            return EModel.Name;
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            return GetRefSurvey().GetMouseTouchPoint(glp);
        }

        public override System.DateTime GetMySyncDateTime()
        {
            return GetRefSurvey().GetMySyncDateTime();
        }

        public override void GetParentList(ref System.Collections.ArrayList lParents)
        {
            GetRefSurvey().GetParentList(ref lParents);
        }

        public override int GetSelectedImage()
        {
            return GetRefSurvey().GetSelectedImage();
        }

        public override Host GetSettings(int settings)
        {
            return GetRefSurvey().GetSettings(settings);
        }

        public override List<SortingMethod> GetSortingMethods()
        {
            return GetRefSurvey().GetSortingMethods();
        }

        public override string GetSurface()
        {
            return GetRefSurvey().GetSurface();
        }

        public override Color GetTextColor()
        {
            return GetRefSurvey().GetTextColor();
        }

        /// <summary>
        /// Cached target name shown as the tree node's sequence message. SetReferenceModel marks it
        /// dirty.
        /// </summary>
        bool _treeNodeInfoIsDirty = true;
        string _treeNodeInfoMessage = string.Empty;

        /// <summary>
        /// The name is re-read only when dirty, so if the target is renamed without a
        /// SetReferenceModel call, the old text stays.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            
            if (GetRefSurvey() != null)
            {
                if (_treeNodeInfoIsDirty)
                {
                    _treeNodeInfoMessage = GetRefSurvey().GetName();
                    _treeNodeInfoIsDirty = false;
                }
            }

            tni.sequenceMessage = _treeNodeInfoMessage;
        }

        public override bool HasContextMenu()
        {
            return GetRefSurvey().HasContextMenu();
        }
        
        /// <summary>
        /// Delete, move up and move down are always offered, while OnMoveUp and OnMoveDown forward
        /// the action to the target.
        /// </summary>
        public override bool HasContextMenuItemDelete()
        {
            return true;
        }

        public override bool HasContextMenuItemMoveDown()
        {
            return true;
        }

        public override bool HasContextMenuItemMoveUp()
        {
            return true;
        }

        public override bool IsAlive()
        {
            return true;
        }

        /// <summary>
        /// An Active reference is drawn bold in the tree.
        /// </summary>
        public override bool IsBold()
        {
            return IsActive;
        }

        public override bool IsEditable()
        {
            return base.IsEditable();
        }

        public override bool IsExpanded()
        {
            return base.IsExpanded();
        }

        public override bool IsTypeName(string sType)
        {
            return base.IsTypeName(sType);
        }

        /// <summary>
        /// GetRefSurvey substitutes a placeholder, so this holds even with no target set.
        /// </summary>
        public override bool IsValidData()
        {
            return GetRefSurvey() != null;
        }

        public override bool IsValidLabel(string label)
        {
            return base.IsValidLabel(label);
        }

        /// <summary>
        /// Adds the visibility flag on top of the base flags, matching the Visible entry in the
        /// grid.
        /// </summary>
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = true;
        }

        public override bool IsVisible()
        {
            return base.IsVisible();
        }

        public override bool IsVisibleInTree()
        {
            return base.IsVisibleInTree();
        }

        public override bool LevelAdjust(LevelAdjuster.Adjuster Adjuster)
        {
            return base.LevelAdjust(Adjuster);
        }

        public override void LoadLine(string sFile)
        {
            GetRefSurvey().LoadLine(sFile);
        }

        public override void LostInputListener()
        {
            GetRefSurvey().LostInputListener();
        }

        /// <summary>
        /// After a project load, the target is resolved from the saved GUID. Other notification
        /// types are ignored.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o)
        {
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                foreach (var sur in GlobalSingleton.DataModel.getSelectables<BaseSurvey>())
                {
                    // The first survey whose GUID equals _guidRef and that is a DTM or TIN becomes
                    // the target, and the search stops there. If nothing qualifies, the
                    // placeholder stays.
                    if (sur.GUID.Equals(_guidRef))
                    {
                        if (sur is DBSurvey ||
                            sur is TinSurvey)
                        {
                            SetReferenceModel(sur);

                            return;
                        }
                    }
                }
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();
        }

        public override void OnChildRemoved(ESelectable sel)
        {
            base.OnChildRemoved(sel);
        }

        public override void OnDelete(object sender, System.EventArgs e)
        {
            base.OnDelete(sender, e);
        }

        public override bool OnDoubleClick(GLParameters glp, System.EventArgs e)
        {
            return GetRefSurvey().OnDoubleClick(glp, e);
        }

        /// <summary>
        /// Renaming with F2 changes only the wrapper's name, leaving the target untouched.
        /// </summary>
        public override void OnF2Renamed(string newName)
        {
            this.EModel.Name = newName;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            return base.OnKeyDown(e);
        }

        public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
        {
            return base.OnMouseDown(Glp, e);
        }
        
        public override bool OnMouseMove(GLParameters glp, MouseEventArgs e)
        {
            return GetRefSurvey().OnMouseMove(glp, e);
        }

        public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
            return GetRefSurvey().OnMouseUp(Glp, e);
        }

        public override bool OnMouseWheel(GLParameters Glp, MouseEventArgs e)
        {
            return GetRefSurvey().OnMouseWheel(Glp, e);
        }

        public override void OnMoveDown(object sender, System.EventArgs e)
        {
            GetRefSurvey().OnMoveDown(sender, e);
        }

        public override void OnMoveUp(object sender, System.EventArgs e)
        {
            GetRefSurvey().OnMoveUp(sender,e);
        }

        public override void OnNameChangedFromGUI()
        {
            base.OnNameChangedFromGUI();
        }

        public override void OnPropertyChanged(ref int index)
        {
            GetRefSurvey().OnPropertyChanged(ref index);
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
        }

        public override void OnSelected()
        {
            base.OnSelected();
        }

        public override void OnSmooth(int nAxisMask, int nNumTimes)
        {
            GetRefSurvey().OnSmooth(nAxisMask, nNumTimes);
        }

        /// <summary>
        /// Each tick first tries the automatic update, then forwards the tick to whichever target
        /// is current afterwards. A switch therefore takes effect within the same tick.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            PerformAutomaticUpdateToLatestModel();
            
            return GetRefSurvey().OnTimer(ticks);
        }

        /// <summary>
        /// The surveys manager is looked up before the flag test, so it is cached even while
        /// automatic update is off. Only the current target's kind is followed: a TIN reference
        /// moves to newer TIN surveys and a DTM reference to newer DBSurvey ones. A placeholder
        /// does nothing.
        /// </summary>
        void PerformAutomaticUpdateToLatestModel()
        {
            if(_surveyList == null)
                _surveyList = GlobalSingleton.DataModel.getSelectable<NaviModel.ProjectTree.SurveysManager>();
            
            if(!_AutomaticUpdateToLatestModel)
                return;

            if (IsTin())
            {
                AutomaticUpdateToLatestTinModel();
            }
            else if (IsDtm())
            {
                AutomaticUpdateToLatestDtmModel();
            }
        }

        /// <summary>
        /// Collects the surveys manager's DBSurvey children whose hash codes are not yet recorded,
        /// records all of them, and takes the last one in child order. For example, with DTMs A and
        /// B present on the first enabled tick, both are recorded and B becomes the target. When C
        /// is added later, the next tick records C and switches to it. With no new DTMs, nothing
        /// changes.
        /// </summary>
        void AutomaticUpdateToLatestDtmModel()
        {
            if(_surveyList == null)
                return;
            
            // The query is materialized with ToList before the hash set is changed, so the
            // additions below do not alter the sequence being read.
            var nonConsumedDTMs =
                _surveyList.m_Children.OfType<DBSurvey>().Where(x => !_dtmHashCodes.Contains(x.GetHashCode()))
                    .ToList();
            if (nonConsumedDTMs.Any())
            {
                foreach (var d in nonConsumedDTMs)
                    _dtmHashCodes.Add(d.GetHashCode());

                SetReferenceModel(nonConsumedDTMs.Last());
            }
        }

        /// <summary>
        /// Same procedure for TinSurvey children, using the separate TIN hash set.
        /// </summary>
        void AutomaticUpdateToLatestTinModel()
        {
            if(_surveyList == null)
                return;
            
            var nonConsumedTins =
                _surveyList.m_Children.OfType<TinSurvey>().Where(x => !_tinHashCodes.Contains(x.GetHashCode()))
                    .ToList();
            if (nonConsumedTins.Any())
            {
                foreach (var d in nonConsumedTins)
                    _tinHashCodes.Add(d.GetHashCode());

                // SetReferenceModel accepts any TinSurvey, so the target switches even when the
                // newest TIN is the current one.
                SetReferenceModel(nonConsumedTins.Last());
            }
        }

        public override void OnTreeNodeChecked(bool newState)
        {
            base.OnTreeNodeChecked(newState);
        }

        public override void Redo(UserEvent ue)
        {
            GetRefSurvey().Redo(ue);
        }

        /// <summary>
        /// Refresh calls, including the Refresh(this) issued by the property grid, go to the
        /// target.
        /// </summary>
        public override void Refresh()
        {
            GetRefSurvey().Refresh();
        }

        public override void Refresh(ESelectable selectedObject)
        {
            GetRefSurvey().Refresh(selectedObject);
        }

        public override void RemoveChild(ESelectable sel, RemoveEvents mode)
        {
            base.RemoveChild(sel, mode);
        }

        public override void RemoveChildNoLog(ESelectable sel, RemoveEvents mode)
        {
            base.RemoveChildNoLog(sel, mode);
        }

        public override void ResetChildren()
        {
            base.ResetChildren();
        }

        public override bool SaveData(string sPath, string sFileName)
        {
            return GetRefSurvey().SaveData(sPath, sFileName);
        }

        public override void SaveLine(string sFile)
        {
            GetRefSurvey().SaveLine(sFile);
        }

        public override void SaveLine(Stream stream)
        {
            GetRefSurvey().SaveLine(stream);
        }

        public override List<string> ScriptCallFunction(string name, params string[] vals)
        {
            return GetRefSurvey().ScriptCallFunction(name, vals);
        }

        public override IScriptable ScriptLookupNamespace(string name)
        {
            return GetRefSurvey().ScriptLookupNamespace(name);
        }

        public override void Select(ESelectable selectedObject)
        {
            base.Select(selectedObject);
        }

        /// <summary>
        /// Writes or reads the wrapper name under ReferenceSurveyName, then the Active flag, then
        /// the target's identity. The save and load branches use the same keys, so they stay
        /// paired.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(() => EModel.Name,
                n => EModel.Name = n,
                "ReferenceSurveyName", string.Empty);
            
            ser.SerializeBool(ref _isActive, "IsActive");
            
            // Saving takes the GUID and name from the live target, so a wrapper still waiting for
            // Notify writes the placeholder's values.
            if (ser.IsSaving())
            {
                var referenceGuid = GetRefSurvey().GUID;
                ser.SerializeGuid(ref referenceGuid, "ReferenceModelGuid", referenceGuid);

                var referenceName = GetRefSurvey().GetName();
                ser.SerializeString(ref referenceName, "ReferenceModelName");
            }

            // Loading fills only _guidRef and _surveyRefName and leaves the target a placeholder
            // until Notify receives OnNewProjectLoaded.
            if (ser.IsLoading())
            {
                ser.SerializeGuid(ref _guidRef, "ReferenceModelGuid", _guidRef);
                ser.SerializeString(ref _surveyRefName, "ReferenceModelName");
            }
        }

        public override void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            
        }

        public override void SetMySyncDateTime(System.DateTime dt)
        {
            GetRefSurvey().SetMySyncDateTime(dt);
        }

        public override void SetSelected(bool bSelected)
        {
            base.SetSelected(bSelected);
        }

        public override void SetSurface(string surface)
        {
            GetRefSurvey().SetSurface(surface);
        }

        public override void Undo(UserEvent ue)
        {
            GetRefSurvey().Undo(ue);
        }

        public override void Update(ESelectable selectedObject)
        {
            base.Update(selectedObject);
        }

        public override moveToOptions ableToMoveTo()
        {
            return GetRefSurvey().ableToMoveTo();
        }

        public override void addToProject()
        {
            GetRefSurvey().addToProject();
        }

        /// <summary>
        /// Deletion is always allowed at this level; the Active guard is applied in CanRemove.
        /// </summary>
        public override bool canBeDeleted()
        {
            return true;
        }

        public override void cleanProfile(profileDefinition eProfile, List<EVector2D> localCorrds, bool accept)
        {
            GetRefSurvey().cleanProfile(eProfile, localCorrds, accept);
        }

        public override List<string> collectDatabases()
        {
            return GetRefSurvey().collectDatabases();
        }

        public override void collectKpAxisObjects(List<KpAxisDrawable> v)
        {
            GetRefSurvey().collectKpAxisObjects(v);
        }

        public override List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(string sNames, double kp0, double kp1)
        {
            return GetRefSurvey().collectKpAxisStrip(sNames, kp0, kp1);
        }

        public override bool collectMinMaxZOnScreen(int currentFrame, ref int min, ref int max)
        {
            return GetRefSurvey().collectMinMaxZOnScreen(currentFrame, ref min, ref max);
        }

        public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
        {
            GetRefSurvey().collectMouseTouch(glp, v);
        }

        public override bool deleteWhenLastChildIsDeleted()
        {
            return GetRefSurvey().deleteWhenLastChildIsDeleted(); ;
        }

        public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            GetRefSurvey().drawProfile(g, profile);
        }

        public override void drawSolidProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            GetRefSurvey().drawSolidProfile(g, profile);
        }

        public override void drawTouchOverlays(GLParameters glp)
        {
            GetRefSurvey().drawTouchOverlays(glp);
        }

        public override bool expandToSelection()
        {
            return GetRefSurvey().expandToSelection();
        }

        public override List<EVector3D> getCrossProfile(EVector2D begin, EVector2D end)
        {
            return GetRefSurvey().getCrossProfile(begin, end);
        }

        public override ENMSelectable getDefaultLocationInTree()
        {
            return GetRefSurvey().getDefaultLocationInTree();
        }

        public override EVector3D getFollowCenter()
        {
            return GetRefSurvey().getFollowCenter();
        }

        public override double getFollowHeading()
        {
            return GetRefSurvey().getFollowHeading();
        }

        public override EDockForm getForm()
        {
            return GetRefSurvey().getForm();
        }

        public override void getInfo(InfoWindowItems iw)
        {
            GetRefSurvey().getInfo(iw);
        }

        public override ENMSelectable.ENMSelectableViewSettings getNewViewSettingsInstance()
        {
            return GetRefSurvey().getNewViewSettingsInstance();
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            return GetRefSurvey().getPolylineCollection(pcp);
        }

        public override int getPolylineCollectionHash()
        {
            return GetRefSurvey().getPolylineCollectionHash();
        }

        public override bool getPolylineCollectionInit()
        {
            return GetRefSurvey().getPolylineCollectionInit();
        }

        public override void getStripNames(List<string> v)
        {
            GetRefSurvey().getStripNames(v);
        }

        public override string getSyncFile()
        {
            return GetRefSurvey().getSyncFile();
        }

        public override string getSyncName()
        {
            return GetRefSurvey().getSyncName();
        }

        public override TimeRange getTimeRange()
        {
            return GetRefSurvey().getTimeRange();
        }

        public override void getTimeRange(ref System.DateTime t0, ref System.DateTime t1)
        {
            GetRefSurvey().getTimeRange(ref t0, ref t1);
        }

        public override string getTouchInfoText(TouchedObject to)
        {
            return GetRefSurvey().getTouchInfoText(to);
        }

        public override bool isGroup()
        {
            return GetRefSurvey().isGroup();
        }

        public override bool logWindowCommand(string command, logWindowParams param)
        {
            return GetRefSurvey().logWindowCommand(command, param);
        }

        public override void logWindowHelp(List<logHelpItem> Lines)
        {
            GetRefSurvey().logWindowHelp(Lines);
        }

        public override void onMoveTo()
        {
            GetRefSurvey().onMoveTo();
        }

        public override void onProfileClickToMove(profileDefinition profile, EVector3D p, ElementInfo ei)
        {
            GetRefSurvey().onProfileClickToMove(profile, p, ei);
        }

        public override void onRobotReport()
        {
            GetRefSurvey().onRobotReport();
        }

        public override void sortChildren()
        {
            GetRefSurvey().sortChildren();
        }

        /// <summary>
        /// The target's text plus " Reference".
        /// </summary>
        public override string ToString()
        {
            return GetRefSurvey().ToString() + " Reference";
        }

        /// <summary>
        /// Two wrappers are equal when their targets are equal by object.Equals.
        /// </summary>
        public bool Equals(ReferenceSurveyBase other)
        {
            return Equals(GetRefSurvey(), other.GetRefSurvey());
        }

        /// <summary>
        /// Uses the target's hash, so a wrapper and its target share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            if (GetRefSurvey() == null)
                return 0;
            
            return GetRefSurvey()?.GetHashCode() ?? 0;
        }

        public override EBoundingBox GetBoundingBox()
        {
            return GetRefSurvey().GetBoundingBox();
        }

        public override double GetFastZ(double x, double y)
        {
            return GetRefSurvey().GetFastZ(x, y);
        }

        public override void GetRawPoints(EPolygon2D boundary, RawPointEater eaterGetRawPoints, geometryProgress progress = null)
        {
            GetRefSurvey().GetRawPoints(boundary, eaterGetRawPoints, progress);
        }

        public override bool IsValid()
        {
            return GetRefSurvey().IsValid();
        }

        public override int GetCellsize()
        {
            return GetRefSurvey().GetCellsize();
        }

        public override void LoadFiles(List<string> files)
        {
            GetRefSurvey().LoadFiles(files);
        }

        public override EMouseIntersectionPoint3D getMouseIntersection(GLParameters Glp)
        {
            return GetRefSurvey().getMouseIntersection(Glp);
        }

        /// <summary>
        /// Disposes only the wrapper's base state; the target is not disposed here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
