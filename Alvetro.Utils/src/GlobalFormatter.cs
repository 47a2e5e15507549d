/*
 * Two interchangeable ISomeUnitFormater implementations, each shared through a static instance:
 * one hands the value to EUtil.FormatWithKPUnit, the other prints the bare number with a fixed
 * decimal count.
 */
using Alvetro.Utils;

namespace Alvetro.Utils
{
    public class GlobalFormater : ISomeUnitFormater
    {
        public static GlobalFormater instance = new GlobalFormater();
        public string FormatWithKPUnit(double kp_km, int numDecimals, bool includePreFixAnnotation)
        {
            return EUtil.FormatWithKPUnit(kp_km, numDecimals, includePreFixAnnotation);
            
        }


    }

    public class CustomFormater : ISomeUnitFormater
    {
        public static CustomFormater instance = new CustomFormater();
        public string FormatWithKPUnit(double kp_km, int numDecimals, bool includePreFixAnnotation)
        {
            // Ignores includePreFixAnnotation and formats with the current culture; numDecimals 3
            // gives format "F3", so 1.5 prints as "1.500" where the culture uses a dot.
            return kp_km.ToString("F" + numDecimals.ToString());
        }
    }
}
