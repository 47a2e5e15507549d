using System;
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    /// <summary>
    /// Rigid-body ROV in water (Fossen's model, body frame): M dnu/dt = tau - D(nu) nu - g(pose)
    /// - c(nu), where M is the rigid-body mass and inertia plus added mass, D the linear plus
    /// quadratic damping, g the weight and buoyancy acting at the centres of gravity and buoyancy,
    /// and c the rigid-body Coriolis terms. The twist nu has the angular rates in rows 0 to 2 and
    /// the linear velocity in rows 3 to 5; the world frame is north, east, down.
    /// </summary>
    public class SimulatorSE3
    {
        public SE3State state = new SE3State();

        /// <summary>Simulated time since the caller last set it (s).</summary>
        public double t0;

        /// <summary>Integration step (s).</summary>
        public double step = 0.005;

        private ROVParameters parameters;
        private SE3.TF H_world_rov = new SE3.TF();
        private SE3.TF initial_world_rov = new SE3.TF();

        /// <summary>BlueROV thrusters: force at full PWM deflection (400 from neutral 1500), N.</summary>
        private const double ThrusterGain_N = 40;
        private const double NeutralPWM = 1500;
        private const double PWMHalfRange = 400;

        public SimulatorSE3(ROVParameters parameters)
        {
            SetParameters(parameters);
        }

        public void SetParameters(ROVParameters parameters)
        {
            this.parameters = (ROVParameters)parameters.Clone();
        }

        /// <summary>
        /// Back to the pose of the last InitializeCurrentState, at rest.
        /// </summary>
        public void ResetSimulation()
        {
            t0 = 0;
            SetPose(new SE3.TF(initial_world_rov));
        }

        public void InitializeCurrentState(double northing, double easting, double depth, double heading_deg)
        {
            SE3.TF H = new SE3.TF();
            H.rot = Utility.R_z(Utility.Convert.DegToRad(heading_deg));
            H.pos = new EMatrix(3, 1) { northing, easting, depth };
            initial_world_rov = new SE3.TF(H);
            SetPose(H);
        }

        /// <summary>
        /// Moves the vehicle to a new north and east, keeping its depth, attitude and motion.
        /// </summary>
        public void InitializeCurrentState(double northing, double easting)
        {
            H_world_rov[0, 3] = northing;
            H_world_rov[1, 3] = easting;
            state.H_rov_world = SE3.invH(H_world_rov);
        }

        private void SetPose(SE3.TF H)
        {
            H_world_rov = H;
            state.H_rov_world = SE3.invH(H_world_rov);
            state.T_worldRov_rov = new SE3.Twist();
        }

        /// <summary>
        /// The wrench (about the vehicle origin, body frame) that the eight thrusters give at their
        /// PWM commands: each column of the configuration matrix is a thruster's unit wrench,
        /// scaled by its force. The thrusters are taken at their bollard force, so the body twist
        /// does not change it.
        /// </summary>
        public EMatrix HeavyFrameThrustersDynamics(EMatrix configurationMatrix, EMatrix thrustsPWM, EMatrix twist_rov)
        {
            EMatrix forces = new EMatrix(thrustsPWM.Y, 1);
            for (int i = 0; i < thrustsPWM.Y; i++)
            {
                forces[i, 0] = (thrustsPWM[i, 0] - NeutralPWM) / PWMHalfRange * ThrusterGain_N;
            }
            return configurationMatrix * forces;
        }

        /// <summary>
        /// Advances the vehicle by dt under the wrench tau. A collision stops the motion into the
        /// surface (its normal, in the world frame, pointing away from it) and moves the vehicle
        /// out by the penetration depth.
        /// </summary>
        public SE3State UpdateState(EMatrix tau, double dt, CollisionInfo collisionInfo)
        {
            EMatrix nu = new EMatrix(state.T_worldRov_rov);
            EMatrix omega = nu.block(3, 1)[0, 0];
            EMatrix v = nu.block(3, 1)[3, 0];
            EMatrix R_rov_world = H_world_rov.rot.t();
            double m = parameters.Mass;

            double[] mass = {
                parameters.InertiaX + parameters.AddedMassRoll, parameters.InertiaY + parameters.AddedMassPitch, parameters.InertiaZ + parameters.AddedMassYaw,
                m + parameters.AddedMassSurge, m + parameters.AddedMassSway, m + parameters.AddedMassHeave };
            double[] linearDamping = {
                parameters.LinearDampingRoll, parameters.LinearDampingPitch, parameters.LinearDampingYaw,
                parameters.LinearDampingSurge, parameters.LinearDampingSway, parameters.LinearDampingHeave };
            double[] quadraticDamping = {
                parameters.NonLinearDampingRoll, parameters.NonLinearDampingPitch, parameters.NonLinearDampingYaw,
                parameters.NonLinearDampingSurge, parameters.NonLinearDampingSway, parameters.NonLinearDampingHeave };

            // Weight pulls down (+z in the world), buoyancy up; both turned into the body frame.
            EMatrix weight_rov = R_rov_world * new EMatrix(3, 1) { 0, 0, parameters.GravitationalForce };
            EMatrix buoyancy_rov = R_rov_world * new EMatrix(3, 1) { 0, 0, -parameters.BuoyancyForce };
            EMatrix r_g = new EMatrix(3, 1) { parameters.CentreOfGravityX, parameters.CentreOfGravityY, parameters.CentreOfGravityZ };
            EMatrix r_b = new EMatrix(3, 1) { parameters.CentreOfBuoyancyX, parameters.CentreOfBuoyancyY, parameters.CentreOfBuoyancyZ };
            EMatrix restoringMoment = SO3.skew(r_g) * weight_rov + SO3.skew(r_b) * buoyancy_rov;
            EMatrix restoringForce = weight_rov + buoyancy_rov;

            EMatrix inertia = new EMatrix(3, 1) { parameters.InertiaX * omega[0, 0], parameters.InertiaY * omega[1, 0], parameters.InertiaZ * omega[2, 0] };
            EMatrix coriolisMoment = SO3.skew(omega) * inertia;
            EMatrix coriolisForce = SO3.skew(omega) * (v * m);

            EMatrix nuDot = new EMatrix(6, 1);
            for (int i = 0; i < 6; i++)
            {
                double external = i < 3 ? restoringMoment[i, 0] - coriolisMoment[i, 0] : restoringForce[i - 3, 0] - coriolisForce[i - 3, 0];
                double damping = (linearDamping[i] + quadraticDamping[i] * Math.Abs(nu[i, 0])) * nu[i, 0];
                nuDot[i, 0] = (tau[i, 0] + external - damping) / mass[i];
            }
            nu = nu + nuDot * dt;

            if (collisionInfo != null && collisionInfo.hasColided)
            {
                EMatrix normal_rov = R_rov_world * collisionInfo.normal;
                EMatrix velocity = nu.block(3, 1)[3, 0];
                double into = (velocity.t() * normal_rov)[0, 0];
                if (into < 0)
                    nu.block(3, 1)[3, 0] = velocity - normal_rov * into;
                H_world_rov.pos = H_world_rov.pos + collisionInfo.normal * collisionInfo.penetrationDepth;
            }

            H_world_rov = new SE3.TF(H_world_rov * SE3.exp(nu * dt));
            state.H_rov_world = SE3.invH(H_world_rov);
            state.T_worldRov_rov = new SE3.Twist(nu);
            t0 += dt;
            return state;
        }
    }
}
