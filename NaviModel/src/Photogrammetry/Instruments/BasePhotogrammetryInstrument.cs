/*
 * Abstract base for a photogrammetry camera that tracks its link state on two background loops.
 * The heartbeat loop waits up to 5 s for heartbeatAutoResetEvent: a signal while Disconnected
 * calls Connect and moves to TestingConnection, and a timeout in any other state calls Disconnect
 * and moves to Disconnected. The connection loop first blocks until SetCurrentSettings runs. It
 * then wakes on each state signal and, for an active instrument that is neither Connected nor
 * Disconnected, runs the subclass UplinkTest to reach Connected or BandwidthLimitations.
 * Subclasses supply the heartbeat signal, the settings and the device calls, and Dispose stops
 * both loops and the fake heartbeat.
 */
using EGstreamer.Pipelines;
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.Photogrammetry.GstreamerPipelines;
using NaviModel.Photogrammetry.Interface;
using NaviModel.Photogrammetry.NavDataProvider;
using System;
using System.Threading;
using System.Threading.Tasks;
using LanroTor;
using JalriNor.Api;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Photogrammetry.Instruments
{
    abstract class BasePhotogrammetryInstrument : ENMSelectable, IDisposable
    {
        public delegate void ConnectionChangeEventHandler(ConnectionState connectionState);
        /// <summary>
        /// Raised on whichever thread calls SetConnectionState, usually one of the background
        /// loops, and only when the state actually changes.
        /// </summary>
        public event ConnectionChangeEventHandler OnConnectionChanged;

        private string cameraDefaultName = "Bradanex Discovery Camera";

        public string SerialNumber;
        /// <summary>
        /// Persisted by Serialize; gates the uplink test and drives the tree node's Active or
        /// Inactive status.
        /// </summary>
        protected bool isActive;

        protected RecordPipeline videoRecorder;

        protected ViewDefinition cameraControlViewDefinition;
        protected ViewDefinition sensorSettingsViewDefinition;

        protected SettingsRequest? CurrentSettings;

        public ConnectionState ConnectionState { get; private set; }

        protected IKeyframeCopyHandler keyframeCopyHandler;

        protected string pipeline;
        /// <summary>
        /// Written by the heartbeat loop after every wait: true after a signal, false after a 5 s
        /// timeout, apart from ConnectionState.
        /// </summary>
        protected bool isConnected;
        public ISystemStatusMonitor SystemStatusMonitor { get; protected set; }

        private Task connectionTask;
        CancellationTokenSource connectionCancelSource = new CancellationTokenSource();
        /// <summary>
        /// Stays set once SetCurrentSettings or Dispose has run, so the connection loop passes its
        /// first wait only when settings exist or teardown has begun.
        /// </summary>
        ManualResetEvent currentSettingsManualResetEvent = new ManualResetEvent(initialState: false);
        /// <summary>
        /// Auto-reset, so several Set calls made before the connection loop waits collapse into a
        /// single wakeup.
        /// </summary>
        AutoResetEvent connectionStateChangedAutoResetEvent = new AutoResetEvent(initialState: false);
        private Task heartbeatTask;
        CancellationTokenSource heartbeatCancelSource = new CancellationTokenSource();
        protected AutoResetEvent heartbeatAutoResetEvent = new AutoResetEvent(initialState: false);
        /// <summary>
        /// Read by subclass UplinkTest overrides and by FakeHeartBeatTask; both start true so a
        /// simulated camera connects without a device.
        /// </summary>
        protected bool fakePassUplink = true;
        protected bool fakeHeartBeatOn = true;
        private Task fakeHeartbeatTask;
        CancellationTokenSource fakeHeartbeatCancelSource = new CancellationTokenSource();

        /// <summary>
        /// Chains to the parameterless constructor first, so the background loops are already
        /// running before SerialNumber is assigned and the name is set.
        /// </summary>
        public BasePhotogrammetryInstrument(string serialNumber) : this()
        {
            SerialNumber = serialNumber;
            SetName();
        }

        public BasePhotogrammetryInstrument()
        {
            // No handler can be attached yet, so this records the state and sets
            // connectionStateChangedAutoResetEvent; that pending signal lets the connection loop
            // make one pass as soon as settings arrive.
            SetConnectionState(ConnectionState.Disconnected);
            InitializeViews();
            StartConnectionTask();
            StartHeartbeatTask();
            // Can be null if no VSLAMManager exists yet; Notify fills it in when a project loads.
            keyframeCopyHandler = GlobalSingleton.DataModel.getSelectable<VSLAMManager>();
        }

        ~BasePhotogrammetryInstrument()
        {
            // Runs the same teardown as OnRemoved, so the background loops stop even if nothing
            // else called Dispose.
            Dispose();
        }

        public abstract string Start();
        public abstract void Stop();
        public abstract void Pause();
        public abstract void Resume();

        protected abstract void Connect();
        protected abstract void Disconnect();
        protected abstract RecordPipeline CreateNewVideoRecorder();
        protected abstract bool UplinkTest(CancellationToken cancelToken);

        public virtual void ToggleLeftRightImages(bool on) { }

        public bool IsLightOn()
        {
            // True only when LED settings are present and the strobe mode is CONTINUOUS or
            // ENABLED; the default ON_DEMAND mode counts as off.
            return CurrentSettings.Value.led_settings.HasValue
                && (CurrentSettings.Value.led_settings.Value.mode == StrobeOutput.CONTINUOUS
                || CurrentSettings.Value.led_settings.Value.mode == StrobeOutput.ENABLED);
        }

        public bool IsConnected()
        {
            return isConnected;
        }

        public void ToggleCameraControl()
        {
            if (cameraControlViewDefinition.isOpen())
            {
                cameraControlViewDefinition.Close();
            }
            else
            {
                cameraControlViewDefinition.Open();
            }
        }

        public bool IsCameraControlOpen()
        {
            return cameraControlViewDefinition?.isOpen() ?? false;
        }

        public void ToggleSensorSettings()
        {
            if (sensorSettingsViewDefinition.isOpen())
            {
                sensorSettingsViewDefinition.Close();
            }
            else
            {
                sensorSettingsViewDefinition.Open();
            }
        }

        public bool IsSensorSettingsOpen()
        {
            return sensorSettingsViewDefinition?.isOpen() ?? false;
        }

        public virtual void Record(bool record)
        {
            if (record)
            {
                StartRecording();
            }
            else
            {
                StopRecording();
            }
        }

        private void StartRecording()
        {
            // Stopping first keeps at most one recorder alive, so calling Record(true) twice
            // replaces the recorder after stopping the old one.
            StopRecording();

            // Each recording gets a fresh pipeline from the subclass, and its output path is set
            // right after.
            videoRecorder = CreateNewVideoRecorder();

            string videoPath = GetNewVideoFilePath();

            videoRecorder.SetAbsolutePath(videoPath);
        }

        private void StopRecording()
        {
            videoRecorder?.Stop();
            // Clearing the field makes a later StopRecording or Deactivate do nothing.
            videoRecorder = null;
        }

        protected string GetNewVideoFilePath()
        {
            // Uses the project folder unless getProjectFolder returns an empty string; a null
            // result becomes an empty folder rather than falling back to My Pictures.
            string folder = GlobalSingleton.DataModel.getProjectFolder() != "" ? GlobalSingleton.DataModel.getProjectFolder() ?? "" :
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            folder += "\\Videos\\";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            // Separators become forward slashes, double backslashes first so each pair turns into
            // one slash. Example: project folder D:\Work gives D:\Work\Videos\, then
            // D:/Work/Videos/, and the returned path is D:/Work/Videos// followed by the serial
            // number and the formatted current time.
            folder = folder.Replace("\\\\", "/");
            folder = folder.Replace("\\", "/");

            // No extension is added here.
            string fileName = SerialNumber + DateTime.Now.ToStringQQ();

            string path = folder + "/" + fileName;

            return path;
        }

        public virtual void Activate()
        {
            isActive = true;
            // Wakes the connection loop so an instrument that was skipped while inactive runs its
            // uplink test now.
            connectionStateChangedAutoResetEvent.Set();
            SetName();
        }

        public virtual void Deactivate()
        {
            isActive = false;
            // Goes through the virtual Record, so a subclass override decides whether deactivating
            // ends a recording.
            Record(record: false);
            SetName();
        }

        private void SetConnectionState(ConnectionState connectionState)
        {
            // An unchanged state raises no OnConnectionChanged, but the event below is still set.
            if (ConnectionState != connectionState)
            {
                ConnectionState = connectionState;
                OnConnectionChanged?.Invoke(ConnectionState);
            }
            // Signalling on every call is what repeats a failed uplink test: setting
            // BandwidthLimitations wakes the loop again, and it tests again at once until it
            // passes or the link drops.
            connectionStateChangedAutoResetEvent.Set();
        }

        private void StartHeartbeatTask()
        {
            // Starts a loop only if none is running; the constructor calls it once.
            if (heartbeatTask == null || heartbeatTask.Status != TaskStatus.Running)
            {
                heartbeatTask = Task.Run(() => { HeartbeatTask(heartbeatCancelSource.Token); });
            }
        }

        private void HeartbeatTask(CancellationToken cancelToken)
        {
            while (!cancelToken.IsCancellationRequested)
            {
                // Subclasses or the fake heartbeat set this event, and 5000 ms without a signal
                // counts as a lost link. With the fake heartbeat firing every 2000 ms the wait
                // normally returns true.
                bool heartbeatRecieved = heartbeatAutoResetEvent.WaitOne(5000);

                // Dispose sets the event after cancelling, so this check keeps that wakeup from
                // being treated as a heartbeat.
                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                // Read once so both branches act on the same value even if the connection loop
                // changes the state meanwhile.
                ConnectionState currentConnectionState = ConnectionState;

                if (heartbeatRecieved)
                {
                    isConnected = true;
                    // Only Disconnected reacts to a heartbeat; every other state is left as it is.
                    if (currentConnectionState == ConnectionState.Disconnected)
                    {
                        Connect();
                        SetConnectionState(ConnectionState.TestingConnection);
                    }
                }
                else
                {
                    isConnected = false;
                    if (currentConnectionState != ConnectionState.Disconnected)
                    {
                        // BeginUplinkTest watches for the Disconnected state set next and abandons
                        // a running test when it appears.
                        Disconnect();
                        SetConnectionState(ConnectionState.Disconnected);
                    }
                }
            }
        }

        private void StartConnectionTask()
        {
            if (connectionTask == null || connectionTask.Status != TaskStatus.Running)
            {
                connectionTask = Task.Run(() => { ConnectionTask(connectionCancelSource.Token); });
            }
        }

        private void ConnectionTask(CancellationToken cancelToken)
        {
            // Blocks until SetCurrentSettings or Dispose sets the manual reset event; subclass
            // uplink tests read CurrentSettings, so none runs before settings exist.
            currentSettingsManualResetEvent.WaitOne();

            while (!cancelToken.IsCancellationRequested)
            {
                // Woken by every SetConnectionState call, even when the state is unchanged, by
                // Activate and by Dispose.
                connectionStateChangedAutoResetEvent.WaitOne();

                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                // Connected and Disconnected need no test; any other state triggers one.
                if (ConnectionState != ConnectionState.Connected && ConnectionState != ConnectionState.Disconnected)
                {
                    // An inactive instrument skips the uplink test. Activate signals the loop so it
                    // re-evaluates later.
                    if (!isActive)
                    {
                        continue;
                    }

                    // Runs on this loop's thread and blocks it until the test ends, the state
                    // becomes Disconnected or the loop is cancelled.
                    if (BeginUplinkTest(cancelToken))
                    {
                        SetConnectionState(ConnectionState.Connected);
                    }
                    else if(ConnectionState != ConnectionState.Disconnected)
                    {
                        // Skipped when the heartbeat loop disconnected during the test, so
                        // Disconnected is not overwritten.
                        SetConnectionState(ConnectionState.BandwidthLimitations);
                    }

                    if (cancelToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }
        }

        bool BeginUplinkTest(CancellationToken cancelToken)
        {
            // A separate source lets the test be cancelled on disconnect without cancelling the
            // connection loop.
            CancellationTokenSource uplinkTestCancelToken = new CancellationTokenSource();

            Task<bool> task = new Task<bool>(() => UplinkTest(uplinkTestCancelToken.Token));
            task.Start();

            while (!cancelToken.IsCancellationRequested)
            {
                // The heartbeat loop moved to Disconnected: cancel the test and report failure.
                if (ConnectionState == ConnectionState.Disconnected)
                {
                    uplinkTestCancelToken.Cancel();
                    break;
                }

                // Polls every 100 ms; a finished test's bool becomes the result.
                if (task.IsCompleted || task.IsCanceled)
                {
                    return task.Result;
                }
                else if (task.Status == TaskStatus.Running)
                {
                    Thread.Sleep(100);
                }
            }
            // Reached after a disconnect or when the connection loop is cancelled.
            return false;
        }

        private void InitializeViews()
        {
            // Both views dock right and are created in the constructor before any subclass code
            // runs.
            cameraControlViewDefinition = new ViewDefinition(this, "Bradanex Discovery Camera Control", 0, DockState.DockRight);
            sensorSettingsViewDefinition = new ViewDefinition(this, "Bradanex Discovery Sensor Settings", 1, DockState.DockRight);
        }

        protected void SetCurrentSettings(SettingsRequest settingsRequest)
        {
            // Replaces the whole settings value; the simulated control windows pass this method as
            // their callback, so edits there change what UplinkTest reads.
            CurrentSettings = settingsRequest;
            currentSettingsManualResetEvent.Set();
        }

        protected void SetName()
        {
            // Example: serial X gives the default name followed by " - X"; a null or empty serial
            // leaves the plain default name.
            string name = cameraDefaultName;
            if (!String.IsNullOrEmpty(SerialNumber))
            {
                name += " - " + SerialNumber;
            }
            EModel.Name = name;
        }
        
        private void SelectCamera()
        {
            // Hands this instrument's serial number to the parent VSLAMManager.
            getParent<VSLAMManager>().SelectCamera(SerialNumber);
        }

        protected void StartFakeHeartBeat()
        {
            // Each call starts a new loop, and every such loop shares fakeHeartbeatCancelSource,
            // so Dispose stops them all.
            fakeHeartbeatTask = Task.Run(() => { FakeHeartBeatTask(fakeHeartbeatCancelSource.Token); });
        }

        private void FakeHeartBeatTask(CancellationToken cancelToken)
        {
            while (!cancelToken.IsCancellationRequested)
            {
                // While off, no signal is sent and the heartbeat loop disconnects after its 5 s
                // timeout.
                if (fakeHeartBeatOn)
                {
                    heartbeatAutoResetEvent.Set();
                }
                // 2 s is under the 5 s heartbeat timeout, so even one missed tick (a 4 s gap)
                // still counts as connected.
                Thread.Sleep(2000);
            }
        }

        protected SettingsRequest CreateDefaultSettings()
        {
            // LED on demand, 20 Hz frames, 2 ms exposure and 1 dB gain, auto exposure within 0.2
            // to 30 ms, auto gain within 1 to 10 dB, and a 4 Hz publishing rate; that nonzero rate
            // is what lets the simulated uplink tests pass.
            return new SettingsRequest()
            {
                led_settings = new LedSettings()
                {
                    mode = StrobeOutput.ON_DEMAND,
                },
                camera_settings = new CameraSettings()
                {
                    frame_rate_hz = 20,
                    exposure_time_ms = 2f,
                    gain_db = 1,
                    undistort = true,
                    auto_gain = new AutoGainSettings()
                    {
                        on = true,
                        max_gain_db = 10,
                        min_gain_db = 1
                    },
                    auto_exposure = new AutoExposureSettings()
                    {
                        on = true,
                        max_exposure_ms = 30,
                        min_exposure_ms = 0.2f
                    }
                },
                streaming_settings = new StreamingSettings()
                {
                    data_publishing_rate_hz = 4f
                },
                device_logging_settings = new DeviceLoggingSettings()
                {
                    data_saving_rate_hz = 0,
                    save_raw_img = false,
                    save_processed_img = false,
                    project_directory = ""
                }
            };
        }

        protected void CreateAndSetDefaultSettingsRequest()
        {
            SettingsRequest settingsRequest = CreateDefaultSettings();
            SetCurrentSettings(settingsRequest);
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            // Only fills a missing handler; an existing one is kept across project loads.
            if (nEvent == NotificationType.OnNewProjectLoaded && keyframeCopyHandler == null)
            {
                keyframeCopyHandler = GlobalSingleton.DataModel.getSelectable<VSLAMManager>();
            }
        }

        public override void OnRemoved(SelroNor.ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // Removing the instrument from the model stops its loops.
            Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Cancelling before setting the events matters: each loop checks its token right after
            // waking, so the wakeup turns into an exit rather than another pass.
            connectionCancelSource?.Cancel();
            heartbeatCancelSource?.Cancel();
            fakeHeartbeatCancelSource?.Cancel();
            // Releases the connection loop's first wait even if settings were never set.
            currentSettingsManualResetEvent?.Set();
            connectionStateChangedAutoResetEvent?.Set();
            heartbeatAutoResetEvent?.Set();
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            string state = "Inactive";
            StatusBulbs.Type type = StatusBulbs.Type.Disabled;
            // Tree status is Active with an Ok bulb or Inactive with a Disabled bulb.
            if (isActive)
            {
                state = "Active";
                type = StatusBulbs.Type.Ok;
            }
            tni.sequenceMessage = state;
            tni.status_bulps.Add(type, state);
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            // The action is enabled only while the parent VSLAMManager's play state is Stopped.
            ac.Add(new ActionItem("Select camera", DataModel.programFeatures.General, SelectCamera).SetEnabled(getParent<VSLAMManager>().CurrentPlayState == VSLAMManager.PlayState.Stopped));
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Only isActive is stored here; subclasses add their own fields.
            ser.SerializeBool(ref isActive, "IsActive");
        }
    }
}
