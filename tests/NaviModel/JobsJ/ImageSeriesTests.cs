using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsJ
{
    public class ImageSeriesTests
    {
        static readonly Color[] Colours = { Color.FromArgb(200, 40, 40), Color.FromArgb(40, 200, 40), Color.FromArgb(40, 40, 200) };

        /// <summary>Three JPG photos of 32 x 24 px in one colour each (red, green, blue), with world files: 0.5 m pixels, upper
        /// left corners at (1000 + 100 i, 2000) m, so each covers 16 x 12 m.</summary>
        static string Photos()
        {
            string d = Dir();
            for (int i = 0; i < 3; i++)
            {
                using (var b = new Bitmap(32, 24))
                {
                    using (var g = Graphics.FromImage(b)) g.Clear(Colours[i]);
                    b.Save(Path.Combine(d, "img" + i + ".jpg"), ImageFormat.Jpeg);
                }
                File.WriteAllText(Path.Combine(d, "img" + i + ".jgw"), "0.5\n0\n0\n-0.5\n" + (1000 + 100 * i) + "\n2000\n");
            }
            return d;
        }

        /// <summary>Whether c is photo i's colour, opaque, within JPEG's error.</summary>
        static bool Near(Color c, int i) =>
            c.A == 255 && Math.Abs(c.R - Colours[i].R) + Math.Abs(c.G - Colours[i].G) + Math.Abs(c.B - Colours[i].B) < 24;

        /// <summary>The photos' folder dropped as an image series: its load asks for the LoadGeoImage program feature, which the
        /// feature table (not in the sources; its stand-in grants none) refuses; behind the check the test loads the series as
        /// the drop does after it, once its photos are indexed.</summary>
        static readonly Lazy<GeoImageLibrary> Series = new Lazy<GeoImageLibrary>(() =>
        {
            string d = Photos();
            W.Answer("Image Series");
            W.Drop(d);
            Assert.Contains("LoadGeoImage", W.Message("Missing Program Feature"));
            Assert.Empty(W.Do(() => DM.getSelectables<GeoImageLibrary>()));

            var lib = W.Do(() =>
            {
                var g = new GeoImageLibrary { folder = d };
                g.EModel.Name = Path.GetFileName(d);
                g.addToProject();
                return g;
            });
            Assert.True(W.Wait(() => lib.GetBoundingBox().xmax > 0 && lib.GetBoundingBox().xmax - lib.GetBoundingBox().xmin > 20000, 60));
            return lib;
        });

        [Fact] // J60: a dropped folder of georeferenced JPGs is offered as an image series (behind LoadGeoImage, see Series), which
               // indexes the folder: each photo where its world file puts it, at its size; "Explore nearest image" shows the photo
               // nearest the view's target (explorer.exe is not here).
        public void ImageSeriesPlacesItsPhotosAndExploresTheNearest()
        {
            var lib = Series.Value;
            var bb = W.Do(() => lib.GetBoundingBox());
            Assert.Equal(new[] { 100000.0, 121600, 198800, 200000 }, new[] { bb.xmin, bb.xmax, bb.ymin, bb.ymax });

            W.Do(() => GlobalSingleton.setCameraTarget(new EVector3D(120800, 199400, 0)));
            W.Answer();
            Assert.True(W.Wait(() =>
            {
                W.ContextItem(lib, "Explore nearest image").PerformClick();
                return W.Recent.LastOrDefault()?.EndsWith("img2.jpg") == true;
            }), string.Join(" / ", W.Recent));
        }

        [Fact] // J60: the series' "Save charts" draws its photos onto the project's one chart series, a PNG a chart in the folder
               // asked for: here the one chart that a terrain model's "Create charts..." makes on its file (1 m cells, over photos 0
               // and 1 but not 2). Each photo's colour lies where its world file puts it on the chart (by the chart's world file),
               // nothing between them.
        public void SaveChartsDrawsThePhotosOntoTheCharts()
        {
            var lib = Series.Value;
            string xyz = Path.Combine(Dir(), "chart.xyz");
            File.WriteAllText(xyz, "1000.5 1986.5 10\n1119.5 1986.5 10\n1000.5 2001.5 10\n1119.5 2001.5 10\n");
            var s = W.Dtm("charted", xyz);
            W.Answer("Charts for each file");
            W.Context(s, "Create charts...");
            W.Until(() => DM.getSelectables<ChartSeries>().FirstOrDefault(c => c.getSelectables<Chart>().Count == 1));

            string target = Dir();
            W.Answer("OK");
            W.Context(lib, "Save charts");
            var folder = W.Dialog<Alvetro.Utils.SelectFolderDialog>();
            W.Do(() => { All(folder).OfType<System.Windows.Forms.TextBox>().First().Text = target; Click(folder, "OK"); });
            W.Message("Charts saved");
            string png = Assert.Single(Directory.GetFiles(target, "*.png"));
            var wf = File.ReadAllLines(Path.ChangeExtension(png, ".pgw")).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            using (var b = new Bitmap(png))
            {
                Color At(double e, double n) => b.GetPixel((int)Math.Floor((e - wf[4]) / wf[0] + 0.5), (int)Math.Floor((n - wf[5]) / wf[3] + 0.5));
                for (int i = 0; i < 2; i++)
                    Assert.True(Near(At(1000 + 100 * i + 8, 1994), i), "photo " + i + ": " + At(1000 + 100 * i + 8, 1994));
                Assert.Equal(0, At(1050, 1994).A);
            }
        }

        [Fact] // J60: "indeximagefolder" (log window) indexes a folder of georeferenced photos into the active terrain model's
               // layer of the name given: each photo's colour in the layer's finest tiles where its world file puts it, nothing
               // between them, and the layer offered as the model's colour mode.
        public void IndexImageFolderPaintsThePhotosIntoTheModelsLayer()
        {
            string d = Photos();
            string xyz = Path.Combine(Dir(), "seabed.xyz");
            File.WriteAllText(xyz, string.Join("\n", Enumerable.Range(0, 16).Select(i => (1000 + i % 4) + ".5 " + (1990 + i / 4) + ".5 10.0")) + "\n");
            var s = W.Dtm("seabed", xyz);
            W.Form.BeginInvoke(new Action(() => W.Command("indeximagefolder"))); // its settings form is modal
            W.Fill("Index image folder", ("Image folder", d), ("Layer name", "photos"));
            var mode = W.Until(() => s.getColorMode("photos"), 120);
            var tiles = new TileDB(s.tree.db, (int)mode.GetType().GetField("surfaceid").GetValue(mode), 5);

            Color At(double e, double n) => W.Do(() =>
            {
                double size = tiles.tilesize_m;
                int tx = (int)Math.Floor(e / size), ty = (int)Math.Floor(n / size);
                int[] rgb = tiles.loadMap(tx, ty, 32);
                if (rgb == null) return Color.Empty;
                int res = (int)Math.Sqrt(rgb.Length);
                return Color.FromArgb(rgb[(int)((e - tx * size) / size * res) + (int)((n - ty * size) / size * res) * res]);
            });
            for (int i = 0; i < 3; i++)
            {
                Assert.True(Near(At(1000 + 100 * i + 8, 1994), i), "photo " + i + ": " + At(1000 + 100 * i + 8, 1994));
            }
            Assert.Equal(0, At(1050, 1994).A);
        }
    }
}
