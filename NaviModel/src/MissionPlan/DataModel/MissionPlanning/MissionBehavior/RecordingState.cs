/*
 * Recording command for mission behaviours: start or stop.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior
{
    public enum RecordingState
    {
        Start, 

        Stop
    }
}
