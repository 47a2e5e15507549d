/*
 * Wraps one BuoySettings object in a generated dialog that serves both to edit an existing buoy
 * and to create a new one. The constructor that takes settings keeps that object, sets editing to
 * true and titles the form "Edit Buoy". The constructor that takes a buoy type builds default
 * settings for that type and group mode instead. The form lets the settings draw their own fields,
 * and ShowDialog hands back that same object only when the dialog is confirmed.
 */
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Group_Information;
using NaviModel.Perio.Logging;
using static SelroNor.AutoControl;
using Ctrls = SelroNor;

namespace NaviModel.Perio.Forms;

internal class AddBuoyForm : Ctrls.AutoForm.Host
{
    /// <summary>
    ///     Flag, if we are editing an already created buoy, or creating a new buoy.
    /// </summary>
    private readonly bool editing = false;

    /// <summary>
    /// Built once in the constructor, so every ShowDialog call reuses the same form.
    /// </summary>
    private readonly Ctrls.AutoForm createrForm;
    private readonly BuoySettings buoySettings;
    private readonly GroupMode groupMode;

    public AddBuoyForm(BuoySettings buoySettings, GroupMode groupMode)
    {
        this.buoySettings = buoySettings;
        this.groupMode = groupMode;
        editing = true;
        createrForm = new Ctrls.AutoForm(this, "Edit Buoy", 300, false);
    }

    public AddBuoyForm(BuoyType buoyType, GroupMode groupMode)
    {
        this.groupMode = groupMode;
        buoySettings = BuoySettings.GetDefaultSettings(buoyType, groupMode);
        createrForm = new Ctrls.AutoForm(this, "Create Buoy", 300, false);
    }

    public void ExposeGui(Handler handler)
    {
        // The editing flag and group mode go straight to the settings' own GUI code; this form
        // adds no fields of its own.
        buoySettings.ExposeGui(handler, groupMode, editing);
    }

    public BuoySettings? ShowDialog()
    {
        PerioLogger.Log("AddBuoyForm-ShowDialog", "Dialog opened");
        var wasOKed = createrForm.ShowDialog(GlobalSingleton.MF);
        PerioLogger.Log("AddBuoyForm-ShowDialog", $"Dialog closed with result: {wasOKed}");
        // Cancelling yields null, so a null result tells the caller to apply nothing.
        return wasOKed ? buoySettings : null;
    }

    private enum ButtonAction
    {
        Create,
        Close
    }
}
