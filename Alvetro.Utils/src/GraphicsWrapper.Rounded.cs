using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    // Rounded panels and centred labels of the program's overlays, touch widgets and histogram view.
    public abstract partial class GraphicsWrapper
    {
        /// <summary>Fills the rectangle with corners rounded to radius (at most half the shorter side).</summary>
        public void FillRectangleRounded(GraphicsBrush b, ERectangle r, double radius)
        {
            double rad = Math.Max(0, Math.Min(radius, Math.Min(r.Width, r.Height) * 0.5));
            var poly = new List<EVector2D>();
            // corner centres clockwise from top-left, each arc from its start angle over 90 degrees
            var corners = new[] { (r.Left + rad, r.Top + rad, 180.0), (r.Right - rad, r.Top + rad, 270.0),
                                  (r.Right - rad, r.Bottom - rad, 0.0), (r.Left + rad, r.Bottom - rad, 90.0) };
            foreach (var (cx, cy, a0) in corners)
                for (int k = 0; k <= 6; k++)
                {
                    double a = (a0 + k * 15) * Math.PI / 180;
                    poly.Add(new EVector2D(cx + rad * Math.Cos(a), cy + rad * Math.Sin(a)));
                }
            FillPolygon(b, poly);
        }

        /// <summary>Text centred on the point.</summary>
        public void DrawStringCentered(string s, GraphicsFont f, GraphicsBrush b, EVector2D p) => DrawString(s, f, b, p.x, p.y, 1, 1);
    }
}
