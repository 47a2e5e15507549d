namespace Drametix.MsgFormat
{
    /// <summary>
    /// A module that converts time between unix and classic time formats.
    /// </summary>
    /// <comment>
    /// Unlike UnixTime and StarfixTime this class is not meant for actual conversions.
    /// This class only exists so that we have a static class with a readonly public field that we can use
    /// in our unit tests instead of magic values.
    /// </comment>
    public static class UnixStarfixTimeConverter
    {
        /// <summary>
        /// The seconds offset that was used before converting a 32-bit StarfixTime to a 32-bit UnixTime.
        /// </summary>
        internal static readonly double FromStarfixToUnixTime = (StarfixTime.Origin - UnixTime.Origin).TotalSeconds;

        /// <summary>
        /// Convert 64-bit damped unixTime into a starfix time.
        /// </summary>
        public static double ToStarfixTime(double unixTime)
        {
            // Unix seconds minus the epoch gap between 1970-01-01 and 1980-01-06 (3657 days,
            // 315964800 s). For example, 315964800 becomes 0.
            return unixTime - FromStarfixToUnixTime;
        }

        /// <summary>
        /// Convert starfix time into a 64-bit damped unixTime.
        /// </summary>
        public static double ToUnixTime(double starfixTime)
        {
            // Adds the same 315964800 s gap, so 0 starfix time becomes 315964800 Unix seconds. No
            // leap seconds are applied.
            return starfixTime + FromStarfixToUnixTime;
        }
    }
}
