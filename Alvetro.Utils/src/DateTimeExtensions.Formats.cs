using System;
using System.Globalization;

namespace Alvetro.Utils
{
    // The time formats the program's callers use besides those in DateTimeExtensions.cs (invariant culture).
    public static partial class DateTimeExtensions
    {
        private static string inv(DateTime t, string f) => t.ToString(f, CultureInfo.InvariantCulture);

        /// <summary>Start/end/record times shown to the user: 2024-01-31 14:05:09.</summary>
        public static string ToStringAA(this DateTime t) => inv(t, "yyyy-MM-dd HH:mm:ss");
        /// <summary>Record times to the millisecond (tables, logs): 2024-01-31 14:05:09.123.</summary>
        public static string ToStringZZ(this DateTime t) => inv(t, "yyyy-MM-dd HH:mm:ss.fff");
        /// <summary>Time stamps in file and folder names and log files: 2024-01-31 14.05.09.</summary>
        public static string ToStringGG(this DateTime t) => inv(t, "yyyy-MM-dd HH.mm.ss");
        /// <summary>Compact stamps for names (files, DTMs, instruments, folders): 20240131_140509.</summary>
        public static string ToStringFF(this DateTime t) => inv(t, "yyyyMMdd_HHmmss");
        public static string ToStringRR(this DateTime t) => inv(t, "yyyyMMdd_HHmmss");
        public static string ToStringXX(this DateTime t) => inv(t, "yyyyMMdd_HHmmss");
        public static string ToStringKK(this DateTime t) => inv(t, "yyyyMMdd_HHmmss");
        public static string ToStringOO(this DateTime t) => inv(t, "yyyyMMdd_HHmmss");
        public static string ToStringDD(this DateTime t) => inv(t, "yyyyMMdd_HHmmss");
        public static string ToStringQQ(this DateTime t) => inv(t, "yyyyMMdd_HHmmss");
        public static string ToStringFilename(this DateTime t) => inv(t, "yyyyMMdd_HHmmss");
        /// <summary>Image series names: to the second without separators, 20240131140509.</summary>
        public static string ToStringUU(this DateTime t) => inv(t, "yyyyMMddHHmmss");
        /// <summary>The date alone: 2024-01-31.</summary>
        public static string ToDateStringAB(this DateTime t) => inv(t, "yyyy-MM-dd");
    }
}
