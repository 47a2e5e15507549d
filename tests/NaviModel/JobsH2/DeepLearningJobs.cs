using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using NaviModel.DeepLearning;
using Newtonsoft.Json;
using Xunit;
using Tests.NaviModelProgram;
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
            const string targets = "{\"targets\": [{\"row\": 12, \"column\": 40, \"score\": 7.5}]}";
            using (var http = Sonar(targets, Encoding.ASCII.GetBytes("\u0089PNG\r\n\u001a\n map")))
            {
                int port = http.Port;
                var posts = http.Asked.Where(a => a.Method == "POST");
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

        /// <summary>The server on 127.0.0.1 with one model, Sonar (signature sss_targets), that finds these targets and gives this activation map.</summary>
        internal static WebServer Sonar(string targets, byte[] activationmap = null) => new WebServer((path, q) => (null, path == "/models" ? Encoding.UTF8.GetBytes("[\"models/sonar\"]")
            : path == "/models/sonar" ? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Name = "Sonar", Signatures = new[] { "sss_targets" }, ClassTree = "{}" }))
            : path == "/models/sonar:sss_targets:json" ? Encoding.UTF8.GetBytes(targets)
            : path == "/models/sonar:sss_targets:activationmap" ? activationmap : null));
    }
}
