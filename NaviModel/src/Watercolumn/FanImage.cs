/*
 * Holds one ping's intensity image with its ping number, time, angle span and range; getPixel
 * reads the image at column x, row y.
 */
using System;

namespace NaviModel.Watercolumn
{
    internal class FanImage
    {
        public FloatImage image;
        public int pingno;
        public DateTime time;
        public double abeg;
        public double aend;
        public double range_m;

        public FanImage(float[] pixels, int w, int h, int pingno, double abeg, double aend, double range_m, DateTime time)
        {
            image = new FloatImage(pixels, w, h);
            this.pingno = pingno;
            this.time = time;
            this.abeg = abeg;
            this.aend = aend;
            this.range_m = range_m;
        }

        internal float getPixel(int x, int y)
        {
            return image.getPixel(x, y);
        }
    }
}
