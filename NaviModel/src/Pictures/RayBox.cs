using System;
using Alvetro.Common.MGeometry;

namespace NaviModel.Pictures
{
    /// <summary>An axis-aligned box that rays can be cast against.</summary>
    public class RayBox
    {
        private readonly double[] min, max;

        public RayBox(EVector3D min, EVector3D max)
        {
            this.min = new[] { min.x, min.y, min.z };
            this.max = new[] { max.x, max.y, max.z };
        }

        /// <summary>
        /// Whether the ray start + t * dir (t &gt;= 0) meets the box. t is where it enters the box and axis the
        /// axis (0, 1, 2) of the face it enters through; a start inside the box gives t = 0 and axis 3.
        /// </summary>
        public bool IntersectsRay(Vector3D start, Vector3D dir, out int axis, out double t)
        {
            double[] s = { start.X, start.Y, start.Z }, d = { dir.X, dir.Y, dir.Z };
            double tNear = 0, tFar = double.MaxValue;
            axis = 3;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0)
                {
                    if (s[i] < min[i] || s[i] > max[i]) { t = 0; return false; }
                    continue;
                }
                double t0 = (min[i] - s[i]) / d[i], t1 = (max[i] - s[i]) / d[i];
                if (t0 > t1) { var x = t0; t0 = t1; t1 = x; }
                if (t0 > tNear) { tNear = t0; axis = i; }
                tFar = Math.Min(tFar, t1);
            }
            t = tNear;
            return tNear <= tFar;
        }
    }
}
