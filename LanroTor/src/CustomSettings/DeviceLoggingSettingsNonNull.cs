/*
 * Holds device logging options as plain non-nullable fields and converts them to and from the
 * API's DeviceLoggingSettings, whose members can be unset. Two instances are equal only when all
 * five fields match.
 */
using System;
using JalriNor.Api;

namespace LanroTor.CustomSettings
{
    public struct DeviceLoggingSettingsNonNull : IEquatable<DeviceLoggingSettingsNonNull>
    {
        /// <summary>
        /// Kept as a double here but sent as a float by ToNullable, so values are rounded on the
        /// way out; for example, 0.1 becomes the nearest float, about 0.100000001.
        /// </summary>
        public double data_saving_rate_hz;
        public bool save_raw_img;
        public bool save_processed_img;
        public string project_directory;
        public bool clear_local_storage;

        #region Comparision

        public bool Equals(DeviceLoggingSettingsNonNull other)
        {
            // double.Equals treats NaN as equal to NaN, unlike the == operator.
            if (!data_saving_rate_hz.Equals(other.data_saving_rate_hz))
            {
                return false;
            }
            if (!save_raw_img.Equals(other.save_raw_img))
            {
                return false;
            }
            if (!save_processed_img.Equals(other.save_processed_img))
            {
                return false;
            }
            // Two null directories compare equal; a null and a set one do not.
            if (!string.Equals(project_directory, other.project_directory))
            {
                return false;
            }
            if (!clear_local_storage.Equals(other.clear_local_storage))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Wrapper

        public static JalriNor.Api.DeviceLoggingSettings ToNullable(DeviceLoggingSettingsNonNull deviceLoggingSettingsNonNull)
        {
            return new JalriNor.Api.DeviceLoggingSettings
            {
                data_saving_rate_hz = (float)deviceLoggingSettingsNonNull.data_saving_rate_hz,
                save_raw_img = deviceLoggingSettingsNonNull.save_raw_img,
                save_processed_img = deviceLoggingSettingsNonNull.save_processed_img,
                project_directory = deviceLoggingSettingsNonNull.project_directory,
                clear_local_storage = deviceLoggingSettingsNonNull.clear_local_storage
            };
        }

        /// <summary>
        /// Reading .Value throws InvalidOperationException when data_saving_rate_hz, save_raw_img
        /// or save_processed_img is unset, whereas an unset clear_local_storage becomes false. A
        /// float rate such as 0.1f widens to the double 0.100000001490116, so a double that goes
        /// out through ToNullable and back does not come back exactly.
        /// </summary>
        public static DeviceLoggingSettingsNonNull FromNullable(JalriNor.Api.DeviceLoggingSettings deviceLoggingSettings)
        {
            return new DeviceLoggingSettingsNonNull
            {
                data_saving_rate_hz = deviceLoggingSettings.data_saving_rate_hz.Value,
                save_raw_img = deviceLoggingSettings.save_raw_img.Value,
                save_processed_img = deviceLoggingSettings.save_processed_img.Value,
                project_directory = deviceLoggingSettings.project_directory,
                clear_local_storage = deviceLoggingSettings.clear_local_storage.GetValueOrDefault()
            };
        }

        #endregion
    }
}
