/*
 * Holds auto-exposure on/off and its limits as doubles, and converts to and from the library's
 * AutoExposureSettings.
 */
using JalriNor.Api;

namespace LanroTor.CustomSettings
{
    public struct AutoExposureSettingsNonNull
    {
        public bool on;
        public double max_exposure_ms;
        public double min_exposure_ms;

        /// <summary>
        /// Casts each limit to float, so precision can be lost. For example, a double of 0.1
        /// becomes the nearest float.
        /// </summary>
        public static AutoExposureSettings ToNullable(AutoExposureSettingsNonNull autoExposureSettingsNonNull)
        {
            return new AutoExposureSettings
            {
                on = autoExposureSettingsNonNull.on,
                max_exposure_ms = (float)autoExposureSettingsNonNull.max_exposure_ms,
                min_exposure_ms = (float)autoExposureSettingsNonNull.min_exposure_ms
            };
        }

        /// <summary>
        /// Copies all three fields. After a round trip through ToNullable, the limits keep only
        /// float precision.
        /// </summary>
        public static AutoExposureSettingsNonNull FromNullable(AutoExposureSettings autoExposureSettings)
        {
            return new AutoExposureSettingsNonNull
            {
                on = autoExposureSettings.on,
                max_exposure_ms = autoExposureSettings.max_exposure_ms,
                min_exposure_ms = autoExposureSettings.min_exposure_ms
            };
        }
    }
}
