/*
 * Computes surge and sway forces that drive the vehicle's dead-reckoned forward and starboard
 * position toward a reference, and returns them as a Wrench. Update receives commands that set the
 * mode, references, tuning and flags. Control is then called each step and returns a zero wrench
 * until a reference update has armed the controller. In internal mode a new end point is expanded
 * into a linear trajectory that GetReferencePosition steps through, holding the step while the
 * vehicle lags too far behind. In external mode the commanded point is used directly. Per-axis PID
 * states persist between Control calls and are cleared by the reset methods.
 */
using System;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Controllers.Trajectory_Handling;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;

namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
    /// <summary>
    /// Controls position concerning forward and starboard positions (surge and sway)
    /// </summary>
    class DisplaceBodyFrameController : BaseBasicController
    {
        #region private members

        /// <summary>
        /// The N entries supply the forward-axis gains and force limit, and the E entries supply
        /// the starboard-axis ones (see InitializeControlParameters).
        /// </summary>
        private enum DisplaceParameter
        {
            PropN,
            InteN,
            DeriN,
            FMaxN,
            PropE,
            InteE,
            DeriE,
            FMaxE
        }

        /// <summary>
        /// Holds the generated trajectory in internal mode; GetReferencePosition advances it one
        /// point per call unless advancing is held.
        /// </summary>
        private TrajectoryHandler trajectoryHandler;

        /// <summary>
        /// Scales the clamp excess that is added to each integral state after saturation.
        /// </summary>
        private double K_aw_outer;

        // Parameters
        private double Kp_forward;
        private double Ki_forward;
        private double Kd_forward;
        private double maxForce_forward;
        private double minForce_forward;

        private double Kp_starboard;
        private double Ki_starboard;
        private double Kd_starboard;
        private double maxForce_starboard;
        private double minForce_starboard;

        // Controller variables
        private double previousErrorForward;
        /// <summary>
        /// Integral states for each axis; both PID branches update them by reference.
        /// </summary>
        private double previousIErrorForward;
        /// <summary>
        /// u_km1_* and ud_km1_* are per-axis states passed by reference only to the PID overload
        /// used when DVL velocity is not available.
        /// </summary>
        private double u_km1_forward;
        private double ud_km1_forward;
        private double previousErrorStarboard;
        private double previousIErrorStarboard;
        private double u_km1_starboard;
        private double ud_km1_starboard;
        /// <summary>
        /// In external mode these hold the commanded point. In internal mode each advanced
        /// trajectory point overwrites them, and they keep the last value when advancing is held or
        /// fails.
        /// </summary>
        private double referenceForward;
        /// <summary>
        /// Previous-measurement states for the non-DVL PID, seeded with the current position by
        /// ResetLocalVariables.
        /// </summary>
        private double previousForwardMeasurement;
        private double referenceStarboard;
        private double previousStarboardMeasurement;
        /// <summary>
        /// Subtracted from the measured DVL velocity to form velocity errors; set from trajectory
        /// points or, in external mode, from a five-element update.
        /// </summary>
        private double forwardVelocityReference;
        private double starboardVelocityReference;
        /// <summary>
        /// These enter the force only through ff, which is zero in externalTrajectoryControl, so
        /// they currently add nothing.
        /// </summary>
        private double forwardAccelerationReference;
        private double starboardAccelerationReference;


        // Pause control
        private bool pauseControl = false;

        /// <summary>
        /// Selects whether Control uses the commanded point directly (true) or a generated
        /// trajectory toward the end point (false).
        /// </summary>
        private bool externalTrajectory;
        private bool controlledAcceleration;
        private bool controlledDeceleration;
        /// <summary>
        /// Target of the generated trajectory, used only in internal mode and by Reached when not
        /// external.
        /// </summary>
        private double endPointForward;
        private double endPointStarboard;
        /// <summary>
        /// Trajectory speed, kept within 0.05 to 1.0 by the clamps in Update.
        /// </summary>
        private double averageVelocity;
        /// <summary>
        /// Set by reference updates; internalTrajectoryControl regenerates the trajectory once and
        /// then clears it.
        /// </summary>
        private bool newReference = false;

        /// <summary>
        /// True while the reference is more than LaggingDistance from the vehicle; it stops the
        /// trajectory from advancing until the vehicle catches up.
        /// </summary>
        private bool doNotAdvance;
        /// <summary>
        /// Control returns ZeroWrench while false; only reference updates set it, and
        /// ResetLocalVariables clears it.
        /// </summary>
        private bool softwareArmed;

        /// <summary>
        /// Horizontal distance, in the dead-reckoning position units, beyond which trajectory
        /// advancing is held.
        /// </summary>
        private const double LaggingDistance = 0.625;
        /// <summary>
        /// When true, the DVL branch skips the forward PID, so forward force stays 0; the non-DVL
        /// branch ignores it.
        /// </summary>
        private bool blockForward;

        #endregion

        public override BasicControllerType ControllerType { get { return BasicControllerType.DisplaceBodyFrame; } }

        /// <summary>
        /// Source of the default gains; the "t200tuning" update swaps it, and Reset reloads gains
        /// from whichever set is current.
        /// </summary>
        private ControllerParameters<DisplaceParameter> parameters = new DisplaceParameters<DisplaceParameter>();

        /// <summary>
        /// Claims surge and sway in the motor state, loads default gains and resets, which leaves
        /// the controller disarmed until a reference update arrives.
        /// </summary>
        public DisplaceBodyFrameController(ROVStatus status, ROVControlState controlState) : base(status, controlState)
        {
            controlState.MotorState.SurgeControlled = true;
            controlState.MotorState.SwayControlled = true;

            trajectoryHandler = new TrajectoryHandler();


            InitializeControlParameters();
            ResetLocalVariables();
        }

        /// <summary>
        /// Copies the four gains per axis from the current parameter set; each minimum force is the
        /// negated maximum, so a limit of 40 gives the range -40 to 40.
        /// </summary>
        private bool InitializeControlParameters()
        {
            Kp_forward = parameters.GetParameter(DisplaceParameter.PropN);
            Ki_forward = parameters.GetParameter(DisplaceParameter.InteN);
            Kd_forward = parameters.GetParameter(DisplaceParameter.DeriN);
            maxForce_forward = parameters.GetParameter(DisplaceParameter.FMaxN);
            minForce_forward = -maxForce_forward;

            Kp_starboard = parameters.GetParameter(DisplaceParameter.PropE);
            Ki_starboard = parameters.GetParameter(DisplaceParameter.InteE);
            Kd_starboard = parameters.GetParameter(DisplaceParameter.DeriE);
            maxForce_starboard = parameters.GetParameter(DisplaceParameter.FMaxE);
            minForce_starboard = -maxForce_starboard;

            return true;
        }

        /// <summary>
        /// Returns the reference as a 3x1 matrix (forward, starboard, 0) and updates doNotAdvance
        /// from the horizontal distance to the vehicle.
        /// </summary>
        private EMatrix GetReferencePosition()
        {
            IDepthSource depthSource;
            EMatrix currentPosition;



            // Only internal mode steps the trajectory, and only if the previous call did not find
            // the vehicle lagging.
            if (!externalTrajectory && !doNotAdvance)
            {
                // If Advance or the cast throws, the catch leaves all six reference values
                // unchanged, so the previous point is held.
                try
                {
                    TrajectoryPoint3D advancedPoint = (TrajectoryPoint3D)trajectoryHandler.Advance();
                    referenceForward = advancedPoint.Position[0, 0];
                    referenceStarboard = advancedPoint.Position[1, 0];

                    forwardVelocityReference = advancedPoint.Velocity[0, 0];
                    starboardVelocityReference = advancedPoint.Velocity[1, 0];

                    forwardAccelerationReference = advancedPoint.Acceleration[0, 0];
                    starboardAccelerationReference = advancedPoint.Acceleration[1, 0];
                }
                catch
                {

                }
                
            }

            // The third entry is 0, not a depth; only the first two entries take part in distance
            // checks.
            EMatrix position = new EMatrix(3, 1) { { referenceForward }, { referenceStarboard }, { 0 } };

            depthSource = HeaveHandler.GetHeaveSource();

            currentPosition = new EMatrix(3, 1) { { status.LocalDeadReckoningForePosition }, { status.LocalDeadReckoningStarboardPosition }, { depthSource.Depth } };

            var dx = Math.Abs(position[0, 0] - currentPosition[0, 0]);
            var dy = Math.Abs(position[1, 0] - currentPosition[1, 0]);
            // Example: reference (1.0, 0.5) and vehicle (0.4, 0.1) give dx 0.6 and dy 0.4, a
            // distance of about 0.72 > 0.625, so the next call does not advance.
            if (Math.Sqrt(dx * dx + dy * dy) > LaggingDistance)
            {
                doNotAdvance = true;
                return position;
            }

            doNotAdvance = false;


            return position;
        }

        /// <summary>
        /// Rotates entries 0 to 2 of the vector by the transposed roll rotation times the
        /// transposed pitch rotation, with angles converted from degrees, and writes the result
        /// back in place.
        /// </summary>
        private void CompensateForPitchAndRoll( ref EMatrix combinedControlForces)
        {
            EMatrix homMat = new EMatrix(3, 1) { { combinedControlForces[0, 0] }, { combinedControlForces[1, 0] }, { combinedControlForces[2, 0] } };
            IAttitudeSource attitudeSource = AttitudeHandler.GetAttitudeSource();

            EMatrix transfomedPointCloud = Utility.R_x(Utility.Convert.DegToRad(attitudeSource.Roll)).t() * Utility.R_y(Utility.Convert.DegToRad(attitudeSource.Pitch)).t() * homMat;

            combinedControlForces[0, 0] = transfomedPointCloud[0, 0];
            combinedControlForces[1, 0] = transfomedPointCloud[1, 0];
            combinedControlForces[2, 0] = transfomedPointCloud[2, 0];
        }

        /// <summary>
        /// Used in both modes: takes the reference, computes per-axis position errors, runs one of
        /// two PID forms, clamps each force to its limit and packs the forces into a Wrench.
        /// </summary>
        private Wrench externalTrajectoryControl(IDepthSource depthSource)
        {

            EMatrix currentPosition = new EMatrix(3, 1) { { status.LocalDeadReckoningForePosition }, { status.LocalDeadReckoningStarboardPosition }, { depthSource.Depth } };

            EMatrix referencePosition = GetReferencePosition();

            var dxx = Math.Abs(referencePosition[0, 0] - currentPosition[0, 0]);
            var dyy = Math.Abs(referencePosition[1, 0] - currentPosition[1, 0]);

            double distance = Math.Sqrt(dxx * dxx + dyy * dyy);


            #region use local controller variables
            // ff and ffd are zero, so the acceleration and velocity feedforward terms contribute
            // nothing.
            double ff = 0;
            double ffd = 0;
            double controlErrorForward;
            double controlErrorStarboard;

            double controlSignalForward;
            double controlSignalStarboard;


            #region calculate errors

            controlErrorForward = referencePosition[0, 0] - currentPosition[0, 0];
            controlErrorStarboard = referencePosition[1, 0] - currentPosition[1, 0];

            #endregion
            #endregion

            EMatrix velocity;
            double spesificForce_forward = 0;
            double spesificForce_starboard = 0;

            // With valid DVL data, the PID takes the position error and the
            // measured-minus-reference velocity error instead of tracking a previous measurement.
            if(controlState.InstrumentState.DVLOn && controlState.InstrumentState.DVLDataValid)
            {
                velocity  = new EMatrix(3, 1) { { status.XVelocity }, { status.YVelocity }, { status.ZVelocity } };

                var forwardVelocityError = velocity[0, 0] - forwardVelocityReference;
                if(!blockForward)
                {
                    // The PID itself is unbounded (infinite limits); the clamp on the next line
                    // applies the force range. The integral gain is passed divided by 0.025.
                    double forwardForce = ff * forwardAccelerationReference + ffd * forwardVelocityReference + PID(controlErrorForward, forwardVelocityError, ref previousIErrorForward, Kp_forward, Ki_forward / 0.025, Kd_forward, double.PositiveInfinity, double.NegativeInfinity);
                    spesificForce_forward = Utility.Clamp(forwardForce, minForce_forward, maxForce_forward);
                    // Adds Ki times K_aw_outer times the amount removed by the clamp to the
                    // forward integral state; it is zero when the force was within range.
                    previousIErrorForward += Ki_forward * K_aw_outer * (forwardForce - spesificForce_forward);
                }


                var starboardVelocityError = velocity[1, 0] - starboardVelocityReference;
                double starboardForce = ff * starboardAccelerationReference + ffd * starboardVelocityReference + PID(controlErrorStarboard, starboardVelocityError, ref previousIErrorStarboard, Kp_starboard, Ki_starboard / 0.025, Kd_starboard, double.PositiveInfinity, double.NegativeInfinity);
                spesificForce_starboard = Utility.Clamp(starboardForce, minForce_starboard, maxForce_starboard);
                previousIErrorStarboard += Ki_starboard * K_aw_outer * (starboardForce - spesificForce_starboard);
            }
            else
            {
                #region PID_controller

                // Without DVL data, this PID form works from measurement and reference and keeps
                // its own previous-measurement, error, integral and u_km1/ud_km1 states per axis.
                controlSignalForward = ff * forwardAccelerationReference + ffd * forwardVelocityReference + PID(currentPosition[0, 0], referencePosition[0, 0], ref previousForwardMeasurement, ref previousErrorForward, ref previousIErrorForward, ref u_km1_forward, ref ud_km1_forward, Kp_forward, Ki_forward / 0.025, Kd_forward, double.PositiveInfinity, double.NegativeInfinity, 0.05, 0.025);
                spesificForce_forward = Utility.Clamp(controlSignalForward, minForce_forward, maxForce_forward);
                previousIErrorForward += Ki_forward * K_aw_outer * (controlSignalForward - spesificForce_forward);

                controlSignalStarboard = ff * starboardAccelerationReference + ffd * starboardVelocityReference + PID(currentPosition[1, 0], referencePosition[1, 0], ref previousStarboardMeasurement, ref previousErrorStarboard, ref previousIErrorStarboard, ref u_km1_starboard, ref ud_km1_starboard, Kp_starboard, Ki_starboard / 0.025, Kd_starboard, double.PositiveInfinity, double.NegativeInfinity, 0.05, 0.025);
                spesificForce_starboard = Utility.Clamp(controlSignalStarboard, minForce_starboard, maxForce_starboard);
                previousIErrorStarboard += Ki_starboard * K_aw_outer * (controlSignalStarboard - spesificForce_starboard);

                #endregion
            }
            
            

            #region Logging

            EMatrix logArray = new EMatrix(3, 1) { { spesificForce_forward }, { spesificForce_starboard }, { 0 } };
            #endregion


            #region NewFeedbackController


            // Entries 0 to 2 are left zero; the clamped forward and starboard forces go into
            // entries 3 and 4, and entry 5 is zero.
            EMatrix combinedControlForces = new EMatrix(6, 1) { { 0 }, { 0 }, { 0 }, { logArray[0, 0] }, { logArray[1, 0] }, { logArray[2, 0] } };

            CompensateForPitchAndRoll(ref combinedControlForces);

            Wrench outputForces = new Wrench(combinedControlForces);

            return outputForces;
            #endregion
        }


        /// <summary>
        /// When a new end point is pending, builds a linear trajectory from the current position to
        /// it at averageVelocity with step 0.025, then controls exactly as in external mode.
        /// </summary>
        private Wrench internalTrajectoryControl(IDepthSource depthSource)
        {
            if (newReference)
            {

                EMatrix currentPosition = new EMatrix(3, 1) { { status.LocalDeadReckoningForePosition }, { status.LocalDeadReckoningStarboardPosition }, { depthSource.Depth } };
                EMatrix endPoint = new EMatrix(3, 1) { { endPointForward }, { endPointStarboard }, { 0 } };

                trajectoryHandler.PopulateTrajectory(LinearTrajectoryGenerator.GenerateLinearTrajectory(currentPosition, endPoint, averageVelocity, 0.025));

                newReference = false;
            }
            return externalTrajectoryControl(depthSource);
        }


        /// <summary>
        /// Tests whether the horizontal distance to the target (the reference in external mode,
        /// otherwise the end point) is strictly below the radius. Example: dx 0.3 and dy 0.4 give
        /// 0.5, so radius 0.5 returns false and 0.6 returns true.
        /// </summary>
        private bool Reached(double tolleranceRadius)
        {
            IDepthSource depthSource = HeaveHandler.GetHeaveSource();
            EMatrix currentPosition = new EMatrix(3, 1) { { status.LocalDeadReckoningForePosition }, { status.LocalDeadReckoningStarboardPosition }, { depthSource.Depth } };
            EMatrix endPoint;

            if (externalTrajectory)
            {
                endPoint = new EMatrix(3, 1) { { referenceForward }, { referenceStarboard }, { 0 } };
            }
            else
            {
                endPoint = new EMatrix(3, 1) { { endPointForward }, { endPointStarboard }, { 0 } };
            }

            var dx = Math.Abs(endPoint[0, 0] - currentPosition[0, 0]);
            var dy = Math.Abs(endPoint[1, 0] - currentPosition[1, 0]);

            if (Math.Sqrt(dx * dx + dy * dy) < tolleranceRadius)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Any NaN dead-reckoning coordinate, a disarmed state or a pause clears the PID states and
        /// yields ZeroWrench, so the integrators do not carry over into resumed control.
        /// </summary>
        public override Wrench Control()
        {
            if (double.IsNaN(status.LocalDeadReckoningForePosition) ||
                double.IsNaN(status.LocalDeadReckoningStarboardPosition) ||
                !softwareArmed ||
                pauseControl)
            {
                ResetControllerVariables();
                return ZeroWrench;
            }
            IDepthSource depthSource;
            depthSource = HeaveHandler.GetHeaveSource();
            if (externalTrajectory)
            {
                return externalTrajectoryControl(depthSource);
            }
            return internalTrajectoryControl(depthSource);
        }

        /// <summary>
        /// Dispatches on the runtime type of the update. Numeric elements are unboxed with
        /// (double), so they must be boxed doubles; a boxed int throws InvalidCastException.
        /// </summary>
        public override object Update(object update)
        {
            


            // A bare bool switches between external and internal mode without touching references
            // or arming.
            if (update is bool)
            {
                bool b = (bool)update;
                externalTrajectory = b;

                return null;
            }
            if (update is object[])
            {
                object[] o = (object[])update;
                // A char command with 'T' replaces all gains from o[1] to o[8], forward then
                // starboard; any other char is ignored. Reset later restores the parameter-set
                // values.
                if (o[0] is char)
                {
                    char c = (char)o[0];
                    if(c == 'T')
                    { 
                        // Use tuning
                        Kp_forward = (double)o[1];
                        Ki_forward = (double)o[2];
                        Kd_forward = (double)o[3];
                        maxForce_forward = (double)o[4];
                        minForce_forward = -maxForce_forward;

                        Kp_starboard = (double)o[5];
                        Ki_starboard = (double)o[6];
                        Kd_starboard = (double)o[7];
                        maxForce_starboard = (double)o[8];
                        minForce_starboard = -maxForce_starboard;
                    }
                    return null;
                }
                // Strings "reached" and "externaltrajectory" return early; the other named
                // commands fall through to the final return null.
                var s = o[0] as String;
                if (s != null)
                {
                    if (s == "reached")
                    {
                        double tol = (double)o[1];
                        return Reached(tol);
                    }
                    if (s == "externaltrajectory")
                    {
                        externalTrajectory = (bool)o[1];
                        return null;
                    }
					
					// Pausing or unpausing also clears the PID states.
					if (s == "pausecontrol")
                    {
                        pauseControl = (bool)o[1];
                        ResetControllerVariables();
                    }
                    else if(s == "blockforward")
                    {
                        blockForward = (bool)o[1];
                    }
                    else if (s == "t200tuning")
                    {
                        // Switches the parameter set and reloads gains from it, discarding any 'T'
                        // tuning.
                        bool useT200tuning = (bool)o[1];
                        if (useT200tuning)
                        {
                            parameters = new Displace200Parameters<DisplaceParameter>();
                        }
                        else
                        {
                            parameters = new DisplaceParameters<DisplaceParameter>();
                        }
                        InitializeControlParameters();

                    }
                    else
                    {

                        // Any other string is a reference command: o[1] and o[2] are positions.
                        // "relativereference" makes them offsets from the current position.
                        newReference = false;

                        // A NaN position drops the command before anything changes, including
                        // arming.
                        if (double.IsNaN((double)o[1]) || double.IsNaN((double)o[2]))
                        {
                            return null;
                        }

                        if (externalTrajectory)
                        {
                            if (referenceForward != (double)o[1]) { referenceForward = (double)o[1]; newReference = true; }
                            if (referenceStarboard != (double)o[2]) { referenceStarboard = (double)o[2]; newReference = true; }
                            if (s == "relativereference")
                            {
                                referenceForward += status.LocalDeadReckoningForePosition;
                                referenceStarboard += status.LocalDeadReckoningStarboardPosition;
                            }

                            // Only a five-element command carries velocity references in o[3] and
                            // o[4].
                            if (o.Length != 4)
                            {
                                if (o.Length == 5)
                                {
                                    forwardVelocityReference = (double)o[3];
                                    starboardVelocityReference = (double)o[4];
                                }
                            }
                        }
                        else
                        {
                            if (endPointForward != (double)o[1]) { endPointForward = (double)o[1]; newReference = true; }
                            if (endPointStarboard != (double)o[2]) { endPointStarboard = (double)o[2]; newReference = true; }
                            if (s == "relativereference")
                            {
                                endPointForward += status.LocalDeadReckoningForePosition;
                                endPointStarboard += status.LocalDeadReckoningStarboardPosition;
                            }
                            // Internal mode requires o[3] as average speed. Example: 2.0 becomes
                            // 1.0 and 0.01 becomes 0.05.
                            if (averageVelocity != (double)o[3]) { averageVelocity = (double)o[3]; averageVelocity = Utility.Clamp(averageVelocity, 0.05, 1.0); newReference = true; }
                            // Clears PID states, softwareArmed and both acceleration flags, so
                            // o[4] and o[5] must be applied after it and arming must follow.
                            ResetLocalVariables();

                            // o[4] is read only when there are exactly five elements, and o[5]
                            // only when there are exactly six.
                            if (o.Length == 5)
                            {
                                if (controlledAcceleration != (bool)o[4])
                                {
                                    controlledAcceleration = (bool)o[4];
                                    newReference = true;
                                }
                            }
                            if (o.Length == 6)
                            {
                                if (controlledDeceleration != (bool)o[5])
                                {
                                    controlledDeceleration = (bool)o[5];
                                    newReference = true;
                                }
                            }
                        }

                        // Arming and unpausing come last, after any ResetLocalVariables call has
                        // cleared softwareArmed.
                        softwareArmed = true;
						pauseControl = false;
                    }
                }
            }
            else if (update is double[])
            {
                // A double[] carries forward, starboard and average speed; reference[2] is read in
                // both modes.
                double[] reference = (double[])update;
                newReference = false;

                if (double.IsNaN(reference[0]) || double.IsNaN(reference[1]))
                {
                    return null;
                }

                if (externalTrajectory)
                {
                    if (referenceForward != reference[0]) { referenceForward = reference[0]; newReference = true; }
                    if (referenceStarboard != reference[1]) { referenceStarboard = reference[1]; newReference = true; }
                }
                else
                {
                    if (endPointForward != reference[0]) { endPointForward = reference[0]; newReference = true; }
                    if (endPointStarboard != reference[1]) { endPointStarboard = reference[1]; newReference = true; }
                }

                if (averageVelocity != reference[2]) { averageVelocity = reference[2]; averageVelocity = Utility.Clamp(averageVelocity, 0.05, 1.0); newReference = true; }
                ResetLocalVariables();

                // Forces trajectory regeneration on every accepted double[] update, even if
                // nothing changed.
                newReference = true;

                softwareArmed = true;
                pauseControl = false;

            }


            return null;
        }


        /// <summary>
        /// Zeros the per-axis error, integral and u_km1/ud_km1 states of both PID forms.
        /// </summary>
        private void ResetControllerVariables()
        {
            previousErrorForward = 0;
            previousIErrorForward = 0;
            u_km1_forward = 0;
            ud_km1_forward = 0;

            previousErrorStarboard = 0;
            previousIErrorStarboard = 0;
            u_km1_starboard = 0;
            ud_km1_starboard = 0;
        }

        /// <summary>
        /// Seeds the previous measurements with the current position, clears the PID states and the
        /// lag hold, and disarms the controller.
        /// </summary>
        private void ResetLocalVariables()
        {
            previousForwardMeasurement = status.LocalDeadReckoningForePosition;
            previousStarboardMeasurement = status.LocalDeadReckoningStarboardPosition;

            ResetControllerVariables();
           

            doNotAdvance = false;
            softwareArmed = false;
            controlledAcceleration = false;
            controlledDeceleration = false;
        }

        /// <summary>
        /// Same loading as InitializeControlParameters; it restores gains from the current
        /// parameter set after 'T' overrides.
        /// </summary>
        private void ResetTuningParameters()
        {
            Kp_forward = parameters.GetParameter(DisplaceParameter.PropN);
            Ki_forward = parameters.GetParameter(DisplaceParameter.InteN);
            Kd_forward = parameters.GetParameter(DisplaceParameter.DeriN);
            maxForce_forward = parameters.GetParameter(DisplaceParameter.FMaxN);
            minForce_forward = -maxForce_forward;

            Kp_starboard = parameters.GetParameter(DisplaceParameter.PropE);
            Ki_starboard = parameters.GetParameter(DisplaceParameter.InteE);
            Kd_starboard = parameters.GetParameter(DisplaceParameter.DeriE);
            maxForce_starboard = parameters.GetParameter(DisplaceParameter.FMaxE);
            minForce_starboard = -maxForce_starboard;
        }



        /// <summary>
        /// Leaves the controller disarmed with default gains from the current parameter set.
        /// </summary>
        public override void Reset()
        {
            ResetLocalVariables();

            ResetTuningParameters();
        }

        /// <summary>
        /// Flags body-displacement mode before the base activation runs.
        /// </summary>
        public override bool Activate()
        {
            controlState.ModeState.BodyDisplaceControlOn = true;
            return base.Activate();
        }

        /// <summary>
        /// Releases the surge and sway claims and the mode flag that the constructor and Activate
        /// set, then resets, which disarms the controller.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();
            controlState.MotorState.SurgeControlled = false;
            controlState.MotorState.SwayControlled = false;
            controlState.ModeState.BodyDisplaceControlOn = false;
            Reset();
        }
    }

}
