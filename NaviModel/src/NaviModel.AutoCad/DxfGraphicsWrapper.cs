/*
 * Turns the drawing calls of a GraphicsWrapper into AutoCadDrawing polylines that pile up in acad.
 * Every shape is first reduced to a list of points by rectangle, ellipsePoints, a DxfPath's
 * figures or a flattened GraphicsPath. All of these end in addPolyline, which applies the current
 * transform and flips y. The transform is shared state: Rotate, Translate and Scale change it, and
 * SaveState and RestoreState push and pop it, so those calls must be paired as on a normal
 * Graphics. Pens, brushes and fonts only hold their settings and never change what is recorded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.AutoCad;

namespace NaviModel
{
    /// <summary>
    /// A drawing surface that records what is drawn as an AutoCAD drawing (acad, saved as DXF):
    /// lines, outlines, paths and filled shapes become polylines, in the surface's pixels with y
    /// pointing up (the pixel y negated), after the current translate, rotate and scale. Text is
    /// not recorded (the drawing has no text entities). The surface is 1600 x 900 pixels; callers
    /// scale acad to real units afterwards.
    /// </summary>
    public class DxfGraphicsWrapper : GraphicsWrapper
    {
        /// <summary>
        /// Entities are only ever appended and nothing here clears them, so one wrapper collects
        /// everything drawn through it.
        /// </summary>
        public AutoCadDrawing acad = new AutoCadDrawing();
        /// <summary>
        /// Starts as identity. System.Drawing's Matrix operations prepend by default, so each new
        /// Rotate, Translate or Scale acts on points before the ones already set, as Graphics
        /// transforms do.
        /// </summary>
        private Matrix transform = new Matrix();
        /// <summary>
        /// Holds clones, so later changes to transform do not alter a saved state.
        /// </summary>
        private readonly Stack<Matrix> states = new Stack<Matrix>();

        public DxfGraphicsWrapper() : base(1600, 900) { }

        class DxfBrush : GraphicsBrush
        {
            public override Color Color { get; set; } = Color.Black;
            public override double Width { get; set; }
            public override Brush Brush { get; set; }
            public override void SetLinearGradient(Point p1, Point p2, List<Color> vColors, List<float> vColorPosition) { }
        }

        class DxfPen : GraphicsPen
        {
            public override Color Color { get; set; } = Color.Black;
            public override LineCap LineEndType { get; set; }
            public override LineJoin LineJoinType { get; set; }
            public override DashStyle LineDashStyle { get; set; }
            public override double Width { get; set; } = 1;
        }

        class DxfFont : GraphicsFont
        {
            public DxfFont(string name, double height, bool strikeout, bool bold)
            {
                Name = name;
                Height = height;
                Strikeout = strikeout;
                Bold = bold;
            }
            public override string Name { get; }
            public override double Height { get; }
            public override bool Strikeout { get; }
            public override bool Bold { get; }
        }

        /// <summary>The figures of a path, each a list of points.</summary>
        class DxfPath : wGraphicsPath
        {
            /// <summary>
            /// Always holds at least one list, and the last list is the figure that AddLine and
            /// AddArc extend.
            /// </summary>
            public readonly List<List<EVector2D>> figures = new List<List<EVector2D>> { new List<EVector2D>() };

            List<EVector2D> current => figures[figures.Count - 1];

            public override void StartFigure()
            {
                // A new figure opens only when the current one has points, so repeated StartFigure
                // or CloseFigure calls leave no empty figures in between. A trailing empty figure
                // is dropped later, because addPolyline needs two points.
                if (current.Count > 0) figures.Add(new List<EVector2D>());
            }

            public override void CloseFigure()
            {
                // Closes the figure by repeating its first point; a one-point figure is left as it
                // is.
                if (current.Count > 1) current.Add(current[0]);
                StartFigure();
            }

            public override void AddArc(double x, double y, double w, double h, double startAngle, double sweepAngle)
            {
                // Arc points continue the current figure, so a line followed by an arc forms one
                // connected polyline.
                current.AddRange(ellipsePoints(x, y, w, h, startAngle, sweepAngle));
            }

            public override void AddLine(double x1, double y1, double x2, double y2)
            {
                current.Add(new EVector2D(x1, y1));
                current.Add(new EVector2D(x2, y2));
            }
        }

        /// <summary>Points on the ellipse in the box x, y, w, h from startAngle over sweepAngle (degrees).</summary>
        static List<EVector2D> ellipsePoints(double x, double y, double w, double h, double startAngle, double sweepAngle)
        {
            // One point per 10 degrees of sweep plus the end point, with at least two points. A
            // full 360 degrees gives 37 points, the last equal to the first, so the ellipse comes
            // out closed. A 5 degree arc gives only its two end points.
            int n = Math.Max(2, (int)(Math.Abs(sweepAngle) / 10) + 1);
            var v = new List<EVector2D>(n);
            for (int i = 0; i < n; i++)
            {
                double a = (startAngle + sweepAngle * i / (n - 1)) * Math.PI / 180.0;
                // The centre is x + w/2, y + h/2 and the radii are w/2 and h/2. Angle 0 is the
                // right edge, and positive angles go towards larger y, which is down in pixel
                // space.
                v.Add(new EVector2D(x + w * 0.5 * (1 + Math.Cos(a)), y + h * 0.5 * (1 + Math.Sin(a))));
            }
            return v;
        }

        void addPolyline(IEnumerable<EVector2D> points)
        {
            var pts = points.Select(p => new PointF((float)p.x, (float)p.y)).ToArray();
            // Fewer than two points make no entity, which covers empty figures and empty input.
            if (pts.Length < 2) return;
            transform.TransformPoints(pts);
            var pl = new AutoCadDrawing.Polyline();
            // Example: with only Translate(5, 0) set, pixel (10, 20) becomes (15, 20) and is
            // stored as (15, -20, 0).
            pl.m_vPoints = pts.Select(p => new EVector3D(p.X, -p.Y, 0)).ToList();
            acad.m_vEntities.Add(pl);
        }

        static List<EVector2D> rectangle(double x, double y, double w, double h)
        {
            // Five points, the last repeating the first, so the outline is closed.
            return new List<EVector2D> { new EVector2D(x, y), new EVector2D(x + w, y), new EVector2D(x + w, y + h), new EVector2D(x, y + h), new EVector2D(x, y) };
        }

        public override void SaveState() { states.Push(transform.Clone()); }
        /// <summary>
        /// A RestoreState with no matching SaveState keeps the current transform instead of
        /// throwing.
        /// </summary>
        public override void RestoreState() { if (states.Count > 0) transform = states.Pop(); }

        public override wGraphicsPath CreatePath() { return new DxfPath(); }
        /// <summary>
        /// The brush is ignored, so a fill is recorded as the same outlines that DrawPath gives.
        /// </summary>
        public override void FillPath(GraphicsBrush b, wGraphicsPath p) { DrawPath(null, p); }
        public override void DrawPath(GraphicsPen pen, wGraphicsPath p)
        {
            // Only paths from CreatePath can be passed here; the cast throws for any other
            // wGraphicsPath.
            foreach (var f in ((DxfPath)p).figures) addPolyline(f);
        }
        public override void DrawPath(GraphicsPen pen, GraphicsPath path)
        {
            // Flattening works on a clone so the caller's path keeps its curves; the clone is
            // disposed at the end.
            using (var copy = (GraphicsPath)path.Clone())
            {
                copy.Flatten();
                var pts = copy.PathPoints;
                var types = copy.PathTypes;
                var figure = new List<EVector2D>();
                for (int i = 0; i < pts.Length; i++)
                {
                    // A Start point begins a new subpath, so the figure gathered so far is written
                    // first.
                    if ((types[i] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start && figure.Count > 0)
                    {
                        addPolyline(figure);
                        figure = new List<EVector2D>();
                    }
                    figure.Add(new EVector2D(pts[i].X, pts[i].Y));
                    // A CloseSubpath flag repeats the figure's first point, so closed subpaths
                    // come out closed.
                    if ((types[i] & (byte)PathPointType.CloseSubpath) != 0 && figure.Count > 1)
                        figure.Add(figure[0]);
                }
                // Writes the last figure, because no later Start point triggers it.
                addPolyline(figure);
            }
        }
        public override void Rotate(double angleDeg) { transform.Rotate((float)angleDeg); }
        public override void Translate(double dx, double dy) { transform.Translate((float)dx, (float)dy); }
        public override void Scale(double dx, double dy) { transform.Scale((float)dx, (float)dy); }
        /// <summary>
        /// Clear and clipping record nothing, so shapes outside a clip area still appear in the
        /// drawing.
        /// </summary>
        public override void Clear(Color c) { }
        public override void DontDrawOutside(double x, double y, double w, double h) { }
        public override void DrawRectangle(GraphicsPen pen, double x, double y, double w, double h) { addPolyline(rectangle(x, y, w, h)); }
        public override void FillRectangle(GraphicsBrush b, double x, double y, double w, double h) { addPolyline(rectangle(x, y, w, h)); }
        public override void DrawEllipse(GraphicsPen pen, double x, double y, double w, double h) { addPolyline(ellipsePoints(x, y, w, h, 0, 360)); }
        public override void FillEllipse(GraphicsBrush b, double x, double y, double w, double h) { addPolyline(ellipsePoints(x, y, w, h, 0, 360)); }
        public override void DrawLine(GraphicsPen pen, double x0, double y0, double x1, double y1) { addPolyline(new[] { new EVector2D(x0, y0), new EVector2D(x1, y1) }); }
        public override void DrawLine(GraphicsPen pen, Point p1, Point p2) { DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y); }
        public override void DrawLines(GraphicsPen pen, IEnumerable<EVector2D> points) { addPolyline(points); }
        public override void DrawPolyline(GraphicsPen pen, List<double[]> xy) { addPolyline(xy.Select(p => new EVector2D(p[0], p[1]))); }
        public override void FillPolygon(GraphicsBrush b, IEnumerable<EVector2D> points)
        {
            var v = points.ToList();
            // Repeats the first point to close the ring. A single point stays single and is then
            // dropped by addPolyline.
            if (v.Count > 1) v.Add(v[0]);
            addPolyline(v);
        }
        public override void DrawString(string s, GraphicsFont f, GraphicsBrush b, double x, double y, int ax, int ay) { }
        public override EVector2D MeasureString(string text, GraphicsFont f)
        {
            // There are no font metrics here, so size is estimated: each character is 0.6 of the
            // height wide, and the height is 10 when no font is given. For example, "WWWWWWW" at
            // height 20 gives 84 by 20, and null text gives zero width.
            double h = f?.Height ?? 10;
            return new EVector2D((text ?? "").Length * h * 0.6, h);
        }
        public override GraphicsBrush CreateBrush(Color c) { return new DxfBrush { Color = c }; }
        public override GraphicsPen CreatePen(Color c) { return new DxfPen { Color = c }; }
        public override GraphicsFont CreateFont(string name, double height) { return new DxfFont(name, height, false, false); }
        public override GraphicsFont CreateFont(string name, double height, bool strikeout) { return new DxfFont(name, height, strikeout, false); }
        public override GraphicsFont CreateFont(string name, double height, bool strikeout, bool bold) { return new DxfFont(name, height, strikeout, bold); }
    }
}
