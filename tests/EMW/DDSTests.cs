/*
 * Checks that the EMW.DDS factory entry point, with the default reader and writer QoS, delivers
 * one published sample to a subscriber on the same topic within five seconds.
 */
using System.Collections.Concurrent;
using IDL.ALVETRO.Geometry;
using Xunit;

namespace Tests.EMWEntry
{
    public class DDSTests
    {
        [Fact]
        public void DefaultWriterAndReaderQosCarryAMessage()
        {
            using (var node = EMW.DDS.CreateNode(41, "emw"))
            using (var subscriber = node.CreateSubscriber<Position32f_t>("emw_pose", EMW.DDS.DataReaderQosDefault()))
            using (var publisher = node.CreatePublisher<Position32f_t>("emw_pose", EMW.DDS.DataWriterQosDefault()))
            {
                // The handler runs on the subscriber's side, so a blocking collection hands z
                // across to the test thread, which waits up to 5000 ms for it.
                var received = new BlockingCollection<float>();
                subscriber.DataAvailable += p => received.Add(p.z());
                subscriber.StartListening();
                var sample = new Position32f_t();
                sample.z(-7.5f);
                publisher.Publish(sample);
                Assert.True(received.TryTake(out var z, 5000));
                Assert.Equal(-7.5f, z);
                subscriber.StopListening();
            }
        }
    }
}
