/*
 * Checks the photogrammetry Client against an in-process gRPC server bound to a free loopback
 * port. The server implements PhotogrammetryPublisher. RunProcess records every streamed
 * ProcessProperties in order. DownloadAssets streams a details message giving a file's
 * description, name and piece count, followed by that many data messages. The IDs "outside" and
 * "data first" make it send a name that leaves the cache, or data before any details. The other
 * calls answer by ID and record Stop and Cancel. Each test gets a new server, a new client and its
 * own temp directory, and Dispose kills the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using NaviModelSLAMrpc;
using PhotogrammetryClient;
using PhotogrammetryGrpc;
using PhotogrammetryUtils.NodeAliceVision;
using SLAMBridge;
using Xunit;
using Empty = NaviModelSLAMrpc.Empty;

namespace Tests.PhotogrammetryClientPart
{
    public class ClientTests : IDisposable
    {
        // A small photogrammetry server on 127.0.0.1 (the PhotogrammetryPublisher service of PhotogrammetryGrpc.proto).
        class PhotogrammetryServer : PhotogrammetryPublisher.PhotogrammetryPublisherBase
        {
            /// <summary>
            /// Filled in arrival order: the process description first, then for each file a details
            /// message followed by its data chunks.
            /// </summary>
            public readonly List<ProcessProperties> Received = new List<ProcessProperties>();
            public readonly List<string> Calls = new List<string>();

            public override async Task<Empty> RunProcess(IAsyncStreamReader<ProcessProperties> requestStream, ServerCallContext context)
            {
                // Reads until the client completes its stream, and answers only after that.
                while (await requestStream.MoveNext())
                    Received.Add(requestStream.Current);
                return new Empty();
            }

            public override async Task DownloadAssets(ProcessID request, IServerStreamWriter<FileData> responseStream, ServerCallContext context)
            {
                if (request.ID == "data first")
                    await responseStream.WriteAsync(new FileData { Data = ByteString.CopyFromUtf8("x") });
                // The model is announced with 2 pieces, so the two chunks "ab" and "cd" that
                // follow make up its content, "abcd".
                await responseStream.WriteAsync(Details("TexturedModel", request.ID == "outside" ? "../model.obj" : "mesh/model.obj", 2));
                await responseStream.WriteAsync(new FileData { Data = ByteString.CopyFromUtf8("ab") });
                await responseStream.WriteAsync(new FileData { Data = ByteString.CopyFromUtf8("cd") });
                // The second file has a single piece, "{}".
                await responseStream.WriteAsync(Details("SparseReconstruction", "data.sfm", 1));
                await responseStream.WriteAsync(new FileData { Data = ByteString.CopyFromUtf8("{}") });
            }

            static FileData Details(string description, string name, int pieces)
            {
                return new FileData { Details = new FileDetails { FileDescription = description, FileNameWithExt = name, TotalPieces = pieces } };
            }

            public override Task<Empty> Stop(ProcessID request, ServerCallContext context) { Calls.Add("Stop " + request.ID); return Task.FromResult(new Empty()); }
            public override Task<Empty> Cancel(ProcessID request, ServerCallContext context) { Calls.Add("Cancel " + request.ID); return Task.FromResult(new Empty()); }
            public override Task<BoolValue> IsSlamInstalled(Empty request, ServerCallContext context) => Task.FromResult(new BoolValue { Value = true });
            /// <summary>
            /// HasProcess and IsFinished are true only for "p1".
            /// </summary>
            public override Task<BoolValue> HasProcess(ProcessID request, ServerCallContext context) => Task.FromResult(new BoolValue { Value = request.ID == "p1" });
            public override Task<BoolValue> IsFinished(ProcessID request, ServerCallContext context) => Task.FromResult(new BoolValue { Value = request.ID == "p1" });
            public override Task<StringValue> GetStatus(ProcessID request, ServerCallContext context) => Task.FromResult(new StringValue { Value = "Meshing 50% of " + request.ID });

            public override async Task GetStatusImageStream(ProcessID request, IServerStreamWriter<ImageData> responseStream, ServerCallContext context)
            {
                // The image arrives as two chunks that the caller must join.
                await responseStream.WriteAsync(new ImageData { Data = ByteString.CopyFromUtf8("jp") });
                await responseStream.WriteAsync(new ImageData { Data = ByteString.CopyFromUtf8("eg") });
            }

            public override async Task GetMapStream(ProcessID request, IServerStreamWriter<MapReply> responseStream, ServerCallContext context)
            {
                // A single reply echoes the ID in Text and carries keyframe 7 and landmarks 3 and
                // 4.
                await responseStream.WriteAsync(new MapReply { Text = request.ID, Keyframes = { new KeyframeType { Id = 7 } }, Landmarks = { new LandmarkType { Id = 3 }, new LandmarkType { Id = 4 } } });
            }
        }

        /// <summary>
        /// The ids passed to any of the three set overloads are collected in call order.
        /// </summary>
        class Displays : PointDisplay, FrameDisplay, LineDisplay
        {
            public readonly List<ulong> Ids = new List<ulong>();
            public void set(LandmarkType item) { Ids.Add(item.Id); }
            public void set(KeyframeType item) { Ids.Add(item.Id); }
            public void set(LineType item) { Ids.Add(item.Id); }
        }

        readonly PhotogrammetryServer service = new PhotogrammetryServer();
        readonly Server server;
        readonly Client client;
        readonly string dir = Path.Combine(Path.GetTempPath(), "photoclient_" + Guid.NewGuid().ToString("N"));

        public ClientTests()
        {
            // Port 0 binds a free port, and BoundPort reads it back after Start.
            server = new Server
            {
                Services = { PhotogrammetryPublisher.BindService(service) },
                Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) }
            };
            server.Start();
            client = new Client("127.0.0.1:" + server.Ports.Single().BoundPort);
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // KillAsync cancels calls still in flight, and Wait blocks until the server is down.
            server.KillAsync().Wait();
        }

        string NewFile(string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void SparseReconstruction_SendsTheProcessThenEachFileAsDetailsAndChunks()
        {
            string yml = NewFile("config.yml", "port: 1");
            var progress = new List<double>();

            // For sparse input the dictionary maps a local path to the name used on the server.
            client.StartSparseReconstruction("p1", new List<string> { "config.yml" }, new Dictionary<string, string> { [yml] = "config.yml" }, (f, s) => progress.Add(f));

            // Received[0] is the sparse process with its file list. [1] is the InputSfM details
            // with 1 piece, and [2] is the file's content.
            Assert.Equal(new[] { "config.yml" }, service.Received[0].Sparse.Files);
            Assert.Equal("InputSfM", service.Received[1].Files.Details.FileDescription);
            Assert.Equal("config.yml", service.Received[1].Files.Details.FileNameWithExt);
            Assert.Equal(1, service.Received[1].Files.Details.TotalPieces);
            Assert.Equal("port: 1", service.Received[2].Files.Data.ToStringUtf8());
            Assert.All(service.Received, m => Assert.Equal("p1", m.ID));
            // The single-piece upload reports progress once, as 0.0.
            Assert.Equal(new[] { 0.0 }, progress);
        }

        [Fact]
        public void SparseReconstruction_MissingInputFile_IsRefused()
        {
            // The local file does not exist, so the call throws ArgumentException, and the message
            // must begin with the fixed prefix.
            var e = Assert.Throws<ArgumentException>(() => client.StartSparseReconstruction("p1", new List<string>(),
                new Dictionary<string, string> { [Path.Combine(dir, "none.yml")] = "none.yml" }, (f, s) => { }));
            Assert.StartsWith("Could not find File: ", e.Message);
        }

        [Fact]
        public void DenseReconstruction_SendsTheDepthMapSettingsAndTheFilesUnderTheirServerNames()
        {
            string sfm = NewFile("local.sfm", "{}");

            // Unlike the sparse call, here the dictionary's key is the server name and its value
            // is the local path.
            client.StartDenseReconstruction("d1", "data_to_upload.sfm", new Dictionary<string, string> { ["data_to_upload.sfm"] = sfm },
                new DepthMapEstimationProp { downscale = 2, minViewAngle = 3.5 }, (f, s) => { });

            var dense = service.Received[0].Dense;
            Assert.Equal("data_to_upload.sfm", dense.SfmFile);
            // SgmMaxCams and RefineMaxCams are left unset in the settings passed in, and the test
            // expects both to reach the server as 4.
            Assert.Equal(new DepthMapProperties { Downscale = 2, SgmMaxCams = 4, RefineMaxCams = 4, MinViewAngle = 3.5 }, dense.DepthMap);
            Assert.Equal("InputDense", service.Received[1].Files.Details.FileDescription);
            Assert.Equal("data_to_upload.sfm", service.Received[1].Files.Details.FileNameWithExt);
            Assert.Equal("{}", service.Received[2].Files.Data.ToStringUtf8());
        }

        [Fact]
        public void GetAssets_WritesEachDownloadedFileIntoTheCache()
        {
            var progress = new List<double>();

            var assets = client.getAssets("p1", dir, (f, s) => progress.Add(f));

            // The result maps each file description to its relative name as sent.
            Assert.Equal(new Dictionary<string, string> { ["TexturedModel"] = "mesh/model.obj", ["SparseReconstruction"] = "data.sfm" }, assets);
            Assert.Equal("abcd", File.ReadAllText(Path.Combine(dir, "mesh", "model.obj")));
            Assert.Equal("{}", File.ReadAllText(Path.Combine(dir, "data.sfm")));
            // The values match one report per chunk of pieces received so far divided by total
            // pieces: 0/2 and 1/2 for the model, then 0/1 for data.sfm.
            Assert.Equal(new[] { 0.0, 0.5, 0.0 }, progress);
        }

        [Fact]
        public void GetAssets_RefusesNamesOutsideTheCacheAndDataBeforeDetails()
        {
            string cache = Path.Combine(dir, "cache");
            Assert.Throws<InvalidDataException>(() => client.getAssets("outside", cache, (f, s) => { }));
            // "../model.obj" would land in dir, one level above the cache. The test checks that no
            // such file was written.
            Assert.False(File.Exists(Path.Combine(dir, "model.obj")));
            var e = Assert.Throws<InvalidDataException>(() => client.getAssets("data first", cache, (f, s) => { }));
            // A data chunk arriving before any details is refused with this exact message.
            Assert.Equal("Invalid download stream formation", e.Message);
        }

        [Fact]
        public void ProcessCalls_ReachTheServer()
        {
            Assert.True(client.isSlamInstalled());
            Assert.True(client.hasProcess("p1"));
            // Only "p1" is finished, so "p2" gives false.
            Assert.False(client.IsFinished("p2"));
            Assert.Equal("Meshing 50% of p2", client.GetStatus("p2"));
            client.Stop("p1");
            client.Cancel("p2");
            Assert.Equal(new[] { "Stop p1", "Cancel p2" }, service.Calls);
        }

        [Fact]
        public void MapAndImageStreams_ReachTheDisplaysAndTheCaller()
        {
            var displays = new Displays();

            client.loadMapUpdate("p1", displays, displays, null);

            // Keyframes reach the display first, then landmarks in stream order.
            Assert.Equal(new ulong[] { 7, 3, 4 }, displays.Ids);
            Assert.Equal("p1", client.getMapReplay("p1").Single().Text);
            // The chunks "jp" and "eg" are joined by SLAMClient.Convert, and each byte is read as
            // one character, giving "jpeg".
            Assert.Equal("jpeg", SLAMClient.Convert(client.getImageData("p1")).ToArray().Aggregate("", (s, b) => s + (char)b));
        }

        [Fact]
        public void Addresses_OtherThanIPv4OrLocalhostWithPort_AreRefused()
        {
            // A host name and an address without a port are both refused when the Client is
            // constructed.
            Assert.Throws<ArgumentException>(() => new Client("example.org:5000"));
            Assert.Throws<ArgumentException>(() => new Client("127.0.0.1"));
        }

        [Fact]
        public void NoServer_CallsFailAsUnavailable()
        {
            // A free port with no server behind it makes each call fail with RpcException and
            // status Unavailable.
            var offline = new Client("127.0.0.1:" + PhotogrammetryUtils.Utils.GetFreePort());

            var e = Assert.Throws<RpcException>(() => offline.GetStatus("p1"));
            Assert.Equal(StatusCode.Unavailable, e.StatusCode);
        }
    }
}
