/*
 * Runs the program's network endpoint as a project-tree node. It owns one AlvetroOnline object,
 * turns its connection and packet events into NMOnlineConnection children, and sends each chosen
 * server to the handler for the protocol it advertises. Close and add events are passed to the UI
 * thread through GlobalSingleton.MF.Invoke, and the isDisposed flag set in OnRemoved stops later
 * events from touching the tree. On each timer tick a camera packet goes to children flagged
 * m_bSendMyPosition when the camera has moved. Serialize restores the settings, drops incoming
 * connections and searches again for the servers of the remaining children.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using SelroNor.Forms.AlvetroIO;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using CaltaTec;
using EJoystick;
using NaviModel.DDS;
using NaviModel.DeepLearning;
using NaviModel.OceanBottomNode;
using NaviModel.OnlineConnection;
using NaviModel.Photogrammetry;
using NaviModel.Photogrammetry.Instruments;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using VelodyneLidar;

namespace NaviModel
{
    /// <summary>
    /// Most members filter m_Children by type, because it can also hold lidar clouds and other
    /// selectables added from the context menu.
    /// </summary>
    public class EOnline : ProjectTreeManager
    {
        /// <summary>
        /// Set once in the constructor from "EIVANM_" plus a non-negative Random.Next() value, and
        /// sent as the "O" field of every camera packet built by createCameraPacket.
        /// </summary>
        public string ID;
        /// <summary>
        /// Copied into each ServerSelectForm as DDSEnabled; Serialize does not store it, so each
        /// new instance starts with false.
        /// </summary>
        public bool EnableDDS { get; set; } = false;

        /// <summary>
        /// Delegates to the static s_GetTypeName, so the instance and static forms always return
        /// the same string.
        /// </summary>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Set in OnRemoved and never cleared; the connection-closed and new-connection handlers
        /// return at once when it is true, so they add or remove no children after removal.
        /// </summary>
        private bool isDisposed = false;

        // -----Dump Settings-----
        private bool sendSurvey = false;

        /// <summary>
        /// Lets onConnectionClosed be passed to MF.Invoke together with its TcpConnection argument.
        /// </summary>
        private delegate void onConnectionClosedDel(TcpConnection con);

        /// <summary>
        /// The one network endpoint owned by this node: created in the constructor and set to null
        /// in OnRemoved after disconnect and dispose, which is why many members check it for null
        /// first.
        /// </summary>
        Alvetro.Utils.AlvetroIO.AlvetroOnline online = null;
        public static string s_GetTypeName()
        {
            return "EOnlineV2";
        }

        /// <summary>
        /// Sets isDisposed before disconnectAll, so closed-connection events raised while the
        /// connections shut down are ignored instead of changing the child list.
        /// </summary>
        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            isDisposed = true;
            if (online != null)
            {
                online.disconnectAll();
                online.Dispose();
                online = null;
            }
        }
        /// <summary>
        /// The endpoint is named before its three events are hooked up, so any event already
        /// carries the default name.
        /// </summary>
        public EOnline()
            : base("Online")
        {
            // Each instance gets its own random suffix, so two instances on the same machine send
            // different "O" values.
            ID = "EIVANM_" + new Random().Next().ToString();
            online = new AlvetroOnline();
            online.Name = GetDefaultOnlineName();
            online.onNewConnection += online_onNewConnection;
            online.onConnectionClosed += online_onConnectionClosed;
            online.onPacketReceived += online_onPacketReceived;
        }
        /// <summary>
        /// Adds every received raw packet and its sender to the shared static list that the network
        /// monitor window shows; it runs on whatever thread raises the event.
        /// </summary>
        private void online_onPacketReceived(IPEndPoint remote, AlvetroOnline.onlinePacket pkt)
        {
            EOnlineMonitor.m_NetworkData.Add(new EOnlineMonitor.Packages.Pack(pkt.rawPacket, remote.ToString(), EOnlineMonitor.PackageType.Received));
        }

        /// <summary>
        /// Runs on the UI thread through MF.Invoke. The loop has no break, so if several children
        /// hold the closed connection, the last one found is used. A child set to
        /// AutomaticReconnect is kept and starts reconnecting; any other is removed silently.
        /// </summary>
        private void onConnectionClosed(TcpConnection con)
        {
            OnlineConnection.NMOnlineConnection oc = null;
            for (int q = 0; q < m_Children.Count; q++)
            {
                ENMSelectable osbl = (ENMSelectable)m_Children[q];
                if (osbl is OnlineConnection.NMOnlineConnection)
                {
                    OnlineConnection.NMOnlineConnection osbltemp = (OnlineConnection.NMOnlineConnection)osbl;
                    if (osbltemp.connection == con)
                        oc = osbltemp;
                }
            }

            if (oc != null)
            {
                if (oc.AutomaticReconnect)
                {
                    oc.AutomaticReconnectStart();
                }
                else
                {
                    // The reference is cleared before the silent removal, so the removed child no
                    // longer holds the closed connection.
                    oc.connection = null;
                    RemoveChild(oc, ESelectable.RemoveEvents.SilentRemove);
                }
            }
        }

        /// <summary>
        /// Invoke is synchronous, so the network thread waits until the UI thread has reconnected
        /// or removed the matching child.
        /// </summary>
        private void online_onConnectionClosed(IPEndPoint remote, ITcpConnection con)
        {
            if (isDisposed)
                return;

            GlobalSingleton.MF.Invoke(new onConnectionClosedDel(onConnectionClosed), con);
        }

        /// <summary>
        /// Incoming and outgoing connections both go through the same handler.
        /// </summary>
        private void online_onNewConnection(IPEndPoint remote, ITcpConnection con)
        {
            online_onNewTcpConnection(remote, con);
        }
        /// <summary>
        /// Attaches a new connection to an existing child where possible. Nothing happens when the
        /// connection or its search result is null. For an outgoing connection, a child without a
        /// connection is reused when its remoteIP equals the result's address and either its
        /// remoteName equals the advertised NAME, or its remoteName is "NaviScan_local" and NAME
        /// contains "NaviScan". A child that already has a connection and the same name containing
        /// "NaviScan" causes an error message and no new child.
        /// </summary>
        private void online_onNewTcpConnection(IPEndPoint remote, ITcpConnection con)
        {
            if (isDisposed)
                return;

            if (con == null)
                return;

            AlvetroOnline.searchResult sr = con.GetTargetResult();

            if (sr == null)
                return;

            string remoteName = string.Empty;

            if (con.IsOutgoingConnection())
            {
                // sr was checked for null above, so this test is always true here.
                if (sr != null)
                {
                    remoteName = sr.pkt.getValue("NAME");
                    foreach (object obj in m_Children)
                    {
                        OnlineConnection.NMOnlineConnection noc = obj as OnlineConnection.NMOnlineConnection;
                        if (noc != null)
                        {
                            if(noc?.connection == null)
                            {
                                // Children on other addresses are skipped even when their names
                                // match, so the address must match first.
                                if (!noc.remoteIP.Equals(sr.Address))
                                    continue;
                                if (noc.remoteName.Equals(remoteName))
                                {
                                    noc.attachConnection(con);
                                    return;
                                }

                                // Example: a child with a matching address and remoteName
                                // "NaviScan_local", receiving NAME "NaviScan_PC1", fails the
                                // exact-name test and passes this one, so the connection is
                                // attached to it.
                                if (noc.remoteName.Equals("NaviScan_local") &&
                                    remoteName.Contains("NaviScan"))
                                {
                                    noc.attachConnection(con);
                                    return;
                                }
                            }
                            else
                            {
                                if (noc?.remoteName == remoteName && remoteName.Contains("NaviScan"))
                                {
                                    ShowAlreadyConnectedToNaviScanMessage();
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Reached for every incoming connection and for outgoing ones that matched no child;
            // the new child is added and the tree refreshed on the UI thread.
            OnlineConnection.NMOnlineConnection noc2 = new OnlineConnection.NMOnlineConnection(con);
            GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(AddChild), noc2);
            GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(Refresh), this);

            // Only incoming peers are flagged to receive camera updates. They are sent the current
            // camera position at once and, when sendSurvey is on, the survey data sources.
            if (!con.IsOutgoingConnection())
            {
                noc2.m_bSendMyPosition = true;
                online?.sendToOne(createCameraPacket(GlobalSingleton.glp?.Camera), con);
                publishSurveys(con);
            }
        }

        private void ShowAlreadyConnectedToNaviScanMessage()
        {
            EMessageBox.ShowError("You are already connected to the selected NaviScan\nPlease remove the old connection before connecting again", "Error connecting to NaviScan");
        }

        /// <summary>
        /// This function should be called to create a new NMOnlineConnection object connected via DDS.
        /// </summary>
        private NMOnlineConnection online_onNewNaviScanDDSConnection(string pcName)
        {
            // Returns null after removal; callers treat null as "no connection made" and stop.
            if (isDisposed)
                return null;
            // Any connected NMOnlineConnection child blocks this, whatever its pcName or
            // transport, and the user sees the already-connected error.
            foreach (object obj in m_Children)
            {
                OnlineConnection.NMOnlineConnection noc = obj as OnlineConnection.NMOnlineConnection;
                if (noc != null && noc.IsConnected)
                {
                    ShowAlreadyConnectedToNaviScanMessage();
                    return null;
                }
            }

            // The child is built without a TCP connection and bound to DDS by pcName before it is
            // added to the tree.
            OnlineConnection.NMOnlineConnection noc2 = new OnlineConnection.NMOnlineConnection();
            noc2.AttachDDSConnection(pcName);
            GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(AddChild), noc2);
            GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(Refresh), this);
            return noc2;
        }

        public void publishSurveys(ITcpConnection con)
        {
            if (!sendSurvey)
                return;

            int qi = 0;
            foreach (DBSurvey dbs in GetDataModel().getSelectables<DBSurvey>())
            {
                dbs.ensureRemoteAccess();
                if (dbs.remoteAccess != null)
                {
                    AlvetroOnline.onlinePacket ep = new AlvetroOnline.onlinePacket(AlvetroOnline.packetType.DataSource);
                    ep.setValue("ID", "SURVEY_" + qi.ToString());
                    ep.setValue("TYPE", "DBSurvey");
                    ep.setValue("VER", "1");
                    ep.setValue("URI", "http://" + con.GetLocalEndPoint().Address.ToString() + ":" + dbs.remoteAccess.Port.ToString() + "/" + dbs.EModel.Name);
                    online.sendToOne(ep, con);
                    qi++;
                }
            }
        }

        /// <summary>
        /// Adds the "connect" command to the help that the base class lists.
        /// </summary>
        public override void logWindowHelp(List<ENMSelectable.logHelpItem> Lines)
        {
            base.logWindowHelp(Lines);
            Lines.Add(new ENMSelectable.logHelpItem("connect <ip/host>", "Connect to Alvetro online server"));
        }

        /// <summary>
        /// Handles "connect" with one argument. Only the address of the parsed endpoint is used to
        /// search, and the first server found there is connected. A parse failure returns false; no
        /// endpoint or no server found falls through to the base handler, like every other command.
        /// </summary>
        public override bool logWindowCommand(string command, ENMSelectable.logWindowParams param)
        {
            if (command == "connect" && param.Length == 1)
            {
                IPEndPoint ipep = AlvetroSocket.parseEndpoint(param[0]);
                if (ipep == null)
                    return false;

                if (online != null)
                {
                    AlvetroOnline.searchResult sr = online.SearchServers(ipep.Address).FirstOrDefault();
                    if (sr != null)
                    {
                        online.connect(sr);
                        return true;
                    }
                }
            }
            return base.logWindowCommand(command, param);
        }
        /// <summary>
        /// With bKeepExisting the old child is kept: with no connection, the endpoint connects and
        /// the new-connection handler may attach the result to it by address and name; otherwise
        /// the child's own connection reconnects to the new address and port. The result is that
        /// child's IsConnected read right after, or false if it still has no connection. Without
        /// bKeepExisting the old child is removed silently, but only when the new connect succeeds.
        /// </summary>
        public bool Reconnect(OnlineConnection.NMOnlineConnection oldOnlineConnection, AlvetroOnline.searchResult newSearchResult, bool bKeepExisting = false)
        {
            if (bKeepExisting)
            {
                bool isConnected = false;
                if (oldOnlineConnection.connection == null)
                {
                    online.connect(newSearchResult);
                }
                else
                {
                    oldOnlineConnection.connection.ConnectTCP(new IPEndPoint(newSearchResult.Address, newSearchResult.Port));
                }

                if (oldOnlineConnection.connection != null)
                    isConnected = oldOnlineConnection.connection.IsConnected();
                return isConnected;
            }
            else
            {
                if (online.connect(newSearchResult))
                {
                    RemoveChild(oldOnlineConnection, ESelectable.RemoveEvents.SilentRemove);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IPAddress.Parse throws FormatException for text that is not an IP address; the timeout
        /// defaults to 1000 ms.
        /// </summary>
        public List<AlvetroOnline.searchResult> GetSearchResults(string address, int timeout_ms = 1000)
        {
            return GetSearchResults(IPAddress.Parse(address),  timeout_ms);

        }
        /// <summary>
        /// Returns an empty list instead of null when the endpoint is gone, so callers can always
        /// enumerate the result.
        /// </summary>
        public List<AlvetroOnline.searchResult> GetSearchResults(IPAddress address, int timeout_ms)
        {
            if (online == null)
                return new List<AlvetroOnline.searchResult>();

            return online.SearchServers(new List<IPAddress>() { address }, timeout_ms);
        }

        /// <summary>
        /// shows a form for connecting to another naviModel/sceneserver
        /// </summary>
        public void openConnectDialog()
        {
            // The monitor is registered as a server source only while the dialog is open; it is
            // unregistered before the using block disposes it.
            using (var vm = new PhotogrammetrySecretCommands.BradanexMonitor())
            { 
                ServerSourcesManager.addSource("BradanexMonitor", vm);
                ServerSelectForm ssf = new ServerSelectForm(online);
                ssf.DDSEnabled = EnableDDS;

                // Only a dialog closed with OK leads to a connection attempt for the selected
                // server.
                if (ssf.ShowDialog() == DialogResult.OK)
                    ConnectToServer(ssf.SelectedServer);
                ssf.Dispose();
                ServerSourcesManager.removeSource("BradanexMonitor");
            }
        }

        /// <summary>
        /// Like openConnectDialog, but the list is limited to the given protocols and the selection
        /// is returned. It is null when the dialog is cancelled, and the connection has already
        /// been attempted when it is not null.
        /// </summary>
        public AlvetroOnline.searchResult openFilteredConnectDialog(params AlvetroOnline.Protocols[] allowedProtocols)
        { 

            AlvetroOnline.searchResult selectedServer = null;

            {

                ServerSelectForm ssf = new ServerSelectForm(online);
                ssf.ApplyProtocolFilter(allowedProtocols);
                ssf.DDSEnabled = EnableDDS;

                if (ssf.ShowDialog() == DialogResult.OK)
                { 
                    ConnectToServer(ssf.SelectedServer);
                    selectedServer = ssf.SelectedServer;
                }

                ssf.Dispose();

                return selectedServer;
            }
        }

        /// <summary>
        /// Picks a handler from the server's PROTOCOL value. Both sides are lower-cased, so
        /// "SceneServer" and "sceneserver" go the same way. A server with no PROTOCOL key uses the
        /// plain endpoint connect; an unknown protocol is logged and nothing is connected.
        /// </summary>
        public void ConnectToServer(AlvetroOnline.searchResult server)
        {
            if (server.pkt.keyVal.ContainsKey("PROTOCOL"))
            {
                string protocol = server.pkt.keyVal["PROTOCOL"].ToLower();

                if (protocol == "NaviPacRemoteAccess".ToLower())
                {
                    GetDataModel().DoNewNaviPacConnection(server);

                    // The notification is handed from a background task back to the UI through
                    // MF_Invoke, so NewConnection listeners run on the UI thread, separate from
                    // this call.
                    new TaskFactory().StartNew(() =>
                    {
                        GlobalSingleton.MF_Invoke(() =>
                        {
                            GlobalSingleton.DataModel.Notify(ENMSelectable.NotificationType.NewConnection, this);
                        });
                    });
                }

                else if (protocol == "NaviSuiteDeepLearning".ToLower())
                {
                    DeepLearningConnection.NewDeepLearningConnectionJob(new IPEndPoint(server.Address, server.Port), server.pkt.keyVal["NAME"], true);
                }
                else if (protocol == "NaviSuitePhotogrammetry".ToLower())
                {
                    // A failed provider install is logged in full, and the error box is queued
                    // with BeginInvoke instead of being shown inline.
                    try
                    {
                        PhotogrammetryProviderManager.Instance.InstallNewProvider($"{server.Address.ToString()}:{server.Port}");
                    }
                    catch (Exception e)
                    {
                        GlobalSingleton.LogMessage(e.ToString());
                        GlobalSingleton.MF_BeginInvoke(() => { EMessageBox.ShowError("Server is not avaible", "Photogrammetry error"); });
                    }
                }
                else if (protocol == "vSLAMCamera".ToLower())
                {
                    VSLAMManager.CreateInstrument<ReplayPhotogrammetryCamera>(new VSLAMParams(server.pkt.keyVal["NAME"]));
                }
                else if (protocol == "NaviScan".ToLower())
                {
                    // NaviScan and SceneServer servers take the same path: a TCP connect through
                    // the endpoint, which raises the new-connection handler, then a data-model
                    // notification.
                    online.connect(server);
                    GetDataModel().DoOnNewOnlineConnection(this, server);
                }
                else if (protocol == "SceneServer".ToLower())
                {
                    online.connect(server);
                    GetDataModel().DoOnNewOnlineConnection(this, server);
                }
                else if (protocol == "OceanBottomNodeServer".ToLower())
                {
                    OceanBottomNodeInitializer.InitializeWithUI(new IPEndPoint(server.Address, server.Port));
                }
                else if (protocol == "DDS".ToLower())
                {
                    //Get dds selection:
                    List<EMWCore.Models.EDataWriterInfo> ddsSubscribers = EDDS.DDSParticipantSingleton.Discovery.GetPublishersForTopic("");
                    // Only publishers whose host prefix equals the server's "PC" value become
                    // rows, each holding topic name and topic type.
                    List<List<string>> entrySource = new List<List<string>>();
                    foreach (var ddsInfo in ddsSubscribers)
                    {
                        // The prefix is the text before the first '/'. When the name has no '/'
                        // (Split returns the whole name) or begins with one, it becomes
                        // "DDS_DEFAULT". Example: "Host1/Scan" gives "Host1", and "Scan" gives
                        // "DDS_DEFAULT".
                        var PC = ddsInfo.TopicName.Split('/')[0];
                        if (PC == string.Empty || PC == ddsInfo.TopicName)
                            PC = "DDS_DEFAULT";

                        if (PC != server.pkt.keyVal["PC"])
                            continue;
                        entrySource.Add(new List<string>() { ddsInfo.TopicName, ddsInfo.TopicType });
                    }

                    List<string> ddsColumns = new List<string>();
                    ddsColumns.Add("Topic Name");
                    ddsColumns.Add("Topic Type");
                    string ddsMessage = "Select Publisher(s)";
                    ColumnHeaderAutoResizeStyle ddsResizeStyle = ColumnHeaderAutoResizeStyle.None;
                    // Columns are sized to their content only when there are rows to measure.
                    if (entrySource.Count > 0)
                        ddsResizeStyle = ColumnHeaderAutoResizeStyle.ColumnContent;

                    ListSelectWindow ddsPublisherSelectionWindow = new ListSelectWindow(ddsColumns, entrySource, true, ddsMessage, 0, ddsResizeStyle);
                    // Known scan types are ticked before the dialog opens, so the user can accept
                    // them directly.
                    SelectNaviScanSupportedItems(ddsPublisherSelectionWindow);
                    if (ddsPublisherSelectionWindow.ShowDialog() != DialogResult.OK)
                        return;
                    // Only the type of the first selected row decides the route. A scan output
                    // type sends every selected row to one new DDS-backed child, which is dropped
                    // if another child is already connected. Any other type connects each selected
                    // row separately through DDSConnection.
                    if (ddsPublisherSelectionWindow.selectedItems[0][1].Contains("NaviScanOutput"))
                    {
                        string pcName = server.pkt.keyVal["PC"];
                        NMOnlineConnection noc = online_onNewNaviScanDDSConnection(pcName);
                        if (noc == null)
                            return;
                        noc.SubscribeToPublishers(ddsPublisherSelectionWindow.selectedItems.Select(item => new EMWCore.Models.EDataWriterInfo() { TopicName = item[0], TopicType = item[1] }));
                    }
                    else
                    {
                        foreach (var item in ddsPublisherSelectionWindow.selectedItems)
                        {
                            DDSConnection.ConnectToSubscriber(item[0], item[1]);
                        }
                    }
                }
                else
                {
                    GlobalSingleton.LogError("Failed to connect with protocol: " + server.pkt.keyVal["PROTOCOL"]);
                    return;
                }
            }
            else
            {
                // Fall back to legacy connection mechanism
                online.connect(server);
            }
        }

        /// <summary>
        /// Acts only when the first row's type contains "NaviScanOutput", then ticks each row whose
        /// type exactly equals one of the two listed names. Other rows keep their current check
        /// state.
        /// </summary>
        private void SelectNaviScanSupportedItems(ListSelectWindow ddsPublisherSelectionWindow)
        {
            List<string> naviScanTypes = new List<string>() { "ALVETRO::NaviScanOutput::CommonInstrumentData_t", "ALVETRO::NaviScanOutput::ScanV4_t" };
            ListSelectControl listSelectControl = ddsPublisherSelectionWindow.getListSelectControl();
            if (listSelectControl.listView1.Items.Count > 0 && listSelectControl.listView1.Items[0].SubItems[1].Text.Contains("NaviScanOutput"))
                for (int i = 0; i < listSelectControl.listView1.Items.Count; i++)
                {
                    if (naviScanTypes.Contains(listSelectControl.listView1.Items[i].SubItems[1].Text))
                        listSelectControl.listView1.Items[i].Checked = true;
                }
        }

        /// <summary>
        /// Gives "NaviModel_" followed by the machine name. It serves as the stored default, and as
        /// the value when an empty name is set through OnlineName.
        /// </summary>
        private static string GetDefaultOnlineName()
        {
            string hostname = System.Environment.MachineName;

            return "NaviModel_" + hostname;
        }

        /// <summary>
        /// One method for both directions, using ref locals. When saving, the locals are filled
        /// from the endpoint first; when loading, the stored values or these defaults are written
        /// back. The repository name is refreshed in both directions. After loading, children are
        /// cut down to outgoing connections and each one searches again for its server.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            string OnlineName = "";
            bool AllowMonitors = false;
            if (ser.IsSaving())
            {
                OnlineName = online?.Name ?? "";
                AllowMonitors = online?.AllowConnections ?? false;
            }

            ser.SerializeString(ref OnlineName, "OnlineName", GetDefaultOnlineName());
            AssignOnlineRepoName();
            ser.SerializeBool(ref sendSurvey, "SendSurvey", false);
            ser.SerializeBool(ref AllowMonitors, "AllowMonitors", false);
            if (ser.IsLoading())
            {
                // Assigned straight to the endpoint, not through the OnlineName property, so that
                // setter's child-count and AllowConnections checks do not apply while loading.
                online.Name = OnlineName;
                online.AllowConnections = AllowMonitors;
                /* reconnect connections
                 * First remove all incoming connections
                 * Second Try to reconnect to the ones that survived 
                 */
                List<ENMSelectable> OutgoingOnlineConnections = new List<ENMSelectable>();
                // The list collects children whose IsOutgoingConnection is false. They are removed
                // in a second loop because removing them here would change m_Children while it is
                // being enumerated.
                foreach (ENMSelectable o in m_Children)
                {
                    if ((o) is OnlineConnection.NMOnlineConnection)
                    {
                        if (!(o as OnlineConnection.NMOnlineConnection).IsOutgoingConnection)
                        {
                            OutgoingOnlineConnections.Add(o);
                        }
                    }
                }
                // Remove all incoming online connections
                foreach (ENMSelectable osbl in OutgoingOnlineConnections)
                {
                    // A child that CanRemoveChild refuses stays, and the reconnect loop below
                    // tries it as well.
                    if (CanRemoveChild(osbl))
                    {
                        RemoveChild(osbl, ESelectable.RemoveEvents.SilentRemove);
                    }
                }
                // Each remaining connection child asks for a new connection; attaching it happens
                // later in the new-connection handler when the server answers.
                for (int q = 0; q < m_Children.Count; q++)
                {
                    ENMSelectable osbl = (ENMSelectable)m_Children[q];
                    if (osbl is OnlineConnection.NMOnlineConnection)
                    {
                        OnlineConnection.NMOnlineConnection osbltemp = (OnlineConnection.NMOnlineConnection)osbl;
                        ReconnectOnlineConnection(osbltemp);
                    }
                }
            }
        }

        /// <summary>
        /// Connects to the first server found at the child's remoteIP whose logicName equals
        /// remoteName, or, for the "NaviScan_local" name, any logicName containing "NaviScan". If
        /// none matches, it asks SearchServer for the exact address and name. If that also fails,
        /// it logs the servers found at that address and then those from a full search. connect's
        /// return value is not checked, so connected only records that a connect was started.
        /// </summary>
        public void ReconnectOnlineConnection(OnlineConnection.NMOnlineConnection oc)
        {
            // Reconnect to NaviScan_local by default
            // Just in case attaching to server does not work. This will work.
            bool connected = false;
            List<AlvetroOnline.searchResult> results = online.SearchServers(oc.remoteIP);
            foreach (AlvetroOnline.searchResult sr in results)
            {
                if (sr.Address.Equals(oc.remoteIP))
                {
                    if (oc.remoteName.Equals(sr.logicName) || (oc.remoteName.Equals("NaviScan_local") &&
                      sr.logicName.Contains("NaviScan")))
                    {
                        GlobalSingleton.LogMessage(string.Format("EOnline Compatibility found SceneServer: {0} - {1}", sr.Address, sr.logicName));
                        online.connect(sr);
                        connected = true;
                        break;
                    }
                }
            }

            if (!connected)
            {
                AlvetroOnline.searchResult sr2 = online.SearchServer(oc.remoteIP, oc.remoteName);
                if (sr2 != null)
                {
                    GlobalSingleton.LogMessage(string.Format("EOnline: Connecting to SceneServer: {0} - {1}", sr2.Address, sr2.logicName));
                    online.connect(sr2);
                    connected = true;
                }
                else
                {
                    GlobalSingleton.LogMessage(string.Format("EOnline: Could not find SceneServer: {0} - {1}", oc.remoteIP, oc.remoteName));
                    GlobalSingleton.LogMessage("EOnline - Available SceneServers on taget IP:");
                    foreach (var res in results)
                    {
                        GlobalSingleton.LogMessage(string.Format("\t{0} - {1}", res.Address, res.logicName));
                    }
                    var all = online.SearchServers();
                    GlobalSingleton.LogMessage("EOnline - All Available SceneServers:");
                    foreach (var server in all)
                    {
                        GlobalSingleton.LogMessage(string.Format("\t{0} - {1}", server.Address, server.logicName));
                    }
                }
            }
        }

        /// <summary>
        /// When a new project loads, the current monitor setting is applied again;
        /// SetAllowConnections also updates the repository name from the new project's survey.
        /// </summary>
        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
            {
                SetAllowConnections(online.AllowConnections);
            }
            base.Notify(nEvent, o);
        }

        /// <summary>
        /// Runs only while monitors are allowed. DirtyCheck, under the key "campos", tracks the
        /// camera target and both angles, and a camera packet is sent only when it reports a change
        /// and a camera exists. The base timer always runs afterwards.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (online?.AllowConnections ?? false)
            {
                ECamera cam = GlobalSingleton.glp?.Camera;

                DirtyCheck dirty = DirtyCheck.begin(this, "campos");
                dirty.add(cam?.TargetENZ_cm);
                dirty.add(cam?.XAngle_deg);
                dirty.add(cam?.ZAngle_deg);
                if (dirty.isDirty())
                {
                    if (cam != null)
                    {
                        AlvetroOnline.onlinePacket packet = createCameraPacket(cam);
                        BrodcastSceneServerMessage(packet);
                    }
                }
            }
            return base.OnTimer(ticks);
        }

        /// <summary>
        /// The toggle label shows the action it will take: "Allow Monitors" when the endpoint is
        /// missing or not accepting connections, "Disallow Monitors" otherwise.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            string AllowMonitorsDesc = "Disallow Monitors";
            if ((online == null) || !online.AllowConnections)
            {
                AllowMonitorsDesc = "Allow Monitors";
            }
            ContextWrap wrap = new ContextWrap(this, items);
            wrap.add(AllowMonitorsDesc, OnToggleMonitors);
            wrap.add("Connect", openConnectDialog);
            wrap.add("Network Monitor Spy", onNetworkMonitorSpy);
            wrap.add("Add VelodyneLidar", onAddVelodyneLidar);
        }

        /// <summary>
        /// Shows Network monitor of alvetroOnline
        /// </summary>
        private void onNetworkMonitorSpy()
        {
            // The window is opened modeless and owned by the main form. It reads the shared static
            // packet list, which every instance adds to.
            NetworkMonitorWindow window = new NetworkMonitorWindow(EOnlineMonitor.m_NetworkData);
            window.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// The repository name is updated before the permission changes, so the endpoint carries
        /// the current survey's name from then on.
        /// </summary>
        public void SetAllowConnections(bool allow)
        {
            AssignOnlineRepoName();
            online.AllowConnections = allow;
        }

        private void OnToggleMonitors()
        {
            SetAllowConnections(!online.AllowConnections);
        }
        private void onAddADCP()
        {
            // init runs before the child is added without logging, and Refresh then updates the
            // tree.
            NMADCP adcp = new NMADCP();
            adcp.init();
            AddChildNoLog(adcp);
            Refresh();
        }

        /// <summary>
        /// The lidar child needs a protocol spec found by device detection on the connect form.
        /// When the form is accepted but nothing was detected, an error is shown and no child is
        /// added.
        /// </summary>
        public void onAddVelodyneLidar()
        {
            VelodyneLidarConnectForm _connectForm = new VelodyneLidarConnectForm(this);

            if (_connectForm.ShowDialog(GlobalSingleton.MF))
            {
                if (_connectForm.protocol_spec == null)
                {
                    EMessageBox.ShowError("No devices were detected. A Velodyne needs to be detected, to determine the protocol.", "Cannot add lidar cloud");
                    return;
                }
                ESelectable esel = new NMLidarPointCloud(
                    _connectForm.device_ip_port,
                    _connectForm.protocol_spec);
                GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(AddChild), esel);
                GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(Refresh), this);
            }
        }

        /// <summary>
        /// Copies the current survey's model name to the endpoint's repoName, or "(none)" when no
        /// survey is open.
        /// </summary>
        private void AssignOnlineRepoName()
        {
            BaseSurvey survey = GlobalSingleton.DataModel.GetSurvey();
            if (survey == null)
            {
                online.repoName = "(none)";
                return;
            }

            online.repoName = survey.EModel.Name;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Online");
            dgc.addInt("Connections", "Connections", "", 1, "number of out going online connections. Number of incoming connections such as Eventing are excluded.");
            // The name field is read-only while the endpoint has any connection; the grid reads
            // and writes it through the OnlineName property.
            dgc.addString("Online Name", "OnlineName", "Online descriptor for current instance of NaviModel (default=NaviModel_<PC name>). Value can only be changed when no connections exists and Disallow Monitors are enabled.").setReadOnly(online?.connections?.Count > 0);
            dgc.addBool("Send Survey Data", "sendSurvey", "Allow clients to see current surveys");
        }

        /// <summary>
        /// Returns "NA" when the endpoint is gone. A new value is ignored while any child exists or
        /// monitors are allowed. An empty string is replaced by GetDefaultOnlineName.
        /// </summary>
        [Browsable(false)]
        public string OnlineName
        {
            get
            {
                if (online != null)
                    return online.Name;
                else
                    return "NA";
            }
            set
            {
                if (m_Children.Count != 0)
                {
                    return;
                }
                if (online.AllowConnections)
                {
                    return;
                }
                String tmpStr = value;
                if (tmpStr.CompareTo(String.Empty) == 0)
                {
                    tmpStr = GetDefaultOnlineName();
                }
                online.Name = tmpStr;
            }
        }

        /// <summary>
        /// Counts every connection the endpoint holds, or 0 when it is gone.
        /// </summary>
        [Browsable(false)]
        public int Connections
        {
            get
            {
                if (online == null)
                    return 0;
                return online.connections.Count;
            }
        }

        /// <summary>
        /// Returns true once the packet is handed to the endpoint, so the result shows only whether
        /// an endpoint existed. Unlike the broadcast overload, this send is not added to the
        /// monitor list.
        /// </summary>
        public bool SendPacket(AlvetroOnline.onlinePacket package, IPEndPoint remote)
        {
            if (online == null)
                return false;
            online.sendToOne(package, remote);
            return true;
        }

        /// <summary>
        /// Sends to every connection of the endpoint and adds the packet to the monitor list with
        /// the sender label "Broadcast".
        /// </summary>
        public bool SendPacket(AlvetroOnline.onlinePacket package)
        {
            if (online == null)
                return false;
            online.sendToAll(package);
            EOnlineMonitor.m_NetworkData.Add(new EOnlineMonitor.Packages.Pack(package.createPacket(), "Broadcast", EOnlineMonitor.PackageType.Send));
            return true;
        }

        /// <summary>
        /// Builds a position packet from the camera and returns null when the endpoint, camera or
        /// data model is missing. Centimetres are turned into metres: a target of (123456, 7890,
        /// -250) cm gives E 1234.56, N 78.9, Z -2.5. P is XAngle_deg minus 90, so 90 degrees gives
        /// 0, and G is ZAngle_deg unchanged.
        /// </summary>
        private AlvetroOnline.onlinePacket createCameraPacket(ECamera cam)
        {
            if (online == null)
                return null;

            if (cam == null)
                return null;

            DataModel dm = GetDataModel();
            if (dm == null)
                return null;


            EVector3D loc = cam.TargetENZ_cm;
            double E = cam.TargetENZ_cm.X / 100.0;
            double N = cam.TargetENZ_cm.Y / 100.0;
            double Z = cam.TargetENZ_cm.Z / 100.0;

            // int.MinValue marks "no runline", so the three runline fields are left out unless the
            // KP provider replaced it.
            double KP = int.MinValue;
            double distanceToLine = 0;
            double timeToLine = 0;
            string minStr = "";

            double Gimbal = cam.ZAngle_deg;
            double Pan = cam.XAngle_deg - 90;


            NMRunline kp = dm.GetKpProvider();
            if (kp != null)
            {
                EVector3D best = new EVector3D();
                // Gets the metre position in 2D, returns KP and fills timeToLine and
                // distanceToLine by reference; these are sent with three decimals as DOL and DAL.
                KP = kp.positionToEverything(new EVector3D(E, N), ref best, ref timeToLine, ref distanceToLine);
            }
            // The time lookup gets the position in centimetres, not the metre values used above; T
            // is added only when it gives something other than DateTime.MinValue.
            DateTime utc = dm.getTimeForPosition(loc, false);
            if (utc != DateTime.MinValue)
            {
                minStr = utc.ToString("yyyy.MM.dd_HH:mm.ss.fff");
            }

            AlvetroOnline.onlinePacket packet = new AlvetroOnline.onlinePacket(AlvetroOnline.packetType.Continuous_Position);
            packet.setValue("O", ID);
            packet.setDoubleValue("E", E);
            packet.setDoubleValue("N", N);
            packet.setDoubleValue("Z", Z);
            packet.setDoubleValue("G", Gimbal);
            packet.setDoubleValue("P", Pan);
            if (KP != int.MinValue)
            {
                packet.setDoubleValue("KP", KP, "F3");
                packet.setDoubleValue("DAL", distanceToLine, "F3");
                packet.setDoubleValue("DOL", timeToLine, "F3");
            }
            if (minStr != "")
                packet.setValue("T", minStr);

            return packet;
        }

        /// <summary>
        /// Sends only to children flagged m_bSendMyPosition, each over its own connection. The
        /// packet is added to the monitor list as "Broadcast" even when the endpoint is gone and
        /// nothing was sent.
        /// </summary>
        public void BrodcastSceneServerMessage(AlvetroOnline.onlinePacket package)
        {
            if (online != null)
            {
                foreach (OnlineConnection.NMOnlineConnection no in m_Children.OfType<OnlineConnection.NMOnlineConnection>())
                {
                    if (no.m_bSendMyPosition)
                    {
                        online.sendToOne(package, no.connection);
                    }
                }
            }
            EOnlineMonitor.m_NetworkData.Add(new EOnlineMonitor.Packages.Pack(package.createPacket(), "Broadcast", EOnlineMonitor.PackageType.Send));
        }

        /// <summary>
        /// Handles each dropped string that starts with the scene-server protocol prefix. It is
        /// marked as loaded before parsing, so it counts as handled even if connecting fails. The
        /// text is turned into a search result and connected, a message box explains a failed
        /// connect or an unresolved server, and exceptions are only logged.
        /// </summary>
        protected override void OnDrop_obsolete(EDropInfo dropInfo)
        {
            for (int q = 0; q < dropInfo.vFiles.Length; q++)
            {
                string s = dropInfo.vFiles[q];
                if (s.StartsWith(EOnlineSceneServerConnection.SceneServerProtocolIdentifyer))
                {
                    GlobalSingleton.LogMessage("SceneServer Drop Connect: " + s);
                    dropInfo.vLoadedFiles[q] = true;
                    try
                    {
                        EOnlineSceneServerConnection esc = new EOnlineSceneServerConnection(s);
                        AlvetroOnline.searchResult sr = esc.toIPEndPointSearchResult();
                        if (sr != null)
                        {
                            if (!online.connect(sr))
                            {
                                EMessageBox.Show("Unable to connect using the argument \"" + s + "\". No SceneServer Available", "SceneServer Connection");
                                GlobalSingleton.LogMessage("SceneServer " + s + " could not connect. Connection failed.");
                            }
                        }
                        else
                        {
                            EMessageBox.Show("No servers available. Unable to connect using the argument \"" + s + "\". (Example: sceneserver://10.10.100.11:54321 or sceneserver://10.10.100.11:54321/NaviCat)", "SceneServer Connection");
                            GlobalSingleton.LogMessage("SceneServer " + s + " could not connect. No Servers available.");
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalSingleton.LogMessage(string.Format("SceneServer drop Error: {0}\n {1}", s, e));
                    }
                }
            }
        }
    }
}
