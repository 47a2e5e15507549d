using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using ClipperLib;

namespace Alvetro.Utils
{
    // Unions for the coverage gap finders: the area covered by circles around points, and the union of two ring sets.
    public static partial class ClipperBridge
    {
        /// <summary>The union of the rings of a and b (non-zero fill: every ring counts as covered area).</summary>
        public static List<List<EVector3D>> polygonUnion(List<List<EVector3D>> a, List<List<EVector3D>> b)
        {
            var c = new Clipper();
            c.AddPaths(toClipper(a), PolyType.ptSubject, true);
            c.AddPaths(toClipper(b), PolyType.ptClip, true);
            var res = new List<List<IntPoint>>();
            c.Execute(ClipType.ctUnion, res, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
            return fromClipper(res);
        }

        /// <summary>The area within radius of any of the points: each point a circle of n corners, all joined.</summary>
        public static List<List<EVector3D>> createUnionOfCircles(IList<EVector3D> pts, double radius, int numCirclePoints)
        {
            var circles = pts.Select(p => Enumerable.Range(0, numCirclePoints).Select(i =>
            {
                double a = 2 * Math.PI * i / numCirclePoints;
                return new EVector3D(p.x + radius * Math.Cos(a), p.y + radius * Math.Sin(a), 0);
            }).ToList()).ToList();
            return polygonUnion(circles, new List<List<EVector3D>>());
        }
    }
}
