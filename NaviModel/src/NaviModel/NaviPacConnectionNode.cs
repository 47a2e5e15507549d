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
    /// under this node (one per object number; AIS objects under its AisConnectionType), object-info packets
    /// into their names, AIS packets into their objects' AIS details, and rig-move packets
    /// into the anchors and intended barge position under its RigMove.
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
            _connection.RigmoveTypedIncomingMessage += OnRigMoveMessage;
            _connection.ObjInfoTypedIncomingMessage += (s, e) => OnObject(e.value.objectNo, obj => obj.EModel.Name = e.value.objName, e.value.objName);
            _connection.AisTypedIncomingMessage += (s, e) => OnObject(e.value.AISId, obj => OnAisData(obj as AisNavipacConnectionObject, e.value));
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
            OnObject(value.no, obj => obj.PositionMessage(value, npUnits), "Object " + value.no);
        }

        /// <summary>
        /// Runs act on the main thread on the object with the number (an AIS packet's AIS id taken as its
        /// object's number). With a name the object is created on first sight: in the AIS
        /// number range (from 20000) an AisNavipacConnectionObject under the node's AisConnectionType.
        /// </summary>
        private void OnObject(int no, Action<NaviPacConnectionObject> act, string name = null)
        {
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                var obj = getSelectables<NaviPacConnectionObject>().FirstOrDefault(o => o.ObjectNo == no);
                if (obj == null && name != null)
                {
                    obj = no >= 20000 ? new AisNavipacConnectionObject(name, (short)no) : new NaviPacConnectionObject(name, (short)no);
                    var parent = no >= 20000 ? (ENMSelectable)getChild<AisConnectionType>() ?? AddNew(new AisConnectionType("AIS")) : this;
                    parent.AddChild(obj);
                }
                if (obj != null)
                    act(obj);
            });
        }

        private T AddNew<T>(T child) where T : ENMSelectable
        {
            AddChild(child);
            return child;
        }

        /// <summary>An AIS object's details: its AIS attribute (the previous one replaced) and the GUID of its AIS id.</summary>
        private static void OnAisData(AisNavipacConnectionObject obj, HK2_AIS_DATA value)
        {
            if (obj == null)
                return;
            foreach (var old in obj.GetAttributesOfType<AISAttribute>().ToList())
                obj.RemoveAttribute(old.UniqueAttributeId);
            obj.AddAttribute(new AISAttribute(value));
            obj.SetAISGuid(value.AISId);
        }

        /// <summary>
        /// A rig-move packet goes to the RigMove under this node (created on first sight): an anchor update
        /// to the anchor with its id (created where the packet puts it), a barge update to the intended
        /// barge position.
        /// </summary>
        private void OnRigMoveMessage(object sender, TypedMessageEventArgs<HK2_RIGMOVE_DATA> e)
        {
            RigMoveMessageCounter++;
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                var rigMove = getChild<RigMove>() ?? AddNew(new RigMove());
                if (e.header.cmd == HK_CMD.CMD_RM_UPDATE_BARGE)
                {
                    var barge = rigMove.getChild<IntendedBargePosition>();
                    if (barge == null)
                        rigMove.AddChild(new IntendedBargePosition(e));
                    else
                        barge.UpdatePositionAndGyro(e);
                    return;
                }
                var anchor = rigMove.getSelectables<Anchor>().FirstOrDefault(a => a.Id == e.value.anchorId);
                if (anchor == null && e.header.cmd == HK_CMD.CMD_RM_UPDATE_ANCHOR)
                    rigMove.AddChild(anchor = new Anchor(e.value, Anchor.ScaleRigMovePositions(e.value, npUnits).anchor));
                Anchor.ActOnAnchorRigMoveMessageCmd(e, anchor);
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
