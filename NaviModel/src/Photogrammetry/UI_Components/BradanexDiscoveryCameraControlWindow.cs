/*
 * Keeps an editable copy of the camera's settings, binds on-screen controls to it and sends each
 * changed field to the camera as a partial settings request. Each call to ExposeGui first lets
 * UpdateCheck rebuild the GUI and skip the pass, then reconciles the editable copy with the
 * settings the manager reports, then draws the sections, whose controls write by ref into
 * currentSettings or into the index fields. DirtyChecks runs last and compares each value with the
 * one seen on the previous call, enqueuing a request holding only that value. Radio indices map to
 * enum values by an offset of one, and the streaming toggle drives the video streamer directly.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using LanroTor;
using LanroTor.CustomSettings;
using JalriNor.Api;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Common.Utils;
using NaviModel.Photogrammetry.VideoStreamer;
using NaviModel.Photogrammetry.Interface;
using NaviModel.ROV_Protocols;
using NaviModel.Photogrammetry.Overlay;

namespace NaviModel.Photogrammetry.UI_Components
{
    /// <summary>
    /// This class handles all the toggles for the 
    /// camera control window.
    /// </summary>
    internal class BradanexDiscoveryCameraControlWindow : Host
    {
        /// <summary>
        /// For readability
        /// </summary>
        private readonly ISettingsRequestHandler bradanexSettingsManager;

        /// <summary>
        /// Method for obtaining original keyframes saved
        /// in metadata.
        /// </summary>
        private readonly IKeyframeCopyHandler keyframeCopyHandler;

        /// <summary>
        /// Reference to the overlay handler
        /// </summary>
        private readonly CameraFeedViewNode cameraFeedViewNode;

        /// <summary>
        /// This object handles ffmpeg and the rtsp stream
        /// of the camera.
        /// </summary>
        private readonly IVideoStreamer videoStreamer;

        /// <summary>
        /// This object volatily stores which settings are active
        /// based on the POST from the camera.
        /// </summary>
        private SettingsRequest actualCameraSettings;

        /// <summary>
        /// This object stores the current settings to be sent to 
        /// the camera.
        /// </summary>
        private SettingsRequestNonNull currentSettings;

        /// <summary>
        /// A collection of the auto white balance options.
        /// </summary>
        private readonly IList<string> autoWhiteBalanceOptions = new List<string>();

        /// <summary>
        /// Index of the currently selected auto white balance option.
        /// </summary>
        private int autoWhiteBalanceIndex;

        /// <summary>
        /// For turning the video stream on and off.
        /// </summary>
        private bool enableVideoStreaming;

        /// <summary>
        /// Options for the video resolution.
        /// </summary>
        private readonly IList<string> videoResolutionOptions = new List<string>();

        /// <summary>
        /// Index of the currently selected video resolution option.
        /// </summary>
        private int videoResolutionIndex;

        /// <summary>
        /// Options for the aspect ratio.
        /// </summary>
        private readonly IList<string> aspectRatioOptions = new List<string>();

        /// <summary>
        /// Index of the currently selected aspect ratio.
        /// </summary>
        private int aspectRatioIndex;

        /// <summary>
        /// Options for the LED light.
        /// </summary>
        private readonly IList<string> lightOptions = new List<string>();

        /// <summary>
        /// Index of the currently selected LED option.
        /// </summary>
        private int lightIndex;

        /// <summary>
        /// Used to determine when the client thinks the camera setting
        /// has been sent but the camera does not say its changed.
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Constructor and populating initial options.
        /// </summary>
        /// <param name="bradanexSettingsManager"></param>
        public BradanexDiscoveryCameraControlWindow(ISettingsRequestHandler bradanexSettingsManager,
                                                 IVideoStreamer videoStreamer,
                                                 IKeyframeCopyHandler keyframeCopyHandler,
                                                 CameraFeedViewNode cameraFeedViewNode)
        {
            // The dependencies are stored before UpdateSettingsAction runs because it reads
            // bradanexSettingsManager from the field.
            this.bradanexSettingsManager = bradanexSettingsManager;
            this.videoStreamer = videoStreamer;
            this.keyframeCopyHandler = keyframeCopyHandler;
            this.cameraFeedViewNode = cameraFeedViewNode;

            // Runs once here so currentSettings holds the manager's reported settings before any
            // control is drawn or any index is derived.
            UpdateSettingsAction();

            // Each initializer derives its index from the reported settings and falls back to 0
            // when the setting is absent. The order of the Add calls fixes which label each index
            // stands for.
            InitializeVideoResolutionOptions(bradanexSettingsManager);
            InitializeLightOptions(bradanexSettingsManager);
            InitializeAutoWhiteBalanceOptions(bradanexSettingsManager);
            InitializeAspectRatioOptions(bradanexSettingsManager);
        }

        private void InitializeVideoResolutionOptions(ISettingsRequestHandler bradanexSettingsManager)
        {
            if (bradanexSettingsManager.CurrentSettings.streaming_settings.HasValue)
            {
                // A reported VideoScaleFactor.ONE selects index 0, "Full Resolution", and any
                // other factor selects index 1. EnqueueVideoResolution maps these back as 0 to ONE
                // and 1 to HALF.
                videoResolutionIndex =
                    bradanexSettingsManager.CurrentSettings.streaming_settings.Value.video_scale_factor ==
                    VideoScaleFactor.ONE ? 0 : 1;
            }
            else
            {
                videoResolutionIndex = 0;
            }

            videoResolutionOptions.Add("Full Resolution");
            videoResolutionOptions.Add("Low Latency");
        }

        private void InitializeLightOptions(ISettingsRequestHandler bradanexSettingsManager)
        {
            if (bradanexSettingsManager.CurrentSettings.led_settings.HasValue)
            {
                // The index is the mode's integer value minus one, and EnqueueLight adds the one
                // back. For example, a mode of value 3 gives index 2, the third option. The value
                // is used as reported, so the index falls inside the three options only for values
                // 1 to 3.
                lightIndex = (int) bradanexSettingsManager.CurrentSettings.led_settings.Value.mode - 1;
            }
            else
            {
                lightIndex = 0;
            }

            lightOptions.Add("Off");
            lightOptions.Add("Strobing");
            lightOptions.Add("Continuous");
        }

        private void InitializeAutoWhiteBalanceOptions(ISettingsRequestHandler bradanexSettingsManager)
        {
            if (bradanexSettingsManager.CurrentSettings.camera_settings.HasValue &&
                bradanexSettingsManager.CurrentSettings.camera_settings.Value.auto_white_balance.HasValue)
            {
                // Uses the same offset as the light mode: the enum's integer value minus one.
                // ExposeAutoWhiteBalance adds it back, so a reported value of 2 selects "Dynamic".
                autoWhiteBalanceIndex =
                    (int)bradanexSettingsManager.CurrentSettings.camera_settings.Value.auto_white_balance.Value - 1;
            }
            else
            {
                autoWhiteBalanceIndex = 0;
            }

            autoWhiteBalanceOptions.Add("Off");
            autoWhiteBalanceOptions.Add("Dynamic");
            autoWhiteBalanceOptions.Add("Fixed");
        }

        private void InitializeAspectRatioOptions(ISettingsRequestHandler bradanexSettingsManager)
        {
            if (bradanexSettingsManager.CurrentSettings.camera_settings.HasValue &&
                bradanexSettingsManager.CurrentSettings.camera_settings.Value.enable_169_aspect_ratio.HasValue)
            {
                // True selects index 1, "16:9", and false selects index 0, "1:1".
                // EnqueueAspectRatio reverses this with index != 0.
                aspectRatioIndex =
                    bradanexSettingsManager.CurrentSettings.camera_settings.Value.enable_169_aspect_ratio.Value
                    ? 1
                    : 0;
            }
            else
            {
                aspectRatioIndex = 0;
            }

            aspectRatioOptions.Add("1:1");
            aspectRatioOptions.Add("16:9");
        }

        /// <summary>
        /// The controls in this section are editable only while the manager is connected and not
        /// recording. Exposure and gain are also locked while their auto mode is on.
        /// </summary>
        private void ExposeCameraControlSettings(Handler handler)
        {
            ExposeLocalDataSaving(handler);

            // Frame Rate
            handler.Slider("Video Frame Rate (fps)",
                ref currentSettings.camera_settings.frame_rate_hz,
                1, 30, false,
                bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false);
            // The clamp keeps the bound value within the slider's 1 to 30 range even when it came
            // from the reported settings. A reported 45 becomes 30 here, and that change then
            // reaches the camera through the "Frame Rate Slider" dirty check.
            currentSettings.camera_settings.frame_rate_hz =
                Utility.Clamp(currentSettings.camera_settings.frame_rate_hz, 1, 30);

            // Exposure
            handler.Slider("Exposure (ms)",
                ref currentSettings.camera_settings.exposure_time_ms,
                0.20f, 30f, false,
                currentSettings.camera_settings.auto_exposure.on == false &&
                bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false);
            // Holds the exposure to the slider's 0.2 to 30 ms range. A copied-in 0.1 becomes 0.2.
            currentSettings.camera_settings.exposure_time_ms =
                Utility.Clamp(currentSettings.camera_settings.exposure_time_ms, 0.20f, 30f);

            // Gain
            handler.Slider("Gain",
                ref currentSettings.camera_settings.gain_db,
                1, 20, false,
                currentSettings.camera_settings.auto_gain.on == false &&
                bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false);
            // Holds the gain to 1 to 20 dB. This range also fits the sbyte cast in EnqueueGain.
            currentSettings.camera_settings.gain_db =
                Utility.Clamp(currentSettings.camera_settings.gain_db, 1, 20);

            ExposeAutoSettings(handler);

            // The flag is refreshed from the streamer before the toggle is drawn, so the toggle
            // shows the real streaming state. Only a change made in this pass or by the streamer
            // differs from the value the "Video Toggle" check saw last.
            enableVideoStreaming = videoStreamer.IsStreaming;
            // Unlike most controls here, this toggle is enabled whenever the camera is not
            // recording, even while disconnected.
            handler.JekRow("Toggle Video Streaming").toggle(ref enableVideoStreaming, !bradanexSettingsManager.IsRecording);

            handler
                .JekRow("Aspect Ratio")
                .radio(ref aspectRatioIndex, aspectRatioOptions, null, bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false, true);
        }

        /// <summary>
        /// The min and max fields are not range-checked here. DirtyChecks clamps each against the
        /// other once it sees a change.
        /// </summary>
        private void ExposeAutoSettings(Handler handler)
        {
            // Auto Exposure
            handler.JekRow("Auto Exposure (ms)")
                .toggle(
                    ref currentSettings.camera_settings.auto_exposure.on,
                    (bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false))
                .label("Min")
                .Double(
                    ref currentSettings.camera_settings.auto_exposure.min_exposure_ms,
                    bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false, width: 1)
                .label("Max")
                .Double(
                    ref currentSettings.camera_settings.auto_exposure.max_exposure_ms,
                    bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false, width: 1);

            // Auto Gain
            handler.JekRow("Auto Gain (dB)")
                .toggle(
                    ref currentSettings.camera_settings.auto_gain.on,
                    (bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false))
                .label("Min")
                .Double(
                    ref currentSettings.camera_settings.auto_gain.min_gain_db, 
                    bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false,
                    decimals: 0)
                .label("Max")
                .Double(
                    ref currentSettings.camera_settings.auto_gain.max_gain_db, 
                    bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false,
                    decimals: 0);

            ExposeAutoWhiteBalance(handler);
        }

        private void ExposeAutoWhiteBalance(Handler handler)
        {
            // The radio writes only autoWhiteBalanceIndex. The settings field is updated from it
            // on the next line.
            handler.JekRow("Auto White Balance")
                .radio(ref autoWhiteBalanceIndex,
                       autoWhiteBalanceOptions,
                       enabled: (bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false));

            // The index is set from reported settings only in the constructor. Writing it back on
            // every pass lets the selected option override any auto_white_balance value that
            // UpdateSettingsAction copies in. For example, index 2 ("Fixed") becomes value 3.
            this.currentSettings.camera_settings.auto_white_balance = (WhiteBalanceMode)(autoWhiteBalanceIndex + 1);
        }
        private void ExposeVideoResolution(Handler handler)
        {
            // The resolution is not stored in currentSettings. DirtyChecks watches
            // videoResolutionIndex itself and builds the scale factor from it.
            handler.JekRow("Video Resolution")
               .radio(
                   ref videoResolutionIndex,
                   videoResolutionOptions,
                   null,
                   bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false,
                   true);
        }

        private void ExposeOnboardDataSaving(Handler handler)
        {
            // No range is enforced on this rate. EnqueueOnboardSavingRate converts it to float for
            // the request.
            handler.JekRow("Onboard Saving Rate")
                .Double(
                    ref currentSettings.device_logging_settings.data_saving_rate_hz,
                    (bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false), decimals: 0);
        }

        private void ToggleVideoStreaming()
        {
            // Called only from DirtyChecks when the toggle value changes. It starts or stops the
            // stream to match the flag rather than sending a settings request.
            if (enableVideoStreaming)
            {
                videoStreamer.StartVideoStream();
            }
            else
            {
                videoStreamer.StopVideoStream();
            }
        }

        private void ExposeLocalDataSaving(Handler handler)
        {
            // The range starts at 0, unlike the frame-rate slider, so publishing stills can be set
            // to zero.
            handler.Slider(
                "Stills Publishing Rate (fps)",
                ref currentSettings.streaming_settings.data_publishing_rate_hz,
                0, 10, false,
                bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false); 
            // Clamps to 0 to 10, so a copied-in 12 becomes 10.
            currentSettings.streaming_settings.data_publishing_rate_hz =
                Utility.Clamp(currentSettings.streaming_settings.data_publishing_rate_hz, 0, 10);
        }

        private void ExposeLoggingSettings(Handler handler)
        {
            // The directory text field depends only on recording, so it stays editable while
            // disconnected. Each edit is sent by the "Location" dirty check.
            handler.String("Location", ref currentSettings.device_logging_settings.project_directory, 
                enabled: !bradanexSettingsManager.IsRecording);

            handler.JekRow("Save Processed Data")
                .toggle(ref currentSettings.device_logging_settings.save_processed_img, bradanexSettingsManager.IsConnected && bradanexSettingsManager.IsRecording == false);
        }

        private void ExposeKeyframeAssociation(Handler handler)
        {
        }

        

        /// <summary>
        /// Handler for calling keyframeCopyHandler
        /// </summary>
        private void OnCopyKeyframeClick()
        {
            keyframeCopyHandler.CopyKeyframes();
        }

        private void ExposeLED(Handler handler)
        {
            // Only writes lightIndex. EnqueueLight turns the index into an LED mode when the
            // "Light" check sees a change.
            handler.Radio("Light", ref lightIndex, lightOptions, true, !bradanexSettingsManager.IsRecording);
        }

        private void ExposeOverlayControls(Handler handler)
        {
            // Nothing is drawn in the overlay section unless both the view node and its dashboard
            // exist.
            if (cameraFeedViewNode == null)
            {
                return;
            }

            var overlayDashboard = cameraFeedViewNode.CameraFeedOverlayDashboard;

            if (overlayDashboard == null)
            {
                return;
            }

            // The button label reflects the overlay's state when drawn. UpdateCheck renews the GUI
            // when the dashboard reference changes.
            handler.Button(overlayDashboard.IsPilotOverlayShown() ? "Hide Pilot Overlay" : "Show Pilot Overlay", OnTogglePilotOverlay, true);
        }

        private void OnTogglePilotOverlay()
        {
            // This handler is registered only by the button drawn in ExposeOverlayControls, which
            // requires the node and dashboard to be non-null. It flips whichever state the
            // dashboard reports.
            if (cameraFeedViewNode.CameraFeedOverlayDashboard.IsPilotOverlayShown())
            {
                cameraFeedViewNode.CameraFeedOverlayDashboard.HidePilotOverlay();
            }
            else
            {
                cameraFeedViewNode.CameraFeedOverlayDashboard.ShowPilotOverlay();
            }
        }

        /// <summary>
        /// Sends every setting that changed since the last check to the camera.
        /// </summary>
        protected void DirtyChecks()
        {
            // Each check is keyed by this window and a name, and compares the listed value with
            // what was recorded under that key before. The names must stay distinct, or two checks
            // would share one recorded value.
            if (DirtyCheck.begin(this, "Frame Rate Slider")
                .add(currentSettings.camera_settings.frame_rate_hz)
                .isDirty())
            {
                EnqueueFrameRate();
            }

            if (DirtyCheck.begin(this, "Exposure Slider")
                .add(currentSettings.camera_settings.exposure_time_ms)
                .isDirty())
            {
                EnqueueExposure();
            }

            if (DirtyCheck.begin(this, "Gain Slider")
                .add(currentSettings.camera_settings.gain_db)
                .isDirty())
            {
                EnqueueGain();
            }

            #region Auto Exposure Dirty Checks

            // The value checked here is the one ExposeAutoWhiteBalance writes from the radio index
            // in the same pass.
            if (DirtyCheck.begin(this, "Auto White Balance Check")
                .add(currentSettings.camera_settings.auto_white_balance)
                .isDirty())
            {
                EnqueueWhiteBalance();
            }

            // Turning auto gain on or off sends the whole auto-gain group, including min and max,
            // not only the flag.
            if (DirtyCheck.begin(this, "Auto Gain Check")
                .add(currentSettings.camera_settings.auto_gain.on)
                .isDirty())
            {
                EnqueueAutoGain();
            }

            if (DirtyCheck.begin(this, "Auto Gain Max Check")
                .add(currentSettings.camera_settings.auto_gain.max_gain_db)
                .isDirty())
            {
                // The max is held between the current min and 20. With min 5, a max typed as 3
                // becomes 5 before it is sent.
                currentSettings.camera_settings.auto_gain.max_gain_db = Utility.Clamp(
                    currentSettings.camera_settings.auto_gain.max_gain_db, 
                    currentSettings.camera_settings.auto_gain.min_gain_db, 
                    20);
                EnqueueAutoGain();
            }

            if (DirtyCheck.begin(this, "Auto Gain Min Check")
                .add(currentSettings.camera_settings.auto_gain.min_gain_db)
                .isDirty())
            {
                // The min is held between 1 and the max. Because the max check runs first, a pass
                // that changes both clamps the max against the old min and then the min against
                // the new max.
                currentSettings.camera_settings.auto_gain.min_gain_db = Utility.Clamp(
                    currentSettings.camera_settings.auto_gain.min_gain_db,
                    1,
                    currentSettings.camera_settings.auto_gain.max_gain_db);
                EnqueueAutoGain();
            }

            if (DirtyCheck.begin(this, "Auto Exposure Check")
                .add(currentSettings.camera_settings.auto_exposure.on)
                .isDirty())
            {
                EnqueueAutoExposure();
            }

            if (DirtyCheck.begin(this, "Auto Exposure Max Check")
                .add(currentSettings.camera_settings.auto_exposure.max_exposure_ms)
                .isDirty())
            {
                // The exposure max is held between the current min and 30 ms. With min 4, a max of
                // 2 becomes 4.
                currentSettings.camera_settings.auto_exposure.max_exposure_ms = Utility.Clamp(
                    currentSettings.camera_settings.auto_exposure.max_exposure_ms,
                    currentSettings.camera_settings.auto_exposure.min_exposure_ms,
                    30);
                EnqueueAutoExposure();
            }

            if (DirtyCheck.begin(this, "Auto Exposure Min Check")
                .add(currentSettings.camera_settings.auto_exposure.min_exposure_ms)
                .isDirty())
            {
                // The min is held between 0.2 ms and the max, the same floor as the exposure
                // slider.
                currentSettings.camera_settings.auto_exposure.min_exposure_ms = Utility.Clamp(
                    currentSettings.camera_settings.auto_exposure.min_exposure_ms,
                    0.20f,
                    currentSettings.camera_settings.auto_exposure.max_exposure_ms);
                EnqueueAutoExposure();
            }
            #endregion

            #region Data Saving Rate

            if (DirtyCheck.begin(this, "Onboard Saving Rate")
                .add(currentSettings.device_logging_settings.data_saving_rate_hz)
                .isDirty())
            {
                EnqueueOnboardSavingRate();
            }

            if (DirtyCheck.begin(this, "Local Saving Rate")
                .add(currentSettings.streaming_settings.data_publishing_rate_hz)
                .isDirty())
            {
                EnqueueLocalSavingRate();
            }

            #endregion

            #region Video Resolution Toggle
            // Video Resolution Check
            if (DirtyCheck.begin(this, "Video Resolution")
                .add(videoResolutionIndex)
                .isDirty())
            {
                EnqueueVideoResolution();
            }
            #endregion

            #region Location

            // Location
            if (DirtyCheck.begin(this, "Location")
                .add(currentSettings.device_logging_settings.project_directory)
                .isDirty())
            {
                EnqueueLocation();
            }

            #endregion

            #region Saving Processed Data

            // Save Processed Data Check
            if (DirtyCheck.begin(this, "Save Processed Data")
                .add(currentSettings.device_logging_settings.save_processed_img)
                .isDirty())
            {
                EnqueueSaveProcessedData();
            }

            #endregion

            #region Light

            if (DirtyCheck.begin(this, "Light")
                .add(lightIndex)
                .isDirty())
            {
                EnqueueLight();
            }

            #endregion

            // Video Toggle
            if (DirtyCheck.begin(this, "Video Toggle")
                .add(enableVideoStreaming)
                .isDirty())
            {
                // A change here starts or stops the local stream and sends nothing to the camera's
                // settings.
                ToggleVideoStreaming();
            }

            // Aspect Ratio
            if (DirtyCheck.begin(this, "Aspect Ratio")
                .add(aspectRatioIndex)
                .isDirty())
            {
                EnqueueAspectRatio();
            }
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueOnboardSavingRate()
        {
            // Each Enqueue method builds a fresh request with a single settings group set, and
            // within it only the changed field. Other groups and fields stay unset, so only that
            // value is requested.
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.device_logging_settings = new DeviceLoggingSettings
            {
                data_saving_rate_hz = (float)currentSettings.device_logging_settings.data_saving_rate_hz
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueLocalSavingRate()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.streaming_settings = new StreamingSettings
            {
                data_publishing_rate_hz = currentSettings.streaming_settings.data_publishing_rate_hz
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueAutoExposure()
        {
            // The whole auto-exposure group (on flag, min and max) is converted to its nullable
            // form and sent together. Any of the three checks therefore sends all of them.
            AutoExposureSettings aeSettings = AutoExposureSettingsNonNull.ToNullable(currentSettings.camera_settings.auto_exposure);
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.camera_settings = new CameraSettings
            {
                auto_exposure = aeSettings
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueAutoGain()
        {
            // Like auto exposure, the flag and both limits go out together whenever any one of
            // them changes.
            AutoGainSettings settings = AutoGainSettingsNonNull.ToNullable(currentSettings.camera_settings.auto_gain);
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.camera_settings = new CameraSettings
            {
                auto_gain = settings
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueGain()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.camera_settings = new CameraSettings
            {
                gain_db = (sbyte)currentSettings.camera_settings.gain_db
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueFrameRate()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.camera_settings = new CameraSettings
            {
                frame_rate_hz = currentSettings.camera_settings.frame_rate_hz
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueExposure()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.camera_settings = new CameraSettings
            {
                exposure_time_ms = currentSettings.camera_settings.exposure_time_ms
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueWhiteBalance()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.camera_settings = new CameraSettings
            {
                auto_white_balance = currentSettings.camera_settings.auto_white_balance
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueVideoResolution()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.streaming_settings = new StreamingSettings
            {
                video_scale_factor = videoResolutionIndex == 0 ? VideoScaleFactor.ONE : VideoScaleFactor.HALF
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueLocation()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.device_logging_settings = new DeviceLoggingSettings
            {
                project_directory = currentSettings.device_logging_settings.project_directory
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueSaveProcessedData()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.device_logging_settings = new DeviceLoggingSettings
            {
                save_processed_img = currentSettings.device_logging_settings.save_processed_img
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueLight()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.led_settings = new LedSettings()
            {
                mode = (StrobeOutput)(lightIndex + 1)
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// <seealso cref="DirtyChecks"/>
        /// </summary>
        private void EnqueueAspectRatio()
        {
            SettingsRequest settingsRequest = new SettingsRequest();
            settingsRequest.camera_settings = new CameraSettings
            {
                enable_169_aspect_ratio = aspectRatioIndex != 0
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        /// <summary>
        /// The following method handles comparing what is in the current settings
        /// on the client to the actual camera settings.
        /// </summary>
        private void UpdateSettingsAction()
        {
            // When the manager reports settings that differ from the last snapshot, the snapshot
            // and the editable copy are both replaced. Any unsent local edits are discarded in
            // favour of the camera's values.
            if (actualCameraSettings.Equals(bradanexSettingsManager.CurrentSettings) == false)
            {
                actualCameraSettings = bradanexSettingsManager.CurrentSettings;
                currentSettings = SettingsRequestNonNull.FromNullable(bradanexSettingsManager.CurrentSettings);
            }

            // A mismatch between the editable copy and the reported settings means an edit is
            // awaiting the camera's confirmation. The stopwatch is started only once, so it
            // measures time since the mismatch began. A match stops and clears it.
            if (currentSettings.Equals(SettingsRequestNonNull.FromNullable(bradanexSettingsManager.CurrentSettings)) ==
                false)
            {
                if (stopwatch.IsRunning == false)
                {
                    stopwatch.Start();
                }
            }
            else
            {
                stopwatch.Stop();
                stopwatch.Reset();
            }

            // A mismatch lasting over 2000 ms reverts the editable copy to the reported settings.
            // For example, if frame rate is set to 20 while the camera keeps reporting 15, the
            // first call after two seconds restores 15. Elapsed time is only checked when this
            // method runs, so the revert waits for the next ExposeGui call.
            if (stopwatch.ElapsedMilliseconds > 2000)
            {
                stopwatch.Stop();
                stopwatch.Reset();

                currentSettings = SettingsRequestNonNull.FromNullable(bradanexSettingsManager.CurrentSettings);
            }
        }

        /// <summary> 
        ///   Expose the row with 2 empty labels between sections. Necessary for getting the look desired. 
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="sectionID"></param>
        private void ExposeSectionSeparator(Handler handler, string sectionID)
        {
            // Writes an empty label row and then a separator. Prefixing both names with sectionID
            // keeps the rows of the three separators distinct.
            handler.Label(sectionID + " Empty Row", "");
            handler.Separator(sectionID + " Separator");
        }

        private void ExposeCameraControlSection(Handler handler)
        {
            // The resolution radio is drawn after the other camera controls, under the same
            // header.
            handler.LabelHeader("Camera Control");
            ExposeCameraControlSettings(handler);
            ExposeVideoResolution(handler);
        }

        private void ExposeLightSection(Handler handler)
        {
            handler.LabelHeader("Light Control");
            ExposeLED(handler);
        }

        private void ExposeCameraOnboardSavingSection(Handler handler)
        {
            handler.LabelHeader("Camera Onboard Saving");
            ExposeLoggingSettings(handler);
        }

        private void ExposePilotOverlaySection(Handler handler)
        {
            handler.LabelHeader("Pilot Overlay");
            ExposeOverlayControls(handler);
        }

        /// <summary>
        ///  Function will execute if the pilot overlay button state has changed. It'll refresh the button to show its new state.
        /// </summary>
        private bool UpdateCheck(Handler handler)
        {
            // The dashboard reference, or null, is compared with the one seen on the previous
            // call. A change means the overlay became available or went away.
            if (DirtyCheck
                .begin(this, "camera_feed_overlay_dashboard")
                .add(cameraFeedViewNode?.CameraFeedOverlayDashboard)
                .isDirty())
            {
                // Events are re-enabled and the GUI renewed. Returning true makes ExposeGui skip
                // drawing and dirty checks for this call.
                handler.f.ignoreEvents = false;
                handler.f.renewGui();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Populates the GUI with toggles
        /// </summary>
        /// <param name="handler"></param>
        public void ExposeGui(Handler handler)
        {
            // When the GUI was just renewed, this pass does nothing further.
            if (UpdateCheck(handler))
                return;

            // Reconciling runs before drawing so the controls show the current editable copy,
            // including any revert after the 2000 ms timeout.
            UpdateSettingsAction();

            ExposeCameraControlSection(handler);
            ExposeSectionSeparator(handler, "1");

            ExposeLightSection(handler);
            ExposeSectionSeparator(handler, "2");

            ExposeCameraOnboardSavingSection(handler);
            ExposeSectionSeparator(handler, "3");

            ExposePilotOverlaySection(handler);
            // The dirty checks run after every section has drawn. This way they see edits made
            // through the controls in this same pass.
            DirtyChecks();
        }
    }
}
