/*
 * Shows a radio choice for the camera light mode and sends it to the settings manager whenever it
 * changes. Each ExposeGui pass first refreshes the local copy if the manager's settings have
 * changed, then draws the radio. It then compares the mode with the previous pass and, if it
 * differs, enqueues a request that holds only the LED mode.
 */
using static SelroNor.AutoForm;
using NaviModel;
using System.Collections.Generic;
using LanroTor;
using JalriNor.Api;
using static SelroNor.AutoControl;
using LanroTor.CustomSettings;

namespace NaviModel.Photogrammetry.UI_Components
{
    class BradanexDiscoveryLightControlWindow : Host
	{
        private List<string> lightStatusOptions;
        private BradanexSettingsManager bradanexSettingsManager;
        private SettingsRequestNonNull currentSettings;
        private SettingsRequest actualCameraSettings;

        public BradanexDiscoveryLightControlWindow(BradanexSettingsManager bradanexSettingsManager)
        {
            this.bradanexSettingsManager = bradanexSettingsManager;
            InitializeLightOptions();
            UpdateSettingsAction();
        }

        private void UpdateSettingsAction()
        {
            // Only a change in the manager's settings replaces currentSettings, so a local choice
            // stays in place until the manager's settings change.
            if (!actualCameraSettings.Equals(this.bradanexSettingsManager.CurrentSettings))
            {
                actualCameraSettings = bradanexSettingsManager.CurrentSettings;
                currentSettings = SettingsRequestNonNull.FromNullable(this.bradanexSettingsManager.CurrentSettings);
            }
        }

        private void InitializeLightOptions()
        {
            lightStatusOptions = new List<string>
            {
                "Off",
                "Strobing",
                "Continuous"
            };
        }

        protected void DirtyChecks()
        {
            if (global::Alvetro.Common.Utils.DirtyCheck.begin(this, "Light status dirty check").add(currentSettings.led_settings.mode).isDirty())
            {
                EnqueueLedMode();
            }
        }

        private void EnqueueLedMode()
        {
            var settingsRequest = new SettingsRequest();
            settingsRequest.led_settings = new LedSettings
            {
                mode = currentSettings.led_settings.mode
            };
            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        private void ExposeLed(Handler handler)
        {
            // Mode values are one above the radio indices: mode 1 is Off at index 0, 2 is Strobing
            // and 3 is Continuous, so picking index 2 stores mode 3.
            int indexSelected = (int)currentSettings.led_settings.mode - 1;
            // The radio can be edited only while the manager reports a connection.
            handler.Radio("Light status", ref indexSelected, lightStatusOptions, true, bradanexSettingsManager.IsConnected);
            currentSettings.led_settings.mode = (StrobeOutput)(indexSelected + 1);
        }

        public void ExposeGui(Handler handler)
        {
            UpdateSettingsAction();
            ExposeLed(handler);
            DirtyChecks();
        }
    }
}
