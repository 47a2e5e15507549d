/*
 * Tests the basic vector and box types: cross products, rotation, heading, text and colour forms,
 * box union, XY-only boxes and quad-tree root boxes. It also covers polygon enlargement,
 * ray-triangle hits and the point index's nearest and cylinder queries. Exact equalTo is used
 * where values are exact, and tolerance comparison where trigonometry is involved.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Xunit;

namespace Tests.MGeometry
{
    public class VectorAndBoxTests
    {
        [Fact]
        public void Vector_CrossRotateAndHeading()
        {
            var x = new EVector3D(1, 0, 0);
            var y = new EVector3D(0, 1, 0);
            // Right-handed: x × y = z.
            Assert.True(x.cross(y).equalTo(0, 0, 1));
            // Clockwise seen from the axis tip, as a compass heading turns: east about +z goes to south.
            Assert.True(x.rotate(90, new EVector3D(0, 0, 1)).TestItemAreEqual(new EVector3D(0, -1, 0), 1e-12));
            // A zero axis leaves the vector unchanged when the angle is 0.
            Assert.True(x.rotate(0, new EVector3D(0, 0, 0)).equalTo(x));
            // Heading is measured from north toward east, so east is 90. The angle between the x
            // and y axes is 90 degrees.
            Assert.Equal(90.0, x.heading(), 9);
            Assert.Equal(90.0, x.Angle(y), 9);
        }

        [Fact]
        public void Vector_StringRoundTripAndBadText()
        {
            var v = new EVector3D(1.5, -2, 3.25);
            Assert.True(EVector3D.FromString(v.ToString()).equalTo(v));
            // Text with only two values fails to parse and gives null.
            Assert.Null(EVector3D.FromString("1;2"));
        }

        [Fact]
        public void Vector_ColourRoundTrip()
        {
            // The integer constructor splits 0x123456 into 0x12, 0x34 and 0x56 as x, y and z.
            // GetColor packs them back.
            var c = new EVector3D(0x123456);
            Assert.True(c.equalTo(0x12, 0x34, 0x56));
            Assert.Equal(0x123456, c.GetColor());
        }

        [Fact]
        public void BoundingBox_UnionOfBoxes()
        {
            var a = new EBoundingBox();
            Assert.False(a.IsValid);
            a.Add(new EVector3D(0, 0, 0));
            a.Add(new EVector3D(2, 1, 1));
            var b = new EBoundingBox();
            b.Add(new EVector3D(5, -1, 3));

            // The union takes the per-axis minimum and maximum: x 0..5, y -1..1, z 0..3. The final
            // check shows that + leaves a unchanged.
            var u = a + b;

            Assert.Equal(0, u.xmin);
            Assert.Equal(5, u.xmax);
            Assert.Equal(-1, u.ymin);
            Assert.Equal(3, u.zmax);
            Assert.True(u.Touch2D(a) && u.Contains2D(b));
            Assert.Equal(2, a.xmax);
        }

        [Fact]
        public void BoundingBox_XYOnlyBoxIsNotValidUntilZIsAdded()
        {
            // These four values set only the XY extents. IsValid also needs a z range, so it turns
            // true only after AddZ. The text form round-trips and still contains (4,2).
            var bb = new EBoundingBox(4, 0, 0, 2);
            Assert.True(bb.IsValidXY);
            Assert.False(bb.IsValid);
            bb.AddZ(0);
            Assert.True(bb.IsValid);
            Assert.True(EBoundingBox.fromString(bb.toString()).Contains(4, 2));
        }

        [Fact]
        public void BoundingBox_QuadRootBoxQuartersDownToTiles()
        {
            var poly = new EPolygon2D(new List<EVector2D> { new EVector2D(130, 70), new EVector2D(420, 90), new EVector2D(300, 380) });

            // The triangle spans x 130..420 and y 70..380. With tile 64 the origin snaps down to
            // multiples of 64, giving (128, 64). The size doubles from the tile until it covers
            // the polygon: 256 reaches only x 384, but 512 reaches 640 and 576.
            var root = EBoundingBox.CalculateQuadRootBox(poly, 64);

            Assert.Equal(128, root.xmin);
            Assert.Equal(64, root.ymin);
            Assert.Equal(512, root.dx);
            Assert.True(root.Contains2D(poly.getBoundingBox()));
            // Three quarterings take 512 down to 64. Quad 3 keeps the top edge at 576 through all
            // three steps.
            var q = root.GetQuad(3).GetQuad(3).GetQuad(3);
            Assert.Equal(64, q.dx);
            Assert.Equal(576, q.ymax);
        }

        [Fact]
        public void Polygon_EnlargingKeepsStoredVertices()
        {
            // Counter-clockwise, so the enlargement works on the points in reverse order.
            var poly = new EPolygon2D(new List<EVector2D> { new EVector2D(0, 0), new EVector2D(10, 0), new EVector2D(10, 10), new EVector2D(0, 10) });
            var before = poly.getPoints();

            // The enlarged ring has 4 points, and the polygon's stored vertex list is the same
            // before and after.
            var grown = poly.GetEnlargedPolygon(1);

            Assert.Equal(4, grown.Count);
            Assert.Equal(before, poly.getPoints());
        }

        [Fact]
        public void LinePlaneIntersect_HitsTriangleOnlyInsideAndAhead()
        {
            var p0 = new EVector3D(0, 0, 0);
            var u = new EVector3D(10, 0, 0);
            var v = new EVector3D(0, 10, 0);
            var down = new EVector3D(0, 0, -1);

            // The triangle has its corner at the origin and legs 10 along x and y. A downward ray
            // from (2,3,5) hits (2,3,0). (8,8) lies outside, since 8/10 + 8/10 > 1. From (2,3,-5)
            // the triangle is behind the ray: that hit is refused when the last flag is true and
            // accepted when it is false.
            var hit = EVector3D.LinePlaneIntersect(p0, u, v, new EVector3D(2, 3, 5), down, true);
            Assert.True(hit.equalTo(2, 3, 0));
            Assert.Null(EVector3D.LinePlaneIntersect(p0, u, v, new EVector3D(8, 8, 5), down, true));
            Assert.Null(EVector3D.LinePlaneIntersect(p0, u, v, new EVector3D(2, 3, -5), down, true));
            Assert.NotNull(EVector3D.LinePlaneIntersect(p0, u, v, new EVector3D(2, 3, -5), down, false));
        }

        [Fact]
        public void TouchTree_FindsNearestPointAndSegment()
        {
            var pts = new List<EVector3D>();
            for (int i = 0; i < 100; i++)
                pts.Add(new EVector3D(i, 0, 0));
            // One hundred points on the x axis at unit spacing.
            var tree = new ETouchTree(pts, 0.01);

            Assert.Equal(42, tree.FindNearestPoint(new EVector3D(42.2, 3, 0), null));

            // (70.25,1) projects onto the segment from point 70 to point 71, a quarter of the way
            // along.
            tree.FindNearestAlong(new EVector3D(70.25, 1, 0), null, out int index, out double fraction);
            Assert.Equal(70, index);
            Assert.Equal(0.25, fraction, 9);
        }

        [Fact]
        public void TouchTree_CylinderSelectsPointsNearRay()
        {
            var pts = new List<EVector3D>();
            for (int i = 0; i < 100; i++)
                pts.Add(new EVector3D(i, 0, 0));
            var tree = new ETouchTree(pts, 0.01);

            // A vertical ray down through x 50 with radius 2.5 selects the points within 2.5 of
            // it: indices 48 to 52. getAllIndices expands the returned ranges into single indices.
            var ranges = tree.TouchCylinder(new EVector3D(50, 0, 10), new EVector3D(0, 0, -1), 2.5, 0);

            Assert.Equal(new List<int> { 48, 49, 50, 51, 52 }, IndexRange.getAllIndices(ranges));
        }
    }
}
