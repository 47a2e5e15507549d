/*
 * Base for the measurement models KalmanFilter uses: each sensor predicts its measurement from the
 * state, returns measured minus predicted, and gives the Jacobian of the prediction and a start
 * state. It also holds its noise matrix, whose row count sets the measurement size.
 */
namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public abstract class Sensor
    {
        protected EMatrix R_sensor_;

        public abstract EMatrix MeasurementError(EMatrix measure, EMatrix x_state);

        public abstract EMatrix PredictMeasuremnt(EMatrix x_state);

        public abstract EMatrix CalculateJacobian(EMatrix x_state);

        public abstract EMatrix InitialValues(EMatrix measure);

        public Sensor SetProcessNoise(EMatrix noise)
        {
            R_sensor_ = noise;
            return this;
        }

        public EMatrix Noise(){
            return R_sensor_;
        }
    }
}
