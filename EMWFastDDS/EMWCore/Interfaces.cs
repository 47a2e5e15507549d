/*
 * Declares the contract between application code and a DDS implementation. An IDDSNode creates
 * typed publishers and subscribers for a topic name, plus a discovery object. Each of these raises
 * events that carry the status interfaces declared here. Samples go out through Publish and come
 * in through DataAvailable. Every created object is IDisposable, so whoever creates it is expected
 * to dispose it. The status types expose only read-only counts, which keeps middleware types out
 * of the contract.
 */
using System;
using System.Collections.Generic;
using EMWCore.Enums;
using EMWCore.Models;

namespace EMWCore.Interfaces
{
    /// <summary>
    /// One participant on a DDS domain; it makes the publishers, subscribers and discovery of that
    /// domain.
    /// </summary>
    public interface IDDSNode : IDisposable
    {
        /// <summary>
        /// The overloads without EQosSettings leave the QoS choice to the implementation; the
        /// others take explicit settings, such as those from EQosSettings.DataWriterQos or
        /// DataReaderQos.
        /// </summary>
        IDDSPublisher<T> CreatePublisher<T>(string topicName);
        IDDSPublisher<T> CreatePublisher<T>(string topicName, EQosSettings qos);
        IDDSSubscriber<T> CreateSubscriber<T>(string topicName);
        IDDSSubscriber<T> CreateSubscriber<T>(string topicName, EQosSettings qos);
        IDDSDiscovery CreateDiscovery();
    }

    public interface IDDSPublisher<T> : IDisposable
    {
        event PublicationMatchedDelegate PublicationMatched;
        event OfferedIncompatibleQosDelegate OfferedIncompatibleQos;
        event OfferedDeadlineMissedDelegate OfferedDeadlineMissed;
        event LivelinessLostDelegate LivelinessLost;
        event UnacknowledgedSampleRemovedDelegate UnacknowledgedSampleRemoved;

        /// <summary>
        /// The in modifier passes the sample by read-only reference, so a large struct T is not
        /// copied at the call and Publish cannot reassign the caller's variable.
        /// </summary>
        void Publish(in T data);
        string GetTopicName();
        string GetTypeName();
    }

    /// <summary>
    /// Samples arrive through DataAvailable once StartListening has been called.
    /// </summary>
    public interface IDDSSubscriber<T> : IDisposable
    {
        event DataAvailableDelegate<T> DataAvailable;
        event SubscriptionMatchedDelegate SubscriptionMatched;
        event RequestedIncompatibleQosDelegate RequestedIncompatibleQos;
        event RequestedDeadlineMissedDelegate RequestedDeadlineMissed;
        event SampleLostDelegate SampleLost;
        event SampleRejectedDelegate SampleRejected;
        event LivelinessChangedDelegate LivelinessChanged;

        /// <summary>
        /// StartListening and StopListening bracket delivery on DataAvailable; attaching a handler
        /// alone does not start delivery.
        /// </summary>
        void StartListening();
        void StopListening();
        string GetTopicName();
        string GetTypeName();
    }

    public interface IDDSDiscovery : IDisposable
    {
        event NewParticipantDelegate OnNewParticipant;
        event NewDataWriterDelegate OnNewPublisher;
        event NewDataReaderDelegate OnNewSubscriber;

        List<string> GetAvailableTopics();
        List<EParticipantInfo> GetParticipants();
        List<EDataWriterInfo> GetPublishersForTopic(string topicTypeName);
        List<EDataReaderInfo> GetSubscribersForTopic(string topicTypeName);
    }

    /// <summary>
    /// Following DDS status semantics, TotalCount is the cumulative number of events and
    /// TotalCountChange is the increase since the status was last read.
    /// </summary>
    public interface IDDSBaseStatus
    {
        int TotalCount { get; }
        int TotalCountChange { get; }
    }

    /// <summary>
    /// CurrentCount is the number of peers matched right now and can fall when peers leave, whereas
    /// TotalCount only grows; CurrentCountChange can therefore be negative.
    /// </summary>
    public interface IDDSMatchedStatus : IDDSBaseStatus
    {
        int CurrentCount { get; }
        int CurrentCountChange { get; }
    }

    /// <summary>
    /// Adds no members; the separate type lets deadline handlers be typed apart from the other
    /// counters that share the same shape.
    /// </summary>
    public interface IDDSDeadlineMissedStatus : IDDSBaseStatus
    {
    }

    /// <summary>
    /// LastPolicyId names the policy that caused the most recent incompatibility.
    /// </summary>
    public interface IDDSIncompatibleQosStatus : IDDSBaseStatus
    {
        EQosPolicyId LastPolicyId { get; }
    }

    public interface IDDSLivelinessLostStatus : IDDSBaseStatus
    {
    }

    /// <summary>
    /// Does not extend IDDSBaseStatus: instead of one running total, it counts writers now alive
    /// and not alive, each with its change since the last read.
    /// </summary>
    public interface IDDSLivelinessChangedStatus
    {
        int AliveCount { get; }
        int AliveCountChange { get; }
        int NotAliveCount { get; }
        int NotAliveCountChange { get; }
    }

    public interface IDDSSampleLostStatus : IDDSBaseStatus
    {
    }

    public interface IDDSSampleRejectedStatus : IDDSBaseStatus
    {
        /// <summary>
        /// LastReason gives why the latest sample was rejected.
        /// </summary>
        ESampleRejectedKind LastReason { get; }
    }

    /// <summary>
    /// Each event gets its own delegate type even where signatures match, so a delegate instance
    /// made for one event cannot be attached to another.
    /// </summary>
    public delegate void DataAvailableDelegate<T>(T data);
    public delegate void SubscriptionMatchedDelegate(IDDSMatchedStatus status);
    public delegate void PublicationMatchedDelegate(IDDSMatchedStatus status);
    public delegate void RequestedIncompatibleQosDelegate(IDDSIncompatibleQosStatus status);
    public delegate void OfferedIncompatibleQosDelegate(IDDSIncompatibleQosStatus status);
    public delegate void RequestedDeadlineMissedDelegate(IDDSDeadlineMissedStatus status);
    public delegate void OfferedDeadlineMissedDelegate(IDDSDeadlineMissedStatus status);
    public delegate void SampleLostDelegate(IDDSSampleLostStatus status);
    public delegate void SampleRejectedDelegate(IDDSSampleRejectedStatus status);
    public delegate void LivelinessChangedDelegate(IDDSLivelinessChangedStatus status);
    public delegate void LivelinessLostDelegate(IDDSLivelinessLostStatus status);
    /// <summary>
    /// Carries no status argument; handlers only learn that an unacknowledged sample was removed.
    /// </summary>
    public delegate void UnacknowledgedSampleRemovedDelegate();
    public delegate void NewParticipantDelegate(EParticipantInfo info);
    public delegate void NewDataWriterDelegate(EDataWriterInfo info);
    public delegate void NewDataReaderDelegate(EDataReaderInfo info);
}
