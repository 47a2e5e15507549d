/*
 * Dock form that hosts the WPF joystick control for one view node. It relays the control's slider
 * mouse-up events with itself as sender and has no border or close button. Its persisted layout
 * string is derived from the owning node.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace NaviModel.Joystick
{
    /// <summary>
    /// Dock form that contains the WPF joystick control.
    /// </summary>
    public partial class JoystickForm : SelroNor.EDockForm
    {
        public event EventHandler<MouseButtonEventArgs> OnSliderMouseUp;

        public NaviscanVesselJoystickViewNode owner;

        public JoystickForm(NaviscanVesselJoystickViewNode naviscanVesselJoystickViewNode)
            : base()
        {
            // Must precede InitializeComponent, which sets this control as elementHost1's Child;
            // created later, the host would get null.
            joystickControlxaml1 = new WPF.UserControls.JoystickControlxaml(naviscanVesselJoystickViewNode);
            InitializeComponent();
            owner = naviscanVesselJoystickViewNode;
            joystickControlxaml1.OnSliderMouseUp += WpfJoystickControl_OnSliderMouseUp;
            this.ControlBox = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            // Together with the borderless style, leaves no built-in way to close the form from
            // its frame.
            base.CloseButtonVisible = false;
            base.CloseButton = false;
        }

        public override SelroNor.ESelectable getOwner()
        {
            return owner;
        }
        
        protected override string GetPersistString()
        {
            // Keys the saved dock layout to the owning node, obtained through getOwner.
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        /// <summary>
        /// Forwards the WPF slider mouse-up event to external subscribers.
        /// </summary>
        private void WpfJoystickControl_OnSliderMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when nobody subscribes. Subscribers receive this form as sender instead
            // of the WPF control.
            OnSliderMouseUp?.Invoke(this, e);
        }
    }
}
