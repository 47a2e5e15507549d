/*
 * Draws a horizontal battery gauge for one linked live double. The gauge is filled in proportion
 * to where the value sits between min and max, and its color depends on that level. The
 * constructor binds the value to a provider's named series, and onPaint reads it on each paint.
 * Serialize and GetDynamicGrid expose the link plus the min, max and header settings. With the
 * header on, the name sits above the battery and the percentage below; with it off, the battery
 * grows and the percentage is drawn inside it.
 */
using System;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Alvetro.Common.MGeometry;

namespace NaviModel.Dashboard
{
    internal class BatteryWidget : Widget
    {
        private LinkedDouble val = new LinkedDouble();
        private double min;
        private double max = 100.0;
        private bool _showHeader = true;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The second argument of each entry below matches a field name of this class, so keep
            // them in step when renaming fields.
            dgc.addDoubleLiveDataLinked("Value", val, "");
            dgc.addDouble("Min", "min", "", 1, "");
            dgc.addDouble("Max", "max", "", 1, "");
            dgc.addBool("Header", "_showHeader", "Show or hide header");
        }

        public override int Columns => 2;
        public override int Rows => 1;
        public BatteryWidget(ENMSelectable provider, string name, double min, double max)
        {
            this.min = min;
            this.max = max;

            val.setLink(provider, name);

            EModel.Name = name;
        }
        public BatteryWidget()
        {
            EModel.Name = "Battery";
        }
        public override bool OnTimer(int ticks)
        {
            return base.OnTimer(ticks);
        }
        public override string asString()
        {
            return "MMMMMM";
        }
        public override void onPaint(GraphicsWrapper gw, ERectangle rect, DrawParameters dp)
        {
            string p0 = "[";
            var nameRect = gw.MeasureString(p0, dp.namefont);
            double hbase = nameRect.y;

            // The body is 70% of the width at a 2:1 aspect; if that is taller than 30% of the
            // rect, the height is capped and the width shrinks to keep 2:1, e.g. a 200x100 rect
            // gives 140x70, capped to 60x30.
            double w = rect.Width * 0.7;
            double h = w * 0.5;
            double aspect = w / h;

            double maxH = rect.Height * 0.3;
            if (h > maxH)
            {
                h = maxH;
                w = h * aspect;
            }

            // Fraction of the min..max range, clamped to 0..1; with min 0, max 100 and value 35 it
            // is 0.35, drawn yellow as "35%". Green applies from 0.5 up, yellow below 0.5, red
            // below 0.2.
            double percent = (val.val - min) / (max - min);
            if (percent < 0) percent = 0;
            if (percent > 1) percent = 1;
            var c = CoreColors.Green;
            if (percent < 0.5) c = CoreColors.Yellow;
            if (percent < 0.2) c = CoreColors.Red;

            double offset = hbase * 0.5;

            var battRect = new ERectangle(rect.CenterX - w * 0.5, rect.CenterY - h * 0.5, w, h);
            string txt = Math.Round(100 * percent) + "%";

            if (_showHeader)
            {
                NMDashboardView.drawString(gw, dp.namefont, dp.nameColor, battRect.CenterX, battRect.Top - offset, 1, 2, EModel.Name);
                NMDashboardView.drawString(gw, dp.namefont, dp.nameColor, battRect.CenterX, battRect.Bottom + offset, 1, 0, txt);
            }
            else
            {
                // Without header text the body moves up and grows by one text height, taking the
                // space the labels would use.
                battRect.Top -= (hbase + offset) * 0.5;
                battRect.Height += hbase;
            }
            
            var battPen = gw.CreatePen(System.Drawing.Color.FromArgb(255, 150, 150, 150));
            // The border is 5% of the body width but never thinner than 1; the tip line uses the
            // same width.
            double borderWidth = battRect.Width * 0.05;
            if (borderWidth < 1) borderWidth = 1;
            battPen.Width = borderWidth;

            double tipWidth = borderWidth;
            double tipHW = battRect.Height * 0.3;
            double tipLeft = battRect.Right + tipWidth - 1;

            // The fill is inset by 1.2 border widths so it stays inside the outline, and its width
            // scales with the fraction, so 0 draws an empty shell.
            var insideRect = battRect.inflate(-borderWidth * 1.2);
            insideRect.Width = insideRect.Width * percent;
            gw.FillRectangle(gw.CreateBrush(c), insideRect.Left, insideRect.Top, insideRect.Width, insideRect.Height);

            gw.DrawRectangle(battPen, battRect.Left, battRect.Top, battRect.Width, battRect.Height);

            gw.DrawLine(battPen, tipLeft, battRect.CenterY - tipHW, tipLeft, battRect.CenterY + tipHW);

            if (!_showHeader)
            {
                NMDashboardView.drawString(gw, dp.namefont, dp.nameColor, battRect.CenterX, battRect.CenterY, 1, 1, txt);
            }
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Defaults here match the field initializers.
            ser.LinkedDouble(val, "LiveSeries", 0);
            ser.SerializeDouble(ref min, "Min", 0);
            ser.SerializeDouble(ref max, "Max", 100);
            ser.SerializeBool(ref _showHeader, "showHeader", true);
        }
    }
}
