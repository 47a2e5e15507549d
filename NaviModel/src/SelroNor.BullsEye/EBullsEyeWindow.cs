using System;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;

namespace SelroNor.BullsEye
{
    /// <summary>
    /// Draws a bull's eye: rings up to MaxValue around the centre and the target as a dot. In RumlineBearing
    /// mode the two inputs are a range and a bearing (deg, clockwise from forward); in Bubble mode they are X
    /// (starboard positive) and Y (forward positive). GreenAxisDirection and RotateEverything only turn the picture.
    /// </summary>
    public class BullsEyePainter
    {
        public enum BullsEyeMode { RumlineBearing, Bubble }
        /// <summary>Where the green (forward) axis points on the screen.</summary>
        public enum BullsEyeGreenAxisDirection { Up, Right, Down, Left }

        public BullsEyeMode Mode { get; set; } = BullsEyeMode.RumlineBearing;
        public BullsEyeGreenAxisDirection GreenAxisDirection { get; set; }
        public bool ShowColorAxes { get; set; } = true;
        public double RotateEverything { get; set; }
        public int MaxValue { get; set; } = 90;

        /// <summary>Target in forward/starboard units from the two inputs.</summary>
        void getTarget(double a, double b, out double starboard, out double forward)
        {
            if (Mode == BullsEyeMode.RumlineBearing)
            {
                starboard = a * Math.Sin(b * Math.PI / 180.0);
                forward = a * Math.Cos(b * Math.PI / 180.0);
            }
            else
            {
                starboard = a;
                forward = b;
            }
        }

        public void draw(GraphicsWrapper gw, double a, double b, bool valid)
        {
            gw.FillRectangle(gw.CreateBrush(Color.Black), 0, 0, gw.Width, gw.Height);
            double cx = gw.Width * 0.5, cy = gw.Height * 0.5;
            double R = Math.Max(1, Math.Min(gw.Width, gw.Height) * 0.5 - 20);
            double max = Math.Max(1, MaxValue);
            var font = gw.CreateFont("Arial", 11);
            var text = gw.CreateBrush(Color.White);
            var ring = gw.CreatePen(Color.Gray);
            for (int i = 1; i <= 4; i++)
            {
                double r = R * i / 4;
                gw.DrawEllipse(ring, cx - r, cy - r, 2 * r, 2 * r);
                gw.DrawString((max * i / 4).ToString("0.##"), font, text, cx + 2, cy - r, 0, 2);
            }
            // Screen angle of forward, clockwise from up.
            double up = (int)GreenAxisDirection * 90 + RotateEverything;
            Func<double, double, PointF> toScreen = (s, f) =>
            {
                double ang = up * Math.PI / 180.0;
                double x = s * Math.Cos(ang) + f * Math.Sin(ang);
                double y = -s * Math.Sin(ang) + f * Math.Cos(ang);
                return new PointF((float)(cx + x * R / max), (float)(cy - y * R / max));
            };
            if (ShowColorAxes)
            {
                var f0 = toScreen(0, -max); var f1 = toScreen(0, max);
                var s0 = toScreen(-max, 0); var s1 = toScreen(max, 0);
                gw.DrawLine(gw.CreatePen(Color.Green), f0.X, f0.Y, f1.X, f1.Y);
                gw.DrawLine(gw.CreatePen(Color.Red), s0.X, s0.Y, s1.X, s1.Y);
            }
            if (!valid || double.IsNaN(a) || double.IsNaN(b))
            {
                gw.DrawString("No data", font, gw.CreateBrush(Color.Red), cx, cy, 1, 1);
                return;
            }
            getTarget(a, b, out double st, out double fw);
            // A target beyond MaxValue is drawn on the outer ring, in its direction.
            double d = Math.Sqrt(st * st + fw * fw);
            if (d > max) { st *= max / d; fw *= max / d; }
            var p = toScreen(st, fw);
            gw.FillEllipse(gw.CreateBrush(Color.Yellow), p.X - 6, p.Y - 6, 12, 12);
            string label = Mode == BullsEyeMode.RumlineBearing ? a.ToString("0.00") + " / " + b.ToString("0.0") + "°" : "X " + a.ToString("0.00") + "  Y " + b.ToString("0.00");
            gw.DrawString(label, font, text, 4, gw.Height - 4, 0, 2);
        }
    }

    /// <summary>A dockable bull's eye; its two inputs are linked live values (range/bearing or X/Y).</summary>
    public class EBullsEyeWindow : EDockForm
    {
        public BullsEyePainter painter = new BullsEyePainter();
        LinkedDouble range, bearing;

        public EBullsEyeWindow(string caption) : base(null, caption)
        {
            TabText = caption;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public void SetRangeLiveDataHost(LinkedDouble v) { range = v; }
        public void SetBearingLiveDataHost(LinkedDouble v) { bearing = v; }

        protected override void OnPaint(PaintEventArgs e)
        {
            var gw = new FormGraphicsWrapper(e.Graphics, ClientRectangle);
            bool valid = range != null && bearing != null && range.valid && bearing.valid;
            painter.draw(gw, range?.getValue() ?? double.NaN, bearing?.getValue() ?? double.NaN, valid);
        }
    }
}
