/*
 * A WinForms control that shows a pannable, zoomable 2D view in metres. It maps world coordinates
 * to pixels around the client centre, with separate x and y scales. Subclasses paint their content
 * in draw2D using drawLine, drawBox, m2px and viewTouch, and can add menu entries through
 * getContextMenuItems and handle them in OnContextMenuCommand. OnPaint recomputes the visible box,
 * stores the Graphics in g, clears the control, optionally draws a labelled grid, and then calls
 * draw2D. A 20 ms timer repaints whenever dirty is set, and mouse handlers pan, zoom, recentre on
 * a click and open the menu.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    public class GraphProfilePanel : UserControl
    {
        /// <summary>
        /// Polls the dirty flag every tick so repaints requested from elsewhere are batched.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Because this flag is static, it is shared by every panel; the first panel whose timer
        /// ticks clears it and invalidates only itself.
        /// </summary>
        public static bool dirty = true;

        private TickedAxis m_Axisx = new TickedAxis();

        private TickedAxis m_Axisy = new TickedAxis();

        /// <summary>
        /// World x, in metres, shown at the centre of the client area; panning and clicking move
        /// it.
        /// </summary>
        public double m_dOriginx_m;

        public double m_dOriginy_m;

        /// <summary>
        /// Pixels per metre along each axis. The wheel multiplies these scales, and the grid and
        /// px2m divide by them.
        /// </summary>
        public double m_dpxperm_x = 1.0;

        public double m_dpxperm_y = 1.0;

        /// <summary>
        /// Last drag position in pixels; -1 means no drag is under way, so the next move only
        /// records a position.
        /// </summary>
        private int m_nMousex = -1;

        private int m_nMousey = -1;

        public bool m_bDrawGrid = Recent.getBool("NedReviewDrawGrid", defaultValue: true);

        /// <summary>
        /// Visible world rectangle, rebuilt on each OnPaint and read by viewTouch.
        /// </summary>
        private EBoundingBox viewBox = new EBoundingBox();

        private EVector2D mouseDownPoint;

        private int mouseDownTick;

        private IContainer components = null;

        /// <summary>
        /// Assigned in OnPaint. drawLine and drawBox draw through it, so they are meant for use
        /// during a paint.
        /// </summary>
        public Graphics g;

        public GraphProfilePanel()
        {
            InitializeComponent();
            // Opaque with AllPaintingInWmPaint skips background erasing, which is why OnPaint
            // fills the whole area itself.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
            timer = new Timer();
            timer.Tick += onTimer;
            timer.Interval = 20;
            timer.Start();
        }

        public double m2px_x(double m)
        {
            // Example: width 400, origin 10, scale 2 and m = 15 give 200 + 5*2 = 210. The integer
            // half-width rounds odd widths down.
            return (double)(ClientSize.Width / 2) + (m - m_dOriginx_m) * m_dpxperm_x;
        }

        public double m2px_y(double m)
        {
            // Pixel y grows with metre y, so larger values are drawn lower unless m_dpxperm_y is
            // negative.
            return (double)(ClientSize.Height / 2) + (m - m_dOriginy_m) * m_dpxperm_y;
        }

        public EVector2D m2px(EVector2D p)
        {
            return new EVector2D
            {
                x = m2px_x(p.x),
                y = m2px_y(p.y)
            };
        }

        public EVector2D px2m(EVector2D px)
        {
            // Inverse of m2px. With the same numbers, pixel 210 maps back to (210-200)/2+10 = 15.
            return new EVector2D
            {
                x = (px.x - (double)(ClientSize.Width / 2)) / m_dpxperm_x + m_dOriginx_m,
                y = (px.y - (double)(ClientSize.Height / 2)) / m_dpxperm_y + m_dOriginy_m
            };
        }

        public void drawLine(Pen p, EVector2D p0_m, EVector2D p1_m)
        {
            EVector2D start = m2px(p0_m);
            EVector2D end = m2px(p1_m);
            g.DrawLine(p, (float)start.x, (float)start.y, (float)end.x, (float)end.y);
        }

        private void onTimer(object sender, EventArgs e)
        {
            if (dirty)
            {
                dirty = false;
                Invalidate();
            }
        }

        protected void drawGrid(PaintEventArgs e)
        {
            // Visible extent in metres along each axis.
            double viewWidth = (double)ClientRectangle.Width / m_dpxperm_x;
            double viewHeight = (double)ClientRectangle.Height / m_dpxperm_y;
            // Aims for about 50 px between grid lines; at 2 px/m this asks the axis for 25 m
            // spacing.
            double tickSpacingPx = 50.0;
            double tickSpacingX = tickSpacingPx / m_dpxperm_x;
            double tickSpacingY = tickSpacingPx / m_dpxperm_y;
            // Each axis gets its centre, extent and desired spacing; the tick values are then read
            // from m_vTicks.
            m_Axisx.Setup(m_dOriginx_m, viewWidth, tickSpacingX);
            m_Axisy.Setup(m_dOriginy_m, viewHeight, tickSpacingY);
            Pen pen = new Pen(Color.FromArgb(180, 180, 180));
            Font font = EUtil.newFont("verdana", 9f);
            SolidBrush brush = new SolidBrush(Color.Black);
            for (int i = 0; i < m_Axisx.m_vTicks.Count; i++)
            {
                double tick = m_Axisx.m_vTicks[i];
                int px = (int)Math.Round(m2px_x(tick));
                e.Graphics.DrawLine(pen, px, ClientRectangle.Top, px, ClientRectangle.Bottom);
            }
            for (int j = 0; j < m_Axisy.m_vTicks.Count; j++)
            {
                double tick = m_Axisy.m_vTicks[j];
                int py = (int)Math.Round(m2px_y(tick));
                e.Graphics.DrawLine(pen, ClientRectangle.Left, py, ClientRectangle.Right, py);
            }
            StringFormat stringFormat = new StringFormat();
            // Far line alignment puts the text's bottom at the y given, so x labels sit on the
            // bottom edge.
            stringFormat.LineAlignment = StringAlignment.Far;
            for (int k = 0; k < m_Axisx.m_vTicks.Count; k++)
            {
                double value = m_Axisx.m_vTicks[k];
                int px = (int)Math.Round(m2px_x(value));
                // X labels go through GetXYValue, while y labels use GetZValue, so the vertical
                // axis is shown in Z units.
                string sValue = EUtil.Format(GlobalUnitScheme.GetXYValue(value), "", 1.0);
                e.Graphics.DrawString(sValue, font, brush, px, ClientSize.Height, stringFormat);
            }
            StringFormat stringFormat2 = new StringFormat();
            // Far alignment right-aligns y labels against the right edge.
            stringFormat2.Alignment = StringAlignment.Far;
            for (int l = 0; l < m_Axisy.m_vTicks.Count; l++)
            {
                double value2 = m_Axisy.m_vTicks[l];
                int py = (int)Math.Round(m2px_y(value2));
                string sValue2 = EUtil.Format(GlobalUnitScheme.GetZValue(value2), "", 1.0);
                e.Graphics.DrawString(sValue2, font, brush, ClientSize.Width, py, stringFormat2);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            EVector2D point = new EVector2D(e.X, e.Y);
            px2m(point);
            if (e.Button == MouseButtons.Left)
            {
                if (m_nMousex != -1)
                {
                    // Pans so content follows the cursor: dragging 10 px right at 2 px/m lowers
                    // the origin by 5 m.
                    int dxPx = e.X - m_nMousex;
                    int dyPx = e.Y - m_nMousey;
                    double dx = (double)dxPx / m_dpxperm_x;
                    double dy = (double)dyPx / m_dpxperm_y;
                    m_dOriginx_m -= dx;
                    m_dOriginy_m -= dy;
                    Invalidate();
                }
                m_nMousex = e.X;
                m_nMousey = e.Y;
            }
            else
            {
                // Leaving drag mode makes the next left-button move start a fresh drag instead of
                // jumping.
                m_nMousex = -1;
                m_nMousex = -1;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            bool shift = (ModifierKeys & Keys.Shift) != 0;
            bool control = (ModifierKeys & Keys.Control) != 0;
            // A wheel notch of 120 gives a step of 0.15 and a factor of 1.15, or 1.015 with
            // Control; scrolling back uses the reciprocal, so zooming in and out cancel.
            double step = Math.Abs(e.Delta) / 800.0;
            if (control)
            {
                step *= 0.1;
            }
            double factor = step + 1.0;
            if (e.Delta < 0)
            {
                factor = 1.0 / factor;
            }
            // Holding Shift zooms only the vertical scale.
            if (!shift)
            {
                m_dpxperm_x *= factor;
            }
            m_dpxperm_y *= factor;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Time and position are kept so mouse-up can tell a quick click from a drag or a long
            // hold.
            mouseDownTick = Environment.TickCount;
            mouseDownPoint = new EVector2D(e.X, e.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // mouseDownPoint stays null until the first press in this control, so a release
            // without a prior press is ignored.
            if (mouseDownPoint != null)
            {
                if (e.Button == MouseButtons.Right)
                {
                    onRightUp(e);
                }
                if (e.Button == MouseButtons.Left)
                {
                    onLeftUp(e);
                }
                Invalidate();
            }
        }

        private void onLeftUp(MouseEventArgs e)
        {
            double distance = new EVector2D(e.X, e.Y).Distance(mouseDownPoint);
            // A click is a release within 3 px and 200 ms of the press; it recentres the view on
            // the clicked world point.
            if (distance < 3.0 && Environment.TickCount - mouseDownTick < 200.0)
            {
                EVector2D clicked = px2m(new EVector2D(e.X, e.Y));
                m_dOriginx_m = clicked.x;
                m_dOriginy_m = clicked.y;
            }
        }

        private void onRightUp(MouseEventArgs e)
        {
            // Only a quick right click opens the menu; longer holds do nothing.
            if (Environment.TickCount - mouseDownTick < 200.0)
            {
                ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
                ((ToolStripMenuItem)contextMenuStrip.Items.Add("Grid")).Checked = m_bDrawGrid;
                getContextMenuItems(contextMenuStrip);
                if (contextMenuStrip.Items.Count > 0)
                {
                    contextMenuStrip.ShowCheckMargin = true;
                    contextMenuStrip.ShowImageMargin = false;
                    contextMenuStrip.ItemClicked += cms_ItemClicked;
                    // Show expects screen coordinates, so the client point is converted first.
                    Point point = PointToScreen(e.Location);
                    contextMenuStrip.Show(point);
                }
            }
        }

        protected virtual void getContextMenuItems(ContextMenuStrip cms)
        {
        }

        /// <summary>
        /// nIndex counts only the items after Grid that are not separators, starting at 0.
        /// </summary>
        protected virtual void OnContextMenuCommand(int nIndex)
        {
        }

        /// <summary>
        /// Called last in each OnPaint, after g and viewBox are set and the grid is drawn.
        /// </summary>
        protected virtual void draw2D(GraphProfilePanel graphProfilePanel, PaintEventArgs pea)
        {
        }

        private void cms_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Items are matched by text, so any added item titled "Grid" also toggles the grid.
            if (e.ClickedItem.Text == "Grid")
            {
                m_bDrawGrid = !m_bDrawGrid;
                Recent.setBool("NedReviewDrawGrid", m_bDrawGrid);
            }
            else
            {
                ContextMenuStrip contextMenuStrip = (ContextMenuStrip)sender;
                int commandIndex = 0;
                // Starts at 1 to skip Grid. Example: for Grid, A, separator, B, clicking B gives
                // index 1.
                for (int i = 1; i < contextMenuStrip.Items.Count; i++)
                {
                    if (!(contextMenuStrip.Items[i] is ToolStripSeparator))
                    {
                        if (e.ClickedItem == contextMenuStrip.Items[i])
                        {
                            OnContextMenuCommand(commandIndex);
                            break;
                        }
                        commandIndex++;
                    }
                }
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs pea)
        {
            // Abs keeps the extents positive even if a scale is negative.
            double viewWidth = Math.Abs((double)ClientSize.Width / m_dpxperm_x);
            double viewHeight = Math.Abs((double)ClientSize.Height / m_dpxperm_y);
            viewBox.xmin = m_dOriginx_m - viewWidth * 0.5;
            viewBox.xmax = m_dOriginx_m + viewWidth * 0.5;
            viewBox.ymin = m_dOriginy_m - viewHeight * 0.5;
            viewBox.ymax = m_dOriginy_m + viewHeight * 0.5;
            g = pea.Graphics;
            float width = base.Size.Width;
            float height = base.Size.Height;
            // Clears the full control to white because the Opaque style suppresses background
            // painting.
            g.FillRectangle(new SolidBrush(Color.FromArgb(255, 255, 255)), 0f, 0f, width, height);
            if (m_bDrawGrid)
            {
                drawGrid(pea);
            }
            draw2D(this, pea);
        }

        /// <summary>
        /// Only the centre changes; w and h are not used, and the scale stays as it is.
        /// </summary>
        internal void ZoomTo(double x, double y, double w, double h)
        {
            m_dOriginx_m = x;
            m_dOriginy_m = y;
            Invalidate();
        }

        /// <summary>
        /// Lets subclasses skip items outside the area painted last.
        /// </summary>
        internal bool viewTouch(EBoundingBox bb)
        {
            return viewBox.Touch2D(bb);
        }

        internal void drawBox(Pen pen, EBoundingBox bb)
        {
            // All four edges are drawn from the mapped corners, so the box is correct whichever
            // corner lands higher on screen.
            EVector2D min = m2px(new EVector2D(bb.xmin, bb.ymin));
            EVector2D max = m2px(new EVector2D(bb.xmax, bb.ymax));
            g.DrawLine(pen, (float)min.x, (float)min.y, (float)max.x, (float)min.y);
            g.DrawLine(pen, (float)max.x, (float)min.y, (float)max.x, (float)max.y);
            g.DrawLine(pen, (float)max.x, (float)max.y, (float)min.x, (float)max.y);
            g.DrawLine(pen, (float)min.x, (float)max.y, (float)min.x, (float)min.y);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && timer != null)
            {
                // Stopping and unhooking the timer keeps ticks from invalidating a disposed
                // control.
                timer.Stop();
                timer.Tick -= onTimer;
                timer.Dispose();
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
