using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Controllers.Trajectory_Handling;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using NaviModel.ROV_Protocols.ROV_Information;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.Controllers.Complex_Controllers
{
    /// <summary>
    /// Controller that controls the ROV towards a target waypoint.
    /// </summary>
    class Waypoint3dController : IComplexController, IReachableController
    {
        // Fields
        Controller_Parameters.ControllerParameters<WaypointParameter> parameters = new WaypointParameters<WaypointParameter>();

        // Controllers that are given as reference target to the basic controllers
        private StationKeepingController pauseController;

        private readonly BasicControllerType[] activationFlags = new BasicControllerType[] {
            BasicControllerType.Yaw,
            BasicControllerType.Pitch,
            BasicControllerType.Roll,
            BasicControllerType.Depth,
            BasicControllerType.Displace
        }; // Flagsare used to initialize State Controllers, see ROVControllerHandler.ChangeFromDockedToState()

        private readonly BasicControllerType[] deactivationFlags = new BasicControllerType[] {
            BasicControllerType.Displace
        }; // Flags are used to deactivate State Controllers, see ROVControllerHandler.ChangeFromStateToDocked()
        List<Ellipse> ellipses;

        TrajectoryHandler trajectoryHandler;

        enum WaypointParameter
        {
            PropN = 0, // Proportional gain, Northing
            InteN, // Integral gain, Northing
            DeriN, // Derivative gain, Northing
            FMaxN, // Maximum force allowed, Northing
            PropE, // Proportional gain, East
            InteE, // Integral gain, East
            DeriE, // Derivative gain, East
            FMaxE, // Maximum force allowed, East
            DefPropN, // Default proportional gain, Northing
            DefInteN, // Default integral gain, Northing
            DefDeriN, // Default derivative gain, Northing
            DefPropE, // Default proportional gain, East
            DefInteE, // Default integral gain, East
            DefDeriE, // Default derivative gain, East
        }

        // PID controller parameters
        double Kp_northing;
        double Ki_northing;
        double Kd_northing;
        double Fmax_northing;
        double Kp_easting;
        double Ki_easting;
        double Kd_easting;
        double Fmax_easting;

        // The controller is initialized in the control loop
        bool initialized;

        // The controller is capable of controlling the ROV to the target point of the current trajectory
        bool isNavigating;

        // Towards where the ROV should navigate
        double lookAtWaypointNPositionReference;
        double lookAtWaypointEPositionReference;
        double waypointNPositionReference;
        double waypointEPositionReference;

        // The actual reference of the displacement trajectory
        double northingPositionReference;
        double eastingPositionReference;

        // The actual reference of the heave trajectory
        double heaveReference;
        double HeaveReference
        {
            get { return heaveReference; }
            set
            {
                if (value < 0)
                {
                    heaveReference = 0;
                }
                else
                {
                    heaveReference = value;
                }
            }
        }

        // True if the reference is altitude. False if the reference is depth
        bool isAltitudeReference;

        // Towards how the ROV should face
        double headingReference;

        double tolerance;

        ROvClock clockHeading;
        const double DefaultRate = 4; // Rate of the controller when the ROV faces the target, move around autonomously
        bool useHeadingFilter;
        bool faceWaypoint;
        bool faceTarget;
        bool allowedTrajectoryCorrection;

        // Joystick modality allows to move the waypoint and not only the ROV
        ROvClock clockJSYaw;
        const double DefaultStepSizeJSYaw = 2; // Step size in degrees for corrections when the ROV faces the target, move around autonomously
        double stepSizeJSYaw;
        const double DefaultRateJSYaw = 4;
        double rateJSYaw;

        ROvClock clockJSSurge;
        ROvClock clockJSSway;
        ROvClock clockJSDown;
        // Step size in meters for corrections when the ROV doesnt face the target, move axially
        const double DefaultStepSizeJSSway = 0.25;
        const double DefaultRateJSSway = 4;

        protected const double DefaultStepSizeJSDown = 0.1;
        protected const double DefaultRateJSDown = 8;

        double previousHeadingReference;

        // Status of the ROV
        ROVStatus status;

        // Controller state of the ROV on the desktop
        ROVControlState controlState;

        GamepadState gamepadState;

        // Has the ROV reached a WP
        private bool reachedWP;
        private bool paused;

        private double rememberedDepthReference;

        private double depthAdjusting;

        // Name of the current target-waypoint
        string targetWaypointName;

        // The name of the temporarily target waypoint which is labeled on the map
        const string NewReferenceTargetName = "New Reference";

        // The name of the waypoint which is labeled when the ROV is paused
        const string PauseWaypointName = "Pause";

        private bool referenceWaypointDeactivated;

        private bool ASDepthAdjusted;
        private double ASDepthAdjustment;

        private Waypoint targetedWaypoint;

        public event EventHandler OnReached;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="status">Status of the ROV</param>
        /// <param name="controlState">Control state of the ROV</param>
        /// <param name="UpdateBasicController">Function used to update the basic controllers</param>
        public Waypoint3dController(ROVStatus status, ROVControlState controlState, Func<BasicControllerType, object, object> UpdateBasicController, Action<BasicControllerType, bool> SetActivationFlag)
        {
            this.status = status;
            this.controlState = controlState;
            this.UpdateBasicController = UpdateBasicController;
            this.SetActivationFlag = SetActivationFlag;

            controlState.ModeState.Waypoint3dControlOn = true;

            trajectoryHandler = new TrajectoryHandler();

            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);

            // Initialize control parameters
            InitializeControlParameters();

            clockHeading = new ROvClock(10);
            clockJSYaw = new ROvClock();
            clockJSSurge = new ROvClock();
            clockJSSway = new ROvClock();
            clockJSDown = new ROvClock();

            Reset();
            targetedWaypoint = null;
        }

        /// <summary>
        /// Initializes the control parameters for the Waypoint3dController,
        /// reading them from the parameter infrastructure
        /// </summary>
        /// <returns>True if success</returns>
        bool InitializeControlParameters()
        {
            Kp_northing = parameters.GetParameter(WaypointParameter.PropN);
            Ki_northing = parameters.GetParameter(WaypointParameter.InteN);
            Kd_northing = parameters.GetParameter(WaypointParameter.DeriN);
            Fmax_northing = parameters.GetParameter(WaypointParameter.FMaxN);
            Kp_easting = parameters.GetParameter(WaypointParameter.PropE);
            Ki_easting = parameters.GetParameter(WaypointParameter.InteE);
            Kd_easting = parameters.GetParameter(WaypointParameter.DeriE);
            Fmax_easting = parameters.GetParameter(WaypointParameter.FMaxE);

            // The reach tolerance starts equal to the 0.25 m joystick step. It can be overridden
            // with Update("tolerance").
            tolerance = DefaultStepSizeJSSway;
            return true;
        }

        /// <summary>
        /// Initializes the controller in the control loop
        /// </summary>
        void InitializeInControlLoop()
        {
            IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();
            headingReference = attitudeSource.Heading;
            previousHeadingReference = headingReference;
            if (!(controlState.ModeState.PitchAssistOn))
            {
                UpdateBasicController(BasicControllerType.Pitch, 0);
            }
            else
            {
                UpdateBasicController(BasicControllerType.Pitch, controlState.ModeState.PitchReference);
            }
            if (!(controlState.ModeState.RollAssistOn))
            {
                UpdateBasicController(BasicControllerType.Roll, 0);
            }
            else
            {
                UpdateBasicController(BasicControllerType.Roll, controlState.ModeState.RollReference);
            }
            // The heave controller is seeded with the current measurement so it holds position
            // until a trajectory point arrives. Both branches read the same heave source.
            if (isAltitudeReference)
            {
                IAltitudeSource heaveSource = HeaveHandler.GetHeaveSource();
                UpdateBasicController(BasicControllerType.Altitude, heaveSource.Altitude);
            }
            else
            {
                IDepthSource heaveSource = HeaveHandler.GetHeaveSource();
                UpdateBasicController(BasicControllerType.Depth, heaveSource.Depth);
            }
            // Depth filtering is turned off while this controller drives depth through the
            // trajectory. OnRemoved turns it back on.
            UpdateBasicController(BasicControllerType.Depth, new object[] { "allowfiltering", false });

            // The Displace controller is told to follow points supplied from here. It is then
            // given the current gains and seeded with the current north and east position at zero
            // velocity.
            UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", true });
            UpdateBasicController(BasicControllerType.Displace, new object[] { 'T', Kp_northing, Ki_northing, Kd_northing, Fmax_northing, Kp_easting, Ki_easting, Kd_easting, Fmax_easting });
            EMatrix position = PositionHandler.GetPositionSource().AsMatrix;
            UpdateBasicController(BasicControllerType.Displace, new double[] { position[0, 0], position[1, 0], 0 });

            initialized = true;
        }

        /// <summary>
        /// Remakes the trajectory to account for changes in reference and/or the ROV position
        /// </summary>
        void CreateNewTrajectory()
        {
            IPositionSource positionSource = PositionHandler.GetPositionSource();
            IDepthSource depthSource = HeaveHandler.GetHeaveSource();
            // The start point uses the measured north and east and the measured depth plus the
            // joystick offset for this call. The start speed is the magnitude of the measured
            // velocity.
            EMatrix currentPosition = new EMatrix(3, 1) { positionSource.AsMatrix[0, 0], positionSource.AsMatrix[1, 0], depthSource.Depth + depthAdjusting };
            EMatrix targetPosition = new EMatrix(3, 1) { northingPositionReference, eastingPositionReference, HeaveReference };
            EMatrix currentVelocity = new EMatrix(3, 1) { status.XVelocity, status.YVelocity, status.ZVelocity };
            // The cruise speed is VelocityReference, and the acceleration is 20% of it. The
            // trajectory is sampled every 0.025 s, the same period used in ReferenceFilter.
            trajectoryHandler.PopulateTrajectory(TrapezoidalTrajectoryGenerator.GenerateTrapezoidalTrajectory(currentPosition, targetPosition, currentVelocity.l2norm(), controlState.ModeState.VelocityReference, 0, controlState.ModeState.VelocityReference * 0.2, 0.025));
        }


        /// <summary>
        /// In facingHeading mode, calculates the fixed heading reference to face the waypoint
        /// </summary>
        /// <param name="poitionSource">The source of position</param>
        /// <returns>The heading reference in degrees</returns>
        private double CalculateHeadingReference(IPositionSource positionSource)
        {
            return Utility.Convert.RadToDeg(CalculateTargetFacingHeading(positionSource));
        }

        /// <summary>
        /// Calculate the heading to face the target waypoint
        /// </summary>
        /// <param name="poitionSource">The source of position</param>
        /// <returns>The heading reference in radians</returns>
        private double CalculateTargetFacingHeading(IPositionSource positionSource)
        {
            EMatrix target;
            if (faceWaypoint)
            {
                 target = new EMatrix(3, 1) { lookAtWaypointNPositionReference, lookAtWaypointEPositionReference, 0 };
            }
            else //Default face the target position
            {
                 target = new EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
            }
           
            EMatrix vesselPosition = positionSource.AsMatrix;

            EMatrix direction = target - vesselPosition;

            // Atan2 takes the east difference first and the north difference second, so 0 points
            // north and positive angles turn toward east. The result is in radians in (-pi, pi].
            return Math.Atan2(direction[1, 0], direction[0, 0]);

        }

        /// <summary>
        /// Update the trajectory according to the joystick out 
        /// </summary>
        /// <param name="positionSource">The source of position</param>
        /// <returns>True if the waypoint was modified otherwise false</returns>
        private Boolean JoysticUpdateWaypointPosition(IPositionSource positionSource)
        {
            EMatrix vesselPosition = positionSource.AsMatrix;
            EMatrix northEast = new Alvetro.Common.MGeometry.EMatrix(3,1){ northingPositionReference, eastingPositionReference, 0 };
            EMatrix northEastWp = new Alvetro.Common.MGeometry.EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
            Boolean hasChange = false;

            double yawNormalizedValue = gamepadState.AxisValues[JoystickAxis.Yaw] / gamepadState.JoystickGain.Gains[JoystickAxis.Yaw];
            double threshold = 5;
            bool yawbelow = Math.Abs(yawNormalizedValue) < threshold;
            int yawWaitingTime = 40; //ms
            if (!yawbelow)
            {
                // The wait shrinks as the stick is pushed further and as rateJSYaw rises. For
                // example, with rateJSYaw 4 and a normalized value of 100, the wait is 40 / 4 *
                // (1000 / 100) = 100, which the clamp then cuts to 40. Values below the threshold
                // of 5 keep the wait of 40.
                yawWaitingTime = (int)(40 / rateJSYaw * (1000 / Math.Abs(yawNormalizedValue)));
                yawWaitingTime = (int)Utility.Clamp(yawWaitingTime, 1, 40); //From 1 tick to 25 ticks
            }

            // The tick is taken on every call even when the stick is idle, so the clock keeps
            // running. The waypoint is only rotated while the ROV faces the target.
            if (clockJSYaw.Tic(yawWaitingTime) && !yawbelow && faceTarget)
            {
                double adjustment = stepSizeJSYaw * gamepadState.JoystickGain.Gains[JoystickAxis.Yaw] * Math.Sign(yawNormalizedValue);

                // This folds an adjustment of one full turn or more back by 360 degrees. Gains
                // large enough to give two or more turns are only reduced by one turn.
                if (Math.Abs(adjustment) >= 360)
                {
                    adjustment -= 360 * Math.Sign(adjustment);
                }

                // This rotates both the trajectory target and the waypoint about the vessel by the
                // same angle, so the offset between them, such as an ellipse stand-off, stays the
                // same.
                northEast = vesselPosition + (Utility.R_z(Utility.Convert.DegToRad(adjustment))) * (northEast - vesselPosition);
                northEastWp = vesselPosition + (Utility.R_z(Utility.Convert.DegToRad(adjustment))) * (northEastWp - vesselPosition);
                northingPositionReference = northEast[0, 0];
                eastingPositionReference = northEast[1, 0];
                waypointNPositionReference = northEastWp[0, 0];
                waypointEPositionReference = northEastWp[1, 0];

                hasChange = true;
            }

            double surgeNormalizedValue = gamepadState.AxisValues[JoystickAxis.Surge] / gamepadState.JoystickGain.Gains[JoystickAxis.Surge];
            double swayNormalizedValue = gamepadState.AxisValues[JoystickAxis.Sway] / gamepadState.JoystickGain.Gains[JoystickAxis.Sway];
            double heaveNormalizedValue = gamepadState.AxisValues[JoystickAxis.Heave] / gamepadState.JoystickGain.Gains[JoystickAxis.Heave];

            bool surgebelow = Math.Abs(surgeNormalizedValue) < threshold;
            bool swaybelow = Math.Abs(swayNormalizedValue) < threshold;
            bool heavebelow = Math.Abs(heaveNormalizedValue) < threshold;
            int surgeWaitingTime = 40;
            int swayWaitingTime = 40;
            int heaveWaitingTime = 40;

            if (!surgebelow)
            {
                // The surge and sway waits follow the same rule as yaw, but without the rate
                // factor. For example, a normalized value of 500 gives 10 * 2 = 20. Any value up
                // to 250 gives at least 40, so the clamp holds it at 40.
                surgeWaitingTime = (int)(10 * (1000 / Math.Abs(surgeNormalizedValue)));
                surgeWaitingTime = (int)Utility.Clamp(surgeWaitingTime, 1, 40); //From 1 tick to 25 ticks
            }

            if (!swaybelow)
            {
                swayWaitingTime = (int)(10 * (1000 / Math.Abs(swayNormalizedValue)));
                swayWaitingTime = (int)Utility.Clamp(swayWaitingTime, 1, 40); //From 1 tick to 25 ticks
            }

            if (!heavebelow)
            {
                // Heave uses a factor of 5, so it reaches its shortest wait at half the stick
                // deflection that surge needs.
                heaveWaitingTime = (int)(5 * (1000 / Math.Abs(heaveNormalizedValue)));
                heaveWaitingTime = (int)Utility.Clamp(heaveWaitingTime, 1, 40); //From 1 tick to 25 ticks
            }

            if (clockJSSurge.Tic(surgeWaitingTime) == true && !surgebelow)
            {

                double surgeAdjustment = DefaultStepSizeJSSway * gamepadState.JoystickGain.Gains[JoystickAxis.Surge] * Math.Sign(surgeNormalizedValue);
                double currentHeading = AttitudeHandler.GetAttitudeSource().Heading;

                EMatrix surgeMatrix = new EMatrix(3, 1) { surgeAdjustment, 0, 0 };
                // The step is taken in the body frame and rotated into north and east by the
                // measured heading, so pushing forward moves the target ahead of the ROV.
                northEast += Utility.R_z(Utility.Convert.DegToRad(currentHeading)) * surgeMatrix;
                northEastWp += Utility.R_z(Utility.Convert.DegToRad(currentHeading)) * surgeMatrix;
                northingPositionReference = northEast[0, 0];
                eastingPositionReference = northEast[1, 0];
                waypointNPositionReference = northEastWp[0, 0];
                waypointEPositionReference = northEastWp[1, 0];

                hasChange = true;
            }

            if (clockJSSway.Tic(swayWaitingTime) == true && !swaybelow)
            {

                double swayAdjustment = DefaultStepSizeJSSway * gamepadState.JoystickGain.Gains[JoystickAxis.Sway] * Math.Sign(swayNormalizedValue);
                double currentHeading = AttitudeHandler.GetAttitudeSource().Heading;

                EMatrix swayMatrix = new EMatrix(3, 1) { 0, swayAdjustment, 0 };
                northEast += Utility.R_z(Utility.Convert.DegToRad(currentHeading)) * swayMatrix;
                northEastWp += Utility.R_z(Utility.Convert.DegToRad(currentHeading)) * swayMatrix;
                northingPositionReference = northEast[0, 0];
                eastingPositionReference = northEast[1, 0];
                waypointNPositionReference = northEastWp[0, 0];
                waypointEPositionReference = northEastWp[1, 0];

                hasChange = true;
            }

            // A pending depth adjustment from Update("depthcontroller") forces this branch even
            // with the stick released. In that case Math.Sign gives 0, so only the stored
            // adjustment is applied.
            if ((clockJSDown.Tic(heaveWaitingTime) == true && !heavebelow) || ASDepthAdjusted)
            {

                double heaveAdjustment = DefaultStepSizeJSDown * gamepadState.JoystickGain.Gains[JoystickAxis.Heave] * Math.Sign(heaveNormalizedValue);

                // The stored adjustment is used once and then cleared, so each "depthcontroller"
                // message moves the reference only one time.
                if(ASDepthAdjusted)
                {
                    heaveAdjustment += ASDepthAdjustment;
                    ASDepthAdjusted = false;
                    ASDepthAdjustment = 0;
                }

                // This offset is added to the measured depth when the trajectory is remade, so the
                // new trajectory starts from the adjusted depth. It goes back to 0 on every call
                // without heave input.
                depthAdjusting = heaveAdjustment;

                // The setter clamps the result at 0, so stepping above 0 leaves the reference at
                // 0.
                HeaveReference += heaveAdjustment;

                hasChange = true;          
            }
            else
            {
                depthAdjusting = 0;
            }

                return hasChange;
        }

        /// <summary>
        /// The reference is filtered by a low pass filter similar as the desktop controller in order to obtain an equal sequence of references.
        /// </summary>
        /// <param name="input">Filter input (rad)</param>
        /// <param name="previousFilterState">Values from previous iteration upon calling method(rad)</param>
        /// <returns>Mean position (rad)</returns>
        private double ReferenceFilter(double input, ref double previousFilterState)
        {
            double Ts = 0.025;
            double Tau = 1;
            double beta;

            // Ts is 0.025, matching the dt passed to the trajectory generator, and Tau is 1. This
            // gives beta = 1 - e^-0.025, about 0.0247, so each call moves the output about 2.5% of
            // the way toward the input.
            beta = 1 - System.Math.Exp(-Ts / Tau);

            double output;
            output = (1 - beta) * previousFilterState + beta * input;
            previousFilterState = output;
            return output;
        }

        /// <summary>
        /// Updates all trajectory handler when a waypoint is receive
        /// </summary>
        /// <param name="waypoint">Waypoint to update to the trajectory</param>
        private void TargetWaypointUpdated(Waypoint waypoint)
        {
            if (targetedWaypoint != null)
                targetedWaypoint.Visible = false;
            targetedWaypoint = waypoint;

            // Only one targeted waypoint is visible at a time; the previous one is hidden first.
            targetedWaypoint.Visible = true;

            ResetPositionReference();
            initialized = false;

            targetWaypointName = waypoint.Name;
            waypointNPositionReference = waypoint.Northing;
            waypointEPositionReference = waypoint.Easting;

            isAltitudeReference = waypoint.ZIsAltitude;
            // The waypoint depth is in map datum. The offset is subtracted to get the controller's
            // heave frame, and the publishing calls add it back.
            HeaveReference = waypoint.Depth - status.WaterLevelMapOffset;

            // This is written here but never read in the shown code.
            rememberedDepthReference = HeaveReference;

            if (waypoint.Ellipses.Count > 0)
            {
                // The smallest ellipse radius is used as the stand-off, with a floor of
                // DefaultStepSizeJSSway, which is 0.25 m.
                double minRadius = Utility.Clamp(waypoint.Ellipses.Aggregate((min, x) => x.Radius_m < min.Radius_m ? x : min).Radius_m, DefaultStepSizeJSSway, double.MaxValue);

                EMatrix vesselPosition = PositionHandler.GetPositionSource().AsMatrix;
                EMatrix NorthEastWp = new EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
                // If the vessel is exactly on the waypoint, the distance is 0. The division then
                // gives NaN references, and ReferenceControl skips the loop for as long as they
                // stay NaN.
                double distance = (vesselPosition - NorthEastWp).l2norm();
                // The target is moved toward the vessel along the line to the waypoint. For
                // example, with a radius of 2 and the vessel 10 m north, the reference sits 2 m
                // north of the waypoint.
                EMatrix displacement = minRadius * ((vesselPosition - NorthEastWp) / distance);
                NorthEastWp += displacement;

                northingPositionReference = NorthEastWp[0, 0];
                eastingPositionReference = NorthEastWp[1, 0];

            }
            else
            {
                northingPositionReference = waypointNPositionReference;
                eastingPositionReference = waypointEPositionReference;
            }
            isNavigating = true;
            Utility.ChangeWaypointActivationStatus(targetWaypointName, true);
            referenceWaypointDeactivated = false;
            paused = false;
            if (isAltitudeReference)
            {
                SetActivationFlag(BasicControllerType.Altitude, true);
            }
            else
            {
                SetActivationFlag(BasicControllerType.Depth, true);
            }
            // The initialized flag was cleared just above, so the basic controllers are always
            // re-seeded here before the trajectory is built.
            if (!(initialized))
            {
                InitializeInControlLoop();
            }

            CreateNewTrajectory();
        }

        /// <summary>
        /// Function used to update basic controllers
        /// </summary>
        public Func<BasicControllerType, object, object> UpdateBasicController { get; set; }

        /// <summary>
        /// Function used to flag the basic controller to be activated
        /// </summary>
        public Action<BasicControllerType, bool> SetActivationFlag { get; set; }

        /// <summary>
        /// Method that calculates the reference for the basic controllers
        /// </summary>
        /// <returns>True if success</returns>
        public bool ReferenceControl()
        {
            // Check if paused
            if (paused)
            {
                // Make pause controller run instead
                initialized = false;
                // Initialize is called on every paused cycle, not only when the pause starts.
                pauseController.Initialize();
                pauseController.UpdateJoystickInput(gamepadState);
                return pauseController.ReferenceControl();
            }

            // Check if initialization is needed
            if (!initialized)
            {
                InitializeInControlLoop();
            }

            // If the target reference has been received and the position is available
            if (!(double.IsNaN(northingPositionReference) || double.IsNaN(eastingPositionReference)) && PositionHandler.PositionAvailable && HeaveHandler.DepthAvailable)
            {
                // Get near-real-time position estimate
                IHeaveSource heaveSource = HeaveHandler.GetHeaveSource();
                IPositionSource positionSource = PositionHandler.GetPositionSource();
                // Get reference for trajectory at current time step
                TrajectoryPoint3D trajectoryReference = (TrajectoryPoint3D)trajectoryHandler.Stay();

                // If the WP has not been reached, the trajectory changes
                if (!reachedWP)
                {
                    // Each checkpoint is tested against its own trajectory depth, not the final
                    // heave reference.
                    reachedWP = ReachedCheckpoint(tolerance, trajectoryReference.Position[2, 0]);
                }

                // The trajectory only advances after the current checkpoint is reached. The Stay
                // call above therefore keeps returning the same point until then.
                if (reachedWP)
                {
                    // Get next reference in trajectory
                    TrajectoryPoint3D trajectoryReference2 = (TrajectoryPoint3D)trajectoryHandler.Advance();
                    // Update reference
                    UpdateBasicController(BasicControllerType.Displace, new object[] { "newpoint", trajectoryReference2.Position[0, 0], trajectoryReference2.Position[1, 0], trajectoryReference2.Velocity[0, 0], trajectoryReference2.Velocity[1, 0] });
                    UpdateBasicController(BasicControllerType.Depth, trajectoryReference2.Position[2, 0]);
                }

                bool recalculatedWaypointPosition = false;
                if (allowedTrajectoryCorrection)
                {
                    recalculatedWaypointPosition = JoysticUpdateWaypointPosition(positionSource);
                }
                // Update trajectory if the waypoint has been modified
                if (recalculatedWaypointPosition)
                {
                    CreateNewTrajectory();
                }

                // If change was made to the waypoint, update the new position
                if (recalculatedWaypointPosition)
                {
                    // The map marker is updated on a worker thread. It captures the fields at run
                    // time, not their values at this moment.
                    Task.Run(() => { Utility.CreateOrUpdateTargetWaypoint(NewReferenceTargetName, waypointNPositionReference, waypointEPositionReference, HeaveReference + status.WaterLevelMapOffset, ellipses); });

                    //Only once modify the waypoint state to inactive to avoid queue check with Armada server
                    if (referenceWaypointDeactivated == false)
                    {
                        Utility.ChangeWaypointActivationStatus(targetWaypointName, false);
                        referenceWaypointDeactivated = true;
                    }
                }

                // If the written reference is a waypoint and the ROV is close enough to the waypoint, calculate the heading according to the axially convention
                // otherwise depends on the reference given to the controller
                CalculateHeadingInLoop(positionSource, recalculatedWaypointPosition);

                // If the isNavigating field is true (target reference has been received) and ROV is at target and heave reference is reached, create new target reference. Otherwise, do nothing
                if (IsReachedGoal(positionSource, heaveSource))
                {
                    isNavigating = false;
                    OnReached?.Invoke(this, EventArgs.Empty);
                    paused = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Calculates the heading reference in the control loop
        /// </summary>
        /// <param name="positionSource">The source of position</param>
        private void CalculateHeadingInLoop(IPositionSource positionSource, bool recalculatedWaypointPosition)
        {
            if (!faceWaypoint && !faceTarget)
                return;

            // The heading is refreshed only when clockHeading ticks, or right away when the
            // joystick has moved the waypoint.
            if (!clockHeading.Tic() && !recalculatedWaypointPosition)
                return;

            // Within half a metre of the point being faced, the direction to it is unstable, so
            // the previous heading is kept.
            double tolerance = 0.5;
            if (IsCloseToHeadingWaypoint(positionSource, tolerance))
                return;

            double newHeading = CalculateHeadingReference(positionSource);

            // When filtering is on, the new value comes only from the previous and current
            // references, so newHeading is not used on this path.
            if (useHeadingFilter)
            {
                // Avoid weird turns of the reference by converting to the equivalent angle between [-180, 180]
                double diff = (headingReference - previousHeadingReference + 180) % 360 - 180;
                if (diff < -180)
                {
                    diff = diff + 360;
                }

                headingReference = previousHeadingReference + diff;
            }
            else
            {
                headingReference = newHeading;
            }

            UpdateBasicController(BasicControllerType.Yaw, headingReference);
        }

        /// <summary>
        /// Check if the actual position is close to the heading waypoint defined by the axially convention
        /// </summary>
        /// <param name="tolerance">Tolerance where the ROV should be close to the waypoint</param>
        /// <returns></returns>
        private bool IsCloseToHeadingWaypoint(IPositionSource positionSource, double tolerance)
        {
            EMatrix target;
            if (faceWaypoint) {
                target = new EMatrix(3, 1) { lookAtWaypointNPositionReference, lookAtWaypointEPositionReference, 0 };
            }
            else
            {
                target = new EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
            }
            EMatrix vesselPosition = positionSource.AsMatrix;
            return (target - vesselPosition).l2norm() < tolerance;
        }

        /// <summary>
        /// Check if the ROV has reached the target waypoint horizontally and in heave
        /// </summary>
        /// <param name="positionSource">Position source</param>
        /// <param name="heaveSource">Source of height</param>
        /// <returns></returns>
        private bool IsReachedGoal(IPositionSource positionSource, IHeaveSource heaveSource)
        {
            EMatrix waypoint = new EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
            EMatrix vessel = new EMatrix(3, 1) { positionSource.AsMatrix[0, 0], positionSource.AsMatrix[1, 0], 0 };
            // The depth check sends the controller's tolerance and HeaveReference to the Depth
            // controller.
            bool heaveReachedReference = (bool)UpdateBasicController(BasicControllerType.Depth, new object[] { "reached", tolerance, HeaveReference });
            // Horizontal arrival is measured against the waypoint itself, not the offset
            // trajectory target. An ellipse radius larger than the tolerance can therefore keep
            // this false.
            return (waypoint - vessel).l2norm() < tolerance & heaveReachedReference;
        }

        /// <summary>
        /// Check if the ROV has reached the actual reference point of the trajectory
        /// </summary>
        /// <param name="tolerance">Tolerance where the ROV should be close to the waypoint</param>
        /// /// <param name="heaveRef">Value of reference in Z</param>
        /// <returns></returns>
        private bool ReachedCheckpoint(double tolerance, double heaveRef)
        {
            bool horizontalReachedReference = (bool)UpdateBasicController(BasicControllerType.Displace, new object[] { "reached", tolerance });
            bool depthReachedReference = (bool)UpdateBasicController(BasicControllerType.Depth, new object[] { "reached", tolerance, heaveRef });

            return horizontalReachedReference & depthReachedReference;
        }

        /// <summary>
        /// Update method used to change references on the fly of the controller
        /// </summary>
        /// <param name="update">Update object. Different interpretations depending on type.
        /// If update is of type object[]: First element can be a string specifying what
        /// kind of update to take account of. Second element the new piece of information
        /// 'T': Next element is the tuning factor that scales the default gains.
        /// Otherwise, it is interpreted as the target name, the target north coordinate, the target east coordinate, the velocity reference
        /// If update is of type string:
        /// switch (update) {
        /// case "isnavigating":
        ///  return navigating;
        /// case "reached":
        /// return the logic result of reaching a certain specific checkpoint;
        ///  }
        /// </param>
        /// <returns>Return value Object. Is null by default, "isnavigating" message should return navigating (bool) and "reached" message should return the result of reaching a certain checkpoint (bool)</returns>
        public object Update(object update)
        {
            if (update is object[])
            {
                object[] updateArray = (object[])update;
                switch (updateArray[0])
                {
                    // A char key is matched here; the string switch below skips it because the
                    // cast gives null.
                    case 'T':
                        // The tuning is assumed to take possible values [0, 1] and the default parameters are scaled.
                        double alpha = (double)updateArray[1];
                        // The proportional gain scales directly with alpha. The "alpha" query
                        // recovers alpha from this ratio.
                        Kp_northing = alpha * parameters.GetParameter(WaypointParameter.DefPropN);
                        Kp_easting = alpha * parameters.GetParameter(WaypointParameter.DefPropE);

                        double amplpI = 0.2;
                        // The integral scale runs linearly from 0.8 at alpha 0 to 1.0 at alpha 1.
                        // For example, alpha 0.5 gives 0.9.
                        double alphaI = amplpI * (alpha - 0.5) + 0.9;
                        Ki_northing = alphaI * parameters.GetParameter(WaypointParameter.DefInteN);
                        Ki_easting = alphaI * parameters.GetParameter(WaypointParameter.DefInteE);

                        double amplpD = 0.7;
                        // The derivative scale runs from 0.3 at alpha 0 to 1.0 at alpha 1. For
                        // example, alpha 0.5 gives 0.65.
                        double alphaD = amplpD * (alpha - 0.5) + 0.65;
                        Kd_northing = alphaD * parameters.GetParameter(WaypointParameter.DefDeriN);
                        Kd_easting = alphaD * parameters.GetParameter(WaypointParameter.DefDeriE);

                        // The tuned gains are saved, so InitializeControlParameters loads them
                        // later. The force limits are not changed.
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.PropN.ToString(), Kp_northing);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.PropE.ToString(), Kp_easting);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.InteN.ToString(), Ki_northing);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.InteE.ToString(), Ki_easting);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.DeriN.ToString(), Kd_northing);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.DeriE.ToString(), Kd_easting);

                        UpdateBasicController(BasicControllerType.Displace, new object[] { 'T', Kp_northing, Ki_northing, Kd_northing, Fmax_northing, Kp_easting, Ki_easting, Kd_easting, Fmax_easting });
                        break;
                }

                switch (updateArray[0] as string)
                {
                    case "pauseunpause":
                        bool pause = (bool)updateArray[1];
                        // A true-to-false change means unpause. Any other value starts a pause,
                        // but only if position and depth are available; either way, paused is set
                        // from the message below.
                        if (paused && !pause)
                        {
                            // Unpause
                            pauseController.OnRemoved();
                            // A fresh station keeper is built so the next pause does not reuse old
                            // state.
                            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);

                            // Recreate trajectory if waypoint is available
                            if (!(double.IsNaN(northingPositionReference) || double.IsNaN(eastingPositionReference)))
                            {
                                // The basic controllers are re-seeded from the current pose, and
                                // the path is rebuilt from where the ROV drifted during the pause.
                                InitializeInControlLoop();

                                // The waypoint may have been changed. Recreate the trajectory
                                CreateNewTrajectory();
                            }

                            // Remove temporary pause target
                            Task.Run(() => { Utility.RemoveTargetWaypoint(PauseWaypointName); });
                        }
                        else if (PositionHandler.PositionAvailable && HeaveHandler.DepthAvailable)
                        {
                            // Enter pause
                            IPositionSource positionSource = PositionHandler.GetPositionSource();
                            IDepthSource depthSource = HeaveHandler.GetHeaveSource();
                            Task.Run(() =>
                            {
                                Utility.CreateOrUpdateTargetWaypoint(PauseWaypointName, positionSource.Northing, positionSource.Easting, depthSource.Depth + status.WaterLevelMapOffset);
                            });
                        }
                        paused = (bool)updateArray[1];
                        break;
                    case "facetarget":
                        faceTarget = (bool)updateArray[1];
                        if (!faceTarget)
                        {
                            faceWaypoint = false;
                            UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", true });

                            // When facing is turned off, the yaw joystick uses the Yaw
                            // controller's own rate and step size in place of this controller's
                            // defaults.
                            double defRate = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultrate" });
                            double defStepSize = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultstepsize" });

                            rateJSYaw = defRate;
                            stepSizeJSYaw = defStepSize;
                        }
                        else
                        {
                            faceWaypoint = false;
                            UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", false });
                            ResetYawJoystickGains();
                        }
                        break;
                    case "correcttrajectory":
                        allowedTrajectoryCorrection = (bool)updateArray[1];
                        break;
                    case "newvelocity":
                        controlState.ModeState.VelocityReference = (double)updateArray[1];
                        // The trajectory is rebuilt only if one exists, so a speed change before
                        // any target only stores the value.
                        if (trajectoryHandler.HasTrajectory)
                        {
                            CreateNewTrajectory();
                        }
                        break;
                    case "alpha":
                        return Kp_northing / parameters.GetParameter(WaypointParameter.DefPropN);
                    case "t200tuning":
                        if ((bool)updateArray[1])
                        {
                            parameters = new Controller_Parameters.T200_parameters.Waypoint200Parameters<WaypointParameter>();
                        }
                        else
                        {
                            parameters = new WaypointParameters<WaypointParameter>();
                        }
                        InitializeControlParameters();
                        initialized = false;
                        break;
                    case "targetwaypoint":
                        Waypoint targetWaypoint = (Waypoint)updateArray[1];
                        TargetWaypointUpdated(targetWaypoint);
                        break;
                    case "lookatwaypoint":
                        faceTarget = true;
                        faceWaypoint = true;
                        UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", false });
                        Waypoint angleWaypoint = (Waypoint)updateArray[1];
                        lookAtWaypointNPositionReference = angleWaypoint.Northing;
                        lookAtWaypointEPositionReference = angleWaypoint.Easting;
                        break;
                    case "tolerance":
                        tolerance = (double)updateArray[1];
                        break;
                    case "heading":
                        UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", true });
                        faceTarget = false;
                        faceWaypoint = false;
                        rateJSYaw = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultrate" });
                        stepSizeJSYaw = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultstepsize" });
                        UpdateBasicController(BasicControllerType.Yaw, updateArray[1]);
                        break;
                    case "pitch":
                        UpdateBasicController(BasicControllerType.Pitch, updateArray[1]);
                        break;
                    case "depthcontroller":
                        char type = (char)updateArray[1];
                        double value = (double)updateArray[2];

                        // Adjustments add up until the next loop applies them in
                        // JoysticUpdateWaypointPosition. Any type other than '+' or '-' still sets
                        // the flag, with no change in value.
                        if (type == '+')
                            ASDepthAdjustment += value;
                        else if (type == '-')
                            ASDepthAdjustment -= value;

                        ASDepthAdjusted = true;
                        break;

                    default:
                        // The legacy target form is name, north, east and speed. It sets no heave
                        // reference and no trajectory; the trajectory is only rebuilt if the
                        // joystick, an unpause or a speed change triggers it.
                        if (updateArray[0] is string && updateArray.Length == 4) // NEW TARGET WAYPOINT REFERENCE = target name, northing [m], easting [m], velocity [m/s], moved to the end 
                        {
                            ResetPositionReference();
                            targetWaypointName = (string)updateArray[0];
                            northingPositionReference = (double)updateArray[1];
                            eastingPositionReference = (double)updateArray[2];
                            waypointNPositionReference = (double)updateArray[1];
                            waypointEPositionReference = (double)updateArray[2];
                            controlState.ModeState.VelocityReference = (double)updateArray[3];
                            isNavigating = true;
                            Utility.ChangeWaypointActivationStatus(targetWaypointName, true);
                            referenceWaypointDeactivated = false;
                            paused = false;

                            if (!(initialized))
                            {
                                InitializeInControlLoop();
                            }
                        }
                        break;
                }

                // An array whose first element is a Waypoint also sets the speed. TargetWaypointUpdated
                // resets the speed to 0.2, so the trajectory is rebuilt after the speed is stored.
                if (updateArray[0] as Waypoint != null)
                {
                    TargetWaypointUpdated(updateArray[0] as Waypoint);
                    controlState.ModeState.VelocityReference = (double)updateArray[1];
                    CreateNewTrajectory();
                }

            }
            // A non-string update gives null here, and so does an array, so such calls return null
            // unless a case above returned earlier.
            switch (update as string)
            {
                case "isnavigating":
                    return isNavigating;
                case "reached":
                    // This query uses its own fixed 0.125 m tolerance, not the tolerance field.
                    double toleranceM = 0.125;
                    return (bool)UpdateBasicController(BasicControllerType.Displace, new object[] { "reached", toleranceM });

            }

            return null;
        }

        public BasicControllerType[] GetActivationFlags()
        {
            return activationFlags;
        }

        public BasicControllerType[] GetDeactivationFlags()
        {
            return deactivationFlags;
        }

        public void Initialize()
        { }

        public void OnRemoved()
        {
            UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", true });
            UpdateBasicController(BasicControllerType.Depth, new object[] { "allowfiltering", true });
            UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", false });

            controlState.ModeState.Waypoint3dControlOn = false;
            Task.Run(() =>
            {
                Utility.RemoveTargetWaypoint(NewReferenceTargetName);
            });
            
            //Given that the active state of a waypoint is given by a queue that takes care by Armada server, this method can not be called if it is not put in a queue
            Utility.ChangeWaypointActivationStatus(targetWaypointName, true);
            Task.Run(() =>
            {
                Utility.RemoveTargetWaypoint(PauseWaypointName);
            });
            
            pauseController.OnRemoved();
        }

        public void UpdateJoystickInput(GamepadState gamepadState)
        {
            this.gamepadState = gamepadState;
            pauseController.UpdateJoystickInput(gamepadState);
        }

        /// <summary>
        /// Resets controller
        /// </summary>
        public void Reset()
        {
            // ResetPositionReference also sets the speed to 0.2 m/s and clears the reached and
            // navigating flags.
            ResetPositionReference();
            isAltitudeReference = false;
            initialized = false;
            paused = false;
            faceTarget = true;
            allowedTrajectoryCorrection = false;
            ResetYawJoystickGains();
        }

        /// <summary>
        /// Set references to NAN are invalid.
        /// </summary>
        private void ResetPositionReference()
        {
            northingPositionReference = System.Double.NaN;
            eastingPositionReference = System.Double.NaN;
            // Every new target begins with this default speed until a message sets another.
            controlState.ModeState.VelocityReference = 0.2;
            reachedWP = false;
            isNavigating = false;
        }

        /// <summary>
        /// Set the yaw gains to its default value
        /// </summary>
        private void ResetYawJoystickGains()
        {
            rateJSYaw = DefaultRateJSYaw;
            stepSizeJSYaw = DefaultStepSizeJSYaw;
        }
    }
}
