/*
 * Shows a camera settings panel whose sliders, toggles and buttons write straight into a non-null
 * copy of the settings request made in the constructor. ExposeGui draws the camera and local
 * saving controls first. DirtyChecks then runs keyed checks over the same fields and clamps the
 * auto gain and auto exposure limits against each other. If any check reports a change, a nullable
 * copy goes to the callback given at construction. A keyframe copy button is drawn last, and a
 * change in the copy state makes ExposeGui renew the form instead of drawing.
 */
using System;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.Common.Utils;
using NaviModel.ROV_Protocols;
using JalriNor.Api;
using LanroTor.CustomSettings;

namespace NaviModel.Photogrammetry.UI_Components
{
    class FakeBradanexDiscoveryCameraControlWindow : Host
    {
        /// <summary>
        /// Holds the chosen white balance button as its zero-based index plus one;
        /// GreyOutAutoWhiteBalance reads it back by subtracting one.
        /// </summary>
        int autoWhiteBalanceButton;

        /// <summary>
        /// Working copy that every control binds to by ref; it is converted back with ToNullable
        /// only when a change is reported.
        /// </summary>
        SettingsRequestNonNull currentSettings;

        Action<SettingsRequest> dirtySettingscallback;

        public FakeBradanexDiscoveryCameraControlWindow(SettingsRequest settingsRequest, Action<SettingsRequest> dirtySettingsCallback)
        {
            currentSettings = SettingsRequestNonNull.FromNullable(settingsRequest);

            dirtySettingscallback = dirtySettingsCallback;

            // Stores the enum value plus one, the same offset that onAutoWhiteBalance adds to a
            // button index.
            autoWhiteBalanceButton = (int)currentSettings.camera_settings.auto_white_balance + 1;
        }

        private void ExposeCameraControlSettings(Handler handler) {
            handler.Label("Camera Control");
            // The frame rate range is 1 to 30.
            handler.Slider("Frame Rate (fps)", ref currentSettings.camera_settings.frame_rate_hz, 1, 30, default, true);
            // The last argument is the negation of the matching auto toggle, so the exposure and
            // gain sliders take their flag from whether auto exposure or auto gain is off.
            handler.Slider("Exposure (ms)", ref currentSettings.camera_settings.exposure_time_ms, 0.2f, 30, default, !currentSettings.camera_settings.auto_exposure.on);
            handler.Slider("Gain", ref currentSettings.camera_settings.gain_db, 1, 20, default, !currentSettings.camera_settings.auto_gain.on);

            // Each auto row pairs its on toggle with min and max fields; the limits are not kept
            // in order here but in DirtyChecks.
            handler.JekRow("Auto Exposure (ms)")
                .toggle(ref currentSettings.camera_settings.auto_exposure.on, true)
                .label("Min").Double(ref currentSettings.camera_settings.auto_exposure.min_exposure_ms, true)
                .label("Max").Double(ref currentSettings.camera_settings.auto_exposure.max_exposure_ms, true);
            handler.JekRow("Auto Gain (dB)")
                .toggle(ref currentSettings.camera_settings.auto_gain.on, true)
                .label("Min").Double(ref currentSettings.camera_settings.auto_gain.min_gain_db, true, "", 1, 0)
                .label("Max").Double(ref currentSettings.camera_settings.auto_gain.max_gain_db, true, "", 1, 0);

            // The per-button states come from GreyOutAutoWhiteBalance, recomputed each time the
            // panel is drawn.
            handler.Buttons("Auto White Balance", new string[] { "Off", "Dynamic", "Fixed" }, onAutoWhiteBalance, GreyOutAutoWhiteBalance(), true);
        }

        private void ExposeKeyframeAssociation(Handler handler)
        {
            handler.Separator("1111");
            handler.Separator("2222");
            var buttonLabel = CopyKeyframeHandler.IsCopying ? "Copy in progress" : "Copy keyframes";
            // The final argument is true only when VSLAM is not running and no copy is in
            // progress.
            handler.Button(buttonLabel, OnCopyKeyframeClick, true, !VSLAMManager.IsVSLAMRunning() && !CopyKeyframeHandler.IsCopying);
        }
        private void OnCopyKeyframeClick()
        {
            CopyKeyframeHandler.CopyKeyframes("ReplayCamera0output");
        }

        private void onAutoWhiteBalance(int index)
        {
            // The button index 0, 1 or 2 is stored plus one, and that same number is cast to
            // WhiteBalanceMode; for example the Fixed button, index 2, stores 3.
            autoWhiteBalanceButton = index + 1;
            currentSettings.camera_settings.auto_white_balance = (WhiteBalanceMode)autoWhiteBalanceButton;
        }

        /// <summary>
        /// Returns true for every button except the one at autoWhiteBalanceButton minus one; with
        /// the field at 2 the result is {true, false, true}, and with the field outside 1 to 3
        /// every entry is true.
        /// </summary>
        private bool[] GreyOutAutoWhiteBalance()
        {
            var disabled = new bool[3];
            for (int i = 0; i < disabled.Length; i++)
            {
                if (autoWhiteBalanceButton - 1 == i)
                {
                    disabled[i] = false;
                    continue;
                }
                disabled[i] = true;
            }

            return disabled;
        }

