using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.DTM.Maps;
using NaviModel;
using NaviModel.ProjectTree;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsC.Steps;

namespace Tests.JobsC
{
    // Job C19: difference models and volumes of two overlapping terrain models, a (8 x 8 cells at 10 m) and b (8 x 8
    // cells at 13 m, from a's fifth column): they overlap in 4 x 8 cells, where b lies 3 m below a.
    public class VolumeTests
    {
        static readonly Lazy<(DBSurvey a, DBSurvey b)> Models = new Lazy<(DBSurvey, DBSurvey)>(() =>
            (W.Dtm("a", Xyz("a", 0, 8, 8, (i, j) => 10)), W.Dtm("b", Xyz("b", 4, 8, 8, (i, j) => 13))));

        // The DTM folder's "DTM calculation..." (DM.onCreateDifferenceModel): its window offers two Average surfaces,
        // a's and b's are picked; the new model, saved where the dialog says and loaded, holds a - b where both have
        // soundings, nothing elsewhere.
        [Fact]
        public void C19_TheDifferenceModelHoldsTheDepthDifferenceWhereTheModelsOverlap()
        {
            var (a, b) = Models.Value;
            W.Answer("Load DTM");
            W.Context(W.Do(() => DM.GetSurveyManager(true)), "DTM calculation...");
            var f = W.Dialog<DifferenceModelForm>();
            Assert.True(W.Do(() => new[] { "Survey 1", "Survey 2" }.All(n => ((ComboBox)f.Controls.Find(n, true)[0]).SelectedItem != null)));
            W.Do(() =>
            {
                foreach (var (box, s) in new[] { ("Survey 1", a), ("Survey 2", b) })
                {
                    var c = (ComboBox)f.Controls.Find(box, true)[0];
                    c.SelectedItem = c.Items.Cast<DBSurvey.DBGeo>().First(g => g.sur == s && g.geo.name() == "Average");
                }
                ((Button)f.AcceptButton).PerformClick();
            });
            Assert.Equal(new[] { a, b }, W.Do(() => new[] { f.db1.sur, f.db2.sur }));
            string fn = Path.Combine(Dir(), "ab.db");
            W.FileDialog(fn);
            var d = W.Until(() => DM.getSelectables<DBSurvey>().FirstOrDefault(s => s.tree?.db?.FileName == fn), 120);
            Assert.Equal(-300, W.Do(() => d.GetDTMZ((E0 + 5.5) * 100, (N0 + 2.5) * 100)), 0);
            Assert.Equal(-300, W.Do(() => d.GetDTMZ((E0 + 7.5) * 100, (N0 + 7.5) * 100)), 0);
            Assert.Equal(int.MinValue, W.Do(() => d.GetDTMZ((E0 + 1.5) * 100, (N0 + 2.5) * 100)));
        }

        // The DTM folder's bulk exports of its models: "Export ESRI grids..." writes a grid of each (a's nodes at 10 m,
        // b's at 13 m), "Export georeferenced images..." an image of each (a pixel a cell, and its world file), "Export
        // Mega fau..." merged over a and b one .fau holding a point for each 1 m cell of the two (12 x 8 cells, 24
        // bytes a point).
        [Fact]
        public void C19_TheDtmFoldersExportsWriteEachModel()
        {
            var (a, b) = Models.Value;
            var folder = W.Do(() => DM.GetSurveyManager(false));
            string dir = Dir();
            W.Answer("OK");
            W.Context(folder, "Export ESRI grids...");
            W.Fill("ESRI Grid(s)", ("Folder", dir));
            W.Message("Export ESRI grid(s)");
            foreach (var (name, e, z) in new[] { ("a", E0, "10"), ("b", E0 + 4, "13") })
            {
                var lines = File.ReadAllLines(Path.Combine(dir, name + ".asc"));
                Assert.Equal(new[] { "ncols 9", "nrows 9", FormattableString.Invariant($"xllcenter {e}") }, lines.Take(3));
                Assert.All(lines.Skip(6), l => Assert.Equal(Enumerable.Repeat(z, 9), l.Split(' ')));
            }

            W.Answer("OK");
            W.Context(folder, "Export georeferenced images...");
            W.Fill("Georeferenced Image(s)", ("Folder", dir));
            W.Message("Save georeferenced image(s)");
            foreach (var name in new[] { "a", "b" })
            {
                using (var image = System.Drawing.Image.FromFile(Path.Combine(dir, name + ".png")))
                    Assert.Equal((8, 8), (image.Width, image.Height));
                Assert.True(File.Exists(Path.Combine(dir, name + ".pgw")));
            }

            W.Answer("Merge to one");
            W.Context(folder, "Export Mega fau...");
            var list = W.Dialog<Alvetro.Utils.ListSelectWindow>();
            W.Do(() =>
            {
                foreach (ListViewItem i in list.getListSelectControl().listView1.Items)
                    i.Checked = i.Text == "a" || i.Text == "b";
                list.DialogResult = DialogResult.OK;
            });
            W.Fill("Export mega fau", ("Cell size", "1"), ("Folder", dir));
            Assert.Contains("96 points exported", W.Message("Mega fau export"));
            Assert.Equal(96 * 24, new FileInfo(Path.Combine(dir, "DTMs.fau")).Length);
        }

