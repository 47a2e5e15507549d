namespace Alvetro.Common.MGeometry.KalmanSE23
{
    /// <summary>
    /// Measures the 2-D image position of a light fixed at pLed_auv on the vehicle, seen by a camera
    /// at the fixed pose H_camera_world, as the KalmanFilter namespace's CameraPoint does for its
    /// pose state; noise 1 pixel per axis.
    /// </summary>
    public class CameraPoint : Sensor
    {
        private EMatrix pLed_auv;
        private EMatrix H_camera_world;
        private Camera camera;

        public CameraPoint(EMatrix H_camera_world, EMatrix pLed_auv, Camera camera)
        {
            this.pLed_auv = pLed_auv;
            this.H_camera_world = H_camera_world;
            this.camera = camera;
            this.SetProcessNoise(EMatrix.Eye(2));
        }

        private EMatrix pLed_camera(State state)
        {
            return H_camera_world * state.pose * pLed_auv.homogeneous();
        }

        /// <summary>
        /// Image Jacobian times the camera rotation times the point's derivative against the
        /// body-frame error: -R skew(p) for attitude, 0 for velocity, R for position (2x9).
        /// </summary>
        public override EMatrix CalculateJacobian(State state)
        {
            EMatrix R_world_auv = state.tf.rot;
            EMatrix Jpoint = EMatrix.Zeros(3, 9);
            Jpoint.block(3, 3)[0, 0] = -R_world_auv * SO3.skew(pLed_auv);
            Jpoint.block(3, 3)[0, 6] = R_world_auv;
            return camera.CalculateJacobian(pLed_camera(state)) * H_camera_world.block(3, 3)[0, 0] * Jpoint;
        }

        /// <summary>The measurement is ignored: the start is no rotation, at rest, 2 along z (as the KalmanFilter namespace's CameraPoint).</summary>
        public override State InitialValues(EMatrix measure)
        {
            State state = new State();
            state.tf.pos = new EMatrix(3, 1) { 0, 0, 2 };
            return state;
        }

        public override EMatrix MeasurementError(EMatrix uv, State state)
        {
            return uv - PredictMeasuremnt(state);
        }

        public override EMatrix PredictMeasuremnt(State state)
        {
            return camera.project(pLed_camera(state));
        }
    }
}
