/*
 * Hosts the ROV lights panel, giving it a new lights view model as its data context before its
 * XAML loads.
 */
using NaviModel.WPF.ViewModels;
using System.Windows.Controls;

namespace NaviModel.WPF.UserControls
{
  /// <summary>
  /// Interaction logic for RovLightsUserControl.xaml
  /// </summary>
  public partial class RovLightsUserControl : UserControl
  {
    public RovLightsUserControl()
    {
      this.DataContext = new RovLightsViewModel();
      InitializeComponent();
    }
  }
}
