/*
 * Technique for combining position fix data: average or median, each with a display name.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.NaviPac.PositionFix.Model
{
    public enum PositionalFixTechnique
    {
        [FriendlyName("Average")]
        Average,

        [FriendlyName("Median")]
        Median,
    }
}
