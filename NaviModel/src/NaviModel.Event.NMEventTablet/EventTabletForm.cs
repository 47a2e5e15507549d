using SelroNor;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Event.NMEventTablet
{
    /// <summary>
    /// The docked window of an <see cref="EventTabletNode"/>: the WPF tablet control in an ElementHost
    /// filling the form.
    /// </summary>
    public class EventTabletForm : EDockForm
    {
        private readonly EventTabletNode owner;

        public static string s_GetPersistString()
        {
            return "EventTabletForm";
        }

        public EventTabletForm(EventTabletNode o)
        {
            owner = o;
            Text = o.EModel.Name;
            MainForm.setDocking(this, DockState.DockBottom);
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new WPF.EventTabletControl(owner) });
        }

        public override ESelectable getOwner() { return owner; }

        protected override string GetPersistString()
        {
            // References the owner so the docking layout reopens the window for the same tablet.
            return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
        }
    }
}
