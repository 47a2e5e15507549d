/*
 * License tiers Lite, Standard and Pro, plus an Error value.
 */
namespace NaviModel.Perio
{
    public enum LicenseType
    {
        Lite,
        Standard,
        Pro,
        Error
    }
}
