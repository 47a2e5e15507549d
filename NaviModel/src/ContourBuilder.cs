using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    /// <summary>
    /// Contours of a grid of ints (an IntMap, int.MinValue where empty) by marching squares: the iso
    /// lines of levels (isoBuilder) and the outline of where the grid has data (edgeBuilder). Grid
    /// positions go to the world through the transform; lines come as polylines in world coordinates
    /// with the level as z.
    /// </summary>
    public class ContourBuilder
    {
        /// <summary>One contour line: its points in world coordinates and whether it closes on itself.</summary>
        public class Polyline
        {
            public readonly List<EVector3D> points = new List<EVector3D>();
            public bool closed;

            /// <summary>The points, the first repeated at the end when the line is closed.</summary>
            public List<EVector3D> getPolyline()
            {
                var v = new List<EVector3D>(points);
                if (closed && v.Count > 0)
                    v.Add(new EVector3D(v[0]));
                return v;
            }
        }

        /// <summary>Joins the segments one level gives into polylines.</summary>
        public class LineBuilder
        {
            public readonly List<Polyline> m_vPolylines = new List<Polyline>();
        }

        public readonly LineBuilder isoBuilder = new LineBuilder();
        public readonly LineBuilder edgeBuilder = new LineBuilder();

        /// <summary>
        /// The iso lines of the levels z0, z0 + zstep, ... up to z1 (the grid's units). With
        /// <paramref name="joinLines"/> the segments are joined into polylines (else each segment is a line
        /// of its own). Lines end where the data ends (squares with an empty corner are left out); with
        /// <paramref name="closeAtBorder"/> empty cells count as below every level instead, so the lines
        /// close along the data's border.
        /// </summary>
        public void calculateContours(Transform t, IntMap map, long z0, long z1, long zstep, int cellSize, geometryProgress progress, bool joinLines, bool closeAtBorder)
        {
            if (zstep <= 0)
                return;
            long n = (z1 - z0) / zstep + 1;
            long i = 0;
            for (long z = z0; z <= z1; z += zstep)
            {
                progress?.Invoke((double)i++ / n);
                contourLevel(t, (x, y) => closeAtBorder && map.getPixel(x, y) == int.MinValue ? int.MinValue + 1 : map.getPixel(x, y), map.w, map.h, z, joinLines, isoBuilder);
            }
        }

        /// <summary>
        /// The outline of where the grid has data, after flooding the gaps: empty cells within
        /// <paramref name="numCells"/> cells of data count as data, so gaps up to twice that wide close.
        /// The grid's transform is in cm (a DTM's cells); the outline comes in metres, as its callers'
        /// boundaries do.
        /// </summary>
        public void calculateContoursFlooding(Transform t, IntMap map, int cellSize, progressCallback progress, int numCells)
        {
            int w = map.w, h = map.h;
            // Distance (in cells, along rows then columns) to the nearest cell with data.
            var has = new bool[w, h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    has[x, y] = map.getPixel(x, y) != int.MinValue;
            var rows = new bool[w, h];
            for (int y = 0; y < h; y++)
            {
                progress?.Invoke(0.5 * y / h, "Flooding");
                int last = -1;
                for (int x = 0; x < w; x++)
                {
                    if (has[x, y]) last = x;
                    rows[x, y] = last >= 0 && x - last <= numCells;
                }
                last = -1;
                for (int x = w - 1; x >= 0; x--)
                {
                    if (has[x, y]) last = x;
                    rows[x, y] |= last >= 0 && last - x <= numCells;
                }
            }
            var flooded = new bool[w, h];
            for (int x = 0; x < w; x++)
            {
                int last = -1;
                for (int y = 0; y < h; y++)
                {
                    if (rows[x, y]) last = y;
                    flooded[x, y] = last >= 0 && y - last <= numCells;
                }
                last = -1;
                for (int y = h - 1; y >= 0; y--)
                {
                    if (rows[x, y]) last = y;
                    flooded[x, y] |= last >= 0 && last - y <= numCells;
                }
            }
            progress?.Invoke(0.5, "Outline");
            // The mask, framed by a border of empty cells, is contoured at the half: its loops close.
            Func<int, int, int> mask = (x, y) => x > 0 && y > 0 && x <= w && y <= h && flooded[x - 1, y - 1] ? 2 : 0;
            var framed = new Transform((t.swcorner - t.u - t.v) * 0.01, t.u * 0.01, t.v * 0.01);
            contourLevel(framed, mask, w + 2, h + 2, 1, true, edgeBuilder);
            progress?.Invoke(1, "Outline");
        }

        /// <summary>A crossing of the level on a grid edge: the edge's lower corner and its direction (0 along x, 1 along y).</summary>
        private struct EdgeKey : IEquatable<EdgeKey>
        {
            public int x, y, dir;
            public bool Equals(EdgeKey o) => x == o.x && y == o.y && dir == o.dir;
            public override bool Equals(object obj) => obj is EdgeKey && Equals((EdgeKey)obj);
            public override int GetHashCode() => (x * 73856093) ^ (y * 19349663) ^ dir;
        }

        private static void contourLevel(Transform t, Func<int, int, int> value, int w, int h, long level, bool join, LineBuilder output)
        {
            var segments = new List<KeyValuePair<EdgeKey, EdgeKey>>();
            var position = new Dictionary<EdgeKey, EVector3D>();
            for (int y = 0; y + 1 < h; y++)
                for (int x = 0; x + 1 < w; x++)
                {
                    int a = value(x, y), b = value(x + 1, y), c = value(x + 1, y + 1), d = value(x, y + 1);
                    if (a == int.MinValue || b == int.MinValue || c == int.MinValue || d == int.MinValue)
                        continue;
                    int code = (a >= level ? 1 : 0) | (b >= level ? 2 : 0) | (c >= level ? 4 : 0) | (d >= level ? 8 : 0);
                    if (code == 0 || code == 15)
                        continue;
                    // The square's edges: bottom (a-b), right (b-c), top (d-c), left (a-d).
                    EdgeKey bottom = new EdgeKey { x = x, y = y, dir = 0 }, right = new EdgeKey { x = x + 1, y = y, dir = 1 };
                    EdgeKey top = new EdgeKey { x = x, y = y + 1, dir = 0 }, left = new EdgeKey { x = x, y = y, dir = 1 };
                    Action<EdgeKey, int, int> at = (k, v0, v1) =>
                    {
                        if (position.ContainsKey(k))
                            return;
                        double f = v1 == v0 ? 0.5 : (level - (double)v0) / (v1 - v0);
                        double gx = k.x + (k.dir == 0 ? f : 0), gy = k.y + (k.dir == 1 ? f : 0);
                        EVector2D p = t.swcorner + t.u * gx + t.v * gy;
                        position[k] = new EVector3D(p.x, p.y, level);
                    };
                    at(bottom, a, b);
                    at(right, b, c);
                    at(top, d, c);
                    at(left, a, d);
                    bool centreAbove = (a + (long)b + c + d) / 4.0 >= level;
                    switch (code)
                    {
                        case 1: case 14: segments.Add(Pair(left, bottom)); break;
                        case 2: case 13: segments.Add(Pair(bottom, right)); break;
                        case 3: case 12: segments.Add(Pair(left, right)); break;
                        case 4: case 11: segments.Add(Pair(right, top)); break;
                        case 6: case 9: segments.Add(Pair(bottom, top)); break;
                        case 7: case 8: segments.Add(Pair(left, top)); break;
                        case 5:
                            // a and c above: the centre decides whether they connect.
                            if (centreAbove) { segments.Add(Pair(left, top)); segments.Add(Pair(bottom, right)); }
                            else { segments.Add(Pair(left, bottom)); segments.Add(Pair(right, top)); }
                            break;
                        case 10:
                            if (centreAbove) { segments.Add(Pair(left, bottom)); segments.Add(Pair(right, top)); }
                            else { segments.Add(Pair(left, top)); segments.Add(Pair(bottom, right)); }
                            break;
                    }
                }
            if (!join)
            {
                foreach (var s in segments)
                {
                    var pl = new Polyline();
                    pl.points.Add(position[s.Key]);
                    pl.points.Add(position[s.Value]);
                    output.m_vPolylines.Add(pl);
                }
                return;
            }
            // Each crossing joins at most two segments (one per square beside its edge).
            var links = new Dictionary<EdgeKey, List<EdgeKey>>();
            foreach (var s in segments)
            {
                Link(links, s.Key, s.Value);
                Link(links, s.Value, s.Key);
            }
            var visited = new HashSet<EdgeKey>();
            // Open lines start at their ends, then the rest are loops.
            foreach (bool ends in new[] { true, false })
                foreach (var start in links.Keys)
                {
                    if (visited.Contains(start) || (ends && links[start].Count != 1))
                        continue;
                    var pl = new Polyline();
                    EdgeKey cur = start, prev = start;
                    bool first = true;
                    while (true)
                    {
                        visited.Add(cur);
                        pl.points.Add(position[cur]);
                        EdgeKey next = default(EdgeKey);
                        bool found = false;
                        foreach (EdgeKey k in links[cur])
                            if ((first || !k.Equals(prev)) && !visited.Contains(k))
                            {
                                next = k;
                                found = true;
                                break;
                            }
                        if (!found)
                        {
                            pl.closed = !ends && links[cur].Contains(start) && pl.points.Count > 2;
                            break;
                        }
                        prev = cur;
                        cur = next;
                        first = false;
                    }
                    output.m_vPolylines.Add(pl);
                }
        }

        private static KeyValuePair<EdgeKey, EdgeKey> Pair(EdgeKey a, EdgeKey b) => new KeyValuePair<EdgeKey, EdgeKey>(a, b);

        private static void Link(Dictionary<EdgeKey, List<EdgeKey>> links, EdgeKey a, EdgeKey b)
        {
            List<EdgeKey> l;
            if (!links.TryGetValue(a, out l))
                links[a] = l = new List<EdgeKey>(2);
            l.Add(b);
        }
    }
}
