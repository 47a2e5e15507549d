/*
 * Parses a number with the invariant culture, so '.' is always the decimal separator.
 */
using System;
using System.Globalization;

namespace Alvetro.Utils {
    public class ConvertTo {
        static public double Double(string s) {
            return Convert.ToDouble(s, CultureInfo.InvariantCulture);
        }
    }
}
