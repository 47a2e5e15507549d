/*
 * Docked 2D views of an EBOSS volume: an abstract base, a front cross-section view and a side
 * view. To paint, the base fetches the owner's scans and derives a cells-per-pixel scale from the
 * largest scan. It then locks a reused 32-bit bitmap and lets the subclass fill the pixels; the
 * subclass also rebuilds the shared transform t. Next, paintOverlay queues gate lines in a
 * PaintHelp and draws other markers. Mouse handlers use t to map pixels to scan and depth
 * coordinates, drag the depth gates, update the depth readout, scroll along the scans and retarget
 * the 3D camera. t stays null until the first paint, and handlers that need it return early until
 * then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.ESerializer;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.Utils;
using System.Drawing.Imaging;
using Alvetro.Common.MGeometry;
using NaviModel.ActionItems;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel.eboss {
    /// <summary>
    /// Each subclass supplies its dock side, its pixel painter, its overlay and its scale rule.
    /// </summary>
    public abstract class EBossViewNode : ENMSelectable, FreeDrawGraphicsForm.IOwner {
        protected FreeDrawGraphicsForm f = null;
        /// <summary>
        /// Kept between paints and reallocated only when the client size changes.
        /// </summary>
        private Bitmap bm = null;
        /// <summary>
        /// Voxel cells per screen pixel and the pixel extent used to compute it. Both are
        /// recomputed on every paint and read by mouse_wheel_move_along.
        /// </summary>
        public double cells_per_px;
        public int view_size_px;
        public NMReference<EBOSS> owner = new NMReference<EBOSS>();

        /// <summary>
        /// A larger value means more cells per pixel, which shows more of the scan.
        /// </summary>
        public double viewzoom = 1;
        /// <summary>
        /// 0 means no gate is hovered, 1 means gate0 and 2 means gate1. It is set by
        /// mouse_move_gate_handler and read when drawing and on mouse up.
        /// </summary>
        protected int mousehover = 0;
        /// <summary>
        /// Rebuilt by doPixelPaint on every paint.
        /// </summary>
        protected transform t;
        const int TOUCH_DISTANCE_PX = 5;

        public override void DrawGL(GLParameters parms) {
            base.DrawGL(parms);
        }

        public override void GetActions(ActionCollection ac) {
            base.GetActions(ac);
        }

        /// <summary>
        /// The form is created once. The dock side is chosen by atbottom only at creation.
        /// </summary>
        public override EDockForm getForm() {
            if (f == null) {
                f = new FreeDrawGraphicsForm(this, atbottom() ? DockState.DockBottom : DockState.DockRight);
            }
            return f;
        }

        protected abstract bool atbottom();

        public override void Serialize(ESerializer ser) {
            base.Serialize(ser);

            ser.SerializeReference(owner, "Owner");
        }

        public void keydown(KeyEventArgs e) {
        }

        public void keydown(PreviewKeyDownEventArgs e) {
        }

        public virtual void mousedown(MouseEventArgs e) {
        }

        public void mouseleave() {
        }

        public virtual void mousemove(MouseEventArgs e) {
        }

        internal void invalidate() {
            this.f?.Invalidate();
        }

        public virtual void mousewheel(MouseEventArgs e) {
        }

        /// <summary>
        /// On right-click, the menu offers the debug toggle only in test versions; in other
        /// versions an empty menu is shown.
        /// </summary>
        public virtual void mouseup(MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                ContextMenuStrip cm = new ContextMenuStrip();
                if (DataModel.IsTestVersion()) {
                    var miinfo = cm.Items.Add("DEBUG show info", null, (a, b) => {
                        onToggleInfo();
                    }) as ToolStripMenuItem;
                    miinfo.Checked = FreeDrawGraphicsForm.showperformance;
                }

                cm.Show(Cursor.Position);
            }
        }

        /// <summary>
        /// showperformance is static, so toggling it affects every FreeDrawGraphicsForm. The owner
        /// is asked to invalidate so the change appears.
        /// </summary>
        private void onToggleInfo() {
            FreeDrawGraphicsForm.showperformance = !FreeDrawGraphicsForm.showperformance;
            this.owner.Target?.invalidate();
        }

        protected virtual unsafe void doPixelPaint(int* a, int w, int h, EBOSS eb) {
        }

        /// <summary>
        /// An error, whether from missing data or an exception during painting, is drawn in red at
        /// the centre of the view. Out-of-memory gets its own message.
        /// </summary>
        public void onPaint(GraphicsWrapper gw) {
            var parms = getPaintParamaters(out string error);
            if (parms != null) {
                try {
                    onPaint_unsafe(gw, parms.eb, parms.scans);
                } catch (OutOfMemoryException) {
                    error = "Out of memory";
                } catch (Exception) {
                    error = "Paint error";
                }
            }

            if (error != null) {
                if (gw is FormGraphicsWrapper fgw) {
                    Graphics g = fgw.g;
                    if (g != null)
                        g.DrawString(error, AlvetroFonts.getFont("Roboto", 16), Brushes.Red, gw.Width / 2, gw.Height / 2, 1, 1);
                }
            }
        }

        private class PaintParameters {
            public EBOSS eb;

            public List<Scan> scans;
        }

        /// <summary>
        /// Returns null with a message when there is no owner or no scans. ToList hands the painter
        /// a separate list of the same Scan objects.
        /// </summary>
        private PaintParameters getPaintParamaters(out string error) {
            error = null;
            EBOSS eb = this.owner.Target;
            if (eb == null) {
                error = "No eBoss data";
                return null;
            }

            List<Scan> scans = eb.scans;
            if (scans == null || !scans.Any()) {
                error = "No voxels";
                return null;
            }

            return new PaintParameters() { eb = eb, scans = scans.ToList() };
        }

        /// <summary>
        /// The scale is computed before the wrapper type check, so cells_per_px and view_size_px
        /// stay current even when nothing is drawn.
        /// </summary>
        unsafe public void onPaint_unsafe(GraphicsWrapper gw, EBOSS eb, List<Scan> scans) {
            int w = (int)gw.Width;
            int h = (int)gw.Height;
            // The maxima are taken over all scans, so the scale fits the largest one.
            int wmax = scans.Max(k => k.w);
            int hmax = scans.Max(k => k.h);
            cells_per_px = calculate_cells_per_pixel(w, h, wmax, hmax, out view_size_px);
            if (!(gw is FormGraphicsWrapper fgw)) {
                return;
            }
            Graphics g = fgw.g;
            if (g == null) {
                return;
            }

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

            // A new bitmap is allocated only when w or h differs from the current one.
            if (bm == null || bm.Width != w || bm.Height != h) {
                bm?.Dispose();
                bm = new Bitmap(w, h, PixelFormat.Format32bppRgb);
            }

            // In Format32bppRgb each pixel is one int, so doPixelPaint can address pixel (x, y) as
            // a[y * w + x].
            BitmapData d = bm.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            int* a = (int*)d.Scan0;

            // An exception from the painter is dropped so UnlockBits still runs and the partial
            // image is still drawn.
            try {
                doPixelPaint(a, w, h, eb);
            } catch (Exception) {
            }
            bm.UnlockBits(d);
            g.DrawImageUnscaled(bm, 0, 0);

            // The gate values are copied into the helper. The overlay queues lines into it, paint
            // draws them, and dispose frees its seafloor pen and brush.
            var paintHelp = new PaintHelp();
            paintHelp.gate0 = eb.gate0;
            paintHelp.gate1 = eb.gate1;
            paintOverlay(g, eb, w, h, paintHelp);
            paintHelp.paint(g);
            paintHelp.dispose();

            if (FreeDrawGraphicsForm.showperformance) {
                drawCenterCross(eb, w, h, g);
            }
        }

        /// <summary>
        /// Each distance is appended only when it is positive; with neither, just "DOB:" is drawn
        /// at the top-left.
        /// </summary>
        public void drawDOBmessage(Graphics g) {
            var eb = this.owner.Target;
            if (eb == null) {
                return;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("DOB:");
            if (eb.dob_detected > 0)
                sb.Append(" Detected=" + EUtil.FormatWithXYUnit(eb.dob_detected, true));
            if (eb.dob_altimeter > 0)    
                sb.Append(" Altimeter=" + EUtil.FormatWithXYUnit(eb.dob_altimeter, true));
            g.DrawString(sb.ToString() , AlvetroFonts.getFont("Roboto", 14), Brushes.White, 0, 0);
        }

        /// <summary>
        /// Draws 20 px ticks at the middle of each edge to mark the view centre, plus the current
        /// view_along value.
        /// </summary>
        private static void drawCenterCross(EBOSS eb, int w, int h, Graphics g) {
            g.DrawString("view_along=" + eb.view_along.ToString(), GlobalSingleton.MF.Font, Brushes.Yellow, 0, 0);
            g.DrawLine(Pens.Yellow, w / 2, 0, w / 2, 20);
            g.DrawLine(Pens.Yellow, w / 2, h - 20, w / 2, h);
            g.DrawLine(Pens.Yellow, 0, h / 2, 20, h / 2);
            g.DrawLine(Pens.Yellow, w - 20, h / 2, w, h / 2);
        }

        protected virtual void paintOverlay(Graphics g, EBOSS eb, int w, int h, PaintHelp paintHelp) {
        }

        /// <summary>
        /// One wheel-up event divides viewzoom by 1.1, for example 1 → 0.909, which means fewer
        /// cells per pixel and so zooms in. Wheel-down multiplies it by 1.1.
        /// </summary>
        protected void zoom(MouseEventArgs e) {
            double zoomfactor = 1.1;
            if (e.Delta > 0) {
                viewzoom = viewzoom / zoomfactor;
            } else {
                viewzoom = viewzoom * zoomfactor;
            }
        }

        /// <summary>
        /// One notch, with Delta 120, moves by a tenth of the visible extent in cells. For example,
        /// cells_per_px 2 and view_size_px 800 move view_along by 160. Because the division is by
        /// an integer, a Delta below 120 in size moves nothing.
        /// </summary>
        protected void mouse_wheel_move_along(MouseEventArgs e) {
            EBOSS eb = this.owner.Target;
            if (eb == null) {
                return;
            }

            double frac_of_view = 0.1;
            int clicks = e.Delta / 120;
            eb.view_along += (int)(frac_of_view * cells_per_px * view_size_px * clicks);
        }

        /// <summary>
        /// While the left button is held, the hovered gate is set to the cursor depth. Otherwise
        /// the hover is recomputed from the pixel distance to each gate line. gate1 is tested last,
        /// so it wins when both are within 5 px.
        /// </summary>
        protected void mouse_move_gate_handler(MouseEventArgs e, double z_voxel) {
            EBOSS eb = this.owner.Target;
            if (eb == null) {
                return;
            }

            if (t == null) {
                return;
            }
            if (e.Button == MouseButtons.Left) { // gate handle
                if (mousehover == 1) {
                    this.owner.Target?.setGate0((int)z_voxel);
                }
                if (mousehover == 2) {
                    this.owner.Target?.setGate1((int)z_voxel);
                }
            } else {
                var y = e.Y;
                var y0 = t.t2y(eb.gate0);
                var y1 = t.t2y(eb.gate1);
                mousehover = 0;
                if (Math.Abs(y0 - y) < TOUCH_DISTANCE_PX) {
                    mousehover = 1;
                }
                if (Math.Abs(y1 - y) < TOUCH_DISTANCE_PX) {
                    mousehover = 2;
                }
            }
        }

        /// <summary>
        /// The hovered gate gets two extra lines at ±1 px so that it looks thicker.
        /// </summary>
        protected void drawDepthGate(Graphics g, EBOSS eb, int w, PaintHelp ph, int y0, int y1) {
            ph.DrawLine(0, y0, w, y0);
            ph.DrawLine(0, y1, w, y1);

            if (mousehover == 1) {
                ph.DrawLine(0, y0 - 1, w, y0 - 1);
                ph.DrawLine(0, y0 + 1, w, y0 + 1);
            }
            if (mousehover == 2) {
                ph.DrawLine(0, y1 - 1, w, y1 - 1);
                ph.DrawLine(0, y1 + 1, w, y1 + 1);
            }
        }

        protected abstract double calculate_cells_per_pixel(int w_px, int h_px, int w_voxels, int h_voxels, out int view_size_px);
    }


    /// <summary>
    /// A linear map between pixel coordinates and scan coordinates. The pixel (x0, y0) corresponds
    /// to (s0, t0), and each pixel step moves s by s_per_px and t by t_per_px. For example, with
    /// x0=400, s0=0 and s_per_px=2, x=410 gives s=20, and s2x(20) returns 410.
    /// </summary>
    public class transform {
        double x0, y0; // mouse coordinates
        double s0, t0; // scan indicies
        double s_per_px;
        double t_per_px;

        public transform(double x0, double y0, double s0, double t0, double s_per_x, double t_per_y) {
            this.x0 = x0;
            this.y0 = y0;
            this.s0 = s0;
            this.t0 = t0;
            this.s_per_px = s_per_x;
            this.t_per_px = t_per_y;
        }

        public double x2s(double x) {
            return (x - x0) * s_per_px + s0;
        }

        public double y2t(double y) {
            return (y - y0) * t_per_px + t0;
        }

        public double s2x(double s) {
            return ((s - s0) / s_per_px) + x0;
        }

        public double t2y(double t) {
            return ((t - t0) / t_per_px) + y0;
        }
    }

    public class EBossViewNodeFront : EBossViewNode {
        public EBossViewNodeFront() {
        }

        public EBossViewNodeFront(EBOSS owner) {
            this.owner.Target = owner;
            this.EModel.Name = "Cross section";
        }

        protected override bool atbottom() {
            return false;
        }

        /// <summary>
        /// The horizontal centre of the view maps to across index 0 and the top row maps to depth
        /// 0, with the same scale on both axes. The gate is passed as a start depth and a height.
        /// </summary>
        protected override unsafe void doPixelPaint(int* a, int w, int h, EBOSS eb) {
            t = new transform(w / 2, 0, 0, 0, cells_per_px, cells_per_px);
            CrossSectionPainter.paintFront(a, w, h, eb, t, eb.gate0, eb.gate1 - eb.gate0);
        }

        protected override void paintOverlay(Graphics g, EBOSS eb, int w, int h, PaintHelp ph) {
            var y0 = (int)t.t2y(ph.gate0);
            var y1 = (int)t.t2y(ph.gate1);
            drawDepthGate(g, eb, w, ph, y0, y1);

            if (eb.showbottomdetect) {
                drawbottom(g, eb, w, ph);
            }

            drawDOBmessage(g);
        }

        /// <summary>
        /// Both fits are computed and the larger cells-per-pixel is kept, so the whole scan fits in
        /// both directions. For example, an 800×600 px view of a 400×600 voxel scan at zoom 1 gives
        /// cpp_w 0.5 and cpp_h 1.0, so it returns 1.0 with view_size_px 600.
        /// </summary>
        protected override double calculate_cells_per_pixel(int w_px, int h_px, int w_voxels, int h_voxels, out int view_size_px) {
            double w_cells = viewzoom * w_voxels;
            double h_cells = viewzoom * h_voxels;
            double cpp_w = w_cells / w_px;
            double cpp_h = h_cells / h_px;

            if (cpp_w > cpp_h) {
                view_size_px = w_px;
                return cpp_w;
            } else {
                view_size_px = h_px;
                return cpp_h;
            }
        }

        /// <summary>
        /// The line is drawn only when view_along is a valid index into the detected bottom list.
        /// </summary>
        private void drawbottom(Graphics g, EBOSS eb, int w, PaintHelp ph) {
            var bottom = eb.bd.bottom;
            if (bottom == null)
                return;

            int along = eb.view_along;
            if (0 <= along) {
                if (along < bottom.Count) {
                    var z = bottom[along];
                    var y = (int)t.t2y(z);
                    g.DrawLine(ph.seafloorPen, 0, y, w, y);
                }
            }
        }

        /// <summary>
        /// A plain wheel steps view_along by one scan and Ctrl+wheel zooms. With Shift held nothing
        /// changes, though the view is still invalidated.
        /// </summary>
        unsafe public override void mousewheel(MouseEventArgs e) {
            EBOSS eb = this.owner.Target;
            if (eb == null) {
                return;
            }

            bool ctrl = (Control.ModifierKeys & Keys.Control) != 0;
            bool shift = (Control.ModifierKeys & Keys.Shift) != 0;
            if (!shift) {
                if (ctrl) {
                    zoom(e);
                } else {
                    if (e.Delta > 0) {
                        eb.view_along++;
                    } else {
                        eb.view_along--;
                    }
                }
            }
            eb.invalidate();
        }

        /// <summary>
        /// The gate hover or drag is updated, and the depth readout is recomputed for the current
        /// along index at the cursor depth.
        /// </summary>
        public override void mousemove(MouseEventArgs e) {
            EBOSS eb = this.owner.Target;
            if (eb == null) {
                return;
            }
            if (t == null) {
                return;
            }
            double s = t.x2s(e.X);
            double z_voxel = t.y2t(e.Y);
            mouse_move_gate_handler(e, z_voxel);
            eb.calculate_dob(eb.view_along, z_voxel);
        }

        /// <summary>
        /// A left click away from the gates converts the click to across and depth voxel indices
        /// for the current scan. Both are scaled by that scan's voxel_size_z_m × 100 before the
        /// camera is retargeted.
        /// </summary>
        public override void mouseup(MouseEventArgs e) {
            base.mouseup(e);
            int w = ((Control)f).ClientRectangle.Width;
            int h = ((Control)f).ClientRectangle.Height;
            EBOSS m = this.owner.Target;
            if (m == null) {
                return;
            }
            if (t == null) {
                return;
            }

            if (mousehover == 0) {
                if (e.Button == MouseButtons.Left) {
                    var across = t.x2s(e.X);
                    var along = t.y2t(e.Y);
                    Scan scan = m.getScan(m.view_along);
                    if (scan != null) {
                        EVector3D p = m.ca.stz2xyz(m.view_along, across * scan.voxel_size_z_m * 100, along * scan.voxel_size_z_m * 100);
                        GlobalSingleton.glp.Camera.SetTarget(p);
                    }
                }
            }
            m.invalidate();
        }
    }

    public class EBossViewNodeSide : EBossViewNode {
        public EBossViewNodeSide() {
        }

        public EBossViewNodeSide(EBOSS owner) {
            this.owner.Target = owner;
            this.EModel.Name = "Side View";
        }

        protected override bool atbottom() {
            return true;
        }

        /// <summary>
        /// The view centre maps to the current view_along, so changing view_along scrolls the image
        /// horizontally.
        /// </summary>
        protected override unsafe void doPixelPaint(int* a, int w, int h, EBOSS eb) {
            t = new transform(w / 2, 0, eb.view_along, 0, cells_per_px, cells_per_px);
            CrossSectionPainter.paintSide(a, w, h, eb, t);
        }

        /// <summary>
        /// Gate and cursor lines are queued in the helper, while the other markers are drawn
        /// directly. An exception anywhere stops the remaining items without showing a message.
        /// </summary>
        protected override void paintOverlay(Graphics g, EBOSS eb, int w, int h, PaintHelp ph) {
            try {
                var y0 = (int)t.t2y(ph.gate0);
                var y1 = (int)t.t2y(ph.gate1);
                drawAlongCursor(g, eb, h, ph);
                drawDepthGate(g, eb, w, ph, y0, y1);
                drawDetectedSeaFloor(g, eb, w, h);
                drawBottomFromAltitude(g, eb.m.track, eb, t, ph);
                drawDOBmessage(g);
                drawMouseCursor(g);
            } catch { 
            }
        }

        /// <summary>
        /// Entries of -1 are skipped without resetting the last point, so the line bridges across
        /// them to the next valid value.
        /// </summary>
        private void drawDetectedSeaFloor(Graphics g, EBOSS eb, int w, int h) {
            if (!eb.showbottomdetect) {
                return;
            }

            var bottom = eb.bd.bottom;
            if (bottom != null) {
                int last_x = -1, last_y = -1;
                for (int i = 0; i < bottom.Count; i++) {
                    if (bottom[i] != -1) {
                        int new_x = (int)t.s2x(i);
                        int new_y = (int)t.t2y(bottom[i]);
                        if (last_x != -1) { 
                            g.DrawLine(Pens.White, last_x, last_y, new_x, new_y);
                        }
                        last_x = new_x;
                        last_y = new_y;
                    }
                }
            }
        }

        /// <summary>
        /// Because t is centred on view_along, this line sits at the horizontal centre of the view.
        /// </summary>
        private void drawAlongCursor(Graphics g, EBOSS eb, int h, PaintHelp ph) {
            var x0 = (int)t.s2x(eb.view_along);
            ph.DrawLine(x0, 0, x0, h);
        }

        /// <summary>
        /// A 4 px black cross with 31 px arms, then a 2 px white cross with 30 px arms on top, so
        /// the cursor stays visible on both light and dark pixels.
        /// </summary>
        private void drawMouseCursor(Graphics g) {
            var pos = getForm().PointToClient(Cursor.Position);
            var d0 = 30;
            var d = 31;
            var thickRed = new Pen(Color.Black, 4);
            var thinWhite = new Pen(Color.White, 2);
            g.DrawLine(thickRed, pos.X - d, pos.Y, pos.X + d, pos.Y);
            g.DrawLine(thickRed, pos.X, pos.Y - d, pos.X, pos.Y + d);
            g.DrawLine(thinWhite, pos.X - d0, pos.Y, pos.X + d0, pos.Y);
            g.DrawLine(thinWhite, pos.X, pos.Y - d0, pos.X, pos.Y + d0);
        }

        /// <summary>
        /// Each track record whose time maps to a scan index is plotted at that scan, at depth (alt
        /// + offs_m) divided by that scan's voxel size. For example, alt 10 m, offs_m 0.5 and a
        /// voxel size of 0.05 m give 210. Records that do not map are skipped.
        /// </summary>
        private static void drawBottomFromAltitude(Graphics g, List<track_record> track, EBOSS eb, transform t, PaintHelp ph) {
            var points = new List<int>(track.Count * 2);
            for (int i = 0; i < track.Count; i++) {
                if (eb.tt.time_2_scanindex(track[i].time_s, out double scanIndex)) {
                    int si = (int)scanIndex;
                    double vps_m = 1 / eb.getScan(si).voxel_size_z_m;
                    var alt = (track[i].alt + eb.offs_m) * vps_m;
                    var x = (int)t.s2x(si);
                    var y = (int)t.t2y(alt);
                    points.Add(x);
                    points.Add(y);
                }
            }

            // black under
            for (int i = 0; i < points.Count; i += 2) {
                var x = points[i + 0];
                var y = points[i + 1];
                g.FillRectangle(Brushes.Black, x - 2, y - 2, 5, 5);
            }

            for (int i = 0; i < points.Count; i += 2) {
                var x = points[i + 0];
                var y = points[i + 1];
                g.FillRectangle(ph.seafloorBrush, x- 1, y - 1, 3, 3);
            }
        }

        /// <summary>
        /// Repaints when offs_m has changed since the last check, since the altitude dots depend on
        /// it. It always returns false.
        /// </summary>
        public override bool OnTimer(int ticks) {
            var eb = this.owner.Target;
            if (eb == null) {
                return false;
            }
            if (DirtyCheck.begin(this, "gbkhy").add(eb.offs_m).isDirty()) {
                invalidate();
            }
            return false;
        }

        /// <summary>
        /// Unlike the front view, the readout uses the along position under the cursor rather than
        /// view_along.
        /// </summary>
        public override void mousemove(MouseEventArgs e) {
            EBOSS eb = this.owner.Target;
            if (eb == null) {
                return;
            }
            if (t == null) {
                return;
            }
            double s = t.x2s(e.X);
            double t_ = t.y2t(e.Y);
            mouse_move_gate_handler(e, t_);
            eb.calculate_dob(s, t_);
        }

        public override void mousedown(MouseEventArgs e) {
            base.mousedown(e);
        }

        /// <summary>
        /// A left click away from the gates takes the clicked scan and depth and looks across that
        /// scan's range for the brightest cell. The camera is then targeted there. If no intensity
        /// exceeds 0, across stays 0.
        /// </summary>
        public override void mouseup(MouseEventArgs e) {
            base.mouseup(e);
            EBOSS eb = this.owner.Target;
            if (eb == null) {
                return;
            }
            if (t == null) {
                return;
            }

            if (mousehover == 0) {
                if (e.Button == MouseButtons.Left) {
                    var s = t.x2s(e.X);
                    var t_ = t.y2t(e.Y);
                    Scan scan = eb.getScan((int)s);
                    if (scan != null) {
                        var brightest = 0f;
                        var across = 0;
                        EBOSS.getAcrossRange(scan, out int csi, out int cei);
                        // The range from getAcrossRange is half-open: csi is included and cei is
                        // not.
                        for (int i = csi; i < cei; i++) {
                            var intensity = EBOSS.getIntensity(scan, i, (int)t_);
                            if (intensity > brightest) {
                                brightest = intensity;
                                across = i;
                            }
                        }

                        EVector3D p = eb.ca.stz2xyz(s, across * scan.voxel_size_z_m * 100, t_ * scan.voxel_size_z_m * 100);
                        GlobalSingleton.glp.Camera.SetTarget(p);
                    }
                }
            }
            eb.invalidate();
        }

        public override void mousewheel(MouseEventArgs e) {
            EBOSS eb = this.owner.Target;
            if (eb == null) {
                return;
            }

            var shift = (Control.ModifierKeys & Keys.Shift) != 0;
            var ctrl = (Control.ModifierKeys & Keys.Control) != 0;
            if (ctrl) {
                zoom(e);
            } else {
                mouse_wheel_move_along(e);
            }
            eb.invalidate();
        }

        /// <summary>
        /// Only the vertical fit is used: a scan 600 voxels deep in a 300 px tall view at zoom 1
        /// gives 2 cells per pixel. The width is returned as view_size_px, so wheel scrolling steps
        /// are based on the width.
        /// </summary>
        protected override double calculate_cells_per_pixel(int w_px, int h_px, int w_voxels, int h_voxels, out int view_size_px) {
            view_size_px = w_px;
            double cells_per_pixel = viewzoom * h_voxels / h_px;
            return cells_per_pixel;
        }
    }
}
