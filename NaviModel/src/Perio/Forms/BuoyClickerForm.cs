/*
 * Collects a click preset made of a name, an MMSI, a navigation-aid choice, a power index and a
 * buoy type. Name and MMSI are checked by Utility validators and are required. The values live in
 * fields, so reopening the same instance starts from what they currently hold.
 */
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Clicker_Information;
using static SelroNor.AutoControl;
using Ctrls = SelroNor;

namespace NaviModel.Perio.Forms;

internal class BuoyClickerForm : Ctrls.AutoForm.Host
{
    /// <summary>
    /// typeChoice and powerIndex are indexes into Utility.TypeChoices and Utility.PowerChoices.
    /// powerIndex starts at the second entry.
    /// </summary>
    private int typeChoice;

    private string presetName = "VIRTUAL_BUOY";
    private string presetMMSI = "991116111";
    private int powerIndex = 1;
    private BuoyType presetBuoyType;

    public void ExposeGui(Handler handler)
    {
        handler.String("Name", ref presetName, formValidator: Utility.IsBuoyNameValid, isRequired: true);
        handler.String("MMSI", ref presetMMSI, formValidator: Utility.IsBuoyMMSIValid, isRequired: true);
        handler.Combo("Navigation aid", ref typeChoice, Utility.TypeChoices);
        handler.Combo("Power", ref powerIndex, Utility.PowerChoices);
        handler.RadioEnum("Buoy type", ref presetBuoyType, false);
    }

    public PresetBuoyClickInfo? ShowDialog()
    {
        // Cancel yields null; otherwise a new preset is built from the current field values.
        return !new Ctrls.AutoForm(this, "Buoy clicker preset", 300, false).ShowDialog(GlobalSingleton.MF) ? null : new PresetBuoyClickInfo(presetName, presetMMSI, typeChoice, powerIndex, presetBuoyType);
    }
}
