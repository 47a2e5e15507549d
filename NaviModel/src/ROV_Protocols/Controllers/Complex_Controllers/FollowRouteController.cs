/*
 * Steers the vehicle along a list of route points by sending northing/easting setpoints, velocity
 * references, gains and heading references to the basic controllers through the
 * UpdateBasicController callback. Update takes commands as object arrays: route activation with a
 * point list and velocity, pause and unpause, face target, trajectory correction, velocity and
 * tuning changes. ReferenceControl runs each control cycle. It first sets up attitude and depth
 * references if needed, then asks the Displace controller whether the current point is reached,
 * moves to the next point and aims the heading at the setpoint. While paused, control goes to a
 * StationKeepingController instead. Joystick state stored by UpdateJoystickInput can rotate or
 * shift the remaining route around the vehicle.
 */
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.Controllers.Complex_Controllers
{
    /// <summary>
    /// Implements IComplexController; all work on the basic controllers goes through the two
    /// callbacks passed to the constructor.
    /// </summary>
    class FollowRouteController : IComplexController
    {
        /// <summary>
        /// Holds position while paused; on resume and on activation it is removed with OnRemoved
        /// and replaced by a fresh instance.
        /// </summary>
        private StationKeepingController pauseController;
        /// <summary>
        /// Points still to visit after the current target; X is easting and Y is northing, and
        /// joystick correction edits the points in place.
        /// </summary>
        private List<EVector3D> routePointsNavimodel;
        private EVector3D targetPoint;
        /// <summary>
        /// NaN means no active setpoint; ReferenceControl does nothing while either component is
        /// NaN.
        /// </summary>
        private double northingPositionReference;
        private double eastingPositionReference;
        /// <summary>
        /// Speed wanted on arrival at the current target, sent with the setpoint; it stays zero
        /// when no further point follows.
        /// </summary>
        private double finaleVelocityReference;
        /// <summary>
        /// Chosen at activation from HeaveHandler.AltitudeAvailable and read by
        /// InitializeInControlLoop to seed altitude or depth.
        /// </summary>
        private bool isAltitudeReference;
        private double headingReference;
        private double Kp_northing;
        private double Ki_northing;
        private double Kd_northing;
        private double Fmax_northing;
        private double Kp_easting;
        private double Ki_easting;
        private double Kd_easting;
        private double Fmax_easting;
        private bool faceTarget;
        private bool allowedTrajectoryCorrection;
        private readonly NaviModel.ROV_Protocols.ROV_Information.ROVStatus status;
        private GamepadState gamepadState;
        /// <summary>
        /// initialized tells ReferenceControl to seed references again; reachedWP latches once the
        /// Displace controller reports arrival and clears when the next point is taken.
        /// </summary>
        private bool initialized, isNavigating, paused, newRoutePoint, reachedWP;
        /// <summary>
        /// Distance passed to the Displace controller's "reached" query to decide arrival at a
        /// route point.
        /// </summary>
        private const double RoutePointReachedRadius = 0.3;
        /// <summary>
        /// Constructed with 10 ticks per second; limits how often the target-facing heading is
        /// recomputed.
        /// </summary>
        private ROvClock clockHeading;
        private const double DefaultRate = 4.0; //Hz
        private ROvClock clockJSYaw;
        /// <summary>
        /// Restored to the class defaults by ResetYawJoystickGains, or taken from the Yaw
        /// controller when face-target is switched off.
        /// </summary>
        private double stepSizeJSYaw; //in degrees
        private const double DefaultStepSizeJSYaw = 2.0; //in degrees
        private double rateJSYaw; //Tics/second --- Higher rate, higher yaw aggression
        private const double DefaultRateJSYaw = 4.0; //Tics/second
        private ROvClock clockJSSway;
        private const double DefaultStepSizeJSSway = 0.25; //in meters
        private const double DefaultRateJSSway = 4.0; //Tics/second
        /// <summary>
        /// State of ReferenceFilter and the base for unwrapping each new heading, so the yaw
        /// reference stays continuous.
        /// </summary>
        private double previousHeadingReference;
        /// <summary>
        /// Gain source; "t200tuning" swaps it for another parameter set and reloads the gains.
        /// </summary>
        private ControllerParameters<WaypointParameter> parameters = new WaypointParameters<WaypointParameter>();

        private readonly BasicControllerType[] activationFlags = { BasicControllerType.Yaw, BasicControllerType.Pitch, BasicControllerType.Roll, BasicControllerType.Depth, BasicControllerType.Displace };
        private readonly BasicControllerType[] deactivationFlags = { BasicControllerType.Displace };
        private readonly ROVControlState controlState;

        /// <summary>
        /// Sets the FollowRoute mode flag, builds the pause controller, loads gains from the
        /// default parameter set, creates the clocks and clears all references through Reset.
        /// </summary>
        public FollowRouteController(NaviModel.ROV_Protocols.ROV_Information.ROVStatus status, ROVControlState controlState, Func<BasicControllerType, object, object> UpdateBasicController, Action<BasicControllerType, bool> SetActivationFlag)
        {
            this.status = status;
            this.controlState = controlState;
            this.UpdateBasicController = UpdateBasicController;
            this.SetActivationFlag = SetActivationFlag;
            controlState.ModeState.FollowRouteOn = true;

            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);

            InitializeControlParameters();

            int TicsPerSecond = 10;
            clockHeading = new ROvClock(TicsPerSecond);
            clockJSYaw = new ROvClock();
            clockJSSway = new ROvClock();

            Reset();
        }

        /// <summary>
        /// Copies the active gains from the current parameter set into the fields; the returned
        /// true is not used by callers.
        /// </summary>
        private bool InitializeControlParameters()
        {
            Kp_northing = parameters.GetParameter(WaypointParameter.PropN);
            Ki_northing = parameters.GetParameter(WaypointParameter.InteN);
            Kd_northing = parameters.GetParameter(WaypointParameter.DeriN);
            Fmax_northing = parameters.GetParameter(WaypointParameter.FMaxN);
            Kp_easting = parameters.GetParameter(WaypointParameter.PropE);
            Ki_easting = parameters.GetParameter(WaypointParameter.InteE);
            Kd_easting = parameters.GetParameter(WaypointParameter.DeriE);
            Fmax_easting = parameters.GetParameter(WaypointParameter.FMaxE);

            return true;
        }

        /// <summary>
        /// Seeds the heading reference and filter state from the measured heading so the filtered
        /// yaw output starts without a jump. It also holds the current pitch, roll and altitude or
        /// depth. Then it sets the Displace controller's external-trajectory option to false and
        /// sends the gains tagged 'T'.
        /// </summary>
        private void InitializeInControlLoop()
        {
            IAttitudeSource attitude = AttitudeHandler.GetAttitudeSource();
            headingReference = attitude.Heading;
            previousHeadingReference = headingReference;
            UpdateBasicController.Invoke(BasicControllerType.Pitch, attitude.Pitch);
            UpdateBasicController.Invoke(BasicControllerType.Roll, attitude.Roll);

            // Only one of altitude and depth is held, matching the flag set at activation.
            if (isAltitudeReference)
            {
                IAltitudeSource AS = HeaveHandler.GetHeaveSource();
                UpdateBasicController.Invoke(BasicControllerType.Altitude, AS.Altitude);
            }
            else
            {
                UpdateBasicController.Invoke(BasicControllerType.Depth, status.PressureDepth);
            }

            UpdateBasicController.Invoke(BasicControllerType.Displace, new object[] { "externaltrajectory", false });
            UpdateBasicController.Invoke(BasicControllerType.Displace, new object[] { 'T', Kp_northing, Ki_northing, Kd_northing, Fmax_northing, Kp_easting, Ki_easting, Kd_easting, Fmax_easting });

            initialized = true;
        }

        public Func<BasicControllerType, object, object> UpdateBasicController { get; set; }

        public Action<BasicControllerType, bool> SetActivationFlag { get; set; }

        /// <summary>
        /// While paused, returns the station-keeping result; otherwise it always returns false.
        /// </summary>
        public bool ReferenceControl()
        {
            if (paused)
            {
                // Cleared so the first cycle after the pause seeds the references again.
                initialized = false;
                pauseController.UpdateJoystickInput(gamepadState);
                return pauseController.ReferenceControl();
            }

            if (!initialized)
            {
                InitializeInControlLoop();
            }

            // Without a setpoint or a position fix, no reference is changed this cycle.
            if (!double.IsNaN(northingPositionReference) && !double.IsNaN(eastingPositionReference) && PositionHandler.PositionAvailable)
            {
                IPositionSource positionSource = PositionHandler.GetPositionSource();
                // Latched: once arrival is reported, the query is not repeated until a new point
                // is taken.
                if (!reachedWP)
                {
                    reachedWP = (bool)UpdateBasicController.Invoke
                        (BasicControllerType.Displace, new object[] { "reached", RoutePointReachedRadius });
                }

                bool trajectoryEmptied = (bool)UpdateBasicController.Invoke(BasicControllerType.Displace, new object[] { "trajectoryemptied" });
                if (reachedWP)
                {
                    if (routePointsNavimodel.Any())
                    {
                        // The next point is taken only when the Displace controller reports both
                        // arrival and an emptied trajectory, so an unfinished trajectory is not
                        // cut short.
                        if (trajectoryEmptied)
                        {
                            //Update estimations/filters and reset the next waypoint
                            EVector3D lastTargetPoint = targetPoint;
                            targetPoint = routePointsNavimodel[0];
                            finaleVelocityReference = 0;
                            if (routePointsNavimodel.Count > 1)
                            {
                                EVector3D nextTargetPoint = routePointsNavimodel[1];
                                // Drops repeated copies of the new target so the outgoing
                                // direction v2 is not a zero vector.
                                while (nextTargetPoint.Equals(targetPoint))
                                {
                                    routePointsNavimodel.RemoveAt(1);
                                    nextTargetPoint = routePointsNavimodel[1];
                                }
                                // v1 is the arrival direction and v2 points from the following
                                // point back to the target. Going straight on gives 180 degrees
                                // between them, and a sharp reversal gives near zero.
                                EVector3D v1 = targetPoint - lastTargetPoint;
                                EVector3D v2 = targetPoint - nextTargetPoint;

                                double angleDeg = Utility.Convert.RadToDeg(Math.Acos(v1.dot(v2) / (v1.Length * v2.Length)));
                                // Maps the angle to a share of the cruise velocity: 180 degrees
                                // gives 1, 135 degrees (a 45-degree turn) gives 0.5, and 90
                                // degrees or less gives 0. The vehicle slows before sharp turns.
                                finaleVelocityReference = Utility.Clamp((angleDeg - 90) / 90, 0, 1) * controlState.ModeState.VelocityReference;
                            }
                            routePointsNavimodel.RemoveAt(0);
                            // Route points store easting in X and northing in Y.
                            northingPositionReference = targetPoint.Y;
                            eastingPositionReference = targetPoint.X;
                            newRoutePoint = true;
                            reachedWP = false;
                        }
                    } else
                    {
                        // With no points left after arrival, the route is done; the last setpoint
                        // stays active.
                        isNavigating = false;
                    }
                }

                bool newSetpointFlag = false;
                if (allowedTrajectoryCorrection)
                {
                    newSetpointFlag = JoysticUpdateRoutePoints(positionSource);
                }

                if (newSetpointFlag || newRoutePoint)
                {
                    // Four values: northing, easting, cruise velocity and arrival velocity.
                    UpdateBasicController.Invoke(BasicControllerType.Displace, new double[] { northingPositionReference , eastingPositionReference, controlState.ModeState.VelocityReference, finaleVelocityReference });

                    if (newSetpointFlag)
                    {
                        // The redrawn line runs from the current position through the current
                        // setpoint to the remaining points. Each point is converted to the
                        // Navimodel frame and then to centimetres before drawing on a background
                        // task.
                        List<EVector3D> redrawRoutePointsNavimodel = new List<EVector3D>();
                        redrawRoutePointsNavimodel.Add(Utility.Convert.MobulaPositionToNavimodel(new EVector3D(positionSource.Northing, positionSource.Easting, 0)));
                        redrawRoutePointsNavimodel.Add(Utility.Convert.MobulaPositionToNavimodel(new EVector3D(northingPositionReference, eastingPositionReference, 0)));
                        if (routePointsNavimodel.Any())
                        {
                            List<EVector3D> otherPointsCopy = Utility.DeepCopy<List<EVector3D>>(routePointsNavimodel);
                            redrawRoutePointsNavimodel.AddRange(otherPointsCopy);
                        }
                        for (int i = 0; i < redrawRoutePointsNavimodel.Count; i++)
                        {
                            redrawRoutePointsNavimodel[i] = Utility.Convert.mTocm(redrawRoutePointsNavimodel[i]);
                        }
                        Task.Run(() => Utility.CreateOrUpdateTargetLine("New route", redrawRoutePointsNavimodel));
                    }
                    newRoutePoint = false;
                }

                if (faceTarget)
                {
                    // The heading is recomputed at each clock tick or right after a joystick
                    // change, and only while the point is not yet reached.
                    if ((!reachedWP && (clockHeading.Tic() || newSetpointFlag)))
                    {
                        double distanceToTargetThreshold = 0.5;
                        // Asks whether the vehicle is within 0.5 of the setpoint. On the final leg
                        // this freezes the heading close to the target, where the bearing to a
                        // nearby point swings widely.
                        bool aheadOfTarget = (bool)UpdateBasicController.Invoke(BasicControllerType.Displace, new object[] { "reached", distanceToTargetThreshold });
                        // Equivalent to: points remain, or the vehicle is not yet within the
                        // threshold.
                        if ((!routePointsNavimodel.Any() && !aheadOfTarget) || routePointsNavimodel.Any())
                        {
                            headingReference = CalculateHeadingReference(positionSource);

                            // Unwraps the new bearing to the side nearest the previous reference.
                            // Previous 350 and new 10 give (-160 % 360) - 180 = -340, plus 360 =
                            // 20, so the reference becomes 370 rather than falling back to 10.
                            double headingError = (headingReference - previousHeadingReference + 180) % 360 - 180;
                            if (headingError < -180)
                            {
                                headingError += 360;
                            }
                            headingReference = previousHeadingReference + headingError;
                        }
                    }

                    // The filter runs every cycle, even without a new bearing, so the yaw
                    // reference moves toward the target gradually.
                    double filteredHeadingReference = ReferenceFilter(headingReference, ref previousHeadingReference);
                    UpdateBasicController.Invoke(BasicControllerType.Yaw, filteredHeadingReference);
                }
            }
            
            return false;
        }

        private double CalculateHeadingReference(IPositionSource positionSource)
        {
            return Utility.Convert.RadToDeg(CalculateTargetFacingHeading(positionSource));
        }

        /// <summary>
        /// Bearing in radians from the vehicle to the setpoint, clockwise from north: Atan2(east
        /// difference, north difference). A target 1 north and 1 east gives pi/4. Row 0 is northing
        /// and row 1 is easting, as in the setpoint matrix.
        /// </summary>
        private double CalculateTargetFacingHeading(IPositionSource positionSource)
        {
            EMatrix MobulaStart = positionSource.AsMatrix;
            EMatrix MobulaEnd = new EMatrix(3, 1) { northingPositionReference, eastingPositionReference, 0 };
            EMatrix difference = MobulaEnd - MobulaStart;
            return Math.Atan2(difference[1, 0], difference[0, 0]);
        }

        /// <summary>
        /// The yaw stick rotates the setpoint and every remaining point about the vehicle position.
        /// When face-target is on, the sway stick shifts them sideways relative to the measured
        /// heading. Returns true if either changed the route.
        /// </summary>
        private bool JoysticUpdateRoutePoints(IPositionSource positionSource)
        {
            EMatrix MobulaStart = positionSource.AsMatrix;
            EMatrix MobulaEnd = new EMatrix(3, 1) { northingPositionReference, eastingPositionReference, 0 };
            bool updatedRoute = false;
            // Divides out the axis gain so the deadzone and timing work on the raw stick
            // deflection.
            double rawYawValue = gamepadState.AxisValues[JoystickAxis.Yaw] / gamepadState.JoystickGain.Gains[JoystickAxis.Yaw];
            //Deadzone is used to counter small, constant noise, from the steering stick. It has been tested an the following values yields consistent results: 
            double dzYaw = 5;
            bool disabledYawInput = Math.Abs(rawYawValue) < dzYaw;
            int minYawTimerTicsThreshold = 40;
            if (!disabledYawInput)
            {
                // Ticks between steps shrink as deflection grows: 10 * 4 / rateJSYaw * 1000 /
                // |raw|. At the default rate, a raw value of 1000 gives 10 and 250 gives 40.
                // Results are clamped to 1..40.
                minYawTimerTicsThreshold = (int)(10 * DefaultRateJSYaw / rateJSYaw * (1000 / Math.Abs(rawYawValue)));
                minYawTimerTicsThreshold = (int)Utility.Clamp(minYawTimerTicsThreshold, 1, 40);
            }
            if (clockJSYaw.Tic(minYawTimerTicsThreshold) && !disabledYawInput)
            {
                // Angle of one step: step size times yaw gain, signed by the stick direction.
                double headingStep = stepSizeJSYaw * gamepadState.JoystickGain.Gains[JoystickAxis.Yaw] * Math.Sign(rawYawValue);
                if (Math.Abs(headingStep) >= 360)
                {
                    headingStep -= 360 * Math.Sign(headingStep);
                }
                // Rotates the vehicle-to-setpoint vector by R_z of the step and adds it back to
                // the vehicle position, so the setpoint moves along a circle around the vehicle.
                MobulaEnd = MobulaStart + Utility.R_z(Utility.Convert.DegToRad(headingStep))
                                    * (MobulaEnd - MobulaStart);
                northingPositionReference = MobulaEnd[0, 0];
                eastingPositionReference = MobulaEnd[1, 0];

                foreach (EVector3D point in routePointsNavimodel)
                {
                    // Route points hold easting at index 0 and northing at index 1; they are
                    // swapped into north/east order, rotated the same way and written back into
                    // the same objects.
                    MobulaEnd = new EMatrix(3, 1) { point[1], point[0], 0 };
                    MobulaEnd = MobulaStart + Utility.R_z(Utility.Convert.DegToRad(headingStep))
                                * (MobulaEnd - MobulaStart);
                    point[1] = MobulaEnd[0, 0];
                    point[0] = MobulaEnd[1, 0];
                }
                updatedRoute = true;
            }

            if (faceTarget)
            {
                // Rebuilt from the setpoint, which the yaw step above may already have moved.
                MobulaEnd = new EMatrix(3, 1) { northingPositionReference, eastingPositionReference, 0 };
                double rawSwayValue = gamepadState.AxisValues[JoystickAxis.Sway] / gamepadState.JoystickGain.Gains[JoystickAxis.Sway];
                //Deadzone is used to counter small, constant noise, from the steering stick. It has been tested an the following values yields consistent results: 
                bool disabledSwayInput = Math.Abs(rawSwayValue) < dzYaw;
                int minSwayTimerTicsThreshold = 40;
                if (!disabledSwayInput)
                {
                    // Same timing as yaw but without rate scaling: a raw value of 1000 gives 10
                    // ticks.
                    minSwayTimerTicsThreshold = (int)(10 * (1000 / Math.Abs(rawSwayValue)));
                    minSwayTimerTicsThreshold = (int)Utility.Clamp(minSwayTimerTicsThreshold, 1, 40);
                }
                if (clockJSSway.Tic(minSwayTimerTicsThreshold) && !disabledSwayInput)
                {
                    // Holds a lateral distance: 0.25 times the sway gain, signed by the stick.
                    double headingStep = DefaultStepSizeJSSway * gamepadState.JoystickGain.Gains[JoystickAxis.Sway] * Math.Sign(rawSwayValue);

                    // Local measured heading, separate from the yaw reference field.
                    double headingReference = AttitudeHandler.GetAttitudeSource().Heading;
                    // A pure sideways step in the vehicle frame; rotating it by the heading turns
                    // it into north/east components.
                    EMatrix displacementStepRemoteControlFrame = new EMatrix(3, 1) { 0, headingStep, 0 };
                    MobulaEnd += Utility.R_z(Utility.Convert.DegToRad(headingReference)) * displacementStepRemoteControlFrame;
                    northingPositionReference = MobulaEnd[0, 0];
                    eastingPositionReference = MobulaEnd[1, 0];

                    foreach (EVector3D point in routePointsNavimodel)
                    {
                        MobulaEnd = new EMatrix(3, 1) { point[1], point[0], 0 };
                        MobulaEnd += Utility.R_z(Utility.Convert.DegToRad(headingReference)) * displacementStepRemoteControlFrame;
                        point[1] = MobulaEnd[0, 0];
                        point[0] = MobulaEnd[1, 0];
                    }
                    updatedRoute = true;
                }
            }

            return updatedRoute;
        }

        /// <summary>
        /// First-order low-pass with a 1 s time constant and a 0.025 s sample period. beta = 1 -
        /// exp(-0.025) is about 0.0247, so a step from 0 to 10 first outputs about 0.247.
        /// </summary>
        private double ReferenceFilter(double input, ref double previousFilterState)
        {
            double filterTimeConstant = 1;
            double Ts = 0.025;
            double beta = 1 - System.Math.Exp(-Ts / filterTimeConstant);

            double output = (1.0 - beta) * previousFilterState + beta * input;
            previousFilterState = output;

            return output;
        }

        /// <summary>
        /// Array commands use element 0 as the key. A plain string "isnavigating" returns the
        /// navigation flag. Every other command returns null except "alpha".
        /// </summary>
        public object Update(object update)
        {
            if (update is object[])
            {
                object[] updates = update as object[];
                switch(updates[0])
                {
                    // Scales all gains from one factor: alpha 1 gives the defaults; alpha 0.5
                    // gives half the proportional gains, 0.9 of the integral and 0.65 of the
                    // derivative defaults.
                    case char c when (c=='T'):
                        double alpha = (double)updates[1];
                        Kp_northing = alpha * parameters.GetParameter(WaypointParameter.DefPropN);
                        Kp_easting = alpha * parameters.GetParameter(WaypointParameter.DefPropE);
                        double alphaToInte = 0.2 * (alpha - 0.5) + 0.9;
                        Ki_northing = alphaToInte * parameters.GetParameter(WaypointParameter.DefInteN);
                        Ki_easting = alphaToInte * parameters.GetParameter(WaypointParameter.DefInteE);
                        double alphaToDeri = 0.7 * (alpha - 0.5) + 0.65;
                        Kd_northing = alphaToDeri * parameters.GetParameter(WaypointParameter.DefDeriN);
                        Kd_easting = alphaToDeri * parameters.GetParameter(WaypointParameter.DefDeriE);

                        // Stores the new gains under the current parameter set's controller name.
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.PropN.ToString(), Kp_northing);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.PropE.ToString(), Kp_easting);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.InteN.ToString(), Ki_northing);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.InteE.ToString(), Ki_easting);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.DeriN.ToString(), Kd_northing);
                        ControllerParameterWriter.Write(parameters.GetControllerName(), WaypointParameter.DeriE.ToString(), Kd_easting);

                        UpdateBasicController.Invoke(BasicControllerType.Displace, new object[] { 'T', Kp_northing, Ki_northing, Kd_northing, Fmax_northing, Kp_easting, Ki_easting, Kd_easting, Fmax_easting });
                        break;
                }

                // Also runs after the 'T' case; a char key is not a string, so it falls to
                // default, which ignores non-string keys.
                switch (updates[0] as string)
                {
                    case string s when (s == "pauseunpause"):
                        bool pausedValue = (bool)updates[1];
                        // Resuming: seeds the references again, resends the stored setpoint and
                        // replaces the pause controller.
                        if (paused && !pausedValue)
                        {
                            if (!double.IsNaN(northingPositionReference) && !double.IsNaN(eastingPositionReference))
                            {
                                InitializeInControlLoop();
                                UpdateBasicController.Invoke(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });
                            }
                            pauseController.OnRemoved();
                            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);
                        }
                        else if (!paused && pausedValue) //Going from not paused to paused
                        {
                            // Pausing: the current target goes back to the front of the route as
                            // (easting, northing), and the setpoint becomes the current position.
                            // After resume, arrival there leads straight back to that target.
                            if(!(double.IsNaN(eastingPositionReference) || double.IsNaN(northingPositionReference)))
                            {
                                routePointsNavimodel.Insert(0, new EVector3D(eastingPositionReference, northingPositionReference, 0));
                                IPositionSource positionSource = PositionHandler.GetPositionSource();
                                northingPositionReference = positionSource.Northing;
                                eastingPositionReference = positionSource.Easting;
                            }
                        }
                        paused = pausedValue;
                        break;

                    case string s when (s == "facetarget"):
                        faceTarget = (bool)updates[1];
                        // Off: the Yaw controller's reference becomes adjustable, and its default
                        // rate and step size are used for route rotation. On: the adjustable yaw
                        // reference is turned off and the class defaults are restored.
                        if (!faceTarget)
                        {
                            UpdateBasicController.Invoke(BasicControllerType.Yaw, new object[] { "adjustablereference", true });

                            double defaultRate = (double)UpdateBasicController.Invoke(BasicControllerType.Yaw, new object[] { "defaultrate" });
                            double defaultStepSize = (double)UpdateBasicController.Invoke(BasicControllerType.Yaw, new object[] { "defaultstepsize" });

                            rateJSYaw = defaultRate;
                            stepSizeJSYaw = defaultStepSize;
                        }
                        else
                        {
                            UpdateBasicController.Invoke(BasicControllerType.Yaw, new object[] { "adjustablereference", false });

                            ResetYawJoystickGains();
                        }
                        break;

                    case string s when (s == "correcttrajectory"):
                        allowedTrajectoryCorrection = (bool)updates[1];
                        break;

                    case string s when (s == "newvelocity"):
                        controlState.ModeState.VelocityReference = (double)updates[1];
                        // Resends the current setpoint with the new cruise velocity.
                        UpdateBasicController.Invoke(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });
                        break;

                    case string s when (s=="alpha"):
                        // Reverses the 'T' scaling: active proportional northing gain over its
                        // default.
                        return Kp_northing / parameters.GetParameter(WaypointParameter.DefPropN);

                    case string s when (s == "t200tuning"):
                        if((bool)updates[1])
                        {
                            parameters = new NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters.Waypoint200Parameters<WaypointParameter>();
                        } else
                        {
                            parameters = new WaypointParameters<WaypointParameter>();
                        }
                        InitializeControlParameters();
                        // Forces the next control cycle to send the reloaded gains.
                        initialized = false;
                        break;

                    default: //Activation of FollowRoute
                        // Activation expects [string, List<EVector3D>, double velocity]. It clears
                        // old references, replaces the pause controller and loads the new route.
                        if (updates[0] is string && updates.Length == 3)
                        {
                            ResetPositionReference();
                            pauseController.OnRemoved();
                            pauseController = new StationKeepingController(status, controlState, UpdateBasicController, SetActivationFlag);

                            initialized = false; //Used to ensure that the setpoints and reference values are updated for the position controller with the most recent informaton. 
                            routePointsNavimodel = (List<EVector3D>)updates[1];
                            routePointsNavimodel = Geometry.SimplifyPolyline(routePointsNavimodel, 0.1); //Simplifying the polyline generate trouble when the ROV actually should do private navigation between a minor segment of the polyline. 
                            // The first point becomes the target at once; with an empty route the
                            // setpoint stays NaN and ReferenceControl stays idle.
                            if (routePointsNavimodel.Any())
                            {
                                targetPoint = routePointsNavimodel[0];
                                routePointsNavimodel.RemoveAt(0);
                                northingPositionReference = targetPoint.Y;
                                eastingPositionReference = targetPoint.X;
                            }
                            controlState.ModeState.VelocityReference = (double)updates[2];
                            isNavigating = true;
                            paused = false;

                            isAltitudeReference = HeaveHandler.AltitudeAvailable;
                            if (HeaveHandler.AltitudeAvailable)
                            {
                                SetActivationFlag(BasicControllerType.Altitude, true);
                            }
                            else
                            {
                                SetActivationFlag(BasicControllerType.Depth, true);
                            }

                            // initialized was cleared above, so this always runs here.
                            if (!initialized)
                            {
                                InitializeInControlLoop();
                            }
                            UpdateBasicController.Invoke(BasicControllerType.Displace, new double[] { northingPositionReference, eastingPositionReference, controlState.ModeState.VelocityReference });
                        }
                        break;
                }
            } else
            {
                switch(update as string)
                {
                    case string s when s== "isnavigating":
                        return isNavigating;
                }
            }
            return null;
        }

        /// <summary>
        /// The first eight entries are the active gains and force limits; the Def entries are the
        /// defaults that the 'T' command and "alpha" scale against.
        /// </summary>
        private enum WaypointParameter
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
            DefDeriE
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
        /// Does nothing; setup happens in the constructor and on activation.
        /// </summary>
        public void Initialize()
        {
            
        }

        /// <summary>
        /// Clears the mode flag, removes the drawn route, removes the pause controller and gives
        /// yaw reference adjustment back to the Yaw controller.
        /// </summary>
        public void OnRemoved()
        {
            controlState.ModeState.FollowRouteOn = false;
            Task.Run(() => Utility.RemoveTargetRoute("New route"));
            pauseController.OnRemoved();
            UpdateBasicController.Invoke(BasicControllerType.Yaw, new object[] { "adjustablereference", true });
        }

        /// <summary>
        /// Clears setpoints, pause state and joystick options, and restores the default yaw stick
        /// gains; the route list and gains are left as they are.
        /// </summary>
        public void Reset()
        {
            ResetPositionReference();
            isAltitudeReference = false;
            initialized = false;
            paused = false;
            faceTarget = false;
            allowedTrajectoryCorrection = false;

            ResetYawJoystickGains();
        }

        private void ResetPositionReference()
        {
            northingPositionReference = double.NaN;
            eastingPositionReference = double.NaN;
            // Default cruise velocity until activation or "newvelocity" sets another.
            controlState.ModeState.VelocityReference = 0.2;
            finaleVelocityReference = 0;
            newRoutePoint = false;
            reachedWP = false;
            isNavigating = false;
        }

        private void ResetYawJoystickGains()
        {
            rateJSYaw = DefaultRateJSYaw;
            stepSizeJSYaw = DefaultStepSizeJSYaw;
        }

        /// <summary>
        /// Keeps the latest gamepad state for trajectory correction and passes it to the pause
        /// controller while paused.
        /// </summary>
        public void UpdateJoystickInput(GamepadState gamepadState)
        {
            this.gamepadState = gamepadState;
        }
    }
}
