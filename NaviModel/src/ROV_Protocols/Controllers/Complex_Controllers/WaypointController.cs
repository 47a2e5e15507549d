/*
 * Steers an ROV to a target waypoint by feeding north/east, depth or altitude, pitch, roll and yaw
 * references to basic controllers through the UpdateBasicController and SetActivationFlag
 * delegates. Commands arrive through Update, which sets the target, the heading mode, gains,
 * tolerance or pause state. ReferenceControl then runs on each control-loop tick: it primes the
 * basic controllers if needed, applies joystick nudges to the target, re-aims the heading and
 * raises OnReached once the horizontal distance drops under the tolerance. After a goal is reached
 * or a pause is requested, an inner StationKeepingController takes over until the controller is
 * unpaused or given a new target. NaN in the northing and easting position references means that
 * no target is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;

namespace NaviModel.ROV_Protocols.Controllers.Complex_Controllers
{
    internal class WaypointController : IComplexController, IReachableController
    {
        /// <summary>
        /// Controller parameters. Depend on the controller type used.
        /// </summary>
        private ControllerParameters<WaypointParameter> parameters = new WaypointParameters<WaypointParameter>();

        /// <summary>
        /// Internal station keeping controller used when paused.
        /// </summary>
        private StationKeepingController pauseController;

        /// <summary>
        /// The basic actiation flags. These remain constant.
        /// </summary>
        private readonly BasicControllerType[] activationFlags =
        {
            BasicControllerType.Yaw,
            BasicControllerType.Pitch,
            BasicControllerType.Roll,
            BasicControllerType.Depth,
            BasicControllerType.Displace
        };

        // Define here which basic contorllers to deactivate
        private readonly BasicControllerType[] deactivationFlags =
        {
            BasicControllerType.Displace
        };

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="controlState"></param>
        /// <param name="UpdateBasicController"></param>
        /// <param name="SetActivationFlag"></param>
        public WaypointController(ROVStatus status,
                                  ROVControlState controlState,
                                  Func<BasicControllerType, object, object> UpdateBasicController,
                                  Action<BasicControllerType, bool> SetActivationFlag)
        {
            // The same status, control state and delegates are later handed to every pause
            // controller, so the station keeper drives the same basic controllers as this class.
            this.status = status;
            this.controlState = controlState;
            this.UpdateBasicController = UpdateBasicController;
            this.SetActivationFlag = SetActivationFlag;

            // Make it possible to set these from the control center...
            controlState.ModeState.Waypoint3dControlOn = true;

            // This instance is replaced by a fresh one whenever the controller is unpaused through
            // the "pauseunpause" command.
            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);

            // Gains must be loaded before Reset, because InitializeInControlLoop, which runs
            // later, forwards them to the displace controller.
            this.InitializeControlParameters();

            // The heading clock is gated in CalculateHeadingInLoop, and the three joystick clocks
            // are gated in JoysticUpdateWaypointPosition.
            clockHeading = new ROvClock(10);
            clockJSYaw = new ROvClock();
            clockJSSurge = new ROvClock();
            clockJSSway = new ROvClock();

            // Reset leaves no target (NaN references), turns heading-toward-target on and sets the
            // joystick yaw step and rate to their defaults.
            Reset();
        }

        /// <summary>
        /// Initializes control parameters.
        /// </summary>
        /// <returns>Boolean - Indicates if the controller is ready for execution</returns>
        private bool InitializeControlParameters()
        {
            // Each gain set holds a proportional, integral, derivative and maximum-force value,
            // read from whichever parameter set is active (standard or T200).
            Kp_northing = parameters.GetParameter(WaypointParameter.PropN);
            Ki_northing = parameters.GetParameter(WaypointParameter.InteN);
            Kd_northing = parameters.GetParameter(WaypointParameter.DeriN);
            Fmax_northing = parameters.GetParameter(WaypointParameter.FMaxN);

            Kp_easting = parameters.GetParameter(WaypointParameter.PropE);
            Ki_easting = parameters.GetParameter(WaypointParameter.InteE);
            Kd_easting = parameters.GetParameter(WaypointParameter.DeriE);
            Fmax_easting = parameters.GetParameter(WaypointParameter.FMaxE);

            // This is the reach radius used by IsReachedGoal. The "tolerance" command overrides
            // it, and a "t200tuning" command resets it to 0.2 because it calls this method again.
            tolerance = 0.2 ; // [m]

            return true;
        }

        /// <summary>
        /// Initializes control in the control loop.
        /// </summary>
        private void InitializeInControlLoop()
        {
            // The current measured heading becomes the starting heading reference, and the
            // previous value is set equal to it.
            IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();
            headingReference = attitudeSource.Heading ;
            previousHeadingReference = headingReference;

            // Pitch and roll are held at zero unless their assist modes are on, in which case they
            // follow the operator's references from the mode state.
            if (!controlState.ModeState.PitchAssistOn)
            {
                UpdateBasicController(BasicControllerType.Pitch, 0);
            }
            else
            {
                UpdateBasicController(BasicControllerType.Pitch, controlState.ModeState.PitchReference);
            }

            if (!controlState.ModeState.RollAssistOn)
            {
                UpdateBasicController(BasicControllerType.Roll, 0);
            }
            else
            {
                UpdateBasicController(BasicControllerType.Roll, controlState.ModeState.RollReference);
            }

            // A heave reference of exactly 0 counts as "none", so the ROV holds its present
            // altitude or depth. Any non-zero value is sent as the reference itself.
            if (isAltitudeReference)
            {
                if (heaveReference != 0)
                {
                    UpdateBasicController(BasicControllerType.Altitude, heaveReference);
                }
                else
                {
                    // The heave source is read through its altitude interface here and through its
                    // depth interface in the other branch.
                    IAltitudeSource altitudeSource = HeaveHandler.GetHeaveSource();
                    UpdateBasicController(BasicControllerType.Altitude, altitudeSource.Altitude);
                }
            }
            else
            {
                if (heaveReference != 0)
                {
                    UpdateBasicController(BasicControllerType.Depth, heaveReference);
                }
                else
                {
                    IDepthSource depthSource = HeaveHandler.GetHeaveSource();
                    UpdateBasicController(BasicControllerType.Depth, depthSource.Depth);
                }
            }

            // The displace controller receives two settings: "externaltrajectory" set to false,
            // then a 'T' gain packet with the four northing values (Kp, Ki, Kd, Fmax) followed by
            // the four easting values. Update sends the same packet after retuning.
            UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", false });
            UpdateBasicController(BasicControllerType.Displace, new object[] { 'T', Kp_northing, Ki_northing, Kd_northing, Fmax_northing, 
                                                                                                    Kp_easting, Ki_easting, Kd_easting, Fmax_easting });
            // While this flag stays true, ReferenceControl and the target setters skip this
            // priming step.
            initialized = true;
        }

        /// <summary>
        /// Calculates heading reference according to certain options specified by the 3D controller:
        /// - Look at target
        /// - Turn towards special waypoint
        /// </summary>
        /// <param name="positionSource"></param>
        /// <returns></returns>
        private double CalculateHeadingReference(IPositionSource positionSource)
        {
            // Converts the bearing from radians to degrees, which is the unit the yaw controller
            // is sent in CalculateHeadingInLoop.
            return Utility.Convert.RadToDeg(CalculateTargetFacingHeading(positionSource));
        }


        /// <summary>
        /// Calculates the heading towards the target facing waypoint or the target waypoint.
        /// </summary>
        /// <param name="positionSource"></param>
        /// <returns></returns>
        private double CalculateTargetFacingHeading(IPositionSource positionSource)
        {
            EMatrix waypointPosition;
            double heading;
            // When faceWaypoint is set, the ROV turns toward the separately chosen look-at point.
            // Otherwise it turns toward the navigation waypoint.
            if (faceWaypoint)
            {
                waypointPosition = new EMatrix(3, 1) { lookAtWaypointNPositionReference, lookAtWaypointEPositionReference, 0 };
            }
            else
            {
                waypointPosition = new EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
            }

            EMatrix position = positionSource.AsMatrix;
            EMatrix positionError = waypointPosition - position;
            // Atan2 of the east error over the north error gives a bearing measured from north
            // toward east. For example, a waypoint 10 m north and 10 m east of the ROV gives
            // atan2(10, 10) = π/4, which is 45°.
            heading = Math.Atan2(positionError[1, 0], positionError[0, 0]);

            return heading;
        }


        /// <summary>
        /// Onlt for assumming a control of the waypoints through the joystick during "move to target" mode
        /// </summary>
        bool faceWaypoint, faceTarget;


        /// <summary>
        /// A clock which is used to limit the rate that the heading reference gets updated.
        /// </summary>
        private ROvClock clockHeading;
        private const double DefaultRate = 4.0;

        /// <summary>
        /// A clock used to limit the rate that the yaw reference gets updated when using gamepad.
        /// </summary>
        private ROvClock clockJSYaw;
        /// <summary>
        /// The heading change, in degrees, applied on each accepted yaw-stick tick, before it is
        /// multiplied by the yaw joystick gain. It is either reset to 2 or loaded from the yaw
        /// controller's defaults.
        /// </summary>
        private double stepSizeJSYaw;
        private const double DefaultStepSizeJSYaw = 2.0;
        /// <summary>
        /// Divides the yaw tick wait in JoysticUpdateWaypointPosition, so a larger rate gives
        /// shorter waits before the clamp applies.
        /// </summary>
        private double rateJSYaw;
        private const double DefaultRateJSYaw = 4.0;

        /// <summary>
        /// A clock used to limit the rate that the surge reference gets updated when using gamepad.
        /// </summary>
        private ROvClock clockJSSurge;

        /// <summary>
        /// A clock used to limit the rate that the sway reference gets updated when using gamepad.
        /// </summary>
        private ROvClock clockJSSway;
        /// <summary>
        /// Surge and sway nudges move the target by 0.25 m times the axis gain per tick. The same
        /// value is also the smallest obstacle-ellipse stand-off used in TargetWaypointUpdated.
        /// </summary>
        private const double DefaultStepSizeJSSway = 0.25;
        private const double DefaultRateJSSway = 4.0;

        /// <summary>
        /// Indicates whether the controller is initialized for navigation.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Indicates whether the controller is navigating towards a waypoint.
        /// </summary>
        private bool isNavigating;


        /// <summary>
        /// Indicates whether the trajectory may be corrected with the joystick.
        /// </summary>
        bool allowedTrajectoryCorrection;

        /// <summary>
        /// Previous heading reference.
        /// </summary>
        private double previousHeadingReference;


        /// <summary>
        /// Current overall heading reference for the ROV.
        /// </summary>
        private double headingReference;

        /// <summary>
        /// Indicates whether the heading reference is filtered.
        /// </summary>
        private bool useHeadingFilter;

        /// <summary>
        /// Position of the waypoint to look at.
        /// </summary>
        private double lookAtWaypointNPositionReference;
        /// <summary>
        /// Only read when faceWaypoint is true, which the "lookatwaypoint" command sets.
        /// </summary>
        private double lookAtWaypointEPositionReference;

        /// <summary>
        /// Navigation target.
        /// </summary>
        private double waypointNPositionReference, waypointEPositionReference;

        /// <summary>
        /// Distance within which the waypoint counts as reached.
        /// </summary>
        private double tolerance;

        /// <summary>
        /// Current target waypoint name.
        /// </summary>
        private string targetWaypointName;


        /// <summary>
        /// List of possibe directions to obstacles around
        /// it as an ellipse around the Waypoint
        /// </summary>
        private List<Ellipse> ellipses;


        /// <summary>
        /// Name of waypoint if a new reference is used.
        /// </summary>
        private const string NewReferenceTargetName = "New Reference";

        /// <summary>
        /// Flag to indicate if waypoint on target have been deactivated
        /// </summary>
        bool referenceWaypointDeactivated;

        /// <summary>
        /// Current northing position reference.
        /// </summary>
        private double northingPositionReference;

        /// <summary>
        /// Current easting position reference.
        /// </summary>
        private double eastingPositionReference;

        /// <summary>
        /// Current heave reference.
        /// </summary>
        private double heaveReference;
        /// <summary>
        /// Holds the last depth reference seen. JoysticUpdateWaypointPosition compares it with the
        /// control state's depth reference, so that a depth change from elsewhere also republishes
        /// the corrected waypoint.
        /// </summary>
        private double rememberedDepthReference;


        /// <summary>
        /// Indicates whether the heave reference is an altitude reference.
        /// </summary>
        private bool isAltitudeReference;


        /// <summary>
        /// gamepad state <see cref="GamepadState"/>
        /// </summary>
        private GamepadState gamepadState;

        /// <summary>
        /// Rov control state <see cref="ROVControlState"/>
        /// </summary>
        private readonly ROVControlState controlState;

        /// <summary>
        /// Rov status <see cref="ROVStatus"/>
        /// </summary>
        private readonly ROVStatus status;

        /// <summary>
        /// Northing gains
        /// </summary>
        private double Kp_northing, Ki_northing, Kd_northing, Fmax_northing;

        /// <summary>
        /// Easting gains
        /// </summary>
        private double Kp_easting, Ki_easting, Kd_easting, Fmax_easting;


        /// <summary>
        /// Has waypoint been reached. Used to determine if the waypoint controller should be disabled and the pause controller activated.
        /// </summary>
        bool paused;

        /// <summary>
        /// Name of the marker waypoint created at the ROV's position when paused. It is removed on
        /// unpause and in OnRemoved.
        /// </summary>
        private const string PauseWaypointName = "Pause";

        /// <summary>
        /// Raised from ReferenceControl in the same tick that pauses the controller, so subscribers
        /// see the station keeper take over next.
        /// </summary>
        public event EventHandler OnReached;

        /// <summary>
        /// Messages sent through this delegate vary by purpose: double arrays carry north, east and
        /// velocity targets; object arrays carry named settings or gain packets; plain values carry
        /// references. For queries such as "defaultrate" and "reached", the return value is cast by
        /// the caller.
        /// </summary>
        public Func<BasicControllerType, object, object> UpdateBasicController { get; set; }


        /// <summary>
        /// Define how the basic controller flags are changed according to the functionality of this controller.
        /// </summary>
        public Action<BasicControllerType, bool> SetActivationFlag { get; set; }


        /// <summary>
        /// Executes in control loop.
        /// </summary>
        /// <returns></returns>
        public bool ReferenceControl()
        {
            // On the unpaused path this flag is never set, so the method returns false there. When
            // paused, the station keeper's result is returned instead.
            bool waypointsTimeout = false;

            // When paused, the flag is cleared so that the basic controllers are primed again on
            // the first unpaused tick. The station keeper is initialized and given the latest
            // joystick state on every paused tick.
            if (paused)
            {
                // Do not update heading.
                initialized = false;
                pauseController.Initialize();
                pauseController.UpdateJoystickInput(gamepadState);
                return pauseController.ReferenceControl();
            }

            // Priming happens lazily on the first loop tick after a target, a tuning change or a
            // pause. For example, after "t200tuning" the new gain packet reaches the displace
            // controller here.
            if (!initialized)
            {
                InitializeInControlLoop();
            }

            // Runs in control loop
            if (!double.IsNaN(northingPositionReference) && !double.IsNaN(eastingPositionReference) && PositionHandler.PositionAvailable)
            {
                IPositionSource positionSource = PositionHandler.GetPositionSource();
                bool positionUpdated = false;
                if (allowedTrajectoryCorrection)
                {
                    // Joystick nudges are only applied while the "correcttrajectory" command has
                    // enabled them. Otherwise the target stays where it was set.
                    positionUpdated = JoysticUpdateWaypointPosition(positionSource);
                }

                if (positionUpdated)
                {
                    // The shifted target goes to the displace controller at the current velocity
                    // reference. A marker waypoint named "New Reference" is then published in the
                    // background, with its depth converted back to the map frame by adding the
                    // water-level offset.
                    UpdateBasicController(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });

                    if (positionUpdated)
                    {
                        Task.Run(() => Utility.CreateOrUpdateTargetWaypoint(NewReferenceTargetName, waypointNPositionReference,
                            waypointEPositionReference,
                            controlState.ModeState.DepthReference + status.WaterLevelMapOffset,
                            ellipses));

                        // "Deactivate" the original target waypoint
                        if (!referenceWaypointDeactivated)
                        {
                            // The original target is marked inactive only once per target.
                            // TargetWaypointUpdated and the four-element command reset the flag,
                            // and OnRemoved marks the target active again.
                            Utility.ChangeWaypointActivationStatus(targetWaypointName, false);
                            referenceWaypointDeactivated = true;
                        }
                    }
                }

                // The heading is updated before the reach test, so on the tick when the goal is
                // reached the yaw reference may still be adjusted once.
                CalculateHeadingInLoop(positionSource, positionUpdated);
                // Reaching the goal stops navigation, notifies listeners and pauses. From the next
                // tick on, the station keeper holds the position.
                if (IsReachedGoal(positionSource))
                {
                    isNavigating = false;
                    OnReached?.Invoke(this, EventArgs.Empty);
                    paused = true;
                }
            }

            return waypointsTimeout;
        }

        /// <summary>
        /// Calculates the heading reference.
        /// </summary>
        /// <param name="positionSource"></param>
        /// <param name="recalculatedWaypointPosition"></param>
        private void CalculateHeadingInLoop(IPositionSource positionSource, bool recalculatedWaypointPosition)
        {
            // Only perform heading updates if needed.
            if (!faceWaypoint && !faceTarget)
            {
                // Heading updates depend on two flags. With faceTarget off, yaw is left to manual
                // or joystick control. With faceTarget on and faceWaypoint off, the ROV faces the
                // navigation waypoint. With both on, it faces the look-at point.
                return;
            }

            // Update the heading at the desired rate only, unless the update is required due to external influence.
            if (!clockHeading.Tic() && !recalculatedWaypointPosition)
            {
                // The rate limit is bypassed when the joystick has just moved the target, so the
                // heading follows the nudge without waiting for the clock.
                return;
            }

            // This local 0.5 m radius hides the reach tolerance field. It only stops the heading
            // from swinging wildly once the bearing point is nearly under the ROV.
            double tolerance = 0.5; // [m]

            // If the ROV is too close to the waypoint/heading, just let the ROV maintain its current heading.
            if (IsCloseToHeadingWaypoint(positionSource, tolerance))
            {
                return;
            }

            double newHeadingReference = CalculateHeadingReference(positionSource);

            if (useHeadingFilter)
            {
                double diff = ((headingReference - previousHeadingReference + 180) % 360) - 180;
                if (diff < -180)
                    diff += 360;
                headingReference = previousHeadingReference + diff;
            }
            else
            {
                // Without the filter, the newly computed bearing in degrees becomes the yaw
                // reference directly.
                headingReference = newHeadingReference;
            }

            UpdateBasicController(BasicControllerType.Yaw, headingReference);
        }

        /// <summary>
        /// Indicates whether the ROV is dangerously close to the heading waypoint.
        /// </summary>
        /// <param name="positionSource"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        private bool IsCloseToHeadingWaypoint(IPositionSource positionSource, double tolerance)
        {
            EMatrix waypointPosition;
            if (faceWaypoint)
            {
                waypointPosition = new EMatrix(3, 1) { lookAtWaypointNPositionReference, lookAtWaypointEPositionReference, 0 };
            }
            else
            {
                waypointPosition = new EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
            }

            EMatrix position = positionSource.AsMatrix;
            double axyDistanceToWaypoint = (waypointPosition - position).l2norm();

            // A distance of, for example, 0.4 m is under the 0.5 m passed in from
            // CalculateHeadingInLoop, so the heading update is skipped.
            return axyDistanceToWaypoint < tolerance;
        }


        /// <summary>
        /// Both points have their third component set to 0, so only the horizontal distance to the
        /// navigation waypoint is compared against the tolerance. For example, a waypoint at (100,
        /// 50) and the ROV at (100.1, 50.1) are 0.141 m apart, which is under 0.2, so the goal is
        /// reached.
        /// </summary>
        private bool IsReachedGoal(IPositionSource positionSource)
        {
            EMatrix p2 = new EMatrix(3, 1);
            p2.Add(waypointNPositionReference);
            p2.Add(waypointEPositionReference);
            p2.Add(0);

            EMatrix p1 = new EMatrix(3, 1)
            {
                positionSource.AsMatrix[0, 0],
                positionSource.AsMatrix[1, 0],
                0
            };

            return (p2 - p1).l2norm() < tolerance;
        }

        private void TargetWaypointUpdated(Waypoint waypoint)
        {
            // Clearing the references sets the velocity reference back to 0.2 and clears
            // initialized, so InitializeInControlLoop always runs further down in this method.
            ResetPositionReference();
            initialized = false;
            targetWaypointName = waypoint.Name;
            waypointNPositionReference = waypoint.Northing;
            waypointEPositionReference = waypoint.Easting;
            isAltitudeReference = waypoint.ZIsAltitude;
            // The waypoint depth is in the map frame. Subtracting the water-level offset gives the
            // controller's heave reference, and marker waypoints add the offset back when created.
            heaveReference = waypoint.Depth - status.WaterLevelMapOffset;
            rememberedDepthReference = heaveReference;

            // With obstacle ellipses present, the displace target is moved off the waypoint,
            // toward the ROV, by the smallest ellipse radius, with 0.25 m as the minimum. For
            // example, a waypoint at (0, 0), the ROV at (10, 0) and a smallest radius of 3 give
            // the target (3, 0). A radius of 0.1 would be raised to 0.25, giving (0.25, 0).
            if (waypoint.Ellipses.Count > 0)
            {
                double offset = Utility.Clamp(waypoint.Ellipses.Aggregate((min, x) => x.Radius_m < min.Radius_m ? x : min).Radius_m, DefaultStepSizeJSSway, double.MaxValue);
                var currentPosition = PositionHandler.GetPositionSource().AsMatrix;
                var northingEasting = new EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
                var distance = (currentPosition - northingEasting).l2norm();

                // The difference divided by its length is a unit vector from the waypoint toward
                // the ROV. Scaling it by the offset gives the stand-off shift.
                EMatrix recalculatedWaypointPosition = offset * ((currentPosition - northingEasting) / distance);

                northingEasting += recalculatedWaypointPosition;
                northingPositionReference = northingEasting[0, 0];
                eastingPositionReference = northingEasting[1, 0];
            }
            else
            {
                // The heading and reach tests always use waypointN/E. Without ellipses the
                // displace target equals that point; with ellipses it is the shifted point.
                northingPositionReference = waypointNPositionReference;
                eastingPositionReference = waypointEPositionReference;
            }

            isNavigating = true;
            Utility.ChangeWaypointActivationStatus(targetWaypointName, true);
            referenceWaypointDeactivated = false;
            paused = false;

            // Initialize activation flags.
            if (isAltitudeReference)
            {
                SetActivationFlag(BasicControllerType.Altitude, true);
            }
            else
            {
                SetActivationFlag(BasicControllerType.Depth, true);
            }

            if (!initialized)
            {
                InitializeInControlLoop();
            }

            // The velocity sent here is the 0.2 default set by ResetPositionReference. Callers
            // that need another velocity send the target again, as the Waypoint branch of Update
            // does.
            UpdateBasicController(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });
        }

        // Updates waypoint position upon joystick input according to surge and sway axes. 
        // Updates rate and amount to move upon yaw axis joystick input
        private bool JoysticUpdateWaypointPosition(IPositionSource positionSource)
        {
            // Variables required by the transformations below
            EMatrix currentPosition = positionSource.AsMatrix;
            // Two points move together: the displace target (the joystick position) and the
            // navigation waypoint. This keeps any ellipse stand-off between them the same.
            EMatrix joystickPosition = new EMatrix(3, 1) { northingPositionReference, eastingPositionReference, 0 };
            EMatrix waypointPosition = new EMatrix(3, 1) { waypointNPositionReference, waypointEPositionReference, 0 };
            bool recalculatedWaypointPosition = false;


            // Yaw operation
            double relativeYawIntensity = gamepadState.AxisValues[JoystickAxis.Yaw] / gamepadState.JoystickGain.Gains[JoystickAxis.Yaw];
            const double zeroThreshold = 5;                             // 0 +- 5 deadzone where input is ignored
            const int minTimeBetweenUpdatesJSYaw = 1;
            const int maxTimeBetweenUpdatesJSYaw = 40;
            bool insideHysteresis = Math.Abs(relativeYawIntensity) < zeroThreshold;

            int maxWait = 40;
            if (insideHysteresis == false)
            {
                // The yaw wait shrinks as the stick is pushed further and is clamped to between 1
                // and 40. For example, with rateJSYaw 4 and an intensity of 500, (40/4)·(1000/500)
                // = 20. With an intensity of 100 the result is 100, which is clamped to 40.
                maxWait = (int)((maxTimeBetweenUpdatesJSYaw / rateJSYaw) * (1000 / Math.Abs(relativeYawIntensity)));
                maxWait = (int)Utility.Clamp(maxWait, minTimeBetweenUpdatesJSYaw, maxTimeBetweenUpdatesJSYaw);
            }

            // Because && evaluates left to right, the yaw clock's Tic is called on every pass,
            // even when the stick is inside the deadzone.
            if (clockJSYaw.Tic(maxWait) && insideHysteresis == false)
            {
                // Each accepted tick turns the target by a fixed step times the gain, with only
                // the stick's sign deciding the direction. For example, a step of 2 and a gain of
                // 1 give ±2° per tick.
                double changeInHeading = stepSizeJSYaw * gamepadState.JoystickGain.Gains[JoystickAxis.Yaw] * Math.Sign(relativeYawIntensity);

                // A full turn or more is reduced by one 360° subtraction toward zero. For example,
                // 370° becomes 10°.
                if (Math.Abs(changeInHeading) >= 360)
                {
                    changeInHeading -= 360 * Math.Sign(changeInHeading);
                }

                // Both points are rotated about the ROV's current position, so yawing the stick
                // swings the target around the ROV and keeps its distance.
                joystickPosition = currentPosition + Utility.R_z(Utility.Convert.DegToRad(changeInHeading)) * (joystickPosition - currentPosition);
                waypointPosition = currentPosition + Utility.R_z(Utility.Convert.DegToRad(changeInHeading)) * (waypointPosition - currentPosition);

                northingPositionReference = joystickPosition[0, 0];
                eastingPositionReference = joystickPosition[1, 0];

                waypointNPositionReference = waypointPosition[0, 0];
                waypointEPositionReference = waypointPosition[1, 0];

                recalculatedWaypointPosition = true;
            }

            // Surge and sway operation.
            double relativeSurgeIntensity = gamepadState.AxisValues[JoystickAxis.Surge] / gamepadState.JoystickGain.Gains[JoystickAxis.Surge];
            double relativeSwayIntensity = gamepadState.AxisValues[JoystickAxis.Sway] / gamepadState.JoystickGain.Gains[JoystickAxis.Sway];
            double relativeHeaveIntensity = gamepadState.AxisValues[JoystickAxis.Heave] / gamepadState.JoystickGain.Gains[JoystickAxis.Heave];

            bool insideHysteresisSurge = Math.Abs(relativeSurgeIntensity) < zeroThreshold;
            bool insideHysteresisSway = Math.Abs(relativeSwayIntensity) < zeroThreshold;

            // Heave input, or a depth reference changed elsewhere, does not move the target. It
            // only marks the target as changed, so the caller republishes the marker waypoint with
            // the new depth.
            if (Math.Abs(relativeHeaveIntensity) >= zeroThreshold || controlState.ModeState.DepthReference != rememberedDepthReference)
            {
                recalculatedWaypointPosition = true;
                rememberedDepthReference = controlState.ModeState.DepthReference;
            }

            maxWait = maxTimeBetweenUpdatesJSYaw;
            int maxWaitSway = maxTimeBetweenUpdatesJSYaw;
            if (insideHysteresisSurge == false)
            {
                // The surge and sway waits use 10·(1000/|intensity|), clamped to between 1 and 40.
                // For example, an intensity of 500 gives 20, while any intensity below 250 gives
                // the full 40.
                maxWait = (int)(10 * (1000 / Math.Abs(relativeSurgeIntensity)));
                maxWait = (int)Utility.Clamp(maxWait, minTimeBetweenUpdatesJSYaw, maxTimeBetweenUpdatesJSYaw);
            }
            if (insideHysteresisSway == false)
            {
                maxWaitSway = (int)(10 * (1000 / Math.Abs(relativeSwayIntensity)));
                maxWaitSway = (int)Utility.Clamp(maxWaitSway, minTimeBetweenUpdatesJSYaw, maxTimeBetweenUpdatesJSYaw);
            }

            if (clockJSSurge.Tic(maxWait) && insideHysteresisSurge == false)
            {
                // Surge moves the target along the ROV's own forward axis: a 0.25 m step times the
                // gain is rotated by the measured heading into north and east.
                double surgeIntensityChange = DefaultStepSizeJSSway * gamepadState.JoystickGain.Gains[JoystickAxis.Surge] * Math.Sign(relativeSurgeIntensity);
                double currentHeading = AttitudeHandler.GetAttitudeSource().Heading;

                EMatrix changeInSurge = new EMatrix(3, 1) { surgeIntensityChange, 0, 0 };
                joystickPosition = joystickPosition + Utility.R_z(Utility.Convert.DegToRad(currentHeading)) * changeInSurge;
                waypointPosition = waypointPosition + Utility.R_z(Utility.Convert.DegToRad(currentHeading)) * changeInSurge;

                northingPositionReference = joystickPosition[0, 0];
                eastingPositionReference = joystickPosition[1, 0];

                waypointNPositionReference = waypointPosition[0, 0];
                waypointEPositionReference = waypointPosition[1, 0];

                recalculatedWaypointPosition = true;
            }

            if (clockJSSway.Tic(maxWaitSway) && insideHysteresisSway == false)
            {
                // Sway uses the same step along the second axis before the heading rotation, so it
                // shifts the target sideways relative to the ROV.
                double swayIntensityChange = DefaultStepSizeJSSway * gamepadState.JoystickGain.Gains[JoystickAxis.Sway] * Math.Sign(relativeSwayIntensity);
                double currentHeading = AttitudeHandler.GetAttitudeSource().Heading;

                EMatrix changeInSway = new EMatrix(3, 1) { 0, swayIntensityChange, 0 };
                joystickPosition = joystickPosition + Utility.R_z(Utility.Convert.DegToRad(currentHeading)) * changeInSway;
                waypointPosition = waypointPosition + Utility.R_z(Utility.Convert.DegToRad(currentHeading)) * changeInSway;

                northingPositionReference = joystickPosition[0, 0];
                eastingPositionReference = joystickPosition[1, 0];

                waypointNPositionReference = waypointPosition[0, 0];
                waypointEPositionReference = waypointPosition[1, 0];

                recalculatedWaypointPosition = true;
            }

            // True if any of yaw, surge, sway, heave input or a depth reference change occurred on
            // this call.
            return recalculatedWaypointPosition;
        }

        /// <summary>
        /// Not used: Filters the reference with an exponential filter.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="previousFilterState"></param>
        private double ReferenceFilter(double input, ref double previousFilterState)
        {
            double referenceTimeConstant = 1.0; // [s]
            // With a 0.025 s step and a 1 s time constant, alpha is about 0.0247. For example, a
            // previous state of 0 and an input of 10 give about 0.247.
            double alpha = 1.0 - Math.Exp(-0.025 / referenceTimeConstant); // Discretized time based on sampling rate of 40Hz

            double newFilteredValue = (1 - alpha) * previousFilterState + alpha * input;
            previousFilterState = newFilteredValue;
            return newFilteredValue;
        }

        #region API

        public object Update(object update)
        {
            if (update is object[])
            {
                object[] updateSettings = (object[])update;

                // The 'T' message retunes all gains from a single factor. After this branch, the
                // string switch gets null for a char, falls to default and does nothing, and the
                // method returns null.
                if (updateSettings[0] is char)
                {
                    var gain = (char)updateSettings[0];
                    if (gain == 'T')
                    {
                        // Proportional gains scale linearly with the factor, relative to their
                        // default values.
                        double val = (double)updateSettings[1];
                        Kp_northing = val * parameters.GetParameter(WaypointParameter.DefPropN);
                        Kp_easting = val * parameters.GetParameter(WaypointParameter.DefPropE);

                        // The integral coefficient maps a factor of 0 → 0.8, 0.5 → 0.9 and 1 →
                        // 1.0.
                        double valCoeffWp = 0.20000000000000007 * (val - 0.5) + 0.9;
                        Ki_northing = valCoeffWp * parameters.GetParameter(WaypointParameter.DefInteN);
                        Ki_easting = valCoeffWp * parameters.GetParameter(WaypointParameter.DefInteE);

                        // The derivative coefficient maps a factor of 0 → 0.3, 0.5 → 0.65 and 1 →
                        // 1.0. The maximum forces are left unchanged.
                        double valCoeffWpd = 0.7000000000000001 * (val - 0.5) + 0.65;
                        Kd_northing = valCoeffWpd * parameters.GetParameter(WaypointParameter.DefDeriN);
                        Kd_easting = valCoeffWpd * parameters.GetParameter(WaypointParameter.DefDeriE);

                        // The new gains are persisted under this controller's parameter name
                        // before they are forwarded to the displace controller.
                        ControllerParameterWriter.Write(this.parameters.GetControllerName(),
                            WaypointParameter.PropN.ToString(), Kp_northing);
                        ControllerParameterWriter.Write(this.parameters.GetControllerName(),
                            WaypointParameter.PropE.ToString(), Kp_easting);
                        ControllerParameterWriter.Write(this.parameters.GetControllerName(),
                            WaypointParameter.InteN.ToString(), Ki_northing);
                        ControllerParameterWriter.Write(this.parameters.GetControllerName(),
                            WaypointParameter.InteE.ToString(), Ki_easting);
                        ControllerParameterWriter.Write(this.parameters.GetControllerName(),
                            WaypointParameter.DeriN.ToString(), Kd_northing);
                        ControllerParameterWriter.Write(this.parameters.GetControllerName(),
                            WaypointParameter.DeriE.ToString(), Kd_easting);

                        UpdateBasicController(BasicControllerType.Displace, new object[] { 'T', Kp_northing, Ki_northing, Kd_northing, Fmax_northing,
                                                                                                    Kp_easting, Ki_easting, Kd_easting, Fmax_easting });
                    }
                }

                switch (updateSettings[0] as string)
                {
                    case "pauseunpause":
                        // In every case, including when neither branch below runs, the pause state
                        // ends up equal to the requested value.
                        bool pauseStatus = (bool)updateSettings[1];

                        // Reactivate waypoint controller
                        if (paused && !pauseStatus)
                        {
                            // On resume, the target is sent again only if one exists. The used
                            // station keeper is removed and replaced, and the pause marker is
                            // deleted in the background.
                            if (!double.IsNaN(northingPositionReference) && !double.IsNaN(eastingPositionReference))
                            {
                                InitializeInControlLoop();
                                UpdateBasicController(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });
                            }
                            pauseController.OnRemoved();
                            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);
                            Task.Run(() => Utility.RemoveTargetWaypoint(PauseWaypointName));
                        }
                        // Pause Waypoint controller
                        else if (PositionHandler.PositionAvailable && HeaveHandler.DepthAvailable)
                        {
                            // Any request other than a resume, given valid position and depth,
                            // drops a "Pause" marker waypoint at the ROV's position, with its
                            // depth converted to the map frame.
                            var positionSource = PositionHandler.GetPositionSource();
                            var depthSource = HeaveHandler.GetHeaveSource();
                            Task.Run(() => Utility.CreateOrUpdateTargetWaypoint(PauseWaypointName, positionSource.Northing,
                            positionSource.Easting, depthSource.Depth + status.WaterLevelMapOffset));
                        }
                        paused = pauseStatus;
                        return null;

                    case "facetarget":
                        faceTarget = (bool)updateSettings[1];
                        // Turning target facing off gives yaw back to the operator and takes the
                        // yaw joystick step and rate from the yaw controller's own defaults.
                        if (faceTarget == false)
                        {
                            faceWaypoint = false;
                            UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", true });
                            double rateJSYawPreset = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultrate" });
                            double stepSizeJSYawPreset = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultstepsize" });
                            rateJSYaw = rateJSYawPreset;
                            stepSizeJSYaw = stepSizeJSYawPreset;
                        }
                        else
                        {
                            // Turning it on clears the look-at point, so the ROV faces the
                            // navigation waypoint, and restores the 2° step and rate of 4.
                            faceWaypoint = false;
                            UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", false });
                            ResetYawJoystickGains();
                        }
                        return null;

                    case "correcttrajectory":
                        allowedTrajectoryCorrection = (bool)updateSettings[1];
                        return null;

                    case "newvelocity":
                        // The current target is sent again at once with the new velocity, using
                        // whatever northing and easting references are currently held.
                        controlState.ModeState.VelocityReference = (double)updateSettings[1];
                        UpdateBasicController(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });
                        return null;

                    case "alpha":
                        // Dividing Kp by its default recovers the factor last given to the 'T'
                        // message. For example, a factor of 0.8 returns 0.8.
                        return Kp_northing / parameters.GetParameter(WaypointParameter.DefPropN);

                    case "t200tuning":
                        if ((bool)updateSettings[1])
                        {
                            // Switching parameter sets reloads all gains and resets the tolerance
                            // to 0.2. The cleared flag makes the next loop tick send the new gain
                            // packet.
                            parameters = new Waypoint200Parameters<WaypointParameter>();
                        }
                        else
                        {
                            parameters = new WaypointParameters<WaypointParameter>();
                        }
                        InitializeControlParameters();
                        initialized = false;
                        return null;

                    case "targetwaypoint":
                        Waypoint target = (Waypoint)updateSettings[1];
                        TargetWaypointUpdated(target);
                        return null;

                    case "lookatwaypoint":
                        // Both flags are set, so CalculateHeadingInLoop aims at this point instead
                        // of the navigation waypoint. Yaw is made non-adjustable so the operator
                        // cannot override it.
                        faceTarget = true;
                        faceWaypoint = true;
                        UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", false });
                        Waypoint lookAtPosition = (Waypoint)updateSettings[1];
                        lookAtWaypointNPositionReference = lookAtPosition.Northing;
                        lookAtWaypointEPositionReference = lookAtPosition.Easting;
                        return null;

                    case "tolerance":
                        tolerance = (double)updateSettings[1];
                        return null;

                    case "heading":
                        // A manual heading switches off target facing. Yaw is made adjustable and
                        // the joystick yaw defaults are fetched before the heading value is
                        // forwarded.
                        UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", true });
                        faceTarget = false;
                        faceWaypoint = false;
                        rateJSYaw = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultrate" });
                        stepSizeJSYaw = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultstepsize" });

                        UpdateBasicController(BasicControllerType.Yaw, updateSettings[1]);
                        return null;

                    case "pitch":
                        UpdateBasicController(BasicControllerType.Pitch, updateSettings[1]);
                        // Break instead of return lets execution reach the Waypoint check below,
                        // which does not match a string, so the method returns null.
                        break;

                    default:
                        // A four-element message [name, northing, easting, velocity] sets a target
                        // directly, with no ellipse stand-off and no depth change. The supplied
                        // velocity replaces the 0.2 set by ResetPositionReference.
                        if (updateSettings[0] is string && updateSettings.Length == 4)
                        {
                            ResetPositionReference();

                            targetWaypointName = (string)updateSettings[0];
                            northingPositionReference = (double)updateSettings[1];
                            eastingPositionReference = (double)updateSettings[2];
                            waypointNPositionReference = (double)updateSettings[1];
                            waypointEPositionReference = (double)updateSettings[2];
                            controlState.ModeState.VelocityReference = (double)updateSettings[3];

                            isNavigating = true;
                            Utility.ChangeWaypointActivationStatus(targetWaypointName, true);
                            referenceWaypointDeactivated = false;
                            paused = false;

                            // Unlike TargetWaypointUpdated, this path does not clear initialized,
                            // so priming only happens if it has not already occurred.
                            if (!initialized)
                            {
                                InitializeInControlLoop();
                            }
                            UpdateBasicController(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });
                        }
                        break;
                }

                // The Waypoint form sets velocity after TargetWaypointUpdated. The displacement
                // controller was sent the 0.2 default inside that call, so the target is sent
                // again with the requested velocity.
                if (updateSettings[0] is Waypoint)
                {
                    TargetWaypointUpdated((Waypoint)updateSettings[0]);
                    controlState.ModeState.VelocityReference = (double)updateSettings[1];
                    UpdateBasicController(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });
                    return null;
                }
            }
            else
            {
                switch (update as string)
                {
                    case "isnavigating":
                        return isNavigating;

                    case "reached":
                        // Reach status is asked of the displace controller with its own 0.125 m
                        // threshold, which is independent of this controller's tolerance field.
                        double waypointReachedThreshold = 0.125; // [m]
                        return (bool)UpdateBasicController(BasicControllerType.Displace, new object[] { "reached", waypointReachedThreshold });
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Returns the basic controller activation flags.
        /// </summary>
        /// <returns></returns>
        public BasicControllerType[] GetActivationFlags()
        {
            // The set is fixed: yaw, pitch, roll, depth and displace. Altitude is switched on
            // separately by TargetWaypointUpdated for altitude waypoints.
            return activationFlags;
        }

        /// <summary>
        /// Returns the basic controller deactivation flags.
        /// </summary>
        /// <returns></returns>
        public BasicControllerType[] GetDeactivationFlags()
        {
            // Only the displace controller is listed for deactivation.
            return deactivationFlags;
        }

        /// <summary>
        /// Nothing is done here. Priming happens lazily in ReferenceControl through the initialized
        /// flag.
        /// </summary>
        public void Initialize()
        {
        }

        public void OnRemoved()
        {
            // On removal, yaw control goes back to the operator, the 3D waypoint mode is cleared,
            // both marker waypoints are deleted in the background, the original target is
            // reactivated and the station keeper is removed.
            UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", true });
            controlState.ModeState.Waypoint3dControlOn = false;

            Task.Run(() => Utility.RemoveTargetWaypoint(NewReferenceTargetName));
            Utility.ChangeWaypointActivationStatus(targetWaypointName, true);
            Task.Run(() => Utility.RemoveTargetWaypoint(PauseWaypointName));
            pauseController.OnRemoved();
        }

        /// <summary>
        /// Update the joystick status.
        /// </summary>
        /// <param name="gamepadState"></param>
        public void UpdateJoystickInput(GamepadState gamepadState)
        {
            // The state is forwarded so the station keeper already has the latest input when
            // ReferenceControl switches to it.
            this.gamepadState = gamepadState;
            pauseController.UpdateJoystickInput(gamepadState);
        }

        /// <summary>
        /// Resets the controller.
        /// </summary>
        public void Reset()
        {
            ResetPositionReference();
            isAltitudeReference = false;
            initialized = false;
            paused = false;
            // By default the ROV turns to face its navigation waypoint while moving.
            faceTarget = true;
            allowedTrajectoryCorrection = false;
            ResetYawJoystickGains();
        }

        private void ResetPositionReference()
        {
            // NaN references make ReferenceControl skip all navigation until a new target is set.
            northingPositionReference = double.NaN;
            eastingPositionReference = double.NaN;
            controlState.ModeState.VelocityReference = 0.2;
            isNavigating = false;
        }

        /// <summary>
        /// Resets the yaw joystick gains.
        /// </summary>
        private void ResetYawJoystickGains()
        {
            // Defaults: a 2° step and a rate of 4, used for the yaw-stick target rotation.
            rateJSYaw = DefaultRateJSYaw;
            stepSizeJSYaw = DefaultStepSizeJSYaw;
        }

        /// <summary>
        /// Available control parameters.
        /// </summary>
        private enum WaypointParameter
        {
            PropN, InteN, DeriN, FMaxN,
            PropE, InteE, DeriE, FMaxE,
            /// <summary>
            /// The Def* entries are the base values that the 'T' tuning factor scales. There are no
            /// default entries for FMax, so retuning leaves the maximum forces as loaded.
            /// </summary>
            DefPropN, DefInteN, DefDeriN,
            DefPropE, DefInteE, DefDeriE
        }
    }
}
