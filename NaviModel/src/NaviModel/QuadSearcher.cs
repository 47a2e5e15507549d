using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    /// <summary>
    /// XY search over a point set (bathy plot export): points are kept in square buckets, so
    /// nearest-point, in-polygon and min/max queries only visit the buckets a query box covers.
    /// </summary>
    public class QuadSearcher
    {
        public enum SearchOptions
        {
            /// <summary>The point nearest in XY.</summary>
            Closest
        }

        private readonly double cellSize;
        private readonly Dictionary<long, List<EVector3D>> cells = new Dictionary<long, List<EVector3D>>();

        public QuadSearcher(List<EVector3D> points)
        {
            // Bucket side: the extent divided by the square root of the point count, so a bucket
            // holds about one point on evenly spread data.
            double xmin = double.MaxValue, xmax = double.MinValue, ymin = double.MaxValue, ymax = double.MinValue;
            foreach (var p in points)
            {
                xmin = Math.Min(xmin, p.x); xmax = Math.Max(xmax, p.x);
                ymin = Math.Min(ymin, p.y); ymax = Math.Max(ymax, p.y);
            }
            double extent = points.Count > 0 ? Math.Max(xmax - xmin, ymax - ymin) : 0;
            cellSize = extent > 0 ? extent / Math.Sqrt(points.Count) : 1;
            foreach (var p in points)
                AddPoint(p);
        }

        private long key(long i, long j)
        {
            return (i << 32) ^ (j & 0xffffffffL);
        }

        private long cell(double v)
        {
            return (long)Math.Floor(v / cellSize);
        }

        public void AddPoint(EVector3D p)
        {
            long k = key(cell(p.x), cell(p.y));
            if (!cells.TryGetValue(k, out var list))
                cells[k] = list = new List<EVector3D>();
            list.Add(p);
        }

        private IEnumerable<EVector3D> inBox(double x0, double x1, double y0, double y1)
        {
            long i0 = cell(x0), i1 = cell(x1), j0 = cell(y0), j1 = cell(y1);
            // A box covering more buckets than exist is answered by visiting every bucket.
            if ((i1 - i0 + 1) * (j1 - j0 + 1) > cells.Count)
            {
                foreach (var list in cells.Values)
                    foreach (var p in list)
                        if (p.x >= x0 && p.x <= x1 && p.y >= y0 && p.y <= y1)
                            yield return p;
                yield break;
            }
            for (long i = i0; i <= i1; i++)
                for (long j = j0; j <= j1; j++)
                    if (cells.TryGetValue(key(i, j), out var list))
                        foreach (var p in list)
                            if (p.x >= x0 && p.x <= x1 && p.y >= y0 && p.y <= y1)
                                yield return p;
        }

        /// <summary>The point nearest to <paramref name="p"/> in XY within the radius, or null.</summary>
        public EVector3D FindNearest(EVector3D p, double radius, SearchOptions option)
        {
            EVector3D best = null;
            double bestD2 = radius * radius;
            foreach (var q in inBox(p.x - radius, p.x + radius, p.y - radius, p.y + radius))
            {
                double dx = q.x - p.x, dy = q.y - p.y, d2 = dx * dx + dy * dy;
                if (d2 <= bestD2)
                {
                    bestD2 = d2;
                    best = q;
                }
            }
            return best;
        }

        /// <summary>The square of half side <paramref name="radius"/> around the point.</summary>
        public EPolygon2D GetPolygon(EVector3D center, double radius)
        {
            return new EPolygon2D(new EBoundingBox(center.x - radius, center.x + radius, center.y - radius, center.y + radius));
        }

        /// <summary>The points inside the polygon.</summary>
        public List<EVector3D> GetPoints(EPolygon2D polygon)
        {
            var bb = polygon.getBoundingBox();
            var res = new List<EVector3D>();
            foreach (var p in inBox(bb.xmin, bb.xmax, bb.ymin, bb.ymax))
                if (polygon.pointInside(p))
                    res.Add(p);
            return res;
        }

        /// <summary>The lowest and highest point (z) inside the polygon; null when there is none.</summary>
        public void FindMinMax(EPolygon2D polygon, out EVector3D min, out EVector3D max)
        {
            FindMinMax(polygon, null, 0, out min, out max);
        }

        /// <summary>
        /// As FindMinMax, skipping points that have a point of <paramref name="exclude"/> within the
        /// square of half side <paramref name="radius"/> around them.
        /// </summary>
        public void FindMinMax(EPolygon2D polygon, QuadSearcher exclude, double radius, out EVector3D min, out EVector3D max)
        {
            min = null;
            max = null;
            foreach (var p in GetPoints(polygon))
            {
                if (exclude != null && exclude.GetPoints(exclude.GetPolygon(p, radius)).Count > 0)
                    continue;
                if (min == null || p.z < min.z) min = p;
                if (max == null || p.z > max.z) max = p;
            }
        }
    }
}
