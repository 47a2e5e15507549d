/*
 * Bridges NaviSuite packets between a selected online connection and the static handlers on
 * NaviPacConnectionNode. The constructor registers this node with NaviPacConnectionNode and
 * subscribes private handlers to the typed message events of its own NaviSuitEventHandler. Raw
 * bytes given to OnReceiveMessage are decoded by that handler, which raises those events, and each
 * handler forwards to the matching static method, passing this node where that method takes it.
 * Outgoing packets go through SendMessage, which fills the header, marshals and checksums the
 * packet, and sends it over the referenced connection. Changing that connection, or loading a
 * project while a host is known, triggers OnConnectionChange, and static properties collect vessel
 * lists from this manager and the NaviPac node.
 */
using SelroNor;
using static Alvetro.AlvetroLock;
using NaviModel;
using NaviModel.NaviPac;
using NaviModel.OnlineConnection;
using NaviSuiteCommunication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NaviModel.Vehicles
{
    public class VehicleManager : NaviSuiteConnectionNode
    {
        /// <summary>
        /// Setting a different connection calls OnConnectionChange after the reference is updated;
        /// assigning the current one again skips that call.
        /// </summary>
        public NMOnlineConnection NaviScanConnection
        {
            get
            {
                return naviScanConnectionRef.Target;
            }
            set
            {
                bool hasChange = (naviScanConnectionRef?.Target != value);
                naviScanConnectionRef.Target = value;
                if (hasChange)
                {
                    OnConnectionChange();
                }
            }
        }

        public static List<Vessel> NavipacVessels
        {
            get
            {
                // Only vessels that are NaviPacConnectionObject instances are returned, and a
                // missing NaviPac node yields an empty list instead of null.
                var r = GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>()?.getSelectables<Vessel>().Where(o=>o is NaviPacConnectionObject).ToList();
                if (r == null)
                    r = new List<Vessel>();
                return r;
            }
        }

        public static List<Vessel> ProjectVessels
        {
            get
            {
                // Manager vessels come first, then NaviPac vessels; Concat does not merge a vessel
                // that is present in both.
                var ret = GlobalSingleton.DataModel.GetManager<VehicleManager>(false)?.getSelectables<Vessel>().ToList();
                if (ret == null)
                    ret = new List<Vessel>();
                //Add open project vessels and NaviPac connected vessels
                ret = ret.Concat(NavipacVessels).ToList();
                return ret;
            }
        }
        public static List<Vessel> VehicleManagerVessels
        {
            get
            {
                // Same as ProjectVessels without the NaviPac vessels, and empty rather than null
                // when no manager is found.
                var ret = GlobalSingleton.DataModel.GetManager<VehicleManager>(false)?.getSelectables<Vessel>().ToList();
                if (ret == null)
                    ret = new List<Vessel>();
                return ret;
            }
        }

        /// <summary>
        /// Decodes incoming packets and raises the typed events wired in SetUpEventHandler.
        /// </summary>
        NaviSuitEventHandler _Connection = new NaviSuitEventHandler();
        /// <summary>
        /// Holds the chosen online connection; it is serialized as NaviScanObject and picked in the
        /// grid from the online manager's connections.
        /// </summary>
        NMReference<NMOnlineConnection> naviScanConnectionRef = new NMReference<NMOnlineConnection>();

        public VehicleManager()
        {
            NaviPacConnectionNode.OnNewDistributeNode(this);
            SetUpEventHandler();
        }

        /// <summary>
        /// Subscriptions add up, so calling this public method again attaches every handler a
        /// second time and each message would then be handled twice.
        /// </summary>
        public void SetUpEventHandler()
        {
            _Connection.RawTypedIncomingMessage += _Connection_RawTypedIncomingMessage;
            _Connection.RunlineTypedIncomingMessage += IncomingRunlineMessage;
            _Connection.WaypointTypedIncomingMessage += IncomingWaypointMessage;
            _Connection.LineDataTypedIncomingMessage += LineDataTypedIncomingMessage;
            _Connection.SupervisorRequestIPToLocationMessage += OnSupervisorRequestIpToLocationMessage;
            _Connection.SupervisorStartStopMessage += SupervisedMasterStartStop;
            _Connection.SupervisorAcknowledgeMessage += SupervisorAcknowledge;
            _Connection.SupervisorBoundaryMessage += SupervisorBoundaryMessage;
            _Connection.SupervisorSendStaticObjectMessage += SupervisorSendStaticObjectMessage;
            _Connection.SupervisorVehicleControlMessage += SupervisorVehicleControlMessage;
            _Connection.SupervisorCoverageAssistMessage += SupervisorCoverageAssistMessage;
            _Connection.SupervisorCoverageAssistSettingsRequestMessage += SupervisorCoverageAssistSettingsRequestMessage;
            _Connection.SupervisorCoverageAssistSettingsMessage += SupervisorCoverageAssistSettingsMessage;
            _Connection.SupervisorCoverageAssistRunlineMessage += SupervisorCoverageAssistRunlineMessage;
            _Connection.SupervisorBuildOnlineDTMMessage += SupervisorBuildOnlineDTMMessage;
            _Connection.Supervisor_DeleteObjectMessage += Supervisor_DeleteObjectMessage;
            _Connection.Master_DeleteObjectMessage += Master_DeletedObject;
        }

        /// <summary>
        /// Each handler below only forwards to a static NaviPacConnectionNode method, adding this
        /// node or extra state where that method takes it.
        /// </summary>
        private void LineDataTypedIncomingMessage(object sender, TypedMessageEventArgs<HK2_LINE_DATA> e)
        {
            NaviPacConnectionNode.OnLineDataTypedIncomingMessage(this, sender, e);
        }

        private void _Connection_RawTypedIncomingMessage(object sender, TypedMessageEventArgs<HK2_RAW_DATA> e)
        {
            NaviPacConnectionNode.OnRawTypedIncomingMessage(this, e, ExclusionZoneSnoozedAlerts);
        }

        private void IncomingWaypointMessage(object sender, TypedMessageEventArgs<HK2_WAYPOINT_DATA> e)
        {
            NaviPacConnectionNode.OnIncomingWaypointMessage(this, e);
        }

        private void IncomingRunlineMessage(object sender, TypedMessageEventArgs<HK2_RUNLINE> e)
        {
            NaviPacConnectionNode.OnIncomingRunlineMessage(this, e);
        }

        private void OnSupervisorRequestIpToLocationMessage(object sender, TypedMessageEventArgs<HK2_SupervisorRequestIPToLocation> e)
        {
            NaviPacConnectionNode.OnSupervisorRequestIpToLocationMessage(e);
        }

        private void SupervisedMasterStartStop(object sender, TypedMessageEventArgs<HK2_StartStopSupervisor> e)
        {
            NaviPacConnectionNode.OnSupervisedMasterStartStop(e);
        }

        private void SupervisorAcknowledge(object sender, TypedMessageEventArgs<HK2_Acknowledge> e)
        {
            // Both NaviScanConnection and remoteIP are null-guarded here.
            NaviPacConnectionNode.OnSupervisorAcknowledge(this, NaviScanConnection?.remoteIP?.ToString(), e);
        }

        private void SupervisorBoundaryMessage(object sender, TypedMessageEventArgs<HK2_SupervisorSendBoundaryLineToMaster> e)
        {
            NaviPacConnectionNode.OnSupervisorBoundaryMessage(e);
        }

        private void SupervisorSendStaticObjectMessage(object sender, TypedMessageEventArgs<HK2_SupervisorSendStaticObjectFileToMaster> e)
        {
            NaviPacConnectionNode.OnSupervisorSendStaticObjectMessage(e);
        }

        private void SupervisorVehicleControlMessage(object sender, TypedMessageEventArgs<HK2_SupervisorVehicleControlMessage> e)
        {
            NaviPacConnectionNode.OnSupervisorVehicleControlMessage(e);
        }

        private void SupervisorCoverageAssistMessage(object sender, TypedMessageEventArgs<HK2_SupervisorCoverageAssist> e)
        {
            NaviPacConnectionNode.OnSupervisorCoverageAssistMessage(e);
        }

        private void SupervisorCoverageAssistSettingsRequestMessage(object sender, TypedMessageEventArgs<HK2_SupervisorCoverageAssistRequestSettings> e)
        {
            // Only the arrival of the request is passed on; its payload is not forwarded.
            NaviPacConnectionNode.OnSupervisorCoverageAssistSettingsRequestMessage();
        }

        private void SupervisorCoverageAssistSettingsMessage(object sender, TypedMessageEventArgs<HK2_SupervisorCoverageAssistSettings> e)
        {
            NaviPacConnectionNode.OnSupervisorCoverageAssistSettingsMessage(e);
        }

        private void SupervisorCoverageAssistRunlineMessage(object sender, TypedMessageEventArgs<HK2_SupervisorCoverageAssistRunline> e)
        {
            // As with the settings request, the runline message payload is not forwarded.
            NaviPacConnectionNode.OnSupervisorCoverageAssistRunlineMessage();
        }

        private void SupervisorBuildOnlineDTMMessage(object sender, TypedMessageEventArgs<HK2_Supervisor_BUILD_ONLINE_DTM> e)
        {
            NaviPacConnectionNode.OnSupervisorBuildOnlineDTMMessage(e);
        }

        private void Supervisor_DeleteObjectMessage(object sender, TypedMessageEventArgs<HK2_Supervisor_DeleteObject> e)
        {
            NaviPacConnectionNode.OnSupervisor_DeleteObjectMessage(e);
        }

        private void Master_DeletedObject(object sender, TypedMessageEventArgs<HK2_Master_DeleteObject> e)
        {
            NaviPacConnectionNode.OnMaster_DeletedObject(e);
        }

        /// <summary>
        /// The new modifier hides the base class's static method, and GetTypeName returns the same
        /// string through it.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "VehicleManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            ContextWrap cw = new ContextWrap(this, items);
            // The lambda passes this node, so only vehicles found under it are considered.
            cw.add("Remove all greyed-out vehicles", () => RemoveInactiveVehicles(this));
            cw.add("Clear all tracks", OnClearAllTracks );
        }
        /// <summary>
        /// Vessels and anchors whose _lastSeen is still DateTime.MinValue are removed from their
        /// parents. Each list is built with ToList first, so removing children does not disturb the
        /// query being read.
        /// </summary>
        public static void RemoveInactiveVehicles(ENMSelectable sel)
        {
            var vessels = sel.getSelectables<Vessel>().Where(o => o._lastSeen == DateTime.MinValue).ToList();
            for (var i = 0; i < vessels.Count(); i++)
            {
                var v = vessels[i];
                // Items without a parent are left in place.
                if (v != null)
                    v.m_Parent?.RemoveChild(v, ESelectable.RemoveEvents.Code);
            }

            var anchors = sel.getSelectables<Anchor>().Where(o => o._lastSeen == DateTime.MinValue).ToList();
            if (!anchors.Any()) return;
            for (var i = 0; i < anchors.Count(); i++)
            {
                var v = anchors[i];
                if (v != null)
                    v.m_Parent?.RemoveChild(v, ESelectable.RemoveEvents.Code);
            }
        }
        private void OnClearAllTracks()
        {
            // Only direct Vessel children have their tracks cleared, not vessels deeper in the
            // tree.
            foreach (var a in m_Children.OfType<Vessel>()) { a.OnClearTrack(); };
        }
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(naviScanConnectionRef, "NaviScanObject");
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("NaviScan Vehicle");
            dgc.addReference("NaviScan Object", this.naviScanConnectionRef, "", () => GlobalSingleton.DataModel.GetOnlineManager(true).getSelectables<NMOnlineConnection>());
        }

        public override void SendMessage(ref HK2_PACKET packet, HK_CMD cmd, Type type_of_member)
        {
            // The header length is the marshaled size of the member type only; for example, a
            // member struct that marshals to 64 bytes gives 64, not the size of the whole packet.
            uint udp_packet_length = (uint)Marshal.SizeOf(type_of_member);
            int data_size = Marshal.SizeOf(typeof(HK2_PACKET.UNION_data));
            // The first IPv4 address of this host goes into the header as the sender, or null if
            // the host has none.
            var IP = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            // packet is passed by ref, so the caller's packet keeps the filled header.
            HKInterf.Initialize_HK2_HEADER(ref packet.head, cmd, IP, udp_packet_length);

            // The struct is copied into a fixed 640-byte buffer.
            byte[] raw_msg = new byte[640];

            MarshalUtils.StructToBytes(ref packet, raw_msg);

            // The checksum is set after marshaling because it is computed over the finished bytes;
            // setting it earlier would leave it out of date.
            HKInterf.SetPacketChecksum(raw_msg);
            // Without a connection, the packet is dropped silently.
            NaviScanConnection?.sendMessage(NaviScanCommunication.NaviScanPackages.PayloadType.NMOnline_NaviSuite, raw_msg);
        }

        public void OnReceiveMessage(byte[] raw_msg)
        {
            // Decoding here raises the events subscribed in SetUpEventHandler.
            _Connection.HandleIncomingPacket(raw_msg);
        }

        public override bool isConnected()
        {
            // The status comes from the shared NaviSuiteConnection, not from NaviScanConnection.
            return NaviSuiteConnection.GetConnectionStatus().hasConnection;
        }

        public override string GetConnectionHost()
        {
            // Null when no connection is set or the connection has no remote IP.
            return NaviScanConnection?.remoteIP?.ToString();
        }
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                // A new project with no connection host does not trigger OnConnectionChange.
                if (GetConnectionHost() == null)
                {
                    return;
                }
                OnConnectionChange();
            }
        }
    }
}
