using System.Windows.Forms;

namespace NaviModel.MBE_Calibration.Report
{
	/// <summary>
	/// A tab control with no visible tab strip, so pages are switched only from code, as in a
	/// wizard.
	/// </summary>
	public class WizardPage : TabControl {
		/// <summary>
		/// Tabs stay visible in the designer so pages can still be edited.
		/// </summary>
		protected override void WndProc(ref Message m) {
			// Hide tabs by trapping the TCM_ADJUSTRECT message
			if (m.Msg == 0x1328 && !DesignMode) m.Result = (System.IntPtr) 1;
			else base.WndProc(ref m);
		}
		protected override void OnKeyDown(KeyEventArgs ke) {
			// Trap Ctrl+Tab and Ctrl+Shift+Tab
			if (ke.Control && ke.KeyCode == Keys.Tab) return;
			// Other keys get normal tab-control handling.
			base.OnKeyDown(ke);
		}
	}
}
