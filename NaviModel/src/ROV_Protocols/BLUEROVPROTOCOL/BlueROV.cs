/*
 * Connects to a BlueROV2 over MAVLink and drives it: it opens the transport, and only once the
 * transport reports a connection does it build the sender and receiver and set vehicle parameters.
 * It then probes the board type to pick the IMU and calibration setup. The base ROV loops call
 * MotorLoop, LightLoop and CommunicationLoop. The first two write thrust and light PWM values into
 * the shared PWMChannelHandler, and CommunicationLoop sends the handler's RcOverride each cycle.
 * Joystick events, settings views and serialization adjust that same state, and CleanUp zeroes the
 * outputs and restores servo parameters before releasing the link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.Utils;
using NaviModel.ROV_Controllers.Settings;
using NaviModel.ROV_Controllers.Settings.BlueROV_Settings;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL.MAVLink_Components;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.Controllers;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using PhotogrammetryUtils;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL
{
    internal class BlueROV : ROV
    {
        /// <summary>
        /// Parameter name sent as 0 during sender setup and cleanup, and as 0 or 1 by
        /// SetCameraStabilisationMode.
        /// </summary>
        public const string BlueROVParameterMountStabTilt = "MNT_STAB_TILT";
        /// <summary>
        /// Passed to the license dialog when the license check fails; it differs from both the type
        /// name "BlueROV" and the model name "Blue ROV".
        /// </summary>
        private const string ROVName = "BlueROV2";
        
        /// <summary>
        /// These three target bytes are static, so every BlueROV instance shares them; Serialize
        /// reads and writes them under their own keys.
        /// </summary>
        public static byte GlobalTargetComponent = 1;
        public static byte GlobalControlTarget = 1;

        public static byte GlobalTargetSystem = 1;
        /// <summary>
        /// One handler shared by all instances; it is passed to the CalibrationManager and to the
        /// sensor payload once an IMU has been identified.
        /// </summary>
        public static readonly APCalibrationParameterHandler CalibrationParameterHandler = new APCalibrationParameterHandler();
        /// <summary>
        /// Holds the PWM value for every channel; RcOverride built from it is what each
        /// SendRCOverride call transmits.
        /// </summary>
        private readonly PWMChannelHandler channelHandler;
        /// <summary>
        /// Stays null if its construction throws in InitializeCurrentLimiter, so most uses go
        /// through a null check.
        /// </summary>
        private CurrentLimiter currentLimiter;
        /// <summary>
        /// Transport, receiver and sender are rebuilt together: DisposeMavLink nulls all three, and
        /// InitializeMavLink creates them again.
        /// </summary>
        private MavLinkTransport transport;
        private MavLinkReceiver receiver;
        private MavLinkSender sender;

        /// <summary>
        /// Static so the type name can be read without an instance; GetTypeName returns the same
        /// string.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "BlueROV";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Started by the Tic call at the end of the constructor.
        /// </summary>
        private ROvClock rovClock = new ROvClock(40);

        public BlueROV()
        {
            // Reads the allowed ROV types from the application's startup path; without the BlueROV
            // flag the license dialog is shown, and construction still continues.
            Alvetro.AlvetroLock.MobulaRovTypes eMobulaRovTypes = Alvetro.AlvetroLock.GetAllowedMobulaRovType(Application.StartupPath);
            if (!eMobulaRovTypes.HasFlag(Alvetro.AlvetroLock.MobulaRovTypes.BlueROV))
            {
                ShowNonLegalROVTypeLicense(ROVName, true);
            }
            EModel.Name = "Blue ROV";
            InitializeCurrentLimiter();
            channelHandler = new PWMChannelHandler();
            controlState.LightState.Enabled = false;
            // Sender is still null here, so this only zeroes the PWM values held in
            // channelHandler; nothing is transmitted until a connection exists.
            ZeroOutRCOverride();
            rovClock.Tic();
        }

        private void InitializeBlueROVPayload()
        {
            // Asks for BRD_PWM_COUNT on a background retrieval and hands the result to
            // BoardTypeCallback; the 200 is passed through unchanged.
            BlueROVParameters.TryRetrieveThreaded("BRD_PWM_COUNT", 200, BoardTypeCallback);
        }

        /// <summary>
        /// Picks the sensor payload from the board's PWM count: a value of exactly 4 selects the
        /// Pixhawk payload, and any other received value selects the Navigator payload. If nothing
        /// arrives, the current payload and AttitudeHandler are left as they are.
        /// </summary>
        private void BoardTypeCallback(bool received, float parameterValue)
        {
            if (!received)
            {
                return;
            }
            if (parameterValue == 4f)
            {
                InitializePixhawkPayload();
            }
            else
            {
                InitializeNavigatorPayload();
            }
            AttitudeHandler.Dispose();
        }

        private void InitializePixhawkPayload()
        {
            // Clearing first leaves exactly one IMU in the payload, even when a connection is made
            // again.
            rovFrame.Payload.SensorPayload.ClearSensors();
            ROV_Frame_Information.Sensor_Information.Sensors.IMU imu = new PixhawkIMU();
            rovFrame.Payload.SensorPayload.AddSensor(imu);
            // The identification must be set before InitializeCalibrator, which returns without
            // doing anything while the receiver has no identification.
            receiver.SetBlueROVPixhawkPayloadIdentification();
            InitializeCalibrator();
        }

        private void InitializeNavigatorPayload()
        {
            rovFrame.Payload.SensorPayload.ClearSensors();
            ROV_Frame_Information.Sensor_Information.Sensors.IMU imu = new NavigatorIMU();
            rovFrame.Payload.SensorPayload.AddSensor(imu);
            receiver.SetBlueROVNavigatorPayloadIdentification();
            InitializeCalibrator();
        }

        /// <summary>
        /// Applies the shared calibration parameters only when a receiver exists and has identified
        /// its sensors; the payload methods call this after setting the identification.
        /// </summary>
        private void InitializeCalibrator()
        {
            if (receiver == null || !receiver.IsSensorIdentificationSet)
            {
                return;
            }
            rovFrame.Payload.SensorPayload.SetCalibrationParameters(CalibrationParameterHandler);
        }

        /// <summary>
        /// Any exception from building the limiter is swallowed, leaving currentLimiter null and
        /// its event unsubscribed.
        /// </summary>
        private void InitializeCurrentLimiter()
        {
            try
            {
                currentLimiter = new CurrentLimiter();
                currentLimiter.OnValueUpdated += CurrentLimiter_OnValueUpdated;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs the base initialization first and stops if it fails. It then starts MavLink and
        /// creates the CalibrationManager. Success depends on Exists, which at this point can pass
        /// only through the marker file or an already connected transport.
        /// </summary>
        public override bool InitializeComponents(bool isLoading)
        {
            if (!base.InitializeComponents(isLoading))
            {
                GlobalSingleton.LogError("Failed to initialize BlueROV as general ROV components was not initialized.");
                return false;
            }

            GlobalSingleton.LogMessage(@"Starting BlueROV initialization.");
            InitializeMavLink();
            calibrationManager = new CalibrationManager(rovFrame.Payload, CalibrationParameterHandler);

            if (!Exists())
            {
                GlobalSingleton.LogError("Failed to initialize BlueROV, as no ROV could be found.");
                return false;
            }
            GlobalSingleton.LogMessage(@"BlueROV initialization complete.");
            return true;
        }

        /// <summary>
        /// Disposing first nulls the old transport, so InitializeTransport always builds a fresh
        /// one and subscribes OnConnected to it.
        /// </summary>
        private void InitializeMavLink()
        {
            DisposeMavLink();
            GlobalSingleton.LogMessage(@"Initializing MavLink.");
            InitializeTransport();
        }

        private void InitializeTransport()
        {
            GlobalSingleton.LogMessage(@"Initializing transport");

            // The OnConnected handler is attached only when the transport is created here, so it
            // is never subscribed twice to one transport.
            if (transport == null)
            {
                transport = new MavLinkTransport();
                transport.OnConnected += Transport_OnConnected;
            }
            transport.Initialize();
            transport.BeginHeartbeating();
        }

        /// <summary>
        /// The order matters: the sender must exist before BlueROVParameters can retrieve the board
        /// type, and the receiver must exist before the board-type callback sets its sensor
        /// identification.
        /// </summary>
        private void Transport_OnConnected(object sender, EventArgs e)
        {
            SetMobulaRunningMutex(true);
            InitializeSender();
            InitializeReceiver();
            InitializeBlueROVPayload();
        }

        /// <summary>
        /// The sender is built on the current transport. The first messages it sends are a zeroed
        /// RC override for system 1, component 0 and a disarm command. After those it requests data
        /// streams, sets the manual-mode parameters, turns camera tilt stabilisation off, sends the
        /// frame configuration and reads SERVO13_FUNCTION.
        /// </summary>
        private void InitializeSender()
        {
            GlobalSingleton.LogMessage(@"Initializing sender");
            if (sender == null)
            {
                sender = new MavLinkSender(transport);
            }

            // Linking must come before InitializeBlueROVPayload, because the parameter retrieval
            // there goes through this sender.
            BlueROVParameters.LinkSender(sender);
            sender.SendRCOverride(new MAVLink.mavlink_rc_channels_override_t{ target_system = 1, target_component = 0 });
            sender.ArmDisarm(MavLinkSender.MotorState.Disarm);
            StartDataStream();
            InitializeGeneralArduSubParameters();
            sender.SetParam(BlueROVParameterMountStabTilt, 0, MAVLink.MAV_PARAM_TYPE.UINT8);
            sender.InitializeFrameConfig();
            sender.ReadParam("SERVO13_FUNCTION");
        }

        private void InitializeReceiver()
        {
            GlobalSingleton.LogMessage(@"Initializing receiver");
            if (receiver == null)
            {
                // The receiver writes into the shared status object and the frame's sensor
                // payload; it is created only once per transport lifetime.
                receiver = new MavLinkReceiver(transport, status, rovFrame.Payload.SensorPayload);
            }
        }

        private void InitializeGeneralArduSubParameters()
        {
            // Sets the joystick gain parameter to 1.0 as a 32-bit float before switching the
            // vehicle to manual mode.
            sender.SetParam("JS_GAIN_DEFAULT", 1.0f, MAVLink.MAV_PARAM_TYPE.REAL32);
            sender.SetManualMode();
        }

        /// <summary>
        /// Each call passes a stream number and a value to the sender exactly as written; three of
        /// the eight requests use 50.
        /// </summary>
        private void StartDataStream()
        {
            sender.RequestDataStream(1, 50);
            sender.RequestDataStream(2, 2);
            sender.RequestDataStream(3, 50);
            sender.RequestDataStream(6, 3);
            sender.RequestDataStream(8, 3);
            sender.RequestDataStream(10, 50);
            sender.RequestDataStream(11, 10);
            sender.RequestDataStream(12, 3);
        }

        /// <summary>
        /// Base setup runs first, then the helpers pin views and add the camera, its overlay and
        /// the map in this order.
        /// </summary>
        internal override void InitializeSetup()
        {
            base.InitializeSetup();
            ROVSetupHelper.PinProjectTreeAndPropertyView();
            ROVSetupHelper.AddCameraManager();
            ROVSetupHelper.AddBlueROVCamera(CameraName);
            ROVSetupHelper.AddBlueROVCameraOverlay(this);
            ROVSetupHelper.PinMapView();
        }

        private BlueROVLightInstrument GetLightWithId(int lightNumber)
        {
            // Single requires exactly one light with this number and throws if none or several
            // match; the joystick light handlers use FirstOrDefault and ignore a missing light
            // instead.
            return rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>().Single(instrument => instrument.LightNumber == lightNumber);
        }

        /// <summary>
        /// Forwards a limiter change to the allocator, keyed by the enum member's name; for
        /// example, MaxCurrentLimit is sent as the key "MaxCurrentLimit".
        /// </summary>
        private void CurrentLimiter_OnValueUpdated(CurrentLimiter.PowerUpdateType updateType, double update)
        {
            allocator.Update(updateType.ToString(), update);
        }

        /// <summary>
        /// After the base handling, and only when enable is true, the light found by
        /// GetInstrumentOfType is turned off. When lights are disabled, LightLoop zeroes them on
        /// each cycle instead.
        /// </summary>
        protected override void EnableDisableLights(bool enable)
        {
            base.EnableDisableLights(enable);
            if (enable)
            {
                rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<BlueROVLightInstrument>().TurnOff();
            }
        }

        /// <summary>
        /// Moves the pitch reference down by one unit from its current value, so a reference of 10
        /// becomes 9.
        /// </summary>
        private void BlueROVJoystickHandler_OnPitchDown(object sender, EventArgs e)
        {
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, controlState.ModeState.PitchReference - 1);
        }

        private void BlueROVJoystickHandler_OnPitchUp(object sender, EventArgs e)
        {
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, controlState.ModeState.PitchReference + 1);
        }

        /// <summary>
        /// Uses the current mode flag to decide the direction: station keeping on removes the
        /// complex controller, and off adds a StationKeepingController.
        /// </summary>
        private void BlueROVJoystickHandler_OnToggleStationKeeping(object sender, EventArgs e)
        {
            if (controlState.ModeState.StationKeepingOn)
            {
                controllerManager.RemoveComplexController();
                return;
            }
            controllerManager.AddComplexController<StationKeepingController>();
        }

        /// <summary>
        /// Toggles the roll controller by the RollAssistOn flag; the pitch toggle below follows the
        /// same pattern with PitchAssistOn.
        /// </summary>
        private void BlueROVJoystickHandler_OnToggleRollAssist(object sender, EventArgs e)
        {
            if (controlState.ModeState.RollAssistOn)
            {
                controllerManager.RemoveBasicController(BasicControllerType.Roll);
                return;
            }
            controllerManager.AddBasicController(BasicControllerType.Roll);
        }

        private void BlueROVJoystickHandler_OnTogglePitchAssist(object sender, EventArgs e)
        {
            if (controlState.ModeState.PitchAssistOn)
            {
                controllerManager.RemoveBasicController(BasicControllerType.Pitch);
                return;
            }
            controllerManager.AddBasicController(BasicControllerType.Pitch);
        }

        /// <summary>
        /// Unlike the on, dim and brighten handlers, turning a light off does not check
        /// LightState.Enabled, so it works even while lights are disabled.
        /// </summary>
        private void BlueROVJoystickHandler_OnLightOff(int lightNumber)
        {
            BlueROVLightInstrument blueROVLightInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>()
                .Where(light => light.LightNumber == lightNumber)
                .FirstOrDefault();
            if (blueROVLightInstrument == null)
            {
                return;
            }
            blueROVLightInstrument.TurnOff();
        }

        private void BlueROVJoystickHandler_OnLightOn(int lightNumber)
        {
            // While lights are disabled the press is ignored; a light number with no matching
            // instrument is ignored as well.
            if (!controlState.LightState.Enabled)
            {
                return;
            }
            BlueROVLightInstrument blueROVLightInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>()
                .Where(light => light.LightNumber == lightNumber)
                .FirstOrDefault();
            if (blueROVLightInstrument == null)
            {
                return;
            }
            blueROVLightInstrument.TurnOn();
        }

        private void BlueROVJoystickHandler_OnLightDown(int lightNumber)
        {
            if (!controlState.LightState.Enabled)
            {
                return;
            }
            BlueROVLightInstrument blueROVLightInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>()
                .Where(light => light.LightNumber == lightNumber)
                .FirstOrDefault();
            if (blueROVLightInstrument == null)
            {
                return;
            }
            blueROVLightInstrument.Dim();
        }

        private void BlueROVJoystickHandler_OnLightUp(int lightNumber)
        {
            if (!controlState.LightState.Enabled)
            {
                return;
            }
            BlueROVLightInstrument blueROVLightInstrument = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>()
                .Where(light => light.LightNumber == lightNumber)
                .FirstOrDefault();
            if (blueROVLightInstrument == null)
            {
                return;
            }
            blueROVLightInstrument.Brighten();
        }

        /// <summary>
        /// startManip is true to start moving and false to stop; the direction is fixed by which
        /// event fired.
        /// </summary>
        private void BlueROVJoystickHandler_OnManipOpen(bool startManip)
        {
            SetManipPWM(startManip, true);
        }

        private void BlueROVJoystickHandler_OnManipClose(bool startManip)
        {
            SetManipPWM(startManip, false);
        }

        /// <summary>
        /// A true startTilt turns on continuous tilting, which HandleSmoothCameraTilt carries on
        /// each communication cycle; false stops it after one step.
        /// </summary>
        private void BlueROVJoystickHandler_OnCameraTiltUp(bool startTilt)
        {
            TiltCamera(startTilt, true);
        }

        private void BlueROVJoystickHandler_OnCameraTiltDown(bool startTilt)
        {
            TiltCamera(startTilt, false);
        }

        /// <summary>
        /// When armed, the controllers compute a wrench and the allocator applies it, then the
        /// actuator frame's thrust is written out. When disarmed, the thrust channels are written
        /// as zero.
        /// </summary>
        protected override void MotorLoop(bool armed)
        {
            if (armed)
            {
                Compute6DoFControl();
                SetThrustPWM(false);
                return;
            }
            SetThrustPWM(true);
        }

        /// <summary>
        /// Function that converts quaternions to a euler rotation matrix.
        /// </summary>
        /// <returns>Rotation matrix</returns>
        private EMatrix Quaternion2Rotation(EMatrix quaternion)
        {
            // The quaternion is read as a 4x1 column in the order w, x, y, z and divided by its
            // length. An input of (2, 0, 0, 0) becomes (1, 0, 0, 0), which gives the identity
            // matrix.
            double w = quaternion[0, 0];
            double x = quaternion[1, 0];
            double y = quaternion[2, 0];
            double z = quaternion[3, 0];
            EMatrix quat = quaternion / Math.Sqrt((w * w) + (x * x) + (y * y) + (z * z));
            double qr = quat[0, 0];
            double qi = quat[1, 0];
            double qj = quat[2, 0];
            double qk = quat[3, 0];
            // This is the standard rotation matrix of a unit quaternion; the entries are listed in
            // the order of its three rows.
            return new EMatrix(3, 3)
            {
                qr*qr + qi*qi - qj*qj - qk*qk, 2.0*(qi*qj - qr*qk), 2.0*(qi*qk + qr*qj),
                2.0*(qi*qj + qr*qk), qr*qr - qi*qi + qj*qj - qk*qk, 2.0*(qj*qk - qr*qi),
                2.0*(qi*qk - qr*qj), 2.0*(qj*qk + qr*qi), qr*qr - qi*qi - qj*qj + qk*qk,
            };
        }

        /// <summary>
        /// Extracts three angles from a 3x3 rotation matrix. heading comes from element [2,0] and
        /// lies in [-π/2, π/2] because the second Atan2 argument is a non-negative square root. For
        /// the identity matrix all three angles are 0. The result is a column ordered attitude,
        /// heading, bank.
        /// </summary>
        public static EMatrix EulerAnglesFromRotation(EMatrix rotation)
        {
            double heading = Math.Atan2(-rotation[2, 0], Math.Sqrt(rotation[0, 0] * rotation[0, 0] + rotation[1, 0] * rotation[1, 0]));
            // Both arguments are divided by the same cosine, which is not negative for this
            // heading range, so the division does not change the quadrant Atan2 picks; at heading
            // ±π/2 the cosine is zero.
            double attitude = Math.Atan2(rotation[2, 1] / Math.Cos(heading), rotation[2, 2] / Math.Cos(heading));
            double bank = Math.Atan2(rotation[1, 0] / Math.Cos(heading), rotation[0, 0] / Math.Cos(heading));

            return new EMatrix(3, 1)
            {
                {attitude},
                {heading},
                {bank}
            };
        }

        /// <summary>
        /// The joystick state must be passed in before GetWrench so the wrench reflects this
        /// cycle's stick input.
        /// </summary>
        private void Compute6DoFControl()
        {
            controllerManager.UpdateJoystickInput(gamepadState);
            EMatrix wrench = controllerManager.GetWrench();
            allocator.Apply(wrench);
        }

        /// <summary>
        /// Zeroes every instrument of type T and writes each one's PWM into channelHandler; a null
        /// or empty list does nothing.
        /// </summary>
        private void ZeroOutInstrumentsPWM<T>() where T : BaseInstrument
        {
            List<T> instruments = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<T>();
            if (instruments == null)
            {
                return;
            }
            if (!instruments.Any())
            {
                return;
            }
            foreach (T instrument in instruments)
            {
                instrument.ZeroOut();
                channelHandler.SetChannelPWM(instrument);
            }
        }

        /// <summary>
        /// Single-instrument version: it zeroes only the instrument GetInstrumentOfType returns and
        /// skips if none exists.
        /// </summary>
        private void ZeroOutInstrumentPWM<T>() where T : BaseInstrument
        {
            BaseInstrument instrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<T>();
            if (instrument == null)
            {
                return;
            }
            instrument.ZeroOut();
            channelHandler.SetChannelPWM(instrument);
        }

        /// <summary>
        /// The flag is passed on to the channel handler: true writes zeroed thrust for the actuator
        /// frame, false writes the actuator frame's current thrust.
        /// </summary>
        private void SetThrustPWM(bool zeroOutThrust)
        {
            if (zeroOutThrust)
            {
                channelHandler.SetChannelPWM(rovFrame.ActuatorFrame, true);
                return;
            }
            channelHandler.SetChannelPWM(rovFrame.ActuatorFrame, false);
        }

        /// <summary>
        /// Takes one tilt step in the given direction and stores its PWM. It then sets
        /// UseSmoothTilt to startTilt, which decides whether HandleSmoothCameraTilt keeps tilting.
        /// </summary>
        public void TiltCamera(bool startTilt, bool tiltUp)
        {
            BlueROVCameraInstrument instrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<BlueROVCameraInstrument>();
            if (instrument == null)
            {
                return;
            }
            instrument.Tilt(tiltUp);
            channelHandler.SetChannelPWM(instrument);

            if (startTilt)
            {
                instrument.UseSmoothTilt = true;
                return;
            }
            instrument.UseSmoothTilt = false;
        }

        /// <summary>
        /// Starting opens or closes depending on openManip, and releasing always stops; either way
        /// the new PWM goes into channelHandler and is sent on the next communication cycle.
        /// </summary>
        public void SetManipPWM(bool startManip, bool openManip)
        {
            BlueROVManipulatorInstrument instrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<BlueROVManipulatorInstrument>();
            if (instrument == null)
            {
                return;
            }
            if (startManip)
            {
                if (openManip)
                {
                    instrument.Open();
                }
                else
                {
                    instrument.Close();
                }
            }
            else
            {
                instrument.Stop();
            }
            channelHandler.SetChannelPWM(instrument);
        }

        /// <summary>
        /// While lights are disabled, every light is zeroed and written out on each cycle; while
        /// enabled, each light's current value is written out.
        /// </summary>
        protected override void LightLoop(bool enabled)
        {
            if (!enabled)
            {
                List<BlueROVLightInstrument> lightInstruments = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>();
                foreach (BlueROVLightInstrument lightInstrument in lightInstruments)
                {
                    lightInstrument.ZeroOut();
                    channelHandler.SetLightPWM(lightInstrument);
                }
                return;
            }
            List<BlueROVLightInstrument> lights = rovFrame.Payload.InstrumentPayload.GetInstrumentsOfType<BlueROVLightInstrument>();
            foreach (BlueROVLightInstrument light in lights)
            {
                channelHandler.SetLightPWM(light);
            }
        }

        /// <summary>
        /// The smooth tilt step runs before sending, so its PWM goes out in the same cycle. Before
        /// a connection exists the sender is null and nothing is sent. armed and enabled are not
        /// used here.
        /// </summary>
        protected override void CommunicationLoop(bool armed, bool enabled)
        {
            HandleSmoothCameraTilt();
            sender?.SendRCOverride(channelHandler.RcOverride);
        }

        /// <summary>
        /// Continues a held tilt by calling the parameterless Tilt each cycle while UseSmoothTilt
        /// is set, and writes the result into channelHandler.
        /// </summary>
        private void HandleSmoothCameraTilt()
        {
            BlueROVCameraInstrument instrument = rovFrame.Payload.InstrumentPayload.GetInstrumentOfType<BlueROVCameraInstrument>();
            if (instrument == null)
            {
                return;
            }
            if (!instrument.UseSmoothTilt)
            {
                return;
            }
            instrument.Tilt();
            channelHandler.SetChannelPWM(instrument);
        }

        /// <summary>
        /// Sends 1 for on and 0 for off; this needs a sender, which exists only after the transport
        /// has connected.
        /// </summary>
        public void SetCameraStabilisationMode(bool on)
        {
            sender.SetParam(BlueROVParameterMountStabTilt, on ? 1 : 0, MAVLink.MAV_PARAM_TYPE.UINT8);
        }

        public bool Exists()
        {
            // Counts the ROV as present if a BlueROV2.txt file sits two folders above the install
            // folder, or if the transport is connected. On success the running mutex is set.
            if (!File.Exists(Path.GetFullPath(Path.Combine(EUtil.GetInstallFolder(), @"..\..\BlueROV2.txt"))) && !transport.Connected)
            {
                return false;
            }
            SetMobulaRunningMutex(true);
            return true;

        }

        /// <summary>
        /// On disarm, all outputs are zeroed and the override is sent before the disarm command, so
        /// the last PWM values the vehicle receives are neutral. The base method runs last in both
        /// cases.
        /// </summary>
        public override void ArmDisarmMotors(bool arm)
        {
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

        /// <summary>
        /// Zeroes thrust, all lights, the camera and the manipulator in channelHandler, then sends
        /// the result when a sender exists.
        /// </summary>
        private void ZeroOutRCOverride()
        {
            if (DebugMode)
            {
                GlobalSingleton.LogMessage("[Debug_ZORC]\tZero'ing out PWM");
            }
            SetThrustPWM(true);
            ZeroOutInstrumentsPWM<BlueROVLightInstrument>();
            ZeroOutInstrumentPWM<BlueROVCameraInstrument>();
            ZeroOutInstrumentPWM<BlueROVManipulatorInstrument>();
            sender?.SendRCOverride(channelHandler.RcOverride);
        }

        /// <summary>
        /// Shuts down in order: it zeroes outputs, disarms and detaches the limiter event. While
        /// the sender still has a transport it resets tilt stabilisation, sends the zeroed override
        /// and writes SERVO1 to SERVO8 and SERVO10 and SERVO11 function values. Only then does it
        /// release MavLink and stop the ROV loop.
        /// </summary>
        protected override void CleanUp()
        {
            ZeroOutRCOverride();
            ArmDisarmMotors(false);
            if (currentLimiter != null)
            {
                currentLimiter.OnValueUpdated -= CurrentLimiter_OnValueUpdated;
            }
            if (sender != null)
            {
                sender.SetParam(BlueROVParameterMountStabTilt, 0, MAVLink.MAV_PARAM_TYPE.UINT8);
                sender.SendRCOverride(channelHandler.RcOverride);
                sender.SetParam("SERVO1_FUNCTION", 33f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO2_FUNCTION", 34f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO3_FUNCTION", 35f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO4_FUNCTION", 36f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO5_FUNCTION", 37f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO6_FUNCTION", 38f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO7_FUNCTION", 39f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO8_FUNCTION", 40f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO10_FUNCTION", 0f, MAVLink.MAV_PARAM_TYPE.INT8);
                sender.SetParam("SERVO11_FUNCTION", 0f, MAVLink.MAV_PARAM_TYPE.INT8);
            }
            DisposeMavLink();
            StopROVLoop();
        }

        /// <summary>
        /// The receiver and transport are disposed and the OnConnected handler is detached. The
        /// sender is only released; setting it to null makes InitializeSender build a new one bound
        /// to the next transport.
        /// </summary>
        private void DisposeMavLink()
        {
            if (receiver != null)
            {
                receiver.Dispose();
            }

            if (transport != null)
            {
                transport.OnConnected -= Transport_OnConnected;
            }

            if (transport != null)
            {
                transport.Dispose();
            }

            transport = null;
            receiver = null;
            sender = null;
        }

        public override bool ShouldDisplayChannelMapper()
        {
            return true;
        }

        /// <summary>
        /// When serialize is true the frame is built with no arguments; otherwise it is named after
        /// this class, "BlueROV".
        /// </summary>
        protected override void InitializeROVFrame(bool serialize)
        {
            if (serialize)
            {
                rovFrame = new BlueROVFrame();
                return;
            }
            rovFrame = new BlueROVFrame(typeof(BlueROV).Name);
        }

        protected override void InitializeJoystickHandler()
        {
            ROV.JoystickHandler = new BlueROVJoystickHandler();
        }

        /// <summary>
        /// The cast relies on InitializeJoystickHandler having installed a BlueROVJoystickHandler;
        /// with any other handler the "as" cast yields null. UnsubscribeJoystickEvents must detach
        /// the same thirteen handlers.
        /// </summary>
        protected override void SubscribeJoystickEvents() 
        {
            base.SubscribeJoystickEvents();
            BlueROVJoystickHandler blueROVJoystickHandler = ROV.JoystickHandler as BlueROVJoystickHandler;
            blueROVJoystickHandler.OnCameraTiltDown += BlueROVJoystickHandler_OnCameraTiltDown;
            blueROVJoystickHandler.OnCameraTiltUp += BlueROVJoystickHandler_OnCameraTiltUp;
            blueROVJoystickHandler.OnManipClose += BlueROVJoystickHandler_OnManipClose;
            blueROVJoystickHandler.OnManipOpen += BlueROVJoystickHandler_OnManipOpen;
            blueROVJoystickHandler.OnLightUp += BlueROVJoystickHandler_OnLightUp;
            blueROVJoystickHandler.OnLightDown += BlueROVJoystickHandler_OnLightDown;
            blueROVJoystickHandler.OnLightOn += BlueROVJoystickHandler_OnLightOn;
            blueROVJoystickHandler.OnLightOff += BlueROVJoystickHandler_OnLightOff;
            blueROVJoystickHandler.OnTogglePitchAssist += BlueROVJoystickHandler_OnTogglePitchAssist;
            blueROVJoystickHandler.OnToggleRollAssist += BlueROVJoystickHandler_OnToggleRollAssist;
            blueROVJoystickHandler.OnToggleStationKeeping += BlueROVJoystickHandler_OnToggleStationKeeping;
            blueROVJoystickHandler.OnPitchUp += BlueROVJoystickHandler_OnPitchUp;
            blueROVJoystickHandler.OnPitchDown += BlueROVJoystickHandler_OnPitchDown;
        }

        /// <summary>
        /// Mirrors SubscribeJoystickEvents one for one; a handler added there and not removed here
        /// stays attached to the shared static joystick handler.
        /// </summary>
        protected override void UnsubscribeJoystickEvents() 
        {
            base.UnsubscribeJoystickEvents();
            BlueROVJoystickHandler blueROVJoystickHandler = ROV.JoystickHandler as BlueROVJoystickHandler;
            blueROVJoystickHandler.OnCameraTiltDown -= BlueROVJoystickHandler_OnCameraTiltDown;
            blueROVJoystickHandler.OnCameraTiltUp -= BlueROVJoystickHandler_OnCameraTiltUp;
            blueROVJoystickHandler.OnManipClose -= BlueROVJoystickHandler_OnManipClose;
            blueROVJoystickHandler.OnManipOpen -= BlueROVJoystickHandler_OnManipOpen;
            blueROVJoystickHandler.OnLightUp -= BlueROVJoystickHandler_OnLightUp;
            blueROVJoystickHandler.OnLightDown -= BlueROVJoystickHandler_OnLightDown;
            blueROVJoystickHandler.OnLightOn -= BlueROVJoystickHandler_OnLightOn;
            blueROVJoystickHandler.OnLightOff -= BlueROVJoystickHandler_OnLightOff;
            blueROVJoystickHandler.OnTogglePitchAssist -= BlueROVJoystickHandler_OnTogglePitchAssist;
            blueROVJoystickHandler.OnToggleRollAssist -= BlueROVJoystickHandler_OnToggleRollAssist;
            blueROVJoystickHandler.OnToggleStationKeeping -= BlueROVJoystickHandler_OnToggleStationKeeping;
            blueROVJoystickHandler.OnPitchUp -= BlueROVJoystickHandler_OnPitchUp;
            blueROVJoystickHandler.OnPitchDown -= BlueROVJoystickHandler_OnPitchDown;
        }

        /// <summary>
        /// Draws the base model first, then the frame inspection overlay on top.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            rovFrameInspectionManager.DrawGL(Glp);
        }

        protected override string GetModelPath()
        {
            return EUtil.GetInstallFolder() + @"\3D Models\BlueROV2\BlueROV2.3DS";
        }

        /// <summary>
        /// Opens the mapper for the BlueROV the data model returns as selectable; if there is none,
        /// it does nothing.
        /// </summary>
        public static void OnOpenChannelMapper()
        {
            BlueROV selectedROV = GlobalSingleton.DataModel.getSelectable<BlueROV>();
            if (selectedROV == null)
            {
                return;
            }
            selectedROV.OpenChannelMapper();
        }

        /// <summary>
        /// Shows the channel mapper as a modal dialog over this ROV's actuator frame and payload.
        /// </summary>
        public void OpenChannelMapper()
        {
            ChannelMapperSettings channelMapperSettings = new ChannelMapperSettings(rovFrame.ActuatorFrame, rovFrame.Payload);
            channelMapperSettings.ShowDialog();
        }

        /// <summary>
        /// The number in each definition is the BlueROVSetting value that GetSettings switches on;
        /// for example, "IMU Calibration" uses 25, which maps to IMUCalibration.
        /// </summary>
        public override ViewDefinition[] GetViewDefinitions()
        {
            return new ViewDefinition[]
            {
                new ViewDefinition(this, "Assisted Steering", 1, DockState.DockRightAutoHide),
                new ViewDefinition(this, "Go to waypoint", 16, DockState.DockRightAutoHide), 
                new ViewDefinition(this, "Follow route", 17, DockState.DockRightAutoHide), 
                new ViewDefinition(this, "Orbit", 18, DockState.DockRightAutoHide), 
                new ViewDefinition(this, "Scan Wall", 14, DockState.DockRightAutoHide), 
                new ViewDefinition(this, "Sprint Nav Mini Initialize", 28, DockState.DockRightAutoHide), 
                new ViewDefinition(this, "IMU Calibration", 25, DockState.DockLeftAutoHide),
                new ViewDefinition(this, "Light", 2, DockState.DockLeftAutoHide), 
                new ViewDefinition(this, "Frame Selection", 3, DockState.DockLeftAutoHide), 
                new ViewDefinition(this, "Thruster properties", 8, DockState.DockLeftAutoHide)
            };
        }

        /// <summary>
        /// Converts the view number to BlueROVSetting and builds the matching settings host.
        /// Numbers with no case, such as 4 (LoadNormalSetup), return null. LightControl needs
        /// exactly one light with number 1 and one with number 2, because GetLightWithId uses
        /// Single.
        /// </summary>
        public override Host GetSettings(int settings)
        {
            switch ((BlueROVSetting)settings)
            {
                case BlueROVSetting.AssistedSteering:
                    return new AssistedSteeringCombinedSettings(status,
                        controlState.ModeState,
                        controllerManager,
                        OnInitializeDepth,
                        OnInitializePositionClick,
                        turnCounterComputator);
                case BlueROVSetting.GoToWaypoint:
                    return new GoToWaypointSettings(controlState.ModeState, controllerManager);
                case BlueROVSetting.FollowRoute:
                    return new FollowRouteSettings(controlState.ModeState, controllerManager);
                case BlueROVSetting.Orbit:
                    return new OrbitSettings(controlState.ModeState, controllerManager);
                case BlueROVSetting.ScanWall:
                    return new ScanWallSettings(controlState.ModeState, ResetLocalPosition, controllerManager);
                case BlueROVSetting.LightControl:
                    return new NaviModel.ROV_Controllers.Settings.LightSettings(channelHandler, GetLightWithId(1), GetLightWithId(2));
                case BlueROVSetting.FrameSelection:
                    return new ThrusterFrameSelectionSettings((BlueROVFrame) rovFrame);
                case BlueROVSetting.ThrusterRotation:
                    return new ThrusterSpinDirectionSettings((BlueROVFrame)rovFrame, rovFrameInspectionManager);
                case BlueROVSetting.IMUCalibration:
                    return new IMUCalibrationSettings(calibrationManager);
                case BlueROVSetting.KalmanTuning:
                    return new KalmanTuningSettings(AHRSKalman);
                case BlueROVSetting.SprintNav:
                    return new MobulaSprintNavSettings(controlState.ModeState, controllerManager);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Numeric values are fixed because GetViewDefinitions passes them as plain integers;
        /// renumbering a member changes which view opens which settings.
        /// </summary>
        private enum BlueROVSetting
        {
            AssistedSteering = 1, 
            LightControl	= 2, 
            FrameSelection	= 3, 
            LoadNormalSetup	= 4, 
            LoadHeavySetup	= 5, 
            ManualControl	= 6,
            Utility			= 7, 
            ThrusterRotation = 8, 
            AutomatedControl	= 9, 
            ManualOrbit	= 10, 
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
            SprintNav = 28
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            // Chooses a green or red bulb from the Connected property, which is false when there
            // is no transport.
            if (Connected)
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.Green, "ROV connected");
            }
            else
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.Red, "ROV not connected");
            }
        }

        private bool Connected
        {
            get
            {
                // Safe to read at any time: it is false while transport is null, for example
                // before initialization or after DisposeMavLink.
                return transport != null && transport.Connected;
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The limiter's grid rows appear only if its construction succeeded; the Connected row
            // is read-only.
            currentLimiter?.GetDynamicGrid(dgc);
            dgc.addBool("ROV Connected", "Connected", "Indicates whether an active connection exists to the ROV.").setReadOnly(true);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Each target byte is read or written under its key with 1 as the third argument;
            // because the fields are static, loading one ROV changes them for every instance.
            ser.SerializeByte(ref GlobalTargetSystem, "GLOBAL_TARGET_SYSTEM", 1);
            ser.SerializeByte(ref GlobalTargetComponent, "GLOBAL_TARGET_COMPONENT", 1);
            ser.SerializeByte(ref GlobalControlTarget, "GLOBAL_CONTROL_TARGET", 1);
            currentLimiter?.Serialize(ser);
            // After loading, both limits are passed to the allocator through the limiter's update
            // handler, so the allocator matches the loaded values.
            if (ser.IsLoading())
            {
                CurrentLimiter_OnValueUpdated(CurrentLimiter.PowerUpdateType.CurrentRateLimit, currentLimiter.CurrentRateLimit);
                CurrentLimiter_OnValueUpdated(CurrentLimiter.PowerUpdateType.MaxCurrentLimit, currentLimiter.MaxCurrentLimit);
            }
        }

    }
}
