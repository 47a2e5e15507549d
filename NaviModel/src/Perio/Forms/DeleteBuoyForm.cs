/*
 * Deletes buoys from one group by their numeric AIS id in a dialog that has no OK or Cancel.
 * Delete leaves the form open, and only Close shuts it. IsValidId runs as the field validator: it
 * parses the text, rejects non-numbers and negatives, asks the manager whether that buoy exists,
 * and records the outcome in idIsValid. OnDeleteClick relies on that flag, turns the AIS id into
 * the buoy's Guid and deletes the buoy from groupId.
 */
using System;
using Alvetro.Utils;
using static SelroNor.AutoControl;
using Ctrls = SelroNor;

namespace NaviModel.Perio.Forms;

internal class DeleteBuoyForm : Ctrls.AutoForm.Host
{
    private readonly PerioManager manager;
    private readonly Ctrls.AutoForm deleterForm;
    private readonly Guid groupId;
    /// <summary>
    /// Written only by IsValidId and cleared after a deletion, so it reflects the last validation
    /// of the text.
    /// </summary>
    private bool idIsValid;
    private string buoyId = "1";

    public DeleteBuoyForm(PerioManager manager, Guid groupId)
    {
        this.manager = manager;
        this.groupId = groupId;
        deleterForm = new Ctrls.AutoForm(this, "Delete Buoy", 300, false);
    }

    private string? IsValidId(string input)
    {
        if (!int.TryParse(input, out var id))
        {
            idIsValid = false;
            return "Id must only contain numbers";
        }

        if (id < 0)
        {
            idIsValid = false;
            return "Id must be a positive number larger than 0";
        }

        if (!manager.BuoyWithAISIdExists(id))
        {
            idIsValid = false;
            return $"Buoy with id {id} does not exist";
        }

        idIsValid = true;
        return null;
    }

    private void OnButtonClick(int buttonIndex)
    {
        // The button index matches the order of the array in ExposeGui: 0 is Delete and 1 is
        // Close.
        switch ((ButtonAction)buttonIndex)
        {
            case ButtonAction.Delete:
                OnDeleteClick();
                break;
            case ButtonAction.Close:
                OnCloseClick();
                break;
        }
    }

    private void OnDeleteClick()
    {
        if (!idIsValid)
        {
            EUtil.ShowMessageBox("Id is not valid", "Invalid id", "OK", MessageIcon.Warning);
            return;
        }

        // Parsing assumes buoyId still holds the text that last passed IsValidId.
        var buoyGuid = manager.GetBuoyIdWithBuoyAISId(int.Parse(buoyId));
        // The null-forgiving operator relies on the existence check already made in IsValidId.
        manager.DeleteBuoy(buoyGuid!.Value, groupId);
        // Clearing the flag makes the id go through validation again before another delete.
        idIsValid = false;
    }

    private void OnCloseClick()
    {
        // The form is closed and then disposed, so this instance cannot be shown again.
        deleterForm.Close();
        deleterForm.Dispose();
    }

    public void ExposeGui(Handler handler)
    {
        handler.String("Buoy ID", ref buoyId, formValidator: IsValidId, isRequired: true);
        // The button labels must stay in the same order as ButtonAction.
        handler.Buttons("Actions", new[] { "Delete", "Close" }, OnButtonClick);
    }

    public void ShowDialog()
    {
        deleterForm.ShowDialogNoOkCancel(GlobalSingleton.MF);
    }

    private enum ButtonAction
    {
        Delete,
        Close
    }
}
