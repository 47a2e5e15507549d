using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NaviModel.Background;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsE2
{
    // D30: a background map from a WMS server that the test runs on 127.0.0.1 (its ".wms.txt" definition in the
    // MapServers folder). The map asks GetCapabilities for its layers (the first one on at first), each tile is a
    // GetMap of the tile's Web Mercator box for the layers switched on in the map's properties; "Refresh Server
    // List..." reads the MapServers folder again (the map back to none, whose cache "Clear Cache..." refuses). (JobsE's
    // WebMapTests takes a TMS server's tiles.)
    public class WebMapServiceTests
    {
        const string Capabilities = "<?xml version=\"1.0\"?><WMS_Capabilities version=\"1.3.0\" xmlns=\"http://www.opengis.net/wms\"><Capability>" +
            "<Layer><Title>All</Title><Layer><Name>depth</Name><Title>Depth</Title></Layer>" +
            "<Layer><Name>sea:wrecks</Name><Title>Wrecks</Title><Abstract>Wreck symbols</Abstract></Layer></Layer></Capability></WMS_Capabilities>";

        static Color Colour(string layers) => Color.FromArgb(layers.Contains("wrecks") ? 200 : 0, 0, layers.Contains("depth") ? 200 : 0);

        [Fact]
        public void WmsLayersComeFromTheCapabilitiesAndTilesFromGetMapForTheTilesBoxAndLayers()
        {
            var w = MainWindow.Checked;
            var http = new WebServer((path, q) => q["REQUEST"] == "GetCapabilities"
                ? ("text/xml", Encoding.UTF8.GetBytes(Capabilities)) : ("image/png", WebServer.Png(Colour(q["LAYERS"] ?? ""))));
            var asked = http.Asked;
            string url = http.Url + "wms/", name = "Local WMS " + http.Port;
            string folder = Directory.CreateDirectory(NMBackgroundMap.getBackgroundMapsServerFolder()).FullName;
            new BGMapServer { name = name, urlcode = url }.saveAs(Path.Combine(folder, name + ".wms.txt"));
            try
            {
                var map = Tests.JobsE.Steps.NewMap(name);

                const double R = 20037508.342789244;
                foreach (var (z, x, y, layers) in new[] { (2, 1, 3, "depth"), (4, 9, 5, "depth,sea:wrecks") })
                {
                    if (layers.Contains(","))
                        MainWindow.Property(map, "Wrecks", true);
                    var tile = w.Do(() => map.GetBGNode(z, x, y));
                    if (z == 2)
                    {
                        Assert.Contains(asked, a => a.Query["REQUEST"] == "GetCapabilities" && a.Query["SERVICE"] == "WMS" && a.Query["VERSION"] == "1.3.0");
                        Assert.Equal(new object[] { true, false }, Layers(map, "Depth", "Wrecks"));
                    }
                    Assert.Equal(BGNode.NodeStatus.ready, tile.myStatus);
                    Assert.Equal(Colour(layers).ToArgb(), w.Do(() => tile.Bitmap.GetPixel(128, 128).ToArgb()));
                    var q = asked.Last().Query;
                    Assert.Equal(("GetMap", layers, "EPSG:3857", "256", "image/png"), (q["REQUEST"], q["LAYERS"], q["CRS"], q["WIDTH"], q["FORMAT"]));
                    double size = 2 * R / (1 << z);
                    var box = q["BBOX"].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    Assert.Equal(new[] { -R + x * size, R - (y + 1) * size, -R + (x + 1) * size, R - y * size }, box, new Near());
                }
                Assert.Equal(new object[] { true, true }, Layers(map, "Depth", "Wrecks"));

                // A server added to the folder afterwards is offered once the list is read again; the map goes back to none.
                new BGMapServer { name = name + " b", urlcode = url + "b/[z]/[y]/[x]" }.saveAs(Path.Combine(folder, name + " b.ms.txt"));
                w.Context(map, "Refresh Server List...");
                Assert.True(w.Wait(() => map.getSelectedServer() == "None"));
                var servers = w.Do(() => ((List<BGMapServer>)typeof(NMBackgroundMap).GetField("servers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map)).Select(s => s.name).ToList());
                Assert.Contains(name, servers);
                Assert.Contains(name + " b", servers);
                // With no server chosen there is no cache to clear.
                w.Answer();
                w.Context(map, "Clear Cache...");
                Assert.Contains("No map selected", w.Message("Clear Cache"));
            }
            finally
            {
                http.Dispose();
                File.Delete(Path.Combine(folder, name + ".wms.txt"));
                File.Delete(Path.Combine(folder, name + " b.ms.txt"));
            }
        }

        // A TMS map's "Synchronize Cache..." copies the tiles of a TileCache folder (another computer's) that the map's
        // cache lacks; the map then takes such a tile from its cache, not the server. "Clear Cache..." empties the cache.
        [Fact]
        public void SynchronizedTilesComeFromTheCacheUntilItIsCleared()
        {
            var w = MainWindow.Checked;
            var http = new WebServer((path, q) => ("image/png", WebServer.Png(Color.FromArgb(0, 10 * int.Parse(q["x"]), 10 * int.Parse(q["y"])))));
            var asked = http.Asked;
            string url = http.Url + "tms/", name = "Cached TMS " + http.Port;
            string file = Path.Combine(Directory.CreateDirectory(NMBackgroundMap.getBackgroundMapsServerFolder()).FullName, name + ".ms.txt");
            new BGMapServer { name = name, urlcode = url + "?z=[z]&x=[x]&y=[y]" }.saveAs(file);
            string remote = Directory.CreateDirectory(Path.Combine(MainWindow.Dir(), "TileCache", name)).Parent.FullName;
            File.WriteAllBytes(Path.Combine(remote, name, "3,4,2.png"), WebServer.Png(Color.Red));
            try
            {
                var map = Tests.JobsE.Steps.NewMap(name);
                w.Answer("OK");
                w.Context(map, "Synchronize Cache...");
                var folder = w.Dialog<Alvetro.Utils.SelectFolderDialog>();
                w.Do(() => { MainWindow.All(folder).OfType<TextBox>().First().Text = remote; MainWindow.Click(folder, "OK"); });
                Assert.Contains("1 tiles copied", w.Message("Synchronize Cache"));

                Color Tile() => w.Do(() => { var t = map.GetBGNode(3, 4, 2); return t.Bitmap.GetPixel(9, 9); });
                Assert.Equal(Color.Red.ToArgb(), Tile().ToArgb());
                Assert.Empty(asked);
                w.Context(map, "Clear Cache...");
                string cache = Path.Combine(NMBackgroundMap.getBackgroundMapsCacheRootFolder(), name);
                Assert.True(w.Wait(() => Directory.Exists(cache) && !Directory.GetFiles(cache).Any()), string.Join(" / ", w.Recent));
                Assert.Equal(Color.FromArgb(0, 40, 20).ToArgb(), Tile().ToArgb());
                Assert.Equal("3 4 2", string.Join(" ", asked.Select(a => a.Query["z"] + " " + a.Query["x"] + " " + a.Query["y"])));
            }
            finally
            {
                http.Dispose();
                File.Delete(file);
                Directory.Delete(Path.Combine(NMBackgroundMap.getBackgroundMapsCacheRootFolder(), name), true);
            }
        }

        /// <summary>The values of the map's property rows of these layers.</summary>
        static object[] Layers(NMBackgroundMap map, params string[] titles) => MainWindow.Checked.Do(() =>
        {
            var dgc = new SelroNor.dynamicGridContent(map);
            var rows = ((System.ComponentModel.ICustomTypeDescriptor)dgc).GetProperties().Cast<System.ComponentModel.PropertyDescriptor>().ToList();
            return titles.Select(t => rows.First(r => r.DisplayName == t).GetValue(dgc)).ToArray();
        });

        class Near : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-3;
            public int GetHashCode(double d) => 0;
        }
    }
}
