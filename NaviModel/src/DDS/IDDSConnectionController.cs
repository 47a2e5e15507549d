/*
 * Disposable DDS connection that lists participants, publishers and subscribers, filtered by topic
 * where asked, and opens a subscriber for a topic and type name.
 */
using System;
using System.Collections.Generic;
using EMWCore.Models;
using NaviModel.DDS.Subscribers;

namespace NaviModel.DDS
{
    public interface IDDSConnectionController : IDisposable
    {
        List<EDataWriterInfo> GetPublishersForTopic(string topic);

        List<EDataReaderInfo> GetAllSubscribers();
        List<EDataReaderInfo> GetSubscribersForTopic(string topic);
        List<EParticipantInfo> GetParticipants();

        IRenriNixDDSSubscriber SubscribeTo(string topicName, string typeName);
    }
}
