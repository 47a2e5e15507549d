using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using NaviModel.DeepLearning;
using Tests.NaviModelProgram;
using Newtonsoft.Json;
using Xunit;
using static Tests.JobsO.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsO
{
    // O68. Deep learning, in the main window behind the licence check, with the server on 127.0.0.1.
    public class DeepLearningTests
    {
        /// <summary>
        /// The NaviSuite Deep Learning server as the program's client speaks to it over HTTP: "models" lists the model
        /// paths, a model's path gives its details as JSON, "&lt;model&gt;:classification" infers on the posted image,
        /// "&lt;model&gt;/&lt;version&gt;" takes a posted SavedModel zip as that version.
        /// </summary>
        static WebServer Server()
        {
            var versions = new List<int> { 1, 2 };
            string Reply(string path)
            {
                switch (path)
                {
                    case "/models": return "[\"models/fish\", \"models/pipe\"]";
                    case "/models/fish":
                        lock (versions)
                            return JsonConvert.SerializeObject(new { Name = "Fish", Signatures = new[] { "classification" }, Version = 2, VersionsAvailable = versions, Configurable = true });
                    case "/models/pipe": return JsonConvert.SerializeObject(new { Name = "Pipe", Signatures = new[] { "segmentation" }, ClassTree = "{}" });
                    case "/models/fish:classification": return "{\"classification\": {\"cod\": 0.75, \"haddock\": 0.25}}";
                    case "/models/fish/3": lock (versions) versions.Add(3); return "\"uploaded\"";
                    default: return null;
                }
            }
            return new WebServer((path, q) => (null, Reply(path) is string r ? Encoding.UTF8.GetBytes(r) : null));
        }

        /// <summary>What was posted to the server: path and body.</summary>
        static (string Path, byte[] Body)[] Posts(WebServer server) => server.Asked.Where(a => a.Method == "POST").Select(a => (a.Path, a.Body)).ToArray();

        /// <summary>The server picked in the connect dialog (protocol NaviSuiteDeepLearning); its model Fish once listed.</summary>
        static DeepLearningModel ConnectFish(WebServer server)
        {
            Connect(server.Port, "NaviSuiteDeepLearning", "Fish server");
            return W.Until(() => DM.getSelectables<DeepLearningConnection>().FirstOrDefault(c => c.Ready && c.Address.Port == server.Port)?.GetChild("Fish"));
        }

        static bool Holds(byte[] body, byte[] part) =>
            Enumerable.Range(0, body.Length - part.Length + 1).Any(i => body.Skip(i).Take(part.Length).SequenceEqual(part));

        [Fact] // O68: the connection job lists the server's models with their details; a classification model without a class
               // tree gets one from an inference on a pixel; its context item infers on the image file picked and shows the labels.
        public void TheServersModelsAreListedAndInferOnAnImageFile()
        {
            using (var server = Server())
            {
                W.Answer();
                var fish = ConnectFish(server);
                var connection = W.Do(() => fish.getParent<DeepLearningConnection>());
                Assert.Equal(new[] { "Fish", "Pipe" }, W.Do(() => connection.getSelectables<DeepLearningModel>().Select(m => m.Name).ToArray()));
                Assert.Equal(new[] { 1, 2 }, fish.VersionsAvailable);
                Assert.Equal("{\"name\": \"Classification\", \"id\": \"classification\", \"children\": [{\"name\": \"cod\", \"id\": \"cod\", \"relation\": \"PARTOF\"}, " +
                             "{\"name\": \"haddock\", \"id\": \"haddock\", \"relation\": \"PARTOF\"}]}", fish.ClassTree);

                string image = Path.Combine(Dir(), "frame.jpg");
                using (var b = new Bitmap(24, 16))
                {
                    using (var g = Graphics.FromImage(b)) g.Clear(Color.SeaGreen);
                    b.Save(image, ImageFormat.Jpeg);
                }
                W.Context(fish, "Infer classification on image file...");
                W.FileDialog(image);
                Assert.Equal("Fish:classification: Results:\n{\"classification\": {\"cod\": 0.75, \"haddock\": 0.25}}", W.Message("Fish:classification"));
                var posts = Posts(server).Where(p => p.Path == "/models/fish:classification").ToList();
                Assert.Equal(2, posts.Count);
                Assert.True(Holds(posts[1].Body, File.ReadAllBytes(image)));
                Assert.Matches("name=\"?image\"?; filename=\"?image.jpg", Encoding.ASCII.GetString(posts[1].Body));
            }
        }

        [Fact] // O68: "Upload new version of model" posts the picked SavedModel zip; its name, 2.zip, names a version the server
               // already has, so the code's own check makes it the next one (3), which the model shows once the server lists it.
        public void AnUploadedModelZipBecomesTheNextVersion()
        {
            using (var server = Server())
            {
                W.Answer();
                var fish = ConnectFish(server);
                string zip = Path.Combine(Dir(), "2.zip");
                File.WriteAllBytes(zip, Encoding.ASCII.GetBytes("PK\u0005\u0006 saved_model.pb variables/"));
                W.Context(fish, "Upload new version of model (SavedModel) to server...");
                W.FileDialog(zip);
                W.Until(() => fish.VersionsAvailable.Contains(3) ? fish : null, 30);
                Assert.Equal(new[] { 1, 2, 3 }, fish.VersionsAvailable);
                var upload = Posts(server).Single(p => p.Path.StartsWith("/models/fish/"));
                Assert.Equal("/models/fish/3", upload.Path);
                Assert.True(Holds(upload.Body, File.ReadAllBytes(zip)));
                Assert.Matches("name=\"?model\"?; filename=\"?" + System.Text.RegularExpressions.Regex.Escape(zip), Encoding.ASCII.GetString(upload.Body));
            }
        }
    }
}
