using System;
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
        public static List<EVector3D> GetConvexHull(List<EVector3D> vPoints) => Hull(vPoints, k => k.x, k => k.y);

        /// <summary>The hull of points given as IVec3D, as the EVector3D form.</summary>
        public static List<IVec3D> GetConvexHull(List<IVec3D> vPoints) => Hull(vPoints, k => k.X, k => k.Y);

        static List<T> Hull<T>(List<T> vPoints, Func<T, double> x, Func<T, double> y)
        {
            double cross(T o, T a, T b) => (x(a) - x(o)) * (y(b) - y(o)) - (y(a) - y(o)) * (x(b) - x(o));

            List<T> p = vPoints.OrderBy(x).ThenBy(y).ToList();
            if (p.Count < 3)
                return p;
            T[] h = new T[2 * p.Count];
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

        /// <summary>The hulls of the batches one after another; the hull of these points is the hull of all the batches' points.</summary>
        public static IEnumerable<IVec3D> GetConvexHull(IEnumerable<List<IVec3D>> batches)
        {
            foreach (List<IVec3D> batch in batches)
                foreach (IVec3D p in GetConvexHull(batch))
                    yield return p;
        }
    }
}
