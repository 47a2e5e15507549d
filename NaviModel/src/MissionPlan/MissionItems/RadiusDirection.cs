/*
 * Direction around a radius; Anticlockwise displays as Anti-Clockwise.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.MissionPlan.MissionItems
{
    public enum RadiusDirection
    {
        Clockwise,
        [FriendlyName("Anti-Clockwise")]
        Anticlockwise,
    }
}
