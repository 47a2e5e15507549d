namespace Alvetro.Common.MGeometry.KalmanSE23
{
    /// <summary>
    /// Measurement model for the SE2(3) filter, as the KalmanFilter namespace's Sensor for its
    /// pose state: the row count of Noise() sets the measurement size CompositeSensor slices by.
    /// </summary>
    public abstract class Sensor
    {
        protected EMatrix R_sensor_;

        public abstract EMatrix MeasurementError(EMatrix measure, State state);

        public abstract EMatrix PredictMeasuremnt(State state);

        public abstract EMatrix CalculateJacobian(State state);

        public abstract State InitialValues(EMatrix measure);

        public Sensor SetProcessNoise(EMatrix noise)
        {
            R_sensor_ = noise;
            return this;
        }

        public EMatrix Noise()
        {
            return R_sensor_;
        }
    }
}
