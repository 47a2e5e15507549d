/*
 * Styles for diving and surfacing: spiral or step.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior
{
    public enum diveSurfaceStyles
    {
        Spiral,

        Step
    }
}
