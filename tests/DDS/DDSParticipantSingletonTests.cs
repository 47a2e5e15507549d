/*
 * Tests that the shared DDS participant stays the same object until a dispose replaces it, and
 * that late readers receive history. In the second test the writer keeps its samples, so a
 * subscriber created after three publishes still receives all of them, in order.
 */
using System.Collections.Concurrent;
using DDS.QoS;
using EDDS;
using EMWCore.Enums;
using IDL.ALVETRO.Geometry;
using Xunit;

namespace Tests.DDSParticipant
{
    public class DDSParticipantSingletonTests
    {
        private class Singleton : DDSParticipantSingleton { }

        [Fact]
        public void InstanceIsSharedUntilDisposed()
        {
            var first = DDSParticipantSingleton.Instance;
            Assert.Same(first, DDSParticipantSingleton.Instance);
            Assert.NotNull(DDSParticipantSingleton.Discovery);

            // Disposing any derived instance drops the shared participant, so the next Instance
            // read builds a new one.
            new Singleton().Dispose();
            var second = DDSParticipantSingleton.Instance;
            Assert.NotSame(first, second);
            // Disposing again leaves no participant behind for other tests.
            new Singleton().Dispose();
        }

        [Fact]
        public void NoLossReaderGetsSamplesPublishedBeforeItJoined()
        {
            var writerQos = EMW.DDS.DataWriterQosDefault();
            // TransientLocal with KeepAll makes the writer hold every sample for readers that join
            // later.
            writerQos.Durability.Kind = EDurabilityKind.TransientLocal;
            writerQos.History.Kind = EHistoryKind.KeepAll;

            using (var node = EMW.DDS.CreateNode(42, "noloss"))
            using (var publisher = node.CreatePublisher<Position32f_t>("history", writerQos))
            {
                for (int i = 1; i <= 3; i++)
                {
                    var p = new Position32f_t();
                    p.x(i);
                    publisher.Publish(p);
                }

                // The reader is created only after all three samples were published, so they can
                // only arrive from the writer's kept history.
                using (var subscriber = node.CreateSubscriber<Position32f_t>("history", new NoLossDataReaderQosSettings()))
                {
                    var received = new BlockingCollection<float>();
                    subscriber.DataAvailable += p => received.Add(p.x());
                    subscriber.StartListening();
                    for (int i = 1; i <= 3; i++)
                    {
                        // Each take waits up to 5000 ms, and the values must arrive in order 1, 2,
                        // 3.
                        Assert.True(received.TryTake(out var x, 5000));
                        Assert.Equal(i, x);
                    }
                    subscriber.StopListening();
                }
            }
        }
    }
}
