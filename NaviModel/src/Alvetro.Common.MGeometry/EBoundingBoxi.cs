using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Integer bounding box (cell or tile indices), grown by add; min and max are inclusive, so
    /// dx = xmax - xmin is one less than the number of columns. Empty until the first add.
    /// </summary>
    public class EBoundingBoxi
    {
        public int xmin = int.MaxValue, ymin = int.MaxValue, zmin = int.MaxValue;
        public int xmax = int.MinValue, ymax = int.MinValue, zmax = int.MinValue;

        public EBoundingBoxi()
        {
        }

        /// <summary>The box around tiles given as {x, y, ...}.</summary>
        public EBoundingBoxi(IEnumerable<int[]> points)
        {
            foreach (int[] p in points)
                add(p);
        }

        public int dx => xmax - xmin;
        public int dy => ymax - ymin;

        /// <summary>Adds a point {x, y} or {x, y, z}.</summary>
        public void add(params int[] p)
        {
            if (p[0] < xmin) xmin = p[0];
            if (p[0] > xmax) xmax = p[0];
            if (p[1] < ymin) ymin = p[1];
            if (p[1] > ymax) ymax = p[1];
            if (p.Length > 2)
            {
                if (p[2] < zmin) zmin = p[2];
                if (p[2] > zmax) zmax = p[2];
            }
        }
    }
}
