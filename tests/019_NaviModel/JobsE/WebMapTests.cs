using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using NaviModel.Background;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsE
{
    // D30: a background map from a tile server (TMS, [z]/[y]/[x]) that the test runs on 127.0.0.1; the server's
    // definition in the program's MapServers folder points the map there. A new map (MapsManager.onNewBackgroundMap,
    // DM.onSelectBackgroundMap: no menu key names it) is chosen from the server list; the tile under the mouse
    // (GetBGNode) is fetched from the server. The tile cache file is written by libgdiplus (Bitmap.Save), which
    // MONO_IOMAP does not reach: under Mono it lands beside the data folder under a name with backslashes.
    public class WebMapTests
    {
        [Fact]
        public void TilesComeFromTheLocalServerForTheirZoomAndPosition()
        {
            var asked = new ConcurrentQueue<string>();
            var http = new HttpListener();
            int port = 0;
            for (var r = new Random(); !http.IsListening; )
                try { port = r.Next(20000, 60000); http.Prefixes.Clear(); http.Prefixes.Add($"http://127.0.0.1:{port}/tiles/"); http.Start(); }
                catch (HttpListenerException) { http = new HttpListener(); }
            new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext c;
                    try { c = http.GetContext(); }
                    catch (HttpListenerException) { return; }
                    var p = c.Request.Url.AbsolutePath.Split('/').Skip(2).Select(int.Parse).ToArray();
                    asked.Enqueue(string.Join("/", p));
                    using (var b = new Bitmap(256, 256))
                    using (var g = Graphics.FromImage(b))
                    using (var m = new MemoryStream())
                    {
                        g.Clear(Color.FromArgb(40 * p[0], p[1] * 10, p[2] * 10));
                        b.Save(m, ImageFormat.Png);
                        c.Response.ContentType = "image/png";
                        c.Response.OutputStream.Write(m.ToArray(), 0, (int)m.Length);
                    }
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();

            string name = "Local TMS " + port;
            // A user's server file goes into the program's MapServers folder, which a machine that never made a map lacks.
            Assert.True(new BGMapServer { name = name, urlcode = $"http://127.0.0.1:{port}/tiles/[z]/[y]/[x]" }
                .saveAs(Path.Combine(Directory.CreateDirectory(NMBackgroundMap.getBackgroundMapsServerFolder()).FullName, name + ".ms.txt")));
            W.Form.BeginInvoke(new Action(() => DM.GetMaps(true).onNewBackgroundMap()));
            var form = W.Until(() => DM.GetMaps(true).BackgroundSelectorForm);
            W.Do(() =>
            {
                var list = All(form).OfType<ListBox>().Single();
                list.SelectedIndex = list.Items.IndexOf(name);
                Click(form, "OK");
            });
            var map = W.Until(() => DM.getSelectables<NMBackgroundMap>().FirstOrDefault(m => m.getSelectedServer() == name));

            foreach (var (z, x, y) in new[] { (2, 1, 3), (3, 5, 2) })
            {
                var tile = W.Do(() => map.GetBGNode(z, x, y));
                Assert.Equal(BGNode.NodeStatus.ready, tile.myStatus);
                Assert.Equal(Color.FromArgb(40 * z, y * 10, x * 10).ToArgb(), W.Do(() => tile.Bitmap.GetPixel(100, 100).ToArgb()));
            }
            Assert.Contains("2/3/1", asked);
            Assert.Contains("3/2/5", asked);
            http.Stop();
            File.Delete(Path.Combine(NMBackgroundMap.getBackgroundMapsServerFolder(), name + ".ms.txt"));
            Directory.Delete(Path.Combine(NMBackgroundMap.getBackgroundMapsCacheRootFolder(), name));
        }
    }
}
