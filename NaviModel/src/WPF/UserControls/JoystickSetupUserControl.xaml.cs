/*
 * Hosts the joystick setup panel with a new setup view model as its data context, and stops its
 * stack panel from scrolling children into view.
 */
using NaviModel.WPF.ViewModels;
using System.Windows.Controls;

namespace NaviModel.WPF.UserControls
{
  /// <summary>
  /// Interaction logic for JoystickSetupUserControl.xaml
  /// </summary>
  public partial class JoystickSetupUserControl : UserControl
  {
    public JoystickSetupUserControl()
    {
      this.DataContext = new JoystickSetupViewModel();
      InitializeComponent();
    }

    private void StackPanel_RequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e)
    {
      e.Handled = true;
    }
  }
}
