/*
 * Holds one online connection node in the scene tree and turns everything that reaches it into
 * tree nodes and live data. A text connection (connection) delivers key/value messages, which the
 * wOn… and on… handlers receive as dictionaries and turn into tracked objects, polylines, events
 * and live values. An optional binary data-exchange TCP stream, a center-depth TCP stream and a
 * UDP feed are each read on their own loop, started through the command manager. Payloads from
 * those loops go to the TCP connection handler through addMessage, and the …FromWorkerThread entry
 * points marshal decoded data onto the UI thread before touching child nodes. OnTimer drives the
 * periodic work: automatic reconnection through onTick, the connection-state roll-up, expiry of
 * timed-out objects and emergency-stop supervision. Setup and state text from the remote side
 * builds a remote-property dialog and toolbar, and Serialize saves the endpoints needed to restart
 * the loops after loading.
 */
using Alvetro.Common.AlertCenter;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.InfoWindow;
using Alvetro.DBIO;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using Alvetro.Utils.LiveData;
using CaltaTec;
using EMWCore.Models;
using NaviModel.AutoEDockForm;
using NaviModel.Dashboard;
using NaviModel.Event;
using NaviModel.GUI.Menu;
using NaviModel.NaviScan.Instruments;
using NaviModel.OnlineCleaning;
using NaviModel.Pointcloud.Database.Loaders;
using NaviModel.VesselSimulator;
using NaviModel.Vehicles;
using NaviModel.Workspace;
using NaviModel.Lidar;
using NaviScanCommunication;
using NaviScanCommunication.Instruments;
using static NaviScanCommunication.NaviScanPackages;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Security.Cryptography;
using Alvetro.Common.PointCloud;
using NaviSuiteCommunication;
using NaviModel.OnlineConnection.ConnectionHandlers;
using NaviModel.NaviScan.SideScan;
using System.Drawing.Drawing2D;
using SMath = System.Math;
using ESelectable = SelroNor.ESelectable;

namespace NaviModel.OnlineConnection
{
    public partial class NMOnlineConnection : ENMSelectable, IProjectPropertyOwner {
        /// <summary>
        /// Signature of OnDisconnecting; the sender is the connection being torn down.
        /// </summary>
        public delegate void DisconnectingEvent(object sender);

        private delegate void simpleDel();

        /// <summary>
        /// Type key shared by the static and the instance GetTypeName, so the two always agree.
        /// </summary>
        public static string s_GetTypeName() { return "CONNECTION|ONLINE"; }

        public override string GetTypeName() { return s_GetTypeName(); }

        /// <summary>
        /// When set, most handlers publish live data under this provider instead of the instrument
        /// node or tracked object that produced it (the `Provider ?? x` pattern); onBathy,
        /// OnInstrumentDataPosition and the center-depth loop ignore it and always use their own
        /// source.
        /// </summary>
        public ILiveDataProvider Provider { get; set; }

        #region public Data Members

        /// <summary>
        /// Raised by DisconnectAll before any socket is closed, so subscribers still see the
        /// connection in its open state.
        /// </summary>
        public DisconnectingEvent OnDisconnecting;
        /// <summary>
        /// Text connection set by attachConnection. Reconnect, onTick and OnTimer test its state,
        /// and the object-name requests in wOnMessagePos and wOnMessageRefreshObjectNames are sent
        /// through it, so those paths need it to be non-null.
        /// </summary>
        public ITcpConnection connection;
        /// <summary>
        /// Address Reconnect searches for; IPAddress.Any until a connection is attached, loopback
        /// for the local connection.
        /// </summary>
        public IPAddress remoteIP;
        /// <summary>
        /// Must equal the NAME value of a search result, compared ordinally, before Reconnect
        /// reattaches to that result.
        /// </summary>
        public string remoteName;
        /// <summary>
        /// Refreshed from the live connection in Serialize before it is written.
        /// </summary>
        public bool IsOutgoingConnection;
        /// <summary>
        /// Loop flag for wNSOnlineRunDependant; DisconnectAll clears it, which ends the UDP loop
        /// after its current poll of at most 100 ms.
        /// </summary>
        public bool runDependant;
        /// <summary>
        /// Recomputed on every tenth timer tick in OnTimer from data sources, DDS subscribers and
        /// the text connection; attachConnection, AttachDDSConnection and Reconnect also set it
        /// directly.
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// True while a reconnect task started by onTick is running; it blocks further attempts
        /// until the task's continuation clears it.
        /// </summary>
        bool m_bOnTickProcessing;
        /// <summary>
        /// Earliest time onTick may start another attempt; the continuation sets it to 5 seconds
        /// after the previous attempt finished.
        /// </summary>
        DateTime m_tNextUpdate;
        /// <summary>
        /// Turned on by AutomaticReconnectStart (local constructor, TCP load) and off by
        /// AutomaticReconnectStop; onTick needs both this and m_bAutomaticReconnect to be true.
        /// </summary>
        bool m_bReconnectEnabled;
        /// <summary>
        /// Used by Reconnect both to search for the server and to build a search result from a
        /// stored packet string.
        /// </summary>
        AlvetroOnline online;
        /// <summary>
        /// Switch behind the AutomaticReconnect property; DisconnectAll sets it false.
        /// </summary>
        bool m_bAutomaticReconnect;

        /// <summary>
        /// Raw data-source packet kept so it can be saved as DataSourceRawString; after a load, its
        /// DEPENDANT1IP and DEPENDANT1PORT keys re-register the UDP loop.
        /// </summary>
        AlvetroOnline.onlinePacket m_DataSourcePkt;

        /// <summary>
        /// Center-depth endpoint; every place that sets it uses the data-exchange address with port
        /// 2200.
        /// </summary>
        private IPEndPoint _centerDepthRemote;
        /// <summary>
        /// Client owned by wNSOnlineCenterDepth; ReconnectCenterDepth closes it and replaces it
        /// with a new one.
        /// </summary>
        private TcpClient _centerDepthClient;
        /// <summary>
        /// Data-exchange endpoint; while it is null both ReconnectDataExchange and
        /// ReconnectCenterDepth refuse to connect.
        /// </summary>
        private IPEndPoint _dataExchangeRemote;
        /// <summary>
        /// Client for the binary data-exchange stream. Whether it is null decides
        /// isNaviScanConnected, hasNaviScanConnection and the GetTreeNodeInfo branch, and setting
        /// it to null ends wNSOnlineDataExchange.
        /// </summary>
        private TcpClient _dataExchangeClient;
        /// <summary>
        /// Set while either read loop is reconnecting; it shows a Reconnecting warning bulb and
        /// makes isNaviScanConnected return false.
        /// </summary>
        private bool IsReconnectingDataExchange;
        /// <summary>
        /// Packet string of the scene server, taken from the live connection at save time;
        /// Reconnect falls back to it when neither a search nor the current connection yields a
        /// result.
        /// </summary>
        private string m_sSceneServerConnectionStr = System.String.Empty;
        /// <summary>
        /// Creates the TCP and DDS connection handlers for this node.
        /// </summary>
        private readonly INaviScanConnectionHandlerFactory _naviScanConnectionHandlerFactory;
        /// <summary>
        /// Present only for DDS connections; its presence selects the DDS branch in Serialize and
        /// is torn down in DisconnectAll.
        /// </summary>
        private INaviScanDdsConnectionHandler _ddsConnectionHandler;

        /// <summary>
        /// Minutes since an object was last seen after which OnTimer removes it.
        /// </summary>
        private int m_nTimeOut_min;
        /// <summary>
        /// Mirrors the last DrawTracks value the user confirmed.
        /// </summary>
        private bool m_bDrawTracks;
        /// <summary>
        /// Track length pushed to each tracked object in OnTimer; edited as text through VK6HN588.
        /// </summary>
        private int m_nTrackLength_min;
        private bool m_bDrawLabel;
        private bool m_bDrawAge;
        private bool m_bDrawPosition;
        private bool m_bDrawDepth;
        /// <summary>
        /// Multiplier applied to incoming Z values in wOnMessagePos, after the offset has been
        /// subtracted.
        /// </summary>
        public double m_dScalez;
        /// <summary>
        /// Subtracted from incoming Z values in wOnMessagePos before scaling.
        /// </summary>
        public double m_dOffsetz;
        /// <summary>
        /// Saved as SendPosition and exposed in the property grid.
        /// </summary>
        public bool m_bSendMyPosition;
        /// <summary>
        /// Seconds shown in the grid as the connection-warning threshold.
        /// </summary>
        public int m_nConnectionWarning_sec;
        /// <summary>
        /// Decides whether the Track row appears in the grid; set through SetShowDrawTrackProperty.
        /// </summary>
        private bool m_bShowDrawTrackProperty;
        /// <summary>
        /// Remote-property dialog built by getDialog from setup lines; null until the first
        /// instrument-control setup reply arrives.
        /// </summary>
        public SelroNor.Dialog dialog;
        /// <summary>
        /// Non-null only between onStartLogging and onStopLogging; while set, the data-exchange
        /// loop logs every packet it reads.
        /// </summary>
        private BinaryMessageLogger logger;
        /// <summary>
        /// Event collection chosen by the user on the first event message and reused for all later
        /// ones.
        /// </summary>
        private EventCollection m_CollectionForEventing;

        /// <summary>
        /// Resolves the vehicle tied to this connection on first use and caches it.
        /// </summary>
        public NaviScanVehicle Vehicle
        {
            get
            {
                // A cached target is returned as long as it is still set.
                if (naviscanVehicleRef?.Target != null)
                {
                    return naviscanVehicleRef?.Target;
                }
                // When the data model has a NaviPacConnectionNode, no vehicle is looked up or
                // created here; the cached reference, possibly null, is returned.
                if (_globalSingletonWrapper.GetDataModel().getSelectable<NaviPacConnectionNode>() != null) { return naviscanVehicleRef?.Target; }
                // Int32.MinValue means the last project-info reply had no entry keyed 255, so
                // there is no vessel to resolve yet.
                int id = GetNaviScanVesselIdObjectNo();
                if (id == Int32.MinValue) { return null; }
                var vehicleManager = _globalSingletonWrapper.GetDataModel().GetManager<VehicleManager>(true);
                // An existing vehicle with the same object number is reused before a new one is
                // created for this connection.
                var v = vehicleManager.getSelectables<NaviScanVehicle>().FirstOrDefault(o => o.ObjectNo == id) ?? NaviScanVehicle.OnNaviScanVehicle(this, id);
                naviscanVehicleRef.Target = v;
                // Each time a vehicle is resolved, this connection is registered as the vehicle
                // manager's source.
                vehicleManager.NaviScanConnection = this;
                return naviscanVehicleRef.Target;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Default chain: a fresh singleton wrapper, then the default handler factory.
        /// </summary>
        public NMOnlineConnection(): this(new GlobalSingletonWrapper())
        {
        }

        public NMOnlineConnection(IGlobalSingletonWrapper globalSingletonWrapper): this(globalSingletonWrapper, new NaviScanConnectionHandlerFactory(globalSingletonWrapper))
        {
        }

        /// <summary>
        /// Main constructor; every other constructor ends up here, so all field defaults are set in
        /// this one place.
        /// </summary>
        public NMOnlineConnection(IGlobalSingletonWrapper globalSingletonWrapper, INaviScanConnectionHandlerFactory naviScanConnectionHandlerFactory) : base("Online") {
            _globalSingletonWrapper = globalSingletonWrapper;
            connection = null;
            remoteIP = IPAddress.Any;
            remoteName = "";
            IsOutgoingConnection = true;
            m_bOnTickProcessing = false;
            m_tNextUpdate = DateTime.Now;
            m_bReconnectEnabled = false;
            online = new AlvetroOnline();
            m_bAutomaticReconnect = true;
            m_DataSourcePkt = null;
            IsReconnectingDataExchange = false;
            runDependant = false;

            // Keys wOnMessagePos treats as known. Any other key whose value parses as a number
            // becomes a dynamic value on the object. The check upper-cases the incoming key, so
            // entries here must be upper case.
            vKnownKeyVal = new List<string>
            {
                "E",
                "N",
                "Z",
                "G",
                "R",
                "P",
                "S",
                "T",
                "O",
                "K"
            };
            // Defaults; a load only overwrites the fields Serialize covers (offset, scale, send
            // position, direction, IP, name, emergency-stop timeout).
            m_nTimeOut_min = 10;
            m_bDrawTracks = true;
            m_nTrackLength_min = 10;
            m_bDrawLabel = true;
            m_bDrawAge = false;
            m_bDrawPosition = false;
            m_bDrawDepth = false;
            m_dScalez = 1;
            m_dOffsetz = 0;
            m_bSendMyPosition = false;
            m_nConnectionWarning_sec = 60;
            m_bShowDrawTrackProperty = true;
            _naviScanConnectionHandlerFactory = naviScanConnectionHandlerFactory;
        }

        /// <summary>
        /// Wraps an existing connection; SetupConnection runs after the main constructor because
        /// attachConnection needs the handler factory already set.
        /// </summary>
        public NMOnlineConnection(ITcpConnection con, IGlobalSingletonWrapper globalSingletonWrapper, INaviScanConnectionHandlerFactory naviScanConnectionHandlerFactory) : this(globalSingletonWrapper, naviScanConnectionHandlerFactory)
        {
            SetupConnection(con);
        }

        /// <summary>
        /// Same as above with the default wrapper and factory.
        /// </summary>
        public NMOnlineConnection(ITcpConnection con): this() {
            SetupConnection(con);
        }

        /// <summary>
        /// Attaches the connection, names the node after the NAME key of its search result and
        /// derives a GUID from logic name, IP and port, so the same remote keeps the same node id.
        /// </summary>
        private void SetupConnection(ITcpConnection con) {
            // Creates the TCP handler, copies remote address and name and subscribes the handler
            // to the connection's reads.
            attachConnection(con);

            //set name from logic name of the connection
            AlvetroOnline.searchResult sr = con.GetTargetResult();
            if (sr != null)
            {
                // Without a NAME key the node keeps the name it was constructed with.
                if (sr.pkt.keyVal.TryGetValue("NAME", out var nam))
                {
                    EModel.Name = nam;
                }
            }

            // Null when the search result, its logic name or its address is missing; the node then
            // keeps its existing GUID.
            string id = Connection2GuidIdString(con);
            if (id != null)
            {
                Guid guid_conn = GenerateGuid(id);
                SetGUID(guid_conn);
            }
        }

        /// <summary>
        /// Builds "logicName ip:port" from the connection's search result, or returns null when any
        /// part is missing or the connection is null.
        /// </summary>
        private static string Connection2GuidIdString(ITcpConnection con) {
            AlvetroOnline.searchResult sr = con?.GetTargetResult();
            if (sr == null)
            {
                return null;
            }

            string nam = sr.logicName?.ToString();
            // searchResult converts to IPEndPoint here, giving the remote address and port.
            string ip = ((IPEndPoint)sr).Address?.ToString();
            string por = ((IPEndPoint)sr).Port.ToString();

            if (nam == null || ip == null)
            {
                return null;
            }

            // For logic name X, address A and port P the result is "X A:P".
            return nam + " " + ip + ":" + por;
        }

        /// <summary>
        /// Derives a child GUID from the parent connection's name, the child's name and a sequence
        /// value, so a child keeps the same id across sessions as long as those names stay the
        /// same. Example: parent "Online", child "CRP" and sequence 0 hash the text "OnlineCRP0".
        /// The child must already have an NMOnlineConnection parent, since the parent's name is
        /// read directly.
        /// </summary>
        private static Guid GenerateGuidFromParent(ENMSelectable sel, int seq_type = 0) {
            var con = sel.getParent<NMOnlineConnection>();
            string id = con.EModel.Name + sel.EModel.Name + seq_type.ToString();
            return GenerateGuid(id);
        }

        private static Guid GenerateGuid(string id) {
            // Removes every run of non-alphanumeric characters first, so ids that differ only in
            // spaces, dots or colons give the same GUID, for example "X A:P" and "XA-P".
            id = Regex.Replace(id, "[^a-zA-Z0-9]+", "", RegexOptions.Compiled);

            Guid retval;
            using (MD5 md5 = MD5.Create())
            {
                // MD5 produces exactly 16 bytes, the length the Guid byte-array constructor
                // requires; the same text always yields the same GUID.
                var bytes = md5.ComputeHash(Encoding.Default.GetBytes(id));
                retval = new Guid(bytes);
            }

            return retval;
        }

        /// <summary>
        /// Log-window entry point; the parameters are not used.
        /// </summary>
        public static void s_onLocalNaviScan(ENMSelectable.logWindowParams parameters) {
            AddLocalNaviScanConnection();
        }

        /// <summary>
        /// Makes sure the online manager has an NMOnlineConnection child, creating the local one
        /// when there is none. It then asks the manager to reconnect that child unless it already
        /// looks like a local connection.
        /// </summary>
        public static void AddLocalNaviScanConnection() {
            var gm = GlobalSingleton.DataModel.GetOnlineManager(true);
            // No online manager is available, so nothing is created.
            if (gm == null) { return; }
            // Only the first NMOnlineConnection child is considered; an existing connection is
            // reused rather than a second local one being added.
            var onlineConnection = gm.getChild<NMOnlineConnection>();
            if (onlineConnection == null)
            {
                onlineConnection = new NMOnlineConnection(true);
                gm.AddChild(onlineConnection);
            }

            // True when a stored scene-server string exists and does not contain
            // "PROTOCOL=NaviScan"; a node whose string is still empty counts as true.
            bool otherConnection = onlineConnection.m_sSceneServerConnectionStr != null
                                   && !onlineConnection.m_sSceneServerConnectionStr.Contains("PROTOCOL=NaviScan");
            // A reconnect is requested only when the node name does not start with "NaviScan" and
            // the stored string is not a local-protocol one; both sides are always evaluated.
            if (!onlineConnection.EModel.Name.StartsWith("NaviScan")
                & otherConnection)
            {
                gm.ReconnectOnlineConnection(onlineConnection);
            }


        }

        /// <summary>
        /// Local variant: targets loopback, builds the same kind of data-source packet that
        /// wOnDataSource receives, registers both read loops with the command manager and enables
        /// automatic reconnection.
        /// </summary>
        private NMOnlineConnection(bool localNaviScan) : this()
        {
            if (localNaviScan)
            {
                IsOutgoingConnection = true;
                remoteIP = IPAddress.Loopback;
                remoteName = "NaviScan_local";

                // Kept in m_DataSourcePkt, so HandleSerializationOfTcp saves it as
                // DataSourceRawString like a received announcement.
                string taginner = "$CALTATEC,D,0,DATA,ID=NAVISCAN " + "TYPE=DATAEXCHANGE "
                                  + "TCPPORT=" + 2305 + " " + "IP=255.255.255.255";
                m_DataSourcePkt = new AlvetroOnline.onlinePacket(taginner);

                // Data exchange uses port 2305 on loopback, and center depth uses port 2200 on the
                // same address.
                string ip = "127.0.0.1" + ":" + 2305;
                _dataExchangeRemote = EUtil.ParseIPEndPoint(ip);
                _centerDepthRemote = EUtil.ParseIPEndPoint(_dataExchangeRemote.Address.ToString() + ":" + 2200);
                // The handler has to exist before the loops start, since addMessage drops data
                // with a warning while it is null.
                _tcpConnectionHandler = _naviScanConnectionHandlerFactory.CreateTcpConnectionHandler(this);

                // Each loop runs as a command-manager command; neither loop receives a parameter
                // object here.
                _globalSingletonWrapper.AddCommandToCmdManager("NS Online Center Depth",
                    wNSOnlineCenterDepth, null, false);
                _globalSingletonWrapper.AddCommandToCmdManager("NS Online Dataexchange",
                    wNSOnlineDataExchange, null, false);

                // Lets onTick start periodic Reconnect attempts for this node.
                AutomaticReconnectStart();
            }
        }



        /// <summary>
        /// Receives the dependent UDP feed, reassembles multi-part messages and passes each
        /// complete payload to addMessage with its payload type. It runs until runDependant is
        /// cleared, and the socket is shut down on any exit. Datagram header, read with
        /// BitConverter in machine byte order: bytes 0–1 datagram size, 2–3 message id, 4–5 total
        /// parts, 6–7 part counter, 8–11 payload type, 12–15 length of the whole message; the
        /// payload starts at byte 16.
        /// </summary>
        private void wNSOnlineRunDependant(object obj, progressCallback cb)
        {

            IPAddress ip;
            // This fallback is always replaced, because any parameter other than
            // NSDependantUDPConnectionInfo throws before the socket is created.
            int port = 2306;
            if (obj is NSDependantUDPConnectionInfo info)
            {
                ip = info.ip;
                port = info.port;
            }
            else
                throw new Exception("Error843576FEA34: failed to give IP and port for Kuda Core data transfer.");
            Socket soc = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // ReuseAddress lets other sockets bind the same port alongside this one.
            soc.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, port);
            // Binds on all interfaces at the announced port, not on the announced address.
            soc.Bind(ep);
            byte[] ipb = ip.GetAddressBytes();
            // A first octet of 224–239 is the IPv4 multicast range; only then is group membership
            // joined, otherwise the address is used just for this test.
            if (ipb[0] > 223 && ipb[0] < 240)
                soc.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(ip));

            // Generation counter: it advances once for each message id that has no assembler yet,
            // and assemblers that fall more than 30 generations behind can be reused.
            UInt32 alivecounter = 0;
            // Active assemblers, with the most recently claimed one first so lookups hit it early.
            List<Assembler> assemblers = new List<Assembler>();
            // Released assemblers, reused before any new one is allocated.
            List<Assembler> associateReserveAssemblers = new List<Assembler>();

            // Receive buffer large enough for any single UDP datagram.
            byte[] bytes = new byte[65536];

            runDependant = true;
            // A large socket receive buffer lets datagrams queue while the loop is busy
            // assembling.
            soc.ReceiveBufferSize = 1000000;
            try
            {

                while (runDependant)
                {
                    //Waits up to 100 ms for data
                    bool read = soc.Poll(100000, SelectMode.SelectRead);

                    //if no data, Sleep and repeat
                    if (!read)
                    {
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }

                    //If data is there, read it
                    int msglength = soc.Receive(bytes);
                    // The first field is the datagram size the sender wrote; when the received
                    // length differs, the datagram is discarded whole.
                    int datasize = BitConverter.ToUInt16(bytes, 0);
                    if (msglength != datasize)//<- this means that efficiency is reduced. Not all pkgs are used
                        continue;
                    // Parts of one message share this id; the id chooses the assembler.
                    UInt16 messageid = BitConverter.ToUInt16(bytes, 2);
                    UInt16 totalparts = BitConverter.ToUInt16(bytes, 4);
                    UInt16 counter = BitConverter.ToUInt16(bytes, 6);

                    // Payload type, later cast to PayloadType for addMessage.
                    UInt32 type = BitConverter.ToUInt32(bytes, 8);
                    // Length of the complete message across all parts; used to trim the
                    // reassembled buffer.
                    int messagelength = BitConverter.ToInt32(bytes, 12);

                    if (totalparts == 1)//this means single part
                    {
                        // A single-part message is used only when its payload is exactly the
                        // declared length; for example a 116-byte datagram must declare 100.
                        if (msglength - 16 == messagelength)
                            addMessage(bytes.Skip(16).Take(messagelength).ToArray(), (PayloadType)type);
                        continue;
                    }
                    // A known message id goes to its assembler. When TreatPart reports the message
                    // complete, the payload is forwarded and partcounter is zeroed, which marks
                    // the assembler free.
                    bool found_assembler = false;
                    foreach (Assembler asmblr in assemblers)
                    {
                        if (asmblr.messageid == messageid)
                        {
                            // Refreshes the assembler's generation so it is not reused while its
                            // message is still arriving.
                            asmblr.alivecounter = alivecounter;
                            bool ishandled = asmblr.TreatPart(ref bytes, counter, msglength, messagelength);
                            if (ishandled)
                            {
                                addMessage(asmblr.array.Take(messagelength).ToArray(), (PayloadType)type);
                                asmblr.partcounter = 0;
                            }

                            found_assembler = true;
                            break;
                        }
                    }
                    // New message id: claim a free or stale assembler, otherwise take one from the
                    // reserve pool or allocate a new one.
                    if (!found_assembler)
                    {
                        alivecounter++;
                        Assembler reserveToUse = null;
                        for (int a = 0; a < assemblers.Count; a++)
                        {
                            Assembler asmblr = assemblers[a];
                            //If it has no parts to complete, or if it is 30 periods old, take it.
                            if (asmblr.partcounter == 0 || alivecounter > asmblr.alivecounter + 30)
                            {
                                // The first reusable assembler is claimed and moved to the front,
                                // and any further reusable ones are parked in the reserve pool.
                                // Example: at generation 40, an assembler last touched at 9 is
                                // stale (40 > 39), one touched at 10 is not.
                                if (reserveToUse == null)
                                {
                                    reserveToUse = asmblr;
                                    if (a != 0) //Move it to the top of the list.
                                    {
                                        assemblers.RemoveAt(a);
                                        assemblers.Insert(0, reserveToUse);
                                    }
                                }
                                else
                                {
                                    assemblers.RemoveAt(a);
                                    a--; //go back one to avoid skipping one
                                    associateReserveAssemblers.Add(asmblr);
                                }
                            }

                        }
                        if (reserveToUse == null)
                        {
                            //Select from reserves or create new and place it at the start.
                            int num = associateReserveAssemblers.Count;
                            if (num > 0)
                            {
                                reserveToUse = associateReserveAssemblers[num - 1];
                                associateReserveAssemblers.RemoveAt(num - 1);
                            }
                            else
                                reserveToUse = new Assembler();
                            assemblers.Insert(0, reserveToUse);
                        }

                        //Insert package in assembler.
                        reserveToUse.messageid = messageid;
                        // Reset for the new message; the part just received is fed in as its first
                        // part, whatever its counter.
                        reserveToUse.totalparts = totalparts;
                        reserveToUse.partcounter = 0;
                        reserveToUse.alivecounter = alivecounter;
                        reserveToUse.TreatPart(ref bytes, counter, msglength, messagelength);
                    }
                }
            }
            finally
            {
                // Runs even when Receive or addMessage throws, so the port is always released.
                soc?.Shutdown(SocketShutdown.Both);
                soc?.Close();
            }

            }



