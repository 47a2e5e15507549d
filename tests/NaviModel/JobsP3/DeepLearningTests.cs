using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using NaviModel.DeepLearning;
using Tests.NaviModelProgram;
using Newtonsoft.Json;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsP3
{
    // O68: a segmentation and tracking model of the NaviSuite Deep Learning server (here on 127.0.0.1, over HTTP as the
    // program's client speaks to it), each inferring on an image file through the model's context item.
    public class DeepLearningTests
    {
        [Fact] // Tracking shows the server's reply; segmentation takes the server's PNG and writes it to C:\temp\Segmentation.png
               // for the system viewer: that Windows folder is not here, so the job ends at the code's own write error. The
               // pipeline tracking refuses a project without a track (its own check).
        public void SegmentationAndTrackingInferOnThePickedImage()
        {
            byte[] png = Encoding.ASCII.GetBytes("\u0089PNG\r\n\u001a\n mask");
            const string tracking = "{\"tracking\": {\"pipeline\": [[0.25, 0.5], [0.75, 0.5]]}}";
            using (var http = new WebServer((path, q) => (null, path == "/models" ? Encoding.UTF8.GetBytes("[\"models/pipe\"]")
                : path == "/models/pipe" ? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Name = "Pipe", Signatures = new[] { "segmentation", "tracking" }, ClassTree = "{}" }))
                : path == "/models/pipe:tracking" ? Encoding.UTF8.GetBytes(tracking)
                : path == "/models/pipe:segmentation" ? png : null)))
            {
                int port = http.Port;
                var posts = http.Asked.Where(a => a.Method == "POST");
                W.Answer();
                Tests.JobsO.Steps.Connect(port, "NaviSuiteDeepLearning", "Pipe server");
                var pipe = W.Until(() => DM.getSelectables<DeepLearningConnection>().FirstOrDefault(c => c.Ready && c.Address.Port == port)?.GetChild("Pipe"));
                string image = Path.Combine(Dir(), "pipe.png");
                using (var b = new Bitmap(20, 12))
                {
                    using (var g = Graphics.FromImage(b)) g.Clear(Color.Olive);
                    b.Save(image, ImageFormat.Png);
                }

                W.Context(pipe, "Infer Tracking on image file...");
                W.FileDialog(image);
                Assert.Equal("Pipe:tracking: Results:\n" + tracking, W.Message("Pipe:tracking"));

                W.Context(pipe, "Infer segmentation on image file...");
                W.FileDialog(image);
                Assert.Contains(@"Could not save temporary image in C:\temp\Segmentation.png", W.Until(() => W.Recent.LastOrDefault(m => m.Contains("Segmentation.png"))));
                Assert.Equal(new[] { "/models/pipe:tracking", "/models/pipe:segmentation" }, posts.Select(p => p.Path));
                var latin1 = Encoding.GetEncoding(28591); // byte for byte
                foreach (var p in posts)
                    Assert.Contains(latin1.GetString(File.ReadAllBytes(image)), latin1.GetString(p.Body));

                // "Track Pipeline in Imagery..." ("Start in background") checks what it needs first: here no track.
                W.Context(pipe, "Track Pipeline in Imagery...");
                Assert.StartsWith("Track Object in Imagery: No Track objects in project.", W.Until(() => W.Recent.LastOrDefault(m => m.Contains("No Track"))));
            }
        }
    }
}
