/*
 * Checks the point filters that keep the points of a list inside a box or a polygon. The helper
 * builds points in metres, and the boxes and the polygon are given in centimetres. Each filter's
 * selectBeams takes one list, seen as one block, and returns the points it keeps.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;
using Xunit;

namespace Tests.BasicStructure
{
    public class PointFilterTests
    {
        // Points in metres; the filters work in centimetres.
        static List<DatabaseRecord> points(params double[] xy)
        {
            // All points share one buffer with one slot per (x, y) pair; slot i/2 belongs to the
            // pair at i.
            var buffer = new AttributesBuffer(xy.Length / 2, new AttributesInfo());
            var pts = new List<DatabaseRecord>();
            for (int i = 0; i < xy.Length; i += 2)
                pts.Add(new DatabaseRecord(xy[i], xy[i + 1], -5, buffer, i / 2));
            return pts;
        }

        /// <summary>
        /// Corners are in centimetres, so 200 is the 2 m mark in the points' metre units.
        /// </summary>
        static EBoundingBox box_cm(double x0, double y0, double x1, double y1)
        {
            var bb = new EBoundingBox();
            bb.AddXY(x0, y0);
            bb.AddXY(x1, y1);
            return bb;
        }

        [Fact]
        public void BoundingBoxFilter_KeepsInsideAndMaxEdgeDropsOutside()
        {
            var pts = points(1, 1, 2, 2, 3, 1);
            // The points sit at 100, 200 and 300 cm: 200 lies on the max edge and is kept, while
            // 300 is outside.
            var kept = new BoundingBoxFilter(box_cm(0, 0, 200, 200)).selectBeams(pts);
            Assert.Equal(new[] { 1.0, 2.0 }, kept.Select(p => p.X));
        }

        [Fact]
        public void BoundingBoxFilterExclusive_DropsPointsOnTheMaxEdge()
        {
            var pts = points(0, 0, 1, 1, 2, 2);
            // The point at 0 on the min edge is kept, and the one at 200 on the max edge is
            // dropped.
            var kept = new BoundingBoxFilterExclusive(box_cm(0, 0, 200, 200)).selectBeams(pts);
            Assert.Equal(new[] { 0.0, 1.0 }, kept.Select(p => p.X));
        }

        [Fact]
        public void PolygonFilter_TestsEachPointOnlyWhenTheBlockCrossesThePolygon()
        {
            // Triangle in cm: (0,0) (400,0) (0,400).
            var polygon = new EPolygon2D(new List<EVector2D> { new EVector2D(0, 0), new EVector2D(400, 0), new EVector2D(0, 400) });
            var filter = new PolygonFilter(polygon);

            var crossing = points(1, 1, 3, 3);
            // The block spans 100 to 300 cm, which crosses the edge x + y = 400; point (100,100)
            // has sum 200 and is inside, (300,300) has sum 600 and is outside.
            Assert.Equal(new[] { 1.0 }, filter.selectBeams(crossing).Select(p => p.X));

            var inside = points(0.5, 0.5, 1, 1);
            // A block wholly inside comes back as the very same list instance, with no test per
            // point.
            Assert.Same(inside, filter.selectBeams(inside));

            Assert.Empty(filter.selectBeams(points(10, 10, 11, 11)));
        }
    }
}
