/*
 * Coordinates a stereo visual SLAM session inside the NaviModel data model, as a selectable node
 * whose children are the camera instruments, a StereoSLAM process node, a camera feed view and an
 * optional left/right image view. Static toolbar and command entry points find the single manager
 * through the data model, marshalling to the main form's thread when needed, and act on the camera
 * whose serial number matches SelectedSerialNumber. Start, pause, resume and stop move
 * CurrentPlayState and drive the selected camera, the StereoSLAM child and recording together. The
 * manager is built first, then set up through Initialize when a project loads, and reconnects
 * events to loaded children during deserialization. A background storage monitor, a tracking-state
 * handler and connection events feed status text into the live-data panel and the 3D legend, and
 * the manager can raise warning dialogs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.ServiceProcess;
using SelroNor;
using System.Management;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Pointcloud.Database;
using NaviModel.Photogrammetry.Data_Publishing;
using NaviModel.Photogrammetry.Instruments;
using NaviModel.VSLAMKeyframe;
using NaviModel.Photogrammetry.Interface;
using NaviModel.Photogrammetry.Overlay;
using NaviModel.Photogrammetry.UI_Components;
using NaviModel.Photogrammetry.Logging;
using NaviModel.Photogrammetry.LogDownloader;
using LanroTor;
using static Alvetro.AlvetroLock;


namespace NaviModel.Photogrammetry
{
    class VSLAMManager : ENMSelectable, IKeyframeCopyHandler
    {
        /// <summary>
        /// Only SystemStatus exists; its integer value is the view id shared by the view
        /// definitions and GetSettings.
        /// </summary>
        private enum VSLAMViews { SystemStatus }
        /// <summary>
        /// Storage levels chosen by GetVSLAMStorage from the remaining gigabytes, ordered from most
        /// free to least free.
        /// </summary>
        private enum VSLAMStorage { Good, Warning, Bad }

        /// <summary>
        /// One logger is shared by every manager instance and handed to the remote log downloader
        /// built in the constructor.
        /// </summary>
        private static readonly ISLAMLogger logger = new SLAMLogger();

        public static ISLAMLogger GetLogger() => logger;
        /// <summary>
        /// Creates the left/right image view on first use and then toggles it. The child is stored
        /// through leftRightImageReference so it is serialized and found again after a reload. When
        /// the reference is empty, the Contains check fails and a new view is added, initialized
        /// and the tree refreshed before toggling.
        /// </summary>
        public static void OnToggleLeftRight()
        {
            VSLAMManager vslam = GetVSLAMManager();

            if (!vslam.m_Children.Contains(vslam.leftRightImage))
            {
                LeftRightImage leftRightImage = new LeftRightImage();
                vslam.AddChild(leftRightImage);
                vslam.leftRightImageReference.Target = leftRightImage;
                vslam.leftRightImage.Initialize();
                vslam.Refresh();
            }

            vslam.leftRightImage.Toggle();
        }

        public static void ToggleLeftRightImages(bool on) => GetSelectedCamera()?.ToggleLeftRightImages(on);

        public static void OnToggleSystemStatus()
        {
            ViewDefinition systemStatusForm = GetVSLAMManager().systemStatusViewDefinition;

            if (systemStatusForm.isOpen()) systemStatusForm.Close();
            else systemStatusForm.Open();
        }

        public static void OnCameraControl() => GetSelectedCamera()?.ToggleCameraControl();
        public static bool IsCameraControlOpen() => GetSelectedCamera()?.IsCameraControlOpen() ?? false;

        public static void OnSensorSettings() => GetSelectedCamera()?.ToggleSensorSettings();
        public static bool IsSensorSettingsOpen() => GetSelectedCamera()?.IsSensorSettingsOpen() ?? false;


        /// <summary>
        /// Green only when a camera is selected and reports connected; no selection and a
        /// disconnected camera both give the OFF icon.
        /// </summary>
        public static string GetToolbarIconCameraControl()
        {
            BasePhotogrammetryInstrument selectedCamera = GetSelectedCamera();
            if (selectedCamera == null)
            {
                return "Discovery_Powered_by_NaviSuite_CameraControl_OFFState";
            }
            else
            {
                return selectedCamera.IsConnected() 
                    ? "Discovery_Powered_by_NaviSuite_CameraControl_GreenState" 
                    : "Discovery_Powered_by_NaviSuite_CameraControl_OFFState";
            }
        }

        /// <summary>
        /// Icon choice, traced: no cameras gives DISCONNECTED; cameras but none selected gives OFF;
        /// selected but disconnected with the light off keeps DISCONNECTED; connected with the
        /// light off gives OFF; the light on gives ON whatever the connection state.
        /// </summary>
        public static string GetToolbarIconLight()
        {
            string lightOffIconName = "Discovery_Powered_by_NaviSuite_LightControl_DISCONNECTED";

            if (GetCameras().Count == 0)
            {
                return lightOffIconName;
            }

            BasePhotogrammetryInstrument selectedCamera = GetSelectedCamera();
            if (selectedCamera == null)
            {
                return "Discovery_Powered_by_NaviSuite_LightControl_OFF";
            }
            else
            {
                if (selectedCamera.IsConnected())
                {
                    lightOffIconName = "Discovery_Powered_by_NaviSuite_LightControl_OFF";
                }
  
                return selectedCamera.IsLightOn() 
                                        ? "Discovery_Powered_by_NaviSuite_LightControl_ON" 
                                        : lightOffIconName;
            }
        }

        public static bool IsCameraConnected() => GetSelectedCamera()?.IsConnected() ?? false;

        /// <summary>
        /// A single button cycles the session: Playing pauses, Paused resumes and Stopped starts a
        /// new run.
        /// </summary>
        public void ToggleStartPauseResume()
        {
            switch (CurrentPlayState)
            {
                case PlayState.Playing:
                    Pause();
                    break;
                case PlayState.Paused:
                    Resume();
                    break;
                case PlayState.Stopped:
                    Start();
                    break;
            }
        }

        /// <summary>
        /// Same cycle as ToggleStartPauseResume, except that from Stopped it starts SLAM on the
        /// given port through DontStart instead of launching it with a settings path.
        /// </summary>
        public void ToggleDontStartPauseResume(int port)
        {
            switch (CurrentPlayState)
            {
                case PlayState.Playing:
                    Pause();
                    break;
                case PlayState.Paused:
                    Resume();
                    break;
                case PlayState.Stopped:
                    DontStart(port);
                    break;
            }
        }

        public enum PlayState { Playing, Paused, Stopped }
       
        /// <summary>
        /// Starts as Stopped. Start and DontStart move it to Playing only if the SLAM process is
        /// then running, so a failed launch leaves it Stopped.
        /// </summary>
        public PlayState CurrentPlayState { get; private set; } = PlayState.Stopped;

        /// <summary>
        /// Set by Instrument_OnConnectionChanged and drawn in the legend by DrawGL.
        /// </summary>
        public string discoveryCameraStatusText = "Disconnected";
        /// <summary>
        /// Key used by GetSelectedCamera and ToggleActiveCamera to pick the active camera;
        /// persisted under the name SelectedCamera.
        /// </summary>
        public string SelectedSerialNumber = "";

        public string SelectedCamera = "";


        /// <summary>
        /// Pauses the camera before the SLAM process. This requires a selected camera, since the
        /// camera call is not null-guarded.
        /// </summary>
        private void Pause()
        {
            CurrentPlayState = PlayState.Paused;
            GetSelectedCamera().Pause();
            
            GetStereoSLAM()?.PauseVSLAM();
        }

        private void Resume()
        {
            CurrentPlayState = PlayState.Playing;
            GetSelectedCamera().Resume();

            GetStereoSLAM()?.ResumeVSLAM();
        }


        /// <summary>
        /// Like Start, but the SLAM process is started on a port instead of with the camera's
        /// settings path. A null or empty path from the camera aborts before anything is hidden or
        /// recorded.
        /// </summary>
        private void DontStart(int port)
        {
            string overridePath = GetSelectedCamera().Start();
            if (string.IsNullOrEmpty(overridePath))
            {
                return;
            }
            
            HidePointClouds();
            HideTracks();
            
            GetStereoSLAM()?.DontStartVSLAM(port);
            
            if (IsVSLAMProcessRunning())
            {
                CurrentPlayState = PlayState.Playing;
            }

            OnToggleRecord(true);
        }


        /// <summary>
        /// The camera's Start returns the settings path for SLAM; null or empty means the camera
        /// did not start, and nothing else happens. Otherwise old point clouds and VSLAM tracks are
        /// hidden so the new run draws alone. SLAM is launched with that path and the selected
        /// serial, and recording is switched on even if the process did not report running.
        /// </summary>
        private void Start()
        {
            string overridePath = GetSelectedCamera().Start();
            if (string.IsNullOrEmpty(overridePath))
            {
                return;
            }

            HidePointClouds();
            HideTracks();

            GetStereoSLAM()?.StartVSLAM(overridePath, SelectedSerialNumber);

            if (IsVSLAMProcessRunning())
            {
                CurrentPlayState = PlayState.Playing;
            }

            OnToggleRecord(true);
        }

        /// <summary>
        /// Tears down in reverse of Start: state and recording first, then the keyframe camera, the
        /// SLAM process and finally the camera. A missing camera or SLAM node is skipped.
        /// </summary>
        public void Stop()
        {
            CurrentPlayState = PlayState.Stopped;

            OnToggleRecord(false);

            HideKeyframeCamera();

            GetStereoSLAM()?.StopVSLAM();

            GetSelectedCamera()?.Stop();
        }

        public bool IsVSLAMProcessRunning() => GetStereoSLAM()?.IsVSLAMProcessRunning() ?? false;


        /// <summary>
        /// Hides every database point cloud in the model, not only those from VSLAM.
        /// </summary>
        private void HidePointClouds()
        {
            foreach (ENMSelectable selectable in NaviModel.GlobalSingleton.DataModel.GetSelectables(typeof(DatabasePointcloud)))
            {
                selectable.m_bVisible = false;
            }
        }
        /// <summary>
        /// Only tracks whose label contains "VSLAM track" are hidden; other tracks keep their
        /// visibility.
        /// </summary>
        private void HideTracks()
        {
            foreach (ENMSelectable selectable in NaviModel.GlobalSingleton.DataModel.GetSelectables(typeof(NaviModel.ETrack)))
            {
                if (selectable.GetLabel().Contains("VSLAM track"))
                    selectable.m_bVisible = false;
            }
        }

        private void HideKeyframeCamera() => GetStereoSLAM()?.HideKeyframeCamera();
        private void ShowKeyframeCamera() => GetStereoSLAM()?.ShowKeyframeCamera();

        public static string CurrentRunName = string.Empty;

        public static void OnStartVSLAM()
        {
            GetVSLAMManager().ToggleStartPauseResume();
        }

        public static bool IsVSLAMRunning()
        {
            return GetStereoSLAM()?.IsVSLAMProcessRunning() ?? false;
        }

        /// <summary>
        /// Reports stopped when there is no StereoSLAM node at all.
        /// </summary>
        public bool IsVSLAMProcessStopped() => GetStereoSLAM()?.IsVSLAMProcessStopped() ?? true;

        public static string GetToolbarIconPlay()
        {
            return "Discovery_Powered_by_NaviSuite_Start_VSLAM";
        }

        public static void OnStopVSLAM()
        {
            GetVSLAMManager().Stop();
        }

        public static bool IsVSLAMStopped()
        {
            return GetVSLAMManager().IsVSLAMProcessStopped();
        }

        /// <summary>
        /// A null argument flips the current recording flag, while true or false set it directly.
        /// The static flag changes even when no manager exists; the live-data entry, camera and
        /// SLAM recording are updated only when one does.
        /// </summary>
        public static void OnToggleRecord(bool? record)
        {
            isRecording = record ?? !isRecording;

            VSLAMManager vslamManager = GetVSLAMManager();

            if (vslamManager == null) return;

            GlobalSingleton.LiveDataHandler.AddData(
                    vslamManager,
                    isRecording ? "On" : "Off",
                    "Recording Status",
                    "VSLAM status");

            GetSelectedCamera()?.Record(isRecording);
            GetStereoSLAM()?.Record(isRecording);
        }

        public static bool IsToolbarEnabled()
        {
            return GetCameras().Count > 0;
        }

        /// <summary>
        /// Shared by all instances; read by DrawGL for the legend and flipped by OnToggleRecord.
        /// </summary>
        private static bool isRecording = false;

        /// <summary>
        /// Guards the storage monitor callback and the threshold validation so they do not
        /// interleave.
        /// </summary>
        private readonly object spaceMonitorLockObject = new object();

        /// <summary>
        /// Offers a "Run StereoSlam" drop action for ASCII .yml files that parse as
        /// StereoSLAMParameters. A file that fails to parse is left out without any message. The
        /// accepted files accumulate in one list that is passed with each registered action.
        /// </summary>
        public static void GetDropActions(DropInfo dropInfo, DropActions dropAction)
        {
            List<EFileInfo> dropfile = new List<EFileInfo>();
            foreach (EFileInfo file in dropInfo.Files)
            {
                if (file.IsAscii && file.FileExtension == ".yml")
                {
                    try
                    {
                        StereoSLAMParameters.fromFile(file.fn);
                        dropfile.Add(file);
                        dropAction.Add(dropfile, "Run StereoSlam", OnDropFiles, null);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Adds a SkipPhotogrammetryCamera built from the process name and YAML path, then runs the
        /// start/pause/resume toggle. When called off the main thread, CreateInstrument only queues
        /// the camera creation, so the toggle may run before the camera exists.
        /// </summary>
        public static void StartSlamStereo(string procesName, string pathToYML)
        {
            CreateInstrument<NaviModel.Photogrammetry.Instruments.SkipPhotogrammetryCamera>(new VSLAMParams(procesName, pathToYML));
            OnStartVSLAM();
        }

        private readonly BradanexApiManager bradanexManager;

        StorageSpaceMonitor spaceMonitor;
        VSlamLiveDataHandler vslamLiveDataHandler;
        /// <summary>
        /// Static and shared by every manager; each constructor replaces it and Dispose clears it.
        /// </summary>
        static MapButtonOverlay viewOverlay;
        NaviModel.Photogrammetry.UI_Components.VSLAMSystemStatusForm systemStatusForm;

        /// <summary>
        /// Definition used by OnToggleSystemStatus to open and close the status panel, docked on
        /// the right.
        /// </summary>
        ViewDefinition systemStatusViewDefinition;
        readonly ILogDownloader logFetcher;
        VSLAMLiveDataPublisher liveDataPublisher;
        IGlobalSingletonWrapper globalSingleton;

        /// <summary>
        /// Builds the parts that do not depend on a loaded project. The storage monitor starts
        /// polling here, before Initialize has run. Project-dependent setup is left to Initialize,
        /// which Notify calls on OnNewProjectLoaded.
        /// </summary>
        public VSLAMManager()
        {
            EModel.Name = "Discovery Powered by NaviSuite";

            bradanexManager = new BradanexApiManager();
            viewOverlay = new MapButtonOverlay();
            leftRightImageReference = new NMReference<LeftRightImage>();
            logFetcher = new BradanexRemoteLogDownloader(logger);
            isDisposed = false;
            InitializeViews();
            InitializeStreamHandler();
            InitializeStorageSpaceMonitor();
        }

        DateTime timeOfTrackLost;

        /// <summary>
        /// Reads through the reference, so it is null until a left/right view has been created or
        /// loaded.
        /// </summary>
        private LeftRightImage leftRightImage => leftRightImageReference.Target;
        NMReference<LeftRightImage> leftRightImageReference = new NMReference<LeftRightImage>();

        /// <summary>
        /// Order matters: the feed view must exist before the live-data handler, and the handler
        /// must exist before CreateMonitor, which hands it the StereoSLAM provider, and before its
        /// tracking event is subscribed. Each existing 3D view is then styled for VSLAM, and the
        /// publisher is created last.
        /// </summary>
        public void Initialize()
        {
            SpawnCameraFeedView();

            vslamLiveDataHandler = new VSlamLiveDataHandler(this, new GlobalSingletonWrapper());
            CreateMonitor();
            SubscribeToVSlamLiveDataHandlerEvents();

            foreach (NM3DViewNode view in NaviModel.GlobalSingleton.DataModel.getSelectables<NM3DViewNode>())
            {
                SetupDiscoveryMapView(view);
            }

            globalSingleton = new GlobalSingletonWrapper();
            liveDataPublisher = new VSLAMLiveDataPublisher(this, globalSingleton);
        }


        /// <summary>
        /// For the Discovery application type with VSLAM available, this only ensures the 3D
        /// display is on. It returns early when a manager already exists and does not create one
        /// itself.
        /// </summary>
        public static void InitializeVSLAM()
        {
            if (NaviModel.GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.DiscoveryPoweredbyNaviSuite && HasVSLAM())
            {
                if (NaviModel.GlobalSingleton.DataModel.GetManager<VSLAMManager>(false) != null)
                {
                    return;
                }

                if (!NaviModel.GlobalSingleton.glp.Camera.Display3D)
                {
                    NaviModel.DataModel.s_onToggle3D();
                }
            }
        }

        /// <summary>
        /// Needs both the license checks and a stereo-capable camera; with no cameras the camera
        /// check fails, so this returns false.
        /// </summary>
        public static bool HasVSLAM()
        {
            if (!HasVSLAMLicense()) return false;
            if (!HasVSLAMStereoCamera()) return false;

            return true;
        }

        public static bool HasVSLAMLicense()
        {
            if (!HasVSLAMPermission()) return false;
            if (!HasVSLAMFeature()) return false;

            return true;
        }


        /// <summary>
        /// Creates a camera of type T through its constructor that takes VSLAMParams and adds it as
        /// a child. Off the main thread the call is re-queued with BeginInvoke and returns at once,
        /// so the camera appears later. The first camera added is selected automatically; later
        /// ones are not.
        /// </summary>
        public static void CreateInstrument<T>(VSLAMParams parameters) where T : BasePhotogrammetryInstrument
        {
            if (NaviModel.GlobalSingleton.MF_InvokeRequired)
            {
                NaviModel.GlobalSingleton.MF.BeginInvoke(new Action(() => CreateInstrument<T>(parameters)));
                return;
            }

            VSLAMManager vslamManager = GetVSLAMManager();

            if (vslamManager == null) return;

            T instrument = (T)Activator.CreateInstance(typeof(T), parameters);

            vslamManager.AddChild(instrument);

            if (GetCameras().Count == 1)
            {
                vslamManager.SelectCamera(parameters.SerialNumber);
            }
        }

        /// <summary>
        /// Registers the status view under the SystemStatus id, docked to the right.
        /// </summary>
        void InitializeViews()
        {
            systemStatusViewDefinition = new ViewDefinition(this, "Camera System Status", (int)VSLAMViews.SystemStatus,
                WeifenLuo.WinFormsUI.Docking.DockState.DockRight);
        }
        void InitializeStreamHandler() { cameraFeedStreamPipeline = new CameraFeedStreamPipeline(); }
        /// <summary>
        /// The monitor is given GetProjectPath as a delegate, so it follows the current project
        /// path, and its results go to SpaceMonitor_OnSpaceMonitored.
        /// </summary>
        void InitializeStorageSpaceMonitor()
        {
            spaceMonitor = new StorageSpaceMonitor(GetProjectPath);
            spaceMonitor.OnSpaceMonitored += SpaceMonitor_OnSpaceMonitored;
            spaceMonitor.Start();
        }

        string GetProjectPath() { return NaviModel.GlobalSingleton.DataModel._ProjectFilePath; }
        /// <summary>
        /// Thresholds are exclusive upper bounds. With storageSpaceBad_GB = 100, 90 GB remaining
        /// gives Bad, 120 GB gives Warning (below 150) and 150 GB or more gives Good.
        /// </summary>
        VSLAMStorage GetVSLAMStorage(double spaceRemaining_GB)
        {
            VSLAMStorage storage;
            if (spaceRemaining_GB < storageSpaceBad_GB)
            {
                storage = VSLAMStorage.Bad;
            }
            else if (spaceRemaining_GB < storageSpaceWarning_GB)
            {
                storage = VSLAMStorage.Warning;
            }
            else
            {
                storage = VSLAMStorage.Good;
            }

            return storage;
        }

        /// <summary>
        /// Set once the low-space dialog has been shown, so that repeated monitor reports do not
        /// open it again; cleared when space recovers.
        /// </summary>
        private bool spaceMonitorErrorShown = false;
        /// <summary>
        /// Shown on the main thread. Only result 0, the first button ("Yes"), stops VSLAM; any
        /// other answer leaves recording running.
        /// </summary>
        private void ShowLowDiscSpaceMessageBox(DriveInfo driveInfo, double spaceUsedPercent, double spaceLeft_gb)
        {
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF_Invoke(new Action(() => ShowLowDiscSpaceMessageBox(driveInfo, spaceUsedPercent, spaceLeft_gb)));
                return;
            }


            int res = EMessageBox.Show(
                    $"Your {driveInfo.Name} drive is {spaceUsedPercent}% full ({spaceLeft_gb}GB remaining). " +
                    $"Low disc space can cause performance issues or data loss.\n\n" +
                    "Here are some options:\n" +
                    $"- Clean up the {driveInfo.Name} drive\n" +
                    $"- Move data to another drive\n" +
                    $"- Record to a different drive\n\n" +
                    "Do you want to stop recording? (This will stop VSLAM)",
                    "Running low on disc space", "Yes|No", MessageIcon.Warning);

            if (res != 0) return;
            OnStopVSLAM();
        }

        /// <summary>
        /// Accepts a new value only when it is a double of at least 50; any other type or a smaller
        /// number is refused.
        /// </summary>
        private bool OnStorageSpaceWarningPercentPreChanged(object oldValue, object newValue)
        {
            lock (spaceMonitorLockObject)
            {
                double valueAsDouble;
                if (newValue is double) valueAsDouble = (double)newValue;
                else
                    return false;

                if (valueAsDouble < 50) return false;

                return true;
            }
        }

        /// <summary>
        /// True only when the new instrument is a BradanexPhotogrammetryCamera and at least one
        /// Bradanex camera is already registered; other instrument types are never limited.
        /// </summary>
        static bool BradanexCameraLimitExceeded(BasePhotogrammetryInstrument instrument)
        {
            if (instrument is BradanexPhotogrammetryCamera)
            {
                foreach (BasePhotogrammetryInstrument camera in GetCameras())
                {
                    if (camera is BradanexPhotogrammetryCamera)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reuses an existing StereoSLAM child, for example one loaded from the project, whose
        /// events Serialize already subscribed. Only a newly installed node is subscribed here,
        /// which avoids a double subscription. Either way it becomes the live-data provider.
        /// </summary>
        void CreateMonitor()
        {
            StereoSLAM stereoSLAM = GetStereoSLAM();

            if (stereoSLAM == null)
            {
                stereoSLAM = StereoSLAM.InstallNew();
                SubscribeStereoSLAMEvents(stereoSLAM);
                AddChild(stereoSLAM);
            }

            vslamLiveDataHandler.SetVSlamLiveDataProvider(stereoSLAM);
        }

        /// <summary>
        /// Every camera is either deactivated and unsubscribed or activated and subscribed,
        /// depending on an exact, case-sensitive match with SelectedSerialNumber. If no serial
        /// matches, all cameras end up inactive.
        /// </summary>
        void ToggleActiveCamera()
        {
            foreach (BasePhotogrammetryInstrument camera in GetCameras())
            {
                if (!camera.SerialNumber.Equals(SelectedSerialNumber))
                {
                    DeactivateCamera(camera);
                    continue;
                }

                ActivateCamera(camera);
            }
        }

        void DeactivateCamera(BasePhotogrammetryInstrument camera)
        {
            camera.Deactivate();
            UnsubscribeCameraEvents(camera);
        }

        /// <summary>
        /// After subscribing, the camera's current state is pushed through the connection handler
        /// once, so the status text matches at once instead of waiting for the next change. The
        /// status form, if open, is switched to this camera's monitor.
        /// </summary>
        void ActivateCamera(BasePhotogrammetryInstrument camera)
        {
            camera.Activate();
            SubscribeCameraEvents(camera);
            systemStatusForm?.SetSystemStatusMonitor(camera.SystemStatusMonitor);
            Instrument_OnConnectionChanged(camera.ConnectionState);
            SetViewSerialNumbers(camera.SerialNumber);
        }

        void SetViewSerialNumbers(string serialNumber)
        {
            SetCameraFeedSerialNumber(serialNumber);
            SetKeyframeSerialNumber(serialNumber);
        }

        void SetKeyframeSerialNumber(string serialNumber)
        {
        }

        IWindowPipeline cameraFeedStreamPipeline;
        /// <summary>
        /// Points the feed at the GStreamer intervideo channel named after the serial, shown in an
        /// autovideosink without clock sync. With timeout=-1 the source is given no timeout. A null
        /// or empty serial leaves the current pipeline unchanged.
        /// </summary>
        public void SetCameraFeedSerialNumber(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber)) return;

            string pipelineString = "intervideosrc channel=" + serialNumber + " timeout=-1 ! autovideosink sync=false";
            cameraFeedStreamPipeline?.SetPipeline(pipelineString);
        }


        /// <summary>
        /// Default disconnected/off entries written on load, before any camera has reported its
        /// state.
        /// </summary>
        void SetInitialLiveData()
        {
            GlobalSingleton.LiveDataHandler.AddData(this, "Disconnected{state=bad}", "Bradanex Discovery Camera", "VSLAM Status");
            GlobalSingleton.LiveDataHandler.AddData(this, "Disconnected{state=bad}", "Status", "VSLAM status");
            GlobalSingleton.LiveDataHandler.AddData(this, "Off", "Recording Status", "VSLAM status");
        }

        /// <summary>
        /// Runs synchronously on the main thread and returns an empty list when no manager exists,
        /// so callers can count or iterate without a null check.
        /// </summary>
        static List<BasePhotogrammetryInstrument> GetCameras()
        {
            if (NaviModel.GlobalSingleton.MF_InvokeRequired)
            {
                return (List<BasePhotogrammetryInstrument>)NaviModel.GlobalSingleton.MF.Invoke(
                   new Func<List<BasePhotogrammetryInstrument>>(() => GetCameras()));
            }

            var vslamManager = GetVSLAMManager();

            if (vslamManager == null)
            {
                return new List<BasePhotogrammetryInstrument>();
            }

            return vslamManager.GetChildren<BasePhotogrammetryInstrument>();
        }

        /// <summary>
        /// Marshals with a synchronous Invoke, so callers on worker threads block until the main
        /// thread answers.
        /// </summary>
        private static VSLAMManager GetVSLAMManager()
        {
            if (NaviModel.GlobalSingleton.MF.InvokeRequired)
            {
                return (VSLAMManager)NaviModel.GlobalSingleton.MF.Invoke(new InvokeGetVSLAMManager(() => GetVSLAMManager()));
            }
            else
            {
                return NaviModel.GlobalSingleton.DataModel.getSelectable<VSLAMManager>();
            }
        }

        delegate VSLAMManager InvokeGetVSLAMManager();

        /// <summary>
        /// Without a license the view is pushed to left auto-hide, but its styling still continues
        /// below. The map overlay buttons are attached through the shared static overlay.
        /// </summary>
        void SetupDiscoveryMapView(NM3DViewNode mapView)
        {
            if (!HasVSLAMLicense())
            {
                HideMapView(mapView);
            }

            mapView.SetPaletteOptionToNone();
            mapView.SetBackgroundColor(10, 20, 30);

            viewOverlay.TurnOverlayOn(ref mapView.overlaytb);

            mapView.glp.m_nMessageLegendTextAlignmentX = 0;  //Left
            mapView.glp.m_nMessageLegendTextAlignmentY = 2;  //Top
            mapView.glp.m_nMessageLegendPosAlignmentX = 0;   //Left
            mapView.glp.m_nMessageLegendPosAlignmentY = 2;   //Top

            mapView.glp.m_nMessageLiftTextAlignmentX = 0;    //Left
                                                             // m_MapViewNode.glp.m_nMessageLiftTextAlignmentY is not used and is always displayed beneath the Legend text
            mapView.glp.m_nMessageLiftPosAlignmentX = 0;     //Left
            mapView.glp.m_nMessageLiftPosAlignmentY = 2;     //Top

            try { ((MapForm)mapView.getForm()).Map3D.GlParam.StaticPar.m_bGeodesyInTitle = false; }
            catch (Exception ex) { /* Ignore when running headless(withou GUI) */ }
        }

        void HideMapView(NM3DViewNode mapView)
        {
            mapView.getForm().ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeftAutoHide;
        }

        /// <summary>
        /// Ignores serials that already have a camera, so events and the replay in Notify can
        /// repeat safely. New cameras share the manager's feed view node.
        /// </summary>
        private void BradanexManager_onNewBradanexCamera(string serialNumber)
        {
            if (GetCameras().Any(camera => camera.SerialNumber == serialNumber))
                return;

            CreateInstrument<BradanexPhotogrammetryCamera>(new VSLAMParams(serialNumber, cameraFeedNode));
        }

        /// <summary>
        /// Reads the VSLAM flag from the dongle permissions found for the application's startup
        /// path.
        /// </summary>
        static bool HasVSLAMPermission()
        {
            DonglePermissions perms = Alvetro.AlvetroLock.GetDonglePermissions(
                Alvetro.AlvetroLock.getLegalKey((Alvetro.AlvetroLock.Flags)16384, Application.StartupPath, true));
            return perms.VSLAM;
        }

        static bool HasVSLAMFeature()
        {
            return DataModel.CheckProgramFeature(false, DataModel.programFeatures.VSLAM);
        }

        /// <summary>
        /// Only the last camera in the list is checked. A Bradanex camera counts when it reports a
        /// stereo sensor, a replay camera always counts and any other type does not.
        /// </summary>
        static bool HasVSLAMStereoCamera()
        {
            BasePhotogrammetryInstrument camera = GetCameras().LastOrDefault();
            if (camera is BradanexPhotogrammetryCamera bradanexCamera)
            {
                return bradanexCamera.IsStereoCamera();
            }
            else if (camera is ReplayPhotogrammetryCamera replayCamera)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each dropped file starts its own replay run; an exception stops the remaining files and
        /// is logged instead of being thrown.
        /// </summary>
        static void OnDropFiles(IEnumerable<EFileInfo> files)
        {
            try
            {
                foreach (EFileInfo file in files)
                {
                    StartSlamStereo("BradanexCacheFolderReplay", file.fn);
                }
            }
            catch (Exception ex)
            {
                VSLAMExceptionLogger.Log(ex.ToString());
            }
        }

        /// <summary>
        /// When the SLAM process exits on its own, the full Stop sequence brings state, recording
        /// and the camera back into line.
        /// </summary>
        private void StereoeSLAM_onVSLAMClosedExternally() => Stop();

        /// <summary>
        /// Looks a child instrument up by type only, without regard to SelectedSerialNumber.
        /// </summary>
        BasePhotogrammetryInstrument GetInstrument() => getChild<BasePhotogrammetryInstrument>();

        /// <summary>
        /// Static route to the manager's StereoSLAM child; null when there is no manager or no such
        /// child.
        /// </summary>
        private static StereoSLAM GetStereoSLAM()
        {
            var vslamManager = GetVSLAMManager();

            if (vslamManager is null) return null;

            return vslamManager.getChild<StereoSLAM>();
        }

        CameraFeedViewNode cameraFeedNode;

        /// <summary>
        /// Uses this instance's own child rather than the static lookup, and gives null if there is
        /// no StereoSLAM.
        /// </summary>
        public LastKeyframe GetKeyframeCamera() => getChild<StereoSLAM>()?.getChild<LastKeyframe>();

        private void SubscribeCameraEvents(BasePhotogrammetryInstrument camera) { camera.OnConnectionChanged += Instrument_OnConnectionChanged; }
        private void UnsubscribeCameraEvents(BasePhotogrammetryInstrument camera) { camera.OnConnectionChanged -= Instrument_OnConnectionChanged; }

        private void SubscribeStereoSLAMEvents(StereoSLAM stereoSLAM) => stereoSLAM.onVSLAMClosedExternally += StereoeSLAM_onVSLAMClosedExternally;
        private void UnsubscribeStereoSLAMEvents(StereoSLAM stereoSLAM) => stereoSLAM.onVSLAMClosedExternally -= StereoeSLAM_onVSLAMClosedExternally;

        private void SubscribeToVSlamLiveDataHandlerEvents() => vslamLiveDataHandler.TrackingStateChanged += VslamLiveDataHandler_TrackingStateChanged;

        private void UnsubscribeToVSlamLiveDataHandlerEvents()
        {
            if (vslamLiveDataHandler == null) return;

            vslamLiveDataHandler.TrackingStateChanged -= VslamLiveDataHandler_TrackingStateChanged;
        }

        /// <summary>
        /// Going Lost records the time and shows the last keyframe camera to help relocalize. Going
        /// from Lost back to OK hides it again, and tells SLAM the track was regained only if
        /// tracking was lost for more than 10 seconds. Leaving BandwidthIssues re-reads the
        /// instrument's connection state so the status text is refreshed.
        /// </summary>
        private void VslamLiveDataHandler_TrackingStateChanged(VSlamLiveDataHandler sender, TrackingState newTrackingState, TrackingState prevTrackingState)
        {
            if (newTrackingState == TrackingState.Lost)
            {
                timeOfTrackLost = DateTime.Now;
                ShowKeyframeCamera();
            }
            else if (newTrackingState == TrackingState.OK && prevTrackingState == TrackingState.Lost)
            {
                if ((DateTime.Now - timeOfTrackLost).TotalSeconds > 10)
                {
                    GetStereoSLAM()?.TrackRegained();
                }

                HideKeyframeCamera();
            }

            if (prevTrackingState == TrackingState.BandwidthIssues)
            {
                Instrument_OnConnectionChanged(GetInstrument().ConnectionState);
            }
        }

        /// <summary>
        /// On project load the property and tree panels are tucked into left auto-hide and
        /// Initialize runs. The manager then subscribes to new-camera events and replays the
        /// serials already known, since cameras seen before the subscription would otherwise never
        /// be created. Any 3D map view created later gets the same styling, with the keyframe
        /// camera hidden.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                if (NaviModel.GlobalSingleton.MF._PropForm.DockState != WeifenLuo.WinFormsUI.Docking.DockState.DockLeftAutoHide)
                    NaviModel.GlobalSingleton.MF._PropForm.DockState = WeifenLuo.WinFormsUI.Docking.DockState.DockLeftAutoHide;

                if (NaviModel.GlobalSingleton.MF._TreeForm.DockState != WeifenLuo.WinFormsUI.Docking.DockState.DockLeftAutoHide)
                    NaviModel.GlobalSingleton.MF._TreeForm.DockState = WeifenLuo.WinFormsUI.Docking.DockState.DockLeftAutoHide;

                Initialize();

                bradanexManager.onNewBradanexCamera += BradanexManager_onNewBradanexCamera;

                foreach (string serialNumber in bradanexManager.serialNumbers)
                {
                    BradanexManager_onNewBradanexCamera(serialNumber);
                }

                if (!NaviModel.GlobalSingleton.glp.Camera.Display3D)
                {
                    NaviModel.DataModel.s_onToggle3D();
                }
            }
            else if (nEvent == NotificationType.NewInstanceCreated)
            {
                NM3DViewNode mapView = o as NM3DViewNode;
                if (mapView != null)
                {
                    SetupDiscoveryMapView(mapView);
                    HideKeyframeCamera();
                }
            }
        }

        public static new string s_GetTypeName() { return typeof(VSLAMManager).Name; }

        /// <summary>
        /// The camera event handler is detached on every removal, but resources are released only
        /// when the node is deleted, not when it is moved.
        /// </summary>
        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);

            if (bradanexManager != null) {
                bradanexManager.onNewBradanexCamera -= BradanexManager_onNewBradanexCamera;
            }
            if (mode == RemoveEvents.Deleted)
            {
                Dispose();
            }
        }

        /// <summary>
        /// On load, the children were recreated from the file without this manager's handlers, so
        /// camera and SLAM events are attached here. The lower storage threshold is stored under
        /// the key StorageSpaceWarningPercent with a default of 80. The feed pipeline is set from
        /// the serial on both load and save.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(ref SelectedSerialNumber, "SelectedCamera", "");

            ser.SerializeDouble(ref storageSpaceBad_GB, "StorageSpaceWarningPercent", 80d);

            ReferenceExtensions.SerializeReference(ser, leftRightImageReference, "LeftRightImage");

            if (ser.IsLoading())
            {
                SetInitialLiveData();
                SubscribeConnectionChangedEvents();
                SubscribeStereoSLAMEvents();
            }

            SetCameraFeedSerialNumber(SelectedSerialNumber);
        }

        void SubscribeConnectionChangedEvents()
        {
            foreach (BasePhotogrammetryInstrument camera in m_Children.OfType<BasePhotogrammetryInstrument>())
            {
                SubscribeCameraEvents(camera);
            }
        }

        void SubscribeStereoSLAMEvents()
        {
            foreach (StereoSLAM stereoSLAM in m_Children.OfType<StereoSLAM>())
            {
                SubscribeStereoSLAMEvents(stereoSLAM);
            }
        }

        /// <summary>
        /// Adds three legend lines when the legend is drawn. The VSLAM line appears only once the
        /// live-data handler exists, with a BOX token in the loop-closure color appended only when
        /// that color is non-empty.
        /// </summary>
        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            base.DrawGL(Glp);

            if (Glp.StaticPar.DrawLegend)
            {
                if (vslamLiveDataHandler != null)
                {
                    string coloredTrackingCircleIcon = "[%BOX " + vslamLiveDataHandler.LoopClosureIndicatorColor + "%]";
                    bool hasColoredTrackingCircle = vslamLiveDataHandler.LoopClosureIndicatorColor != string.Empty;

                    Glp.AddMessage("VSLAM: " + vslamLiveDataHandler.VSlamStatusText + (hasColoredTrackingCircle ? coloredTrackingCircleIcon : ""));
                }

                Glp.AddMessage("Camera: " + discoveryCameraStatusText);
                Glp.AddMessage("Recording: " + (isRecording ? "On" : "Off"));
            }
        }

        /// <summary>
        /// Null when no camera's serial equals SelectedSerialNumber, including when the serial is
        /// empty and no camera has an empty serial.
        /// </summary>
        private static BasePhotogrammetryInstrument GetSelectedCamera()
        {
            foreach (var camera in GetCameras())
            {
                if (camera.SerialNumber == GetVSLAMManager().SelectedSerialNumber)
                {
                    return camera;
                }
            }

            return null;
        }

        bool isDisposed;

        /// <summary>
        /// Detaches handlers before disposing their sources and stops the live-data handler after
        /// the publisher. The static overlay is cleared, so a manager built later starts with a
        /// fresh one.
        /// </summary>
        public override void Dispose()
        {
            // Guarded so that a second call does nothing.
            if (isDisposed) return;

            BasePhotogrammetryInstrument cameraInstrument = GetInstrument();
            StereoSLAM stereoSLAM = GetStereoSLAM();

            UnsubscribeToVSlamLiveDataHandlerEvents();

            if (cameraInstrument is not null)
            {
                UnsubscribeCameraEvents(cameraInstrument);
            }
            if (stereoSLAM is not null)
            {
                UnsubscribeStereoSLAMEvents(stereoSLAM);
                stereoSLAM.Dispose();
            }
            liveDataPublisher?.Dispose();
            cameraFeedNode?.Dispose();
            vslamLiveDataHandler?.Stop();
            
            spaceMonitor.OnSpaceMonitored -= SpaceMonitor_OnSpaceMonitored;
            spaceMonitor.Dispose();

            viewOverlay = null;
            isDisposed = true;
        }



        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        /// <summary>
        /// Returns a fresh definition on each call, docked Hidden, separate from the right-docked
        /// one kept for toggling.
        /// </summary>
        public override ViewDefinition[] GetViewDefinitions()
        {
            return new ViewDefinition[] {  new ViewDefinition(this, "Camera System Status", (int)VSLAMViews.SystemStatus,
                WeifenLuo.WinFormsUI.Docking.DockState.Hidden) };
        }

        /// <summary>
        /// Builds a new status form on each request for the SystemStatus id and keeps it so
        /// ActivateCamera can later retarget its monitor. With no selected camera, a null monitor
        /// is passed.
        /// </summary>
        public override SelroNor.AutoForm.Host GetSettings(int settings)
        {
            switch (settings)
            {
                case (int)VSLAMViews.SystemStatus:
                    systemStatusForm = new VSLAMSystemStatusForm(GetSelectedCamera()?.SystemStatusMonitor, logFetcher);
                    return systemStatusForm;
            }
            return null;
        }

        /// <summary>
        /// TestingConnection is shown as "Connected", and any state not listed shows "Ready".
        /// Bandwidth limitation also opens an error dialog each time it is reported.
        /// </summary>
        void Instrument_OnConnectionChanged(ConnectionState connectionState)
        {
            switch (connectionState)
            {
                case ConnectionState.Connected:
                case ConnectionState.TestingConnection:
                    discoveryCameraStatusText = "Connected";
                    break;
                case ConnectionState.Disconnected:
                    discoveryCameraStatusText = "Disconnected";
                    break;
                case ConnectionState.BandwidthLimitations:
                    discoveryCameraStatusText = "Awaiting camera";
                    ShowBandwidthError();
                    break;
                default:
                    discoveryCameraStatusText = "Ready";
                    break;
            }

            GlobalSingleton.LiveDataHandler.AddData(this, discoveryCameraStatusText, "Bradanex Discovery Camera", "Status");
        }

        /// <summary>
        /// Re-enters itself on the main thread when called from another thread, so the dialog is
        /// always created on the UI thread.
        /// </summary>
        void ShowBandwidthError()
        {
            if (GlobalSingleton.MF.InvokeRequired)
            {
                GlobalSingleton.MF_Invoke(
                    new GlobalSingleton.voidDel(this.ShowBandwidthError));
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Try the following:");
            sb.Append(Environment.NewLine);
            sb.AppendLine($" - Adjust camera settings: saving rates, fps rates or stereo frame rates.");
            sb.Append(Environment.NewLine);
            sb.AppendLine($" - Check tether: ensure a secure connection.");
            sb.Append(Environment.NewLine);
            sb.AppendLine($" - Reboot camera.");
            sb.Append(Environment.NewLine);
            sb.AppendLine($"Contact support if issues persist.");

            EMessageBox.ShowError(sb.ToString(), "Bandwidth limitations");
        }

        /// <summary>
        /// Always 50 GB above the lower threshold, so the Warning band is 50 GB wide whatever
        /// threshold is loaded.
        /// </summary>
        private double storageSpaceWarning_GB => storageSpaceBad_GB + 50;
        /// <summary>
        /// Remaining space below this many gigabytes counts as Bad; overwritten by Serialize when a
        /// project loads.
        /// </summary>
        private double storageSpaceBad_GB = 100;

        /// <summary>
        /// Runs under the monitor lock. Worked through with the lower threshold at 100: 97.46 GB
        /// remaining is rounded to 97.5, classed Bad and shown in red with the space indicator
        /// visible; the dialog opens only if it has not been shown yet. Once it is shown, it stays
        /// suppressed until remaining space climbs above 105 GB, which clears the flag. The four
        /// live-data entries carry the same state suffix so the panel colors them alike.
        /// </summary>
        private void SpaceMonitor_OnSpaceMonitored(DriveInfo driveInfo, double spaceRemainingPercent, double spaceUsedPercent, double spaceRemaining_GB)
        {
            lock (spaceMonitorLockObject)
            {
                try
                {
                    if (spaceRemaining_GB > storageSpaceBad_GB + 5) // this ensures that several disk errors aren't shown in an instance
                    {
                        spaceMonitorErrorShown = false;
                    }

                    string state = "";
                    string message = "";

                    double spaceRemainingGB = Math.Round(spaceRemaining_GB, 1);

                    bool showErrorMessage = false;

                    VSLAMStorage storage = GetVSLAMStorage(spaceRemaining_GB);
                    if (storage == VSLAMStorage.Bad)
                    {
                        state = "{state=bad}";
                        message = $"Storage nearly full! Stop recording immediately to prevent data loss.";
                        cameraFeedNode?.SetSpaceIndicatorVisibility(true);

                        if (!spaceMonitorErrorShown)
                        {
                            showErrorMessage = true;
                        }
                    }
                    else if (storage == VSLAMStorage.Warning)
                    {
                        state = "{state=warning}";
                        message = $"Storage running low. Consider stopping recording soon.";
                        cameraFeedNode?.SetSpaceIndicatorVisibility(true);
                    }
                    else
                    {
                        state = "{state=good}";
                        message = $"Sufficient storage available. Recording is safe.";
                        cameraFeedNode?.SetSpaceIndicatorVisibility(false);
                    }


                    GlobalSingleton.LiveDataHandler.AddData(this, $"{Math.Round(spaceUsedPercent, 1)}%{state}",
                        "Space used percent", "System");

                    GlobalSingleton.LiveDataHandler.AddData(this, $"{Math.Round(spaceRemainingPercent, 1)}%{state}",
                        "Space remaining percent", "System");

                    GlobalSingleton.LiveDataHandler.AddData(this, $"{Math.Round(spaceRemainingGB, 1)}GB{state}",
                        "Space remaining gb", "System");

                    GlobalSingleton.LiveDataHandler.AddData(this, $"{message}{state}",
                        "Space remaining status", "System");

                    if (showErrorMessage)
                    {
                        spaceMonitorErrorShown = true;
                        ShowLowDiscSpaceMessageBox(driveInfo, spaceUsedPercent, spaceRemainingGB);
                    }
                }
                catch (Exception ex)
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// Reuses a feed view loaded with the project, or creates one and gives it the current
        /// serial. A loaded view already had its serial set during Serialize. The view is then
        /// given the stream pipeline and docked into the current map view's panel, falling back to
        /// the open form named "MapForm".
        /// </summary>
        void SpawnCameraFeedView()
        {
            cameraFeedNode = getChild<CameraFeedViewNode>();
            if (cameraFeedNode == null)
            {
                cameraFeedNode = new CameraFeedViewNode();
                cameraFeedNode.SetName("Camera feed");
                cameraFeedNode.m_Parent = this;
                AddChild(cameraFeedNode);
                SetCameraFeedSerialNumber(SelectedSerialNumber);
            }

            cameraFeedNode.Initialize();

            cameraFeedNode.SetWindowPipeline(cameraFeedStreamPipeline);

            EDockForm form = GlobalSingleton.currentMapView.ParentForm as EDockForm; // map form
            WeifenLuo.WinFormsUI.Docking.DockPanel currDockPanel = form?.DockPanel;
            if (form == null || currDockPanel == null)
            {
                currDockPanel = (System.Windows.Forms.Application.OpenForms["MapForm"] as EDockForm)?.DockPanel;
            }
            SetFormToVslamLayout(currDockPanel);
        }

        /// <summary>
        /// Skips the layout when the feed view has no form; the dock portions are applied to the
        /// panel the form was shown in.
        /// </summary>
        void SetFormToVslamLayout(WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel)
        {
            EDockForm camSysDockForm = cameraFeedNode.getForm();
            if (camSysDockForm is not null)
            {
                camSysDockForm.Show(dockPanel, WeifenLuo.WinFormsUI.Docking.DockState.DockLeft);
                camSysDockForm.DockPanel.DockTopPortion = 0.151;  // spacer area above in preview pane - enough to remove default wpf controls
                camSysDockForm.DockPanel.DockLeftPortion = 0.501; // divider for Left image (Preview), Right Image (Properties)
            }
        }
        private void SpawnMapViewDashboardAndWidgets(NM3DViewNode mapview)
        {
            mapview.onAddScreenOverlay();
        }

        #region Launchers
        /// <summary>
        /// Changing the serial immediately re-runs activation, so exactly the matching camera, if
        /// any, becomes active.
        /// </summary>
        public void SelectCamera(string serialNumber)
        {
            SelectedSerialNumber = serialNumber;
            ToggleActiveCamera();
        }

        /// <summary>
        /// Logs whether exactly one camera feed view is docked left; any exception while checking
        /// leaves this false. When VSLAM is permitted and a manager exists, that manager is then
        /// deleted, unless the parameter text contains "removeLayoutWhenComplete:false".
        /// </summary>
        public static void s_onVslamStartupLayout(logWindowParams parameters)
        {
            bool showsLayout = false;
            bool vslamLayoutDeleted = false;

            if (HasVSLAMPermission())
            {
                if (GlobalSingleton.DataModel.getSelectable<VSLAMManager>() != null)
                {
                    vslamLayoutDeleted = true;
                }
            }

            try
            {
                List<CameraFeedViewNode> camView = GlobalSingleton.DataModel.getSelectables<CameraFeedViewNode>();
                if (camView.Count == 1)
                {
                    if (camView.TrueForAll(x => { return x.getForm().DockState == WeifenLuo.WinFormsUI.Docking.DockState.DockLeft; }))
                    {
                        showsLayout = true;
                    }
                }
            }
            catch (Exception ex) { }

            if (parameters.val.Contains("removeLayoutWhenComplete:false")) vslamLayoutDeleted = false;

            GlobalSingleton.LogMessage("VSLAM layout state: " + showsLayout);

            if (vslamLayoutDeleted)
            {
                GlobalSingleton.DataModel.getSelectable<VSLAMManager>().Delete();
            }
        }

        /// <summary>
        /// A case-insensitive "replay" adds a replay camera named ReplayCamera followed by the
        /// current camera count. "bradanex" adds a Bradanex camera whose serial is that count,
        /// requests data from it and starts a heartbeat task. Any other value does nothing.
        /// </summary>
        public static void s_onCreateVSLAMCamera(logWindowParams parameters)
        {
            int cameracount = GetCameras().Count;
            VSLAMManager vslamManager = GetVSLAMManager();
            if (parameters.val.ToLower() == "replay")
            {
                CreateInstrument<ReplayPhotogrammetryCamera>(new VSLAMParams("ReplayCamera" + cameracount, vslamManager.cameraFeedNode));
            }
            else if (parameters.val.ToLower() == "bradanex")
            {
                vslamManager.BradanexManager_onNewBradanexCamera(cameracount.ToString());

                var camera = GetCameras().Last() as BradanexPhotogrammetryCamera;
                camera.bradanexApiInstance.PublishTopic(BradanexCallbackTypes.RequestData);
                Task.Run(() => HeartbeatLoop(camera.bradanexApiInstance));
            }
        }

        /// <summary>
        /// Publishes the heartbeat topic back to back on a thread-pool task, with no delay and no
        /// exit condition.
        /// </summary>
        static void HeartbeatLoop(IBradanexApiInstance bradanexApiInstance)
        {
            while (true)
            {
                bradanexApiInstance.PublishTopic(BradanexCallbackTypes.Heartbeat);
            }
        }

        /// <summary>
        /// The server list sits in an application-named folder next to the program-data folder,
        /// created through the server selection form if missing. The replay entry is appended,
        /// followed by a blank line, only when no line matches it exactly, so repeated calls add it
        /// once. File errors are shown in a dialog.
        /// </summary>
        public static void s_onVslamServerConnect(logWindowParams parameters)
        {
            FileInfo fi = new FileInfo(EUtil.GetProgramDataFolder());     // get public user ApplicationData folder

            string serverFile = fi.DirectoryName + "\\" + EUtil.GetApplicationName() + "\\ExternalServers.txt";
            string cfgEntry = "localhost:0000;VSlamCamera;Local Replay; BradanexCacheFolderReplay";

            if (!System.IO.File.Exists(serverFile))
            {
                SelroNor.Forms.AlvetroIO.ServerSelectForm.CreateServerConfigFile();
            }


            try
            {
                if (!System.IO.File.ReadAllLines(serverFile).Contains(cfgEntry))
                {
                    System.IO.StreamWriter output = new System.IO.StreamWriter(serverFile, true);

                    output.WriteLine(cfgEntry);
                    output.WriteLine("");
                    output.Close();
                }
            }
            catch (Exception e)
            {
                EMessageBox.ShowError("[VSLAM_External_servers] " + e.Message, "Vslam External Servers");
            }
        }

        /// <summary>
        /// Logs true when at least one replay camera exists anywhere in the data model.
        /// </summary>
        public static void s_onVslamStartupContainReplayPhotogrammetryCamera(logWindowParams parameters)
        {
            bool containsReplayCamera = false;
            if (GlobalSingleton.DataModel.getSelectables<ReplayPhotogrammetryCamera>().Count >= 1)
            {
                containsReplayCamera = true;
            }

            GlobalSingleton.LogMessage("VSLAM contain ReplayPhotogrammetryCamera: " + containsReplayCamera);
        }


        /// <summary>
        /// Adds and removes the same waypoint under the manager the given number of times, using
        /// the Moved removal mode. The count is parsed with int.Parse, so non-numeric text throws
        /// before anything is added.
        /// </summary>
        public static void s_onSpamAdd(logWindowParams parameters)
        {
            int number = int.Parse(parameters.val);
            Waypoint dummy = new Waypoint();
            VSLAMManager vslamManager = GetVSLAMManager();
            for (int i = 0; i < number; i++)
            {
                vslamManager.AddChild(dummy);
                vslamManager.RemoveChild(dummy, RemoveEvents.Moved);
            }
        }
    

        #endregion

        /// <summary>
        /// Keyframes are copied from the folder named by the selected serial followed by "output".
        /// </summary>
        public void CopyKeyframes()
        {
            CopyKeyframeHandler.CopyKeyframes(SelectedSerialNumber + "output");
        }

        /// <summary>
        /// Copying is allowed only while no copy is in progress and the SLAM process is not
        /// running.
        /// </summary>
        public bool CanCopy()
        {
            return !CopyKeyframeHandler.IsCopying && !IsVSLAMRunning();
        }
    }
}
