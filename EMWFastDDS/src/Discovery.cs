/*
 * Keeps a lock-guarded registry of the DDS participants, data readers and data writers seen on the
 * domain, each keyed by its Guid. The three On*Discovery methods write to it: each converts the
 * native discovery data, then adds, overwrites or removes an entry according to the status, and
 * raises an event only on first discovery. The Get methods read from it and return list snapshots
 * taken under the same lock, optionally filtered by a case-insensitive regular expression on the
 * topic type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EMWCore.Interfaces;
using EMWCore.Models;
using EMWFastDDS.Extensions;
using FastDDS;

namespace EMWFastDDS
{
    public class Discovery
    {
        /// <summary>
        /// Entries are keyed by Guid, so a repeated DISCOVERED or CHANGED_QOS report for the same
        /// endpoint replaces the earlier entry instead of adding a second.
        /// </summary>
        private readonly Dictionary<Guid, EDataReaderInfo> m_Subscribers;
        private readonly Dictionary<Guid, EDataWriterInfo> m_Publishers;
        private readonly Dictionary<Guid, EParticipantInfo> m_Participants;
        /// <summary>
        /// One lock guards all three dictionaries, and every read and write of them takes it, so
        /// callbacks and queries never touch a dictionary at the same time.
        /// </summary>
        private readonly object m_Lock = new object();

        /// <summary>
        /// Raised only for a DISCOVERED status, after the dictionary update and outside the lock,
        /// so a handler that queries already sees the new entry.
        /// </summary>
        public event NewParticipantDelegate OnNewParticipant;
        public event NewDataWriterDelegate OnNewPublisher;
        public event NewDataReaderDelegate OnNewSubscriber;

        public Discovery()
        {
            m_Subscribers = new Dictionary<Guid, EDataReaderInfo>();
            m_Publishers = new Dictionary<Guid, EDataWriterInfo>();
            m_Participants = new Dictionary<Guid, EParticipantInfo>();
        }

        /// <summary>
        /// Collects TopicType from every writer and reader and drops duplicates using the default
        /// case-sensitive string comparison. A type used by both a writer and a reader appears
        /// once, and an empty registry gives an empty list.
        /// </summary>
        public List<string> GetAvailableTopics()
        {
            lock (m_Lock)
            {
                var writers = m_Publishers.Values.Select(p => p.TopicType);
                var readers = m_Subscribers.Values.Select(s => s.TopicType);

                // ToList must run inside the lock: the LINQ query is lazy, so returning it
                // unmaterialised would read the dictionaries after the lock is released.
                return writers.Concat(readers).Distinct().ToList();
            }
        }

        public List<EParticipantInfo> GetParticipants() { lock (m_Lock) { return m_Participants.Values.ToList(); } }

        public List<EDataWriterInfo> GetPublishersForTopic(string topicTypeName)
        { lock (m_Lock) { return FilterDataWritersByTopic(m_Publishers.Values, topicTypeName); } }

        public List<EDataReaderInfo> GetSubscribersForTopic(string topicTypeName)
        { lock (m_Lock) { return FilterDataReadersByTopic(m_Subscribers.Values, topicTypeName); } }

        /// <summary>
        /// Runs under the caller's lock. The pattern is unanchored, so "hello" keeps types such as
        /// "HelloWorld" and "msg::HelloData". Characters such as '.' or '*' keep their regex
        /// meaning, and an invalid pattern makes the Regex constructor throw ArgumentException.
        /// </summary>
        private List<EDataWriterInfo> FilterDataWritersByTopic(IEnumerable<EDataWriterInfo> writer, string topicTypeName)
        {
            // A null or empty filter means no filtering, so every writer is returned.
            if (string.IsNullOrEmpty(topicTypeName))
            {
                return writer.ToList();
            }

            var topicRegex = new System.Text.RegularExpressions.Regex(topicTypeName, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return writer
                .Where(info => topicRegex.IsMatch(info.TopicType.ToString() ?? string.Empty))
                .ToList();
        }

        /// <summary>
        /// Same matching rules as FilterDataWritersByTopic, applied to readers.
        /// </summary>
        private List<EDataReaderInfo> FilterDataReadersByTopic(IEnumerable<EDataReaderInfo> reader, string topicTypeName)
        {
            if (string.IsNullOrEmpty(topicTypeName))
            {
                return reader.ToList();
            }

            var topicRegex = new System.Text.RegularExpressions.Regex(topicTypeName, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return reader
                .Where(info => topicRegex.IsMatch(info.TopicType.ToString() ?? string.Empty))
                .ToList();
        }

        /// <summary>
        /// The native data is converted before the lock is taken, so only the dictionary update
        /// runs under the lock.
        /// </summary>
        public void OnParticipantDiscovery(ParticipantDiscoveryStatus reason, ParticipantBuiltinTopicData info)
        {
            var participantInfo = info.ToEParticipantInfo();

            switch (reason)
            {
                case ParticipantDiscoveryStatus.DISCOVERED_PARTICIPANT:
                    lock (m_Lock) { m_Participants[participantInfo.Guid] = participantInfo; }
                    OnNewParticipant?.Invoke(participantInfo);
                    break;

                case ParticipantDiscoveryStatus.CHANGED_QOS_PARTICIPANT:
                    // A QoS change overwrites the stored entry but raises no event.
                    lock (m_Lock) { m_Participants[participantInfo.Guid] = participantInfo; }
                    break;

                // All three departure statuses remove the participant; removing a Guid that is not
                // present does nothing.
                case ParticipantDiscoveryStatus.REMOVED_PARTICIPANT:
                case ParticipantDiscoveryStatus.DROPPED_PARTICIPANT:
                case ParticipantDiscoveryStatus.IGNORED_PARTICIPANT:
                    lock (m_Lock) { m_Participants.Remove(participantInfo.Guid); }
                    break;

                // Any other status throws, and the exception surfaces from the listener callback
                // in DomainParticipantListenerWrapper.
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }

        /// <summary>
        /// Follows the same add, overwrite and remove rules as OnParticipantDiscovery, but for
        /// readers, which have no DROPPED status here.
        /// </summary>
        public void OnDataReaderDiscovery(ReaderDiscoveryStatus reason, SubscriptionBuiltinTopicData info)
        {
            var dataReaderInfo = info.ToDataReaderInfo();

            switch (reason)
            {
                case ReaderDiscoveryStatus.DISCOVERED_READER:
                    lock (m_Lock) { m_Subscribers[dataReaderInfo.Guid] = dataReaderInfo; }
                    OnNewSubscriber?.Invoke(dataReaderInfo);
                    break;

                case ReaderDiscoveryStatus.CHANGED_QOS_READER:
                    lock (m_Lock) { m_Subscribers[dataReaderInfo.Guid] = dataReaderInfo; }
                    break;

                case ReaderDiscoveryStatus.REMOVED_READER:
                case ReaderDiscoveryStatus.IGNORED_READER:
                    lock (m_Lock) { m_Subscribers.Remove(dataReaderInfo.Guid); }
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }

        /// <summary>
        /// Writer counterpart of OnDataReaderDiscovery, feeding m_Publishers and OnNewPublisher.
        /// </summary>
        public void OnDataWriterDiscovery(WriterDiscoveryStatus reason, PublicationBuiltinTopicData info)
        {
            var dataWriterInfo = info.ToDataWriterInfo();

            switch (reason)
            {
                case WriterDiscoveryStatus.DISCOVERED_WRITER:
                    lock (m_Lock) { m_Publishers[dataWriterInfo.Guid] = dataWriterInfo; }
                    OnNewPublisher?.Invoke(info.ToDataWriterInfo());
                    break;

                case WriterDiscoveryStatus.CHANGED_QOS_WRITER:
                    lock (m_Lock) { m_Publishers[dataWriterInfo.Guid] = dataWriterInfo; }
                    break;

                case WriterDiscoveryStatus.REMOVED_WRITER:
                case WriterDiscoveryStatus.IGNORED_WRITER:
                    lock (m_Lock) { m_Publishers.Remove(dataWriterInfo.Guid); }
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }
    }
}
