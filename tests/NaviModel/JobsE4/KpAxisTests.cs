using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using NaviModel;
using NaviModel.Runline;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsE4
{
    // E33: the KP axis window (workspace key kpaxis) and a dropped .ckr file of custom strips. The drop stops at its
    // LoadKpAxisObject feature; behind it the file's strips are made from two polylines' KP ranges along the KP line.
    public class KpAxisTests
    {
        const double E0 = JobsC.Steps.E0, N0 = JobsC.Steps.N0;

        /// <summary>A polyline (.pol, "x y z" lines) loaded as its drop loads it behind its LoadDisplayLine check.</summary>
        static GeneralPolyline Polyline(string name, double e0, double e1) => W.Do(() =>
        {
            var fn = JobsD.Jobs.File(name + ".pol", $"{E0 + e0} {N0} -10\n{E0 + e1} {N0} -10\n");
            var p = new GeneralPolyline();
            p.LoadNow(fn);
            p.addToProject();
            p.EModel.Name = name;
            return p;
        });

        [Fact]
        public void E33_KpAxisWindowShowsAndACkrFileMakesItsStripsFromThePolylinesRanges()
        {
            var window = W.Do(() => W.Form._KpAxisWindow);
            bool shown = W.Do(() => window.Visible);
            W.Menu("kpaxis");
            Assert.True(W.Wait(() => window.Visible != shown));
            if (shown)
                W.Menu("kpaxis");
            Assert.True(W.Wait(() => window.Visible));

            // The KP line: a runline 1 km east from (E0, N0).
            var rlx = JobsE.Steps.File(Dir(), "Kp.rlx", $"\"K1\"; 65; 0; \"Meter\"\n{E0}; {N0}; {E0 + 1000}; {N0}; 0; 1; 0; 1; 64\n");
            var runline = W.Do(() => JobsE.Steps.LoadRunlines(rlx).Single().getSelectables<NMRunline>().Single());
            W.Do(() => DM.SetKpProvider(runline));
            Polyline("Exposed", 0, 600);
            Polyline("Survey", 400, 1000);

            var ckr = JobsD.Jobs.File("Ranges.ckr", "Both;Exposed;Survey;Intersect;-65536\nEither;Exposed;Survey;Union;-16776961\nOdd;Exposed;Survey;NoSuchRule;0\n");
            W.Answer();
            W.Drop(ckr);
            W.Until(() => W.Recent.FirstOrDefault(m => m.StartsWith("Missing Program Feature") && m.Contains("\nLoadKpAxisObject\n")));
            W.Do(() => new KpAxis().LoadFile(ckr));

            var strips = W.Do(() => ((IEnumerable)typeof(KpAxisStripsPanel).GetField("customStrips", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window.kpAxisStripsPanel1))
                .Cast<KpAxisStripsPanel.CustomStrip>().ToDictionary(s => s.sName, s => s.ranges.Select(r => (System.Math.Round(r.kp0, 6), System.Math.Round(r.kp1, 6))).ToArray()));
            Assert.Equal(new[] { "Both", "Either" }, strips.Keys.OrderBy(k => k));
            Assert.Equal(new[] { (0.4, 0.6) }, strips["Both"]);
            Assert.Equal(new[] { (0.0, 1.0) }, strips["Either"]);
            Assert.Equal(new[] { "Both", "Either" }, W.Do(() => DM.getSelectables<CustomKpAxisRange>().Select(r => r.EModel.Name).OrderBy(n => n).ToArray()));
        }
    }
}
