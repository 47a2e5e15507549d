/*
 * Splits a polygon into triangles by ear clipping and returns them as index triples into the input
 * vertex list. The public entry reverses the vertex order when GeometryExtensions.area is
 * negative, runs the clipping, and maps indices back. The clipping repeatedly cuts off a convex
 * vertex whose triangle holds no other remaining vertex, removing that vertex each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public class EarClippingTriangulation
    {
        public class Triangle
        {
            public Int32 a;
            public Int32 b;
            public Int32 c;
        }

        public static List<Triangle> ear_clipping(List<EVector3D> polygon)
        {
            return ear_clipping(polygon.to2d());
        }
        public static List<Triangle> ear_clipping(List<EVector2D> polygon)
        {
            var area = GeometryExtensions.area(polygon);

            // IsConvex only accepts a positive cross product, so the ear search depends on vertex
            // order; a negative area reverses the order first.
            if (area < 0)
            {
                polygon = polygon.Reverse<EVector2D>().ToList();
            }

            var tri = ear_clipping_q(polygon);
            if (area < 0)
            {
                foreach (var item in tri)
                {
                    // Reversed index k is original index n - 1 - k: with 5 vertices, reversed 0 is
                    // original 4.
                    item.a = polygon.Count - item.a - 1;
                    item.b = polygon.Count - item.b - 1;
                    item.c = polygon.Count - item.c - 1;
                }
            }

            return tri;
        }

        private static List<Triangle> ear_clipping_q(List<EVector2D> polygon)
        {
            var ret = new List<Triangle>();
            int nVertices = polygon.Count;

            if (nVertices < 3)
            {
                // Not a polygon!
                return ret;
            }

            // Vertices - triangle indexes
            List<int> indices = new List<int>(nVertices);

            // All indexes are unvisited at first
            for (int index = 0; index < nVertices; ++index)
                indices.Add(index);

            int nv = nVertices;

            // Caps the outer passes at 10000; each pass removes at most one vertex.
            int count = 10000; // Timeout;
            for (; nv > 3 && count > 0; count--)
            {
                bool found = false;
                for (int i = 0; i < nv; ++i)
                {
                    // Neighbours wrap around the remaining index list, so for i = 0 the previous
                    // vertex is the last remaining one.
                    var aIndex = indices[(i + nv - 1) % nv];
                    var bIndex = indices[i];
                    var cIndex = indices[(i + 1) % nv];

                    var a = polygon[aIndex];
                    var b = polygon[bIndex];
                    var c = polygon[cIndex];

                    if (IsConvex(a, b, c))
                    {
                        // Check if any point is inside the triangle formed by aIndex, bIndex, cIndex
                        bool noneInside = true;

                        for (int j = 0; j < nv; ++j)
                        {
                            int tIndex = indices[j];
                            if (tIndex != aIndex && tIndex != bIndex && tIndex != cIndex
                                    && PointInTriangle(polygon[tIndex], a, b, c))
                            {
                                noneInside = false;
                                break;
                            }
                        }

                        if (noneInside)
                        {
                            ret.Add(new Triangle() { a = aIndex, b = bIndex, c = cIndex });

                            indices.RemoveAt(i);
                            nv--;
                            found = true;
                            break;
                        }
                    }
                }

                // A full pass with no ear, as with collinear or self-crossing input, ends the
                // search and returns only the triangles cut so far.
                if (!found)
                {
                    break;
                }
            }

            // With exactly three input vertices the loop is skipped and this adds the single
            // triangle.
            if (nv == 3)
            {
                ret.Add(new Triangle() { a = indices[0], b = indices[1], c = indices[2] });
            }
            return ret;
        }

        /// <summary>
        /// A zero cross product, i.e. collinear points, counts as not convex, so such a vertex is
        /// never clipped as an ear.
        /// </summary>
        private static bool IsConvex(
            EVector2D prev,
            EVector2D curr,
            EVector2D next)
        {
            // See determinant
            return ((curr.x - prev.x) * (next.y - curr.y) -
                    (curr.y - prev.y) * (next.x - curr.x)) > 0.0;
        }


        private static bool PointInTriangle(
            EVector2D p,
            EVector2D a,
            EVector2D b,
            EVector2D c)
        {
            Func<EVector2D, EVector2D, EVector2D, double> sign = (p1, p2, p3) =>
            {
                return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
            };

            // A point equal to a corner, per equalTo, is never inside, so duplicate vertices do
            // not block an ear.
            if (p.equalTo(a)) return false;
            if (p.equalTo(b)) return false;
            if (p.equalTo(c)) return false;

            // Inside when all three edge signs agree; a point on an edge yields zero, which falls
            // with the non-negative side.
            bool sign_p_a = sign(p, a, b) < 0.0;
            bool sign_p_b = sign(p, b, c) < 0.0;
            bool sign_p_c = sign(p, c, a) < 0.0;

            return sign_p_a == sign_p_b && sign_p_b == sign_p_c;
        }
    }
}
