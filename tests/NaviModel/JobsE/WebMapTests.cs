using System.Drawing;
using System.IO;
using System.Linq;
using NaviModel.Background;
using Tests.NaviModelProgram;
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
            using var server = new WebServer((path, q) =>
            {
                var p = path.Split('/').Skip(2).Select(int.Parse).ToArray();
                return ("image/png", WebServer.Png(Color.FromArgb(40 * p[0], p[1] * 10, p[2] * 10)));
            });
            string name = "Local TMS " + server.Port;
            // A user's server file goes into the program's MapServers folder, which a machine that never made a map lacks.
            Assert.True(new BGMapServer { name = name, urlcode = server.Url + "tiles/[z]/[y]/[x]" }
                .saveAs(Path.Combine(Directory.CreateDirectory(NMBackgroundMap.getBackgroundMapsServerFolder()).FullName, name + ".ms.txt")));
            var map = Steps.NewMap(name);

            foreach (var (z, x, y) in new[] { (2, 1, 3), (3, 5, 2) })
            {
                var tile = W.Do(() => map.GetBGNode(z, x, y));
                Assert.Equal(BGNode.NodeStatus.ready, tile.myStatus);
                Assert.Equal(Color.FromArgb(40 * z, y * 10, x * 10).ToArgb(), W.Do(() => tile.Bitmap.GetPixel(100, 100).ToArgb()));
            }
            Assert.Contains(server.Asked, a => a.Path == "/tiles/2/3/1");
            Assert.Contains(server.Asked, a => a.Path == "/tiles/3/2/5");
            File.Delete(Path.Combine(NMBackgroundMap.getBackgroundMapsServerFolder(), name + ".ms.txt"));
            Directory.Delete(Path.Combine(NMBackgroundMap.getBackgroundMapsCacheRootFolder(), name));
        }
    }
}
