namespace Alvetro.Common.MGeometry.KalmanSE23
{
    /// <summary>
    /// Measures in the world frame the 3-D position of a transponder mounted at pSensor_auv on the
    /// vehicle, as the KalmanFilter namespace's USBLPoint does for its pose state; noise 0.3 per
    /// axis.
    /// </summary>
    public class USBLPoint : Sensor
    {
        private EMatrix pSensor_auv;

        public USBLPoint(EMatrix pSensor_auv)
        {
            this.pSensor_auv = pSensor_auv;
            this.SetProcessNoise(EMatrix.Eye(3) * 0.3);
        }

        /// <summary>-R skew(p) against the attitude error, 0 against velocity, R against position (3x9).</summary>
        public override EMatrix CalculateJacobian(State state)
        {
            EMatrix R_world_auv = state.tf.rot;
            EMatrix J = EMatrix.Zeros(3, 9);
            J.block(3, 3)[0, 0] = -R_world_auv * SO3.skew(pSensor_auv);
            J.block(3, 3)[0, 6] = R_world_auv;
            return J;
        }

        /// <summary>No rotation, at rest, at the measured position; the mount offset is not subtracted (as the KalmanFilter namespace's USBLPoint).</summary>
        public override State InitialValues(EMatrix measure)
        {
            State state = new State();
            state.tf.pos = measure.block(3, 1)[0, 0];
            return state;
        }

        public override EMatrix MeasurementError(EMatrix pSensor_world, State state)
        {
            return pSensor_world.block(3, 1)[0, 0] - PredictMeasuremnt(state);
        }

        public override EMatrix PredictMeasuremnt(State state)
        {
            return (state.pose * pSensor_auv.homogeneous()).block(3, 1)[0, 0];
        }
    }
}