        /// <summary>
        /// Reads 16-byte depth packets from the center-depth stream and publishes each depth as
        /// "Center Depth" live data, reconnecting whenever the socket drops. It is structured like
        /// wNSOnlineDataExchange and leaves the loop only when _centerDepthClient is null.
        /// </summary>
        private void wNSOnlineCenterDepth(object param, progressCallback progress)
        {
            // A failed first connect ends the command without entering the loop.
            if (!ReconnectCenterDepth())
            {
                return;
            }
            bool forceReconnect = false;
            while (true)
            {
                try
                {
                    if (_centerDepthClient == null)
                    {
                        break;
                    }

                    // The stream is null when the socket is gone; the connectivity test below then
                    // takes the reconnect path.
                    NetworkStream dataStream = _centerDepthClient.Client != null && _centerDepthClient.Connected ? _centerDepthClient.GetStream() : null;

                    // Reconnect path: flag the tree node, queue a refresh on the UI thread, try
                    // one reconnect, then wait 100 ms, or 500 ms after a failed attempt, before
                    // the next pass.
                    if (IsTcpConnected(_centerDepthClient) == false || forceReconnect)
                    {
                        // Shares the data-exchange reconnecting flag, so the tree shows the same
                        // warning for either stream.
                        IsReconnectingDataExchange = true;
                        _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(this.Refresh));

                        try
                        {
                            if (!ReconnectCenterDepth())
                            {
                                Thread.Sleep(500);
                                continue;
                            }
                            dataStream = _centerDepthClient.GetStream();
                            forceReconnect = false;
                            IsReconnectingDataExchange = false;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }

                        Thread.Sleep(100);
                        continue;
                    }

                    if (dataStream != null)
                    {
                        // read basic
                        Tag_DepthPac p = ReadPacket(dataStream);

                        // Published with Z units under this connection itself, not under Provider.
                        _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithZUnit(this,
                            p.depth, "Center Depth", "NaviScan");
                    }
                }
                catch (SocketException e)
                {
                    // Connection error; console log
                    if (!e.Message.Contains("successfully"))
                    {
                        // Socket errors keep the loop running and the next pass reconnects if the
                        // socket dropped; messages containing "successfully" are only written to
                        // the console.
                        AlertAbout.Warning("17684532", "Socket Exception " + e.Message);
                    }

                    Console.WriteLine(e);
                }
                catch (ObjectDisposedException e)
                {
                    // A disposed client or stream forces a reconnect on the next pass even if the
                    // socket still looks connected.
                    forceReconnect = true;
                    Console.WriteLine(e);
                }
                catch (OverflowException e)
                {
                    AlertAbout.Warning("82794567", e.Message);
                    Console.WriteLine(e);
                }
                catch (IOException)
                {
                    // Not reported while the node is being removed; otherwise nulling Client makes
                    // IsTcpConnected fail, so the next pass reconnects.
                    if (_isBeingRemoved == false)
                    {
                        AlertAbout.Warning("87945672", "Connection lost");
                        if (_centerDepthClient != null)
                            _centerDepthClient.Client = null;
                    }
                }
                catch (Exception e)
                {
                    // Any other failure also detaches the socket, so the next pass reconnects.
                    AlertAbout.Warning("87943561", e.Message);

                    Console.WriteLine(e);
                    if (_centerDepthClient != null)
                        _centerDepthClient.Client = null;

                }
            }
            // Reached only after _centerDepthClient has become null.
            AlertAbout.Info("87956743", "Going out of NS reading loop");
        }

        /// <summary>
        /// Starts one background Reconnect when reconnection is enabled, none is in flight, the
        /// parent is an EOnline and at least 5 seconds have passed since the previous attempt
        /// finished. OnTimer calls it on every tick, so most calls return at one of the checks
        /// below.
        /// </summary>
        public void onTick()
        {
            EOnline parent;
            bool refreshWhenReconnected;
            if (!m_bAutomaticReconnect)
            {
                return;
            }

            if (!m_bReconnectEnabled)
            {
                return;
            }

            if (m_bOnTickProcessing)
            {
                return;
            }

            // m_tNextUpdate starts at construction time, so the first attempt can start on the
            // first tick that passes the other checks.
            if (DateTime.Now.Ticks <= m_tNextUpdate.Ticks)
            {
                return;
            }

            if (m_Parent is EOnline)
            {
                // lock re-connecting
                m_bOnTickProcessing = true;
                // Captured before reconnecting: the parent is refreshed only when the connection
                // was down beforehand and is up afterwards.
                refreshWhenReconnected = connection != null ? !connection.IsConnected() : true;
                parent = m_Parent as EOnline;
                Task.Factory
                    .StartNew(() => Reconnect(parent), CancellationToken.None)
                    .ContinueWith(t =>
                        {
                            // This continuation runs on the synchronization context that was
                            // current when onTick was called. It refreshes the parent when needed,
                            // sets the next allowed attempt 5 seconds ahead and releases the lock.
                            if (refreshWhenReconnected && connection != null && connection.IsConnected()) { parent?.Refresh(this); }
                            m_tNextUpdate = DateTime.Now;
                            m_tNextUpdate += new TimeSpan(0, 0, 5);

                            // Start new re-connection trial
                            m_bOnTickProcessing = false;
                        }
                        ,
                        TaskScheduler.FromCurrentSynchronizationContext()
                    );
            }
        }

