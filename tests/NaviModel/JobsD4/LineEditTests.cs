using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD4
{
    // D27 "Modify" and "Split line" of a digitized line, checked on the vertices the line holds afterwards.
    public class LineEditTests
    {
        static void AssertPoints((double e, double n, double z)[] expected, EDigitizedLine line)
        {
            var p = Steps.Points(line);
            Assert.Equal(expected.Length, p.Length);
            for (int i = 0; i < p.Length; i++)
            {
                Assert.Equal(expected[i].e, p[i].e, 6);
                Assert.Equal(expected[i].n, p[i].n, 6);
                Assert.Equal(expected[i].z, p[i].z, 6);
            }
        }

        static bool Refused(MainWindow w, string feature) =>
            w.Wait(() => w.Recent.Any(m => m.StartsWith("Missing Program Feature:") && m.Contains("\n" + feature + "\n")));

        // "Rotate..." (its item hidden with LineOffsetXyz, the action itself has no check): 90 degrees around the first
        // point turns the line clockwise about it, z kept.
        [Fact]
        public void RotateTurnsTheLineClockwiseAboutItsFirstPoint()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Rotated", (0, 0, -5), (100, 0, -6), (100, 50, -7));
            w.Click(w.Action(line, "Modify", "Rotate..."));
            MainWindow.Instance.Fill("Rotate", ("Rotate [deg]", "90"));
            Assert.True(w.Wait(() => Steps.Points(line)[1].n < -1), string.Join(" / ", w.Recent));
            AssertPoints(new[] { (0.0, 0.0, -5.0), (0.0, -100.0, -6.0), (50.0, -100.0, -7.0) }, line);
        }

        // "Split line" (the line's own menu) splits at the picked point: with none picked it says so; at point 2 with
        // "Split line" both parts keep that point, the second part a new line "<name> (2)".
        [Fact]
        public void SplitLineSplitsAtThePickedPoint()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Cut", (0, 0, 1), (10, 0, 2), (20, 5, 3), (30, 0, 4));
            w.Answer();
            w.Context(line, "Split line");
            Assert.Equal("Split line: Can not split at end points", w.Message("Split line"));

            w.Do(() => line.SetCurrentPoint(2));
            w.Answer("Split line");
            w.Context(line, "Split line");
            var second = w.Until(() => MainWindow.DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == "Cut (2)"));
            AssertPoints(new[] { (0.0, 0.0, 1.0), (10.0, 0.0, 2.0), (20.0, 5.0, 3.0) }, line);
            AssertPoints(new[] { (20.0, 5.0, 3.0), (30.0, 0.0, 4.0) }, second);
        }

        // "Smooth..." stops at LineSmooth; behind it the program opens the Smooth window (SmoothForm.OpenInstance), whose
        // OK (one pass, X Y Z) puts each inner vertex at the mean of itself and its neighbours, the ends kept.
        [Fact]
        public void SmoothAveragesEachInnerVertexWithItsNeighbours()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Wavy", (0, 0, 0), (100, 30, -3), (200, 0, -9), (300, 30, -6));
            w.Answer();
            w.Click(w.Action(line, "Modify", "Smooth..."));
            Assert.True(Refused(w, "LineSmooth"), string.Join(" / ", w.Recent));

            w.Do(() => SmoothForm.OpenInstance(line));
            MainWindow.Instance.Fill("Smooth", ("Smooth X", "true"), ("Smooth Y", "true"), ("Smooth Z", "true"), ("Number of passes", "1"));
            Assert.True(w.Wait(() => Steps.Points(line)[1].n < 20), string.Join(" / ", w.Recent));
            AssertPoints(new[] { (0.0, 0.0, 0.0), (100.0, 10.0, -4.0), (200.0, 20.0, -6.0), (300.0, 30.0, -6.0) }, line);
        }

        // "Offset XYZ..." and "Scale XYZ..." stop at LineOffsetXyz / LineScaleXyz; behind the scale check (and Flip Z's)
        // the program calls doScaleXYZ, which multiplies each coordinate by its axis' factor.
        [Fact]
        public void ScaleMultipliesEachAxisBehindItsCheck()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Scaled", (0, 0, -10), (100, 50, -20));
            w.Answer();
            w.Click(w.Action(line, "Modify", "Offset XYZ..."));
            Assert.True(Refused(w, "LineOffsetXyz"), string.Join(" / ", w.Recent));
            w.Click(w.Action(line, "Modify", "Scale XYZ..."));
            Assert.True(Refused(w, "LineScaleXyz"), string.Join(" / ", w.Recent));

            w.Do(() => line.getPolylines().doScaleXYZ(1, 2, -0.5));
            AssertPoints(new[] { (0.0, Steps.N0, 5.0), (100.0, 50 * 2 + Steps.N0, 10.0) }, line);
        }

        // "Simplify...", "Interpolate..." and "Split long segments..." (shown in the Modify menu) stop at their features;
        // behind them each sets the line to Geometry's result for the value asked and applies it: simplify (1 m) drops
        // the vertices 0.2 m off the straights, interpolate (50 m, originals kept) puts a vertex every 50 m, splitting
        // segments longer than 30 m halves each 50 m step.
        [Fact]
        public void SimplifyInterpolateAndSplitSegmentsBehindTheirChecks()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Bend", (0, 0, 0), (100, 0.2, 0), (200, 0, 0), (200.2, 50, 0), (200, 100, 0));
            foreach (var (item, feature) in new[] { ("Simplify...", "LineSimplyfy"), ("Interpolate...", "LineInterpolate"), ("Split long segments...", "LineSplitLongSegment") })
            {
                w.Answer();
                w.Context(line, "Modify", item);
                Assert.True(Refused(w, feature), item + ": " + string.Join(" / ", w.Recent));
            }

            void Apply(Func<List<EVector3D>, List<EVector3D>> f)
            {
                var pcp = w.Do(() => line.getPolylines());
                MainWindow.Call(pcp, "setPointLists", w.Do(() => pcp.vv_m.Select(f).ToList()));
                w.Do(() => pcp.applyChanges(line));
            }
            Apply(v => Geometry.SimplifyPolyline(v, 1));
            AssertPoints(new[] { (0.0, 0.0, 0.0), (200.0, 0.0, 0.0), (200.0, 100.0, 0.0) }, line);
            Apply(v => Geometry.interpolatePolyline(v, 50, true, false));
            AssertPoints(new[] { 0, 50, 100, 150, 200 }.Select(e => (e + 0.0, 0.0, 0.0)).Concat(new[] { (200.0, 50.0, 0.0), (200.0, 100.0, 0.0) }).ToArray(), line);
            Apply(v => Geometry.splitLongSegments(v, 30));
            AssertPoints(Enumerable.Range(0, 9).Select(i => (25.0 * i, 0.0, 0.0)).Concat(Enumerable.Range(1, 4).Select(i => (200.0, 25.0 * i, 0.0))).ToArray(), line);
        }

        // "Drape to surface..." (its item hidden with LineDrapeToTerrain, doDrapeToTerrain has no check) needs a survey:
        // with none it says so. On a DTM sloping up to the north by 1 in 10 (made by a drop, "Create DTM") it asks the
        // distance above it (2 m) and sets each vertex's z to the seabed under it plus that upwards in the view's z
        // convention (the workspace's default is z down, so 2 m is taken off), x and y kept.
        [Fact]
        public void DrapePutsTheVerticesOnTheSurface()
        {
            var w = MainWindow.Instance;
            var line = Steps.Line("Draped", (5.5, 5.5, 0), (15.5, 15.5, 0), (25.5, 5.5, 0));
            w.Answer();
            w.Click(w.Action(line, "Modify", "Drape to surface..."));
            Assert.Equal("Drape to surface: No surveys in project!", w.Message("Drape to surface"));

            w.Dtm("drape", Tests.JobsC.Steps.Xyz("slope", 0, 30, 20, (i, j) => -10 + 0.1 * j));
            w.Click(w.Action(line, "Modify", "Drape to surface..."));
            var d = w.Dialog<Alvetro.Utils.EditBoxDialog>();
            w.Do(() => { d.userInputText.Text = "2"; d.AcceptButton.PerformClick(); });
            Assert.True(w.Wait(() => Steps.Points(line)[0].z != 0, 60), string.Join(" / ", w.Recent));
            double up = 2 * w.Do(() => GlobalSingleton.glp.Camera.GetUpDirection());
            AssertPoints(new[] { (5.5, 5.5, -9.5 + up), (15.5, 15.5, -8.5 + up), (25.5, 5.5, -9.5 + up) }, line);
        }

        // Drape where a vertex lies in a 10 m hole of a flat DTM at z -10 (1 km east of the other): the vertex is not
        // found on the first pass, so it is retried on coarser cells or filled from its neighbours, and gets the
        // seabed's depth like them instead of keeping its own z.
        [Fact]
        public void DrapeFillsAVertexOutsideTheSurfaceFromTheSeabed()
        {
            var w = MainWindow.Instance;
            w.Dtm("holed", Tests.JobsC.Steps.Xyz("holed", 1000, 30, 20, (i, j) => i >= 10 && i < 20 ? double.NaN : -10));
            var line = Steps.Line("DrapedOverHole", (1005.5, 5.5, 0), (1015.5, 5.5, 0), (1025.5, 5.5, 0));
            w.Answer();
            w.Click(w.Action(line, "Modify", "Drape to surface..."));
            var d = w.Dialog<Alvetro.Utils.EditBoxDialog>();
            w.Do(() => { d.userInputText.Text = "2"; d.AcceptButton.PerformClick(); });
            Assert.True(w.Wait(() => Steps.Points(line)[0].z != 0, 60), string.Join(" / ", w.Recent));
            double up = 2 * w.Do(() => GlobalSingleton.glp.Camera.GetUpDirection());
            AssertPoints(new[] { (1005.5, 5.5, -10 + up), (1015.5, 5.5, -10 + up), (1025.5, 5.5, -10 + up) }, line);
        }

        // A dropped cover line's burial check (run as the line loads) against the active model, a flat TIN at z 10 m (a
        // DTM's fast depths come from the tiles its view drew, and the map view draws none here): with the lines folder's
        // "Cover line warning" at 0.5 m, a line 0.3 m short of the surface's z is not marked, one 0.8 m short is.
        [Fact]
        public void ACoverLineIsMarkedOnlyBeyondTheFoldersTolerance()
        {
            var w = MainWindow.Instance;
            w.Answer("TIN model");
            w.Drop(Tests.JobsC.Steps.Xyz("flat", 40, 10, 10, (i, j) => 10));
            w.Until(() => MainWindow.DM.GetSurvey() is TinSurvey t && t.GetFastZ((Steps.E0 + 45) * 100, (Steps.N0 + 5) * 100) != int.MinValue ? t : null);
            var folder = w.Do(() => MainWindow.DM.GetDigitizedLineManager(true));
            MainWindow.Property(folder, "Cover line warning", "0.5");
            EDigitizedLine Cover(string name, double z)
            {
                string fn = System.IO.Path.Combine(MainWindow.Dir(), name + ".dig");
                System.IO.File.WriteAllText(fn, FormattableString.Invariant($"#Unit=m\n#Type=Cover\n{Steps.E0 + 42} {Steps.N0 + 5} {z}\n{Steps.E0 + 48} {Steps.N0 + 5} {z}\n"));
                w.Answer("Load Digitized Lines");
                w.Drop(fn);
                return w.Until(() => MainWindow.DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == name));
            }
            var (near, far) = (Cover("Near", 9.7), Cover("Far", 9.2));
            Assert.Empty(w.Do(() => near.m_vBadCover.ToList()));
            Assert.NotEmpty(w.Do(() => far.m_vBadCover.ToList()));
        }
    }
}
