/*
 * Wraps the LED strobe mode in a struct that can be compared with Equals and copied to and from
 * the API's LedSettings.
 */
using System;
using JalriNor.Api;

namespace LanroTor.CustomSettings
{
    public struct LedSettingsNonNull : IEquatable<LedSettingsNonNull>
    {
        public StrobeOutput mode;

        #region comparision
        public bool Equals(LedSettingsNonNull other)
        {
            if (!mode.Equals(other.mode))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region wrapper
        public static JalriNor.Api.LedSettings ToNullable(LedSettingsNonNull ledSettingsNonNull)
        {
            return new LedSettings
            {
                mode = ledSettingsNonNull.mode
            };
        }

        /// <summary>
        /// Copies mode directly, so no unset value can make this conversion throw.
        /// </summary>
        public static LedSettingsNonNull FromNullable(LedSettings ledSettings)
        {
            return new LedSettingsNonNull
            {
                mode = ledSettings.mode
            };
        }
        #endregion
    }
}
