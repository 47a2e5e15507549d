using System;
using System.Threading;
using Alvetro.Utils;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.Controllers;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.ROV_State_Estimators;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Magnetometer_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Rate_Handling;
using SelroNor;

namespace NaviModel.ROV_Protocols
{
    /// <summary>
    /// Base of every vehicle (BlueROV, Flappy, VideoRay Defender, Simulator): owns the status, the
    /// control state, the frame and the controllers, and runs the vehicle loop that turns the sensor
    /// readings into the state and calls MotorLoop, LightLoop and CommunicationLoop once every
    /// SampleTime; the state is published as live data on the timer.
    /// </summary>
    internal abstract class ROV : ENMSelectable
    {
        /// <summary>Extra logging of the vehicle links and controllers.</summary>
        public static bool DebugMode;
        /// <summary>Set by the simulator, so position and attitude come from the simulated pose.</summary>
        public static bool IsSimulator;
        /// <summary>The gamepad mapping of the vehicle that is running (one vehicle at a time).</summary>
        public static JoystickHandler JoystickHandler;

        protected const string ROVName = "ROV";
        protected internal const string CameraName = "ROV Camera";
        /// <summary>Period of the vehicle loop, in seconds.</summary>
        protected internal const double SampleTime = 0.05;
        private const string MobulaRunningMutexName = "MobulaRunning";

        protected internal readonly ROVStatus status = new ROVStatus();
        protected internal readonly ROVControlState controlState = new ROVControlState();
        protected internal BaseROVFrame rovFrame;
        protected internal DefaultControllerManager controllerManager;
        protected ControlParameterHandler controlParameterHandler;
        protected ROVFrameInspectionManager rovFrameInspectionManager;
        protected IThrusterAllocator allocator;
        protected ControlAllocationManager allocatorManager;
        protected CalibrationManager calibrationManager;
        protected TurnCounterComputator turnCounterComputator;
        protected AHRSKalman AHRSKalman;
        protected GamepadState gamepadState;
        /// <summary>DVL/INS lines NaviScan sends (UDP 2340) and the FLS wedge, as instrument data.</summary>
        protected NSTransportDataHandler naviScanDataHandler;
        protected FLSWedgeHandler flsWedgeHandler;
        private NaviScanTransport naviScanTransport;

        private Thread rovLoopThread;
        private volatile bool rovLoopRunning;
        private Mutex mobulaRunningMutex;

        protected ROV()
        {
            InitializeROVFrame(false);
            controllerManager = new DefaultControllerManager(status, controlState);
            controlParameterHandler = new ControlParameterHandler(rovFrame, controllerManager);
            rovFrameInspectionManager = new ROVFrameInspectionManager(rovFrame);
            var thrusterAllocator = new ROVThrusterAllocator(rovFrame.ActuatorFrame);
            allocator = thrusterAllocator;
            allocatorManager = new ControlAllocationManager(rovFrame, thrusterAllocator);
            turnCounterComputator = new TurnCounterComputator(status);
            InitializeJoystickHandler();
            // The stick at rest until the gamepad reports: the controllers read a state every pass.
            gamepadState = new GamepadState(new System.Collections.Generic.Dictionary<JoystickAxis, double>(JoystickHandler.JoystickValues), JoystickHandler.JoystickGain, 1000);
        }

        #region Vehicle specific parts

        /// <summary>Creates rovFrame; called from the constructor.</summary>
        protected abstract void InitializeROVFrame(bool serialize);
        /// <summary>Sets the static JoystickHandler to this vehicle's mapping.</summary>
        protected abstract void InitializeJoystickHandler();
        protected abstract string GetModelPath();
        /// <summary>Writes thrust (armed) or neutral output (disarmed).</summary>
        protected abstract void MotorLoop(bool armed);
        protected abstract void LightLoop(bool enabled);
        protected abstract void CommunicationLoop(bool armed, bool enabled);
        /// <summary>Releases the vehicle's links when it is removed.</summary>
        protected abstract void CleanUp();

        public virtual bool ShouldDisplayChannelMapper()
        {
            return false;
        }

