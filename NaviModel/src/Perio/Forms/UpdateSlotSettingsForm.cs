/*
 * Lets the user edit a copy of the slot settings in a dialog. It returns the edited copy when the
 * form's ShowDialog reports true and null otherwise, so the settings passed in are never changed.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using System.Xml.Serialization;
using NaviModel.Perio.Channel_Information;

namespace NaviModel.Perio.Forms
{
    class UpdateSlotSettingsForm : Host
    {
        private SlotSettings newSettings;

        public UpdateSlotSettingsForm(SlotSettings currentSettings)
        {
            // Copies the two values so edits made in the dialog never reach the caller's object.
            newSettings = new SlotSettings(currentSettings.NumberOfBuoys, currentSettings.SlotsBetweenBuoys);
        }

        public void ExposeGui(Handler handler)
        {
            newSettings.ExposeGui(handler);
        }


        public SlotSettings ShowDialog()
        {

            AutoForm form = new AutoForm(this, "Update Slot Settings", 300, false, null, null, 600);

            if (!form.ShowDialog(GlobalSingleton.MF))
                return null;

            return newSettings;
        }
    }
}
