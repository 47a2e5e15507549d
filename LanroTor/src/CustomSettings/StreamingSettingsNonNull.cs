/*
 * Holds streaming options as plain values and converts them to and from the API's
 * StreamingSettings, filling two unset values with fixed defaults.
 */
using System;
using JalriNor.Api;

namespace LanroTor.CustomSettings
{
    public struct StreamingSettingsNonNull : IEquatable<StreamingSettingsNonNull>
    {
        public short max_bit_rate_Mbps;
        public VideoScaleFactor video_scale_factor;
        public float data_publishing_rate_hz;

        public bool Equals(StreamingSettingsNonNull other)
        {
            if (!max_bit_rate_Mbps.Equals(other.max_bit_rate_Mbps))
            {
                return false;
            }
            if (!video_scale_factor.Equals(other.video_scale_factor))
            {
                return false;
            }
            // float.Equals treats NaN as equal to NaN, so two NaN rates compare equal.
            if (!data_publishing_rate_hz.Equals(other.data_publishing_rate_hz))
            {
                return false;
            }
            return true;
        }

        #region Wrapper

        public static JalriNor.Api.StreamingSettings ToNullable(StreamingSettingsNonNull streamingSettingsNonNull)
        {
            return new JalriNor.Api.StreamingSettings
            {
                max_bit_rate_Mbps = streamingSettingsNonNull.max_bit_rate_Mbps,
                video_scale_factor = streamingSettingsNonNull.video_scale_factor,
                data_publishing_rate_hz = streamingSettingsNonNull.data_publishing_rate_hz
            };
        }

        /// <summary>
        /// An unset bit rate becomes 20 and an unset publishing rate becomes 6.0.
        /// video_scale_factor has no default, so if it is unset, .Value throws
        /// InvalidOperationException. For example, an input with only video_scale_factor set gives
        /// 20 Mbps and 6 Hz.
        /// </summary>
        public static StreamingSettingsNonNull FromNullable(JalriNor.Api.StreamingSettings streamingSettings)
        {
            return new StreamingSettingsNonNull
            {
                max_bit_rate_Mbps = streamingSettings.max_bit_rate_Mbps.GetValueOrDefault((short)20),
                video_scale_factor = streamingSettings.video_scale_factor.Value,
                data_publishing_rate_hz = streamingSettings.data_publishing_rate_hz.GetValueOrDefault(6f)
            };
        }

        #endregion
    }
}
