/*
 * Converts the two density modes to and from their short text labels, "pts/m2" and "pts/cell", so
 * a value survives a round trip through AsString and FromString.
 */
using Alvetro.Common.Model.ColorModes;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public static class ColorModeCountExtensions
    {
        public static string AsString(ColorModeDensityConstants mode)
        {
            switch (mode)
            {
                case ColorModeDensityConstants.PtsPerSquareMeter:
                    return "pts/m2";
                case ColorModeDensityConstants.PtsPerCell:
                    return "pts/cell";
                default:
                    // Any other enum value throws.
                    throw new ArgumentException("Invalid mode");
            }
        }

        public static ColorModeDensityConstants FromString(string modeString)
        {
            switch (modeString)
            {
                case "pts/m2":
                    return ColorModeDensityConstants.PtsPerSquareMeter;
                case "pts/cell":
                    return ColorModeDensityConstants.PtsPerCell;
                default:
                    // Labels are matched exactly, so other spellings, case variants or null throw
                    // ArgumentException.
                    throw new ArgumentException("Invalid modeString");
            }
        }
    }
}
