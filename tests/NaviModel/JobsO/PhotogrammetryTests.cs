using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alvetro.Utils;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using NaviModel.Photogrammetry;
using PhotogrammetryGrpc;
using Xunit;
using static Tests.JobsO.Steps;
using static Tests.NaviModelProgram.MainWindow;
using Empty = NaviModelSLAMrpc.Empty;

namespace Tests.JobsO
{
    // J61. Photogrammetry (structure from motion), in the main window behind the licence check, with the photogrammetry
    // server (PhotogrammetryGrpc.proto's service) on 127.0.0.1.
    public class PhotogrammetryTests
    {
        /// <summary>The server's side of what 054's client calls here: SLAM is installed, no process is known yet, runs are taken whole.</summary>
        class Service : PhotogrammetryPublisher.PhotogrammetryPublisherBase
        {
            public readonly ConcurrentQueue<List<ProcessProperties>> Runs = new ConcurrentQueue<List<ProcessProperties>>();

            public override Task<BoolValue> IsSlamInstalled(Empty request, ServerCallContext context) => Task.FromResult(new BoolValue { Value = true });

            /// <summary>Finished runs by id: each asset's description, file name and its pieces.</summary>
            public readonly ConcurrentDictionary<string, (string Description, string Name, byte[][] Pieces)[]> Finished =
                new ConcurrentDictionary<string, (string, string, byte[][])[]>();

            public override Task<BoolValue> HasProcess(ProcessID request, ServerCallContext context) => Task.FromResult(new BoolValue { Value = Finished.ContainsKey(request.ID) });

            public override Task<BoolValue> IsFinished(ProcessID request, ServerCallContext context) => Task.FromResult(new BoolValue { Value = Finished.ContainsKey(request.ID) });

            public override Task<StringValue> GetStatus(ProcessID request, ServerCallContext context) => Task.FromResult(new StringValue { Value = "Done" });

            public override async Task DownloadAssets(ProcessID request, IServerStreamWriter<FileData> responseStream, ServerCallContext context)
            {
                foreach (var a in Finished[request.ID])
                {
                    await responseStream.WriteAsync(new FileData { Details = new FileDetails { FileDescription = a.Description, FileNameWithExt = a.Name, TotalPieces = a.Pieces.Length } });
                    foreach (var piece in a.Pieces)
                        await responseStream.WriteAsync(new FileData { Data = Google.Protobuf.ByteString.CopyFrom(piece) });
                }
            }

            public override async Task<Empty> RunProcess(IAsyncStreamReader<ProcessProperties> requestStream, ServerCallContext context)
            {
                var run = new List<ProcessProperties>();
                while (await requestStream.MoveNext())
                    run.Add(requestStream.Current);
                Runs.Enqueue(run);
                return new Empty();
            }
        }

