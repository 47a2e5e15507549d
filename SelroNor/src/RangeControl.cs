using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// A bar choosing a range (From..To) inside Minimum..Maximum: the part below the range is drawn in
    /// ColorL, the range in ColorC and the part above in ColorR. Dragging moves the nearer end (kept inside
    /// the bar and in order); rangeChanged is told each new range and may change it (ref).
    /// </summary>
    public class RangeControl : UserControl
    {
        public delegate void RangeChangedDel(ref double min, ref double max);

        public RangeChangedDel rangeChanged;

        public double Minimum = 0;
        public double Maximum = 512;
        public double From = 10;
        public double To = 20;
        public Color ColorL = Color.Gray;
        public Color ColorC = Color.Orange;
        public Color ColorR = Color.Gray;

        private int dragging = -1;

        public RangeControl()
        {
            DoubleBuffered = true;
            Height = 40;
        }

        private float toX(double v) => (float)((v - Minimum) / (Maximum - Minimum) * (ClientSize.Width - 1));

        private double toValue(int x) => Math.Round(Minimum + (double)x / Math.Max(1, ClientSize.Width - 1) * (Maximum - Minimum));

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int h = ClientSize.Height;
            float x0 = toX(From), x1 = toX(To);
            using (var l = new SolidBrush(ColorL))
            using (var c = new SolidBrush(ColorC))
            using (var r = new SolidBrush(ColorR))
            {
                e.Graphics.FillRectangle(l, 0, 0, x0, h);
                e.Graphics.FillRectangle(c, x0, 0, x1 - x0, h);
                e.Graphics.FillRectangle(r, x1, 0, ClientSize.Width - x1, h);
            }
            e.Graphics.DrawLine(Pens.Black, x0, 0, x0, h);
            e.Graphics.DrawLine(Pens.Black, x1, 0, x1, h);
            TextRenderer.DrawText(e.Graphics, From + " - " + To, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            dragging = Math.Abs(e.X - toX(From)) <= Math.Abs(e.X - toX(To)) ? 0 : 1;
            OnMouseMove(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging < 0)
                return;
            double v = Math.Max(Minimum, Math.Min(Maximum, toValue(e.X)));
            double min = dragging == 0 ? Math.Min(v, To) : From;
            double max = dragging == 1 ? Math.Max(v, From) : To;
            rangeChanged?.Invoke(ref min, ref max);
            From = min;
            To = max;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = -1;
        }
    }

    /// <summary>A window holding one RangeControl (rangeControl1) filling it.</summary>
    public class RangeForm : Form
    {
        public readonly RangeControl rangeControl1 = new RangeControl { Dock = DockStyle.Fill };

        public RangeForm()
        {
            Text = "Range";
            Height = 90;
            Controls.Add(rangeControl1);
        }
    }

    /// <summary>A test window of the RangeControl: the range chosen is shown in the title as it changes.</summary>
    public class RangeControlTestForm : RangeForm
    {
        public RangeControlTestForm()
        {
            Text = "Range control test";
            rangeControl1.rangeChanged = (ref double min, ref double max) => Text = "Range control test: " + min + " - " + max;
        }
    }
}
