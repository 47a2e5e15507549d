/*
 * Sensor that observes only the rotation part of the pose, for a state whose first six rows are
 * the pose twist followed by six more rows. Its Jacobian is 3×12, with identity over the first
 * three columns. Its error is the first three components of logm(exp(measured)·exp(pose)⁻¹), so
 * the measurement is a full 6-element twist of which only the rotation counts.
 */
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class OrientationSensorSpeed : Sensor
    {

        public OrientationSensorSpeed(double sigma)
        {
            this.SetProcessNoise(EMatrix.Eye(3) * (sigma));
        }

        public override EMatrix CalculateJacobian(EMatrix x_state)
        {
            return EMatrix.StackX(new List<EMatrix>(){
                EMatrix.Eye(3),
                EMatrix.Zeros(3,3),
                EMatrix.Zeros(3,6)
            });
        }

        public override EMatrix InitialValues(EMatrix measure)
        {
            return measure;
        }

        public override EMatrix MeasurementError(EMatrix measureFT_cage_cage_auv, EMatrix estFT_cage_cage_auv)
        {
            EMatrix estT = SE3.exp(estFT_cage_cage_auv.block(6, 1)[0, 0]);
            EMatrix m = SE3.logm(SE3.exp(measureFT_cage_cage_auv) * (EMatrix)SE3.invH(estT));
            return m.block(3, 1)[0, 0];
        }

        public override EMatrix PredictMeasuremnt(EMatrix estFT_cage_cage_auv)
        {
            return SE3.logm(SE3.exp(estFT_cage_cage_auv.block(6, 1)[0, 0])).block(3, 1)[0, 0];
        }
    }
}
