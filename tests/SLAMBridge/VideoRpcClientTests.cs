/*
 * Checks that VideoRpcClient reads an image from a server-streaming gRPC method. A small
 * in-process server sends one image split into two chunks, and the client is pointed at it. The
 * test expects the first getImage call to return null and the second to return the chunks joined
 * in order. The server is started before the client is built and is shut down whatever the
 * outcome.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using SLAMBridge;
using Xunit;

namespace Tests.SLAMBridgePart
{
    public class VideoRpcClientTests
    {
        [Fact]
        public async Task GetImage_ReturnsNullUntilConnected_ThenTheJoinedChunks()
        {
            // A small video service on 127.0.0.1 (VideoPublisher of VideoRPC.proto) streaming one image in two chunks.
            var method = new Method<VideoRPC.Empty, VideoRPC.ImageData>(MethodType.ServerStreaming, "VideoRPC.VideoPublisher", "GetImageStream",
                Marshallers.Create<VideoRPC.Empty>(m => m.ToByteArray(), VideoRPC.Empty.Parser.ParseFrom),
                Marshallers.Create<VideoRPC.ImageData>(m => m.ToByteArray(), VideoRPC.ImageData.Parser.ParseFrom));
            var service = ServerServiceDefinition.CreateBuilder().AddMethod(method, new ServerStreamingServerMethod<VideoRPC.Empty, VideoRPC.ImageData>(async (request, stream, context) =>
            {
                // The first chunk holds bytes 1 and 2 and the second holds byte 3, so the expected
                // result, 1, 2, 3, shows that the chunks are joined in the order they were sent.
                await stream.WriteAsync(new VideoRPC.ImageData { Data = ByteString.CopyFrom(1, 2) });
                await stream.WriteAsync(new VideoRPC.ImageData { Data = ByteString.CopyFrom(3) });
            })).Build();
            // Port 0 lets the operating system choose a free port, so the test can't collide with
            // another listener. The port actually bound is read back through BoundPort when the
            // client is built.
            var server = new Server { Services = { service }, Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) } };
            server.Start();
            try
            {
                var client = new VideoRpcClient("127.0.0.1:" + server.Ports.Single().BoundPort);

                Assert.Null(client.getImage());
                var image = client.getImage();

                Assert.Equal(new byte[] { 1, 2, 3 }, image.ToArray());
            }
            finally
            {
                // This sits in finally so the server stops and frees its port even when an assert
                // throws.
                await server.ShutdownAsync();
            }
        }
    }
}