        private void ExposeCameraOnboardDataSaving(Handler handler) {
            handler.Label("Camera Onboard Data Saving");
            // The onboard saving rate spans 0 to 5.
            handler.Slider("Onboard Saving Rate (fps)", ref currentSettings.device_logging_settings.data_saving_rate_hz, 0, 5, false, true, "", 5);

        }

        private void ExposeLocalDataSaving(Handler handler) {
            handler.Label("Local Data Saving");
            handler.Slider("Local Saving Rate (fps)", ref currentSettings.streaming_settings.data_publishing_rate_hz, 0, 10, default, true);
        }

        /// <summary>
        /// Every check runs on each call, even after an earlier one has reported a change, and the
        /// method returns whether any of them did.
        /// </summary>
        protected bool DirtyChecks()
        {
            bool anyDirty = false;

            if (DirtyCheck.begin(this, "Frame Rate Slider").add(currentSettings.camera_settings.frame_rate_hz).isDirty()) anyDirty = true;
            if (DirtyCheck.begin(this, "Exposure Slider").add(currentSettings.camera_settings.exposure_time_ms).isDirty()) anyDirty = true;
            if (DirtyCheck.begin(this, "Gain Slider").add(currentSettings.camera_settings.gain_db).isDirty()) anyDirty = true;

            if (DirtyCheck.begin(this, "Auto White Balance Check").add(currentSettings.camera_settings.auto_white_balance).isDirty()) anyDirty = true;
            if (DirtyCheck.begin(this, "Auto Image Distort Check").add(currentSettings.camera_settings.undistort).isDirty()) anyDirty = true;
            if (DirtyCheck.begin(this, "Auto Gain Check").add(currentSettings.camera_settings.auto_gain.on).isDirty()) anyDirty = true;
            // A changed max gain is clamped between the current min gain and 20; for example a max
            // of 0.5 with a min of 1 becomes 1.
            if (DirtyCheck.begin(this, "Auto Gain Max Check").add(currentSettings.camera_settings.auto_gain.max_gain_db).isDirty()) { currentSettings.camera_settings.auto_gain.max_gain_db = Utility.Clamp(currentSettings.camera_settings.auto_gain.max_gain_db, currentSettings.camera_settings.auto_gain.min_gain_db, 20); anyDirty = true; }
            // A changed min gain is clamped between 1 and the current max, so after this pass the
            // min does not end above the max.
            if (DirtyCheck.begin(this, "Auto Gain Min Check").add(currentSettings.camera_settings.auto_gain.min_gain_db).isDirty()) { currentSettings.camera_settings.auto_gain.min_gain_db = Utility.Clamp(currentSettings.camera_settings.auto_gain.min_gain_db, 1, currentSettings.camera_settings.auto_gain.max_gain_db); anyDirty = true; }
            if (DirtyCheck.begin(this, "Auto Exposure Check").add(currentSettings.camera_settings.auto_exposure.on).isDirty()) anyDirty = true;
            // The same ordering rule applies to exposure, with the max capped at 30 ms and the min
            // floored at 0.2 ms, matching the exposure slider range.
            if (DirtyCheck.begin(this, "Auto Exposure Max Check").add(currentSettings.camera_settings.auto_exposure.max_exposure_ms).isDirty()) { currentSettings.camera_settings.auto_exposure.max_exposure_ms = Utility.Clamp(currentSettings.camera_settings.auto_exposure.max_exposure_ms, currentSettings.camera_settings.auto_exposure.min_exposure_ms, 30); anyDirty = true; }
            if (DirtyCheck.begin(this, "Auto Exposure Min Check").add(currentSettings.camera_settings.auto_exposure.min_exposure_ms).isDirty()) { currentSettings.camera_settings.auto_exposure.min_exposure_ms = Utility.Clamp(currentSettings.camera_settings.auto_exposure.min_exposure_ms, 0.2f, currentSettings.camera_settings.auto_exposure.max_exposure_ms); anyDirty = true; }

            if (DirtyCheck.begin(this, "Local Saving Rate").add(currentSettings.streaming_settings.data_publishing_rate_hz).isDirty()) anyDirty = true;

            return anyDirty;
        }

        public void ExposeGui(Handler handler) {

            // A change in the copy state renews the whole form and skips the rest of this pass, so
            // the copy button's label and enabled state are rebuilt from the new state.
            if (DirtyCheck.begin(this, "copy_state").add(CopyKeyframeHandler.IsCopying).isDirty()) {
                handler.f.ignoreEvents = false;
                handler.f.renewGui();
                return;
            }

            ExposeCameraControlSettings(handler);

            ExposeLocalDataSaving(handler);

            // Runs after the controls are drawn, so the checks see values the user just edited.
            if (DirtyChecks()) dirtySettingscallback(SettingsRequestNonNull.ToNullable(currentSettings));

            ExposeKeyframeAssociation(handler);
        }
    }
}
