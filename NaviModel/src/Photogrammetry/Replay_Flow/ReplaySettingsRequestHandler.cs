/*
 * Stands in for a live camera's settings handler during replay. It keeps one settings request in
 * memory, starts it from fixed defaults and folds each enqueued request into it with
 * SettingsRequestMerger. It always reports that it is connected and recording. Controls that need
 * a connection without recording, as in the camera settings window, therefore stay disabled.
 */
using LanroTor;
using JalriNor.Api;

namespace NaviModel.Photogrammetry.Replay_Flow
{
    class ReplaySettingsRequestHandler : ISettingsRequestHandler
    {
		private SettingsRequest currentSettings;

		public ReplaySettingsRequestHandler()
		{
			// CurrentSettings holds these defaults from construction until the first merge.
			currentSettings = CreateDefaultSettings();
		}

		private SettingsRequest CreateDefaultSettings()
		{
			return new SettingsRequest
			{
				led_settings = new LedSettings
				{
					mode = StrobeOutput.ENABLED
				},
				camera_settings = new CameraSettings
				{
					frame_rate_hz = 20,
					exposure_time_ms = 2f,
					gain_db = 1,
					undistort = true,
					auto_white_balance = WhiteBalanceMode.WB_DYNAMIC,
					auto_gain = new AutoGainSettings { on = true, max_gain_db = 10, min_gain_db = 1 },
					enable_169_aspect_ratio = false,
					auto_exposure = new AutoExposureSettings { on = true, max_exposure_ms = 30f, min_exposure_ms = 0.2f },
				},
				streaming_settings = new StreamingSettings
				{
					data_publishing_rate_hz = 4,
					max_bit_rate_Mbps = 20,
					video_scale_factor = VideoScaleFactor.ONE
				},
				device_logging_settings = new DeviceLoggingSettings
				{
					data_saving_rate_hz = 0,
					save_raw_img = false,
					save_processed_img = false,
					project_directory = "",
					clear_local_storage = false
				}
			};
		}

        public SettingsRequest CurrentSettings => currentSettings;

        public bool IsConnected => true;

        public bool IsRecording => true;

        public void EnqueueSettingsRequest(SettingsRequest settingsRequest)
        {
			// Nothing is sent anywhere; the merge result simply replaces the stored request.
			currentSettings = SettingsRequestMerger.Merge(currentSettings, settingsRequest);
        }
    }
}
