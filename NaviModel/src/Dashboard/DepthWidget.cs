/*
 * Draws a vertical scale from min to max, with values growing downward, labelled ticks and a
 * triangular pointer at the current value of a linked live double. Layout is derived from the
 * widget height: the scale is shortened, and the tick length, pointer size and font are fixed
 * fractions of the scale height. OnTimer asks for a repaint only when the value changes.
 */
using SelroNor;
using Alvetro.Utils;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Drawing;
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;
using System;
using System.Collections.Generic;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel.Dashboard
{
    class DepthWidget : Widget
    {
        private LinkedDouble val = new LinkedDouble();
        private double min;
        private double max=1;
        
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDoubleLiveDataLinked("Value", val, "deg");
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
        public override int Columns => 1;
        public override int Rows => 2;

        public override string asString()
        {
            return "XXXX";
        }
        public override void onPaint(GraphicsWrapper gw, ERectangle widgetrect, DrawParameters dp)
        {
            // The value is limited to min..max so the pointer stays on the scale.
            double value = Geometry.limit(val.val,min,max);

            double dot_radius_at_1m = 92;
            double step_width_at_1m = 40;
            double aspect = 25;

            // sz is 92% of the height, and inflating by sz minus the height shrinks the rect; e.g.
            // height 200 gives inflate(-16).
            double sz = widgetrect.Height * dot_radius_at_1m * 0.01;
            ERectangle rect = widgetrect.inflate(sz - widgetrect.Height);

            // This works out to 0.05625 of the scale height, e.g. 11.25 at 200; the pointer's half
            // height is 80% of that.
            double dotradius = 45.0 * aspect * rect.Height * 0.001 / 20;
            double dotushape = dotradius * 0.8;



            var pen = gw.CreatePen(System.Drawing.Color.FromArgb(80, 80, 80));
            pen.Width = 3;
            // Tick length is 4% of the scale height, and labels use a font 5% of it.
            double stepwidth = rect.Height * step_width_at_1m * 0.001;

            double x = rect.CenterX;

            var textFont = gw.CreateFont("Arial", 0.05 * rect.Height);

            var textFont2 = textFont;

            int rounding;
            // The step aims at about five intervals, and the scale ends are pushed out to step
            // multiples. If step is 2 for 0..10, then wmin is 0, wmax is 10 and n is 5, giving six
            // ticks labelled with rounding decimals.
            double step = Geometry.FindNiceStep((max - min) / 5, out rounding);

            double wmin = Math.Floor(min / step) * step;
            double wmax = Math.Ceiling(max / step) * step;

            int n = (int)((wmax - wmin) / step);
            // H is pixels per unit; wmin sits at rect.Top, so larger values are drawn lower.
            double H = rect.Height / (wmax - wmin);
            gw.DrawLine(pen, x, rect.Top, x, rect.Bottom);
            for (int i = 0; i <= n; i++)
            {
                double v = wmin + i * step;
                // convert back to dimensions in the rect
                double v2 = rect.Top + (v - wmin) * H;
                gw.DrawLine(pen, x, v2, x + stepwidth, v2);

                NMDashboardView.drawString(gw, textFont, dp.nameColor, x + stepwidth, v2, 0, 1, v.ToString("F" + rounding));
            }

            double thresholdHeight = rect.Top + (value - wmin) * (H);
            // A triangle with its tip on the scale line and its base to the left, filled with the
            // dot brush; the value text, with one decimal, is placed at its left edge.
            List<EVector2D> shap = new List<EVector2D>();
            shap.Add(new EVector2D(-dotradius+x, -dotushape + thresholdHeight));
            shap.Add(new EVector2D(0+x, 0 + thresholdHeight));
            shap.Add(new EVector2D(-dotradius+x, dotushape + thresholdHeight));
            
            gw.FillPolygon(dp.dotbrush, shap);
            string str = value.ToString("F1");
            

            NMDashboardView.drawString(gw, textFont2, dp.nameColor, x - dotradius, thresholdHeight, 2, 1, str);

            
        }

        public override bool OnTimer(int ticks)
        {
            // True only when DirtyCheck, keyed on this widget and "tt", sees val.val change.
            return DirtyCheck.begin(this, "tt").add(val.val).isDirty();
        }
    }
}
