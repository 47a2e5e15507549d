/*
 * Holds auto-gain on/off and its dB limits as doubles, and converts to and from the library's
 * AutoGainSettings.
 */
using JalriNor.Api;

namespace LanroTor.CustomSettings
{
    public struct AutoGainSettingsNonNull
    {
        public bool on;
        public double max_gain_db;
        public double min_gain_db;

        /// <summary>
        /// Casting to sbyte truncates toward zero, so 6.9 dB becomes 6 and -2.5 dB becomes -2.
        /// </summary>
        public static AutoGainSettings ToNullable(AutoGainSettingsNonNull autoGainSettingsNonNull)
        {
            return new AutoGainSettings
            {
                on = autoGainSettingsNonNull.on,
                max_gain_db = (sbyte)autoGainSettingsNonNull.max_gain_db,
                min_gain_db = (sbyte)autoGainSettingsNonNull.min_gain_db
            };
        }

        /// <summary>
        /// Copies all three fields. The limits come back as whole numbers after a round trip
        /// through ToNullable.
        /// </summary>
        public static AutoGainSettingsNonNull FromNullable(AutoGainSettings autoGainSettings)
        {
            return new AutoGainSettingsNonNull
            {
                on = autoGainSettings.on,
                max_gain_db = autoGainSettings.max_gain_db,
                min_gain_db = autoGainSettings.min_gain_db
            };
        }
    }
}
