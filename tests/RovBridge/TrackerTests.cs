using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using NaviModel;
using Xunit;

namespace Tests.Vellevan
{
    public class TrackerTests
    {
        static readonly Method<global::Trackers.Empty, global::Trackers.Objects> GetObjects = new Method<global::Trackers.Empty, global::Trackers.Objects>(
            MethodType.ServerStreaming, "Trackers.Trackers", "GetObjects",
            Marshallers.Create(m => m.ToByteArray(), global::Trackers.Empty.Parser.ParseFrom),
            Marshallers.Create(m => m.ToByteArray(), global::Trackers.Objects.Parser.ParseFrom));

        /// <summary>
        /// A started tracker service on 127.0.0.1 that calls onCall when asked, then streams one Objects message
        /// (time 5, one object at bearing 0.5 and range 3) and holds the stream open until it is cancelled.
        /// </summary>
        static Server ObjectsPeer(Action<ServerCallContext> onCall)
        {
            var peer = new Server
            {
                Ports = { new ServerPort("127.0.0.1", ServerPort.PickUnused, ServerCredentials.Insecure) },
                Services =
                {
                    ServerServiceDefinition.CreateBuilder().AddMethod(GetObjects, async (global::Trackers.Empty request, IServerStreamWriter<global::Trackers.Objects> stream, ServerCallContext context) =>
                    {
                        onCall(context);
                        var objects = new global::Trackers.Objects { TimestampMs = 5 };
                        objects.Object.Add(new global::Trackers.Objects.Types.Object { Bearing = 0.5, Range = 3, Height = 1, Width = 2 });
                        await stream.WriteAsync(objects);
                        await Task.Delay(-1, context.CancellationToken);
                    }).Build()
                }
            };
            peer.Start();
            return peer;
        }

        /// <summary>
        /// A tracker service on 127.0.0.1 (the peer): TrackerConnection, loaded from RovBridge.dll by name, asks it for
        /// its object stream at once, reports Ready while the stream is open, and on close ends the stream and reports
        /// Shutdown.
        /// </summary>
        [Fact]
        public void TheConnectionOpensThePeersObjectStream_AndEndsItOnClose()
        {
            var asked = new ManualResetEventSlim();
            var ended = new ManualResetEventSlim();
            var peer = ObjectsPeer(context =>
            {
                asked.Set();
                context.CancellationToken.Register(ended.Set);
            });
            try
            {
                Type type = Bridge.Load().GetType("RovBridge.TrackerBridge.TrackerConnection");
                var connection = (IConnection)Activator.CreateInstance(type, "127.0.0.1:" + peer.Ports.Single().BoundPort);
                Assert.True(asked.Wait(20000), "the peer was not asked");
                Assert.True(Bridge.WaitFor(() => connection.getStatus() == "Ready", 10), connection.getStatus());
                Assert.True(connection.isConnected());
                Assert.False(ended.IsSet);

                connection.close();
                Assert.True(ended.Wait(20000), "the stream did not end");
                Assert.True(Bridge.WaitFor(() => connection.getStatus() == "Shutdown", 10), connection.getStatus());
                Assert.False(connection.isConnected());
            }
            finally
            {
                peer.KillAsync().Wait();
            }
        }

        /// <summary>
        /// The tracker service's objects reach the bridge: polled as the bridge polls it, with no camera image to take
        /// turns with, TrackerConnection hands out the peer's objects in vehicle axes (forward = cos(bearing) * range,
        /// side = sin(bearing) * range).
        /// </summary>
        [Fact]
        public void ThePeersObjectsArriveInVehicleAxes()
        {
            var peer = ObjectsPeer(context => { });
            try
            {
                Type type = Bridge.Load().GetType("RovBridge.TrackerBridge.TrackerConnection");
                var connection = (IConnection)Activator.CreateInstance(type, "127.0.0.1:" + peer.Ports.Single().BoundPort);
                ObjectsPackage package = null;
                try
                {
                    Assert.True(Bridge.WaitFor(() => (package = connection.getMessage() as ObjectsPackage) != null, 20), "no objects were handed out");
                }
                finally
                {
                    connection.close();
                }
                Assert.Equal(5UL, package.unix_time_millis);
                var o = Assert.Single(package.objects);
                Assert.Equal(Math.Cos(0.5) * 3, o.forward_m, 9);
                Assert.Equal(Math.Sin(0.5) * 3, o.side_m, 9);
                Assert.Equal(1, o.height_m);
                Assert.Equal(2, o.width_m);
            }
            finally
            {
                peer.KillAsync().Wait();
            }
        }

        /// <summary>
        /// The LED tracker, run as TrackerConnection runs it (on a "run" flag and an image dictionary), takes grey frames
        /// of one or three channels: a frame of two channels raises alert 517-789 naming its size (4 x 3 x 2 = 24) and
        /// ends the worker without the flag being cleared.
        /// </summary>
        [Fact]
        public void TheLedTrackerStopsAtAFrameOfTwoChannels()
        {
            var flags = new ConcurrentDictionary<string, bool> { ["run"] = true };
            var images = new ConcurrentDictionary<string, byte[,,]> { ["grey"] = new byte[4, 3, 2] };
            Type type = Bridge.Load().GetType("RovBridge.dorviTec.LEDTracker");
            object tracker = Activator.CreateInstance(type, flags, images);
            using (var alerts = new Alerts())
            {
                Task worker = Task.Run(() => type.GetMethod("Run").Invoke(tracker, null));
                bool ended = worker.Wait(20000);
                flags["run"] = false;
                Assert.True(ended);
                Assert.Equal("Unsupported image shape 24", alerts.Raised.Single(a => a.IdStr == "517-789").Message);
            }
        }
    }
}
