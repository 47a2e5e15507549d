/*
 * Pins down two settings helpers from LanroTor. SettingsRequestMerger.Merge lays an overlay
 * request over a base request and returns the result without altering the base.
 * SettingsRequestNonNull.FromNullable turns a request of nullable sections and fields into a fully
 * populated form. It falls back to a default request when a whole section is missing and marks a
 * missing field with a frame rate of -1.
 */
using JalriNor.Api;
using LanroTor;
using LanroTor.CustomSettings;
using Xunit;

namespace Tests.LanroTorPart
{
    public class SettingsRequestMergerTests
    {
        [Fact]
        public void Merge_OverlayFieldsWin_UnsetFieldsKeepTheBase_BlocksAreReplacedWhole()
        {
            var baseRequest = new SettingsRequest
            {
                camera_settings = new CameraSettings
                {
                    frame_rate_hz = 10, gain_db = 4,
                    auto_exposure = new AutoExposureSettings { on = true, min_exposure_ms = 1f, max_exposure_ms = 20f }
                }
            };
            var overlay = new SettingsRequest
            {
                camera_settings = new CameraSettings
                {
                    frame_rate_hz = 25,
                    auto_exposure = new AutoExposureSettings { on = false, max_exposure_ms = 5f }
                },
                streaming_settings = new StreamingSettings { data_publishing_rate_hz = 2f }
            };

            SettingsRequest merged = SettingsRequestMerger.Merge(baseRequest, overlay);

            // Within a block, fields set in the overlay win (frame rate 25) and unset ones keep
            // the base value (gain 4).
            Assert.Equal(25, merged.camera_settings.Value.frame_rate_hz);
            Assert.Equal((sbyte)4, merged.camera_settings.Value.gain_db);
            // Nested auto_exposure is replaced whole, so min_exposure_ms, set to 1 only in the
            // base, comes back as 0 from the overlay's block.
            Assert.Equal(0f, merged.camera_settings.Value.auto_exposure.Value.min_exposure_ms);
            // A block present only in the overlay is taken over as it is.
            Assert.Equal(2f, merged.streaming_settings.Value.data_publishing_rate_hz);
            // The base request still shows frame rate 10, so Merge leaves its inputs unchanged.
            Assert.Equal(10, baseRequest.camera_settings.Value.frame_rate_hz);
        }

        [Fact]
        public void Merge_NullOverlayDirectory_KeepsTheBaseDirectory()
        {
            var baseRequest = new SettingsRequest { device_logging_settings = new DeviceLoggingSettings { project_directory = "/dive", save_raw_img = true } };
            var overlay = new SettingsRequest { device_logging_settings = new DeviceLoggingSettings { save_raw_img = false } };

            DeviceLoggingSettings merged = SettingsRequestMerger.Merge(baseRequest, overlay).device_logging_settings.Value;

            // A null project_directory counts as unset and keeps "/dive", while the non-null
            // save_raw_img of false overrides true.
            Assert.Equal("/dive", merged.project_directory);
            Assert.False(merged.save_raw_img);
        }
    }

    public class SettingsRequestNonNullTests
    {
        /// <summary>
        /// Builds a request with all five sections filled, varying only the frame rate.
        /// </summary>
        private static SettingsRequest Complete(int frameRate)
        {
            return new SettingsRequest
            {
                led_settings = new LedSettings { mode = StrobeOutput.GPIO },
                camera_settings = new CameraSettings
                {
                    frame_rate_hz = frameRate, exposure_time_ms = 2f, gain_db = 1, undistort = true,
                    auto_exposure = new AutoExposureSettings(), auto_gain = new AutoGainSettings(),
                    auto_white_balance = WhiteBalanceMode.WB_OFF
                },
                streaming_settings = new StreamingSettings { video_scale_factor = VideoScaleFactor.ONE },
                device_logging_settings = new DeviceLoggingSettings { data_saving_rate_hz = 1f, save_raw_img = true, save_processed_img = false },
                nav_parser_settings = new NavParserSettings { input_protocol = new InputProtocol(), enable_nav_tagging = false }
            };
        }

        [Fact]
        public void FromNullable_WithASectionMissing_TakesTheDefaults()
        {
            SettingsRequest partial = Complete(30);
            partial.nav_parser_settings = null;

            // A missing nav_parser_settings section makes the result come from the defaults: frame
            // rate 5 from the second argument, not 30 from the partial request.
            SettingsRequestNonNull result = SettingsRequestNonNull.FromNullable(partial, Complete(5));

            Assert.Equal(5, result.camera_settings.frame_rate_hz);
            // Neither request sets max_bit_rate_Mbps, yet the result holds 20.
            Assert.Equal(20, result.streaming_settings.max_bit_rate_Mbps);
        }

        [Fact]
        public void FromNullable_WithAFieldMissing_GivesFrameRateMinusOne()
        {
            SettingsRequest incomplete = Complete(30);
            CameraSettings camera = incomplete.camera_settings.Value;
            // CameraSettings is a value type held in a Nullable, so the changed copy has to be
            // assigned back into the request.
            camera.undistort = null;
            incomplete.camera_settings = camera;

            // With only undistort missing and no default given, the result carries frame rate -1
            // instead of throwing.
            Assert.Equal(-1, SettingsRequestNonNull.FromNullable(incomplete).camera_settings.frame_rate_hz);
        }

        [Fact]
        public void Equals_TheSameRequestWithoutAProjectDirectory_IsEqual()
        {
            // The settings sender compares the camera's echo with what it sent in this way.
            SettingsRequestNonNull sent = SettingsRequestNonNull.FromNullable(Complete(30));
            SettingsRequestNonNull echo = SettingsRequestNonNull.FromNullable(Complete(30));

            Assert.Equal(30, sent.camera_settings.frame_rate_hz);
            // Equals compares contents, so two objects built separately from the same values are
            // equal.
            Assert.True(sent.Equals(echo));
        }
    }
}
