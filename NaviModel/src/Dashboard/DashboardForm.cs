/*
 * Dockable window that hosts an NMDashboardView; it paints nothing itself and forwards paint,
 * mouse and key events to its owner. The owning view is passed in through the constructor or
 * setOwner, and the form reports it back through getOwner and its persist string.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Dashboard
{
    class DashboardForm : EDockForm
    {
        private NMDashboardView owner;
        public DashboardForm()
        {
            // Double-buffered user painting with redraw on resize avoids flicker. This constructor
            // leaves owner null, so setOwner must run before the form paints or gets input, since
            // each handler dereferences owner.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        public DashboardForm(NMDashboardView owner)
        {
            setOwner(owner);
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Docked on the right side when created for a view.
            MainForm.setDocking(this, DockState.DockRight);
        }
        public void setOwner(NMDashboardView owner)
        {
            this.owner = owner;
        }
        public override ESelectable getOwner()
        {
            return owner;
        }
        protected override string GetPersistString()
        {
            // The docking library's layout persistence uses this string, built from the owning
            // view, to tie the restored window to that view.
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int w = ClientRectangle.Width;
            int h = ClientRectangle.Height;

            // Wraps the Graphics in a drawing surface that covers the whole client area, with its
            // origin at 0,0.
            FormGraphicsWrapper gw = new FormGraphicsWrapper(e.Graphics, new System.Drawing.Rectangle(0, 0, w, h));
            owner.onPaint(gw);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            owner.mousedown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            owner.mouseup(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            owner.mousemove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            owner.mouseleave();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            owner.keydown(e);
        }
    }
}
