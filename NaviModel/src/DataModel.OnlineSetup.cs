/*
 * Adds to DataModel the menu and toolbar actions for online work: screen-recording wrap-up,
 * launching the external setup and logging programs, sending remote start/stop requests, opening
 * views and tools, and cycling survey colour modes and palettes. Video recording finishes in three
 * hops: stopRecording parks the recorder in the Temp store, a progress-form worker (packRecording)
 * packs it, and packingFinished runs back on the main form thread to show the save dialogs.
 * Colour-mode and palette cycling share the stepp helper and the colormodeToggles and
 * paletteToggles lists, which the selection dialogs fill. The drop-action and column-data methods
 * at the end build per-point table columns from a ColumnData request; GetDataOfType fills a
 * DataTypeInfo once and then offers it to every Check method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using static NaviModel.AsciiExportForm;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using Alvetro.DBIO;
using ZenbeDex;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using Alvetro.Utils.Annotations;
using Alvetro.Utils.Config;
using Alvetro.Utils.AlvetroIO;
using static Alvetro.Utils.AlvetroIO.AlvetroOnline;
using static Alvetro.Utils.ECrashLog.Method;
using static Alvetro.Utils.UnitScheme;
using CaltaTec;
using static CaltaTec.ECamera;
using EOpenCL;
using Alvetro.Utils.LiveData;
using Newtonsoft.Json;
using NaviModel.Event;
using NaviModel.NaviPac;
using NaviModel.NaviPac.RigMove;
using NaviModel.Runline;
using NaviModel.Dashboard;
using NaviModel.VideoImaging;
using NaviModel.VideoDisplay;
using JetBrains.Annotations;

namespace NaviModel
{
    public partial class DataModel : ENMSelectable, SelroNor.IDocument, CaltaTec.IDrawRoot, IObjectFactory, CaltaTec.GLParameters.IGraphicsErrorListener, ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// Ends a recording; with makeVideo true the captured frames are packed into a video in the
        /// background, otherwise the recorder is simply dropped.
        /// </summary>
        internal void stopRecording(bool makeVideo)
        {
            if (recorder != null)
            {
                if (makeVideo)
                {
                    // Captured before packing starts so that packRecording can stamp the recorder
                    // with the elapsed wall-clock time.
                    RecordingTime = DateTime.Now - StartTime;
                    // The progress worker receives only a ThreadInfo, so the recorder is handed
                    // over through the Temp store under the key "recorder".
                    Alvetro.Common.Utils.Temp.set("recorder", recorder);
                    Alvetro.Utils.ProgressForm.Start("Finalizing Video", "Packing files", packRecording, true, null, GlobalSingleton.MF);
                }
                // Cleared right after the pack is queued, so isRecording reports false while
                // packing is still running.
                recorder = null;
            }
            // The screen update timer is stopped even when no recorder was active.
            if (UpdateScreen != null)
            {
                UpdateScreen.Stop();
            }
        }

        internal bool isRecording()
        {
            return recorder != null;
        }

        /// <summary>
        /// Runs as the ProgressForm worker; reads the recorder that stopRecording placed in the
        /// Temp store and returns quietly if none is there.
        /// </summary>
        private void packRecording(Alvetro.Utils.ProgressForm.ThreadInfo ti)
        {
            CaltaTec.ScreenRecorder mrecorder = Alvetro.Common.Utils.Temp.get("recorder", false) as CaltaTec.ScreenRecorder;
            if (mrecorder == null)
            {
                return;
            }
            mrecorder.RecordingTime = RecordingTime;
            // Pack progress is forwarded to the progress form with an empty status text.
            mrecorder.pack(delegate (double x) { ti.onProgress(x, ""); });
            // packingFinished shows dialogs, so it is marshalled onto the main form thread instead
            // of running on this worker.
            GlobalSingleton.MF_Invoke(delegate () { packingFinished(); });
        }

        /// <summary>
        /// Expects the pack step to have written out.mp4 in the temp folder; reports an error if
        /// the file is missing, otherwise offers to move it to a user-chosen location.
        /// </summary>
        private void packingFinished()
        {
            string packfile = Alvetro.Utils.EUtil.getTempFolder() + @"\out.mp4";
            FileInfo packinfo = new FileInfo(packfile);
            if (!packinfo.Exists)
            {
                EMessageBox.ShowError("The .mp4 movie clip was not created\n" + packfile, "Video packing error");
                return;
            }
            int save = EMessageBox.Show("Video packed to " + Alvetro.Utils.EUtil.FormatFileSize(packinfo.Length), "Flythrough done", "Save As...|Cancel", Alvetro.Utils.MessageIcon.Information, null);
            // Button index 1 is Cancel; the packed file stays in the temp folder.
            if (save == 1)
            {
                return;
            }
            string videofile = EFile.saveFileDialog("Movies (*.mp4)|*.mp4|All Files|*.*", @"c:\temp\", "VideoSaveFolder");
            if (videofile == null)
            {
                return;
            }
            // A failed move ends the flow with no further message from here.
            if (!EFile.Move(packfile, videofile, false))
            {
                return;
            }
            // Index 0 is OK; any other result opens the folder of the saved video.
            if (EMessageBox.Show(videofile, "Video Recording Ready", "OK|Open Containing Folder{folder}") == 0)
            {
                return;
            }
            EUtil.OpenFolder(videofile);
        }


        public void onRecordVideo()
        {
            NaviModel.ProjectTree.CameraPathManager.onOpenRecordingPanel();
        }

        public void onEnableLiveDataManager()
        {
            var manager = GetLiveDataManager(true);
            if (manager != null)
            {
                Select(manager);
            }
        }

        public void onMasterRemoteStatus(Dictionary<string, string> pars)
        {
        }

        /// <summary>
        /// Asks the user which vessel gets the waypoint unless useLastVessel is set and a vessel
        /// was chosen before; the choice is kept in lastVesselWaypointObject for the next call.
        /// </summary>
        private void newVesselWaypoint(bool useLastVessel)
        {
            if (!useLastVessel || lastVesselWaypointObject == null)
            {
                // Only E3DLink objects whose parent is a NaviPacConnectionNode count as vessels.
                List<E3DLink> vessels = GlobalSingleton.DataModel.getSelectables<E3DLink>().Where(x => x.m_Parent is NaviPacConnectionNode).ToList();

                if (vessels.Any())
                {
                    int id = EUtil.GetUserValue<E3DLink>("What vessel should be used?", "Vessel to use for waypoint", vessels);
                    // A negative id means the user cancelled; any earlier choice then stays in
                    // place and is still used below.
                    if (id >= 0)
                    {
                        lastVesselWaypointObject = vessels[id];
                    }

                }
            }
            // Does nothing when no vessel has ever been chosen.
            lastVesselWaypointObject?.OnCreateVesselWaypoint();
        }

        /// <summary>
        /// Never returns null: falls back to a new empty NMPalette when the palette folder is
        /// missing, no file matches, or loading fails.
        /// </summary>
        public NMPalette getPalette(string name)
        {
            string paletteDir = ProjectStyle.getPalettesDir();

            if (System.IO.Directory.Exists(paletteDir))
            {
                // Matches the file name without extension exactly and case-sensitively; with
                // several matches (for example the same name under two extensions) the first
                // listed file wins.
                string palfile = System.IO.Directory.GetFiles(paletteDir).FirstOrDefault(kk => System.IO.Path.GetFileNameWithoutExtension(kk) == name);

                if (palfile != null)
                {
                    NMPalette palette = new NMPalette();
                    if (palette.LoadPal(palfile))
                    {
                        return palette;
                    }
                }
            }
            return new NMPalette();
        }

        public List<NMPalette> getPalettes()
        {
            return ProjectStyle.getPalettes();
        }

        /// <summary>
        /// Builds the config program folder from the directory part of the install folder path: for
        /// most application types it is that directory plus "\&lt;installDir&gt; &lt;config
        /// name&gt;", while the Helmsman type uses its Bin subfolder.
        /// </summary>
        public static string GetConfigDirectory()
        {
            var appType = GlobalSingleton.RenriNixApplication.GetApplicationType();
            string navisuiteConfigName = "Config";
            string installDir = appType.ToString();

            string alvetroHome = Environment.GetEnvironmentVariable("EIVAHOME");

            // KudaCore switches to a different folder and config name when NaviPac is enabled.
            if (appType == ApplicationType.KudaCore)
            {
                installDir = "Kuda Core";
                if (ConfigHelper.IsNaviPacEnabled())
                {
                    installDir = "Kuda Pro";
                    navisuiteConfigName = "Sonar Config";
                }

            }
            else if (appType == ApplicationType.Helmsman)
            {
                installDir = "Naviscan";
            }

            string alvetroBin = Path.GetDirectoryName(EUtil.GetInstallFolder()) ?? "";
            // alvetroHome is read and cleared here but is not used to build the returned path.
            if (!(string.IsNullOrEmpty(alvetroHome)) && !alvetroHome.Contains(alvetroBin))
            {
                alvetroHome = string.Empty;
            }

            string pathToNaviSuiteConfig = alvetroBin + @"\Bin\";
            // Example: a base directory D with install name N and the default config name gives
            // "D\N Config"; for Helmsman the result stays "D\Bin\".
            if (installDir != "Naviscan")
                pathToNaviSuiteConfig = alvetroBin + @"\" + installDir + " " + navisuiteConfigName;
            return pathToNaviSuiteConfig;
        }

        /// <summary>
        /// Launches the external sonar config program from GetConfigDirectory; the Helmsman type
        /// uses a fixed executable name and no config file.
        /// </summary>
        public static void StartSonarSetup()
        {
            var dir = GetConfigDirectory();
            var navisuiteName = ConfigHelper.GetNaviSuiteConfigName();
            var filePath = ConfigHelper.GetDefaultNaviSuiteConfigFilePath();

            var appType = GlobalSingleton.RenriNixApplication.GetApplicationType();
            if (appType == ApplicationType.Helmsman)
            {
                navisuiteName = "NSConfig.exe";
                filePath = string.Empty;
            }
            // Only NotInstalled and AlreadyRunning are reported to the user; every other result
            // passes silently.
            switch (ConfigHelper.OpenNaviSuiteConfig(dir, navisuiteName, navisuiteName, filePath))
            {
                case HelperResponse.NotInstalled:
                    GlobalSingleton.LogError("Could not locate install directory of config program: " + dir);
                    EMessageBox.Show("Could not locate install directory of config program. Sonar setup not started.");
                    break;
                case HelperResponse.AlreadyRunning:
                    EMessageBox.Show("Config is already open.");
                    break;
            }
        }

        public static void StartNavigationSetup()
        {
            // Opens the navigation setup with the default project file; the NotInstalled log entry
            // shows the EIVAHOME variable, or a placeholder when it is unset.
            switch (ConfigHelper.OpenNaviPac(ConfigHelper.GetDefaultNaviPacProjectFilePath()))
            {
                case HelperResponse.NotInstalled:
                    var eivahome = Environment.GetEnvironmentVariable("EIVAHOME");
                    GlobalSingleton.LogError("Could not locate install directory of config program: " + (eivahome ?? "EIVAHOME not set"));
                    EMessageBox.Show("Could not locate install directory of navigation setup program. Navigation setup not started.");
                    break;
                case HelperResponse.AlreadyRunning:
                    EMessageBox.Show("Navigation setup is already open.");
                    break;
            }
        }

        /// <summary>
        /// Goes online for logging; a supervisor sends a remote start/stop request instead of
        /// starting local programs.
        /// </summary>
        public static void StartSonarLogging()
        {
            bool loadNavipac = false;
            if (ConfigHelper.IsNaviPacEnabled())
            {
                loadNavipac = true;

                // When NaviPac is enabled and no NaviPacConnectionNode manager exists yet, the
                // default project file is read first so navigation data has a manager before going
                // online.
                if (GlobalSingleton.DataModel.GetManager<NaviPacConnectionNode>(false) == null)
                {
                    NaviPacConnectionNode.ReadNavipacProjectFile(ConfigHelper.GetDefaultNaviPacProjectFilePath());
                }
            }

            if (GlobalSingleton.NaviModelOptions.GetGeneralSettings().IsSupervisor)
            {
                SupervisorStartSonarLogging();
            }
            else
            {
                var navisCanArgs = ConfigHelper.GetNaviScanOnlineArguments();
                var navipacArgs = ConfigHelper.GetNaviPacOnlineArguments();
                ConfigHelper.GoOnline(loadNavipac, navisCanArgs, navipacArgs);
            }
        }

        /// <summary>
        /// Sends a blocking GET for "startnavipac", resolved against the client's BaseAddress; true
        /// only on a success status code.
        /// </summary>
        public static bool StartConfig(HttpClient client)
        {
            ECrashLog.sLogMessage("RemoteClient: Requesting Start NaviPac");
            try
            {
                var response = client.GetAsync("startnavipac");
                // Wait blocks the caller until the response arrives or the client timeout elapses;
                // connection errors and timeouts surface as exceptions, are written to the
                // console, and yield false.
                response.Wait();
                return response.Result.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Mirror of StartConfig that requests "stopnavipac"; the same blocking and false-on-error
        /// rules apply.
        /// </summary>
        public static bool StopConfig(HttpClient client)
        {
            ECrashLog.sLogMessage("RemoteClient: Requesting Stop NaviPac");
            try
            {
                var response = client.GetAsync("stopnavipac");
                response.Wait();
                return response.Result.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// True only when the current workspace has the HAS_REMOTES setting; the default is false.
        /// </summary>
        public static bool DisplayConfigToolbar()
        {
            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false))
            {
                return true;
            }
            return false;
        }
        public static bool DisplayNaviPacSetupToolbar()
        {
            return ConfigHelper.IsNaviPacEnabled();
        }

        /// <summary>
        /// False when there is no imaging manager, its path list is null, or the list is empty.
        /// </summary>
        public bool HasImages()
        {
            ImagingSeries mgr = getImagesManager(false);
            if (mgr == null)
            {
                return false;
            }
            if (mgr.ImagePaths == null)
            {
                return false;
            }
            return mgr.ImagePaths.Count != 0;
        }

        /// <summary>
        /// True when at least one video type in the video manager has a child node; false when
        /// there is no manager.
        /// </summary>
        public bool HasVideos()
        {
            ProjectTree.VideoManager mgr = getVideoManager(false);
            if (mgr == null)
            {
                return false;
            }
            List<ProjectTree.VideoManager.VideoType> propertyVideoTypes = mgr.getVideoTypes();
            return checkIfAnyVideoExistsInTheTree(propertyVideoTypes);
        }

        private bool checkIfAnyVideoExistsInTheTree(List<ProjectTree.VideoManager.VideoType> videoTypes)
        {
            foreach (ProjectTree.VideoManager.VideoType videoType in videoTypes)
            {
                if (videoType.m_Children.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports Unknown whenever the video window is not visible, without touching
        /// VideoWindow.Instance.
        /// </summary>
        public VideoWindow.VideoState GetVideoPlayState()
        {
            if (VideoWindow.FormVisible)
            {
                return VideoWindow.Instance.PlayState;
            }
            return VideoWindow.VideoState.Unknown;
        }

        public void onCompareEventCollections()
        {
            EventCollectionComparer.OnCompareEventCollections(null, null);
        }

        public void onSSSClassifierTool()
        {
            GlobalSingleton.MF_Invoke(delegate ()
            {
                EMessageBox.Show("Start implementing classifier tool", "CONGRATS");
            });
           
        }

        /// <summary>
        /// Counts cameras of the existing streaming manager; passing false means none is created,
        /// so zero is returned when it is absent.
        /// </summary>
        public int CameraCount()
        {
            CamerasManager cameraMgr = GlobalSingleton.DataModel.GetGStreamingManager(false);
            if (cameraMgr == null) return 0;
            return cameraMgr.GetCameras().Count;
        }

        /// <summary>
        /// Lets the user pick a NaviPac connection object and adds a tug view for it; returns
        /// without change when there is no NaviPac manager or the pick is cancelled.
        /// </summary>
        public void OnNewTugViewWindow()
        {
            NaviPacConnectionNode mgr = GlobalSingleton.DataModel.GetManager<NaviPacConnectionNode>(false);
            if (mgr == null)
                return;
            NaviPacConnectionObject tug = mgr.getSelectableFromUser<NaviPacConnectionObject>("Choose Tug", GlobalSingleton.MF, mgr.getSelectables<NaviPacConnectionObject>());
            if (tug == null)
                return;
            TugViewModel tugViewNode = new TugViewModel(tug);
            GetDataModel().GetViews().AddChild(tugViewNode);
        }


        /// <summary>
        /// Creates a "CursorView" data view bound to nine double-valued live data channels of the
        /// project root, from Easting to the WGS84 latitude and longitude.
        /// </summary>
        public void onMouseView(bool repeated = false)
        {
            var dataView = new DataViewViewNode();
            dataView.EModel.Name = "CursorView";
            List<TimeSeriesKey> map = new List<TimeSeriesKey>();
            // Called before the channel keys are looked up on the project root.
            MouseTouchInfo.setMouseInLiveData();

            EProject root = GlobalSingleton.DataModel.getSelectable<EProject>();
            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "Easting"));
            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "Northing"));
            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "Depth"));
            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "Lat"));
            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "Lon"));
            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "KP"));
            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "DCC"));

            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "Latitude (WGS84)"));
            map.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(root, "Longitude (WGS84)"));
            dataView.AddLiveData(map);
            if (dataView != null)
                GetDataModel().GetViews().AddChild(dataView, true);
        }

        public void ShowAllNoGoZones()
        {
            Geofences.ExclusionZone.ShowAllNoGoZones();
        }

        /// <summary>
        /// The recent-settings flag useOldEventingTablet chooses between toggling the older tablet
        /// form and the event manager's tablet.
        /// </summary>
        public void OpenEventtingTablet()
        {
            if (Alvetro.Utils.Recent.getBool("useOldEventingTablet", false))
            {
                GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._EventingTablet);
            }
            else
            {
                NaviModel.ProjectTree.EventManager.onOpenEventTablet();
            }
        }

        #region Renderwindow Manipulation

        /// <summary>
        /// Each action in this region forwards to the vehicle control window and does nothing while
        /// that window does not exist.
        /// </summary>
        public void StartSurveying()
        {
            GlobalSingleton.MF._VehicleControlWindow?.StartLine();
        }

        public void InvertLine()
        {
            GlobalSingleton.MF._VehicleControlWindow?.InvertLine();
        }

        public void NextSegment()
        {
            GlobalSingleton.MF._VehicleControlWindow?.NextSegment();
        }

        public void NextParallel()
        {
            GlobalSingleton.MF._VehicleControlWindow?.NextParallel();
        }

        public void ReverseStep()
        {
            GlobalSingleton.MF._VehicleControlWindow?.ReverseStep();
        }

        public void StopLine()
        {
            GlobalSingleton.MF._VehicleControlWindow?.StopLine();
        }

        public void Lr_indicator()
        {
            GlobalSingleton.MF._VehicleControlWindow?.LeftRightIndicator();
        }

        public void FilterVehicles()
        {
            // Forwards to the NaviSuite connection node; a no-op when it is null.
            GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.FilterVehicleControlWindow();
        }

        /// <summary>
        /// Same pick-and-add pattern as OnNewTugViewWindow, but it lists Vessel objects under the
        /// NaviSuite connection node and adds a VehicleViewNode.
        /// </summary>
        public void OnNewVehicleWindow()
        {
            NaviSuiteConnectionNode mgr = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
            if (mgr == null)
                return;

            Vessel tug = mgr.getSelectableFromUser<Vessel>("Choose Vehicle", GlobalSingleton.MF, mgr.getSelectables<Vessel>());
            if (tug == null)
                return;

            VehicleViewNode vehicleViewNode = new VehicleViewNode(tug);
            GetDataModel().GetViews().AddChild(vehicleViewNode);
        }

        #endregion

        /// <summary>
        /// Adds a SnapShotTool to the project only when none exists, so repeated calls keep a
        /// single instance.
        /// </summary>
        public void StartSnapShotTool()
        {
            if (GlobalSingleton.DataModel.getSelectable<SnapShotTool>() == null)
            {
                GlobalSingleton.DataModel._Project.AddChild(new SnapShotTool());
            }
        }

        public void OpenCameraManagerSettings()
        {
            // Passing true asks for the streaming manager to be created when missing.
            CamerasManager mgr = GetGStreamingManager(true);
            mgr.OnCameraManagerSettings();
        }

        /// <summary>
        /// Opens a NaviSuite project for a newly found server when the workspace asks for a new
        /// connection and the server's PROTOCOL is NaviScan or SceneServer.
        /// </summary>
        public void DoOnNewOnlineConnection(EOnline connection, AlvetroOnline.searchResult frmSelectedServer)
        {
            var NeedsNewNaviSuiteConnection = GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("NEED_NEW_NAVISUIT_CONNECTION", false);
            // Both sides are lower-cased, so the protocol match ignores case; a packet lacking the
            // PROTOCOL key makes the indexer throw.
            var protocol = frmSelectedServer.pkt.keyVal["PROTOCOL"].ToLower();
            if (NeedsNewNaviSuiteConnection && (protocol == "NaviScan".ToLower() || protocol == "SceneServer".ToLower()))
            {
                var filePath = GlobalSingleton.DataModel._ProjectFilePath;

                // A project file path is required; without one the user is asked to save a
                // project, and cancelling aborts with a warning.
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = EFile.saveFileDialog(ProjectFilter, null, "RecentProjectFolder");
                    if (filePath == null)
                    {
                        EMessageBox.ShowWarning("You need to create a project to connect to Kuda", "Connect to Kuda");
                        return;
                    }
                }

                // Invoke waits for the main form thread to open the project and start syncing
                // before this method returns.
                GlobalSingleton.MF.Invoke(new Action(() =>
                {
                    GlobalSingleton.MF.onNewNaviSuiteProject(filePath, connection);

                    // The selected server is converted to an IPEndPoint; a local address makes
                    // this instance the sync master, any other address makes it a remote.
                    if (SyncRoot.isLocalIP(((System.Net.IPEndPoint)frmSelectedServer).Address.ToString()))
                    {
                        SyncRoot.OnMasterRequest(new Dictionary<string, string>());
                    }
                    else
                    {
                        SyncRoot.OnRemoteRequest(new Dictionary<string, string>());
                    }
                }));
            }
        }

        public void SendRemoteMapViewToCurrentLocation()
        {
            var syncRoot = GlobalSingleton.DataModel.GetManager<SyncRoot>(false);
            syncRoot?.SendRemoteMapViewToCurrentLocation();
        }

        /// <summary>
        /// Builds an HTTP client from the sync config settings and sends a start or stop request
        /// depending on StartStop; does nothing unless the settings exist and mark this instance as
        /// supervisor.
        /// </summary>
        public static void SupervisorStartSonarLogging()
        {
            var cs = SyncRoot.GetConfigSettings();

            if (cs != null && cs.IsSupervisor)
            {
                var client = new HttpClient();
                string address = cs.RemoteIP.Replace("tcp://", "http://");
                if (!address.Contains("://"))
                {
                    address = "http://" + address;
                }
                client.BaseAddress = new Uri(address + ":" + cs.Port);
                // The five-second timeout bounds how long the blocking Wait in StartConfig or
                // StopConfig can hold the caller.
                client.Timeout = TimeSpan.FromSeconds(5);
                if (cs.StartStop == Constants.StartStopType.START)
                {
                    StartConfig(client);
                }
                else
                {
                    StopConfig(client);
                }
            }
        }

        /// <summary>
        /// Button order is Color modes (0), Palettes (1), Cancel (2).
        /// </summary>
        internal void onCycleSetup()
        {
            int select = EMessageBox.Show("Choose entries to cycle", "Cycle setup", "Color modes|Palettes|Cancel");
            if (select == 2)
            {
                return;
            }
            if (select == 0)
            {
                onSelectColorModesToCycle();
            }
            if (select == 1)
            {
                onSelectPalettesToCycle();
            }
        }

        /// <summary>
        /// Replaces colormodeToggles with the user's subset; a null result (cancel) keeps the
        /// previous list.
        /// </summary>
        public void onSelectColorModesToCycle()
        {
            List<string> choises = getColorModesAvailableForToggle();
            List<string> result = Alvetro.Utils.EUtil.getSubsetFromUser(choises, colormodeToggles, null, "Select color modes");
            if (result == null) { return; }
            colormodeToggles = result;
        }

        /// <summary>
        /// Merges colour-mode names from every DBSurvey; Distinct keeps the first occurrence of
        /// each name in survey order.
        /// </summary>
        private List<string> getColorModesAvailableForToggle()
        {
            List<DBSurvey> surveys = getSelectables<DBSurvey>();
            List<string> res = new List<string>();
            foreach (DBSurvey srv in surveys)
            {
                res.AddRange(srv.getColorModesStringList());
            }
            return res.Distinct().ToList();
        }

        /// <summary>
        /// Moves the current survey's colour mode by step positions within colormodeToggles,
        /// wrapping at either end, then shows the new mode and list in the current view's cycle
        /// painter.
        /// </summary>
        public void onCycleColorMode(int step)
        {
            DBSurvey survey = getDBSurveyCurrent("Cycle colour");
            if (survey == null) { return; }
            // When colormodeToggles holds fewer than two entries, stepp refills it in place with
            // the three defaults, so a non-null field keeps those defaults afterwards.
            string colorMode = stepp(colormodeToggles, survey.getInstance().m_colorMode,
                step, () => new string[] { "Depth", "Slope", "Density" });
            survey.getInstance().m_colorMode = colorMode;
            GlobalSingleton.DataModel.getCurrentViewNode()?.cyclepainter?.set(colorMode, colormodeToggles);
        }

        /// <summary>
        /// Same cycling as onCycleColorMode, applied to the palette name of the survey's current
        /// colour mode using paletteToggles.
        /// </summary>
        public void onCyclePalette(int step)
        {
            DBSurvey survey = getDBSurveyCurrent("Cycle palette");
            if (survey == null) { return; }
            string paletteName = stepp(paletteToggles, survey.getInstance().getColorMode().getPaletteName(),
                step, () => new string[] { "Shire", "Moria", "Bronze" });
            survey.getInstance().getColorMode().setPalette(paletteName);
            GlobalSingleton.DataModel.getCurrentViewNode()?.cyclepainter?.set(paletteName, paletteToggles);
        }

        /// <summary>
        /// The currently selected item is used when it is a DBSurvey; otherwise getDbSurvey is
        /// called with the task text; the result may still be null.
        /// </summary>
        public DBSurvey getDBSurveyCurrent(string task)
        {
            DBSurvey survey = null;
            if (survey == null)
            {
                survey = GetSelectedItem() as DBSurvey;
            }
            if (survey == null)
            {
                survey = getDbSurvey(task);
            }
            return survey;
        }

        public void onSelectPalettesToCycle()
        {
            List<string> choises = getPalettesAvailableForToggle();
            List<string> result = Alvetro.Utils.EUtil.getSubsetFromUser(choises, paletteToggles, null, "Select palettes");
            if (result == null) { return; }
            paletteToggles = result;
        }

        /// <summary>
        /// Offers the labels of all project palettes, in the order getPalettes returns them.
        /// </summary>
        private List<string> getPalettesAvailableForToggle()
        {
            return GlobalSingleton.DataModel.getPalettes().Select(x => x.GetLabel()).ToList();
        }

        /// <summary>
        /// Returns the entry step positions away from currentchoise, wrapping around; a current
        /// value not in the list yields the first entry and ignores step.
        /// </summary>
        private static string stepp(List<string> choises, string currentchoise, int step, Func<string[]> getDefaults)
        {
            // A null list or one with fewer than two entries is replaced by the defaults; a
            // non-null list is cleared and refilled, changing the caller's list.
            if (choises == null || choises.Count < 2)
            {
                choises = choises ?? new List<string>();
                choises.Clear();
                choises.AddRange(getDefaults());
            }
            int at = choises.IndexOf(currentchoise);
            if (at == -1) { at = 0; } else { at += step; }
            // Example with [A, B, C]: current B and step 1 gives index 2, C; current A and step -1
            // gives (-1 + 3) % 3 = 2, also C.
            at = (at + choises.Count) % choises.Count;
            return choises[at];
        }

        #region [DropAction]
        /// <summary>
        /// Marked UsedImplicitly because it is found by name rather than called directly.
        /// </summary>
        [UsedImplicitly]
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            // Offers "Load project" only when exactly one file is dropped and its project style
            // extension is one of the program's project extensions.
            if (di.Files.Count() == 1)
            {
                EFileInfo first = di.Files.First();
                var ps = NaviModel.ProjectStyles.ProjectStyle.fromExistingPath(first.fn);
                if (ps != null && Program.ProjectExtensions.Contains(ps.GetExtension()))
                {
                    da.Add(first,
                        "Load project",
                        (I) =>
                        {
                            GlobalSingleton.DataModel.OpenProject(I.FirstOrDefault()?.fn);
                        }
                    );
                }
            }
        }


        /// <summary>
        /// Returns geodesy details for a column whose type label, the second separator-delimited
        /// part of DataType, is one of five listed type names; for any other column, or a DataType
        /// with fewer than two parts, it returns null.
        /// </summary>
        public override ENMSelectable.ExtraInfo GetExtraInfoForType(ENMSelectable.ColumnData cd)
        {
            string[] SubType = cd.DataType.Split(new string[] { cd.sSep }, StringSplitOptions.RemoveEmptyEntries);
            ENMSelectable.ExtraInfo ei = null;

            if (SubType.Length >= 2)
            {
                string sType = SubType[1];
                string[] vType = DataModel.m_vTypes;

                if (sType == vType[41] || sType == vType[42] || sType == vType[60] || sType == vType[63] || sType == vType[64])
                {
                    AlvetroReferenceSystem ers = GetGeodesy().GetAlvetroReferenceSystem();
                    // With an EPSG system set, its projection and datum are listed; otherwise the
                    // projection and ellipsoid names of the reference system itself are used.
                    if (ers.EpsgSystem != null)
                    {
                        ReferenceSystem rs = ers.EpsgSystem;
                        ei = new ENMSelectable.ExtraInfo();
                        ei.m_sType = "Geodesy";
                        ei.m_vInfo.Add(rs.projection.ToString());
                        ei.m_vInfo.Add(rs.datum.ToString());
                    }
                    else
                    {
                        ei = new ENMSelectable.ExtraInfo();
                        ei.m_sType = "Geodesy";
                        ei.m_vInfo.Add(ers.Projection.Name);
                        ei.m_vInfo.Add(ers.Ellipsoid.Name);
                    }
                }
            }
            return ei;
        }

        /// <summary>
        /// Fills one table column with per-point values; Antal of zero adds nothing, and a negative
        /// Antal covers every point.
        /// </summary>
        public override void GetDataOfType(ENMSelectable.ColumnData cd, int Antal)
        {
            if (Antal == 0)
            {
                return;
            }

            DataModel.DataTypeInfo info = new DataModel.DataTypeInfo();
            AssignDataTypeInfo(info, cd, Antal);

            // sType stays null when the column has no points or its DataType has no type part, so
            // no Check method runs.
            if (info.sType == null)
            {
                return;
            }

            // Every Check method is called in turn; each compares info.sType with its own type
            // name and adds data only on a match.
            CheckEasting(info, cd);
            CheckNorthing(info, cd);
            CheckDepth(info, cd);
            CheckKP(info, cd);
            CheckHeadingInDegree(info, cd);
            CheckDAL(info, cd);
            CheckDAL3D(info, cd);
            CheckDateTime(info, cd);
            CheckCrossProfile(info, cd);
            CheckCrossProfileNumber(info, cd);
            CheckDistanceToRunline(info, cd);
            CheckLatitude(info, cd);
            CheckLongtitude(info, cd);
            CheckUTMZone(info, cd);
            CheckDTMDepth(info, cd);
            CheckDTMDepthInterpolated(info, cd);
            CheckDTMSlope(info, cd);
            CheckDTMSlopeAlongLine(info, cd);
            CheckDTMSlopeAcrossLine(info, cd);
        }

        /// <summary>
        /// Gathers the shared loop bounds, step size, type table and survey into info so the Check
        /// methods can run without repeating this setup.
        /// </summary>
        private void AssignDataTypeInfo(DataModel.DataTypeInfo info, ENMSelectable.ColumnData cd, int Antal)
        {
            List<EVector3D> vPoints;
            vPoints = cd.vPoints;
            if (vPoints == null)
            {
                return;
            }
            string[] SubType = cd.DataType.Split(new string[] { cd.sSep }, StringSplitOptions.RemoveEmptyEntries);

            if (SubType.Length < 2)
            {
                return;
            }
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

            int ss = cd.nStepSize;
            string sType = SubType[1];
            string[] vType = DataModel.m_vTypes;

            // The current KP unit label is appended to a copy of the type table when absent, so a
            // column named after that unit can still be matched.
            if (!vType.Contains(string.Format("{0}", GlobalUnitScheme.GetKPUnit())))
            {
                vType = vType.Concat(new List<string>() { string.Format("{0}", GlobalUnitScheme.GetKPUnit()) }).ToArray();
            }

            var sur = this.GetSurveyThreadSafe();
            int i0 = 0;
            int i1 = vPoints.Count - 1;
            // Example: 1000 points with Antal 200 gives i1 = 200, so indices 0 to 200 are read; an
            // Antal of 999 or more keeps the full range 0 to 999.
            if (Antal > 0 && Antal < i1)
            {
                i1 = Antal;
            }
            // With i1 = 200 and step size 5 the progress total is 201 / 5 = 40 in integer
            // division.
            cd.InitProgress((i1 - i0 + 1) / ss);

            info.sType = sType;
            info.i0 = i0;
            info.i1 = i1;
            info.vPoints = vPoints;
            info.vType = vType;
            info.ci = ci;
            info.sur = sur;
            info.ss = ss;
        }


        /// <summary>
        /// Adds the easting of every ss-th point; stored coordinates are divided by 100 before the
        /// column's unit scheme converts them.
        /// </summary>
        private static void CheckEasting(DataModel.DataTypeInfo info, ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[(int)DataModel.UserType.Easting])
                {
                    for (int i = info.i0; i <= info.i1; i += info.ss)
                    {
                        cd.AddData(cd.us.GetXYValue(info.vPoints[i].x / 100.0));
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(() => GlobalSingleton.LogError("Something went wrong when tried to add Easting data " + e.ToString()));
            }
        }

        /// <summary>
        /// Same pattern as CheckEasting, using the y coordinate.
        /// </summary>
        private static void CheckNorthing(DataModel.DataTypeInfo info, ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[(int)DataModel.UserType.Northing])
                {
                    for (int i = info.i0; i <= info.i1; i += info.ss)
                    {
                        cd.AddData(cd.us.GetXYValue(info.vPoints[i].y / 100.0));
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(() => GlobalSingleton.LogError("Something went wrong when tried to add Northing data " + e.ToString()));
            }
        }

        /// <summary>
        /// Same pattern using z through the unit scheme's Z conversion.
        /// </summary>
        private static void CheckDepth(DataModel.DataTypeInfo info, ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[(int)DataModel.UserType.Depth])
                {
                    for (int i = info.i0; i <= info.i1; i += info.ss)
                    {
                        cd.AddData(cd.us.GetZValue(info.vPoints[i].z / 100.0));
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(() => GlobalSingleton.LogError("Something went wrong when tried to add Depth data " + e.ToString()));
            }
        }

        /// <summary>
        /// Runs for the KP type name or for the column's KP unit name; each point is scaled by 0.01
        /// to a 2D position and projected onto the column's runline.
        /// </summary>
        private static void CheckKP(DataModel.DataTypeInfo info, ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[(int)DataModel.UserType.SMOcKP] || info.sType == cd.us.GetKPUnit().ToString())
                {
                    NMRunline kpp = cd.kpp;
                    for (int i = info.i0; i <= info.i1; i += info.ss)
                    {
                        EVector3D pos = info.vPoints[i];
                        EVector2D pos2 = new EVector2D(pos.x * 0.01, pos.y * 0.01);
                        // 1e300 marks "no KP": it is used when the column has no runline, and a
                        // returned 1e300 is treated the same way, adding "?" for that point.
                        double kp = kpp == null ? 1e300 : kpp.PositionToKp(pos2);
                        if (kp != 1e300)
                        {
                            double kp2 = kp;
                            // For a US survey feet column the KP is multiplied by 1000 and
                            // converted by m2usft; every other unit adds the runline value as
                            // returned.
                            if (info.sType == LengthUnits.USSurveyFeet.ToString())
                            {
                                kp2 = EUtil.m2usft(kp2 * 1000);
                            }
                            cd.AddData(kp2);
                        }
                        else
                        {
                            cd.AddData("?");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(() => GlobalSingleton.LogError("Something went wrong when tried to add " + cd.us.GetKPUnitShortName() + " data " + e.ToString()));
            }
        }
        #endregion
    }
}
