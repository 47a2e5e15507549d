using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    // The drawing calls the program's widgets make on a GraphicsWrapper, built on its primitives
    // (FormGraphicsWrapper adds bitmaps and font metrics of the screen font).
    public abstract partial class GraphicsWrapper
    {
        public void FillRectangle(GraphicsBrush b, ERectangle rect) => FillRectangle(b, rect.Left, rect.Top, rect.Width, rect.Height);
        public void FillEllipse(GraphicsBrush b, ERectangle rect) => FillEllipse(b, rect.Left, rect.Top, rect.Width, rect.Height);
        public void DrawString(string s, GraphicsFont f, GraphicsBrush b, double x, double y, int ax) => DrawString(s, f, b, x, y, ax, 0);
        public void DrawPolyline(GraphicsPen pen, List<EVector2D> pts) => DrawLines(pen, pts);

        /// <summary>Width and height of the text in whole pixels, rounded up.</summary>
        public MeasureStringMetrics MeasureStringBetter(string s, GraphicsFont f)
        {
            EVector2DSize(MeasureString(s, f), out int w, out int h);
            return new MeasureStringMetrics { w = w, h = h };
        }

        private static void EVector2DSize(Alvetro.Common.MGeometry.EVector2D v, out int w, out int h) { w = (int)Math.Ceiling(v.x); h = (int)Math.Ceiling(v.y); }

        /// <summary>The text centred in rect (margin kept free left and right), nothing drawn outside rect.</summary>
        public void DrawStringCenteredClipped(string s, GraphicsFont f, GraphicsBrush b, ERectangle rect, double margin = 0)
        {
            SaveState();
            DontDrawOutside(rect.Left + margin, rect.Top, Math.Max(0, rect.Width - 2 * margin), rect.Height);
            DrawString(s, f, b, rect.CenterX, rect.CenterY, 1, 1);
            RestoreState();
        }

        /// <summary>The text left aligned margin into rect, vertically centred, nothing drawn outside rect.</summary>
        public void DrawStringLeftClipped(string s, GraphicsFont f, GraphicsBrush b, ERectangle rect, double margin = 0)
        {
            SaveState();
            DontDrawOutside(rect.Left, rect.Top, rect.Width, rect.Height);
            DrawString(s, f, b, rect.Left + margin, rect.CenterY, 0, 1);
            RestoreState();
        }

        /// <summary>A vertical fade from the top colour to the bottom colour (32 bands).</summary>
        public void FillRectangleFadedVertical(ERectangle rect, Color top, Color bottom)
        {
            const int n = 32;
            double h = rect.Height / n;
            for (int i = 0; i < n; i++)
            {
                double t = (i + 0.5) / n;
                Func<int, int, int> mix = (a, c) => (int)Math.Round(a + (c - a) * t);
                var c2 = Color.FromArgb(mix(top.A, bottom.A), mix(top.R, bottom.R), mix(top.G, bottom.G), mix(top.B, bottom.B));
                FillRectangle(CreateBrush(c2), rect.Left, rect.Top + i * h, rect.Width, h + 0.5);
            }
        }

        /// <summary>Starts a named layer for what follows (null: back to no layer). Surfaces without layers (the screen) ignore it.</summary>
        public virtual void setLayer(string name = null) { }

        /// <summary>The bitmap scaled into rect.</summary>
        public virtual void DrawBitmap(Bitmap bm, ERectangle rect)
        {
            throw new NotSupportedException(GetType().Name + " draws no bitmaps");
        }

        /// <summary>Where the font's capitals and lines sit (see FontMetrics).</summary>
        public virtual FontMetrics getFontMetrics(GraphicsFont f)
        {
            throw new NotSupportedException(GetType().Name + " measures no fonts");
        }
    }

    public partial class FormGraphicsWrapper
    {
        /// <summary>The text painter used for font metrics (the program shares one between wrappers); the plain one when unset.</summary>
        public EFormsTextPainter textRenderer;

        public override void DrawBitmap(Bitmap bm, ERectangle rect)
        {
            g.DrawImage(bm, (float)rect.Left, (float)rect.Top, (float)rect.Width, (float)rect.Height);
        }

        public override FontMetrics getFontMetrics(GraphicsFont f)
        {
            Font font = ((FormFont)f).f;
            return textRenderer != null ? textRenderer.getFontMetrics(font, g) : FontMetricsCache.getFontMetrics(font, g);
        }
    }
}
