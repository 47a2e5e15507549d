/*
 * Tests the geometry helpers: polygon clipping and intersection, filling invalid heights, closest
 * points of two 3D lines, circle fitting, cubic splines, a one-state Kalman filter, convex hulls,
 * world files, k-means and degree-minute-second parsing. Two local helpers build squares and
 * measure polygon area. This lets clipping results be checked by area, whatever vertex order or
 * ring count comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Xunit;

namespace Tests.MGeometry
{
    public class GeometryTests
    {
        /// <summary>
        /// Axis-aligned square, listed counter-clockwise from its lower-left corner.
        /// </summary>
        static List<EVector2D> square(double x0, double y0, double size)
        {
            return new List<EVector2D>
            {
                new EVector2D(x0, y0), new EVector2D(x0 + size, y0),
                new EVector2D(x0 + size, y0 + size), new EVector2D(x0, y0 + size),
            };
        }

        /// <summary>
        /// Shoelace formula: sum the cross products of consecutive vertices, with the modulo
        /// closing the ring from the last vertex to the first. The absolute value makes the winding
        /// direction irrelevant. For square(0,0,10) the terms are 0, 100, 100 and 0, so the result
        /// is 200/2 = 100.
        /// </summary>
        static double area(List<EVector2D> p)
        {
            double a = 0;
            for (int i = 0; i < p.Count; i++)
            {
                var q = p[(i + 1) % p.Count];
                a += p[i].x * q.y - q.x * p[i].y;
            }
            return Math.Abs(a) / 2;
        }

        [Fact]
        public void ClipPolygon_IntersectionAndDifferenceOfOverlappingSquares()
        {
            var a = new List<List<EVector2D>> { square(0, 0, 10) };
            var b = new List<List<EVector2D>> { square(5, 5, 10) };

            // The squares overlap in the 5 by 5 square from (5,5) to (10,10), which has area 25.
            // The difference takes that out of the 100 of the first square, leaving 75 summed over
            // all returned rings.
            var inter = Geometry.clipPolygon(a, b, Geometry.ClippingType.Intersection);
            Assert.Single(inter);
            Assert.Equal(25.0, area(inter[0]), 6);

            var diff = Geometry.clipPolygon(a, b, Geometry.ClippingType.Difference);
            Assert.Equal(75.0, diff.Sum(area), 6);
        }

        [Fact]
        public void PolygonIntersection_DisjointPolygonsGiveNothing()
        {
            // Two unit squares with no common point give an empty result.
            Assert.Empty(Geometry.polygonIntersection(square(0, 0, 1), square(5, 5, 1)));
        }

        [Fact]
        public void InterpolateInvalidZ_RunAfterACutIsBlendedFromTheLastValidPoint()
        {
            // A null (a cut) lies between the last valid point and the invalid run.
            var v = new List<EVector3D>
            {
                new EVector3D(0, 0, 10), null, new EVector3D(2, 0, -999), new EVector3D(3, 0, 16),
            };

            // The -999 at index 2 is blended between the last valid point before the cut (x 0, z
            // 10) and the next valid point (x 3, z 16). That gives 10 + 6 × 2/3 = 14. The null
            // entry stays null.
            int n = Geometry.InterpolateInvalid_z(v, -999);

            Assert.Equal(2, n);
            Assert.Null(v[1]);
            Assert.Equal(14.0, v[2].z, 9);
        }

        [Fact]
        public void LineLineIntersection_FindsClosestPointsOfSkewLines()
        {
            // The first line runs along x from the origin. The second is parallel to y at x 5 and
            // 2 higher. Their closest points are (5,0,0) and (5,0,2), and sa is 5/10 = 0.5 along
            // the first segment.
            bool ok = Geometry.CalculateLineLineIntersection(
                new EVector3D(0, 0, 0), new EVector3D(10, 0, 0),
                new EVector3D(5, -5, 2), new EVector3D(5, 5, 2),
                out EVector3D pa, out EVector3D pb, out double sa, out double sb);

            Assert.True(ok);
            Assert.True(pa.TestItemAreEqual(new EVector3D(5, 0, 0), 1e-9));
            Assert.True(pb.TestItemAreEqual(new EVector3D(5, 0, 2), 1e-9));
            Assert.Equal(0.5, sa, 9);
        }

        [Fact]
        public void LineLineIntersection_ParallelLinesGiveNoResult()
        {
            // Both lines run along x, so there is no single closest pair: the call returns false
            // and pa stays null.
            Assert.False(Geometry.CalculateLineLineIntersection(
                new EVector3D(0, 0, 0), new EVector3D(1, 0, 0),
                new EVector3D(0, 1, 0), new EVector3D(1, 1, 0),
                out EVector3D pa, out EVector3D pb, out _, out _));
            Assert.Null(pa);
        }

        [Fact]
        public void BestFitCircle_RecoversCentreAndRadius()
        {
            // Twelve points at 30-degree steps on the circle with centre (3,-1) and radius 2.
            var pts = Enumerable.Range(0, 12)
                .Select(i => new EVector3D(3 + 2 * Math.Cos(i * Math.PI / 6), -1 + 2 * Math.Sin(i * Math.PI / 6), 0))
                .ToList();

            Circle c = BestCircleFinder.bestFitCircleQ(pts);

            Assert.Equal(3.0, c.x, 6);
            Assert.Equal(-1.0, c.y, 6);
            Assert.Equal(2.0, c.r, 6);
        }

        [Fact]
        public void CubicSpline_StraightInputGivesStraightCurve()
        {
            // Samples 0, 1, 2 and 3 lie on a straight line, so segment i at parameter t gives i +
            // t. For example, segment 2 at 0.75 gives 2.75.
            var spline = Alvetro.Common.MGeometry.Filters.CubicSpline.calc(new double[] { 0, 1, 2, 3 });

            Assert.Equal(0.25, spline.GetValue(0, 0.25), 9);
            Assert.Equal(1.25, spline.GetValue(1, 0.25), 9);
            Assert.Equal(2.75, spline.GetValue(2, 0.75), 9);
            // The last point starts no segment.
            Assert.Equal(-1.0, spline.GetValue(3, 0.0));
        }

        [Fact]
        public void Kalman_MeasurementPullsStateToValue()
        {
            var k = new Kalman();
            int s = k.addState(0.01);
            k.measure(s, 5.0, 0.1);
            // One state is added, measured at 5 with 0.1, and advanced by 1.0. The estimate must
            // land on 5 to two decimals, with its error below 1.
            k.loop(1.0);

            Assert.Equal(5.0, k.getStateData(s), 2);
            Assert.True(k.getStateError(s) < 1.0);
        }

        [Fact]
        public void ConvexHull_DropsInnerPoints()
        {
            var pts = new List<EVector3D>
            {
                new EVector3D(0, 0, 0), new EVector3D(4, 0, 0), new EVector3D(4, 4, 0),
                new EVector3D(0, 4, 0), new EVector3D(2, 2, 0), new EVector3D(1, 3, 0),
            };
            // The corners of a 4 by 4 square plus the inner points (2,2) and (1,3). Only the four
            // corners remain.
            var hull = Geometry.GetConvexHull(pts);
            Assert.Equal(4, hull.Count);
            Assert.DoesNotContain(pts[4], hull);
        }

        [Fact]
        public void WorldFile_WrittenForATiffImageIsReadBack()
        {
            // A separate GUID-named folder, so the world file written beside the image is removed
            // with it in the finally block.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                string image = System.IO.Path.Combine(dir, "chart.tiff");
                Assert.True(Geometry.writeWorldFile(image, new EVector2D(100, 200), 0, 100.0, 10, 10));

                double[] wr = Geometry.tryGetWorldReferenceFromWorldFile(image);

                Assert.NotNull(wr);
                // The six terms read back are pixel size 1 across, no rotation, -1 down, and the
                // upper-left pixel centre (95.5, 204.5). That centre is half a pixel in from the
                // edges of a 10 by 10 area centred on (100, 200).
                Assert.Equal(new[] { 1.0, 0.0, 0.0, -1.0, 95.5, 204.5 }, wr.Select(d => Math.Round(d, 9)));
            }
            finally
            {
                System.IO.Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Kmeans_EqualValuesKeepEveryCentreANumber()
        {
            // ExtractVolumeTool's echo threshold: two clusters of a box whose pixels are all 5.
            var values = Enumerable.Range(0, 10).Select(i => new EVector3D(5, 0, 0)).ToList();
            // All ten values are equal, so both centres must still be numbers whose mean is 5. A
            // non-number in either centre would fail the equality.
            var means = Geometry.kmeans(values, 2);

            Assert.Equal(5.0, (means[0].x + means[1].x) * 0.5, 6);
        }

        [Fact]
        public void EPSGFormat_NegativeDegreesTakeTheMinutesWithTheirSign()
        {
            // "-12 30 0" gives -(12 + 30/60) = -12.5, because the minutes take the sign of the
            // degrees. Adding them to -12 would give -11.5 instead.
            Assert.Equal(-12.5, Geometry.GetValueFromEPSGFormatString(Geometry.EPSG_Format.D_M_S, 1.0, "-12 30 0"), 9);
            Assert.Equal(12.5, Geometry.GetValueFromEPSGFormatString(Geometry.EPSG_Format.D_M_S, 1.0, "12 30 0"), 9);
        }
    }
}
