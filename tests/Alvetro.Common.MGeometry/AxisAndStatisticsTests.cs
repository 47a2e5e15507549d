/*
 * Tests a polyline axis that maps points to station, offset and height and back, and places points
 * before or after its ends. Also tests the statistics accumulator: mean, spread, median, absolute
 * input and the R squared fit rating.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Xunit;

namespace Tests.MGeometry
{
    public class AxisAndStatisticsTests
    {
        /// <summary>
        /// Shared L-shaped axis of two 10-unit legs, 20 long in all.
        /// </summary>
        static CurvedAxis lAxis()
        {
            // 10 east, then 10 north.
            return new CurvedAxis(new List<EVector3D> { new EVector3D(0, 0, 0), new EVector3D(10, 0, 0), new EVector3D(10, 10, 0) });
        }

        [Fact]
        public void CurvedAxis_StationOffsetHeightRoundTrip()
        {
            var ax = lAxis();
            // The point (12,4,3) lies beside the north leg, 4 along it, so its station is 10 + 4 =
            // 14. It is 2 off the leg, and its height 3 passes through unchanged.
            var stz = ax.xyz2stz(new EVector3D(12, 4, 3));

            Assert.True(stz.TestItemAreEqual(new EVector3D(14, 2, 3), 1e-9));
            Assert.True(ax.stz2xyz(stz).TestItemAreEqual(new EVector3D(12, 4, 3), 1e-9));
        }

        [Fact]
        public void CurvedAxis_PointsBeyondTheEndsHaveFractionOutsideSegment()
        {
            var ax = lAxis();
            // (-3,1) projects before the first leg's start, so its fraction is negative. (10,15)
            // lies 5 past the last leg's end, so its fraction is above 1 and it falls outside the
            // corridor of 4. (5,1.5), only 1.5 off the first leg, is inside.
            Assert.True(ax.findNearestAlong(new EVector3D(-3, 1, 0), true).frac < 0);
            Assert.True(ax.findNearestAlong(new EVector3D(10, 15, 0), true).frac > 1);
            Assert.False(ax.PointInsideXYCorridor(new EVector3D(10, 15, 0), 4));
            Assert.True(ax.PointInsideXYCorridor(new EVector3D(5, 1.5, 0), 4));
        }

        [Fact]
        public void Statistics_MeanSpreadAndMedian()
        {
            var st = new EStatistics(true);
            Assert.False(st.Valid());
            // The mean is 40/8 = 5. The squared deviations sum to 32, and 32/8 = 4, so the spread
            // divides by the count and gives 2. The middle two of the eight sorted values are 4
            // and 5, so the median is 4.5.
            st.AddValue(new List<double> { 2, 4, 4, 4, 5, 5, 7, 9 });

            Assert.Equal(8, st.Num());
            Assert.Equal(5.0, st.Mean(), 12);
            Assert.Equal(2.0, st.Stddev(), 12);
            Assert.Equal(4.5, st.Median(0.5), 12);
            Assert.Equal(9.0, st.Max());
        }

        [Fact]
        public void Statistics_AbsInputTurnsStoredValuesPositive()
        {
            var st = new EStatistics(true);
            st.AddValue(-3);
            st.AddValue(1);
            // -3 becomes 3, so the mean is (3 + 1)/2 = 2 and the minimum is 1.
            st.AbsInput();
            Assert.Equal(2.0, st.Mean(), 12);
            Assert.Equal(1.0, st.Min());
        }

        [Fact]
        public void Statistics_FitRatingOfPerfectFit()
        {
            var data = new List<double> { 1, 2, 3, 5 };
            // Identical observed and predicted series give an R squared of exactly 1.
            Assert.Equal(1.0, EStatistics.CalculateRsquare(data, data), 12);
        }
    }
}
