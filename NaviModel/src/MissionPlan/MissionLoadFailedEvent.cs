/*
 * Handler signature for receiving a mission load failed message.
 */
namespace NaviModel.MissionPlan
{
    public delegate void MissionLoadFailedEvent(MissionLoadFailedMessage m);
}
