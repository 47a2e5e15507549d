namespace Alvetro.Common.MGeometry.KalmanFilter
{
    /// <summary>
    /// Constant-speed filter on a 12-row state: the cage-to-vehicle pose as in KalmanFilter (rows
    /// 0..5, rotation then translation) and its rate (rows 6..11), with a 12 x 12 covariance.
    /// Prediction is linear (pose += rate·dt); sensors work on the 12-row state, 6-row pose sensors
    /// through PositionDynamicAddapter.
    /// </summary>
    public class KalmanFilterLinearSpeed
    {
        /// <summary>
        /// Init predicts over this many time units so that P starts large, as KalmanFilter does.
        /// </summary>
        private static double kTimeToUnknown = 60;

        public EMatrix x_state { get; private set; }
        public EMatrix P { get; private set; }

        private EMatrix Qv = EMatrix.Zeros(12, 12);

        public void SetProcessNoise(EMatrix noise)
        {
            Qv = noise;
        }

        public void Init(EMatrix measurement, Sensor sensor)
        {
            x_state = sensor.InitialValues(measurement);
            P = EMatrix.Zeros(12, 12);
            PredictMotion(kTimeToUnknown);
            Update(measurement, sensor);
        }

        public void PredictMotion(double dt)
        {
            EMatrix F = EMatrix.Eye(12);
            F.block(6, 6)[0, 6] = EMatrix.Eye(6) * dt;
            x_state = F * x_state;
            P = F * P * F.t() + Qv * dt;
        }

        /// <summary>
        /// One linearised step. The pose correction is applied on the right as exp(pose)·exp(K e),
        /// the rate correction is added.
        /// </summary>
        public void Update(EMatrix measurement, Sensor sensor)
        {
            EMatrix C = sensor.CalculateJacobian(x_state);
            EMatrix error = sensor.MeasurementError(measurement, x_state);
            EMatrix CTr = C.t();
            EMatrix K = P * CTr * EMatrix.pinv(C * P * CTr + sensor.Noise(), double.Epsilon);
            EMatrix e = K * error;

            EMatrix x = x_state + e;
            x.block(6, 1)[0, 0] = SE3.logm(SE3.exp(x_state.block(6, 1)[0, 0]) * SE3.exp(e.block(6, 1)[0, 0]));
            x_state = x;
            P = (EMatrix.Eye(12) - K * C) * P;
        }

        public EMatrix H_cage_auv()
        {
            return (EMatrix)SE3.exp(x_state.block(6, 1)[0, 0]);
        }
    }
}
