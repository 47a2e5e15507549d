using System;
using System.Text;

namespace NaviModel.Event
{
    /// <summary>
    /// string.Replace with a comparison (as newer .NET has it), for the event text templates.
    /// </summary>
    public static class StringReplaceExtension
    {
        /// <summary>Replaces every occurrence of oldValue found with the comparison; the rest of the text is kept as it is.</summary>
        public static string Replace(this string s, string oldValue, string newValue, StringComparison comparison)
        {
            var sb = new StringBuilder();
            int pos = 0;
            int found;
            while ((found = s.IndexOf(oldValue, pos, comparison)) >= 0)
            {
                sb.Append(s, pos, found - pos).Append(newValue);
                pos = found + oldValue.Length;
            }
            return sb.Append(s, pos, s.Length - pos).ToString();
        }
    }
}
