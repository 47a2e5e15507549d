using System;

namespace Alvetro.Utils
{
    /// <summary>
    /// Axis aligned rectangle in drawing coordinates (y down): Left/Top corner plus size, with the
    /// layout helpers the drawings use to cut a rectangle into rows, cells and circles.
    /// </summary>
    public partial class ERectangle
    {
        public double Left, Top, Width, Height;

        public ERectangle(double x, double y, double w, double h)
        {
            Left = x; Top = y; Width = w; Height = h;
        }

        public double Right { get { return Left + Width; } }
        public double Bottom { get { return Top + Height; } }
        public double CenterX { get { return Left + Width * 0.5; } }
        public double CenterY { get { return Top + Height * 0.5; } }

        /// <summary>Grows by d on every side (a negative d shrinks).</summary>
        public ERectangle inflate(double d)
        {
            return new ERectangle(Left - d, Top - d, Width + 2 * d, Height + 2 * d);
        }

        /// <summary>A square of side d around the same centre.</summary>
        public ERectangle inflateTo(double d)
        {
            return new ERectangle(CenterX - d * 0.5, CenterY - d * 0.5, d, d);
        }

        /// <summary>A w x h rectangle around the same centre.</summary>
        public ERectangle inflateTo(double w, double h)
        {
            return new ERectangle(CenterX - w * 0.5, CenterY - h * 0.5, w, h);
        }

        /// <summary>Same centre and width, height h.</summary>
        public ERectangle inflateToHeight_(double h)
        {
            return new ERectangle(Left, CenterY - h * 0.5, Width, h);
        }

        public ERectangle offset(double dx, double dy)
        {
            return new ERectangle(Left + dx, Top + dy, Width, Height);
        }

        /// <summary>
        /// Cuts the rectangle left to right into cells of the given widths with gap between them;
        /// a width of -1 takes what the other cells and gaps leave (shared among all -1 cells).
        /// </summary>
        public ERectangle[] SplitHorizontal(double[] widths, double gap)
        {
            double fixedSum = 0; int rest = 0;
            foreach (double w in widths) { if (w < 0) rest++; else fixedSum += w; }
            double restW = rest > 0 ? Math.Max(0, (Width - fixedSum - gap * (widths.Length - 1)) / rest) : 0;
            var res = new ERectangle[widths.Length];
            double x = Left;
            for (int i = 0; i < widths.Length; i++)
            {
                double w = widths[i] < 0 ? restW : widths[i];
                res[i] = new ERectangle(x, Top, w, Height);
                x += w + gap;
            }
            return res;
        }

        /// <summary>Cuts the rectangle top to bottom into n rows of equal height with gap between them.</summary>
        public ERectangle[] SplitVertical(int n, double gap)
        {
            double h = (Height - gap * (n - 1)) / n;
            var res = new ERectangle[n];
            for (int i = 0; i < n; i++)
                res[i] = new ERectangle(Left, Top + i * (h + gap), Width, h);
            return res;
        }

        /// <summary>
        /// Two cells side by side (w1, w2, gap between; -1 takes the rest); when both have a width,
        /// the pair is centred in the rectangle.
        /// </summary>
        public void SplitInTwoHorizontal(double w1, double w2, double gap, out ERectangle r1, out ERectangle r2)
        {
            if (w1 < 0) w1 = Math.Max(0, Width - w2 - gap);
            if (w2 < 0) w2 = Math.Max(0, Width - w1 - gap);
            double x = Left + (Width - (w1 + gap + w2)) * 0.5;
            r1 = new ERectangle(x, Top, w1, Height);
            r2 = new ERectangle(x + w1 + gap, Top, w2, Height);
        }

        public override string ToString()
        {
            return Left + " " + Top + " " + Width + " " + Height;
        }
    }
}
