/*
 * Gives a plane an in-plane unit axis pair X, Y so points map between 3D and plane coordinates:
 * to2D projects p - m_P onto X and Y, and to3D rebuilds m_P + x·X + y·Y. The axes must be set by a
 * constructor or LocalCoordAxis before converting.
 */
using System;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public class EPlaneCoordinateSystem : EPlane
    {
        public EVector3D X;
        public EVector3D Y;

        public EPlaneCoordinateSystem(EVector3D p0, EVector3D p1, EVector3D p2) : base(p0, p1, p2)
        {
            X = p1 - p0;
            X.normalize(1.0);
            // X is taken along p0 to p1, and crossing it with the normal keeps Y in the plane at
            // right angles to X.
            Y = X.cross(m_N);
            Y.normalize(1.0);
        }

        public EPlaneCoordinateSystem(EVector3D p0, EVector3D normal) : base(p0, normal)
        {
            var v1 = new EVector3D(0, 1, 0);
            var v2 = new EVector3D(0, 0, 1);

            var dot1 = v1.dot(normal);
            var dot2 = v2.dot(normal);

            // Picks the helper axis least aligned with the normal so the cross products don't
            // vanish; a normal (0,0,1) gives dot1 0 and dot2 1, so (0,1,0) is chosen.
            Y = Math.Abs(dot1) < Math.Abs(dot2) ? v1 : v2;

            X = normal.cross(Y);
            X.normalize(1.0);
            // Y is rebuilt from X so it lies in the plane, perpendicular to both X and the normal.
            Y = X.cross(normal);
            Y.normalize(1.0);
        }

        public void LocalCoordAxis(EVector3D p0, EVector3D normal)
        {
            // Overwrites the base plane's origin and normal in place.
            m_P = p0;
            m_N = normal;

            Y = MGeometry.Geometry.PerpendicularTo(normal); 
            X = normal.cross(Y); 
            X.normalize(1.0); 
            Y.normalize(1.0);
        }

        public EPlaneCoordinateSystem()
        {
        }

        // Transform to local coord system

        public EVector2D to2D(EVector3D p)
        {
            double x = X.dot(p - m_P);
            double y = Y.dot(p - m_P);
            return new EVector2D(x, y);
        }

        // Transform from local coord system

        public EVector3D to3D(double x, double y)
        {
            return m_P + X * x + Y * y;
        }

        public EVector3D to3D(EVector2D p)
        {
            return to3D(p.x, p.y);
        }
    }
}
