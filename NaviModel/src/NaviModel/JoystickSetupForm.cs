using System.Windows.Forms;
using System.Windows.Forms.Integration;
using SelroNor;

namespace NaviModel
{
    /// <summary>The dock window with the joystick setup (the WPF JoystickSetupUserControl).</summary>
    public class JoystickSetupForm : EDockForm
    {
        public JoystickSetupForm()
        {
            Text = "Joystick Setup";
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new WPF.UserControls.JoystickSetupUserControl() });
        }
    }
}
