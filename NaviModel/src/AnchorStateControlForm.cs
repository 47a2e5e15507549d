using System.Windows.Forms;
using System.Windows.Forms.Integration;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    /// <summary>
    /// Docked window of the anchor handling tool: the WPF anchor state control of its view node,
    /// reopened for the same node when the docking layout is restored.
    /// </summary>
    public class AnchorStateControlForm : EDockForm
    {
        private readonly StateChangeControlSettingsViewNode owner;
        private readonly WPF.AnchorStateControl control;

        public static string s_GetPersistString() { return "AnchorStateControlForm"; }

        public AnchorStateControlForm(StateChangeControlSettingsViewNode owner)
        {
            this.owner = owner;
            Text = owner.EModel.Name;
            control = new WPF.AnchorStateControl(owner);
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = control });
            MainForm.setDocking(this, DockState.DockRight);
        }

        /// <summary>
        /// The node was renamed (its anchor): the title follows and the control binds afresh.
        /// </summary>
        public void SetContext(StateChangeControlSettingsViewNode node)
        {
            Text = node.EModel.Name;
            control.DataContext = null;
            control.DataContext = node;
        }

        public override ESelectable getOwner() { return owner; }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
        }
    }
}
