/*
 * Sensor that observes the whole 6-element pose twist directly, with noise sigma·I6 and an
 * identity Jacobian. Its error is the twist of exp(measured)·exp(estimate)⁻¹, so a perfect
 * estimate gives zero, and InitialValues adopts the measurement as the start state.
 */
namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class InitSensor : Sensor
    {

        public InitSensor(double sigma)
        {
            this.SetProcessNoise(EMatrix.Eye(6) * (sigma));
        }

        public override EMatrix CalculateJacobian(EMatrix x_state)
        {
            return EMatrix.Eye(6);
        }

        public override EMatrix InitialValues(EMatrix measure)
        {
            return measure;
        }

        public override EMatrix MeasurementError(EMatrix measureFT_cage_cage_auv, EMatrix estFT_cage_cage_auv)
        {
            EMatrix estT = SE3.exp(estFT_cage_cage_auv);
            return SE3.logm(SE3.exp(measureFT_cage_cage_auv) * (EMatrix)SE3.invH(estT));
        }

        public override EMatrix PredictMeasuremnt(EMatrix x_state)
        {
            return x_state;
        }
    }
}
