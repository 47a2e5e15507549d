using System;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace Alvetro.Utils
{
    /// <summary>
    /// Finds the two side edges of a pipe in an image: in every row the strongest brightness
    /// step in the left half and in the right half, then a straight line x = a*y + b fitted
    /// through each side's points (least squares).
    /// </summary>
    public static partial class EdgeDetector
    {
        /// <summary>An edge line x = a*y + b in pixels of the image.</summary>
        public partial class edgeline
        {
            public double a, b;
            public bool valid;

            public double xAt(double y) { return a * y + b; }
        }

        /// <summary>The edges found in one image.</summary>
        public class EdgeEntry
        {
            public string file;
            public int width, height;
            public edgeline left, right;

            /// <summary>"file width height la lb ra rb" (invariant numbers; NaN for a side without an edge).</summary>
            public string toString()
            {
                Func<edgeline, string> f = l => l.valid
                    ? l.a.ToString("R", CultureInfo.InvariantCulture) + " " + l.b.ToString("R", CultureInfo.InvariantCulture)
                    : "NaN NaN";
                return Path.GetFileName(file) + " " + width + " " + height + " " + f(left) + " " + f(right);
            }
        }

        /// <summary>
        /// The edges of the image file; with saveDebugInfo the image is also saved as
        /// &lt;file&gt;.png with the edges drawn in (burnt) red.
        /// </summary>
        public static EdgeEntry burnEdgesToPipeImage(string fn, bool saveDebugInfo)
        {
            using (var bm = new Bitmap(fn))
            {
                var e = new EdgeEntry() { file = fn, width = bm.Width, height = bm.Height };
                findEdges(bm, out e.left, out e.right);
                if (saveDebugInfo)
                {
                    using (var copy = new Bitmap(bm))
                    {
                        using (var g = Graphics.FromImage(copy))
                        using (var pen = new Pen(Color.Red, 2))
                            foreach (var l in new[] { e.left, e.right })
                                if (l.valid) g.DrawLine(pen, (float)l.xAt(0), 0, (float)l.xAt(bm.Height - 1), bm.Height - 1);
                        copy.Save(fn + ".png", System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                return e;
            }
        }

        private static void findEdges(Bitmap bm, out edgeline left, out edgeline right)
        {
            int w = bm.Width, h = bm.Height;
            var gray = new double[w];
            // Per side: sums for the least-squares fit of x over y.
            double[] sy = new double[2], sx = new double[2], syy = new double[2], sxy = new double[2];
            int[] n = new int[2];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color c = bm.GetPixel(x, y);
                    gray[x] = 0.299 * c.R + 0.587 * c.G + 0.114 * c.B;
                }
                for (int side = 0; side < 2; side++)
                {
                    int x0 = side == 0 ? 1 : w / 2, x1 = side == 0 ? w / 2 : w - 1;
                    double best = 0;
                    int bx = -1;
                    for (int x = x0; x < x1; x++)
                    {
                        double d = Math.Abs(gray[x + 1] - gray[x - 1]);
                        if (d > best) { best = d; bx = x; }
                    }
                    // Steps of less than 10 grey levels are noise, not an edge.
                    if (bx < 0 || best < 10) continue;
                    sy[side] += y; sx[side] += bx; syy[side] += (double)y * y; sxy[side] += (double)y * bx; n[side]++;
                }
            }
            left = fit(n[0], sy[0], sx[0], syy[0], sxy[0]);
            right = fit(n[1], sy[1], sx[1], syy[1], sxy[1]);
        }

        private static edgeline fit(int n, double sy, double sx, double syy, double sxy)
        {
            var l = new edgeline();
            if (n < 2) return l;
            double den = n * syy - sy * sy;
            l.a = den == 0 ? 0 : (n * sxy - sy * sx) / den;
            l.b = (sx - l.a * sy) / n;
            l.valid = true;
            return l;
        }
    }
}
