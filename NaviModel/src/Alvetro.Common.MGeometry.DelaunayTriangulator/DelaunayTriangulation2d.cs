using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry.DelaunayTriangulator
{
    /// <summary>
    /// Delaunay graph of points in the x-y plane, from the TIN that Triangulator builds.
    /// </summary>
    public static class DelaunayTriangulation2d
    {
        /// <summary>
        /// Each edge of the triangulation once. A point with the same x and y as an earlier one
        /// gets no edges.
        /// </summary>
        public static List<Edge> getEdgesForPoints(List<Point> points)
        {
            var byXY = new Dictionary<Tuple<double, double>, Point>();
            foreach (var p in points)
            {
                if (!byXY.ContainsKey(Tuple.Create(p.X, p.Y)))
                    byXY[Tuple.Create(p.X, p.Y)] = p;
            }
            var tin = new Triangulator(byXY.Values.Select(p => new EVector3D(p.X, p.Y, p.Z)).ToList());
            var seen = new HashSet<Tuple<Point, Point>>();
            var edges = new List<Edge>();
            foreach (var triangle in tin.GetTriangles())
            {
                foreach (var line in triangle.lines)
                {
                    Point a = byXY[Tuple.Create(line.A.sourcePoint.x, line.A.sourcePoint.y)];
                    Point b = byXY[Tuple.Create(line.B.sourcePoint.x, line.B.sourcePoint.y)];
                    if (seen.Add(Tuple.Create(a, b)) && seen.Add(Tuple.Create(b, a)))
                        edges.Add(new Edge(a, b));
                }
            }
            return edges;
        }
    }
}
