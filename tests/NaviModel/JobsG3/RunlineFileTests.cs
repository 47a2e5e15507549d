using System;
using System.Linq;
using NaviModel.Runline;
using Tests.NaviModelProgram;
using Xunit;
using E = Tests.JobsE.Steps;

namespace Tests.JobsG3
{
    // G36: the runline readers JobsE's .rln/.rlx test leaves: .flf, .poi and the project's own .rlxp as a drop loads
    // them behind its LoadRunline check, and a VisualSoft sail line (.csv) through the Runlines folder's import item.
    public class RunlineFileTests
    {
        static double R(double v) => Math.Round(v, 6);

        static void OnCircle((double x, double y, double kp)[] arc, double cx, double cy, double r) =>
            Assert.All(arc, p => Assert.Equal(r, Math.Sqrt((p.x - cx) * (p.x - cx) + (p.y - cy) * (p.y - cy)), 6));

        [Fact]
        public void FlfPoiRlxpAndSailLineCsvFilesBecomeRunlines()
        {
            var w = MainWindow.Checked;
            string dir = MainWindow.Dir(), head = string.Concat(Enumerable.Repeat(new string('#', 80) + "\n", 6));
            // FLF: the data after six heading rules; KPs in metres (iKPUnits 0) become km.
            string flf = E.File(dir, "Route.flf", head + "Line.szName F1\nLine.iKPUnits 0\n1000.0 2000.0 -10.0 0 0\n1100.0 2000.0 -11.0 100 0\n1100.0 2100.0 -12.0 200 0\n");
            // POI: a straight from (3000, 4000) to (3100, 4000), then a left turn (CIR) of radius 100 round (3100, 4100) to (3200, 4100).
            string poi = E.File(dir, "Turn.poi", "# TDC4gis\nPOI\n3000 4000\n3100 4000\nCIR\n3100 4000\n3200 4100\n3100 4100\n");
            var loaded = E.LoadRunlines(flf, poi);
            var lines = w.Do(() => loaded.Select(c => c.getSelectables<NMRunline>().Single()).ToList());
            Assert.Equal("F1", w.Do(() => lines[0].EModel.Name));
            Assert.Equal(new[] { (1000.0, 2000.0, 0.0), (1100.0, 2000.0, 0.1), (1100.0, 2100.0, 0.2) }, E.Points(lines[0]));
            var turn = E.Points(lines[1]);
            Assert.Equal(new[] { (3000.0, 4000.0, 0.0), (3100.0, 4000.0, 0.1) }, turn.Take(2));
            OnCircle(turn.Skip(1).ToArray(), 3100, 4100, 100);
            Assert.Equal((3200.0, 4100.0, R(0.1 + Math.PI / 20)), (R(turn.Last().x), R(turn.Last().y), R(turn.Last().kp)));

            // The project's save of a runline file (behind its feature check) writes .rlxp: the lines and their properties.
            MainWindow.Property(lines[0], "Run in", "30");
            string rlxp = System.IO.Path.Combine(dir, "Saved.rlxp");
            Assert.True(w.Do(() => loaded[0].SaveRLX4(rlxp)));
            var back = w.Do(() => E.LoadRunlines(rlxp).Single().getSelectables<NMRunline>().Single());
            Assert.Equal(("F1", 30.0), w.Do(() => (back.EModel.Name, back.Runin_m)));
            Assert.Equal(E.Points(lines[0]), E.Points(back));

            // A sail line: type 0 rows are waypoints; a type 1 (left turn) row gives the arc's end, the next row its centre.
            string csv = E.File(dir, "Sail.csv", "Type,Easting,Northing,KP\n0,5000.0,6000.0,0.000\n0,5200.0,6000.0,0.200\n1,5300.0,6100.0,0.357\n0,5200.0,6100.0,0.357\n0,5300.0,6300.0,0.557\n");
            w.Answer();
            w.Context(w.Do(() => MainWindow.DM.GetRunlineManager(true)), "Import VisualSoft Sail Line");
            w.FileDialog(csv);
            var sail = w.Until(() => MainWindow.DM.getSelectables<NMRunlineContainer>().FirstOrDefault(c => c.EModel.Name == "Sail"));
            var s = E.Points(w.Do(() => sail.getSelectables<NMRunline>().Single()));
            Assert.Equal(new[] { (5000.0, 6000.0, 0.0), (5200.0, 6000.0, 0.2) }, s.Take(2));
            OnCircle(s.Skip(1).Take(s.Length - 2).ToArray(), 5200, 6100, 100);
            Assert.Equal((5300.0, 6300.0, 0.557), (R(s.Last().x), R(s.Last().y), R(s.Last().kp)));
        }
    }
}
