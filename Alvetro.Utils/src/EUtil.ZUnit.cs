namespace Alvetro.Utils
{
    public static partial class EUtil
    {
        /// <summary>A depth or height in the project's Z unit, optionally with the unit's short name.</summary>
        public static string FormatWithZUnit(this double value_m, bool includeUnit = true)
        {
            return Format(GlobalUnitScheme.GetZValue(value_m), includeUnit ? GlobalUnitScheme.GetZUnitShortName() : null, 1, 3);
        }
    }
}
