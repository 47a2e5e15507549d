/*
 * Represents a bounded rectangle in 3D on top of the infinite plane base, adding two in-plane edge
 * directions and extents so ray hits can be clipped to the rectangle. It is built from three
 * corner points or from an origin, normal, width and height. The ray test first uses the base
 * plane hit, then projects it onto both directions.
 */
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public class ERectPlane : EPlane
    {
        public EVector3D m_u; // unit vector along the edge from P0 to P1
        public EVector3D m_v; // unit vector along the edge from P0 to P2
        public double m_dWidth;
        public double m_dHeight;
        public ERectPlane(EVector3D p0, EVector3D p1, EVector3D p2) : base(p0, p1, p2)
        {
            m_u = p1 - p0;
            m_v = p2 - p0;
            // Width and height take the values returned by normalize on the two edge vectors.
            m_dWidth = m_u.normalize(1.0);
            m_dHeight = m_v.normalize(1.0);
        }
        public ERectPlane()
        {
            Init();
        }
        void Init()
        {
            m_P = new EVector3D();
            m_N = new EVector3D();
            m_u = new EVector3D();
            m_v = new EVector3D();
            m_dWidth = 0.0;
            m_dHeight = 0.0;
        }
        public ERectPlane(EVector3D p0, EVector3D N, double w, double h)
        {
            // Init must run first because set writes into the existing vector objects in place.
            Init();
            set(p0, N, w, h);
        }

        public void set(EVector3D p0, EVector3D N, double w, double h)
        {
            m_P.set(p0.x, p0.y, p0.z);
            m_N.set(N.x, N.y, N.z);

            // These checks are not exclusive, so a later match overwrites an earlier one: z wins
            // over y, and y wins over x. For N=(0,0,1), u=(1,0,0) and v=(0,-1,0). An all-zero N
            // leaves u and v unchanged.
            if (N.x != 0.0)
            {
                m_u.set(0.0, N.x, 0.0);
                m_v.set(0.0, 0.0, -1.0);
            }
            if (N.y != 0.0)
            {
                m_u.set(-N.y, 0.0, 0.0);
                m_v.set(0.0, 0.0, -1.0);
            }
            if (N.z != 0.0)
            {
                m_u.set(1.0, 0.0, 0.0);
                m_v.set(0.0, -N.z, 0.0);
            }
            m_dWidth = w;
            m_dHeight = h;
        }

        public override bool RayIntersection3D(EVector3D RayOffset, EVector3D RayDirection, ref EVector3D IntersectionPoint)
        {
            if (base.RayIntersection3D(RayOffset, RayDirection, ref IntersectionPoint))
            {
                EVector3D VV = IntersectionPoint - m_P;
                // Worked case: a hit at m_P+(2,3,0) with u=(1,0,0) and v=(0,-1,0) gives a=2 and
                // b=-3, so it is rejected.
                double a = m_u * VV;
                double b = m_v * VV;

                bool bU = a >= 0.0 && a <= m_dWidth;
                bool bV = b >= 0.0 && b <= m_dHeight;

                return bU && bV;
            }
            return false;
        }

        public bool Compare(ERectPlane plane)
        {
            // Non-short-circuit & evaluates all fourteen exact comparisons, with no tolerance.
            return ((
                (m_P.x == plane.m_P.x ? 1 : 0) &
                (m_P.y == plane.m_P.y ? 1 : 0) &
                (m_P.z == plane.m_P.z ? 1 : 0) &
                (m_N.x == plane.m_N.x ? 1 : 0) &
                (m_N.y == plane.m_N.y ? 1 : 0) &
                (m_N.z == plane.m_N.z ? 1 : 0) &
                (m_u.x == plane.m_u.x ? 1 : 0) &
                (m_u.y == plane.m_u.y ? 1 : 0) &
                (m_u.z == plane.m_u.z ? 1 : 0) &
                (m_v.x == plane.m_v.x ? 1 : 0) &
                (m_v.y == plane.m_v.y ? 1 : 0) &
                (m_v.z == plane.m_v.z ? 1 : 0) &
                (m_dWidth == plane.m_dWidth ? 1 : 0) &
                (m_dHeight == plane.m_dHeight ? 1 : 0)) != 0);
        }
    }
}
