using System.Linq;
using NaviModel;
using Alvetro.Common.MGeometry;
using NaviModel.Runline;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsE
{
    // G36: runline files loaded as a drop loads them behind its LoadRunline check (the refusal itself is JobsD's), and
    // the runline tools of a line's context (hidden by the General feature check, run as their click runs them).
    public class RunlineTests
    {
        [Fact]
        public void RlnAndRlxFilesBecomeRunlinesWithTheirPointsAndAnEmptyFileAddsNothing()
        {
            string dir = Dir();
            string rln = Steps.File(dir, "Survey.rln", "\"L1\"\n1000.0,2000.0,0.0\n1100.0,2000.0,0.1\n1100.0,2100.0,0.2\n\"L2\"\n1000.0,2050.0,0.0\n1200.0,2050.0,0.2\n");
            string rlx = Steps.File(dir, "Route.rlx", "\"R1\"; 65; 0; \"Meter\"\n2000; 3000; 2200; 3000; 0; 0.2; 0; 1; 64\n2200; 3000; 2200; 3100; 0.2; 0.3; 0; 1; 64\n");
            string empty = Steps.File(dir, "Empty.rln", "");
            var loaded = Steps.LoadRunlines(rln, rlx, empty);
            Assert.Equal(2, loaded.Count);
            var lines = W.Do(() => loaded.SelectMany(c => c.getSelectables<NMRunline>()).ToList());
            Assert.Equal(new[] { "L1", "L2", "R1" }, W.Do(() => lines.Select(l => l.EModel.Name).ToArray()));
            Assert.Equal(new[] { (1000.0, 2000.0, 0.0), (1100.0, 2000.0, 0.1), (1100.0, 2100.0, 0.2) }, Steps.Points(lines[0]));
            Assert.Equal(new[] { (1000.0, 2050.0, 0.0), (1200.0, 2050.0, 0.2) }, Steps.Points(lines[1]));
            Assert.Equal(new[] { (2000.0, 3000.0, 0.0), (2200.0, 3000.0, 0.2), (2200.0, 3100.0, 0.3) }, Steps.Points(lines[2]));
        }

        // A runline folder's "Refresh" reads its file again: the file's lines update the folder's lines in their order.
        [Fact]
        public void RefreshReadsTheFileAgainIntoTheLinesInTheirOrder()
        {
            string rln = Steps.File(Dir(), "Reload.rln", "\"A\"\n7000.0,8000.0,0.0\n7100.0,8000.0,0.1\n\"B\"\n7000.0,8100.0,0.0\n7100.0,8100.0,0.1\n");
            var c = Steps.LoadRunlines(rln).Single();
            System.IO.File.WriteAllText(rln, "\"A2\"\n7000.0,8200.0,0.0\n7100.0,8200.0,0.1\n\"B2\"\n7000.0,8300.0,0.0\n7100.0,8300.0,0.1\n");
            W.Context(c, "Refresh");
            Assert.True(W.Wait(() => c.getSelectables<NMRunline>().Any(l => l.EModel.Name == "B2")));
            var lines = W.Do(() => c.getSelectables<NMRunline>().ToList());
            Assert.Equal(new[] { "A2", "B2" }, W.Do(() => lines.Select(l => l.EModel.Name).ToArray()));
            Assert.Equal(new[] { 8200.0, 8300.0 }, lines.Select(l => Steps.Points(l)[0].y));
        }

        // "Create Parallel Lines..." (1 left, 1 right, 25 m apart) puts a line 25 m to each side; "Create Perpendicular
        // Lines..." (40 m wide, every 100 m) puts 40 m cross lines across it every 100 m from its start (0, 100, 200 m
        // of 300 m: Geometry.CreatePerpendicularLines stops before the end).
        [Fact]
        public void ParallelAndCrossLinesLieAtTheOffsetsGiven()
        {
            string rlx = Steps.File(Dir(), "Ref.rlx", "\"P1\"; 65; 0; \"Meter\"\n5000; 6000; 5300; 6000; 0; 0.3; 0; 1; 64\n");
            var container = Steps.LoadRunlines(rlx).Single();
            var line = W.Do(() => container.getSelectables<NMRunline>().Single());

            var parallel = W.Action(line, "Line", "Create Parallel Lines...");
            Assert.False(parallel.IsVisible);
            W.Click(parallel);
            W.Fill("Create parallel lines", ("Lines to the left", "1"), ("Lines to the right", "1"), ("Line Space", "25"));
            Assert.True(W.Wait(() => container.getSelectables<NMRunline>().Count == 3));
            var lines = W.Do(() => container.getSelectables<NMRunline>().ToList());
            Assert.Same(line, lines[1]);
            foreach (var (l, y) in new[] { (lines[0], 6025.0), (lines[2], 5975.0) })
                Assert.Equal(new[] { (5000.0, y), (5300.0, y) }, Steps.Points(l).Select(p => (System.Math.Round(p.x, 6), System.Math.Round(p.y, 6))));

            W.Click(W.Action(line, "Line", "Create Perpendicular Lines..."));
            W.Fill("Create Cross Lines", ("Width of cross lines", "40"), ("Distance between cross lines", "100"));
            Assert.True(W.Wait(() => container.getSelectables<NMRunline>().Count(l => l.TypeIsCrossLine()) == 3));
            var cross = W.Do(() => container.getSelectables<NMRunline>().Where(l => l.TypeIsCrossLine()).ToList());
            for (int i = 0; i < 3; i++)
            {
                var p = Steps.Points(cross[i]);
                Assert.All(p, q => Assert.Equal(5000.0 + 100 * i, q.x, 6));
                Assert.Equal(40.0, System.Math.Abs(p[1].y - p[0].y), 6);
                Assert.Equal(6000.0, (p[0].y + p[1].y) / 2, 6);
            }
        }

        // A boundary's "Clip Lines to Boundary..." cuts a runline that crosses it at its edges; "Extend Lines to
        // Boundary..." carries a runline inside it out to its edges. The form lists (and ticks) every line, the runline
        // folders too; the test ticks only the one line (the clip pairs its results with the ticked lines by index).
        [Fact]
        public void ClipAndExtendBringRunlinesToTheBoundarysEdges()
        {
            string dir = Dir();
            var c1 = Steps.LoadRunlines(Steps.File(dir, "Clip.rlx", "\"C1\"; 65; 0; \"Meter\"\n9000; 9000; 9400; 9000; 0; 0.4; 0; 1; 64\n")).Single();
            var e1 = Steps.LoadRunlines(Steps.File(dir, "Extend.rlx", "\"E1\"; 65; 0; \"Meter\"\n9150; 9050; 9250; 9050; 0; 0.1; 0; 1; 64\n")).Single();
            var box = new[] { (9100, 8900), (9300, 8900), (9300, 9100), (9100, 9100), (9100, 8900) }.Select(p => new EVector3D(p.Item1, p.Item2, 0)).ToList();
            W.Do(() => DM.addDigitizedLine(box, "Box"));
            var boundary = W.Do(() => DM.getSelectables<EDigitizedLine>().Last(l => l.EModel.Name == "Box"));
            NMRunline Line(NMRunlineContainer c) => W.Do(() => c.getSelectables<NMRunline>().Single());

            W.Click(W.Action(boundary, "Boundary", "Clip Lines to Boundary..."));
            Steps.Pick("Clip To Boundary", "Clip.rlx : C1");
            Assert.True(W.Wait(() => Line(c1).getPoints().First().x > 9050));
            Assert.Equal(new[] { (9100.0, 9000.0), (9300.0, 9000.0) }, Steps.Points(Line(c1)).Select(p => (System.Math.Round(p.x, 6), System.Math.Round(p.y, 6))));

            W.Click(W.Action(boundary, "Boundary", "Extend Lines to Boundary..."));
            Steps.Pick("Extend To Boundary", "Extend.rlx : E1");
            Assert.True(W.Wait(() => Line(e1).getPoints().First().x < 9140));
            var e = Steps.Points(Line(e1));
            Assert.Equal((9100.0, 9050.0), (System.Math.Round(e.First().x, 6), System.Math.Round(e.First().y, 6)));
            Assert.Equal((9300.0, 9050.0), (System.Math.Round(e.Last().x, 6), System.Math.Round(e.Last().y, 6)));
        }
    }
}
