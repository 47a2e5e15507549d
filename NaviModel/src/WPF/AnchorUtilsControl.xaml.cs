/*
 * Code-behind for a panel of buttons that each forward a waypoint state change to the settings
 * node given to the constructor. The node is stored, made the data context, and its apply handler
 * becomes the one delegate that every button invokes with the data context and a fixed state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NaviSuiteCommunication;

using MessageBox = System.Windows.MessageBox;

namespace NaviModel.WPF
{
    /// <summary>
    /// Interaction logic for AnchorStateControl.xaml
    /// </summary>
    public partial class AnchorStateControl : UserControl
    {
        private Action<StateChangeControlSettingsViewNode, HK_WAYPOINT_STATE> _onStateChangeRequested;
        NMReference<StateChangeControlSettingsViewNode> settings = new NMReference<StateChangeControlSettingsViewNode>();

        public AnchorStateControl(StateChangeControlSettingsViewNode s)
        {
            InitializeComponent();
            settings.Target = s;
            DataContext = settings.Target;
            // The delegate field starts null, so this subscription must happen before any click;
            // without it every button handler would throw when invoking the delegate.
            _onStateChangeRequested += s.OnStateChangeFormApplyClicked;
        }

        private void ButtonRacked_OnClick(object? sender, RoutedEventArgs e) {
            // The as cast yields null if the data context is later replaced by an object of
            // another type, and that null is what the handler then receives.
            _onStateChangeRequested(DataContext as StateChangeControlSettingsViewNode, HK_WAYPOINT_STATE.WPS_RACKED);
        }

        private void ButtonPickedUpFromBarge_OnClick(object? sender, RoutedEventArgs e) {
            _onStateChangeRequested(DataContext as StateChangeControlSettingsViewNode, HK_WAYPOINT_STATE.HAS_STATE_RECOVERED);
        }

        private void ButtonPickedUpFromSeabed_OnClick(object? sender, RoutedEventArgs e) {
            _onStateChangeRequested(DataContext as StateChangeControlSettingsViewNode, HK_WAYPOINT_STATE.HAS_STATE_RECOVERED);
        }

        private void ButtonDropped_OnClick(object? sender, RoutedEventArgs e) {
            _onStateChangeRequested(DataContext as StateChangeControlSettingsViewNode, HK_WAYPOINT_STATE.WPS_LAID);
        }

        private void AssignDeAssign(object? sender, RoutedEventArgs e)
        {
            _onStateChangeRequested(DataContext as StateChangeControlSettingsViewNode, HK_WAYPOINT_STATE.WPS_ASSIGNED);
        }
    }
}
