/*
 * Sensor that measures the image position of a point fixed on the vehicle (pLed_auv), seen by a
 * camera fixed at H_camera_cage. The state is a 6-element twist whose SE3.exp is the vehicle pose
 * in the cage frame. Each method maps the point into the camera frame through H_camera_cage times
 * that pose and projects it with the Camera. MeasurementError returns observed minus predicted
 * image coordinates, and CalculateJacobian gives the 2×6 derivative that the Kalman update needs.
 */
namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class CameraPoint : Sensor
    {

        private EMatrix pLed_auv;
        private EMatrix H_camera_cage;
        private Camera camera;
        public CameraPoint(EMatrix H_camera_cage, EMatrix pLed_rov)
        {
            this.pLed_auv = pLed_rov;
            this.H_camera_cage = H_camera_cage;
            // Unit intrinsics, so measurements are normalised image coordinates X/Z and Y/Z; the
            // noise is 0.001 per axis.
            this.camera = new Camera(1, 1, 0, 0);
            this.SetProcessNoise(EMatrix.Eye(2) * 1e-3);
        }
        public CameraPoint(EMatrix H_camera_cage, EMatrix pLed_rov, Camera camera)
        {
            this.pLed_auv = pLed_rov;
            this.H_camera_cage = H_camera_cage;
            this.camera = camera;
            // With a supplied camera the noise is 1 per axis.
            this.SetProcessNoise(EMatrix.Eye(2));
        }


        public override EMatrix CalculateJacobian(EMatrix T_cage_cage_auv)
        {
            EMatrix H_cage_auv = SE3.exp(T_cage_cage_auv);
            EMatrix H_camera_auv = H_camera_cage * H_cage_auv;
            SE3.TF H_auv_camera = SE3.invH(H_camera_auv);
            EMatrix pLed_camera = H_camera_auv * pLed_auv.homogeneous();

            EMatrix Jimage = camera.CalculateJacobian(pLed_camera);
            // Rotation block of H_auv_camera, transposed.
            EMatrix R_auv_camera = H_auv_camera.block(3, 3)[0, 0].t();
            EMatrix Jauv = new EMatrix(3, 6);
            // Jauv is [−skew(p) | I]: the first three state entries act as rotation and the last
            // three as translation, matching USBLPoint.InitialValues.
            Jauv.block(3, 3)[0, 0] = -SO3.skew(pLed_auv);
            Jauv.block(3, 3)[0, 3] = EMatrix.Eye(3);

            EMatrix Jax = EMatrix.Eye(6) - 0.5 * SE3.ADjoint(T_cage_cage_auv) + 0.08333333333333333 * SE3.ADjoint(T_cage_cage_auv) * SE3.ADjoint(T_cage_cage_auv);


            // 2×3 · 3×3 · 3×6 gives the 2×6 Jacobian.
            return Jimage * R_auv_camera * Jauv;
        }

        /// <summary>
        /// Alternative Jacobian that is not an override, so callers through Sensor reach
        /// CalculateJacobian instead; it chains the unit-intrinsics pixel derivative, a
        /// camera-frame point derivative, the adjoints of H_camera_cage and H_cage_auv, and Jax.
        /// </summary>
        public EMatrix CalculateJacobian1(EMatrix T_cage_cage_auv) {
            EMatrix H_cage_auv = SE3.exp(T_cage_cage_auv);
            EMatrix H_camera_auv = H_camera_cage * H_cage_auv;
            SE3.invH(H_camera_auv);
            EMatrix pLed_camera = (H_camera_auv * pLed_auv.homogeneous()).hnormalized();

            EMatrix Jimage = new EMatrix(2, 3) {
                { 1, 0, -pLed_camera[0, 0] / pLed_camera[2,0]},
                { 0, 1, -pLed_camera[1, 0] / pLed_camera[2,0]}
            }/pLed_camera[2, 0];

            EMatrix Jcamera = new EMatrix(3, 6);
            Jcamera.block(3, 3)[0, 0] = -SE3.skew(pLed_camera);
            Jcamera.block(3, 3)[0, 3] = EMatrix.Eye(3);

            SE3.ADjoint(H_camera_auv);
            // 0.0833… is 1/12, so Jax has the form I − ½A + A²/12, with A the adjoint of the state
            // twist.
            EMatrix Jax = EMatrix.Eye(6) - 0.5 * SE3.ADjoint(T_cage_cage_auv) + 0.08333333333333333 * SE3.ADjoint(T_cage_cage_auv) * SE3.ADjoint(T_cage_cage_auv);
            return Jimage * Jcamera * SE3.ADjoint(H_camera_cage) * Jax * SE3.ADjoint(H_cage_auv);
        }


        public override EMatrix InitialValues(EMatrix measure)
        {
            // The measurement is ignored: the start is zero rotation and a translation of 2 along
            // the third axis.
            return new EMatrix(6, 1){
                {0},
                {0},
                {0},
                {0},
                {0},
                {2}
            };
        }

        public override EMatrix MeasurementError(EMatrix uv, EMatrix T_cage_cage_auv)
        {
            EMatrix H_cage_auv = SE3.exp(T_cage_cage_auv);
            SE3.invH(H_cage_auv);
            EMatrix H_camera_auv = H_camera_cage * H_cage_auv;
            EMatrix pLed_camera = H_camera_auv * pLed_auv.homogeneous();
            EMatrix p = camera.project(pLed_camera);
            // A 2-element difference, matching the 2×2 noise.
            return uv - p;
        }

        public override EMatrix PredictMeasuremnt(EMatrix T_cage_cage_auv)
        {
            EMatrix H_cage_auv = SE3.exp(T_cage_cage_auv);
            SE3.invH(H_cage_auv);
            EMatrix H_camera_auv = H_camera_cage * H_cage_auv;
            EMatrix pLed_camera = H_camera_auv * pLed_auv.homogeneous();
            return camera.project(pLed_camera);
        }

    }
}
