using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Runline;
using Tests.NaviModelProgram;
using Xunit;
using E = Tests.JobsE.Steps;

namespace Tests.JobsG3
{
    // G36: a runline file's "Export to DP", a boundary's lawn mower pattern made as runlines, optimal parallel runlines.
    public class RunlineToolTests
    {
        // The line's run-in (50 m) and run-out (20 m), set in its properties, lie back along its first leg and on along
        // its last; the .rldp file holds them around the line's points, with KPs carried on past the ends.
        [Fact]
        public void DpExportWritesTheLineBetweenItsRunInAndRunOut()
        {
            var w = MainWindow.Checked;
            string dir = MainWindow.Dir(), rldp = Path.Combine(dir, "Dp.rldp");
            var c = E.LoadRunlines(E.File(dir, "Dp.rlx", "\"D1\"; 65; 0; \"Meter\"\n7000; 8000; 7100; 8000; 0; 0.1; 0; 1; 64\n7100; 8000; 7100; 8100; 0.1; 0.2; 0; 1; 64\n")).Single();
            var line = w.Do(() => c.getSelectables<NMRunline>().Single());
            MainWindow.Property(line, "Run in", "50");
            MainWindow.Property(line, "Run out", "20");
            Assert.True(w.Wait(() => line.RunOut.y > 8100));
            w.Answer();
            w.Context(c, "Export to DP");
            w.FileDialog(rldp);
            w.Message("File successfully saved");
            Assert.Equal(new[] { "\"D1\"", "6950.000,8000.000,-0.05000000", "7000.000,8000.000,0.00000000", "7100.000,8000.000,0.10000000",
                "7100.000,8100.000,0.20000000", "7100.000,8120.000,0.22000000" }, File.ReadAllLines(rldp));
        }

        /// <summary>
        /// A boundary line named name through the corners, and its "Create Lawn Mower Pattern..." form with the pattern
        /// split and output as runlines (default 10 m apart, heading north), once the pattern is worked out (four lines
        /// for a 40 m wide boundary): the settings and their form, to take with OK.
        /// </summary>
        internal static (NaviModel.LawnMowerLineSettings settings, SelroNor.AutoForm form) LawnMower(string name, params (double e, double n)[] corners)
        {
            var w = MainWindow.Checked;
            w.Do(() => MainWindow.DM.addDigitizedLine(corners.Select(p => new EVector3D(p.e, p.n, 0)).ToList(), name));
            var boundary = w.Do(() => MainWindow.DM.getSelectables<EDigitizedLine>().Last(l => l.EModel.Name == name));
            w.Click(w.Action(boundary, "Boundary", "Create Lawn Mower Pattern..."));
            var f = w.Settings("Create lawn mower pattern");
            // The pattern is worked out in the background after each change, as the form shows it; the test waits for it.
            var pattern = typeof(NaviModel.LawnMowerLineSettings).GetField("LawnMowerPatterns", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            int Count() => ((System.Collections.IList)pattern.GetValue(boundary.LawnMowerLineSettings)).Count;
            Assert.True(w.Wait(() => Count() == 1));
            w.Do(() => ((CheckBox)MainWindow.Row(f, "Split")).Checked = true);
            Assert.True(w.Wait(() => Count() == 4));
            w.Do(() => MainWindow.All(f).OfType<RadioButton>().First(r => r.Text == "Runline").Checked = true);
            return (w.Do(() => boundary.LawnMowerLineSettings), f);
        }

        // "Create Lawn Mower Pattern..." on a 40 m x 60 m boundary, split, output as runlines: four lines across the full
        // 60 m, 10 m apart, each the other way, named by their offset.
        [Fact]
        public void LawnMowerPatternBecomesRunlinesAcrossTheBoundary()
        {
            var w = MainWindow.Checked;
            int before = w.Do(() => MainWindow.DM.getSelectables<NMRunlineContainer>().Count);
            var (_, f) = LawnMower("Mow", (9000, 9000), (9040, 9000), (9040, 9060), (9000, 9060), (9000, 9000));
            w.Do(() => MainWindow.Click(f, "OK"));

            var c = w.Until(() => MainWindow.DM.getSelectables<NMRunlineContainer>().Skip(before).FirstOrDefault(x => x.getSelectables<NMRunline>().Count == 4));
            var lines = w.Do(() => c.getSelectables<NMRunline>());
            Assert.Equal(new[] { "10 m", "20 m", "30 m" }, w.Do(() => lines.Skip(1).Select(l => l.EModel.Name)));
            var p = lines.Select(l => E.Points(l)).ToList();
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(2, p[i].Length);
                Assert.Equal(p[0][0].x - 10 * i, p[i][0].x, 6);
                Assert.Equal(p[i][0].x, p[i][1].x, 6);
                Assert.Equal(i % 2 == 0 ? (9060.0, 9000.0) : (9000.0, 9060.0), (p[i][0].y, p[i][1].y));
            }
            Assert.InRange(p[3][0].x, 9000, 9010);
        }

        // Log command "makerunlines": the area named "boundary" (100 m x 80 m) over a flat DTM 10 m deep; with the form's
        // 90° swath from the surface, lines 20 m apart along the long side, the outer ones 10 m in. "Make Runlines"
        // writes them to the export folder's Lines.rln and drops it (stopping at LoadRunline).
        [Fact]
        public void MakeRunlinesSpacesLinesSoTheirSwathsMeet()
        {
            var w = MainWindow.Checked;
            const double E0 = 600000, N0 = 6300000;
            w.Dtm("flat", Tests.JobsB.Job.Xyz(Path.Combine(MainWindow.Dir(), "flat.xyz"), E0, N0, 100, (i, j) => 10));
            var box = new[] { (0, 0), (100, 0), (100, 80), (0, 80), (0, 0) }.Select(p => new EVector3D(E0 + p.Item1, N0 + p.Item2, 0)).ToList();
            w.Do(() => MainWindow.DM.addDigitizedLine(box, "boundary"));
            w.Answer();
            w.Command("makerunlines");
            var f = w.Settings("Optimal Runlines");
            // The form shows the lines once worked out (on the window's timer); ticking "Swaths" off and on again redraws it.
            var swaths = (CheckBox)MainWindow.Row(f, "Swaths");
            var b = w.Until(() =>
            {
                swaths.Checked = !swaths.Checked;
                swaths.Checked = !swaths.Checked;
                return MainWindow.All(f).OfType<Button>().FirstOrDefault(x => x.Text == "Make Runlines" && x.Enabled);
            }, 120);
            w.Do(() => b.PerformClick());
            Assert.True(w.Wait(() => w.Recent.Any(m => m.Contains("\nLoadRunline\n"))));
            var rln = File.ReadAllLines(Path.Combine(w.Do(() => MainWindow.DM.ExportPath), "Lines.rln"));
            Assert.Equal(new[] { "\"Line 01\"", "\"Line 02\"", "\"Line 03\"", "\"Line 04\"" }, rln.Where((l, i) => i % 3 == 0));
            var ends = rln.Where((l, i) => i % 3 != 0).Select(l => l.Split(' ').Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToList();
            for (int i = 0; i < 8; i++)
            {
                Assert.Equal((i % 2 == 0 ? E0 : E0 + 100, i % 2 == 0 ? 0 : 0.1), (ends[i][0], ends[i][2]));
                Assert.InRange(ends[i][1] - (N0 + 70 - 20 * (i / 2)), -0.2, 0.2);
            }
        }
    }
}
