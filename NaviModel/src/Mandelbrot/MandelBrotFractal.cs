/*
 * Draws an interactive view of the Mandelbrot set in a dockable form. The view is a centre (s0,
 * t0) in the complex plane plus a scale s_per_px in plane units per pixel; a left-button drag
 * pans, the wheel zooms about the cursor, Tab cycles three render modes and Space toggles the
 * performance display. On each paint every pixel is mapped to a complex c, and its escape count
 * from Iterate picks a palette colour.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NaviModel.Mandelbrot
{
    public class MandelBrotFractal : ENMSelectable, FreeDrawGraphicsForm.IOwner
    {
        /// <summary>
        /// Adds a new view to the project and turns the performance display on.
        /// </summary>
        public static void s_onMandel()
        {
            new MandelBrotFractal().addToProject();
            FreeDrawGraphicsForm.showperformance = true;
        }

        private double s0;
        /// <summary>
        /// Starting scale: 800 pixels across span 4 units of the plane.
        /// </summary>
        private double s_per_px = 0.005;
        private double t0;

        private PaletteBridge palette = new PaletteBridge();
        protected FreeDrawGraphicsForm f;

        private int w;
        private int h;
        public Bitmap bm;
        /// <summary>
        /// int.MinValue marks that no drag is in progress.
        /// </summary>
        private int lastx = int.MinValue;
        private int lasty = int.MinValue;
        private int mode;

        public MandelBrotFractal()
        {
            // The iteration limit is one less than the length of the palette's colour array.
            palette.EModel.numColors = 50;
        }

        public override EDockForm getForm()
        {
            if (f == null)
                f = new FreeDrawGraphicsForm(this, WeifenLuo.WinFormsUI.Docking.DockState.Float);
            return f;
        }

        public void keydown(KeyEventArgs e)
        {
        }

        public void keydown(PreviewKeyDownEventArgs e)
        {
            if (e.KeyData == Keys.Space)
            {
                FreeDrawGraphicsForm.showperformance = !FreeDrawGraphicsForm.showperformance;
                invalidate();
            }

            if (e.KeyData == Keys.Tab)
            {
                mode++;
                // Wraps so mode stays 0, 1 or 2.
                if (mode == 3)
                    mode = 0;
                invalidate();
            }
        }

        public void mousedown(MouseEventArgs e)
        {
        }

        public void mouseup(MouseEventArgs e)
        {
        }

        public void mouseleave()
        {
        }

        public void mousemove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The first move of a drag only records the position, so the view does not jump.
                if (lastx == int.MinValue)
                {
                    lastx = e.X;
                    lasty = e.Y;
                }
                else
                {
                    int dx = e.X - lastx;
                    int dy = e.Y - lasty;
                    lastx = e.X;
                    lasty = e.Y;
                    // Subtracting makes the image follow the mouse: 10 pixels right at scale 0.005
                    // shifts the centre 0.05 left.
                    s0 -= dx * s_per_px;
                    t0 -= dy * s_per_px;
                    invalidate();
                }
            }
            else
            {
                // Moving without the left button resets the sentinel for the next drag.
                lastx = int.MinValue;
                lasty = int.MinValue;
            }
        }

        /// <summary>
        /// A positive delta zooms in by 1/1.1, otherwise out by 1.1; the centre moves toward the
        /// cursor point p0 by the same factor as the scale, so the point under the cursor stays
        /// put. With s0 0, scale 0.005 and the cursor 100 pixels right of centre, p0 is 0.5;
        /// zooming in gives s0 ≈ 0.045 and scale ≈ 0.004545, and 0.045 + 100 × 0.004545 ≈ 0.5.
        /// </summary>
        public void mousewheel(MouseEventArgs e)
        {
            double f = 1.1;
            if (e.Delta > 0)
                f = 1 / f;
            // Uses w and h stored by the last paint.
            double x0 = s0 + (e.X - w / 2) * s_per_px;
            double y0 = t0 + (e.Y - h / 2) * s_per_px;
            EVector2D p0 = new EVector2D(x0, y0);
            EVector2D p1 = new EVector2D(s0, t0);
            EVector2D p2 = (p1 - p0) * f + p0;
            s0 = p2.x;
            t0 = p2.y;

            s_per_px *= f;
            invalidate();
        }

        public unsafe void onPaint(GraphicsWrapper gw)
        {
            w = (int)gw.Width;
            h = (int)gw.Height;
            Graphics g = (gw as FormGraphicsWrapper)?.g;
            // Only a form-backed wrapper exposes a Graphics; otherwise nothing is drawn.
            if (g == null)
                return;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            // The bitmap is reallocated only when the size changes, and the old one is disposed
            // first.
            if (bm == null || bm.Width != w || bm.Height != h)
            {
                bm?.Dispose();
                bm = new Bitmap(w, h, PixelFormat.Format32bppRgb);
            }
            int[] colors = palette.getColors();
            if (colors == null)
                return;
            // Locked write-only; the paint methods fill it as 32-bit ints in row-major order.
            BitmapData bits = bm.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            int* pixels = (int*)bits.Scan0;

            if (mode == 0)
                doPixelPaint_serial(pixels, w, h, colors);
            if (mode == 1)
                doPixelPaint_parallel(pixels, w, h, colors);
            if (mode == 2)
                doPixelPaint_gpu(pixels, w, h, colors);

            // Must be unlocked before the bitmap can be drawn.
            bm.UnlockBits(bits);

            g.DrawImageUnscaled(bm, 0, 0);
            string desc = "";
            if (mode == 0)
                desc = "CPU (for loop)";
            if (mode == 1)
                desc = "Parallel.For";
            if (mode == 2)
                desc = "GPU";

            g.DrawString(desc, AlvetroFonts.getFont("Roboto", 14, false), Brushes.White, 0, 0);
        }

        private unsafe void doPixelPaint_serial(int* pixels, int w, int h, int[] colors)
        {
            int index = 0;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int px = x - w / 2;
                    int py = y - h / 2;
                    // The pixel's offset from the centre times the scale gives c; screen y grows
                    // downward, and so does the imaginary part.
                    int k = Iterate(new ComplexDouble(s0 + px * s_per_px, t0 + py * s_per_px), colors.Length - 1);
                    pixels[index++] = colors[k];
                }
        }

        private unsafe void doPixelPaint_parallel(int* pixels, int w, int h, int[] colors)
        {
            // Each pixel writes only its own slot x + y·w, the same row-major index the serial
            // loop reaches, so no two iterations share an output.
            Parallel.For(0, h, y =>
            {
                Parallel.For(0, w, x =>
                {
                    int px = x - w / 2;
                    int py = y - h / 2;
                    int k = Iterate(new ComplexDouble(s0 + px * s_per_px, t0 + py * s_per_px), colors.Length - 1);
                    pixels[x + y * w] = colors[k];
                });
            });
        }

        private unsafe void doPixelPaint_gpu(int* pixels, int w, int h, int[] colors)
        {
        }

        /// <summary>
        /// Escape-time count: z starts at 0 and repeats z ← z² + c, returning the first i with |z|²
        /// ≥ 4, else limit. For c = 1, z becomes 1 then 2, so it returns 1; c = 0 never escapes and
        /// gets the last colour.
        /// </summary>
        private static int Iterate(ComplexFloat c, int limit)
        {
            ComplexFloat z = new ComplexFloat(0, 0);
            for (int i = 0; i < limit; i++)
            {
                z = z * z + c;
                if (z.ModulusSquared >= 4)
                    return i;
            }
            return limit;
        }

        /// <summary>
        /// Double-precision twin, used by the pixel loops.
        /// </summary>
        private static int Iterate(ComplexDouble c, int limit)
        {
            ComplexDouble z = new ComplexDouble(0, 0);
            for (int i = 0; i < limit; i++)
            {
                z = z * z + c;
                if (z.ModulusSquared >= 4)
                    return i;
            }
            return limit;
        }

        public override bool OnTimer(int ticks)
        {
            invalidate();
            return false;
        }

        internal void invalidate()
        {
            f?.Invalidate();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // Adds the palette to the grid after the base entries.
            dgc.addClass(palette);
        }
    }

    /// <summary>
    /// Complex number A + Bi; multiplication follows (a+bi)(c+di) = (ac−bd) + (ad+bc)i.
    /// </summary>
    internal struct ComplexDouble
    {
        public double A, B;

        public ComplexDouble(double A, double B)
        {
            this.A = A;
            this.B = B;
        }

        public static ComplexDouble operator +(ComplexDouble x, ComplexDouble y)
        {
            return new ComplexDouble(x.A + y.A, x.B + y.B);
        }

        public static ComplexDouble operator *(ComplexDouble x, ComplexDouble y)
        {
            return new ComplexDouble(x.A * y.A - x.B * y.B, x.A * y.B + x.B * y.A);
        }

        /// <summary>
        /// The squared form avoids a square root in the escape test.
        /// </summary>
        public double ModulusSquared
        {
            get { return A * A + B * B; }
        }

        public double Modulus
        {
            get { return Math.Sqrt(ModulusSquared); }
        }
    }

    /// <summary>
    /// Single-precision counterpart of ComplexDouble.
    /// </summary>
    internal struct ComplexFloat
    {
        public float A, B;

        public ComplexFloat(float A, float B)
        {
            this.A = A;
            this.B = B;
        }

        public static ComplexFloat operator +(ComplexFloat x, ComplexFloat y)
        {
            return new ComplexFloat(x.A + y.A, x.B + y.B);
        }

        public static ComplexFloat operator *(ComplexFloat x, ComplexFloat y)
        {
            return new ComplexFloat(x.A * y.A - x.B * y.B, x.A * y.B + x.B * y.A);
        }

        public float ModulusSquared
        {
            get { return (A * A + B * B); }
        }

        public float Modulus
        {
            get { return (float)Math.Sqrt(ModulusSquared); }
        }
    }
}
