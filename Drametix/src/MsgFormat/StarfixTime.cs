using System;

namespace Drametix.MsgFormat
{
    public static class StarfixTime
    {
        internal static readonly DateTime Origin = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Converts a 64-bit damped StarfixTime time to a UTC time.
        /// </summary>
        /// <comment>
        /// Negative values will produce a correct UTC time.
        /// </comment>
        public static DateTime ToDateTime(double starfixTime)
        {
            // Seconds from 1980-01-06 UTC are scaled to 100 ns ticks and truncated toward zero,
            // e.g. 2.25 becomes 22500000 ticks. Values outside the DateTime range throw.
            return Origin.AddTicks((long)(starfixTime * 10000000));
        }

        public static double FromDateTime(DateTime dateTime)
        {
            // The input's Kind is not checked, so non-UTC values are measured as if they were UTC.
            return (dateTime - Origin).TotalSeconds;
        }
    }
}
