/*
 * Connects Discovery to the FastDDS participant listener. The constructor installs this object as
 * the DomainParticipant's listener. Each native discovery callback first runs the base listener
 * and then passes the status and data to Discovery. Discovery's new-entity events are re-raised as
 * this object's IDDSDiscovery events, and queries pass straight through to the same Discovery, so
 * events and registry come from one source.
 */
using System;
using System.Collections.Generic;
using EMWCore.Interfaces;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    public class DomainParticipantListenerWrapper : DomainParticipantListener, IDDSDiscovery
    {
        private readonly Discovery _discovery;

        public event NewParticipantDelegate OnNewParticipant;
        public event NewDataWriterDelegate OnNewPublisher;
        public event NewDataReaderDelegate OnNewSubscriber;

        /// <summary>
        /// The event handlers are attached before set_listener, so discoveries reported as soon as
        /// the listener is installed are already forwarded. A return code other than RETCODE_OK
        /// throws InvalidOperationException.
        /// </summary>
        public DomainParticipantListenerWrapper(DomainParticipant node, Discovery discovery)
        {
            _discovery = discovery;
            _discovery.OnNewParticipant += HandleNewParticipant;
            _discovery.OnNewPublisher += HandleNewPublisher;
            _discovery.OnNewSubscriber += HandleNewSubscriber;

            if (node.set_listener(this) != FastDDS.fastdds.RETCODE_OK)
            {
                throw new InvalidOperationException("Unable to attach discovery listener ");
            }
        }

        private void HandleNewParticipant(EParticipantInfo info)
        {
            OnNewParticipant?.Invoke(info);
        }

        private void HandleNewPublisher(EDataWriterInfo info)
        {
            OnNewPublisher?.Invoke(info);
        }

        private void HandleNewSubscriber(EDataReaderInfo info)
        {
            OnNewSubscriber?.Invoke(info);
        }

        /// <summary>
        /// Does not set should_be_ignored, so whatever the base call leaves there stands, and the
        /// participant then reaches Discovery's registry.
        /// </summary>
        public override void on_participant_discovery(DomainParticipant participant, ParticipantDiscoveryStatus reason, ParticipantBuiltinTopicData info, SWIGTYPE_p_bool should_be_ignored)
        {
            base.on_participant_discovery(participant, reason, info, should_be_ignored);
            _discovery.OnParticipantDiscovery(reason, info);
        }

        public override void on_data_reader_discovery(DomainParticipant participant, ReaderDiscoveryStatus reason, SubscriptionBuiltinTopicData info, SWIGTYPE_p_bool should_be_ignored)
        {
            base.on_data_reader_discovery(participant, reason, info, should_be_ignored);
            _discovery.OnDataReaderDiscovery(reason, info);
        }

        public override void on_data_writer_discovery(DomainParticipant participant, WriterDiscoveryStatus reason, PublicationBuiltinTopicData info, SWIGTYPE_p_bool should_be_ignored)
        {
            base.on_data_writer_discovery(participant, reason, info, should_be_ignored);
            _discovery.OnDataWriterDiscovery(reason, info);
        }

        public List<string> GetAvailableTopics()
        {
            return _discovery.GetAvailableTopics();
        }

        public List<EParticipantInfo> GetParticipants()
        {
            return _discovery.GetParticipants();
        }

        public List<EDataWriterInfo> GetPublishersForTopic(string topicTypeName)
        {
            return _discovery.GetPublishersForTopic(topicTypeName);
        }

        public List<EDataReaderInfo> GetSubscribersForTopic(string topicTypeName)
        {
            return _discovery.GetSubscribersForTopic(topicTypeName);
        }

        /// <summary>
        /// This method hides the base Dispose rather than overriding it, so calling Dispose through
        /// a DomainParticipantListener reference runs only the base version and leaves the handlers
        /// attached. Here base.Dispose runs first, and then the handlers are detached from
        /// Discovery.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();

            _discovery.OnNewParticipant -= HandleNewParticipant;
            _discovery.OnNewPublisher -= HandleNewPublisher;
            _discovery.OnNewSubscriber -= HandleNewSubscriber;
        }
    }
}
