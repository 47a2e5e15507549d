/*
 * Shows an "Add AIS Device" dialog over default radio settings taken from the manager. The
 * settings render their own fields, and the method returns them on confirm or null on cancel,
 * logging when the dialog opens and closes.
 */
using NaviModel.Perio.Radio_Information;
using NaviModel.Perio.Logging;
using static SelroNor.AutoControl;
using Ctrls = SelroNor;

namespace NaviModel.Perio.Forms;

internal class AddRadioForm : Ctrls.AutoForm.Host
{
    private readonly RadioSettings settings;

    public AddRadioForm(PerioManager manager)
    {
        settings = RadioSettings.GetDefaultSettings(manager);
    }

    public void ExposeGui(Handler handler)
    {
        settings.ExposeGui(handler);
    }

    public RadioSettings? ShowDialog()
    {
        PerioLogger.Log("AddRadioForm-ShowDialog", "Dialog opened");
        // The form is created per call and is not kept.
        var wasOKed = new Ctrls.AutoForm(this, "Add AIS Device", 300, false).ShowDialog(GlobalSingleton.MF);
        PerioLogger.Log("AddRadioForm-ShowDialog", $"Dialog closed with result: {wasOKed}");
        return wasOKed ? settings : null;
    }
}
