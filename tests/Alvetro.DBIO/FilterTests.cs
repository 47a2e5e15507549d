using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.DBIO.Filtering;
using Xunit;

namespace Tests.DBIO
{
    /// <summary>The import filters, each run on a scan of a few points as the readers run them.</summary>
    public class FilterTests
    {
        static ScanToFilter Scan(uint scanCount, params double[] z)
        {
            var info = new AttributesInfo();
            return new ScanToFilter(z.Select((d, i) => new DatabaseRecord(100 + i, 200 + i, d, new AttributesBuffer(1, info), 0)).ToList(), scanCount);
        }

        [Fact]
        public void DepthFilterDeletesPointsOutsideTheClosedRange()
        {
            var scan = Scan(1, -6, -5, -2.5, 0, 0.5);
            scan.DbRawPoints[2].deleted = true;

            var res = new DepthFilter(-500, 0).DoFilter(scan);

            // The range ends count as inside; a point inside loses an earlier deletion.
            Assert.Equal(new[] { true, false, false, false, true }, res.DbRawPoints.Select(p => p.deleted));
        }

        [Fact]
        public void FlipZAndScaleFiltersMovePointsInPlace()
        {
            var scan = Scan(1, 10, -2.5);

            new ScaleFilter(2, 3, 4).DoFilter(new FlipZFilter().DoFilter(scan));

            Assert.Equal(new[] { 200.0, 202 }, scan.DbRawPoints.Select(p => p.X));
            Assert.Equal(new[] { 600.0, 603 }, scan.DbRawPoints.Select(p => p.Y));
            Assert.Equal(new[] { -40.0, 10 }, scan.DbRawPoints.Select(p => p.Z));
        }

        [Fact]
        public void ReduceFiltersDropOrKeepEveryNthScan()
        {
            var drop = new ReduceFilterScan(3);
            var keep = new ReduceFilterScan2(3);

            Assert.Equal(new uint[] { 1, 2, 4, 5 }, Enumerable.Range(1, 6).Select(i => (uint)i).Where(i => drop.DoFilter(Scan(i, 1)) != null));
            Assert.Equal(new uint[] { 3, 6 }, Enumerable.Range(1, 6).Select(i => (uint)i).Where(i => keep.DoFilter(Scan(i, 1)) != null));
        }

        [Fact]
        public void FastAgcScalesIntensitiesToTheMovingAverageTarget()
        {
            var filter = new NormalizeFastAgcFilter(2);
            int[] none = new int[4];

            // Window of 2 samples: the first window shares one factor, then each sample is scaled by
            // the mean of itself and the sample before it.
            int[] res = filter.NormalizeIntensity(4, none, none, new[] { 100, 300, 300, 100 }, none, none);

            Assert.Equal(new[] { 2500, 7500, 5000, 2500 }, res);
        }
    }
}
