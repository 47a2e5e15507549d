/*
 * Handler signature for receiving a mission list changed message.
 */
namespace NaviModel.MissionPlan
{
    public delegate void MissionListChangedEvent(MissionListChangedMessage m);
}
