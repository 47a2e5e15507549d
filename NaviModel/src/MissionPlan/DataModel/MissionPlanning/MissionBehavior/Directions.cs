/*
 * Turning direction for mission behaviours: clockwise or anticlockwise.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior
{
    public enum Directions
    {
        Clockwise,
        AntiClockwise
    }
}
