using System.Linq;
using NaviModel;
using NaviModel.ProjectTree;
using System;
using System.Globalization;
using Alvetro.Utils;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG.Steps;
using static Tests.JobsD.Jobs;

namespace Tests.JobsG
{
    // G43: dropped bar sweep lines (.bsl: x1 y1 x2 y2 depth per line) go to depth folders of a new project; "Save Unions
    // (.shp)" writes one polygon per depth, the union of its areas, with its depth and area.
    public class BarSweepTests
    {
        [Fact]
        public void SweepAreasGoToDepthFoldersAndTheirUnionsToAShapeFile()
        {
            string Strip(double x1, double x2, double y1, double z) =>
                string.Concat(new[] { 0, 50, 100 }.Select(d => $"{x1} {y1 + d} {x2} {y1 + d} {z}\n"));
            W.Drop(File("A.bsl", Strip(0, 20, 0, 5)), File("B.bsl", Strip(10, 30, 0, 5)), File("C.bsl", Strip(100, 110, 0, 7)));
            var project = W.Until(() => DM.getSelectables<BarSweepManager>().FirstOrDefault(x => x.getSelectables<SweepDepthFolder>().Sum(f => f.m_Children.Count) == 3));
            var folders = W.Do(() => project.getSelectables<SweepDepthFolder>().Select(f => (f.depth_cm, f.m_Children.Count)).ToList());
            Assert.Equal(new[] { (500, 2), (700, 1) }, folders);

            string shp = System.IO.Path.Combine(Dir(), "unions.shp");
            W.Answer("OK");
            W.Context(project, "Save Unions (.shp)...");
            W.FileDialog(shp);
            W.Message("Save Unions (*.shp)");
            // Read back with the program's own shape reader.
            var sf = new ShapeFile();
            sf.load(shp);
            Assert.Empty(sf.errors);
            var names = sf.attributes.head.getFieldNames().ToList();
            double F(int r, string n) => double.Parse(sf.attributes.records[r].fields[names.IndexOf(n)], CultureInfo.InvariantCulture);
            Assert.Equal(new[] { (-5.0, 3000.0), (-7.0, 1000.0) }, new[] { 0, 1 }.Select(r => (F(r, "Z_VALUE"), Math.Round(F(r, "Area"), 3))));
            Assert.Equal(new[] { 1, 1 }, sf.m_vItems.Cast<ShapeFile.PolygonType>().Select(p => p.parts.Count));
        }

        // A .bsl without a line of five numbers gives an empty area (depth 0), dropped beside a strip.
        [Fact]
        public void SweepFileWithoutLinesGivesAnEmptyArea()
        {
            W.Answer();
            W.Drop(File("Strip6.bsl", "0 0 20 0 6\n0 50 20 50 6\n"), File("Header.bsl", "x1 y1 x2 y2 depth\n"));
            var project = W.Until(() => DM.getSelectables<BarSweepManager>().FirstOrDefault(x => x.getSelectables<SweepDepthFolder>().Any(f => f.depth_cm == 0)));
            var folders = W.Do(() => project.getSelectables<SweepDepthFolder>().Where(f => f.depth_cm == 0 || f.depth_cm == 600).Select(f => (f.depth_cm, f.m_Children.Count)).ToList());
            Assert.Equal(new[] { (0, 1), (600, 1) }, folders);
        }
    }
}
