using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    // The painter itself: lines of (x, y) points drawn into a GraphicsWrapper with a grid, tick labels from
    // the axes' numberFormatters, axis titles, caption and legend.
    public partial class GraphPainter
    {
        /// <summary>The colours a graph is drawn in (the program's theme fills them through an IColorHost).</summary>
        public class skin
        {
            public Color bgcolor = Color.Black, gridcolor = Color.FromArgb(70, 70, 70), textcolor = Color.White;
        }

        public interface IColorHost
        {
            void getGraphColors(skin s);
        }

        public enum LegendLocations { None, RightTop, RightBottom, LeftTop, LeftBottom }

        public partial class GraphLine
        {
            /// <summary>LINE: joined points; DASHED: joined with a dashed pen; POINTS: dots; CROSS: crosses; Both: line and dots;
            /// Bars: a bar from 0 to each point; Fill: the area between the line and 0; Line_Thick: a 3 px line;
            /// DrawHorizontalAndVertical: steps (each value held until the next point); withLabel (added to another type):
            /// the line's name written at its last point.</summary>
            public enum DrawType { LINE, DASHED, POINTS, CROSS, Both, Bars, Fill, Line_Thick, DrawHorizontalAndVertical, withLabel = 0x100, SYMBOLS_LINE = Both, LINE_AND_MOUSE_SNAP = LINE, SOLID = LINE, Line = LINE, Linear = LINE, full = LINE, drawPoints = POINTS, lineAndPoints = Both, Points = POINTS, points = POINTS, Dots = POINTS, AllPoints = POINTS, PointsAndLine = Both, LINES_W_DOT = Both }

            public List<EVector2D> pts = new List<EVector2D>();
            public DrawType drawType = DrawType.full;
            public string Name = "";
            public Color color = Color.White;
            public double penSize = 1;
            public bool visible = true;
            /// <summary>Diameter in pixels of the dots of drawPoints/lineAndPoints.</summary>
            public double drawTypeCircleSize = 4;
            /// <summary>When above 0, the oldest points are dropped to keep at most this many.</summary>
            public int maxSize;

            public GraphLine() { }
            public GraphLine(List<EVector2D> pts) { this.pts = pts; }
            public GraphLine(List<EVector2D> pts, Color color) : this(pts) { this.color = color; }
            public GraphLine(List<EVector2D> pts, Color color, string name) : this(pts, color) { Name = name ?? ""; }

            public void add(double x, double y) => add(new EVector2D(x, y));
            public void add(EVector2D p)
            {
                pts.Add(p);
                if (maxSize > 0 && pts.Count > maxSize) pts.RemoveRange(0, pts.Count - maxSize);
            }
            public void addRange(IEnumerable<EVector2D> p) { foreach (var q in p) add(q); }
            public void clear() => pts.Clear();
        }

        /// <summary>Plain decimal ticks at 1, 2 or 5 times a power of ten.</summary>
        public class defaultNumberFormatter : numberFormatter
        {
            protected int decimals;

            public override incrementer calcSpacingX(double min, double max, double width_px, double minSpacing_px)
            {
                double pxPerUnit = width_px / Math.Max(max - min, 1e-300);
                double step = Math.Pow(10, Math.Floor(Math.Log10(Math.Max(max - min, 1e-300))) - 3);
                while (step * pxPerUnit < minSpacing_px) step = nextNice(step);
                decimals = Math.Max(0, (int)-Math.Floor(Math.Log10(step) + 1e-9));
                return new incrementer(Math.Ceiling(min / step) * step, step);
            }

            public override string format_label(double v) => v.ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        /// <summary>Ticks of lengths in metres labelled in the project's XY unit.</summary>
        public class XYUnitFormatter : defaultNumberFormatter
        {
            public override string format_label(double v) => GlobalUnitScheme.GetXYValueText(v, decimals, false);
        }

        /// <summary>Ticks of depths/heights in metres labelled in the project's Z unit.</summary>
        public class ZUnitFormatter : defaultNumberFormatter
        {
            public override string format_label(double v) => GlobalUnitScheme.GetZValueText(v, decimals, false);
        }

        /// <summary>Ticks of KPs in kilometres labelled in the project's KP unit.</summary>
        public class KPUnitFormatter : defaultNumberFormatter
        {
            public override string format_label(double v) => GlobalUnitScheme.GetKPValueText(v, decimals, false);
        }

        public partial class dateTimeNumberFormatter
        {
            private readonly string fixedFormat;

            /// <summary>Labels all ticks with the given date/time format instead of the one that suits the step.</summary>
            public dateTimeNumberFormatter(DateTime reference, string format) : this(reference) { fixedFormat = format; }

            /// <summary>The time that value 0 stands for.</summary>
            public DateTime off => reference;
        }

        public List<GraphLine> lines = new List<GraphLine>();
        public numberFormatter xNumberFormat = new defaultNumberFormatter();
        public numberFormatter yNumberFormat = new defaultNumberFormatter();
        public string XLabel = "", YLabel = "", Caption = "";
        /// <summary>Y grows downwards (depths).</summary>
        public bool invertedY;
        /// <summary>0: grid lines across the plot; 1: tick marks at the axes only.</summary>
        public int gridstyle;
        public LegendLocations legendLocation = LegendLocations.None;
        public IColorHost colorhost;
        private bool whitePaper;

        /// <summary>How an axis is labelled: ShowLabel draws its title (XLabel).</summary>
        public class AxisSettings
        {
            public bool ShowLabel = true;
        }

        public AxisSettings XAxisSettings = new AxisSettings();

        /// <summary>
        /// The info tool: a trace line across the plot at this x (graph units) with each visible line's value
        /// there (the value of its point nearest in x); NaN: none. The graph control sets it from the mouse.
        /// </summary>
        public double infoToolX = double.NaN;
        private bool infoToolHidden;

        /// <summary>Stops drawing the info tool (e.g. while the graph is drawn for print) until ShowInfoTool.</summary>
        public void HideInfoTool() => infoToolHidden = true;
        public void ShowInfoTool() => infoToolHidden = false;

        public void addLine(GraphLine l) => lines.Add(l);
        public void removeLine(GraphLine l) => lines.Remove(l);

        /// <summary>Black on white (printing) instead of the screen colours.</summary>
        public void setWhitePaper(bool on) => whitePaper = on;

        public skin getSkin()
        {
            var s = new skin();
            if (whitePaper) { s.bgcolor = Color.White; s.gridcolor = Color.LightGray; s.textcolor = Color.Black; }
            else colorhost?.getGraphColors(s);
            return s;
        }

        /// <summary>
        /// Draws the graph over the whole surface. zoom_percent 100 shows all points; more shows the middle
        /// part of the data range magnified.
        /// </summary>
        public void draw(GraphicsWrapper gw, double zoom_percent)
        {
            var s = getSkin();
            gw.FillRectangle(gw.CreateBrush(s.bgcolor), 0, 0, gw.Width, gw.Height);
            var font = gw.CreateFont("Arial", 11);
            var text = gw.CreateBrush(s.textcolor);
            var plot = new ERectangle(60, Caption.Length > 0 ? 24 : 10, Math.Max(1, gw.Width - 70), 0);
            plot.Height = Math.Max(1, gw.Height - plot.Top - 34);
            if (Caption.Length > 0) gw.DrawString(Caption, font, text, gw.Width * 0.5, 4, 1, 0);
            if (XAxisSettings.ShowLabel) gw.DrawString(XLabel, font, text, plot.CenterX, gw.Height - 2, 1, 2);
            gw.DrawString(YLabel, font, text, 2, 2, 0, 0);

            var view = forcedViewSize ?? getFittedView();
            if (view == null) return;
            double x0 = view.xmin, x1 = view.xmax, y0 = view.ymin, y1 = view.ymax;
            Action<double, double, Action<double, double>> zoom = (a, b, set) =>
            {
                double c = (a + b) * 0.5, h = Math.Max((b - a) * 0.5, 1e-9) * 100.0 / Math.Max(zoom_percent, 1e-9);
                set(c - h, c + h);
            };
            zoom(x0, x1, (a, b) => { x0 = a; x1 = b; });
            zoom(y0, y1, (a, b) => { y0 = a; y1 = b; });
            Func<double, double> px = x => plot.Left + (x - x0) / (x1 - x0) * plot.Width;
            Func<double, double> py = y => invertedY ? plot.Top + (y - y0) / (y1 - y0) * plot.Height : plot.Bottom - (y - y0) / (y1 - y0) * plot.Height;
            lastTransform = new Transform(new EVector2D(px(0), py(0)), new EVector2D(plot.Width / (x1 - x0), 0),
                new EVector2D(0, (invertedY ? 1 : -1) * plot.Height / (y1 - y0)));

            var grid = gw.CreatePen(s.gridcolor);
            for (var i = xNumberFormat.calcSpacingX(x0, x1, plot.Width, 80); i.current <= x1; i.next())
            {
                double x = px(i.current);
                gw.DrawLine(grid, x, gridstyle == 1 ? plot.Bottom - 5 : plot.Top, x, plot.Bottom);
                gw.DrawString(xNumberFormat.format_label(i.current), font, text, x, plot.Bottom + 2, 1, 0);
            }
            for (var i = yNumberFormat.calcSpacingX(y0, y1, plot.Height, 30); i.current <= y1; i.next())
            {
                double y = py(i.current);
                gw.DrawLine(grid, plot.Left, y, gridstyle == 1 ? plot.Left + 5 : plot.Right, y);
                gw.DrawString(yNumberFormat.format_label(i.current), font, text, plot.Left - 3, y, 2, 1);
            }
            gw.DrawRectangle(grid, plot.Left, plot.Top, plot.Width, plot.Height);

            gw.SaveState();
            gw.DontDrawOutside(plot.Left, plot.Top, plot.Width, plot.Height);
            foreach (var l in lines.Where(l => l.visible))
            {
                var pts = l.pts.Where(p => p != null).Select(p => new EVector2D(px(p.x), py(p.y))).ToList();
                var t = l.drawType & ~GraphLine.DrawType.withLabel;
                var pen = gw.CreatePen(l.color);
                pen.Width = t == GraphLine.DrawType.Line_Thick ? Math.Max(3, l.penSize) : l.penSize;
                double d = l.drawTypeCircleSize, zero = Math.Max(plot.Top, Math.Min(plot.Bottom, py(0)));
                if (t == GraphLine.DrawType.Bars)
                    foreach (var p in pts) gw.DrawLine(pen, p.x, zero, p.x, p.y);
                if (t == GraphLine.DrawType.Fill && pts.Count > 1)
                {
                    var poly = new List<EVector2D>(pts) { new EVector2D(pts[pts.Count - 1].x, zero), new EVector2D(pts[0].x, zero) };
                    gw.FillPolygon(gw.CreateBrush(l.color), poly);
                }
                if (t == GraphLine.DrawType.DrawHorizontalAndVertical)
                {
                    var steps = new List<EVector2D>();
                    for (int k = 0; k < pts.Count; k++)
                    {
                        if (k > 0) steps.Add(new EVector2D(pts[k].x, pts[k - 1].y));
                        steps.Add(pts[k]);
                    }
                    gw.DrawLines(pen, steps);
                }
                if ((l.drawType & GraphLine.DrawType.withLabel) != 0 && pts.Count > 0)
                    gw.DrawString(l.Name, font, gw.CreateBrush(l.color), pts[pts.Count - 1].x + d, pts[pts.Count - 1].y, 0, 1);
                if (t == GraphLine.DrawType.LINE || t == GraphLine.DrawType.DASHED || t == GraphLine.DrawType.Both || t == GraphLine.DrawType.Line_Thick)
                {
                    if (t == GraphLine.DrawType.DASHED) pen.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    gw.DrawLines(pen, pts);
                }
                if (t == GraphLine.DrawType.POINTS || t == GraphLine.DrawType.Both)
                {
                    var b = gw.CreateBrush(l.color);
                    foreach (var p in pts) gw.FillEllipse(b, p.x - d * 0.5, p.y - d * 0.5, d, d);
                }
                if (t == GraphLine.DrawType.CROSS)
                    foreach (var p in pts)
                    {
                        gw.DrawLine(pen, p.x - d, p.y - d, p.x + d, p.y + d);
                        gw.DrawLine(pen, p.x - d, p.y + d, p.x + d, p.y - d);
                    }
            }
            if (!infoToolHidden && !double.IsNaN(infoToolX))
            {
                double tx = px(infoToolX), ty = plot.Top + 2;
                gw.DrawLine(gw.CreatePen(s.textcolor), tx, plot.Top, tx, plot.Bottom);
                gw.DrawString(xNumberFormat.format_label(infoToolX), font, text, tx + 4, ty, 0, 0);
                foreach (var l in lines.Where(l => l.visible))
                {
                    var p = l.pts.Where(q => q != null && !double.IsNaN(q.y)).OrderBy(q => Math.Abs(q.x - infoToolX)).FirstOrDefault();
                    if (p == null) continue;
                    ty += 16;
                    gw.DrawString(yNumberFormat.format_label(p.y), font, gw.CreateBrush(l.color), tx + 4, ty, 0, 0);
                }
            }
            gw.RestoreState();

            if (legendLocation == LegendLocations.None) return;
            var named = lines.Where(l => l.visible && !string.IsNullOrEmpty(l.Name)).ToList();
            bool right = legendLocation == LegendLocations.RightTop || legendLocation == LegendLocations.RightBottom;
            bool bottom = legendLocation == LegendLocations.RightBottom || legendLocation == LegendLocations.LeftBottom;
            for (int k = 0; k < named.Count; k++)
            {
                double y = bottom ? plot.Bottom - 8 - (named.Count - k) * 16 : plot.Top + 8 + k * 16;
                double x = right ? plot.Right - 150 : plot.Left + 8;
                gw.FillRectangle(gw.CreateBrush(named[k].color), x, y + 4, 12, 6);
                gw.DrawString(named[k].Name, font, text, x + 16, y, 0, 0);
            }
        }
    }
}
