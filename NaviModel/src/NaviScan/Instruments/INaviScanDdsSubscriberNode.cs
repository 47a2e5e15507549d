/*
 * Subscriber node with a topic name, a data-flow check and a disconnect.
 */
namespace NaviModel.NaviScan.Instruments
{
    public interface INaviScanDdsSubscriberNode
    {
        string TopicName { get; }
        bool IsReceivingData();
        void Disconnect();
    }
}
