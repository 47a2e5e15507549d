/*
 * States as bits 1, 2 and 4; with no zero member, the default value matches none of them.
 */
namespace NaviModel
{
    public enum SurveyingState
    {
        Passive = 1,
        Navigating = 2,
        Surveying = 4,
    }
}
