using Alvetro.Common.MGeometry;

namespace SLAMBridge
{
    /// <summary>
    /// Plain data holder for a geographic origin and its pose transforms. Nothing here is
    /// validated.
    /// </summary>
    public class Placeholder_GeoTransform
    {
        public double Longitude;
        public double Latitude;
        public double Depth;
        public EMatrix R_sensor_world;  //!<3D rotation matrix of SLAM system in world. Translation in H_sensor_kf.
        public SE3.TF H_kf_0;  //!<Transformation of Keyframe kf_i to world frame (i.e. riser frame).
        public SE3.TF H_sensor_kf;
    }
}
