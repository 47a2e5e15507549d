/*
 * Checks that a Node hands samples from its publishers to its subscribers on the same topic, that
 * listening can be started and stopped repeatedly, and that a null topic is refused while the node
 * stays usable. A BlockingCollection carries each received sample from the subscriber's event to
 * the test thread, which waits with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using EMWCore.Enums;
using EMWCore.Interfaces;
using EMWCore.Models;
using EMWFastDDS;
using IDL.ALVETRO.Geometry;
using Xunit;

namespace Tests.EMWFastDDSLayer
{
    public class NodeTests
    {
        [Fact]
        public void PublishedSampleReachesSubscriberOfSameTopic()
        {
            using (var node = new Node(11, "node-test"))
            using (var subscriber = node.CreateSubscriber<Position32f_t>("position"))
            using (var publisher = node.CreatePublisher<Position32f_t>("position"))
            {
                // The handler copies x, y and z out at once and queues them, so the test thread
                // can wait for them.
                var received = new BlockingCollection<float[]>();
                subscriber.DataAvailable += p => received.Add(new[] { p.x(), p.y(), p.z() });
                subscriber.StartListening();

                var sample = new Position32f_t();
                sample.x(1.5f); sample.y(-2f); sample.z(30f);
                publisher.Publish(sample);

                // The test waits up to 5 seconds for the sample before failing.
                Assert.True(received.TryTake(out var got, 5000));
                Assert.Equal(new[] { 1.5f, -2f, 30f }, got);
                Assert.Equal("ALVETRO::Geometry::Position32f_t", subscriber.GetTypeName());
                subscriber.StopListening();
            }
        }

        [Fact]
        public void StopListeningRightAfterStartListening_Returns()
        {
            using (var node = new Node(15, "stop-test"))
            using (var subscriber = node.CreateSubscriber<Position32f_t>("stop"))
            {
                for (int i = 0; i < 20; i++)
                {
                    subscriber.StartListening();
                    // StopListening runs on a task so that a hang fails within 5 seconds instead
                    // of blocking the run; doing this 20 times exercises the stop right after
                    // start.
                    Assert.True(Task.Run(() => subscriber.StopListening()).Wait(5000));
                }
            }
        }

        // The program's test publisher (019 DDSPoseRPYPub) creates its publisher with a null topic name.
        [Fact]
        public void PublisherWithANullTopicName_IsRefusedAndTheProcessLivesOn()
        {
            using (var node = new Node(12, "null-topic-test"))
            {
                // The node makes its publishers by reflection, so the wrapper's refusal comes wrapped.
                var e = Assert.ThrowsAny<Exception>(() => node.CreatePublisher<Position32f_t>(null));
                // GetBaseException unwraps to the innermost exception, which must be the
                // ArgumentNullException.
                Assert.IsType<ArgumentNullException>(e.GetBaseException());
                // A publisher made after the refusal shows that the node still works.
                using (var publisher = node.CreatePublisher<Position32f_t>("after-null"))
                    Assert.NotNull(publisher);
            }
        }
    }
}
