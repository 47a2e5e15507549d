using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG2.Steps;
using C = Tests.JobsC.Steps;

namespace Tests.JobsG2
{
    // G40: "corridorcoverage" samples the DTM across a corridor along a runline, one cross profile a cell, and logs how
    // much of the runline has full coverage and where it falls below, then graphs it.
    public class CorridorTests
    {
        [Fact]
        public void CorridorCoverageLogsTheShareOfTheRunlineCoveredByTheDtm()
        {
            // 40 m of 1 m cells, 6 m wide; from x 10 to 20 the northern half (3 m) has no soundings.
            W.Dtm("corridor", C.Xyz("swath", 200, 40, 6, (i, j) => i >= 10 && i < 20 && j >= 3 ? double.NaN : -20));
            var dir = Dir();
            Tests.JobsE.Steps.LoadRunlines(Tests.JobsE.Steps.File(dir, "Corridor.rln",
                $"\"C1\"\n{C.E0 + 200:F1},{C.N0 + 3:F1},0.0\n{C.E0 + 220:F1},{C.N0 + 3:F1},0.0\n{C.E0 + 240:F1},{C.N0 + 3:F1},0.0\n"));

            W.Command("clear");
            W.Form.BeginInvoke(new Action(() => DM.OnLogWindowUserCommand("corridorcoverage")));
            // The form's own check: a width of 0 is refused ("Value must be > 0") and the form stays.
            W.Fill("Corridor Coverage", ("Corridor width", "0"));
            Thread.Sleep(500);
            Assert.True(W.Do(() => Application.OpenForms.OfType<SelroNor.AutoForm>().Any(f => f.Visible && f.Text == "Corridor Coverage")));
            W.Fill("Corridor Coverage", ("Corridor width", "6"));
            Assert.True(W.Wait(() => W.Log().Contains("[CorridorCoverage] added"), 60));
            // Logged twice: over the whole runline (41 samples, the last beyond the DTM), then trimmed to the data (40):
            // 30 of them fully covered; the 10 from x 10 to 19 (9 m around KP 0.0145) at 50 %.
            var log = W.Log();
            var trimmed = log.Substring(log.LastIndexOf("Coverage analysis"));
            Assert.Contains("73.2% of the range has 100% coverage", log);
            Assert.Contains("from KP 0.000 to KP 0.039", trimmed);
            Assert.Contains("75.0% of the range has 100% coverage", trimmed);
            Assert.Contains("Ranges below 80% coverage (1): KP 0.015 (9.000 m)", trimmed);
            Assert.Contains("Ranges below 50% coverage (0)", trimmed);
            // Then its graph: the graphs offered ("Coverage") taken, the views get the corridor's "Coverage" graph.
            W.Pick("Coverage");
            W.Until(() => DM.GetViews().getSelectables<NaviModel.HostedGraphViewNode>().FirstOrDefault(v => v.EModel.Name == "Coverage"));
        }
    }
}
