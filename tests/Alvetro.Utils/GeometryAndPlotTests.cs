/*
 * Checks the LocalGeometry clustering, polygon-difference and line-joining helpers, the
 * GSUPCalculator value, the project's axis-label quick checks, and the PNG written by BarImage.
 * Each test builds a small input whose expected result is worked out by hand in the asserts.
 * Transponders and Bar are minimal implementations of the interfaces the calculator and the bar
 * painter read from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Xunit;

namespace Tests.AlvetroUtils
{
    /// <summary>Clustering, polygon and line helpers, axis labels and drawing on a bitmap.</summary>
    public class GeometryAndPlotTests
    {
        [Fact]
        public void DbScanFindsDenseGroupsAndLeavesNoise()
        {
            var pts = new List<EVector3D>();
            for (int i = 0; i < 5; i++) pts.Add(new EVector3D(i * 0.5, 0, 0));
            for (int i = 0; i < 4; i++) pts.Add(new EVector3D(100, i * 0.5, 0));
            pts.Add(new EVector3D(50, 50, 0));
            // Neighbours are 0.5 apart, inside the 1.0 radius, and 2 is the minimum group size.
            // This gives one group of 5 along the x axis and one of 4 at x = 100. The point at
            // (50, 50) has no neighbour within 1.0 and stays out as noise. The asserts expect the
            // groups in the order their points were added.
            var clusters = LocalGeometry.GetClusters(pts, 1.0, 2);
            Assert.Equal(2, clusters.Count);
            Assert.Equal(5, clusters[0].Count);
            Assert.Equal(4, clusters[1].Count);
            // Each cluster element holds its point in the field p.
            Assert.DoesNotContain(clusters, c => c.Exists(p => p.p.x == 50));
        }

        [Fact]
        public void PolygonDifferenceAndLineJoining()
        {
            var square = new List<EVector3D> { new EVector3D(0, 0, 0), new EVector3D(10, 0, 0), new EVector3D(10, 10, 0), new EVector3D(0, 10, 0) };
            var right = new List<EVector3D> { new EVector3D(5, -1, 0), new EVector3D(11, -1, 0), new EVector3D(11, 11, 0), new EVector3D(5, 11, 0) };
            // Removing the band x 5..11, which spans past the square's top and bottom, leaves the
            // strip x 0..5. Its area is 5 × 10 = 50.
            var diff = LocalGeometry.polygonDifference(square, right);
            Assert.Single(diff);
            // The area is taken as an absolute value because its sign follows the winding of the
            // returned ring.
            Assert.Equal(50, Math.Abs(Geometry.area(diff[0])), 6);

            // The second segment runs backwards (3 → 2). Joining its nearer end 2 to the end 1 of
            // the first gives x = 0, 1, 2, 3.
            var joined = LocalGeometry.joinlines(new List<List<EVector3D>> {
                new List<EVector3D> { new EVector3D(0, 0, 0), new EVector3D(1, 0, 0) },
                new List<EVector3D> { new EVector3D(3, 0, 0), new EVector3D(2, 0, 0) } });
            Assert.Equal(new double[] { 0, 1, 2, 3 }, joined.ConvertAll(p => p.x));
        }

        /// <summary>
        /// Positions are held in centimetres and handed out as east/north pairs by index.
        /// </summary>
        class Transponders : GSUPCalculator.ITransponderList
        {
            public double[][] en_cm;
            public int getCount() { return en_cm.Length; }
            public void getTransponderPosition(int i, out double e_cm, out double n_cm) { e_cm = en_cm[i][0]; n_cm = en_cm[i][1]; }
        }

        [Fact]
        public void GsupCountsOnlyTheTranspondersWithinRange()
        {
            // Three within 10 m, 120 degrees apart, and one 1 km away between two of them.
            var t = new Transponders { en_cm = new[] {
                new double[] { 500, 0 }, new double[] { -250, 433 }, new double[] { -250, -433 }, new double[] { 50000, 86603 } } };
            // The first three positions lie 500 cm from the origin; the fourth is about 1000 m
            // away and outside the 10 range. The expected value is 300 · sin(120°) / 2 / π ≈
            // 41.35, compared to one decimal place.
            Assert.Equal(300 * Math.Sin(2 * Math.PI / 3) / 2 / Math.PI, new GSUPCalculator(t, 10).getValue(0, 0), 1);
        }

        [Fact]
        public void AxisLabelsFollowTheProjectQuickTests()
        {
            // Each quick check returns a bool; the message names the check that failed.
            Assert.True(GraphPainterLog10FormaterQuickTest.Log_10_Format_labels_0_to_5(), "Log_10_Format_labels_0_to_5");
            Assert.True(GraphPainterDateTimeNumberFormatterQuickTest.DateTimeFormatter_Incrementer_step_through_10_year_labels(), "DateTimeFormatter_Incrementer_step_through_10_year_labels");
            Assert.True(GraphPainterDateTimeNumberFormatterQuickTest.DateTimeFormatter_Labels_Round_To_Milliseconds(), "DateTimeFormatter_Labels_Round_To_Milliseconds");
            Assert.True(GraphPainterDateTimeNumberFormatterQuickTest.DateTimeFormatter_Labels_Round_To_Milliseconds_Zoomed_In(), "DateTimeFormatter_Labels_Round_To_Milliseconds_Zoomed_In");
            Assert.True(GraphPainterDateTimeNumberFormatterQuickTest.DateTimeFormatter_Labels_Round_To_Milliseconds_Zoomed_In_2(), "DateTimeFormatter_Labels_Round_To_Milliseconds_Zoomed_In_2");
            Assert.True(GraphPainterDateTimeNumberFormatterQuickTest.DateTimeIncrementer_stepping_through_years_label_distance_differ_with_leap_year(), "DateTimeIncrementer_stepping_through_years_label_distance_differ_with_leap_year");
            Assert.True(GraphPainterDateTimeNumberFormatterQuickTest.DateTimeIncrementer_stepping_through_one_year_month_label_distance_matches_number_of_days_in_month(), "DateTimeIncrementer_stepping_through_one_year_month_label_distance_matches_number_of_days_in_month");
            Assert.True(GraphPainterDateTimeNumberFormatterQuickTest.DateTimeIncrementer_stepping_through_one_year_quater_label_distance_matches_number_of_days_in_quarter(), "DateTimeIncrementer_stepping_through_one_year_quater_label_distance_matches_number_of_days_in_quarter");
        }

        class Bar : BarImage.BarHost
        {
            public string name; public int count;
            public string getName() { return name; }
            public int getCount() { return count; }
        }

        [Fact]
        public void BarImageIsDrawnAndTheOldImageKept()
        {
            // A fresh file name per run keeps earlier runs from supplying the backup file asserted
            // below.
            string fn = Path.Combine(EUtil.getTempFolder("UtilTests"), "bars_" + Guid.NewGuid().ToString("N") + ".png");
            var bars = new List<Bar> { new Bar { name = "small", count = 1 }, new Bar { name = "large", count = 3 } };
            BarImage.buildAndSaveBarImage(bars, "Counts", fn, 400, 200);
            // Writing a second time to the same name must keep the first image.
            // Path.ChangeExtension turns "bars_x.png" into "bars_x.1.png".
            BarImage.buildAndSaveBarImage(bars, "Counts", fn, 400, 200);
            Assert.True(File.Exists(Path.ChangeExtension(fn, ".1.png")));
            // Disposing the Bitmap releases its lock on the file.
            using (var bm = new Bitmap(fn))
            {
                Assert.Equal(400, bm.Width);
                // The largest count gets the full red bar; the background stays white.
                bool red = false;
                // The !red conditions stop both loops at the first pixel that matches opaque (200,
                // 0, 0) exactly.
                for (int x = 0; x < bm.Width && !red; x++)
                    for (int y = 0; y < bm.Height && !red; y++)
                        red = bm.GetPixel(x, y).ToArgb() == Color.FromArgb(200, 0, 0).ToArgb();
                Assert.True(red);
                // The bottom-right corner pixel is checked for the white background.
                Assert.Equal(Color.White.ToArgb(), bm.GetPixel(bm.Width - 1, bm.Height - 1).ToArgb());
            }
        }
    }
}
