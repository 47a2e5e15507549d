/*
 * Plain data for a settings request, where nullable members mark what the request leaves untouched
 * and NativeInterop turns each into a native optional.
 */
namespace JalriNor.Api
{
    /// <summary>
    /// A settings request: each section, and each field inside one, is set only where the request
    /// changes it.
    /// </summary>
    public struct SettingsRequest
    {
        public LedSettings? led_settings;
        public CameraSettings? camera_settings;
        public StreamingSettings? streaming_settings;
        public DeviceLoggingSettings? device_logging_settings;
        public NavParserSettings? nav_parser_settings;
    }

    public struct LedSettings
    {
        /// <summary>
        /// Not nullable: a request that includes an LED section always sets the mode.
        /// </summary>
        public StrobeOutput mode;
    }

    public struct CameraSettings
    {
        public int? frame_rate_hz;
        public float? exposure_time_ms;
        /// <summary>
        /// sbyte, so gain stays within -128 to 127 dB.
        /// </summary>
        public sbyte? gain_db;
        public bool? undistort;
        public AutoExposureSettings? auto_exposure;
        public AutoGainSettings? auto_gain;
        public WhiteBalanceMode? auto_white_balance;
        public bool? enable_169_aspect_ratio;
    }

    public struct AutoExposureSettings
    {
        public bool on;
        public float max_exposure_ms;
        public float min_exposure_ms;
    }

    public struct AutoGainSettings
    {
        public bool on;
        public sbyte max_gain_db;
        public sbyte min_gain_db;
    }

    public struct StreamingSettings
    {
        /// <summary>
        /// short caps the bit rate at 32767 Mbps.
        /// </summary>
        public short? max_bit_rate_Mbps;
        public VideoScaleFactor? video_scale_factor;
        public float? data_publishing_rate_hz;
    }

    public struct DeviceLoggingSettings
    {
        public float? data_saving_rate_hz;
        public bool? save_raw_img;
        public bool? save_processed_img;
        /// <summary>
        /// Strings are reference types, so null already means unset; NativeInterop.Text maps null
        /// to has_value false.
        /// </summary>
        public string project_directory;
        public bool? clear_local_storage;
    }

    public struct InputProtocol
    {
        public InputProtocolType type;
        /// <summary>
        /// Copied into a fixed-size native string when sent.
        /// </summary>
        public string ip_address;
        /// <summary>
        /// ushort covers the full port range, 0 to 65535.
        /// </summary>
        public ushort port_number;
    }

    public struct NavParserSettings
    {
        public InputProtocol? input_protocol;
        public string parser_type;
        public bool? enable_nav_tagging;
    }
}
