/*
 * Hosts an AutoControl in a dockable form that can float or dock to any edge. The control is built
 * from the supplied host and fills the form, and the form keeps the selectable owner it was given.
 * That owner is used for the saved layout string and is returned from getOwner.
 */
using SelroNor;
using Alvetro.Utils;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    internal class AutoControlWindow : EDockForm
    {
        private ENMSelectable owner;

        public static string s_GetPersistString()
        {
            return typeof(AutoControlWindow).FullName;
        }
        /// <summary>
        /// The saved layout entry is tied to the owner through MainForm, so it follows the owner
        /// and is not built from this type's name, which s_GetPersistString returns.
        /// </summary>
        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        /// <summary>
        /// This initial instance is replaced in the constructor by one built from the host.
        /// </summary>
        AutoControl ac = new AutoControl();

        public AutoControlWindow(ENMSelectable owner, AutoForm.Host host, string tabText = "")
        {
            Text = "Control Window";
            TabText = tabText;
            ToolTipText = "tt_text";
            Name = "AutoForm";
            Width = 300;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

            ac = new AutoControl(host, null, default, 300, false, false);
            ac.Dock = System.Windows.Forms.DockStyle.Fill;
            EUtil.fixFont(ac);
            Controls.Add(ac);
            Icon = EUtil.getApplicationIcon();
            ShowInTaskbar = false;

            ShowHint = DockState.DockLeft;
            DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom;

            this.owner = owner;
        }

        public override ESelectable getOwner()
        {
            return owner;
        }

        /// <summary>
        /// The floating width matches the 300 the control is built with; the height is the
        /// handler's y value plus 30.
        /// </summary>
        public override void GetPreferredFloatingSize(out float width, out float height)
        {
            width = 300;
            height = ac.handler.y + 30;
        }

    }
}
