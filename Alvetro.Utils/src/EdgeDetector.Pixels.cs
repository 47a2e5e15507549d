using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Alvetro.Utils
{
    // Grey-level images the program's pipe and text finders work on.
    public static partial class EdgeDetector
    {
        /// <summary>The edge test on one image: its edges burnt into &lt;file&gt;.png.</summary>
        public static void burn2(string fn) => burnEdgesToPipeImage(fn, true);

        /// <summary>A w x h intensity image, 0 (black) .. 65535 (white).</summary>
        public class Pixels
        {
            public readonly int w, h;
            private readonly int[] v;

            public Pixels(int w, int h) { this.w = w; this.h = h; v = new int[w * h]; }

            public int getPixel(int x, int y) => v[y * w + x];
            public void setPixel(int x, int y, int value) => v[y * w + x] = value;

            /// <summary>A copy of the part at x, y of size w x h (clipped to the image).</summary>
            public Pixels getRect(int x, int y, int rw, int rh)
            {
                x = Math.Max(0, x); y = Math.Max(0, y);
                rw = Math.Max(0, Math.Min(rw, w - x)); rh = Math.Max(0, Math.Min(rh, h - y));
                var r = new Pixels(rw, rh);
                for (int yy = 0; yy < rh; yy++) Array.Copy(v, (y + yy) * w + x, r.v, yy * rw, rw);
                return r;
            }

            /// <summary>Grey image, 0..65535 mapped straight to black..white.</summary>
            public Bitmap getBitmap_linear() => toBitmap(q => Math.Max(0, Math.Min(255, q >> 8)));

            /// <summary>Grey image with the values spread evenly over black..white (grey = share of pixels below the value).</summary>
            public Bitmap getBitmap_histogram()
            {
                var sorted = (int[])v.Clone();
                Array.Sort(sorted);
                var below = new System.Collections.Generic.Dictionary<int, int>();
                for (int i = sorted.Length - 1; i >= 0; i--) below[sorted[i]] = i;
                return toBitmap(q => (int)(255L * below[q] / Math.Max(1, sorted.Length - 1)));
            }

            private Bitmap toBitmap(Func<int, int> grey)
            {
                var bm = new Bitmap(Math.Max(1, w), Math.Max(1, h), PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int g = grey(v[y * w + x]);
                        bm.SetPixel(x, y, Color.FromArgb(g, g, g));
                    }
                return bm;
            }
        }

        public partial class edgeline
        {
            /// <summary>The row the centre-relative positions count from (findEdges sets the image's middle row).</summary>
            public double centery;

            /// <summary>Pixels of x per pixel of y (the slope).</summary>
            public double dxdy => a;
            /// <summary>x of the edge on the centre row.</summary>
            public double centerx => xAt(centery);
            /// <summary>x of the edge y rows below the centre row (above when negative).</summary>
            public int getx(int y) => (int)Math.Round(xAt(centery + y));
        }

        /// <summary>
        /// The pipe's side edges in the image file, with x given for an image w pixels wide (the file's own width
        /// unless scaled) and rows counted from the middle row.
        /// </summary>
        public static void findEdges(string fn, out edgeline left, out edgeline right, int w)
        {
            using (var bm = new Bitmap(fn))
            {
                findEdges(bm, out left, out right);
                double k = w > 0 ? (double)w / bm.Width : 1;
                foreach (var l in new[] { left, right })
                {
                    l.a *= k; l.b *= k;
                    l.centery = bm.Height / 2;
                }
            }
        }

        /// <summary>
        /// The intensity (mean of red, green and blue, scaled to 0..65535) of the bitmap, leaving out header
        /// rows at the top, footer rows at the bottom and side columns at both sides.
        /// </summary>
        public static Pixels getIntensityMap(Bitmap bm, int header, int footer, int side)
        {
            int w = Math.Max(0, bm.Width - 2 * side), h = Math.Max(0, bm.Height - header - footer);
            var res = new Pixels(w, h);
            if (w == 0 || h == 0) return res;
            var data = bm.LockBits(new Rectangle(side, header, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new int[w];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, w);
                    for (int x = 0; x < w; x++)
                    {
                        int c = row[x];
                        res.setPixel(x, y, (((c >> 16) & 255) + ((c >> 8) & 255) + (c & 255)) * 257 / 3);
                    }
                }
            }
            finally { bm.UnlockBits(data); }
            return res;
        }

        /// <summary>Box blur: each pixel the mean of the (2r+1) x (2r+1) square around it (clipped at the borders).</summary>
        public static Pixels smooth(Pixels p, int r)
        {
            if (r <= 0) return p.getRect(0, 0, p.w, p.h);
            var tmp = new Pixels(p.w, p.h);
            var res = new Pixels(p.w, p.h);
            for (int y = 0; y < p.h; y++)
                for (int x = 0; x < p.w; x++)
                {
                    long s = 0; int n = 0;
                    for (int xx = Math.Max(0, x - r); xx <= Math.Min(p.w - 1, x + r); xx++) { s += p.getPixel(xx, y); n++; }
                    tmp.setPixel(x, y, (int)(s / n));
                }
            for (int y = 0; y < p.h; y++)
                for (int x = 0; x < p.w; x++)
                {
                    long s = 0; int n = 0;
                    for (int yy = Math.Max(0, y - r); yy <= Math.Min(p.h - 1, y + r); yy++) { s += tmp.getPixel(x, yy); n++; }
                    res.setPixel(x, y, (int)(s / n));
                }
            return res;
        }
    }
}
