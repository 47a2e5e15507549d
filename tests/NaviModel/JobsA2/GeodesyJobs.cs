using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;
using static Alvetro.Utils.AlvetroIO.AlvetroOnline;

namespace Tests.JobsA2
{
    // F. Geodesy, in the main window behind the licence check.
    public class GeodesyJobs
    {
        // F35: the log command gpggaconvert asks for a log of GPGGA sentences and writes "<file>alvetro" beside it: one
        // position packet a sentence that its pattern reads, sorted by time, E/N in the project's projection, Z = -depth.
        // The fields are degrees and minutes packed together (ddmm.m, dddmm.m): a sentence "lat 6000.0, lon 00900.0" lands
        // at lon 9, lat 60; S and W make the latitude and longitude negative.
        [Fact]
        public void F35_GpggaConvertWritesThePositionsSortedByTime()
        {
            var w = MainWindow.Instance;
            w.Command("utm 32 n");
            string fn = Path.Combine(MainWindow.Dir(), "nav.log");
            File.WriteAllText(fn, "$GPGGA,120002.000,6000.0,N,00900.0,E,1,08,0.9,25.5,M,46.9,M,,0007*47\n" +
                "$GPGGA,120001.000,0000.0,N,00900.0,E,1,08,0.9,12.0,M,46.9,M,,0003*41\n" +
                "$GPGGA,120003.000,6000.0,S,00900.0,W,1,08,0.9,30.0,M,46.9,M,,0009*40\n");
            w.Form.BeginInvoke(new Action(() => MainWindow.DM.OnLogWindowUserCommand("gpggaconvert")));
            w.FileDialog(fn);
            string text = w.Until(() => File.Exists(fn + "alvetro") && new FileInfo(fn + "alvetro").Length > 0 ? File.ReadAllText(fn + "alvetro") : null);
            var p = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => new onlinePacket(l.Trim())).ToList();
            double V(int i, string k) => double.Parse(p[i].getValue(k), CultureInfo.InvariantCulture);
            Assert.Equal(3, p.Count);
            Assert.Equal(new[] { 500000, 0, -12.0 }, new[] { V(0, "E"), V(0, "N"), V(0, "Z") }.Select(v => Math.Round(v, 1)));
            Assert.Equal(new[] { 500000, 6651411.2, -25.5 }, new[] { V(1, "E"), V(1, "N"), V(1, "Z") }.Select(v => Math.Round(v, 1)));
            var sw = w.Do(() => MainWindow.DM.GetGeodesy().LonLat2EN_m(new Alvetro.Common.MGeometry.EVector2D(-9, -60)));
            Assert.Equal(new[] { Math.Round(sw.x, 1), Math.Round(sw.y, 1), -30.0 }, new[] { V(2, "E"), V(2, "N"), V(2, "Z") }.Select(v => Math.Round(v, 1)));
            Assert.Equal(new[] { "3", "7", "9" }, p.Select(x => x.getValue("O")));
        }

        // F34: a user's drop asks, per import, for the source's units and Z convention (Options' "Ask user"): the model
        // made from the dropped survey file takes them. Here the project is in US survey feet, which the question
        // offers, and heights: the file's feet become metres and its heights depths.
        [Fact]
        public void F34_AUserDropAsksForTheSourceUnitsAndTheModelTakesThem()
        {
            var w = MainWindow.Instance;
            var options = GlobalSingleton.NaviModelOptions.GetGeneralSettings();
            var before = options.srcImportOptions;
            options.srcImportOptions = NaviModelOptions.GeneralSettings.sourceImportOptions.AskUser;
            try
            {
                w.Command("setusfeet");
                string fn = Path.Combine(MainWindow.Dir(), "Feet.xyz");
                var s = new StringBuilder();
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        s.AppendFormat(CultureInfo.InvariantCulture, "{0:F1} {1:F1} {2:F1}\n", 1000.0 + 10 * i, 2000.0 + 10 * j, 10.0 + i);
                File.WriteAllText(fn, s.ToString());
                w.Answer("Create DTM", "No, create a new model");
                w.Form.BeginInvoke(new Action(() => MainWindow.DM.OnDragDrop(new[] { fn }, true)));
                w.Fill("Specify Source Info");
                w.NewModel("Feet", "10");
                var dtm = w.Model("Feet", 1);
                var box = w.Until(() => { var b = dtm.GetBoundingBox(); return b != null && b.IsValid ? b : null; }, 120);
                const double ft = 1200.0 / 3937;
                // The model's cells (10 ft) cover the points, in metres; Z turns sign (the question's "Height" convention).
                Assert.InRange(1000 * ft - box.xmin / 100, 0, 10 * ft);
                Assert.InRange(box.xmax / 100 - 1030 * ft, 0, 10 * ft);
                Assert.InRange(2000 * ft - box.ymin / 100, 0, 10 * ft);
                Assert.InRange(box.ymax / 100 - 2030 * ft, 0, 10 * ft);
                Assert.Equal(-13 * ft, box.zmin / 100, 6);
                Assert.Equal(-10 * ft, box.zmax / 100, 6);
            }
            finally
            {
                options.srcImportOptions = before;
                w.Command("setmetric");
            }
        }
    }
}
