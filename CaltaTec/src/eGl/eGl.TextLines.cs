/*
 * Turns a string into line strips that trace each letter's outline in 3D, for drawing text as
 * lines. The whole string is measured once with GDI+ to get its width, which alignment and margin
 * use to place the text. Each non-space character is then laid out alone as a flattened glyph path
 * at its measured advance. Each path point goes from GDI's y-down em space into scaled, slanted,
 * optionally mirrored local coordinates, and then is rotated about (x, y).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    public static partial class eGl
    {
        /// <summary>
        /// The outlines of a text's letters as line strips (one list of strips per letter, spaces left out), for
        /// drawing text as lines. The text lies in the plane z at x, y, turned by rotation_deg about z; the letters
        /// are height units high and lean so that their upright strokes make upAngle_deg with the baseline (90:
        /// upright); mirrored flips the text left to right. Alignment and margin place it as DrawString does.
        /// </summary>
        public static List<List<List<EVector3D>>> GetTextInLinestrips(string text, double x, double y, double z, double rotation_deg, double upAngle_deg,
            double height, double margin, xAlign xAlign, yAlign yAlign, bool mirrored)
        {
            var letters = new List<List<List<EVector3D>>>();
            if (string.IsNullOrEmpty(text))
                return letters;
            const float em = 100;
            var family = FontFamily.GenericSansSerif;
            // Font metrics are in design units, so the ascent is rescaled to the 100-pixel em;
            // scale then maps that ascent to height, e.g. an ascent of 90 and height 9 give scale
            // 0.1.
            float ascent = em * family.GetCellAscent(FontStyle.Regular) / family.GetEmHeight(FontStyle.Regular);
            double scale = height / ascent;
            using (var font = new Font(family, em, GraphicsUnit.Pixel))
            using (var probe = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(probe))
            {
                var format = StringFormat.GenericTypographic;
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                double w = g.MeasureString(text, font, PointF.Empty, format).Width * scale;
                // Centred, a 40-wide text gets x0 = -20.
                double x0 = xAlign == xAlign.Left ? margin : xAlign == xAlign.Right ? -margin - w : -w / 2;
                double y0 = yAlign == yAlign.Bottom ? margin : yAlign == yAlign.Top ? -margin - height : -height / 2;
                // When upAngle_deg is a multiple of 180, the sine is near zero and the cotangent
                // would be infinite, so no slant is used.
                double slant = Math.Abs(Math.Sin(upAngle_deg * Math.PI / 180)) < 1e-9 ? 0 : Math.Cos(upAngle_deg * Math.PI / 180) / Math.Sin(upAngle_deg * Math.PI / 180);
                double c = Math.Cos(rotation_deg * Math.PI / 180), s = Math.Sin(rotation_deg * Math.PI / 180);
                for (int i = 0; i < text.Length; i++)
                {
                    if (char.IsWhiteSpace(text[i]))
                        continue;
                    // Each letter sits at the measured width of the text before it, which agrees
                    // with the total width used for alignment.
                    float advance = i == 0 ? 0 : g.MeasureString(text.Substring(0, i), font, PointF.Empty, format).Width;
                    var strips = new List<List<EVector3D>>();
                    using (var path = new GraphicsPath())
                    {
                        path.AddString(text[i].ToString(), family, (int)FontStyle.Regular, em, new PointF(advance, 0), format);
                        path.Flatten();
                        // A glyph with no outline adds no entry, so the outer list can be shorter
                        // than the count of non-space characters.
                        if (path.PointCount == 0)
                            continue;
                        PointF[] pts = path.PathPoints;
                        byte[] types = path.PathTypes;
                        List<EVector3D> strip = null;
                        for (int k = 0; k < pts.Length; k++)
                        {
                            // GDI's y grows downward from the cell top; subtracting from the
                            // ascent puts the baseline at zero.
                            double ly = (ascent - pts[k].Y) * scale + y0;
                            // The shear grows with height above the text's bottom: at 45 degrees
                            // the slant is 1, so a point 5 up moves 5 right.
                            double lx = pts[k].X * scale + x0 + (ly - y0) * slant;
                            if (mirrored)
                                lx = -lx;
                            var p = new EVector3D(x + lx * c - ly * s, y + lx * s + ly * c, z);
                            // A subpath start opens a new strip; a closing point repeats the
                            // strip's first point so the outline is drawn as a closed loop.
                            if ((types[k] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start)
                            {
                                strip = new List<EVector3D>();
                                strips.Add(strip);
                            }
                            strip.Add(p);
                            if ((types[k] & (byte)PathPointType.CloseSubpath) != 0)
                                strip.Add(new EVector3D(strip[0]));
                        }
                    }
                    letters.Add(strips);
                }
            }
            return letters;
        }
    }
}