        // (The boundary comes from latitudes and longitudes, to about a millimetre.) The volume report's calculation (GenerateVolumeReport.Report, after its VolumeCalculation check): between a's
        // Average and b's inside a 2 x 4 m boundary in the overlap, b lies 3 m below a over 8 m²: 24 m³, nothing above.
        [Fact]
        public void C19_TheVolumeBetweenTheModelsInABoundaryIsTheBoxBetweenThem()
        {
            var (a, b) = Models.Value;
            var line = Line("Box", (5, 2), (7, 2), (7, 6), (5, 6), (5, 2));
            var report = Type("NaviModel.GenerateVolumeReport");
            var boundary = Call(report, "getBoundary", line);
            DBSurvey.DBGeo Average(DBSurvey s) => W.Do(() => new DBSurvey.DBGeo(s, GeometryMapDisplayer.getDisplayers(s.tree.db).First(g => g.name() == "Average")));
            var r = (VolumeReportResult)Call(report, "GetVolDifInfo", W.Do(() => new VolumeReportOptions()), Average(a), Average(b), boundary, null, new VolumeReportResult());
            Assert.Equal(24, r.vAbove, 1);
            Assert.Equal(8, r.aAbove, 1);
            Assert.Equal(0, r.vBelow + r.aBelow);
        }

        // The newer volume report's calculation (GenerateVolumeReport2.Report: newMethodQ) of a model against itself, the
        // model one 64 m tile (E0 - 32 .. E0 + 32, N0 .. N0 + 64) at 10 m, inside a 2 x 4 m boundary in the tile: only the
        // tile's samples inside the boundary count, 8 m² of equal depth.
        [Fact]
        public void C19_TheVolumeCalculationCountsOnlyTheSamplesInTheBoundary()
        {
            string fn = Path.Combine(Dir(), "flat.db");
            var db = new CaltaTec.NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), fn, 100, 64, 100);
            CaltaTec.NaviModelBaseDBTools.createTilePyramid(new System.Collections.Generic.List<int[]> { Enumerable.Repeat(1000, 64 * 64).ToArray() }, "depth.map",
                new System.Collections.Generic.List<int[]> { new[] { 7812, 96875, 32 } }, db, null);
            var r = W.Do(() =>
            {
                var s = DBSurvey.InitExisting(fn);
                var dtm = Activator.CreateInstance(Type("NaviModel.DTMSurface"), s, GeometryMapDisplayer.getDisplayers(s.tree.db).First(g => g.name() == "Average"));
                var box = new Alvetro.Common.MGeometry.EPolygon2D(new[] { (1, 2), (3, 2), (3, 6), (1, 6), (1, 2) }
                    .Select(p => new Alvetro.Common.MGeometry.EVector2D((E0 + p.Item1) * 100, (N0 + p.Item2) * 100)).ToList());
                var q = Activator.CreateInstance(Type("NaviModel.newMethodQ"), dtm, dtm, box);
                return (VolumeReportResult)q.GetType().GetMethod("execute").Invoke(q, new object[] { false, null });
            });
            Assert.Equal(8, r.aEqual, 1);
            Assert.Equal(0, r.aAbove + r.aBelow);
        }

        // The boundary's "Calculate Volume..." needs VolumeCalculation, which the licence table does not grant: the
        // action says so and calculates nothing.
        [Fact]
        public void C19_VolumeInABoundaryStopsAtItsFeatureCheck()
        {
            var line = Line("Fence", (1, 1), (3, 1), (3, 3), (1, 1));
            W.Answer();
            var pcp = W.Do(() => new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, line));
            W.Do(() => { line.getPolylineCollection(pcp); pcp.onCalculateVolumeInBoundary(); });
            Assert.Contains("\nVolumeCalculation\n", W.Message("Missing Program Feature"));
            Assert.DoesNotContain(W.Recent, m => m.StartsWith("Calculate Volume") || m.StartsWith("Volume"));
        }
    }
}