        #endregion

        #region Setup

        /// <summary>Opens the vehicle's windows; vehicles add their cameras and views after this.</summary>
        internal virtual void InitializeSetup()
        {
            ROVLogHelper.LinkDataProvider(this);
            ROVLogHelper.CreateMobulaLoggers();
        }

        /// <summary>
        /// Publishes the state as live data, hooks the gamepad and starts the vehicle loop.
        /// </summary>
        public virtual bool InitializeComponents(bool isLoading)
        {
            if (rovFrame == null)
                return false;
            AHRSKalman = new AHRSKalman(status, rovFrame.Payload.SensorPayload);
            if (naviScanTransport == null)
            {
                naviScanDataHandler = new NSTransportDataHandler(status, controlState.InstrumentState);
                naviScanTransport = new NaviScanTransport(naviScanDataHandler);
                flsWedgeHandler = new FLSWedgeHandler(status);
            }
            JoystickHandler?.Connect();
            SubscribeJoystickEvents();
            StartROVLoop();
            return true;
        }

        protected virtual void SubscribeJoystickEvents()
        {
            if (JoystickHandler != null)
                JoystickHandler.OnGamepadStateChanged += JoystickHandler_OnGamepadStateChanged;
        }

        protected virtual void UnsubscribeJoystickEvents()
        {
            if (JoystickHandler != null)
                JoystickHandler.OnGamepadStateChanged -= JoystickHandler_OnGamepadStateChanged;
        }

        private void JoystickHandler_OnGamepadStateChanged(GamepadState state)
        {
            gamepadState = state;
        }

        protected JoystickHandler GetJoystickHandler()
        {
            return JoystickHandler;
        }

        #endregion

        #region Vehicle loop

        private void StartROVLoop()
        {
            if (rovLoopThread != null)
                return;
            rovLoopRunning = true;
            rovLoopThread = new Thread(ROVLoop) { IsBackground = true, Name = GetType().Name + " loop" };
            rovLoopThread.Start();
        }

        private void ROVLoop()
        {
            int periodMs = (int)(SampleTime * 1000);
            while (rovLoopRunning)
            {
                var started = DateTime.UtcNow;
                try
                {
                    bool armed = controlState.MotorState.Armed;
                    bool enabled = controlState.LightState.Enabled;
                    HandleSensors();
                    turnCounterComputator.Update();
                    MotorLoop(armed);
                    LightLoop(enabled);
                    CommunicationLoop(armed, enabled);
                }
                catch (Exception e)
                {
                    if (DebugMode) GlobalSingleton.LogError("[ROV] " + e);
                }
                int rest = periodMs - (int)(DateTime.UtcNow - started).TotalMilliseconds;
                if (rest > 0) Thread.Sleep(rest);
            }
        }

        /// <summary>
        /// Turns the latest sensor and instrument readings into the vehicle's state: attitude and
        /// compass first, then rates, depth/altitude, distances, position and dead reckoning.
        /// </summary>
        private void HandleSensors()
        {
            var instruments = controlState.InstrumentState;
            AttitudeHandler.Handle(status, instruments, rovFrame.Payload.SensorPayload);
            MagnetometerHandler.Handle(status, instruments, rovFrame.Payload.SensorPayload);
            RateHandler.Handle(status, instruments);
            HeaveHandler.Handle(status, instruments);
            DistanceHandler.Handle(status, instruments);
            PositionHandler.Handle(status, instruments);
            DeadReckoningHandler.Handle(status, instruments);
        }

        /// <summary>Publishes the vehicle's state as live data on every timer tick.</summary>
        public override bool OnTimer(int ticks)
        {
            status.AddLiveData(this);
            controlState.AddLiveData(this, naviScanDataHandler, flsWedgeHandler);
            AttitudeHandler.AddLiveData(this);
            MagnetometerHandler.AddLiveData(this);
            RateHandler.AddLiveData(this);
            HeaveHandler.AddLiveData(this);
            DistanceHandler.AddLiveData(this);
            PositionHandler.AddLiveData(this);
            return base.OnTimer(ticks);
        }

