using System.IO;
using System.Linq;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG2.Steps;
using C = Tests.JobsC.Steps;

namespace Tests.JobsG2
{
    // G40: "routeplanner" lays a cable route along a host line (the one digitised line, asked for) on the active DTM,
    // one node a metre; its free spans (where the catenary leaves the seabed's centre line) and the route export.
    // The question names the line only while it is the project's one digitised line: the runner takes the classes by
    // name, and this folder's other line (TrencherTests) comes later.
    public class RouteTests
    {
        [Fact]
        public void RoutePlannerLaysTheCableAlongItsHostLineAndExportsItsFreeSpansAndRoute()
        {
            // A flat seabed at -10 m, 40 m long, with a trench 6 m deep across it from x 15 to 25; the host line along it.
            W.Dtm("route", C.Xyz("seabed", 0, 40, 6, (i, j) => i >= 15 && i < 25 ? -16 : -10));
            C.Line("Host", (2.5, 3.5), (20.5, 3.5), (38.5, 3.5));
            int Routes() => W.Do(() => DM.getSelectables<NMRoute>().Count);

            // The planner's own check: Cancel at its host-line question adds no route.
            W.Answer("Cancel");
            W.Command("routeplanner");
            Assert.Contains("Use Host as host line?", W.Message("Route planner"));
            Assert.Equal(0, Routes());

            W.Answer("Yes");
            W.Command("routeplanner");
            var route = W.Until(() => DM.getSelectables<NMRoute>().FirstOrDefault(r => r._route != null));
            Assert.Equal(36, route._route.dal2d.Last(), 6);
            Assert.Equal(3, route._route.numOriginalPoints);

            string dir = Dir();
            W.Answer("OK");
            W.Context(route, "Export free spans...");
            W.Fill("Export free spans", ("Name", "spans"), ("Folder", dir));
            W.Message("Export free spans");
            // Two spans, mirror images: from the seabed at -10 m down to the trench floor at -16 m, and back up.
            var spans = Table(Path.Combine(dir, "spans.fs")).Skip(1).Select(r => r.Skip(5).Select(D).ToArray()).ToArray();
            Assert.Equal(2, spans.Length);
            Assert.Equal((-10.0, -16.0), (spans[0][4], spans[0][7]));
            Assert.Equal((-16.0, -10.0), (spans[1][4], spans[1][7]));
            Assert.All(spans, s => Assert.Equal((6200003.5, 6200003.5), (s[3], s[6])));
            Assert.InRange(spans[0][5], 500000 + 15, 500000 + 25);
            Assert.InRange(spans[1][2], 500000 + 15, 500000 + 25);
            Assert.Equal(spans[0][0], spans[1][0], 1);
            Assert.All(spans, s => Assert.InRange(s[1], 0.2, 6));

            // The route export: one row a node (evenly spaced, 39 over 36 m), the cable on the host line, the DTM under it
            // and the free span there (DTM minus cable).
            W.Context(route, "Export route...");
            W.Fill("Export Route", ("Name", "cable"), ("Folder", dir));
            W.Message("Export route");
            var rows = Table(Path.Combine(dir, "cable.cab")).Skip(1).Select(r => r.Take(13).Select(D).ToArray()).ToArray();
            Assert.Equal(39, rows.Length);
            for (int i = 0; i < rows.Length; i++)
            {
                Assert.Equal(0.036 * i / 38, rows[i][0], 3);
                Assert.Equal((System.Math.Round(500002.5 + 36.0 * i / 38, 2), 6200003.5), (rows[i][2], rows[i][3]));
                Assert.Equal(rows[i][11] - rows[i][4], rows[i][12], 2);
            }
            Assert.Equal((-10.0, -16.0, -10.0), (rows[0][11], rows[19][11], rows[38][11]));
        }

        [Fact]
        public void RouteKeepsItsDryAndWetCableWeightsThroughSaveAndLoad()
        {
            // Each weight has its own key in the route's file, so neither takes the other's value when read back.
            string fn = Path.Combine(Dir(), "weights.route");
            var route = W.Do(() => new NMRoute());
            Property(route, "Cable weight dry", 90.0);
            Property(route, "Cable weight wet", 30.0);
            var cp = typeof(NMRoute).GetField("cp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var loaded = W.Do(() =>
            {
                var r = new NMRoute();
                Assert.True(Alvetro.Common.ESerializer.ESerializer.Save(fn, route, true) && Alvetro.Common.ESerializer.ESerializer.Load(fn, r, DM));
                return cp.GetValue(r);
            });
            double Kg(string field) => (double)loaded.GetType().GetField(field).GetValue(loaded);
            Assert.Equal((90.0, 30.0), (Kg("cableWeightDry"), Kg("cableWeightWet")));
        }
    }
}
