/*
 * Shows a radio group for the LED mode bound to a non-null copy of the settings request, and
 * passes a nullable copy to the callback whenever the mode's change check fires.
 */
using System;
using System.Collections.Generic;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.Common.Utils;
using JalriNor.Api;
using LanroTor.CustomSettings;

namespace NaviModel.Photogrammetry.UI_Components
{
    class FakeBradanexDiscoveryLightControlWindow : Host
    {
        List<string> lightStatusOptions;

        SettingsRequestNonNull currentSettings;

        Action<SettingsRequest> dirtySettingscallback;

        public FakeBradanexDiscoveryLightControlWindow(SettingsRequest settingsRequest, Action<SettingsRequest> dirtySettingsCallback)
        {
            currentSettings = SettingsRequestNonNull.FromNullable(settingsRequest);

            dirtySettingscallback = dirtySettingsCallback;

            InitializeLightStatusOptions();
        }

        #region constructor helper functions
        private void InitializeLightStatusOptions()
        {
            // Order matters: each option's position is cast to StrobeOutput, so Off is 0, Strobing
            // 1 and Continuous 2.
            lightStatusOptions = new List<string>() { "Off", "Strobing", "Continuous" };
        }
        #endregion

        private bool DirtyChecks()
        {
            bool anyDirty = false;

            // The mode is checked as an int under a single key.
            if (DirtyCheck.begin(this, "Light status dirty check").add((int)currentSettings.led_settings.mode).isDirty()) anyDirty = true;

            return anyDirty;
        }

        public void ExposeGui(Handler handler)
        {
            // The radio control needs an int by ref, so the enum goes through a local and is cast
            // back after the user picks.
            var selectedLightStatusAsInt = (int)currentSettings.led_settings.mode;
            handler.Radio("Light status", ref selectedLightStatusAsInt, lightStatusOptions, true, true);
            currentSettings.led_settings.mode = (StrobeOutput)selectedLightStatusAsInt;

            if (DirtyChecks()) dirtySettingscallback(SettingsRequestNonNull.ToNullable(currentSettings));
        }
    }
}
