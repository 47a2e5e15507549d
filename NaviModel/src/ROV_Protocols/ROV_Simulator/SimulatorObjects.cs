/*
 * Plain data holders passed to the physics integrator. SE3State pairs a homogeneous pose with a
 * six-row twist, and CollisionInfo carries one contact's flag, normal, impact point, position,
 * timestamp and penetration depth.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    public class SE3State
    {
        public EMatrix H_rov_world = new SE3.TF();
        /// <summary>
        /// Simulator reads rows 0–2 as angular rates and rows 3–5 as linear velocities.
        /// </summary>
        public EMatrix T_worldRov_rov = new SE3.Twist();
    }

    public class CollisionInfo
    {
        public bool hasColided;
        public EMatrix normal = new EMatrix(3, 1);
        public EMatrix impactPoint = new EMatrix(3, 1);
        public EMatrix position = new EMatrix(3, 1);
        public ulong timeStamp;

        public double penetrationDepth;

        /// <summary>
        /// Leaves the three-element vectors zeroed and the flag false.
        /// </summary>
        public CollisionInfo()
        {
        }

        public CollisionInfo(bool hasColided, EMatrix normal, EMatrix impactPoint, EMatrix position, ulong timeStamp, double penetrationDepth)
        {
            this.hasColided = hasColided;
            this.normal = normal;
            this.impactPoint = impactPoint;
            this.position = position;
            this.timeStamp = timeStamp;
            this.penetrationDepth = penetrationDepth;
        }
    }
}
