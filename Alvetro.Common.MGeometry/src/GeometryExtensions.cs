using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Helpers on point lists: the horizontal projection, membership of a coordinate, and the
    /// signed area of a 2D ring.
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>The points without their z.</summary>
        public static List<EVector2D> to2d(this List<EVector3D> v)
        {
            var res = new List<EVector2D>(v.Count);
            foreach (EVector3D p in v) res.Add(new EVector2D(p.x, p.y));
            return res;
        }

        /// <summary>True when a point of the list lies at (x, y, z) (within 1e-9).</summary>
        public static bool contains(this List<EVector3D> v, double x, double y, double z)
        {
            const double eps = 1e-9;
            foreach (EVector3D p in v)
                if (System.Math.Abs(p.x - x) <= eps && System.Math.Abs(p.y - y) <= eps && System.Math.Abs(p.z - z) <= eps)
                    return true;
            return false;
        }

        /// <summary>Signed area of the ring (shoelace): positive counter-clockwise, negative clockwise.</summary>
        public static double area(IList<EVector2D> polygon)
        {
            double a = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                EVector2D p = polygon[i], q = polygon[(i + 1) % polygon.Count];
                a += p.x * q.y - q.x * p.y;
            }
            return a * 0.5;
        }
    }
}
