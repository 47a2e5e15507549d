/*
 * Places a WPF overlay window over a WinForms control and lets a painter draw into it. The window
 * is built once both control and painter are set, and is sized to the control. Each UpdateOverlay
 * redraws it and re-owns it to the control's current handle. Dispose kills it and drops all
 * references.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;

namespace NaviModel.Photogrammetry.Interface
{
	internal class OverlayWithPainter : IOverlayWithPainter
	{

		IOverlayPainter overlayPainter;
		Control control;
		OverlayWPF overlayWPF;
		WindowInteropHelper windowInteropHelper;

		public OverlayWithPainter(Control control, IOverlayPainter overlayPainter)
		{
			// The first call returns early in CreateOverlayWPF because the painter is still null,
			// so the overlay is built once, by SetOverlayPainter.
			SetControl(control);
			SetOverlayPainter(overlayPainter);
		}

		public void UpdateOverlay()
		{
			// A disposed control has no usable handle, so the update is skipped.
			if (control.IsDisposed)
			{
				return;
			}
			overlayWPF.InvalidateVisual();
			var _ = control.Handle; // When the main control is created, it will create a WS_CHILD window, detaching the parent one.
			windowInteropHelper.Owner = control.Handle; // This line therefore reattach the new window to its parent.
			overlayWPF.UpdateOverlay();
		}


		public void Dispose()
		{
			if (overlayWPF != null)
			{
				overlayWPF.Kill();
				overlayWPF = null;
			}
			if (windowInteropHelper != null)
			{
				windowInteropHelper = null;
			}

			control = null;
			overlayPainter = null;
		}


		private void CreateOverlayWPF()
		{
			if(control == null || overlayPainter == null)
				return;
			
			// AccessibilityObject.Bounds is in screen coordinates, so the overlay starts at the
			// control's on-screen corner and matches its size.
			overlayWPF = new OverlayDashboardWPF(
				new Point(control.AccessibilityObject.Bounds.Location.X, control.AccessibilityObject.Bounds.Location.Y),
					new Size(control.Size.Width, control.Size.Height), overlayPainter);
			
			// Kept so UpdateOverlay can set the overlay's owner window.
			windowInteropHelper = new WindowInteropHelper(overlayWPF);
			overlayWPF?.InitOverlayForm(control);
		}

		private void SetControl(Control control)
		{
			this.control = control;
			CreateOverlayWPF();
		}

		private void SetOverlayPainter(IOverlayPainter overlayPainter)
		{
			this.overlayPainter = overlayPainter;
			CreateOverlayWPF();
		}

    }
}
