/*
 * Drawing API for plots and instruments, plus a System.Drawing implementation of it. The abstract
 * wrapper hands out its own brush, pen, font and path objects, and the drawing calls accept only
 * objects created by the same wrapper. GraphPath subclasses collect points and draw them through
 * that API. FormGraphicsWrapper passes each call on to a GDI+ Graphics, converting doubles to
 * floats. Its SaveState and RestoreState keep a stack of GDI+ states.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    /// <summary>
    /// Drawing surface the plots and instruments paint on, whatever the target: a WinForms
    /// Graphics (FormGraphicsWrapper) or a PDF page (PdfGraphicsWrapper). Coordinates are in pixels
    /// of a Width x Height area, y pointing down.
    /// </summary>
    public abstract partial class GraphicsWrapper
    {
        /// <summary>
        /// Fill for shapes and text. Its Brush property exposes the underlying System.Drawing brush
        /// directly.
        /// </summary>
        public abstract class GraphicsBrush
        {
            public abstract Color Color { get; set; }
            public abstract double Width { get; set; }
            public abstract Brush Brush { get; set; }
            /// <summary>
            /// Colours and positions are paired by index. Positions are fractions from 0 at p1 to 1
            /// at p2.
            /// </summary>
            public abstract void SetLinearGradient(Point p1, Point p2, List<Color> vColors, List<float> vColorPosition);
        }

        public abstract class GraphicsPen
        {
            public abstract Color Color { get; set; }
            /// <summary>
            /// Setting this changes both the start and end caps of the line.
            /// </summary>
            public abstract LineCap LineEndType { get; set; }
            public abstract LineJoin LineJoinType { get; set; }
            public abstract DashStyle LineDashStyle { get; set; }
            public abstract double Width { get; set; }
        }

        public abstract class GraphicsFont
        {
            public abstract string Name { get; }
            /// <summary>Height of the font in pixels.</summary>
            public abstract double Height { get; }
            public abstract bool Strikeout { get; }
            public abstract bool Bold { get; }
        }

        /// <summary>
        /// Outline built from arcs and lines, then passed to FillPath or DrawPath on the wrapper
        /// that created it.
        /// </summary>
        public abstract class wGraphicsPath
        {
            public abstract void StartFigure();
            public abstract void CloseFigure();
            /// <summary>Arc inside the box x, y, w, h, angles in degrees as in System.Drawing.</summary>
            public abstract void AddArc(double x, double y, double w, double h, double startAngle, double sweepAngle);
            public abstract void AddLine(double x1, double y1, double x2, double y2);
        }

        /// <summary>A curve given point by point and drawn as a whole; clear starts a new piece (after a gap).</summary>
        public abstract class GraphPath
        {
            protected readonly GraphicsWrapper g;
            protected readonly Color c;
            /// <summary>
            /// Pixel coordinates in the order they were added. draw does not empty the list, so the
            /// same points can be drawn again.
            /// </summary>
            protected readonly List<EVector2D> points = new List<EVector2D>();

            protected GraphPath(GraphicsWrapper g, Color c)
            {
                this.g = g;
                this.c = c;
            }

            public void add(double x, double y)
            {
                points.Add(new EVector2D(x, y));
            }

            public void clear()
            {
                points.Clear();
            }

            public abstract void draw();
        }

        /// <summary>A polyline drawn with a pen width pixels wide.</summary>
        public class PathLine : GraphPath
        {
            /// <summary>
            /// Pen width in pixels, applied to a new pen on every draw.
            /// </summary>
            private readonly double width;

            public PathLine(GraphicsWrapper g, Color c, double width) : base(g, c)
            {
                this.width = width;
            }

            public override void draw()
            {
                // Fewer than two points draw nothing, because they form no line.
                if (points.Count < 2) return;
                GraphicsPen pen = g.CreatePen(c);
                pen.Width = width;
                g.DrawLines(pen, points);
            }
        }

        /// <summary>
        /// A polyline filled down to a base line (ybottom): the area under a curve.
        /// </summary>
        public class PathSolid : GraphPath
        {
            private readonly double ybottom;

            public PathSolid(GraphicsWrapper g, Color c, double ybottom) : base(g, c)
            {
                this.ybottom = ybottom;
            }

            public override void draw()
            {
                if (points.Count < 2) return;
                var poly = new List<EVector2D>(points);
                // Closes the shape along the base line. Points (0,5), (10,3) with ybottom 20 fill
                // the polygon (0,5), (10,3), (10,20), (0,20).
                poly.Add(new EVector2D(points.Last().x, ybottom));
                poly.Add(new EVector2D(points[0].x, ybottom));
                g.FillPolygon(g.CreateBrush(c), poly);
            }
        }

        /// <summary>
        /// Drawing area. The base constructor puts it at the origin, and FormGraphicsWrapper moves
        /// it to its target rectangle. Width and Height read from it.
        /// </summary>
        protected ERectangle r;

        protected GraphicsWrapper(double w, double h)
        {
            r = new ERectangle(0, 0, w, h);
        }

        public double Width { get { return r.Width; } }
        public double Height { get { return r.Height; } }

        /// <summary>
        /// By default these do nothing. An override must pair each RestoreState with an earlier
        /// SaveState.
        /// </summary>
        public virtual void SaveState() { }
        public virtual void RestoreState() { }

        public abstract wGraphicsPath CreatePath();
        public abstract void FillPath(GraphicsBrush b, wGraphicsPath p);
        public abstract void DrawPath(GraphicsPen pen, wGraphicsPath p);
        /// <summary>
        /// Takes a raw System.Drawing path, so callers that use it depend on System.Drawing
        /// whatever the target.
        /// </summary>
        public abstract void DrawPath(GraphicsPen pen, GraphicsPath path);
        public abstract void Rotate(double angleDeg);
        public abstract void Translate(double dx, double dy);
        public abstract void Scale(double dx, double dy);
        public abstract void Clear(Color c);
        /// <summary>Clips later drawing to the rectangle.</summary>
        public abstract void DontDrawOutside(double x, double y, double w, double h);
        public abstract void DrawRectangle(GraphicsPen pen, double x, double y, double w, double h);
        public abstract void FillRectangle(GraphicsBrush b, double x, double y, double w, double h);
        public abstract void DrawEllipse(GraphicsPen pen, double x, double y, double w, double h);
        public abstract void FillEllipse(GraphicsBrush b, double x, double y, double w, double h);
        public abstract void DrawLine(GraphicsPen pen, double x0, double y0, double x1, double y1);
        public abstract void DrawLine(GraphicsPen pen, Point p1, Point p2);
        public abstract void DrawLines(GraphicsPen pen, IEnumerable<EVector2D> points);
        public abstract void DrawPolyline(GraphicsPen pen, List<double[]> xy);
        public abstract void FillPolygon(GraphicsBrush b, IEnumerable<EVector2D> points);
        /// <summary>
        /// Text at x, y: ax 0/1/2 puts x at the left edge, centre or right edge of the text, ay
        /// 0/1/2 puts y at its top, middle or bottom.
        /// </summary>
        public abstract void DrawString(string s, GraphicsFont f, GraphicsBrush b, double x, double y, int ax, int ay);
        /// <summary>Width (x) and height (y) of the text.</summary>
        public abstract EVector2D MeasureString(string text, GraphicsFont f);
        public abstract GraphicsBrush CreateBrush(Color c);
        public abstract GraphicsPen CreatePen(Color c);
        public abstract GraphicsFont CreateFont(string name, double height);
        public abstract GraphicsFont CreateFont(string name, double height, bool strikeout);
        public abstract GraphicsFont CreateFont(string name, double height, bool strikeout, bool bold);

        /// <summary>
        /// Anchors the text at its top-left corner.
        /// </summary>
        public void DrawString(string s, GraphicsFont f, GraphicsBrush b, double x, double y)
        {
            DrawString(s, f, b, x, y, 0, 0);
        }

        /// <summary>The StringFormat's Alignment and LineAlignment (Near, Center, Far) give ax and ay.</summary>
        public void DrawString(string s, GraphicsFont f, GraphicsBrush b, double x, double y, StringFormat sf)
        {
            // StringAlignment Near, Center and Far are 0, 1 and 2, which match the ax and ay
            // codes.
            DrawString(s, f, b, x, y, (int)sf.Alignment, (int)sf.LineAlignment);
        }

        public void DrawStringCentered(string s, GraphicsFont f, GraphicsBrush b, ERectangle rect)
        {
            // Anchors the text at its centre on the middle of the rectangle.
            DrawString(s, f, b, rect.CenterX, rect.CenterY, 1, 1);
        }

        public void DrawEllipse(GraphicsPen pen, ERectangle rect)
        {
            DrawEllipse(pen, rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public void FillCircle(GraphicsBrush b, ERectangle rect)
        {
            FillEllipse(b, rect.Left, rect.Top, rect.Width, rect.Height);
        }
    }

    /// <summary>
    /// GraphicsWrapper over a System.Drawing Graphics (a control, a bitmap) covering rectangle r.
    /// </summary>
    public partial class FormGraphicsWrapper : GraphicsWrapper
    {
        /// <summary>
        /// Target surface. Every transform, clip and save state below changes it.
        /// </summary>
        public Graphics g;
        /// <summary>
        /// Saved GDI+ states, last in first out. RestoreState with nothing saved throws
        /// InvalidOperationException from Pop.
        /// </summary>
        private readonly Stack<GraphicsState> states = new Stack<GraphicsState>();

        public FormGraphicsWrapper(Graphics g, Rectangle r) : base(r.Width, r.Height)
        {
            this.g = g;
            // Replaces the origin-based rectangle from the base constructor with the target's own
            // position; the size stays the same.
            this.r = new ERectangle(r.X, r.Y, r.Width, r.Height);
        }

        private class FormBrush : GraphicsBrush
        {
            public Brush b;
            private Color c;
            private double w = 1;
            /// <summary>
            /// Setting a colour replaces any gradient with a new SolidBrush. A gradient leaves c
            /// unchanged, so Color still reports the last solid colour.
            /// </summary>
            public override Color Color { get { return c; } set { c = value; b = new SolidBrush(value); } }
            /// <summary>
            /// The width is stored only; the drawing calls here never read it.
            /// </summary>
            public override double Width { get { return w; } set { w = value; } }
            public override Brush Brush { get { return b; } set { b = value; } }
            public override void SetLinearGradient(Point p1, Point p2, List<Color> vColors, List<float> vColorPosition)
            {
                // The end colours given here are overridden by InterpolationColors. An empty
                // colour list throws from First.
                var lb = new LinearGradientBrush(p1, p2, vColors.First(), vColors.Last());
                lb.InterpolationColors = new ColorBlend() { Colors = vColors.ToArray(), Positions = vColorPosition.ToArray() };
                b = lb;
            }
        }

        private class FormPen : GraphicsPen
        {
            public Pen p = new Pen(Color.Black, 1);
            public override Color Color { get { return p.Color; } set { p.Color = value; } }
            /// <summary>
            /// Only EndCap is read back, because the setter keeps both caps equal.
            /// </summary>
            public override LineCap LineEndType { get { return p.EndCap; } set { p.StartCap = value; p.EndCap = value; } }
            public override LineJoin LineJoinType { get { return p.LineJoin; } set { p.LineJoin = value; } }
            public override DashStyle LineDashStyle { get { return p.DashStyle; } set { p.DashStyle = value; } }
            public override double Width { get { return p.Width; } set { p.Width = (float)value; } }
        }

        private class FormFont : GraphicsFont
        {
            public Font f;
            public override string Name { get { return f.Name; } }
            /// <summary>
            /// The font's size in pixels, because CreateFont always builds it with
            /// GraphicsUnit.Pixel.
            /// </summary>
            public override double Height { get { return f.Size; } }
            public override bool Strikeout { get { return f.Strikeout; } }
            public override bool Bold { get { return f.Bold; } }
        }

        private class FormPath : wGraphicsPath
        {
            public GraphicsPath p = new GraphicsPath();
            public override void StartFigure() { p.StartFigure(); }
            public override void CloseFigure() { p.CloseFigure(); }
            public override void AddArc(double x, double y, double w, double h, double startAngle, double sweepAngle)
            {
                p.AddArc((float)x, (float)y, (float)w, (float)h, (float)startAngle, (float)sweepAngle);
            }
            public override void AddLine(double x1, double y1, double x2, double y2)
            {
                p.AddLine((float)x1, (float)y1, (float)x2, (float)y2);
            }
        }

        /// <summary>
        /// Converts double coordinates to float PointF values, as GDI+ takes them.
        /// </summary>
        private static PointF[] points(IEnumerable<EVector2D> v)
        {
            return v.Select(p => new PointF((float)p.x, (float)p.y)).ToArray();
        }

        /// <summary>
        /// Uses the Graphics' own Save and Restore, so transforms and the clip set after SaveState
        /// are undone by the matching RestoreState.
        /// </summary>
        public override void SaveState() { states.Push(g.Save()); }
        public override void RestoreState() { g.Restore(states.Pop()); }
        public override wGraphicsPath CreatePath() { return new FormPath(); }
        /// <summary>
        /// The casts throw InvalidCastException for brushes, pens or paths created by a different
        /// wrapper type.
        /// </summary>
        public override void FillPath(GraphicsBrush b, wGraphicsPath p) { g.FillPath(((FormBrush)b).b, ((FormPath)p).p); }
        public override void DrawPath(GraphicsPen pen, wGraphicsPath p) { g.DrawPath(((FormPen)pen).p, ((FormPath)p).p); }
        public override void DrawPath(GraphicsPen pen, GraphicsPath path) { g.DrawPath(((FormPen)pen).p, path); }
        public override void Rotate(double angleDeg) { g.RotateTransform((float)angleDeg); }
        public override void Translate(double dx, double dy) { g.TranslateTransform((float)dx, (float)dy); }
        public override void Scale(double dx, double dy) { g.ScaleTransform((float)dx, (float)dy); }
        public override void Clear(Color c) { g.Clear(c); }
        /// <summary>
        /// SetClip replaces any earlier clip, and the current transform applies to the rectangle.
        /// </summary>
        public override void DontDrawOutside(double x, double y, double w, double h) { g.SetClip(new RectangleF((float)x, (float)y, (float)w, (float)h)); }
        public override void DrawRectangle(GraphicsPen pen, double x, double y, double w, double h) { g.DrawRectangle(((FormPen)pen).p, (float)x, (float)y, (float)w, (float)h); }
        public override void FillRectangle(GraphicsBrush b, double x, double y, double w, double h) { g.FillRectangle(((FormBrush)b).b, (float)x, (float)y, (float)w, (float)h); }
        public override void DrawEllipse(GraphicsPen pen, double x, double y, double w, double h) { g.DrawEllipse(((FormPen)pen).p, (float)x, (float)y, (float)w, (float)h); }
        public override void FillEllipse(GraphicsBrush b, double x, double y, double w, double h) { g.FillEllipse(((FormBrush)b).b, (float)x, (float)y, (float)w, (float)h); }
        public override void DrawLine(GraphicsPen pen, double x0, double y0, double x1, double y1) { g.DrawLine(((FormPen)pen).p, (float)x0, (float)y0, (float)x1, (float)y1); }
        public override void DrawLine(GraphicsPen pen, Point p1, Point p2) { g.DrawLine(((FormPen)pen).p, p1, p2); }

        public override void DrawLines(GraphicsPen pen, IEnumerable<EVector2D> pts)
        {
            var p = points(pts);
            // Skips fewer than two points, which form no line.
            if (p.Length >= 2) g.DrawLines(((FormPen)pen).p, p);
        }

        /// <summary>
        /// In each array, element 0 is x and element 1 is y.
        /// </summary>
        public override void DrawPolyline(GraphicsPen pen, List<double[]> xy)
        {
            if (xy.Count < 2) return;
            g.DrawLines(((FormPen)pen).p, xy.Select(v => new PointF((float)v[0], (float)v[1])).ToArray());
        }

        public override void FillPolygon(GraphicsBrush b, IEnumerable<EVector2D> pts)
        {
            var p = points(pts);
            // Fewer than three points enclose no area, so nothing is filled.
            if (p.Length >= 3) g.FillPolygon(((FormBrush)b).b, p);
        }

        public override void DrawString(string s, GraphicsFont f, GraphicsBrush b, double x, double y, int ax, int ay)
        {
            EVector2D m = MeasureString(s, f);
            // Shifts by half the measured size for each step of ax or ay. Text 40 pixels wide at x
            // = 100 starts at 100 with ax 0, at 80 with ax 1 and at 60 with ax 2.
            x -= ax * m.x * 0.5;
            y -= ay * m.y * 0.5;
            g.DrawString(s, ((FormFont)f).f, ((FormBrush)b).b, (float)x, (float)y);
        }

        public override EVector2D MeasureString(string text, GraphicsFont f)
        {
            // This size is what the anchoring in DrawString uses.
            SizeF s = g.MeasureString(text, ((FormFont)f).f);
            return new EVector2D(s.Width, s.Height);
        }

        /// <summary>
        /// A new brush or pen is created on every call; PathLine and PathSolid call these on every
        /// draw.
        /// </summary>
        public override GraphicsBrush CreateBrush(Color c) { return new FormBrush() { Color = c }; }
        public override GraphicsPen CreatePen(Color c) { return new FormPen() { Color = c }; }
        public override GraphicsFont CreateFont(string name, double height) { return CreateFont(name, height, false, false); }
        public override GraphicsFont CreateFont(string name, double height, bool strikeout) { return CreateFont(name, height, strikeout, false); }

        public override GraphicsFont CreateFont(string name, double height, bool strikeout, bool bold)
        {
            // FontStyle.Regular is 0, so the OR keeps only the flags that were asked for.
            FontStyle st = (strikeout ? FontStyle.Strikeout : FontStyle.Regular) | (bold ? FontStyle.Bold : FontStyle.Regular);
            // Heights below 1 pixel are raised to 1.
            return new FormFont() { f = new Font(name, (float)Math.Max(1, height), st, GraphicsUnit.Pixel) };
        }
    }
}
