/*
 * Draws a well path's casing sections as a scaled diagram in a docked form. The node holds a
 * reference to the well path, which is the only thing it serializes, and creates its form on first
 * request. Each timer tick invalidates the form, and drawing is done in onPaint. The mouse and key
 * handlers are required by the form's owner interface and do nothing.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using SelroNor;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// View of a well path's casing schematic: measured depth downwards, each casing section
    /// drawn as its two walls (between inner and outer diameter) from its start to its end
    /// measured depth, in the section's colour, widths exaggerated to fill the view.
    /// </summary>
    public class WellPathSchematicViewNode : ENMSelectable, FreeDrawGraphicsForm.IOwner
    {
        NMReference<WellPath> wellPath = new NMReference<WellPath>();
        FreeDrawGraphicsForm form;

        public WellPathSchematicViewNode()
        {
            EModel.Name = "Well Schematic";
        }

        public WellPathSchematicViewNode(WellPath wp) : this()
        {
            wellPath.Target = wp;
            EModel.Name = "Well Schematic - " + wp.GetLabel();
        }

        public static string s_GetTypeName() { return "WellPathSchematicViewNode"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public override EDockForm getForm()
        {
            // The form is created once and reused, so every later call returns the same docked
            // window.
            if (form == null)
                form = new FreeDrawGraphicsForm(this, WeifenLuo.WinFormsUI.Docking.DockState.DockRight);
            return form;
        }

        public override bool OnTimer(int ticks)
        {
            bool changed = base.OnTimer(ticks);
            // form stays null until getForm is called, so ticks before then only run the base
            // handler.
            form?.Invalidate();
            return changed;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(wellPath, "WellPath");
        }

        public void onPaint(GraphicsWrapper gw)
        {
            gw.Clear(Color.White);
            var sections = wellPath.Target?.getSelectables<CasingSection>();
            // With no well path or no casing sections, the view is left blank white.
            if (sections == null || sections.Count == 0) return;

            const double margin = 30;
            double maxMd = sections.Max(s => Math.Max(s.md0, s.md1));
            double maxRadius = sections.Max(s => s.outer_diameter_m) * 0.5;
            // This prevents division by zero in the scales below when every depth or every
            // diameter is zero.
            if (maxMd <= 0 || maxRadius <= 0) return;
            // For a view 600 high and maxMd 1000 m, yScale = (600 - 60) / 1000 = 0.54 pixels per
            // metre, so the deepest point lands 30 pixels above the bottom.
            double yScale = (gw.Height - 2 * margin) / maxMd;
            // The widest casing's outer radius fills half the width less the margin: width 400 and
            // outer diameter 0.5 m give xScale = (200 - 30) / 0.25 = 680.
            double xScale = (gw.Width * 0.5 - margin) / maxRadius;
            double xc = gw.Width * 0.5;

            var black = gw.CreatePen(Color.Black);
            var font = gw.CreateFont("Arial", 10);
            var textBrush = gw.CreateBrush(Color.Black);
            foreach (var s in sections)
            {
                // Min and Abs let md0 and md1 come in either order.
                double y0 = margin + Math.Min(s.md0, s.md1) * yScale;
                double h = Math.Abs(s.md1 - s.md0) * yScale;
                double ro = s.outer_diameter_m * 0.5 * xScale;
                double ri = s.inner_diameter_m * 0.5 * xScale;
                var brush = gw.CreateBrush(s.color);
                // Each wall is a rectangle ro - ri wide. The left wall runs from the outer radius
                // to the inner radius left of centre, and the right wall mirrors it.
                gw.FillRectangle(brush, xc - ro, y0, ro - ri, h);
                gw.FillRectangle(brush, xc + ri, y0, ro - ri, h);
                gw.DrawRectangle(black, xc - ro, y0, ro - ri, h);
                gw.DrawRectangle(black, xc + ri, y0, ro - ri, h);
                // The label sits beside the section's bottom edge and shows its deepest measured
                // depth with at most one decimal.
                gw.DrawString(s.GetLabel() + " " + Math.Max(s.md0, s.md1).ToString("0.#") + " m", font, textBrush, xc + ro + 4, y0 + h, 0, 1);
            }
        }

        public void mousedown(MouseEventArgs e) { }
        public void mouseup(MouseEventArgs e) { }
        public void mousemove(MouseEventArgs e) { }
        public void mouseleave() { }
        public void keydown(KeyEventArgs e) { }
        public void mousewheel(MouseEventArgs e) { }
        public void keydown(PreviewKeyDownEventArgs e) { }
    }
}
