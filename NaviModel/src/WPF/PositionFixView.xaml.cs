/*
 * Code-behind for a view that draws a PositionFixViewModel on a CoordinateCanvas. Three handlers
 * copy the canvas size, or the size of the Viewbox around it, into the view model's Width and
 * Height and then call SetScalingFactors. That happens only when a dimension differs by more than
 * 0.1, so layout passes that leave the size unchanged do not trigger a recompute. Whatever the
 * canvas was sized to on load stays in use until a resize handler replaces it.
 */
using NaviModel.NaviPac.PositionFix.View.PositionFixUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NaviModel.WPF
{
    /// <summary>
    /// Interaction logic for PositionFixView.xaml
    /// </summary>
    public partial class PositionFixView
    {
        public PositionFixView(NaviModel.NaviPac.PositionFix.View.PositionFixUI.ViewModel.PositionFixViewModel vm)
        {
            DataContext = vm;
            // Setting DataContext before InitializeComponent means bindings created while loading
            // the XAML resolve against the view model from the start.
            InitializeComponent();

        }

        /// <summary>
        /// A canvas with no explicit size gets 200 x 200. The view model is then reset to the canvas size
        /// and its scaling is recomputed.
        /// </summary>
        private void CoordinateCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // A canvas with no explicit Width or Height reports NaN, which is why the 200 fallback
            // is applied before comparing.
            if (sender is NaviModel.NaviPac.PositionFix.View.PositionFixUI.CoordinateCanvas c)
            {
                c.InvalidateVisual();
                if (double.IsNaN(c.Height)) { c.Height = 200; }
                if (double.IsNaN(c.Width)) { c.Width = 200; }
                if (this.DataContext is PositionFixViewModel vm) {
                    // For example, a view model at 200 x 200 and a canvas at 200.05 x 200 leaves
                    // the scaling untouched.
                    if (Math.Abs(vm.Width - c.Width) > 0.1 || Math.Abs(vm.Height - c.Height) > 0.1)
                    {
                        vm.Width = c.Width;
                        vm.Height = c.Height;
                        vm.SetScalingFactors();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the view model in step when the canvas itself is resized.
        /// </summary>
        private void CoordinateCanvas_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataContext is PositionFixViewModel vm)
            {
                if (Math.Abs(vm.Width - e.NewSize.Width) > 0.1 || Math.Abs(vm.Height - e.NewSize.Height) > 0.1)
                {
                    vm.Width = e.NewSize.Width;
                    vm.Height = e.NewSize.Height;
                    vm.SetScalingFactors();
                }
            }
        }

        /// <summary>
        /// When the Viewbox resizes, the inner canvas is given the same explicit size as well as
        /// the view model. For example, a change from 200 x 200 to 300 x 250 sets both to 300 x 250
        /// and recomputes the scaling.
        /// </summary>
        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataContext is PositionFixViewModel vm)
            {
                if (Math.Abs(vm.Width - e.NewSize.Width) > 0.1 || Math.Abs(vm.Height - e.NewSize.Height) > 0.1)
                {
                    if (sender is Viewbox vb) {
                        if (vb.Child is NaviModel.NaviPac.PositionFix.View.PositionFixUI.CoordinateCanvas canvais)
                        {
                            canvais.Width =  e.NewSize.Width;
                            canvais.Height = e.NewSize.Height;
                        }
                    }
                    vm.Width = e.NewSize.Width;
                    vm.Height = e.NewSize.Height;
                    vm.SetScalingFactors();
                }
            }
        }

        // dispose view model when view disposed
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as IDisposable)?.Dispose();
        }
    }
}
