/*
 * A message-only dialog asking for any gamepad button. It has no OK or Cancel, so other code ends
 * it by calling Close.
 */
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel.ROV_Controllers.Forms; 

internal class PressAnyGamepadButtonBlockForm : AutoForm.Host {
    private AutoForm form;

    private delegate void CloseFormDelegate();

    public void ExposeGui(Handler handler) {
        handler.Label("Press any button on the gamepad");
    }
        
    public void ShowDialog() {
        form = new AutoForm(this, "Press button", 300);
        form.ShowDialogNoOkCancel(GlobalSingleton.MF);
    }

    public void Close() {
        if (form == null) return;

        // When InvokeRequired is true, the close is posted through BeginInvoke, so Close may
        // return before the form shuts.
        if (GlobalSingleton.MF.InvokeRequired) {
            GlobalSingleton.MF.BeginInvoke(new CloseFormDelegate(form.Close));
            return;
        }
        form.Close();
    }
}
