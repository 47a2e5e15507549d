/*
 * Drives one remotely operated vehicle over two UDP message links: one carries thrust and light
 * commands and incoming data, the other carries camera tilt. InitializeComponents opens both
 * links, centres the camera, then arms motors and enables lights. After that, MotorLoop, LightLoop
 * and CommunicationLoop share state through rovFrame and the thrust and light managers. The two
 * control loops write into the managers' request objects, and CommunicationLoop sends whatever
 * those requests hold. Joystick events are bound to handler methods that change controllers,
 * lights, camera and gripper. CleanUp stops the loop, sends zeroed thrust and light, and then
 * closes the links.
 */
using System;
using WeifenLuo.WinFormsUI.Docking;
using NaviModel.ROV_Controllers.Settings;
using NaviModel.ROV_Controllers.Settings.BlueROV_Settings;
using CaltaTec;
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Utils.AlvetroIO;
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information;
using NaviModel.ROV_Protocols.Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Defender_Sensors;
using System.Threading.Tasks;
using NaviModel.ROV_Controllers.VideoRay_Defender;
using System.Collections.Generic;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender
{
    /// <summary>
    /// Vehicle-specific subclass of ROV that overrides the base loop, setup, view and serialization
    /// hooks.
    /// </summary>
    class VideoRayDefender : ROV
    {
        /// <summary>
        /// Ids for the settings panes; GetViewDefinitions passes them as ints and GetSettings
        /// switches on the same ints, so a value here must match in both places.
        /// </summary>
        private enum VRDefenderSetting
        {
            AssistedSteeringCombined = 1,
            LightAndCameraControl = 2,
            ThrustTrimControl = 5,
            StationKeeping = 6,
            WaypointControl = 7,
            Orbit = 8,
            DisplaceControl = 9,
            LocalOrbit = 10,
            HoldDepth = 11,
            FusionTest = 12,
            JoystickModes = 13,
            Tools = 14,
            Utility = 15,
            AutomatedControl = 16,
            ManualOrbit = 17,
            AllocationCorrection = 18,
            StepID = 19,
            DisplaceTest = 20,
            FollowRoute = 21,
            GoToWaypoint = 22,
            ScanWall = 23,
            ScanWallTD = 24,
            VertScanWall = 25,
            OrbitalScan = 26,
            ThrusterProperties = 27,
            CameraControl = 28,
            LightControl = 29,
            GoToWaypoint3d = 30,
            MissionPlanner = 31,
            SprintNav = 32,
        }

        /// <summary>
        /// Public speed limit in metres per second, readable without an instance.
        /// </summary>
        public const double MAX_VELOCITY_M_S = 2.0;

        /// <summary>
        /// Holds the ThrustRequest that SetThrust fills and SendThrustCommand sends; the same
        /// request object is reused on every pass.
        /// </summary>
        private readonly DefenderThrustManager thrustManager;
        /// <summary>
        /// Holds the LightRequest that SetLight fills and SendLightCommand or CleanUp sends.
        /// </summary>
        private readonly DefenderLightManager lightManager;
        private MissionManager missionManager;
        /// <summary>
        /// Gets the sensor payload identity in InitializeDefenderPayload and again after loading in
        /// Serialize.
        /// </summary>
        private readonly ISensorListener sensorListener;
        /// <summary>
        /// Set by OperateGripper to 1, -1 or 0.
        /// </summary>
        private float gripperAmplitutde;

        /// <summary>
        /// Link for thrust, light and incoming vehicle data; it is created once and reused by later
        /// InitializeTransport calls.
        /// </summary>
        private IMSSClient defenderClient;
        /// <summary>
        /// Separate link used only for camera tilt requests.
        /// </summary>
        private IMSSClient cameraClient;
        private DefenderCameraControl cameraControl;
        private MSSReceiver defenderReceiver;
        private MSSSender cameraTiltSender;
        private MSSSender defenderSender;

        /// <summary>
        /// Static so the type name can be read without building an instance; GetTypeName returns
        /// the same string.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "VideoRayDEFENDER";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Checks the license flag before building anything. If the flag is missing, it reports the
        /// type as not allowed and still goes on to construct the managers.
        /// </summary>
        public VideoRayDefender()
        {
            var allowedMobulaRov = Alvetro.AlvetroLock.GetAllowedMobulaRovType(System.Windows.Forms.Application.StartupPath);
            if (!allowedMobulaRov.HasFlag(Alvetro.AlvetroLock.MobulaRovTypes.Video_Ray_Pro))
            {
                ROV.ShowNonLegalROVTypeLicense(nameof(VideoRayDefender), true);
            }

            EModel.Name = "VideoRay" + " " + "Defender";

            // The CRC table is prepared here, before InitializeComponents opens any link.
            Utility.InitializeCRC32Table();

            thrustManager = new DefenderThrustManager();
            lightManager = new DefenderLightManager();

            // The listener is bound to the base status object and initialized at once; its payload
            // identity is set later, once the payload exists.
            sensorListener = new SensorListener(status);
            sensorListener.Initialize();

            cameraControl = new DefenderCameraControl();
            // Relies on the base constructor having already created controllerManager.
            missionManager = new MissionManager(this.controllerManager);
        }

        #region Initialization
        /// <summary>
        /// Base setup runs first, then docking panes, the camera manager, the camera stream and its
        /// overlay are added in that order, with the overlay bound to this instance.
        /// </summary>
        internal override void InitializeSetup()
        {
            base.InitializeSetup();
            ROVSetupHelper.PinProjectTreeAndPropertyView();
            ROVSetupHelper.AddCameraManager();
            ROVSetupHelper.AddVideoRayDefenderCamera(CameraName, "rtsp://192.168.1.11:8554/streamA.h264");
            ROVSetupHelper.AddVideoRayDefenderCameraOverlay(this);
            ROVSetupHelper.PinMapView();
        }

        /// <summary>
        /// Returns false without touching the links if base initialization fails. Otherwise it
        /// opens the links and builds the payload. When the camera link reports connected, it
        /// centres the tilt and sends that position once. Motors are then armed and lights enabled,
        /// so the loops start sending live commands.
        /// </summary>
        public override bool InitializeComponents(bool isLoading)
        {
            if (!base.InitializeComponents(isLoading))
            {
                return false;
            }

            GlobalSingleton.LogMessage("Starting VideoRay Defender initialization.");

            InitializeMSS();

            if (cameraClient.Connected)
            {
                // The centred instrument value is cast to ushort and becomes the tilt PWM.
                DefenderCameraInstrument cameraInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<DefenderCameraInstrument>();
                cameraInstrument.Centre();

                MSSCameraTiltRequest ptz = new MSSCameraTiltRequest();
                ptz.TiltPWM = (ushort)cameraInstrument.Value;

                cameraTiltSender.SendCameraTilt(ptz);
            }

            ArmDisarmMotors(true);
            EnableDisableLights(true);
            cameraControl.Initialize();

            GlobalSingleton.LogMessage("VideoRay Defender successfully initialized.");

            return true;
        }

        /// <summary>
        /// Order matters: senders and the receiver wrap the clients created by InitializeTransport,
        /// and the payload is rebuilt last.
        /// </summary>
        private void InitializeMSS()
        {
            InitializeTransport();
            InitializeSender();
            InitializeReceiver();
            InitializeDefenderPayload();
        }

        /// <summary>
        /// The clients are created only when null, and the OnConnected handler is attached only at
        /// creation, so a second call does not attach it twice. Initialize and Connect run on every
        /// call.
        /// </summary>
        private void InitializeTransport()
        {
            if (defenderClient == null)
            {
                defenderClient = new MSSUdpClient("192.168.1.215", 7444);
                defenderClient.OnConnected += DefenderClient_OnConnected;
            }

            if (cameraClient == null)
            {
                cameraClient = new MSSUdpClient("192.168.1.215", 7446);
            }

            defenderClient.Initialize("192.168.1.64", 7444);
            defenderClient.Connect();
            cameraClient.Initialize("192.168.1.64", 7446);
            cameraClient.Connect();
        }

        /// <summary>
        /// Runs when the vehicle link reports a connection and marks the application as running via
        /// the base mutex.
        /// </summary>
        private void DefenderClient_OnConnected()
        {
            SetMobulaRunningMutex(true);
        }

        /// <summary>
        /// Each sender is created once and bound to the client that existed at that time.
        /// </summary>
        private void InitializeSender()
        {
            if (defenderSender == null)
            {
                defenderSender = new MSSSender(defenderClient);
            }

            if (cameraTiltSender == null)
            {
                cameraTiltSender = new MSSSender(cameraClient);
            }
        }

        /// <summary>
        /// The receiver is bound to the actuator frame and payload of the current rovFrame at first
        /// creation.
        /// </summary>
        private void InitializeReceiver()
        {
            if (defenderReceiver == null)
            {
                defenderReceiver = new MSSReceiver(defenderClient, rovFrame.ActuatorFrame, rovFrame.Payload);
            }
        }

        /// <summary>
        /// Removes all sensors and registers a single IMU, then gives the listener the new payload
        /// so incoming data is matched to it.
        /// </summary>
        private void InitializeDefenderPayload()
        {
            rovFrame.Payload.SensorPayload.ClearSensors();
            IMU imu = new DefenderIMU();
            rovFrame.Payload.SensorPayload.AddSensor(imu);

            sensorListener.SetPayloadIdentification(rovFrame.Payload.SensorPayload);
        }
        #endregion

        #region Thrust and Light control
        /// <summary>
        /// Copies the actuator frame into the thrust request; zeroOutThrust asks the manager for
        /// zero thrust instead. The cast assumes rovFrame is a DefenderROVFrame, which
        /// InitializeROVFrame creates.
        /// </summary>
        private void SetThrust(bool zeroOutThrust = false)
        {
            thrustManager?.SetThrust((DefenderActuatorFrame)rovFrame.ActuatorFrame, zeroOutThrust);
        }

        /// <summary>
        /// Looks up the light instrument each call and passes it, or a zero request, to the light
        /// manager; nothing is sent here.
        /// </summary>
        private void SetLight(bool zeroOutLight = false)
        {
            DefenderLightInstrument lightInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<DefenderLightInstrument>();
            lightManager?.SetLight(lightInstrument, zeroOutLight);
        }
        #endregion

        #region Joystick Handler Code
        /// <summary>
        /// Raises the pitch reference by 5 from its current value, so each press moves it by
        /// another step.
        /// </summary>
        private void DefenderJoystickHandler_OnPitchUp(object sender, EventArgs e)
        {
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, this.controlState.ModeState.PitchReference + 5);
        }

        private void DefenderJoystickHandler_OnPitchDown(object sender, EventArgs e)
        {
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, this.controlState.ModeState.PitchReference - 5);
        }

        /// <summary>
        /// Sets both pitch and roll references to 0 through the same controller update path as the
        /// step handlers.
        /// </summary>
        private void DefenderJoystickHandler_OnPitchRollReset(object sender, EventArgs e)
        {
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, 0);
            controllerManager.UpdateBasicController(BasicControllerType.Roll, 0);
        }

        /// <summary>
        /// Removes every active controller at once.
        /// </summary>
        private void DefenderJoystickHandler_OnAllAutosOff(object sender, EventArgs e)
        {
            controllerManager.RemoveAll();
        }

        /// <summary>
        /// Runs the snapshot on the thread pool so the joystick handler returns at once.
        /// </summary>
        private void DefenderJoystickHandler_OnSnapshot(object sender, EventArgs e)
        {
            Task.Run(TakeSnapshot);
        }

        /// <summary>
        /// Press starts focusing out and release stops it; the focus-in handler uses the same
        /// StopFocusing call.
        /// </summary>
        private void DefenderJoystickHandler_OnFocusOut(bool startFocus)
        {
            if (startFocus)
            {
                cameraControl.StartFocusingOut();
            }
            else
            {
                cameraControl.StopFocusing();
            }
        }

        private void DefenderJoystickHandler_OnFocusIn(bool startFocus)
        {
            if (startFocus)
            {
                cameraControl.StartFocusingIn();
            }
            else
            {
                cameraControl.StopFocusing();
            }
        }

        /// <summary>
        /// Press starts zooming in and release stops it, sharing StopZooming with zoom-out.
        /// </summary>
        private void DefenderJoystickHandler_OnCameraZoomIn(bool startZoom)
        {
            if (startZoom)
            {
                cameraControl.StartZoomingIn();
            }
            else
            {
                cameraControl.StopZooming();
            }
        }

        private void DefenderJoystickHandler_OnCameraZoomOut(bool startZoom)
        {
            if (startZoom)
            {
                cameraControl.StartZoomingOut();
            }
            else
            {
                cameraControl.StopZooming();
            }
        }

        /// <summary>
        /// Uses the StationKeepingOn flag to decide: if it is on, the complex controller is
        /// removed, otherwise a StationKeepingController is added.
        /// </summary>
        private void DefenderJoystickHandler_OnToggleStationKeeping(object sender, EventArgs e)
        {
            if (this.controlState.ModeState.StationKeepingOn)
            {
                controllerManager.RemoveComplexController();
            }
            else
            {
                controllerManager.AddComplexController<StationKeepingController>();
            }
        }

        /// <summary>
        /// Toggles the roll basic controller based on RollAssistOn; pitch assist below follows the
        /// same pattern.
        /// </summary>
        private void DefenderJoystickHandler_OnToggleRollAssist(object sender, EventArgs e)
        {
            if (this.controlState.ModeState.RollAssistOn)
            {
                controllerManager.RemoveBasicController(BasicControllerType.Roll);
            }
            else
            {
                controllerManager.AddBasicController(BasicControllerType.Roll);
            }
        }

        private void DefenderJoystickHandler_OnTogglePitchAssist(object sender, EventArgs e)
        {
            if (this.controlState.ModeState.PitchAssistOn)
            {
                controllerManager.RemoveBasicController(BasicControllerType.Pitch);
            }
            else
            {
                controllerManager.AddBasicController(BasicControllerType.Pitch);
            }
        }

        /// <summary>
        /// Press opens the gripper with amplitude 1 and release sets 0; close uses -1.
        /// </summary>
        private void DefenderJoystickHandler_OnManipOpen(bool startManip)
        {
            OperateGripper(startManip ? 1 : 0);
        }

        private void DefenderJoystickHandler_OnManipClose(bool startManip)
        {
            OperateGripper(startManip ? -1 : 0);
        }

        /// <summary>
        /// Dims or brightens by one step via Illuminate; on/off below go through FlipLight.
        /// </summary>
        private void DefenderJoystickHandler_OnLightDown(object sender, EventArgs e)
        {
            Illuminate(false);
        }

        private void DefenderJoystickHandler_OnLightUp(object sender, EventArgs e)
        {
            Illuminate(true);
        }

        private void DefenderJoystickHandler_OnLightOff(object sender, EventArgs e)
        {
            FlipLight(false);
        }

        private void DefenderJoystickHandler_OnLightOn(object sender, EventArgs e)
        {
            FlipLight(true);
        }

        /// <summary>
        /// Press and release both reach TiltCamera, which makes one step and turns smooth tilt on
        /// or off.
        /// </summary>
        private void DefenderJoystickHandler_OnCameraTiltUp(bool startTilt)
        {
            TiltCamera(startTilt, true);
        }

        private void DefenderJoystickHandler_OnCameraTiltDown(bool startTilt)
        {
            TiltCamera(startTilt, false);
        }
        #endregion

        #region Loop
        /// <summary>
        /// When armed, it turns joystick input into thrust. When disarmed, it writes zero thrust.
        /// Any exception disarms the motors, so later passes take the zero-thrust branch.
        /// </summary>
        protected override void MotorLoop(bool armed)
        {
            try
            {
                if (armed)
                {
                    ApplyWrench();
                    SetThrust();
                }
                else
                {
                    SetThrust(zeroOutThrust: true);
                }
            }
            catch (Exception e)
            {
                e.ToString();
                ArmDisarmMotors(false);
            }
        }

        /// <summary>
        /// Feeds the gamepad state to the controller manager, takes the combined wrench, and hands
        /// it to the allocator. SetThrust then reads rovFrame.ActuatorFrame.
        /// </summary>
        private void ApplyWrench()
        {
            this.controllerManager.UpdateJoystickInput(gamepadState);
            var wrench = this.controllerManager.GetWrench();
            allocator.Apply(wrench);
        }

        private void SendManipCommand()
        {
        }

        /// <summary>
        /// Rotates which node is asked to reply after each thrust send: 5→6→7→8→9→10→20→5. Any
        /// value outside 5–10, including 20, restarts at 5.
        /// </summary>
        private void SetNewResponseThrusterId()
        {
            MSSThrustRequest thrustRequest = thrustManager.ThrustRequest;
            switch (thrustRequest.NodeIdToReply)
            {
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    thrustRequest.NodeIdToReply += 1;
                    return;
                case 10:
                    thrustRequest.NodeIdToReply = 20;
                    return;
                default:
                    thrustRequest.NodeIdToReply = 5;
                    return;
            }
        }

        /// <summary>
        /// When disabled, the light request is zeroed and the method returns. A light axis of
        /// exactly 0 leaves the current level unchanged, so releasing the axis does not turn the
        /// light off.
        /// </summary>
        protected override void LightLoop(bool enabled)
        {
            if (!enabled)
            {
                SetLight(zeroOutLight: true);
                return;
            }

            double lightValue = gamepadState.AxisValues[JoystickAxis.Light];
            if (lightValue == 0)
            {
                return;
            }

            DefenderLightInstrument lightInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<DefenderLightInstrument>();
            if (lightInstrument == null)
            {
                return;
            }

            // The axis value is scaled using gamepadState.Range. A result of exactly 1.0 is capped
            // to 0.95; for example 1.0 becomes 0.95 while 0.9 passes unchanged.
            double illuminationToSet = Utility.Scale(gamepadState.Range, lightValue);

            if (illuminationToSet == 1.0)
            {
                illuminationToSet = 0.95;
            }

            lightInstrument.Illuminate(illuminationToSet);
            SetLight();
        }

        /// <summary>
        /// Tilt request shared by HandleSmoothCameraTilt and TiltCamera.
        /// </summary>
        private readonly MSSCameraTiltRequest tiltRequest = new MSSCameraTiltRequest();
        /// <summary>
        /// Clock gating the smooth-tilt step; HandleSmoothCameraTilt acts only when its Tic()
        /// returns true.
        /// </summary>
        private readonly ROvClock smoothTiltClock = new ROvClock(5);
        /// <summary>
        /// Last PWM sent from the smooth-tilt path; it starts at 0, so a first value of 0 is not
        /// sent from there.
        /// </summary>
        private ushort lastTiltValue;
        /// <summary>
        /// Persisted only through Serialize under the key VideoRayDefenderUri.
        /// </summary>
        private EUri uri = new EUri();

        /// <summary>
        /// Sends in a fixed order each pass: tilt, thrust, light, then manipulator. Thrust goes out
        /// on every pass, while tilt and light are gated by their own clocks.
        /// </summary>
        protected override void CommunicationLoop(bool armed, bool enabled)
        {
            HandleSmoothCameraTilt();
            SendThrustCommand();
            SendLightCommand();
            SendManipCommand();
        }

        /// <summary>
        /// On clock ticks, it steps the tilt when smooth tilt is active, then sends only if the
        /// ushort value differs from lastTiltValue. A held button therefore sends one request per
        /// step, and an idle camera sends none.
        /// </summary>
        private void HandleSmoothCameraTilt()
        {
            if (!smoothTiltClock.Tic())
            {
                return;
            }

            DefenderCameraInstrument cameraInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<DefenderCameraInstrument>();
            if (cameraInstrument == null)
            {
                return;
            }

            if (cameraInstrument.UseSmoothTilt)
            {
                cameraInstrument.Tilt();
            }

            ushort ptzInt = (ushort)cameraInstrument.Value;
            if (ptzInt == lastTiltValue)
            {
                return;
            }

            tiltRequest.TiltPWM = ptzInt;
            lastTiltValue = ptzInt;
            cameraTiltSender?.SendCameraTilt(tiltRequest);
        }

        /// <summary>
        /// Each send is followed by advancing NodeIdToReply, so successive thrust requests name
        /// different reply nodes.
        /// </summary>
        private void SendThrustCommand()
        {
            defenderSender?.SendThrust(thrustManager.ThrustRequest);
            SetNewResponseThrusterId();
        }

        /// <summary>
        /// Clock gating light sends to the passes where its Tic() returns true.
        /// </summary>
        private readonly ROvClock clock = new ROvClock(20);
        /// <summary>
        /// True once a light level at or below 0.1 has been sent, so repeats of that low level are
        /// skipped.
        /// </summary>
        private bool zeroLightValueSent;

        /// <summary>
        /// A level at or below 0.1 is sent once and then suppressed until a higher level goes out.
        /// For example, 0.5 is sent, 0.05 is sent and sets the flag, 0.0 is skipped, and 0.3 is
        /// sent and clears it.
        /// </summary>
        private void SendLightCommand()
        {
            if (!clock.Tic())
            {
                return;
            }

            MSSLightRequest lightRequest = lightManager.LightRequest;
            if (lightRequest.Illumination <= 0.1 && zeroLightValueSent)
            {
                return;
            }

            defenderSender?.SendLight(lightRequest);
            zeroLightValueSent = false;
            if (lightRequest.Illumination <= 0.1)
            {
                zeroLightValueSent = true;
            }
        }

        /// <summary>
        /// Steps the light instrument up or down and copies it into the light request; the send
        /// happens later in SendLightCommand. The instrument is not checked for null here.
        /// </summary>
        public void Illuminate(bool increase)
        {
            DefenderLightInstrument lightInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<DefenderLightInstrument>();

            if (increase)
            {
                lightInstrument.Brighten();
            }
            else
            {
                lightInstrument.Dim();
            }

            SetLight();
        }

        /// <summary>
        /// Switches the light instrument on or off and updates the request; as in Illuminate, the
        /// lookup is not null-checked.
        /// </summary>
        public void FlipLight(bool on)
        {
            rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<DefenderLightInstrument>().Turn(on);
            SetLight();
        }

        /// <summary>
        /// Makes one tilt step and sends it at once on the camera link. A press then sets
        /// UseSmoothTilt so HandleSmoothCameraTilt keeps stepping, and a release clears it. This
        /// path does not update lastTiltValue.
        /// </summary>
        public void TiltCamera(bool startTilt, bool tiltUp)
        {
            DefenderCameraInstrument cameraInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<DefenderCameraInstrument>();

            if (cameraInstrument == null)
            {
                return;
            }

            cameraInstrument.Tilt(tiltUp);

            // In debug mode the tilt value is also published to live data.
            if (DebugMode)
            {
                GlobalSingleton.LiveDataHandler.AddData(this, cameraInstrument.Value, "Camera Tilt", "Camera data");
            }

            tiltRequest.TiltPWM = (ushort)cameraInstrument.Value;
            cameraTiltSender.SendCameraTilt(tiltRequest);

            if (startTilt)
            {
                cameraInstrument.UseSmoothTilt = true;
            }
            else
            {
                cameraInstrument.UseSmoothTilt = false;
            }
        }
        #endregion

        /// <summary>
        /// StopROVLoop runs first so the loops cannot overwrite the zeroed requests before they are
        /// sent.
        /// </summary>
        protected override void CleanUp()
        {
            StopROVLoop();

            // Thrust and light are zeroed and sent before the clients close, while the send path
            // still exists.
            SetThrust(zeroOutThrust: true);
            SetLight(zeroOutLight: true);
            defenderSender?.SendThrust(thrustManager.ThrustRequest);
            defenderSender?.SendLight(lightManager.LightRequest);

            // The receiver is disposed before its client closes. The OnConnected handler is
            // detached before Close.
            defenderReceiver?.Dispose();
            if (defenderClient != null)
            {
                defenderClient.OnConnected -= DefenderClient_OnConnected;
                defenderClient.Close();
            }
            cameraClient?.Close();

            sensorListener?.CleanUp();
            controllerManager?.Dispose();
            cameraControl?.Dispose();
        }

        /// <summary>
        /// Only stores the amplitude in gripperAmplitutde.
        /// </summary>
        public void OperateGripper(float amplitude)
        {
            gripperAmplitutde = amplitude;
        }

        /// <summary>
        /// Base timer work runs first; the connection state is published on every timer call and
        /// the base result is returned unchanged.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool ret = base.OnTimer(ticks);

            AddConnectionStateLiveData();

            return ret;
        }

        /// <summary>
        /// Publishes "ON{state=good}" when the vehicle link is connected and "OFF{state=bad}"
        /// otherwise. It does nothing before the client exists.
        /// </summary>
        private void AddConnectionStateLiveData()
        {
            if (defenderClient == null)
            {
                return;
            }

            string state = defenderClient.Connected ? "good" : "bad";
            string sText = defenderClient.Connected ? "ON" : "OFF";

            GlobalSingleton.LiveDataHandler.AddData(this, sText + "{state=" + state + "}", "ROV", "ROV State");
        }

        /// <summary>
        /// serialize selects the parameterless frame constructor; otherwise the frame is built with
        /// the name "Defender".
        /// </summary>
        protected override void InitializeROVFrame(bool serialize)
        {
            if (serialize)
            {
                rovFrame = new DefenderROVFrame();
            }
            else
            {
                rovFrame = new DefenderROVFrame("Defender");
            }
        }

        /// <summary>
        /// Installs the handler type that SubscribeJoystickEvents casts back to.
        /// </summary>
        protected override void InitializeJoystickHandler()
        {
            ROV.JoystickHandler = new DefenderJoystickHandler();
        }

        /// <summary>
        /// The as-cast yields null if the static handler is not a DefenderJoystickHandler, and the
        /// subscriptions below would then throw. UnsubscribeJoystickEvents must detach the same 20
        /// events.
        /// </summary>
        protected override void SubscribeJoystickEvents()
        {
            base.SubscribeJoystickEvents();

            DefenderJoystickHandler handler = ROV.JoystickHandler as DefenderJoystickHandler;

            handler.OnCameraTiltDown += DefenderJoystickHandler_OnCameraTiltDown;
            handler.OnCameraTiltUp += DefenderJoystickHandler_OnCameraTiltUp;
            handler.OnLightOn += DefenderJoystickHandler_OnLightOn;
            handler.OnLightOff += DefenderJoystickHandler_OnLightOff;
            handler.OnLightUp += DefenderJoystickHandler_OnLightUp;
            handler.OnLightDown += DefenderJoystickHandler_OnLightDown;
            handler.OnManipClose += DefenderJoystickHandler_OnManipClose;
            handler.OnManipOpen += DefenderJoystickHandler_OnManipOpen;
            handler.OnTogglePitchAssist += DefenderJoystickHandler_OnTogglePitchAssist;
            handler.OnToggleRollAssist += DefenderJoystickHandler_OnToggleRollAssist;
            handler.OnToggleStationKeeping += DefenderJoystickHandler_OnToggleStationKeeping;
            handler.OnPitchUp += DefenderJoystickHandler_OnPitchUp;
            handler.OnPitchDown += DefenderJoystickHandler_OnPitchDown;
            handler.OnPitchRollReset += DefenderJoystickHandler_OnPitchRollReset;
            handler.OnAllAutosOff += DefenderJoystickHandler_OnAllAutosOff;
            handler.OnSnapshot += DefenderJoystickHandler_OnSnapshot;
            handler.OnCameraFocusIn += DefenderJoystickHandler_OnFocusIn;
            handler.OnCameraFocusOut += DefenderJoystickHandler_OnFocusOut;
            handler.OnCameraZoomIn += DefenderJoystickHandler_OnCameraZoomIn;
            handler.OnCameraZoomOut += DefenderJoystickHandler_OnCameraZoomOut;
        }

        /// <summary>
        /// Mirrors SubscribeJoystickEvents handler for handler; an event added there must also be
        /// removed here.
        /// </summary>
        protected override void UnsubscribeJoystickEvents()
        {
            base.UnsubscribeJoystickEvents();

            DefenderJoystickHandler handler = ROV.JoystickHandler as DefenderJoystickHandler;

            handler.OnCameraTiltDown -= DefenderJoystickHandler_OnCameraTiltDown;
            handler.OnCameraTiltUp -= DefenderJoystickHandler_OnCameraTiltUp;
            handler.OnLightOn -= DefenderJoystickHandler_OnLightOn;
            handler.OnLightOff -= DefenderJoystickHandler_OnLightOff;
            handler.OnLightUp -= DefenderJoystickHandler_OnLightUp;
            handler.OnLightDown -= DefenderJoystickHandler_OnLightDown;
            handler.OnManipClose -= DefenderJoystickHandler_OnManipClose;
            handler.OnManipOpen -= DefenderJoystickHandler_OnManipOpen;
            handler.OnTogglePitchAssist -= DefenderJoystickHandler_OnTogglePitchAssist;
            handler.OnToggleRollAssist -= DefenderJoystickHandler_OnToggleRollAssist;
            handler.OnToggleStationKeeping -= DefenderJoystickHandler_OnToggleStationKeeping;
            handler.OnPitchUp -= DefenderJoystickHandler_OnPitchUp;
            handler.OnPitchDown -= DefenderJoystickHandler_OnPitchDown;
            handler.OnPitchRollReset -= DefenderJoystickHandler_OnPitchRollReset;
            handler.OnAllAutosOff -= DefenderJoystickHandler_OnAllAutosOff;
            handler.OnSnapshot -= DefenderJoystickHandler_OnSnapshot;
            handler.OnCameraFocusIn -= DefenderJoystickHandler_OnFocusIn;
            handler.OnCameraFocusOut -= DefenderJoystickHandler_OnFocusOut;
            handler.OnCameraZoomIn -= DefenderJoystickHandler_OnCameraZoomIn;
            handler.OnCameraZoomOut -= DefenderJoystickHandler_OnCameraZoomOut;
        }

        /// <summary>
        /// Draws the base model first, then the frame inspection overlay on top.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            rovFrameInspectionManager.DrawGL(Glp);
        }

        /// <summary>
        /// Model path built from the install folder.
        /// </summary>
        protected override string GetModelPath()
        {
            return EUtil.GetInstallFolder() + "\\3D Models\\VideoRay Defender\\VideoRay Defender.3ds";
        }

        /// <summary>
        /// Ten panes, each carrying an enum id as int. Opening a pane passes that id to
        /// GetSettings.
        /// </summary>
        public override ViewDefinition[] GetViewDefinitions()
        {
            return new[]
            {
                new ViewDefinition(this, "Assisted Steering", (int)VRDefenderSetting.AssistedSteeringCombined, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Light and Camera Control", (int)VRDefenderSetting.LightAndCameraControl, DockState.DockLeftAutoHide),
                new ViewDefinition(this, "Go To Waypoint", (int)VRDefenderSetting.GoToWaypoint, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Follow Route", (int)VRDefenderSetting.FollowRoute, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Orbit", (int)VRDefenderSetting.Orbit, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Scan Wall", (int)VRDefenderSetting.ScanWall, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Sprint Nav Mini Initialize", (int)VRDefenderSetting.SprintNav, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Camera Control", (int)VRDefenderSetting.CameraControl, DockState.DockLeftAutoHide),
                new ViewDefinition(this, "Thruster Properties", (int)VRDefenderSetting.ThrusterProperties, DockState.DockLeftAutoHide),
                new ViewDefinition(this, "Mission Design", (int)VRDefenderSetting.MissionPlanner, DockState.DockRightAutoHide),
            };
        }

        /// <summary>
        /// Builds a new settings host for the given pane id on each call, wired to the shared
        /// controllerManager and mode state. Any id without a case returns null.
        /// </summary>
        public override Host GetSettings(int settings)
        {
            switch (settings)
            {
                case (int)VRDefenderSetting.AssistedSteeringCombined:
                    return new AssistedSteeringCombinedSettings(status,
                        controlState.ModeState,
                        controllerManager,
                        OnInitializeDepth,
                        OnInitializePositionClick,
                        turnCounterComputator);
                case (int)VRDefenderSetting.Tools:
                    return new ToolsSettings();
                case (int)VRDefenderSetting.GoToWaypoint:
                    return new GoToWaypointSettings(controlState.ModeState, controllerManager);
                case (int)VRDefenderSetting.FollowRoute:
                    return new FollowRouteSettings(controlState.ModeState, controllerManager);
                case (int)VRDefenderSetting.MissionPlanner:
                    return new MissionPlannerSettings(missionManager);
                case (int)VRDefenderSetting.Orbit:
                    return new OrbitSettings(this.controlState.ModeState, controllerManager);
                case (int)VRDefenderSetting.ScanWall:
                    return new ScanWallSettings(controlState.ModeState, ResetLocalPosition, controllerManager);
                case (int)VRDefenderSetting.ThrusterProperties:
                    return new ThrusterSpinDirectionSettings(rovFrame, rovFrameInspectionManager);
                case (int)VRDefenderSetting.CameraControl:
                    return new CameraControlForm(rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<DefenderCameraInstrument>(), cameraControl);
                case (int)VRDefenderSetting.SprintNav:
                    return new MobulaSprintNavSettings(controlState.ModeState, controllerManager);
            }

            return null;
        }

        /// <summary>
        /// Adds a green or red bulb for the vehicle link. If motors are not armed, a yellow bulb is
        /// added as well.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            if (defenderClient?.Connected ?? false)
            {
                tni.status_bulps.Add(StatusBulbs.Type.GreenDot, "ROV connected");
            }
            else
            {
                tni.status_bulps.Add(StatusBulbs.Type.RedDot, "ROV not connected");
            }

            if (!controlState.MotorState.Armed)
            {
                tni.status_bulps.Add(StatusBulbs.Type.YellowDot, "Motors not armed");
            }
        }

        /// <summary>
        /// Base data is serialized first, then the uri. When loading, the sensor payload identity
        /// is reapplied and the saved light state is passed to the joystick handler, if one exists.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeEUri(ref uri, "VideoRayDefenderUri");
            if (ser.IsLoading())
            {
                sensorListener?.SetPayloadIdentification(rovFrame.Payload.SensorPayload);
                JoystickHandler handler = GetJoystickHandler();
                handler?.InitializeSpecifics(new Dictionary<string, object>() {
                { "light_state", controlState.LightState }
                });
            }
        }
    }
}
