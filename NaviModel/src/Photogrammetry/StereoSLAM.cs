/*
 * Runs a stereo VSLAM session as a project-tree node: it writes a YML configuration, queues a
 * command that launches and watches an external VSLAM process, and routes the SLAM client's live
 * data, images, map, loop and geo updates into per-run monitors and a live map renderer.
 * StartVSLAM picks the input stream from its argument string, writes the YML and calls
 * StartSLAMStereo, which calls MonitorSLAMStereo before queuing the process command.
 * MonitorSLAMStereo builds fresh monitors for each run and points handlers that are built only
 * once at them. OnTimer polls the process, the connection and completion on a fixed tick period.
 * Stop and Dispose tear the session down.
 */
using System;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.ESerializer;
using PhotogrammetryUtils;
using NaviModel.Photogrammetry.Logging;
using Alvetro.Common.MGeometry;
using System.Collections.Concurrent;
using IDL;
using IDL.ALVETRO.VSLAM;
using CaltaTec;
using NaviModel.Photogrammetry.AttitudeDataProvider;
using SLAMBridge;
using System.Threading.Tasks;
using Alvetro.SVProfiles;
using System.Reflection;
using System.Threading;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Model;
using System.Security.Cryptography;
using NaviModel.Photogrammetry.GstreamerPipelines;
using NaviModel.VSLAMKeyframe;
using NaviModel.Pointcloud.Database;
using NaviModel.ProjectTree;
using Alvetro.Common.Utils;
using System.Text;
using Newtonsoft.Json;
using NaviModel.Photogrammetry.Update;
using static NaviModel.GlobalSingleton;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// Scene node that also forwards live SLAM data to subscribers and lets the view follow the
    /// current live track.
    /// </summary>
    class StereoSLAM : ENMSelectable, ILiveDataProvider, ICameraFollowController
    {
        /// <summary>
        /// Used with refreshPeriod in OnTimer to turn seconds into timer ticks: 0.1 s × 50 = 5
        /// ticks.
        /// </summary>
        private const int ticksPerSecond = 50;

        #region VSLAM Setting Enum
        private enum VSLAMSetting
        {
            CameraControl,
            LightControl,
            BandwidthLimitations,
        }
        #endregion

        private readonly ISLAMLogger slamLogger;
        private readonly IGlobalSingletonWrapper globalSingletonWrapper = new GlobalSingletonWrapper();
        private readonly StereoSLAMParameters param = new StereoSLAMParameters();

#pragma warning disable IDE0052
        /// <summary>
        /// Read in OnTimer to set how often the checks run; GetDynamicGrid refers to it by the
        /// string "refreshPeriod", so renaming the field means changing that string too.
        /// </summary>
        private readonly double refreshPeriod = 0.1;
#pragma warning restore IDE0052
        /// <summary>
        /// Created for each run in MonitorSLAMStereo and disposed in Stop.
        /// </summary>
        private AttitudeDataProvider.AttitudePublisher? attitudePublisher;

        #region Log
        /// <summary>
        /// Static, so one logger is shared by every instance; it defaults to NoLogger.
        /// </summary>
        public static IPerformanceLogger Logger = new NoLogger();
        #endregion

        #region Pointcloud
        private DatabasePointCloudMonitor? databasePointCloudMonitor;
        #endregion

        #region Process
        public delegate void VSLAMProcessEventHandler();
        /// <summary>
        /// Raised by CheckVSLAMProcess on every refresh tick where the process has exited while
        /// vSLAMInternalState is still true, so it can fire repeatedly until Stop clears that
        /// state.
        /// </summary>
        public event VSLAMProcessEventHandler? onVSLAMClosedExternally;

        /// <summary>
        /// Set in StartSLAMStereo; InitializationPeriodExceeded measures its 10 second grace period
        /// from this time.
        /// </summary>
        private DateTime timeOfVSLAMStart = DateTime.MinValue;
        /// <summary>
        /// One source per run; StartSLAMStereo cancels the previous source before it replaces it,
        /// and Stop cancels the current one.
        /// </summary>
        private System.Threading.CancellationTokenSource? cancelationSource;
        #endregion

        #region Display in GL
        private LiveTrackMonitor? liveTrackMonitor;
        private KeyFramePipeline? keyFramePipeline;
        private MapUpdateHandler? mapUpdateHandler;
        private GeoTransformUpdateHandler? geoTransformUpdateHandler;
        private LiveMapRenderer? liveMapRenderer;
        private LoopMapHandler? loopMapHandler;
        #endregion

        #region Stereo VSLAM variables
        /// <summary>
        /// Recreated on demand by CreateLastKeyframeCamera whenever it is null or disposed.
        /// </summary>
        private LastKeyframe? keyframeCamera;

        private Alvetro.Utils.EProcess? vslamProcess;
        private StereoSLAMParameters.InputStream? inputStream;
        private ISLAMClient client;
        #endregion

        #region State
        /// <summary>
        /// Volatile so that the write in Stop is seen by Client_OnImageReceived without locking.
        /// </summary>
        private volatile bool isStopping;
        private string? serialNumber;
        /// <summary>
        /// Mirrors whether the launched process is still alive, as sampled by CheckVSLAMProcess.
        /// </summary>
        private bool vSLAMExternalState;
        /// <summary>
        /// True from the end of StartVSLAM until Stop runs; it gates CheckVSLAMProcess and
        /// CheckVSLAMDone.
        /// </summary>
        private bool vSLAMInternalState;
        /// <summary>
        /// Set only by DontStartVSLAM; it keeps CheckVSLAMDone from hiding the renderer when no
        /// process is launched.
        /// </summary>
        private bool isSlamLoadServer;
        #endregion

        #region Disposal
        private bool isDisposed;
        #endregion

        /// <summary>
        /// Incremented for each new track segment, both on a new run and in TrackRegained;
        /// runNumber counts runs and is serialized.
        /// </summary>
        private int segmentNumber = 0;
        private int runNumber = 0;

        public event LiveDataEventHandler? OnLiveDataReceived;

        /// <summary>
        /// Static, so toggling it affects every instance.
        /// </summary>
        private static bool shouldDeleteOldLCDBPCs = true;

        /// <summary>
        /// Replaced for each run with "PointCloud - Run N" and passed to the point cloud monitor
        /// and the loop map handler.
        /// </summary>
        private string pcName = "Pointcloud";

        /// <summary>
        /// Flips the shared flag and logs the new value.
        /// </summary>
        public static void s_onToggleDeleteOldLCDBPCs(ENMSelectable.logWindowParams parameters)
        {
            shouldDeleteOldLCDBPCs = !shouldDeleteOldLCDBPCs;
            GlobalSingleton.LogMessage($"Should delete old lc db pcs: {shouldDeleteOldLCDBPCs}");
        }

        /// <summary>
        /// The client must exist before InitializeRenderer runs, because the renderer is built from
        /// the client's LiveMapProvider.
        /// </summary>
        public StereoSLAM() : base("VSLAM Process")
        {
            isDisposed = false;
            slamLogger = new SLAMLogger();
            InitializeSLAMClient();
            InitializeRenderer();
            CreateLastKeyframeCamera();
        }

        public StereoSLAMParameters GetParameters()
        {
            return param;
        }

        /// <summary>
        /// A missing process, or any exception while reading HasExited, counts as not running.
        /// </summary>
        public bool IsVSLAMProcessRunning()
        {
            try
            {
                return vslamProcess?.HasExited == false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing process, or any exception, counts as stopped, so this and
        /// IsVSLAMProcessRunning give opposite answers in every case.
        /// </summary>
        public bool IsVSLAMProcessStopped()
        {
            try
            {
                return vslamProcess?.HasExited ?? true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        public bool IsVSLAMLoadServer()
        {
            return this.isSlamLoadServer;
        }

        public bool IsLoopClosureRunning()
        {
            return loopMapHandler?.IsLoopClosureRunning() ?? false;
        }

        /// <summary>
        /// Returns a new instance of StereoSLAM
        /// </summary>
        /// <returns> StereoSLAM object </returns>
        public static StereoSLAM InstallNew()
        {
            return new StereoSLAM();
        }

        /// <summary>
        /// Checks that an executable path exists and then that the installed version matches; on
        /// either failure it shows an error dialog and returns false.
        /// </summary>
        public bool CheckVSLAMInstalledCorrectly()
        {
            if (InstallationManager.StereoSLAMPath == null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("No NaviSuite VSLAM executable found");
                stringBuilder.Append(Environment.NewLine);
                stringBuilder.AppendLine("Please install NaviSuite VSLAM");
                EMessageBox.ShowError(stringBuilder.ToString(), "NaviSuite VSLAM Not Found");

                return false;
            }

            if (!InstallationManager.IsValidSLAMInstalled())
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("Mismatching NaviSuite VSLAM and Discovery Powered by NaviSuite version.");
                stringBuilder.Append(Environment.NewLine);
                stringBuilder.AppendLine("Please install version " + InstallationManager.StereoSLAMVersion + " of NaviSuite VSLAM.");
                EMessageBox.ShowError(stringBuilder.ToString(), "NaviSuite VSLAM Installation issues");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns without doing anything if the VSLAM feature is unavailable. Otherwise it cancels
        /// any previous run's token, starts a new source, sets up the display objects at once
        /// through MonitorSLAMStereo, and queues the process launch as a command on the main form.
        /// </summary>
        public void StartSLAMStereo(string pathToYML)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.VSLAM))
                return;

            cancelationSource?.Cancel();
            cancelationSource = new System.Threading.CancellationTokenSource();

            string sCmdArgs = "--pathToYml=" + PhotogrammetryUtils.cmdUtils.quotated(pathToYML);

            CancellationToken cancel = cancelationSource.Token;
            // Kept in a local so that the command cancels this run's source even if a later start
            // has already replaced the field.
            System.Threading.CancellationTokenSource runSource = cancelationSource;
            timeOfVSLAMStart = DateTime.Now;

            MonitorSLAMStereo();

            // Progress is reported through cb with -1 as the progress value. When MonitorProcess
            // returns, this run's source is cancelled; after an exception the source is cancelled
            // and the process is monitored once more with an empty callback.
            GlobalSingleton.MF_BeginInvoke(() =>
                GlobalSingleton.CmdManager.Add("Start NaviSuite VSLAM", new Alvetro.Utils.simpleCommand((o, cb) =>
                {
                    var cmd_start_time = System.DateTime.Now;

                    vslamProcess = new Alvetro.Utils.EProcess();
                    var exePlatform = new LocalPhotogrammetryProvider.ExecutionPlatformNM();

                    try
                    {
                        cb(-1, "NaviSuite VSLAM starting up");
                        exePlatform.LogMessage($"{InstallationManager.GetInstalledVSLAM()} {sCmdArgs}");
                        exePlatform.SetupAndRunProcess(vslamProcess, InstallationManager.GetInstalledVSLAM(), sCmdArgs);

                        exePlatform.MonitorProcess(vslamProcess, cancel, () => cb(-1, "NaviSuite VSLAM running"));

                        cb(-1, "NaviSuite VSLAM shutting down");

                        runSource.Cancel();
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged on the main form thread, not on the command's thread.
                        GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError(ex.ToString()));

                        try
                        {
                            runSource.Cancel();
                            exePlatform.MonitorProcess(vslamProcess, cancel, () => { });
                        }
                        catch (Exception ex2)
                        {
                            GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError(ex2.ToString()));
                        }
                    }

                    // The duration logged here runs from the start of the command, not from
                    // timeOfVSLAMStart.
                    var cmd_stop_time = System.DateTime.Now;
                    exePlatform.LogMessage($"NaviSuite VSLAM ran for: {cmd_stop_time - cmd_start_time}");
                }))
            );
        }

        /// <summary>
        /// Creates a source if none exists yet, then sets up one run. Example: with runNumber 0,
        /// the first call gives run 1, names the cloud "PointCloud - Run 1" and starts segment 1.
        /// Each call adds the image subscription; Stop and UnsubscribeSLAMClientEvents remove it.
        /// </summary>
        public void MonitorSLAMStereo()
        {
            if (cancelationSource == null)
                cancelationSource = new System.Threading.CancellationTokenSource();

            runNumber++;
            pcName = $"PointCloud - Run {runNumber}";
            this.liveMapRenderer?.SetDraw(true);
            var hostname = System.Environment.MachineName;
            this.liveTrackMonitor = new LiveTrackMonitor("Live Position", this.globalSingletonWrapper, this, ++this.segmentNumber, runNumber);
            // Attitude is published under the local machine name followed by "/VSLAMAttitude".
            this.attitudePublisher = new AttitudePublisher(this.liveTrackMonitor, hostname + "/VSLAMAttitude");
            this.databasePointCloudMonitor = new DatabasePointCloudMonitor(pcName, 0, this.slamLogger);
            this.client.SubscribeImageReceived(this.Client_OnImageReceived);
            // Must run before the two Update calls below, because they dereference the handlers
            // that it builds the first time.
            this.InitializeUpdateHandlers(this.liveTrackMonitor, this.liveTrackMonitor, this.databasePointCloudMonitor);
            this.UpdateHandlerLiveTrackerAndCameraController(this.liveTrackMonitor, this.liveTrackMonitor);
            this.UpdateHandlerDatabasePointcloud(this.databasePointCloudMonitor);
            this.AssetsInProjectTree();
        }

        /// <summary>
        /// Builds each handler only once; later runs only swap their targets. loopMapHandler must
        /// exist before geoTransformUpdateHandler, which takes it together with the renderer.
        /// </summary>
        private void InitializeUpdateHandlers(ILiveTracker liveTracker, ICameraController cameraController, ILandmarkDatabase landmarkDatabase)
        {
            if (mapUpdateHandler == null)
                this.mapUpdateHandler = new Photogrammetry.Update.MapUpdateHandler(this.client.MapUpdateProvider, liveTracker, cameraController, landmarkDatabase);

            if (loopMapHandler == null)
                this.loopMapHandler = new LoopMapHandler(this.client.LoopMapProvider, liveTracker, landmarkDatabase, this.slamLogger);

            if (geoTransformUpdateHandler == null)
                this.geoTransformUpdateHandler = new GeoTransformUpdateHandler(this.client.GeoTransformProvider, new GlobalSingletonWrapper(), liveTracker, landmarkDatabase, this.liveMapRenderer, this.loopMapHandler, this);
        }

        /// <summary>
        /// Points the existing handlers at this run's live tracker; only mapUpdateHandler also
        /// receives the camera controller.
        /// </summary>
        private void UpdateHandlerLiveTrackerAndCameraController(ILiveTracker liveTracker, ICameraController cameraController)
        {
            this.mapUpdateHandler.UpdateLiveTracker(liveTracker);
            this.mapUpdateHandler.UpdateCameraController(cameraController);
            this.loopMapHandler!.UpdateLiveTracker(liveTracker);
            this.geoTransformUpdateHandler.UpdateLiveTracker(liveTracker);
        }

        /// <summary>
        /// Points the handlers at this run's landmark database and gives the loop map handler the
        /// new point cloud name.
        /// </summary>
        private void UpdateHandlerDatabasePointcloud(ILandmarkDatabase landmarkDatabase)
        {
            this.mapUpdateHandler.UpdateLandmarkDatabase(landmarkDatabase);
            this.loopMapHandler!.UpdateLandmarkDatabase(landmarkDatabase);
            this.loopMapHandler.SetNewRunParams(pcName);
            this.geoTransformUpdateHandler.UpdateLandmarkDatabase(landmarkDatabase);
        }

        /// <summary>
        /// Sets up replay display under a fixed serial label and marks this object as a load
        /// server, then builds the display objects without launching any process.
        /// </summary>
        public void DontStartVSLAM(int port)
        {
            serialNumber = "BradanexCacheFolderReplay";
            this.keyFramePipeline = new KeyFramePipeline(serialNumber, KeyFramePipeline.KeyFramePipelineType.Replay);
            this.isSlamLoadServer = true;
            this.MonitorSLAMStereo(); // Will start the map for showing things on the GL
        }

        /// <summary>
        /// Expects the type and a second value separated by '¤', e.g. "replay¤D:\\run1" gives type
        /// "replay" and input folder "D:\\run1". Fewer than two parts returns. The type is matched
        /// without regard to case, and "skip" passes the second value straight to StartSLAMStereo
        /// as the YML path.
        /// </summary>
        public void StartVSLAM(string args, string serialNumber)
        {
            if (args is null)
                return;

            this.isStopping = false;
            this.serialNumber = serialNumber;

            if (!CheckVSLAMInstalledCorrectly())
                return;

            string[] arguments = args.Split('¤');

            if (arguments.Length < 2)
                return;

            var type = arguments[0];
            var sender = arguments[1];

            switch (type.ToLower())
            {
                // Live camera input: records the input data and feeds images through a keyframe
                // pipeline.
                case "bradanex":
                    inputStream = new StereoSLAMParameters.BradanexStream() { SerialNumber = serialNumber };
                    keyFramePipeline = new KeyFramePipeline(serialNumber, KeyFramePipeline.KeyFramePipelineType.Bradanex);
                    param.Output.SaveInputData = true;
                    break;

                // Replays a recorded folder and does not save input data again.
                case "replay":
                    if (sender == null)
                        return;

                    this.keyFramePipeline = new KeyFramePipeline(serialNumber, KeyFramePipeline.KeyFramePipelineType.Replay);
                    inputStream = new StereoSLAMParameters.FakeStereoStream() { InputFolder = sender };
                    param.Output.SaveInputData = false;
                    break;

                // Uses the same stream type as the first case but creates no keyframe pipeline, so
                // incoming images are dropped, and it leaves SaveInputData unchanged.
                case "fake":
                    inputStream = new StereoSLAMParameters.BradanexStream() { SerialNumber = serialNumber };
                    break;

                // Skips YML generation and does not set vSLAMInternalState.
                case "skip":
                    StartSLAMStereo(arguments[1]);
                    return;
            }

            // Any other type name falls through to here with inputStream unchanged from an earlier
            // call.
            this.CreateLastKeyframeCamera();

            this.keyframeCamera?.SetSerialNumber(serialNumber!);

            param.Input = inputStream;

            // Takes the publisher type from the client so that the YML matches the client's
            // transport.
            param.SetPublisherType(client.GetYMLPublisherName());

            // Each run gets its own cache folder, vSLAMCache/Run_<timestamp>, under the project
            // path.
            var vslamCacheFolder = Path.Combine(DataModel.getProjectPath(), "vSLAMCache", $"Run_{System.DateTime.Now.ToISO8601File()}");
            VSLAMManager.CurrentRunName = vslamCacheFolder;
            Directory.CreateDirectory(vslamCacheFolder);

            // Example: serial "S1" gives "S1temp.yml" and the "S1output" folder.
            string ymlpath = Path.Combine(vslamCacheFolder, $"{serialNumber}temp.yml");
            string acquirepath = Path.Combine(vslamCacheFolder, $"{serialNumber}output");
            Directory.CreateDirectory(acquirepath);

            param.Output.SaveDirectory = acquirepath;
            // The YML is written before StartSLAMStereo because the process receives its path
            // through --pathToYml.
            param.serializeYML(ymlpath);


            this.SetLiveMapRendererVisibility(true);
            StartSLAMStereo(ymlpath);

            // Set after the start has been queued; CheckVSLAMProcess starts watching the process
            // from now on.
            vSLAMInternalState = true;
            return;
        }

        /// <summary>
        /// Starts a new track segment within the current run.
        /// </summary>
        public void TrackRegained()
        {
            this.liveTrackMonitor?.NewTrack(++this.segmentNumber, runNumber);
        }

        public void PauseVSLAM()
        {
            client?.Pause(true);
        }

        public void ResumeVSLAM()
        {
            client?.Pause(false);
        }

        private Task? loopClosureWaitThread;
        /// <summary>
        /// Starts a new wait only if no earlier wait task is running. Once loop closure ends or
        /// time runs out, Stop runs on the main form thread.
        /// </summary>
        private void SpawnLoopClosureThread()
        {
            if (this.loopClosureWaitThread == null || this.loopClosureWaitThread.Status != TaskStatus.Running)
            {
                this.loopClosureWaitThread = new Task(() =>
                {
                    // 100 x 100ms spins, i.e. 10 sec
                    for (int i = 0; IsLoopClosureRunning() && i < 100 * 100; i += 100)
                        System.Threading.Thread.Sleep(100);

                    if (GlobalSingleton.MF.InvokeRequired)
                        GlobalSingleton.MF.Invoke((Action)this.Stop);
                    else
                        this.Stop();
                });
                this.loopClosureWaitThread.Start();
            }
        }

        /// <summary>
        /// While loop closure is running, Stop is deferred to the wait task; otherwise it runs at
        /// once.
        /// </summary>
        public void StopVSLAM()
        {
            if (IsLoopClosureRunning())
            {
                SpawnLoopClosureThread();
            }
            else
                this.Stop();
        }

        public void Record(bool record)
        {
            client?.Record(record);
        }

        /// <summary>
        /// Re-invokes itself on the main form thread if called from elsewhere, recreates the camera
        /// if needed, and changes visibility only when it differs.
        /// </summary>
        public void ShowKeyframeCamera()
        {
            if (GlobalSingleton.MF.InvokeRequired)
            {
                GlobalSingleton.MF_Invoke(() => this.ShowKeyframeCamera());
                return;
            }

            this.CreateLastKeyframeCamera();

            if (!this.keyframeCamera.m_bVisible)
                this.keyframeCamera.ChangeVisibility(true);
        }

        public void HideKeyframeCamera()
        {
            if (GlobalSingleton.MF.InvokeRequired)
            {
                GlobalSingleton.MF_Invoke(() => this.HideKeyframeCamera());
                return;
            }

            this.CreateLastKeyframeCamera();

            if (this.keyframeCamera.m_bVisible)
                this.keyframeCamera.ChangeVisibility(false);
        }

        /// <summary>
        /// Built only once, from the client's live map provider.
        /// </summary>
        private void InitializeRenderer()
        {
            if (liveMapRenderer == null)
                this.liveMapRenderer = new LiveMapRenderer(this.client.LiveMapProvider);
        }

        /// <summary>
        /// A new camera starts hidden, docked on the right, and is added as a child of this node.
        /// </summary>
        private void CreateLastKeyframeCamera()
        {
            if (this.keyframeCamera == null || this.keyframeCamera.IsDisposed)
            {
                this.keyframeCamera = new LastKeyframe();
                if (!string.IsNullOrEmpty(this.serialNumber))
                    this.keyframeCamera.SetSerialNumber(this.serialNumber);
                this.keyframeCamera.m_bVisible = false;
                this.keyframeCamera.getForm().ShowHint = DockState.DockRight;
                this.AddChild(this.keyframeCamera);
                this.Refresh(this.keyframeCamera);
            }
        }

        /// <summary>
        /// Stops any existing client before replacing it, then subscribes the live data events.
        /// </summary>
        private void InitializeSLAMClient()
        {
            if (client != null)
                this.client.Stop();

            this.client = new SLAMClientDDS();
            this.SubscribeSLAMClientEvents();
        }

        /// <summary>
        /// All three providers feed the same handler, which re-raises OnLiveDataReceived.
        /// </summary>
        private void SubscribeSLAMClientEvents()
        {
            if (this.client == null)
                return;

            this.client.LiveDataProvider.OnLiveDataReceived += this.Client_OnLiveDataReceived;
            this.client.DistanceProvider.OnLiveDataReceived += this.Client_OnLiveDataReceived;
            this.client.VelocityProvider.OnLiveDataReceived += this.Client_OnLiveDataReceived;
        }

        /// <summary>
        /// Also removes the image subscription added in MonitorSLAMStereo.
        /// </summary>
        private void UnsubscribeSLAMClientEvents()
        {
            if (this.client == null)
                return;

            this.client.LiveDataProvider.OnLiveDataReceived -= this.Client_OnLiveDataReceived;
            this.client.DistanceProvider.OnLiveDataReceived -= this.Client_OnLiveDataReceived;
            this.client.VelocityProvider.OnLiveDataReceived -= this.Client_OnLiveDataReceived;
            this.client.UnsubscribeImageReceived(this.Client_OnImageReceived);
        }

        private void Client_OnLiveDataReceived(LiveData liveData)
        {
            this.OnLiveDataReceived?.Invoke(liveData);
        }

        /// <summary>
        /// Drops frames while stopping or when there is no pipeline, as with the "fake" type.
        /// </summary>
        private void Client_OnImageReceived(byte[] imageData)
        {
            if (this.isStopping)
                return;

            if (this.keyFramePipeline == null)
                return;

            keyFramePipeline.PushByteArray(ref imageData);
        }

        #region Timerupdate
        /// <summary>
        /// With the defaults, refreshTicks = round(0.1 × 50) = 5, so the checks run on ticks 0, 5,
        /// 10 and so on. Other ticks return false whatever the base result is. The minimum of 1
        /// avoids a modulo by zero when the period is under 0.01 s.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool result = base.OnTimer(ticks);

            int refreshTicks = (int)Math.Round(this.refreshPeriod * ticksPerSecond);
            if (refreshTicks == 0)
                refreshTicks = 1;

            if (ticks % refreshTicks != 0)
                return false;

            this.CheckVSLAMProcess();
            this.CheckVSLAMConnection();
            this.CheckVSLAMDone();

            return result;
        }

        /// <summary>
        /// Does nothing unless a run is active; any exception is ignored.
        /// </summary>
        private void CheckVSLAMProcess()
        {
            try
            {
                if (!this.vSLAMInternalState)
                    return;

                if (this.vslamProcess == null)
                    return;

                this.vSLAMExternalState = !this.vslamProcess.HasExited;

                if (!this.vSLAMExternalState)
                    this.onVSLAMClosedExternally?.Invoke();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports only when the process is running, the client is not connected, and more than 10
        /// s have passed since start. It then sends a synthetic "Status" entry with the text
        /// "Internal Error" on every refresh tick while those conditions hold.
        /// </summary>
        private void CheckVSLAMConnection()
        {
            if (!this.IsVSLAMProcessRunning())
                return;

            if (this.client!.IsConnected)
                return;

            if (!this.InitializationPeriodExceeded())
                return;

            LiveData internalErrorMessage = new LiveData();
            internalErrorMessage.name("Status");
            internalErrorMessage.category("VSLAM Status");

            fixed_string_255 value = new fixed_string_255("Internal Error");
            LiveDataUnion data = new LiveDataUnion();
            data.text(value);
            internalErrorMessage.data(data);

            this.OnLiveDataReceived?.Invoke(internalErrorMessage);
        }

        /// <summary>
        /// Holds once the process is stopped, no run is active and this is not a load server. It
        /// then hides the renderer and calls OnDone, and it does so again on each refresh tick for
        /// as long as the condition stays true.
        /// </summary>
        private void CheckVSLAMDone()
        {
            if (this.IsVSLAMProcessStopped() && !this.vSLAMInternalState && !this.IsVSLAMLoadServer())
            {
                this.liveMapRenderer.m_bVisible = false;
                this.databasePointCloudMonitor?.OnDone();
            }
        }

        private bool InitializationPeriodExceeded()
        {
            return (DateTime.Now - this.timeOfVSLAMStart).TotalSeconds > 10;
        }
        #endregion

        /// <summary>
        /// This will kill the open VSLAM process
        /// </summary>
        private void Stop()
        {
            // isStopping is set first so that image callbacks stop pushing into the pipeline
            // before it is disposed. Cancelling the source ends this run's token, and clearing
            // vSLAMInternalState lets CheckVSLAMDone act once the process has exited.
            this.isStopping = true;
            this.keyFramePipeline?.Dispose();
            this.client?.Stop();
            this.cancelationSource?.Cancel();
            this.liveMapRenderer?.SetDraw(false);
            this.client.UnsubscribeImageReceived(this.Client_OnImageReceived);

            vSLAMInternalState = false;

            attitudePublisher?.Dispose();
        }

        private void SetLiveMapRendererVisibility(bool visibillity)
        {
            // Does nothing if the renderer has not been built.
            if (this.liveMapRenderer != null)
                this.liveMapRenderer.m_bVisible = visibillity;
        }

        public override EBoundingBox GetBoundingBox()
        {
            // Covers only the database point cloud; without one, the box stays empty.
            EBoundingBox eBoundingBox = new EBoundingBox();

            if (this.databasePointCloudMonitor != null)
                eBoundingBox.Add(this.databasePointCloudMonitor.GetBoundingBox());

            return eBoundingBox;
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            // Only a Delete removal disposes this node; other removal modes are ignored.
            if (mode == ESelectable.RemoveEvents.Delete)
                this.Dispose();
        }

        #region Project Tree
        /// <summary>
        /// The point cloud goes under the shared point cloud parent, where clouds from earlier runs
        /// stay. This node's own children are cleared and rebuilt with the new live track and the
        /// keyframe camera, then the view is set to follow the track.
        /// </summary>
        private void AssetsInProjectTree()
        {
            // Add pointcloud to the project tree
            // Soft solution can be made clean if moving database up the ENMSelectable chain
            PointCloudManager pcm = DatabaseUtil.GetPointCloudParent();
            pcm.AddChild(this.databasePointCloudMonitor!.pc);
            pcm.Refresh(this.databasePointCloudMonitor.pc);

            // Add Trajectory to Project Tree
            ClearChildren();
            AddChild(this.liveTrackMonitor!);
            Refresh(this.liveTrackMonitor!);
            this.AddKeyframeCameraToProjectTree();

            ECamera camera = GlobalSingleton.glp?.Camera;
            if (camera != null)
                camera.screenHeight_m = 5;
            this.liveTrackMonitor!.AssetsInProjectTree();
            this.EngageCameraFollow();
        }

        /// <summary>
        /// The camera is added hidden; ShowKeyframeCamera makes it visible.
        /// </summary>
        private void AddKeyframeCameraToProjectTree()
        {
            this.AddChild(this.keyframeCamera!);
            this.Refresh(this.keyframeCamera);
            this.keyframeCamera?.ChangeVisibility(false);
        }
        #endregion

        #region Project Settings
        /// <summary>
        /// Uses reflection over public fields: string, int and double fields become editable rows,
        /// and fields of class type other than "Input" recurse under their own category. Null input
        /// returns, and fields of other types are skipped.
        /// </summary>
        private void publishAll(object obj, dynamicGridContent dgc)
        {
            if (obj == null)
                return;

            foreach (FieldInfo field in obj.GetType().GetFields())
            {
                if (field.FieldType == typeof(string))
                    dgc.addString(field.Name, obj, field.Name, "Autogenerated: Don't edit unless you know what is it");
                else if (field.FieldType == typeof(int))
                    dgc.addInt(field.Name, obj, field.Name, "", 1, "Autogenerated: Don't edit unless you know what is it");
                else if (field.FieldType == typeof(double))
                    dgc.addDouble(field.Name, obj, field.Name, "", 1, "Autogenerated: Don't edit unless you know what is it");
                else if (field.FieldType.IsClass && field.Name != "Input")
                {
                    dgc.addCategory(field.Name);
                    publishAll(field.GetValue(obj), dgc);
                }
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // Binds by name to the refreshPeriod field, in seconds.
            dgc.addDouble("Refresh period", "refreshPeriod", "sec", 1, "Period to request new map from SLAM");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Besides the base data, only runNumber is saved, so run numbering continues after a
            // reload.
            ser.SerializeInt(ref this.runNumber, "Run_Number");
        }
        #endregion

        public override void GetActions(ActionItems.ActionCollection actionCollection)
        {
            base.GetActions(actionCollection);
            // Enabled only when the keyframe camera is missing or disposed.
            actionCollection.Add(
                new ActionItems.ActionItem("Create LastKeyFrame", DataModel.programFeatures.General,
                CreateLastKeyframeCamera)
            .SetEnabled(this.keyframeCamera == null || this.keyframeCamera.IsDisposed));
        }

        public override void Dispose()
        {
            // The flag makes repeat calls do nothing.
            if (this.isDisposed)
                return;

            base.Dispose();
            // Stops the run, possibly deferring Stop to the loop-closure task, then removes event
            // subscriptions and disposes the client before stopping the handlers.
            this.StopVSLAM();
            this.UnsubscribeSLAMClientEvents();
            this.client?.Dispose();
            this.DisposeHandlers();
            this.isDisposed = true;
        }

        private void DisposeHandlers()
        {
            // Stops the renderer, the map handler and the loop handler.
            this.liveMapRenderer?.Stop();
            this.mapUpdateHandler?.Stop();
            this.loopMapHandler?.Stop();
        }

        public static void s_onSetVlamGeo()
        {
            GeoSetter.SetGeo();
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            // The live map is drawn after the base node.
            this.liveMapRenderer.DrawGL(Glp);
        }
        /// <summary>
        /// Re-invokes itself on the main form thread if needed. It then makes the data model follow
        /// the current live track, which is null before the first MonitorSLAMStereo.
        /// </summary>
        public void EngageCameraFollow()
        {
            if (GlobalSingleton.MF.InvokeRequired)
            {
                GlobalSingleton.MF_Invoke(() => this.EngageCameraFollow());
                return;
            }
            GlobalSingleton.DataModel.setFollowObject(this.liveTrackMonitor);
        }
    }
}
