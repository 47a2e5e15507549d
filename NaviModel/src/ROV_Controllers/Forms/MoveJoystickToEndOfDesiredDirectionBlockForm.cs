/*
 * A message-only dialog asking for the joystick to be pushed fully one way. It has no OK or
 * Cancel, so other code ends it through Close.
 */
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel.ROV_Controllers.Forms; 

internal class MoveJoystickToEndOfDesiredDirectionBlockForm : AutoForm.Host {
    private AutoForm form;
    
    private delegate void CloseFormDelegate();

    public void ExposeGui(Handler handler) {
        handler.Label("Move joystick to end of desired direction");
    }
        
    public void ShowDialog() {
        form = new AutoForm(this, "Move joystick", 300);
        form.ShowDialogNoOkCancel(GlobalSingleton.MF);
    }

    public void Close() {
        if (form == null) return;

        // From another thread, the close is posted through BeginInvoke and not awaited.
        if (GlobalSingleton.MF.InvokeRequired) {
            GlobalSingleton.MF.BeginInvoke(new CloseFormDelegate(form.Close));
            return;
        }
        form.Close();
    }
}
