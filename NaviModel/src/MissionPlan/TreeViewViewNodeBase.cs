/*
 * Base for a selectable tree-view node that keeps owner and manager references and exposes each as
 * a one-item observable collection for WPF binding, raising property-change events when they
 * change. It also drives one static exclusion route manager shared by every instance. That manager
 * is created in Initialize or while loading, serialized with each node, reset on project load,
 * enabled or disabled from the timer when the geofence intersection setting changes, and used for
 * drawing and hit testing. ManagerGroup is rebuilt only by the Manager setter, which Notify calls
 * after a new project loads.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using SelroNor;
using CaltaTec;
using NaviModel.MissionPlan.GeoFenceManagement;
using NaviModel.MissionPlan.GeoFenceManagement.IntersectionAlgorithm;
using NaviModel.WPF;

namespace NaviModel.MissionPlan
{
    public abstract class TreeViewViewNodeBase : ENMSelectable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected TreeViewForm TreeViewForm;
        protected NMReference<ENMSelectable> ownerRef = new NMReference<ENMSelectable>();
        /// <summary>
        /// Static, so all nodes share one instance; each Initialize call replaces it and drops the
        /// previous instance's state.
        /// </summary>
        private static ExclusionRouteManager exclusionRouteManager;
        private NMReference<ENMSelectable> managerRef = new NMReference<ENMSelectable>();
        /// <summary>
        /// Replaced rather than cleared whenever Manager is set, so bindings pick up the new
        /// collection through the ManagerGroup notification.
        /// </summary>
        private ObservableCollection<TreeViewGroupBaseViewModel> _managerGroup = new ObservableCollection<TreeViewGroupBaseViewModel>();
        public ObservableCollection<TreeViewGroupBaseViewModel> ManagerGroup
        {
            get { return _managerGroup; }
        }

        public ENMSelectable Owner
        {
            get { return ownerRef.Target; }
        }

        protected ENMSelectable Manager
        {
            get { return managerRef.Target; }
            // Stores the reference first, then rebuilds the group. Null gives an empty collection,
            // a MissionPlan manager gets a RovGroupViewModel, and any other manager gets the
            // generic group view model, initialized before it is wrapped.
            set
            {
                managerRef.Target = value;
                if (value == null)
                {
                    _managerGroup = new ObservableCollection<TreeViewGroupBaseViewModel>();
                    OnPropertyChanged(nameof(ManagerGroup));
                    return;
                }
                TreeViewGroupBaseViewModel managerGroupViewModel;
                if (Manager is MissionPlan)
                {
                    managerGroupViewModel = new RovGroupViewModel(Manager, this);
                }
                else
                {
                    managerGroupViewModel = new TreeViewGroupBaseViewModel(Manager, this);
                }

                managerGroupViewModel.OnInitialize();
                _managerGroup = new ObservableCollection<TreeViewGroupBaseViewModel>(new List<TreeViewGroupBaseViewModel>() {managerGroupViewModel});
                OnPropertyChanged(nameof(ManagerGroup));
            }
        }

        /// <summary>
        /// Returns early when the owner is unchanged, so no notifications or Refresh fire.
        /// Otherwise it notifies the owner-derived properties and then refreshes.
        /// </summary>
        public virtual void SetOwner(ENMSelectable owner)
        {
            if (Owner == owner)
            {
                return;
            }

            ownerRef.Target = owner;
            OnPropertyChanged(nameof(Owner));
            OnPropertyChanged(nameof(OwnerGroup));
            OnPropertyChanged(nameof(ManagerGroup));
            Refresh(this);
        }

        /// <summary>
        /// A new collection is built on every read, holding one entry for the owner or none when
        /// there is no owner.
        /// </summary>
        public ObservableCollection<GroupLevelViewModel> OwnerGroup
        {
            get
            {
                if (Owner == null)
                {
                    return new ObservableCollection<GroupLevelViewModel>();
                }
                
                return new ObservableCollection<GroupLevelViewModel>(new List<GroupLevelViewModel>() {new GroupLevelViewModel(Owner)});
            }
        }

        protected TreeViewViewNodeBase() { }

        protected TreeViewViewNodeBase(ENMSelectable m)
        {
            Initialize(m);
        }

        /// <summary>
        /// Sets the owner directly without raising Owner or OwnerGroup notifications, and copies
        /// its label into the model name (null without an owner).
        /// </summary>
        protected void Initialize(ENMSelectable m)
        {
            ownerRef.Target = m;
            this.EModel.Name = Owner?.Label;
            if (Manager != null)
            {
                OnPropertyChanged(nameof(Manager));
                OnPropertyChanged(nameof(ManagerGroup));
            }
            // Overwrites the shared manager for every node, not just this one.
            exclusionRouteManager = new ExclusionRouteManager(new SimpleBruteForceAlgorithm(),
                RouteManagerManager.Instance);
        }

        public override EDockForm getForm()
        {
            if (this.TreeViewForm == null)
            {
                this.TreeViewForm = new TreeViewForm(this);
            }
            
            return this.TreeViewForm;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // This entry edits ownerRef directly and bypasses SetOwner, so its change callback
            // must raise the OwnerGroup notification itself.
            var ownerEntry = (dynamicEntry)dgc.addReference(GetOwnerType(), ownerRef, "", null);
            ownerEntry.onChanged += () => OnPropertyChanged(nameof(OwnerGroup));
        }

        protected virtual string GetOwnerType()
        {
            return "TreeView";
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                // Passing the deserialized reference back through the setter rebuilds ManagerGroup
                // for the loaded target.
                Manager = managerRef.Target;
                exclusionRouteManager?.Reset();
            }
        }

        public override void Serialize(ESerializer ser)
        { 
            base.Serialize(ser);
            ser.SerializeReference(ownerRef, "Owner");
            ser.SerializeReference(managerRef, "Manager");
            // While loading, a shared manager is created only if none exists, so it can read its
            // state. An existing one deserializes in place.
            if (ser.IsLoading() && exclusionRouteManager == null)
            {
                exclusionRouteManager = new ExclusionRouteManager(new SimpleBruteForceAlgorithm(),
                    RouteManagerManager.Instance);
            }
            // Each node serializes the same shared manager, so its state is written once per node.
            exclusionRouteManager?.Serialize(ser);
        }
        
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            // Returns null when no shared manager exists yet.
            if (exclusionRouteManager != null)
            {
                return exclusionRouteManager.GetTouchedObject(glp);
            }

            return null;
        }

        /// <summary>
        /// Lets the first dirty report of the intersection setting be skipped, so Enable or Disable
        /// runs only on later reports.
        /// </summary>
        private bool isFirstTime = true;
        public override bool OnTimer(int ticks)
        {
            var intersectionHandlerEnabled = GlobalSingleton.DataModel.projectSettings.geofenceSettings.IntersectionHandlerEnabled;
            if (DirtyCheck.begin(this, "intersection_handler_enabled").add(intersectionHandlerEnabled).isDirty())
            {
                if (isFirstTime)
                {
                    isFirstTime = false;
                    return base.OnTimer(ticks);
                }
                if (intersectionHandlerEnabled)
                {
                    exclusionRouteManager?.Enable();
                }
                else
                {
                    exclusionRouteManager?.Disable();
                }
            }
	        
            return base.OnTimer(ticks);
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            exclusionRouteManager?.Draw(Glp);

        }
    }
}
