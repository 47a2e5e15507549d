using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Alvetro.Utils;

namespace SelroNor
{
    /// <summary>
    /// Docked window showing one value as a left/right indicator (for example the distance off a
    /// line): a bar from the centre towards the side of the value's sign. The axis runs from
    /// -MaxValue to +MaxValue, or with DynamixAxis from minus to plus the largest magnitude seen,
    /// so the bar always fits.
    /// </summary>
    public class LeftRightIndicator : EDockForm
    {
        private readonly ESelectable owner;
        protected LeftRightIndicatorControl leftRightIndicatorControl1;

        public LeftRightIndicator(ESelectable owner)
        {
            this.owner = owner;
            leftRightIndicatorControl1 = new LeftRightIndicatorControl { Dock = DockStyle.Fill };
            Controls.Add(leftRightIndicatorControl1);
            ClientSize = new Size(300, 80);
        }

        public override ESelectable getOwner() => owner;

        public bool DynamixAxis
        {
            get => leftRightIndicatorControl1.DynamicAxis;
            set => leftRightIndicatorControl1.DynamicAxis = value;
        }

        public double MaxValue
        {
            get => leftRightIndicatorControl1.MaxValue;
            set => leftRightIndicatorControl1.MaxValue = value;
        }
    }

    /// <summary>
    /// The drawn indicator; it reads host every 200 ms and repaints.
    /// </summary>
    public class LeftRightIndicatorControl : Control
    {
        public IValueAndUnit host;
        public bool DynamicAxis = true;
        public double MaxValue = 10;

        private double largestSeen;
        private readonly Timer timer = new Timer { Interval = 200 };

        public LeftRightIndicatorControl()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
            timer.Tick += (s, e) => Invalidate();
            timer.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            int w = ClientSize.Width, h = ClientSize.Height, cx = w / 2;
            double value = host?.getValue() ?? double.NaN;
            bool valid = !double.IsNaN(value) && !double.IsInfinity(value);
            if (valid)
                largestSeen = Math.Max(largestSeen, Math.Abs(value));
            double axis = DynamicAxis ? largestSeen : MaxValue;
            if (axis <= 0)
                axis = 1;

            using (var pen = new Pen(Color.Gray))
            {
                g.DrawLine(pen, 0, h / 2, w, h / 2);
                g.DrawLine(pen, cx, 0, cx, h);
            }
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            using (var brush = new SolidBrush(Color.Gray))
            {
                string unit = host?.getUnit() ?? "";
                g.DrawString("-" + axis.ToString("0.##", CultureInfo.InvariantCulture), font, brush, 2, 2);
                var right = axis.ToString("0.##", CultureInfo.InvariantCulture);
                g.DrawString(right, font, brush, w - 2 - g.MeasureString(right, font).Width, 2);
                if (!valid)
                    return;
                // The bar is clipped to the window when a fixed axis is smaller than the value.
                int x = (int)Math.Round(cx + Math.Max(-1, Math.Min(1, value / axis)) * (cx - 2));
                using (var bar = new SolidBrush(Math.Abs(value) <= axis ? Color.LimeGreen : Color.Red))
                    g.FillRectangle(bar, Math.Min(cx, x), h / 4, Math.Abs(x - cx), h / 2);
                var text = value.ToString("0.00", CultureInfo.InvariantCulture) + " " + unit;
                using (var white = new SolidBrush(Color.White))
                    g.DrawString(text, font, white, cx - g.MeasureString(text, font).Width / 2, h - 16);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
