using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    /// <summary>
    /// Density based clustering (DBSCAN) of 3D points: a point with at least minPts points
    /// (itself included) within circleRadius is a core point; clusters are the core points reachable
    /// from each other plus their border points. Noise points belong to no cluster.
    /// </summary>
    public static partial class DBScanClustering
    {
        public class Point
        {
            public EVector3D p;
            /// <summary>0 while unvisited, -1 for noise, else the 1-based cluster number.</summary>
            public int clusterId;
            public Point(EVector3D p) { this.p = p; }
        }

        public static List<List<Point>> GetClusters(IList<EVector3D> points, double circleRadius, int minPts)
        {
            var pts = new List<Point>(points.Count);
            foreach (var v in points) pts.Add(new Point(v));

            // Grid of cell size circleRadius: neighbours lie in the 3x3 cells around a point (in xy),
            // their full 3D distance is checked afterwards.
            var grid = new Dictionary<long, List<int>>();
            Func<double, long> cell = d => (long)Math.Floor(d / circleRadius);
            Func<long, long, long> key = (cx, cy) => cx * 73856093L ^ cy * 19349663L;
            for (int i = 0; i < pts.Count; i++)
            {
                long k = key(cell(pts[i].p.x), cell(pts[i].p.y));
                if (!grid.TryGetValue(k, out var l)) grid[k] = l = new List<int>();
                l.Add(i);
            }
            double r2 = circleRadius * circleRadius;
            Func<int, List<int>> neighbours = i =>
            {
                var res = new List<int>();
                long cx = cell(pts[i].p.x), cy = cell(pts[i].p.y);
                for (long x = cx - 1; x <= cx + 1; x++)
                    for (long y = cy - 1; y <= cy + 1; y++)
                        if (grid.TryGetValue(key(x, y), out var l))
                            foreach (int j in l)
                            {
                                double dx = pts[j].p.x - pts[i].p.x, dy = pts[j].p.y - pts[i].p.y, dz = pts[j].p.z - pts[i].p.z;
                                if (dx * dx + dy * dy + dz * dz <= r2 && !res.Contains(j)) res.Add(j);
                            }
                return res;
            };

            var clusters = new List<List<Point>>();
            for (int i = 0; i < pts.Count; i++)
            {
                if (pts[i].clusterId != 0) continue;
                var n = neighbours(i);
                if (n.Count < minPts) { pts[i].clusterId = -1; continue; }
                var cluster = new List<Point>();
                clusters.Add(cluster);
                int id = clusters.Count;
                var queue = new Queue<int>(n);
                pts[i].clusterId = id;
                cluster.Add(pts[i]);
                while (queue.Count > 0)
                {
                    int j = queue.Dequeue();
                    if (pts[j].clusterId == -1) { pts[j].clusterId = id; cluster.Add(pts[j]); }
                    if (pts[j].clusterId != 0) continue;
                    pts[j].clusterId = id;
                    cluster.Add(pts[j]);
                    var nj = neighbours(j);
                    if (nj.Count >= minPts) foreach (int k in nj) queue.Enqueue(k);
                }
            }
            return clusters;
        }

        public static List<List<EVector3D>> ToVectorLists(List<List<Point>> clusters)
        {
            var res = new List<List<EVector3D>>();
            foreach (var c in clusters) res.Add(c.ConvertAll(x => x.p));
            return res;
        }
    }
}
