/*
 * Handler signature for receiving an acknowledgement-of-reception message.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel.MissionPlan
{
    public delegate void AcknowledgementOfReceptionEvent(AcknowledgementOfReceptionMessage m);
}