        /// <summary>
        /// Searches for the server by IP and name and reattaches through the parent EOnline. It
        /// acts only when there is no connection or it is down, and every exception is swallowed,
        /// so a failed attempt simply waits for the next tick.
        /// </summary>
        private void Reconnect(EOnline parent) {
            try
            {
                if (connection == null || !connection.IsConnected())
                {
                    IsConnected = false;
                    // Search order: a live search, then the current connection's own target, then
                    // a result built from the stored scene-server string.
                    AlvetroOnline.searchResult res = online.SearchServer(remoteIP, remoteName);
                    if (res == null)
                    {
                        res = connection?.GetTargetResult();
                        if ((res == null) && !string.IsNullOrEmpty(m_sSceneServerConnectionStr))
                        {
                            AlvetroOnline.onlinePacket pkt = new AlvetroOnline.onlinePacket(m_sSceneServerConnectionStr);
                            AlvetroOnline.searchResult res2 = online.CreateSearchResult(pkt, false);
                            res = res2;
                            // Nothing found by any route: give up until the next attempt.
                            if (res == null) return;
                        }
                    }

                    // A result is used only when its NAME matches remoteName exactly (ordinal), so
                    // a different server found at the same address is not picked up.
                    if (res != null && string.Compare(remoteName, res.pkt.getValue("NAME"), StringComparison.Ordinal) == 0)
                    {
                        if (parent != null && connection != null)
                        {
                            // Runs on the worker thread when both a parent and a connection exist.
                            IsConnected = parent.Reconnect(this, res, true);
                        }
                        else
                        {
                            //Reconnect from the main thread if there is no parent or no connection
                            _globalSingletonWrapper.BeginInvoke(
                                new GlobalSingleton.voidDel(
                                    delegate
                                    {
                                        // m_Parent is read again inside the delegate, at the
                                        // moment it runs on the UI thread.
                                        if (m_Parent is EOnline)
                                        {
                                            IsConnected = (m_Parent as EOnline).Reconnect(this, res, true);
                                        }
                                    }));

                            // A separate tree refresh is queued after the reconnect delegate.
                            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => Refresh(this)));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the text connection, which may be null.
        /// </summary>
        public ITcpConnection GetConnection()
        {
            return connection;
        }

        /// <summary>
        /// Handler that takes binary payloads through addMessage; created by attachConnection,
        /// AttachSimulatedConnection, the local constructor and a TCP load.
        /// </summary>
        INaviScanTcpConnectionHandler _tcpConnectionHandler;

        /// <summary>
        /// Adopts a text connection: creates a fresh TCP handler, marks the node connected, copies
        /// the remote address and NAME from the connection's search result and routes the
        /// connection's reads to the handler. A null connection is ignored.
        /// </summary>
        public void attachConnection(ITcpConnection con) {

            if (con == null)
            {
                return;
            }

            // A new handler is created on every attach.
            _tcpConnectionHandler = _naviScanConnectionHandlerFactory.CreateTcpConnectionHandler(this);

            IsConnected = true;
            AlvetroOnline.searchResult res = con.GetTargetResult();
            if (res != null)
            {
                remoteIP = ((IPEndPoint)res).Address;
                // TryGetValue always writes its out argument, so remoteName becomes null when the
                // packet has no NAME key.
                res.pkt.keyVal.TryGetValue("NAME", out remoteName);
            }

            connection = con;
            connection.onRead += _tcpConnectionHandler.con_onRead;
        }

        /// <summary>
        /// Creates only the TCP handler, with no socket attached, so addMessage can accept data.
        /// </summary>
        public void AttachSimulatedConnection() {
            _tcpConnectionHandler = _naviScanConnectionHandlerFactory.CreateTcpConnectionHandler(this);
        }

        /// <summary>
        /// Marks this as a DDS connection: the handler's presence switches Serialize to the DDS
        /// branch and adds DDS teardown to DisconnectAll.
        /// </summary>
        public void AttachDDSConnection(string serverName) {
            IsConnected = true;
            EModel.Name = serverName;
            _ddsConnectionHandler = _naviScanConnectionHandlerFactory.CreateDdsConnectionHandler(this);
        }

        /// <summary>
        /// Tree changes made by the message handlers go through these three wrappers, which invoke
        /// AddChild, Refresh and RemoveChild on the main form.
        /// </summary>
        void wAddChild(ESelectable sel)
        {
            _globalSingletonWrapper.InvokeOnMainForm(new ESelectable.ESelectableDelegate(AddChild),
                new object[] {sel});
        }
        void wRefresh(SelroNor.ESelectable sel)
        {
            _globalSingletonWrapper.InvokeOnMainForm(new SelroNor.ESelectable.ESelectableDelegate(Refresh),
                new object[] {sel});
        }

        void wRemoveChild(SelroNor.ESelectable sel)
        {
            _globalSingletonWrapper.InvokeOnMainForm(new SelroNor.ESelectable.ESelectableDelegate(RemoveChild),
                new object[] {sel});
        }

        /// <summary>
        /// Read by onTick; DisconnectAll sets it false.
        /// </summary>
        public bool AutomaticReconnect
        {
            get { return m_bAutomaticReconnect; }
            set { m_bAutomaticReconnect = value; }
        }

        /// <summary>
        /// Tears everything down, stopping loops and reconnection first. It clears runDependant and
        /// automatic reconnection, raises OnDisconnecting, closes the text connection, drops the
        /// data-exchange client, disconnects data-source and DDS subscriber children, and finally
        /// disconnects both handlers.
        /// </summary>
        private void DisconnectAll()
        {
            runDependant = false;
            m_bAutomaticReconnect = false;
            OnDisconnecting?.Invoke(this);
            connection?.Close();

            _dataExchangeClient?.Close();
            // Null is the exit signal for wNSOnlineDataExchange.
            _dataExchangeClient = null;
            // Each data-source child is disconnected individually.
            foreach (ENMSelectable sel in wGetChildsOfType(typeof(IDataSource)))
            {
                if (sel is IDataSource)
                {
                    (sel as IDataSource).Disconnect();
                }
            }

            foreach (var sel in getChildren<INaviScanDdsSubscriberNode>())
            {
                sel.Disconnect();
            }

            _tcpConnectionHandler?.Disconnect();

            _ddsConnectionHandler?.Disconnect();

        }

        /// <summary>
        /// Wraps global services (data model, UI invocation, command manager, toolbars); supplied
        /// through the constructor.
        /// </summary>
        private IGlobalSingletonWrapper _globalSingletonWrapper;
        /// <summary>
        /// Set at removal so the read loops stop reporting lost connections.
        /// </summary>
        private bool _isBeingRemoved;

        /// <summary>
        /// The flag is set before DisconnectAll, so the IOExceptions that closing causes in the
        /// read loops are not reported as lost connections.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            _isBeingRemoved = true;
            RemoveToolbar();
            // Deletes the control-window view if one is open.
            _autoFormViewNode.Target?.Delete();
            DisconnectAll();
        }

        /// <summary>
        /// Creates, updates or clears a polyline described by a polyline message. ID and POINTS, an
        /// invariant-culture integer, are required; DIAMETER defaults to 0 and COLOR to red. With
        /// CONTAINERID the line lives inside a container node, otherwise directly under this node.
        /// Returns false on every path.
        /// </summary>
        internal bool wOnMessagePLine(Dictionary<string, string> keyVal)
        {
            string id = null;
            string n = null;
            string dia = null;
            string name = null;
            string col = null;

            string sLabel = null;
            string containerId = null;
            string containerLabel = null;
            string clear = null;

            keyVal.TryGetValue("ID", out id);
            keyVal.TryGetValue("POINTS", out n);
            keyVal.TryGetValue("DIAMETER", out dia);
            keyVal.TryGetValue("NAME", out name);
            keyVal.TryGetValue("COLOR", out col);

            keyVal.TryGetValue("LABEL", out sLabel);
            keyVal.TryGetValue("CONTAINERID", out containerId);
            keyVal.TryGetValue("CONTAINERLABEL", out containerLabel);
            keyVal.TryGetValue("CLEAR", out clear);

            if (id == null)
            {
                return false;
            }

            if (n == null)
            {
                return false;
            }

            bool bOK = true;

            int num = 0;
            // POINTS must parse; NumberStyles.Number accepts group separators, so "1,000" reads as
            // 1000.
            bOK &= int.TryParse(n, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out num);
            if (!bOK)
            {
                return false;
            }

            double diameter = 0.0;
            Color color = Color.Red;
            if (dia != null)
            {
                // An unparsable diameter leaves 0.
                double.TryParse(dia, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out diameter);
            }

            if (col != null)
            {
                // COLOR is "r;g;b", for example "0;128;255", parsed with the current culture; any
                // other shape, or a component that does not parse, keeps red.
                string[] tmp = col.Split(';');
                if (tmp.Length == 3)
                {
                    int red = 0;
                    bOK &= int.TryParse(tmp[0], out red);

                    int green = 0;
                    bOK &= int.TryParse(tmp[1], out green);

                    int blue = 0;
                    bOK &= int.TryParse(tmp[2], out blue);

                    if (bOK) { color = Color.FromArgb(red, green, blue); }
                }
            }

            OnlinePLine pline = null;
            OnlinePLineContainer plinecontainer = null;
            // CLEAR=true removes the container when CONTAINERID is given and found, otherwise the
            // top-level line with this ID, and applies nothing else from the message.
            bool bClear = false;
            if (clear != null)
            {
                bool.TryParse(clear, out bClear);
                if (bClear == true)
                {
                    if (containerId != null)
                    {
                        plinecontainer = wGetPLineContainerObject(containerId);
                        if (plinecontainer != null)
                        {
                            wRemoveChild(plinecontainer);
                            wRefresh(this);
                            return false;
                        }
                    }

                    if (id != null)
                    {
                        pline = wGetPLineObject(id);
                        if (pline != null)
                        {
                            wRemoveChild(pline);
                            wRefresh(this);
                            return false;
                        }
                    }
                    return false;
                }
            }

            // Container path: create the container the first time it is seen, keep its label in
            // step with the sender, then find or create the line inside it.
            if (containerId != null)
            {
                plinecontainer = wGetPLineContainerObject(containerId);
                if (plinecontainer == null)
                {
                    plinecontainer = new OnlinePLineContainer(containerId, containerLabel);

                    wAddChild(plinecontainer);
                    wRefresh(this);
                }
                else
                {
                    // The label is reassigned only when it differs from the stored one.
                    if (containerLabel.CompareTo(plinecontainer.LABEL) != 0)
                    { //containerLabel has been changed on remote PC
                        plinecontainer.LABEL = containerLabel;
                    }
                }

                pline = plinecontainer.GetPolyLine(id);
                if (pline == null)
                {
                    pline = new OnlinePLine();
                    pline.id = id;

                    plinecontainer.AddPolyLine(pline);
                }
            }
            else
            {
                // Top-level lines are matched by ID among direct children only.
                pline = wGetPLineObject(id);
                if (pline == null)
                {
                    pline = new OnlinePLine();
                    pline.id = id;

                    wAddChild(pline);
                    wRefresh(this);
                }
            }

            // Applied on every message, so each polyline message restates count, diameter, name,
            // colour and label in full.
            pline.setNumPoints(num);
            pline.setDiameter(diameter);
            pline.setName(name);
            pline.setColor(color);
            pline.setLabel(sLabel);

            return false;
        }

        /// <summary>
        /// Stores the packet that HandleSerializationOfTcp saves as DataSourceRawString.
        /// </summary>
        internal void SetDataSourcePackage(AlvetroOnline.onlinePacket packaet)
        {
            m_DataSourcePkt = packaet;
        }

        /// <summary>
        /// Handles a data-source announcement. An existing child with the same ID is reset
        /// (CATENARY) or warned about. A new CATENARY becomes a NaviCatCatenarySource child, and
        /// NSDTM with TYPE DBSurvey opens the URI in the data model. NAVISCAN with TYPE
        /// DATAEXCHANGE registers the data-exchange, center-depth and optional dependent UDP loops
        /// instead of adding a child. Returns false for malformed input or when the data-exchange
        /// stream is already connected.
        /// </summary>
        protected internal virtual bool wOnDataSource(Dictionary<string, string> keyVal, IPEndPoint remote) {
            string uri;
            List<ENMSelectable> sels = wGetChildsOfType(typeof(IDataSource));
            IDataSource ds = null;
            bool newvalue = true;

            string val = null;
            string ID = null;
            int port = -1;
            string VER = null;
            AddressFamily addressFamily = AddressFamily.InterNetwork;
            string addressFamilyStr = string.Empty;

            // ID is required.
            if (!keyVal.TryGetValue("ID", out ID)) { return false; }

            if (keyVal.TryGetValue("UDPPORT", out val))
            {
                if (!int.TryParse(val, out port)) { return false; }
            }

            // TCPPORT is read after UDPPORT and wins: UDPPORT=5000 with TCPPORT=6000 gives port
            // 6000. Either key present but unparsable rejects the message, and with both absent
            // the port stays -1.
            if (keyVal.TryGetValue("TCPPORT", out val))
            {
                if (!int.TryParse(val, out port)) { return false; }
            }

            keyVal.TryGetValue("URI", out uri);

            if (!keyVal.TryGetValue("TYPE", out string TYPE))
            {
                TYPE = string.Empty;
            }

            if (!keyVal.TryGetValue("VER", out VER))
            {
                VER = string.Empty;
            }
            if (!keyVal.TryGetValue("ADDRESSFAMILY", out addressFamilyStr))
            {
                addressFamilyStr = string.Empty;
            }
            // ADDRESSFAMILY is parsed case-insensitively; when absent the family stays
            // InterNetwork, and an unparsable name leaves the enum's default because TryParse
            // always writes its out argument.
            if (addressFamilyStr.CompareTo(string.Empty) != 0) {
                System.Enum.TryParse(addressFamilyStr, true, out addressFamily);
            }
            // Existing data sources are matched by exact ID.
            foreach (ENMSelectable sel in sels)
            {
                if (((IDataSource)sel).ID.Equals(ID))
                {
                    ds = sel as IDataSource;
                    newvalue = false;
                    break;
                }
            }

            if (newvalue)
            {
                if (ID == "CATENARY")
                {
                    ds = new NaviCatCatenarySource(this, addressFamily, port, remote, ID, VER);
                    ds.ID = ID;
                }
                else if (ID == "NSDTM")
                {
                    switch (TYPE)
                    {
                        case "DBSurvey":
                            // Opening the survey URI is marshalled to the UI thread; no child is
                            // added for it.
                            _globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(() =>
                            {
                                GetDataModel().OnDragDrop(uri, false);
                            }));
                            return true;
                        case "NSDTM":
                            break;
                    }
                }
                else if (ID == "NAVISCAN")
                {
                    switch (TYPE)
                    {
                        case "DATAEXCHANGE":
                            // Already streaming: the announcement is ignored so the running loops
                            // keep their clients.
                            if (_dataExchangeClient != null
                                && IsTcpConnected(_dataExchangeClient))
                            {
                                return false;
                            }

                            // The data-exchange endpoint is the sender's address with the
                            // announced port; center depth uses the same address with port 2200.
                            _dataExchangeRemote = new IPEndPoint(remote.Address, port);
                            _globalSingletonWrapper.AddCommandToCmdManager("NS Online Dataexchange",
                                wNSOnlineDataExchange, null, false);
                            _centerDepthRemote = EUtil.ParseIPEndPoint(_dataExchangeRemote.Address.ToString() + ":" + 2200);
                            _globalSingletonWrapper.AddCommandToCmdManager("NS Online Center Depth",
                                wNSOnlineCenterDepth, null, false);

                            // The dependent UDP loop is registered only when DEPENDANT1PORT and
                            // DEPENDANT1IP are both present and valid.
                            if (keyVal.TryGetValue("DEPENDANT1PORT", out string port_text)
                                && int.TryParse(port_text, out int port_num)
                                && keyVal.TryGetValue("DEPENDANT1IP", out string ip_text)
                                && IPAddress.TryParse(ip_text, out IPAddress ip_obj))
                            {
                                var info = new NSDependantUDPConnectionInfo(ip_obj, port_num);
                                _globalSingletonWrapper.AddCommandToCmdManager("NS Online Dataexchange Dependant",
                                    wNSOnlineRunDependant, info, false);
                            }

                            // Data-exchange announcements never become children.
                            return true;
                    }
                }

                wAddChild(ds as ESelectable);
                wRefresh(this);
            }
            else
            {
                // Known ID: CATENARY sources rebind to this connection; any other ID only raises a
                // warning keyed by that ID.
                switch (ID)
                {
                    case "CATENARY":
                        if (ds is NaviCatCatenarySource)
                        {
                            (ds as NaviCatCatenarySource).ResetConnection(this);
                        }
                        break;
                    default:
                        AlertAbout.Warning("57270940_" + ID, "Unknown id");
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Closes any previous data-exchange client, queues the instrument check, and connects a
        /// new client to _dataExchangeRemote, waiting up to 3200 ms. It then requests the
        /// instrument-control setup and the project info. Returns false when no endpoint is known
        /// or connecting throws; a failure also sleeps one second, which slows the caller's retry
        /// loop.
        /// </summary>
        private bool ReconnectDataExchange()
        {
            try
            {
                if (_dataExchangeRemote == null) { return false; }
                _dataExchangeClient?.Close();
                // Queued on the main form; it clears this node's children when the data model has
                // no PointCloudInstrument.
                ForceReorderInstruments();
                // NoDelay sends the small request frames immediately, and ExclusiveAddressUse
                // false lets other sockets share the local address.
                _dataExchangeClient = new TcpClient()
                {
                    NoDelay = true,
                    ReceiveBufferSize = 1000000,
                    ExclusiveAddressUse = false
                };
                Task task = _dataExchangeClient.ConnectAsync(_dataExchangeRemote.Address, _dataExchangeRemote.Port);
                if (task != null)
                {
                    // A timeout does not throw here; the two requests are still attempted, and
                    // sendMessage writes only when the client reports connected.
                    task.Wait(3200);

                    sendMessage(PayloadType.InstrumentControlSetup, "");
                    sendMessage(PayloadType.RequestProjectInfo, "");

                    return true;
                }

            }
            catch (Exception e)
            {
                // Failures from the connect task arrive wrapped in another exception, so the inner
                // message is preferred when there is one.
                if (e.InnerException != null)
                {

                    AlertAbout.Warning("9145561 Naviscan " + e.InnerException.Message, "");
                }
                else
                {
                    AlertAbout.Warning("9145563 Naviscan " + e.Message, "");
                }

                Thread.Sleep(1000);

            }
            return false;
        }

        /// <summary>
        /// Marshalled to the main form because it changes the tree; once the children are cleared,
        /// the next project-info reply creates the instrument nodes again.
        /// </summary>
        private void ForceReorderInstruments()
        {
            _globalSingletonWrapper.InvokeOnMainForm(new MethodInvoker(() =>
            {
                if (GetDataModel().getSelectables<PointCloudInstrument>()?.Count == 0)
                {
                    ClearChildren();
                }
            }));
        }

        /// <summary>
        /// Connects a new client to the center-depth endpoint and gives up after 1000 ms. It checks
        /// _dataExchangeRemote because _centerDepthRemote is only ever set together with it.
        /// </summary>
        private bool ReconnectCenterDepth()
        {
            try
            {
                if (_dataExchangeRemote == null)
                {
                    return false;
                }

                _centerDepthClient?.Close();
                _centerDepthClient = new TcpClient()
                {
                    NoDelay = true,
                    ReceiveBufferSize = 1000000,
                    ExclusiveAddressUse = false
                };

                Task task = _centerDepthClient.ConnectAsync(_centerDepthRemote.Address, _centerDepthRemote.Port);
                if (task.Wait(1000) == true)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                AlertAbout.Warning("9145562 Naviscan " + e.Message, "");
            }

            return false;
        }

        /// <summary>
        /// Main read loop for the binary data-exchange stream: reads framed packets, logs them
        /// while logging is on and hands them to addMessage, reconnecting on drops. It exits when
        /// _dataExchangeClient is null, which DisconnectAll arranges.
        /// </summary>
        private void wNSOnlineDataExchange(object param, progressCallback progress)
        {
            if (!ReconnectDataExchange())
            {
                return;
            }

            bool forceReconnect = false;
            while (true)
            {
                try
                {
                    if (_dataExchangeClient == null)
                    {
                        break;
                    }

                    NetworkStream dataStream = _dataExchangeClient.Client != null && _dataExchangeClient.Connected ? _dataExchangeClient.GetStream() : null;

                    // Same reconnect sequence as the center-depth loop, using
                    // ReconnectDataExchange.
                    if (IsTcpConnected(_dataExchangeClient) == false || forceReconnect)
                    {
                        IsReconnectingDataExchange = true;
                        _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(this.Refresh));

                        try
                        {
                            if (!ReconnectDataExchange())
                            {
                                Thread.Sleep(500);
                                continue;
                            }
                            dataStream = _dataExchangeClient.GetStream();
                            forceReconnect = false;
                            IsReconnectingDataExchange = false;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }

                        Thread.Sleep(100);
                        continue;
                    }

                    if (dataStream != null)
                    {
                        // read basic
                        byte[] readmessage;
                        // Blocks until a whole frame has arrived; a negative length yields type -1
                        // with null data, which is passed on unchanged.
                        PayloadType type = ReadPacket(dataStream, out readmessage);
                        logger?.log((int)type, readmessage);
                        addMessage(readmessage, type);
                    }
                }
                catch (SocketException e)
                {
                    // Connection error; console log
                    if (!e.Message.Contains("successfully"))
                    {
                        AlertAbout.Warning("17684532", "Socket Exception " + e.Message);
                    }

                    Console.WriteLine(e);
                }
                catch (ObjectDisposedException e)
                {
                    forceReconnect = true;
                    Console.WriteLine(e);
                }
                catch (OverflowException e)
                {
                    AlertAbout.Warning("82794567", e.Message);
                    Console.WriteLine(e);
                }
                catch (IOException)
                {
                    if (_isBeingRemoved == false)
                    {
                        AlertAbout.Warning("87945672", "Connection lost");
                        if (_dataExchangeClient != null)
                            _dataExchangeClient.Client = null;
                    }
                }
                catch (Exception e)
                {
                    AlertAbout.Warning("87943561", e.Message);

                    Console.WriteLine(e);
                    if (_dataExchangeClient != null)
                        _dataExchangeClient.Client = null;

                }
            }
            // Reached only after the client has been set to null.
            AlertAbout.Info("87956743", "Going out of NS reading loop");
        }

        /// <summary>
        /// Forwards a payload to the TCP handler; without a handler the data is dropped with a
        /// warning.
        /// </summary>
        internal void addMessage(byte[] data, PayloadType type)
        {
            if (_tcpConnectionHandler == null)
            {
                AlertAbout.Warning("TODO", "Trying to add a TCP message, but no TCP connection is establised");
                return;
            }

            _tcpConnectionHandler.AddMessage(data, type);
        }

        /// <summary>
        /// Reads one frame: an 8-byte header holding an int32 type and an int32 length in machine
        /// byte order, then exactly that many bytes. The body is read in pieces of at most 64 KiB;
        /// for a length of 100000 that is up to 65536 bytes, then the remaining 34464, and the
        /// stream may split either further. A zero-byte read while the socket still looks connected
        /// sleeps 10 ms and retries; a closed socket throws SocketException.
        /// </summary>
        private PayloadType ReadPacket(NetworkStream stream, out byte[] data)
        {
            byte[] bytes = new byte[8];
            int remaining = 0;
            while (remaining < 8)
            {
                int num = stream.Read(bytes, remaining, 8 - remaining);
                remaining += num;
                if (num == 0)
                {
                    if (IsTcpConnected(_dataExchangeClient) == false)
                    {
                        throw new SocketException();
                    }
                    Thread.Sleep(10);
                    continue;
                }
            }
            int mtype = BitConverter.ToInt32(bytes, 0);
            int mlength = BitConverter.ToInt32(bytes, 4);
            // A negative length returns type -1 with null data without reading a body.
            if (mlength < 0)
            {
                data = null;
                return (PayloadType) (-1);
            }
            remaining = 0;
            // A zero length allocates an empty piece and returns empty data without reading
            // further.
            byte[] chunk = new byte[SMath.Min(mlength, 65536)];
            using (MemoryStream received = new MemoryStream())
            {
                while (remaining < mlength)
                {
                    int num = stream.Read(chunk, 0, SMath.Min(chunk.Length, mlength - remaining));
                    remaining += num;
                    if (num == 0)
                    {
                        if (IsTcpConnected(_dataExchangeClient) == false)
                        {
                            throw new SocketException();
                        }
                        Thread.Sleep(10);
                        continue;
                    }
                    received.Write(chunk, 0, num);
                }
                data = received.ToArray();
            }
            return (PayloadType) mtype;
        }

        /// <summary>
        /// Reads a fixed 16-byte center-depth packet (8 bytes plus two floats) and decodes it with
        /// NSOnlineReader. Zero reads are handled as in the frame reader, tested against the
        /// center-depth client.
        /// </summary>
        private Tag_DepthPac ReadPacket(NetworkStream stream)
        {
            byte[] bytes = new byte[8+ 2*sizeof(float)];
            int remaining = 0;
            while (remaining < 16)
            {
                int num = stream.Read(bytes, remaining, 16 - remaining);

                remaining += num;
                if (num == 0)
                {
                    if (IsTcpConnected(_centerDepthClient) == false)
                    {
                        throw new SocketException();
                    }
                    Thread.Sleep(10);
                    continue;
                }
            }

            return NSOnlineReader.ReadDataPackage<Tag_DepthPac>(bytes);
        }

        /// <summary>
        /// Socket-level liveness test: a connected socket that polls readable but peeks zero bytes
        /// has been closed by the peer. Any exception counts as disconnected.
        /// </summary>
        public bool IsTcpConnected(TcpClient tcpClient)
        {
            try
            {
                if (tcpClient?.Client != null && tcpClient.Client.Connected)
                {
                    /* pear to the documentation on Poll:
                     * When passing SelectMode.SelectRead as a parameter to the Poll method it will return
                     * -either- true if Socket.Listen(Int32) has been called and a connection is pending;
                     * -or- true if data is available for reading;
                     * -or- true if the connection has been closed, reset, or terminated;
                     * otherwise, returns false
                     */

                    // Detect if client disconnected
                    if (tcpClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        var buff = new byte[1];
                        // Peek leaves the byte in the socket buffer, so the next real read still
                        // receives it.
                        if (tcpClient.Client.Receive(buff, SocketFlags.Peek) == 0)
                        {
                            // Client disconnected
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets one vertex of a polyline from a vertex message. PLINEID, INDEX, E, N and Z are
        /// required and must parse with the invariant culture; optional non-empty LABEL and META
        /// are stored for that vertex. Unknown lines or containers are ignored, and it returns
        /// false on every path.
        /// </summary>
        internal bool wOnMessageVertex(Dictionary<string, string> keyVal)
        {
            bool bOK = true;
            string id = null;
            string n = null;
            string e = null;
            string north = null;
            string z = null;

            string sLabel = null;
            string metadata = null;
            string containerId = null;
            string clear = null;

            keyVal.TryGetValue("PLINEID", out id);
            keyVal.TryGetValue("INDEX", out n);
            keyVal.TryGetValue("E", out e);
            keyVal.TryGetValue("N", out north);
            keyVal.TryGetValue("Z", out z);

            keyVal.TryGetValue("LABEL", out sLabel);
            keyVal.TryGetValue("META", out metadata);
            keyVal.TryGetValue("CONTAINERID", out containerId);
            keyVal.TryGetValue("CLEAR", out clear);

            if (id == null)
            {
                return false;
            }

            if (n == null)
            {
                return false;
            }

            if (e == null)
            {
                return false;
            }

            if (north == null)
            {
                return false;
            }

            if (z == null)
            {
                return false;
            }

            int index = 0;
            EVector3D vertex = new EVector3D();
            bOK &= int.TryParse(n, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out index);
            bOK &= double.TryParse(e, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vertex.x);
            bOK &= double.TryParse(north, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vertex.y);
            bOK &= double.TryParse(z, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vertex.z);

            if (!bOK)
            {
                return false;
            }

            OnlinePLine pline = null;
            OnlinePLineContainer plinecontainer = null;
            // A line inside a container is found only through its container id; a vertex for such
            // a line sent without CONTAINERID reaches no line.
            if (containerId != null)
            {
                plinecontainer = wGetPLineContainerObject(containerId);
                if (plinecontainer != null)
                {
                    pline = plinecontainer.GetPolyLine(id);
                }
            }
            else
            {
                pline = wGetPLineObject(id);
            }

            if (pline != null)
            {
                pline.setVertex(vertex, index);
                if (sLabel != null && sLabel.CompareTo(string.Empty) != 0)
                {
                    pline.setVertexLabel(index, sLabel);
                }
                if (metadata != null && metadata.CompareTo(string.Empty) != 0)
                {
                    pline.setVertexMetaData(index, metadata);
                }
            }

            return false;
        }

        /// <summary>
        /// Persists connection settings. The same calls serve saving and loading, so the order of
        /// keys here and in both branches must stay the same on both sides.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // best-effort; update current setting before serializing
            if (connection != null)
            {
                IsOutgoingConnection = connection.IsOutgoingConnection();
            }

            ser.SerializeBool(ref IsOutgoingConnection, "IsOutgoingConnection", true);
            ser.SerializeIP(ref remoteIP, "IP");
            ser.SerializeString(ref remoteName, "RemoteName", "");

            ser.SerializeDouble(ref m_dOffsetz, "Offsetz", 0);
            ser.SerializeDouble(ref m_dScalez, "Scalez", 1);
            ser.SerializeBool(ref m_bSendMyPosition, "SendPosition", false);

            // On save the flag comes from the handler's presence; on load it is read back and
            // chooses which branch restores a handler.
            bool isDdsConnection = _ddsConnectionHandler != null;
            ser.SerializeBool(ref isDdsConnection, "IsDDSConnection", false);
            if (isDdsConnection)
            {
                HandleSerializationOfDds(ser);
            }
            else
            {
                HandleSerializationOfTcp(ser);
            }

            // The control-window view reference and the emergency-stop timeout (default 30 s) are
            // kept for both connection kinds.
            ser.SerializeReference(_autoFormViewNode, "autoFormViewNode");
            ser.SerializeInt(ref AutoEmergencyStopTimeout, nameof(AutoEmergencyStopTimeout), 30);

        }

        /// <summary>
        /// Save writes the subscriber list. Load creates a new DDS handler, replaces any existing
        /// subscriber children with the loaded ones and leaves other children alone; a null list
        /// keeps the current children.
        /// </summary>
        private void HandleSerializationOfDds(IESerializer serializer)
        {
            if (serializer.IsSaving())
            {
                _ddsConnectionHandler.SaveSubscribers(serializer);
            }
            else
            {
                _ddsConnectionHandler = _naviScanConnectionHandlerFactory.CreateDdsConnectionHandler(this);
                List<INaviScanDdsSubscriberNode> subscribersNodes = _ddsConnectionHandler.LoadSubscribers(serializer);
                if (subscribersNodes == null)
                {
                    return;
                }
                // Iterates backwards so RemoveAt does not shift entries that are still to be
                // checked.
                for (int i = m_Children.Count - 1; i >= 0; i--)
                {
                    if (m_Children[i] is INaviScanDdsSubscriberNode)
                    {
                        m_Children.RemoveAt(i);
                    }
                }

                foreach (var VARIABLE in subscribersNodes)
                {
                    AddSubscribersAsChild(VARIABLE);
                }
            }
        }

        /// <summary>
        /// TCP branch. Save writes the raw data-source packet, the data-exchange endpoint and the
        /// current scene-server string. Load reads them back in the same order, restores both
        /// endpoints and the dependent UDP loop, then enables automatic reconnection.
        /// </summary>
        private void HandleSerializationOfTcp(IESerializer serializer)
        {
            if (serializer.IsSaving())
            {
                string content = string.Empty;
                if (m_DataSourcePkt != null && !string.IsNullOrEmpty(m_DataSourcePkt.rawPacket))
                {
                    content = m_DataSourcePkt.rawPacket.ToString();
                }
                serializer.SerializeString(ref content, "DataSourceRawString", string.Empty);
                string dataEchange = _dataExchangeRemote?.ToString();
                serializer.SerializeString(ref dataEchange, "dataExchangeRemote", string.Empty);

                // Taken from the live connection at save time, replacing any string stored
                // earlier.
                m_sSceneServerConnectionStr = connection?.GetTargetResult()?.pkt?.ToString();
                serializer.SerializeString(ref m_sSceneServerConnectionStr, "SceneServerConnectionStr", string.Empty);
            }

            if (serializer.IsLoading())
            {
                // Created first, so data from the loops this load restarts is not dropped.
                _tcpConnectionHandler = _naviScanConnectionHandlerFactory.CreateTcpConnectionHandler(this);
                string content = string.Empty;
                serializer.SerializeString(ref content, "DataSourceRawString", string.Empty);
                if (!string.IsNullOrEmpty(content))
                { 
                    m_DataSourcePkt = new AlvetroOnline.onlinePacket(content);
                }

                // The same variable is reused for the second key; center depth again uses port
                // 2200 on the restored address.
                serializer.SerializeString(ref content, "dataExchangeRemote", string.Empty);
                if (!string.IsNullOrEmpty(content))
                {
                    IPEndPoint ipep = EUtil.ParseIPEndPoint(content);
                    _dataExchangeRemote = ipep;
                    _centerDepthRemote = EUtil.ParseIPEndPoint(_dataExchangeRemote.Address + ":" + 2200);
                    // The dependent loop needs the loaded data-source packet to carry both
                    // DEPENDANT1 keys.
                    if (m_DataSourcePkt.keyVal.TryGetValue("DEPENDANT1PORT", out string port_text)
                        && int.TryParse(port_text, out int port_num)
                        && m_DataSourcePkt.keyVal.TryGetValue("DEPENDANT1IP", out string ip_text)
                        && IPAddress.TryParse(ip_text, out IPAddress ip_obj))
                    {
                        var info = new NSDependantUDPConnectionInfo(ip_obj, port_num);
                        _globalSingletonWrapper.AddCommandToCmdManager("NS Online Dataexchange Dependant",
                            wNSOnlineRunDependant, info, false);
                    }
                }

                serializer.SerializeString(ref m_sSceneServerConnectionStr, "SceneServerConnectionStr", string.Empty);

                // A loaded TCP connection retries through onTick.
                AutomaticReconnectStart();
            }
        }

        /// <summary>
        /// Timeout in minutes as text, formatted and parsed through EUtil.
        /// </summary>
        public string TimeOut
        {
            get
            {
                string ret = EUtil.Format((double)m_nTimeOut_min, "min", 1);
                return ret;
            }
            set
            {
                EUtil.Parse(value, ref m_nTimeOut_min, 1);
            }
        }

        public bool DrawTracks
        {
            get
            {
                return m_bDrawTracks;
            }
            set
            {
                // Asks for confirmation; only choice 0 (Yes) applies the value to every tracked
                // object and stores it.
                var test = EMessageBox.ShowWarning("Do you want to toggle drawing of all tracks to " + value,
                    "Change track drawing", "Yes|No");
                if (test == 0)
                {
                    foreach (var child in m_Children)
                    {
                        if (child is NaviPacObject npo)
                        {
                            npo.SetDrawTracks(value);
                        }
                    }
                    m_bDrawTracks = value;
                }
            }
        }

        /// <summary>
        /// Track length in minutes as text; the grid's Track Length row refers to this member by
        /// name.
        /// </summary>
        public string VK6HN588
        {
            get
            {
                string ret = EUtil.Format((double)m_nTrackLength_min, "min", 1);
                return ret;
            }
            set
            {
                EUtil.Parse(value, ref m_nTrackLength_min, 1);
            }
        }
        public bool DrawAge
        {
            get
            {
                return m_bDrawAge;
            }
            set
            {
                m_bDrawAge = value;
            }
        }
        public bool DrawPosition
        {
            get
            {
                return m_bDrawPosition;
            }
            set
            {
                m_bDrawPosition = value;
            }
        }
        public bool DrawDepth
        {
            get
            {
                return m_bDrawDepth;
            }
            set
            {
                m_bDrawDepth = value;
            }
        }
        public bool DrawLabel
        {
            get
            {
                return m_bDrawLabel;
            }
            set
            {
                m_bDrawLabel = value;
            }
        }

        /// <summary>
        /// Builds the property grid. Each row names a member of this class by string (DrawAge,
        /// m_dOffsetz, VK6HN588, …). The Track row appears only when m_bShowDrawTrackProperty is
        /// set, the Connection rows only when there is a remote endpoint, and Emergency Stop only
        /// when the workspace setting REQUIRES_EMERGENCY_STOP is true.
        /// </summary>
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("In-place Information");
            dgc.addBool("Age", "DrawAge", "Time elapsed since last message from each object.");
            dgc.addBool("Depth", "DrawDepth", "Draw depth of each object at its position.");
            dgc.addBool("Label", "DrawLabel", "Draw label of each object.");
            dgc.addBool("Position", "DrawPosition", "Draw position of each object at its position.");
            if (m_bShowDrawTrackProperty)
            {
                dgc.addBool("Track", "DrawTracks", "Draw track of each object as a polyline. The length of the track line (in time) is defined below.");
            }

            dgc.addCategory("Z Transformation");
            dgc.addDoubleWithZUnit("Offset", "m_dOffsetz", 1,
                "Offset in z direction to apply to all objects below this node.");
            dgc.addDouble("Scale", "m_dScalez", "", 1, "Scale to apply to z coordinates.");

            dgc.addCategory("Time");
            dgc.addInt("Connection warning", "m_nConnectionWarning_sec", "sec", 1,
                "If objects haven't been updated from it's online source since this many seconds, the object will start flashing, indication a connection warning.");
            dgc.addInt("Time Out", "TimeOut", "sec", 1,
                "After this amount of time, the object will timeout and disappear from the scene.");
            dgc.addInt("Track Length", "VK6HN588", "min", 1, "Length of the track drawn after the object.");

            dgc.addCategory("Misc");
            dgc.add("Send Camera Position", "m_bSendMyPosition").setDescription("Send NaviModel camera position to remote connections");

            if (connection != null)
            {
                IPEndPoint ep = connection.GetRemoteEndPoint();
                if (ep != null)
                {
                    dgc.addCategory("Connection");
                    dgc.add("IP", ep.Address).setReadOnly(true).setDescription("Remote IP");
                    dgc.add("Port", ep.Port).setReadOnly(true).setDescription("Remote Port");
                }
            }

            bool requiresEmergencyStop = _globalSingletonWrapper.GetWorkspaceSetting("REQUIRES_EMERGENCY_STOP", false);
            if (!requiresEmergencyStop) { return; }
            dgc.addCategory("Emergency Stop");
            dgc.addInt("Auto Emergency Stop Timeout", nameof(AutoEmergencyStopTimeout), "s", 1, "");
        }

        /// <summary>
        /// Lets the owner hide the Track row in the grid.
        /// </summary>
        public void SetShowDrawTrackProperty(bool bShowDrawTrackProperty) {
            m_bShowDrawTrackProperty = bShowDrawTrackProperty;
        }

        /// <summary>
        /// Notifies each child that its parent is removing it and clears that child's subtree
        /// before emptying the list.
        /// </summary>
        public override void ClearChildren()
        {
            if (m_Children != null)
            {
                for (int i = 0; i < m_Children.Count; i++)
                {
                    ENMSelectable sel = (ENMSelectable)m_Children[i];
                    sel.OnRemoved(RemoveEvents.CALL_FROM_PARENT);
                    if (sel != null)
                    { 
                        sel.ClearChildren();
                    }
                }

                m_Children.Clear();
            }
        }

        /// <summary>
        /// The order of these entries must match OnContextMenuCommand; "Create Online..." exists
        /// only while point-cloud instruments are children.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Clear tracks");
            items.Add("Control Window");
            items.Add("Input monitor");
            items.Add("Alarm window");

            var temp = GetPointCloudInstruments();
            if (temp?.Count > 0)
                items.Add("Create Online...");
        }


        /// <summary>
        /// The base consumes its own items and returns the index relative to this class's first
        /// item. Each test post-decrements, so 0 is Clear tracks, 1 Control Window, 2 Input
        /// monitor, 3 Alarm window and 4 Create Online... when shown; for example a remaining index
        /// of 2 opens the input monitor. What is left is returned for any further handling.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                onClearTracks();
            }
            if (nIndex-- == 0)
            {
                onControlWindow();
            }
            if (nIndex-- == 0)
            {
                onInstrumentMonitor();
            }
            if (nIndex-- == 0)
            {
                onAlarmWindow();
            }

            var instruments = GetPointCloudInstruments();
            if (instruments?.Count > 0)
            {
                if (nIndex-- == 0)
                {
                    BuildOptions(instruments);
                }
            }
            return nIndex;
        }

        /// <summary>
        /// Shows the Create Online form. buildOptionsChosen entries 0, 1 and 2 select online
        /// cleaning, point cloud and DTM, and each selected action runs for the checked
        /// instruments.
        /// </summary>
        private void BuildOptions(List<PointCloudInstrument> instruments) {
            BuildOptions buildingOptions = new BuildOptions(instruments);
            var options = new AutoForm(buildingOptions, "Create Online", 300, false, null, null, 600);
            if (options.ShowDialog())
            {
                List<PointCloudInstrument> chosenInstruments = GetChosenInstruments(buildingOptions);
                if (buildingOptions.buildOptionsChosen[0])
                {
                    HandleOnlineCleaning(chosenInstruments, buildingOptions.onlyWhileLogging);
                }

                if (buildingOptions.buildOptionsChosen[1])
                {
                    HandlePointcloudCreation(chosenInstruments, buildingOptions.onlyWhileLogging);
                }

                if (buildingOptions.buildOptionsChosen[2])
                {
                    HandleDTMCreation(chosenInstruments, buildingOptions.onlyWhileLogging);
                }

            }
        }

        /// <summary>
        /// Asks once for filter settings and applies them to every chosen instrument; Cancel
        /// applies nothing.
        /// </summary>
        private void HandleOnlineCleaning(List<PointCloudInstrument> chosenInstruments, bool onlyWhileLogging) {
            if (chosenInstruments == null || chosenInstruments.Count == 0)
            {
                return;
            }

            var fs = new OnlineFilterSetup(null, null, null, null, null);
            if (fs.ShowDialog(_globalSingletonWrapper.GetMainForm()) == DialogResult.Cancel)
            {
                return;
            }

            foreach (var pointCloudInstrument in chosenInstruments)
            {
                pointCloudInstrument._onlineDTMOnlyLogging = onlyWhileLogging;
                pointCloudInstrument.onSetupFilters(fs);
            }
        }

        /// <summary>
        /// Creates one survey shared by all chosen instruments, together with its filter option,
        /// and starts online DTM building on each instrument.
        /// </summary>
        private void HandleDTMCreation(List<PointCloudInstrument> chosenInstruments, bool onlyWhileLogging) {
            if (chosenInstruments == null || chosenInstruments.Count == 0)
            {
                return;
            }

            DBSurvey newSurvey = CreateDBSurvey(out FilterOption filterOption);
            foreach (var pointCloudInstrument in chosenInstruments)
            {
                pointCloudInstrument._onlineDTMOnlyLogging = onlyWhileLogging;
                pointCloudInstrument.BuildOnlineDTM(newSurvey, filterOption);
            }
        }

        /// <summary>
        /// One pipeline serves all instruments: each is added as a provider and stored as a source,
        /// and the index returned for it goes to its BuildOnlinePointcloud.
        /// </summary>
        private void HandlePointcloudCreation(List<PointCloudInstrument> chosenInstruments, bool onlyWhileLogging)
        {
            if (chosenInstruments == null || chosenInstruments.Count == 0)
            {
                return;
            }

            // A single instrument names the cloud after its label; several use the current time.
            string name = chosenInstruments.Count == 1 ? chosenInstruments[0].Label : DateTime.Now.ToStringXX();
            OnlinePointcloudLoader loader = new OnlinePointcloudLoader(GetAttributesInfo(), name);
            DatabasePipeline dbPipeline = loader.pcDatabase;
            if (dbPipeline == null) return;

            foreach (var pointCloudInstrument in chosenInstruments)
            {
                dbPipeline.AddProviderSource(pointCloudInstrument);

                dbPipeline.StoreSource(pointCloudInstrument.Label, out int eIndex);
                pointCloudInstrument.onlinePCOnlyWhenLogging = onlyWhileLogging;
                pointCloudInstrument.BuildOnlinePointcloud(loader, eIndex);
            }
        }

        /// <summary>
        /// The filter option is created here and handed back so the instruments use the same one as
        /// the survey.
        /// </summary>
        private DBSurvey CreateDBSurvey(out FilterOption filterOption)
        {
            List<OptionAction> dbOptionActions = new List<OptionAction>();
            filterOption = new FilterOption();
            dbOptionActions.Add(filterOption);

            DBSurvey newSurvey = DBSurveyFactory.AddNewSurvey(null, null, dbOptionActions);

            return newSurvey;
        }

        /// <summary>
        /// Collects the checked items; each item's Data is cast to PointCloudInstrument.
        /// </summary>
        private List<PointCloudInstrument> GetChosenInstruments(BuildOptions buildingOptions) {
            List<PointCloudInstrument> chosenInstruments = new List<PointCloudInstrument>();
            foreach (var checkItem in buildingOptions.checkItems)
            {
                if (checkItem.Checked)
                {
                    PointCloudInstrument pc = checkItem.Data as PointCloudInstrument;
                    chosenInstruments.Add(pc);
                }
            }

            return chosenInstruments;
        }

        /// <summary>
        /// Names and categories under which handleSequence publishes alarm and state text; the
        /// dashboard filters match the same pairs.
        /// </summary>
        private static string K_ALARM_NAME { get { return "Alarm"; } }
        private static string K_ALARM_CAT { get { return "Alarm message"; } }

        private static string K_INPUT_MONITOR_NAME { get { return "State"; } }
        private static string K_INPUT_MONITOR_CAT { get { return "Input monitor"; } }

        /// <summary>
        /// Opens a dashboard with every instrument alarm value, styled as status bulbs.
        /// </summary>
        private void onAlarmWindow() {
            var types = _globalSingletonWrapper.GetDataModel().LiveDataHandler.getTypes(isAlarmItem).ToList();

            if (types == null)
            {
                return;
            }

            NMDashboardView dv = new NMDashboardView();
            dv.addItems(types);
            dv.EModel.Name = "Alarms";

            var widgets = dv.getSelectables<TextTypeWidget>();
            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].setBulpStyle();
            }

            _globalSingletonWrapper.GetDataModel().GetViews().AddChild(dv);
        }

        /// <summary>
        /// Same as onAlarmWindow, for the instrument state values.
        /// </summary>
        private void onInstrumentMonitor() {
            var types = _globalSingletonWrapper.GetDataModel().LiveDataHandler.getTypes(isInputMonitorItem).ToList();

            if (types == null)
            {
                return;
            }

            NMDashboardView dv = new NMDashboardView();
            dv.addItems(types);
            dv.EModel.Name = "Input Monitor";

            var widgets = dv.getSelectables<TextTypeWidget>();
            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].setInstrumentStateStyle();
            }

