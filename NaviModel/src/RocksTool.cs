using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// The window of the DTM rock finder: its settings (survey, event type, boundary, slope method and
    /// size filters); OK finds the rocks as a command and adds them as events.
    /// </summary>
    public class RocksTool
    {
        public FindRocksUI.SettingsUI settings = new FindRocksUI.SettingsUI();

        public void Show(string title)
        {
            var af = new AutoForm(settings, title, 360, okDialog: false, skin: null, hostName: null, tabHeight: 600);
            af.Show(GlobalSingleton.MF, onOK, null);
        }

        private void onOK(AutoForm.Host h)
        {
            if (settings.sur?.tree?.db == null)
            {
                EMessageBox.ShowError("Please select a DTM", FindRocksUI.task);
                return;
            }
            GlobalSingleton.CmdManager.AddCommand(new FindRocksCommand(settings.getSettings(), settings.eventType));
        }
    }
}
