/*
 * Lays one SettingsRequest over another, section by section and field by field, and returns the
 * combined request. For each section the overlay provides, a base without that section takes the
 * overlay's section whole; otherwise an overload for that section type combines the two. Camera,
 * streaming, logging and nav-parser fields keep the base value only where the overlay field is
 * null. LED, auto-exposure and auto-gain sections are replaced entirely by the overlay's. Sections
 * and fields absent from the overlay stay as they are in the base, so an empty overlay returns the
 * base unchanged.
 */
using JalriNor.Api;
using static LanroTor.SettingsRequestMerger;

namespace LanroTor
{
    public static class SettingsRequestMerger
    {
        /// <summary>
        /// Merge Setting Requests.
        /// </summary>
        /// <param name="baseSettingsRequest">Base settings</param>
        /// <param name="overlaySettingsRequest">Overlay settings</param>
        public static SettingsRequest Merge(SettingsRequest baseSettingsRequest, SettingsRequest overlaySettingsRequest)
        {
            // If the overlay leaves a section unset, the base section is untouched; this
            // check-then-merge pattern repeats for all five sections.
            if (overlaySettingsRequest.led_settings.HasValue)
            {
                // A base lacking this section takes the overlay's section as it is, including any
                // null fields inside it.
                if (!baseSettingsRequest.led_settings.HasValue)
                {
                    baseSettingsRequest.led_settings = overlaySettingsRequest.led_settings;
                }
                else
                {
                    // Both sections exist, so the overload for the section type combines them. The
                    // result must be assigned back: LedSettings, like the other section types, is
                    // a struct held in a Nullable, so the overload works on a copy.
                    baseSettingsRequest.led_settings = Merge(
                        baseSettingsRequest.led_settings.Value,
                        overlaySettingsRequest.led_settings.Value);
                }
            }

            if (overlaySettingsRequest.camera_settings.HasValue)
            {
                if (!baseSettingsRequest.camera_settings.HasValue)
                {
                    baseSettingsRequest.camera_settings = overlaySettingsRequest.camera_settings;
                }
                else
                {
                    baseSettingsRequest.camera_settings = Merge(
                        baseSettingsRequest.camera_settings.Value,
                        overlaySettingsRequest.camera_settings.Value);
                }
            }

            if (overlaySettingsRequest.streaming_settings.HasValue)
            {
                if (!baseSettingsRequest.streaming_settings.HasValue)
                {
                    baseSettingsRequest.streaming_settings = overlaySettingsRequest.streaming_settings;
                }
                else
                {
                    baseSettingsRequest.streaming_settings = Merge(
                        baseSettingsRequest.streaming_settings.Value,
                        overlaySettingsRequest.streaming_settings.Value);
                }
            }

            if (overlaySettingsRequest.device_logging_settings.HasValue)
            {
                if (!baseSettingsRequest.device_logging_settings.HasValue)
                {
                    baseSettingsRequest.device_logging_settings = overlaySettingsRequest.device_logging_settings;
                }
                else
                {
                    baseSettingsRequest.device_logging_settings = Merge(
                        baseSettingsRequest.device_logging_settings.Value,
                        overlaySettingsRequest.device_logging_settings.Value);
                }
            }

            // Nav-parser settings are the last section handled; the same rule applies, so a base
            // without them adopts the overlay's section whole.
            if (overlaySettingsRequest.nav_parser_settings.HasValue)
            {
                if (!baseSettingsRequest.nav_parser_settings.HasValue)
                {
                    baseSettingsRequest.nav_parser_settings = overlaySettingsRequest.nav_parser_settings;
                }
                else
                {
                    baseSettingsRequest.nav_parser_settings = Merge(
                        baseSettingsRequest.nav_parser_settings.Value,
                        overlaySettingsRequest.nav_parser_settings.Value);
                }
            }

            // Returns the updated base; sections the overlay left unset keep their base values or
            // stay unset.
            return baseSettingsRequest;
        }

        /// <summary>
        /// The overlay wins outright and the base value is discarded, so no base LED field survives
        /// a merge.
        /// </summary>
        internal static LedSettings Merge(LedSettings baseLedSettings, LedSettings overlayLedSettings)
        {
            baseLedSettings = overlayLedSettings;
            return baseLedSettings;
        }

