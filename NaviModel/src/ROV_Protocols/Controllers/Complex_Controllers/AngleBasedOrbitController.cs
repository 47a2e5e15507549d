/*
 * Flies an ROV in a circle around a center point, either continuously or sweeping back and forth
 * over part of the circle. The center comes either from a waypoint or from a point placed one
 * radius ahead along the current heading. Settings arrive through Update, and joystick input can
 * change the radius or, in manual mode, pick the direction of travel. Each call to
 * ReferenceControl points the ROV's heading at the center. If the ROV is off the circle, it sends
 * a return waypoint. Otherwise it rotates the ROV's offset from the center by a small angle and
 * sends that point and a tangent velocity to the Displace controller. The swept angle is tracked
 * so the direction can be reversed and OnReached raised after a set number of reversals.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Alvetro.Common.MGeometry;

using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;

namespace NaviModel.ROV_Protocols.Controllers.Complex_Controllers
{
    /// <summary>
    /// Complex controller that owns a station-keeping controller, used while paused, and a waypoint
    /// controller, used to get back onto the circle. It commands the basic controllers only through
    /// the UpdateBasicController and SetActivationFlag delegates it was given.
    /// </summary>
    internal class AngleBasedOrbitController : IComplexController, IReachableController
    {
        /// <summary>
        /// Current gain set; "t200tuning" swaps it between the two parameter classes, and
        /// InitializeControlParameters reloads the gains from it.
        /// </summary>
        private ControllerParameters<OrbitParameter> parameters = new OrbitParameters<OrbitParameter>();

        /// <summary>
        /// Sets the pace of joystick radius steps in UpdateJoystickInput.
        /// </summary>
        private ROvClock manualClock;

        private ROVStatus status;
        private GamepadState gamepadState;
        private ROVControlState controlState;

        /// <summary>
        /// Drives the ROV back to referencePosition whenever it is off the circle; a new instance
        /// is created each time the orbit is paused.
        /// </summary>
        private WaypointController waypointController;
        /// <summary>
        /// Holds station while paused; it is removed and replaced each time the orbit is unpaused.
        /// </summary>
        private StationKeepingController pauseController;

        /// <summary>
        /// Unit vector from the center toward the ROV, taken when the positions are first set up.
        /// </summary>
        private EMatrix initialPositionUnitVector;
        /// <summary>
        /// Point on the circle nearest the ROV at setup; turnCount measures angles from this point.
        /// </summary>
        private EMatrix orbitStartPosition;
        /// <summary>
        /// Current point on the circle the ROV is sent to; it stays fixed while the ROV is off the
        /// circle.
        /// </summary>
        private EMatrix referencePosition;
        /// <summary>
        /// Last return point handed to waypointController, so the same point is not re-sent every
        /// cycle; cleared by Reset.
        /// </summary>
        private EMatrix latestReferencePosition;
        /// <summary>
        /// Orbit center as northing in row 0 and easting in row 1; null until a center is set.
        /// </summary>
        private EMatrix centerGlobalCoordinates;

        /// <summary>
        /// Direction used in manual orbit: -1, 0 or +1, from the sign of the sway stick.
        /// </summary>
        private int swaySign;
        /// <summary>
        /// Number of direction reversals made by HandleComplete; cleared by Reset and by the
        /// "direction" command.
        /// </summary>
        private int laps;
        /// <summary>
        /// Reversal count at which OnReached fires; 0 means never.
        /// </summary>
        private int reachTally;

        private bool paused;
        private bool clockwise;
        private bool manualOrbit;
        private bool initialized;
        private bool isNavigating;

        /// <summary>
        /// Signed degrees swept since orbitStartPosition, clockwise positive. additionalAngle lets
        /// it run past ±180, for example to 370.
        /// </summary>
        private double angle;
        private double additionalAngle;
        /// <summary>
        /// Sweep limit in degrees before the direction reverses; the default of 365 covers a full
        /// circle plus 5 degrees.
        /// </summary>
        private double coverageAngle = 365;
        /// <summary>
        /// Cross-product value from the last turnCount call; a change of sign shows which side of
        /// the start vector the ROV has passed.
        /// </summary>
        private double previousCross;
        /// <summary>
        /// Allowed gap in metres between the ROV's distance from the center and the radius for it
        /// to count as on the circle; Reset sets it to 0.125.
        /// </summary>
        private double tolerance;
        /// <summary>
        /// Lower limit applied by SetVelocity.
        /// </summary>
        private double minVelocity = 0.05;
        /// <summary>
        /// Lower limit applied by SetRadius and to ellipse radii.
        /// </summary>
        private double minRadius = 0.25;
        private double velocity;
        private double radius;
        /// <summary>
        /// Angular rate in radians per unit time, equal to velocity divided by radius; it sets the
        /// step angle in CalculateNextOrbitPosition.
        /// </summary>
        private double omega;

        /// <summary>
        /// PID gains and force limits for the northing and easting axes, sent to the Displace
        /// controller in the 'T' command array.
        /// </summary>
        private double Kp_northing;
        private double Ki_northing;
        private double Kd_northing;
        private double Fmax_northing;
        private double Kp_easting;
        private double Ki_easting;
        private double Kd_easting;
        private double Fmax_easting;

        /// <summary>
        /// Radius change per joystick tick, before it is multiplied by the surge gain.
        /// </summary>
        private const double defaultStepSizeRadius = 0.05;
        private const double defaultRateRadius = 10;
        /// <summary>
        /// Name of the marker waypoint that is created at the center and removed in OnRemoved.
        /// </summary>
        private const string OrbitTargetWPName = "Center";

        /// <summary>
        /// Route by which every setpoint and setting reaches a basic controller; the same delegate
        /// is given to both child controllers.
        /// </summary>
        public Func<BasicControllerType, object, object> UpdateBasicController { get; set; }

        public Action<BasicControllerType, bool> SetActivationFlag { get; set; }

        /// <summary>
        /// Raised by HandleComplete once laps equals a nonzero reachTally, and on every later cycle
        /// while they stay equal.
        /// </summary>
        public event EventHandler OnReached;

        /// <summary>
        /// The N and E entries match the northing and easting gains. The Def entries are the
        /// baseline values that the 'T' alpha scaling multiplies.
        /// </summary>
        private enum OrbitParameter
        {
            PropN,
            InteN,
            DeriN,
            FMaxN,
            PropE,
            InteE,
            DeriE,
            FMaxE,
            DefPropN,
            DefInteN,
            DefDeriN,
            DefPropE,
            DefInteE,
            DefDeriE,
        }

        /// <summary>
        /// Yaw, Pitch, Roll, Depth and Displace must all be active, because the orbit sets heading,
        /// depth and horizontal position.
        /// </summary>
        private readonly BasicControllerType[] activationFlags = {
            BasicControllerType.Yaw,
            BasicControllerType.Pitch,
            BasicControllerType.Roll,
            BasicControllerType.Depth,
            BasicControllerType.Displace
        };

        /// <summary>
        /// Only Displace is listed to be turned off when this controller ends.
        /// </summary>
        private readonly BasicControllerType[] deactivationFlags = {
            BasicControllerType.Displace
        };

        public AngleBasedOrbitController(ROVStatus status,
            ROVControlState controlState,
            Func<BasicControllerType, object, object> UpdateBasicController,
            Action<BasicControllerType, bool> SetActivationFlag)
        {
            this.status = status;
            this.controlState = controlState;
            this.UpdateBasicController = UpdateBasicController;
            this.SetActivationFlag = SetActivationFlag;

            // Marks orbit mode and claims surge and sway; OnRemoved clears these flags along with
            // the others.
            controlState.ModeState.OrbitControlOn = true;
            controlState.MotorState.SurgeControlled = true;
            controlState.MotorState.SwayControlled = true;

            // Both child controllers share this controller's status, control state and delegates,
            // so their commands go to the same basic controllers.
            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);
            waypointController = new WaypointController(status, controlState, UpdateBasicController, SetActivationFlag);

            manualClock = new ROvClock();

            // Loads the gains into fields only; the Displace controller receives them in
            // Initialize or after a 'T' update.
            InitializeControlParameters();
        }

            //Pairs the stored values of the current controller parameter SET with their controller equivelants
        private bool InitializeControlParameters()
        {
            // Reads the gains from the current set; it always returns true.
            Kp_northing = parameters.GetParameter(OrbitParameter.PropN);
            Ki_northing = parameters.GetParameter(OrbitParameter.InteN);
            Kd_northing = parameters.GetParameter(OrbitParameter.DeriN);
            Fmax_northing = parameters.GetParameter(OrbitParameter.FMaxN);

            Kp_easting = parameters.GetParameter(OrbitParameter.PropE);
            Ki_easting = parameters.GetParameter(OrbitParameter.InteE);
            Kd_easting = parameters.GetParameter(OrbitParameter.DeriE);
            Fmax_easting = parameters.GetParameter(OrbitParameter.FMaxE);

            return true;
        }

        // *** PUBLIC INTERFACE ELEMENTS ***
        // -=- STANDARD CONTROLLER INTERFACE -=-
        /// <summary>
        /// /// Interface used for updating control specifications
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        public object Update(object update)
        {
            // Dispatches on the shape of the input. An object array is either a char tuning
            // command, a string command with a value, or a numeric start tuple. A Waypoint becomes
            // the new center, and the string "isnavigating" is a query.
            if (update is object[] values)
            {
                // The char form carries a tuning factor alpha in values[1]; only 'T' is acted on.
                if (values[0] is char controllerMap)
                {
                    if (controllerMap == 'T')
                    {
                        // Proportional gains scale linearly with alpha; for example, alpha 0.5
                        // gives half the default Kp, and alpha 1 gives the default.
                        double alpha = (double)values[1];

                        Kp_northing = alpha * parameters.GetParameter(OrbitParameter.DefPropN);
                        Kp_easting = alpha * parameters.GetParameter(OrbitParameter.DefPropE);

                        // Integral factor is 0.9 + 0.2 × (alpha − 0.5): 0.9 at alpha 0.5, and 1.0
                        // at alpha 1.
                        double x1 = alpha - 0.5;
                        double tau_x1 = 0.9 + 0.2 * x1;

                        Ki_northing = tau_x1 * parameters.GetParameter(OrbitParameter.DefInteN);
                        Ki_easting = tau_x1 * parameters.GetParameter(OrbitParameter.DefInteE);

                        // Derivative factor is 0.65 + 0.7 × (alpha − 0.5): 0.65 at alpha 0.5, and
                        // 1.0 at alpha 1.
                        double x2 = alpha - 0.5;
                        double tau_x2 = 0.65 + 0.7 * x2;

                        Kd_northing = tau_x2 * parameters.GetParameter(OrbitParameter.DefDeriN);
                        Kd_easting = tau_x2 * parameters.GetParameter(OrbitParameter.DefDeriE);

                            //SAVE CONTROLLER PARAMETERS
                        ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.PropN.ToString(), Kp_northing);
                        // The tuned gains are written in northing and easting pairs under the
                        // current set's controller name; the force limits are not written. The
                        // full gain tuple, with unchanged force limits, is then pushed to
                        // Displace.
                        ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.PropE.ToString(), Kp_easting);

                        ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.InteN.ToString(), Ki_northing);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.InteE.ToString(), Ki_easting);

                        ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.DeriN.ToString(), Kd_northing);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.DeriE.ToString(), Kd_easting);
                            //UPDATE DISPLACE CONTROLLER CONSTANTS
                        UpdateBasicController(
                            BasicControllerType.Displace,
                            new object[] {
                                'T',
                                Kp_northing,
                                Ki_northing,
                                Kd_northing,
                                Fmax_northing,
                                Kp_easting,
                                Ki_easting,
                                Kd_easting,
                                Fmax_easting
                            }
                        );
                    }
                    // Returns null for every char, including chars other than 'T', which change
                    // nothing.
                    return null;
                }
                else if (values[0] is string value) switch (value)
                    {
                        case "pauseunpause":
                            
                            // values[1] is the new paused state, compared here against the stored
                            // one.
                            bool paused = (bool)values[1];

                            // On resume, the station keeper is removed and replaced so the next
                            // pause starts from a fresh instance.
                            if (this.paused && !paused)
                            {
                                pauseController.OnRemoved();                          
                                pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);
                            }
                            else if (!this.paused & paused)
                            {
                                // On pause, a fresh waypoint controller with facetarget off is
                                // created, so the later return to the circle starts without old
                                // targets.
                                waypointController = new WaypointController(status, controlState, UpdateBasicController, SetActivationFlag);
                                waypointController.Update(new object[] { "facetarget", false });
                            }

                            this.paused = paused;
                            break;
                        case "manualorbit":
                            // When true, ReferenceControl moves along the circle by swaySign
                            // instead of by the clockwise flag.
                            bool manualOrbit = (bool)values[1];
                            this.manualOrbit = manualOrbit;
                            break;
                        case "alpha":
                            // Recovers alpha from the northing gain by inverting the 'T' scaling;
                            // for example, Kp equal to half the default returns 0.5.
                            return Kp_northing / parameters.GetParameter(OrbitParameter.DefPropN);
                        
                        case "t200tuning":
                            // True selects the Orbit200Parameters set and false selects
                            // OrbitParameters; the reloaded gains are not pushed to Displace here.
                            parameters = ((bool)values[1]) ? 
                                new Orbit200Parameters<OrbitParameter>() as ControllerParameters<OrbitParameter> :
                                new OrbitParameters<OrbitParameter>() as ControllerParameters<OrbitParameter>;
                            
                            InitializeControlParameters();

                            //forces reinitialization after controller parameters are updated
                            initialized = false; 
                            break;
                        // Same as passing a Waypoint directly: resets and centers the orbit on it.
                        case "targetwaypoint":
                            UpdateTargetWaypoint((Waypoint)values[1]);
                            break;
                        
                        case "radius":
                            SetRadius((double)values[1]);
                            break; 

                        // values[1] is a depth setpoint passed straight to the Depth controller.
                        case "depth":
                            UpdateBasicController(BasicControllerType.Depth, (double)values[1]);
                            break;

                        // Changing the direction also clears the reversal count and the 360-degree
                        // carry, so lap counting starts again.
                        case "direction":
                            clockwise = (bool)values[1];
                            laps = 0;
                            additionalAngle = 0;
                            break;

                        case "coveragepercent":
                            // Converts a percentage to degrees, ignoring its sign; for example, 50
                            // or −50 gives 180 degrees.
                            coverageAngle = System.Math.Abs((double)values[1]) / 100 * 360;
                            break;

                        case "laps":
                            // Sets how many reversals end the pattern; 0 means OnReached is never
                            // raised.
                            reachTally = (int)values[1];
                            break;

                        case "velocity":
                            SetVelocity((double)values[1]);
                            break;
                    }
                else
                {
                    // Start tuple of radius, clockwise and velocity. Reset runs first because it
                    // would overwrite all three with defaults.
                    Reset();
                    SetRadius((double)values[0]);
                    clockwise = (bool)values[1];
                    SetVelocity((double)values[2]);
                    initialized = false;
                    isNavigating = true;
                    // Places the center one radius ahead along the current heading, so the ROV
                    // begins on the circle facing it. The result is null when heading or position
                    // is unavailable.
                    centerGlobalCoordinates = CalculateCenterCoordinates();

                    Task.Run(() =>
                    {
                        // The center marker is created on a worker thread, using the center field
                        // as it is when the task runs.
                        Utility.CreateOrUpdateTargetWaypoint(OrbitTargetWPName, centerGlobalCoordinates[0, 0], centerGlobalCoordinates[1, 0], 0);
                    });
                }
            }
            else if (update is Waypoint waypoint)
            {
                // A Waypoint becomes the center and the ROV's current distance from it becomes the
                // radius.
                UpdateTargetWaypoint(waypoint);
            }
            else if (update is string hello) switch (hello)
                    {
                        // Reports whether a start tuple has been received since the last Reset.
                        case "isnavigating":
                            return isNavigating;
                    }

            return null;
        }

        /// <summary>
        /// Clears the state with Reset, centers on the waypoint and sets the radius to the
        /// straight-line distance. For example, an ROV 3 m north and 4 m east of the waypoint gets
        /// radius 5. It does not set isNavigating or create the center marker.
        /// </summary>
        private void UpdateTargetWaypoint(Waypoint waypoint)
        {
            Reset();

            // Only rows 0 and 1 are filled; row 2 keeps its initial value.
            centerGlobalCoordinates = new EMatrix(3, 1);

            centerGlobalCoordinates[0, 0] = waypoint.Northing;
            centerGlobalCoordinates[1, 0] = waypoint.Easting;

            IPositionSource positionSource = PositionHandler.GetPositionSource();

            double centerNorthingDistanceFromRov = System.Math.Abs(centerGlobalCoordinates[0, 0] - positionSource.Northing);
            double centerEastingDistanceFromRov = System.Math.Abs(centerGlobalCoordinates[1, 0] - positionSource.Easting);

            SetRadius(System.Math.Sqrt(
                (centerNorthingDistanceFromRov*centerNorthingDistanceFromRov)
              + (centerEastingDistanceFromRov*centerEastingDistanceFromRov)));
            
            // With ellipses present, the smallest ellipse radius, raised to at least 0.25, becomes
            // the lower bound. A distance at or above that bound is kept unchanged.
            if (waypoint.Ellipses.Count > 0)
            {
                double minRadius = waypoint.Ellipses.Aggregate((min, x) => x.Radius_m < min.Radius_m ? x : min).Radius_m;
                minRadius = Utility.Clamp(minRadius, this.minRadius, double.MaxValue);
                SetRadius(Utility.Clamp(radius, minRadius, radius));
            }
        }

        /// <summary>
        /// Turns on external trajectory mode in the Displace controller, sends it the current
        /// gains, then resets the orbit state.
        /// </summary>
        public void Initialize()
        {
            UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", true });
            UpdateBasicController(
                BasicControllerType.Displace,
                new object[] {
                        'T',
                        Kp_northing,
                        Ki_northing,
                        Kd_northing,
                        Fmax_northing,
                        Kp_easting,
                        Ki_easting,
                        Kd_easting,
                        Fmax_easting
                }
            );
            Reset();
        }

        /// <summary>
        /// Releases every motor axis and the orbit mode flag, and removes both child controllers.
        /// It then returns Displace to its own trajectory and deletes the center marker on a worker
        /// thread.
        /// </summary>
        public void OnRemoved()
        {
            controlState.MotorState.SurgeControlled = false;
            controlState.MotorState.SwayControlled = false;
            controlState.MotorState.HeaveControlled = false;
            controlState.MotorState.RollControlled = false;
            controlState.MotorState.PitchControlled = false;
            controlState.MotorState.YawControlled = false;
            
            controlState.ModeState.OrbitControlOn = false;

            pauseController.OnRemoved();
            waypointController.OnRemoved();

            UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", false });

            Task.Run(() => Utility.RemoveTargetWaypoint(OrbitTargetWPName));
        }

        /// <summary>
        /// Sets radius to NaN, which keeps ReferenceControl from setting up positions until a
        /// radius is given. The depth setpoint becomes the current depth, and the reference becomes
        /// the current position.
        /// </summary>
        public void Reset()
        {
            isNavigating = false;
            clockwise = true;
            SetVelocity(0.2);
            initialized = false;
            SetRadius(Double.NaN);
            tolerance = 0.125;
            latestReferencePosition = null;
            laps = 0;

            IDepthSource heaveSource = HeaveHandler.GetHeaveSource();
            UpdateBasicController(BasicControllerType.Depth, heaveSource.Depth);

            IPositionSource positionSource = PositionHandler.GetPositionSource();
            referencePosition = positionSource.AsMatrix;

            velocity = 0.2;
            manualOrbit = false;
        }

        //*** INTERFACE FUNCTIONS ***
        /// <summary>
        /// Get the flags for the basic controllers needed to be active for this complex controller to work
        /// </summary>
        /// <returns></returns>
        public BasicControllerType[] GetActivationFlags()
        {
            // Returns the shared array itself; callers that change it change this controller's
            // flags.
            return activationFlags;
        }

        public BasicControllerType[] GetDeactivationFlags()
        {
            return deactivationFlags;
        }

        /// <summary>
        /// Passes the gamepad to the waypoint controller even while paused; radius and sway
        /// handling run only while not paused.
        /// </summary>
        public void UpdateJoystickInput(GamepadState gamepadState)
        {
            this.gamepadState = gamepadState;           
            waypointController.UpdateJoystickInput(this.gamepadState);

            if (!paused)
            {
                // Raw surge input divided by its gain, so the threshold applies to the stick value
                // before gain.
                double desiredJoystickSurgeInput = gamepadState.AxisValues[JoystickAxis.Surge]
                                / gamepadState.JoystickGain.Gains[JoystickAxis.Surge];

                const double minimumSurgeInputThreshold = 5.0;
                bool surgeInputsBelowThreshold = System.Math.Abs(desiredJoystickSurgeInput) < minimumSurgeInputThreshold;

                int clockTickTimeDuration = 40;
                if(!surgeInputsBelowThreshold)
                {
                    // Stronger surge gives a shorter duration of 4000 / |input|, clamped to 1..40.
                    // For example, input 100 gives 40, input 200 gives 20, and input 2000 gives 2.
                    clockTickTimeDuration = (int)(4 * (1000/System.Math.Abs(desiredJoystickSurgeInput)));
                    clockTickTimeDuration = (int)(Utility.Clamp(clockTickTimeDuration, 1, 40));
                }
                
                if (manualClock.Tic(clockTickTimeDuration))
                {
                    if (!surgeInputsBelowThreshold)
                    {
                        // Forward surge shrinks the radius and backward surge grows it, by 0.05 ×
                        // gain per tick. A NaN radius stays NaN, and SetRadius then enforces the
                        // 0.25 minimum and updates omega.
                        radius -= defaultStepSizeRadius
                            * gamepadState.JoystickGain.Gains[JoystickAxis.Surge]
                            * System.Math.Sign(desiredJoystickSurgeInput);
                        SetRadius(radius);
                    }
                }

                double desiredJoystickSwayInput
                        = (gamepadState.AxisValues[JoystickAxis.Sway]
                        / gamepadState.JoystickGain.Gains[JoystickAxis.Sway]);

                // Only the sign of the sway stick is kept; its size does not change the speed in
                // manual orbit.
                if(desiredJoystickSwayInput == 0)
                {
                    swaySign = 0;
                }
                else if (desiredJoystickSwayInput < 0)
                {
                    swaySign = -1;
                }
                else if (desiredJoystickSwayInput > 0)
                {
                    swaySign = 1;
                }
            }
        }

        /// <summary>
        /// Rotates the vector (radius, 0, 0) about z by the heading and adds it to the current
        /// position, so the center lies one radius straight ahead.
        /// </summary>
        private EMatrix CalculateCenterCoordinates()
        {
            // The center cannot be placed without a heading and a position, so null is returned
            // and the caller does not start the orbit.
            bool checkCondition = !AttitudeHandler.HeadingAvailable 
                || !PositionHandler.PositionAvailable;

            if(checkCondition)
            {
                return null;
            }

            EMatrix currentPosition = PositionHandler.GetPositionSource().AsMatrix;
            EMatrix center = new EMatrix(3, 1)
            {
                radius, 
                0,
                0,
            };

            EMatrix centerGlobalCoordinates = currentPosition
                + Utility.R_z(Utility.Convert.DegToRad(AttitudeHandler.GetAttitudeSource().Heading)) * center;

            return centerGlobalCoordinates;
        }
        
        /// <summary>
        /// Returns atan2(Δeasting, Δnorthing) in degrees, measured from north toward east in the
        /// range −180 to 180. For example, a target due east gives 90.
        /// </summary>
        private double CalculateTargetFacingHeading(EMatrix targetPosition, IPositionSource positionSource)
        {
            EMatrix currentPosition = positionSource.AsMatrix;
            EMatrix unitVector = targetPosition - currentPosition;

            double heading = Utility.Convert.RadToDeg(System.Math.Atan2(unitVector[1, 0], unitVector[0, 0]));

            return heading;
        }

        /// <summary>
        /// Clockwise maps to +1, matching the clockwise tangent chosen in
        /// CalculateNextOrbitPosition.
        /// </summary>
        private int RotationSign(bool clockwise)
        {
            if (clockwise)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Rotates the ROV's offset from the center by omega × 0.025 × rotationSign radians and
        /// rescales it to the radius. For example, velocity 0.2 and radius 2 give omega 0.1 and a
        /// step of 0.0025 rad. The reference and a tangent velocity of size velocity are sent to
        /// Displace. With sign 0 the angle is zero, so the ROV is held at its nearest circle point
        /// with zero velocity.
        /// </summary>
        private void CalculateNextOrbitPosition(IPositionSource positionSource, int rotationSign)
        {
            double currentAngle = omega * 0.025 * rotationSign;

            //rotation dependant on current angle and direction
            EMatrix rotationMatrix = new EMatrix(2, 2);
            rotationMatrix.Add(System.Math.Cos(currentAngle));
            rotationMatrix.Add(-System.Math.Sin(currentAngle));
            rotationMatrix.Add(System.Math.Sin(currentAngle));
            rotationMatrix.Add(System.Math.Cos(currentAngle));
            
            EMatrix centerGlobalCoordinates2x1 = new EMatrix(2, 1)
            {
                this.centerGlobalCoordinates[0, 0],
                this.centerGlobalCoordinates[1, 0]
            };

            EMatrix rov2x1 = new EMatrix(2, 1)
            {
                positionSource.AsMatrix[0, 0],
                positionSource.AsMatrix[1, 0]
            };

            EMatrix dP0 = (rov2x1 - centerGlobalCoordinates2x1);
            EMatrix orbitVector = rotationMatrix * dP0;

            // The rescaling pulls the reference onto the circle even when the ROV is slightly
            // inside or outside it. The offset is nonzero here, because the ROV is on the circle
            // only when its distance is at least 0.25 − tolerance.
            EMatrix normalizedOrbitVector = orbitVector / orbitVector.l2norm() * radius;

            referencePosition = normalizedOrbitVector + centerGlobalCoordinates2x1;

            EMatrix velocityUnitVector = new EMatrix(2, 1);

            if(rotationSign == 0)
            {
                velocityUnitVector[0, 0] = 0;
                velocityUnitVector[1, 0] = 0;
                UpdateBasicController(BasicControllerType.Displace, new object[] { @"", this.referencePosition[0, 0], this.referencePosition[1, 0], velocityUnitVector[0, 0], velocityUnitVector[1, 0] });
                return;
            }
            else if(rotationSign == 1)
            {
                // For +1 the tangent is (−easting, northing) of the radius vector. For example, a
                // radius vector pointing north gives a velocity pointing east, which is clockwise
                // with north up.
                velocityUnitVector[0, 0] = -normalizedOrbitVector[1, 0];
                velocityUnitVector[1, 0] = normalizedOrbitVector[0, 0];
            }
            else if(rotationSign == -1)
            {
                velocityUnitVector[0, 0] = normalizedOrbitVector[1, 0];
                velocityUnitVector[1, 0] = -normalizedOrbitVector[0, 0];
            }

            EMatrix desiredVelocity = velocityUnitVector / velocityUnitVector.l2norm() * velocity;

            UpdateBasicController(
                BasicControllerType.Displace,
                new object[] {
                    @"",
                    this.referencePosition[0, 0],
                    this.referencePosition[1, 0], 
                    desiredVelocity[0, 0], 
                    desiredVelocity[1, 0] });
        }

        /// <summary>
        /// Sends the frozen referencePosition to the waypoint controller only when it differs from
        /// the point last sent, then lets that controller run one control step.
        /// </summary>
        private void ReturnToOrbit()
        {
            if(latestReferencePosition == null || latestReferencePosition != referencePosition)
            {
                waypointController.Update(new object[] { "Return Point", referencePosition[0, 0], referencePosition[1, 0], velocity});
                waypointController.Update(new object[] { "facetarget", false });
            }

            waypointController.ReferenceControl();
            latestReferencePosition = referencePosition;
        }

        /// <summary>
        /// Fails until both a center and a non-NaN radius exist. It then projects the ROV onto the
        /// circle along the line from the center. For example, with the center at (0,0), the ROV at
        /// (3,4) and radius 10, the start point is (6,8).
        /// </summary>
        private bool InitializePositions(IPositionSource positionSource)
        {
            if(centerGlobalCoordinates == null)
            {
                return false;
            }

            if(Double.IsNaN(radius))
            {
                return false;
            }

                //calculates deviation from center
            EMatrix centerGlobalCoordinates2x1 = new EMatrix(2, 1)
            {
                this.centerGlobalCoordinates[0, 0],
                this.centerGlobalCoordinates[1, 0]
            };

            EMatrix rov2x1 = new EMatrix(2, 1)
            {
                positionSource.AsMatrix[0, 0],
                positionSource.AsMatrix[1, 0]
            };

            EMatrix dP0 = (rov2x1 - centerGlobalCoordinates2x1);
                //normalizes the direction vector
            initialPositionUnitVector = dP0 / dP0.l2norm();

                //calculate the starting point by translating rov point by the radius
            orbitStartPosition = centerGlobalCoordinates2x1 + initialPositionUnitVector * radius;

            referencePosition = orbitStartPosition;

            return true;
        }

        /// <summary>
        /// manages the set radii
        /// 
        /// The radius can never be less than the minimum radius of 0.25m
        /// </summary>
        /// <param name="radius"></param>
        private void SetRadius(double radius)
        {
            // A NaN radius fails this comparison and is stored as NaN, which is how Reset marks
            // the radius as unset.
            if (radius < this.minRadius)
            {
                this.radius = this.minRadius;
            }
            else
            {
                this.radius = radius;
            }

            SetOmega();
        }

        /// <summary>
        /// manages the set velocity for the virtual target
        /// 
        /// The velocity can never be less than the minimum velocity of .05m/s
        /// </summary>
        /// <param name="velocity"></param>
        private void SetVelocity(double velocity)
        {
            // As in SetRadius, NaN passes through unchanged; values below 0.05 are raised to 0.05.
            if (velocity < this.minVelocity)
            {
                this.velocity = this.minVelocity;
            }
            else
            {
                this.velocity = velocity;
            }

            SetOmega();
        }

        /// <summary>
        /// calculates the angular velocity required to maintain the set velocity along the set radius
        /// </summary>
        private void SetOmega()
        {
            // Skips the update when either value is NaN, so omega keeps its previous value.
            if(!Double.IsNaN(radius) && !Double.IsNaN(velocity))
            {
                omega = velocity / radius;
            }
        }

        /// <summary>
        /// checks whether the rov is on the circle path specified by the radius, within the tolerance
        /// </summary>
        /// <param name="positionSource"></param>
        /// <returns></returns>
        private bool OnOrbit(IPositionSource positionSource)
        {
            // For example, with radius 5 and tolerance 0.125, any distance from 4.875 to 5.125
            // counts as on the circle.
            EMatrix centerGlobalCoordinates2x1 = new EMatrix(2, 1);
            centerGlobalCoordinates2x1.Add(centerGlobalCoordinates[0, 0]);
            centerGlobalCoordinates2x1.Add(centerGlobalCoordinates[1, 0]);

            EMatrix rov2x1 = new EMatrix(2, 1)
            {
                positionSource.AsMatrix[0, 0],
                positionSource.AsMatrix[1, 0]
            };

            EMatrix dP0 = centerGlobalCoordinates2x1 - rov2x1;
            double dPlength = System.Math.Sqrt(dP0[0, 0] * dP0[0, 0] + dP0[1, 0] * dP0[1, 0]);
            bool withinTolerance = System.Math.Abs(dPlength - radius) <= tolerance;
            
            if (!withinTolerance)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Measures the angle between the start vector and the current vector with acos, and takes
        /// its sign from their cross product, with clockwise positive. When the angle is over 90
        /// degrees and the cross changes sign, the ROV has passed the point opposite the start, so
        /// 360 is added or subtracted. For example, clockwise travel just past 180 gives −179 + 360
        /// = 181.
        /// </summary>
        private void turnCount(IPositionSource positionSource)
        {
            EMatrix v1 = new EMatrix(2, 1) { positionSource.AsMatrix[0, 0], positionSource.AsMatrix[1, 0] } - centerGlobalCoordinates;

            EMatrix v0 = orbitStartPosition - centerGlobalCoordinates;

            double dot = v0[0, 0] * v1[0, 0] + v0[1, 0] * v1[1, 0];      // dot product
            double lengths = v0.l2norm() * v1.l2norm();
            double cross = v0[0, 0] * v1[1, 0] - v0[1, 0] * v1[0, 0];

            double unsignedAngle = Utility.Convert.RadToDeg(System.Math.Acos(dot / lengths));

            // The 90-degree test tells a crossing opposite the start, which adjusts the carry,
            // apart from a crossing at the start itself, which does not.
            if (System.Math.Abs(unsignedAngle) > 90 && System.Math.Sign(cross) != System.Math.Sign(previousCross))
            {
                if (System.Math.Sign(cross) < 0)
                {
                    additionalAngle += 360;
                }
                else
                {
                    additionalAngle -= 360;
                }
            }

            if (cross < 0)
            {
                angle = -unsignedAngle + additionalAngle;
            }
            else if (cross > 0)
            {
                angle = unsignedAngle + additionalAngle;
            }
            else if (cross == 0)       //error
            {
                // Exactly collinear vectors leave both angle and previousCross unchanged.
                return;
            }

            previousCross = cross;
        }

        /// <summary>
        /// On even reversal counts the target is ±coverageAngle, and on odd counts it is back to 0,
        /// so the ROV sweeps out and returns. For example, with 180 degrees of coverage, clockwise
        /// travel reverses past 180, then counterclockwise travel reverses below 0, giving laps =
        /// 2.
        /// </summary>
        private void HandleComplete()
        {
            double nextAngle;

            if (laps % 2 == 1)
            {
                nextAngle = 0;
            }
            else
            {
                if (clockwise)
                {
                    nextAngle = coverageAngle;
                }
                else
                {
                    nextAngle = -coverageAngle;
                }
            }

            if (clockwise && angle > nextAngle)       //CONTROLLED TURNING
            {
                clockwise = !clockwise;
                laps++;
            }
            else if (!clockwise && angle < nextAngle)
            {
                clockwise = !clockwise;
                laps++;
            }

            if (laps == reachTally && reachTally != 0)
            {
                OnReached?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Called each control cycle. It returns false while position, omega or the orbit setup is
        /// missing, and hands control to the station keeper while paused. Otherwise it turns the
        /// heading toward the center, then either returns the ROV to the circle or advances it
        /// along the circle and updates lap counting.
        /// </summary>
        public bool ReferenceControl()
        {
            if(!PositionHandler.PositionAvailable)
            {
                return false;
            }

            IPositionSource positionSource = PositionHandler.GetPositionSource();
            
            if(Double.IsNaN(omega))
            {
                return false;
            }

            if (paused)
            {
                return pauseController.ReferenceControl();
            }

            if (!initialized)
            {
                initialized = InitializePositions(positionSource);
                if(!initialized)
                {
                    return false;
                }
            }

            //THIS IS THE CONTROLLER PORTION
            double headingFacingTarget = CalculateTargetFacingHeading(centerGlobalCoordinates, positionSource);

            // The heading is aimed at the center on every cycle, including while the ROV is
            // returning to the circle.
            UpdateBasicController(BasicControllerType.Yaw, headingFacingTarget);

            //if not on orbit, return to nearest point of orbit
            if (!OnOrbit(positionSource))
            {
                ReturnToOrbit();
                return true;
            }
            // Sent on each cycle on the circle, so trajectory mode is back on after a return.
            UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", true });

            if(manualOrbit)
            {
                CalculateNextOrbitPosition(positionSource, swaySign);
            }
            else
            {
                CalculateNextOrbitPosition(positionSource, RotationSign(clockwise));
            }
            
            // Lap counting runs in manual mode too, and HandleComplete may flip the clockwise
            // flag, which manual orbit ignores.
            turnCount(positionSource);

            HandleComplete();
            
            if (Double.IsNaN(omega))
            {
                OnReached(this, null);
            }

            return true;
        }
    }
}
