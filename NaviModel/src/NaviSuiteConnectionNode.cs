/*
 * An abstract base for a connection node that holds a reference to the sync root, NaviPac units
 * and mode, a per-vessel include filter for the vehicle control window, and snoozed exclusion-zone
 * alerts. Subclasses supply the connection state and host, while the configuration and messaging
 * hooks do nothing here. Serialize stores the sync root reference and writes the filter as
 * "key|value" strings. A connection change is queued on the main form's invoke queue and passed to
 * the sync root found when it runs.
 */
using NaviSuiteCommunication;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    public abstract class NaviSuiteConnectionNode : ENMSelectable
    {
        public SyncRoot SyncRootNode
        {
            // Returns null when the reference holder is null.
            get => _syncRootNode?.Target;
            set => _syncRootNode.Target = value;
        }

        protected NaviPacUnits _npu = new NaviPacUnits();
        protected HK_NAVIPAC_MODE _currentNaviPacMode = HK_NAVIPAC_MODE.NL_UNDEFINED;
        protected NMReference<SyncRoot> _syncRootNode = new NMReference<SyncRoot>();

        /// <summary>
        /// Keyed by vessel ObjectNo; true means the vessel is shown.
        /// </summary>
        public Dictionary<short, bool> VehicleControlIncludeFilter = new Dictionary<short, bool>();
        public Dictionary<string, ZoneSnoozedAlert> ExclusionZoneSnoozedAlerts = new Dictionary<string, ZoneSnoozedAlert>();
        public class ZoneSnoozedAlert
        {
            public string UniqueID;
            public bool AlertVisible;
            public System.DateTime AcknowledgeTime = System.DateTime.MinValue;
        }

        public abstract bool isConnected();
        public abstract string GetConnectionHost();

        public virtual void LoadConfigFile(string configProjectPath = null) { }
        public virtual void BroadCastTugMessage() { }
        public virtual void SendMessage(ref HK2_PACKET packet, HK_CMD cmd, System.Type type_of_member) { }

        //NaviPac stuff
        public HK_NAVIPAC_MODE CurrentNaviPacNaviPacMode => _currentNaviPacMode;
 


        public NaviPacUnits npUnits => _npu;
       

        public virtual int EventQueueCount => 0;

        /// <summary>
        /// Candidates are vessels with ObjectNo below 850 or strictly between 10000 and 20000,
        /// preselected where the filter holds true. A null result means nothing was chosen and the
        /// filter is kept; otherwise the filter is rebuilt over every vessel, so vessels outside
        /// the candidate range become false.
        /// </summary>
        public void FilterVehicleControlWindow()
        {
            var vehicles = getSelectablesFromUser<Vessel>("Vehicle Control Window Vehicles", 
                g => g.ObjectNo < 850 || (g.ObjectNo > 10 * 1000 && g.ObjectNo < 20 * 1000),
                g => VehicleControlIncludeFilter.ContainsKey(g.ObjectNo) && VehicleControlIncludeFilter[g.ObjectNo]);
            if (vehicles == null)
                return;

            VehicleControlIncludeFilter = getSelectables<Vessel>().Distinct().ToDictionary(o => o.ObjectNo, p => vehicles.Contains(p));
        }

        /// <summary>
        /// Only a master or offline node resets the remotes.
        /// </summary>
        public void OnUpdateRemotes()
        {
            if (SyncRoot.IsMasterOrOffline())
                ResetRemotesNavigationObject();
        }

        public void ResetRemotesNavigationObject()
        {
            GlobalSingleton.LogMessage("Resetting Remotes Navigational Runlines and Waypoints");

            // Every vessel retransmits its current runline and waypoint.
            foreach (var remoteVehicle in getSelectables<Vessel>())
            {
                remoteVehicle.TransmitUpdateRunline(remoteVehicle.Runline);
                remoteVehicle.TransmitUpdateWaypoint(remoteVehicle.Waypoint);
            }
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeReference(_syncRootNode, "DistributionNode");

            if (ser.IsSaving())
            {
                // For example, key 12 with value true is written as "12|True".
                var temp = VehicleControlIncludeFilter.Select(x => $"{x.Key}|{x.Value}").ToList();
                ser.SerializeStringList(ref temp, "VehicleControlFilter");
            }

            if (ser.IsLoading())
            {
                List<string> temp = new List<string>();
                ser.SerializeStringList(ref temp, "VehicleControlFilter");

                foreach (var item in temp)
                {
                    string[] value = item.Split('|');
                    // Entries whose key does not parse as a short are skipped; parsed keys
                    // overwrite existing entries rather than clearing the dictionary.
                    if (short.TryParse(value.First(), out short key))
                    {
                        // A missing or unparsable value after the bar gives false.
                        VehicleControlIncludeFilter[key] = bool.TryParse(value.Last(), out bool include) && (include);
                    }
                }
            }
        }

        public void OnConnectionChange()
        {
            Alvetro.Utils.EUtil.Assert(GetConnectionHost() != null);

            // The sync root is looked up when the queued action runs, and nothing happens if none
            // is found.
            GlobalSingleton.MF_BeginInvoke(() => {
                var sr = getSelectable<SyncRoot>();
                sr?.OnConnectionChange(this);
            });
        }
    }
}
