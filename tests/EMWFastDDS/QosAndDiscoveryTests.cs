/*
 * Checks how QoS mismatches and discovery surface through EMWFastDDS nodes. Incompatible
 * reliability or durability between a reader and a writer is reported by status events on both
 * sides, and no data is delivered. A compatible reader on the same topic is matched instead. A
 * discovery object on one node lists the participants, writers and type names announced by another
 * node in the same domain.
 */
using System.Collections.Concurrent;
using EMWCore.Enums;
using EMWCore.Interfaces;
using EMWCore.Models;
using EMWFastDDS;
using IDL.ALVETRO.Geometry;
using Xunit;

namespace Tests.EMWFastDDSLayer
{
    public class QosAndDiscoveryTests
    {
        [Fact]
        public void ReliableReaderAndBestEffortWriterReportIncompatibleReliability()
        {
            // A reader that requests reliable delivery can't match a writer that offers only best
            // effort, which is the mismatch under test.
            var writerQos = EQosSettings.DataWriterQos();
            writerQos.Reliability.Kind = EReliabilityKind.BestEffort;
            var readerQos = EQosSettings.DataReaderQos();
            readerQos.Reliability.Kind = EReliabilityKind.Reliable;

            // The subscriber starts listening before the publisher exists, so its
            // RequestedIncompatibleQos handler is already attached when the mismatched writer is
            // discovered.
            using (var node = new Node(12))
            using (var subscriber = node.CreateSubscriber<Position32f_t>("pose", readerQos))
            {
                var requested = new BlockingCollection<IDDSIncompatibleQosStatus>();
                var data = new BlockingCollection<Position32f_t>();
                subscriber.RequestedIncompatibleQos += requested.Add;
                subscriber.DataAvailable += data.Add;
                subscriber.StartListening();

                using (var publisher = node.CreatePublisher<Position32f_t>("pose", writerQos))
                {
                    publisher.Publish(new Position32f_t());

                    // TotalCount of 1 means exactly one incompatible writer was seen, and the
                    // short 200 ms wait for data confirms that nothing crossed the refused match.
                    Assert.True(requested.TryTake(out var status, 5000));
                    Assert.Equal(EQosPolicyId.Reliability, status.LastPolicyId);
                    Assert.Equal(1, status.TotalCount);
                    Assert.False(data.TryTake(out _, 200));
                }
                subscriber.StopListening();
            }
        }

        [Fact]
        public void WriterReportsRefusedAndMatchedReaders()
        {
            var transientReader = EQosSettings.DataReaderQos();
            transientReader.Durability.Kind = EDurabilityKind.TransientLocal;

            using (var node = new Node(13))
            using (var publisher = node.CreatePublisher<Position32f_t>("track"))
            {
                var offered = new BlockingCollection<IDDSIncompatibleQosStatus>();
                var matched = new BlockingCollection<IDDSMatchedStatus>();
                publisher.OfferedIncompatibleQos += offered.Add;
                publisher.PublicationMatched += matched.Add;

                // The default writer is volatile: a transient-local reader is refused, a default
                // reader is matched.
                using (node.CreateSubscriber<Position32f_t>("track", transientReader))
                using (node.CreateSubscriber<Position32f_t>("track"))
                {
                    // Only the first refusal is taken; its LastPolicyId names durability as the
                    // policy that failed.
                    Assert.True(offered.TryTake(out var refused, 5000));
                    Assert.Equal(EQosPolicyId.Durability, refused.LastPolicyId);
                    Assert.True(matched.TryTake(out var match, 5000));
                    // CurrentCount is 1 because only the default reader matched; the refused
                    // reader is not counted.
                    Assert.Equal(1, match.CurrentCount);
                }
            }
        }

        [Fact]
        public void DiscoveryListsRemoteParticipantAndItsWriter()
        {
            // Both nodes use domain 14, which is what lets the local discovery see the remote
            // participant by its name.
            using (var local = new Node(14, "local"))
            using (var discovery = local.CreateDiscovery())
            using (var remote = new Node(14, "remote"))
            using (var publisher = remote.CreatePublisher<Position32f_t>("remote_pose"))
            {
                Assert.Contains(discovery.GetParticipants(), p => p.Name == "remote");
                // GetPublishersForTopic is called with "position32F" rather than the topic name,
                // yet it must find exactly the one remote writer, whose TopicName is
                // "remote_pose".
                var writers = discovery.GetPublishersForTopic("position32F");
                Assert.Single(writers);
                Assert.Equal("remote_pose", writers[0].TopicName);
                // GetAvailableTopics must include the fully qualified IDL type name.
                Assert.Contains("ALVETRO::Geometry::Position32f_t", discovery.GetAvailableTopics());
            }
        }
    }
}
