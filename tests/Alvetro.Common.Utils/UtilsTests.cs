/*
 * Checks a set of utilities with small inputs: FrequencyCache eviction, palette text and value
 * lookup, colour parsing, SplitProgress stages, EdgeWelder outlines, DirtyCheck passes, and IDW
 * and kriging interpolation. Each test builds its own objects, so no state passes between them.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Xunit;

namespace Tests.CommonUtils
{
    public class UtilsTests
    {
        [Fact]
        public void FrequencyCache_EvictsTheLeastReadItemWhenFull()
        {
            var cache = new FrequencyCache<string, int>(3);
            cache.Add("a", 1);
            cache.Add("b", 2);
            int v;
            cache.TryGetValue("a", out v);
            cache.TryGetValue("b", out v);
            cache.Add("c", 3);

            // a and b were each read once and c never, so c is the item expected gone after it is
            // added.
            Assert.False(cache.TryGetValue("c", out v));
            Assert.True(cache.TryGetValue("a", out v));
            Assert.Equal(1, v);
        }

        [Fact]
        public void Palette_RoundTripsThroughItsText()
        {
            var colors = new[] { 0xFF0010, 0x00C0FF };
            string s = EPaletteUtils.paletteToString(colors);
            // Each colour is written as decimal red, green and blue, and colours are joined by
            // semicolons.
            Assert.Equal("255 0 16;0 192 255", s);
            Assert.Equal(colors, EPaletteUtils.paletteFromString(s));
        }

        // Four colours on 0..8 make bands of 2: [0,2) is the first colour, [2,4) the second, and so on.
        [Fact]
        public void Palette_ValueTakesTheColourOfTheBandItFallsIn()
        {
            var colors = new[] { 10, 20, 30, 40 };
            // 0 and 0.5 fall in the first band, 2 and 3 in the second, 7.9 in the last, and 8, the
            // top of the range, also takes the last colour.
            Assert.Equal(new[] { 10, 10, 20, 20, 40, 40 }, new[] { 0f, 0.5f, 2f, 3f, 7.9f, 8f }.Select(v => EPaletteUtils.GetPaletteColorFromValue(v, colors, 0, 8)));
        }

        [Fact]
        public void Palette_ReversedRangeGivesTheFirstColour()
        {
            // The call runs on a task with a 5 second wait, so a range given high to low must
            // return rather than loop forever.
            var colour = System.Threading.Tasks.Task.Run(() => EPaletteUtils.GetPaletteColorFromValue(9, new[] { 10, 20 }, 8, 0));
            Assert.True(colour.Wait(5000));
            Assert.Equal(10, colour.Result);
        }

        [Fact]
        public void ParseColor_RejectsComponentsOutOfRange()
        {
            int rgb = 7;
            Assert.True(ParsingTool.ParseColor("1 2 3", ref rgb));
            Assert.Equal(unchecked((int)0xFF010203), rgb);
            rgb = 7;
            Assert.False(ParsingTool.ParseColor("1 2 300", ref rgb));
            // A component above 255 makes the parse fail and leaves the value passed in unchanged.
            Assert.Equal(7, rgb);
        }

        [Fact]
        public void SplitProgress_MapsStageProgressOntoParentSlice()
        {
            double last = -1;
            var sp = new SplitProgress("job", (f, m) => last = f);
            sp.startStage(0.4);
            var stage = sp.startStage(0.6);
            // Each stage argument reads as the end of its slice, so the second stage spans 0.4 to
            // 0.6, and its halfway point maps to 0.4 + 0.5 * 0.2 = 0.5.
            stage(0.5, null);
            Assert.Equal(0.5, last, 9);
        }
    
        [Fact]
        public void EdgeWelder_JoinsDirectedEdgesIntoClosedOutlines()
        {
            var w = new EdgeWelder();
            w.add(0, 0, 10, 0, 1);
            w.add(20, 0, 10, 10, 1);   // an edge of the second outline between those of the first
            // Its start (10,0) is the end of the first edge, so it continues that outline even
            // though another edge was added in between.
            w.add(10, 0, 0, 10, 3);
            w.add(0, 10, 0, 0, 1);
            w.add(10, 10, 20, 10, 1);

            var edges = w.getEdges();
            Assert.Equal(2, edges.Count);
            // The first outline runs (0,0), (10,0), (0,10) and back to (0,0), so it is closed.
            Assert.Equal(new[] { 0.0, 10, 0, 0 }, edges[0].Select(p => p.x));
            // Point (10,0) ends an edge with z 1 and starts one with z 3, giving 2.
            Assert.Equal(2, edges[0][1].z);   // shared point takes the mean z
            Assert.Equal(3, edges[1].Count);  // the second stays open
        }

        [Fact]
        public void DirtyCheck_NoticesInPlaceChangesBetweenPasses()
        {
            var data = new[] { 1, 2, 3 };
            var dc = new DirtyCheck();
            Assert.True(dc.add(data).isDirty());

            dc.begin();
            Assert.False(dc.add(data).isDirty());

            data[1] = 7;
            dc.begin();
            // The same array changed in place is found dirty, so the check compares contents, not
            // the array reference.
            Assert.True(dc.add(data).isDirty());
        }

        [Fact]
        public void Interpolator_IDWWeightsByInverseDistancePower()
        {
            var pts = new List<EVector3> { new EVector3(1, 0, 10), new EVector3(-2, 0, 20) };
            // At distances 1 and 2 with power 2 the weights are 1 and 0.25, so (10 + 5) / 1.25 =
            // 12; no points gives int.MinValue.
            Assert.Equal(12, Interpolator.InterpolateIDW(pts, 0, 0, 2), 9);
            Assert.Equal(int.MinValue, Interpolator.InterpolateIDW(new List<EVector3>(), 0, 0, 2));
        }

        [Fact]
        public void Interpolator_KrigingReproducesASampleAtItsOwnPosition()
        {
            var pts = new List<EVector3> { new EVector3(0, 0, 10), new EVector3(10, 0, 20), new EVector3(0, 10, 30) };
            // The query point (10,0) is the second sample, so the result must equal its value of
            // 20.
            Assert.Equal(20, Interpolator.InterpolateKriging(pts, 10, 0, 5), 9);
        }
    }
}
