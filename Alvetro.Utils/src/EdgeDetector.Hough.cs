using System;

namespace Alvetro.Utils
{
    // The straight-line (Hough) map the pipe edge test form shows beside each image.
    public static partial class EdgeDetector
    {
        /// <summary>
        /// The Hough map of the image: 360 x 360, column = the angle in degrees of the line's normal
        /// (1,0) rotated counterclockwise, row = 180 + 180 * the line's distance from the image centre
        /// along that normal over half the image diagonal. Every pixel whose brightness step (central
        /// differences) is at least 10 grey levels votes for all lines through it, with its step size
        /// (in grey levels) when useMagnitude, else with 1. Pixels in the header rows, footer rows
        /// and side columns do not vote. pipeClip keeps only near-vertical lines (normal within 45
        /// degrees of horizontal), as a pipe's sides are in the pipe images.
        /// </summary>
        public static Pixels calculateHoughMap(Pixels p, bool useMagnitude, int header, int footer, int side, bool pipeClip)
        {
            const int size = 360;
            var res = new Pixels(size, size);
            var cos = new double[size];
            var sin = new double[size];
            for (int a = 0; a < size; a++)
            {
                cos[a] = Math.Cos(a * Math.PI / 180);
                sin[a] = Math.Sin(a * Math.PI / 180);
            }
            double cx = p.w * 0.5, cy = p.h * 0.5;
            double diag = Math.Sqrt((double)p.w * p.w + (double)p.h * p.h) * 0.5;
            for (int y = Math.Max(1, header); y < p.h - Math.Max(1, footer); y++)
                for (int x = Math.Max(1, side); x < p.w - Math.Max(1, side); x++)
                {
                    double gx = (p.getPixel(x + 1, y) - p.getPixel(x - 1, y)) / 257.0;
                    double gy = (p.getPixel(x, y + 1) - p.getPixel(x, y - 1)) / 257.0;
                    double mag = Math.Sqrt(gx * gx + gy * gy);
                    if (mag < 10) continue;
                    int vote = useMagnitude ? (int)Math.Round(mag) : 1;
                    for (int a = 0; a < size; a++)
                    {
                        if (pipeClip && Math.Abs(cos[a]) < Math.Sqrt(0.5)) continue;
                        double d = cos[a] * (x - cx) + sin[a] * (y - cy);
                        int row = Math.Min(size - 1, Math.Max(0, (int)Math.Round(d / diag * 180 + 180)));
                        res.setPixel(a, row, res.getPixel(a, row) + vote);
                    }
                }
            return res;
        }
    }
}
