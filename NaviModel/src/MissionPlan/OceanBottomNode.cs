/*
 * Acts as the mission-control hub for a group of vehicles: it owns a TCP message connection,
 * builds one rover coordinator and mission manager per vehicle, and relays operator commands and
 * vehicle status between them. Initialization picks vehicles whose ObjectNo is 20 to 29 from the
 * shared data model, wires each to an OceanBottomNodeRov and a mission manager, and opens the
 * mission-plan view. Incoming messages arrive through events on the connection's interpreter; each
 * handler finds the matching rover by vehicle ID and updates its state. Outgoing commands are
 * arrays of fields sent through SendMessageNMEA. Optional callbacks run on the UI thread once the
 * vehicle acknowledges the command ID.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using NaviModel.ActionItems;
using static NaviModel.DataModel;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.MissionPlan.Testing;
using NaviModel.OceanBottomNode;
using NaviModel.RovMission;
using NaviModel.Vehicles;
using NaviModel.Waterfall;
using Newtonsoft.Json;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using Window = System.Windows.Window;
using OpenTK;
using static NaviModel.ActionItems.ActionItem;

namespace NaviModel.MissionPlan
{
    public class OceanBottomNode : ENMSelectable
    {
        public bool ManualMode = false;

        /// <summary>
        /// Opens a temporary connection to uri and waits up to 10 seconds for it to connect,
        /// polling every 100 ms. The vessel list is read before that wait, and the result depends
        /// only on that list: false with a message when it is null or empty, true otherwise. The
        /// connection state after the wait does not change the result. The temporary connection is
        /// closed on both paths.
        /// </summary>
        public static bool areWeReadyForInitializing(EUri uri, out string errorMessage)
        {
            errorMessage = "";
            RalnotraNetworkConnection networkConnection = new RalnotraNetworkConnection();
            networkConnection.uri = uri;
            networkConnection.Connect();

            var existingATs = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>();

            Task.Run(() =>
            {
                DateTime startTime = DateTime.Now;
                while (!networkConnection.IsConnected && DateTime.Now.Subtract(startTime).TotalSeconds < 10)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }).Wait();

            if (existingATs ==null || existingATs.Count == 0)
            {
                errorMessage = "No AUV's in NaviSuite connection";
                networkConnection.Disconnect();
                return false;
            }

            networkConnection.Disconnect();
            return true;
        }

        /// <summary>
        /// Sets up the same vehicle tree as Initialize but takes the address from auvUri and
        /// reports failure through errorMessage rather than a message box. When manual is true,
        /// coordinators are not attached to the coordinator manager and no mission-plan view is
        /// added; the mission managers are still created.
        /// </summary>
        public bool InitializeWithoutDebug(EUri auvUri, bool manual, out string errorMessage)
        {
            errorMessage = string.Empty;
            EModel.Name = "AUV mission manager";
            // Subscriptions go onto the connection held at this point; ConnectTCP below replaces
            // that connection and subscribes again on the new one.
            this.InitializeSubscriptions();

            this.uri = auvUri;
            this.ConnectTCP(this.uri);
            {
                var existingATs = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>();
                // Without the connection node there is no vessel list, so setup stops before
                // anything is added under this node.
                if (existingATs == null)
                {
                    errorMessage = "Not possible to start Ocean Bottom Node control center without Navipac connection";
                    return false;
                }

                // Only vessels with ObjectNo 20 to 29 inclusive are treated as vehicles; for
                // example, 19 and 30 are excluded.
                List<Vessel> aUVs = existingATs?.Where(o => o.ObjectNo > 19 && o.ObjectNo < 30).ToList();

                // The flag passed here is the inverse of manual, so automatic setup passes true.
                var coordinator = GlobalSingleton.DataModel.GetManager<RovCoordinatorManager>(!manual);
                // This single empty list instance is assigned to every manager created in the loop
                // below.
                var standardBehaviors = new List<MissionBehavior>();

                foreach (var v in aUVs)
                {
                    var rovCoordinator = new OceanBottomNodeRov() { OceanBottomNodeVessel = v };
                    if (!manual)
                    {
                        rovCoordinator.EModel.Name = v?.Name + " Coordinator";
                        rovCoordinator.EModel.Name = v?.Name + " Coordinator";
                        coordinator?.AddChild(rovCoordinator);
                    }
                    var myMissionManager = new OceanBottomNodeMissionManager(rovCoordinator);
                    // Each manager points at the same host and port as this node's own connection,
                    // taken from auvUri.
                    myMissionManager.VesselConfiguration = new VesselConfiguration()
                    {
                        IPAddress = auvUri.Host,
                        Port = auvUri.Port,
                        InstrumentConfigurationFileName = "SaberToothV1.xml",
                        MissionType = typeof(OceanBottomNodeMission)
                    };
                    myMissionManager.templateBehaviors = standardBehaviors;
                    // Initialize receives the configuration assigned just above, so it has to come
                    // after that assignment.
                    myMissionManager.Initialize(myMissionManager.VesselConfiguration);

                    myMissionManager.EModel.Name = v?.Name;
                    this.AddChild(myMissionManager);
                }

                if (!manual)
                {
                    var missionPlanView = new OceanBottomNodeTreeViewViewNode(this);
                    missionPlanView.EModel.Name = "Mission Plan";
                    GlobalSingleton.DataModel.GetViews().AddChild(missionPlanView);
                }

                // toggleForm is only called while the window is hidden, so an already visible
                // window is left open.
                if (!GlobalSingleton.MF._VehicleControlWindow.Visible)
                {
                    GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._VehicleControlWindow);
                }
                // Selecting the first vehicle runs only when at least one matched; FirstOrDefault
                // would give null on an empty list.
                if (aUVs.Count > 0)
                {
                    GlobalSingleton.DataModel.Select(aUVs.FirstOrDefault());
                }
                return true;
            }
        }

        /// <summary>
        /// Automatic setup with a fixed local address: it connects, builds a coordinator and
        /// mission manager per vehicle, adds the mission-plan view, then connects the database
        /// client using settings from the application configuration. With no vessel list it shows a
        /// message and returns early, before the view or the database client is set up.
        /// </summary>
        public void Initialize()
        {
            EModel.Name = "AUV mission manager";
            this.InitializeSubscriptions();

            this.uri = new EUri("tcp://127.0.0.1:7001");
            this.ConnectTCP(this.uri);
            {

                var existingATs = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>();
                if (existingATs == null)
                {
                    EMessageBox.Show("Not possible to start Ocean Bottom Node control center without Navipac connection");
                    return;
                }

                List<Vessel> aUVs = existingATs?.Where(o => o.ObjectNo > 19 && o.ObjectNo < 30).ToList();

                var currProject = GlobalSingleton.DataModel.getSelectable<EProject>();

                // Unlike InitializeWithoutDebug, coordinator is used without a null check, so this
                // path needs the manager to exist.
                var coordinator = GlobalSingleton.DataModel.GetManager<RovCoordinatorManager>(true);
                
                foreach (var v in aUVs)
                {
                    var rovCoordinator = new OceanBottomNodeRov() { OceanBottomNodeVessel = v};
                    rovCoordinator.EModel.Name = v?.Name + " Coordinator";
                    coordinator.AddChild(rovCoordinator);
                    var myMissionManager = new OceanBottomNodeMissionManager(rovCoordinator);
                    myMissionManager.Initialize(myMissionManager.VesselConfiguration);
                    myMissionManager.EModel.Name = v?.Name;
                    this.AddChild(myMissionManager);
                }

                var missionPlanView = new OceanBottomNodeTreeViewViewNode(this);
                missionPlanView.EModel.Name = "Mission Plan";
                GlobalSingleton.DataModel.GetViews().AddChild(missionPlanView);

                // The four database settings come from appSettings; int.Parse throws if
                // ObnDatabasePort is missing or not an integer, and in that case the client is
                // never initialized.
                string userName = ConfigurationManager.AppSettings["ObnDatabaseUser"];
                string password = ConfigurationManager.AppSettings["ObnDatabasePassword"];

                string hostName = ConfigurationManager.AppSettings["ObnDatabaseHost"];
                int port = int.Parse(ConfigurationManager.AppSettings["ObnDatabasePort"]);
                // InitializeOceanBottomNodeClient is async void, so this call returns before the
                // database connection finishes.
                InitializeOceanBottomNodeClient(hostName, port, userName, password);


                if (!GlobalSingleton.MF._VehicleControlWindow.Visible)
                {
                    GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._VehicleControlWindow);
                }
                if (aUVs.Count > 0)
                {
                    GlobalSingleton.DataModel.Select(aUVs.FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// Adds the connection address and the serial-check flag to the property grid.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addIOPort("Connection", ref uri, "Ip address & port for connecting to AUV");
            // The grid edits uri by reference; the value is copied to the live connection object,
            // but that connection is not reconnected here.
            this.NetworkConnection.uri = uri;

            // Bound by field name, so this string has to match the DoSerialCheck field.
            dgc.addBool("Do Serial Number Check", "DoSerialCheck", "");
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            // A newly loaded project can bring a different serialized uri, so the connection is
            // rebuilt from the current value.
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                this.ConnectTCP(this.uri);
            }
        }

        /// <summary>
        /// Closes the connection before detaching the handlers, then lets the base class finish
        /// removal.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            NetworkConnection.Disconnect();
            Unsubscribe();
            base.OnRemoved(mode);
        }

        /// <summary>
        /// Attaches every handler this node uses to the interpreter of the connection currently in
        /// NetworkConnection. Calling it twice on the same interpreter would run each handler twice
        /// per message, which is why ConnectTCP unsubscribes first.
        /// </summary>
        public void InitializeSubscriptions()
        {
            GlobalSingleton.LogMessage("Ralnotra Network Connection subscribed");
            NetworkConnection.ralnotraMessageInterpreter.VehicleConnectionStatusEvent += VehicleConnectionStatusEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.MissionListInformationEvent += MissionListInformationEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.SurveyMissionStatusEvent += SurveyMissionStatusEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.GarageLocationEvent += GarageLocationEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.AcknowledgementOfReceptionEvent += AcknowledgementOfReceptionEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.MissionLoadFailedEvent += MissionLoadFailedEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.MissionListChangedEvent += MissionListChangedEventHandler;
        }

        /// <summary>
        /// Removes the same handlers from the current connection's interpreter; removing a handler
        /// that was never added has no effect in C# events.
        /// </summary>
        public void Unsubscribe()
        {
            GlobalSingleton.LogMessage("Ralnotra Network Connection subscribers unsubscribed");
            NetworkConnection.ralnotraMessageInterpreter.VehicleConnectionStatusEvent -= VehicleConnectionStatusEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.MissionListInformationEvent -= MissionListInformationEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.SurveyMissionStatusEvent -= SurveyMissionStatusEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.GarageLocationEvent -= GarageLocationEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.AcknowledgementOfReceptionEvent -= AcknowledgementOfReceptionEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.MissionLoadFailedEvent -= MissionLoadFailedEventHandler;
            NetworkConnection.ralnotraMessageInterpreter.MissionListChangedEvent -= MissionListChangedEventHandler;
        }

        /// <summary>
        /// Replaces the connection with a new one for uri and moves the event handlers onto it. The
        /// order matters: the old connection is closed first, then NetworkConnection is swapped,
        /// and only then are handlers detached and attached, so they end up on the new interpreter
        /// exactly once.
        /// </summary>
        public void ConnectTCP(EUri uri)
        {
            // Close previous tcp connection
            if (this.NetworkConnection != null)
            {
                this.NetworkConnection.Disconnect();
            }

            this.NetworkConnection = new RalnotraNetworkConnection();

            // Unsubscribe functions before subscribing
            Unsubscribe();
            InitializeSubscriptions();

            // A new EUri is built from the argument instead of storing the caller's object.
            this.NetworkConnection.uri = new EUri(uri);
            this.NetworkConnection.Connect();
        }

        /// <summary>
        /// Sends the fields to the vehicle and, when onAcknowledged is given, starts a wait for the
        /// acknowledgement of the returned command ID. With no connection nothing is sent and no
        /// callback ever runs.
        /// </summary>
        public void SendMessageNMEA(string[] message, string vehicleID, Action onAcknowledged = null, string failedMessage = null)
        {
            if (this.NetworkConnection != null)
            {
                var commandID = this.NetworkConnection.SendMessageNMEA(message, vehicleID);
                if (onAcknowledged != null)
                {
                    waitOnAcknowledgement(onAcknowledged, failedMessage, commandID);
                }
            }
        }

        /// <summary>
        /// Marks the command as pending and polls the flag on a worker task for up to 30000 ms.
        /// When AcknowledgementOfReceptionEventHandler sets the flag to false, the callback is
        /// posted to the main form's thread and the loop ends; otherwise failedMessage is shown
        /// when time runs out. A negative acknowledgement does not clear the flag, so it also ends
        /// with failedMessage after 30 seconds.
        /// </summary>
        protected void waitOnAcknowledgement(Action onAcknowledged, string failedMessage, int commandID)
        {
            // Dictionary.Add throws if this command ID is already present, and entries are not
            // removed after the wait ends.
            awaitingAcknowledge.Add(commandID, true);
            Stopwatch stopWatch = Stopwatch.StartNew();
            Task.Run(() =>
            {
                bool result = false;
                while (stopWatch.ElapsedMilliseconds < 30000)
                {
                    if (!awaitingAcknowledge[commandID])
                    {
                        // The callback runs through MF_BeginInvoke so it executes on the UI
                        // thread, not on this worker task.
                        GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => { onAcknowledged.Invoke(); }));
                        result = true;
                        break;
                    }
                }
                if (!result)
                    EMessageBox.Show(failedMessage);
            });
        }

        

        /// <summary>
        /// The live connection; ConnectTCP replaces this object, so code should not keep a
        /// reference to an earlier instance.
        /// </summary>
        protected RalnotraNetworkConnection NetworkConnection = new RalnotraNetworkConnection();
        protected EUri uri = new EUri("tcp://127.0.0.1:7001");
        public bool DoSerialCheck = true;

        /// <summary>
        /// Maps command ID to true while an acknowledgement is still awaited; the acknowledgement
        /// handler writes false. It is read from worker tasks and written from message handlers.
        /// </summary>
        private Dictionary<int, bool> awaitingAcknowledge = new Dictionary<int, bool>();

        /// <summary>
        /// Holds the offset entered in the Nudge dialog; AutoForm calls ExposeGui to bind the three
        /// fields by reference, so the dialog writes straight into x, y and z.
        /// </summary>
        public class NudgeSettings : SelroNor.AutoForm.Host
        {
            public double x = 0;
            public double y = 0;
            public double z = 0;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.JekDoubleXY("X", ref x);
                v.JekDoubleXY("Y", ref y);
                v.DoubleWithZUnit("Z", ref z);
            }
        }

        /// <summary>
        /// Persists the address and both flags; ManualMode defaults to false and DoSerialCheck to
        /// true when the stored data lacks them.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeEUri(ref uri, "Uri");
            ser.SerializeBool(ref ManualMode, "ManualMode", false);
            ser.SerializeBool(ref DoSerialCheck, "DoSerialCheck", true);
        }

        /// <summary>
        /// Reuses the database client already in the data model, or creates one and adds it to the
        /// current project, then connects with the given credentials. On success it collects the
        /// surface vessel (ObjectNo 0) and the vehicles (ObjectNo 20 to 29) and initializes the
        /// client with their names, allowing 10 seconds. A connection failure is shown in a message
        /// box; a timeout is only logged.
        /// </summary>
        public async static void InitializeOceanBottomNodeClient(string hostName,int port,string userName,string password)
        {
            SynefenDatabaseClient databaseClient = null;
            var currProject = GlobalSingleton.DataModel.getSelectable<EProject>();
            databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();

            if (databaseClient == null)
            {
                databaseClient = new SynefenDatabaseClient();
                // currProject is used without a null check, so a project has to be selected when
                // no client exists yet.
                currProject.AddChild(databaseClient, true);
            }
            string error = "";

            if (databaseClient.Connect(hostName, port,userName,password, out error))
            {
                Vessel surfaceVessel;
                List<Vessel> rovs;

                // Falls back to the VehicleManager's vessels when the connection node is missing
                // or has none.
                var existingATs = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>();
                if (existingATs == null || !existingATs.Any())
                    existingATs = GlobalSingleton.DataModel.getSelectable<VehicleManager>()?.getSelectables<Vessel>();

                rovs = existingATs?.Where(oo => oo.ObjectNo > 19 && oo.ObjectNo < 30).ToList();
                surfaceVessel = existingATs?.FirstOrDefault(oo => oo.ObjectNo == 0);

                // Having no vehicles is only logged; initialization still goes ahead with an empty
                // name list.
                if (rovs == null || !rovs.Any())
                {
                    GlobalSingleton.LogError("No Rovs found. The OceanBottomNode Client needs to be re-initialized");
                }

                if (databaseClient == null)
                    return;

                error = "";
                // The initialization runs on a separate task so the 10 second race below can stop
                // waiting on it. error is captured by the closure, so an exception message set
                // inside the task is visible afterwards.
                Task initializeTask = Task.Run(async () =>
                {
                    try
                    {
                        await databaseClient.Initialize("testProject", surfaceVessel?.Name, rovs?.Select(o => o.Name).ToList() ?? new List<string>());
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                });

                var timeout = Task.Delay(TimeSpan.FromSeconds(10));
                // WhenAny returns whichever finishes first; on a timeout the initialization task
                // is not cancelled and keeps running in the background.
                if (await Task.WhenAny(initializeTask, timeout) == initializeTask)
                {
                    // Awaiting the finished task is immediate; exceptions were already caught
                    // inside it and turned into error.
                    await initializeTask;
                    if (!string.IsNullOrEmpty(error))
                        EMessageBox.ShowError(error, "Initialization of Database failed");
                }
                else
                {
                    GlobalSingleton.LogError("Initialization of Ocean Bottom Node Database timed out");
                }
            }
            else
            {
                EMessageBox.Show(error, "Error connection to dataset server");
            }
        }

        /// <summary>
        /// Adds a new SynefenMockWrap object to the project.
        /// </summary>
        public static void s_onPX()
        {
            new SynefenMockWrap().addToProject();
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            ac.Add("Reconnect to Database", programFeatures.General, ReconnectToDataBase);
        }

        /// <summary>
        /// Removes the current database client from the project and runs the full database
        /// initialization again with the configured settings. The removal comes first so the
        /// initializer creates and adds a new client instead of picking up the old one. currProject
        /// is used without a null check on RemoveChild, so a project has to be selected.
        /// </summary>
        private void ReconnectToDataBase()
        {
            var currProject = GlobalSingleton.DataModel.getSelectable<EProject>();
            var databaseClient = currProject?.getChild<SynefenDatabaseClient>();

            currProject.RemoveChild(databaseClient);

            string userName = ConfigurationManager.AppSettings["ObnDatabaseUser"];
            string password = ConfigurationManager.AppSettings["ObnDatabasePassword"];

            string hostName = ConfigurationManager.AppSettings["ObnDatabaseHost"];
            int port = int.Parse(ConfigurationManager.AppSettings["ObnDatabasePort"]);
            InitializeOceanBottomNodeClient(hostName, port, userName, password);
        }

        private OceanBottomNodeRov findCorrectObnRov(string vehicleID)
        {
            // Vehicle IDs in messages are compared to ObjectNo as decimal text. With no match the
            // result is null.
            return GlobalSingleton.DataModel.getSelectables<OceanBottomNodeRov>().FirstOrDefault(o => o.OceanBottomNodeVessel.ObjectNo.ToString() == vehicleID);
        }

        /// <summary>
        /// Handles a message that reports several vehicles at once in parallel lists: index i in
        /// VehicleIDs goes with index i in every state list. Vehicles with no matching rover are
        /// skipped. An unrecognised code raises an alert and leaves the previous value in place.
        /// </summary>
        private void MissionInterfaceStatusEventHandler(MissionInterfaceStatusMessage m)
        {
            for (int i = 0; i < m.VehicleIDs.Count; i++)
            {
                OceanBottomNodeRov obnRov = findCorrectObnRov(m.VehicleIDs[i]);
                if (obnRov == null)
                    continue;
                switch (m.EthernetStates[i])
                {
                    // "E" means the Ethernet link is up and "N" means it is down.
                    case "E":
                        obnRov.internetConnection = true;
                        break;
                    case "N":
                        obnRov.internetConnection = false;
                        break;
                    default:
                        AlertAbout.Error("MissionInterfaceStatusEventHandler_EthernetState", "Parsing error of EthernetState in MissionInterfaceStatusEventHandler", DateTime.Now);
                        break;
                }

                switch (m.AcousticStates[i])
                {
                    // Acoustic codes: "A" active, "E" enabled with no link yet, "D" disabled.
                    case "A":
                        obnRov.AcousticState = AcousticState.Active;
                        break;
                    case "E":
                        obnRov.AcousticState = AcousticState.EnabledButLinkNotEstablished;
                        break;
                    case "D":
                        obnRov.AcousticState = AcousticState.Disabled;
                        break;
                    default:
                        AlertAbout.Error("MissionInterfaceStatusEventHandler_AcousticState", "Parsing error of AcousticState in MissionInterfaceStatusEventHandler", DateTime.Now);
                        break;
                }

                obnRov.ModifyMissionsAllowed = m.MissionListModifyAlloweds[i];
                obnRov.MissionExecutionControlAllowed = m.MissionExecutionControlAlloweds[i];
            }
        }

        /// <summary>
        /// Single-vehicle form of the interface status update. It uses the same code tables and
        /// sets the same four rover properties, and ignores unknown vehicle IDs.
        /// </summary>
        private void VehicleConnectionStatusEventHandler(VehicleConnectionStatusMessage m)
        {
            OceanBottomNodeRov obnRov = findCorrectObnRov(m.VehicleID);
            if (obnRov == null)
                return;
            switch (m.EthernetState)
            {
                case "E":
                    obnRov.internetConnection = true;
                    break;
                case "N":
                    obnRov.internetConnection = false;
                    break;
                default:
                    AlertAbout.Error("MissionInterfaceStatusEventHandler_EthernetState", "Parsing error of EthernetState in MissionInterfaceStatusEventHandler", DateTime.Now);
                    break;
            }

            switch (m.AcousticState)
            {
                case "A":
                    obnRov.AcousticState = AcousticState.Active;
                    break;
                case "E":
                    obnRov.AcousticState = AcousticState.EnabledButLinkNotEstablished;
                    break;
                case "D":
                    obnRov.AcousticState = AcousticState.Disabled;
                    break;
                default:
                    AlertAbout.Error("MissionInterfaceStatusEventHandler_AcousticState", "Parsing error of AcousticState in MissionInterfaceStatusEventHandler", DateTime.Now);
                    break;
            }

            obnRov.ModifyMissionsAllowed = m.MissionListModifyAllowed;
            obnRov.MissionExecutionControlAllowed = m.MissionExecutionControlAllowed;
        }

        /// <summary>
        /// Stores the vehicle's loaded-mission list on its rover after sorting all parallel lists
        /// by mission ID. When the sorted IDs differ from the stored ones, the vessel is told about
        /// the first mission and its first behavior. Missions flagged not OK raise alerts.
        /// Waypoints are updated only when every mission is OK, and an empty list resets the
        /// current route to "-1".
        /// </summary>
        private void MissionListInformationEventHandler(MissionListInformationMessage m)
        {
            OceanBottomNodeRov obnRov = findCorrectObnRov(m.VehicleID);
            if (obnRov == null)
                return;

            // All lists are ordered by the mission ids.
            string[] ids = m.MissionIDs.ToArray();
            string[] shortNames = m.MissionShortNames.ToArray();
            string[] fullNames = m.MissionFullNames.ToArray();
            bool[] missionOk = m.MissionOKs.ToArray();
            
            // Array.Sort(keys, items) reorders items to follow the keys. Sorting a clone of ids
            // for each companion array leaves ids unsorted until the last call, so all four arrays
            // end up in the same order. Example: ids ["3","1","2"] with short names [c,a,b] become
            // ["1","2","3"] and [a,b,c]. This is a string sort, so "10" comes before "2". Each
            // companion array must be at least as long as ids, or Array.Sort throws.
            Array.Sort((string[])ids.Clone(), shortNames);
            Array.Sort((string[])ids.Clone(), fullNames);
            Array.Sort(ids, missionOk);

            // The message's own lists are replaced with the sorted copies, and the rover then
            // keeps references to these same list objects.
            m.MissionIDs = ids.ToList();
            m.MissionShortNames = shortNames.ToList();
            m.MissionFullNames = fullNames.ToList();
            m.MissionOKs = missionOk.ToList();

            // A change is detected by comparing IDs in order, so the same IDs in a different order
            // also count as a change; this is why the lists are sorted first.
            if (!obnRov.MissionsLoadedIDS.SequenceEqual(m.MissionIDs))
            {
                var firstOrDefault = GlobalSingleton.DataModel.getSelectable<OceanBottomNode>()?.getSelectables<OceanBottomNodeMissionManager>()?.FirstOrDefault(o => o.OceanBottomNodeRov == obnRov);
                var firstMission = firstOrDefault?.getSelectables<OceanBottomNodeMission>().FirstOrDefault((OceanBottomNodeMission o) => o.Id == m.MissionIDs.FirstOrDefault());
                var firstBehavior = firstMission?.getSelectables<MissionBehavior>().FirstOrDefault();
                Action onMissionView = null;
                if (firstBehavior != null)
                    onMissionView = firstBehavior.OnBehaviorActionClicked;

                // No behavior is current yet, so the current name is empty and progress is 0; the
                // click action opens the first behavior when one was found.
                obnRov.OceanBottomNodeVessel?.OnNewMissionBehaviorTaskBehaviorTask(firstMission?.EModel.Name, "", firstBehavior?.EModel.Name ?? "", 0, onMissionView);
            }

            obnRov.MissionsLoadedIDS = m.MissionIDs;
            obnRov.MissionShortNames = m.MissionShortNames;
            obnRov.MissionFullNames = m.MissionFullNames;
            obnRov.MissionOKs = m.MissionOKs;

            bool missionsOkay = true;
            // Indexes MissionOKs and MissionsLoadedIDS by the position in MissionFullNames,
            // relying on the lists having matching lengths.
            for (int i = 0; i < obnRov.MissionFullNames.Count; i++)
            {
                if (!obnRov.MissionOKs[i])
                {
                    AlertAbout.Error("MissionNotOkay", "The mission \"" + obnRov.MissionFullNames[i] + "\" with the ID \"" + obnRov.MissionsLoadedIDS[i] + "\" is not okay.");
                    missionsOkay = false;
                }
            }
            if (missionsOkay)
            {
                obnRov.Settings.SetWaypoints(obnRov.MissionsLoadedIDS);
            }

            // "-1" marks that no route is active; SurveyMissionStatusEventHandler reads it to skip
            // its route-change handling.
            if (obnRov.MissionsLoadedIDS.Count == 0) // No missions loaded
            {
                obnRov.CurrentRouteID = "-1";
                obnRov.Settings.SetCurrent("-1");
            }
        }

        /// <summary>
        /// Updates the rover's operation mode and route from a status message and, when the route
        /// changes, tells the vessel which behavior is current and which is next. The route and
        /// mission IDs are stored at the end of every call for a known vehicle, whether or not a
        /// change was detected.
        /// </summary>
        private void SurveyMissionStatusEventHandler(SurveyMissionStatusMessage m)
        {
            OceanBottomNodeRov obnRov = findCorrectObnRov(m.VehicleID);
            if (obnRov == null)
                return;

            switch (m.OperationMode)
            {
                case "O":
                    obnRov.OperationMode = OperationMode.OperatorControl;
                    break;
                case "M":
                    obnRov.OperationMode = OperationMode.RunningMission;
                    break;
                case "N":
                    obnRov.OperationMode = OperationMode.NudgeControl;
                    break;
                case "E":
                    obnRov.OperationMode = OperationMode.EmergencyState;
                    break;
                default:
                    AlertAbout.Error("SurveyMissionStatusEventHandler_OperationMode", "Parsing error of OperationMode in SurveyMissionStatusEventHandler", DateTime.Now);
                    break;
            }

            // TryParse leaves 0 when the stored route is not an integer. A stored "-1" blocks the
            // change branch once. Example: after an empty mission list sets "-1", a status with
            // RouteID "5" only stores "5" below; the next status with "6" goes into the branch.
            int.TryParse(obnRov.CurrentRouteID, out int currRouteIDInt);
            if (obnRov.CurrentRouteID != m.RouteID && currRouteIDInt != -1)
            { // Route has changed...
                obnRov.CurrentRouteID = m.RouteID;
                obnRov.Settings.SetCurrent(m.RouteID);

                var mm = GlobalSingleton.DataModel.getSelectable<OceanBottomNode>()?.getSelectables<OceanBottomNodeMissionManager>()?.FirstOrDefault(o => o.OceanBottomNodeRov == obnRov);

                //Check if mission is running...
                Action onMissionView = null;
                // Outside mission execution the current marker is cleared and the vessel is shown
                // the first loaded mission, looked up among behaviors by that ID, with progress 0.
                if (obnRov.OperationMode != OperationMode.RunningMission)
                {
                    obnRov.Settings.SetCurrent("-1");
                    obnRov.Settings.MissionState = MissionPlanStates.None;

                    string firstBehaviorID = obnRov.MissionsLoadedIDS.FirstOrDefault();
                    var firstBehavior = mm?.getSelectables<MissionBehavior>()?.FirstOrDefault((MissionBehavior o) => o.Id == firstBehaviorID);
                    
                    if (firstBehavior != null)
                    {
                        onMissionView = firstBehavior.OnBehaviorActionClicked;
                    }
                    
                    obnRov.OceanBottomNodeVessel?.OnNewMissionBehaviorTaskBehaviorTask(mm?.EModel.Name, "", firstBehavior?.EModel.Name ?? "", 0, onMissionView);
                }
                else if (obnRov.OperationMode == OperationMode.RunningMission)
                {
                    string id = obnRov.CurrentRouteID;

                    MissionBehavior currentBehavior = mm?.getSelectables<MissionBehavior>()?.FirstOrDefault(o => o.Id == id);
                    if (currentBehavior != null)
                    {
                        // The current mission is the parent of the behavior whose Id matches the
                        // new route ID.
                        obnRov.Settings.SetCurrentMission((currentBehavior.m_Parent as Mission).Id);
                    }

                    id = obnRov.CurrentRouteID;

                    var rovBehaviorTmp =
                        mm?.getSelectables<MissionBehavior>()?.FirstOrDefault(o => o.Id == id);

                    // The next behavior is the sibling whose Id is numerically one more than the
                    // current one; for example current "3" gives next "4". Both Ids go through
                    // int.Parse.
                    MissionBehavior nextBehavior = rovBehaviorTmp?.getParent<OceanBottomNodeMission>()?.getSelectables<MissionBehavior>()?.FirstOrDefault((MissionBehavior o) => int.Parse(o.Id) == int.Parse(currentBehavior.Id) + 1);

                    if (nextBehavior != null)
                    {
                        onMissionView = nextBehavior.OnBehaviorActionClicked;
                    }

                    MissionBehavior myModel = null;
                    // Progress is read from a deploy child when this node's own name starts with
                    // "Deploy", otherwise from a recover child; it is 0.0 when that child is
                    // missing.
                    if (EModel.Name.StartsWith("Deploy"))
                    {
                        myModel = getChild<RovDeploySabertooth>();
                    }
                    else
                    {
                        myModel = getChild<RovRecoverSabertooth>();
                    }
                    obnRov.OceanBottomNodeVessel?.OnNewMissionBehaviorTaskBehaviorTask(mm?.EModel.Name, currentBehavior?.EModel.Name, nextBehavior?.EModel.Name ?? "", myModel?.GetCompletionProgress() ?? 0.0, onMissionView);
                }
            }

            // These run on every message for a known vehicle, so the stored route always matches
            // the last message received.
            obnRov.CurrentRouteID = m.RouteID;
            obnRov.Settings.SetCurrent(m.RouteID);
            obnRov.CurrentMissionID = m.MissionID;
        }

        /// <summary>
        /// Stores the garage fields as received; sendDockCommand uses the age to decide whether to
        /// send the position.
        /// </summary>
        private void GarageLocationEventHandler(GarageLocationMessage m)
        {
            OceanBottomNodeRov obnRov = findCorrectObnRov(m.VehicleID);
            if (obnRov == null)
                return;

            obnRov.GarageID = m.GarageID;
            obnRov.GarageLatitude = m.Latitude;
            obnRov.GarageLongitude = m.Longitude;
            obnRov.GarageHeading = m.Heading;
            obnRov.GarageAgeOfDataInMinutes = m.AgeOfData;
        }

        /// <summary>
        /// A positive acknowledgement clears the pending flag, which lets waitOnAcknowledgement run
        /// its callback. Assigning through the indexer also adds an entry for IDs that were never
        /// awaited. A negative one only raises an alert for its error code and leaves the flag set,
        /// so the waiter later reports failedMessage.
        /// </summary>
        private void AcknowledgementOfReceptionEventHandler(AcknowledgementOfReceptionMessage m)
        {
            if (m.Success)
            {
                this.awaitingAcknowledge[m.CommandID] = false;
            }
            else
            {
                switch (m.ErrorCode)
                {
                    case "A":
                        AlertAbout.Error("ACK_A", "AcknowledgementOfReception error: Not allowed\r\n extra information" + m.ErrorInfo);
                        break;
                    case "M":
                        AlertAbout.Error("ACK_M", "AcknowledgementOfReception error: Message unknown\r\n extra information" + m.ErrorInfo);
                        break;
                    case "O":
                        AlertAbout.Error("ACK_O", "AcknowledgementOfReception error: Parameter out of range\r\n extra information" + m.ErrorInfo);
                        break;
                    case "S":
                        AlertAbout.Error("ACK_S", "AcknowledgementOfReception error: Not supported\r\n extra information" + m.ErrorInfo);
                        break;
                    case "N":
                        AlertAbout.Error("ACK_N", "AcknowledgementOfReception error: No further information\r\n extra information" + m.ErrorInfo);
                        break;
                    default:
                        AlertAbout.Error("AcknowledgementOfReceptionEventHandler_ErrorCode", "Parsing error of ErrorCode in AcknowledgementOfReceptionEventHandler", DateTime.Now);
                        break;
                }
            }
        }

        /// <summary>
        /// Turns the failure code into text and raises one alert with the command ID, the text and
        /// the details. An unknown code raises an extra parsing alert, and the main alert then
        /// shows an empty error type.
        /// </summary>
        private void MissionLoadFailedEventHandler(MissionLoadFailedMessage m)
        {
            string errorCode = string.Empty;
            switch (m.ErrorCode)
            {
                case "F":
                    errorCode = "Failed to find file at path";
                    break;
                case "P":
                    errorCode = "Could not parse the file";
                    break;
                case "V":
                    errorCode = "Mission validation failed";
                    break;
                case "L":
                    errorCode = "Cannot load mission";
                    break;
                case "E":
                    errorCode = "Mission already exists";
                    break;
                default:
                    AlertAbout.Error("MissionLoadFailedEventHandler_ErrorCode", "Parsing error of ErrorCode in MissionLoadFailedEventHandler", DateTime.Now);
                    break;
            }

            AlertAbout.Error("MissionLoadFailed", "MissionLoadFailed\r\nThe command ID that initiated the change: " + m.CommandID + "\r\nError type: " +
                    errorCode + "\r\nError details: " + m.ErrorDetails);
        }

        /// <summary>
        /// Only additions ("A") are handled: the short mission name is mapped to its mission ID for
        /// later start commands. A name that is already mapped raises an alert and keeps the first
        /// ID. Other change types are ignored.
        /// </summary>
        private void MissionListChangedEventHandler(MissionListChangedMessage m)
        {
            OceanBottomNodeRov obnRov = findCorrectObnRov(m.VehicleID);
            if (obnRov == null)
                return;

            if (m.ChangeType == "A") // "A" Means added
            {
                if (!obnRov.MissionNameToId.ContainsKey(m.ShortMissionName))
                {
                    obnRov.MissionNameToId.Add(m.ShortMissionName, m.MissionID);
                }
                else
                {
                    AlertAbout.Error("SameMissionUploaded", "You are uploading the same mission again.");
                    return;
                }
            }
        }

        /// <summary>
        /// Sends a halt command only when the vehicle allows mission execution control. The rover
        /// is found by vessel, and a vessel with no rover makes the property access throw. The
        /// confirmation box appears right after sending, not after the acknowledgement; the empty
        /// callback only turns on the 30 second timeout message.
        /// </summary>
        public void Halt(Vessel v, string vehicleID)
        {
            var obnRov = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeRov>().FirstOrDefault(o => o.OceanBottomNodeVessel == v);

            if (obnRov.MissionExecutionControlAllowed)
            {
                string command = "HLT";
                string protocolVersion = RalnotraNetworkConnection.protocolVersion;
                string[] message =
                {
                    command,
                    protocolVersion
                };
                SendMessageNMEA(message, vehicleID, () => { }, "Go to point failed. Try again.");
                EMessageBox.Show("Message, Halt, sent to vehicle");
            }
            else
            {
                EMessageBox.ShowError("Mission Execution control not allowed", "Halt");
            }
        }

        /// <summary>
        /// Halts the vehicle first, then asks for an offset and sends it as a nudge command.
        /// Cancelling the dialog returns after the halt has already been sent.
        /// </summary>
        public void Nudge(Vessel v, string vehicleID)
        {
            var obnRov = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeRov>().FirstOrDefault(o => o.OceanBottomNodeVessel == v);

            if (obnRov.MissionExecutionControlAllowed)
            {
                Halt(v, vehicleID);
                NudgeSettings s = new NudgeSettings();
                if (!new AutoForm(s, "Nudge", 300).ShowDialog(GlobalSingleton.MF))
                    return;
                string command = "NDG";
                string protocolVersion = RalnotraNetworkConnection.protocolVersion;
                // Invariant culture keeps a point as the decimal separator whatever the system
                // locale, so 1.5 is sent as "1.5" and not "1,5".
                string xPos = s.x.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string yPos = s.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string height = s.z.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string[] message =
                {
                    command,
                    protocolVersion,
                    xPos,
                    yPos,
                    height
                };
                SendMessageNMEA(message, vehicleID, () => { }, "Nudge failed. Try again.");
                // The displayed values are the sent values times 0.01; for example x = 250 is
                // shown as 2.5.
                EMessageBox.Show(string.Format("Message, Nudge, sent to vehicle to location ({0},{1},{2})", s.x * 0.01, s.y * 0.01, s.z * 0.01));
            }
            else
            {
                EMessageBox.ShowError("Mission Execution control not allowed", "Nudge");
            }
        }

        /// <summary>
        /// Starts the behavior's mission on its vehicle after three checks: an active acoustic
        /// link, mission execution control allowed, and the parent mission's ID present in the
        /// loaded list. Dock behaviors are sent as a dock command instead. When the vehicle
        /// acknowledges, the rover is told the mission has started.
        /// </summary>
        public void sendStartMissionCommand(MissionBehavior m)
        {
            OceanBottomNodeRov obnRov = m.getParent<OceanBottomNodeMissionManager>().OceanBottomNodeRov;

            string vehicleID = obnRov.OceanBottomNodeVessel.ObjectNo.ToString();

            if (obnRov.AcousticState != AcousticState.Active)
            {
                EMessageBox.Show("Not possible to start mission, because there isn't any acoustic connection");
                return;
            }

            if (!obnRov.MissionExecutionControlAllowed)
            {
                EMessageBox.Show("Start mission is not allowed because MissionExecutionControl is not allowed");
                return;
            }

           
            OceanBottomNodeMission mission = m.getParent<OceanBottomNodeMission>();

            if (obnRov.MissionsLoadedIDS.IndexOf(mission.Id.ToString()) == -1)
            {
                EMessageBox.Show("The behavior can not be started, because it has not been loaded.");
                return;
            }


            if (m is RovDockSabertooth)
            {
                sendDockCommand(m);
                return;
            }
            

            string command = "STM";
            string protocolVersion = RalnotraNetworkConnection.protocolVersion;
            // The route ID comes from MissionNameToId keyed by the mission's Id text, so that text
            // has to match a short name reported through MissionListChangedEventHandler, or the
            // lookup throws KeyNotFoundException.
            string routeID = obnRov.MissionNameToId[m.getParent<OceanBottomNodeMission>().Id.ToString()];
            string standardMissionOption = "R";
            string behaviorID = m.Id.ToString();
            string[] message =
            {
                command,
                protocolVersion,
                routeID,
                standardMissionOption,
                behaviorID
            };
            // The callback runs only after a positive acknowledgement, so the rover's mission
            // state changes only once the vehicle has accepted the command.
            SendMessageNMEA(message, vehicleID, () => { obnRov.StartMission(m.m_Parent as MissionControlItem); }, "Start mission failed. Try again.");
        }

        /// <summary>
        /// Sends a dock command with the garage ID. The garage latitude, longitude and heading are
        /// included only when their data is under 120 minutes old; otherwise those fields are sent
        /// empty. For example, an age of 150 sends the ID alone.
        /// </summary>
        private void sendDockCommand(MissionBehavior m)
        {
            OceanBottomNodeRov obnRov = m.getParent<OceanBottomNodeMissionManager>().OceanBottomNodeRov;

            string vehicleID = obnRov.OceanBottomNodeVessel.ObjectNo.ToString();
            string command = "ADC";
            string protocolVersion = RalnotraNetworkConnection.protocolVersion;
            string garageID = obnRov.GarageID;
            string latitude = "";
            string longitude = "";
            string heading = "";
            if (obnRov.GarageAgeOfDataInMinutes < 120)
            {
                latitude = obnRov.GarageLatitude;
                longitude = obnRov.GarageLongitude;
                heading = obnRov.GarageHeading;
            }

            string[] message =
            {
                command,
                protocolVersion,
                garageID,
                latitude,
                longitude,
                heading
            };
            SendMessageNMEA(message, vehicleID, () => { obnRov.StartMission(m.m_Parent as MissionControlItem); }, "Start dock failed. Try again.");
        }

        private string beginOrResumeMission()
        {
            return "B";
        }

        /// <summary>
        /// Halts the vehicle and then sends a go-to-point command for p, formatted the same way as
        /// a nudge. It requires mission execution control, and the vessel must have a rover; the
        /// confirmation box shows the coordinates times 0.01.
        /// </summary>
        public void SendRalnotraGotToPointCommand(Vessel v, EVector3D p, string vehicleID)
        {
            OceanBottomNodeRov obnRov = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeRov>().FirstOrDefault(o => o.OceanBottomNodeVessel == v);

            if (obnRov.MissionExecutionControlAllowed)
            {
                Halt(v, vehicleID);
                string command = "GTP";
                string protocolVersion = RalnotraNetworkConnection.protocolVersion;
                string xPos = p.x.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string yPos = p.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string height = p.z.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string[] message =
                {
                    command,
                    protocolVersion,
                    xPos,
                    yPos,
                    height
                };
                SendMessageNMEA(message, vehicleID, () => { }, "Go to point failed. Try again.");
                EMessageBox.Show(string.Format("Message, Go To Point, sent to vehicle to location ({0},{1},{2})", p.x * 0.01, p.y * 0.01, p.z * 0.01));
            }
            else
            {
                EMessageBox.ShowError("Mission Execution control not allowed", "Go To point");
            }
        }
    }
}
