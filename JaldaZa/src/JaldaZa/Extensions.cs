/*
 * Formats a DateTime as a 12-digit timestamp down to the minute.
 */
using System;

namespace JaldaZa
{
    public static class Extensions
    {
        public static string ToStringMM(this DateTime dt)
        {
            // HH is 24-hour, so 2 PM gives 14.
            return dt.ToString("yyyyMMddHHmm");
        }
    }
}
