using System;
using System.Globalization;
using System.Windows.Data;

namespace Alvetro.Utils.WPF.Converters
{
    /// <summary>
    /// Converts a numeric value using formatting configured via optional parameter.
    /// The parameter may be a string in the form "decimals|unit|trim" where
    /// - unit is an optional unit label (e.g. "kn")
    /// - decimals is an integer (0..N)
    /// - trim is a boolean (optional) indicating whether to trim trailing zeros (default: true)
    /// If parameter is null default is ("2|" + DefaultTrimTrailingZeros).
    /// Additionally a named syntax is supported:
    /// "dec=2; unit=kn; trim=false" (separators can be ';', ',' or '|').
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class ValueToNumberConverter : IValueConverter
    {
        private const int DefaultDecimals = 2;
        private const string DefaultUnitLabel = "";
        private const bool DefaultTrimTrailingZeros = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Null shows as an empty string, without the unit label.
                return "";
            }

            // Parameters
            int decimals;
            string unitLabel;
            bool trimTrailingZeros;
            ParseParameter(parameter, out decimals, out unitLabel, out trimTrailingZeros);

            // This culture also supplies the decimal separator that the trimming below searches
            // for.
            culture = culture ?? CultureInfo.CurrentCulture;

            string numeric;
            if (value is double)
            {
                double d = (double)value;

                // Format base numeric representation
                if (d == Math.Floor(d) && trimTrailingZeros == true)
                {
                    // A whole value with trimming on skips the F format, so 5.0 prints "5"
                    // whatever the decimals are.
                    numeric = d.ToString("0", culture);
                }
                else
                {
                    // F rounds to the given decimals. For example, 3.14159 with 2 decimals gives
                    // "3.14", and 2.999 gives "3.00".
                    numeric = d.ToString(string.Format("F{0}", decimals), culture);
                }

                // If we want to trim trailing zeros (but keep at least one decimal if non-zero fraction existed),
                // post-process the string.
                if (trimTrailingZeros && decimals > 0)
                {
                    // Remove trailing zeros after the decimal separator, and if fraction becomes empty remove decimal separator as well.
                    if (numeric.IndexOf(culture.NumberFormat.NumberDecimalSeparator) >= 0)
                    {
                        // The F format writes no group separators, so there is at most one
                        // separator to find.
                        int decIndex = numeric.LastIndexOf(culture.NumberFormat.NumberDecimalSeparator);
                        if (decIndex >= 0)
                        {
                            // Worked example: "2.50" stops at '5' and becomes "2.5". "3.00"
                            // reaches the separator, steps back over it, and becomes "3".
                            int end = numeric.Length - 1;
                            // Remove trailing zeros
                            while (end > decIndex && numeric[end] == '0')
                            {
                                end--;
                            }

                            // If last char is the decimal separator, remove it as well
                            if (end == decIndex)
                            {
                                end--;
                            }

                            // Keep the trimmed substring
                            if (end + 1 != numeric.Length)
                            {
                                numeric = numeric.Substring(0, end + 1);
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-double values use their own ToString, so decimals, trimming and the culture
                // argument do not apply.
                numeric = value.ToString();
            }

            // Trim drops the joining space when there is no unit: "3.5 kn" or just "3.5".
            return (numeric + " " + unitLabel).Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double res = 0;
            // If the parse reports failure, NaN is returned instead of an exception being thrown.
            if (EUtil.Parse(value as string, ref res, 1d))
                return res;
            else
                return double.NaN;
        }

        // Try parse common boolean strings, including "yes", "on", "off", "no", "0"/"1"
        private static bool TryParseBoolFlexible(string s, out bool result)
        {
            // First try built-in bool.TryParse for "True"/"False" (case-insensitive)
            if (bool.TryParse(s, out result)) return true;

            // Matched after trimming and lowercasing, so "YES" and " On " are accepted.
            switch (s.Trim().ToLowerInvariant())
            {
                case "yes":
                case "on":
                case "1":
                case "y":
                    result = true;
                    return true;
                case "off":
                case "no":
                case "0":
                case "n":
                    result = false;
                    return true;
            }

            return false;
        }

        // Parse parameter into decimals/unitLabel/trim.
        // Default: decimals = DefaultDecimals, unit = DefaultUnitLabel, trim = DefaultTrimTrailingZeros
        private static void ParseParameter(object parameter, out int decimals, out string unitLabel, out bool trimTrailingZeros)
        {
            decimals = DefaultDecimals;
            unitLabel = DefaultUnitLabel;
            trimTrailingZeros = DefaultTrimTrailingZeros;

            // A null or blank parameter keeps all the defaults.
            if (parameter == null) return;

            string paramString = parameter.ToString().Trim();
            if (paramString.Length == 0) return;

            // If contains '=' treat as named syntax: k=v; k2=v2; ...
            if (paramString.IndexOf('=') >= 0)
            {
                // Any '=' switches to named syntax. Unknown keys and tokens without '=' are
                // skipped, and a later key overrides an earlier one.
                var tokens = paramString.Split(new char[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var token in tokens)
                {
                    // The limit of 2 keeps any further '=' inside the value.
                    var kv = token.Split(new char[] { '=' }, 2);
                    if (kv.Length != 2) continue;
                    string key = kv[0].Trim().ToLowerInvariant();
                    string val = kv[1].Trim();

                    if (key == "dec" || key == "decimals" || key == "d")
                    {
                        int d;
                        // Negative or non-numeric values leave the current decimals in place.
                        if (int.TryParse(val, out d) && d >= 0) decimals = d;
                    }
                    else if (key == "unit" || key == "u")
                    {
                        // An empty unit is ignored, so this syntax cannot clear the label.
                        if (val.Length > 0) unitLabel = val;
                    }
                    else if (key == "trim" || key == "tz" || key == "trimtrailing" || key == "trimtrailingzeros" || key == "trimtrailingzero")
                    {
                        bool b;
                        if (TryParseBoolFlexible(val, out b)) trimTrailingZeros = b;
                    }
                }
                return;
            }

            // Otherwise support "decimals|unit|trim" where each part optional
            string[] parts = paramString.Split('|');
            // A single part means "3" sets decimals to 3, while "kn" becomes the unit.
            if (parts.Length == 1)
            {
                // could be only decimals or only unit, but prefer decimals if numeric
                int dOnly;
                if (int.TryParse(parts[0], out dOnly) && dOnly >= 0)
                {
                    decimals = dOnly;
                    return;
                }
                // if not numeric, treat as unit label
                if (parts[0].Length > 0)
                {
                    unitLabel = parts[0];
                    return;
                }
            }
            else
            {
                // parts.Length >= 2
                int d;
                // Empty positional parts keep their defaults: "|kn" gives 2 decimals with unit kn,
                // and "1||false" turns trimming off.
                if (parts[0].Length > 0 && int.TryParse(parts[0], out d) && d >= 0)
                {
                    decimals = d;
                }
                if (parts.Length > 1 && parts[1].Length > 0)
                {
                    unitLabel = parts[1];
                }
                if (parts.Length > 2 && parts[2].Length > 0)
                {
                    bool b;
                    if (TryParseBoolFlexible(parts[2], out b)) trimTrailingZeros = b;
                }
            }
        }
    }
}
