/*
 * Draws a dial gauge for a live value and asks for a repaint whenever that value has changed since
 * the last paint. Min, Max and the linked value are edited through the dynamic grid and kept by
 * Serialize with defaults 0 and 10. Painting draws the scale arc, labelled ticks on a rounded step
 * and the needle. It also records the painted value in drawnval, which OnTimer compares with the
 * live one.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;
using System;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel.Dashboard
{
    /// <summary>
    /// Dial gauge, two columns by two rows: a 270 degree scale from Min (lower left) to Max (lower
    /// right) with about five ticks, and a needle at the clamped value, printed below the centre.
    /// </summary>
    class GaugeWidget : Widget
    {
        private LinkedDouble val = new LinkedDouble();
        private double min;
        private double max = 10;
        /// <summary>
        /// The value at the last paint; OnTimer uses it to tell whether the needle is stale.
        /// </summary>
        private double drawnval;

        /// <summary>
        /// Angles are measured counterclockwise from east, and the scale runs clockwise from 225
        /// degrees, so it ends at -45 degrees.
        /// </summary>
        private const double StartAngle_deg = 225;
        private const double Sweep_deg = 270;

        public GaugeWidget()
        {
            EModel.Name = "Gauge";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDoubleLiveDataLinked("Value", val, "", "Live value the needle shows");
            dgc.addDoubleWithXYUnit("Min", "min", 1);
            dgc.addDoubleWithXYUnit("Max", "max", 1);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.LinkedDouble(val, "Val", 0);
            ser.SerializeDouble(ref min, "Min", 0);
            ser.SerializeDouble(ref max, "Max", 10);
        }

        public override int Columns => 2;
        public override int Rows => 2;

        public override string asString()
        {
            return Geometry.formatSignificantDigits(val.val, 3);
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle rect, DrawParameters dp)
        {
            drawnval = val.val;
            // The dial takes 40% of the smaller side of the rectangle, and the font is 16% of the
            // radius.
            double radius = Math.Min(rect.Width, rect.Height) * 0.4;
            double cx = rect.CenterX, cy = rect.CenterY;
            var pen = gw.CreatePen(System.Drawing.Color.FromArgb(80, 80, 80));
            pen.Width = 3;
            var font = gw.CreateFont("Arial", 0.08 * radius * 2);

            // The scale as a chain of short chords, one per 5 degrees.
            for (double a = 0; a < Sweep_deg; a += 5)
            {
                EVector2D p0 = Point(cx, cy, radius, a);
                EVector2D p1 = Point(cx, cy, radius, Math.Min(a + 5, Sweep_deg));
                gw.DrawLine(pen, p0.x, p0.y, p1.x, p1.y);
            }

            int rounding;
            // The step is found from a fifth of the range. The first tick is the first multiple of
            // the step at or above min: min -3 with step 2 gives ceiling(-1.5) = -1, so the first
            // tick is at -2.
            double step = Geometry.FindNiceStep((max - min) / 5, out rounding);
            // The max > min test ends the loop at once for an empty or reversed range, where the
            // step would not move v towards max.
            for (double v = Math.Ceiling(min / step) * step; max > min && v <= max; v += step)
            {
                double a = (v - min) / (max - min) * Sweep_deg;
                EVector2D outer = Point(cx, cy, radius, a);
                EVector2D inner = Point(cx, cy, radius * 0.88, a);
                gw.DrawLine(pen, outer.x, outer.y, inner.x, inner.y);
                EVector2D label = Point(cx, cy, radius * 0.72, a);
                NMDashboardView.drawString(gw, font, dp.nameColor, label.x, label.y, 1, 1, v.ToString("F" + rounding));
            }

            // The needle is clamped into the range and sits at the scale start when the range is
            // empty; the printed value below stays unclamped.
            double value = max > min ? Geometry.limit(drawnval, min, max) : min;
            double needle = max > min ? (value - min) / (max - min) * Sweep_deg : 0;
            EVector2D tip = Point(cx, cy, radius * 0.9, needle);
            var needlePen = gw.CreatePen(System.Drawing.Color.OrangeRed);
            needlePen.Width = 4;
            gw.DrawLine(needlePen, cx, cy, tip.x, tip.y);

            NMDashboardView.drawString(gw, font, dp.valueColor, cx, cy + radius * 0.5, 1, 1, Geometry.formatSignificantDigits(drawnval, 3));
            NMDashboardView.drawString(gw, font, dp.nameColor, cx, rect.Top, 1, 0, EModel.Name);
        }

        /// <summary>
        /// The point at angle a (degrees along the scale from its start) on a circle of radius r;
        /// screen y grows downwards.
        /// </summary>
        private static EVector2D Point(double cx, double cy, double r, double a)
        {
            // At a = 0 the angle is 225 degrees, which puts the point at (cx - 0.707r, cy +
            // 0.707r), below and left of the centre. At a = 135 the point is straight above the
            // centre.
            double angle = (StartAngle_deg - a) * Math.PI / 180;
            return new EVector2D(cx + r * Math.Cos(angle), cy - r * Math.Sin(angle));
        }

        public override bool OnTimer(int ticks)
        {
            // A repaint is requested only when the live value differs from the one last drawn.
            return drawnval != val.val;
        }
    }
}
