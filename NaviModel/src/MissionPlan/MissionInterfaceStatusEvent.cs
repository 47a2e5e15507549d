/*
 * Handler signature for receiving a mission interface status message.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel.MissionPlan
{
    public delegate void MissionInterfaceStatusEvent(MissionInterfaceStatusMessage m);
}
