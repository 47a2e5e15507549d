/*
 * Owns one FastDDS DomainParticipant taken from the process-wide DomainParticipantFactory and
 * passes it to every publisher, subscriber and discovery object it creates. Publishers and
 * subscribers are built by reflection: the generic Publisher<> or Subscriber<> is closed over the
 * caller's T, and the participant, topic name and optional QoS go to the matching constructor.
 * Dispose deletes the participant's entities, including those the created objects added, before
 * deleting the participant itself.
 */
using EMWCore.Interfaces;
using EMWCore.Models;
using FastDDS;
using System;
using Topic = FastDDS.Topic;

namespace EMWFastDDS
{
    /// <inheritdoc/>
    public class Node : IDDSNode
    {
        private readonly DomainParticipant m_Participant;
        private readonly DomainParticipantFactory m_Factory;
        private bool m_Disposed;

        public Node(uint domainId) 
        {
            m_Factory = DomainParticipantFactory.get_instance();
            var qos = fastdds.PARTICIPANT_QOS_DEFAULT;

            // The null listener means this object receives no participant callbacks; discovery
            // callbacks come from the listener that CreateDiscovery attaches later.
            m_Participant = m_Factory.create_participant(domainId, qos, null);
        }

        public Node(uint domainId, string domainName)
        {
            m_Factory = DomainParticipantFactory.get_instance();
 
            // Starts from a freshly built DomainParticipantQos and sets only its name, so every
            // other setting keeps that object's defaults.
            var qos = new DomainParticipantQos();
            qos.name(domainName);
            m_Participant = m_Factory.create_participant(domainId, qos, null);

        }

        /// <summary>
        /// Contained entities, such as the publishers and topics made by Publisher&lt;T&gt;, are
        /// deleted first because DDS will not delete a participant that still has entities. The
        /// managed proxies are disposed afterwards, and the flag makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
            m_Participant?.delete_contained_entities();
            m_Factory?.delete_participant(m_Participant);
            m_Participant?.Dispose();
            m_Factory?.Dispose();

            m_Disposed = true;
        }

        public IDDSPublisher<T> CreatePublisher<T>(string topicName)
        {
            return CreatePublisherInternal<T>(topicName);
        }

        public IDDSPublisher<T> CreatePublisher<T>(string topicName, EQosSettings qos)
        {
            return CreatePublisherInternal<T>(topicName, qos);
        }

        public IDDSSubscriber<T> CreateSubscriber<T>(string topicName)
        {
            return CreateSubscriberInternal<T>(topicName);
        }

        public IDDSSubscriber<T> CreateSubscriber<T>(string topicName, EQosSettings qos)
        {
            return CreateSubscriberInternal<T>(topicName, qos);
        }

        /// <summary>
        /// Each call installs a new listener on the same participant, so a later discovery object
        /// replaces the earlier one as the participant's listener.
        /// </summary>
        public IDDSDiscovery CreateDiscovery()
        {
            return new DomainParticipantListenerWrapper(m_Participant, new Discovery());
        }

        /// <summary>
        /// Activator selects the Publisher&lt;T&gt; constructor that takes (DomainParticipant,
        /// string). A T that does not implement IRTPSData makes MakeGenericType throw
        /// ArgumentException.
        /// </summary>
        private IDDSPublisher<T> CreatePublisherInternal<T>(string topicName)
        {
            // Create a C# instance of the Publisher<T> class using reflection
            return (IDDSPublisher<T>)Activator.CreateInstance(typeof(Publisher<>).MakeGenericType(typeof(T)), m_Participant, topicName);
        }

        private IDDSPublisher<T> CreatePublisherInternal<T>(string topicName, EQosSettings qos)
        {
            // Create a C# instance of the Publisher<T> class using reflection
            return (IDDSPublisher<T>)Activator.CreateInstance(typeof(Publisher<>).MakeGenericType(typeof(T)), m_Participant, topicName, qos);
        }
        
        private IDDSSubscriber<T> CreateSubscriberInternal<T>(string topicName)
        {
            // Create a C# instance of the Subscriber<T> class using reflection
            return (IDDSSubscriber<T>)Activator.CreateInstance(typeof(Subscriber<>).MakeGenericType(typeof(T)), m_Participant, topicName);
        }

        private IDDSSubscriber<T> CreateSubscriberInternal<T>(string topicName, EQosSettings qos)
        {
            // Create a C# instance of the Subscriber<T> class using reflection
            return (IDDSSubscriber<T>)Activator.CreateInstance(typeof(Subscriber<>).MakeGenericType(typeof(T)), m_Participant, topicName, qos);
        }
    }
}
