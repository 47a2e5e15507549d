/*
 * Runs a real gRPC server with a one-reply DiffService on a free loopback port. It checks that
 * MapDiffClient.loadMapUpdate passes the reply's text to the status display. Each command is then
 * sent to add or remove on the matching display, chosen by its action and by whether it carries a
 * point, line or keyframe. A second test checks the address format the constructor requires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grpc.Core;
using NaviModelSLAMDiffrpc;
using SLAMBridge;
using Xunit;

namespace Tests.SLAMBridgePart
{
    public class MapDiffClientTests
    {
        // A small map-difference service on 127.0.0.1 (the SLAMDiffPublisher service of NaviModelSLAMDiffrpc.proto).
        class DiffService : SLAMDiffPublisher.SLAMDiffPublisherBase
        {
            /// <summary>
            /// One reply with a text and three commands, covering both add and remove across the
            /// three element kinds.
            /// </summary>
            public override async Task GetMapStream(Empty request, IServerStreamWriter<MapDiffReply> responseStream, ServerCallContext context)
            {
                await responseStream.WriteAsync(new MapDiffReply
                {
                    Text = "diff 1",
                    Commands =
                    {
                        new CommandType { Action = ActionType.Add, Point = new ColorPointType { Id = 1, X = 2 } },
                        new CommandType { Action = ActionType.Add, Line = new LineType { Id = 2, P1 = new ColorPointType(), P2 = new ColorPointType() } },
                        new CommandType { Action = ActionType.Remove, Keyframe = new KeyframeType { Id = 3 } },
                    }
                });
            }
        }

        /// <summary>
        /// One object implements every display interface and records each call in order, so a
        /// single list can be compared; overload resolution picks add or remove by element type.
        /// </summary>
        class Displays : PointDisplay, FrameDisplay, LineDisplay, StatusDisplay
        {
            public readonly List<string> Calls = new List<string>();
            public void add(ColorPointType item) { Calls.Add("add point " + item.Id); }
            public void remove(ColorPointType item) { Calls.Add("remove point " + item.Id); }
            public void add(LineType item) { Calls.Add("add line " + item.Id); }
            public void remove(LineType item) { Calls.Add("remove line " + item.Id); }
            public void add(KeyframeType item) { Calls.Add("add keyframe " + item.Id); }
            public void remove(KeyframeType item) { Calls.Add("remove keyframe " + item.Id); }
            public void setStatusMessage(string text) { Calls.Add("status " + text); }
        }

        [Fact]
        public async Task LoadMapUpdate_AppliesEachCommandToItsDisplay()
        {
            // Port 0 makes the system pick a free port, and BoundPort reads that port after Start.
            var server = new Server
            {
                Services = { SLAMDiffPublisher.BindService(new DiffService()) },
                Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) }
            };
            server.Start();
            try
            {
                var displays = new Displays();
                // The same object is passed as every display, so the recorded list holds the calls
                // to all of them in one sequence.
                new MapDiffClient("127.0.0.1:" + server.Ports.Single().BoundPort).loadMapUpdate(displays, displays, displays, displays);

                // The status comes before the commands, and the commands keep the order they have
                // in the reply.
                Assert.Equal(new[] { "status diff 1", "add point 1", "add line 2", "remove keyframe 3" }, displays.Calls);
            }
            finally
            {
                // Shutting down in finally frees the port even when an assertion fails.
                await server.ShutdownAsync();
            }
        }

        [Fact]
        public void Constructor_RejectsAnAddressWithoutPort()
        {
            // An address without a port after the host is rejected when the client is constructed.
            Assert.Throws<ArgumentException>(() => new MapDiffClient("127.0.0.1"));
        }
    }
}
