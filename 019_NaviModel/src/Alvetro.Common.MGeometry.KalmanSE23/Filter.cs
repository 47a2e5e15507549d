namespace Alvetro.Common.MGeometry.KalmanSE23
{
    /// <summary>
    /// Kalman filter on SE2(3): holds the state, its 9x9 error covariance (attitude, velocity,
    /// position) and the process noise.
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
    }
}
