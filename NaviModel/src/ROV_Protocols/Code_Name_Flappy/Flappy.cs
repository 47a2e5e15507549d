/*
 * Defines the Flappy vehicle, a ROV subclass that talks to its vehicle over MavLink and drives
 * thrusters, flaps allocation, camera tilt, manipulator, lights and separate BowTech lights. The
 * base class's loops run MotorLoop, LightLoop and CommunicationLoop: the first two write PWM
 * values into one shared PWMChannelHandler, and CommunicationLoop sends its RC override through
 * the sender. Setup runs from s_onFlappy through InitializeSetup and InitializeComponents, which
 * rebuilds the MavLink transport. When the transport reports a connection, the sender, receiver
 * and sensor payload are created in that order. CleanUp zeroes outputs, disarms, writes servo
 * parameters and disposes the link.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.ESerializer;
using CaltaTec;
using static NaviModel.ENMSelectable;
using Alvetro.Utils;
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Common.MGeometry;
using Alvetro.Teledyne_Bowtech_LED_K_3200.Protocol;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL.MAVLink_Components;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.Lights;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.Controllers;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Controllers.Settings;
using NaviModel.ROV_Controllers.Settings.BlueROV_Settings;
using NaviModel.ROV_Controllers.Settings.Flappy_Settings;
using static MAVLink;

namespace NaviModel.ROV_Protocols.Code_Name_Flappy
{
    /// <summary>
    /// ROV subclass for the Flappy frame; the base class calls its loop, setup and joystick
    /// overrides.
    /// </summary>
    internal class Flappy : ROV
    {
        /// <summary>
        /// One static handler shared by every instance; both CalibrationManager and the sensor
        /// payload's calibration receive it.
        /// </summary>
        public static readonly APCalibrationParameterHandler CalibrationParameterHandler = new APCalibrationParameterHandler();

        /// <summary>
        /// BowTech lights only; the joystick light handlers and EnableDisableLights act on this
        /// list, and SerializeLight saves and restores it.
        /// </summary>
        public List<ILight> lights;

        private const string ROVName = "Flappy";

        /// <summary>
        /// Holds the PWM value for every RC channel; the loops and instrument handlers write into
        /// it, and each sent RC override is read from it.
        /// </summary>
        private readonly PWMChannelHandler channelHandler;
        private readonly FlappyLightControlView lightControlView;

        /// <summary>
        /// Stays null if its construction throws, which is why later uses go through a null check.
        /// </summary>
        private CurrentLimiter currentLimiter;
        /// <summary>
        /// Transport, receiver and sender are rebuilt by InitializeMavLink and set to null by
        /// DisposeMavLink; sender calls use ?. so they do nothing while no link exists.
        /// </summary>
        private MavLinkTransport transport;
        private MavLinkReceiver receiver;
        private MavLinkSender sender;
        private ROvClock rovClock = new ROvClock(40);

        public Flappy()
        {
            // Lights and motors are marked enabled and armed in the control state at construction,
            // so the base loops run light and motor output from the start.
            controlState.LightState.Enabled = true;
            // The list must exist before the light view is built, because the view is handed this
            // list.
            lights = new List<ILight>();
            lightControlView = new FlappyLightControlView(lights);
            lightControlView.OnBowTechLightAdded += LightControlView_OnBowTechLightAdded;
            EModel.Name = "Seacow";
            InitializeCurrentLimiter();

            // The channel handler must exist before ZeroOutRCOverride writes into it; at this
            // point sender is still null, so nothing is transmitted.
            channelHandler = new PWMChannelHandler();
            ZeroOutRCOverride();

            rovClock.Tic();
            controlState.MotorState.Armed = true;

            // InitializeAllocator reads rovFrame.ActuatorFrame and H_com_co here in the
            // constructor, so the frame has to exist at this point.
            InitializeAllocator();
        }

        private void LightControlView_OnBowTechLightAdded(BowTechLight light)
        {
            // Linear duplicate check using BowTechLight.Equals; a light already in the list is
            // ignored.
            foreach (BowTechLight l in lights)
            {
                if (light.Equals(l))
                    return;
            }

            lights.Add(light);
        }

        /// <summary>
        /// Static MavLink targeting bytes shared by all instances; Serialize reads and writes them
        /// with a default of 1.
        /// </summary>
        public static byte GlobalTargetComponent = 1;
        public static byte GlobalControlTarget = 1;
        public static byte GlobalTargetSystem = 1;

        /// <summary>
        /// The integer values are the setting ids passed to ViewDefinition and cast back in
        /// GetSettings; only seven of them have a case there, and every other id yields null.
        /// </summary>
        private enum FlappySetting
        {
            AssistedSteering = 1,
            LightControl = 2,
            FrameSelection = 3,
            LoadNormalSetup = 4,
            LoadHeavySetup = 5,
            ManualControl = 6,
            Utility = 7,
            ThrusterRotation = 8,
            AutomatedControl = 9,
            ManualOrbit = 10,
            Tools = 11,
            StepID = 12,
            Camera3DOF = 13,
            ScanWall = 14,
            AlarmParameters = 15,
            GoToWaypoint = 16,
            FollowRoute = 17,
            Orbit = 18,
            ScanWallTD = 19,
            VertScanWall = 20,
            VertScanWalexp = 21,
            OrbitalScan = 22,
            ChannelMapper = 23,
            ScanWallTDexp = 24,
            IMUCalibration = 25,
            KalmanTuning = 26,
            GoToWaypoint3d = 27,
            FlapsTuning = 28
        }

        /// <summary>
        /// ArduSub parameter that InitializeSender and CleanUp both set to 0.
        /// </summary>
        public const string BlueROVParameterMountStabTilt = "MNT_STAB_TILT";

        public static void OnOpenChannelMapper()
        {
            // This looks up the registered BlueROV selectable and opens that object's channel
            // mapper; nothing happens when none is registered.
            BlueROV sea = GlobalSingleton.DataModel.getSelectable<BlueROV>();
            if (sea == null)
                return;

            sea.OpenChannelMapper();
        }

        public void OpenChannelMapper()
        {
            // Modal dialog over the actuator frame and payload; the call blocks until the dialog
            // is closed.
            ChannelMapperSettings settings = new ChannelMapperSettings(rovFrame.ActuatorFrame, rovFrame.Payload);
            settings.ShowDialog();
        }

        public static void Start()
        {
            s_onFlappy(null);
        }

        /// <summary>
        /// Returns early if any ROV selectable already exists, so only one vehicle is created;
        /// otherwise it gets or creates the Flappy manager and runs tool windows, setup, then
        /// component initialisation in that order.
        /// </summary>
        public static void s_onFlappy(logWindowParams parameters)
        {
            if (GlobalSingleton.DataModel.getSelectable<ROV>() != null)
                return;

            Flappy sea = GlobalSingleton.DataModel.GetManager<Flappy>(true);
            sea.OpenToolWindows();
            sea.InitializeSetup();
            sea.InitializeComponents(false);
        }

        private void ConnectToProtocol(BowtechProtocol protocol)
        {
            // Connecting runs on the thread pool so that a slow serial connect does not block the
            // caller; ConnectToProtocolWork handles any failure.
            Task.Run(() => ConnectToProtocolWork(protocol));
        }

        private void ConnectToProtocolWork(BowtechProtocol protocol)
        {
            try
            {
                // Any exception from Connect is caught and only logged with the port, so the light
                // object stays in the list even when its protocol never connected.
                protocol.Connect();
            }
            catch (System.Exception)
            {
                ECrashLog.writeLogLine("[Flappy] Failed to connect to BowtechProtocol on port " + protocol.Port + ".");
            }
        }

        private void BowTechHandler_OnLightDiscovered(BowTechLightSetting settings)
        {
            // Same Equals-based duplicate rule as LightControlView_OnBowTechLightAdded, applied to
            // a light built from discovered settings.
            BowTechLight newLight = new BowTechLight(settings);
            foreach (BowTechLight light in lights)
            {
                if (newLight.Equals(light))
                    return;
            }

            lights.Add(newLight);
        }

        #region Init
        private void InitializeAllocator()
        {
            // Builds the flaps-aware allocator from the actuator frame, status and the H_com_co
            // value of the frame, then registers it so the allocatorManager uses it.
            allocator = new ROVThrusterFlapsAllocator(rovFrame.ActuatorFrame, status, rovFrame.H_com_co);
            allocatorManager.UpdateAllocator(allocator);
        }
        #endregion

        #region MavLink
        /// <summary>
        /// This method surveys any MavLink related parameters and initializes sender, receiver and the transport.<br></br>
        /// The method is robust against repeated calls, so it may be called repeatedly to check that the MavLink related and 
        /// parameters are correctly setup.
        /// </summary>
        private void InitializeMavLink()
        {
            // DisposeMavLink nulls the transport, so InitializeTransport always builds a new one
            // and subscribes OnConnected exactly once per transport.
            DisposeMavLink();
            GlobalSingleton.LogMessage("Initializing MavLink.");

            InitializeTransport();
        }

        private void InitializeTransport()
        {
            GlobalSingleton.LogMessage("Initializing transport");
            if (transport == null)
            {
                transport = new MavLinkTransport();
                transport.OnConnected += Transport_OnConnected;
            }

            // Initialize and BeginHeartbeating run on every call, including on a transport that
            // was just created.
            transport.Initialize();
            transport.BeginHeartbeating();
        }

        /// <summary>
        /// When Mobula connects to a ROV, the sender, receiver and 
        /// payload are initialized accordingly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Transport_OnConnected(object sender, System.EventArgs e)
        {
            // Order matters: the sender exists before parameters are requested, and the receiver
            // exists before BoardTypeCallback calls its payload identification methods.
            SetMobulaRunningMutex(true);
            InitializeSender();
            InitializeReceiver();
            InitializeBlueROVPayload();
        }

        private void InitializeSender()
        {
            GlobalSingleton.LogMessage("Initializing sender");
            if (sender == null)
            {
                // The sender is built on the current transport; after DisposeMavLink the field is
                // null, so each new connection gets a new sender.
                sender = new MavLinkSender(transport);
            }

            // Gives the parameter helper this sender, which InitializeBlueROVPayload then uses to
            // read BRD_PWM_COUNT.
            BlueROVParameters.LinkSender(sender);

            // Sends an override whose channel values are left at their defaults, addressed to
            // system 1, component 0, before the disarm command.
            sender.SendRCOverride(new mavlink_rc_channels_override_t { target_system = 1, target_component = 0 });
            sender.ArmDisarm(MavLinkSender.MotorState.Disarm);

            // Data streams are requested before the parameter writes and the frame configuration
            // that follow.
            StartDataStream();
            InitializeGeneralArduSubParameters();
            sender.SetParam(BlueROVParameterMountStabTilt, 0f, MAV_PARAM_TYPE.MAV_PARAM_TYPE_UINT8);
            sender.InitializeFrameConfig();
            sender.ReadParam("SERVO13_FUNCTION");
        }

        private void InitializeReceiver()
        {
            GlobalSingleton.LogMessage("Initializing receiver");
            if (receiver == null)
            {
                receiver = new MavLinkReceiver(transport, status, rovFrame.Payload.SensorPayload);
            }
        }

        /// <summary>
        /// Sets General Parameters for ArduSub and BlueROV.
        /// </summary>
        private void InitializeGeneralArduSubParameters()
        {
            // Sets the joystick gain parameter to 1 as a 32-bit real, then switches the vehicle to
            // manual mode.
            sender.SetParam("JS_GAIN_DEFAULT", 1f, MAV_PARAM_TYPE.MAV_PARAM_TYPE_REAL32);
            sender.SetManualMode();
        }

        private void StartDataStream()
        {
            // Each call requests one MAVLink data stream, identified by the id in its inline
            // comment, with the second argument given per stream.
            sender.RequestDataStream(1 /*MAV_DATA_STREAM_RAW_SENSORS*/, 50);
            sender.RequestDataStream(2 /*MAV_DATA_STREAM_EXTENDED_STATUS*/, 2);
            sender.RequestDataStream(3 /*MAV_DATA_STREAM_RC_CHANNELS*/, 50);
            sender.RequestDataStream(6 /*MAV_DATA_STREAM_POSITION*/, 3);
            sender.RequestDataStream(8 /*MAV_DATA_STREAM_EXTRA1*/, 3);
            sender.RequestDataStream(10 /*MAV_DATA_STREAM_RAW_CONTROLLER*/, 50);
            sender.RequestDataStream(11 /*MAV_DATA_STREAM_RAW_SENSOR_FUSION*/, 10);
            sender.RequestDataStream(12 /*MAV_DATA_STREAM_EXTRA2*/, 3);
        }

        private void InitializeBlueROVPayload()
        {
            // The answer arrives asynchronously in BoardTypeCallback; if the value is never
            // received, no sensor payload or calibration is configured.
            BlueROVParameters.TryRetrieveThreaded("BRD_PWM_COUNT", 200, BoardTypeCallback);
        }

        private void BoardTypeCallback(bool received, float parameterValue)
        {
            if (received)
            {
                // A BRD_PWM_COUNT of 4 selects the Pixhawk IMU; any other received value, such as
                // 6 or 8, selects the Navigator IMU.
                if (parameterValue == 4f)
                    InitializePixhawkPayload();
                else
                    InitializeNavigatorPayload();

                // The attitude handler is disposed after either payload is chosen, and only when a
                // value was received.
                AttitudeHandler.Dispose();
            }
        }

        private void InitializePixhawkPayload()
        {
            // Existing sensors are cleared first, so a reconnect replaces the IMU rather than
            // adding a second one.
            rovFrame.Payload.SensorPayload.ClearSensors();
            IMU imu = new PixhawkIMU();
            rovFrame.Payload.SensorPayload.AddSensor(imu);

            // Identification must be set before InitializeCalibrator, which checks
            // IsSensorIdentificationSet.
            receiver.SetBlueROVPixhawkPayloadIdentification();
            InitializeCalibrator();
        }

        private void InitializeNavigatorPayload()
        {
            rovFrame.Payload.SensorPayload.ClearSensors();
            IMU imu = new NavigatorIMU();
            rovFrame.Payload.SensorPayload.AddSensor(imu);

            receiver.SetBlueROVNavigatorPayloadIdentification();
            InitializeCalibrator();
        }

        private void InitializeCalibrator()
        {
            // Calibration parameters are applied only when a receiver exists and has its sensor
            // identification set; otherwise the call does nothing.
            if (receiver != null)
            {
                if (receiver.IsSensorIdentificationSet == true)
                {
                    rovFrame.Payload.SensorPayload.SetCalibrationParameters(CalibrationParameterHandler);
                }
            }
        }

        private void DisposeMavLink()
        {
            // The receiver is disposed before the transport it reads from, and the OnConnected
            // handler is detached so a disposed transport cannot start another connection
            // sequence.
            receiver?.Dispose();

            if (transport != null)
            {
                transport.OnConnected -= Transport_OnConnected;
            }

            transport?.Dispose();
            transport = null;

            receiver = null;
            // The sender is not disposed, only dropped; with all three fields null, every later
            // sender?. call does nothing until a new connection occurs.
            sender = null;
        }
        #endregion

        #region Control Specific
        private void InitializeCurrentLimiter()
        {
            try
            {
                // Any exception during construction or subscription is swallowed, leaving
                // currentLimiter null or unsubscribed.
                currentLimiter = new CurrentLimiter();
                currentLimiter.OnValueUpdated += CurrentLimiter_OnValueUpdated;
            }
            catch (System.Exception)
            {
            }
        }

        private void CurrentLimiter_OnValueUpdated(CurrentLimiter.PowerUpdateType updateType, double update)
        {
            // The enum name is the key given to the allocator, so PowerUpdateType.CurrentRateLimit
            // arrives as "CurrentRateLimit".
            allocator.Update(updateType.ToString(), update);
        }

        private void FlappyJoystickHandler_OnPitchDown(object sender, System.EventArgs e)
        {
            // Lowers the pitch reference by one unit from its current value; a reference of 10
            // becomes 9.
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, controlState.ModeState.PitchReference - 1);
        }

        private void FlappyJoystickHandler_OnPitchUp(object sender, System.EventArgs e)
        {
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, controlState.ModeState.PitchReference + 1);
        }

        private void FlappyJoystickHandler_OnToggleStationKeeping(object sender, System.EventArgs e)
        {
            // Acts as a toggle on the StationKeepingOn flag: when on, the complex controller is
            // removed; when off, a StationKeepingController is added.
            if (controlState.ModeState.StationKeepingOn)
            {
                controllerManager.RemoveComplexController();
                return;
            }

            controllerManager.AddComplexController<StationKeepingController>();
        }

        private void FlappyJoystickHandler_OnToggleRollAssist(object sender, System.EventArgs e)
        {
            // Same toggle pattern for the roll basic controller, driven by RollAssistOn.
            if (controlState.ModeState.RollAssistOn)
            {
                controllerManager.RemoveBasicController(BasicControllerType.Roll);
                return;
            }

            controllerManager.AddBasicController(BasicControllerType.Roll);
        }

        private void FlappyJoystickHandler_OnTogglePitchAssist(object sender, System.EventArgs e)
        {
            // Same toggle pattern for the pitch basic controller, driven by PitchAssistOn.
            if (controlState.ModeState.PitchAssistOn)
            {
                controllerManager.RemoveBasicController(BasicControllerType.Pitch);
                return;
            }

            controllerManager.AddBasicController(BasicControllerType.Pitch);
        }

        private void FlappyJoystickHandler_OnLightOff(int lightNumber)
        {
            // The lightNumber argument is not used; every BowTech light in the list is switched,
            // and the same holds for the other three light handlers.
            lights.ForEach(x => x.TurnOff());
        }

        private void FlappyJoystickHandler_OnLightOn(int lightNumber)
        {
            lights.ForEach(x => x.TurnOn());
        }

        private void FlappyJoystickHandler_OnLightDown(int lightNumber)
        {
            lights.ForEach(x => x.DecrementLightLevel());
        }

        private void FlappyJoystickHandler_OnLightUp(int lightNumber)
        {
            lights.ForEach(x => x.IncrementLightLevel());
        }

        private void FlappyJoystickHandler_OnManipOpen(bool startManip)
        {
            // The bool is whether the button is pressed; SetManipPWM opens on press and stops on
            // release.
            SetManipPWM(startManip, true);
        }

        private void FlappyJoystickHandler_OnManipClose(bool startManip)
        {
            SetManipPWM(startManip, false);
        }

        private void FlappyJoystickHandler_OnCameraTiltUp(bool startTilt)
        {
            // Press starts a tilt step with smooth tilting; release clears smooth tilting in
            // TiltCamera.
            TiltCamera(startTilt, true);
        }

        private void FlappyJoystickHandler_OnCameraTiltDown(bool startTilt)
        {
            TiltCamera(startTilt, false);
        }

        private void ZeroOutRCOverride()
        {
            if (DebugMode)
                GlobalSingleton.LogMessage("[Debug_ZORC]\tZero'ing out PWM");

            // Zeroes the thrust channels, then every light, camera and manipulator instrument, and
            // sends one override holding all of them if a sender exists.
            SetThrustPWM(true);
            ZeroOutInstrumentPWM<BlueROVLightInstrument>();
            ZeroOutInstrumentPWM<BlueROVCameraInstrument>();
            ZeroOutInstrumentPWM<BlueROVManipulatorInstrument>();

            sender?.SendRCOverride(channelHandler.RcOverride);
        }

        /// <summary>
        /// Zeros out payload instrument PWM
        /// </summary>
        private void ZeroOutInstrumentPWM<T>() where T : BaseInstrument
        {
            // Each instrument of the given type is reset and its new value copied into the channel
            // handler; with no such instruments nothing changes.
            foreach (BaseInstrument instrument in rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<T>())
            {
                instrument.ZeroOut();
                channelHandler.SetChannelPWM(instrument);
            }
        }

        private void SetThrustPWM(bool zeroOutThrust)
        {
            if (zeroOutThrust == true)
            {
                // The second argument tells the channel handler to write zero thrust instead of
                // the allocator's current output.
                channelHandler.SetChannelPWM(rovFrame.ActuatorFrame, true);
            }
            else
            {
                channelHandler.SetChannelPWM(rovFrame.ActuatorFrame, false);
            }
        }

        public void TiltCamera(bool startTilt, bool tiltUp)
        {
            // Returns when the payload has no camera instrument.
            BlueROVCameraInstrument instrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<BlueROVCameraInstrument>();

            if (instrument == null)
                return;

            // One tilt step is applied and written at once; while UseSmoothTilt stays set,
            // HandleSmoothCameraTilt continues tilting on each communication tick.
            instrument.Tilt(tiltUp);
            channelHandler.SetChannelPWM(instrument);

            if (startTilt)
            {
                instrument.UseSmoothTilt = true;
            }
            else
            {
                instrument.UseSmoothTilt = false;
            }
        }

        public void SetManipPWM(bool startManip, bool openManip)
        {
            // Returns when the payload has no manipulator instrument.
            BlueROVManipulatorInstrument instrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<BlueROVManipulatorInstrument>();

            if (instrument == null)
                return;

            if (startManip)
            {
                if (openManip)
                    instrument.Open();
                else
                    instrument.Close();
            }
            else
            {
                instrument.Stop();
            }

            // The PWM is written whether the manipulator opens, closes or stops; it reaches the
            // vehicle on the next CommunicationLoop send.
            channelHandler.SetChannelPWM(instrument);
        }
        #endregion

        #region Connection to ROV
        /// <summary>
        /// Checks to see if a connection exists to the ROV.
        /// </summary>
        /// <returns></returns>
        public bool Exists()
        {
            // True when a Flappy.txt file exists two folders above the install folder or the
            // transport reports a connection; either case also sets the running mutex.
            if ((File.Exists(Path.GetFullPath(Path.Combine(EUtil.GetInstallFolder(), @"..\..\Flappy.txt")))) || (transport.Connected))
            {
                SetMobulaRunningMutex(true);
                return true;
            }
            return false;
        }
        #endregion

        #region Physics
        private void HandleSmoothCameraTilt()
        {
            BlueROVCameraInstrument instrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<BlueROVCameraInstrument>();

            if (instrument == null)
                return;

            // Tilting continues only while a tilt button is held, because TiltCamera clears
            // UseSmoothTilt on release.
            if (instrument.UseSmoothTilt == false)
                return;

            instrument.Tilt();
            channelHandler.SetChannelPWM(instrument);
        }

        private void Compute6DoFControl()
        {
            // Joystick input goes to the controllers, their combined wrench is read, and the
            // allocator turns it into actuator commands that SetThrustPWM then writes.
            controllerManager.UpdateJoystickInput(gamepadState);
            EMatrix wrench = controllerManager.GetWrench();
            allocator.Apply(wrench);
        }
        #endregion

        // In this part of the file, we override methods defined in the ROV class to control the Seacow.

        #region Header

        private BlueROVLightInstrument GetLightWithId(int lightNumber)
        {
            // Single throws unless exactly one light instrument has that number, for example when
            // two share number 1 or none has it.
            return rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>().Single(instrument => instrument.LightNumber == lightNumber);
        }

        protected override void EnableDisableLights(bool enable)
        {
            // The base state is updated first, then each BowTech light is enabled or disabled to
            // match.
            base.EnableDisableLights(enable);
            if (enable)
            {
                lights.ForEach(x => x.Enable());
            }
            else
            {
                lights.ForEach(x => x.Disable());
            }
        }

        /// <summary>
        /// Initializes control, and renderer properties for the ROV.
        /// </summary>
        /// <returns>True if initialized.</returns>
        public override bool InitializeComponents(bool isLoading)
        {
            // A failed base initialisation is logged and ends the setup.
            if (base.InitializeComponents(isLoading) == false)
            {
                GlobalSingleton.LogError("Failed to initialize BlueROV as general ROV components was not initialized.");
                return false;
            }
            // Controller parameters are refreshed before the MavLink link is built.
            controlParameterHandler.UpdateAllControllerParameters(true);

            GlobalSingleton.LogMessage("Starting BlueROV initialization.");

            // The link is rebuilt on every call, and Exists is checked afterwards, so a connection
            // or the marker file must be present for this to return true.
            InitializeMavLink();
            calibrationManager = new CalibrationManager(rovFrame.Payload, CalibrationParameterHandler);

            if (Exists() == false)
            {
                GlobalSingleton.LogError("Failed to initialize BlueROV, as no ROV could be found.");
                return false;
            }

            GlobalSingleton.LogMessage("BlueROV initialization complete.");
            return true;
        }

        internal override void InitializeSetup()
        {
            // Base setup runs before the views, cameras, overlay and map are pinned.
            base.InitializeSetup();
            ROVSetupHelper.PinProjectTreeAndPropertyView();
            ROVSetupHelper.AddCameraManager();
            ROVSetupHelper.AddFlappyCamera(CameraName);
            ROVSetupHelper.AddBlueROVCameraOverlay(this);
            ROVSetupHelper.PinMapView();
        }

        #endregion

        #region Getters

        /// <summary>
        /// Initializes the ROV Frame specification for this ROV.
        /// </summary>
        /// <param name="serialize"></param>
        protected override void InitializeROVFrame(bool serialize)
        {
            // The serialize flag is not used; the frame is always rebuilt under ROVName.
            rovFrame = new FlappyROVFrame(ROVName);
        }

        #endregion

        #region Joystick
        /// <summary>
        /// Initializes the joystick.
        /// </summary>
        protected override void InitializeJoystickHandler()
        {
            // The subscribe and unsubscribe methods below cast JoystickHandler to this type.
            JoystickHandler = new FlappyJoystickHandler();
        }

        /// <summary>
        /// Subscribes to Joystick Events.
        /// </summary>
        protected override void SubscribeJoystickEvents()
        {
            // Every += below has a matching -= in UnsubscribeJoystickEvents, so any new handler
            // needs adding to both lists.
            base.SubscribeJoystickEvents();

            FlappyJoystickHandler flappyJoystickHandler = JoystickHandler as FlappyJoystickHandler;

            flappyJoystickHandler.OnCameraTiltDown += FlappyJoystickHandler_OnCameraTiltDown;
            flappyJoystickHandler.OnCameraTiltUp += FlappyJoystickHandler_OnCameraTiltUp;

            flappyJoystickHandler.OnManipClose += FlappyJoystickHandler_OnManipClose;
            flappyJoystickHandler.OnManipOpen += FlappyJoystickHandler_OnManipOpen;

            flappyJoystickHandler.OnLightUp += FlappyJoystickHandler_OnLightUp;
            flappyJoystickHandler.OnLightDown += FlappyJoystickHandler_OnLightDown;
            flappyJoystickHandler.OnLightOn += FlappyJoystickHandler_OnLightOn;
            flappyJoystickHandler.OnLightOff += FlappyJoystickHandler_OnLightOff;

            flappyJoystickHandler.OnTogglePitchAssist += FlappyJoystickHandler_OnTogglePitchAssist;
            flappyJoystickHandler.OnToggleRollAssist += FlappyJoystickHandler_OnToggleRollAssist;
            flappyJoystickHandler.OnToggleStationKeeping += FlappyJoystickHandler_OnToggleStationKeeping;
            flappyJoystickHandler.OnPitchUp += FlappyJoystickHandler_OnPitchUp;
            flappyJoystickHandler.OnPitchDown += FlappyJoystickHandler_OnPitchDown;
        }

        /// <summary>
        /// Must stay symmetric with SubscribeJoystickEvents so no handler remains attached after
        /// unsubscribing.
        /// </summary>
        protected override void UnsubscribeJoystickEvents()
        {
            base.UnsubscribeJoystickEvents();

            FlappyJoystickHandler flappyJoystickHandler = JoystickHandler as FlappyJoystickHandler;

            flappyJoystickHandler.OnCameraTiltDown -= FlappyJoystickHandler_OnCameraTiltDown;
            flappyJoystickHandler.OnCameraTiltUp -= FlappyJoystickHandler_OnCameraTiltUp;

            flappyJoystickHandler.OnManipClose -= FlappyJoystickHandler_OnManipClose;
            flappyJoystickHandler.OnManipOpen -= FlappyJoystickHandler_OnManipOpen;

            flappyJoystickHandler.OnLightUp -= FlappyJoystickHandler_OnLightUp;
            flappyJoystickHandler.OnLightDown -= FlappyJoystickHandler_OnLightDown;
            flappyJoystickHandler.OnLightOn -= FlappyJoystickHandler_OnLightOn;
            flappyJoystickHandler.OnLightOff -= FlappyJoystickHandler_OnLightOff;

            flappyJoystickHandler.OnTogglePitchAssist -= FlappyJoystickHandler_OnTogglePitchAssist;
            flappyJoystickHandler.OnToggleRollAssist -= FlappyJoystickHandler_OnToggleRollAssist;
            flappyJoystickHandler.OnToggleStationKeeping -= FlappyJoystickHandler_OnToggleStationKeeping;
            flappyJoystickHandler.OnPitchUp -= FlappyJoystickHandler_OnPitchUp;
            flappyJoystickHandler.OnPitchDown -= FlappyJoystickHandler_OnPitchDown;
        }
        #endregion

        #region Updates
        /// <summary>
        /// The main loop for computing motor controls whenever the ROV is armed and enabled.
        /// This loop should be used to update/write the ROV PWM / RC channel overrides or in some cases the servo output.
        /// </summary>
        protected override void MotorLoop(bool armed)
        {
            // Armed runs control allocation and writes live thrust; disarmed writes zero thrust
            // each tick, so motors output nothing even if the wrench is nonzero.
            if (armed == true)
            {
                Compute6DoFControl();
                SetThrustPWM(false);
            }
            else
            {
                SetThrustPWM(true);
            }
        }

        /// <summary>
        /// The main loop for computing light-specific controls whenever the ROV light is enabled.
        /// This loop should be used to update/write the ROV PWM / RC channel light which is independent of whether the ROV is armed.
        /// </summary>
        protected override void LightLoop(bool enabled)
        {
            // With lights disabled each light instrument is reset before its PWM is written; with
            // lights enabled the current levels are written unchanged.
            if (enabled == false)
            {
                var lights = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>();
                foreach (BlueROVLightInstrument instrument in lights)
                {
                    instrument.ZeroOut();
                    channelHandler.SetLightPWM(instrument);
                }
            }
            else
            {
                var lights = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>();
                foreach (BlueROVLightInstrument instrument in lights)
                {
                    channelHandler.SetLightPWM(instrument);
                }
            }
        }

        /// <summary>
        /// The main loop for computing Communication Rate.
        /// This loop should be used to update/write the ROV Communication Rate.
        /// </summary>
        protected override void CommunicationLoop(bool armed, bool enabled)
        {
            // Advances any smooth camera tilt, then sends the full channel state assembled by the
            // motor and light loops; without a sender nothing goes out.
            HandleSmoothCameraTilt();
            sender?.SendRCOverride(channelHandler.RcOverride);
        }

        /// <summary>
        /// Returns an array of definitions detailing views that should be added to the GUI when this ROV / Manager has focus.
        /// </summary>
        public override ViewDefinition[] GetViewDefinitions()
        {
            // Control views dock to the right auto-hide area and the light and thruster views to
            // the left; each id must have a matching case in GetSettings.
            return new ViewDefinition[]
            {
                new ViewDefinition(this, "Assisted Steering", (int)FlappySetting.AssistedSteering, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Go to waypoint", (int)FlappySetting.GoToWaypoint, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Follow route", (int)FlappySetting.FollowRoute, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Orbit", (int)FlappySetting.Orbit, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Flaps Tuning", (int)FlappySetting.FlapsTuning, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Light", (int)FlappySetting.LightControl, DockState.DockLeftAutoHide),
                new ViewDefinition(this, "Thruster properties", (int)FlappySetting.ThrusterRotation, DockState.DockLeftAutoHide)
            };
        }

        public override Host GetSettings(int settings)
        {
            switch ((FlappySetting)settings)
            {
                // Every view except LightControl is built anew on each call; LightControl returns
                // the single view created in the constructor.
                case FlappySetting.AssistedSteering: return new AssistedSteeringCombinedSettings(status, controlState.ModeState, controllerManager, OnInitializeDepth, OnInitializePositionClick,
                                                                                                               turnCounterComputator, rovFrame);
                case FlappySetting.GoToWaypoint: return new GoToWaypointSettings(controlState.ModeState, controllerManager);
                case FlappySetting.FollowRoute: return new FollowRouteSettings(controlState.ModeState, controllerManager);
                case FlappySetting.Orbit: return new OrbitSettings(controlState.ModeState, controllerManager);
                case FlappySetting.LightControl: return lightControlView;
                case FlappySetting.ThrusterRotation: return new ThrusterSpinDirectionSettings(rovFrame, rovFrameInspectionManager);
                case FlappySetting.FlapsTuning: return new FlappyTuningSettings(rovFrame.ActuatorFrame);
                default: return null;
            }
        }

        /// <summary>
        /// Blue ROV's channel destination pin handling is simplistic and non transparent. A custom channel mapper is needed. 
        /// For any other ROV, the destination pin handling is independent of the motor arming / disarming 
        /// so there is no point in displaying a channel mapper when changing motor state.
        /// </summary>
        /// <returns></returns>
        public override bool ShouldDisplayChannelMapper()
        {
            // Always true for this vehicle.
            return true;
        }

        /// <summary>
        /// Arms / Disarms the Flappy.
        /// </summary>
        /// <param name="arm">True if Flappy should be armed. False if Flappy should be disarmed.</param>
        public override void ArmDisarmMotors(bool arm)
        {
            // On disarm, zeroed channels are sent before the disarm command, so the last override
            // the vehicle receives carries zero PWM; base state is updated after either branch.
            if (arm)
            {
                sender?.ArmDisarm(MavLinkSender.MotorState.Arm);
            }
            else
            {
                ZeroOutRCOverride();
                sender?.SendRCOverride(channelHandler.RcOverride);
                sender?.ArmDisarm(MavLinkSender.MotorState.Disarm);
            }

            base.ArmDisarmMotors(arm);
        }

        private bool Connected
        {
            get
            {
                // Reports false when no transport exists, rather than reading a null transport.
                return transport != null && transport.Connected;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Adds control properties specific for a Flappy.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Limiter properties are added only when the limiter was created.
            base.GetDynamicGrid(dgc);
            currentLimiter?.GetDynamicGrid(dgc);
            dgc.addBool("ROV Connected", "Connected", "Indicates whether an active connection exists to the ROV.").setReadOnly(true);
        }
        #endregion

        #region GUI
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            // Green when the transport is present and connected, red otherwise, including after
            // DisposeMavLink.
            if (Connected)
            {
                tni.status_bulps.Add(StatusBulbs.Type.green, "ROV connected");
            }
            else
            {
                tni.status_bulps.Add(StatusBulbs.Type.red, "ROV not connected");
            }
        }
        #endregion

        #region Serialization
        protected override void CleanUp()
        {
            // Outputs are zeroed and the motors disarmed before the MavLink parameter writes, so
            // thrust is stopped first.
            ZeroOutRCOverride();
            ArmDisarmMotors(false);

            if (currentLimiter != null)
            {
                // The limiter handler is detached so the allocator gets no updates after cleanup.
                currentLimiter.OnValueUpdated -= CurrentLimiter_OnValueUpdated;
            }

            if (sender != null)
            {
                sender.SetParam(BlueROVParameterMountStabTilt, 0f, MAV_PARAM_TYPE.MAV_PARAM_TYPE_UINT8);
                sender.SendRCOverride(channelHandler.RcOverride);

                // Writes fixed function values back to servo outputs 1 to 8 and sets outputs 10
                // and 11 to 0 before the link is disposed.
                sender.SetParam("SERVO1_FUNCTION", 33, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO2_FUNCTION", 34, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO3_FUNCTION", 35, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO4_FUNCTION", 36, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO5_FUNCTION", 37, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO6_FUNCTION", 38, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO7_FUNCTION", 39, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO8_FUNCTION", 40, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO10_FUNCTION", 0, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
                sender.SetParam("SERVO11_FUNCTION", 0, MAV_PARAM_TYPE.MAV_PARAM_TYPE_INT8);
            }

            if (lightControlView != null)
            {
                lightControlView.OnBowTechLightAdded -= LightControlView_OnBowTechLightAdded;
            }

            // The link is disposed after the last parameter writes, then the ROV loop is stopped.
            DisposeMavLink();
            StopROVLoop();
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            rovFrameInspectionManager.DrawGL(Glp);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // These statics are shared by all instances, so loading a file overwrites the values
            // every Flappy uses; a missing entry gives 1.
            ser.SerializeByte(ref GlobalTargetSystem, "GLOBAL_TARGET_SYSTEM", 1);
            ser.SerializeByte(ref GlobalTargetComponent, "GLOBAL_TARGET_COMPONENT", 1);
            ser.SerializeByte(ref GlobalControlTarget, "GLOBAL_CONTROL_TARGET", 1);

            if (ser.IsLoading())
            {
                // On load, both limiter values are passed to the allocator through the same
                // handler that live limiter updates use.
                CurrentLimiter_OnValueUpdated(CurrentLimiter.PowerUpdateType.CurrentRateLimit, currentLimiter.CurrentRateLimit);
                CurrentLimiter_OnValueUpdated(CurrentLimiter.PowerUpdateType.MaxCurrentLimit, currentLimiter.MaxCurrentLimit);
            }

            currentLimiter?.Serialize(ser);

            // BowTech lights are saved and restored after the limiter.
            SerializeLight(ser);
        }

        private void SerializeLight(ESerializer ser)
        {
            string bowtechLights = string.Empty;

            if (ser.IsSaving())
            {
                foreach (BowTechLight light in lights)
                {
                    // Each light becomes port$address joined by commas, for example lights at
                    // address 1 and 2 on port COM3 give "COM3$1,COM3$2,", and the next step trims
                    // the final comma.
                    bowtechLights += $"{light.Port}${light.Address},";
                }
                if (!string.IsNullOrEmpty(bowtechLights))
                {
                    bowtechLights = bowtechLights.Substring(0, bowtechLights.Length - 1);
                }
            }

            // A file without this entry yields "ERROR", which has no $ part, so parsing fails
            // inside the try below and no light is added.
            ser.SerializeString(ref bowtechLights, "bowtech_lights", "ERROR");

            if (ser.IsLoading())
            {
                // An empty string splits into one empty entry, which also fails on lightInfos[1]
                // and is skipped.
                string[] lightSettingsArray = bowtechLights.Split(',');
                foreach (string lightSettingString in lightSettingsArray)
                {
                    string[] lightInfos = lightSettingString.Split('$');
                    try
                    {
                        string port = lightInfos[0];
                        int ID = int.Parse(lightInfos[1]);
                        // Each entry gets its own protocol object and an asynchronous connect; the
                        // light is added even if that connect later fails, and without the Equals
                        // check used elsewhere.
                        BowtechProtocol bowtechProtocol = new BowtechProtocol(port);
                        ConnectToProtocol(bowtechProtocol);
                        BowTechLight light = new BowTechLight(new BowTechLightSetting(bowtechProtocol, ID));
                        lights.Add(light);
                    }
                    catch (System.Exception)
                    {
                        // Prevent program from crashing if an error occur when restoring a ROV.
                    }
                }
            }
        }

        protected override string GetModelPath()
        {
            // Path to the 3D model under the install folder, used by the base class for rendering.
            return (EUtil.GetInstallFolder() + "\\3D Models\\BlueROV2\\BlueROV2.3DS");
        }
        #endregion
    }
}
