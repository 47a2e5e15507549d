using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Event;
using NaviModel.FindGapsNS;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsC.Steps;

namespace Tests.JobsC
{
    // Job C20: features found in a terrain model of 12 x 12 cells at about 20 m (tilted by 1 cm a column and 1 mm a
    // row, so the deepest sounding is the north-east corner's 20.121 m), with no soundings in the 2 x 2 cells from
    // (3, 3) and a 2 x 2 bump from (8, 8) up to 19 m and 18.5 m at (9, 9).
    public class FeatureTests
    {
        static readonly Lazy<DBSurvey> Rocky = new Lazy<DBSurvey>(() => W.Dtm("rocky", Xyz("rocky", 0, 12, 12, (i, j) =>
            i >= 3 && i <= 4 && j >= 3 && j <= 4 ? double.NaN
            : i >= 8 && i <= 9 && j >= 8 && j <= 9 ? (i == 9 && j == 9 ? 18.5 : 19)
            : 20 + 0.01 * i + 0.001 * j)));

        static List<T> Events<T>(string collection) where T : Event =>
            W.Do(() => DM.getSelectables<T>().Where(e => e.getParent<EventCollection>()?.EModel.Name == collection).ToList());

        // "Identify DTM gap events..." after its EventFindGaps check (FindGaps.onFindGapsOkClick, what its settings
        // window's OK runs): the hole is one gap event of 4 cells, and the summary counts 140 good cells of 144.
        [Fact]
        public void C20_TheGapLeftInTheModelIsFoundAsOneEventOfFourCells()
        {
            var s = Rocky.Value;
            W.Answer("OK");
            Call(typeof(FindGaps), "onFindGapsOkClick", new FindGaps.Settings { sur = s });
            string m = W.Message("Gaps");
            Assert.Contains("Total cells: 144\n", m.Replace("\r", ""));
            Assert.Contains("Fail cells (count): 4\n", m.Replace("\r", ""));
            Assert.Contains("Total events: 1\n", m.Replace("\r", ""));
            var gap = Events<PolygonEvent>("rocky - DTM QC").Single();
            Assert.Equal(4, W.Do(() => gap.Area), 3);
            Assert.InRange(W.Do(() => gap.Location_m.x), E0 + 3, E0 + 5);
            Assert.InRange(W.Do(() => gap.Location_m.y), N0 + 3, N0 + 5);
        }

