/*
 * Gathers the five settings sections into one non-nullable request and converts a whole API
 * SettingsRequest in either direction by handing each section to its own struct. When reading from
 * the API, it uses the input if all five sections are present and the supplied defaults otherwise.
 * Any exception during conversion produces a placeholder value instead of propagating. ToNullable
 * always fills all five sections.
 */
using System;
using JalriNor.Api;

namespace LanroTor.CustomSettings
{
    public struct SettingsRequestNonNull : IEquatable<SettingsRequestNonNull>
    {
        public LedSettingsNonNull led_settings;
        public CameraSettingsNonNull camera_settings;
        public StreamingSettingsNonNull streaming_settings;
        public DeviceLoggingSettingsNonNull device_logging_settings;
        public NavParserSettingsNonNull nav_parser_settings;

        /// <summary>
        /// Compares the sections in declared order and stops at the first mismatch, relying on each
        /// section's own Equals.
        /// </summary>
        public bool Equals(SettingsRequestNonNull other)
        {
            if (!led_settings.Equals(other.led_settings))
            {
                return false;
            }
            if (!camera_settings.Equals(other.camera_settings))
            {
                return false;
            }
            if (!streaming_settings.Equals(other.streaming_settings))
            {
                return false;
            }
            if (!device_logging_settings.Equals(other.device_logging_settings))
            {
                return false;
            }
            if (!nav_parser_settings.Equals(other.nav_parser_settings))
            {
                return false;
            }
            return true;
        }

        #region Wrapper

        /// <summary>
        /// All or nothing: if even one section is missing, for example nav_parser_settings, every
        /// section comes from defaultSettings. The input's other sections are dropped, not merged.
        /// </summary>
        public static SettingsRequestNonNull FromNullable(JalriNor.Api.SettingsRequest inputSettings, JalriNor.Api.SettingsRequest defaultSettings)
        {
            if (!inputSettings.led_settings.HasValue ||
                !inputSettings.streaming_settings.HasValue ||
                !inputSettings.device_logging_settings.HasValue ||
                !inputSettings.camera_settings.HasValue ||
                !inputSettings.nav_parser_settings.HasValue)
            {
                return FromNullable(defaultSettings);
            }
            else
            {
                return FromNullable(inputSettings);
            }
        }

        /// <summary>
        /// An unset section, or an unset required value inside one, throws inside the nested
        /// conversions, and the catch below turns that into the fallback.
        /// </summary>
        public static SettingsRequestNonNull FromNullable(JalriNor.Api.SettingsRequest inputSettings)
        {
            try
            {
                return new SettingsRequestNonNull
                {
                    led_settings = LedSettingsNonNull.FromNullable(inputSettings.led_settings.Value),
                    camera_settings = CameraSettingsNonNull.FromNullable(inputSettings.camera_settings.Value),
                    streaming_settings = StreamingSettingsNonNull.FromNullable(inputSettings.streaming_settings.Value),
                    device_logging_settings = DeviceLoggingSettingsNonNull.FromNullable(inputSettings.device_logging_settings.Value),
                    nav_parser_settings = NavParserSettingsNonNull.FromNullabe(inputSettings.nav_parser_settings.Value)
                };
            }
            catch (Exception)
            {
                // Fallback when conversion fails: every field holds its default except the camera
                // frame_rate_hz, which is -1, a value callers can test for. The defaults path
                // above can also end here if defaultSettings is itself incomplete.
                return new SettingsRequestNonNull
                {
                    camera_settings = new CameraSettingsNonNull
                    {
                        frame_rate_hz = -1
                    }
                };
            }
        }

        public static JalriNor.Api.SettingsRequest ToNullable(SettingsRequestNonNull inputSettings)
        {
            return new JalriNor.Api.SettingsRequest
            {
                led_settings = LedSettingsNonNull.ToNullable(inputSettings.led_settings),
                camera_settings = CameraSettingsNonNull.ToNullable(inputSettings.camera_settings),
                streaming_settings = StreamingSettingsNonNull.ToNullable(inputSettings.streaming_settings),
                device_logging_settings = DeviceLoggingSettingsNonNull.ToNullable(inputSettings.device_logging_settings),
                nav_parser_settings = NavParserSettingsNonNull.ToNullabe(inputSettings.nav_parser_settings)
            };
        }
        #endregion
    }
}
