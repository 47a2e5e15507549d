/*
 * Shows a list of rows that each hold a title, a live value and a small time graph or histogram,
 * all drawn from plain data objects. Other code fills the data objects: GenericItem holds the
 * latest number or text and a timestamped history, and it can be written from any thread.
 * DataViewPainter walks the item list once per paint, splits each row into title, value and graph
 * columns, and asks each GenericItem for the part of its history inside the time window.
 * DataViewControl repaints every half second so graphs scroll even when no values arrive.
 * EDataViewWindow wraps the control in a dock window and adds or removes rows, forcing a redraw
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// One row of a data view: a title, and (DataViewItem/GenericItem) a value and a graph. A plain
    /// BaseItem is a text line (DataViewWindowNode.AddStaticStringData).
    /// </summary>
    public class BaseItem
    {
        public string itemTitle = "";
        /// <summary>False while the item's source gives no valid data: drawn greyed.</summary>
        public bool isValid = true;
        public Color titlecolor = Color.White;
        public Color valuecolor = Color.White;
        public Color graphColor = Color.White;
        /// <summary>
        /// Digits after the decimal point in ValueText; for example, 2 formats 3.14159 as "3.14".
        /// </summary>
        public int NumberOfDecimals = 2;
        /// <summary>
        /// When set, the graph and histogram use FixedMin..FixedMax as their vertical range instead
        /// of the min and max of the visible history.
        /// </summary>
        public bool FixedZoom;
        public double FixedMax;
        public double FixedMin;
        /// <summary>
        /// Histogram bar count; PaintGraph treats values below 1 as 1.
        /// </summary>
        public int NumOfBins = 20;

        /// <summary>
        /// Base rows keep no history, so there is nothing to clear.
        /// </summary>
        public virtual void Clear() { }
        public virtual string ValueText() { return ""; }
    }

    public class DataViewItem : BaseItem
    {
        public enum GraphType
        {
            none,
            graph,
            histogram,
        }

        public GraphType graphType = GraphType.graph;
    }

    /// <summary>
    /// A live value: the last number or text (set from any thread) and the numbers' history, kept
    /// for the painter's time window.
    /// </summary>
    public class GenericItem : DataViewItem
    {
        public string unit = "";
        readonly object sync = new object();
        /// <summary>
        /// Timestamps are UTC so the painter can compare them with DateTime.UtcNow without
        /// time-zone shifts; GetHistory trims the list on read, not on write.
        /// </summary>
        readonly List<KeyValuePair<DateTime, double>> history = new List<KeyValuePair<DateTime, double>>();
        string stringValue;
        /// <summary>
        /// NaN means no number has arrived yet, and ValueText shows "-" for it.
        /// </summary>
        double doubleValue = double.NaN;

        public double DoubleValue
        {
            get { return doubleValue; }
            set
            {
                // Every write of a number adds one history point, so a repeated value still makes
                // a new point on the graph.
                lock (sync)
                {
                    doubleValue = value;
                    // A new number hides any earlier text value, because ValueText prefers the
                    // text whenever it is non-null.
                    stringValue = null;
                    history.Add(new KeyValuePair<DateTime, double>(DateTime.UtcNow, value));
                }
            }
        }

        public string StringValue
        {
            get { return stringValue; }
            set { lock (sync) stringValue = value; }
        }

        public override void Clear()
        {
            lock (sync) history.Clear();
        }

        /// <summary>
        /// Text wins over the number. For example, with no text set, 12.345, NumberOfDecimals 1 and
        /// unit "m", the result is "12.3 m"; an empty unit adds no trailing space.
        /// </summary>
        public override string ValueText()
        {
            if (stringValue != null) return stringValue;
            if (double.IsNaN(doubleValue)) return "-";
            return doubleValue.ToString("F" + NumberOfDecimals) + (string.IsNullOrEmpty(unit) ? "" : " " + unit);
        }

        /// <summary>The values of the last seconds (older ones are dropped).</summary>
        public List<KeyValuePair<DateTime, double>> GetHistory(int seconds)
        {
            lock (sync)
            {
                DateTime from = DateTime.UtcNow.AddSeconds(-seconds);
                // Points older than the window are removed for good, so a later call with a longer
                // window cannot bring them back.
                history.RemoveAll(h => h.Key < from);
                // Returns a copy, so the painter can enumerate it outside the lock while other
                // threads keep adding values.
                return history.ToList();
            }
        }
    }

    /// <summary>
    /// Paints the items one row each: title | value | graph, split at TitleDividerPositionPct and
    /// GraphDividerPositionPct (percent of the width). Parts switched off (DrawTitle/DrawValue/DrawGraph)
    /// give their width to the next part.
    /// </summary>
    public class DataViewPainter
    {
        public List<BaseItem> items = new List<BaseItem>();
        public bool DrawTitle = true;
        public bool DrawValue = true;
        public bool DrawGraph = true;
        public double TitleDividerPositionPct = 33;
        public double GraphDividerPositionPct = 66;
        /// <summary>
        /// Length in seconds of both the history window and the graph's horizontal span.
        /// </summary>
        public int TimeWindowInterval = 60;

        public int ItemCount { get { return items.Count; } }

        public void Paint(Graphics g, Rectangle r, Font font)
        {
            g.Clear(Color.Black);
            if (items.Count == 0) return;
            // Rows share the height equally; for example, 300 px with 4 items gives 75 px per row.
            float rowh = (float)r.Height / items.Count;
            // With a width of 600 and the default 33/66 %, the title takes 0–198, the value takes
            // 198–396 and the graph takes 396–600. With DrawGraph off the value column stretches
            // to the full width, and with DrawValue off the graph starts at x1.
            float x1 = DrawTitle ? (float)(r.Width * TitleDividerPositionPct / 100) : 0;
            float x2 = DrawGraph ? (float)(r.Width * GraphDividerPositionPct / 100) : r.Width;
            if (!DrawValue) x2 = x1;
            for (int i = 0; i < items.Count; i++)
            {
                BaseItem it = items[i];
                float y = r.Top + i * rowh;
                using (var title = new SolidBrush(it.isValid ? it.titlecolor : Color.Gray))
                using (var value = new SolidBrush(it.isValid ? it.valuecolor : Color.Gray))
                {
                    // Plain BaseItem rows are text lines: they are always drawn, across the whole
                    // width, even when the title column is switched off.
                    if (DrawTitle || !(it is DataViewItem))
                        g.DrawString(it.itemTitle, font, title, new RectangleF(r.Left, y, it is DataViewItem ? x1 : r.Width, rowh));
                    if (DrawValue && it is DataViewItem)
                        g.DrawString(it.ValueText(), font, value, new RectangleF(r.Left + x1, y, x2 - x1, rowh));
                }
                var gi = it as GenericItem;
                // The graph is skipped when no more than 2 px are left for it; the rectangle is
                // inset by 2 px on top and bottom.
                if (DrawGraph && gi != null && gi.graphType != DataViewItem.GraphType.none && r.Width - x2 > 2)
                    PaintGraph(g, gi, new RectangleF(r.Left + x2, y + 2, r.Width - x2 - 2, rowh - 4));
            }
        }

        void PaintGraph(Graphics g, GenericItem it, RectangleF r)
        {
            var h = it.GetHistory(TimeWindowInterval);
            // At least two points are needed, for DrawLines and for a meaningful range.
            if (h.Count < 2 || r.Height < 2) return;
            double min = it.FixedZoom ? it.FixedMin : h.Min(p => p.Value);
            double max = it.FixedZoom ? it.FixedMax : h.Max(p => p.Value);
            // A flat range would divide by zero; for example, all values at 5 give the range 4..6,
            // so the line sits in the middle.
            if (max <= min) { max = min + 1; min -= 1; }
            using (var pen = new Pen(it.isValid ? it.graphColor : Color.Gray))
            {
                if (it.graphType == DataViewItem.GraphType.histogram)
                {
                    int bins = Math.Max(1, it.NumOfBins);
                    var cnt = new int[bins];
                    foreach (var p in h)
                        cnt[Math.Min(bins - 1, Math.Max(0, (int)((p.Value - min) / (max - min) * bins)))]++;
                    // Every point lands in some bin and there are at least two points, so top is
                    // at least 1 and the bar heights are relative to the fullest bin.
                    int top = cnt.Max();
                    float bw = r.Width / bins;
                    using (var b = new SolidBrush(pen.Color))
                        for (int i = 0; i < bins; i++)
                        {
                            float bh = r.Height * cnt[i] / top;
                            g.FillRectangle(b, r.Left + i * bw, r.Bottom - bh, Math.Max(1, bw - 1), bh);
                        }
                    return;
                }
                DateTime end = DateTime.UtcNow;
                var pts = h.Select(p => new PointF(
                    r.Right - (float)((end - p.Key).TotalSeconds / TimeWindowInterval * r.Width),
                    r.Bottom - (float)((Math.Min(max, Math.Max(min, p.Value)) - min) / (max - min) * r.Height))).ToArray();
                g.DrawLines(pen, pts);
            }
        }
    }

    /// <summary>The control showing a DataViewPainter; repaints on a timer so the graphs move.</summary>
    public class DataViewControl : UserControl
    {
        public DataViewPainter painter = new DataViewPainter();
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so Invalidate can be called directly.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 500 };

        public DataViewControl()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
            timer.Tick += (s, e) => Invalidate();
            timer.Start();
        }

        /// <summary>The menu the window's owner adds (e.g. "Add/Remove Live Data"): the control's context menu.</summary>
        public void SetParentContextmenuItems(ContextMenuStrip cms)
        {
            ContextMenuStrip = cms;
        }

        /// <summary>Re-lays out after items were added or removed.</summary>
        public void UpdateSize()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            painter.Paint(e.Graphics, ClientRectangle, Font);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed only on an explicit dispose, not from the finalizer path.
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A dock window with one DataViewControl (DataViewForm).</summary>
    public class EDataViewWindow : EDockForm
    {
        readonly DataViewControl control = new DataViewControl { Dock = DockStyle.Fill };

        public EDataViewWindow(string caption)
        {
            Text = caption;
            Controls.Add(control);
        }

        public DataViewControl GetDataViewCtrl() { return control; }
        public DataViewPainter painter { get { return control.painter; } }

        public int TimeWindowInterval
        {
            get { return painter.TimeWindowInterval; }
            // A window change redraws at once, without waiting for the next timer tick.
            set { painter.TimeWindowInterval = value; control.Invalidate(); }
        }

        public void SetDividers(double titlePct, double graphPct)
        {
            painter.TitleDividerPositionPct = titlePct;
            painter.GraphDividerPositionPct = graphPct;
            control.Invalidate();
        }

        /// <summary>A text row (none) or a row with value and graph/histogram.</summary>
        public BaseItem AddAnyItem(DataViewItem.GraphType type)
        {
            // The GraphType none creates a plain BaseItem, which the painter draws as a full-width
            // text line; every other type creates a GenericItem with that graph type.
            BaseItem item = type == DataViewItem.GraphType.none ? new BaseItem() : (BaseItem)new GenericItem { graphType = type };
            painter.items.Add(item);
            control.Invalidate();
            return item;
        }

        /// <summary>A live value row titled name.</summary>
        public GenericItem AddAnyItem(string name)
        {
            var item = new GenericItem { itemTitle = name };
            painter.items.Add(item);
            control.Invalidate();
            return item;
        }

        public void RemoveItem(BaseItem item)
        {
            painter.items.Remove(item);
            control.Invalidate();
        }
    }
}
