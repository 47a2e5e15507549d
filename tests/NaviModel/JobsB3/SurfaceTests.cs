using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB3
{
    // Job C18: a terrain model's "Surfaces" menu: new stock surfaces, a surface from an equation over others,
    // interpolated and smoothed surfaces, and a copy of the model at another cell size.
    public class SurfaceTests
    {
        /// <summary>Picks the rows of the list window with this caption (ticked) and presses OK.</summary>
        static void Tick(string caption, params string[] rows)
        {
            var list = W.Until(() => Application.OpenForms.OfType<ListSelectWindow>().FirstOrDefault(f => f.Visible && f.Text == caption));
            W.Do(() =>
            {
                foreach (ListViewItem i in list.getListSelectControl().listView1.Items)
                    i.Checked = rows.Contains(i.Text);
                ((Button)list.AcceptButton).PerformClick();
            });
        }

        // Two files of 4 x 4 soundings on the same cells, at 10 m and 14 m: "New surface(s)..." adds the Minimum and
        // Maximum surfaces, "Add From Other Surfaces..." their difference under the letters its window names, and
        // "Remove surface(s)..." takes the Maximum away again.
        [Fact]
        public void C18_NewSurfacesAndASurfaceFromTheirEquation()
        {
            var d = Dir();
            var s = W.Dtm("pair", Xyz(Path.Combine(d, "low.xyz"), E0, N0, 4, (i, j) => 10), Xyz(Path.Combine(d, "high.xyz"), E0, N0, 4, (i, j) => 14));
            W.Answer();
            W.Context(s, "Surfaces", "New surface(s)...");
            Tick("New surface(s)", "Minimum", "Maximum");
            Assert.True(W.Wait(() => s.getSurfaces().Contains("Maximum") && s.getSurfaces().Contains("Minimum"), 60));
            Assert.Equal(new[] { 1000.0, 1400, 1200 }, new[] { "Minimum", "Maximum", "Average" }.Select(x => Z(s, x, 1.5, 2.5)));

            W.Context(s, "Surfaces", "Add From Other Surfaces...");
            var f = W.Settings("New Surface Name");
            string letters = W.Do(() => All(f).OfType<Label>().First(l => l.Text.Contains("= Maximum")).Text);
            string Letter(string name) => Regex.Match(letters, @"(\w) = " + name + "\n").Groups[1].Value;
            W.Fill("New Surface Name", ("Equation", Letter("Maximum") + "-" + Letter("Minimum")), ("Surface Name", "Spread"));
            Assert.True(W.Wait(() => s.getSurfaces().Contains("Spread"), 60));
            Assert.Equal(400, Z(s, "Spread", 0.5, 3.5), 0);

            W.Context(s, "Surfaces", "Remove surface(s)...");
            Tick("Remove surface(s)", "Maximum");
            Assert.True(W.Wait(() => !s.getSurfaces().Contains("Maximum"), 60));
            Assert.Contains("Minimum", W.Do(() => s.getSurfaces()));
        }

        // A model of 7 x 7 soundings on the plane 10 + column / 10 m, with a 40 m spike at (5, 1) and no soundings in
        // the cells (2..3, 3): "Add Interpolated..." fills the gap near the plane, "Add Smooth..." pulls the spike down and
    // its neighbour up, and keeps the plane where the spike does not reach.
        [Fact]
        public void C18_InterpolatedSurfaceFillsTheGapAndSmoothedSurfaceLowersTheSpike()
        {
            var f = Path.Combine(Dir(), "gap.xyz");
            File.WriteAllLines(f, File.ReadAllLines(Xyz(f, E0, N0, 7, (i, j) => i == 5 && j == 1 ? 40 : 10 + i / 10.0))
                .Where(l => !(l.Contains($"{E0 + 2.5:F2} {N0 + 3.5:F2} ") || l.Contains($"{E0 + 3.5:F2} {N0 + 3.5:F2} "))));
            var s = W.Dtm("gap", f);
            Assert.Equal(int.MinValue, Z(s, "Average", 2.5, 3.5));
            W.Answer();
            W.Context(s, "Surfaces", "Add Interpolated...");
            W.Fill("Interpolate Surface", ("Reach (cells)", "2"));
            Assert.True(W.Wait(() => s.getSurfaces().Contains("Average Interpolated"), 60));
            // inverse-distance weights: near the plane's 10.2 m and 10.3 m
            Assert.InRange(Z(s, "Average Interpolated", 2.5, 3.5), 1015, 1025);
            Assert.InRange(Z(s, "Average Interpolated", 3.5, 3.5), 1025, 1035);

            W.Context(s, "Surfaces", "Add Smooth...");
            W.Fill("Smooth Surface", ("Source surface", "Average"), ("Reach (cells)", "1"), ("New surface", "Smoothed"));
            Assert.True(W.Wait(() => s.getSurfaces().Contains("Smoothed"), 60));
            Assert.Equal(4000, Z(s, "Average", 5.5, 1.5), 0);
            Assert.InRange(Z(s, "Smoothed", 5.5, 1.5), 1100, 3500);
            Assert.InRange(Z(s, "Smoothed", 4.5, 1.5), 1050, 2000);
            Assert.InRange(Z(s, "Smoothed", 1.5, 5.5), 1009, 1010); // truncated to whole cm
        }

        // A model of 16 x 6 soundings whose columns alternate between 10 m and 11 m, and a line along its rows:
        // "Add Interpolated Along Line..." (the line given in its window, as its "..." button picks it) smooths along
        // the line, so the alternation evens out near 10.5 m, while the source surface keeps it.
        [Fact]
        public void C18_InterpolatedAlongLineSmoothsAlongTheLine()
        {
            var s = W.Dtm("ripple", JobsC.Steps.Xyz("ripple", 0, 16, 6, (i, j) => 10 + i % 2));
            var line = JobsC.Steps.Line("Axis", (0.5, 3.5), (15.5, 3.5));
            W.Answer();
            W.Context(s, "Surfaces", "Add Interpolated Along Line...");
            var f = W.Settings("Create Interpolated Along Line...");
            W.Do(() => ((CreateMapAlongLineSettings)JobsP2.Steps.Host(f)).line = line);
            W.Fill("Create Interpolated Along Line...", ("Source surface", "Average"), ("New surface", "Along"));
            Assert.True(W.Wait(() => s.getSurfaces().Contains("Along"), 60));
            Assert.Equal(new[] { 1000.0, 1100 }, new[] { Z(s, "Average", 6.5, 3.5), Z(s, "Average", 7.5, 3.5) });
            Assert.InRange(Z(s, "Along", 6.5, 3.5), 1030, 1070);
            Assert.InRange(Z(s, "Along", 7.5, 3.5), 1030, 1070);
        }

        // A model of 8 x 11 soundings on the plane 10 + column / 10 m with no soundings in the cells (3..4, 5), and a line
        // along row 5: "Add Interpolated Values Under Line" with one polynomial fills the gap near the plane in the
        // surface it names (its second pass reads that surface once the first has made it).
        [Fact]
        public void C18_InterpolatedValuesUnderLineWithOnePolynomialFillsTheGap()
        {
            var s = W.Dtm("void", JobsC.Steps.Xyz("void", 0, 8, 11, (i, j) => j == 5 && (i == 3 || i == 4) ? double.NaN : 10 + i / 10.0));
            var line = JobsC.Steps.Line("Crack", (0.5, 5.5), (7.5, 5.5));
            W.Answer();
            W.Context(s, "Surfaces", "Add Interpolated Values Under Line");
            var f = W.Settings("Void Filling In DTM");
            W.Do(() =>
            {
                ((CrackFillingInDTM)JobsP2.Steps.Host(f)).line = line;
                All(f).SkipWhile(c => c.Text != "Use multiple polynomials").OfType<CheckBox>().First().Checked = false;
            });
            W.Fill("Void Filling In DTM", ("Width of void corridor under line", "2"), ("Target Name", "Filled"));
            Assert.True(W.Wait(() => s.getSurfaces().Contains("Filled") && GlobalSingleton.CmdManager.queueSize() == 0, 60));
            Assert.Equal(int.MinValue, Z(s, "Average", 3.5, 5.5));
            Assert.InRange(Z(s, "Filled", 3.5, 5.5), 1015, 1035);
            Assert.InRange(Z(s, "Filled", 4.5, 5.5), 1025, 1045);
        }

        // "Change Cell Size..." from 1 m to 2 m (after its warning) writes a new model beside the old one, drops it into
        // the project in its place, and each of its cells averages the four soundings under it.
        [Fact]
        public void C18_ChangeCellSizeMakesAModelOfTheNewCellsAverages()
        {
            var s = W.Dtm("fine", Xyz(Path.Combine(Dir(), "fine.xyz"), E0, N0, 4, (i, j) => 10 + i + 4 * j));
            string db = W.Do(() => s.tree.db.FileName);
            W.Answer("OK", "Load DTM");
            W.Context(s, "Surfaces", "Change Cell Size...");
            var box = W.Dialog<EditBoxDialog>();
            W.Do(() => { box.UserInputText = "2"; ((Button)box.AcceptButton).PerformClick(); });
            var t = W.Until(() => DM.GetSurveyManager(true).getSelectables<DBSurvey>().FirstOrDefault(x => Path.GetFileNameWithoutExtension(x.tree?.db?.FileName ?? "") == "fine_200"), 120);
            Assert.Equal(Path.GetDirectoryName(db), Path.GetDirectoryName(W.Do(() => t.tree.db.FileName)));
            Assert.Equal(200, W.Do(() => t.GetCellsize()));
            Assert.True(W.Wait(() => !DM.GetSurveyManager(true).getSelectables<DBSurvey>().Contains(s)));
            // cells (0..1, 0..1): 10, 11, 14, 15; cells (2..3, 2..3): 20, 21, 24, 25.
            Assert.Equal(1250, W.Do(() => t.GetDTMZ((E0 + 1) * 100, (N0 + 1) * 100)), 0);
            Assert.Equal(2250, W.Do(() => t.GetDTMZ((E0 + 3) * 100, (N0 + 3) * 100)), 0);
        }
    }
}
