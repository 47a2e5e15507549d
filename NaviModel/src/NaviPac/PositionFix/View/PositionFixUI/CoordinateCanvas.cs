/*
 * A WPF canvas that draws the current PositionFixViewModel's coordinates and result, and passes
 * mouse-down and mouse-up points to the view model's commands. It follows DataContext: whenever
 * that changes, it moves its PropertyChanged subscription to the new view model. Any property
 * change on the view model then leads to a redraw. OnRender uses each AdjustedCoordinate directly
 * as canvas pixels.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NaviModel.NaviPac.PositionFix.View.PositionFixUI.ViewModel;

namespace NaviModel.NaviPac.PositionFix.View.PositionFixUI
{
    /// <summary>
    /// Draws a position fix's coordinates (their canvas positions, selected ones in red, the others in green)
    /// and the result as a cross; the mouse goes to the view model's commands as a canvas point. It redraws when
    /// the view model asks (ShouldRedraw) or is replaced.
    /// </summary>
    public class CoordinateCanvas : Canvas
    {
        private PositionFixViewModel vm;

        public CoordinateCanvas()
        {
            Background = Brushes.White;
            ClipToBounds = true;
            DataContextChanged += (s, e) =>
            {
                // Unsubscribing from the old view model stops its changes from redrawing this
                // canvas.
                if (vm != null)
                    vm.PropertyChanged -= OnViewModelChanged;
                vm = DataContext as PositionFixViewModel;
                if (vm != null)
                    vm.PropertyChanged += OnViewModelChanged;
                InvalidateVisual();
            };
        }

        private void OnViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // BeginInvoke queues the redraw on the canvas's own UI thread, whichever thread raised
            // the change.
            Dispatcher.BeginInvoke(new System.Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // With no view model or no coordinate list, only the white background is drawn.
            if (vm?.Coordinates == null)
                return;
            foreach (var c in vm.Coordinates)
            {
                var p = c.AdjustedCoordinate;
                if (p != null)
                    dc.DrawEllipse(c.IsSelected ? Brushes.Red : Brushes.Green, null, new Point(p.x, p.y), 3, 3);
            }
            var r = vm.ResultCoordinate?.AdjustedCoordinate;
            if (r != null)
            {
                var pen = new Pen(Brushes.Blue, 2);
                // The result is drawn as a blue cross, 16 px across, with a 2 px pen.
                dc.DrawLine(pen, new Point(r.x - 8, r.y), new Point(r.x + 8, r.y));
                dc.DrawLine(pen, new Point(r.x, r.y - 8), new Point(r.x, r.y + 8));
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Point p = e.GetPosition(this);
            // The same canvas point goes to CanExecute and then to Execute. Comparing with true
            // also covers a missing view model or a missing command.
            if (vm?.MouseDownCommand?.CanExecute(p) == true)
                vm.MouseDownCommand.Execute(p);
            // Mouse down always redraws, even when the command did not run. Mouse up does not
            // redraw.
            InvalidateVisual();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            Point p = e.GetPosition(this);
            if (vm?.MouseUpCommand?.CanExecute(p) == true)
                vm.MouseUpCommand.Execute(p);
        }
    }
}
