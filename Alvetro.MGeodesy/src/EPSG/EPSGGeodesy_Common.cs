using System;
using System.Reflection;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Globalization;

namespace Alvetro.MGeodesy.EPSG
{
    public class EPSGGeodesy_Common
    {
        public static string ReplaceEscapedCharacters(string inString)
        {// @"\u00E9"
            try
            {
                // Each pass replaces the first remaining backslash-u and the four hex digits after
                // it with that single UTF-16 character, then searches again from the start until
                // none is left.
                int uCodePtr = inString.IndexOf(@"\u", 0);
                while (uCodePtr >= 0)
                {
                    inString = inString.Substring(0, uCodePtr) +
                        Convert.ToChar(Int32.Parse(inString.Substring(uCodePtr + 2, 4), System.Globalization.NumberStyles.HexNumber)).ToString() +
                        inString.Substring(uCodePtr + 6);
                    uCodePtr = inString.IndexOf(@"\u", 0);
                }
                return inString;
            }
            catch (Exception ex)
            {
            }

            // Reached when an escape is followed by fewer than four characters or by non-hex
            // digits, so the whole input yields an empty string rather than a partly expanded one.
            return "";

        }

        /// <summary>
        /// Fields are checked in declaration order and the first hit wins. A field with a
        /// Description is matched on that text only, and a field without one on its name; both are
        /// lowered but compared with the argument as given, so lowercase input is expected. Any
        /// '|'-separated alternatives are then compared with the lowered argument. If nothing
        /// matches, default(T) is returned.
        /// </summary>
        public static T GetValueFromDescription<T>(string description) where T : Enum
        {
            var type = typeof(T);
            foreach (var field in type.GetFields())
            {
                if (Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description.ToLower() == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
                else
                {
                    if (field.Name.ToLower() == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }

                if (Attribute.GetCustomAttribute(field,
                    typeof(Alvetro.MGeodesy.Definitions.AlternativeDescriptionAttribute)) is Definitions.AlternativeDescriptionAttribute alternativeAttribute)
                {
                    if (alternativeAttribute.AlternativeDescription.Length > 0)
                    {
                        var alternatives = alternativeAttribute.AlternativeDescription.ToLower().Split('|');
                        foreach(var alternative in alternatives)
                        {
                            if (alternative == description.ToLower())
                            {
                                return (T)field.GetValue(null);
                            }
                        }                        
                    }
                }
            }
            return default(T);
        }

        public static double Convert_DDDMMSS_ss(double encoded)
        {// Encoded in the form: DDDMMSS.ssss fields widths 5.2.2.
            // Decoded in the form: Degrees(DDD)Minutes(MM)Seconds(SS.ssss)
            // Assumes that resulting Seconds calculated after allocation to Degrees and Minutes produces a value less than 60.
            double sign = encoded < 0 ? -1.0 : 1.0;
            encoded = Math.Abs(encoded);
            // Example: 1234530.5 gives 123 degrees here, then 45 minutes and 30.5 seconds left
            // over, so 123 + 45/60 + 30.5/3600 ≈ 123.758472. The sign is split off first so Floor
            // works on the magnitude.
            double degs = Math.Floor(encoded * 1e-4);
            encoded = encoded - (degs * 1e4);
            double mins = Math.Floor(encoded * 1e-2);
            encoded = encoded - (mins * 1e2);
            return (degs + (mins / 60) + (encoded / 3600)) * sign;
        }

        public static double GetValueFromEPSGFormatString(Unit unit, string inData)
        {
            return Common.MGeometry.Geometry.GetValueFromEPSGFormatString(unit.Format, unit.Factor, inData);
        }
    }
}