            _globalSingletonWrapper.GetDataModel().GetViews().AddChild(dv);
        }

        /// <summary>
        /// Matches only values published by instrument nodes under the alarm name and category.
        /// </summary>
        private static bool isAlarmItem(ILiveDataProvider provider, string name, string category)
        {
            if (!(provider is InstrumentNode inNode)) { return false; }
            if (name != K_ALARM_NAME) { return false; }
            if (category != K_ALARM_CAT) { return false; }
            return true;
        }

        private static bool isInputMonitorItem(ILiveDataProvider provider, string name, string category)
        {
            if (!(provider is InstrumentNode inNode)) { return false; }
            if (name != K_INPUT_MONITOR_NAME) { return false; }
            if (category != K_INPUT_MONITOR_CAT) { return false; }
            return true;
        }

        /// <summary>
        /// Any running logger is stopped before a new one replaces it.
        /// </summary>
        public void onStartLogging()
        {
            logger?.stop();
            logger = new BinaryMessageLogger();
        }

        public void onStopLogging()
        {
            logger?.stop();
            logger = null;
        }

        /// <summary>
        /// Opens a replayer for logged messages; the parameters are not used.
        /// </summary>
        public static void s_onPlayback(ENMSelectable.logWindowParams parameters)
        {
            MessageLogReplayer mlr = new MessageLogReplayer();
            mlr.open();
        }

        /// <summary>
        /// Direct children only.
        /// </summary>
        public List<PointCloudInstrument> GetPointCloudInstruments() {
            List<PointCloudInstrument> retVal = new List<PointCloudInstrument>();
            foreach (var child in m_Children)
            {
                var ss = child as PointCloudInstrument;
                if (ss != null) { retVal.Add(ss); }
            }
            return retVal;
        }

        public void onClearTracks()
        {
            List<ENMSelectable> sels = wGetChildsOfType(typeof(NaviPacObject));
            foreach (ENMSelectable sel in sels)
            {
                NaviPacObject npo = sel as NaviPacObject;
                npo?.OnClearTrack();
            }
        }

        /// <summary>
        /// Direct children only; the first line with a matching id wins.
        /// </summary>
        protected OnlinePLine wGetPLineObject(string id)
        {
            foreach (var child in m_Children)
            {
                if (child is OnlinePLine pline && pline.id == id)
                {
                    return pline;
                }
            }
            return null;
        }

        /// <summary>
        /// Direct children only; the first container with a matching ID wins.
        /// </summary>
        protected OnlinePLineContainer wGetPLineContainerObject(string id)
        {
            OnlinePLineContainer ret = null;
            foreach (var child in m_Children)
            {
                if (child is OnlinePLineContainer container)
                {
                    if (container.ID == id)
                    {
                        ret = container;
                        return ret;
                    }
                }                
            }
            return ret;
        }

        /// <summary>
        /// Tracked objects are matched by m_sObj, not by their display name.
        /// </summary>
        protected NaviPacObject getNaviPacObject(string sName)
        {
            foreach (var child in m_Children)
            {
                NaviPacObject npo = child as NaviPacObject;
                if (npo != null)
                {
                    if (npo.m_sObj == sName)
                    {
                        return npo;
                    }
                }
            }

            return null;
        }

        protected internal bool wOnMessageEnvironment(Dictionary<string, string> keyVal)
        {
            return false;
        }

        /// <summary>
        /// Turns an event message into a PointEvent in the chosen event collection. ENAME, E, N, Z,
        /// G, T, DOL, DAL, KP, ETYPE, STD, EOBJ and EID must all be present, because the indexer
        /// throws on a missing key; numeric values that fail to parse become 0. Returns true once
        /// it gets past parsing.
        /// </summary>
        protected internal bool wOnMessageEvent(Dictionary<string, string> keyVal)
        {
            Dictionary<string, string> attributes = keyVal;
            CultureInfo culture = CultureInfo.InvariantCulture;
            PointEvent pointEvent = new PointEvent(attributes["ENAME"]);

            string eventTypePath = string.Empty;
            // ENAME "Group.Name" with two different parts files the event under "Group/":
            // "Pipe.Crossing" gives the type path "Pipe/Crossing". A single part, or two equal
            // parts, gives no group.
            var splits = attributes["ENAME"].Split('.');
            if(splits.Length == 2 && splits.First() != splits.Last())
                eventTypePath = splits.First() + @"/";

            string easting = attributes["E"];
            string northing = attributes["N"];
            string z = attributes["Z"];
            string rotation = attributes["G"];
            string time = attributes["T"];
            string distoRunline = attributes["DOL"];
            string distAlongRunline = attributes["DAL"];
            string kp = attributes["KP"];
            string eType = attributes["ETYPE"];
            string std = attributes["STD"];
            string eObject = attributes["EOBJ"];
            string eId = attributes["EID"];

            double e = 0.0;
            double n = 0.0;
            double zdepth = 0.0;
            double angle = 0.0;
            double nEasting = 0.0;
            double nNorthing = 0.0;
            double kp_double = 0.0;
            double std_double = 0.0;

            double.TryParse(easting, System.Globalization.NumberStyles.Float, culture, out e);
            double.TryParse(northing, System.Globalization.NumberStyles.Float, culture, out n);
            double.TryParse(z, System.Globalization.NumberStyles.Float, culture, out zdepth);
            double.TryParse(rotation, System.Globalization.NumberStyles.Float, culture, out angle);

            double.TryParse(distoRunline, System.Globalization.NumberStyles.Float, culture, out nEasting);
            double.TryParse(distAlongRunline, System.Globalization.NumberStyles.Float, culture,
                out nNorthing);
            double.TryParse(kp, System.Globalization.NumberStyles.Float, culture, out kp_double);
            double.TryParse(std, System.Globalization.NumberStyles.Float, culture, out std_double);


            DateTime creationTime = DateTime.MinValue;
            // T has the form Y.M.D_h:m:s.ms; the date part is split on '.', the time part on ':'
            // and '.'. T must contain '_', because the time part is taken outside the try block.
            string[] sDate_Time = time.Split('_');
            string[] sDate = sDate_Time[0].Split('.');
            string[] sTime = sDate_Time[1].Split(':', '.');
            try
            {
                // Built up from DateTime.MinValue, subtracting one from year, month and day
                // because MinValue already stands at year 1, month 1, day 1. Any parse error or
                // missing part falls back to the local current time.
                creationTime = creationTime.AddYears(Convert.ToInt32(sDate[0]) - 1);
                creationTime = creationTime.AddMonths(Convert.ToInt32(sDate[1]) - 1);
                creationTime = creationTime.AddDays(Convert.ToInt32(sDate[2]) - 1);

                creationTime = creationTime.AddHours(Convert.ToInt32(sTime[0]));
                creationTime = creationTime.AddMinutes(Convert.ToInt32(sTime[1]));
                creationTime = creationTime.AddSeconds(Convert.ToInt32(sTime[2]));
                creationTime = creationTime.AddMilliseconds(Convert.ToInt32(sTime[3]));
            }
            catch
            {
                creationTime = DateTime.Now;
            }

            pointEvent.Location_m = new EVector3D(e, n, zdepth);
            pointEvent.AddStaticValue("Rotation", angle.ToString("F2", CultureInfo.InvariantCulture));
            pointEvent.AddStaticValue("Std", std_double.ToString("F2", CultureInfo.InvariantCulture));

            pointEvent.AddDynamicValue(DynamicEventData.DynamicEventTypes.DistanceToRunline);
            pointEvent.AddDynamicValue(DynamicEventData.DynamicEventTypes.DistanceAlongRunline);
            pointEvent.AddDynamicValue(DynamicEventData.DynamicEventTypes.KP); 

            pointEvent.AddStaticValue("Type", eType);
            pointEvent.AddStaticValue("Object", eObject);
            pointEvent.AddStaticValue("Uniq Event ID", eId);
            pointEvent.AddDynamicValue(DynamicEventData.DynamicEventTypes.Date);
            pointEvent.AddDynamicValue(DynamicEventData.DynamicEventTypes.DateUTC);
            // The creation time is taken as local time and also shown converted to UTC.
            pointEvent.AddStaticValue("Creation Time (Local)",
                creationTime.ToString("yyyy'/'MM'/'dd HH':'mm':'ss.fff", CultureInfo.InvariantCulture));
            pointEvent.AddStaticValue("Creation Time (UTC)",
                creationTime.ToUniversalTime().ToString("yyyy'/'MM'/'dd HH':'mm':'ss.fff", CultureInfo.InvariantCulture));

            // The first event asks the user which collection to use, offering the existing ones
            // plus a new one. A negative answer leaves it unset, so this event is not stored and
            // the question is asked again with the next event.
            if (m_CollectionForEventing == null)
            {
                var candidates = _globalSingletonWrapper.GetDataModel().getSelectables<EventCollection>();
                List<string> names = candidates.Select(x => x.GetName()).ToList();
                string newName = "New Event Collection";
                names.Add(newName);
                int returnVal = EUtil.GetUserValue<string>("What event collection should be used for Eventing events?", "Choose Event Collection", names);
                if (returnVal >= 0)
                {
                    if (!names[returnVal].Equals(newName))
                    {
                        m_CollectionForEventing = candidates[returnVal];
                    }
                    else
                    {
                        m_CollectionForEventing = new EventCollection(newName);
                        _globalSingletonWrapper.GetDataModel().GetEventManager(true).AddChild(m_CollectionForEventing);
                    }
                }
            }
            
            if (m_CollectionForEventing != null)
            {
                // The event type path is the group prefix plus the last ENAME part, and the event
                // takes the type's name.
                var eventType = m_CollectionForEventing.CreateEventTypePath(string.Format("{0}{1}", eventTypePath, pointEvent.EModel.Name.Split('.').Last()));
                pointEvent.EModel.Name = eventType.EModel.Name;
                eventType.AddEvent(pointEvent, true);
            }

            return true;
        }

        /// <summary>
        /// Like wOnMessagePLine, for a streamer: it also ensures POINTS tracked objects named id+0,
        /// id+1, … exist, inside the container when CONTAINERID is given, else as direct children.
        /// For example ID "S" with POINTS 3 ensures S0, S1 and S2. New containers hide their line
        /// captions. Returns false on every path.
        /// </summary>
        protected internal bool wOnMessageStreamerContainer(Dictionary<string, string> keyVal)
        {
            bool bOK = true;
            string id = null;
            string n = null;
            string dia = null;
            string name = null;
            string col = null;

            string sLabel = null;
            string containerId = null;
            string containerLabel = null;
            string clear = null;

            keyVal.TryGetValue("ID", out id);
            keyVal.TryGetValue("POINTS", out n);
            keyVal.TryGetValue("DIAMETER", out dia);
            keyVal.TryGetValue("NAME", out name);
            keyVal.TryGetValue("COLOR", out col);

            keyVal.TryGetValue("LABEL", out sLabel);
            keyVal.TryGetValue("CONTAINERID", out containerId);
            keyVal.TryGetValue("CONTAINERLABEL", out containerLabel);
            keyVal.TryGetValue("CLEAR", out clear);

            if (id == null)
            {
                return false;
            }

            if (n == null)
            {
                return false;
            }

            bOK = true;

            int num = 0;
            bOK &= int.TryParse(n, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out num);
            if (!bOK)
            {
                return false;
            }

            double diameter = 0.0;
            Color color = Color.Red;
            if (dia != null)
            {
                double.TryParse(dia, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out diameter);
            }

            if (col != null)
            {
                string[] tmp = col.Split(';');
                if (tmp.Length == 3)
                {
                    int red = 0;
                    bOK &= int.TryParse(tmp[0], out red);

                    int green = 0;
                    bOK &= int.TryParse(tmp[1], out green);

                    int blue = 0;
                    bOK &= int.TryParse(tmp[2], out blue);

                    if (bOK) { color = Color.FromArgb(red, green, blue); }
                }
            }

            OnlinePLine pline = null;
            OnlinePLineContainer plinecontainer = null;
            NaviPacObject npo = null;
            bool bClear = false;
            if (clear != null)
            {
                bool.TryParse(clear, out bClear);
                if (bClear == true)
                {
                    if (containerId != null)
                    {
                        plinecontainer = wGetPLineContainerObject(containerId);
                        if (plinecontainer != null)
                        {
                            wRemoveChild(plinecontainer);
                            wRefresh(this);
                            return false;
                        }
                    }

                    if (id != null)
                    {
                        pline = wGetPLineObject(id);
                        if (pline != null)
                        {
                            wRemoveChild(pline);
                            wRefresh(this);
                            return false;
                        }
                    }
                    return false;
                }
            }

            if (containerId != null)
            {
                plinecontainer = wGetPLineContainerObject(containerId);
                if (plinecontainer == null)
                {
                    plinecontainer = new OnlinePLineContainer(containerId, containerLabel);
                    plinecontainer.SetDrawLineCaption(false);
                    wAddChild(plinecontainer);
                    wRefresh(this);
                }
                else
                {
                    if (containerLabel.CompareTo(plinecontainer.LABEL) != 0)
                    { //containerLabel has been changed on remote PC
                        plinecontainer.LABEL = containerLabel;
                    }
                }

                pline = plinecontainer.GetPolyLine(id);
                if (pline == null)
                {
                    pline = new OnlinePLine();
                    pline.id = id;

                    plinecontainer.AddPolyLine(pline);
                }

                // Object names append the index to the ID without a separator.
                int count = Convert.ToInt32(n);

                for (int i = 0; i < count; i++)
                {
                    npo = plinecontainer.GetNaviPacObject(id + i.ToString());
                    if (npo == null)
                    {
                        npo = new NaviPacObject(id + i);
                        plinecontainer.AddNaviPacObject(npo);
                    }
                }
            }
            else
            {
                pline = wGetPLineObject(id);
                if (pline == null)
                {
                    pline = new OnlinePLine();
                    pline.id = id;

                    wAddChild(pline);
                    wRefresh(this);
                }

                for (int i = 0; i < Convert.ToInt32(n); i++)
                {
                    npo = getNaviPacObject(id + i);
                    if (npo == null)
                    {
                        npo = new NaviPacObject(id + i);
                        wAddChild(npo);
                        wRefresh(this);
                    }
                }
            }

            pline.setNumPoints(num);
            pline.setDiameter(diameter);
            pline.setName(name);
            pline.setColor(color);

            pline.setLabel(sLabel);

            return false;
        }

        /// <summary>
        /// Positions one streamer bird. It updates vertex INDEX of line LINEID like
        /// wOnMessageVertex and, when a container is named, also moves the tracked object
        /// LINEID+INDEX there, renames it to LABEL, turns its track off and publishes G as gyro
        /// live data. A missing or unparsable G becomes the 1e300 marker and is not published.
        /// Returns false on every path.
        /// </summary>
        protected internal bool wOnMessageStreamerBird(Dictionary<string, string> keyVal)
        {
            bool bOK = true;
            string id = null;
            string n = null;
            string east = null;
            string north = null;
            string z = null;
            string gyro = null;
            string label = null;
            string metadata = null;
            string containerId = null;
            string clear = null;

            keyVal.TryGetValue("LINEID", out id);
            keyVal.TryGetValue("INDEX", out n);
            keyVal.TryGetValue("E", out east);
            keyVal.TryGetValue("N", out north);
            keyVal.TryGetValue("Z", out z);
            keyVal.TryGetValue("G", out gyro);

            keyVal.TryGetValue("LABEL", out label);
            keyVal.TryGetValue("META", out metadata);
            keyVal.TryGetValue("CONTAINERID", out containerId);
            keyVal.TryGetValue("CLEAR", out clear);

            if (id == null)
            {
                return false;
            }

            if (n == null)
            {
                return false;
            }

            if (east == null)
            {
                return false;
            }

            if (north == null)
            {
                return false;
            }

            if (z == null)
            {
                return false;
            }

            int index = 0;
            EVector3D vertex = new EVector3D();
            bOK &= int.TryParse(n, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out index);
            bOK &= double.TryParse(east, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vertex.x);
            bOK &= double.TryParse(north, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vertex.y);
            bOK &= double.TryParse(z, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out vertex.z);
            double dGyro;
            if(!double.TryParse(gyro, NumberStyles.Float, ci, out dGyro))
            {
                dGyro = 1e300;
            }
            if (!bOK)
            {
                return false;
            }

            OnlinePLine pline = null;
            OnlinePLineContainer plinecontainer = null;
            NaviPacObject npo = null;
            if (containerId != null)
            {
                plinecontainer = wGetPLineContainerObject(containerId);
                if (plinecontainer != null)
                {
                    pline = plinecontainer.GetPolyLine(id);
                }
            }
            else
            {
                pline = wGetPLineObject(id);
            }

            if (pline != null)
            {
                pline.setVertex(vertex, index);
                if (label != null && label.CompareTo(string.Empty) != 0)
                {
                    pline.setVertexLabel(index, label);
                }
                if (metadata != null && metadata.CompareTo(string.Empty) != 0)
                {
                    pline.setVertexMetaData(index, metadata);
                }
            }

            if (containerId != null)
            {
                plinecontainer = wGetPLineContainerObject(containerId);
                if (plinecontainer != null)
                {
                    // LINEID "S" with INDEX 2 looks up object "S2", the name
                    // wOnMessageStreamerContainer creates.
                    npo = plinecontainer.GetNaviPacObject(id + Convert.ToInt32(n).ToString());
                }
            }

            if (npo != null)
            {
                npo.DrawTracks = false;
                if (dGyro != 1e300)
                {
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? npo, dGyro, "Gyro", "Position");
                }
                npo.EModel.Name = label;
                npo.SetOnlinePositionEND_m(vertex.x, vertex.y, vertex.z);
            }

            return false;
        }

        /// <summary>
        /// Applies a name reply. OBJ and NAME are required (the indexer throws otherwise), and the
        /// placeholder "&lt;UNKNOWN&gt;" is ignored. A changed name re-sorts the children and
        /// refreshes.
        /// </summary>
        protected internal bool wOnMessageObjectName(Dictionary<string, string> keyVal)
        {
            var attributes = keyVal;
            string id = attributes["OBJ"];
            string label = attributes["NAME"];
            if (label != "<UNKNOWN>")
            {
                NaviPacObject npo = getNaviPacObject(id);
                if (npo != null && label != npo.EModel.Name)
                {
                    npo.EModel.Name = label;
                    Refresh(npo);
                    m_Children.Sort();
                    Refresh(this);
                }
            }
            return true;
        }

        /// <summary>
        /// Requests a fresh name for every tracked object with a non-empty id; the replies come
        /// back through wOnMessageObjectName. Each request is also recorded in the online monitor,
        /// and connection must be set.
        /// </summary>
        protected internal bool wOnMessageRefreshObjectNames(Dictionary<string, string> keyVal)
        {
            foreach (var child in m_Children)
            {
                NaviPacObject npo = child as NaviPacObject;
                if (npo != null)
                {
                    AlvetroOnline.onlinePacket request = new AlvetroOnline.onlinePacket(AlvetroOnline.packetType.Request_ObjectName);
                    string id = npo.m_sObj;
                    if (!string.IsNullOrEmpty(id))
                    {
                        request.setValue("OBJ", id);
                        string str = request.ToString();
                        connection.Send(str);

                        EOnlineMonitor.m_NetworkData.Add(new EOnlineMonitor.Packages.Pack(str, connection.GetRemoteEndPoint().ToString(), EOnlineMonitor.PackageType.Send));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// LOCATION is required and is opened as if it had been dropped onto the view.
        /// </summary>
        protected internal bool wOnMessageSceneLocation(Dictionary<string, string> keyVal)
        {
            GetDataModel().OnDragDrop(keyVal["LOCATION"], false);
            return true;
        }

        /// <summary>
        /// Updates a known tracked object's name, its C, H, P, D and A strings and its X, Y and Z
        /// sizes from a vessel message; unknown ids are ignored, not created. Returns true when
        /// anything changed, and then the children are re-sorted and refreshed.
        /// </summary>
        protected internal bool wOnMessageVessel(Dictionary<string, string> keyVal)
        {
            bool ret = false;

            Dictionary<string, string> attributes = keyVal;

            string id = null;
            string label = null;
            string sX = null;
            string sY = null;
            string sZ = null;

            string sC = null;
            string sH = null;
            string sP = null;
            string sD = null;
            string sA = null;

            attributes.TryGetValue("O", out id);
            attributes.TryGetValue("N", out label);
            attributes.TryGetValue("X", out sX);
            attributes.TryGetValue("Y", out sY);
            attributes.TryGetValue("Z", out sZ);

            attributes.TryGetValue("C", out sC);
            attributes.TryGetValue("H", out sH);
            attributes.TryGetValue("P", out sP);
            attributes.TryGetValue("D", out sD);
            attributes.TryGetValue("A", out sA);

            if (id != null)
            {
                NaviPacObject npo = getNaviPacObject(id);
                if (npo != null)
                {
                    double dX = 1e300;
                    double dY = 1e300;
                    double dZ = 1e300;

                    double.TryParse(sX, System.Globalization.NumberStyles.Float, ci, out dX);
                    double.TryParse(sY, System.Globalization.NumberStyles.Float, ci, out dY);
                    double.TryParse(sZ, System.Globalization.NumberStyles.Float, ci, out dZ);

                    if (label != null)
                    {
                        if (npo.EModel.Name != label)
                        {
                            npo.EModel.Name = label;
                            ret = true;
                        }
                    }

                    if (sC != null)
                    {
                        if (npo.m_sC != sC)
                        {
                            npo.m_sC = sC;
                            ret = true;
                        }
                    }

                    if (sH != null)
                    {
                        if (npo.m_sH != sH)
                        {
                            npo.m_sH = sH;
                            ret = true;
                        }
                    }

                    if (sP != null)
                    {
                        if (npo.m_sP != sP)
                        {
                            npo.m_sP = sP;
                            ret = true;
                        }
                    }

                    if (sD != null)
                    {
                        if (npo.m_sD != sD)
                        {
                            npo.m_sD = sD;
                            ret = true;
                        }
                    }

                    if (sA != null)
                    {
                        if (npo.m_sA != sA)
                        {
                            npo.m_sA = sA;
                            ret = true;
                        }
                    }

                    if (dX != 1e300)
                    {
                        if (npo.m_dSizeX_m != dX)
                        {
                            npo.m_dSizeX_m = dX;
                            ret = true;
                        }
                    }

                    if (dY != 1e300)
                    {
                        if (npo.m_dSizeY_m != dY)
                        {
                            npo.m_dSizeY_m = dY;
                            ret = true;
                        }
                    }

                    if (dZ != 1e300)
                    {
                        if (npo.m_dSizeZ_m != dZ)
                        {
                            npo.m_dSizeZ_m = dZ;
                            ret = true;
                        }
                    }

                    if (ret == true)
                    {
                        m_Children.Sort();
                        Refresh(this);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Routes ADCP data to the first NMADCP child, creating and initialising one on first use.
        /// </summary>
        internal bool onContinuous_ADCP(Dictionary<string, string> vals)
        {
            NMADCP adcp = null;
            foreach (var child in m_Children)
            {
                if (child is NMADCP a)
                {
                    adcp = a;
                    break;
                }
            }

            if (adcp == null)
            {
                adcp = new NMADCP();
                adcp.init();
                // Added through AddChildNoLog and refreshed before the first data is passed on.
                AddChildNoLog(adcp);
                Refresh();
            }

            return adcp.onContinuous_ADCP(vals);
        }

        internal bool onContinuous_EXCAV(Dictionary<string, string> vals)
        {
            return false;
        }

        protected internal bool onPoly_Polygon(Dictionary<string, string> keyVal)
        {
            return false;
        }

        /// <summary>
        /// Publishes VALUE under NAME in category External data: as a number when it parses with
        /// the invariant culture, otherwise as text. NAME and VALUE are both required.
        /// </summary>
        protected internal bool wOnContinuousNamedVal(Dictionary<string, string> keyVal)
        {
            var attributes = keyVal;
            if (!attributes.TryGetValue("NAME", out var name))
            {
                return false;
            }

            if (!attributes.TryGetValue("VALUE", out var val))
            {
                return false;
            }
            double dVal;
            if (double.TryParse(val, System.Globalization.NumberStyles.Float, ci, out dVal))
            {
                _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? this, dVal, name, "External data");
            }
            else
            {
                _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? this, val, name, "External data");
            }

            return true;
        }

        /// <summary>
        /// Main tracked-object update. O is required; each of E, N, Z, G, R, P, S and T that is
        /// missing or unparsable becomes the 1e300 marker and is skipped. An unknown O first sends
        /// a name request and creates the object. A position needs both E and N, and a missing Z
        /// counts as 0. Returns true whenever O is present.
        /// </summary>
        protected internal bool wOnMessagePos(Dictionary<string, string> keyVal)
        {
            bool ret = false;

            Dictionary<string, string> attributes = keyVal;

            string id = null;
            if (!attributes.TryGetValue("O", out id))
            {
                return false;
            }

            string sE = null;
            string sN = null;
            string sZ = null;
            string sG = null;
            string sR = null;
            string sP = null;
            string sS = null;
            string sT = null;

            attributes.TryGetValue("E", out sE);
            attributes.TryGetValue("N", out sN);
            attributes.TryGetValue("Z", out sZ);
            attributes.TryGetValue("G", out sG);
            attributes.TryGetValue("R", out sR);
            attributes.TryGetValue("P", out sP);
            attributes.TryGetValue("S", out sS);
            attributes.TryGetValue("T", out sT);

            double dE;
            if (!double.TryParse(sE, System.Globalization.NumberStyles.Float, ci, out dE))
            {
                dE = 1e300;
            }

            double dN;
            if (!double.TryParse(sN, System.Globalization.NumberStyles.Float, ci, out dN))
            {
                dN = 1e300;
            }

            double dZ;
            if (!double.TryParse(sZ, System.Globalization.NumberStyles.Float, ci, out dZ))
            {
                dZ = 1e300;
            }

            double dG;
            if (!double.TryParse(sG, System.Globalization.NumberStyles.Float, ci, out dG))
            {
                dG = 1e300;
            }

            double dR;
            if (!double.TryParse(sR, System.Globalization.NumberStyles.Float, ci, out dR))
            {
                dR = 1e300;
            }

            double dP;
            if (!double.TryParse(sP, System.Globalization.NumberStyles.Float, ci, out dP))
            {
                dP = 1e300;
            }

            double dS;
            if (!double.TryParse(sS, System.Globalization.NumberStyles.Float, ci, out dS))
            {
                dS = 1e300;
            }

            double dT;
            if (!double.TryParse(sT, System.Globalization.NumberStyles.Float, ci, out dT))
            {
                dT = 1e300;
            }

            NaviPacObject npo = getNaviPacObject(id);
            if (npo == null)
            {
                // The name request goes out as the object is created, so a later
                // wOnMessageObjectName can rename it; connection must be set.
                AlvetroOnline.onlinePacket request = new AlvetroOnline.onlinePacket(AlvetroOnline.packetType.Request_ObjectName);
                request.setValue("OBJ", id);
                string str = request.ToString();
                connection.Send(str);

                EOnlineMonitor.m_NetworkData.Add(new EOnlineMonitor.Packages.Pack(str, connection.GetRemoteEndPoint().ToString(), EOnlineMonitor.PackageType.Send));

                npo = new NaviPacObject(id);
                // Added through the main form; the position and values below are applied to the
                // same instance.
                wAddChild(npo);

                ret = true;
            }

            if (npo != null)
            {
                if (dE != 1e300 && dN != 1e300)
                {
                    if (dZ == 1e300)
                    {
                        dZ = 0.0;
                    }

                    // Z transform: Z 12 with offset 2 and scale 0.5 is stored as (12 − 2) × 0.5 =
                    // 5. A missing Z becomes −offset × scale.
                    dZ = (dZ - m_dOffsetz) * m_dScalez;
                    npo.SetOnlinePositionEND_m(dE, dN, dZ);
                }

                if (dG != 1e300)
                {
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? npo, dG, "Gyro", "Position");
                }

                if (dR != 1e300)
                {
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? npo, dR, "Roll", "Position");
                }

                if (dP != 1e300)
                {
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? npo, dP, "Pitch", "Position");
                }

                if (dS != 1e300)
                {
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? npo, dS, "Speed", "Position");
                }

                // Every other key whose value parses as a number becomes a dynamic value on the
                // object, for example DEPTH2=3.5.
                var unused = GetUnusedKeys(keyVal);
                foreach (var key in unused)
                {
                    if (double.TryParse(key.Value, NumberStyles.Float, ci, out var val))
                    {
                        npo.AddOrUpdateDynamicDoubleValue(key.Key, val);
                    }
                }

                // Re-sort and refresh only when an object was created.
                if (ret == true)
                {
                    m_Children.Sort();
                    Refresh(this);
                }
            }

            return true;
        }

        /// <summary>
        /// Filled in the main constructor.
        /// </summary>
        private readonly List<string> vKnownKeyVal;

        /// <summary>
        /// Incoming keys are upper-cased before the lookup, so "e" counts as known while a
        /// lower-case entry in the list would never match.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> GetUnusedKeys(Dictionary<string, string> keyVal) {
            return keyVal.Where(x => !vKnownKeyVal.Contains(x.Key.ToUpper()));
        }

        public override string GetLabel()
        {
            return EModel.Name;
        }

        /// <summary>
        /// With a data-exchange client the bulb reflects instrument status, or Reconnecting while a
        /// loop reconnects; without one it reflects IsConnected.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (_dataExchangeClient != null)
            {
                // Computed on every tree refresh, so status changes and their event are detected
                // here.
                var status = GetNaviScanStatus();
                if (IsReconnectingDataExchange)
                {
                    tni.status_bulps.Add(StatusBulbs.Type.WARNING, "Reconnecting");
                }
                else if (status == StatusBulbs.Type.ACTIVE)
                {
                    tni.status_bulps.Add(StatusBulbs.Type.ACTIVE, "Connected");
                }
                else if (status == StatusBulbs.Type.INACTIVE)
                {
                    tni.status_bulps.Add(StatusBulbs.Type.INACTIVE, "Disconnected");
                }
                else if (status == StatusBulbs.Type.ERROR)
                {
                    tni.status_bulps.Add(StatusBulbs.Type.ERROR, "Some instruments not receiving data");
                }
            }
            else
            {
                if (IsConnected)
                {
                    tni.status_bulps.Add(StatusBulbs.Type.ACTIVE, "Connected");
                }
                else
                {
                    tni.status_bulps.Add(StatusBulbs.Type.INACTIVE, "Disconnected");
                }
            }
        }

        /// <summary>
        /// Status returned by the previous GetNaviScanStatus call; starts as inactive.
        /// </summary>
        StatusBulbs.Type previousStatus = StatusBulbs.Type.INACTIVE;

        /// <summary>
        /// Raised whenever the status enters or leaves ACTIVE.
        /// </summary>
        public event Action SuccessToNonSuccessToSuccessEvent;

        /// <summary>
        /// Summarises the instrument children: all online is ACTIVE, all offline INACTIVE, a mix
        /// ERROR, none at all INACTIVE; for example 3 online and 1 offline gives ERROR. It also
        /// compares the result with the previous one and raises SuccessToNonSuccessToSuccessEvent
        /// on any change into or out of ACTIVE.
        /// </summary>
        public StatusBulbs.Type GetNaviScanStatus()
        {
            int cOnline = 0;
            int cOffline = 0;

            foreach (InstrumentNode child in m_Children.OfType<InstrumentNode>())
            {
                if (child.IsOnline())
                {
                    cOnline++;
                }
                else
                {
                    cOffline++;
                }
            }

            StatusBulbs.Type ret;
            if (cOnline > 0 && cOffline == 0)
            {
                ret = StatusBulbs.Type.ACTIVE;
            }
            else if (cOffline > 0 && cOnline == 0)
            {
                ret = StatusBulbs.Type.INACTIVE;
            }
            else if (cOnline > 0 && cOffline > 0)
            {
                ret = StatusBulbs.Type.ERROR;
            }
            else
            {
                ret = StatusBulbs.Type.INACTIVE;
            }


            if (previousStatus == StatusBulbs.Type.ACTIVE && ret != StatusBulbs.Type.ACTIVE)
            {
                SuccessToNonSuccessToSuccessEvent?.Invoke();
            }

            else if (previousStatus != StatusBulbs.Type.ACTIVE && ret == StatusBulbs.Type.ACTIVE)
            {
                SuccessToNonSuccessToSuccessEvent?.Invoke();
            }

            previousStatus = ret;

            return ret;
        }

        public override int GetImage()
        {
            return 0;
        }

        /// <summary>
        /// Shows the handler's packet rate as a debug line before the base drawing.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            if (_tcpConnectionHandler != null)
            {
                Glp.AddDebugMessage("Packages per second = " + _tcpConnectionHandler.GetPacketsPerSecond().ToString("F1"));
            }

            base.DrawGL(Glp);
        }

        /// <summary>
        /// Subscribes once per topic; publishers whose topic already has a subscriber child are
        /// skipped. Needs the DDS handler to exist.
        /// </summary>
        public void SubscribeToPublishers(IEnumerable<EDataWriterInfo> publishers) {
            foreach (var publisher in publishers)
            {
                if (ChildSubscriberExists(publisher.TopicName))
                {
                    continue;
                }
                var subscriber = _ddsConnectionHandler.SubscribeToPublisher(publisher);
                AddSubscribersAsChild(subscriber);
            }
        }

        /// <summary>
        /// Subscribers that are not ENMSelectable are not added to the tree.
        /// </summary>
        private void AddSubscribersAsChild(INaviScanDdsSubscriberNode subscriber) {
            ENMSelectable sel = subscriber as ENMSelectable;
            if (sel != null)
            {
                AddChild(sel);
            }
        }

        /// <summary>
        /// Direct children only; topic names are compared exactly.
        /// </summary>
        private bool ChildSubscriberExists(string topicName) {
            foreach (var child in m_Children)
            {
                var subscriber = child as INaviScanDdsSubscriberNode;
                if (subscriber != null && subscriber.TopicName == topicName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reconnection, the remote-client watch, emergency-stop supervision and the dialog timer
        /// run on every tick; the rest runs on every 10th tick and the alive packet on every 100th,
        /// so tick 250 does the 10-tick work but sends nothing. The result is the base result,
        /// forced true when objects were removed or, with age drawing on, when any object was last
        /// seen over a second ago.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            onTick();
            ProcessObservedRemoteClients();
            ProcessOnlineStatusAndSendEmergencyStopIfNot();
            dialog?.onTimer();

            bool ret = base.OnTimer(ticks);

            if ((ticks % 10) != 0) { return ret; }

            if ((ticks % 100) == 0)
            {
                // Remote and supervisor instances report themselves to the master.
                if (SyncRoot.IsRemote() || SyncRoot.IsSupervisor()) { SendAlivePacketToMaster(); }
            }

            DateTime now = DateTime.Now;
            int nRemoved = 0;
            bool newConnectionState = false;

            if (m_Children != null)
            {
                bool connected = false;
                // One pass both totals connectivity and expires objects. At most one timed-out
                // object is removed per pass because the loop breaks after the removal, and
                // connectivity then covers only the children before it plus the text connection.
                for (int i = 0; i < m_Children.Count; i++)
                {
                    ESelectable child = (ESelectable)m_Children[i];

                    if (child is IDataSource)
                    {
                        connected |= ((IDataSource)child).IsConnected();
                    }

                    if (child is NaviPacObject)
                    {
                        NaviPacObject npo = (NaviPacObject)child;
                        UpdateDrawSettingsOnNaviPacObject(ref npo);

                        TimeSpan span = now - npo.m_TimeLastSeen;
                        // Compares the Minutes component of the elapsed span with m_nTimeOut_min.
                        if (span.Minutes > m_nTimeOut_min)
                        {
                            m_Children.Remove(npo);
                            nRemoved++;

                            npo.Dispose();

                            break;
                        }
                    }

                    if (child is INaviScanDdsSubscriberNode n)
                    {
                        connected |= n.IsReceivingData();
                    }
                }

                if (connection != null)
                {
                    connected |= connection.IsConnected();
                }

                // Refresh only when the total changed.
                if (connected != IsConnected)
                {
                    IsConnected = connected;
                    newConnectionState = true;
                }
            }

            if (newConnectionState)
            {
                Refresh();
            }

            if (nRemoved > 0)
            {
                try
                {
                    // Sorting errors are ignored; the refresh still happens.
                    m_Children.Sort();
                }
                catch (Exception e) { }

                ret = true;
                Refresh(this);
            }

            // Age text changes every second, so a redraw is asked for while any object is more
            // than a second old.
            if (m_bDrawAge == true && m_Children != null)
            {
                for (int i = 0; i < m_Children.Count; i++)
                {
                    ENMSelectable child = (ENMSelectable)m_Children[i];

                    if (child is NaviPacObject)
                    {
                        var npo = (NaviPacObject)child;
                        TimeSpan span = now - npo.m_TimeLastSeen;
                        if (span.TotalSeconds > 1)
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Master only. A timer starts when a position, motion or gyro node is offline and is reset
        /// when one of them is online, so the outcome depends on child order: a later online node
        /// clears a timer an earlier offline one started. Past AutoEmergencyStopTimeout seconds it
        /// sends an emergency stop, resets the timer, then either asks the local user about
        /// restarting thrusters (no remote seen yet) or broadcasts a notification to the remotes.
        /// </summary>
        private void ProcessOnlineStatusAndSendEmergencyStopIfNot() {
            if (!SyncRoot.IsMaster()) { return; }
            foreach (var instrumentNode in getChildren<InstrumentNode>())
            {
                if (!instrumentNode.IsOnline())
                {
                    if (instrumentNode is Position || instrumentNode is Motion || instrumentNode is Gyro)
                    {
                        // Keeps the first moment of the outage; later offline passes do not move
                        // it.
                        if (InstrumentsOffline == DateTime.MinValue)
                        {
                            InstrumentsOffline = DateTime.Now;
                        }
                        continue;
                    }
                }
                if (instrumentNode.IsOnline())
                {
                    if (instrumentNode is Position || instrumentNode is Motion || instrumentNode is Gyro)
                    {
                        InstrumentsOffline = DateTime.MinValue;
                    }
                }
            }

            if (InstrumentsOffline != DateTime.MinValue)
            {
                if ((DateTime.Now - InstrumentsOffline).TotalSeconds > AutoEmergencyStopTimeout)
                {
                    _globalSingletonWrapper.LogMessage("Instruments offline for more than " + AutoEmergencyStopTimeout +
                                                       " seconds. Sending emergency stop to autopilot");
                    Vehicle?.SendEmergencyStopToAutoPilot();
                    InstrumentsOffline = DateTime.MinValue;
                    // Count stays 0 until ActOnRemoteSeen has run on this master.
                    if (_observedZeroClients.Count == 0)
                    {
                        if (EMessageBox.Show(
                                "Instruments offline for more than " + AutoEmergencyStopTimeout +
                                " seconds. Sent emergency stop to autopilot",
                                "Emergency Stop", "OK|Send Start Thrusters") == 1)
                        {
                            Vehicle?.SendStartThruster();
                        }
                    }
                    else
                    {
                        BroadCast2Packet p = new BroadCast2Packet
                        {
                            type = (int)BroadCast2PayloadType.RemoteNotification,
                            data = new BroadCast2PacketData()
                            {
                                NotifyRemotes = new NotifyRemotes_Packet()
                                {
                                    Notification = (int)RemoteNotifications.RemotesNotSeenNow
                                }
                            }
                        };

                        SendNaviScanMessage(p);
                    }
                }
            }
        }

        /// <summary>
        /// Start of the current instrument outage; MinValue means there is none.
        /// </summary>
        DateTime InstrumentsOffline = DateTime.MinValue;

        /// <summary>
        /// Master-side record of the latest remote alive packet.
        /// </summary>
        private struct RemoteClientObservation
        {
            public DateTime DateTime;
            public int Count;
            public bool AlarmSet;
        }

        /// <summary>
        /// MinValue means no remote has been seen yet, which keeps ProcessObservedRemoteClients
        /// idle.
        /// </summary>
        private RemoteClientObservation _observedZeroClients = new RemoteClientObservation()
        {
            DateTime = DateTime.MinValue,
        };
        /// <summary>
        /// Seconds used by both watchdogs; serialized, shown in the grid and settable by a remote
        /// packet.
        /// </summary>
        public int AutoEmergencyStopTimeout = 30;

        /// <summary>
        /// Once any remote has reported, raises one alarm when no further alive packet comes within
        /// AutoEmergencyStopTimeout seconds, and on the master also sends an automatic emergency
        /// stop. AlarmSet prevents a repeat until ActOnRemoteSeen replaces the record.
        /// </summary>
        private void ProcessObservedRemoteClients() {
            if (_observedZeroClients.DateTime == DateTime.MinValue) { return; }
            if (_observedZeroClients.AlarmSet) { return; }
            if ((DateTime.Now - _observedZeroClients.DateTime).TotalSeconds > AutoEmergencyStopTimeout)
            {
                AlertAbout.Warning("RemoteCount", "Remote Count dropped to 0");
                _globalSingletonWrapper.LogMessage("Remote Count Dropped to 0");
                if (SyncRoot.IsMaster())
                {
                    Vehicle?.SendAutoEmergencyStop();
                }
                _observedZeroClients.AlarmSet = true;
            }
        }

        /// <summary>
        /// Pushes this node's draw settings onto one object; OnTimer calls it for each tracked
        /// object on every 10th tick.
        /// </summary>
        private void UpdateDrawSettingsOnNaviPacObject(ref NaviPacObject npo)
        {
            if (npo != null)
            {
                npo.SetTrackLengthInMin(m_nTrackLength_min);
                npo.SetDrawLabel(m_bDrawLabel);
                npo.SetDrawAge(m_bDrawAge);
                npo.SetDrawPosition(m_bDrawPosition);
                npo.SetDrawDepth(m_bDrawDepth);
            }
        }

        /// <summary>
        /// Any child may be removed.
        /// </summary>
        public override bool CanRemoveChild(ESelectable selectedObject)
        {
            return true;
        }

        internal void AutomaticReconnectStart()
        {
            m_bReconnectEnabled = true;
        }

        internal void AutomaticReconnectStop()
        {
            m_bReconnectEnabled = false;
        }

// Instrument Control (ShipControl Data)
        internal void sendMessage(PayloadType message_type, string message)
        {
            // Frames a text message as an int32 type, an int32 byte length and the ASCII bytes, so
            // an empty message is 8 bytes. Nothing is written while the client is disconnected,
            // and write errors raise an error alert instead of propagating.
            if (_dataExchangeClient != null)
            {
                try
                {
                    NetworkStream dataStream = _dataExchangeClient.Connected ?_dataExchangeClient.GetStream():null;
                    if (dataStream != null && dataStream.CanWrite)
                    {
                        byte[] type_bytes = BitConverter.GetBytes((int)message_type);
                        byte[] message_bytes = System.Text.Encoding.ASCII.GetBytes(message);
                        byte[] length_bytes = BitConverter.GetBytes(message_bytes.Length);

                        List<byte> bytes = new List<byte>();

                        bytes.AddRange(type_bytes);
                        bytes.AddRange(length_bytes);
                        bytes.AddRange(message_bytes);

                        byte[] output = bytes.ToArray();

                        dataStream.Write(output, 0, output.Length);

                        dataStream.Flush();
                    }
                }
                catch (Exception e)
                {
                    AlertAbout.Error("15745456", "15745456 "+e.Message);
                }
            }
        }

        /// <summary>
        /// Same framing for binary payloads; also suppressed while the vessel simulator's receiver
        /// is this node.
        /// </summary>
        internal void sendMessage(PayloadType message_type, byte[] bytes)
        {
            if (_dataExchangeClient != null)
            {
                try
                {
                    var sim = _globalSingletonWrapper.GetDataModel().getSelectable<VesselSimulator.VesselSimulator>();
                    if (sim?.Receiver == this)
                    { return; }

                    NetworkStream dataStream = (_dataExchangeClient.Client != null && _dataExchangeClient.Connected) ? _dataExchangeClient.GetStream() : null;
                    if (dataStream != null && dataStream.CanWrite)
                    {
                        byte[] type_bytes = BitConverter.GetBytes((int)message_type);
                        byte[] length_bytes = BitConverter.GetBytes(bytes.Length);

                        List<byte> list = new List<byte>();

                        list.AddRange(type_bytes);
                        list.AddRange(length_bytes);
                        list.AddRange(bytes);

                        byte[] output = list.ToArray();

                        dataStream.Write(output, 0, output.Length);

                        dataStream.Flush();
                    }
                }
                catch (Exception e)
                {
                    AlertAbout.Error("15745456", "15745456 " + e.Message);
                }
            }
        }

        /// <summary>
        /// Change request for a remote property; the payload is "id|value".
        /// </summary>
        public void sendNewValueToRemote(string id, string val)
        {
            string message = id + "|" + val;
            sendMessage(PayloadType.InstrumentControlChangeValue, message);
        }

        /// <summary>
        /// Marshalled through Invoke, like the project-info reply.
        /// </summary>
        internal void OnInstrumentControlStateFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(()=>onInstrumentControlState(data)));
        }

        private void onInstrumentControlState(byte[] data)
        {
            // The text is decoded as ASCII and split into lines.
            string s = System.Text.UTF8Encoding.ASCII.GetString(data);

            string[] lines = s.Split('\n');

            updatePropertiesState(dialog, lines);
        }

        /// <summary>
        /// Updates the setting/dialog
        /// </summary>
        /// <param name="dialog">current data settings</param>
        /// <param name="lines">new data</param>
        private static void updatePropertiesState(SelroNor.Dialog dialog, string[] lines)
        {
            // Applies state lines to an existing dialog. A SECTION line makes its first field the
            // current section; a property line "id|value[|flags]" updates property section|id. For
            // example after "SECTION3|…", the line "7|1|f" sets SECTION3|7 to 1 with flags f.
            // Without flags the property stays enabled and visible, and unknown ids or a null
            // dialog are ignored.
            string section = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.StartsWith("SECTION"))
                {
                    var spl = line.Split('|');
                    section = spl[0];
                }
                else
                {
                    var spl = line.Split('|');
                    if (spl.Length >= 2)
                    {
                        string id = section + "|" + spl[0];
                        string val = spl[1];

                        bool enabled = true;
                        bool visible = true;

                        if (spl.Length >= 3)
                        {
                            Flags flags = new Flags(spl[2]);
                            enabled = flags.enabled;
                            visible = flags.visible;
                        }
                        dialog?.getProperty(id)?.setReceivedValue(val, enabled, visible);
                    }
                }
            }
        }

		/// <summary>
		/// Builds a dialog from the instrument control setup lines sent by the remote NaviScan application
		/// </summary>
		/// <param name="lines">Setup lines; section lines are "SECTIONn|category|length", property lines are "id|type|..." delimited by |</param>
        private SelroNor.Dialog getDialog(string[] lines)
        {
            // The dialog is created at the first SECTION line, so property lines before it are
            // ignored. Property ids are "section|first field" and labels "subcategory\name":
            // "SECTION2|Echo|5" followed by "4|INT|10|Gain|0|1|100" adds integer property
            // SECTION2|4 labelled Echo\Gain with value 10, step 1 and maximum 100. INT and FLT
            // need 7 fields, ENU 5, BOL, BTN and STR 4; shorter or unknown lines are skipped, and
            // no SECTION line means null.
            SelroNor.Dialog dialog = null;
            string category = null;
            string subCategory = "";

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                var spl = line.Split('|');

                if (line.StartsWith("SECTION") && spl.Length == 3)
                {
                    category = spl[0];
                    subCategory = spl[1];
                    var length = spl[2];

                    if (dialog == null)
                    {
                        dialog = new SelroNor.Dialog(sendNewValueToRemote, isNaviScanConnected, GetLabel());
                    }

                    dialog.addCategory(category, subCategory);
                }
                else if (dialog != null && spl.Length >= 2)
                {
                    string id = category + "|" + spl[0];


                    string type = spl[1];

                    if (type == "INT" && spl.Length >= 7)
                    {
                        string val = spl[2];
                        string name = spl[3];
                        string editstyle = spl[4];
                        string stepsize = spl[5];
                        string max = spl[6];

                        dialog?.addInt(id, subCategory + @"\" + name, val, stepsize, max, editstyle);
                    }

                    if (type == "FLT" && spl.Length >= 7)
                    {
                        string val = spl[2];
                        string name = spl[3];
                        string editstyle = spl[4];
                        string stepsize = spl[5];
                        string max = spl[6];

                        dialog?.addDouble(id, subCategory + @"\" + name, val, stepsize, max, editstyle);
                    }

                    if (type == "ENU" && spl.Length >= 5)
                    {
                        string val = spl[2];
                        string name = spl[3];

                        //set of possible names seperated with ,
                        string s = spl[4];

                        dialog?.addEnum(id, subCategory + @"\" + name, val, s);
                    }

                    if (type == "BOL" && spl.Length >= 4)
                    {
                        string val = spl[2];
                        string name = spl[3];

                        dialog?.addBool(id, subCategory + @"\" + name, val);
                    }

                    if (type == "BTN" && spl.Length >= 4)
                    {
                        string name = spl[3];

                        dialog?.addButton(id, subCategory + @"\" + name);
                    }

                    if (type == "STR" && spl.Length >= 4)
                    {
                        string val = spl[2];
                        string name = spl[3];

                        dialog?.addString(id, subCategory + @"\" + name, val);
                    }
                }
            }

                return dialog;
        }

        /// <summary>
        /// Adds the remote dialog's values and the per-instrument input frequencies to the info
        /// window.
        /// </summary>
        public override void getInfo(InfoWindowItems q)
        {
            base.getInfo(q);
            DialogHelper.populateInfoWindow(q, dialog);
            addInstrumentFrequenciesSection(this, q);
        }

        /// <summary>
        /// Frequencies above 8 Hz are shown without decimals and lower ones with one, for example
        /// 10 Hz and 2.5 Hz.
        /// </summary>
        public static void addInstrumentFrequenciesSection(ENMSelectable parent, InfoWindowItems q) {
            var instruments = parent.getSelectables<InstrumentNode>();
            if (!instruments.Any()) { return; }
            q.addCategory("Input frequencies");
            foreach (var instrument in instruments)
            {
                int precision = 1;
                double freq = instrument.GetFrequency();
                if (freq > 8) { precision = 0; }
                q.addDouble(instrument.GetLabel(), freq, 1, "Hz", precision);
            }
        }

        /// <summary>
        /// Entry 255 of the project-info names holds "objectNo:name" or just "name", and the name
        /// part is returned, so "3:Alpha" gives Alpha. Without that entry the node name plus "
        /// Vessel" is used.
        /// </summary>
        public string GetNaviScanVesselName() {
            string name;
            if(_naviScanNames.TryGetValue(255, out name))
            {
                var tokens = name.Split(':');
                if (tokens.Length == 1) { return tokens[0]; }
                if (tokens.Length > 1) { return tokens[1]; }
            }

            return EModel.Name + " Vessel";
        }

        /// <summary>
        /// Object number from entry 255: int.MinValue when there is no entry, 0 when no number
        /// precedes a colon.
        /// </summary>
        public int GetNaviScanVesselIdObjectNo() {
            if(_naviScanNames.TryGetValue(255, out var name))
            {
                var tokens = name.Split(':');
                if (tokens.Length > 1 && int.TryParse(tokens[0], out var id)) { return id; }
                return 0;
            }
            return int.MinValue;
        }

        /// <summary>
        /// Non-master instances show the notifications the master broadcasts; the master returns at
        /// once. RemotesNotSeenNow also offers to restart the thrusters.
        /// </summary>
        internal void ActOnRemoteNotification(NotifyRemotes_Packet data)
        {
            if (SyncRoot.IsMaster())
            {
                return;
            }

            switch ((RemoteNotifications)data.Notification)
            {
                case RemoteNotifications.RemotesNotSeen:
                    EMessageBox.Show("Remotes not seen for more than " + AutoEmergencyStopTimeout +
                                     " seconds. Sent emergency stop to autopilot");
                    break;
                case RemoteNotifications.RemotesNotSeenNow:
                {
                    if (EMessageBox.Show(
                            "Instruments offline for more than " + AutoEmergencyStopTimeout +
                            " seconds. Sent emergency stop to autopilot",
                            "Emergency Stop", "OK|Send Start Thrusters") == 1)
                    {
                        Vehicle?.SendStartThruster();

                    }

                    break;
                }
            }
        }

        /// <summary>
        /// On the master, each alive packet replaces the record with the current time and Count 1,
        /// which also clears AlarmSet.
        /// </summary>
        internal void ActOnRemoteSeen()
        {
            if (SyncRoot.IsMaster())
            {
                _observedZeroClients = new RemoteClientObservation()
                {
                    Count = 1,
                    DateTime = DateTime.Now,
                };
            }
        }

        internal void OnProjectInfoReplyFromWorkerThread(Message m)
        {
            _globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(() => OnProjectInfoReply(m)));
        }

        /// <summary>
        /// Parses the project-info reply: comma-separated items whose first four characters are a
        /// numeric id and whose rest is a name, so "0012Gyro A" is id 12 with name "Gyro A"; an
        /// item shorter than four characters becomes an id with an empty name. Id 255 renames the
        /// vehicle, 254 configures the autopilot, and other ids create instrument nodes unless a
        /// node with that type_seq exists. A repeated id makes Dictionary.Add throw.
        /// </summary>
        private void OnProjectInfoReply(Message m)
        {
            string s = System.Text.UTF8Encoding.ASCII.GetString(m.data);
            string[] data = s.Trim().Split(',');
            Dictionary<int, string> newNames = new Dictionary<int, string>();
            foreach (var item in data)
            {
                string nameid = item;
                string name = "";
                if (item.Length >= 4)
                {
                    nameid = item.Substring(0, 4);
                    name = item.Substring(4);
                }
                if (int.TryParse(nameid, out var parsedId))
                {
                    newNames.Add(parsedId, name);
                }
            }

            // Replaced as a whole, so the vessel name and object number always come from the
            // latest reply.
            _naviScanNames = newNames;

            InstrumentNode[] nodes = m_Children.OfType<InstrumentNode>().ToArray();
            foreach (var name in newNames) // create nodes with new names
            {
                if (name.Key == 255)
                {
                    if (Vehicle != null)
                    {
                        Vehicle.Name = GetNaviScanVesselName();
                    }
                }
                else if (name.Key == 254)
                {
                    // Deferred onto the UI queue.
                    _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => { initializeAutopilot(name); }));
                }
                else if (nodes.FirstOrDefault(x => x.type_seq == name.Key) != null)
                {
                    //empty on purpose
                }
                else
                {
                    createNode(name.Key, name.Value);
                }
            }
        }

        /// <summary>
        /// Value layout: four digits of NMEA pattern, then the output URI and an optional input URI
        /// separated by '@'. The URIs are stored even without a vehicle; only applying them needs
        /// one.
        /// </summary>
        private void initializeAutopilot(KeyValuePair<int, string> name)
        {
            int pattern = int.Parse(name.Value.Substring(0, 4));

            string[] connections = name.Value.Substring(4).Split(new char[] { '@' });
            if (connections.Length > 0)
            {
                string output = connections[0];

                outputToAutopilot = new EUri(output);
                if (connections.Length > 1)
                {
                    string input = connections[1];

                    inputFromAutopilot = new EUri(input);
                }
            }

            if (Vehicle == null)
            {
                return;
            }

            Vehicle.setOutputUri(outputToAutopilot);
            Vehicle.setInputUri(inputFromAutopilot);
            NmeaPatters = (NaviScanVehicle.NmeaPatternTypes)pattern;
            Vehicle.NmeaPatters = NmeaPatters;
        }

        /// <summary>
        /// Last pattern received, also copied to the vehicle.
        /// </summary>
        public NaviModel.Vehicles.NaviScanVehicle.NmeaPatternTypes NmeaPatters;
        public EUri outputToAutopilot;
        public EUri inputFromAutopilot;

        /// <summary>
        /// Non-master instances mirror the autopilot output as live data.
        /// </summary>
        internal void SetAutoPilotOutputLiveData(AutoPilotOutput_Packet data) {
            if (SyncRoot.IsMaster())
            {
                return;
            }

            Vehicle?.SendAutopilotOutputToLiveData(data.values);

        }

        /// <summary>
        /// Manual-control packets are acted on only by the master.
        /// </summary>
        internal void ManualHeading(ManualHeadingControl_Packet data) {
            if (!SyncRoot.IsMaster())
            {
                return;
            }

            Vehicle?.SetManualHeading(data.Heading);
        }

        internal void ManualSpeed(ManualSpeedControl_Packet data) {
            if (!SyncRoot.IsMaster())
            {
                return;
            }

            Vehicle?.SetManualSpeed(data.speed);
        }

        internal void TakeControl(TakeControl_Packet data)
        {
            if (!SyncRoot.IsMaster())
            {
                return;
            }

            Vehicle?.SetControl(data.TakeControl);
        }

        internal void SetMode(Mode_Packet data) {
            if (!SyncRoot.IsMaster())
            {
                return;
            }

            Vehicle.SetMode(data.Mode);
        }

        /// <summary>
        /// Applies on every instance, master or not.
        /// </summary>
        internal void SetAutoEmergencyStopTime(AutoEmergencyStopTimePacket dataAutoEmergencyStopTimePacket) {
            AutoEmergencyStopTimeout = dataAutoEmergencyStopTimePacket.time;
        }

        /// <summary>
        /// Master only: on switches to normal operation, off triggers the automatic emergency stop.
        /// </summary>
        internal void SetThrusterState(Thruster_Packet data)
        {
            if (!SyncRoot.IsMaster())
            {
                return;
            }

            if (data.ThrustersOn)
            {
                Vehicle?.StartNormalOperation();
            }
            else
            {
                Vehicle?.DoAutoEmergencyStop();
            }
        }

        /// <summary>
        /// Marshals the broadcast struct into a fixed 640-byte buffer and sends it as one
        /// NaviScanBroadCast frame; failures are logged and alerted, not thrown.
        /// </summary>
        public void SendNaviScanMessage(BroadCast2Packet packet)
        {
            try
            {
                byte[] message = new byte[640];
                MarshalUtils.StructToBytes(ref packet, message);

                sendMessage(PayloadType.NaviScanBroadCast, message);
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine(e.ToString());
                AlertAbout.Error("Broadcast Message Error", e.Message);
            }

        }

        /// <summary>
        /// Sent on every 100th tick by remote and supervisor instances.
        /// </summary>
        private void SendAlivePacketToMaster() {
            Alive_Packet Alive = new Alive_Packet();
            var p = new BroadCast2Packet()
            {
                type = (int) BroadCast2PayloadType.RemoteSeen,
                data = new BroadCast2PacketData()
                {
                    AlivePacket = Alive
                }
            };

            SendNaviScanMessage(p);
        }

        /// <summary>
        /// Only a packet flagged as the default survey speed changes the vehicle speed, and only on
        /// the master.
        /// </summary>
        internal void SetVehicleSpeed(Speed_Packet data) {
            if (!SyncRoot.IsMaster())
            {
                return;
            }

            if (data.default_survey_speed)
            {
                Vehicle?.SetDefaultSpeed(data.speed);
            }
        }

        internal void OnExternalClientCountChangedMessageFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(() => OnExternalClientCountChangedMessage(data)));
        }

        /// <summary>
        /// Logged on every instance; the count is decoded only on the master.
        /// </summary>
        private void OnExternalClientCountChangedMessage(byte[] data) {
            _globalSingletonWrapper.LogMessage("ExternClientConn Received");
            if (!SyncRoot.IsMaster()) { return; }
            var message = data.ReadDataPackage<RemoteCount>();

            OnExternalClientCountMessageReceived(message.count);
        }

        private void OnExternalClientCountMessageReceived(int remotes) {
            _globalSingletonWrapper.LogMessage($"Remote Count Changed to {remotes}");
        }

        internal void OnInstrumentDataMonitorFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onInstrumentDataMonitor(data)));
        }

        /// <summary>
        /// The text holds semicolon-separated instrument groups; the first field is skipped and
        /// each following group goes to handleInstrumentType.
        /// </summary>
        private void onInstrumentDataMonitor(byte[] data)
        {
            string s = System.Text.UTF8Encoding.ASCII.GetString(data);
            string[] cmds = s.Trim().Split(';');

            for (int i = 1; i < cmds.Length; i++)
            {
                var data_string = cmds[i];
                handleInstrumentType(data_string);
            }
        }

        internal void OnInstrumentStatisticsFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onInstrumentStatistics(data)));
        }

        /// <summary>
        /// A record whose seq is 100 or more belongs to a position sensor whose seq is reduced by
        /// 100, so 102 is position sensor 2; other records belong to echo sounders. Values are
        /// published under Provider when set, else under the node found by type_seq.
        /// </summary>
        private void onInstrumentStatistics(byte[] data)
        {
            // array_size bytes
            // for(int i=0;i<array_size;i++)
            //   seq 1-byte
            //   5 values of 4 bytes
            if (data == null) { return; }
            if (data.Length == 0) { return; }

            MemoryStream ms = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(ms);
            int nStatistic = reader.ReadByte();
            for (int i = 0; i < nStatistic; i++)
            {
                if (ms.Position > ms.Length - 20) { break; }

                int seq = reader.ReadByte();
                if (seq >= 100)
                {
                    seq -= 100;
                    // type_seq puts the sensor type in the high byte and the sequence in the low
                    // byte.
                    var wedge = getInstrumentNode((int)NaviScanCommunication.NaviScanPackages.NSSensorType.NSPositionSensor << 8 | seq);
                    float StdDepth = reader.ReadSingle();
                    float d1 = reader.ReadSingle(); //stdn
                    float d2 = reader.ReadSingle(); //stde
                    float d3 = reader.ReadSingle(); //stdheading
                    // The fifth value is read to keep the stream aligned with the next record.
                    var data_unknown_txt = reader.ReadSingle();
                    _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithZUnit(Provider ?? wedge, StdDepth, "STD Depth", "Statistics");

                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? wedge, d1, "1 sigma N", "Statistics", "Deg");
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? wedge, d2, "1 sigma E", "Statistics", "Deg");
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? wedge, d3, "1 sigma Heading", "Statistics", "Deg");
                }
                else
                {
                    var ins = getInstrumentNode((int)NaviScanCommunication.NaviScanPackages.NSSensorType.NSEchoSounderSensor << 8 | seq);

                    float StdDepth = reader.ReadSingle();
                    float StdAlong = reader.ReadSingle();
                    float StdAcross = reader.ReadSingle();
                    float XMin = reader.ReadSingle();
                    float XMax = reader.ReadSingle();

                    _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithZUnit(Provider ?? ins, StdDepth, "STD Depth", "Statistics");
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? ins, StdAlong, "Density Along", "Statistics", "p/m");
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? ins, StdAcross, "Density Across", "Statistics", "p/m");
                    _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithZUnit(Provider ?? ins, XMin, "X Min", "Statistics");
                    _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithZUnit(Provider ?? ins, XMax, "X Max", "Statistics");
                }
            }
        }

        /// <summary>
        /// Group layout "type,state0,state1,…": each state string is handled for sequence 0, 1, …
        /// of that type; a group with no state or a non-numeric type is ignored.
        /// </summary>
        private void handleInstrumentType(string instrument)
        {
            var data = instrument.Split(',');
            if (data.Length<2) { return; }

            int itype;
            if(int.TryParse(data[0], out itype))
            {
                for(int i = 1; i < data.Length; i++)
                { 
                    handleSequence(itype, i - 1, data[i]);
                }
            }
        }

        /// <summary>
        /// Splits at the third space, so "1 2 3 Low battery" gives parameters "1 2 3" and alarm
        /// "Low battery". With fewer than three spaces the whole text is parameters and the alarm
        /// is empty. Always returns true.
        /// </summary>
        private static bool getParameters(string parameters, out string pp, out string alarm)
        {
            pp = parameters;
            alarm = "";
            int cnt = 0;
            int i = 0;
            for(;i<parameters.Length;i++)
            {
                if(parameters[i]==' ')
                { cnt ++; }

                if(cnt == 3)
                { break; }
            }

            if (cnt == 3)
            {
                pp = parameters.Substring(0, i);
                alarm = parameters.Substring(i + 1);
            }

            return true;
        }

        /// <summary>
        /// Publishes one instrument's state. The parameters must give exactly three entries through
        /// Geometry.parseLine, and the node is found by (type &lt;&lt; 8) + seq. An empty alarm
        /// publishes OK with a good state, otherwise the caption with a bad state plus an error
        /// alert keyed by type and sequence.
        /// </summary>
        private void handleSequence(int itype, int seq, string statestring)
        {
            string parameters;
            string alarmcaption;
            if (!getParameters(statestring, out parameters, out alarmcaption)) 
            { return; }

            var state = Geometry.parseLine(parameters);

            if (state.Count != 3) { return; }

            string key = itype.ToString() + "-" + seq.ToString();

            string alarm = "";
            InstrumentNode ins = getInstrumentNode((itype << 8) + seq);
            if(ins == null) { return; }
            if (string.IsNullOrEmpty(alarmcaption))
            {
                alarm = "OK{state=good}";
            }
            else
            {
                alarm = alarmcaption + "{state=bad}";
                AlertAbout.Error("GH54-" + key, ins.GetLabel() + ": " + alarmcaption);
            }

            _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? ins, parameters, K_INPUT_MONITOR_NAME, K_INPUT_MONITOR_CAT);
            _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? ins, alarm, K_ALARM_NAME, K_ALARM_CAT);
        }

        internal void OnProjectGeodesyFromWorkerThread(byte[] mData)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onProjectGeodesy(mData)));
        }

        /// <summary>
        /// Decodes the projection struct at offset 0 and the datum-shift struct at offset 256,
        /// takes the datum name up to its first zero byte and sets the data model's geodesy.
        /// </summary>
        private void onProjectGeodesy(byte[] mData)
        {
            ProjEllip9_0 ellipsoid_and_projection = mData.ReadDataPackage<ProjEllip9_0>();
            var datum = mData.Skip(256).ToArray().ReadDataPackage<Datumshift9_0>();
            int lastIndex = Array.IndexOf(datum.DatumshiftNameEx, Convert.ToByte(0));
            string bytesDatumName = Encoding.ASCII.GetString(datum.DatumshiftNameEx, 0, lastIndex);
            _globalSingletonWrapper.GetDataModel().setGeodesy(ellipsoid_and_projection.GetProjectionInfoType(),
                datum.GetDatumShift(),
                bytesDatumName);
        }

        internal void OnSideScanWaterFallFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onSideScanWaterFall(data)));
        }

        /// <summary>
        /// A waterfall header followed by numpoints floats; the scan goes to the side-scan
        /// instrument with the matching type_seq, if there is one.
        /// </summary>
        private void onSideScanWaterFall(byte[] data)
        {
            var datParse = data.ReadDataPackage<SideScanWaterfallInstrumentData, float>(
                    insData => insData.cd.numpoints,
                    (_bytes, _offset) => BitConverter.ToSingle(_bytes, _offset));

            var waterFallData = datParse.Item1;
            var values = datParse.Item2;

            var sonar = getInstrumentNode(waterFallData.cd.getTypeSeq()) as SideScanInstrument;
            sonar?.AddScan(waterFallData, values);
        }

        internal void OnSideScanDTMFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onSideScanDTM(data)));
        }

        /// <summary>
        /// Three floats per point follow the common header.
        /// </summary>
        private void onSideScanDTM(byte[] data)
        {
            var datParse = data.ReadDataPackage<CommonInstrumentData, float>(
                    insData => insData.numpoints * 3,
                    (bytes, offset) => BitConverter.ToSingle(bytes, offset));

            var commonInstrumentData = datParse.Item1;
            var values = datParse.Item2;

            var sonar = getInstrumentNode(commonInstrumentData.getTypeSeq()) as SideScanInstrument;
            sonar?.AddDTMScan(commonInstrumentData, values);
        }

        internal void OnWedgeInstrumentDataV2FromWorkerThread(WedgeInstrumentDataV2Full data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                onWedgeInstrumentDataV2(data);
            }));
        }

        /// <summary>
        /// Both steps are skipped when no Wedge with this type_seq exists.
        /// </summary>
        private void onWedgeInstrumentDataV2(WedgeInstrumentDataV2Full d)
        {
            Wedge w = getInstrumentNode(d.Packet.instrument.getTypeSeq()) as Wedge;

            registerPackageArrived(w, d.Packet.instrument.SecondsSinceEpoch);

            w?.handleWedgeData(d);
        }

        internal void OnLasPolarScanFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onLasPolarScan(data)));
        }

        /// <summary>
        /// Passes the raw payload to every LidarCableMonitor child.
        /// </summary>
        private void onLasPolarScan(byte[] data)
        {
            var datParse = data.ReadDataPackage<CommonInstrumentData>();
            foreach (var node in getChildsOfType(typeof(LidarCableMonitor)))
            {
                ((LidarCableMonitor)node).OnData(data);
            }
        }

        internal void OnInstrumentControlSetupFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                onInstrumentControlSetup(data);
            }));
        }

        /// <summary>
        /// Setup text: lines up to the first '&gt;' line build the dialog and lines after
        /// "&gt;INSTRUMENTCONTROLSTATE" set its initial state. Then the toolbar is added if
        /// missing, the control window opens when onControlWindow asked for it, and an open control
        /// view gets the new dialog.
        /// </summary>
        private void onInstrumentControlSetup(byte[] data)
        {
            string s = System.Text.UTF8Encoding.ASCII.GetString(data);

            var lines = s.Split('\n');

            var setupLines = getSection(null, lines);
            var stateLines = getSection(">INSTRUMENTCONTROLSTATE", lines);

            dialog = getDialog(setupLines);
            updatePropertiesState(dialog, stateLines);
            AddToolbars();

            if (_showNextDialog)
            {
                OpenInstrumentControl();
                _showNextDialog = false;
            }

            UpdateAutoForm();
        }

        /// <summary>
        /// Collects lines from just after the named marker, or from the start when name is null, up
        /// to the next line starting with '&gt;'. A missing marker gives an empty section.
        /// </summary>
        private string[] getSection(string name, string[] lines) {
            List<string> retval = new List<string>();
            for (int i = getIndexOfSection(name, lines); i < lines.Length; i++)
            {
                if (lines[i].StartsWith(">")) { break; }
                retval.Add(lines[i]);
            }
            return retval.ToArray();
        }

        private int getIndexOfSection(string name, string[] lines) {
            if (name == null) { return 0; }
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] == name) { return i + 1; }
            }
            return lines.Length;
        }

        /// <summary>
        /// Without a dialog, setup is requested first and onInstrumentControlSetup calls back here.
        /// Otherwise the view is created if needed and shown with the current dialog; closing the
        /// view clears the reference, so the next call creates a new one.
        /// </summary>
        private void OpenInstrumentControl() {
            if (this.dialog == null)
            {
                onControlWindow();
                return;
            }
            if (_autoFormViewNode == null) { return; }
            if (_autoFormViewNode.Target == null)
            {
                var autoformviewnode = new AutoFormViewNode();
                autoformviewnode.EModel.Name = dialog?.name;
                _globalSingletonWrapper.GetDataModel()?.GetViews()?.AddChild(autoformviewnode as ESelectable);
                autoformviewnode.SetHost(this);
                _autoFormViewNode.Target = autoformviewnode;
                autoformviewnode.OnClosed += (sender, args) =>
                {
                    _autoFormViewNode.Target = null;
                };
            }
            _autoFormViewNode.Target?.SetDialog(dialog);
        }

        /// <summary>
        /// Keeps an open control view in step with a rebuilt dialog.
        /// </summary>
        private void UpdateAutoForm() {
            _autoFormViewNode.Target?.SetDialog(dialog);
        }

        private void RemoveToolbar() {
            if (naviScanToolbar != null) { _globalSingletonWrapper.RemoveToolbar(naviScanToolbar); }
            naviScanToolbar = null;
        }

        /// <summary>
        /// Created once by AddToolbars and removed when the node is removed.
        /// </summary>
        private EMenuContainer naviScanToolbar = null;

        /// <summary>
        /// Builds the toolbar once per node, and only after a dialog exists. It always contains the
        /// settings button, so it is created whenever this gets past the first check.
        /// </summary>
        private void AddToolbars()
        {
            if (naviScanToolbar != null || dialog == null)
            {
                return;
            }

            List<EMenuItem> items = new List<EMenuItem>();
            buildMenu(dialog.properties, items);
            EMenuItem m2 = new EMenuButton("NaviScanSettings", EMenuButton.DisplayStyle.Image, Workspace.Functions.GetThemeIcon("properties"), null, false, "Settings", null, null, null, null, x =>
            {
                OpenInstrumentControl();
            }, null);
            items.Add(m2);


            if (items.Any())
            {
                naviScanToolbar = new EMenuContainer("NaviScan", "NaviScan controls", items);
                naviScanToolbar.Visible = true;
                _globalSingletonWrapper.AddToolbar(naviScanToolbar);
            }
        }

        /// <summary>
        /// Only properties SECTION255|0 and SECTION255|1 become toolbar entries. Bools and buttons
        /// become single command buttons; enums become a sub-container with one button per choice,
        /// carrying the choice index (0, 1, …) as groupval.
        /// </summary>
        private static void buildMenu(List<SelroNor.Dialog.RemoteProperty> properties, List<EMenuItem> items)
        {
            foreach (var property in properties)
            {
                Bitmap image = null;
                string name = property.getName();

                if (property.id == "SECTION255|0")
                {
                    image = Workspace.Functions.GetThemeIcon("naviscan_logging");
                }
                else if (property.id == "SECTION255|1")
                {
                    image = Workspace.Functions.GetThemeIcon("naviscan_logging_add");
                }
                else
                {
                    continue;
                }

                if (property is SelroNor.Dialog.RemoteBool || property is SelroNor.Dialog.RemoteButton)
                {
                    items.Add(EMenuButton.Create(Workspace.Functions.GetFunction("naviscancommand"), image, property.getName(), new Dictionary<string, string> { { "group", property.id } }));
                }

                if (property is SelroNor.Dialog.RemoteEnum e)
                {
                    int c = 0;
                    List<EMenuItem> toolbarItems = new List<EMenuItem>();
                    foreach (var option in e.GetChoices())
                    { 
                        toolbarItems.Add(EMenuButton.Create(Workspace.Functions.GetFunction("naviscancommand"), null, option, new Dictionary<string, string> { { "group", property.id }, { "groupval", (c++).ToString() } }));
                    }
                    var optionsToolbar = new EMenuContainer(property.getName(), "", toolbarItems);
                    items.Add(optionsToolbar);
                }
            }
        }

        /// <summary>
        /// Connected means a data-exchange client exists and no loop is reconnecting; the socket
        /// itself is not tested.
        /// </summary>
        public bool isNaviScanConnected() {
            if (_dataExchangeClient == null)
            {
                return false;
            }

            if (IsReconnectingDataExchange)
            {
                return false;
            }

            return true;
        }

        public bool hasNaviScanConnection()
        {
            if (_dataExchangeClient == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exposes the remote dialog's properties as project properties.
        /// </summary>
        public void getProjectProperties(ProjectPropertyIndex v)
        {
            DialogHelper.getRemoteProperties(this, dialog, v);
        }

        public IProjectProperty getProperty(string id)
        {
            return DialogHelper.getProperty(dialog, id);
        }

        internal void OnSimulatedScan3FromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onSimulatedScan3(data)));
        }
        
        /// <summary>
        /// Simulated scan sent as BSON. Unlike onScan3, a missing instrument falls back to the
        /// first PointCloudInstrument child or a new one; errors after deserialization are
        /// swallowed.
        /// </summary>
        private void onSimulatedScan3(byte[] data)
        {
            InstrumentDataScanV3 scan3;
            using (var reader = new BsonDataReader(new MemoryStream(data)))
            {
                var serializer = new JsonSerializer();
                scan3 = serializer.Deserialize<TcpInstrumentDataScanV3>(reader);
            }

            try
            {
                var instrument = scan3.instrument;
                PointCloudInstrument pcInstrument = getInstrumentNode(instrument.getTypeSeq()) as PointCloudInstrument;
                if (pcInstrument == null)
                {
                    pcInstrument = this.getChild<PointCloudInstrument>();
                    if (pcInstrument == null)
                    {
                        pcInstrument = new PointCloudInstrument();
                        AddChild(pcInstrument);
                    }
                }

                registerPackageArrived(pcInstrument, instrument.SecondsSinceEpoch);

                pcInstrument.SetMounting(instrument.mnt_x, instrument.mnt_y, instrument.mnt_z);
                pcInstrument.SetMountingAngles(instrument.mnt_roll, instrument.mnt_pitch, instrument.mnt_heading);
                pcInstrument.AddScan(scan3);
                crp2livedata(instrument);
            }
            catch (Exception e) { }
        }

        internal void OnSimulatedInstrumentDataPositionFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onSimulatedInstrumentDataPosition(data)));
        }

        /// <summary>
        /// Simulated position: falls back to the first Position child or creates one, then
        /// publishes the sensor position in project coordinates and updates the CRP.
        /// </summary>
        private void onSimulatedInstrumentDataPosition(byte[] data)
        {
            InstrumentDataScanV3 scan3;
            using (var reader = new BsonDataReader(new MemoryStream(data)))
            {
                var serializer = new JsonSerializer();
                scan3 = serializer.Deserialize<TcpInstrumentDataScanV3>(reader);
            }

            if (scan3 == null) { return; }

            var instrument = scan3.instrument;

            AlertAbout.Info("67355709_" + instrument.sensorType + "_" + instrument.sensorSeq, $"{NaviScanPackages.getSensorType((int)instrument.sensorType)} {instrument.sensorSeq}");

            Position position = getInstrumentNode(instrument.getTypeSeq()) as Position;
            if (position == null)
            {
                position = this.getChild<Position>();
                if (position == null)
                {
                    position = new Position();
                    AddChild(position);
                }
            }

            registerPackageArrived(position, instrument.SecondsSinceEpoch);

            position.SetMounting(instrument.mnt_x, instrument.mnt_y, instrument.mnt_z);
            position.SetMountingAngles(instrument.mnt_roll, instrument.mnt_pitch, instrument.mnt_heading);

            double crp_e = instrument.crp_easting;
            double crp_n = instrument.crp_northing;
            double crp_z = instrument.crp_depth;
            double crp_roll = instrument.crp_roll;
            double crp_pitch = instrument.crp_pitch;
            double crp_gyro = instrument.crp_gyro;
            double mnt_x = instrument.mnt_x;
            double mnt_y = instrument.mnt_y;
            double mnt_z = instrument.mnt_z;

            EVector3D point = new EVector3D(crp_e, crp_n, crp_z);
            EVector3D sensor_in_c = new EVector3D(mnt_x, mnt_y, mnt_z);
            // The mounting offset is transformed from the frame given by the CRP position and
            // roll, pitch and gyro into project coordinates, giving the sensor's easting, northing
            // and depth.
            EVector3D sensor_in_p = new ECoordSystem3D(point, crp_roll, crp_pitch, crp_gyro).TransformC2P(sensor_in_c);

            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithXYUnit(Provider ?? position, sensor_in_p.x, "Easting", "Motion", instrument.TimeUTC);
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithXYUnit(Provider ?? position, sensor_in_p.y, "Northing", "Motion", instrument.TimeUTC);
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithZUnit(Provider ?? position, sensor_in_p.z, "Depth", "Motion", instrument.TimeUTC);

            crp2livedata(instrument);
        }

        internal void OnScan3FromWorkerThread(InstrumentDataScanV3 data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onScan3(data)));
        }
        
        /// <summary>
        /// Ignored when no PointCloudInstrument with this type_seq exists.
        /// </summary>
        private void onScan3(InstrumentDataScanV3 scan3)
        {
            var instrument = scan3.instrument;

            PointCloudInstrument pcInstrument = getInstrumentNode(instrument.getTypeSeq()) as PointCloudInstrument;
            if (pcInstrument == null) { return; }

            registerPackageArrived(pcInstrument, instrument.SecondsSinceEpoch);

            pcInstrument?.SetMounting(instrument.mnt_x, instrument.mnt_y, instrument.mnt_z);
            pcInstrument?.SetMountingAngles(instrument.mnt_roll, instrument.mnt_pitch, instrument.mnt_heading);
            pcInstrument?.AddScan(scan3);
            crp2livedata(instrument);
        }

        internal void OnMagnetometerFromWorkerThread(byte[] data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onMagnetometer(data)));
        }
        
        /// <summary>
        /// Decodes a magnetometer packet. Channel 0 feeds the running average, a non-zero Depth
        /// channel sets the depth, and every channel is published with its unit, degree channels
        /// through the degree-unit call.
        /// </summary>
        private void onMagnetometer(byte[] data)
        {
            MagnetometerInstrumentData magnetometerDataStream = new MagnetometerInstrumentData(data);
            var instrument = magnetometerDataStream.commonInstrumentData;

            MagnetometerInstrument magnetometer = getInstrumentNode(magnetometerDataStream.commonInstrumentData.getTypeSeq()) as MagnetometerInstrument;
            if (magnetometer == null) { return; }

            registerPackageArrived(magnetometer, magnetometerDataStream.commonInstrumentData.SecondsSinceEpoch);

            magnetometer.SetMounting(magnetometerDataStream.commonInstrumentData.mnt_x, magnetometerDataStream.commonInstrumentData.mnt_y, magnetometerDataStream.commonInstrumentData.mnt_z);
            magnetometer.SetMountingAngles(magnetometerDataStream.commonInstrumentData.mnt_roll, magnetometerDataStream.commonInstrumentData.mnt_pitch, magnetometerDataStream.commonInstrumentData.mnt_heading);

            magnetometer.handlePackage(magnetometerDataStream);

            for (int i = 0; i < magnetometerDataStream.channel.Length; i++)
            {
                float val = magnetometerDataStream.channel[i];
                var unit = magnetometerDataStream.GetUnit(i);

                var chanName = magnetometerDataStream.GetChannelName(i);
                if (i == 0) { magnetometer?.SetRunningAverage(val); }
                if (chanName == "Depth" && val != 0) { magnetometer.SetDepth(val); }
                if (unit == "deg")
                {
                    _globalSingletonWrapper.GetLiveDataHandler().AddDataWithDegreeUnit(Provider ?? magnetometer, val, chanName, "Magnetometer", instrument.TimeUTC);
                }
                else
                {
                    _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? magnetometer, val, chanName, "Magnetometer", magnetometerDataStream.GetUnit(i), instrument.TimeUTC);
                }
            }

            // The average is copied into the packet before AddScan so the stored scan carries it.
            magnetometerDataStream.RunningAverage = magnetometer.RunningAverage;
            magnetometer?.AddScan(magnetometerDataStream);
            crp2livedata(magnetometerDataStream.commonInstrumentData);
        }

        protected internal virtual void OnScan4FromWorkerThread(InstrumentDataScanV4 data)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onScan4(data)));
        }

        /// <summary>
        /// Same as onScan3 for version-4 scans.
        /// </summary>
        private void onScan4(InstrumentDataScanV4 scan4)
        {
            var instrument = scan4.instrument;

            PointCloudInstrument pcInstrument = getInstrumentNode(instrument.getTypeSeq()) as PointCloudInstrument;
            if (pcInstrument == null) { return; }

            registerPackageArrived(pcInstrument, instrument.SecondsSinceEpoch);

            pcInstrument?.SetMounting(instrument.mnt_x, instrument.mnt_y, instrument.mnt_z);
            pcInstrument?.SetMountingAngles(instrument.mnt_roll, instrument.mnt_pitch, instrument.mnt_heading);
            pcInstrument?.AddScan(scan4);
            crp2livedata(instrument);
        }

        internal void OnPipetrackerFromWorkerThread(PipeInstrumentData pipeData)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onPipetracker(pipeData)));
        }
        
        /// <summary>
        /// Ignored when no Pipetracker with this type_seq exists; otherwise the mounting is updated
        /// before the package is handled.
        /// </summary>
        private void onPipetracker(PipeInstrumentData pipeData)
        {
            Pipetracker pipetracker = getInstrumentNode(pipeData.cd.getTypeSeq()) as Pipetracker;
            if (pipetracker == null) { return; }

            registerPackageArrived(pipetracker, pipeData.cd.SecondsSinceEpoch);

            pipetracker.SetMounting(pipeData.cd.mnt_x, pipeData.cd.mnt_y, pipeData.cd.mnt_z);
            pipetracker.SetMountingAngles(pipeData.cd.mnt_roll, pipeData.cd.mnt_pitch, pipeData.cd.mnt_heading);

            pipetracker.handlePackage(pipeData);

            crp2livedata(pipeData.cd);
        }

        /// <summary>
        /// Returns the CRP child, creating it on demand: it is named, coloured, given a GUID
        /// derived from the parent, sorted into place and linked to its own position and attitude
        /// properties. Vehicle is resolved first, which can create the vehicle.
        /// </summary>
        public CRP getCRP(bool create)
        {
            var v = Vehicle;

            CRP crp = base.getSelectable<CRP>();
            if (crp != null) { return crp; }
            if (!create) { return null; }

            crp = new CRP();
            crp.EModel.Name = "CRP";
            crp.ShowName = false;
            crp.WPColor = CoreColors.Yellow;
            AddChild(crp);
            crp.SetGUID(GenerateGuidFromParent(crp));
            m_Children.Sort(new NaviScanSorter());
            Refresh();

            crp.SetEastingLink(crp, nameof(CRP.Easting));
            crp.SetNorthingLink(crp, nameof(CRP.Northing));
            crp.SetDepthLink(crp, nameof(CRP.Depth));
            crp.SetGyroLink(crp, "Gyro");
            crp.SetRollLink(crp, nameof(CRP.Roll));
            crp.SetPitchLink(crp, nameof(CRP.Pitch));

            return crp;
        }

        /// <summary>
        /// Linear search of direct children by type_seq.
        /// </summary>
        private InstrumentNode getInstrumentNode(int type_seq)
        {
            foreach (var child in m_Children)
            {
                var node = child as InstrumentNode;
                if (node is InstrumentNode && node.type_seq == type_seq) { return node; }
            }
            return null;
        }



        /// <summary>
        /// Creates an instrument node for a project-info entry, named without any "F:" prefix and
        /// given a GUID from this node's name, its name and type_seq, then re-sorts the children.
        /// Unknown sensor types give null.
        /// </summary>
        private InstrumentNode createNode(int type_seq, string name)
        {
            InstrumentNode ManNode = createInstance(type_seq, name);
            if (ManNode == null) { return null; }
            ManNode.type_seq = type_seq;

            ManNode.EModel.Name = extractname(name);

            this.AddChild(ManNode);
            Guid guidId = GenerateGuidFromParent(ManNode, type_seq);
            ManNode.SetGUID(guidId);

            m_Children.Sort(new NaviScanSorter());
            this.Refresh();
            return ManNode;
        }

        private static string extractname(string id)
        {
            if (id.StartsWith("F:")) { return id.Substring(2); }
            return id;
        }

        /// <summary>
        /// The sensor type is the high byte of type_seq; side-scan entries whose name starts with
        /// "F:" become Wedge nodes.
        /// </summary>
        private InstrumentNode createInstance(int type_seq, string name)
        {
            NaviScanCommunication.NaviScanPackages.NSSensorType type = (NaviScanCommunication.NaviScanPackages.NSSensorType)(type_seq >> 8);
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSGpsTimeSensor) { return new GpsTime(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSEchoSounderSensor) { return new Echosounder(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSLaserSensor) { return new Laser(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSGyroSensor) { return new Gyro(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSMotionSensor) { return new Motion(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSPositionSensor) { return new Position(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSBathySensor) { return new Bathy(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSPipeTrackerSensor) { return new Pipetracker(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSMagnetometerSensor) { return new MagnetometerInstrument(); }
            if (type == NaviScanCommunication.NaviScanPackages.NSSensorType.NSSideScanSensor)
            {
                if (name.StartsWith("F:")) { return new Wedge(); }
                return new SideScanInstrument();
            }

            return null;
        }

        internal void OnBathyFromWorkerThread(CommonInstrumentData bathyData)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => onBathy(bathyData)));
        }
        
        /// <summary>
        /// Publishes CRP depth, sensor altitude and numpoints × 0.01 as cable length (1234 gives
        /// 12.34) under the node itself, not Provider.
        /// </summary>
        private void onBathy(CommonInstrumentData bathyData)
        {
            AlertAbout.Info("8239645_" + bathyData.sensorType + "_" + bathyData.sensorSeq, $"{NaviScanPackages.getSensorType((int)bathyData.sensorType)} {bathyData.sensorSeq}");
            InstrumentNode insNode = getInstrumentNode(bathyData.getTypeSeq());
            if (insNode == null) { return; }
            registerPackageArrived(insNode, bathyData.SecondsSinceEpoch);

            DateTime dTime = bathyData.TimeUTC;
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithXYUnit(insNode, bathyData.crp_depth, "Depth", "Bathy", dTime);
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithXYUnit(insNode, bathyData.sensor_altitude, "Altitude", "Bathy", dTime);
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithXYUnit(insNode, bathyData.numpoints * 0.01, "Length", "Cable out", dTime);
        }

        internal void OnGyroFromWorkerThread(CommonInstrumentData gyroData)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => OnGyro(gyroData)));
        }

        private void OnGyro(CommonInstrumentData gyroData)
        {
            AlertAbout.Info("67354211_" + gyroData.sensorType + "_" + (gyroData.sensorSeq + 1), $"{NaviScanPackages.getSensorType((int)gyroData.sensorType)} {gyroData.sensorSeq}");
            InstrumentNode insNode = getInstrumentNode(gyroData.getTypeSeq());
            if (insNode == null) { return; }
            registerPackageArrived(insNode, gyroData.SecondsSinceEpoch);

            var dTime = gyroData.TimeUTC;
            _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? insNode, gyroData.crp_gyro, "Gyro", "Motion", "°", dTime);
        }

        internal void OnMotionFromWorkerThread(CommonInstrumentData motionData)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => OnMotion(motionData)));
        }
        
        private void OnMotion(CommonInstrumentData motionData)
        {
            AlertAbout.Info("78609032_" + motionData.sensorType + "_" + motionData.sensorSeq, $"{NaviScanPackages.getSensorType((int)motionData.sensorType)} {motionData.sensorSeq}");
            InstrumentNode insNode = getInstrumentNode(motionData.getTypeSeq());
            if (insNode == null) { return; }
            registerPackageArrived(insNode, motionData.SecondsSinceEpoch);

            var dTime = motionData.TimeUTC;
            _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? insNode, motionData.crp_roll, "Roll", "Motion", "°", dTime);
            _globalSingletonWrapper.GetLiveDataHandler().AddData(Provider ?? insNode, motionData.crp_pitch, "Pitch", "Motion", "°", dTime);
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithZUnit(Provider ?? insNode, motionData.sensor_heave, "Heave", "Motion", dTime);

        }

        protected internal virtual void OnInstrumentDataPositionFromWorkerThread(CommonInstrumentData cd)
        {
            _globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => OnInstrumentDataPosition(cd)));
        }
        
        /// <summary>
        /// Publishes the mounted sensor's position in project coordinates, then updates the CRP.
        /// </summary>
        private void OnInstrumentDataPosition(CommonInstrumentData cd)
        {
            AlertAbout.Info("67355709_" + cd.sensorType + "_" + cd.sensorSeq, $"{NaviScanPackages.getSensorType((int)cd.sensorType)} {cd.sensorSeq}");
            MountedInstrument insNode = getInstrumentNode(cd.getTypeSeq()) as MountedInstrument;
            if (insNode == null) { return; }
            registerPackageArrived(insNode, cd.SecondsSinceEpoch);

            insNode.SetMounting(cd.mnt_x, cd.mnt_y, cd.mnt_z);
            insNode.SetMountingAngles(cd.mnt_roll, cd.mnt_pitch, cd.mnt_heading);
            double crp_e = cd.crp_easting;
            double crp_n = cd.crp_northing;
            double crp_z = cd.crp_depth;
            double crp_roll = cd.crp_roll;
            double crp_pitch = cd.crp_pitch;
            double crp_gyro = cd.crp_gyro;
            double mnt_x = cd.mnt_x;
            double mnt_y = cd.mnt_y;
            double mnt_z = cd.mnt_z;

            EVector3D point = new EVector3D(crp_e, crp_n, crp_z);
            EVector3D sensor_in_c = new EVector3D(mnt_x, mnt_y, mnt_z);
            EVector3D sensor_in_p = new ECoordSystem3D(point, crp_roll, crp_pitch, crp_gyro).TransformC2P(sensor_in_c);
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithXYUnit(insNode, sensor_in_p.x, "Easting", "Motion", cd.TimeUTC);
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithXYUnit(insNode, sensor_in_p.y, "Northing", "Motion", cd.TimeUTC);
            _globalSingletonWrapper.GetLiveDataHandler().AddDoubleWithZUnit(insNode, sensor_in_p.z, "Depth", "Motion", cd.TimeUTC);

            crp2livedata(cd);
        }

        /// <summary>
        /// Null nodes are ignored.
        /// </summary>
        private void registerPackageArrived(InstrumentNode n, double secondsSinceEpoch)
        {
            if (n == null) { return; }
            n.RegisterPackageTick();
        }

        private bool _showNextDialog = false;

        /// <summary>
        /// The flag is set before the request, so the setup reply opens the window.
        /// </summary>
        private void onControlWindow()
        {
            _showNextDialog = true;
            sendMessage(PayloadType.InstrumentControlSetup, "");
        }

        /// <summary>
        /// Attribute layout for online point clouds: scan and beam index as integers, then
        /// backscatter, quality, range and angle as floats, in this order.
        /// </summary>
        public static AttributesInfo GetAttributesInfo()
        {
            EAttribute sI = new EAttributeInt(AttributesInfo.scanIndex);
            EAttribute bI = new EAttributeInt(AttributesInfo.beamIndex);
            EAttribute bs = new EAttributeFloat(AttributesInfo.backscatter);
            EAttribute qu = new EAttributeFloat(AttributesInfo.quality);
            EAttribute ra = new EAttributeFloat(AttributesInfo.range_sec);
            EAttribute an = new EAttributeFloat(AttributesInfo.angle_deg);

            List<EAttribute> attributes = new List<EAttribute>(6) { sI, bI, bs, qu, ra, an };

            return new AttributesInfo(attributes);
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// Updates the CRP from an instrument packet, dropping packets stamped up to 5 s at or
        /// before the last accepted one. After 10.0 s, a packet at 9.0 s is dropped, 10.5 s is
        /// accepted, and 4.0 s (6 s earlier) is accepted as well. Every instrument handler calls
        /// this, so one packet time is applied only once.
        /// </summary>
        private void crp2livedata(CommonInstrumentData cd)
        {
            var crp = getCRP(true);
            if (crp == null) { return; }
            DateTime time = cd.TimeUTC;
            double delta_t = (time - lastt).TotalSeconds;
            if (-5 <= delta_t && delta_t <= 0)
            {
                return;
            }

            lastt = time;
            crp.set(cd);
        }


        /// <summary>
        /// Time of the last packet applied to the CRP.
        /// </summary>
        DateTime lastt = DateTime.MinValue;

        /// <summary>
        /// Falls back to the sensor type name plus seq + 1, so sequence 0 gets suffix 1.
        /// </summary>
        private string getInstrumentName(int type_seq)
        {
            string name;
            if (_naviScanNames.TryGetValue(type_seq, out name))
            {
                return name;
            }

            byte type = (byte)(type_seq >> 8);
            byte seq = (byte)(type_seq & 255);

            string name_from_type = NaviScanPackages.getSensorType((int)type);
            string name_from_seq = (seq + 1).ToString();

            return name_from_type + name_from_seq;
        }

        /// <summary>
        /// Invariant culture for numeric parsing of message values.
        /// </summary>
        CultureInfo ci = CultureInfo.InvariantCulture;
        /// <summary>
        /// Cached vehicle used by the Vehicle getter.
        /// </summary>
        NMReference<NaviScanVehicle> naviscanVehicleRef = new NMReference<NaviScanVehicle>();

        /// <summary>
        /// Project-info names keyed by id; replaced by each reply.
        /// </summary>
        Dictionary<int, string> _naviScanNames = new Dictionary<int, string>();
        /// <summary>
        /// Control-window view; cleared when the view closes.
        /// </summary>
        private readonly NMReference<AutoFormViewNode> _autoFormViewNode = new NMReference<AutoFormViewNode>();

        #endregion
    }
}
