using System;

namespace Drametix.MsgFormat
{
    public static class UnixTime
    {
        internal static readonly DateTime Origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Converts a 64-bit damped UNIX time to a UTC time.
        /// </summary>
        /// <comment>
        /// Negative values will produce a correct UTC time.
        /// </comment>
        public static DateTime ToDateTime(double unixTime)
        {
            // Whole seconds are scaled to 100 ns ticks and any finer part is truncated toward
            // zero, e.g. 1.5 becomes 15000000 ticks. Values outside the DateTime range throw.
            return Origin.AddTicks((long)(unixTime * 10000000));
        }

        public static double FromDateTime(DateTime dateTime)
        {
            // DateTime.Kind is ignored, so a local time is treated as if it were UTC.
            return (dateTime - Origin).TotalSeconds;
        }
    }
}
