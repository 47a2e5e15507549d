/*
 * Serializes a timestamped log entry as the binary DateTime form, author and text, separated by
 * '|'.
 */
using System;

namespace Alvetro.Common.DTM.Maps.Helpers
{
    public struct ReportEntry
    {
        public string str;
        public string who;
        public DateTime when;

        public override string ToString()
        {
            return this.when.ToBinary().ToString() + "|" + this.who + "|" + this.str;
        }

        public static ReportEntry FromString(string s)
        {
            ReportEntry re = new ReportEntry();

            // The split is capped at three fields, so the text may itself contain '|'. Malformed
            // input returns a default entry.
            var a = s.Split(new char[] { '|' }, 3);
            if (a.Length < 3) return re;
            if (!long.TryParse(a[0], out long when)) return re;

            re.when = DateTime.FromBinary(when);
            re.who = a[1];
            re.str = a[2];

            return re;
        }
    }
}
