using System;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    /// <summary>EBoundingBox members the drawing code uses on flat coordinate arrays and rays.</summary>
    public static class BoundingBoxExtensions
    {
        /// <summary>Adds every point of an x, y, z array.</summary>
        public static void Add(this EBoundingBox bb, double[] xyz)
        {
            for (int i = 0; i + 2 < xyz.Length; i += 3)
                bb.Add(xyz[i], xyz[i + 1], xyz[i + 2]);
        }

        /// <summary>Writes the eight corners (GetCorners order) as x, y, z into the first 24 places.</summary>
        public static void GetCorners(this EBoundingBox bb, double[] xyz)
        {
            var c = bb.GetCorners();
            for (int i = 0; i < 8; i++)
            {
                xyz[3 * i] = c[i].x;
                xyz[3 * i + 1] = c[i].y;
                xyz[3 * i + 2] = c[i].z;
            }
        }

        /// <summary>
        /// Where the ray from start along dir enters and leaves the box (slab method): {entry, exit}, entry = start
        /// when start is inside; null when the ray misses the box.
        /// </summary>
        public static EVector3D[] getIntersection(this EBoundingBox bb, EVector3D start, EVector3D dir)
        {
            double t0 = 0, t1 = double.MaxValue;
            double[] s = { start.x, start.y, start.z }, d = { dir.x, dir.y, dir.z };
            double[] lo = { bb.xmin, bb.ymin, bb.zmin }, hi = { bb.xmax, bb.ymax, bb.zmax };
            for (int k = 0; k < 3; k++)
            {
                if (Math.Abs(d[k]) < 1e-300)
                {
                    if (s[k] < lo[k] || s[k] > hi[k])
                        return null;
                    continue;
                }
                double a = (lo[k] - s[k]) / d[k], b = (hi[k] - s[k]) / d[k];
                if (a > b) { var t = a; a = b; b = t; }
                t0 = Math.Max(t0, a);
                t1 = Math.Min(t1, b);
                if (t0 > t1)
                    return null;
            }
            return new[] { start + dir * t0, start + dir * t1 };
        }
    }
}
