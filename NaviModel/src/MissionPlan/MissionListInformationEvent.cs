/*
 * Handler signature for receiving a mission list information message.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel.MissionPlan
{
    public delegate void MissionListInformationEvent(MissionListInformationMessage m);
}
