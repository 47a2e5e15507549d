/*
 * Runs SLAMClient against an in-process gRPC SLAMPublisher service on a free loopback port. It
 * checks that the map stream comes back as a list and that the combined stream's live and loop
 * replies reach separate display sets. It also checks that a port with no listener raises
 * Unavailable, and that SLAMUtility.Convert turns protobuf types into the model's Z-flipped,
 * epoch-based form. Each server test starts its own server and shuts it down in finally, so tests
 * share no port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grpc.Core;
using NaviModelSLAMrpc;
using SLAMBridge;
using Xunit;

namespace Tests.SLAMBridgePart
{
    public class SLAMClientTests
    {
        // A small SLAM service on 127.0.0.1 (the SLAMPublisher service of NaviModelSLAMrpc.proto).
        class SlamService : SLAMPublisher.SLAMPublisherBase
        {
            /// <summary>
            /// Writes two replies and returns, which ends the stream; the client test expects both
            /// in order, with keyframe 7 in the first and landmark 3 at Z = 3 in the second.
            /// </summary>
            public override async Task GetMapStream(Empty request, IServerStreamWriter<MapReply> responseStream, ServerCallContext context)
            {
                await responseStream.WriteAsync(new MapReply { Text = "frame 1", Keyframes = { new KeyframeType { Id = 7, Text = "kf7" } } });
                await responseStream.WriteAsync(new MapReply { Text = "frame 2", Landmarks = { new LandmarkType { Id = 3, X = 1, Y = 2, Z = 3 } } });
            }

            public override async Task GetCombinedStream(Empty request, IServerStreamWriter<CombinedReply> responseStream, ServerCallContext context)
            {
                // The live landmark has a NaN X, yet the test expects it to reach the live
                // display; of the loop reply's landmarks, NaN-Z landmark 2 is expected to be
                // dropped and landmark 3 kept.
                await responseStream.WriteAsync(new CombinedReply { LiveReply = new MapReply { Text = "live", Landmarks = { new LandmarkType { Id = 1, X = double.NaN } } } });
                await responseStream.WriteAsync(new CombinedReply { LcReply = new MapReply { Text = "loop", Landmarks = { new LandmarkType { Id = 2, Z = double.NaN }, new LandmarkType { Id = 3 } } } });
                // The client's result is expected to match this OK status detail "Loop" as
                // CombinedUpdateResult.Loop.
                context.Status = new Status(StatusCode.OK, "Loop");
            }
        }

        /// <summary>
        /// One recorder can stand in for every display role; it keeps only landmark IDs and status
        /// messages, so the tests can tell which set each reply reached.
        /// </summary>
        class Displays : PointDisplay, FrameDisplay, LineDisplay, LiveDataDisplay, StatusDisplay
        {
            public readonly List<ulong> Landmarks = new List<ulong>();
            public readonly List<string> Messages = new List<string>();
            public void set(LandmarkType item) { Landmarks.Add(item.Id); }
            public void set(KeyframeType item) { }
            public void set(LineType item) { }
            public void set(LiveDataType item) { }
            public void setStatusMessage(string text) { Messages.Add(text); }
        }

        static Server StartServer()
        {
            // Port 0 lets the system pick a free port, and the tests read it back from BoundPort
            // after Start.
            var server = new Server
            {
                Services = { SLAMPublisher.BindService(new SlamService()) },
                Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) }
            };
            server.Start();
            return server;
        }

        [Fact]
        public async Task GetMapReplay_ReturnsTheMapStreamOfTheServer()
        {
            var server = StartServer();
            try
            {
                var replies = new SLAMClient("127.0.0.1", server.Ports.Single().BoundPort).GetMapReplay();

                Assert.Equal(new[] { "frame 1", "frame 2" }, replies.Select(r => r.Text));
                Assert.Equal(7UL, replies[0].Keyframes.Single().Id);
                Assert.Equal(3.0, replies[1].Landmarks.Single().Z);
            }
            finally
            {
                await server.ShutdownAsync();
            }
        }

        [Fact]
        public async Task LoadCombinedMapUpdate_DropsNaNLoopLandmarksAndReadsTheResultFromTheStatus()
        {
            var server = StartServer();
            try
            {
                var live = new Displays();
                var loop = new Displays();
                // One recorder fills the first five display slots and another fills the last
                // three, so the live output and the loop output stay apart.
                var result = new SLAMClient("127.0.0.1", server.Ports.Single().BoundPort)
                    .LoadCombinedMapUpdate(live, live, live, live, live, loop, loop, loop);

                Assert.Equal(SLAMClient.CombinedUpdateResult.Loop, result);
                Assert.Equal(new ulong[] { 1 }, live.Landmarks);
                Assert.Equal(new ulong[] { 3 }, loop.Landmarks);
                Assert.Equal(new[] { "live" }, live.Messages);
                Assert.Equal(new[] { "loop" }, loop.Messages);
            }
            finally
            {
                await server.ShutdownAsync();
            }
        }

        [Fact]
        public async Task NoServerListening_MapRequestThrowsUnavailable_AndStopSendsNothing()
        {
            // Starting a server and then shutting it down gives a port that was just free and now
            // has no listener.
            var server = StartServer();
            int port = server.Ports.Single().BoundPort;
            await server.ShutdownAsync();
            var client = new SLAMClient("127.0.0.1", port);

            var e = Assert.Throws<RpcException>(() => client.GetMapReplay());
            Assert.Equal(StatusCode.Unavailable, e.StatusCode);
            // The detail text is matched exactly, leading space included; Stop is then called with
            // no stream open, and the test fails if it throws.
            Assert.Equal(" gRPC channel is not connected", e.Status.Detail);
            client.Stop();
        }

        [Fact]
        public void Convert_FlipsZ_AndCountsTimestampsIn100nsTicksFromTheUnixEpoch()
        {
            // 10,000,000 ticks of 100 ns make one second, so the expected time is 00:00:01 UTC on
            // 1 January 1970.
            var kf = new KeyframeType { Id = 5, TimeStamp = 10000000 };
            // Read as rows, this is an identity rotation with translation (1, 2, 3); only index
            // 11, the Z translation, changes sign in the converted matrix.
            kf.HKf0.AddRange(new double[] { 1, 0, 0, 1, 0, 1, 0, 2, 0, 0, 1, 3, 0, 0, 0, 1 });
            var keyframe = SLAMUtility.Convert(kf);
            var landmark = SLAMUtility.Convert(new LandmarkType { X = 1, Y = 2, Z = 3, R = 300 });

            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc), keyframe.timeStamp);
            Assert.Equal(new double[] { 1, 0, 0, 1, 0, 1, 0, 2, 0, 0, 1, -3, 0, 0, 0, 1 }, keyframe.H_kf_0.GetData());
            Assert.Equal(new double[] { 1, 2, -3 }, landmark.p_0.GetData());
            // R = 300 comes back as 44, which is 300 − 256, the value wrapped into a byte.
            Assert.Equal((byte)44, landmark.R);
        }
    }
}
