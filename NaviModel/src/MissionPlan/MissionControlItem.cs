/*
 * Defines the abstract base for nodes of a mission tree. Each node keeps its id and ActionState in
 * a MissionControlItemModel, and its state checks combine its own state with its children's,
 * recursively. Status and State turn those checks into UI enums by priority. Setting
 * CurrentActionState raises change events for both. GetNextAction and GetNextBehavior find the
 * item that follows by matching ids against the waypoint list in VehicleMissionSettings. The
 * settings dialog saves a serialized copy of the item before it opens and loads it back on cancel.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.WPF.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static NaviModel.ENMSelectable;


namespace NaviModel.MissionPlan
{
    /// <summary>
    /// Represents an item in mission control.
    /// </summary>
    public abstract class MissionControlItem : ENMSelectable, IItemStatus, IHeaderActions, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The explicit cast expects the model that the constructor installs; any other model type
        /// stored in base.EModel makes this getter throw InvalidCastException.
        /// </summary>
        public MissionControlItemModel EModel { get => (MissionControlItemModel)base.EModel; set => base.EModel = value; }

		public string Id
		{
            // Returns an empty string instead of null; the constructor starts every item at "-1".
            get => EModel.MCI_id??"";
            set =>EModel.MCI_id=value;
        }
        public virtual ActionState CurrentActionState { get => EModel._currentActionState;
            // Notifies the derived State and Status properties rather than CurrentActionState, so
            // bound views re-read them; only this item's listeners are told, not its parent's.
            set { EModel._currentActionState = value; OnPropertyChanged("State"); OnPropertyChanged("Status"); } }
        protected int tab;
        protected AutoForm _af;
       
		public MissionControlItem():base() {
            // Wraps the model built by the base constructor so the base fields are kept and the id
            // and state fields are added.
            EModel= new MissionControlItemModel(base.EModel)
            {
                MCI_id = "-1",
                _currentActionState = ActionState.None,
            };

        }


        public virtual bool IsCompleted()
        {
            if (EModel._currentActionState==ActionState.Completed)
                return true;
            // Own Completed wins; otherwise every child must be complete and at least one child
            // must exist. With no children, All returns true but Any returns false, so the result
            // is false; with a null child list it is also false.
            var childResult = this.GetChildren<MissionControlItem>()?.All(o=>o.IsCompleted())??false;
            if (childResult)
                return this.GetChildren<MissionControlItem>()?.Any()??false;
            return false;
        }


        public virtual bool IsCurrent()
        {
            if (EModel._currentActionState== ActionState.Current)
                return true;
            // An item counts as current if any descendant is current.
            var childResult = this.GetChildren<MissionControlItem>()?.Any(o => o.IsCurrent())??false;
            return childResult ;

        }


        public virtual bool IsWarning()
        {
			return false;
		}

        public virtual bool IsEnabled() {
			// True when every child is Accepted or None; an empty child list gives true, a null
			// list gives false.
			return this.GetChildren<MissionControlItem>()?.All(o => o.IsAccepted() || o.IsNone())??false;
        }
        public virtual bool IsDisabled()
        {
            // Delegates to the enclosing MissionControlItem, so a subtree reports disabled
            // whenever its ancestor does.
            return this.getParent<MissionControlItem>().IsDisabled();
        }


        public virtual bool IsLocalOrNone()
        {
            if (EModel._currentActionState==ActionState.Local||EModel._currentActionState==ActionState.None)
                return true;
            var childResult = this.GetChildren<MissionControlItem>()?.Any(o => o.IsLocalOrNone())??false;
            return childResult;

        }
    
        public virtual bool IsLocal()
        {
            if (EModel._currentActionState==ActionState.Local)
                return true;
            var childResult = this.GetChildren<MissionControlItem>()?.Any(o => o.IsLocal())??false;
            return childResult;

        }
        public virtual bool IsNone()
        {
            if (EModel._currentActionState==ActionState.None)
                return true;
            var childResult = this.GetChildren<MissionControlItem>()?.Any(o => o.IsNone()) ?? false;
            return childResult;
        }
        public virtual  bool IsAccepted()
        {
            if (EModel._currentActionState==ActionState.Accepted)
                return true;
            // Unlike IsCompleted, this does not require children: an item with an empty child list
            // counts as accepted.
            var childResult = this.GetChildren<MissionControlItem>()?.All(o => o.IsAccepted()) ?? false;
            return childResult;

        }



       
        /// <summary>
        /// fromId is passed by reference, so an implementation can change the caller's value.
        /// </summary>
        public abstract List<ArmadaProtocol.UsvAction> GetUSVActions(ref string fromId);
        public virtual void GetFootActions(ActionCollection actionCollection)
        {
        }

       
        public abstract void GetHeaderActions(ActionCollection ac);


        #region Actions and Status

        public virtual WPF.ViewModels.ItemStatusType Status
		{
			get
			{
                // Checks run in priority order: Disabled, then Completed as On, Current as
                // Accented, Warning, Enabled as Off, and otherwise Accented. For example, an item
                // that is not current and whose children are all Accepted shows Off.
                if (IsDisabled())
                    return WPF.ViewModels.ItemStatusType.Disabled;
				if (IsCompleted())
                    return WPF.ViewModels.ItemStatusType.On;
                if (IsCurrent())
                    return WPF.ViewModels.ItemStatusType.Accented;
                if (IsWarning())
                    return WPF.ViewModels.ItemStatusType.Warning;
                if (IsEnabled())
                    return WPF.ViewModels.ItemStatusType.Off;
		        return WPF.ViewModels.ItemStatusType.Accented;
            }
        }


		public virtual WPF.ViewModels.ItemStateType State
		{
			get
			{
				// Warning is checked before Current here, the reverse of Status; every item that
				// is neither disabled nor warning ends up Ok.
				if (IsDisabled())
					return WPF.ViewModels.ItemStateType.Disabled;
				if (IsCompleted())
					return WPF.ViewModels.ItemStateType.Ok;
                if (IsWarning())
                    return WPF.ViewModels.ItemStateType.Warning;
                if (IsCurrent())
					return WPF.ViewModels.ItemStateType.Ok;
                if (IsEnabled())
                    return WPF.ViewModels.ItemStateType.Ok;
				return WPF.ViewModels.ItemStateType.Ok;
            }
		}
		#endregion Actions

		#region Events
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
		#endregion Events
		/// <inheritdoc/>
		public override int GetHashCode()
        {
			// Folds the child hashes in order, so the same children in a different order hash
			// differently. For name hash h and children a and b, the result is ((h*397)^a)*397^b,
			// and overflow wraps in the default unchecked context.
			var hashCode = EModel.Name.GetHashCode();
			foreach(var item in this.GetChildren<MissionControlItem>())
			{
				hashCode = (hashCode * 397) ^ item.GetHashCode();
			}

			return hashCode;
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addStringReadOnly("ID", Id.ToString()).setReadOnly(true);
		}

		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			base.Serialize(ser);
			// Persists the id with the base fields; the snapshot taken in OnSettings depends on
			// this to restore it.
			ser.SerializeString(ref EModel.MCI_id, "Id", "1");
		}
		#region Thread control methods
		/// <summary>
		/// Assigns the vehicle.
		/// </summary>
		/// <param name="v">The v.</param>
		public virtual void AssignVehicle(Vessel v)
        
        {
        }

        public MissionControlItem GetNextAction(VehicleMissionSettings vehicleMissionSettings)
        {
            //Use Waypoints of VehicleMission and indexof current Waypoint
            var currentWaypointId = vehicleMissionSettings.GetCurrentWaypointID();

            var waypointIds = vehicleMissionSettings?.GetWaypointIds();
            if(waypointIds == null)
            {
                return null;
            }

            // IndexOf returns -1 when the current id is missing, so the next index becomes 0 and
            // the first waypoint is chosen. With ids [a,b,c] and current b, the index is 1, the
            // next index is 2, and c is looked up.
            var indexOfCurrentWaypoint = waypointIds.IndexOf(currentWaypointId);
            var indexOfNextAction = indexOfCurrentWaypoint + 1;

            if (indexOfNextAction >= 0 && indexOfNextAction < waypointIds.Count)
            {
                var nextId = waypointIds[indexOfNextAction];

                Mission owner = this.getParent<Mission>();
                // When this item is the Mission itself, it searches its own selectables instead of
                // a parent's.
                if (this is Mission)
                    owner = this as Mission;

                return owner?.getSelectables<MissionControlItem>()?.FirstOrDefault(o => indexOfNextAction >= 0 && indexOfNextAction < waypointIds.Count && o.Id == nextId);
            }
            return null;
        }
        

        public MissionControlItem GetNextBehavior(VehicleMissionSettings vehicleMissionSettings)
        {
            // Siblings come from the parent's child list, in order.
            var behaviors = this.m_Parent.getChildren<MissionControlItem>();

            if (behaviors == null)
            {
                return null;
            }
            else
            {

                var indexOfCurrentBehavior = behaviors.IndexOf(this);

                if (vehicleMissionSettings == null)
                    return null;
                var waypointIds = vehicleMissionSettings.GetWaypointIds();
                if (waypointIds == null)
                    return null;
                // Scans only the siblings after this one and returns the first whose Id appears in
                // the waypoint list. With siblings [x,this,y,z] and ids containing only z, z is
                // returned.
                for (int behaviorIndex = indexOfCurrentBehavior + 1; behaviorIndex < behaviors.Count; behaviorIndex++)
                {
                    if (waypointIds.Contains(behaviors[behaviorIndex].Id))
                        return behaviors[behaviorIndex];
                }
            }
            return null;
        }

        #endregion

        #region In viewport
        protected virtual ENMSelectable GetMyStaticObject()
        {
            return null;
        }

        #endregion


        #region show dialog control 

        /// <summary>
        /// Holds the item through an NMReference and forwards ExposeGui to OnSettings(handler), so
        /// the form builds its controls from the item.
        /// </summary>
        public class MissionItemSettings : AutoForm.Host
        {
            NMReference<MissionControlItem> ownerRef = new NMReference<MissionControlItem>();
            public MissionItemSettings(MissionControlItem o)
            {
                ownerRef.Target = o;

            }
            public void ExposeGui(AutoControl.Handler v)
            {
                ownerRef.Target?.OnSettings(v);
            }
        }

        public  AutoForm Af(MissionItemSettings settings)
        {
            // Stores the form in _af so a later OnSettings can reuse it instead of opening
            // another.
            return _af=new AutoForm(settings, "Settings : " + EModel.Name, 300, false, null, null, 600);
        }
     

        protected virtual void OnSettings()
        {
            // An existing form that is not disposed is just made visible, and no new snapshot is
            // taken.
            if (_af != null && !(_af.IsDisposed))
            {
                if (!_af.Visible)
                    _af.Visible = true;
                return;
            }
            tab = 0;
            var ss = new MissionItemSettings(this);
            var ms=new System.IO.MemoryStream();
            var ser = new Alvetro.Common.ESerializer.ESerializer(ms);
			// Saves the item under key "M" before the form opens, so cancel can undo any edits
			// made in the dialog.
			ser.Save(this,"M");

            // Rewinds the stream so the Load on cancel reads the snapshot from the start.
            ms.Position=0;
            // The cancel callback captures ser, which keeps this snapshot tied to this dialog.
            Af(ss).Show(GlobalSingleton.MF, OnOkClicked, (h) => OnCancelClicked(h, ser));

		}

        protected bool SettingsVisible()
        {
            return _af?.Visible ?? false;

        }

        protected virtual void OnOkClicked(AutoForm.Host h)
        {
                 


        }
        protected virtual void OnCancelClicked(AutoForm.Host h, Alvetro.Common.ESerializer.ESerializer ser)
        {
            // Publishes a RefManager in Temp under "refmanager" while the snapshot loads. apply
            // runs only after Load has finished, and the entry is then removed.
            ENMSelectable.RefManager refmanager = new ENMSelectable.RefManager();
            Temp.set("refmanager", refmanager);
            ser.Load(this, "M",new SimpleObjectFactory());

            refmanager.apply();
            Temp.remove("refmanager");


        }

		public virtual void OnSettings(AutoControl.Handler v)
        {


        }
		public virtual void Initialize()
		{
		}

        public void showSettings()
        {
			// Public entry point that opens or re-shows the settings dialog.
			OnSettings();

		}
        #endregion
    }
}
