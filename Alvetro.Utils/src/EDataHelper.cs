/*
 * Parsing helpers that extract the first number-like token from loose text with regular
 * expressions and convert it using the invariant culture, plus NMEA checksum computation and
 * checking. Each Friendly method returns false when nothing usable is found, leaving the out value
 * as set by TryParse or as false or 0.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Alvetro.Utils {
    public class EDataHelper {
        private static readonly Regex ToDoubleRegex = new Regex(@"(-?\d+(\.\d+)?)", RegexOptions.Compiled);
        private static readonly Regex ToDoubleDemRegex = new Regex(@"(-?\d+\.\d+)", RegexOptions.Compiled);
        private static readonly Regex ToIntRegex = new Regex(@"(-?\d+)", RegexOptions.Compiled);
        private static readonly Regex ToBoolRegex = new Regex(@"(\d+)", RegexOptions.Compiled);
        private static readonly Regex HexToIntRegex = new Regex(@"(0[xX]([0-9a-fA-F]+))", RegexOptions.Compiled);
        /// <summary>
        /// The checksum XORs every character after '$' up to '*', or to the end of the string when
        /// noAsterix is set or there is no '*'; it is seeded with the first character and returned
        /// as two uppercase hex digits, so "$AB*" gives 0x41 ^ 0x42 = "03".
        /// </summary>
        public static string GetNmeaChecksum(string sentence, bool noAsterix = false) {
            int start = Convert.ToByte(sentence[sentence.IndexOf('$') + 1]);
            int end = sentence.IndexOf('*');
            if (noAsterix || end == -1) {
                end = sentence.Length;
            }

            for (int i = sentence.IndexOf('$') + 2; i < end; i++) {
                start ^= Convert.ToByte(sentence[i]);
            }

            return start.ToString("X2");
        }
        public static bool IsNmeaChecksumValid(string sentence) {
            // Compares the two characters after '*' with the checksum recomputed from the same
            // sentence.
            return String.Compare(
                sentence.Substring(sentence.IndexOf("*") + 1, 2),
                GetNmeaChecksum(sentence)) == 0;
        }
        public static bool FriendlyStringToDouble(string str, out double value, bool demandDecimal) {
            string v = "";
            if (demandDecimal) {
                // demandDecimal requires a fractional part, so "12" yields no match while "temp
                // -3.5C" yields "-3.5".
                v = ToDoubleDemRegex.Match(str).Value;
            } else {
                v = ToDoubleRegex.Match(str).Value;
            }
            // An empty match gives an empty string, which TryParse rejects.
            return Double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }
        public static bool FriendlyStringToDouble(string str, out double value) {
            return FriendlyStringToDouble(str, out value, false);
        }
        public static bool FriendlyStringToInt(string str, out int value) {
            // Uses the decimal-capable pattern, so "3.0" parses as 3 while a non-zero fraction
            // such as "3.7" makes TryParse fail.
            return Int32.TryParse(ToDoubleRegex.Match(str).Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }
        public static bool FriendlyStringToBool(string str, out bool value) {
            value = false;
            // Only unsigned digit runs match, so "-1" reads as 1; any non-zero number gives true
            // and zero gives false.
            string v = ToBoolRegex.Match(str).Value;
            int i = 0;
            if (Int32.TryParse(v, out i)) {
                try {
                    value = Convert.ToBoolean(i);
                    return true;
                } catch (Exception) {
                    return false;
                }
            } else {
                return false;
            }
        }
        public static bool FriendlyStringHexToInt(string str, out int value) {
            if (HexToIntRegex.Match(str).Success) {
                // Group 2 holds the digits after the "0x" prefix, so "id=0x1F" gives 31; more than
                // eight hex digits overflow and return false.
                return Int32.TryParse(HexToIntRegex.Match(str).Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            } else {
                value = 0;
                return false;
            }

        }
    }
}