        /// <summary>Stops the vehicle loop and waits for the running pass to end.</summary>
        protected void StopROVLoop()
        {
            rovLoopRunning = false;
            var t = rovLoopThread;
            rovLoopThread = null;
            if (t != null && t != Thread.CurrentThread)
                t.Join(1000);
        }

        #endregion

        #region Actions

        public virtual void ArmDisarmMotors(bool arm)
        {
            controlState.MotorState.Armed = arm;
        }

        protected virtual void EnableDisableLights(bool enable)
        {
            controlState.LightState.Enabled = enable;
        }

        /// <summary>Takes the present pressure as the surface, so the depth reads 0 here.</summary>
        protected void OnInitializeDepth()
        {
            if (!double.IsNaN(status.Pressure_MilliBar2))
                ROVStatus._PressureDepthBias = status.Pressure_MilliBar2;
        }

        /// <summary>Sets the vehicle's global position from the user's entry.</summary>
        protected void OnInitializePositionClick()
        {
            if (controllerManager.IsComplexControllerActive && !controllerManager.IsStationKeepingOn())
            {
                EMessageBox.ShowError("Cannot initialize position while in automatic navigation mode.", "Unable to initialize position");
                return;
            }
            var form = new NaviModel.ROV_Controllers.Forms.InitializeROVPositionForm(status.GlobalDeadReckoningNorthing, status.GlobalDeadReckoningEasting);
            double[] v = form.ShowDialog();
            if (v == null)
                return;
            status.GlobalDeadReckoningNorthing = v[0];
            status.GlobalDeadReckoningEasting = v[1];
        }

        /// <summary>Restarts the local dead reckoning at the vehicle's present place and heading.</summary>
        protected void ResetLocalPosition()
        {
            status.LocalDeadReckoningNorthing = 0;
            status.LocalDeadReckoningEasting = 0;
            status.LocalDeadReckoningForePosition = 0;
            status.LocalDeadReckoningStarboardPosition = 0;
            status.LocalDeadReckoningInitialHeading = status.AHRSHeading;
        }

        /// <summary>Saves one frame of the vehicle's camera into the project's Snapshots folder.</summary>
        protected void TakeSnapshot()
        {
            var manager = GlobalSingleton.DataModel.GetManager<NaviModel.VideoDisplay.CamerasManager>(false);
            var camera = manager?.GetCameras().Find(c => c != null && c.EModel.Name == CameraName);
            if (camera == null) return;
            var folder = System.IO.Path.Combine(GlobalSingleton.DataModel.getProjectFolder(), "Snapshots");
            System.IO.Directory.CreateDirectory(folder);
            camera.GrabFrame(folder);
        }

        /// <summary>Holds (or frees) the named mutex that tells other programs a vehicle is connected.</summary>
        protected void SetMobulaRunningMutex(bool running)
        {
            if (running)
            {
                if (mobulaRunningMutex == null)
                    mobulaRunningMutex = new Mutex(false, MobulaRunningMutexName);
            }
            else if (mobulaRunningMutex != null)
            {
                mobulaRunningMutex.Dispose();
                mobulaRunningMutex = null;
            }
        }

        /// <summary>Tells the user the licence does not cover this vehicle type.</summary>
        public static void ShowNonLegalROVTypeLicense(string rovName, bool blocking)
        {
            EMessageBox.Show($"Your licence does not include the {rovName} vehicle type.", "Licence", MessageIcon.Warning, blocking);
        }

        #endregion

        public override void OnRemoved(RemoveEvents mode)
        {
            StopROVLoop();
            UnsubscribeJoystickEvents();
            CleanUp();
            naviScanTransport?.CleanUp();
            flsWedgeHandler?.Dispose();
            SetMobulaRunningMutex(false);
            controllerManager.Dispose();
            base.OnRemoved(mode);
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            controlState.Serialize(ser);
            // The frame is read into the existing one: the controllers and allocators hold it.
            ser.SerializeSerializable(rovFrame, "ROVFrame");
        }
    }
}
