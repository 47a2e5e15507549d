using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG2.Steps;
using C = Tests.JobsC.Steps;

namespace Tests.JobsG2
{
    // G40: "trencher" adds the trenching route; with a reference line (picked through its property grid's "Reference line"
    // row) it drapes the trencher's footprint along the line about every metre on the active DTM: on a seabed sloping
    // up to the north by 1 in 10, heading east, the vehicle rolls atan(0.1) and does not pitch; "Export route..."
    // writes distance, position, depth, heading, roll and pitch a point.
    public class TrencherTests
    {
        [Fact]
        public void TrencherDrapesAlongItsReferenceLineAndExportsTheRoute()
        {
            W.Dtm("trench", C.Xyz("slope", 100, 30, 12, (i, j) => -10 + 0.1 * j));
            var line = C.Line("Trench", (105, 6), (115, 6), (125, 6));
            W.Command("trencher");
            var tr = W.Until(() => DM.GetManager<TrenchingRoute>(false));
            // The "Reference line" row's button lists the project's lines: "Trench" picked.
            W.RowButton(tr, "Reference line");
            W.Pick(line.GetLabel());
            Assert.True(W.Wait(() => tr.route.routePoints.Count > 0, 60));

            string txt = Path.Combine(Dir(), "trench.txt");
            W.Answer("OK");
            W.Context(tr, "Export route...");
            W.FileDialog(txt);
            W.Message("Save Route");
            var rows = Table(txt).Skip(1).Select(r => r.Select(D).ToArray()).ToArray();
            Assert.Equal(22, rows.Length);
            Assert.Equal((C.E0 + 105, C.E0 + 125), (rows[0][1], rows[21][1]));
            double roll = Math.Atan(0.1) * 180 / Math.PI;
            foreach (var r in rows)
            {
                Assert.Equal((r[1] - C.E0 - 105) / 1000, r[0], 3);
                Assert.Equal(C.N0 + 6, r[2]);
                // The seabed under the line is at -10 + 0.1 x 5.5 (the cells' centres lie half a metre in).
                Assert.InRange(r[3], -9.5, -9.4);
                Assert.Equal(90, r[4], 1);
                // The starboard (south) side is the lower one: a negative roll (the drape turns the vehicle in 0.5 degree steps).
                Assert.InRange(r[5], -roll - 0.5, -roll + 0.5);
                Assert.InRange(r[6], -0.5, 0.5);
            }
        }
    }
}
