/*
 * Disposable DDS subscriber bound to one topic name and type, started and stopped explicitly, with
 * status queries.
 */
using System;

namespace NaviModel.DDS.Subscribers
{
    public interface IRenriNixDDSSubscriber : IDisposable
    {
        string TopicName { get; }
        string TopicType { get; }

        void Start();

        void Stop();

        bool IsReceivingData();
        bool IsRunning();
        bool IsMatched();
    }
}