        // The same on a flat 8 x 8 cell model at 20 m with the 2 x 2 hole from (3, 3): its "- DTM QC.xyz" export lists
        // the 4 gap cells at their centres, at the 20 m depth around them.
        [Fact]
        public void C20_TheGapCellsAreExportedAtTheirCentresAndDepth()
        {
            var s = W.Dtm("holed", Xyz("holed", 0, 8, 8, (i, j) => i >= 3 && i <= 4 && j >= 3 && j <= 4 ? double.NaN : 20));
            W.Answer("OK");
            Call(typeof(FindGaps), "onFindGapsOkClick", new FindGaps.Settings { sur = s });
            W.Message("Gaps");
            var xyz = File.ReadAllLines(Path.Combine(W.Do(() => DM.ExportPath), "holed - DTM QC.xyz"))
                .Select(l => l.Split(' ').Take(3).Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToList();
            Assert.Equal(4, xyz.Count);
            Assert.Equal(new[] { E0 + 3.5, E0 + 4.5 }, xyz.Select(p => p[0]).Distinct().OrderBy(x => x));
            Assert.Equal(new[] { N0 + 3.5, N0 + 4.5 }, xyz.Select(p => p[1]).Distinct().OrderBy(y => y));
            Assert.Equal(new[] { 20.0 }, xyz.Select(p => p[2]).Distinct());
        }

        // "Identify DTM rock events..." on a model of 14 x 14 cells at 20 m with a 4 x 4 cell bump up to 17 m and 16.5 m
        // at (6, 6), within a boundary 2 cells inside its edge (picked in the settings window; the edge itself is steep
        // to the rock finder): OK finds one rock, topped at (6, 6), 3.5 m high, of the bump's volume, 15 x 3 + 3.5 m³.
        [Fact]
        public void C20_TheBumpIsFoundAsARockOfItsVolume()
        {
            var s = W.Dtm("bump", Xyz("bump", 0, 14, 14, (i, j) => i == 6 && j == 6 ? 16.5 : i >= 5 && i <= 8 && j >= 5 && j <= 8 ? 17 : 20));
            var line = Line("Inside", (2.2, 2.2), (11.8, 2.2), (11.8, 11.8), (2.2, 11.8), (2.2, 2.2));
            W.Answer();
            W.Context(s, "Identify DTM rock events...");
            var f = W.Settings("Rocks");
            W.Do(() =>
            {
                ((FindRocksUI.SettingsUI)typeof(SelroNor.AutoForm).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).boundary = line;
                ((Button)f.AcceptButton).PerformClick();
            });
            var rock = W.Until(() => Events<PolygonEvent>("DTM Rocks").SingleOrDefault(), 120);
            Assert.Equal(new[] { E0 + 6.5, N0 + 6.5, 16.5 }, W.Do(() => new[] { rock.Location_m.x, rock.Location_m.y, rock.Location_m.z }));
            Assert.Equal(3.5, W.Do(() => rock.Height), 6);
            Assert.Equal(48.5, W.Do(() => rock.Volume), 6);
        }

        // The model's "Identify min/max z..." is an area tool; a boundary line given to it (AreaTool.buttonClick, what
        // its window's boundary button runs) makes waypoints at the shallowest and deepest soundings inside.
        [Fact]
        public void C20_MinMaxMarksTheShallowestAndDeepestSoundings()
        {
            var s = Rocky.Value;
            W.Context(s, "Identify min/max z...");
            var tool = W.Until(() => DM.getInputListener() as AreaTool);
            var area = new List<List<EVector3D>> { new List<EVector3D> { new EVector3D(E0, N0, 0), new EVector3D(E0 + 12, N0, 0), new EVector3D(E0 + 12, N0 + 12, 0), new EVector3D(E0, N0 + 12, 0) } };
            Call(tool, "buttonClick", area);
            var min = W.Until(() => DM.getSelectables<Waypoint>().FirstOrDefault(p => p.EModel.Name == "Shallowest"));
            var max = W.Until(() => DM.getSelectables<Waypoint>().FirstOrDefault(p => p.EModel.Name == "Deepest"));
            Assert.Equal(new[] { E0 + 9.5, N0 + 9.5, 18.5 }, W.Do(() => new[] { min.Position.x, min.Position.y, min.Position.z }));
            Assert.Equal(new[] { E0 + 11.5, N0 + 11.5, 20.121 }, W.Do(() => new[] { max.Position.x, max.Position.y, max.Position.z }));
        }

        // The same tool given a line of two points has no area: it says so and marks nothing.
        [Fact]
        public void C20_MinMaxOnALineWithoutAreaIsRefused()
        {
            var s = Rocky.Value;
            W.Context(s, "Identify min/max z...");
            var tool = W.Until(() => DM.getInputListener() as AreaTool);
            W.Answer();
            int n = W.Do(() => DM.getSelectables<Waypoint>().Count);
            Call(tool, "buttonClick", new List<List<EVector3D>> { new List<EVector3D> { new EVector3D(E0, N0, 0), new EVector3D(E0 + 5, N0, 0) } });
            Assert.StartsWith("Select Boundary: Boundary had less than 3 points", W.Message("Select Boundary"));
            Assert.Equal(n, W.Do(() => DM.getSelectables<Waypoint>().Count));
            W.Do(() => tool.CloseTool());
        }

        // "S-CAN Score" (DM.onScanScore) needs the SCAN feature, which the licence table does not grant: it says so and
        // starts no area tool (nmcli's scanscore runs further: tests/NaviModel/Nmcli).
        [Fact]
        public void C20_ScanScoreStopsAtItsFeatureCheck()
        {
            W.Do(() => DM.SetSurvey(Rocky.Value));
            W.Answer();
            W.Do(() => DM.onScanScore());
            Assert.Contains("\nSCAN\n", W.Message("Missing Program Feature"));
            Assert.Null(W.Do(() => DM.getInputListener()));
        }
    }
}
