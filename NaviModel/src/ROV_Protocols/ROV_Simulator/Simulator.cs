/*
 * Simulates an ROV in process, in place of real hardware. The constructor kills any leftover
 * simulator processes and starts a new one, sets up the talker and listener, fills the rigid-body
 * parameters and builds the SE3 integrator with a level handler and mission manager. On every
 * motor tick, SetThrustPWM takes the thrust values and integrates the physics over one sample time
 * in fixed substeps. When armed, those values come from the controller manager and allocator; when
 * disarmed, idle values are used. The result goes into the shared status object. While the
 * listener is receiving, a copy shifted by the stored depth and heading offsets is also built, and
 * the communication loop sends it through the talker.
 */
using System.Threading;
using Alvetro.Common.MGeometry;
using SelroNor;
using NaviModel.ROV_Controllers.Settings;
using NaviModel.ROV_Controllers.Settings.BlueROV_Settings;
using NaviModel.ROV_Protocols.Controllers;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Alvetro.Common.ESerializer;
using static SelroNor.AutoForm;
using CaltaTec;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using MissionDesigner;
using NaviModel.ROV_Controllers.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    /// <summary>
    /// ROV subclass whose motion comes from the SE3 integrator instead of a vehicle link; joystick
    /// events and settings panels act on the inherited controllerManager and controlState.
    /// </summary>
    internal class Simulator : ROV
    {
        #region External methods

        /// <summary>
        /// Win32 call; StartSimulatorPrograms passes 0 as nCmdShow, which hides the window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion

        #region Private Properties

        /// <summary>
        /// Integrator whose state is advanced in SetThrustPWM and reseeded by InitializeState,
        /// ResetSimulation and the position dialog.
        /// </summary>
        private SimulatorSE3 simulator;

        /// <summary>
        /// Filled by InitializeBlueROV2Parameters, given to SimulatorSE3 at construction and again
        /// on ResetSimulation, and exposed through GetDynamicGrid.
        /// </summary>
        private ROVParameters parameters = new ROVParameters();
        /// <summary>
        /// Sends simulatedPhysicsPose on every CommunicationLoop call.
        /// </summary>
        private readonly ITalker talker = new MobulaDDSSimulatorTalker();
        /// <summary>
        /// Suffix appended to the install folder plus environment name to locate the simulator
        /// executable.
        /// </summary>
        private const string GameExecutableAbsPath = "\\ALVETROSimulator.exe";
        private const string TalkerScriptExecutableAbsPath = "\\bin\\HelloDrone.exe";
        /// <summary>
        /// Pose in the offset frame; it is refreshed only while the listener is receiving, and read
        /// by the talker and the position dialog.
        /// </summary>
        private SimulatedPhysicsPose simulatedPhysicsPose;
        private System.Random random = new Random();
        private LevelHandler levelHandler;

        /// <summary>
        /// Hides the inherited ROVName constant with the simulator's own display name.
        /// </summary>
        private new const string ROVName = "BlueROV2 Simulator";

        private ushort[] thrusters;

        /// <summary>
        /// Depth passed to InitializeState; it is subtracted from the world depth before the pose
        /// is handed to the talker.
        /// </summary>
        private double downOffset;

        private MissionManager missionManager;

        /// <summary>
        /// Written into every thrust entry when the motors are disarmed, and into every element
        /// returned by GetThrustersOfSize.
        /// </summary>
        private const ushort ThrustersIdlePWMValue = 1500;

        /// <summary>
        /// Ids passed as ints to ViewDefinition and cast back in GetSettings; numbering starts at 1
        /// and rises by one per member.
        /// </summary>
        private enum SimulatorSetting
        {
            AssistedSteering = 1, LightControl, FrameSelection, LoadNormalSetup, LoadHeavySetup, ManualControl, Utility, ThrusterRotation,
            AutomatedControl, ManualOrbit, Tools, StepID, Camera3DOF, ScanWall, AlarmParameters, GoToWaypoint, FollowRoute, Orbit, ScanWallTD,
            VertScanWall, OrbitalScan, IMUCalibration, LevelLoading, MissionPlanner, GoToWaypoint3d, SprintNav
        };

        /// <summary>
        /// Its IsReceivingData flag chooses, in SetThrustPWM, whether only status is updated or the
        /// talker pose as well.
        /// </summary>
        private readonly IListener listener;

        /// <summary>
        /// Set by UpdateCollisionInfo and consumed by the first integration substep of the next
        /// tick only.
        /// </summary>
        private CollisionInfo collisionInfo = null;
        private const double MaxAltitude = 10;

        /// <summary>
        /// Northing and easting offsets are set by InitializeState and the position dialog; depth
        /// and heading offsets shape the pose sent to the talker.
        /// </summary>
        private double northingOffset;
        private double eastingOffset;
        private double headingOffset;
        #endregion

        #region ROV Base Constructor

        public Simulator()
        {
            EModel.Name = "Simulator";
            // Leftover simulator processes are killed first, so the start call below does not
            // detect an old window; that call blocks until a matching process has a window.
            KillSimulatorPrograms();
            // Passing false leaves the simulator window visible instead of hiding it.
            StartSimulatorPrograms("Simulator", false);
            IsSimulator = true;
            PositionHandler.Handle(status, controlState.InstrumentState);
            controlState.MotorState.Armed = false;
            controlState.MotorState.Armed = true;
            // Talker and listener are both initialised with 0 before any pose is sent or received.
            talker.Initialize(0);
            listener = new MobulaDDSSimulatorListener();
            listener.Initialize(0);
            simulatedPhysicsPose = new SimulatedPhysicsPose();
            InitializeBlueROV2Parameters();
            // Built only after InitializeBlueROV2Parameters, because the parameters are read at
            // construction.
            simulator = new SimulatorSE3(parameters);
            simulatedPhysicsPose = new SimulatedPhysicsPose();
            missionManager = new MissionManager(controllerManager);
            // Starts at the origin with zero heading; downOffset still holds its default of 0 here
            // because InitializeState has not run.
            simulator.InitializeCurrentState(0, 0, downOffset, 0);
            // The lambda routes level loading through InitializeState, so a loaded level also
            // records the offsets used for the talker pose.
            levelHandler = new LevelHandler(simulator, ArmDisarmMotors, (northing, easting, depth, heading)=>InitializeState(northing, easting, depth, heading ));
            thrusters = new ushort[8];
        }

        #endregion

        /// <summary>
        /// Re-applies the parameters before resetting, so changes made to the parameter object
        /// since construction take effect in the new run.
        /// </summary>
        public void ResetSimulation()
        {
            simulator.SetParameters(parameters);
            simulator.ResetSimulation();
        }

        /// <summary>
        /// Stores the offsets before seeding the integrator; UpdateSimulatorPhysicsObject later
        /// removes them from the pose given to the talker.
        /// </summary>
        public void InitializeState(double northing, double easting, double depth, double heading)
        {
            northingOffset = northing;
            eastingOffset = easting;
            downOffset = depth;
            headingOffset = heading;
            simulator.InitializeCurrentState(northing, easting, depth, heading);
        }

        #region Load and process external software

        /// <summary>
        /// If the executable does not exist, this method will fail. I.e.
        /// it will not crash, but will fail silently. If you want it to work,
        /// make sure that you download the simulator.
        /// This method will also deliberately sleep for 5 seconds to wait for the
        /// programs to start. Please notice that if you have your own sleeping
        /// in your main program, you might end up with sleeping twice.
        /// </summary>
        public static void StartSimulatorPrograms(string environmetName = "Simulator", bool startAsABackgroundProcess = true)
        {
            string installFolder = EUtil.GetInstallFolder();
            // With install folder F and environment "Simulator", the path becomes
            // F\Simulator\ALVETROSimulator.exe.
            string gameAbsPath = installFolder + "\\" + environmetName + GameExecutableAbsPath;
            // The loop below keeps polling the process list until it contains at least one process
            // whose main window handle is non-zero. If no matching process ever appears, the loop
            // never ends and the calling thread hangs.
            if (File.Exists(gameAbsPath))
            {
                EProcess.Start(gameAbsPath);
                Thread.Sleep(5000);
                // Starts empty so the polling loop runs at least once.
                Process[] processes = new Process[] { };
                while (processes.Where(p => p.MainWindowHandle != IntPtr.Zero).Count() == 0)
                {
                    // Matching is by substring, so any process whose name contains one of these
                    // strings is collected.
                    processes = Process.GetProcesses().Where(p => p.ProcessName.Contains("ALVETROSimulator-Win64-Shipping") || p.ProcessName.Contains("ALVETROSimulator") || p.ProcessName.Contains("Blocks-Win64-Shipping") ).ToArray();
                }

                // Only with startAsABackgroundProcess set are the found windows hidden; with
                // false, nothing further happens after the start.
                foreach (var process in processes)
                {
                    IntPtr windowHandle = process.MainWindowHandle;
                    if (windowHandle != IntPtr.Zero & startAsABackgroundProcess)
                    {
                        // Waits until the process is idle for input before its window is hidden
                        // and brought forward.
                        process.WaitForInputIdle();
                        ShowWindow(windowHandle, 0);
                        SetForegroundWindow(windowHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Kills every process whose name contains any of the four strings; it runs both at
        /// construction and in CleanUp.
        /// </summary>
        public static void KillSimulatorPrograms() {
            var processes = Process.GetProcesses().Where(p => p.ProcessName.Contains("ALVETROSimulator-Win64-Shipping") || p.ProcessName.Contains("Blocks-Win64-Shipping") || p.ProcessName.Contains("HelloDrone") || p.ProcessName.Contains("ALVETROSimulator")).ToArray();
            foreach (var process in processes)
            {
                process.Kill();
            }
        }

        #endregion

        /// <summary>
        /// SubscribeJoystickEvents and UnsubscribeJoystickEvents cast back to this type to reach
        /// its extra events.
        /// </summary>
        protected override void InitializeJoystickHandler()
        {
            JoystickHandler = new BlueROVJoystickHandler();
        }

        /// <summary>
        /// Mass × gravity is 11.4 × 9.82 ≈ 111.9, while density × displaced volume × gravity is
        /// 1026 × 0.01161 × 9.82 ≈ 117.0, so these values describe a slightly buoyant body. With z
        /// pointing down, as the depth read from the z row in UpdateStatus implies, the centre of
        /// gravity sits 0.0111 − (−0.01) ≈ 0.021 below the centre of buoyancy.
        /// </summary>
        private void InitializeBlueROV2Parameters()
        {
            parameters.Mass = 11.4;
            parameters.GravitationalAcceleration = 9.82;
            parameters.WaterDensity = 1026;

            parameters.FluidDisplaced = 0.01161253439;
            parameters.CentreOfGravityX = 0;
            parameters.CentreOfGravityY = 0;
            parameters.CentreOfGravityZ = 0.0111163;

            parameters.CentreOfBuoyancyX = 0;
            parameters.CentreOfBuoyancyY = 0;
            parameters.CentreOfBuoyancyZ = -0.01;

            parameters.InertiaX = 0.21;
            parameters.InertiaY = 0.245;
            parameters.InertiaZ = 0.245;

            parameters.AddedMassSurge = 2.6;
            parameters.AddedMassSway = 18.5;
            parameters.AddedMassHeave = 13.3;

            parameters.AddedMassRoll = 0.054;
            parameters.AddedMassPitch = 0.0173;
            parameters.AddedMassYaw = 0.28;

            parameters.LinearDampingSurge = 0.09;
            parameters.LinearDampingSway = 0.26;
            parameters.LinearDampingHeave = 0.19;

            parameters.LinearDampingRoll = 0.895;
            parameters.LinearDampingPitch = 0.287;
            parameters.LinearDampingYaw = 4.64;

            parameters.NonLinearDampingSurge = 34.96;
            parameters.NonLinearDampingSway = 103.25;
            parameters.NonLinearDampingHeave = 74.23;

            parameters.NonLinearDampingRoll = 0.084;
            parameters.NonLinearDampingPitch = 0.028;
            parameters.NonLinearDampingYaw = 0.43;
        }

        /// <summary>
        /// The as-cast relies on InitializeJoystickHandler having created a BlueROVJoystickHandler;
        /// the same five handlers are removed in UnsubscribeJoystickEvents.
        /// </summary>
        protected override void SubscribeJoystickEvents()
        {
            base.SubscribeJoystickEvents();

            var j = JoystickHandler as BlueROVJoystickHandler;
            j.OnTogglePitchAssist += BlueROVJoystickHandler_OnTogglePitchAssist;
            j.OnToggleRollAssist += BlueROVJoystickHandler_OnToggleRollAssist;
            j.OnToggleStationKeeping += BlueROVJoystickHandler_OnToggleStationKeeping;
            j.OnPitchUp += BlueROVJoystickHandler_OnPitchUp;
            j.OnPitchDown += BlueROVJoystickHandler_OnPitchDown;
        }

        /// <summary>
        /// Must detach exactly the handlers attached in SubscribeJoystickEvents so that
        /// re-subscribing does not double them.
        /// </summary>
        protected override void UnsubscribeJoystickEvents()
        {
            base.UnsubscribeJoystickEvents();

            var j = JoystickHandler as BlueROVJoystickHandler;
            j.OnTogglePitchAssist -= BlueROVJoystickHandler_OnTogglePitchAssist;
            j.OnToggleRollAssist -= BlueROVJoystickHandler_OnToggleRollAssist;
            j.OnToggleStationKeeping -= BlueROVJoystickHandler_OnToggleStationKeeping;
            j.OnPitchUp -= BlueROVJoystickHandler_OnPitchUp;
            j.OnPitchDown -= BlueROVJoystickHandler_OnPitchDown;
        }

        /// <summary>
        /// Each press lowers the pitch reference by one; for example, 10 becomes 9.
        /// </summary>
        private void BlueROVJoystickHandler_OnPitchDown(object sender, EventArgs e)
        {
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, controlState.ModeState.PitchReference - 1);
        }

        /// <summary>
        /// Each press raises the pitch reference by one; for example, 10 becomes 11.
        /// </summary>
        private void BlueROVJoystickHandler_OnPitchUp(object sender, EventArgs e)
        {
            controllerManager.UpdateBasicController(BasicControllerType.Pitch, controlState.ModeState.PitchReference + 1);
        }

        /// <summary>
        /// Toggles on the current mode flag: when station keeping is on, the active complex
        /// controller is removed, otherwise a StationKeepingController is added.
        /// </summary>
        private void BlueROVJoystickHandler_OnToggleStationKeeping(object sender, EventArgs e)
        {
            if (controlState.ModeState.StationKeepingOn)
                controllerManager.RemoveComplexController();
            else
                controllerManager.AddComplexController<StationKeepingController>();
        }

        /// <summary>
        /// Adds or removes the roll basic controller, depending on whether roll assist is currently
        /// on.
        /// </summary>
        private void BlueROVJoystickHandler_OnToggleRollAssist(object sender, EventArgs e)
        {
            if (controlState.ModeState.RollAssistOn)
                controllerManager.RemoveBasicController(BasicControllerType.Roll);
            else
                controllerManager.AddBasicController(BasicControllerType.Roll);
        }

        /// <summary>
        /// Adds or removes the pitch basic controller, depending on whether pitch assist is
        /// currently on.
        /// </summary>
        private void BlueROVJoystickHandler_OnTogglePitchAssist(object sender, EventArgs e)
        {
            if (controlState.ModeState.PitchAssistOn)
                controllerManager.RemoveBasicController(BasicControllerType.Pitch);
            else
                controllerManager.AddBasicController(BasicControllerType.Pitch);
        }




        protected override string GetModelPath()
        {
            return $"{EUtil.GetInstallFolder()}\\3D Models\\ROV\\ROV.3DS";
        }

        /// <summary>
        /// After base setup, pins the views and adds the camera manager, a simulator camera on the
        /// local stream address and its overlay.
        /// </summary>
        internal override void InitializeSetup()
        {
            base.InitializeSetup();
            ROVSetupHelper.PinProjectTreeAndPropertyView();
            ROVSetupHelper.AddCameraManager();
            ROVSetupHelper.AddSimulatorCamera(CameraName, "http://127.0.0.1:5600");
            ROVSetupHelper.AddSimulatorCameraOverlay(this);
            ROVSetupHelper.PinMapView();
        }

        /// <summary>
        /// This is the main setup routine for the simulator
        /// </summary>
        /// <param name="isLoading"></param>
        /// <returns></returns>
        public override bool InitializeComponents(bool isLoading)
        {
            // A failed base initialisation is logged and ends the setup.
            if (!base.InitializeComponents(isLoading))
            {
                GlobalSingleton.LogError("Failed to initialize BlueROV as general ROV components was not initialized.");
                return false;
            }

            GlobalSingleton.LogMessage("Starting BlueROV initialization.");

            // Refills the parameter object with the fixed values, overwriting any edits made
            // before this point.
            InitializeBlueROV2Parameters();

            GlobalSingleton.LogMessage("BlueROV initialization complete.");

            // Subscribed here and detached in CleanUp.
            missionManager.MissionExecuter.OnProgressChanged += MissionExecuter_OnProgressChanged;

            // Progress shows "Inactive" until the mission executer reports a value.
            GlobalSingleton.LiveDataHandler.AddData(this, "Inactive", "Mission Progress",
                "Mission Designer");

            return true;
        }

        /// <summary>
        /// Refills the parameters with the same fixed values as the constructor.
        /// </summary>
        private void InitializeInternalConfig()
        {
            InitializeBlueROV2Parameters();
        }

        /// <summary>
        /// For example, size 3 gives {1500, 1500, 1500} and size 0 gives an empty array.
        /// </summary>
        private ushort[] GetThrustersOfSize(int size)
        {
            var result = new ushort[size];
            for (int i = 0; i < size; i++)
                result[i] = ThrustersIdlePWMValue;
            return result;
        }

        /// <summary>
        /// Stops the external simulator, disposes the talker and listener, and detaches the
        /// progress handler.
        /// </summary>
        protected override void CleanUp()
        {
            KillSimulatorPrograms();
            listener?.Dispose();
            talker?.Dispose();
            missionManager.MissionExecuter.OnProgressChanged -= MissionExecuter_OnProgressChanged;
        }

        /// <summary>
        /// Updates the mission progress shown in the live data.
        /// </summary>
        /// <param name="progress"></param>
        private void MissionExecuter_OnProgressChanged(int progress)
        {
            // -1 marks no running mission; any other value is shown as a percentage, for example
            // 40 as "40 %".
            if (progress == -1)
            {
                GlobalSingleton.LiveDataHandler.AddData(this, "Inactive", "Mission Progress",
                    "Mission Designer");
                return;
            }

            GlobalSingleton.LiveDataHandler.AddData(this, $"{progress} %", "Mission Progress",
                "Mission Designer");
        }


        protected override void MotorLoop(bool armed)
        {
            if (armed)
            {
                // Joystick input goes through the controllers to a wrench; the allocator turns it
                // into the actuator values that SetThrustPWM then reads.
                Compute6DoFControl();
                SetThrustPWM(false);
            }
            else
            {
                // When disarmed, the physics still advances but the allocator is not run again, and
                // the idle PWM (zero thrust) is integrated instead of the last actuator values.
                SetThrustPWM(true);
            }
        }

        private void Compute6DoFControl()
        {
            // Joystick state must be pushed before GetWrench, so the wrench reflects this tick's
            // input.
            controllerManager.UpdateJoystickInput(gamepadState);
            EMatrix tau = controllerManager.GetWrench();
            allocator.Apply(tau);
        }

        /// <summary>
        /// Copies the eight actuator values into a column and mirrors them to the rc channels; the
        /// channels keep the actuator values even when the thrust column is replaced by idle
        /// values. It then integrates one sample time and publishes the result.
        /// </summary>
        private void SetThrustPWM(bool zeroOutThrust)
        {
            EMatrix thrusts = new EMatrix(8, 1)
            {
                rovFrame.ActuatorFrame.Actuators[0].Value,
                rovFrame.ActuatorFrame.Actuators[1].Value,
                rovFrame.ActuatorFrame.Actuators[2].Value,
                rovFrame.ActuatorFrame.Actuators[3].Value,
                rovFrame.ActuatorFrame.Actuators[4].Value,
                rovFrame.ActuatorFrame.Actuators[5].Value,
                rovFrame.ActuatorFrame.Actuators[6].Value,
                rovFrame.ActuatorFrame.Actuators[7].Value
            };
            status.rcChannel1 = rovFrame.ActuatorFrame.Actuators[0].Value;
            status.rcChannel2 = rovFrame.ActuatorFrame.Actuators[1].Value;
            status.rcChannel3 = rovFrame.ActuatorFrame.Actuators[2].Value;
            status.rcChannel4 = rovFrame.ActuatorFrame.Actuators[3].Value;
            status.rcChannel5 = rovFrame.ActuatorFrame.Actuators[4].Value;
            status.rcChannel6 = rovFrame.ActuatorFrame.Actuators[5].Value;
            status.rcChannel7 = rovFrame.ActuatorFrame.Actuators[6].Value;
            status.rcChannel8 = rovFrame.ActuatorFrame.Actuators[7].Value;
            if (zeroOutThrust)
                for (int i = 0; i < 8; i++) thrusts[i, 0] = ThrustersIdlePWMValue;
            // Seeded with the current state, so if the loop body never runs, the unchanged state
            // is published.
            SE3State state = simulator.state;
            // The loop below ends only once UpdateState has advanced t0 past its bound.
            simulator.t0 = 0;
            // The thruster wrench is computed once from the starting velocity and held fixed over
            // all substeps of this tick.
            EMatrix dT = simulator.HeavyFrameThrustersDynamics(allocatorManager.ConfigurationMatrix, thrusts, simulator.state.T_worldRov_rov);
            // The half-step margin absorbs round-off: with SampleTime 0.1 and step 0.01, and t0
            // rising by step each call, substeps run at t0 = 0 … 0.09, which is exactly 10 steps.
            while (simulator.t0 < SampleTime - simulator.step / 2)
            {
                state = simulator.UpdateState(dT, simulator.step, collisionInfo);
                // Cleared after the first substep, so a reported collision acts on one substep
                // only.
                collisionInfo = null;
            }

            // Without incoming data only status is refreshed; otherwise the talker pose is rebuilt
            // as well.
            if (!listener.IsReceivingData)
            {
                UpdateStatus(state);
            }
            else UpdateSimulatorPhysicsObject(state);
        }

        /// <summary>
        /// Stores a collision for the next SetThrustPWM tick, where it is used once.
        /// </summary>
        private void UpdateCollisionInfo(CollisionInfo collisionInfo)
        {
            this.collisionInfo = collisionInfo;
        }

        /// <summary>
        /// Inverting H_rov_world gives the pose in the world frame; multiplying it by the
        /// homogeneous origin [0,0,0,1] picks out the translation, read as northing, easting and
        /// depth. Twist rows 0–2 are used as angular rates and rows 3–5 as body-frame linear
        /// velocities.
        /// </summary>
        private void UpdateStatus(SE3State newState)
        {
            EMatrix unitPosition = new EMatrix(4,1)
            {
                0,
                0,
                0,
                1
            };

            SE3.TF Hw_rov = SE3.invH(newState.H_rov_world);
            EMatrix eInNorth = Hw_rov * unitPosition;

            status.SimulatorNorthing = eInNorth[0, 0];
            status.SimulatorEasting = eInNorth[1, 0];
            status.PressureDepth = eInNorth[2, 0];

            // Euler angles come from the rotation block of the same inverted transform.
            Utility.Convert.SO3ToEuler(new SE3.TF(Hw_rov).rot, out status.ROVRoll, out status.ROVPitch, out status.ROVHeading);
            status.RateOfTurnX = newState.T_worldRov_rov[0, 0];
            status.RateOfTurnY = newState.T_worldRov_rov[1, 0];
            status.RateOfTurnZ = newState.T_worldRov_rov[2, 0];
            status.RollSpeed = newState.T_worldRov_rov[0, 0];
            status.PitchSpeed = newState.T_worldRov_rov[1, 0];
            status.YawSpeed = newState.T_worldRov_rov[2, 0];
            status.XVelocity = newState.T_worldRov_rov[3, 0];
            status.YVelocity = newState.T_worldRov_rov[4, 0];
            status.ZVelocity = newState.T_worldRov_rov[5, 0];

            // The adjoint maps the body-frame twist into the world frame, so rows 3–5 give north,
            // east and down velocity.
            EMatrix rovVelocity = SE3.FADjoint(Hw_rov) * newState.T_worldRov_rov;
            status.velNorthing = rovVelocity[3, 0];
            status.velEasting = rovVelocity[4, 0];
            status.velDown = rovVelocity[5, 0];
        }

        /// <summary>
        /// Updates status first, then builds the talker pose. Depth has downOffset removed, and the
        /// position is rotated about the vertical axis by minus headingOffset.
        /// </summary>
        private void UpdateSimulatorPhysicsObject(SE3State newState)
        {
            UpdateStatus(newState);

            EMatrix unitPosition = new EMatrix(4,1)
            {
                0,
                0,
                0,
                1
            };

            SE3.TF invHRovWorld = SE3.invH(newState.H_rov_world);
            EMatrix t_ROVInNorth = invHRovWorld * unitPosition;
            // For example, world depth 5 with downOffset 3 gives 2; the rotation below is about z,
            // so it leaves this value unchanged.
            t_ROVInNorth[2,0] -= downOffset;
            t_ROVInNorth = SE3.exp(new SE3.Twist {0, 0, Utility.Convert.DegToRad(-headingOffset),0,0,0}) * t_ROVInNorth;

            simulatedPhysicsPose.Northing = t_ROVInNorth[0, 0];
            simulatedPhysicsPose.Easting = t_ROVInNorth[1, 0];
            simulatedPhysicsPose.Down = t_ROVInNorth[2, 0];
            // Adding downOffset back restores the world depth; with the numbers above, 2 + 3 = 5,
            // the same value UpdateStatus wrote.
            double depthOffset = t_ROVInNorth[2, 0] + downOffset;
            status.PressureDepth = depthOffset;

            Utility.Convert.SO3ToEuler(new SE3.TF(invHRovWorld).rot, out double roll, out double pitch, out double yaw);
            simulatedPhysicsPose.Roll_deg = roll;
            simulatedPhysicsPose.Pitch_deg = pitch;
            // For example, yaw 100 with headingOffset 30 gives 70; no wrapping is applied, so yaw
            // 10 gives −20.
            simulatedPhysicsPose.Heading_deg = yaw - headingOffset;

            simulatedPhysicsPose.RateOfTurnX = newState.T_worldRov_rov[0, 0];
            simulatedPhysicsPose.RateOfTurnY = newState.T_worldRov_rov[1, 0];
            simulatedPhysicsPose.RateOfTurnZ = newState.T_worldRov_rov[2, 0];

            simulatedPhysicsPose.XVelocity  = newState.T_worldRov_rov[3, 0];
            simulatedPhysicsPose.YVelocity = newState.T_worldRov_rov[4, 0];
            simulatedPhysicsPose.ZVelocity = newState.T_worldRov_rov[5, 0];
        }

        /// <summary>
        /// Lights have no effect on the simulation.
        /// </summary>
        protected override void LightLoop(bool enabled)
        {

        }

        public override bool OnTimer(int ticks)
        {
            return base.OnTimer(ticks);
        }


        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            // Draws the frame inspection overlay after the base ROV drawing.
            rovFrameInspectionManager.DrawGL(Glp);
        }

        /// <summary>
        /// Sends on every call, whatever the armed and enabled flags; while the listener is not
        /// receiving, the last built pose, or the initial one, is sent again.
        /// </summary>
        protected override void CommunicationLoop(bool armed, bool enabled)
        {
            talker.SendPose(simulatedPhysicsPose);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // Appends the physical parameters after the base grid rows.
            parameters.GetDynamicGrid(dgc);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Level handler data is written after the base ROV data.
            levelHandler.Serialize(ser);
        }

        /// <summary>
        /// The serialize path uses the parameterless frame constructor; otherwise a frame named
        /// "BlueROV" is created.
        /// </summary>
        protected override void InitializeROVFrame(bool serialize)
        {
            if (serialize)
            {
                rovFrame = new BlueROVFrame();
            }
            else
            {
                rovFrame = new BlueROVFrame("BlueROV");
            }
        }
        
        public override ViewDefinition[] GetViewDefinitions()
        {
            // Twelve views, seven docked right and five left; the Test and Frame Selection ids
            // have no case in GetSettings and therefore get null.
            ViewDefinition[] vd = new ViewDefinition[12];
            vd[0] = new ViewDefinition(this, "Assisted Steering", (int)SimulatorSetting.AssistedSteering, DockState.DockRightAutoHide);
            vd[1] = new ViewDefinition(this, "Go to waypoint", (int)SimulatorSetting.GoToWaypoint, DockState.DockRightAutoHide);
            vd[2] = new ViewDefinition(this, "Follow route", (int)SimulatorSetting.FollowRoute, DockState.DockRightAutoHide);
            vd[3] = new ViewDefinition(this, "Orbit", (int)SimulatorSetting.Orbit, DockState.DockRightAutoHide);
            vd[4] = new ViewDefinition(this, "Scan Wall", (int)SimulatorSetting.ScanWall, DockState.DockRightAutoHide);
            vd[5] = new ViewDefinition(this, "Sprint Nav Mini Initialize", (int)SimulatorSetting.SprintNav, DockState.DockRightAutoHide);
            vd[6] = new ViewDefinition(this, "Mission Design", (int)SimulatorSetting.MissionPlanner, DockState.DockRightAutoHide);
            vd[7] = new ViewDefinition(this, "Test", (int)SimulatorSetting.IMUCalibration, DockState.DockLeftAutoHide);
            vd[8] = new ViewDefinition(this, "Thruster properties", (int)SimulatorSetting.ThrusterRotation, DockState.DockLeftAutoHide);
            vd[9] = new ViewDefinition(this, "Utility", (int)SimulatorSetting.Utility, DockState.DockLeftAutoHide);
            vd[10] = new ViewDefinition(this, "Frame Selection", (int)SimulatorSetting.FrameSelection, DockState.DockLeftAutoHide);
            vd[11] = new ViewDefinition(this, "Level Selection", (int)SimulatorSetting.LevelLoading, DockState.DockLeftAutoHide);
          
            return vd;
        }

        /// <summary>
        /// Maps a view id back to its settings host; any id without a case returns null.
        /// </summary>
        public override Host GetSettings(int settings)
        {
            switch ((SimulatorSetting)settings)
            { 
                case SimulatorSetting.AssistedSteering:
                    return new AssistedSteeringCombinedSettings(status, controlState.ModeState, controllerManager, OnInitializeDepth, OnInitializePositionClickSimulator, turnCounterComputator);
                case SimulatorSetting.GoToWaypoint:
                    return new GoToWaypointSettings(controlState.ModeState, controllerManager);
                case SimulatorSetting.FollowRoute:
                    return new FollowRouteSettings(controlState.ModeState, controllerManager);
                case SimulatorSetting.Orbit:
                    return new OrbitSettings(controlState.ModeState, controllerManager);
                case SimulatorSetting.ScanWall:
                    return new ScanWallSettings(controlState.ModeState, ResetLocalPosition, controllerManager);
                case SimulatorSetting.MissionPlanner:
                  return new MissionPlannerSettings(missionManager);
                case SimulatorSetting.ThrusterRotation:
                    return new ThrusterSpinDirectionSettings((BlueROVFrame)rovFrame, rovFrameInspectionManager);
                case SimulatorSetting.Utility:
                    return new UtilitySettings(controlState, ArmDisarmMotors, EnableDisableLights, OnInitializeDepth, turnCounterComputator, OnInitializePositionClickSimulator);
                case SimulatorSetting.SprintNav:
                    return new MobulaSprintNavSettings(controlState.ModeState, controllerManager);
                case SimulatorSetting.LevelLoading:
                    return new LevelLoading(levelHandler, ResetSimulation);
                default:
                    return null;
            }

        }

        private void OnInitializePositionClickSimulator()
        {
            // Refused while an automatic controller other than station keeping is running.
            if (controllerManager.IsComplexControllerActive && !controllerManager.IsStationKeepingOn())
            {
                EMessageBox.ShowError("Cannot initialize position while in automatic navigation mode.", "Unable to initialize position");
                return;
            }

            var form = new InitializeROVPositionForm(status.GlobalDeadReckoningNorthing, status.GlobalDeadReckoningEasting);
            double[] v = form.ShowDialog();
            // A null result means the dialog was cancelled and nothing is changed.
            if (v == null)
                return;

            status.GlobalDeadReckoningNorthing = v[0];
            status.GlobalDeadReckoningEasting = v[1];

            // Offset is the entered value minus the current talker pose; for example, 100 entered
            // with pose northing 40 gives 60.
            northingOffset = (v[0] - simulatedPhysicsPose.Northing);
            eastingOffset = (v[1] - simulatedPhysicsPose.Easting);
            
            status.SimulatorNorthing = v[0];
            status.SimulatorEasting = v[1];
            // Moves the integrator to the entered position, using the two-argument overload.
            simulator.InitializeCurrentState(v[0], v[1]);
            
            // Station keeping is given the new position, so it holds there instead of steering
            // back to the old one.
            if (controllerManager.IsComplexControllerActive && controlState.ModeState.StationKeepingOn)
                controllerManager.UpdateComplexController("newposition", v[0], v[1]);

            ResetLocalPosition();
            // After the local position is reset, the initial heading is taken from the current
            // attitude source.
            IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();
            controlState.InitialHeading = attitudeSource.Heading;
        }

        /// <summary>
        /// Camera stabilisation has no effect in the simulator.
        /// </summary>
        public void SetCameraStabilisationMode(bool on)
        {
        }
    }
}
