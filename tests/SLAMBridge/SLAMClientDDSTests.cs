/*
 * Exercises SLAMClientDDS over real DDS topics named after this machine. Published LiveData must
 * reach the client's LiveDataProvider event, GeoSetter.SetGeo must reach its GeoTransformProvider,
 * and Pause followed by Stop must appear in that order on the Status topic. Each test hands values
 * from the DDS listener thread to the test thread through a BlockingCollection. It waits up to
 * Wait milliseconds for them, so a late delivery slows the test down instead of failing it.
 */
using System;
using System.Collections.Concurrent;
using EDDS;
using EMWCore.Enums;
using IDL.ALVETRO.VSLAM;
using SLAMBridge;
using Xunit;

namespace Tests.SLAMBridgePart
{
    public class SLAMClientDDSTests
    {
        /// <summary>
        /// For a machine named HOST and the name Status, this gives HOST/VSLAM/Status.
        /// </summary>
        static string Topic(string name) => Environment.MachineName + "/VSLAM/" + name;

        // The client's providers and listeners each block a thread-pool thread while they wait, and Mono's pool adds
        // threads beyond the CPU count at two a second whatever its minimum is set to: a listener queued behind them may
        // start seconds later, so the samples are waited for as long as the geo transform is.
        const int Wait = 30000;

        [Fact]
        public void LiveDataOnTheMachinesTopic_ReachesTheLiveDataProvider()
        {
            using (var client = new SLAMClientDDS())
            {
                var received = new BlockingCollection<object[]>();
                // The event fires on a DDS thread; copying the three fields into an array hands
                // them over to the test thread.
                client.LiveDataProvider.OnLiveDataReceived += d => received.Add(new object[] { d.name().to_string(), d.category().to_string(), d.data().number() });
                var qos = EMW.DDS.DataWriterQosDefault();
                // Uses the default writer QoS with the data representation set to XCDR.
                qos.DataRepresentation.Kind = EDataRepresentationKind.XCDR;
                using (var publisher = DDSParticipantSingleton.Instance.CreatePublisher<LiveData>(Topic("LiveData"), qos))
                {
                    var sample = new LiveData();
                    sample.name("Depth");
                    sample.category("ROV");
                    var data = new LiveDataUnion();
                    data.number(12.5);
                    sample.data(data);
                    publisher.Publish(sample);
                    // TryTake returns false if nothing arrives within Wait milliseconds, which
                    // fails the assertion instead of hanging.
                    Assert.True(received.TryTake(out var values, Wait));
                    Assert.Equal(new object[] { "Depth", "ROV", 12.5 }, values);
                }
            }
        }

        [Fact]
        public void SetGeo_ReachesTheGeoTransformProviderOfTheClient()
        {
            using (var client = new SLAMClientDDS())
            {
                var received = new BlockingCollection<double[]>();
                // Only longitude, latitude and depth are captured from each update.
                client.GeoTransformProvider.GeoTransformUpdate += gt => received.Add(new[] { gt.longitude(), gt.latitude(), gt.depth() });

                GeoSetter.SetGeo();

                Assert.True(received.TryTake(out var values, Wait));
                // The expected longitude, latitude and depth are the values SetGeo publishes.
                Assert.Equal(new double[] { 9, 56, 1 }, values);
            }
        }

        [Fact]
        public void PauseAndStop_PublishTheStateOnTheStatusTopic()
        {
            using (var client = new SLAMClientDDS())
            {
                var qos = EMW.DDS.DataReaderQosDefault();
                // Transient-local durability with reliable delivery lets this reader receive
                // states the client wrote before the reader matched, without losing either of
                // them.
                qos.Durability.Kind = EDurabilityKind.TransientLocal;
                qos.Reliability.Kind = EReliabilityKind.Reliable;
                qos.DataRepresentation.Kind = EDataRepresentationKind.XCDR;
                using (var subscriber = DDSParticipantSingleton.Instance.CreateSubscriber<Status>(Topic("Status"), qos))
                {
                    var states = new BlockingCollection<State_e>();
                    subscriber.DataAvailable += s => states.Add(s.state());
                    // Listening starts before Pause and Stop are called, so both samples reach
                    // this handler.
                    subscriber.StartListening();

                    client.Pause(true);
                    client.Stop();

                    Assert.True(states.TryTake(out var first, Wait));
                    Assert.True(states.TryTake(out var second, Wait));
                    // BlockingCollection keeps arrival order, so this also checks that PAUSE comes
                    // before STOP.
                    Assert.Equal(new[] { State_e.PAUSE, State_e.STOP }, new[] { first, second });
                    subscriber.StopListening();
                }
            }
        }
    }
}
