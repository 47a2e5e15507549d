/*
 * Exposes how many received messages still wait for processing.
 */
namespace NaviModel.DDS.Subscribers
{
    public interface ILiveUpdateSubscriber
    {
        int GetMessagesWaitingForProcessing();
    }
}
