/*
 * Shows a two-dimensional world in metres inside a WinForms control. The world point in
 * m_dOriginx_m/m_dOriginy_m maps to the panel centre, and each axis has its own pixels-per-metre
 * scale, with world y pointing up. A 20 ms timer pans the view with the arrow keys, with
 * acceleration and decay, and repaints when the shared dirty flag is set; a middle-button drag
 * pans and the mouse wheel zooms. OnPaint fills the background, then calls the registered Host's
 * draw2D, whose code uses drawLine, drawBox, DrawImage and viewTouch; these rely on the Graphics
 * and view box that OnPaint stores. A quick right-click shows a menu that the host fills and later
 * receives commands from.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
	public class GraphicsPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Polled by onTimer each tick: when true, the panel invalidates once and clears the flag.
		/// </summary>
		public static bool dirty = true; // let anyone set if background of CD needsupdating

        /// <summary>
        /// Anyone using this graphicspanel, should register themselves as a host for this component
        /// </summary>
		public interface Host
		{
			/// <summary>
			/// Called at the end of every OnPaint, after the background fill; the drawing helpers
			/// are valid only during this call.
			/// </summary>
			void draw2D(GraphicsPanel gp, PaintEventArgs pea);
			/// <summary>
			/// Fills the items of a new menu on each quick right-click; if no items are added, no
			/// menu is shown.
			/// </summary>
			void getContextMenu(ToolStripItemCollection toolStripItemCollection);
			/// <summary>
			/// Receives the clicked item's position, counting only non-separator items.
			/// </summary>
			void OnContextMenuCommand(int nIndex);
		}

		TickedAxis m_Axisx = new TickedAxis();
		TickedAxis m_Axisy = new TickedAxis();

		public Host m_host = null;

		/// <summary>
		/// World coordinates, in metres, of the point shown at the panel centre.
		/// </summary>
		public double m_dOriginx_m = 0;
		public double m_dOriginy_m = 0;

		Timer timer;
		/// <summary>
		/// Pixels per metre on each axis; both are divided into, so zero would break every mapping.
		/// </summary>
		public double m_dpxpermx = 1;
		public double m_dpxpermy = 1;
		
		/// <summary>
		/// Pan speeds in pixels per timer tick, kept within plus or minus 30.
		/// </summary>
		double m_dSpeedx = 0d;
		double m_dSpeedy = 0.0d;

        /// <summary>
        /// -1 means no previous middle-drag position has been recorded yet.
        /// </summary>
        int m_nMousex = -1;
        int m_nMousey = -1;

        private EVector2D mouseDownPoint;
        private int mouseDownTick;

		private System.ComponentModel.IContainer components;

		public GraphicsPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// double buffered painting
			this.SetStyle(ControlStyles.UserPaint |
				ControlStyles.Opaque |
				ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);

			// shift the origin as arrow keys are pressed
			timer = new Timer();
			timer.Tick += new EventHandler(onTimer);
			timer.Interval = 20;
			timer.Start();
		}


		/// <summary>
		/// Converts world metres to pixels, flipping y. Example: client 400x300, origin (10,5),
		/// scale 2: world (20,5) gives x = 200 + 10*2 = 220, y = 150. The half width uses integer
		/// division, so a width of 401 gives a centre of 200.
		/// </summary>
		public EVector2D m2px(EVector2D p)
		{
			EVector2D r = new EVector2D();
			r.x = ((this.ClientSize.Width / 2)) + ((p.x - m_dOriginx_m) * m_dpxpermx);
			r.y = ((this.ClientSize.Height / 2)) - (p.y - m_dOriginy_m) * m_dpxpermy;
			return r;
		}

		/// <summary>
		/// Valid only while OnPaint is running, because g is the Graphics it stored.
		/// </summary>
		public void drawLine(Pen p, EVector2D p0_m, EVector2D p1_m)
		{
			EVector2D a = m2px(p0_m);
			EVector2D b = m2px(p1_m);
			g.DrawLine(p, (float)a.x, (float)a.y, (float) b.x, (float) b.y);
		}

		/// <summary>
		/// Each held arrow key adds 2 px to its axis speed per tick, up to 30. An axis with neither
		/// key held decays by 2 toward zero. Holding both keys cancels the step and prevents decay.
		/// The speed is divided by the scale: at 30 px and 2 px/m, the origin moves 15 m per tick.
		/// Up raises the origin's y.
		/// </summary>
		void onTimer(Object sender, EventArgs e)
		{
			double acc = 2;
			double maxspeed = 30;

			bool upDown = true;
			bool	leftRight = true;
			
			if (KeyboardInfo.GetKeyState(Keys.Up).IsPressed) {
				m_dSpeedy += acc;
				
				if (m_dSpeedy > maxspeed) {
					m_dSpeedy = maxspeed;
				}
				
				upDown = false;
			}
			
			if (KeyboardInfo.GetKeyState(Keys.Down).IsPressed) {
				m_dSpeedy -= acc;
				
				if (m_dSpeedy < -maxspeed) {
					m_dSpeedy = -maxspeed;
				}
				
				upDown = false;
			}
			
			if (KeyboardInfo.GetKeyState(Keys.Right).IsPressed) {
				m_dSpeedx += acc;
				
				if (m_dSpeedx > maxspeed)
				{
					m_dSpeedx = maxspeed;
				}
				
				leftRight = false;
			}
			
			if (KeyboardInfo.GetKeyState(Keys.Left).IsPressed) {
				m_dSpeedx -= acc;
				
				if (m_dSpeedx < -maxspeed)
				{
					m_dSpeedx = -maxspeed;
				}
				
				leftRight = false;
			}
			
			if (upDown) {
				if (m_dSpeedy > 0.0d) {
					m_dSpeedy -= acc;
					
					if (m_dSpeedy < 0.0d) {
						m_dSpeedy = 0.0d;
					}
				}
				
				if (m_dSpeedy < 0.0d) {
					m_dSpeedy += acc;
					
					if (m_dSpeedy > 0.0d) {
						m_dSpeedy = 0.0d;
					}
				}
			}
			
			if (leftRight) {
				if (m_dSpeedx > 0.0d) {
					m_dSpeedx -= acc;
					
					if (m_dSpeedx < 0.0d) {
						m_dSpeedx = 0.0d;
					}
				}
				
				if (m_dSpeedx < 0.0d) {
					m_dSpeedx += acc;
					
					if (m_dSpeedx > 0.0d) {
						m_dSpeedx = 0.0d;
					}
				}
			}
			
			if (m_dSpeedy != 0.0d) {
				double dy_px = m_dSpeedy;
				double dy_m = dy_px / m_dpxpermy;
				
				m_dOriginy_m += dy_m;
				
				dirty = true;
			}
			
			if (m_dSpeedx != 0.0d) {
				double dx_px = m_dSpeedx;
				double dx_m = dx_px / m_dpxpermx;
				
				m_dOriginx_m += dx_m;
				
				dirty = true;
			}
			
			if (dirty)
			{
				dirty = false;
				Invalidate();
			}
		}

		/// <summary>
		/// Asks each TickedAxis for ticks around the origin over the visible span, with an 80-pixel
		/// spacing converted to metres. Each tick is mapped as in m2px, rounded to whole pixels,
		/// drawn as a full-length line and labelled at the top or left edge.
		/// </summary>
		protected void drawGrid(PaintEventArgs e)
		{
			double w_px = this.ClientRectangle.Width;
			double h_px = this.ClientRectangle.Height;

			double w_m = w_px / m_dpxpermx;
			double h_m = h_px / m_dpxpermy;

			double cx_px = this.ClientRectangle.Width * 0.5;
			double cy_px = this.ClientRectangle.Height * 0.5;

			double cag_px = 80;
			double cag_xm = cag_px / m_dpxpermx;
			double cag_ym = cag_px / m_dpxpermy;

			m_Axisx.Setup(m_dOriginx_m, w_m, cag_xm);
			m_Axisy.Setup(m_dOriginy_m, h_m, cag_ym);

			Pen pGrid = new Pen(Color.FromArgb(150, 150, 150));
			Font f = EUtil.newFont("verdana", 9);
			SolidBrush black = new SolidBrush(Color.Black);

			for (int i = 0; i < m_Axisx.m_vTicks.Count; i++)
			{
				double tick_x = m_Axisx.m_vTicks[i];
                int tick_px = (int)Math.Round((cx_px + ((tick_x - m_dOriginx_m) * m_dpxpermx)));

                e.Graphics.DrawLine(pGrid, tick_px, this.ClientRectangle.Top, tick_px, this.ClientRectangle.Bottom);
				String strTick = tick_x.ToString();

				e.Graphics.DrawString(strTick, f, black, (float)tick_px, 0);
			}
			
			for (int i = 0; i < m_Axisy.m_vTicks.Count; i++)
			{
				double tick_y = m_Axisy.m_vTicks[i];
                int tick_py = (int)Math.Round((cy_px - ((tick_y - m_dOriginy_m) * m_dpxpermy)));

                e.Graphics.DrawLine(pGrid, this.ClientRectangle.Left, tick_py, this.ClientRectangle.Right, tick_py);
				String strTick = tick_y.ToString();

				e.Graphics.DrawString(strTick, f, black, 0, (float)tick_py);
			}
		}
		
		/// <summary>
		/// Dragging with the middle button moves the world with the cursor. A 10 px move right at 2
		/// px/m lowers the origin's x by 5 m. y is added because screen y grows downward. The first
		/// move only records the position.
		/// </summary>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Middle)
            {
                if (m_nMousex != -1)
                {
                    int dx = e.X - m_nMousex;
                    int dy = e.Y - m_nMousey;

                    double dx_m = dx / m_dpxpermx;
                    double dy_m = dy / m_dpxpermy;

					m_dOriginx_m -= dx_m;
					m_dOriginy_m += dy_m;

					Invalidate();
				}
			
				m_nMousex = e.X;
				m_nMousey = e.Y;

			} else {
				m_nMousex = -1;
			    m_nMousex = -1;
			}
		}
		
		/// <summary>
		/// One notch (Delta 120) gives r = 1 + 120/800 = 1.15; with Control held, r = 1.015. A
		/// negative delta uses 1/r, so opposite notches cancel. Shift changes only the y scale. The
		/// origin stays fixed, so zooming is about the panel centre.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			bool bH = (ModifierKeys & Keys.Shift) != 0;
			bool bV = (ModifierKeys & Keys.Control) != 0;

			double dr = (double)(Math.Abs(e.Delta)) / 800;

			if (bV)
			{
				dr *= 0.1;
			}

			double r = dr + 1.0;
			
			if (e.Delta < 0) {
				r = 1.0 / r;
			}
			
			if (!bH)
			{
				m_dpxpermx *= r;
			}

			m_dpxpermy *= r;
			Invalidate();
		}

		/// <summary>
		/// Records the time and place of the press for OnMouseUp's quick-click test.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.mouseDownTick = System.Environment.TickCount;
			this.mouseDownPoint = new EVector2D(e.X, e.Y);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e == null || e.Button != System.Windows.Forms.MouseButtons.Right) return;

			if (mouseDownPoint == null) return;

			if (m_host == null) return;
			
			int ellapsedTime = System.Environment.TickCount - this.mouseDownTick;
			EVector2D dplace = new EVector2D(e.X, e.Y);
			double dist_px = dplace.Distance(this.mouseDownPoint);
			
			// TickCount is in milliseconds, so the menu appears only if the right button was
			// released within 100 ms of the press.
			if (ellapsedTime < 100.0)
			{
				ContextMenuStrip cms = new System.Windows.Forms.ContextMenuStrip();
				m_host.getContextMenu(cms.Items);
				
				if (cms.Items.Count > 0)
				{
					System.Drawing.Point loc = this.PointToScreen(e.Location);
					cms.ShowCheckMargin = false;
					cms.ShowImageMargin = false;
					cms.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(cms_ItemClicked);
					cms.Show(loc);
				}
			}
		}
		
		/// <summary>
		/// Maps the clicked item to its position among non-separator items: for [A, separator, B],
		/// clicking B sends 1.
		/// </summary>
		void cms_ItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
		{
			ContextMenuStrip cms = (ContextMenuStrip) sender;

			int nID = 0;

			for (int i = 0; i < cms.Items.Count; i++)
			{
				if (cms.Items[i] is System.Windows.Forms.ToolStripSeparator)
				{
					continue;
				}				

				if (e.ClickedItem == cms.Items[i])
				{
					m_host.OnContextMenuCommand(nID);
					return;
				}

				nID++;
			}
		}

		private Graphics g;

        readonly EBoundingBox viewBox = new EBoundingBox();

		/// <summary>
		/// The view box is rebuilt on every paint for viewTouch. g is kept so that the host's calls
		/// to the drawing helpers during draw2D can use it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pea)
		{
			// visible bounding box
			double w_m = this.ClientSize.Width / m_dpxpermx;
			double h_m = this.ClientSize.Height / m_dpxpermy;

			viewBox.xmin = m_dOriginx_m - (w_m * 0.5);
			viewBox.xmax = m_dOriginx_m + (w_m * 0.5);
			viewBox.ymin = m_dOriginy_m - (h_m * 0.5);
			viewBox.ymax = m_dOriginy_m + (h_m * 0.5);

			g = pea.Graphics;
			float width = Size.Width;
			float height = Size.Height;

			g.FillRectangle(Brushes.Turquoise, 0f, 0f, width, height);

			// let the host ask us to draw in world coordinates
			if (this.m_host != null)
			{
				m_host.draw2D(this, pea);
			}
		}

		/// <summary>
		/// Uses one scale for both axes, the smaller ratio, so the whole w by h area fits. Example:
		/// client 400x300, w=100, h=50 gives r1=4, r2=6, so r=4. (x, y) becomes the centre of the
		/// view.
		/// </summary>
		internal void ZoomTo(double x, double y, double w, double h)
		{
			// fit in horizontally
			double r1 = this.ClientSize.Width / w;
			double r2 = this.ClientSize.Height / h;

			// choose the scale with minimum
			double r = Math.Min(r1, r2);

			this.m_dpxpermx = r;
			this.m_dpxpermy = r;

			this.m_dOriginx_m = x;
			this.m_dOriginy_m = y;

			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion

		/// <summary>
		/// Maps a pixel back to world metres, undoing m2px, but measures the centre from the
		/// control's full Width and Height.
		/// </summary>
		protected void xy2st(int x_px, int y_px, out double s, out double t)
		{
			double cx_px = this.Width * 0.5;
			double cy_px = this.Height * 0.5;

			s = ((x_px - cx_px) / m_dpxpermx) + m_dOriginx_m;
			t = m_dOriginy_m - ((y_px - cy_px) / m_dpxpermy);
		}

		/// <summary>
		/// Places the bitmap's top-left corner at pos0's pixel; the width and height are the
		/// absolute pixel spans between the two mapped corners.
		/// </summary>
		internal void DrawImage(System.Drawing.Bitmap bm, EVector2D pos0, double w_m, double h_m)
		{
			EVector2D pos1 = new EVector2D();
			pos1.x = pos0.x + w_m;
			pos1.y = pos0.y + h_m;

			EVector2D px0 = m2px(pos0);
			EVector2D px1 = m2px(pos1);

			float w_px = (float) Math.Abs(px1.x - px0.x);
			float h_px = (float) Math.Abs(px1.y - px0.y);
			
			g.DrawImage(bm, (float) px0.x, (float) px0.y, w_px, h_px);
		}

		/// <summary>
		/// Tests against the view box from the most recent OnPaint.
		/// </summary>
		internal bool viewTouch(EBoundingBox bb)
		{
		    return viewBox.Touch2D(bb);
		}

		/// <summary>
		/// Draws the four edges of the rectangle between the mapped min and max corners.
		/// </summary>
		internal void drawBox(Pen pen, EBoundingBox bb)
		{
			EVector2D p0 = m2px(new EVector2D(bb.xmin, bb.ymin));
			EVector2D p1 = m2px(new EVector2D(bb.xmax, bb.ymax));

			g.DrawLine(pen, (float)p0.x, (float)p0.y, (float)p1.x, (float)p0.y); // top
			g.DrawLine(pen, (float)p1.x, (float)p0.y, (float)p1.x, (float)p1.y); // right
			g.DrawLine(pen, (float)p1.x, (float)p1.y, (float)p0.x, (float)p1.y); // bottom
			g.DrawLine(pen, (float)p0.x, (float)p1.y, (float)p0.x, (float)p0.y); // left
		}
	}
}
