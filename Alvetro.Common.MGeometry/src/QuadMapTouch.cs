namespace Alvetro.Common.MGeometry
{
    public static class QuadMapTouch
    {
        /// <summary>True when a pixel is set with x0 &lt;= x &lt; x1 and y0 &lt;= y &lt; y1.</summary>
        public static bool touch2d<T>(this QuadMap<T> m, long x0, long y0, long x1, long y1)
        {
            if (!m.getBounds(out int xmin, out int ymin, out int xmax, out int ymax))
                return false;
            if (xmax < x0 || xmin >= x1 || ymax < y0 || ymin >= y1)
                return false;
            bool found = false;
            m.iterateValues((x, y, v) =>
            {
                if (x >= x0 && x < x1 && y >= y0 && y < y1)
                    found = true;
            });
            return found;
        }
    }
}
