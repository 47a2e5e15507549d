/*
 * Sensor for a position fix of a point fixed on the vehicle (pSensor_auv), measured in cage
 * coordinates. The prediction is exp(state)·p, the error is measured minus predicted, and the 3×6
 * Jacobian is the pose rotation times [−skew(p) | I], with rotation first in the twist; the noise
 * is 0.3 per axis.
 */
namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class USBLPoint : Sensor
    {

        private EMatrix pSensor_auv;
        public USBLPoint(EMatrix pSensor_rov)
        {
            this.pSensor_auv = pSensor_rov;
            this.SetProcessNoise(EMatrix.Eye(3) * (0.3));
        }

        public override EMatrix CalculateJacobian(EMatrix T_cage_cage_auv)
        {
            // Inverted twice, so the rotation block used is that of exp(state) itself.
            SE3.TF T_auv_cage = SE3.invH(SE3.invH(SE3.exp(T_cage_cage_auv)));
            EMatrix Jauv = new EMatrix(3, 6);
            Jauv.block(3, 3)[0, 0] = -SO3.skew(pSensor_auv);
            Jauv.block(3, 3)[0, 3] = EMatrix.Eye(3);
            return (T_auv_cage.block(3, 3)[0, 0]) * Jauv;
        }

        public override EMatrix InitialValues(EMatrix measure)
        {
            // The first fix starts with no rotation and the measured position as translation: (4,
            // −1, 12) becomes (0, 0, 0, 4, −1, 12).
            EMatrix T = new EMatrix(6, 1){
                {0},
                {0},
                {0},
                {measure[0,0]},
                {measure[1,0]},
                {measure[2,0]}
            };
            return T;
        }

        public override EMatrix MeasurementError(EMatrix pSensor_cage, EMatrix T_cage_cage_auv)
        {
            EMatrix H_cage_auv = SE3.exp(T_cage_cage_auv);
            SE3.TF H_auv_cage = SE3.invH(SE3.invH(H_cage_auv));
            // The fourth row of the homogeneous difference is zero, so only the first three rows
            // are taken.
            return (pSensor_cage.homogeneous() - (EMatrix)H_auv_cage * pSensor_auv.homogeneous()).block(3, 1)[0,0];
        }

        public override EMatrix PredictMeasuremnt(EMatrix T_cage_cage_auv)
        {
            return (SE3.exp(T_cage_cage_auv) * pSensor_auv.homogeneous()).block(3, 1)[0, 0];
        }
    }
}
