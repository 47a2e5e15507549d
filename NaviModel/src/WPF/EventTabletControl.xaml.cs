/*
 * Code-behind whose main constructor binds the view to the given event tablet node; the
 * parameterless constructor skips InitializeComponent and leaves owner null.
 */
using System.Windows.Controls;
using NaviModel.Event.NMEventTablet;

namespace NaviModel.WPF
{
    /// <summary>
    /// Interaction logic for EventTabletControl.xaml
    /// </summary>
    public partial class EventTabletControl : UserControl
    {
        EventTabletNode owner;

        public EventTabletControl(){}
        public EventTabletControl(EventTabletNode eventTabletNode)
        {
            InitializeComponent();
            owner = eventTabletNode;
            this.DataContext = owner;
        }
    }
}
