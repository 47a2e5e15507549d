/*
 * Mission plan states from None at 0 to Denied at 7.
 */
namespace NaviModel
{
    public enum MissionPlanStates
    {
        None = 0,
        AwaitingAcknowledge = 1,
        Started = 2,
        Paused = 3,
        Aborted = 4,
        Accepted = 5,
        AwaitingConnection = 6,
        Denied = 7,
    }
}
