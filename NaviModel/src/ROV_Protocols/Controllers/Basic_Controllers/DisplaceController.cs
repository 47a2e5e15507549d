/*
 * Computes a horizontal northing/easting force command that steers the vehicle toward a target
 * position, returned as a Wrench in the body frame. Update receives commands and either sets a
 * reference point directly (external trajectory mode) or stores an end point and speeds; in the
 * second case the next Control call builds a trapezoidal trajectory from them (internal mode).
 * Each Control call takes the current reference from GetReferencePosition and runs one PID per
 * axis with clamping and an integral back-calculation. It then rotates the result by the inverse
 * roll, pitch and heading rotations. The controller stays disarmed and returns a zero wrench until
 * a target update arms it, and pausing or losing position clears the PID memory.
 */
using System;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;

using NaviModel.ROV_Protocols.Controllers.Controller_Parameters;
using NaviModel.ROV_Protocols.Controllers.Trajectory_Handling;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;

using NaviModel.ROV_Protocols.Controllers.Interfaces;

namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
    /// <summary>
    /// Position-holding and point-to-point controller for the surge and sway axes. It is armed only
    /// by the target branches of Update.
    /// </summary>
    class DisplaceController : BaseBasicController
    {
        #region Class Internal Variables
        /// <summary>
        /// Holds the generated trajectory in internal mode, which GetReferencePosition steps
        /// through one point per control tick.
        /// </summary>
        private TrajectoryHandler trajectoryHandler;

        /// <summary>
        /// Keys for the gain table: proportional, integral and derivative gains plus a force limit
        /// for each of the northing and easting axes.
        /// </summary>
        private enum DisplaceParameter { PropN, InteN, DeriN, FMaxN, PropE, InteE, DeriE, FMaxE };
        /// <summary>
        /// Default gain set. The "t200tuning" update can replace it with the alternative set, after
        /// which the gains are reloaded.
        /// </summary>
        private ControllerParameters<DisplaceParameter> parameters = new DisplaceParameters<DisplaceParameter>();
        /// <summary>
        /// Back-calculation gain for the integral after clamping. Nothing in this class assigns it,
        /// so it keeps its default value.
        /// </summary>
        private double K_aw_outer;

        private double Kp_northing, Ki_northing, Kd_northing, maxForce_northing, minForce_northing;
        private double Kp_easting, Ki_easting, Kd_easting, maxForce_easting, minForce_easting;

        /// <summary>
        /// PID memory per axis, cleared by ResetControllerVariables whenever control is paused,
        /// disarmed or lost.
        /// </summary>
        private double previousErrorNorthing, previousIErrorNorthing, 
                        u_km1_northing, ud_km1_northing;
        private double previousErrorEasting, previousIErrorEasting, 
                        u_km1_easting, ud_km1_easting;

        private double referenceNorthing;
        /// <summary>
        /// Last position sample for the position-driven derivative branch. ResetLocalVariables
        /// seeds it with the current position so the first derivative does not see a jump from
        /// zero.
        /// </summary>
        private double previousNorthingMeasurement;

        private double referenceEasting;
        private double previousEastingMeasurement;

        /// <summary>
        /// Reference velocities, used as the setpoint for the velocity-feedback derivative term and
        /// by the feed-forward terms.
        /// </summary>
        private double northingVelocityReference;
        private double eastingVelocityReference;

        private double northingAccelerationReference;
        private double eastingAccelerationReference;

        private bool pauseControl;
        private bool externalTrajectory;
        private bool controlledAcceleration;
        private bool controlledDeceleration;

        /// <summary>
        /// Largest planar distance, in position units, that the reference may run ahead of the
        /// vehicle before trajectory advancement is held.
        /// </summary>
        private const double LaggingDistance = 0.625;

        private double endPointNorthing;
        private double endPointEasting;
        private double averageVelocity;
        private double finalVelocity;
        /// <summary>
        /// Set when the target changes, so the next internal-mode Control call regenerates the
        /// trajectory exactly once.
        /// </summary>
        private bool newReference;
        /// <summary>
        /// True while the reference is more than LaggingDistance ahead, freezing the trajectory
        /// until the vehicle catches up.
        /// </summary>
        private bool doNotAdvance;
        /// <summary>
        /// Control output is zero while this is false. Only the target branches of Update set it,
        /// and ResetLocalVariables clears it.
        /// </summary>
        private bool softwareArmed;
        #endregion Class Internal Variables

        #region Class Properties
        public override BasicControllerType ControllerType
        {
            get { return BasicControllerType.Displace; }
        }
        #endregion Class Properties

        #region Class Constructors
        public DisplaceController(ROVStatus status, ROVControlState controlState) : base(status, controlState)
        {
            // Claims surge and sway for this controller. OnRemoved releases them.
            this.controlState.MotorState.SurgeControlled = true;
            this.controlState.MotorState.SwayControlled = true;

            trajectoryHandler = new TrajectoryHandler();

            InitializeControlParameters();
            // Leaves the controller disarmed until the first target update arrives.
            ResetLocalVariables();
        }
        #endregion Class Constructors

        #region Class Methods
        /// <summary>
        /// Copies the gains and force limits from the current parameter set. Each lower limit
        /// mirrors the upper one, so a limit of 40 gives a range of -40 to 40.
        /// </summary>
        private bool InitializeControlParameters()
        {
            Kp_northing = parameters.GetParameter(DisplaceParameter.PropN);
            Ki_northing = parameters.GetParameter(DisplaceParameter.InteN);
            Kd_northing = parameters.GetParameter(DisplaceParameter.DeriN);
            maxForce_northing = parameters.GetParameter(DisplaceParameter.FMaxN);
            minForce_northing = -maxForce_northing;

            Kp_easting = parameters.GetParameter(DisplaceParameter.PropE);
            Ki_easting = parameters.GetParameter(DisplaceParameter.InteE);
            Kd_easting = parameters.GetParameter(DisplaceParameter.DeriE);
            maxForce_easting = parameters.GetParameter(DisplaceParameter.FMaxE);
            minForce_easting = -maxForce_easting;

            return true;
        }

        // Get reference and check that we are not lagging to far behind
        private EMatrix GetReferencePosition(EMatrix currentPosition)
        {
            double xDiff, yDiff;
            // In external mode, or while lagging, the stored reference is reused unchanged instead
            // of stepping the trajectory.
            if (!externalTrajectory && !doNotAdvance)
            {
                try
                {
                    // Any exception from Advance or from the cast is swallowed by the empty catch
                    // below, so the previous reference, velocity and acceleration values stay in
                    // force.
                    var point = (TrajectoryPoint3D) trajectoryHandler.Advance();
                    referenceNorthing = point.Position[0,0];
                    referenceEasting = point.Position[1,0];
                    northingVelocityReference = point.Velocity[0,0];
                    eastingVelocityReference = point.Velocity[1, 0];
                    northingAccelerationReference = point.Acceleration[0, 0];
                    eastingAccelerationReference = point.Acceleration[1, 0];
                }
                catch { }
            }

            // Only the first two rows are compared with the vehicle position, so the third row is
            // fixed at zero.
            EMatrix pos = new EMatrix(3, 1) { referenceNorthing, referenceEasting, 0 };

            xDiff = Math.Abs(pos[0, 0] - currentPosition[0, 0]);
            yDiff = Math.Abs(pos[1, 0] - currentPosition[1, 0]);

            // Lag check. With the reference 0.5 ahead in northing and 0.4 in easting, the distance
            // is sqrt(0.25 + 0.16) ≈ 0.640 > 0.625. The next call therefore does not advance,
            // while the current reference is still returned.
            if (Math.Sqrt(xDiff * xDiff + yDiff * yDiff) > LaggingDistance)
            {
                doNotAdvance = true;
                return pos;
            }

            doNotAdvance = false;

            return pos;
        }

        /// <summary>
        /// Shared control law for both modes: it reads the reference, computes a clamped force per
        /// axis in the north/east frame and rotates that force into the body frame.
        /// </summary>
        private Wrench externalTrajectoryControl(IPositionSource positionSource)
        {
            var attitude = AttitudeHandler.GetAttitudeSource();
            // Without motion and heading data the body-frame rotation cannot be formed, so an
            // empty wrench is returned.
            if (!AttitudeHandler.MotionAvailable || !AttitudeHandler.HeadingAvailable)
                return new Wrench();
            var heave = HeaveHandler.GetHeaveSource();
            EMatrix pos = new EMatrix(3, 1) { positionSource.Northing, positionSource.Easting, heave.Depth };
            EMatrix reference = GetReferencePosition(pos);

            double xDiff = Math.Abs(reference[0, 0] - pos[0, 0]);
            double yDiff = Math.Abs(reference[1, 0] - pos[1, 0]);
            double norm = Math.Sqrt(xDiff * xDiff + yDiff * yDiff);


            // Feed-forward weights on reference acceleration and velocity. At zero, as here, the
            // feed-forward terms add nothing to the command.
            double ff_gain = 0;
            double pp_gain = 0;

            // Position errors are taken as reference minus measurement.
            double northing_error = reference[0, 0] - pos[0, 0];
            double easting_error = reference[1, 0] - pos[1, 0];

            double t_northing = 0;
            double t_easting = 0;

            if (PositionHandler.PositionAvailable)
            { // Controller with velocity feedback
                EMatrix v_ned = new EMatrix(3, 1) { this.status.velNorthing, this.status.velEasting, this.status.velDown };

                // Velocity error is measured minus reference, the opposite sign to the position
                // error, and acts as the derivative input of this PID.
                double northing_velocity_error = v_ned[0, 0] - northingVelocityReference;

                double northing_uR_tl = ff_gain * northingAccelerationReference + pp_gain * northingVelocityReference;
                // The integral gain is divided by 0.025, the same value passed as the last
                // argument to the trajectory generator and the other PID overload. Infinite bounds
                // leave output limiting to the Clamp that follows.
                double u_northing = northing_uR_tl + PID(northing_error, northing_velocity_error,
                        ref previousIErrorNorthing, Kp_northing,
                        Ki_northing / 0.025, Kd_northing,
                        Double.PositiveInfinity, Double.NegativeInfinity);
                t_northing = Utility.Clamp(u_northing, minForce_northing, maxForce_northing);

                // Back-calculation step: the part of the command removed by the clamp, scaled by
                // the integral gain and K_aw_outer, is fed into the stored integral.
                previousIErrorNorthing = previousIErrorNorthing + Ki_northing * K_aw_outer
                                            * (u_northing - t_northing);

                double easting_velocity_error = v_ned[1, 0] - eastingVelocityReference;

                double easting_uR_tl = ff_gain * eastingAccelerationReference + pp_gain * eastingVelocityReference;
                double u_easting = easting_uR_tl + PID(easting_error, easting_velocity_error,
                        ref previousIErrorEasting, Kp_easting, Ki_easting / 0.025, Kd_easting,
                       Double.PositiveInfinity, Double.NegativeInfinity);

                t_easting = Utility.Clamp(u_easting, minForce_easting, maxForce_easting);

                previousIErrorEasting = previousIErrorEasting + Ki_easting * K_aw_outer * (u_easting - t_easting);

            }
            else
            { // Controller with position driven derivative.
                // Fallback when position is reported unavailable. This PID overload forms its
                // derivative from successive position samples, using the stored previous
                // measurement, error and output terms.
                double northing_tl = ff_gain * northingAccelerationReference + pp_gain * northingVelocityReference;

                double u_northing = northing_tl + PID(pos[0, 0], reference[0, 0], ref previousNorthingMeasurement,
                        ref previousErrorNorthing, ref previousIErrorNorthing, ref u_km1_northing, ref ud_km1_northing,
                        Kp_northing, Ki_northing / 0.025, Kd_northing, Double.PositiveInfinity, Double.NegativeInfinity,
                        0.05, 0.025);

                t_northing = Utility.Clamp(u_northing, minForce_northing, maxForce_northing);
                previousIErrorNorthing = previousIErrorNorthing + Ki_northing * K_aw_outer
                                            * (u_northing - t_northing);

                double easting_tl = ff_gain * eastingAccelerationReference + pp_gain * eastingVelocityReference;

                double u_easting = easting_tl + PID(pos[1, 0], reference[1, 0], ref previousEastingMeasurement,
                       ref previousErrorEasting, ref previousIErrorEasting, ref u_km1_easting, ref ud_km1_easting,
                       Kp_easting, Ki_easting / 0.025, Kd_easting, Double.PositiveInfinity, Double.NegativeInfinity,
                       0.05, 0.025);
                t_easting = Utility.Clamp(u_easting, minForce_easting, maxForce_easting);
                previousIErrorEasting = previousIErrorEasting + Ki_easting * K_aw_outer * (u_easting - t_easting);
            }

            // The third row is zero, so no vertical force is requested.
            EMatrix u_n = new EMatrix(3, 1) { t_northing, t_easting, 0 };
            EMatrix u_b = new EMatrix(3, 1) { 0, 0, 0 };
            // Applying the inverse roll, pitch and heading rotations in this order equals the
            // inverse of heading·pitch·roll, which maps the north/east force into the body frame.
            // Angles are converted from degrees first.
            u_b = (Utility.R_x(Utility.Convert.DegToRad(attitude.Roll)).i()
                * Utility.R_y(Utility.Convert.DegToRad(attitude.Pitch)).i()
                * Utility.R_z(Utility.Convert.DegToRad(attitude.Heading)).i()) * u_n;
            // The body-frame force goes in the last three of the six slots, and the first three
            // stay zero.
            return new Wrench(new EMatrix(6, 1) { 0, 0, 0, u_b[0, 0], u_b[1, 0], u_b[2, 0] });
        }

        /// <summary>
        /// Internal mode: regenerates the trajectory when a new target has arrived, then uses the
        /// shared control law, which advances the trajectory each tick.
        /// </summary>
        private Wrench internalTrajectoryControl(IPositionSource positionSource)
        {
            if (newReference)
            {
                EMatrix startPoint = positionSource.AsMatrix;
                EMatrix endPoint = new EMatrix(3, 1) { endPointNorthing, endPointEasting, 0 };
                EMatrix velocity = new EMatrix(3, 1) { status.XVelocity, status.YVelocity, 0 };

                // The trajectory starts at the current position and current planar speed. The
                // fifth argument is a fifth of the average speed, for example 0.1 when the average
                // speed is 0.5.
                trajectoryHandler.PopulateTrajectory(TrapezoidalTrajectoryGenerator.GenerateTrapezoidalTrajectory(
                        startPoint, endPoint, velocity.l2norm(), averageVelocity, finalVelocity, averageVelocity * 0.2, 0.025));
                newReference = false;
            }
            return externalTrajectoryControl(positionSource);
        }

        /// <summary>
        /// Reports whether the vehicle lies strictly inside the given radius of the target: the
        /// current reference point in external mode, the end point in internal mode. With a
        /// tolerance of 0.1 and an offset of (0.06, 0.08) the distance is exactly 0.1, so the
        /// result is false.
        /// </summary>
        private bool Reached(double tolleranceRadius)
        {
            IPositionSource _position = PositionHandler.GetPositionSource();
            IDepthSource _depth = HeaveHandler.GetHeaveSource();
            EMatrix pos = new EMatrix(3, 1) { _position.Northing, _position.Easting, _depth.Depth };

            EMatrix reference;
            if (externalTrajectory)
            {
                reference = new EMatrix(3, 1) { referenceNorthing, referenceEasting, 0 };
            }
            else
            {
                reference = new EMatrix(3, 1) { endPointNorthing, endPointEasting, 0 };
            }

            double xDiff = Math.Abs(reference[0, 0] - pos[0, 0]);
            double yDiff = Math.Abs(reference[1, 0] - pos[1, 0]);

            if (Math.Sqrt(xDiff * xDiff + yDiff * yDiff) < tolleranceRadius)
                return true;

            return false;
        }
        #endregion Class Methods

        #region Base Controller Methods
        public override Wrench Control()
        {
            // Any of these conditions clears the PID memory, so integral buildup does not carry
            // over when control resumes.
            if (!PositionHandler.PositionAvailable || !softwareArmed || pauseControl)
            {
                ResetControllerVariables();
                return ZeroWrench;
            }


            var _position = PositionHandler.GetPositionSource();

            if (!PositionHandler.PositionAvailable)
                return new Wrench();

            // External mode uses the reference set by Update as it stands, and internal mode
            // follows the generated trajectory.
            if (externalTrajectory)
                return externalTrajectoryControl(_position);

            return internalTrajectoryControl(_position);
        }

        /// <summary>
        /// Message entry point, dispatching on the runtime type of the argument. A bool sets
        /// external mode. An object[] carries tuning, a query or a target. A double[] of at least
        /// three values sets a target. Most branches return null.
        /// </summary>
        public override object Update(object update)
        {
            if (update is bool)
            {
                bool test = (bool)update;
                externalTrajectory = test;
                return null;
            }

            if (update is object[])
            {
                object[] data = (object[])update;
                // A leading char marks a tuning message, and only 'T' is acted on. It needs nine
                // elements in the order: northing Kp, Ki, Kd, force limit, then the easting
                // counterparts.
                if (data[0] is char)
                {
                    if ((char)data[0] == 'T')
                    { // Update parameters
                        Kp_northing = (double)data[1];
                        Ki_northing = (double)data[2];
                        Kd_northing = (double)data[3];
                        maxForce_northing = (double)data[4];
                        minForce_northing = -maxForce_northing;

                        Kp_easting = (double)data[5];
                        Ki_easting = (double)data[6];
                        Kd_easting = (double)data[7];
                        maxForce_easting = (double)data[8];
                        minForce_easting = -maxForce_easting;
                    }

                    return null;
                }

                // A first element that is not a string gives null and breaks out, so the message
                // is ignored.
                switch (data[0] as string)
                {
                    case null:
                        break;
                    // Query message whose second element is the tolerance radius; it returns a
                    // bool.
                    case "reached":
                        double tol = (double)data[1];
                        return Reached(tol);
                    case "trajectoryemptied":
                        return trajectoryHandler.TrajectoryEmpty;
                    case "externaltrajectory":
                        externalTrajectory = (bool)data[1];
                        return null;
                    case "pausecontrol":
                        pauseControl = (bool)data[1];
                        // Pausing and unpausing both clear the PID memory. Control returns zero
                        // while paused.
                        ResetControllerVariables();
                        break;
                    // Switches between the two gain tables and reloads the gains from the chosen
                    // one, discarding gains set by a 'T' message.
                    case "t200tuning":
                        if ((bool)data[1])
                            parameters = new Controller_Parameters.T200_parameters.Displace200Parameters<DisplaceParameter>();
                        else
                            parameters = new DisplaceParameters<DisplaceParameter>();

                        InitializeControlParameters();
                        break;
                    // Sets the reference position and velocity directly without arming or clearing
                    // the PID memory.
                    case "newpoint":
                        referenceNorthing = (double) data[1];
                        referenceEasting = (double) data[2];
                        northingVelocityReference = (double) data[3];
                        eastingVelocityReference = (double) data[4];
                        break;
                    // Any other string is a target command. It needs doubles at indices 1 and 2,
                    // and a NaN in either leaves every stored value untouched.
                    default:
                        newReference = false;

                        if (double.IsNaN((double)data[1]) || double.IsNaN((double)data[2]))
                            return null;

                        if (externalTrajectory)
                        {
                            if (referenceNorthing != (double)data[1])
                            {
                                referenceNorthing = (double)data[1];
                                newReference = true;
                            }
                            if (referenceEasting != (double)data[2])
                            {
                                referenceEasting = (double)data[2];
                                newReference = true;
                            }

                            // For "relativereference" the given values are offsets, added to the
                            // current position after being stored.
                            if (data[0] as string == "relativereference")
                            { // Add relative
                                IPositionSource _pos = PositionHandler.GetPositionSource();
                                referenceNorthing = referenceNorthing + _pos.Northing;
                                referenceEasting = referenceEasting + _pos.Easting;
                            }

                            // Reference velocities are taken only when exactly five elements are
                            // present.
                            if (data.Length != 4)
                            {
                                if (data.Length == 5)
                                { // Ref velocities included
                                    northingVelocityReference = (double)data[3];
                                    eastingVelocityReference = (double)data[4];
                                }
                            }

                        }
                        else
                        {
                            if (endPointNorthing != (double)data[1])
                            {
                                endPointNorthing = (double)data[1];
                                newReference = true;
                            }
                            if (endPointEasting != (double)data[2])
                            {
                                endPointEasting = (double)data[2];
                                newReference = true;
                            }

                            if (data[0] as string == "relativereference")
                            { // Add relative
                                IPositionSource _pos = PositionHandler.GetPositionSource();
                                endPointNorthing = endPointNorthing + _pos.Northing;
                                endPointEasting = endPointEasting + _pos.Easting;
                            }

                            // Index 3 is the average speed, clamped to 0.05–1, so a request of 2.0
                            // becomes 1.
                            if (averageVelocity != (double)data[3])
                            {
                                averageVelocity = (double)data[3];
                                averageVelocity = Utility.Clamp(averageVelocity, 0.05, 1);
                                newReference = true;
                            }

                            // This reset disarms the controller and clears the acceleration flags,
                            // so it must run before the flags are stored and the controller is
                            // re-armed below.
                            ResetLocalVariables();

                            // Controlled acceleration is read only at length 5 and controlled
                            // deceleration only at length 6, so a six-element message leaves
                            // acceleration at its reset value of false.
                            if (data.Length == 5)
                                if (controlledAcceleration != (bool)data[4])
                                {
                                    controlledAcceleration = (bool)data[4];
                                    newReference = true;
                                }

                            if (data.Length == 6)
                                if (controlledDeceleration != (bool)data[5])
                                {
                                    controlledDeceleration = (bool)data[5];
                                    newReference = true;
                                }
                        }

                        // A valid target arms the controller and lifts any pause.
                        softwareArmed = true;
                        pauseControl = false;
                        break;
                }
            }

            // Array form: northing, easting, average speed and an optional final speed. Index 2 is
            // read unconditionally, so at least three values are required.
            if (update is double[])
            {
                double[] data = (double[])update;
                newReference = false;

                if (double.IsNaN(data[0]) || double.IsNaN(data[1]))
                    return null;

                if (externalTrajectory)
                {
                    if (referenceNorthing != data[0])
                    {
                        referenceNorthing = data[0];
                        newReference = true;
                    }
                    if (referenceEasting != data[1])
                    {
                        referenceEasting = data[1];
                        newReference = true;
                    }
                }
                else
                {
                    if (endPointNorthing != data[0])
                    {
                        endPointNorthing = data[0];
                        newReference = true;
                    }
                    if (endPointEasting != data[1])
                    {
                        endPointEasting = data[1];
                        newReference = true;
                    }
                }
                if (averageVelocity != data[2])
                {
                    averageVelocity = data[2];
                    averageVelocity = Utility.Clamp(averageVelocity, 0.05, 1);
                    newReference = true;
                }
                // This reset sets finalVelocity back to 0, so it runs before a given final speed is
                // stored.
                ResetLocalVariables();
                if (data.Length > 3)
                    if (finalVelocity != data[3])
                    {
                        finalVelocity = data[3];
                        // Final speed is limited to 0–1.
                        finalVelocity = Utility.Clamp(finalVelocity, 0, 1);
                        newReference = true;
                    }

                // Forces regeneration even when nothing changed, so every array update restarts
                // the internal trajectory from the current position.
                newReference = true;
                softwareArmed = true;
                pauseControl = false;
            }
            return null;
        }

        /// <summary>
        /// Clears the per-axis PID memory, including the integral, but leaves the gains alone.
        /// </summary>
        private void ResetControllerVariables()
        {
            previousErrorNorthing = 0;
            previousIErrorNorthing = 0;
            u_km1_northing = 0;
            ud_km1_northing = 0;

            previousErrorEasting = 0;
            previousIErrorEasting = 0;
            u_km1_easting = 0;
            ud_km1_easting = 0;
        }

        /// <summary>
        /// Returns the controller to a disarmed state ready for a new target. The
        /// previous-measurement fields are updated only when position data is available.
        /// </summary>
        private void ResetLocalVariables()
        {
            if (PositionHandler.PositionAvailable)
            {
                IPositionSource _pos = PositionHandler.GetPositionSource();
                previousNorthingMeasurement = _pos.Northing;
                previousEastingMeasurement = _pos.Easting;
            }
            finalVelocity = 0;
            ResetControllerVariables();
            doNotAdvance = false;
            softwareArmed = false;
            controlledAcceleration = false;
            controlledDeceleration = false;
        }

        /// <summary>
        /// Repeats the gain loading from the current parameter set, overwriting gains set by a 'T'
        /// message.
        /// </summary>
        private void ResetTuningParameters()
        {
            Kp_northing = parameters.GetParameter(DisplaceParameter.PropN);
            Ki_northing = parameters.GetParameter(DisplaceParameter.InteN);
            Kd_northing = parameters.GetParameter(DisplaceParameter.DeriN);
            maxForce_northing = parameters.GetParameter(DisplaceParameter.FMaxN);
            minForce_northing = -maxForce_northing;

            Kp_easting = parameters.GetParameter(DisplaceParameter.PropE);
            Ki_easting = parameters.GetParameter(DisplaceParameter.InteE);
            Kd_easting = parameters.GetParameter(DisplaceParameter.DeriE);
            maxForce_easting = parameters.GetParameter(DisplaceParameter.FMaxE);
            minForce_easting = -maxForce_easting;
        }

        /// <summary>
        /// Full reset: disarms, clears PID memory and restores the table gains.
        /// </summary>
        public override void Reset()
        {
            ResetLocalVariables();
            ResetTuningParameters();
        }

        /// <summary>
        /// Flags displace mode as on before the base activation runs.
        /// </summary>
        public override bool Activate()
        {
            this.controlState.ModeState.DisplaceControlOn = true;
            return base.Activate();
        }

        /// <summary>
        /// Undoes the constructor's claim on surge and sway, clears the mode flag and resets, so a
        /// later reuse starts disarmed with table gains.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();
            this.controlState.MotorState.SurgeControlled = false;
            this.controlState.MotorState.SwayControlled = false;
            this.controlState.ModeState.DisplaceControlOn = false;
            Reset();
        }
        #endregion Base Controller Methods
    }
}
