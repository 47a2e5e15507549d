using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using ClipperLib;

namespace Alvetro.Utils
{
    /// <summary>
    /// Polygon Boolean operations on EVector3D rings through Clipper. Clipper works on integers, so
    /// x and y are scaled by 10000 (four decimals kept, as Geometry.polygonUnion does); z is not kept.
    /// </summary>
    public static partial class ClipperBridge
    {
        private const double scale = 10000;

        private static List<List<IntPoint>> toClipper(List<List<EVector3D>> pp)
        {
            return pp.Select(p => p.Select(v => new IntPoint(Math.Round(v.x * scale), Math.Round(v.y * scale))).ToList()).ToList();
        }

        private static List<List<EVector3D>> fromClipper(List<List<IntPoint>> pp)
        {
            return pp.Select(p => p.Select(v => new EVector3D(v.X / scale, v.Y / scale, 0)).ToList()).ToList();
        }

        /// <summary>The area of b that is not in a.</summary>
        public static List<List<EVector3D>> polygonDifference(List<EVector3D> b, List<EVector3D> a)
        {
            return polygonDifference(new List<List<EVector3D>> { b }, new List<List<EVector3D>> { a });
        }

        /// <summary>The area of the rings b that is not in the rings a (even-odd: inner rings are holes).</summary>
        public static List<List<EVector3D>> polygonDifference(List<List<EVector3D>> b, List<List<EVector3D>> a)
        {
            var c = new Clipper();
            c.AddPaths(toClipper(b), PolyType.ptSubject, true);
            c.AddPaths(toClipper(a), PolyType.ptClip, true);
            var res = new List<List<IntPoint>>();
            c.Execute(ClipType.ctDifference, res, PolyFillType.pftEvenOdd, PolyFillType.pftEvenOdd);
            return fromClipper(res);
        }
    }
}
