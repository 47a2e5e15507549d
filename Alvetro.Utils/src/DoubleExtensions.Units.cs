using System;
using System.Globalization;

namespace Alvetro.Utils
{
    // Unit formatting and range helpers the program calls on numbers.
    public static partial class DoubleExtensions
    {
        public static string FormatWithXYUnit(this double value_m, bool includeUnit = true) => EUtil.FormatWithXYUnit(value_m, includeUnit);
        public static string FormatWithKPUnit(this double kp_km, int numDecimals = 3, bool includePreFixAnnotation = true) => EUtil.FormatWithKPUnit(kp_km, numDecimals, includePreFixAnnotation);

        /// <summary>A speed (m/s in) in the project's speed unit.</summary>
        public static string FormatWithSpeedUnit(this double mps) => EUtil.Format(mps * GlobalUnitScheme.GetSpeedUnitScale(), GlobalUnitScheme.GetSpeedUnitShortName(), 1, 2);

        /// <summary>A latitude (degrees) through the program's formatter, else decimal degrees.</summary>
        public static string FormatWithLatUnit(this double deg) => EUtil.LatFormater != null ? EUtil.LatFormater(deg) : deg.ToString("F8", CultureInfo.InvariantCulture) + "°";
        public static string FormatWithLonUnit(this double deg) => EUtil.LonFormater != null ? EUtil.LonFormater(deg) : deg.ToString("F8", CultureInfo.InvariantCulture) + "°";

        public static double limit(this double d, double min, double max) => d < min ? min : d > max ? max : d;
        public static int limit(this int d, int min, int max) => d < min ? min : d > max ? max : d;
        public static double Clamp(this double d, double min, double max) => limit(d, min, max);
        public static int Clamp(this int d, int min, int max) => limit(d, min, max);

        /// <summary>The remainder in [0, m) (a bearing of -90 mod 360 gives 270).</summary>
        public static double Mod(this double d, double m) => ((d % m) + m) % m;
    }
}
