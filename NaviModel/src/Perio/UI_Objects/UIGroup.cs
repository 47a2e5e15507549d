using SelroNor;
using Alvetro.Utils;
using NaviModel.Perio.Clicker_Information;
using NaviModel.Perio.Forms;
using NaviModel.Perio.Logging;
using System;
using System.Windows.Forms;
using Buoy_Information = NaviModel.Perio.Buoy_Information;
using Group_Information = NaviModel.Perio.Group_Information;
using Radio_Information = NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.UI_Objects
{
    // UIGroup is the top level class of the UI elements of the innerworkings of Perio
    internal class UIGroup : ENMSelectable
    {
        // Instantiation of the group that this UIGroup will use. Most values will come from this instance
        public readonly Group_Information.IGroup Group;

        // PerioManager is the component in charge of handling the state for this module.
        private readonly PerioManager manager;

        /// <summary>
        /// Set before the data delete so that the later Gui_Delete removal of this node does not
        /// ask for confirmation again.
        /// </summary>
        private bool isDeleted;

        private delegate void InvokeAddRadio();
        private delegate void InvokeDeleteRadio();
        private delegate UIBuoyManager InvokeGetBuoyManagerChild();

        public UIGroup(PerioManager manager, Group_Information.IGroup group)
        {
            this.manager = manager;
            this.Group = group;
            EModel.Name = group.Settings.Name;

            InitializeChildren();
        }

        private void InitializeChildren()
        {
            // The child order and types are what the getChild lookups rely on. Each type is added
            // once.
            AddChild(new UIRadioManager(manager, Group.Id));
            AddChild(new UIVirtualBuoyManager(manager, Group.Id));
            AddChild(new UISyntheticBuoyManager(manager, Group.Id));
        }

        private void OnDelete()
        {
            var result = EUtil.ShowMessageBox(
                "You are about to remove a group and all its content from both Perio and the physical device. " +
                "This action is permanent and cannot be reverted.\nAre you sure you want to continue?",
                "Delete group",
                "Yes|No",
                MessageIcon.Warning);
            // ShowMessageBox returns a button index. 1 is "No", the second button, which cancels
            // the delete.
            if (result == 1) return;

            isDeleted = true;
            manager.DeleteGroup(Group.Id);
        }



        /// <summary>
        /// Activate each children in the group if they are not active
        /// </summary>
        private void OnActivateAllBuoys()
        {
            GetBuoyManagerChild(Buoy_Information.BuoyType.Virtual)?.OnActivateAllBuoys();
            GetBuoyManagerChild(Buoy_Information.BuoyType.Synthetic)?.OnActivateAllBuoys();
        }

        /// <summary>
        /// Deactivate each children in the group that is not always on
        /// </summary>
        private void OnDeactivateAllBuoys()
        {
            GetBuoyManagerChild(Buoy_Information.BuoyType.Virtual)?.OnDeactivateAllBuoys();
            GetBuoyManagerChild(Buoy_Information.BuoyType.Synthetic)?.OnDeactivateAllBuoys();
        }

        /// <summary>
        /// A null result means the dialog was cancelled. It is logged as an error and nothing is
        /// changed.
        /// </summary>
        private void OnUpdateSlotSettings()
        {
            var updateSlotSettingsForm = new UpdateSlotSettingsForm(Group.Settings.SlotSettings);
            var slotSettings = updateSlotSettingsForm.ShowDialog();

            if (slotSettings == null)
            {
                GlobalSingleton.LogError(Group.Settings.Name + ": Slot settings was not updated.");
                return;
            }

            manager.UpdateGroupSlotSettings(Group.Id, slotSettings);
        }

        private void OnBuoyClicker()
        {
            var form = new BuoyClickerForm();
            var buoyClickInfo = form.ShowDialog();
            if (buoyClickInfo == null)
                return;

            var tool = new PerioClickTool(Group.Id, buoyClickInfo, Buoy_Information.BuoyType.Virtual, manager);
            // The click tool always adds Virtual buoys to this group.
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }

        // Return its child which is a specialized UIBuoyManager. Depends on the input buoyType.
        private UIBuoyManager GetBuoyManagerChild(Buoy_Information.BuoyType buoyType)
        {
            // Check if we are not running to the main thread
            if (GlobalSingleton.MF_InvokeRequired)
            {
                // Delay the process, until the main thread is accessible
                return (UIBuoyManager)GlobalSingleton.MF.Invoke(new InvokeGetBuoyManagerChild(() => GetBuoyManagerChild(buoyType)));
            }

            UIBuoyManager child = null;
            // Any buoy type other than Virtual or Synthetic returns null, and callers log this and
            // skip.
            switch (buoyType)
            {
                case Buoy_Information.BuoyType.Virtual:
                    child = getChild<UIVirtualBuoyManager>();
                    break;
                case Buoy_Information.BuoyType.Synthetic:
                    child = getChild<UISyntheticBuoyManager>();
                    break;
            }
            return child;
        }

        // Called by its parent class PerioManager
        public void AddRadio(Radio_Information.IRadio radio)
        {
            PerioLogger.Log("UIGroup-AddRadio", $"Adding device: {radio.Settings.Name} with protocol: {radio.Settings.ProtocolType} to UI group: {Group.Settings.Name}");

            // Check if the thread has access to the main thread, else delay the process using the main thread until it can be done.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                // Invoke blocks the caller until the radio is added on the main thread.
                GlobalSingleton.MF.Invoke(new InvokeAddRadio(()=>AddRadio(radio)));
                return;
            }

            // Find the UIRadio manager child. This child will keep track of the radios using the same protocol.
            // Since a group can have ISM, AIS and Simrad524600 it will not be the UIGroup that will keep track of which radio uses which protocol.
            var radioManagerChild = getChild<UIRadioManager>();

            if (radioManagerChild == null)
            {
                PerioLogger.Log("UIGroup-AddRadio", $"Unable to add device: {radio.Settings.Name} to UI");
                return;
            }

            PerioLogger.Log("UIGroup-AddRadio", $"Located UI radio manager to add device: {radio.Settings.Name} with protocol: {radio.Settings.ProtocolType} to");
            radioManagerChild.AddRadio(radio);
        }

        // Called by its parent class PerioManager
        public void DeleteRadio(Guid radioId)
        {
            // Check if the thread has access to the main thread, else delay until it does using the main thread.
            if (GlobalSingleton.InvokeRequired)
            {
                GlobalSingleton.MF.Invoke(new InvokeDeleteRadio(()=>DeleteRadio(radioId)));
                return;
            }

            // Find the UIRadio manager child. This child will keep track of the radios using the same protocol
            var radioManagerChild = getChild<UIRadioManager>();

            if (radioManagerChild == null)
            {
                PerioLogger.Log("UIGroup-DeleteRadio", $"Unable to delete device: {radioId} from UI");
                return;
            }

            radioManagerChild.DeleteRadio(radioId);
        }

        // Called by its parent class PerioManager
        public void AddBuoy(Buoy_Information.IBuoy buoy)
        {
            PerioLogger.Log("UIGroup-AddBuoy", $"Adding buoy: {buoy.Settings.BuoyName} with MMSI: {buoy.Settings.MMSI} to UI group: {Group.Settings.Name}");
            // Gets the UIBuoyManager from its Children indexes. This manager is specialized for virtual and synthetic buoys.
            var buoyManagerChild = GetBuoyManagerChild(buoy.BuoyType);

            if (buoyManagerChild == null)
            {
                PerioLogger.Log("UIGroup-AddBuoy", $"Unable to add buoy: {buoy.Settings.BuoyName} to UI");
                return;
            }

            PerioLogger.Log("UIGroup-AddBuoy", $"Located UI buoy manager to add buoy: {buoy.Settings.BuoyName} with MMSI: {buoy.Settings.MMSI} to");
            buoyManagerChild.AddBuoy(buoy);
        }

        // Called by its parent class PerioManager
        public void DeleteBuoy(Guid buoyId, Buoy_Information.BuoyType buoyType)
        {
            var buoyManagerChild = GetBuoyManagerChild(buoyType);

            if (buoyManagerChild == null)
            {
                PerioLogger.Log("UIGroup-DeleteBuoy", $"Unable to delete buoy: {buoyId} from UI");
                return;
            }
            buoyManagerChild.DeleteBuoy(buoyId);
        }

        #region ENSelectable Methods
        /// <summary>
        /// A GUI delete runs the confirmation first. Every mode still reaches the base OnRemoved.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            // only handle delete from GUI, system delete is done elsewhere
            if (mode == RemoveEvents.Gui_Delete)
            {
                // Check if the OnDelete method was already called from PerioManager (Which is when the X button has been pressed) to delete the group.
                if (isDeleted) return;
                OnDelete();
            }
            
            // the group have no system delete functions 
            // so all actions but gui_delete will be call the underlying classes OnRemove message
            base.OnRemoved(mode);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            Select(this);

            items.Add("Delete");
            items.Add(new ToolStripSeparator());
            items.Add("Activate all buoys");
            items.Add("Deactivate all buoys");
            items.Add(new ToolStripSeparator());
            items.Add("Update slot settings");

            // The "Buoy Clicker" item exists only outside Manual mode. OnContextMenuCommand must
            // apply the same condition so the indices line up.
            if (Group.Settings.Mode != Group_Information.GroupMode.Manual)
            {
                items.Add(new ToolStripSeparator());
                items.Add("Buoy Clicker");
            }
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            if (nIndex-- == 0) OnDelete();
            if (nIndex-- == 0) OnActivateAllBuoys();
            if (nIndex-- == 0) OnDeactivateAllBuoys();
            if (nIndex-- == 0) OnUpdateSlotSettings();

            if (Group.Settings.Mode != Group_Information.GroupMode.Manual)
            {
                if (nIndex-- == 0) OnBuoyClicker();
            }

            return nIndex;
        }

        private void OnNameChanged()
        {
            EModel.Name = GetGroupName;
        }

        // Properties used in the dynamic grid window, in the same window as its ContextMenuItems

        // NumberOfAllowedBuoys integer property used by the dynamic grid content.
        private int NumberOfAllowedBuoys
        {
            get => Group.Settings.SlotSettings.NumberOfBuoys;
        }

        private int SlotsBetweenBuoys
        {
            get => Group.Settings.SlotSettings.SlotsBetweenBuoys;
        }

        /// <summary>
        /// Bound as "GetGroupName". Setting it writes into the group settings, and OnNameChanged
        /// then mirrors the name into the tree.
        /// </summary>
        private string GetGroupName
        {
            get => Group.Settings.Name;
            set => Group.Settings.Name = value;
        }

        // Defines what properties will be displayed in the dynamicgrid window
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Slot Information");
            if (Group.Settings.Mode != Group_Information.GroupMode.Manual)
            {
                dgc.addInt(
                    "Allowed buoys",
                    "NumberOfAllowedBuoys",
                    "",
                    1.0,
                    "The number of allowed buoys in group. This is used in the automation of calculating channel settings for the buoys.");
                dgc.addInt(
                    "Slots between buoys",
                    "SlotsBetweenBuoys",
                    "",
                    1.0,
                    "The amount of slots between each buoy is broadcasted. This is used in the automation of calculating channel settings for the buoys.");
            }

            dgc.addCategory("General Information");
            dynamicEntry groupname = dgc.addString("Name", "GetGroupName", "Name of the group").setReadOnly(false);
            groupname.onChanged += OnNameChanged;

            Group.GetDynamicGrid(dgc);
        }
        #endregion ENSelectable Methods
    }
}
