/*
 * Asks the user for a file and returns its path on confirm, or null on cancel. importPath starts
 * as prompt text until a file is picked.
 */
using static SelroNor.AutoControl;
using Ctrls = SelroNor;

namespace NaviModel.Perio.Forms;

internal class ImportBuoyForm : Ctrls.AutoForm.Host
{
    private string importPath = "Select .csv file to import";

    public void ExposeGui(Handler handler)
    {
        handler.File("Import file", ref importPath);
    }

    public string? ShowDialog()
    {
        return !new Ctrls.AutoForm(this, "Import Buoys", 300, false).ShowDialog(GlobalSingleton.MF) ? null : importPath;
    }
}
