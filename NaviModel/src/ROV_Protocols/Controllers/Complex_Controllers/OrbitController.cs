/*
 * Drives the vehicle around a circle by producing a moving reference point and velocity, which it
 * hands to the Displace basic controller, while the yaw, pitch, roll and depth references are set
 * through the same UpdateBasicController delegate. Update sets up the circle in one of two ways: a
 * radius, direction and speed place the center ahead of the vehicle, and a Waypoint gives the
 * center with the radius taken from the current distance. ReferenceControl runs each control
 * cycle, initialising lazily and then advancing the trajectory only once Displace reports the
 * reference reached. Joystick input resizes the circle and, in manual orbit, sets the direction
 * and pace, while pause and unpause switch to a station-keeping controller and then to a waypoint
 * controller that returns to the last reference point. Initialize or Reset must run before
 * ReferenceControl, because they set the radius to NaN, which keeps initialisation idle until
 * Update supplies a circle.
 */
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using NaviModel.ROV_Protocols.ROV_Information;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.Controllers.Complex_Controllers
{
    /// <summary>
    /// Implements IComplexController; the basic controllers are reached only through the two
    /// delegates supplied at construction, which are also passed on to the nested station-keeping
    /// and waypoint controllers.
    /// </summary>
    class OrbitController : IComplexController
    {
        /// <summary>
        /// Keys into the parameter set: the first eight are the working gains and force limits, and
        /// the Def entries are the baselines that the 'T' tuning command scales.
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
            DefPropN, DefInteN, DefDeriN, DefPropE, DefInteE, DefDeriE
        }

        /// <summary>
        /// Replaced by the T200 variant or the standard one through the "t200tuning" command, after
        /// which the gains are reloaded.
        /// </summary>
        private ControllerParameters<OrbitParameter> parameters = new OrbitParameters<OrbitParameter>();

        public Func<BasicControllerType, object, object> UpdateBasicController { get; set; }
        public Action<BasicControllerType, bool> SetActivationFlag { get; set; }
        /// <summary>
        /// Raised from OrbitTrajectory when loopTally reaches reachTally.
        /// </summary>
        public event EventHandler OnReached;

        private StationKeepingController pauseController;
        private WaypointController waypointController;
        /// <summary>
        /// Number of completed laps that raises OnReached; -1 disables the check, so the orbit
        /// continues indefinitely.
        /// </summary>
        private int reachTally = -1;

        private double radius;
        /// <summary>
        /// Radius used at the previous joystick resize, used to rescale tIndex; 0 after Reset, so
        /// the first resize skips the rescaling.
        /// </summary>
        private double previousRadius;
        private EMatrix centerGlobalCoordinates;
        private EMatrix referencePosition;
        /// <summary>
        /// Angular rate in radians per unit of tIndex, derived as orbitingVelocity / radius; 0
        /// below a radius of 0.75 until a joystick resize recomputes it.
        /// </summary>
        private double omega;
        /// <summary>
        /// Fraction of a full circle that counts as one lap before the direction reverses; 1.05
        /// after Reset, set from a percentage by "coveragepercent".
        /// </summary>
        private double coveragePercent;
        private int loopTally;

        /// <summary>
        /// Lower bound for radius in every path that sets it, and the floor applied to any ellipse
        /// constraint.
        /// </summary>
        private const double MinRadius = 0.25;
        private double orbitingVelocity;
        private const double MinimumVelocity = 0.05;
        private const double MaximumVelocity = 1;
        private bool clockwise;

        private double headingReference;
        private double orbitingVelocityNorthingRef;
        private double orbitingVelocityEastingRef;

        private double Kp_northing;
        private double Ki_northing;
        private double Kd_northing;
        private double Fmax_northing;

        private double Kp_easting;
        private double Ki_easting;
        private double Kd_easting;
        private double Fmax_easting;

        /// <summary>
        /// Lower bound used by joystick resizing; it keeps the smallest ellipse radius of the last
        /// waypoint that had ellipses, and otherwise MinRadius.
        /// </summary>
        private double constrainedRadius = MinRadius;

        private readonly ROVControlState controlState;
        private readonly ROVStatus status;

        /// <summary>
        /// Stored on every call so it can be forwarded to the pause controller while paused.
        /// </summary>
        private GamepadState gamepadState;
        /// <summary>
        /// In manual orbit the trajectory advances only while the sway stick is deflected, and laps
        /// never reverse direction.
        /// </summary>
        private bool manualOrbit;
        private double swayJoysticInput;
        private bool initialized;
        /// <summary>
        /// Set on unpause; ReferenceControl then hands over to waypointController until the return
        /// point is reached.
        /// </summary>
        private bool returnToOrbit;
        private bool isNavigating;
        /// <summary>
        /// Set only by the radius-based Update, so the center is computed from heading on the next
        /// initialisation and not taken from a waypoint.
        /// </summary>
        private bool calculateCenterCoordinates;
        private bool paused;

        /// <summary>
        /// Trajectory time: omega * tIndex is the current angle on the circle, and tIndex grows by
        /// 0.025 per advance.
        /// </summary>
        private double tIndex = 0;
        /// <summary>
        /// Time since the last lap reversal, compared against coveragePercent to detect a completed
        /// lap.
        /// </summary>
        private double t_counter = 0;

        /// <summary>
        /// Pacing clocks: Tic gates how often radius steps and manual-orbit advances happen, and a
        /// smaller argument is passed for a larger stick deflection.
        /// </summary>
        private ROvClock clockRadius;
        private const double DefaultStepSizeRadius = 0.05;
        private const double DefaultRateRadius = 4;
        private ROvClock clockVelocity;
        private const double DefaultRateVelocity = 40;
        private const double DefaultStepSizeVelocity = 0.05;

        private const string OrbitTargetWPName = "Center";
        private bool faceTarget;

        /// <summary>
        /// Returned by GetActivationFlags; the surge and sway motor flags are set directly in the
        /// constructor.
        /// </summary>
        private readonly BasicControllerType[] activationFlags = {
            BasicControllerType.Yaw,
            BasicControllerType.Pitch,
            BasicControllerType.Roll,
            BasicControllerType.Depth,
            BasicControllerType.Displace
        };

        private readonly BasicControllerType[] deactivationFlags = {
            BasicControllerType.Displace
        };

        /// <summary>
        /// True while the vehicle is more than 0.2 from the current reference, which holds the
        /// trajectory still so the reference cannot run away from the vehicle.
        /// </summary>
        private bool doNotAdvance;


        /// <summary>
        /// The constructor only wires up state: it marks orbit mode and surge/sway control on,
        /// builds both nested controllers with the same delegates, and loads the gains. No circle
        /// exists until Update is called.
        /// </summary>
        public OrbitController(ROVStatus status, ROVControlState controlState, Func<BasicControllerType, object, object> UpdateBasicController, Action<BasicControllerType, bool> SetActivationFlag)
        {
            this.status = status;
            this.controlState = controlState;
            this.UpdateBasicController = UpdateBasicController;
            this.SetActivationFlag = SetActivationFlag;

            controlState.ModeState.OrbitControlOn = true;
            controlState.MotorState.SurgeControlled = true;
            controlState.MotorState.SwayControlled = true;

            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);
            waypointController = new WaypointController(status, controlState, UpdateBasicController, SetActivationFlag);

            // Loads the gains from the current parameter set; the same method reloads them after
            // "t200tuning" swaps the set.
            InitializeControlParameters();

            clockRadius = new ROvClock();
            clockVelocity = new ROvClock();
        }

        /// <summary>
        /// Copies the working gains and force limits out of the current parameter set into fields,
        /// which are sent to Displace on every initialisation. The method always returns true.
        /// </summary>
        private bool InitializeControlParameters()
        {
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

        /// <summary>
        /// Prepares a new orbit: it fixes the center if needed, derives omega and the starting
        /// tIndex from the current reference position, seeds the attitude references, switches
        /// Displace to an external trajectory, and sends the gains and the first reference. Omega
        /// must be set before InitialiseTrajectory, which divides by it.
        /// </summary>
        private void InitializeInControlLoop(IPositionSource positionSource)
        {
            // A NaN radius means Reset ran without a circle being set; initialized stays false, so
            // ReferenceControl retries on every cycle.
            if (double.IsNaN(radius))
            {
                return;
            }

            IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();
            double headingDegs = attitudeSource.Heading;

            if (calculateCenterCoordinates)
            {
                centerGlobalCoordinates = CalculateCenterCoordinates(radius, headingDegs, positionSource);
                // Publishes the center as a named waypoint at the current depth plus the map
                // water-level offset; this runs in the background so the control loop does not
                // wait on it.
                _ = Task.Run(() =>
                {
                    Utility.CreateOrUpdateTargetWaypoint(OrbitTargetWPName, centerGlobalCoordinates[0, 0], centerGlobalCoordinates[1, 0], HeaveHandler.GetHeaveSource().Depth + status.WaterLevelMapOffset);
                });
            }

            // Example: a speed of 0.2 on a radius of 2 gives omega 0.1, while a radius of 0.5
            // gives omega 0 and the reference holds at the angle-0 point of the circle.
            if (radius < 0.75)
                omega = 0;
            else
                omega = orbitingVelocity / radius;

            tIndex = InitialiseTrajectory(clockwise);

            _ = UpdateBasicController(BasicControllerType.Yaw, headingDegs);
            _ = UpdateBasicController(BasicControllerType.Pitch, attitudeSource.Pitch);
            _ = UpdateBasicController(BasicControllerType.Roll, 0);

            // Switches Displace to follow the position and velocity references sent here, in place
            // of its own, until OnRemoved turns this off.
            _ = UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", true });

            // Sends the gains in the same order as the 'T' tuning command: for northing Kp, Ki, Kd
            // and Fmax, then the same for easting.
            _ = UpdateBasicController(BasicControllerType.Displace, new object[] { 'T',
                Kp_northing, Ki_northing, Kd_northing, Fmax_northing,
                Kp_easting, Ki_easting, Kd_easting, Fmax_easting} );
            _ = UpdateBasicController(BasicControllerType.Displace, new object[] { "",
                referencePosition[0, 0], referencePosition[1, 0], orbitingVelocityNorthingRef, orbitingVelocityEastingRef } );

            // Cleared here so the center is not recomputed when a later re-initialisation happens
            // after a pause or a "t200tuning" swap.
            initialized = true;
            calculateCenterCoordinates = false;
        }

        /// <summary>
        /// Rotates a vector of length distance on the first axis by the heading about z and adds it
        /// to the current position, so the current position lies on the new circle.
        /// </summary>
        private EMatrix CalculateCenterCoordinates(double distance, double headingDeg, IPositionSource positionSource)
        {
            EMatrix currentPositionENU = positionSource.AsMatrix;
            EMatrix vector = new EMatrix(3,1) { { distance, 0, 0 } };
            double headingRad = Utility.Convert.DegToRad(headingDeg);
            return currentPositionENU + Utility.R_z(headingRad) * vector;
        }

        /// <summary>
        /// Returns the angle from the first (northing) axis toward the second (easting) axis; for
        /// example, a target at delta (0, 5) gives 90 degrees.
        /// </summary>
        private double CalculateTargetFacingHeading(EMatrix targetPosition, IPositionSource positionSource)
        {
            EMatrix currentPositionENU = positionSource.AsMatrix;
            EMatrix direction = targetPosition - currentPositionENU;
            return Utility.Convert.RadToDeg(Math.Atan2(direction[1, 0], direction[0, 0]));
        }

        /// <summary>
        /// Returns the reference point at the current angle omega * tIndex and stores the matching
        /// velocity references, then advances time by one step. After each completed lap the
        /// direction reverses, so successive laps sweep back and forth.
        /// </summary>
        private EMatrix OrbitTrajectory()
        {
            int rotationSign = RotationSign(clockwise);
            double center_north = centerGlobalCoordinates[0, 0];
            double center_east = centerGlobalCoordinates[1, 0];


            // The rotation sign flips only the northing term: with the sign at +1 the point goes
            // north, east, south, west, which is clockwise on a north-up map.
            double x_r = center_north + rotationSign * (radius * Math.Cos(omega * tIndex));
            double y_r = center_east + radius * Math.Sin(omega * tIndex);

            // Velocity references are the time derivatives of x_r and y_r, so Displace receives a
            // feed-forward velocity that is tangent to the circle.
            orbitingVelocityNorthingRef = -rotationSign * omega * radius * Math.Sin(omega * tIndex);
            orbitingVelocityEastingRef = omega * radius * Math.Cos(omega * tIndex);

            // Example: with omega 0.1 and coveragePercent 1.05, the lap ends when t_counter
            // reaches about 65.97, which takes about 2639 advances of 0.025.
            if ((omega * t_counter >= coveragePercent * 2 * Math.PI) && !manualOrbit)
            {
                loopTally++;
                t_counter = 0;

                // Recomputing tIndex after the flip keeps the reference at the same angle, so the
                // next lap starts where this one ended and moves the other way.
                clockwise = !clockwise;
                tIndex = InitialiseTrajectory(clockwise);
                if (loopTally >= reachTally && reachTally != -1)
                {
                    OnReached.Invoke(this, null);
                }
            }

            tIndex += 0.025;
            t_counter += 0.025;

            return new EMatrix(3,1) { { x_r, y_r, 0} };
        }

        /// <summary>
        /// Finds the tIndex whose angle puts the orbit at the current reference position, by
        /// inverting x = cn + s*r*cos and y = ce + r*sin. Example: center (0,0), reference (0,2),
        /// clockwise, omega 0.1 gives atan2(2, 0) / 0.1 = 15.708.
        /// </summary>
        private double InitialiseTrajectory(bool clockwise)
        {
            int rotationSign = RotationSign(clockwise);
            // Guards the division by omega; it also covers the omega = 0 case that
            // InitializeInControlLoop sets for small radii.
            if (radius < 0.75 || omega < 0.0005)
                return 0;

            return (1 / omega) * Math.Atan2(referencePosition[1, 0] - centerGlobalCoordinates[1, 0],
                rotationSign * (referencePosition[0, 0] - centerGlobalCoordinates[0, 0]));
        }

        private int RotationSign(bool clockwise)
        {
            if (clockwise)
                return 1;
            return -1;
        }
        private bool IsOutsideRadiusTolerance()
        {
            return false;
        }

        /// <summary>
        /// Runs one control cycle and returns false except where it returns the result of the pause
        /// or waypoint controller. The order matters: pause wins over return-to-orbit, which wins
        /// over initialisation.
        /// </summary>
        public bool ReferenceControl()
        {
            IPositionSource positionSource = PositionHandler.GetPositionSource();
            // While paused, clearing initialized makes the orbit re-initialise from the current
            // reference when it resumes.
            if (paused)
            {
                initialized = false;
                isNavigating = false;
                pauseController.UpdateJoystickInput(gamepadState);
                return pauseController.ReferenceControl();
            }

            if (returnToOrbit)
            {
                initialized = false;
                // Once the return point is reached, the orbit is re-initialised right away and
                // execution falls through to the normal cycle, because initialized is then true.
                if ((bool)waypointController.Update("reached"))
                {
                    InitializeInControlLoop(positionSource);
                    returnToOrbit = false;
                }
                else
                {
                    return waypointController.ReferenceControl();
                }
            }


            // The first cycle after initialisation returns without advancing, so Displace starts
            // from the reference sent during initialisation.
            if (!initialized)
            {
                InitializeInControlLoop(positionSource);
                return false;
            }

            double referenceRadius = 0.2;
            if (!(bool)UpdateBasicController(BasicControllerType.Displace, new object[] { "reached", referenceRadius }))
            {
                doNotAdvance = true;
            }
            else
            {
                doNotAdvance = false;
            }


            // Yaw is re-aimed at the center on every cycle, whether or not the trajectory
            // advances.
            if (faceTarget)
            {
                headingReference = CalculateTargetFacingHeading(centerGlobalCoordinates, positionSource);

                _ = UpdateBasicController(BasicControllerType.Yaw, headingReference);
            }

            if (!doNotAdvance)
            {
                // Sway input below 5 after gain normalisation counts as a centred stick.
                var referenceIncrementFlag = Math.Abs(swayJoysticInput) < 5;
                int velocityRateInverseScale = (int)DefaultRateVelocity;
                if (!referenceIncrementFlag && manualOrbit)
                {
                    // Example: a sway of 50 gives 1000/50 = 20, a sway of 10 gives 100, which is
                    // clamped to 40, and a sway of 2000 gives 0.5, which truncates to 0 and is
                    // clamped to 1.
                    velocityRateInverseScale = (int)(1 * (1000 / Math.Abs(swayJoysticInput)));
                    velocityRateInverseScale = (int)Utility.Clamp(velocityRateInverseScale, 1, DefaultRateVelocity);
                }
                // In automatic orbit the trajectory advances on every reached cycle; in manual
                // orbit it advances only on clock ticks while the sway stick is deflected.
                if (!manualOrbit || (clockVelocity.Tic(velocityRateInverseScale) && !referenceIncrementFlag && manualOrbit))
                {
                    referencePosition = OrbitTrajectory();
                }
                // The reference is resent even when it did not advance, which also carries any
                // radius change made by the joystick handler.
                _ = UpdateBasicController(BasicControllerType.Displace, new object[] { "",
                    referencePosition[0, 0], referencePosition[1, 0], orbitingVelocityNorthingRef, orbitingVelocityEastingRef });
            }

            return false;
        }

        /// <summary>
        /// Dispatches commands: an object[] whose first element is a char or a string selects a
        /// tuning or mode command, any other object[] defines a circle, a Waypoint sets the center,
        /// and the string "isnavigating" queries the state. Returns null except for "alpha" and
        /// "isnavigating".
        /// </summary>
        public object Update(object update)
        {
            if (update is object[] updateArray)
            {
                switch (updateArray[0])
                {
                    case char axis:
                        switch (axis)
                        {
                            // Scales every gain from one tuning factor alpha, which must be boxed
                            // as a double.
                            case 'T':
                                    double alpha = (double) updateArray[1];
                                    Kp_northing = alpha * parameters.GetParameter(OrbitParameter.DefPropN);
                                    Kp_easting = alpha * parameters.GetParameter(OrbitParameter.DefPropE);

                                // Example: alpha 0.5 gives Kp at half its default, Ki at 0.9 and
                                // Kd at 0.65 of their defaults, while alpha 1 gives about 1.0 for
                                // all three.
                                double alphaI = 0.20000000000000007 * (alpha - 0.5) + 0.9;
                                Ki_northing = alphaI * parameters.GetParameter(OrbitParameter.DefInteN);
                                Ki_easting = alphaI * parameters.GetParameter(OrbitParameter.DefInteE);

                                double alphaD = 0.7000000000000001 * (alpha - 0.5) + 0.65;
                                Kd_northing = alphaD * parameters.GetParameter(OrbitParameter.DefDeriN);
                                Kd_easting = alphaD * parameters.GetParameter(OrbitParameter.DefDeriE);

                                // Saves the tuned gains under the working keys so they can be read
                                // back for this controller name; the force limits are left
                                // unchanged.
                                ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.PropN.ToString(), Kp_northing);
                                ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.PropE.ToString(), Kp_easting);
                                ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.InteN.ToString(), Ki_northing);
                                ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.InteE.ToString(), Ki_easting);
                                ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.DeriN.ToString(), Kd_northing);
                                ControllerParameterWriter.Write(parameters.GetControllerName(), OrbitParameter.DeriE.ToString(), Kd_easting);

                                _ = UpdateBasicController(BasicControllerType.Displace, new object[] { 'T',
                                Kp_northing, Ki_northing, Kd_northing, Fmax_northing,
                                Kp_easting, Ki_easting, Kd_easting, Fmax_easting} );
                                break;
                        }
                        break;
                    case string command:
                        switch (command)
                        {
                            // Only transitions act here; repeating the current pause setting just
                            // stores it again.
                            case "pauseunpause":
                                bool newPauseSetting = (bool) updateArray[1];
                                // On unpause, a fresh station-keeping controller replaces the old
                                // one and the waypoint controller is aimed at the last orbit
                                // reference with a 0.2 tolerance, so the vehicle returns to where
                                // it left the circle.
                                if (paused && !newPauseSetting)
                                {
                                    pauseController.OnRemoved();
                                    pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);
                                    returnToOrbit = true;
                                    waypointController.Update(new object[] { "Return Point", referencePosition[0, 0], referencePosition[1, 0], 0.2 });
                                    isNavigating = true;
                                } else if (!paused & newPauseSetting)
                                {
                                    waypointController = new WaypointController(status, controlState, UpdateBasicController, SetActivationFlag);
                                    returnToOrbit = false;
                                    waypointController.Update(new object[] { "facetarget", false });
                                }
                                paused = newPauseSetting;
                                break;
                            case "manualorbit":
                                bool newManualSetting = (bool)updateArray[1];
                                // Leaving manual orbit restarts lap counting from the current
                                // reference angle.
                                if(manualOrbit && !newManualSetting)
                                {
                                    t_counter = 0.0;
                                    tIndex = InitialiseTrajectory(clockwise);
                                }
                                manualOrbit = newManualSetting;
                                break;
                            case "facetarget":
                                faceTarget = (bool)updateArray[1];
                                // With target facing off, yaw goes back to an adjustable reference
                                // at its default rate and step size; with it on, ReferenceControl
                                // sets yaw every cycle.
                                if (!faceTarget)
                                {
                                    _ = UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", true });
                                    _ = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultrate" });
                                    _ = (double)UpdateBasicController(BasicControllerType.Yaw, new object[] { "defaultstepsize" });
                                }
                                else
                                {
                                    _ = UpdateBasicController(BasicControllerType.Yaw, new object[] { "adjustablereference", false });
                                }
                                break;
                            case "alpha":
                                // Inverse of the 'T' scaling of Kp, so it reads back the alpha
                                // last applied.
                                return Kp_northing / parameters.GetParameter(OrbitParameter.DefPropN);
                            case "t200tuning":
                                if ((bool) updateArray[1])
                                {
                                    parameters = new Orbit200Parameters<OrbitParameter>();
                                }
                                else
                                {
                                    parameters = new OrbitParameters<OrbitParameter>();
                                }

                                InitializeControlParameters();
                                // Forces re-initialisation so the reloaded gains are sent to
                                // Displace.
                                initialized = false;
                                break;
                            case "targetwaypoint":
                                UpdateTargetWaypoint((Waypoint) updateArray[1]);
                                break;
                            case "radius":
                                break;
                            case "depth":
                                _ = UpdateBasicController(BasicControllerType.Depth, (double) updateArray[1]);
                                break;
                            case "direction":
                                clockwise = (bool) updateArray[1];
                                break;
                            case "coveragepercent":
                                // Example: a value of 105 gives 1.05 laps of coverage before the
                                // direction reverses.
                                coveragePercent = (double) updateArray[1] / 100;
                                break;
                            case "laps":
                                // Expects a boxed int; -1 turns the lap limit off.
                                reachTally = (int) updateArray[1];
                                break;
                        }
                        break;
                    // An object[] of radius (double), clockwise (bool) and speed (double); Reset
                    // runs first, so these values overwrite its defaults.
                    default:
                        Reset();
                        radius = (double) updateArray[0];
                        // Radii below 0.25 are raised to 0.25.
                        if (radius < MinRadius)
                        {
                            radius = MinRadius;
                        }
                        clockwise = (bool) updateArray[1];

                        orbitingVelocity = (double) updateArray[2];
                        initialized = false;
                        isNavigating = true;
                        calculateCenterCoordinates = true;
                        break;
                }
                return null;
            }

            if (update is Waypoint waypoint)
            {
                UpdateTargetWaypoint(waypoint);
                return null;
            }

            // Reports whether an orbit or a return leg is active.
            if (update is string stringUpdateParameter && stringUpdateParameter == "isnavigating")
            {
                return isNavigating;
            }

            return null;
        }

        /// <summary>
        /// Centers the orbit on a waypoint with the radius equal to the current horizontal distance
        /// to it, so the vehicle starts on the circle. Reset leaves calculateCenterCoordinates
        /// false, which keeps this center at initialisation.
        /// </summary>
        private void UpdateTargetWaypoint(Waypoint waypoint)
        {
            Reset();
            centerGlobalCoordinates = new EMatrix(3, 1);
            centerGlobalCoordinates[0, 0] = waypoint.Northing;
            centerGlobalCoordinates[1, 0] = waypoint.Easting;

            IPositionSource positionSource = PositionHandler.GetPositionSource();
            double northingDelta = Math.Abs(centerGlobalCoordinates[0, 0] - positionSource.Northing);
            double eastingDelta = Math.Abs(centerGlobalCoordinates[1, 0] - positionSource.Easting);

            radius = Math.Sqrt(northingDelta * northingDelta + eastingDelta * eastingDelta);

            // The smallest ellipse radius, floored at MinRadius, becomes the lower bound for this
            // radius and for later joystick resizing.
            if (waypoint.Ellipses.Count > 0)
            {
                constrainedRadius = waypoint.Ellipses.Aggregate((min, x) => x.Radius_m < min.Radius_m ? x : min).Radius_m;
                constrainedRadius = Utility.Clamp(constrainedRadius, MinRadius, double.MaxValue);
                // The radius itself is passed as the upper bound, so only the lower bound
                // constrainedRadius can change it.
                radius = Utility.Clamp(radius, constrainedRadius, radius);
            }
        }

        /// <summary>
        /// Surge resizes the circle at a deflection-dependent pace, and in manual orbit sway sets
        /// the direction. Both are ignored while paused or returning, although the state is still
        /// stored.
        /// </summary>
        public void UpdateJoystickInput(GamepadState gamepadState)
        {
            this.gamepadState = gamepadState;

            if (!returnToOrbit && !paused)
            {
                //---Radius
                double radiusJoysticInput = gamepadState.AxisValues[JoystickAxis.Surge] / gamepadState.JoystickGain.Gains[JoystickAxis.Surge];
                var joystickIncrementTolerance = 5;
                var referenceIncrementFlag = Math.Abs(radiusJoysticInput) < joystickIncrementTolerance;
                int radiusIncrementRateInverseScale = (int)DefaultRateVelocity;
                if (!referenceIncrementFlag)
                {
                    // Example: a surge of 500 gives 10*1000/500 = 20, while a surge of 100 gives
                    // 100, which is clamped to 40.
                    radiusIncrementRateInverseScale = (int)(10 * (1000 / Math.Abs(radiusJoysticInput)));
                    radiusIncrementRateInverseScale = (int)Utility.Clamp(radiusIncrementRateInverseScale, 1, DefaultRateVelocity);
                }
                if (clockRadius.Tic(radiusIncrementRateInverseScale) && !referenceIncrementFlag)
                {
                    // A positive surge shrinks the circle by 0.05 times the surge gain per tick,
                    // and a negative surge grows it.
                    radius -= DefaultStepSizeRadius * gamepadState.JoystickGain.Gains[JoystickAxis.Surge] * Math.Sign(radiusJoysticInput);
                    radius = Utility.Clamp(radius, constrainedRadius, double.MaxValue);
                    // Omega is recomputed here without the 0.75 threshold used at initialisation.
                    omega = orbitingVelocity / radius;

                    // Scaling time by the ratio of radii keeps omega * tIndex, the angle on the
                    // circle, unchanged. Example: r from 2 to 1.95 at speed 0.2 takes tIndex from
                    // 15.708 to 15.315, and 15.315 * 0.10256 is still 1.5708.
                    if (radius > 0 && previousRadius > 0)
                    {
                        tIndex = radius / previousRadius * tIndex;
                        t_counter = radius / previousRadius * t_counter;
                    }
                    previousRadius = radius;

                    // Manual orbit may not advance in ReferenceControl, so the reference is moved
                    // to the new radius here at the same angle.
                    if (manualOrbit)
                    {
                        int rotationSign = RotationSign(clockwise);
                        double center_north = centerGlobalCoordinates[0, 0];
                        double center_east = centerGlobalCoordinates[1, 0];

                        double x_r = center_north + rotationSign * (radius * Math.Cos(omega * tIndex));
                        double y_r = center_east + radius * Math.Sin(omega * tIndex);

                        orbitingVelocityNorthingRef = -rotationSign * omega * radius * Math.Sin(omega * tIndex);
                        orbitingVelocityEastingRef = omega * radius * Math.Cos(omega * tIndex);

                        referencePosition = new EMatrix(3, 1) { { x_r, y_r, 0 } };
                    }
                }
                //---ENDOf Radius

                //---Sway controls clockwise-counterclockwise direction
                swayJoysticInput = gamepadState.AxisValues[JoystickAxis.Sway] / gamepadState.JoystickGain.Gains[JoystickAxis.Sway];
                
                // Deflecting sway while in manual orbit switches the direction to match the
                // deflection.
                if (!(Math.Abs(swayJoysticInput) < joystickIncrementTolerance) && manualOrbit)
                {
                    // A positive sway turns the orbit counterclockwise and a negative one
                    // clockwise; tIndex is re-derived so the motion continues from the current
                    // reference angle.
                    if (clockwise && Math.Sign(swayJoysticInput) > 0)
                    {
                        clockwise = false;
                        tIndex = InitialiseTrajectory(clockwise);
                    } else if (!clockwise && Math.Sign(swayJoysticInput) < 0)
                    {
                        clockwise = true;
                        tIndex = InitialiseTrajectory(clockwise);
                    }
                    
                }
                //---ENDOf Sway controls clockwise-counterclockwise direction
            }
        }

        public BasicControllerType[] GetActivationFlags()
        {
            return activationFlags;
        }

        public BasicControllerType[] GetDeactivationFlags()
        {
            return deactivationFlags;
        }

        /// <summary>
        /// Resets to defaults with no circle; Update must be called before the orbit starts.
        /// </summary>
        public void Initialize()
        {
            Reset();
        }

        /// <summary>
        /// Releases every motor axis, disposes both nested controllers, gives Displace back its own
        /// trajectory, and removes the center waypoint in the background.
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
            _ = UpdateBasicController(BasicControllerType.Displace, new object[] { "externaltrajectory", false });
            _ = Task.Run(() =>
            {
                Utility.RemoveTargetWaypoint(OrbitTargetWPName);
            });
        }

        /// <summary>
        /// Restores the defaults of speed 0.2, clockwise, 105% coverage, target facing on and
        /// manual orbit off, and clears the lap and time counters.
        /// </summary>
        public void Reset()
        {
            isNavigating = false;
            clockwise = true;
            orbitingVelocity = 0.2;
            coveragePercent = 1.05;
            initialized = false;
            manualOrbit = false;
            faceTarget = true;
            calculateCenterCoordinates = false;
            t_counter = 0.0;
            loopTally = 0;
            // A NaN radius makes InitializeInControlLoop return early until a circle is defined.
            radius = double.NaN;
            previousRadius = 0;

            IDepthSource heaveSource = HeaveHandler.GetHeaveSource();
            // Holds the current depth and uses the current position as the reference, so the
            // vehicle stays put until an orbit starts and the first lap begins from where it is.
            _ = UpdateBasicController(BasicControllerType.Depth, heaveSource.Depth);

            IPositionSource positionSource = PositionHandler.GetPositionSource();
            referencePosition = positionSource.AsMatrix;
        }
    }
}
