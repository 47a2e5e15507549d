/*
 * Draws an attitude indicator: a circular dial with a filled horizon region set by roll and pitch,
 * yellow markers for target roll and pitch, heading pointers on the rim, and a three-row text
 * table of current and target values. The caller sets the public fields and then calls
 * DrawHorizon. That method first stores the dial rectangle in circlerect, which every drawing
 * helper reads, and then paints the layers in order so that later ones cover earlier ones. A NaN
 * heading or target heading hides its pointer and shows "-" in the table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;

namespace Alvetro.Utils
{
    public class HorizonDrawing
    {
        public double roll;
        public double rollTarget;
        public double pitch;
        public double pitchTarget;
        /// <summary>
        /// NaN means no heading is available; see isHeadingEnabled and isTargetHeadingEnabled.
        /// </summary>
        public double heading = double.NaN;
        public double headingTarget = double.NaN;

        public void DrawHorizon(GraphicsWrapper g, ERectangle r, GraphicsWrapper.GraphicsFont font)
        {
            // The first part, sized by the rectangle's height, becomes the dial and the second
            // part holds the text. inner is the dial shrunk by 20% of its height.
            ERectangle[] separated = r.SplitHorizontal(new double[] { r.Height, -1 }, r.Height * 0.2);
            circlerect = separated[0];
            ERectangle inner = circlerect.inflate(-circlerect.Height * 0.2);

            // circlerect must be assigned before these calls. The horizon fill is drawn first so
            // that the markers, circles and text stay visible on top of it.
            drawhorizon(g);
            drawTargetRollPitch(g);

            drawAimingCircles(g, inner);
            drawText(g, separated[1], font);
            drawHeading(g);
        }

        private bool isHeadingEnabled()
        {
            if (double.IsNaN(heading))
            {
                return false;
            }
            return true;
        }

        private bool isTargetHeadingEnabled()
        {
            if (double.IsNaN(headingTarget))
            {
                return false;
            }
            return true;
        }

        private void drawHeading(GraphicsWrapper g)
        {
            double xc = circlerect.CenterX;
            double yc = circlerect.CenterY;
            EVector2D vc = new EVector2D(xc, yc);
            if (isHeadingEnabled())
            {
                // Three direction vectors at the heading and 7 either side. Their y is negated so
                // that on-screen rotation goes the opposite way.
                EVector2D v0 = new EVector2D(heading - 7);
                EVector2D v1 = new EVector2D(heading);
                EVector2D v2 = new EVector2D(heading + 7);
                v0.y *= -1;
                v1.y *= -1;
                v2.y *= -1;
                // The tip sits on the rim and the two base corners 6 px inside it, so the white
                // pointer points outward from inside the dial.
                v0.scale(circlerect.Width * 0.5 - 6);
                v1.scale(circlerect.Width * 0.5);
                v2.scale(circlerect.Width * 0.5 - 6);
                v0.add(vc);
                v1.add(vc);
                v2.add(vc);
                g.FillPolygon(g.CreateBrush(Color.White), new EVector2D[] { v0, v1, v2 });
            }
            if (isTargetHeadingEnabled())
            {
                EVector2D v0 = new EVector2D(headingTarget - 5);
                EVector2D v1 = new EVector2D(headingTarget);
                EVector2D v2 = new EVector2D(headingTarget + 5);
                v0.y *= -1;
                v1.y *= -1;
                v2.y *= -1;
                // For the target the base corners sit 6 px outside the rim, so the yellow pointer
                // points inward from outside the dial.
                v0.scale(circlerect.Width * 0.5 + 6);
                v1.scale(circlerect.Width * 0.5);
                v2.scale(circlerect.Width * 0.5 + 6);
                v0.add(vc);
                v1.add(vc);
                v2.add(vc);
                g.FillPolygon(g.CreateBrush(Color.Yellow), new EVector2D[] { v0, v1, v2 });
            }
        }

        private void drawLevelBulp(GraphicsWrapper g, ERectangle inner, double rol, double pit)
        {
            // Roll moves the bubble sideways and pitch moves it vertically. Both use the same
            // two-stage scale, and the bubble diameter is 15% of the dial height.
            double dx_px = convertFromValueToPixelDelta(rol, inner.Width * 0.5, circlerect.Width * 0.5, 15, 90);
            double dy_px = convertFromValueToPixelDelta(pit, inner.Width * 0.5, circlerect.Width * 0.5, 15, 90);

            double diameter = 15 * circlerect.Height / 100.0;

            ERectangle r = circlerect.inflateTo(diameter);
            r = r.offset(dx_px, dy_px);
            g.FillCircle(g.CreateBrush(Color.White), r);
        }

        /// <summary>
        /// Piecewise linear mapping. Values within ±k1 scale linearly up to ±r1_px, and values
        /// beyond that move from r1_px toward r2_px as they go from k1 to k2. For example, with r1
        /// 40, r2 50, k1 15 and k2 90, the value 7.5 gives 20 and the value 52.5 gives alpha 0.5
        /// and so 45. Values past k2 keep extrapolating beyond r2_px.
        /// </summary>
        private static double convertFromValueToPixelDelta(double rol, double r1_px, double r2_px, double k1, double k2)
        {
            double dx_px = r1_px * rol / k1;

            if (rol > k1)
            {
                double alpha = (rol - k1) / (k2 - k1);
                dx_px = r1_px + alpha * (r2_px - r1_px);
            }
            if (rol < -k1)
            {
                double alpha = (-rol - k1) / (k2 - k1);
                dx_px = -r1_px - alpha * (r2_px - r1_px);
            }

            return dx_px;
        }

        private void drawAimingCircles(GraphicsWrapper g, ERectangle inner)
        {
            GraphicsWrapper.GraphicsPen p = g.CreatePen(Color.White);
            p.Width = 1;
            g.DrawEllipse(p, circlerect);
            g.FillCircle(g.CreateBrush(Color.White), circlerect.inflateTo(4));

            // This dot is moved up by the dial radius from inner's center, which places it at the
            // top of the rim.
            ERectangle r = inner.inflateTo(4);
            r = r.offset(0, -circlerect.Width * 0.5);
            g.FillCircle(g.CreateBrush(Color.White), r);
        }

        private void drawText(GraphicsWrapper g, ERectangle r, GraphicsWrapper.GraphicsFont f)
        {
            GraphicsWrapper.GraphicsBrush white = g.CreateBrush(Color.FromArgb(255, 255, 255));
            GraphicsWrapper.GraphicsBrush tcol = g.CreateBrush(Color.Yellow);
            ERectangle[] rr = r.SplitVertical(3, 1.0);
            // The column widths are in the ratio 16:37:37, which adds up to the full width: the
            // label, then the current value, then the target value.
            double s1 = r.Width * 16.0 / 90.0;
            double s2 = r.Width * 37.0 / 90.0;
            double s3 = r.Width * 37.0 / 90.0;
            double[] splits = new double[] { s1, s2, s3 };

            string srol = tostring(roll);
            string srolT = tostring(rollTarget);
            string spit = tostring(pitch);
            string spitT = tostring(pitchTarget);
            string shead = tostring(heading);
            string sheadT = tostring(headingTarget);
            drawRow(g, "H", shead, sheadT, rr[0], splits, white, tcol, f);
            drawRow(g, "P", spit, spitT, rr[1], splits, white, tcol, f);
            drawRow(g, "R", srol, srolT, rr[2], splits, white, tcol, f);
        }

        private string tostring(double d)
        {
            if (double.IsNaN(d))
            {
                return "-";
            }
            // "F0" rounds to a whole number with no decimals.
            return d.ToString("F0");
        }

        private void drawRow(GraphicsWrapper g, string s1, string s2, string s3, ERectangle r, double[] splits,
                             GraphicsWrapper.GraphicsBrush white,
                             GraphicsWrapper.GraphicsBrush tcol, GraphicsWrapper.GraphicsFont f)
        {
            ERectangle[] rr = r.SplitHorizontal(splits, 1);
            g.DrawStringCentered(s1, f, white, rr[0]);
            g.DrawStringCentered(s2, f, white, rr[1]);
            g.DrawStringCentered(s3, f, tcol, rr[2]);
        }

        private void drawhorizon(GraphicsWrapper g)
        {
            List<EVector2D> vcirc = new List<EVector2D>();
            // A 24-sided polygon approximating a circle at 90% of the dial radius, used as the
            // clipping outline.
            double radx = circlerect.Width * 0.5 * 0.9;
            int n = 24;
            for (int i = 0; i < n; i++)
            {
                double alpha = i * 2 * Math.PI / n;
                double x = Math.Cos(alpha) * radx;
                double y = Math.Sin(alpha) * radx;
                x += circlerect.CenterX + 0.5;
                y += circlerect.CenterY + 0.5;
                vcirc.Add(new EVector2D(x, y));
            }
            EVector2D e_roll = new EVector2D(roll);
            EVector2D n_roll = e_roll.hat();
            double y_pitch = pitch2dy_px(pitch);
            double delta = circlerect.Width * 0.5 * 1.1;
            double x0 = circlerect.CenterX;
            double y0 = circlerect.CenterY;
            EVector2D r0 = new EVector2D(x0, y0);
            // The quad spans ±1.1 dial radii along n_roll, so its horizon edge crosses the whole
            // clip circle. The edge is offset by the pitch along e_roll, and the quad extends 100
            // px further in that direction.
            EVector2D q0 = n_roll * -delta + e_roll * y_pitch + r0;
            EVector2D q1 = n_roll * delta + e_roll * y_pitch + r0;
            EVector2D q2 = n_roll * delta + e_roll * (y_pitch + 100) + r0;
            EVector2D q3 = n_roll * -delta + e_roll * (y_pitch + 100) + r0;
            List<EVector2D> vpoly = new List<EVector2D>();
            vpoly.Add(q0);
            vpoly.Add(q1);
            vpoly.Add(q2);
            vpoly.Add(q3);
            // The intersection can return several polygons, and each one is filled in the same
            // blue.
            List<List<EVector2D>> vpolys = Geometry.polygonIntersection(vcirc, vpoly);
            foreach (List<EVector2D> vv in vpolys)
            {
                g.FillPolygon(g.CreateBrush(Color.FromArgb(43, 158, 197)), vv);
            }
        }

        private ERectangle circlerect;

        private void drawTargetRollPitch(GraphicsWrapper g)
        {
            double x0 = circlerect.CenterX;
            double y0 = circlerect.CenterY;
            EVector2D v0 = new EVector2D(x0, y0);
            EVector2D v1 = new EVector2D(rollTarget);
            EVector2D n_roll = v1.hat();
            double r = circlerect.Width * 0.5;
            double dy = pitch2dy_px(pitchTarget);
            // Half the chord length at offset dy, reduced by 20% of the radius so the dots sit
            // inside the rim. For example, r 50 and dy 30 give sqrt(2500 - 900) - 10 = 30.
            // pitchTarget within ±90 keeps dy within r, so the square root stays real.
            double delta = Math.Sqrt(r * r - dy * dy) - r * 0.2;
            EVector2D p0 = n_roll * -delta + v1 * dy + v0;
            EVector2D p1 = n_roll * delta + v1 * dy + v0;
            ERectangle r2 = new ERectangle(p0.x, p0.y, 0, 0);
            r2 = r2.inflateTo(4);
            g.FillCircle(g.CreateBrush(Color.Yellow), r2);
            ERectangle r3 = new ERectangle(p1.x, p1.y, 0, 0);
            r3 = r3.inflateTo(4);
            g.FillCircle(g.CreateBrush(Color.Yellow), r3);
        }

        /// <summary>
        /// 90 maps to the dial radius. For example, a dial width of 100 and a pitch of 45 give 25
        /// px.
        /// </summary>
        private double pitch2dy_px(double pitch) { return circlerect.Width * 0.5 * pitch / 90.0; }
    }
}
