using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using NaviModel.DeepLearning;
using Newtonsoft.Json;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsH2
{
    // O68: a side-scan model (signature sss_targets) of the NaviSuite Deep Learning server, here on 127.0.0.1 over HTTP as the
    // program's client speaks to it.
    public class DeepLearningJobs
    {
        // "Find targets on side scan image file..." posts the picked image to the model's sss_targets:json and shows the targets
        // the server finds; "Get activationmap of targets..." posts the next image to sss_targets:activationmap and takes the
        // server's PNG to C:\temp\Segmentation.png for the system viewer: that Windows folder is not here, so the job ends at
        // the code's own write error.
        [Fact]
        public void SideScanTargetsAndActivationMapAreInferredOnThePickedImages()
        {
            var http = new HttpListener();
            int port = FreePort();
            var posts = new ConcurrentQueue<(string Path, byte[] Body)>();
            const string targets = "{\"targets\": [{\"row\": 12, \"column\": 40, \"score\": 7.5}]}";
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    var c = await http.GetContextAsync();
                    var body = new MemoryStream();
                    c.Request.InputStream.CopyTo(body);
                    string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath);
                    if (c.Request.HttpMethod == "POST") posts.Enqueue((path, body.ToArray()));
                    byte[] reply = path == "/models" ? Encoding.UTF8.GetBytes("[\"models/sonar\"]")
                        : path == "/models/sonar" ? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Name = "Sonar", Signatures = new[] { "sss_targets" }, ClassTree = "{}" }))
                        : path == "/models/sonar:sss_targets:json" ? Encoding.UTF8.GetBytes(targets)
                        : path == "/models/sonar:sss_targets:activationmap" ? Encoding.ASCII.GetBytes("\u0089PNG\r\n\u001a\n map") : null;
                    c.Response.StatusCode = reply == null ? 404 : 200;
                    c.Response.OutputStream.Write(reply ?? new byte[0], 0, reply?.Length ?? 0);
                    c.Response.Close();
                }
            });
            using (http)
            {
                W.Answer();
                Tests.JobsO.Steps.Connect(port, "NaviSuiteDeepLearning", "Sonar server");
                var sonar = W.Until(() => DM.getSelectables<DeepLearningConnection>().FirstOrDefault(c => c.Ready && c.Address.Port == port)?.GetChild("Sonar"));
                var images = new[] { Color.Sienna, Color.Khaki }.Select(colour =>
                {
                    string fn = Path.Combine(Dir(), "scan.png");
                    using (var b = new Bitmap(64, 32))
                    {
                        using (var g = Graphics.FromImage(b)) g.Clear(colour);
                        b.Save(fn, ImageFormat.Png);
                    }
                    return fn;
                }).ToArray();

                W.Context(sonar, "Find targets on side scan image file...");
                W.FileDialog(images[0]);
                Assert.Equal("Sonar:sss_targets:json: Results:\n" + targets, W.Message("Sonar:sss_targets:json"));

                W.Context(sonar, "Get activationmap of targets on side scan image file...");
                W.FileDialog(images[1]);
                Assert.Contains(@"Could not save temporary image in C:\temp\Segmentation.png", W.Until(() => W.Recent.LastOrDefault(m => m.Contains("Segmentation.png"))));
                Assert.Equal(new[] { "/models/sonar:sss_targets:json", "/models/sonar:sss_targets:activationmap" }, posts.Select(p => p.Path));
                var latin1 = Encoding.GetEncoding(28591); // byte for byte
                for (int i = 0; i < 2; i++)
                    Assert.Contains(latin1.GetString(File.ReadAllBytes(images[i])), latin1.GetString(posts.ElementAt(i).Body));
            }
        }
    }
}
