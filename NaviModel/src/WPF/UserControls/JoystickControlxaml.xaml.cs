/*
 * Hosts a joystick view bound to a vessel joystick node, and passes mouse-up events from its
 * slider on to outside listeners through a public event.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using NaviModel.Joystick;
using NaviModel.ROV_Protocols;
using System.Windows.Input;

namespace NaviModel.WPF.UserControls
{
  /// <summary>
  /// Interaction logic for JoystickControlxaml.xaml
  /// </summary>
  public partial class JoystickControlxaml : UserControl
  {
    public event EventHandler<MouseButtonEventArgs> OnSliderMouseUp;

    public JoystickControlxaml(NaviscanVesselJoystickViewNode vn)
    {
      InitializeComponent();
      DataContext = vn;
    }

    private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
      // The null-conditional call skips raising the event when nobody has subscribed.
      this.OnSliderMouseUp?.Invoke(this, e);
    }
  }
}
