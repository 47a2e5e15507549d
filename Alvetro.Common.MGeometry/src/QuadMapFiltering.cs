namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Averaging over the set pixels of an int QuadMap (unset pixels, int.MinValue, are skipped).
    /// </summary>
    public static class QuadMapFiltering
    {
        /// <summary>
        /// Mean of the set pixels in the block x..x+size, y..y+size (size 1 gives a 2x2 block);
        /// int.MinValue when none is set.
        /// </summary>
        public static int getAveragePixel(this QuadMap m, int x, int y, int size)
        {
            long sum = 0;
            int n = 0;
            for (int yy = y; yy <= y + size; yy++)
                for (int xx = x; xx <= x + size; xx++)
                {
                    int v = m.getPixel(xx, yy);
                    if (v == int.MinValue) continue;
                    sum += v;
                    n++;
                }
            return n == 0 ? int.MinValue : (int)(sum / n);
        }

        /// <summary>
        /// A copy where each set pixel is the mean of the set pixels within radius of it; unset
        /// pixels stay unset. cb gets the fraction done.
        /// </summary>
        public static QuadMap smooth(this QuadMap m, int radius, geometryProgress cb)
        {
            QuadMap r = new QuadMap();
            int xmin, ymin, xmax, ymax;
            if (!m.getBounds(out xmin, out ymin, out xmax, out ymax))
                return r;
            for (int y = ymin; y <= ymax; y++)
            {
                if (cb != null) cb((double)(y - ymin) / (ymax - ymin + 1));
                for (int x = xmin; x <= xmax; x++)
                {
                    if (m.getPixel(x, y) == int.MinValue) continue;
                    r.setPixel(x, y, m.getAveragePixel(x - radius, y - radius, 2 * radius));
                }
            }
            return r;
        }
    }
}
