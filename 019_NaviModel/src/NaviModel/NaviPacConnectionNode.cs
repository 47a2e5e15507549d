using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using NaviModel.NaviPac;
using NaviSuiteCommunication;

namespace NaviModel
{
    /// <summary>
    /// The project node of the link to a NaviPac navigation computer (host:port): owns the
    /// NaviSuiteComConnection, keeps its state, and turns position packets into NaviPacConnectionObjects
    /// under this node (one per object number).
    /// </summary>
    public partial class NaviPacConnectionNode : NaviSuiteConnectionNode
    {
        /// <summary>The last logging-status message received (null until one arrives).</summary>
        public static TypedMessageEventArgs<HK2_LOG_DATA> lastLogData;

        private string _host;
        private int _port;
        private NaviSuiteComConnection _connection;

        public NaviSuiteComSocketEventKind ConnectionStatus { get; private set; } = NaviSuiteComSocketEventKind.Disconnected;
        public string ConnectionHost => _host;

        /// <summary>Counts rig-move messages, so views can tell when new rig-move data arrived.</summary>
        public int RigMoveMessageCounter { get; private set; }

        public NaviPacConnectionNode()
        {
        }

        public NaviPacConnectionNode(string host, int port)
        {
            SetConnection(host, port);
        }

        public static string s_GetTypeName()
        {
            return "NaviPacConnectionNode";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override bool isConnected() => ConnectionStatus == NaviSuiteComSocketEventKind.Connected;

        public override string GetConnectionHost() => _host;

        /// <summary>(Re)connects to host:port; the previous link, if any, is closed first.</summary>
        public void SetConnection(string host, int port)
        {
            _connection?.Disconnect();
            _host = host;
            _port = port;
            _connection = new NaviSuiteComConnection();
            _connection.ConnectionStateChange += OnConnectionStateChange;
            _connection.PositionTypedIncomingMessage += OnPositionMessage;
            _connection.LogDataTypedIncomingMessage += (s, e) => lastLogData = e;
            _connection.RigmoveTypedIncomingMessage += (s, e) => RigMoveMessageCounter++;
            _connection.Connect(host, port, ex => GlobalSingleton.LogMessage($"NaviPac {host}:{port}: {ex.Message}"));
        }

        private void OnConnectionStateChange(object sender, NaviSuiteComSocketEventArgs e)
        {
            if (e.kind == NaviSuiteComSocketEventKind.IncomingMessage || e.kind == NaviSuiteComSocketEventKind.OutgoingMessage)
                return;
            ConnectionStatus = e.kind;
            OnConnectionChange();
        }

        /// <summary>A position packet goes to the object with its number, which is created on first sight.</summary>
        private void OnPositionMessage(object sender, TypedMessageEventArgs<HK2_POS_DATA> e)
        {
            var value = e.value;
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                var obj = getSelectables<NaviPacConnectionObject>().FirstOrDefault(o => o.ObjectNo == value.no);
                if (obj == null)
                {
                    obj = new NaviPacConnectionObject("Object " + value.no, (short)value.no);
                    AddChild(obj);
                }
                obj.PositionMessage(value, npUnits);
            });
        }

        public override void SendMessage(ref HK2_PACKET packet, HK_CMD cmd, Type type_of_member)
        {
            if (_connection == null)
                return;
            var IP = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            HKInterf.Initialize_HK2_HEADER(ref packet.head, cmd, IP, (uint)Marshal.SizeOf(type_of_member));
            byte[] raw_msg = new byte[HKInterf.PACKET_SIZE];
            MarshalUtils.StructToBytes(ref packet, raw_msg);
            HKInterf.SetPacketChecksum(raw_msg);
            _connection.Send(raw_msg);
        }

        public static NaviPacConnectionObject.NP_Status GetNPStatus(HK_POS_VALID valid)
        {
            switch (valid)
            {
                case HK_POS_VALID.PV_ALLOK: return NaviPacConnectionObject.NP_Status.NP_ALLOK;
                case HK_POS_VALID.PV_WATCHOUT: return NaviPacConnectionObject.NP_Status.NP_WATCHOUT;
                case HK_POS_VALID.PV_NOGOOD: return NaviPacConnectionObject.NP_Status.NP_NOGOOD;
                default: return NaviPacConnectionObject.NP_Status.NP_UNKNOWN;
            }
        }

        /// <summary>
        /// Connects the project to the local NaviPac (127.0.0.1:4884, as the program's other start paths do) and
        /// hands the node the NaviPac project file.
        /// </summary>
        public static void ReadNavipacProjectFile(string projectFile)
        {
            var node = new NaviPacConnectionNode("127.0.0.1", 4884);
            GlobalSingleton.DataModel.getSelectable<EProject>().AddChild(node);
            GlobalSingleton.DataModel.MyNaviSuitConnectionNode = node;
            GlobalSingleton.DataModel.Refresh();
            node.LoadConfigFile(projectFile);
        }

        /// <summary>
        /// Raises an alert (type as AlertAbout.AlertType) in the local alarm window, unless the user has
        /// acknowledged (snoozed) the alert with this id.
        /// </summary>
        public static void AlertAlarmWindow(System.Collections.Generic.Dictionary<string, ZoneSnoozedAlert> snoozed, int uniqueID, string message, int type)
        {
            string id = uniqueID.ToString();
            if (snoozed.TryGetValue(id, out var alert) && alert.AcknowledgeTime != DateTime.MinValue)
                return;
            snoozed[id] = new ZoneSnoozedAlert { UniqueID = id, AlertVisible = true };
            Alvetro.Common.AlertCenter.AlertAbout.Alert((Alvetro.Common.AlertCenter.AlertAbout.AlertType)type, id, message);
        }

        /// <summary>The guid a runline packet carries, as text.</summary>
        public static string ExtractGUIDFromGuid(Guid guid)
        {
            return guid.ToString();
        }

        public override void OnRemoved(SelroNor.ESelectable.RemoveEvents mode)
        {
            _connection?.Disconnect();
            base.OnRemoved(mode);
        }
    }
}
