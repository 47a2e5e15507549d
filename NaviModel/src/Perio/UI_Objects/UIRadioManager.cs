/*
 * Tree node that lists a group's radios: its context menu opens AddRadioForm and passes the chosen
 * settings to the PerioManager, and AddRadio and DeleteRadio add or remove UIRadio children. Both
 * of those switch to the main form's thread with BeginInvoke when needed, so they can return
 * before the tree has changed.
 */
using SelroNor;
using NaviModel.Perio.Forms;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Radio_Information;
using System;
using System.Windows.Forms;

namespace NaviModel.Perio.UI_Objects
{
    internal class UIRadioManager : ENMSelectable
    {
        private readonly PerioManager manager;
        private Guid groupId;

        public UIRadioManager(PerioManager manager, Guid groupId)
        {
            this.manager = manager;
            this.groupId = groupId;
            base.EModel.Name = "AIS Devices";
        }

        private void OnAddDevice()
        {
            PerioLogger.Log("UIRadioManager-OnAddDevice", "Add device clicked");

            AddRadioForm addRadioForm = new AddRadioForm(manager);
            RadioSettings settings = addRadioForm.ShowDialog();
            // A null result means the form produced no settings, so nothing is created.
            if (settings == null)
            {
                return;
            }
            PerioLogger.Log("UIRadioManager-OnAddDevice", $"Device settings: {settings.Name} & {settings.ProtocolType} created");

            // Only settings are passed here; this method makes no UIRadio child itself.
            manager.AddRadio(groupId, settings);
        }

        public void AddRadio(IRadio radio)
        {
            PerioLogger.Log("UIRadioManager-AddRadio", $"Adding device: {radio.Settings.Name} with protocol: {radio.Settings.ProtocolType} to UI");

            if (GlobalSingleton.MF_InvokeRequired)
            {
                PerioLogger.Log("UIRadioManager-AddRadio", 
                    $"Invoking is required before device: {radio.Settings.Name} with protocol: {radio.Settings.ProtocolType} can be added to UI");
                // Re-enters on the UI thread later, so the log line at the end of this method is
                // written by that second pass.
                GlobalSingleton.MF.BeginInvoke(new UIMutationMethod(() => { AddRadio(radio); }));
                return;
            }

            UIRadio uiRadio = new UIRadio(manager, radio, groupId);
            AddChild(uiRadio);
            Select(uiRadio);

            PerioLogger.Log("UIRadioManager-AddRadio", $"Device: {radio.Settings.Name} with protocol: {radio.Settings.ProtocolType} added to UI");
        }

        public void DeleteRadio(Guid radioId)
        {
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.BeginInvoke(new UIMutationMethod(() => { DeleteRadio(radioId); }));
                return;
            }

            UIRadio delRadio = null;
            // Linear search by radio id; the first match is the one removed.
            foreach (UIRadio child in m_Children)
            {
                if (child.Radio.Id == radioId)
                {
                    delRadio = child;
                    break;
                }
            }

            if (delRadio == null)
            {
                PerioLogger.Log("UIRadioManager-DeleteRadio", $"Unable to delete device: {radioId} from UI");
                return;
            }

            // Passes UIRemove, the mode for which UIRadio.OnRemoved asks the PerioManager to
            // delete the radio.
            RemoveChild(delRadio, RemoveEvents.UIRemove);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addStringReadOnly("AIS Device Manager", "AIS device manager");
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            Select(this);
            items.Add("Add Device");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // Add Device is the single item at index 0; e.g. 0 opens the form and returns -1,
            // while 3 returns 2.
            if (nIndex-- == 0)
            {
                OnAddDevice();
                return nIndex;
            }
            return nIndex;
        }

        private delegate void UIMutationMethod();
    }
}
