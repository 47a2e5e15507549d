using System;

namespace Alvetro.Common.MGeometry.KalmanSE23
{
    /// <summary>
    /// Kalman filter on SE2(3): holds the state, its 9x9 error covariance (attitude, velocity,
    /// position) and the process noise. Errors are taken in the body frame (State.tf.boxPlus), so
    /// a sensor's Jacobian is against a body-frame increment of the state.
    /// </summary>
    public class Filter
    {
        public State State { get; private set; }
        public EMatrix P { get; private set; }
        private EMatrix processNoise = EMatrix.Zeros(9, 9);

        public void SetProcessNoise(EMatrix noise)
        {
            processNoise = noise;
        }

        /// <summary>
        /// Starts from the state the sensor derives from its first measurement, with no
        /// uncertainty; a sensor that cannot (no members, degenerate readings) throws.
        /// </summary>
        public void Init(EMatrix measurement, Sensor sensor)
        {
            State = sensor.InitialValues(measurement);
            P = EMatrix.Zeros(9, 9);
        }

        /// <summary>
        /// Constant-velocity step of dt seconds (SE23.progressTime). The process noise drives the
        /// first rows of the error (a 6x6 noise: attitude and velocity, the position follows by
        /// integration), scaled by dt like the KalmanFilter namespace's filter.
        /// </summary>
        public void PredictMotion(double dt)
        {
            EMatrix F = EMatrix.Eye(9);
            F.block(3, 3)[6, 3] = EMatrix.Eye(3) * dt;
            EMatrix G = EMatrix.Zeros(9, processNoise.Y);
            G.block(processNoise.Y, processNoise.Y)[0, 0] = EMatrix.Eye(processNoise.Y);
            State = SE23.progressTime(State.tf, dt);
            P = F * P * F.t() + G * processNoise * G.t() * dt;
        }

        /// <summary>One Kalman update with one sensor's measurement.</summary>
        public void UpdateSingle(EMatrix measurement, Sensor sensor)
        {
            EMatrix C = sensor.CalculateJacobian(State);
            EMatrix error = sensor.MeasurementError(measurement, State);
            EMatrix CTr = C.t();
            EMatrix K = P * CTr * EMatrix.pinv(C * P * CTr + sensor.Noise(), Double.Epsilon);
            State = State.tf.boxPlus(K * error);
            P = (EMatrix.Eye(9) - K * C) * P;
        }

        /// <summary>Update with several measurements at once: measurement stacks them in the order of the CompositeSensor's members.</summary>
        public void Update(EMatrix measurement, Sensor sensor)
        {
            UpdateSingle(measurement, sensor);
        }

        /// <summary>The estimated pose of the vehicle in the world (the state).</summary>
        public State H_world_auv
        {
            get { return State; }
        }

        /// <summary>The estimated pose as a 4x4 transform from the vehicle frame to the cage (world) frame.</summary>
        public EMatrix H_cage_auv()
        {
            return State.pose;
        }

        public EMatrix cov_auv_auv_hauv()
        {
            return P;
        }
    }
}
