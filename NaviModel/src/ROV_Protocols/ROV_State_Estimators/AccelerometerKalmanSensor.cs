/*
 * Models an accelerometer as a Kalman correction sensor that observes gravity in the body frame.
 * Prediction, residual and Jacobian each rotate a fixed world gravity vector by the inverse of the
 * state's pose, and InitialValues seeds the filter from the first accelerometer sample plus a
 * magnetometer reading through AHRSInitializator.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.KalmanSE23;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using System;

namespace NaviModel.ROV_Protocols.ROV_State_Estimators
{
    public class AccelerometerKalmanSensor : Sensor
    {
        // NOTICE: Consdering myself at iteration 0, (since this is a patch approach). Random value from a range based on current readings.
        private const double noise = 100;

        private ISensorValueProvider<EMatrix> magnetometer;

        /// <summary>
        /// Last component 0, so multiplying by an inverse pose applies only its rotation; only the
        /// first three rows are used.
        /// </summary>
        private EMatrix gravity_world = new EMatrix(4, 1) { 0, 0, 1, 0 };

        /// <summary>
        /// Both constructors set a 3×3 diagonal noise of (1e-4·√40)² = 4e-7; this one leaves the
        /// magnetometer null, so InitialValues returns a default State.
        /// </summary>
        public AccelerometerKalmanSensor()
        {
            double std = 1e-4 * Math.Sqrt(40);
            this.SetProcessNoise(EMatrix.Eye(3) * std * std);
        }

        public AccelerometerKalmanSensor(ISensorValueProvider<EMatrix> magneticFieldValueProvider)
        {
            double std = 1e-4 * Math.Sqrt(40);
            this.SetProcessNoise(EMatrix.Eye(3) * std * std);

            this.magnetometer = magneticFieldValueProvider;
        }

        override public EMatrix MeasurementError(EMatrix measure_body, State State_world_body)
        {
            EMatrix gravityBody = SE3.invH(State_world_body.pose) * gravity_world;
            return measure_body - gravityBody.block(3,1)[0,0];
        }

        override public EMatrix PredictMeasuremnt(State State_world_body)
        {
            EMatrix gravityBody = SE3.invH(State_world_body.pose) * gravity_world;
            return gravityBody.block(3, 1)[0, 0];
        }

        /// <summary>
        /// After the two negations cancel, the first 3×3 block is skew(R⁻¹·g) and the other two
        /// blocks are zero, so only the first three error-state components affect this measurement.
        /// </summary>
        override public EMatrix CalculateJacobian(State State_world_body)
        {
            SE3.TF Ti_body_world = SE3.invH(State_world_body.pose);
            EMatrix j = EMatrix.Zeros(3, 9);
            j.block(3, 3)[0, 0] = -SO3.skew(Ti_body_world.rot * gravity_world.block(3, 1)[0, 0]);
            j.block(3, 3)[0, 3] = EMatrix.Zeros(3, 3);
            j.block(3, 3)[0, 6] = EMatrix.Zeros(3, 3);

            return -j;
        }

        override public State InitialValues(EMatrix measure)
        {
            // Reads the magnetometer's Value at call time and uses only the first three rows of
            // the measurement.
            if (magnetometer == null)
                return new State();
            else
                return AHRSInitializator.InitialFilterState(measure.block(3, 1)[0, 0], magnetometer.Value);
        }
    }

    public static class AHRSInitializator
    {
        /// <summary>
        /// Null inputs, or zero or NaN vector lengths, throw a plain Exception before any division
        /// by the norms.
        /// </summary>
        public static State InitialFilterState(EMatrix a0_body, EMatrix m0_body)
        {
            if ((object)a0_body == null || (object)m0_body == null)
                throw new Exception("Null measurements.");

            if (((a0_body.Y != 3) && (a0_body.X != 1)) || ((m0_body.Y != 3) && (m0_body.X != 1)))
                throw new Exception("Wrong measurements provided.");

            double la = a0_body.l2norm();
            double lm = m0_body.l2norm();

            if (la == 0 || lm == 0 || double.IsNaN(la) || double.IsNaN(lm))
                throw new Exception("0 vector length.");

            a0_body = a0_body / la;
            m0_body = m0_body / lm;

            SE23.TF state = new SE23.TF();

            EMatrix R = new EMatrix(3, 3);
            // Column 2 is the unit accelerometer direction a, column 1 the unit a×m, column 0 the
            // unit (a×m)×a; e.g. a=(0,0,1), m=(1,0,0) gives columns (1,0,0), (0,1,0), (0,0,1), the
            // identity.
            R.block(3, 1)[0, 0] = (a0_body.skew() * m0_body).skew() * a0_body;
            R.block(3, 1)[0, 0] = R.block(3, 1)[0, 0] / R.block(3, 1)[0, 0].l2norm();
            R.block(3, 1)[0, 1] = (a0_body.skew() * m0_body);
            R.block(3, 1)[0, 1] = R.block(3, 1)[0, 1] / R.block(3, 1)[0, 1].l2norm();
            R.block(3, 1)[0, 2] = a0_body;
            R.block(3, 1)[0, 2] = R.block(3, 1)[0, 2] / R.block(3, 1)[0, 2].l2norm();

            // R transposed becomes the upper-left rotation of an otherwise default SE23 transform.
            state.block(3, 3)[0, 0] = R.t();

            return state;
        }
    }
}
