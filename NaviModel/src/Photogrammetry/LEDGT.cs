/*
 * Simulates an LED camera reading. The LED's vehicle-frame point is made homogeneous, transformed
 * by the inverse of the true vehicle pose and then by the camera pose, and projected by the
 * camera.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.KalmanFilter;

namespace NaviModel.Photogrammetry
{
    class LEDGT : GtSensor
    {
        public EMatrix pos_auv { get; private set; }
        Camera camera = null;
        EMatrix H_camera_world = null;
        public LEDGT(EMatrix pos_auv, EMatrix H_camera_world, Camera camera)
        {
            this.pos_auv = pos_auv;
            this.H_camera_world = H_camera_world;
            this.camera = camera;
        }

        public EMatrix Measure(EMatrix gtH_auv_world)
        {
            return this.camera.project(H_camera_world*SE3.invH(gtH_auv_world) * pos_auv.homogeneous());
        }
    }
}
