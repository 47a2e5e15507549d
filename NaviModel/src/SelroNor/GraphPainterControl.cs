using System;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace SelroNor
{
    /// <summary>A line the graph control made itself (AddLine); callers fill its points.</summary>
    public class GraphLines1D : GraphPainter.GraphLine
    {
    }

    /// <summary>
    /// A control that shows a GraphPainter. Owners hook a double click, mouse hover / leave in graph units
    /// and an overlay drawn over the graph with the painter's last data-to-pixel transform.
    /// </summary>
    public class GraphPainterControl : UserControl
    {
        public GraphPainter painter = new GraphPainter();
        public bool allowEdit = true, allowExport = true, allowTraceLine, allowZoomAll = true;
        /// <summary>Owners add their own items to the right-click menu.</summary>
        public event Action<ToolStripItemCollection> customContextMenu;

        Action<EVector2D> doubleClickMethod, mouseHoverMethod;
        Action mouseLeaveMethod;
        Action<GraphicsWrapper, Transform> overlayPaintMethod;
        /// <summary>The x range shown (NaN: all data).</summary>
        public double viewWidth = double.NaN, viewCenterX = double.NaN;

        public GraphPainterControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public void setDoubleClickMethod(Action<EVector2D> m) { doubleClickMethod = m; }
        public void setMouseHoverMethod(Action<EVector2D> m) { mouseHoverMethod = m; }
        public void setMouseLeaveMethod(Action m) { mouseLeaveMethod = m; }
        public void setOverLayPaintMethod(Action<GraphicsWrapper, Transform> m) { overlayPaintMethod = m; }
        public void setViewWidth(double w) { viewWidth = w; Invalidate(); }
        public void setViewCenterX(double x) { viewCenterX = x; Invalidate(); }

        public void zoomAll()
        {
            viewWidth = viewCenterX = double.NaN;
            Invalidate();
        }

        public GraphLines1D AddLine()
        {
            var l = new GraphLines1D();
            painter.addLine(l);
            return l;
        }

        /// <summary>Pixel position to graph units through the transform of the last paint (null before).</summary>
        EVector2D toGraph(Point p)
        {
            return painter.lastTransform?.invers()?.transform(new EVector2D(p.X, p.Y));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var gw = new FormGraphicsWrapper(e.Graphics, ClientRectangle);
            painter.draw(gw, 100);
            if (overlayPaintMethod != null && painter.lastTransform != null)
                overlayPaintMethod(gw, painter.lastTransform);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var p = toGraph(e.Location);
            if (p != null) doubleClickMethod?.Invoke(p);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var p = toGraph(e.Location);
            if (p != null) mouseHoverMethod?.Invoke(p);
            if (p != null && allowTraceLine) { painter.infoToolX = p.x; Invalidate(); }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseLeaveMethod?.Invoke();
            if (allowTraceLine) { painter.infoToolX = double.NaN; Invalidate(); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right) return;
            menu = new ContextMenuStrip();
            FillMenu();
            if (menu.Items.Count > 0) menu.Show(this, e.Location);
        }

        private ContextMenuStrip menu;

        private void FillMenu()
        {
            if (allowZoomAll) menu.Items.Add("Zoom all").Click += (s, a) => zoomAll();
            customContextMenu?.Invoke(menu.Items);
        }

        /// <summary>Brings the right-click menu up to date while it is open (it is built anew each time it opens).</summary>
        public void updateContextMenu()
        {
            if (menu == null || !menu.Visible) return;
            menu.Items.Clear();
            FillMenu();
        }
    }
}
