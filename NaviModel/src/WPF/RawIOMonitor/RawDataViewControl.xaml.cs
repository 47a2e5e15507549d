/*
 * Hosts a raw-data view whose bindings resolve against the view model it is given, which is set as
 * the data context before the XAML loads.
 */
using NaviModel.RawIoMonitor;
using System.Windows;
using System.Windows.Controls;

namespace NaviModel.WPF.RawIOMonitor
{
    /// <summary>
    /// Interaction logic for RawDataViewControl.xaml
    /// </summary>
    public partial class RawDataViewControl : UserControl
    {
        public RawDataViewControl(RawDataViewModel vm)
        {
            this.DataContext = vm;
            InitializeComponent();
        }

        private void FilterToggle_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
