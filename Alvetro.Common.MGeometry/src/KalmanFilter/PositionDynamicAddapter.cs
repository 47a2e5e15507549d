/*
 * Wraps a 6-element pose sensor so it can serve a 12-element state whose first six rows are the
 * pose. Every call passes only those six rows to the wrapped sensor, the Jacobian gets six zero
 * columns on the right, and InitialValues appends six zeros, so the extra rows start at zero.
 */
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class PositionDynamicAddapter : Sensor
    {
        public Sensor sensor;

        public PositionDynamicAddapter(Sensor sensor)
        {
            this.sensor = sensor;
            // Noise is taken from the wrapped sensor once; assigning another sensor to the public
            // field later leaves it unchanged.
            this.SetProcessNoise(sensor.Noise());
        }

        public override EMatrix CalculateJacobian(EMatrix x_state)
        {
            EMatrix hh = sensor.CalculateJacobian(x_state.block(6, 1)[0, 0]);
            return EMatrix.StackX(new List<EMatrix>() {
                hh,
                EMatrix.Zeros(hh.Y, 6)
            });
        }

        public override EMatrix InitialValues(EMatrix measure)
        {
            return EMatrix.StackY(new List<EMatrix>() { sensor.InitialValues(measure), EMatrix.Zeros(6, 1) });
        }

        public override EMatrix MeasurementError(EMatrix measure, EMatrix x_state)
        {
            return sensor.MeasurementError(measure, x_state.block(6, 1)[0, 0]);
        }

        public override EMatrix PredictMeasuremnt(EMatrix x_state)
        {
            return sensor.PredictMeasuremnt(x_state.block(6, 1)[0, 0]);
        }
    }
}
