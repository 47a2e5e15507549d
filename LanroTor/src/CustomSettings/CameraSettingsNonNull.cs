/*
 * Holds a camera configuration with every field present and converts it to and from the API's
 * nullable CameraSettings. ToNullable marks every field set, and FromNullable expects every field
 * except the aspect ratio flag to be set. Equals compares all scalar fields and the members of
 * both nested structs, so two values built from the same request compare equal.
 */
using System;
using JalriNor.Api;

namespace LanroTor.CustomSettings
{
    /// <summary>
    /// Non-nullable mirror of the API camera settings, so callers can read every field without
    /// checking HasValue.
    /// </summary>
    public struct CameraSettingsNonNull : IEquatable<CameraSettingsNonNull>
    {
        public int frame_rate_hz;
        public float exposure_time_ms;
        /// <summary>
        /// Kept as int although the API field is sbyte: FromNullable widens without loss, while
        /// ToNullable narrows with a cast that wraps out-of-range values, so 200 becomes -56.
        /// </summary>
        public int gain_db;
        public bool undistort;
        public AutoExposureSettingsNonNull auto_exposure;
        public AutoGainSettingsNonNull auto_gain;
        public WhiteBalanceMode auto_white_balance;
        public bool enable_169_aspect_ratio;


        #region Comparision

        /// <summary>
        /// Compares field by field, including the nested auto exposure and auto gain values
        /// and enable_169_aspect_ratio.
        /// </summary>
        public bool Equals(CameraSettingsNonNull other)
        {
            if (!frame_rate_hz.Equals(other.frame_rate_hz))
            {
                return false;
            }
            // float.Equals counts NaN as equal to NaN, unlike ==, so two settings with a NaN
            // exposure still compare equal.
            if (!exposure_time_ms.Equals(other.exposure_time_ms))
            {
                return false;
            }
            if (!gain_db.Equals(other.gain_db))
            {
                return false;
            }
            if (!undistort.Equals(other.undistort))
            {
                return false;
            }
            // The nested structs are compared member by member here rather than through their own
            // equality.
            if (!auto_exposure.on.Equals(other.auto_exposure.on))
            {
                return false;
            }
            if (!auto_exposure.max_exposure_ms.Equals(other.auto_exposure.max_exposure_ms))
            {
                return false;
            }
            if (!auto_exposure.min_exposure_ms.Equals(other.auto_exposure.min_exposure_ms))
            {
                return false;
            }
            if (!auto_gain.on.Equals(other.auto_gain.on))
            {
                return false;
            }
            if (!auto_gain.max_gain_db.Equals(other.auto_gain.max_gain_db))
            {
                return false;
            }
            if (!auto_gain.min_gain_db.Equals(other.auto_gain.min_gain_db))
            {
                return false;
            }
            if (!auto_white_balance.Equals(other.auto_white_balance))
            {
                return false;
            }
            if (!enable_169_aspect_ratio.Equals(other.enable_169_aspect_ratio))
            {
                return false;
            }
            // Reached only when all twelve comparisons match.
            return true;
        }

        #endregion

        #region Wrapper

        /// <summary>
        /// Converts back to the API type, where every field becomes a set nullable value.
        /// </summary>
        public static JalriNor.Api.CameraSettings ToNullable(CameraSettingsNonNull cameraSettingsNonNull)
        {
            // Every field is assigned, so the result has no unset field; passing it back through
            // FromNullable returns the same values as long as gain_db fits in an sbyte.
            return new JalriNor.Api.CameraSettings
            {
                frame_rate_hz = cameraSettingsNonNull.frame_rate_hz,
                exposure_time_ms = cameraSettingsNonNull.exposure_time_ms,
                gain_db = (sbyte)cameraSettingsNonNull.gain_db,
                undistort = cameraSettingsNonNull.undistort,
                auto_gain = AutoGainSettingsNonNull.ToNullable(cameraSettingsNonNull.auto_gain),
                auto_exposure = AutoExposureSettingsNonNull.ToNullable(cameraSettingsNonNull.auto_exposure),
                auto_white_balance = cameraSettingsNonNull.auto_white_balance,
                enable_169_aspect_ratio = cameraSettingsNonNull.enable_169_aspect_ratio
            };
        }

        /// <summary>
        /// Every field except the aspect ratio flag is read through Value, so a request missing any
        /// of them throws InvalidOperationException.
        /// </summary>
        public static CameraSettingsNonNull FromNullable(JalriNor.Api.CameraSettings cameraSettings)
        {
            // Initializer assignments run in order, so the first missing field, starting with
            // frame_rate_hz, is the one that throws; the nested sections reach their own
            // FromNullable only after Value has succeeded.
            return new CameraSettingsNonNull
            {
                frame_rate_hz = cameraSettings.frame_rate_hz.Value,
                exposure_time_ms = cameraSettings.exposure_time_ms.Value,
                gain_db = cameraSettings.gain_db.Value,
                undistort = cameraSettings.undistort.Value,
                auto_exposure = AutoExposureSettingsNonNull.FromNullable(cameraSettings.auto_exposure.Value),
                auto_gain = AutoGainSettingsNonNull.FromNullable(cameraSettings.auto_gain.Value),
                auto_white_balance = cameraSettings.auto_white_balance.Value,
                enable_169_aspect_ratio = cameraSettings.enable_169_aspect_ratio.GetValueOrDefault()
            };
        }

        #endregion
    }
}
