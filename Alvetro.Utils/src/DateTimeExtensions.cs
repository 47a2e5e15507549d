using System;
using System.Globalization;

namespace Alvetro.Utils
{
    /// <summary>
    /// The program's fixed time formats (invariant culture), named by use: log lines, file names,
    /// tables and the about box all print times the same way.
    /// </summary>
    public static partial class DateTimeExtensions
    {
        /// <summary>Set to a real time: neither DateTime.MinValue (unset) nor MaxValue.</summary>
        public static bool isValid(this DateTime t)
        {
            return t != DateTime.MinValue && t != DateTime.MaxValue;
        }

        /// <summary>Clock time for job logs: 14:05:09.</summary>
        public static string ToStringHH(this DateTime t)
        {
            return t.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Date of a build or version: 2024-01-31.</summary>
        public static string ToStringVV(this DateTime t)
        {
            return t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>Time stamp for file names: 20240131_140509.</summary>
        public static string ToStringTT(this DateTime t)
        {
            return t.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>Full time for log lines: 2024-01-31 14:05:09.</summary>
        public static string ToStringEE(this DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Time in tables and reports: 2024-01-31 14:05.</summary>
        public static string ToStringBB(this DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>Day for daily file names: 2024-01-31.</summary>
        public static string ToStringCC(this DateTime t)
        {
            return t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
