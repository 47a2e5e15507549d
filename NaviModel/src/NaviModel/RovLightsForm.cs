using System.Windows.Forms;
using System.Windows.Forms.Integration;
using SelroNor;

namespace NaviModel
{
    /// <summary>The dock window with the ROV lights panel (the WPF RovLightsUserControl).</summary>
    public class RovLightsForm : EDockForm
    {
        public RovLightsForm()
        {
            Text = "ROV Lights";
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new WPF.UserControls.RovLightsUserControl() });
        }
    }
}