        /// <summary>One server for the process, picked once in the connect dialog (protocol NaviSuitePhotogrammetry): the provider list then holds only it.</summary>
        static readonly Lazy<(Service Service, string Provider)> Peer = new Lazy<(Service, string)>(() =>
        {
            var service = new Service();
            var server = new Server { Services = { PhotogrammetryPublisher.BindService(service) }, Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) } };
            server.Start();
            int port = server.Ports.Single().BoundPort;
            Connect(port, "NaviSuitePhotogrammetry", "Photogrammetry");
            return (service, "127.0.0.1:" + port);
        });

        /// <summary>Settings for a run on the images named (relative to the settings file), dropped; the run is named in its dialog.</summary>
        static string DropSettings(string dir, params string[] images)
        {
            var p = new SFMParameters
            {
                input_data = new SFMParameters.InputDataImages { path = images, end_frame_ms = 3000 },
                feature_extractor = new SFMParameters.FeatureExtractor { interest_point_detector = "UnsuperPoint", n_keypoints = 500, text_mask = "none" },
                positioning = new SFMParameters.Track[0],
            };
            string yml = Path.Combine(dir, "survey.yml");
            File.WriteAllText(yml, p.serializeYML());
            W.Answer("Run advnaced structure from motion");
            W.Drop(yml);
            W.Fill("Camera pose estimation procedure");
            return yml;
        }

        [Fact] // J61: a dropped SfM settings file (.yml) starts a run on the connected server: the settings under their own
               // name, then each image and the settings file with its pieces, the settings' paths made relative for the server.
        public void DroppedSfmSettingsRunOnTheConnectedServerWithTheirImages()
        {
            var (service, provider) = Peer.Value;
            Assert.Equal(new[] { provider }, PhotogrammetryProviderManager.Instance.GetActiveProviderList());
            W.Until(() => DM.GetManager<NaviModel.EOnline>(true).getSelectables<NaviModel.ENMSelectable>().FirstOrDefault(n => n.GetLabel() == "Photogrammetry@" + provider));

            string d = Dir();
            var images = new[] { "img0.jpg", "img1.jpg", "img2.jpg" };
            for (int i = 0; i < 3; i++)
                using (var b = new Bitmap(40, 30))
                {
                    using (var g = Graphics.FromImage(b)) g.Clear(Color.FromArgb(60 * i, 90, 200));
                    b.Save(Path.Combine(d, images[i]), ImageFormat.Jpeg);
                }
            DropSettings(d, images);
            var run = W.Until(() => service.Runs.TryDequeue(out var r) ? r : null);

            Assert.Equal(new[] { "configimg0.yml" }, run[0].Sparse.Files);
            Assert.True(Guid.TryParse(run[0].ID, out _));
            Assert.All(run, m => Assert.Equal(run[0].ID, m.ID));
            var files = new Dictionary<string, List<byte>>();
            string current = null;
            foreach (var m in run.Skip(1))
                if (m.Files.HasCase == FileData.HasOneofCase.Details)
                {
                    Assert.Equal("InputSfM", m.Files.Details.FileDescription);
                    files[current = m.Files.Details.FileNameWithExt] = new List<byte>();
                }
                else
                    files[current].AddRange(m.Files.Data.ToByteArray());
            Assert.Equal(images.Concat(new[] { "configimg0.yml" }), files.Keys);
            foreach (var image in images)
                Assert.Equal(File.ReadAllBytes(Path.Combine(d, image)), files[image]);
            var sent = SFMParameters.fromFile(WriteTemp(files["configimg0.yml"].ToArray()));
            Assert.Equal(images, ((SFMParameters.InputDataImages)sent.input_data).path);
            Assert.Equal(500, sent.feature_extractor.n_keypoints);
        }

        [Fact] // J61: a run the server has finished is taken up again by its id (GetProcessSFM) and polled as the program polls it:
               // finished, so its assets are downloaded, piece by piece, into the provider's cache under the run's id, and handed on
               // with their full paths. (No class of the sources takes the assets on into the project: the one status monitor, the
               // loop closure's, leaves them.)
        public void AFinishedRunsAssetsComeBackIntoTheCache()
        {
            var (service, provider) = Peer.Value;
            string id = Guid.NewGuid().ToString(), cache = Dir();
            byte[] a = { 1, 2, 3 }, b = { 4, 5 }, c = { 6, 7, 8, 9 };
            service.Finished[id] = new[] { ("PointCloud", "sparse/points.ply", new[] { a, b }), ("Cameras", "cameras.sfm", new[] { c }) };
            var server = PhotogrammetryProviderManager.Instance.GetProvider(provider);
            server.SetLocalCache(cache);
            var monitor = new Monitor();
            server.GetProcessSFM(id).GetProcessStatus(monitor);

            Assert.Equal(new[] { "running False", "Done", "Finished: Downloading files" }, monitor.Log);
            Assert.Equal(new Dictionary<string, string> { ["PointCloud"] = Path.Combine(cache, id, "sparse", "points.ply"), ["Cameras"] = Path.Combine(cache, id, "cameras.sfm") }, monitor.Assets);
            Assert.Equal(a.Concat(b), File.ReadAllBytes(monitor.Assets["PointCloud"]));
            Assert.Equal(c, File.ReadAllBytes(monitor.Assets["Cameras"]));
            Assert.Null(server.GetProcessSFM(Guid.NewGuid().ToString()));
        }

        /// <summary>What a status monitor is told.</summary>
        class Monitor : PhotogrammetryStatusMonitor
        {
            public readonly List<string> Log = new List<string>();
            public Dictionary<string, string> Assets;
            public void SetIsRunning(bool isRunning) => Log.Add("running " + isRunning);
            public void SetImage(Bitmap image) => Log.Add("image");
            public void Finished(Dictionary<string, string> assets) => Assets = assets;
            public void SetStatus(string message) => Log.Add(message);
            public void set(NaviModelSLAMrpc.LandmarkType item) => Log.Add("landmark");
            public void set(NaviModelSLAMrpc.KeyframeType item) => Log.Add("keyframe");
            public void set(NaviModelSLAMrpc.LiveDataType item) => Log.Add("live data");
            public void setStatusMessage(string text) => Log.Add(text);
        }

        [Fact] // J61's own check: settings naming an image that is not beside them stop the run before anything is sent.
        public void SettingsNamingAMissingImageAreNotSent()
        {
            var (service, _) = Peer.Value;
            string d = Dir();
            File.WriteAllBytes(Path.Combine(d, "img0.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            DropSettings(d, "img0.jpg", "img9.jpg");
            Assert.Equal("Failed to communicate with server: Could not find File: " + Path.Combine(d, "img9.jpg"), W.Message("Failed to communicate with server"));
            Assert.Empty(service.Runs);
        }

        [Fact] // J61: a dropped Alembic file (.abc, binary) is offered as "StructureFromMotion", whose point cloud the native
               // Alembic reader (.\\AlembicReader\\AlembicReader.dll, not in the sources) reads: the load stops there.
        public void DroppedAlembicFileRunsToTheNativeReader()
        {
            string abc = Path.Combine(Dir(), "sparse.abc");
            File.WriteAllBytes(abc, new byte[] { 0x4F, 0x67, 0x61, 0x77, 0x61, 0xFF, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0 });
            W.Answer("StructureFromMotion");
            var e = Record.Exception(() => W.Do(() => DM.OnDragDrop(new[] { abc }, false)));
            while (e is System.Reflection.TargetInvocationException) e = e.InnerException;
            Assert.IsType<DllNotFoundException>(e);
            Assert.Contains("AlembicReader", e.Message);
            Assert.Contains("AlembicLoader.LoadPointCloudFromAlembicFile", e.StackTrace);
        }

        static string WriteTemp(byte[] data)
        {
            string fn = Path.Combine(Dir(), "sent.yml");
            File.WriteAllBytes(fn, data);
            return fn;
        }
    }
}
