/*
 * Paints one bar per histogram entry and lets the user drag two cursors to pick a value range.
 * SetHistogram and setCursorRange store state and call Invalidate. OnPaint maps values to pixels
 * through From, To and X. The mouse handlers turn pixels back into values through Value: a press
 * picks a cursor, a move drags it, and a release commits, each reporting through sender. low and
 * high are shared by painting, dragging and the percent figures, and NaN means a cursor that has
 * not been placed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace SelroNor
{
    /// <summary>
    /// Draws a histogram (counts per value) with two range cursors. With useRangeBars the user drags
    /// the cursor nearest to the mouse; sender then fires "RangeChanged" while dragging and
    /// "RangeChangedCommit" on release, with { low, high, percent below low, percent below high }
    /// (NaN for the cursor not moved in RangeChanged). Values are histogram values; labels show
    /// value * labelScale in xUnits.
    /// </summary>
    public class UserControlHistogramView : UserControl
    {
        /// <summary>What the histogram counts (kept for the owner; drawing is the same).</summary>
        public enum HistogramType { Depth, Neighbourscores }

        public HistogramType HistogramT { get; set; }
        public bool HidePointCount { get; set; }
        public bool UseManualRange { get; set; }
        /// <summary>The value range drawn when UseManualRange is set.</summary>
        public double MinRange { get; set; } = double.MaxValue;
        public double MaxRange { get; set; } = double.MinValue;
        public bool useRangeBars = true;
        public string xUnits = "";
        public double labelScale = 1;
        /// <summary>Text drawn top left; '|' starts a new line.</summary>
        public string customText;
        public Color paletteBorder = Color.Black;
        public float NoDataFontSize = 10;
        public readonly EventSender sender = new EventSender();

        private Histogram histogram;
        private double low = double.NaN, high = double.NaN;
        /// <summary>
        /// -1 when no drag is in progress, 0 while low is being moved, 1 while high is being moved.
        /// </summary>
        private int dragging = -1;
        /// <summary>
        /// Pixels left free on each side for the frame and the axis labels.
        /// </summary>
        private const int Margin_ = 20;

        public UserControlHistogramView()
        {
            // Every drag step calls Invalidate, so double buffering keeps those repeated repaints
            // from flickering.
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public void SetHistogram(Histogram h)
        {
            histogram = h;
            Invalidate();
        }

        /// <summary>The histogram with the cursors at low and high.</summary>
        public void SetHistogram(Histogram h, double low, double high)
        {
            histogram = h;
            // setCursorRange already calls Invalidate, so this overload needs no call of its own.
            setCursorRange(low, high);
        }

        public void setCursorRange(double low, double high)
        {
            this.low = low;
            this.high = high;
            Invalidate();
        }

        private bool Empty => histogram == null || histogram.IsEmpty;

        private double From => UseManualRange ? MinRange : (Empty ? 0 : histogram.MinRange);

        /// <summary>
        /// The upper end is one past the largest value, so the last value's one-unit-wide bar still
        /// fits inside the frame. For values 0..9, From is 0 and To is 10.
        /// </summary>
        private double To => UseManualRange ? MaxRange : (Empty ? 1 : histogram.MaxRange + 1);

        /// <summary>
        /// Linear map from value to pixel. With Width 240, From 0 and To 10 there are 200 drawable
        /// pixels, so value 5 lands at 20 + 0.5 * 200 = 120. The Math.Max keeps a zero span from
        /// dividing by zero.
        /// </summary>
        private float X(double v) => Margin_ + (float)((v - From) / Math.Max(1e-12, To - From) * (Width - 2 * Margin_));

        /// <summary>
        /// Inverse of X: with the same numbers, x = 120 gives 5. Math.Max(1, ...) avoids dividing
        /// by zero when the control is narrower than its two margins.
        /// </summary>
        private double Value(int x) => From + (x - Margin_) * (To - From) / Math.Max(1, Width - 2 * Margin_);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            if (Empty)
            {
                using (var f = new Font(Font.FontFamily, NoDataFontSize))
                    g.DrawString("No data", f, Brushes.Gray, Margin_, Margin_);
                return;
            }
            List<Histogram.Entry> data = histogram.GetData();
            // Taking at least 1 means a histogram whose counts are all zero draws flat bars
            // instead of dividing by zero.
            double maxCount = Math.Max(1, data.Max(k => (double)k.count));
            float bottom = Height - Margin_;
            // One value unit in pixels, but never under 1 px, so bars stay visible when many
            // values share the width.
            float barWidth = Math.Max(1, X(From + 1) - X(From));
            foreach (Histogram.Entry k in data)
            {
                float hgt = (float)(k.count / maxCount * (bottom - Margin_));
                // The range is inclusive at both ends. A cursor that is NaN sets no limit, so with
                // no cursors every bar is blue.
                bool inRange = (double.IsNaN(low) || k.value >= low) && (double.IsNaN(high) || k.value <= high);
                g.FillRectangle(inRange ? Brushes.SteelBlue : Brushes.LightGray, X(k.value), bottom - hgt, barWidth, hgt);
            }
            using (var border = new Pen(paletteBorder))
                g.DrawRectangle(border, Margin_, Margin_, Width - 2 * Margin_, bottom - Margin_);
            g.DrawString(Label(From), Font, Brushes.Black, Margin_, bottom + 2);
            string right = Label(To);
            // The right label is right-aligned by measuring its width.
            g.DrawString(right, Font, Brushes.Black, Width - Margin_ - g.MeasureString(right, Font).Width, bottom + 2);
            if (useRangeBars)
                foreach (double c in new[] { low, high }.Where(c => !double.IsNaN(c)))
                    g.DrawLine(Pens.Red, X(c), Margin_, X(c), bottom);
            var lines = new List<string>();
            if (!string.IsNullOrEmpty(customText))
                lines.AddRange(customText.Split('|'));
            if (!HidePointCount)
                lines.Add("Points: " + histogram.numValues());
            for (int i = 0; i < lines.Count; i++)
                g.DrawString(lines[i], Font, Brushes.Black, Margin_ + 4, Margin_ + 2 + i * Font.Height);
        }

        /// <summary>
        /// For example, value 250 with labelScale 0.01 and xUnits "m" gives "2.5 m". The invariant
        /// culture keeps the decimal point the same on every system.
        /// </summary>
        private string Label(double v) => (v * labelScale).ToString("G4", CultureInfo.InvariantCulture) + " " + xUnits;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!useRangeBars || Empty)
                return;
            double v = Value(e.X);
            // The cursor nearer to the mouse moves; one not yet placed counts as far away.
            double dl = double.IsNaN(low) ? double.MaxValue : Math.Abs(v - low);
            double dh = double.IsNaN(high) ? double.MaxValue : Math.Abs(v - high);
            // Ties, and the case where neither cursor is placed, go to low. With low 10 and high
            // 20, a press at 14 gives dl 4 and dh 6, so low moves.
            dragging = dl <= dh ? 0 : 1;
            // The chosen cursor jumps to the mouse at once, so a plain click also moves it.
            Drag(v);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging >= 0)
                Drag(Value(e.X));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (dragging < 0)
                return;
            dragging = -1;
            // The commit carries both cursor positions, unlike RangeChanged, which sends NaN for
            // the cursor not being dragged.
            sender.fire("RangeChangedCommit", new[] { low, high, Percent(low), Percent(high) });
        }

        private void Drag(double v)
        {
            // Cursors snap to whole values, matching the integer lookup in Percent.
            v = Math.Round(v);
            // A cursor cannot cross the other one. With high at 20, dragging low to 25 leaves low
            // at 20.
            if (dragging == 0)
                low = double.IsNaN(high) ? v : Math.Min(v, high);
            else
                high = double.IsNaN(low) ? v : Math.Max(v, low);
            Invalidate();
            sender.fire("RangeChanged", new[] { dragging == 0 ? low : double.NaN, dragging == 1 ? high : double.NaN, Percent(low), Percent(high) });
        }

        /// <summary>
        /// A cursor that is not placed reports NaN instead of a percentage.
        /// </summary>
        private double Percent(double v) => double.IsNaN(v) ? double.NaN : histogram.getPercentBelow((int)Math.Round(v));
    }
}
