/*
 * Renders GraphicsWrapper drawing calls as content on a PdfFile page, turning pens, brushes, fonts
 * and paths into page operator calls. Color, line width, cap, join and dash are cached in fields
 * and sent to the page only when they change. SaveState and RestoreState push and pop that cache
 * together with the page state, so the cache keeps matching what the page holds. Callers give
 * y-down coordinates: outside any saved state each point's y is flipped against Height, while the
 * first SaveState flips the page itself so later points pass through unchanged. Most draw methods
 * cast pens and brushes to the private types, so these must come from this wrapper's Create
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Drawing2D;
using Alvetro.Common.MGeometry;
using System.Drawing;
using Alvetro.Common.Utils;


namespace Alvetro.Utils  {
    public class PdfGraphicsWrapper : GraphicsWrapper {
        private PdfFile.PdfPage page;
        /// <summary>
        /// The source of the fonts, which are looked up by name for writing and measuring text.
        /// </summary>
        private PdfFile file;
        /// <summary>
        /// The last color sent to the page. Because it starts as Transparent, the first ensureColor
        /// with any other color, such as the black of a new pen, writes setColor.
        /// </summary>
        private Color currentColor=Color.Transparent;
        /// <summary>
        /// Starts at 1, the PdfPen default, so a fresh pen writes no setLineWidth.
        /// </summary>
        private double currentWidth=1;
        /// <summary>
        /// Join, cap and dash start at the same values a new PdfPen holds, so a default pen writes
        /// none of them.
        /// </summary>
        private PdfFile.PdfPage.LineJoins currentJoin=PdfFile.PdfPage.LineJoins.BevelJoin;
        private PdfFile.PdfPage.LineCaps currentCap;
        private PdfFile.PdfPage.DashStyle currentDash;
        /// <summary>
        /// True while the page itself is flipped by an open SaveState; transformCoord then leaves
        /// points alone.
        /// </summary>
        private bool transformed=false;
        /// <summary>
        /// Counts open SaveState calls. The flip is applied only when the count goes from 0 to 1
        /// and is dropped when it goes from 1 back to 0.
        /// </summary>
        private int stateStack=0;
        /// <summary>
        /// The cached color, width, join, cap and dash at each SaveState, brought back with the
        /// page's own state by RestoreState.
        /// </summary>
        private Stack<(Color, double, PdfFile.PdfPage.LineJoins, PdfFile.PdfPage.LineCaps, PdfFile.PdfPage.DashStyle)> savedStyles = new Stack<(Color, double, PdfFile.PdfPage.LineJoins, PdfFile.PdfPage.LineCaps, PdfFile.PdfPage.DashStyle)>();
	
        public override wGraphicsPath CreatePath() {
            return new PdfPath();
        }

        /// <summary>
        /// Fill and stroke both use the brush color set here.
        /// </summary>
        public override void FillPath(GraphicsBrush g, wGraphicsPath p)
        {
            // Only the color is set, so the stroke part uses whatever width, cap, join and dash
            // were last written.
            ensureColor(((PdfBrush)g).Color);
            page.appendString(((PdfPath)p).val);
            page.polygonEnd(PdfFile.PdfPage.strokeType.FillAndStroke);
        }

        /// <summary>
        /// Sets only the pen color; width, cap, join and dash stay as last written.
        /// </summary>
        public override void DrawPath(GraphicsPen g, wGraphicsPath p)
        {
            ensureColor(((PdfPen)g).Color);
            page.appendString(((PdfPath)p).val);
            page.polygonEnd(PdfFile.PdfPage.strokeType.StrokePath);
        }
        
        /// <summary>
        /// Builds a path as PDF operator text in val rather than as geometry. StartFigure and
        /// CloseFigure do nothing, so a new subpath only begins where a segment starts away from
        /// the last end point. Points are stored exactly as given, without the y flip that the
        /// wrapper's other draw calls apply.
        /// </summary>
        private class PdfPath : wGraphicsPath {
            public string val="";
            public PdfPath() {}

            /// <summary>
            /// The end point of the last segment, used to decide whether the next segment needs a
            /// move.
            /// </summary>
            double lX, lY;

            public override void StartFigure() {
            }

            public override void CloseFigure() {
            }

            /// <summary>
            /// Treats points within a Manhattan distance of 0.01 as the same point. With a last end
            /// of (10, 10), a start of (10.005, 10.004) is 0.009 away, so the segment continues the
            /// current subpath with no m operator.
            /// </summary>
            private bool shouldMove(double x, double y) {
                return Math.Abs(x-lX) + Math.Abs(y-lY) > 0.01;
            }

            /// <summary>
            /// Turns the bounding box into a centre and radii, then places the start and end with
            /// the horizontal radius w on both axes, so h only moves the centre. For a box (0, 0,
            /// 20, 10) with start 90 and sweep 90, w is 10, the centre is (10, 5), the start is
            /// (10, 15) and the stored end is (0, 5).
            /// </summary>
            public override void AddArc(double x, double y, double w, double h, double startAngle, double sweepAngle) {
                w /= 2;
                h /= 2;
                x += w; 
                y += h;
                double x1 = x + Math.Cos(startAngle * Math.PI / 180) * w;
                double y1 = y + Math.Sin(startAngle * Math.PI / 180) * w;
                // A move is written for the first segment, or when the arc starts away from the
                // previous end; otherwise arcTo continues from that end.
                if (val=="" || shouldMove(x1,y1))
                    val += PdfFile.PdfObject.format(new double[] { x1, y1 }) + " m\n";
                val += PdfFile.PdfPage.arcTo(x, y, w, startAngle, sweepAngle);
                // Records the arc's end so the next segment can join it without a move.
                lX = x+Math.Cos((startAngle+sweepAngle) * Math.PI / 180) * w;
                lY = y+Math.Sin((startAngle+sweepAngle) * Math.PI / 180) * w;
            }

            /// <summary>
            /// Uses the same join rule as AddArc: AddLine(0, 0, 5, 5) then AddLine(5, 5, 8, 0)
            /// gives one m and two l operators, forming one subpath.
            /// </summary>
            public override void AddLine(double x1, double y1, double x2, double y2) {
                if (val=="" || shouldMove(x1, y1))
                    val += PdfFile.PdfObject.format(new double[] { x1, y1 }) + " m\n";
                val += PdfFile.PdfObject.format(new double[] { x2, y2 }) + " l\n";
                lX = x2; lY = y2;
            }
            
        }

        /// <summary>
        /// Uses the page size as the drawing size, so Height, which drives the y flip, is the page
        /// height.
        /// </summary>
        public PdfGraphicsWrapper(PdfFile.PdfPage page, PdfFile f) : base(page.Width, page.Height) {
            this.page = page;
            this.file = f;
        }

        /// <summary>
        /// Takes the drawing size explicitly; the y flip and the SaveState translate then use h
        /// rather than the page height.
        /// </summary>
        public PdfGraphicsWrapper(PdfFile.PdfPage page, PdfFile f, double w, double h) : base(w,h) {
            this.page = page;
            this.file = f;
        }

        /// <summary>
        /// Maps the caller's y-down coordinates to the page's y-up ones and never changes x. With
        /// Height 800, y 100 becomes 700. Inside a SaveState the page is already flipped, so points
        /// pass through unchanged.
        /// </summary>
        private void transformCoord(ref double x, ref double y) {
            if (this.transformed) return;
            y = (this.Height-y);
        }

        /// <summary>
        /// Holds only a color and a width. The Brush property throws NotSupportedException and
        /// SetLinearGradient ignores its arguments, so fills always use the single Color.
        /// </summary>
        class PdfBrush : GraphicsBrush {
            public Color c = Color.Black;
            private double w;
            public override Color Color {
	            get {
		            return c;
	            }
	            set {
		            c = value;
	            }
            }
	
            public override double Width {
	            get {
		            return w;
	            }
	            set {
		            w = value;
	            }
            }

            public override Brush Brush {
	            get {
		            throw new NotSupportedException();
	            }
	            set {
		            throw new NotSupportedException();
	            }
            }

            public override void SetLinearGradient(Point p1, Point p2, List<Color> vColors, List<float> vColorPosition) {}
        }

        /// <summary>
        /// Starts black with width 1 and a bevel join, matching the wrapper's initial cache, so a
        /// default pen writes only its color.
        /// </summary>
        class PdfPen : GraphicsPen {
            private Color c = Color.Black;
            private double w = 1;
            public PdfFile.PdfPage.LineJoins join = PdfFile.PdfPage.LineJoins.BevelJoin;
            public PdfFile.PdfPage.LineCaps cap;
            public PdfFile.PdfPage.DashStyle dash;
            public override Color Color {
	            get {
		            return c;
	            }
	            set {
		            c = value;
	            }
            }

            /// <summary>
            /// Maps between System.Drawing caps and the page's caps. Setting Round or RoundAnchor
            /// gives a round cap, and any value not listed, such as Flat, leaves cap unchanged.
            /// </summary>
            public override LineCap LineEndType {
	            get {
                    switch (cap) {
                        case PdfFile.PdfPage.LineCaps.ButtCap: return LineCap.NoAnchor;
                        case PdfFile.PdfPage.LineCaps.RoundCap: return LineCap.Round;
                        case PdfFile.PdfPage.LineCaps.SquareCap: return LineCap.Square;
                        default:
                            return LineCap.NoAnchor;
                }
	            }
	            set {
		            switch (value) {
                        case LineCap.Round: cap = PdfFile.PdfPage.LineCaps.RoundCap; break;
                        case LineCap.RoundAnchor: cap = PdfFile.PdfPage.LineCaps.RoundCap; break;
                        case LineCap.NoAnchor: cap = PdfFile.PdfPage.LineCaps.ButtCap; break;
                        case LineCap.Square: cap = PdfFile.PdfPage.LineCaps.SquareCap; break;
                    }
	            }
            }
	
            /// <summary>
            /// Setting a join other than Bevel, Miter or Round, such as MiterClipped, leaves join
            /// unchanged; the getter falls back to Bevel.
            /// </summary>
            public override LineJoin LineJoinType {
	            get {
                    switch (join) {
                        case PdfFile.PdfPage.LineJoins.BevelJoin: return LineJoin.Bevel;
                        case PdfFile.PdfPage.LineJoins.MitterJoin: return LineJoin.Miter;
                        case PdfFile.PdfPage.LineJoins.RoundJoin: return LineJoin.Round;
                        default:
                            return LineJoin.Bevel;
                    }
	            }
	            set {
		            switch (value) {
                        case LineJoin.Bevel: join = PdfFile.PdfPage.LineJoins.BevelJoin; break;
                        case LineJoin.Miter: join = PdfFile.PdfPage.LineJoins.MitterJoin; break;
                        case LineJoin.Round: join = PdfFile.PdfPage.LineJoins.RoundJoin; break;
                    }
	            }
            }
	
            /// <summary>
            /// Converts by numeric value in both directions, so it relies on the page's DashStyle
            /// numbering matching System.Drawing's.
            /// </summary>
            public override DashStyle LineDashStyle {
	            get {
                    return (DashStyle) dash;
	            }
	            set {
                    dash = (PdfFile.PdfPage.DashStyle)value;
	            }
            }
	
            public override double Width {
	            get {
		            return w;
	            }
	            set {
		            w = value;
	            }
            }
        }
        
        /// <summary>
        /// The page state is saved first, so the flip applied on the outermost call sits inside it
        /// and is removed by the matching restoreState. With two nested calls the flip is applied
        /// once and stateStack reaches 2; transformed turns false only after both are restored.
        /// </summary>
        public override void SaveState() {
            base.SaveState();
            page.saveState();
            // Pushing the cache keeps it matching the page after restoreState; without it,
            // ensureColor and the others could skip a set call that the restored page needs.
            savedStyles.Push((currentColor, currentWidth, currentJoin, currentCap, currentDash));
            if (stateStack == 0) {
                // Translating and then scaling maps a point (x, y) to (x, Height - y), the same
                // result transformCoord gives, which is why points need no flip while this is
                // active.
                page.translate(0, Height);
                page.scale(1, -1);
                transformed = true;
            }
            stateStack++;
        }

        /// <summary>
        /// Undoes SaveState in reverse order. An unmatched call reaches Pop on an empty stack,
        /// which throws InvalidOperationException after the page state has already been restored.
        /// </summary>
        public override void RestoreState() {
            base.RestoreState();
            page.restoreState();
            (currentColor, currentWidth, currentJoin, currentCap, currentDash) = savedStyles.Pop();
            stateStack--;
            if (stateStack == 0) {
                transformed = false;
            }
        }

        /// <summary>
        /// Rotate, Translate and Scale go straight to the page without transformCoord, so their
        /// values act in whatever coordinate system the page holds: y-up outside a SaveState,
        /// y-down inside one.
        /// </summary>
        public override void Rotate(double angleDeg) {
            page.rotateDeg(-angleDeg);
        }
	
        public override void Translate(double dx, double dy) {
            page.translate(dx, dy);
        }
	
        /// <summary>
        /// Fills from the origin without the y flip and leaves c as the current color for later
        /// drawing.
        /// </summary>
        public override void Clear(Color c) {
		    ensureColor(c);
		    page.drawRect(0, 0, r.Width, r.Height, PdfFile.PdfPage.strokeType.FillPath);
        }
	
        public override void Scale(double dx, double dy) {
            page.scale(dx, dy);
        }
	
        /// <summary>
        /// The clip rectangle reaches the page without the y flip.
        /// </summary>
        public override void DontDrawOutside(double x, double y, double w, double h) {
            page.cropContent(x,y,w,h);
        }
	
        /// <summary>
        /// Flips two opposite corners and rebuilds the size from them. With Height 800, (10, 20,
        /// 30, 40) has corners (10, 20) and (40, 60), which flip to (10, 780) and (40, 740), giving
        /// width 30 and height -40. A pen of another type becomes null through as, and no pen state
        /// is written.
        /// </summary>
        public override void DrawRectangle(GraphicsPen pen, double x, double y, double w, double h) {
            ensurePen(pen as PdfPen);

            w += x;
            h += y;
            transformCoord(ref x, ref y);
            transformCoord(ref w, ref h);
            w -= x;h -= y;
            page.drawRect(x, y, w, h, PdfFile.PdfPage.strokeType.StrokeClosedPath);
        }
	
        /// <summary>
        /// Turns the box into a centre and radii and flips only the centre, since radii are sizes.
        /// With Height 800, (0, 0, 100, 50) becomes centre (50, 775) with radii 50 and 25.
        /// </summary>
        public override void DrawEllipse(GraphicsPen pen, double x, double y, double w, double h) {
            ensurePen(pen as PdfPen);

            w /= 2;
            h /= 2;
            x += w;
            y += h;
            transformCoord(ref x, ref y);
            page.drawElipse(x, y, w, h, PdfFile.PdfPage.strokeType.StrokeClosedPath);
        }
	
        /// <summary>
        /// Used for text and rectangle fills. Unlike FillPath and FillPolygon, it also writes the
        /// line width.
        /// </summary>
        private void ensureBrush(GraphicsBrush brush) {
            ensureColor(brush.Color);
            ensureWidth(brush.Width);
        }

        /// <summary>
        /// A null pen returns before anything is written, leaving every page setting as it was.
        /// Each other attribute is written only when it differs from the cache.
        /// </summary>
        private void ensurePen(PdfPen pen) {
            if (pen == null)
                return;
            ensureColor(pen.Color);
            if (this.currentCap!=pen.cap) {
                this.currentCap = pen.cap;
                page.setLineCapType(currentCap);
            }
            if (this.currentJoin!=pen.join) {
                this.currentJoin = pen.join;
                page.setLineJoinType(currentJoin);
            }
            if (this.currentDash != pen.dash) {
                this.currentDash = pen.dash;
                page.setLineDashStyle(currentDash);
            }
            ensureWidth(pen.Width);
        }

        /// <summary>
        /// Uses Color's == operator, which also checks how the color was made. Color.Black and
        /// Color.FromArgb(0, 0, 0) differ, so switching between them writes setColor again.
        /// </summary>
        private void ensureColor(Color c) {
            if (c != currentColor) {
                currentColor = c;
                page.setColor(c);
            }
        }

        private void ensureWidth(double w) {
            if (currentWidth != w) {
                currentWidth = w;
                page.setLineWidth(w);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for a pen of another type, while a null pen passes
        /// and draws with the current page settings.
        /// </summary>
        public override void DrawLine(GraphicsPen pen, double x0, double y0, double x1, double y1) {
            ensurePen((PdfPen)pen);
            transformCoord(ref x0, ref y0);
            transformCoord(ref x1, ref y1);
            page.drawLine(x0, y0, x1, y1);
        }

        public override void DrawLine(GraphicsPen pen, Point p1, Point p2)
        {
            DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// Joins the points into one stroked polyline that begins at the first point; an empty
        /// sequence still reaches polygonEnd.
        /// </summary>
        public override void DrawLines(GraphicsPen pen, IEnumerable<EVector2D> points)
        {
            ensurePen((PdfPen)pen);
            bool first = true;
            foreach (EVector2D p in points) {
                double x = p.x, y = p.y;
                transformCoord(ref x, ref y);
                if (first) {
                    page.polygonBegin(x, y);
                    first = false;
                }
                else page.polygonNextPoint(x, y);
            }
            page.polygonEnd(PdfFile.PdfPage.strokeType.StrokePath);
        }


        /// <summary>
        /// Treats (x, y) as the top-left of the text. Outside a SaveState, the flipped y is lowered
        /// by the font height: with Height 800, font height 12 and y 100, the text is written at y
        /// 688. Inside one, the page is moved to the point and flipped back locally so glyphs come
        /// out upright, and then restored.
        /// </summary>
        private void DrawStringNow(string s, GraphicsFont f, GraphicsBrush b, double x, double y)
        {
            ensureBrush((PdfBrush)b);
            // The font is fetched from the file by name on every call, and its size is the font
            // height.
            page.setFont(file.getSimpleFont(f.Name), f.Height);
            transformCoord(ref x, ref y);
            if (transformed) {
                page.saveState();
                page.translate(x, y);
                x = y = 0;
                page.scale(1, -1);
            }
            y -= f.Height;
            page.writeText(x, y, s);
            if (transformed)
                page.restoreState();
        }

        /// <summary>
        /// ax and ay shift the text by half the measured size per unit. For text 40 wide, ax 1
        /// moves x left by 20 to centre it, ax 2 moves it by 40 so the text ends at x, and 0 leaves
        /// it at x.
        /// </summary>
        public override void DrawString(string s, GraphicsFont f, 
			GraphicsBrush b, double x, double y, int ax, int ay) {
            EVector2D measured = MeasureString(s, f);
			x -= ax*measured.x*0.5;
			y -= ay*measured.y*0.5;
            DrawStringNow(s, f, b, x, y);
        }

        /// <summary>
        /// The width scales the font's value for the text by the font height. The height is the
        /// font height alone, with no ascent or descent.
        /// </summary>
        public override EVector2D MeasureString(string text, GraphicsFont f) {
            double textWidth = file.getSimpleFont(f.Name).getWidth(text) * f.Height;
            double textHeight = f.Height;
            return new EVector2D(textWidth, textHeight);
        }

        /// <summary>
        /// Uses the same corner flip as DrawRectangle; the brush is not cast here, so any brush
        /// type works.
        /// </summary>
        public override void FillRectangle(GraphicsBrush b, double x, double y, double w, double h) {
            ensureBrush(b);
            w += x;
            h += y;
            transformCoord(ref x, ref y);
            transformCoord(ref w, ref h);
            w -= x;h -= y;
            page.drawRect(x, y, w, h, PdfFile.PdfPage.strokeType.FillPath);
        }

        /// <summary>
        /// Joins all PathPoints into one polyline, so curves arrive as their control points and
        /// figure breaks are lost. An empty path throws at PathPoints[0].
        /// </summary>
        public override void DrawPath(GraphicsPen pen, GraphicsPath path)
        {
            ensurePen((PdfPen)pen);
            int i;
            double x = path.PathPoints[0].X, y = path.PathPoints[0].Y;
            transformCoord(ref x, ref y);
            page.polygonBegin(x, y);
            for (i = 1; i < path.PathPoints.Length; i++) {
                x = path.PathPoints[i].X;
                y = path.PathPoints[i].Y;
                transformCoord(ref x, ref y);
                page.polygonNextPoint(x, y);
            }
            page.polygonEnd(PdfFile.PdfPage.strokeType.StrokePath);
        }

        public override void FillEllipse(GraphicsBrush b, double x, double y, double w, double h)
        {
        }

        /// <summary>
        /// Sets only the color, not the width, and flips each point; with no points, nothing is
        /// written.
        /// </summary>
        public override void FillPolygon(GraphicsBrush b, IEnumerable<EVector2D> points)
        {
            ensureColor(b.Color);
            bool first = true;
            foreach (EVector2D d in points){
                double x,y;
                if(first){
                    x = d.x;y = d.y;transformCoord(ref x, ref y);
                    page.polygonBegin(x, y);
                    first = false;
                }
                else{
                    x = d.x;y = d.y;transformCoord(ref x, ref y);
                    page.polygonNextPoint(x, y);
                }
            }
            if(!first)page.polygonEnd(PdfFile.PdfPage.strokeType.FillPath);
        }

        /// <summary>
        /// Fewer than two points returns before any pen state is written. Each entry must hold at
        /// least an x and a y.
        /// </summary>
        public override void DrawPolyline(GraphicsPen pen, List<double[]> xy)
        {
            if (xy.Count < 2)return;
            ensurePen((PdfPen)pen);
            double x = xy[0][0], y = xy[0][1];
            transformCoord(ref x, ref y);
            page.polygonBegin(x, y);
            for (int i = 1; i < xy.Count; i++){
                x = xy[i][0];
                y = xy[i][1];
                transformCoord(ref x, ref y);
                page.polygonNextPoint(x, y);
            }
            page.polygonEnd(PdfFile.PdfPage.strokeType.StrokePath);
        }

        /// <summary>
        /// The width stays 0, so using this brush in FillRectangle or DrawString sets the page line
        /// width to 0 through ensureBrush.
        /// </summary>
        public override GraphicsBrush CreateBrush(Color c) {
            return new PdfBrush() { c = c };
        }
	
        public override GraphicsPen CreatePen(Color c) {
            var p = new PdfPen();
            p.Color = c;
            return p;
        }
        public override GraphicsFont CreateFont(string name, double height) {
            return CreateFont(name, height, false, false);
        }

        /// <summary>
        /// Drops strikeout and passes bold as false.
        /// </summary>
        public override Utils.GraphicsWrapper.GraphicsFont CreateFont(string name, double height, bool strikeout) {
            return CreateFont(name, height);
        }

        /// <summary>
        /// Bold is only stored and strikeout is ignored; the font is looked up by name when the
        /// font object is created.
        /// </summary>
        public override GraphicsFont CreateFont(string name, double height, bool strikeout, bool bold) {
            PdfGraphicsFont ret=new PdfGraphicsFont();
            ret.fnt = file.getSimpleFont(name);
            ret.h = height;
            ret.bold = bold;
            return ret;
        }

        /// <summary>
        /// Strikeout always reports false, and Name comes from the looked-up PdfFont.
        /// </summary>
        class PdfGraphicsFont : GraphicsFont {
            public PdfFile.PdfFont fnt;
            public double h;
            public bool bold;
            public override string Name {
	            get {
		            return fnt.Name;
	            }
            }

            public override double Height {
	            get {
		            return h;
	            }
            }

            public override bool Strikeout {
	            get {
		            return false;
	            }
            }

            public override bool Bold {
	            get {
		            return bold;
	            }
            }
        }
    }
}
