/*
 * Wraps a row-major float array of w by h pixels; pixel (x, y) sits at x + y * w.
 */
namespace NaviModel.Watercolumn
{
    internal class FloatImage
    {
        public int w;
        public int h;
        public float[] pixels;

        public FloatImage(float[] pixels,int w, int h)
        {
            this.pixels = pixels;
            this.w = w;
            this.h = h;
        }

        internal float getPixel(int x, int y)
        {
            return pixels[x + y * w];
        }

        /// <summary>
        /// Returns the pixel's centre in [0, 1]; x = 0 with w = 200 gives u = 0.0025.
        /// </summary>
        internal void getPixelCenterUV(int x, int y, out double u, out double v)
        {
            u = ((double)x + 0.5) / (double)w;
            v = ((double)y + 0.5) / (double)h;
        }
    }
}
