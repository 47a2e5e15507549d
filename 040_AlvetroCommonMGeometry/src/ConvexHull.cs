using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Convex hull in XY (monotone chain). The hull points are the input objects, counterclockwise,
    /// without repeating the first; collinear points on the edges are left out.
    /// </summary>
    public static class ConvexHull
    {
        static double cross(EVector3D o, EVector3D a, EVector3D b)
        {
            return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        }

        public static List<EVector3D> GetConvexHull(List<EVector3D> vPoints)
        {
            List<EVector3D> p = vPoints.OrderBy(k => k.x).ThenBy(k => k.y).ToList();
            if (p.Count < 3)
                return p;
            EVector3D[] h = new EVector3D[2 * p.Count];
            int n = 0;
            for (int i = 0; i < p.Count; i++)
            {
                while (n >= 2 && cross(h[n - 2], h[n - 1], p[i]) <= 0)
                    n--;
                h[n++] = p[i];
            }
            for (int i = p.Count - 2, lower = n + 1; i >= 0; i--)
            {
                while (n >= lower && cross(h[n - 2], h[n - 1], p[i]) <= 0)
                    n--;
                h[n++] = p[i];
            }
            return h.Take(n - 1).ToList();
        }
    }
}
