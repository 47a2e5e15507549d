/*
 * Runs a modal, step-by-step setup dialog that links the project to an ocean bottom node dataset
 * server, picks or creates a dataset, and can then configure NaviPac and AUV topside hardware. A
 * static entry point builds the host, and its ShowDialog loads stored server credentials and opens
 * an AutoForm. ExposeGui then lays out numbered sections whose visibility and enabled state come
 * from private flag fields. Each button handler validates input, calls the Synefen client or the
 * mission managers, and on success flips flags so the next section opens and the current one
 * closes. The shared client is attached to the project tree once it is initialised and is removed
 * again on cancel.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel.Import.Synefen;
using SelroNor;
using CaltaTec;
using IxbeLia.Dto;
using System.Threading.Tasks;
using System.Net;
using NaviModel.OceanBottomNode;
using NaviModel.OceanBottomNode.ServerAccessStorage;
using NaviModel.MissionPlan;
using Alvetro.Utils.AlvetroIO;

namespace NaviModel.OceanBottomNode
{
    /// <summary>
    /// Holds only the static entry point and the nested dialog host; no instance state lives at
    /// this level.
    /// </summary>
    public class OceanBottomNodeInitializer
    {
        /// <summary>
        /// The endpoint must be non-null, because ShowDialog and ExposeGui read its Address and
        /// Port directly. The dialog result returned by ShowDialog is discarded here.
        /// </summary>
        public static void InitializeWithUI(IPEndPoint endPoint)
        {
            OceanBottomNodeSetupHost host = new OceanBottomNodeSetupHost() { ObnServerEndPoint = endPoint };
            host.ShowDialog();
        }

        /// <summary>
        /// Acts as the AutoForm host. The form's controls edit its public fields and ref-bound
        /// strings in place, and its private flags decide which steps can be used. The steps run in
        /// order: connect, select or create a dataset, pick a situation, then NaviPac and hardware.
        /// Each step is enabled only when the one before it succeeds.
        /// </summary>
        public class OceanBottomNodeSetupHost : SelroNor.AutoForm.Host
        {
            public string ObnServerUser = "";
            public string ObnServerPassword = "";
            public string ImportDatasetFilePath = "";
            public string DatasetName = "";
            public string DtmFilePath = String.Empty;
            /// <summary>
            /// Index 0 of this array and of enableButtons both refer to Cancel; onButtonClick and
            /// every handler that toggles enableButtons[0] rely on that shared position.
            /// </summary>
            string[] buttons = { "Cancel" };
            bool[] enableButtons = { true };
            /// <summary>
            /// One client instance serves the whole dialog. It is connected in step 1, initialised
            /// in step 3 or 3a, and attached to the tree. OnCancel detaches and disposes it if it
            /// has a parent.
            /// </summary>
            private SynefenDatabaseClient obnClient = new SynefenDatabaseClient();
            public IPEndPoint ObnServerEndPoint;
            /// <summary>
            /// Replaced as a whole by the server listing on a successful connect; it is also the
            /// set of names checked for duplicates when a dataset is created.
            /// </summary>
            private List<ObnDataSetListItem> datasetList = new List<ObnDataSetListItem>();
            public bool DrapeNodesToDtm = false;
            private ObnDataSetListItem currentDatasetItem = null;
            private AutoForm form;
            private AutoControl.Handler handler;
            /// <summary>
            /// Bound to the Manual Mode check box; when set, ExposeGui shows a single Done button
            /// that runs the manual initialisation path instead of the host and port controls.
            /// </summary>
            public bool ManualMode;

            /// <summary>
            /// Combo item pairing a server project id with its name; only the name is shown, and it
            /// is later copied into DatasetName.
            /// </summary>
            public class ObnDataSetListItem
            {
                public Guid DataSetId;
                public string DataSetName;

                /// <summary>
                /// Passed to the combo as its label function, so the list shows dataset names.
                /// </summary>
                public static string GetDisplayNameForList(ObnDataSetListItem item)
                {
                    return item.DataSetName;
                }
            }

            /// <summary>
            /// ExposeGui reads the paired _Enabled and _Show flags below when it builds each
            /// section. A _Show flag decides whether a section is added at all, and an _Enabled
            /// flag decides whether its controls can be used. Only step 1 starts enabled.
            /// </summary>
            private bool ConnectToOBN_Enabled = true;
            private string ConnectToOBN_SectionName = "1. Connect to OBN dataset server";
            private string ObnConnectionBtnText = "Connect";
            private string SelectDataSet_SectionName = "2. Select/create dataset";
            private bool SelectDataSet_Enabled = false;
            private string CreateDataSet_SectionName = "2.a. Create new dataset";
            private string createDatasetBtnText = "Create";
            private bool CreateDataSet_Show = false;
            private bool CreateDataSet_Enabled = false;
            /// <summary>
            /// Bound to the drape check box in step 2a; when true, ExposeGui adds a surface combo
            /// and OnDatasetCreate requires currentDrapeSurfaceItem to be set.
            /// </summary>
            private bool CreateDataSet_DrapeToDtm = false;
            private DBSurvey currentDrapeSurfaceItem = null;
            private string SelectSituation_SectionName = "3. Select your situation";
            private string ConnectToNaviPac_SectionName = "3.a. Select Vessel configuration";
            public string NpConfigFilePath = "";
            private string naviPacConnectionBtnText = "Accept";
            private bool SelectSituation_Enabled = false;
            private bool ConnectToNaviPac_Show = false;
            private bool ConnectToNaviPac_Enabled = false;
            private bool ConnectToHardware_Show = false;
            private bool ConnectToHardware_Enabled = false;
            private string connectToAuvHardwareBtnText = "Connect";
            private bool ConnectToHardwareSuccess_Show = false;
            /// <summary>
            /// The host starts empty, and the port and node count start at the values shown; all
            /// three are bound to editable controls in section 3b.
            /// </summary>
            private string auv_host = "";
            private int auv_port = 7375;
            private int noOfNodes = 18;

            /// <summary>
            /// Prepares the stored credentials and the NaviPac start path first so the controls
            /// open pre-filled, then returns the AutoForm's own ShowDialog result.
            /// </summary>
            public bool ShowDialog()
            {
                string errorMessageTmp;
                // Storage must be loaded before the lookup below; any load error text is ignored,
                // and the fields then stay at their empty defaults.
                ServerAccessInfoService.Instance.Load(out errorMessageTmp);

                string out_errorMessage = string.Empty;
                ServerAccessInfo info = ServerAccessInfoService.Instance.GetAccessInfoForServer(ObnServerEndPoint.Address, ObnServerEndPoint.Port, out out_errorMessage);

                // A null result means there is no stored entry for this address and port, so the
                // user must type the credentials.
                if (info != null)
                {
                    ObnServerUser = info.User;
                    ObnServerPassword = info.Password;
                }
                
                // The default path is only a starting folder: a variable value of C:\Home gives
                // C:\Home\Db. That path contains no .npp, so OnNaviPacConnect rejects it until the
                // user picks an actual file.
                string np_config_dir = System.Environment.GetEnvironmentVariable("EIVAHOME");
                if (np_config_dir == null)
                {
                    NpConfigFilePath = string.Empty;

                }
                else
                {
                    NpConfigFilePath = np_config_dir + "\\Db";
                }

                form = new AutoForm(this, "Ocean bottom node connetions", 300, false, null, null, 600 );
                // OnOk does nothing; OnCancel detaches and disposes the client when the form is
                // cancelled.
                form.onOkClick += OnOk;
                form.onCancelClick += OnCancel;
                return form.ShowDialog();
            }

            /// <summary>
            /// Label function for the surface combo that accepts null; a missing selection shows as
            /// an empty string.
            /// </summary>
            protected static string GetSurveyNameForList(DBSurvey item)
            {
                if (item == null)
                {
                    return string.Empty;
                }
                return item.GetLabel();
            }

            /// <summary>
            /// Keeps the handler so that button callbacks can later collapse sections with
            /// CloseSection. Controls appear in step order, and each control's enabled argument
            /// comes from the matching flag, so the layout follows the current state of the flow.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                handler = v;
                v.Section(ConnectToOBN_SectionName, false);
                v.String("Server address", ObnServerEndPoint.Address.ToString() + ":" + ObnServerEndPoint.Port.ToString());
                v.String("Username", ref ObnServerUser, null, ConnectToOBN_Enabled);
                v.String("Password", ref ObnServerPassword, null, ConnectToOBN_Enabled);
                v.Button(ObnConnectionBtnText, OnObnServerConnect, true, ConnectToOBN_Enabled);            
                
                v.Section(SelectDataSet_SectionName, false);
                // The combo writes the chosen item into currentDatasetItem. With an empty
                // datasetList nothing can be chosen, and OnDatasetSelect then reports that no
                // dataset is selected.
                v.Combo<ObnDataSetListItem>("Select dataset", ref currentDatasetItem, datasetList, ObnDataSetListItem.GetDisplayNameForList, false, null, SelectDataSet_Enabled);
                v.Button("and accept", OnDatasetSelect, true, SelectDataSet_Enabled);
                v.Button("or create a new dataset", OnShowDatasetCreate, true, SelectDataSet_Enabled);
                if (CreateDataSet_Show)
                {
                    v.Section(CreateDataSet_SectionName, false);
                    v.File("File to import", ref ImportDatasetFilePath, "", CreateDataSet_Enabled);
                    v.String("Dataset name", ref DatasetName, null, CreateDataSet_Enabled);
                    v.Check("Drape to surface (DTM)", ref CreateDataSet_DrapeToDtm, true, CreateDataSet_Enabled);
                    if (CreateDataSet_DrapeToDtm)
                    {
                        // The surface list is queried every time this part of the layout is built,
                        // so it offers the surfaces in the data model at that moment.
                        List<DBSurvey> surfaces = GlobalSingleton.DataModel.getSelectables<DBSurvey>(true);
                        v.Combo<DBSurvey>("Select surface", ref currentDrapeSurfaceItem, surfaces, GetSurveyNameForList, false, null, CreateDataSet_Enabled);
                        // The hint appears only when draping is checked and there are no surfaces;
                        // OnDatasetCreate would then refuse, because currentDrapeSurfaceItem stays
                        // null.
                        if (surfaces.Count <= 0)
                        {
                            v.Label("<You need to add a surface (DTM) to the project first>");
                        }
                    }
                    v.Button(createDatasetBtnText, OnDatasetCreate, true, CreateDataSet_Enabled);
                }

                v.Section(SelectSituation_SectionName, false);
                v.Button("On vessel, intending to deploy nodes", OnSituation_AboutToDeployNodes, true, SelectSituation_Enabled);
                v.Button("Preparing project or monitoring", OnSituation_PrepareOrMonitor, true, SelectSituation_Enabled);

                if (ConnectToNaviPac_Show)
                {
                    v.Section(ConnectToNaviPac_SectionName, false);
                    v.File("NaviPac configuration file", ref NpConfigFilePath, "NaviPac configuration file|*.npp", ConnectToNaviPac_Enabled);
                    v.Button(naviPacConnectionBtnText, OnNaviPacConnect, true, ConnectToNaviPac_Enabled);
                }

                if (ConnectToHardware_Show)
                {
                    v.Section("3.b. AUV Topside", false);
                    v.LabelHeader("Options");
                    // Manual mode and the node count stay editable whatever
                    // ConnectToHardware_Enabled says, so they can still be changed after a
                    // successful connect.
                    v.Check2("Manual Mode", ref ManualMode, true, true);
                    v.Int("Number Of nodes", ref noOfNodes);

                    if (!ManualMode)
                    {
                        v.LabelHeader("Connection");
                        v.String("Host", ref auv_host, null, ConnectToHardware_Enabled);
                        v.Int("Port", ref auv_port, "", 1, "", ConnectToHardware_Enabled);
                        v.Button(connectToAuvHardwareBtnText, ConnectToAuvHardware, true, ConnectToHardware_Enabled);
                        // The Done button appears only after ConnectToAuvHardware succeeds;
                        // pressing it applies the node count and closes the dialog.
                        if (ConnectToHardwareSuccess_Show)
                        {
                            v.Button("Done", ConnectToAuvHardware_CloseDialog, true, ConnectToHardwareSuccess_Show);
                        }
                    }
                    else
                    {
                        v.Button("Done", ConnectToAuvHardwareManual_CloseDialog, true, true);
                    }
                }

                // This last section holds the fixed Cancel button, whose enabled state comes from
                // enableButtons, so handlers can block cancelling during long operations.
                v.Section("buttons always visible", true);
                v.Label("   ");
                v.Buttons("Fixed buttons", buttons, onButtonClick, enableButtons);
            }

            /// <summary>
            /// Manual counterpart of the hardware connect. It initialises the OceanBottomNode
            /// manager with an empty URI and the true flag instead of a TCP address, then marks the
            /// manager manual and closes through the same path as the connected case. On a false
            /// return or an exception it shows the message and leaves the dialog open.
            /// </summary>
            private void ConnectToAuvHardwareManual_CloseDialog()
            {
                MissionPlan.OceanBottomNode OceanBottom = GlobalSingleton.DataModel.GetManager<MissionPlan.OceanBottomNode>();

                string errorMessageTmp = string.Empty;
                try
                {
                    if (!OceanBottom.InitializeWithoutDebug(new EUri(), true, out errorMessageTmp))
                    {
                        Cursor.Current = Cursors.Default;
                        EMessageBox.Show(errorMessageTmp, "Error connecting to AUV hardware", MessageIcon.error);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;
                    EMessageBox.Show(ex.Message, "Error connecting to AUV hardware", MessageIcon.error);
                    return;
                }

                // ManualMode on the manager is set only after initialisation has succeeded; the
                // state fields after it change just before the dialog closes.
                OceanBottom.ManualMode = true;
                ConnectToHardware_Enabled = false;
                Cursor.Current = Cursors.Default;
                connectToAuvHardwareBtnText = "Connected";
                ConnectToHardwareSuccess_Show = true;
                ConnectToAuvHardware_CloseDialog();
            }


            /// <summary>
            /// Only index 0 (Cancel) is handled; it sets a Cancel result and closes with -1 as the
            /// result code.
            /// </summary>
            private void onButtonClick(int buttonIndex)
            {
                if (buttonIndex == 0)
                {
                    form.DialogResult = DialogResult.Cancel;
                    form.Close(-1);
                }
            }

            /// <summary>
            /// Copies noOfNodes into every OceanBottomNodeMissionManager under the manager, so with
            /// the default of 18 each one gets 18. It then closes the dialog, passing OK as its
            /// integer value.
            /// </summary>
            private void ConnectToAuvHardware_CloseDialog()
            {
                MissionPlan.OceanBottomNode OceanBottom = GlobalSingleton.DataModel.GetManager<MissionPlan.OceanBottomNode>();
                List<OceanBottomNodeMissionManager> missionManagers = OceanBottom.getSelectables<OceanBottomNodeMissionManager>();
                foreach (OceanBottomNodeMissionManager manager in missionManagers)
                {
                    manager.NumberOfNodes = noOfNodes;
                }
                form.DialogResult = DialogResult.OK;
                form.Close(((int)form.DialogResult));
            }

            /// <summary>
            /// Chooses the deploy path: step 3 is disabled and collapsed, and step 3a is shown and
            /// enabled so the NaviPac file can be picked.
            /// </summary>
            private void OnSituation_AboutToDeployNodes()
            {
                SelectSituation_Enabled = false;
                ConnectToNaviPac_Enabled = true;
                ConnectToNaviPac_Show = true;
                handler.CloseSection(SelectSituation_SectionName);
            }

            /// <summary>
            /// Chooses the path without vessel information. The client is initialised with just the
            /// dataset name, attached to the tree with the camera moved to it, and the dialog
            /// closes with OK, skipping 3a and 3b.
            /// </summary>
            private void OnSituation_PrepareOrMonitor()
            {
                // close this dialog and hope for the best
                Cursor.Current = Cursors.WaitCursor;
                enableButtons[0] = false;

                string initErrorMessage =  String.Empty;
                // The async call runs on the thread pool while Wait blocks the dialog until it
                // finishes. The exception is caught inside the lambda, so only its message comes
                // back, and an empty message means success.
                Task.Run(async () =>
                  {
                    try
                    {
                        await obnClient.Initialize(DatasetName);
                    }
                    catch (Exception ex)
                    {
                        initErrorMessage = ex.Message;
                    }
                }).Wait();

                // On failure Cancel is enabled again, so the user can leave or pick the other
                // situation.
                if (!(initErrorMessage.Equals(String.Empty)))
                {
                    EMessageBox.Show(initErrorMessage, "Failed to connect to OBN server");
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                AddObnClientToTree(true);

                Cursor.Current = Cursors.Default;
                // Cancel is left disabled; the form is closed right after.
                enableButtons[0] = false;

                form.DialogResult = DialogResult.OK;
                form.Close(((int)form.DialogResult));
            }

            /// <summary>
            /// Delegate shape used to run AddObnClientToTree again on the main form's thread.
            /// </summary>
            delegate void AddObnClientToTreeDelegate(bool moveCameraToDataSet);

            /// <summary>
            /// Attaches the shared client under an OceanBottomNodesTreeList in the project,
            /// creating the list on first use, and can move the camera to the dataset. A caller
            /// that is not on the UI thread gets a queued BeginInvoke, so it returns before the
            /// tree changes.
            /// </summary>
            private void AddObnClientToTree(bool moveCameraToDataSet = false)
            {
                if (GlobalSingleton.MF.InvokeRequired)
                {
                    GlobalSingleton.MF.BeginInvoke(new AddObnClientToTreeDelegate(AddObnClientToTree), moveCameraToDataSet);
                    return;
                }

                // The project is used only when no tree list exists yet, as the parent of the new
                // one.
                EProject project = GlobalSingleton.DataModel.getSelectable<EProject>();

                OceanBottomNodesTreeList nodesTreeList = GlobalSingleton.DataModel.getSelectable<OceanBottomNodesTreeList>();
                if (nodesTreeList == null)
                {
                    nodesTreeList = new OceanBottomNodesTreeList();
                    project.AddChild(nodesTreeList);
                }
                nodesTreeList.AddChild(obnClient, true);

                if (moveCameraToDataSet)
                {
                    // The camera is optional; with no GL view or no camera the client is still
                    // added, but the camera does not move.
                    ECamera c = GlobalSingleton.glp?.Camera;
                    if (c != null)
                    {
                        obnClient.doMoveTo(c);
                    }
                }
            }

            /// <summary>
            /// Builds a tcp URI from auv_host and auv_port, runs the static readiness check, then
            /// initialises the manager with the false flag. Each failure shows its message,
            /// restores the cursor and Cancel, and returns, leaving host and port editable for
            /// another try.
            /// </summary>
            private void ConnectToAuvHardware()
            {
                enableButtons[0] = false;
                Cursor.Current = Cursors.WaitCursor;
                EUri hardwareUri = new EUri();
                hardwareUri.Scheme = "tcp";
                hardwareUri.Host = auv_host;
                hardwareUri.setPort(auv_port);

                MissionPlan.OceanBottomNode OceanBottom = GlobalSingleton.DataModel.GetManager<MissionPlan.OceanBottomNode>();

                string errorMessageTmp = string.Empty;
                // The readiness check runs before any initialisation, so a failure here leaves the
                // manager untouched.
                if (!MissionPlan.OceanBottomNode.areWeReadyForInitializing(hardwareUri, out errorMessageTmp))
                {
                    Cursor.Current = Cursors.Default;
                    EMessageBox.Show(errorMessageTmp, "Error connecting to AUV hardware", MessageIcon.error);
                    enableButtons[0] = true;
                    return;
                }

                try
                {
                    if (!OceanBottom.InitializeWithoutDebug(hardwareUri, false, out errorMessageTmp))
                    {
                        Cursor.Current = Cursors.Default;
                        EMessageBox.Show(errorMessageTmp, "Error connecting to AUV hardware", MessageIcon.error);
                        enableButtons[0] = true;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;
                    EMessageBox.Show(ex.Message, "Error connecting to AUV hardware", MessageIcon.error);
                    enableButtons[0] = true;
                    return;
                }

                // Success locks the host, port and connect button, relabels the button Connected
                // and reveals the Done button. Cancel stays disabled, so Done is the way out of
                // the dialog from here.
                ConnectToHardware_Enabled = false;
                Cursor.Current = Cursors.Default;
                connectToAuvHardwareBtnText = "Connected";
                ConnectToHardwareSuccess_Show = true;
            }

            /// <summary>
            /// Checks the chosen .npp path, creates the NaviPac connection node, reads the surface
            /// vessel and underwater vehicles from NaviPac data, and registers them with the OBN
            /// server under DatasetName. The client is added to the tree and section 3b opens only
            /// when all of these steps succeed.
            /// </summary>
            private void OnNaviPacConnect()
            {
                // The test is a substring match, so a path like survey.npp.bak passes here and is
                // then checked only for existence.
                if (!NpConfigFilePath.Contains(".npp"))
                {
                    EMessageBox.Show("You need to select a valid NaviPac configuration file (*.npp), currently you only have:\n" + NpConfigFilePath, "Navipac configuration file not selected");
                    return;
                }
                if (!File.Exists(NpConfigFilePath))
                {
                    EMessageBox.Show("Could not find NaviPac configuration file (*.npp). Please check that the path is valid, that the file exist and that you have permission to read it", "Navipac configuration file not found");
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;
                enableButtons[0] = false;

                string errorMessageTmp = string.Empty;
                // If a connection node already exists in the data model, nothing is created and
                // the given path is not loaded into it; the call still reports success.
                if (!CreateNavipacConnectionNode(NpConfigFilePath, out errorMessageTmp))
                {
                    EMessageBox.Show(errorMessageTmp, "Failed to load Navipac configuration file");
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                string surfaceVessel = String.Empty;
                List<string> underwaterVehicles = new List<string>();
                errorMessageTmp = string.Empty;
                // The vessel and vehicle names come from NaviPac data through a static method, not
                // from the path, so they depend on the connection node set up just above.
                if (!(SynefenDatabaseClient.TryGetVesselAndVehiclesFromNaviPacData(out surfaceVessel, out underwaterVehicles, out errorMessageTmp)))
                {
                    EMessageBox.Show(errorMessageTmp, "The NaviPac configuration is missing required objects");
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                // The same blocking pattern as the other client calls: the exception message is
                // captured inside the lambda, and an empty string means the registration went
                // through.
                string initErrorMessage = String.Empty;
                Task.Run(async () =>
                {
                    try
                    {
                        await obnClient.Initialize(DatasetName, surfaceVessel, underwaterVehicles);
                    }
                    catch (Exception ex)
                    {
                        initErrorMessage = ex.Message;
                    }
                }).Wait();

                if (!(initErrorMessage.Equals(String.Empty)))
                {
                    EMessageBox.Show("NaviPac informations successfully aquired, but failed to register vessels and vehicles with OBN server:\n" + initErrorMessage, "Failed to register vessels and vehicles with OBN server");
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                AddObnClientToTree(true);

                // Success moves the flow on: step 3a is locked and collapsed, 3b is shown and
                // enabled, and Cancel can be used again.
                ConnectToNaviPac_Enabled = false;
                ConnectToHardware_Enabled = true;
                ConnectToHardware_Show = true;
                Cursor.Current = Cursors.Default;
                enableButtons[0] = true;

                handler.CloseSection(ConnectToNaviPac_SectionName);
            }

            /// <summary>
            /// Adds a NaviPac connection node to the project only when none exists. The creation
            /// runs synchronously on the main form's thread through Invoke, because it changes the
            /// project tree and refreshes the data model. The node is registered as the data
            /// model's connection node before the configuration file is loaded. errorMessage stays
            /// empty.
            /// </summary>
            private bool CreateNavipacConnectionNode(string configPath, out string errorMessage)
            {
                errorMessage = string.Empty;
                NaviPacConnectionNode naviConnect = GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>();
                if (naviConnect == null)
                {
                    GlobalSingleton.MF.Invoke(new Action(() =>
                    {
                        // The node is created with a loopback host and the port shown, before the
                        // configuration file is loaded into it.
                        naviConnect = new NaviPacConnectionNode("127.0.0.1", 4884);
                        GlobalSingleton.DataModel.getSelectable<EProject>().AddChild(naviConnect);
                        GlobalSingleton.DataModel.MyNaviSuitConnectionNode = naviConnect;
                        GlobalSingleton.DataModel.Refresh();
                        naviConnect.LoadConfigFile(configPath);
                    }));
                }
                return true;
            }

            /// <summary>
            /// Connects through the online manager's NaviPac dialog, then polls for up to 30
            /// seconds, sleeping 10 ms per pass. It stops once the connection node reports
            /// connected to the chosen host and the vessel data can be read. From the server
            /// registration onwards it follows the same steps as OnNaviPacConnect.
            /// </summary>
            private void Old_OnNaviPacConnect_DeleteMe()
            {
                // The project is saved on the UI thread first when any non-passive vehicle exists;
                // a save failure is only logged and does not stop the connect.
                if (GlobalSingleton.DataModel.AnyNonPassiveVehicles())
                {
                    try
                    {
                        GlobalSingleton.MF_Invoke(GlobalSingleton.DataModel.onSaveProject);
                    }
                    catch (Exception e)
                    {
                        GlobalSingleton.LogMessage(e.ToString());
                    }
                }

                AlvetroOnline.searchResult info = GlobalSingleton.DataModel.GetOnlineManager(true).openFilteredConnectDialog(new AlvetroOnline.Protocols[] { AlvetroOnline.Protocols.NaviPacRemoteAccess });

                Cursor.Current = Cursors.WaitCursor;
                enableButtons[0] = false;

                bool isConnected = false;
                string surfaceVessel = String.Empty;
                List<string> underwaterVehicles = new List<string>();
                string errorMessageTmp = string.Empty;
                bool success = true;
                // The deadline uses local wall-clock time. Each pass checks the connection, the
                // host match and the vessel lookup together, and the loop ends at the first pass
                // where all three hold.
                DateTime timeoutTime = DateTime.Now.AddSeconds(30);
                while (DateTime.Now < timeoutTime)
                {
                    isConnected = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.isConnected() == true;
                    // Because of short-circuit evaluation, the host comparison and the vessel
                    // lookup run only once the node is connected.
                    if (isConnected
                        && ((IPEndPoint)info).Address.ToString().Equals(GlobalSingleton.DataModel.MyNaviSuitConnectionNode.GetConnectionHost())
                         && SynefenDatabaseClient.TryGetVesselAndVehiclesFromNaviPacData(out surfaceVessel, out underwaterVehicles, out errorMessageTmp))
                    {
                        success = true;
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }


                if (!isConnected)
                {
                    EMessageBox.Show("Could not connect to NaviPac", "Failed connection");
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                if (!(success))
                {
                    EMessageBox.Show(errorMessageTmp, "Failed to get surface vessel and vehicles information from NaviPac");
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                string initErrorMessage = String.Empty;
                Task.Run(async () =>
                {
                    try
                    {
                        await obnClient.Initialize(DatasetName, surfaceVessel, underwaterVehicles);
                    }
                    catch (Exception ex)
                    {
                        initErrorMessage = ex.Message;
                    }
                }).Wait();

                if (!(initErrorMessage.Equals(String.Empty)))
                {
                    EMessageBox.Show("NaviPac informations successfully aquired, but failed to register vessels and vehicles with OBN server:\n" + initErrorMessage, "Failed to register vessels and vehicles with OBN server");
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                AddObnClientToTree(true);

                ConnectToNaviPac_Enabled = false;
                ConnectToHardware_Enabled = true;
                ConnectToHardware_Show = true;
                Cursor.Current = Cursors.Default;
                enableButtons[0] = true;

                handler.CloseSection(ConnectToNaviPac_SectionName);
            }

            /// <summary>
            /// Checks the name, its uniqueness, the drape surface and the file extension in that
            /// order, stopping at the first failure with Cancel enabled again. It then imports the
            /// .r01 file, drapes the depths if asked, creates the dataset on the server and unlocks
            /// step 3.
            /// </summary>
            private void OnDatasetCreate()
            {
                Cursor.Current = Cursors.WaitCursor;
                enableButtons[0] = false;

                string errorMessageTmp = string.Empty;
                string validationResult;
                // The naming rules sit in ValidateDatasetName; its validationResult output is not
                // used here.
                if (!SynefenDatabaseClient.ValidateDatasetName(DatasetName, out validationResult, out errorMessageTmp))
                {
                    EMessageBox.Show(errorMessageTmp, "Invalid name of dataset", MessageIcon.error);
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }
                // The uniqueness check ignores case, so "Line01" is rejected when "line01" exists.
                // It compares only against the list fetched at connect time.
                foreach (ObnDataSetListItem item in datasetList)
                {
                    if (item.DataSetName.Equals(DatasetName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        EMessageBox.Show("A dataset with the name " + DatasetName + " already exist", "Invalid name of dataset", MessageIcon.error);
                        Cursor.Current = Cursors.Default;
                        enableButtons[0] = true;
                        return;
                    }
                }

                if (CreateDataSet_DrapeToDtm && (currentDrapeSurfaceItem == null))
                {
                    EMessageBox.Show("You must select an existing surface (DTM) to drape the imported nodes to, or unselect 'Drape to surface'", "No surface to drape to", MessageIcon.error);
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                // The extension check is case-sensitive, so a file ending in .R01 is refused.
                if (!ImportDatasetFilePath.EndsWith(".r01"))
                {
                    EMessageBox.Show("Invalid file format. The file must have the extension .r01", "Invalid file format", MessageIcon.error);
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                Sps_Document importedData = null;
                errorMessageTmp = string.Empty;
                importedData = SynefenDatabaseClient.ImportFileToDocument(ImportDatasetFilePath, out errorMessageTmp);
                // A null document signals that the import failed; errorMessageTmp then holds the
                // reason.
                if (importedData == null)
                {
                    EMessageBox.Show(errorMessageTmp, "Failed to import file", MessageIcon.error);
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                // Drape nodes to DTM
                if (CreateDataSet_DrapeToDtm && (currentDrapeSurfaceItem != null))
                {
                    // Each record's Depth is replaced by the surface height interpolated at its
                    // Easting and Northing. The record is written back by index, so the change
                    // lands in the list whether Sps_Record is a class or a struct.
                    for (int k = 0; k < importedData.records.Count; k++)
                    {
                        Sps_Record rec = importedData.records[k];
                        rec.Depth = currentDrapeSurfaceItem.GetFastZInterpolated(rec.Easting, rec.Northing);
                        importedData.records[k] = rec;
                    }
                }

                // No handler wraps this call, so a failure in CreateNewDataSet reaches Wait as an
                // AggregateException, and the flags below stay unchanged.
                Task.Run(async () =>
                {
                    await obnClient.CreateNewDataSet(importedData, DatasetName);
                }).Wait();

                // DatasetName already holds the new name, so later steps use this dataset; step 2a
                // is locked and step 3 is enabled.
                CreateDataSet_Enabled = false;
                SelectSituation_Enabled = true;

                Cursor.Current = Cursors.Default;
                enableButtons[0] = true;

                createDatasetBtnText = "Created";
                handler.CloseSection(CreateDataSet_SectionName);
            }

            /// <summary>
            /// Switches from picking a dataset to creating one: step 2 is locked and collapsed, and
            /// section 2a is shown and enabled.
            /// </summary>
            private void OnShowDatasetCreate()
            {
                SelectDataSet_Enabled = false;
                CreateDataSet_Show = true;
                CreateDataSet_Enabled = true;
                handler.CloseSection(SelectDataSet_SectionName);
            }

            /// <summary>
            /// A null selection shows an info message and leaves step 2 open. Otherwise the
            /// selected name becomes DatasetName, which later steps pass to the client's
            /// Initialize.
            /// </summary>
            private void OnDatasetSelect()
            {
                if (currentDatasetItem == null)
                {
                    EMessageBox.Show("You must select a dataset", "No dataset selected", MessageIcon.info);
                    return;
                }

                DatasetName = currentDatasetItem.DataSetName;
                SelectDataSet_Enabled = false;
                SelectSituation_Enabled = true;

                handler.CloseSection(SelectDataSet_SectionName);
            }

            /// <summary>
            /// Returns null when the listing fails, and that is what callers treat as failure. The
            /// error message then says why.
            /// </summary>
            private List<ObnDataSetListItem> GetListOfObnDataSets(SynefenDatabaseClient obn, out string errorMessage)
            {
                // The list is filled inside the async lambda. If a failure comes partway through,
                // whatever was added is discarded and null is returned instead.
                List<ObnDataSetListItem> datasets = new List<ObnDataSetListItem>();
                errorMessage = string.Empty;

                // get file list
                string internalErrorMessage = String.Empty;
                bool connectionFailed = false;
                // Blocks until the listing completes; the results and errors come back through
                // captured locals, not through the task.
                Task.Run(async () =>
                {
                    try
                    {
                        // The response holds the project list under result.Result.Projects. Each
                        // project's id and name become one list item, and an empty server list
                        // gives an empty, non-null result.
                        var result = await obn.GetAllProjectsAsync();
                        foreach (ProjectDto project in result.Result.Projects)
                        {
                            datasets.Add(new ObnDataSetListItem()
                            {
                                DataSetId = project.Id,
                                DataSetName = project.Name
                            });
                        }
                    }
                    catch (TimeoutException)
                    {
                        // A timeout gets a fixed message and also raises an alert, while any other
                        // exception passes back only its own message.
                        internalErrorMessage = "Timeout - Failed to get datasets from OBN dataset server";
                        Alvetro.Common.AlertCenter.AlertAbout.Error("OBN dataset server", internalErrorMessage);
                        connectionFailed = true;
                    }
                    catch (Exception ex)
                    {
                        internalErrorMessage = ex.Message;
                        connectionFailed = true;
                    }
                }).Wait();

                errorMessage = internalErrorMessage;

                if (connectionFailed)
                {
                    return null;
                }

                return datasets;
            }

            /// <summary>
            /// Step 1 handler: connects with the entered credentials, stores them for next time,
            /// lists the server's datasets, and on success opens step 2. A failed connect or
            /// listing keeps step 1 enabled, so the user can correct the credentials.
            /// </summary>
            private void OnObnServerConnect()
            {
                string errorMessage = string.Empty;
                Cursor.Current = Cursors.WaitCursor;
                enableButtons[0] = false;

                if (!obnClient.Connect(ObnServerEndPoint.Address.ToString(), ObnServerEndPoint.Port, ObnServerUser, ObnServerPassword, out errorMessage))
                {
                    EMessageBox.Show(errorMessage, "Failed to connect to OBN dataset server", MessageIcon.error, true);
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                // store server (ip, user, password) in storage file for persistence
                ServerAccessInfo info = new ServerAccessInfo() { ServerAddress = ObnServerEndPoint.Address, Port = ObnServerEndPoint.Port, User = ObnServerUser, Password = ObnServerPassword };
                // Failing to store the credentials is only shown as information; errorMessage is
                // cleared and the handler goes on to the listing.
                if (!(ServerAccessInfoService.Instance.AddServerAccessInfo(info, out errorMessage)))
                {
                    EMessageBox.Show("you will might have to enter the login infromation again next time you open the project.\nDetails: " + errorMessage, "Failed to store login information for OBN dataset server", MessageIcon.info, true);
                    errorMessage = string.Empty;
                }


                List<ObnDataSetListItem> datasets = GetListOfObnDataSets(obnClient, out errorMessage);
                if (datasets == null)
                {
                    EMessageBox.Show(errorMessage, "OBN dataset server error", MessageIcon.error);
                    Cursor.Current = Cursors.Default;
                    enableButtons[0] = true;
                    return;
                }

                // The fetched list replaces the combo's data and becomes the set checked for
                // duplicate names.
                datasetList = datasets;
                ConnectToOBN_Enabled = false;
                SelectDataSet_Enabled = true;
                Cursor.Current = Cursors.Default;
                enableButtons[0] = true;
                ObnConnectionBtnText = "Connected";

                handler.CloseSection(ConnectToOBN_SectionName);
            }

            /// <summary>
            /// Nothing happens on OK; all the setup work is done in the step handlers before the
            /// dialog closes.
            /// </summary>
            public void OnOk(AutoForm.Host h)
            {

            }

            /// <summary>
            /// Resets the cursor and, when the client has a parent in the tree, detaches and
            /// disposes it; a client that was never added to the tree is left as it is.
            /// </summary>
            public void OnCancel(AutoForm.Host h)
            {
                Cursor.Current = Cursors.Default;
                if (obnClient.m_Parent != null)
                {
                    obnClient.m_Parent.RemoveChild(obnClient);
                    obnClient.Dispose();
                }
            }
        }
    }
}
