/*
 * Root node of the Perio tree: it creates a ClusterManager with BecomeActive and BecomePassive as
 * callbacks, and builds the PerioManager only when the cluster manager activates it. Group, radio
 * and buoy changes coming from the model are applied to UIGroup children, and calls from other
 * threads are moved onto the main form. Serialization and drawing skip the PerioManager until it
 * exists, and removing the node disposes both managers. Static flags hold simulation mode, toggled
 * by a log window command, and whether a NewVersion.txt marker file was present at construction.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using SelroNor;
using System.IO;
using Alvetro.Utils;
using NaviModel.Perio.Forms;
using NaviModel.Perio.Group_Information;
using NaviModel.Perio.Radio_Information;
using Alvetro.Common.ESerializer;
using System.Windows.Media.Media3D;
using NaviModel.ActionItems;
using CaltaTec;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Clustering;

namespace NaviModel.Perio.UI_Objects
{
    internal class UIPerio : ENMSelectable
    {
        /// <summary>
        /// Static, so one value is shared by every instance; s_onPSim flips it.
        /// </summary>
        public static bool InSimulationMode = false;
        public static bool NewVersion = false;

        private readonly ClusterManager clusterManager;
        private PerioManager perioManager;
        // Set once the constructor has stored the cluster manager, which may call BecomeActive from its worker first.
        private readonly System.Threading.ManualResetEventSlim constructed = new System.Threading.ManualResetEventSlim();

        public UIPerio()
        {
            EModel.Name = "Perio";

            clusterManager = new ClusterManager(BecomeActive, BecomePassive);
            // True only if Config\NewVersion.txt exists under the program data folder when this
            // node is built; it is not checked again later.
            NewVersion = File.Exists(Path.Combine(EUtil.GetProgramDataFolder(), "Config\\", "NewVersion.txt"));
            // Signalled last, after clusterManager is assigned, so a waiting BecomeActive finds
            // the field set.
            constructed.Set();
        }

        private void InitializeChildren()
        {
            // Create default group
            perioManager.AddGroup(GroupSettings.GetDefaultSettings());
        }

        private void OnAddGroup()
        {
            if (perioManager == null) return;
            AddGroupForm addGroupForm = new AddGroupForm(perioManager.GetGroups());
            GroupSettings newGroupSettings = addGroupForm.ShowDialog();
            if (newGroupSettings == null) return;

            perioManager.AddGroup(newGroupSettings);
        }

        private UIGroup GetChildMatchingId(Guid groupId)
        {
            // Off the UI thread the search reruns itself through a blocking Invoke and hands back
            // the result found on the UI thread.
            if (!GlobalSingleton.MF_InvokeRequired) // Unsafe cast, but can't find a better fix
            {
                foreach (UIGroup child in m_Children)
                {
                    if (child.Group.Id == groupId)
                    {
                        return child;
                    }
                }
                // Null when no group matches; callers check the result before using it.
                return null;
            }
            else
            {
                return (UIGroup) GlobalSingleton.MF.Invoke(new InvokeGetChildMatchingId(delegate { return GetChildMatchingId(groupId); }));
            }
        }

        public void AddGroup(IGroup group)
        {
            // Uses blocking Invoke, so the caller waits until the group node has been added and
            // selected.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.Invoke(new UIMutationMethod(delegate
                {
                    AddGroup(group);
                }));
                return;
            }

            UIGroup newGroup = new UIGroup(perioManager, group);
            AddChild(newGroup);
            Select(newGroup);
        }
        
        public void DeleteGroup(Guid groupId)
        {
            if (GlobalSingleton.MF_InvokeRequired)
            {
                // BeginInvoke only queues the removal; the caller returns before the node is gone.
                GlobalSingleton.MF.BeginInvoke(new UIMutationMethod(delegate
                {
                    DeleteGroup(groupId);
                }));
                return;
            }
            var groupResult = GetChildMatchingId(groupId);
            if (groupResult == null)
            {
                PerioLogger.Log("UIPerio-DeleteGroup",
                    $"Unable to locate UIGroup with id: {groupId} to remove from UI");
                return;
            }

            RemoveChild(groupResult, ESelectable.RemoveEvents.UIRemove);
        }

        public void AddRadio(Guid groupId, IRadio radio)
        {
            PerioLogger.Log("UIPerio-AddRadio", $"Starting to add device: {radio.Settings.Name} with protocol: {radio.Settings.ProtocolType} to UI");

            // GetChildMatchingId handles the thread switch for the lookup; an unknown group id
            // turns the add into a silent no-op.
            var group = GetChildMatchingId(groupId);
            if (group == null) return;
            PerioLogger.Log("UIPerio-AddRadio", $"Located UI group: {group.Group.Settings.Name} to add device: {radio.Settings.Name} to");

            group.AddRadio(radio);
        }

        public void DeleteRadio(Guid groupId, Guid radioId)
        {
            GetChildMatchingId(groupId)?.DeleteRadio(radioId);
        }

        public void AddBuoy(Guid groupId, IBuoy buoy)
        {
            PerioLogger.Log("UIPerio-AddBuoy", $"Starting to add buoy: {buoy.Settings.BuoyName} with MMSI: {buoy.Settings.MMSI} to UI");

           
            UIGroup group = GetChildMatchingId(groupId);
            if (group == null) return;
            PerioLogger.Log("UIPerio-AddBuoy", $"Located UI group: {group.Group.Settings.Name} to add buoy: {buoy.Settings.BuoyName} to");
            group.AddBuoy(buoy);
        }

        public void DeleteBuoy(Guid buoyId, Guid groupId, BuoyType buoyType)
        {
            GetChildMatchingId(groupId)?.DeleteBuoy(buoyId, buoyType);
        }

        /// <summary>
        /// Each call builds a new PerioManager; a null config means a fresh start with only the
        /// default group and a result of true, otherwise the manager restores itself from the
        /// config and its result is returned.
        /// </summary>
        private bool BecomeActive(PerioConfig config)
        {
            constructed.Wait();
            perioManager = new PerioManager(this, clusterManager);

            if (config == null)
            {
                InitializeChildren();
            } 
            else
            {
                return perioManager.BecomeActive(config);
            }

            return true;
        }

        private bool BecomePassive()
        {
            return true;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            perioManager.Dispose();
            clusterManager.Dispose();
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            Select(this);
            items.Add("Add Group");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // Index 0 is the single Add Group item; the index comes back reduced by one, e.g. 0
            // runs OnAddGroup and returns -1, while 2 returns 1.
            if (nIndex-- == 0)
            {
                OnAddGroup();
                return nIndex;
            }
            return nIndex;
        }

        /// <summary>
        /// Named by the string "PerioNewVersion" in GetDynamicGrid, so the two names must match.
        /// </summary>
        private bool PerioNewVersion => NewVersion;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addStringReadOnly("Perio", "Perio");
            dgc.addBool("New version", "PerioNewVersion", "Indicates whether Perio is running new firmware version").setReadOnly(true);
        
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Null until the cluster manager first activates this node, so only the base state is
            // written before that.
            perioManager?.Serialize(ser);
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (perioManager == null) return;
            perioManager.DrawGL(Glp);
        }

        /// <summary>
        /// Log window command handler: each call inverts simulation mode for all instances and logs
        /// the new value.
        /// </summary>
        public static void s_onPSim(logWindowParams parameters)
        {
            InSimulationMode = !InSimulationMode;
            GlobalSingleton.LogMessage(string.Format("Simulation mode set to: {0}", InSimulationMode));
        }

        private delegate UIGroup InvokeGetChildMatchingId();
        private delegate void UIMutationMethod();
    }
}
