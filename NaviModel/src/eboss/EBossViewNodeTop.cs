/*
 * Draws the top-down section of an EBOSS for the z window from gate0 to gate1, and lets the mouse
 * steer it. doPixelPaint picks a vertical layout when the view is taller than wide. It stores the
 * size and layout in fields, builds t, and paints through CrossSectionPainter. paintOverlay, getAA
 * and getXY read that layout and t afterwards, so they only give meaningful results once a paint
 * has run. A left click moves the camera to the strongest sample in the z window under the clicked
 * point, and the wheel shifts the z window, zooms or moves along.
 */
using Alvetro.Common.MGeometry;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.eboss {
    public class EBossViewNodeTop : EBossViewNode {
        protected bool vertical;
        int w;
        int h;
        public EBossViewNodeTop() {
        }
        public EBossViewNodeTop(EBOSS owner) {
            this.owner.Target = owner;
            EModel.Name = "Top View";
        }
        protected override bool atbottom() {
            return true;
        }

        protected unsafe override void doPixelPaint(int* a, int w, int h, EBOSS eb) {
            this.w = w;
            this.h = h;
            // Taller than wide puts the along axis on the screen's y axis; a square view counts as
            // horizontal.
            vertical = h > w;
            int z0 = eb.gate0;
            // Number of z layers painted; for example, gate0 100 and gate1 150 give z0 100 and nz
            // 50.
            int nz = eb.gate1 - eb.gate0;
            if (vertical) {
                // In the vertical layout, view_along goes in the other centre slot and the last
                // scale is negated, matching paintTopUpwards; getAA and getXY swap the axes the
                // same way.
                t = new transform(w / 2d, h / 2d, 0, eb.view_along, cells_per_px, -cells_per_px);
                CrossSectionPainter.paintTopUpwards(a, w, h, eb, t, z0, nz);
            }
            else {
                t = new transform(w / 2d, h / 2d, eb.view_along, 0, cells_per_px, cells_per_px);
                CrossSectionPainter.paintTop(a, w, h, eb, t, z0, nz);
            }
        }
        protected override double calculate_cells_per_pixel(int w_px, int h_px, int w_voxels, int h_voxels, out int view_size_px) {
            // The longer pixel side becomes view_size_px, and the returned ratio is viewzoom times
            // the voxel width divided by one pixel side.
            if (h_px > w_px) {    //vertical format, longer than width
                view_size_px = h_px;
                return this.viewzoom * w_voxels / w_px;
            }
            else {
                view_size_px = w_px;
                return this.viewzoom * w_voxels / h_px;
            }
        }
        protected override void paintOverlay(Graphics g, EBOSS eb, int w, int h, PaintHelp ph) {
            double along;
            double across;
            // Marks the current view_along position with a line across the view: horizontal in the
            // vertical layout, vertical otherwise.
            getXY(eb.view_along, 0, out along, out across);
            if (vertical) {
                ph.DrawLine(0, (int)across, w, (int)across);
            }
            else {
                ph.DrawLine((int)along, 0, (int)along, h);
            }
        }
        public override void mousemove(MouseEventArgs e) {
            // t stays null until the first paint, so the base handler is skipped until then.
            if (owner.Target == null) return;
            if (t == null) return;
            base.mousemove(e);
        }
        /// <summary>
        /// Maps a pixel to along and across through t, swapping x and y by layout and truncating
        /// each to a whole number.
        /// </summary>
        private void getAA(int x_px, int y_px, out double along, out double across) {
            if (vertical) {
                along = (int)t.y2t(y_px);
                across = (int)t.x2s(x_px);
            }
            else {
                along = (int)t.x2s(x_px);
                across = (int)t.y2t(y_px);
            }
        }
        /// <summary>
        /// Inverse of getAA: places an along/across pair in pixels, also truncated to whole
        /// numbers.
        /// </summary>
        private void getXY(double along, double across, out double x_px, out double y_px) {
            if (vertical) {
                x_px = (int)t.s2x(across);
                y_px = (int)t.t2y(along);
            }
            else {
                x_px = (int)t.s2x(along);
                y_px = (int)t.t2y(across);
            }
        }

        public override void mousedown(MouseEventArgs e) {
            base.mousedown(e);
        }
        public override void mouseup(MouseEventArgs e) {
            base.mouseup(e);
            var eb = owner.Target;
            if (eb == null)
                return;
            if (t == null)
                return;
            // Only a left release while mousehover is 0 picks a target, but every release that
            // gets past the guards still invalidates the EBOSS.
            if (mousehover == 0) {
                if (e.Button == MouseButtons.Left) {
                    double along, across;
                    getAA(e.X, e.Y, out along, out across);
                    Scan scan = eb.getScan((int)along);
                    // Stays 0 when no sample in [gate0, gate1) exceeds 0, since maxval starts at 0
                    // and only strictly larger values replace it.
                    int searchz = 0;
                    if (scan != null) {
                        float maxval = 0;
                        for (int z = eb.gate0; z < eb.gate1; z++) {
                            float f = EBOSS.getIntensity(scan, (int)across, z);
                            if (f > maxval) {
                                maxval = f;
                                searchz = z;
                            }
                        }
                        // across and searchz are each scaled by the scan's voxel_size_z_m times
                        // 100 before conversion, while along is passed unscaled.
                        EVector3D p = eb.ca.stz2xyz(along, across * scan.voxel_size_z_m * 100, searchz * scan.voxel_size_z_m * 100);
                        GlobalSingleton.glp.Camera.SetTarget(p);
                    }
                }
            }
            eb.invalidate();
        }
        public override void mousewheel(MouseEventArgs e) {
            var eb = owner.Target;
            if (eb == null)
                return;
            var manager = eb.m_Parent as NMEBossManager;
            if (manager == null) return;
            bool shiftKeyDown = (Control.ModifierKeys & Keys.Shift) != 0;
            bool controlKeyDown = (Control.ModifierKeys & Keys.Control) != 0;
            // Shift moves the gate window one step and keeps its width: raising sets gate1 first
            // and lowering sets gate0 first, so neither setter pushes the other bound. For
            // example, gate0 5 and gate1 6 raised give setGate1(7) then setGate0(6), which is
            // 6..7; setting gate0 first would push gate1 to 7 and then to 8. At gate0 0, a step
            // down is clamped and the window narrows.
            if (shiftKeyDown) {
                if (e.Delta > 0) {
                    manager.setGate1(manager.gate1 + 1);
                    manager.setGate0(manager.gate0 + 1);
                }
                else {
                    manager.setGate0(manager.gate0 - 1);
                    manager.setGate1(manager.gate1 - 1);
                }
            }
            else {
                // Ctrl plus the wheel zooms; a plain wheel moves along.
                if (controlKeyDown) {
                    zoom(e);
                }
                else {
                    mouse_wheel_move_along(e);
                }
            }
            manager.invalidate();
        }
    }
}
