using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Alvetro.Common.MGeometry;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB
{
    // Jobs C: the terrain model's context menu in the project tree.
    public class ModelMenuJobTests
    {
        [Fact]
        public void C18_TheModelsBeamCountCountsTheSoundingsOfBothFiles()
        {
            W.Context(Dtm.Value, "Statistics", "Beam count entire model");
            Assert.Equal("Beam count entire model: Beams: 128\nAccepted: 128\nDeleted: 0\nFiles: 2", W.Message("Beam count entire model"));
        }

        // The transponder colour mode's sight lines over the model: the shadow lines of a link are the stretches where it
        // runs deeper than the seabed. Here a link from 9 m to 11 m deep over a seabed 10 m deep (cm): its last two points.
        [Fact]
        public void C18_ASightLinesShadowIsWhereTheLinkRunsBelowTheSeabed()
        {
            var seabed = Enumerable.Range(0, 5).Select(i => new EVector3D(i * 100, 0, 1000)).ToList();
            var link = new List<double> { 900, 950, 1000, 1050, 1100 };
            var split = typeof(NaviModel.SightLines).GetNestedType("SightLine", BindingFlags.NonPublic)
                .GetMethod("splitIntoShadowLines", BindingFlags.NonPublic | BindingFlags.Static);
            var shadows = (List<List<EVector3D>>)split.Invoke(null, new object[] { seabed, link });
            Assert.Equal(new[] { 300.0, 400.0 }, shadows.Single().Select(p => p.x));
        }

        [Fact]
        public void C23_TheModelsEsriGridHoldsItsDepthsAtTheirNodes()
        {
            var s = Dtm.Value;
            W.Answer("OK");
            W.Context(s, "Export", "ESRI grid (*.asc)...");
            W.Fill("ESRI Grid(s)");
            string fn = W.Message("Export ESRI grid(s)").Substring("Export ESRI grid(s): ".Length);
            var lines = File.ReadAllLines(fn);
            double H(int i) => double.Parse(lines[i].Split(' ').Last(), CultureInfo.InvariantCulture);
            int rows = (int)H(1);
            double xll = H(2), yll = H(3), cell = H(4);
            string Z(double e, double n) => lines[6 + rows - 1 - (int)System.Math.Round((n - yll) / cell)].Split(' ')[(int)System.Math.Round((e - xll) / cell)];
            // Nodes lie on the model's cell corners from its south-west corner (E0, N0): between a's columns 3 and 4
            // (13 and 14 m), on the seam of a (17 m) and b (30 m), and inside b.
            Assert.Equal(new[] { 17, 9, E0, N0, 1 }, new[] { H(0), H(1), xll, yll, cell });
            Assert.Equal("13.5", Z(E0 + 4, N0 + 3));
            Assert.Equal("23.5", Z(E0 + 8, N0 + 3));
            Assert.Equal("30", Z(E0 + 12, N0 + 6));
        }
    }
}
