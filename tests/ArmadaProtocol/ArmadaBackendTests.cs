/*
 * Tests the generated ArmadaBackend gRPC client against an in-process server that is built by
 * hand. StartBackend registers only a unary GetState handler, which echoes the request State
 * inside a fixed StateResponse. The server binds to an OS-chosen port on the loopback address, and
 * each test reads that port back from server.Ports to open its channel. The first test checks the
 * echo round trip. The second shuts the server down before connecting, so a GetHeartbeat call
 * finds nothing listening and must fail with Unavailable. Channels and servers are shut down in
 * finally blocks, so a failed assert does not leave them running.
 */
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Xunit;
using ArmadaProtocol;

namespace Tests.ArmadaProtocolPart
{
    public class ArmadaBackendTests
    {
        // A small backend on 127.0.0.1 serving GetState of the ArmadaBackend service (ArmadaBackend.proto).
        static Server StartBackend()
        {
            // The service and method names must match what the generated client sends, because
            // gRPC routes each call by its full path, here ArmadaProtocol.ArmadaBackend/GetState.
            // Both marshallers just use the protobuf byte form of the message.
            var getState = new Method<State, StateResponse>(MethodType.Unary, "ArmadaProtocol.ArmadaBackend", "GetState",
                Marshallers.Create<State>(m => m.ToByteArray(), State.Parser.ParseFrom),
                Marshallers.Create<StateResponse>(m => m.ToByteArray(), StateResponse.Parser.ParseFrom));
            var service = ServerServiceDefinition.CreateBuilder()
                .AddMethod(getState, (request, context) => Task.FromResult(new StateResponse
                {
                    Status = eResponseStatus.ResponseOk,
                    StateValue = new StateValue { State = request, Type = eType.Double, Value = "12.5", Unit = "m" }
                })).Build();
            // Port 0 asks the OS for a free port, so the real number is known only after Start,
            // through BoundPort.
            var server = new Server { Services = { service }, Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) } };
            server.Start();
            return server;
        }

        [Fact]
        public async Task GetState_IsAnsweredByTheBackend()
        {
            var server = StartBackend();
            var channel = new Channel("127.0.0.1", server.Ports.Single().BoundPort, ChannelCredentials.Insecure);
            try
            {
                var client = new ArmadaBackend.ArmadaBackendClient(channel);
                var reply = await client.GetStateAsync(new State { Instrument = "USV1", Name = "Depth" });

                Assert.Equal(eResponseStatus.ResponseOk, reply.Status);
                Assert.Equal("USV1", reply.StateValue.State.Instrument);
                Assert.Equal("Depth", reply.StateValue.State.Name);
                Assert.Equal(eType.Double, reply.StateValue.Type);
                Assert.Equal("12.5", reply.StateValue.Value);
            }
            finally
            {
                await channel.ShutdownAsync();
                await server.ShutdownAsync();
            }
        }

        [Fact]
        public async Task Call_WhenNoBackendListens_ThrowsUnavailable()
        {
            var server = StartBackend();
            int port = server.Ports.Single().BoundPort;
            // Shutting down frees the port, so the channel below points at an address where this
            // backend no longer listens.
            await server.ShutdownAsync();
            var channel = new Channel("127.0.0.1", port, ChannelCredentials.Insecure);
            try
            {
                var client = new ArmadaBackend.ArmadaBackendClient(channel);
                // The 5 s deadline bounds this blocking call. If the deadline ran out, the status
                // would be DeadlineExceeded and the assertion below would fail.
                var e = Assert.Throws<RpcException>(() =>
                    client.GetHeartbeat(new String { Val = "ping" }, deadline: System.DateTime.UtcNow.AddSeconds(5)));
                Assert.Equal(StatusCode.Unavailable, e.StatusCode);
            }
            finally
            {
                await channel.ShutdownAsync();
            }
        }
    }
}