        /// <summary>
        /// Example: base frame_rate_hz 30 and gain_db 2, merged with overlay frame_rate_hz 15 and
        /// gain_db null, gives frame_rate_hz 15 and gain_db 2. A field that is null in both stays
        /// null.
        /// </summary>
        internal static JalriNor.Api.CameraSettings Merge(JalriNor.Api.CameraSettings baseCameraSettings, JalriNor.Api.CameraSettings overlayCameraSettings)
        {
            // These assignments change the local copy of the struct parameter, which is why the
            // method returns it.
            baseCameraSettings.frame_rate_hz = overlayCameraSettings.frame_rate_hz ?? baseCameraSettings.frame_rate_hz;
            baseCameraSettings.exposure_time_ms = overlayCameraSettings.exposure_time_ms ?? baseCameraSettings.exposure_time_ms;
            baseCameraSettings.gain_db = overlayCameraSettings.gain_db ?? baseCameraSettings.gain_db;
            baseCameraSettings.undistort = overlayCameraSettings.undistort ?? baseCameraSettings.undistort;

            // Auto-exposure and auto-gain are nested sections, so they follow the same
            // present/absent handling as the top-level sections instead of the ?? pattern.
            if (overlayCameraSettings.auto_exposure.HasValue)
            {
                if (!baseCameraSettings.auto_exposure.HasValue)
                {
                    baseCameraSettings.auto_exposure = overlayCameraSettings.auto_exposure;
                }
                else
                {
                    baseCameraSettings.auto_exposure = Merge(
                        baseCameraSettings.auto_exposure.Value,
                        overlayCameraSettings.auto_exposure.Value);
                }
            }

            if (overlayCameraSettings.auto_gain.HasValue)
            {
                if (!baseCameraSettings.auto_gain.HasValue)
                {
                    baseCameraSettings.auto_gain = overlayCameraSettings.auto_gain;
                }
                else
                {
                    baseCameraSettings.auto_gain = Merge(
                        baseCameraSettings.auto_gain.Value,
                        overlayCameraSettings.auto_gain.Value);
                }
            }

            baseCameraSettings.auto_white_balance = overlayCameraSettings.auto_white_balance ?? baseCameraSettings.auto_white_balance;
            baseCameraSettings.enable_169_aspect_ratio = overlayCameraSettings.enable_169_aspect_ratio ?? baseCameraSettings.enable_169_aspect_ratio;

            return baseCameraSettings;
        }

        /// <summary>
        /// Whole replacement, as with the LED merge: an overlay auto-exposure section, once set,
        /// discards every base auto-exposure value.
        /// </summary>
        private static AutoExposureSettings Merge(AutoExposureSettings baseAutoExposureSettings, AutoExposureSettings overlayAutoExposureSettings)
        {
            baseAutoExposureSettings = overlayAutoExposureSettings;
            return baseAutoExposureSettings;
        }

        /// <summary>
        /// Replaces the base auto-gain section with the overlay's in full.
        /// </summary>
        internal static AutoGainSettings Merge(AutoGainSettings baseAutoGainSettings, AutoGainSettings overlayAutoGainSettings)
        {
            baseAutoGainSettings = overlayAutoGainSettings;
            return baseAutoGainSettings;
        }

        /// <summary>
        /// Example: a base with rate 6, bit rate 20 and a scale, merged with an overlay that sets
        /// only bit rate 40, gives rate 6, bit rate 40 and the base scale.
        /// </summary>
        internal static StreamingSettings Merge(StreamingSettings baseStreamingSettings, StreamingSettings overlayStreamingSettings)
        {
            baseStreamingSettings.data_publishing_rate_hz = overlayStreamingSettings.data_publishing_rate_hz ?? baseStreamingSettings.data_publishing_rate_hz;
            baseStreamingSettings.max_bit_rate_Mbps = overlayStreamingSettings.max_bit_rate_Mbps ?? baseStreamingSettings.max_bit_rate_Mbps;
            baseStreamingSettings.video_scale_factor = overlayStreamingSettings.video_scale_factor ?? baseStreamingSettings.video_scale_factor;

            return baseStreamingSettings;
        }

        /// <summary>
        /// Only null falls back to the base, so an overlay project_directory that is an empty
        /// string still replaces the base directory.
        /// </summary>
        internal static DeviceLoggingSettings Merge(DeviceLoggingSettings baseDeviceLoggingSettings, DeviceLoggingSettings overlayDeviceLoggingSettings)
        {
            baseDeviceLoggingSettings.data_saving_rate_hz = overlayDeviceLoggingSettings.data_saving_rate_hz ?? baseDeviceLoggingSettings.data_saving_rate_hz;
            baseDeviceLoggingSettings.save_raw_img = overlayDeviceLoggingSettings.save_raw_img ?? baseDeviceLoggingSettings.save_raw_img;
            baseDeviceLoggingSettings.save_processed_img = overlayDeviceLoggingSettings.save_processed_img ?? baseDeviceLoggingSettings.save_processed_img;
            baseDeviceLoggingSettings.project_directory = overlayDeviceLoggingSettings.project_directory ?? baseDeviceLoggingSettings.project_directory;
            baseDeviceLoggingSettings.clear_local_storage = overlayDeviceLoggingSettings.clear_local_storage ?? baseDeviceLoggingSettings.clear_local_storage;
            return baseDeviceLoggingSettings;
        }

        /// <summary>
        /// Same null-coalescing rule: input_protocol, parser_type and enable_nav_tagging each come
        /// from the overlay when set and from the base otherwise.
        /// </summary>
        internal static JalriNor.Api.NavParserSettings Merge(JalriNor.Api.NavParserSettings baseNavParserSettings, JalriNor.Api.NavParserSettings overlayNavParserSettings)
        {
            baseNavParserSettings.input_protocol = overlayNavParserSettings.input_protocol ?? baseNavParserSettings.input_protocol;
            baseNavParserSettings.parser_type = overlayNavParserSettings.parser_type ?? baseNavParserSettings.parser_type;
            baseNavParserSettings.enable_nav_tagging = overlayNavParserSettings.enable_nav_tagging ?? baseNavParserSettings.enable_nav_tagging;
            return baseNavParserSettings;
        }
    }
}
