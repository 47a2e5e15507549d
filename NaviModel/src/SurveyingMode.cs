/*
 * Surveying modes, with Automatic at zero as the default.
 */
namespace NaviModel
{
    public enum SurveyingMode
    {
        Automatic = 0,
        Sequential = 1,
        Manual = 2,
    }
}
