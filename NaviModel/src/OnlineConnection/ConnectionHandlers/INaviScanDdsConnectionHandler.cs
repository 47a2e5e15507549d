/*
 * DDS connection handler that subscribes to publishers, disconnects, and saves or restores its
 * subscriber nodes through a serializer. SaveSubscribers reports the outcome as a bool.
 */
using Alvetro.Common.ESerializer;
using NaviModel.NaviScan.Instruments;
using System.Collections.Generic;

namespace NaviModel.OnlineConnection.ConnectionHandlers
{
    public interface INaviScanDdsConnectionHandler
    {
        INaviScanDdsSubscriberNode SubscribeToPublisher(EMWCore.Models.EDataWriterInfo publisher);

        void Disconnect();

        bool SaveSubscribers(IESerializer serializer);

        List<INaviScanDdsSubscriberNode> LoadSubscribers(IESerializer serializer);
    }
}
