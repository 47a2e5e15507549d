using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    // The layout helpers the program's widgets use: take/cut a strip from a side, deflate a side,
    // split by a list of sizes, fit and align inside.
    public partial class ERectangle
    {
        public ERectangle() { }

        public ERectangle Clone() => new ERectangle(Left, Top, Width, Height);

        /// <summary>The top-left corner; setting it moves the rectangle.</summary>
        public EVector2D TopLeft
        {
            get { return new EVector2D(Left, Top); }
            set { Left = value.x; Top = value.y; }
        }

        /// <summary>Grows by dx left and right and by dy top and bottom (negative shrinks).</summary>
        public ERectangle inflate(double dx, double dy) => new ERectangle(Left - dx, Top - dy, Width + 2 * dx, Height + 2 * dy);
        public ERectangle deflate(double d) => inflate(-d);
        public ERectangle deflate(double dx, double dy) => inflate(-dx, -dy);
        /// <summary>Moves the bottom edge down by d (up when negative).</summary>
        public ERectangle inflateBot(double d) => new ERectangle(Left, Top, Width, Height + d);
        public ERectangle deflateLeft(double d) => new ERectangle(Left + d, Top, Width - d, Height);
        public ERectangle deflateRight(double d) => new ERectangle(Left, Top, Width - d, Height);
        public ERectangle deflateTop(double d) => new ERectangle(Left, Top + d, Width, Height - d);

        /// <summary>Same centre and height, width w.</summary>
        public ERectangle inflateToWidth_(double w) => new ERectangle(CenterX - w * 0.5, Top, w, Height);
        /// <summary>Sets the width to w around the same centre (changes this rectangle).</summary>
        public void inflateToWidth(double w) { Left = CenterX - w * 0.5; Width = w; }
        /// <summary>Sets the height to h around the same centre (changes this rectangle).</summary>
        public void inflateToHeight(double h) { Top = CenterY - h * 0.5; Height = h; }

        /// <summary>The strip of height h along the top (the rest is cutBottom/deflateTop).</summary>
        public ERectangle takeTop(double h) => new ERectangle(Left, Top, Width, h);
        public ERectangle takeBottom(double h) => new ERectangle(Left, Bottom - h, Width, h);
        public ERectangle takeLeft(double w) => new ERectangle(Left, Top, w, Height);
        public ERectangle takeRight(double w) => new ERectangle(Right - w, Top, w, Height);
        public ERectangle cutTop(double h) => takeTop(h);
        public ERectangle cutBottom(double h) => takeBottom(h);
        public ERectangle cutRight(double w) => takeRight(w);

        /// <summary>The largest rectangle with the image's aspect ratio centred inside this one.</summary>
        public ERectangle FitImageInside(double imgW, double imgH)
        {
            if (imgW <= 0 || imgH <= 0) return Clone();
            double s = Math.Min(Width / imgW, Height / imgH);
            return inflateTo(imgW * s, imgH * s);
        }

        /// <summary>r moved inside this rectangle: alignx/aligny 0/1/2 = left/centre/right and top/middle/bottom.</summary>
        public ERectangle alignInside(ERectangle r, int alignx, int aligny)
        {
            double x = alignx == 0 ? Left : alignx == 1 ? CenterX - r.Width * 0.5 : Right - r.Width;
            double y = aligny == 0 ? Top : aligny == 1 ? CenterY - r.Height * 0.5 : Bottom - r.Height;
            return new ERectangle(x, y, r.Width, r.Height);
        }

        public ERectangle[] SplitHorizontal(params double[] widths) => SplitHorizontal(widths, 0);
        /// <summary>Left to right into n cells of equal width with gap between them.</summary>
        public ERectangle[] SplitHorizontal(int n, double gap) => SplitHorizontal(Enumerable.Repeat(-1.0, n).ToArray(), gap);
        public ERectangle[] SplitHorizontal(List<double> widths, double gap = 0) => SplitHorizontal(widths.ToArray(), gap);
        public ERectangle[] SplitVertical(List<double> heights, double gap = 0) => SplitVertical(heights.ToArray(), gap);

        /// <summary>Top to bottom into rows of the given heights with gap between (-1 shares what is left).</summary>
        public ERectangle[] SplitVertical(double[] heights, double gap = 0)
        {
            var t = new ERectangle(Top, Left, Height, Width).SplitHorizontal(heights, gap);
            return t.Select(c => new ERectangle(Left, c.Left, Width, c.Width)).ToArray();
        }

        /// <summary>Rows: a first row of height h0 and n rows of height h each, gap apart (params form of the above).</summary>
        public ERectangle[] SplitVertical(double h0, params double[] more) => SplitVertical(new[] { h0 }.Concat(more).ToArray(), 0);

        /// <summary>Two rows (h1, h2, gap between; -1 takes the rest); when both have a height the pair is centred.</summary>
        public void SplitInTwoVertical(double h1, double h2, double gap, out ERectangle r1, out ERectangle r2)
        {
            new ERectangle(Top, Left, Height, Width).SplitInTwoHorizontal(h1, h2, gap, out var a, out var b);
            r1 = new ERectangle(Left, a.Left, Width, a.Width);
            r2 = new ERectangle(Left, b.Left, Width, b.Width);
        }

        /// <summary>Same centre, width and height times f.</summary>
        public ERectangle scale(double f) => new ERectangle(CenterX - Width * f * 0.5, CenterY - Height * f * 0.5, Width * f, Height * f);
    }
}
