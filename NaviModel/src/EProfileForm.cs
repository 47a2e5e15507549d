/*
 * Shows one profile in a dock window and holds no state besides that profile. Every paint and
 * mouse event runs the base handler first and is then handed to the profile.
 */
using System.Drawing;
using System.Windows.Forms;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// The dockable window of a profile view: it paints the profile (EProfile.drawProfileWindow
    /// with the project's objects, then the profile's toolbar) and hands the mouse to the profile.
    /// Its layout key is "profileView" followed by the profile's reference, which MainForm
    /// restores.
    /// </summary>
    public class EProfileForm : EDockForm
    {
        private readonly EProfile profile;

        public EProfileForm(EProfile profile)
        {
            this.profile = profile;
            // Double-buffered user painting with redraw on resize lets OnPaint redraw the whole
            // client area on every resize without flicker.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            MainForm.setDocking(this, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
        }

        public static string s_GetPersistString() { return "profileView"; }

        protected override string GetPersistString()
        {
            // The persist key is built from "profileView" and this window's profile, so each
            // profile window can be restored separately.
            return MainForm.getReferencedPersistString(s_GetPersistString(), profile);
        }

        public override ESelectable getOwner()
        {
            return profile;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The title is refreshed from the profile's label on every paint, so renaming the
            // profile shows at the next repaint.
            Text = profile.GetLabel();
            var gw = new Alvetro.Utils.FormGraphicsWrapper(e.Graphics, new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height));
            // The profile is drawn over the whole client area with Color.Empty, and the toolbar is
            // drawn after it so it appears on top.
            profile.drawProfileWindow(gw, Color.Empty, GlobalSingleton.DataModel.getSelectables<ENMSelectable>(true));
            profile.drawToolbar(e.Graphics, ClientRectangle);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            profile.OnMouseMove(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            profile.OnMouseLeave(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            profile.OnMouseClick(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            profile.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            profile.OnMouseDoubleClick(e);
        }
    }
}
