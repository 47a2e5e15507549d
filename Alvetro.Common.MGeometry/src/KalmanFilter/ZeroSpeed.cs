/*
 * Pseudo-measurement that the last six rows of a 12-element state are zero, with a weak noise of
 * 1000·I6. The Jacobian selects those rows, the prediction is zero, and the error is their
 * negation; the measurement passed in is ignored. InitialValues throws, so this sensor cannot
 * start a filter or come first in a CompositeSensor used for Init.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class ZeroSpeed : Sensor
    {

        public ZeroSpeed()
        {
            this.SetProcessNoise(EMatrix.Eye(6) * 1000);
        }

        public override EMatrix CalculateJacobian(EMatrix x_state)
        {
            return EMatrix.StackX(new List<EMatrix>(){
                EMatrix.Zeros(6,6),
                EMatrix.Eye(6)
            });
        }

        public override EMatrix InitialValues(EMatrix measure)
        {
            throw new NotSupportedException();
        }

        public override EMatrix MeasurementError(EMatrix measure, EMatrix x_state)
        {
            EMatrix v = x_state.block(6, 1)[6, 0];
            return -v;
        }

        public override EMatrix PredictMeasuremnt(EMatrix x_state)
        {
            return EMatrix.Zeros(6, 1);
        }


    }
}
