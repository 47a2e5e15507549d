/*
 * Groups horizontal cell strips into clusters and derives each cluster's cell count, bounding box,
 * width, length, area, outline and pin point in metres. The constructor flood-fills from one seed
 * strip through a strip list sorted by y then xbeg, and marks each strip it takes as used so that
 * no later cluster takes it again. Strips join when they lie on neighbouring rows and share at
 * least one column. calculate_meta must be called with a depth tile cache before the outline,
 * area, width, length or pin are read. Outlines are traced by marking cells in a pixel map, adding
 * a unit edge for every cell side that has an empty neighbour, and welding those edges into rings,
 * which are then scaled to metres and draped onto the depth surface.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Linq;
namespace NaviModel.CellClusters
{
    // cell cluster is a set of cell strips adjacent to each other
    public class CellCluster : IComparable<CellCluster>
    {
        /// <summary>
        /// Filled lazily by getImageBox; null means it has not been computed yet.
        /// </summary>
        private ImageBox imageBox;
        /// <summary>
        /// This field, outline, area_m2, width_m and length_m are set only by calculate_meta, so
        /// until it runs they hold null or zero.
        /// </summary>
        private EVector3D pinPos_m;
        private Polygon outline;
        private double area_m2;
        public double width_m;
        public double length_m;

        public EVector3D pin_m { get { return pinPos_m; } }
        public double area { get { return area_m2; } }

        /// <summary>
        /// Member strips; the constructor sorts them by y, then by xbeg.
        /// </summary>
        public List<CellStrip> v = new List<CellStrip>();
        /// <summary>
        /// -1 marks the count as not computed; getNumCells fills it on the first call and reuses it
        /// afterwards.
        /// </summary>
        private int numCells = -1;

        /// <summary>
        /// k must be sorted by CellStrip.CompareTo and each strip's index must equal its position
        /// in k, because appendNeighbors scans outward from index and stops at the first row more
        /// than one away. The seed strip is marked used so the neighbour scans cannot add it a
        /// second time.
        /// </summary>
        public CellCluster(List<CellStrip> k, int i)
        {
            k[i].used = true;
            v.Add(k[i]);
            // v.Count is read again on every pass, so strips appended by appendNeighbors are
            // expanded in turn, and the walk ends when no unused strip overlaps any member.
            // Example: seed y=5 x 0..3 pulls in y=6 x 3..8, and that strip's own pass pulls in y=7
            // x 8..9, even though y=7 x 8..9 shares no column with the seed.
            for (int j = 0; j < v.Count; j++)
            {
                appendNeighbors(v[j], k);
            }
            // Strips are added in the order they are found, so sorting restores y-then-xbeg order.
            this.v.Sort();
        }

        // returns the number of cells of which this cluster consists
        public int getNumCells()
        {
            if (numCells == -1)
            {
                numCells = calculateNumCells(v);
            }
            return this.numCells;
        }

        public ImageBox getImageBox()
        {
            if (imageBox == null)
            {
                imageBox = calculateImageBox(v);
            }
            return this.imageBox;
        }

        public EVector3D getPinPosEN_m()
        {
            return pinPos_m;
        }

        public Polygon getOutline_m()
        {
            return this.outline;
        }

        // calculates width, length, area, polygon outline, drapes points onto surface,
        // calculates an EN point suitable for pinning
        public void calculate_meta(TileCache depth_tc)
        {
            // CellSize_cm is in centimetres, so each pixel measure is multiplied by cellSize *
            // 0.01 to give metres. With 50 cm cells, a cluster 10 pixels wide is 5 m wide, and 8
            // cells cover 8 × 0.25 = 2 m².
            int cellSize = depth_tc.CellSize_cm;
            EVector2D size_px = calculateSize_px(v);
            this.width_m = size_px.x * cellSize * 0.01;
            this.length_m = size_px.y * cellSize * 0.01;
            this.area_m2 = getNumCells() * (cellSize * 0.01 * cellSize * 0.01);

            // The pin is taken from the outline, so the outline has to be computed first.
            this.outline = calculateOutline_m(v, cellSize, depth_tc);
            pinPos_m = outline.getClosestPointToCenter();
        }

        /// <summary>
        /// Sums xend - xbeg + 1 over all strips; a strip with x 3..7 counts as 5 cells.
        /// </summary>
        private static int calculateNumCells(List<CellStrip> v)
        {
            int sum = 0;
            foreach (CellStrip cs in v)
            {
                sum += cs.numCells();
            }
            return sum;
        }

        // calculates the bounding box of the cell cluster in map image coords
        private static ImageBox calculateImageBox(List<CellStrip> v)
        {
            // Each cell covers a unit square, so a strip's far corner is (xend + 1, y + 1). A
            // strip at y=3 with x 2..5 therefore spans x 2..6 and y 3..4.
            ImageBox bounds = new ImageBox();
            foreach (CellStrip cs in v)
            {
                double xbeg = cs.xbeg;
                double xend = cs.xend + 1;
                double ybeg = cs.y;
                double yend = cs.y + 1;
                bounds.Add(xbeg, ybeg, 0);
                bounds.Add(xend, yend, 0);
            }
            return bounds;
        }

        /// <summary>
        /// Drapes the outer edge and every hole ring, changing their points in place.
        /// </summary>
        private static void drape(Polygon outline, TileCache tc)
        {
            drape(outline.outeredge, tc);
            foreach (List<EVector3D> hole in outline.holes)
            {
                drape(hole, tc);
            }
        }

        // given a list of sorted touching strips, calculate the list of outer
        // edge positions in map grid uv
        public static List<EVector3D> calculateEdge_uv(List<CellStrip> v)
        {
            // Every member cell is set to 1, and a getPixel result of int.MinValue marks a
            // position with no cell, which means the side facing it is exposed.
            QuadMap map = new QuadMap();
            foreach (CellStrip cs in v)
            {
                for (int i = cs.xbeg; i <= cs.xend; i++)
                {
                    map.setPixel(i, cs.y, 1);
                }
            }
            EdgeWelder ew = new EdgeWelder();
            foreach (CellStrip cs in v)
            {
                int y = cs.y;
                for (int x = cs.xbeg; x <= cs.xend; x++)
                {
                    bool left = map.getPixel(x - 1, y) == int.MinValue;
                    bool above = map.getPixel(x, y + 1) == int.MinValue;
                    bool right = map.getPixel(x + 1, y) == int.MinValue;
                    bool below = map.getPixel(x, y - 1) == int.MinValue;
                    // Each exposed side adds one unit edge. The four directions chain head to tail
                    // around a cell (left side upward, top rightward, right side downward, bottom
                    // leftward), so EdgeWelder can join the edges into lists.
                    if (left)
                    {
                        ew.add(x, y, x, y + 1, 0);
                    }
                    if (above)
                    {
                        ew.add(x, y + 1, x + 1, y + 1, 0);
                    }
                    if (right)
                    {
                        ew.add(x + 1, y + 1, x + 1, y, 0);
                    }
                    if (below)
                    {
                        ew.add(x + 1, y, x, y, 0);
                    }
                }
            }
            // Only the welded list with the most points is returned, and it is taken as the outer
            // edge; any hole rings are dropped.
            return Alvetro.Common.SystemExtensions.EnumerableExtensions.MaxBy(ew.getEdges(), x => x.Count);
        }

        // given a list of sorted touching strips, calculate the list of outline positions in meter
        private static Polygon calculateOutline_m(List<CellStrip> v, int cellSize, TileCache tc)
        {
            // Uses the same edge extraction as calculateEdge_uv, but on a byte map whose empty
            // value is 0, and with every unit edge running in the opposite direction.
            QuadMap<byte> map = new QuadMap<byte>(0);
            foreach (CellStrip cs in v)
            {
                for (int i = cs.xbeg; i <= cs.xend; i++)
                {
                    map.setPixel(i, cs.y, 1);
                }
            }
            EdgeWelder ew = new EdgeWelder();
            map.iterateValues((x, y, z) =>
            {
                bool left = map.getPixel(x - 1, y) == 0;
                bool above = map.getPixel(x, y + 1) == 0;
                bool right = map.getPixel(x + 1, y) == 0;
                bool below = map.getPixel(x, y - 1) == 0;
                if (left)
                {
                    ew.add(x, y + 1, x, y, 0);
                }
                if (above)
                {
                    ew.add(x + 1, y + 1, x, y + 1, 0);
                }
                if (right)
                {
                    ew.add(x + 1, y, x + 1, y + 1, 0);
                }
                if (below)
                {
                    ew.add(x, y, x + 1, y, 0);
                }
            });
            // Grid corner coordinates are scaled to metres in place: with 50 cm cells, corner (4,
            // 7) becomes (2.0, 3.5). z is set to 0 here and is replaced when the outline is
            // draped.
            List<List<EVector3D>> edges = ew.getEdges();
            foreach (List<EVector3D> edge in edges)
            {
                for (int i = 0; i < edge.Count; i++)
                {
                    EVector3D p_px = edge[i];
                    double x_m = (p_px.x * cellSize) * 0.01;
                    double y_m = (p_px.y * cellSize) * 0.01;
                    edge[i].set(x_m, y_m, 0);
                }
            }
            // The first welded list becomes the outer edge and all the others become holes, so the
            // result depends on the order EdgeWelder returns them in.
            Polygon outline = new Polygon() { outeredge = edges[0], holes = edges.GetRange(1, edges.Count - 1) };
            drape(outline, tc);
            return outline;
        }

        private static EVector2D calculateSize_px(List<CellStrip> v)
        {
            // All four corners of every strip are collected so that width and length measure the
            // full cell footprint, not just the cell origins.
            List<EVector3D> pts = new List<EVector3D>();
            foreach (CellStrip cs in v)
            {
                double xbeg = cs.xbeg;
                double xend = cs.xend + 1;
                double ybeg = cs.y;
                double yend = cs.y + 1;
                pts.Add(new EVector3D(xbeg, ybeg, 0));
                pts.Add(new EVector3D(xend, ybeg, 0));
                pts.Add(new EVector3D(xbeg, yend, 0));
                pts.Add(new EVector3D(xend, yend, 0));
            }
            double w, l;
            // The returned vector holds the width in x and the length in y.
            Geometry.getWidthAndLengthOfPointCloud(pts, out w, out l);
            return new EVector2D(w, l);
        }

        /// <summary>
        /// Points are in metres but the tile cache is queried in centimetres, hence the × 100. The
        /// returned z values are scaled by 0.01 at the end, so 1250 becomes 12.5.
        /// </summary>
        private static void drape(List<EVector3D> v, TileCache tc)
        {
            foreach (EVector3D p_m in v)
            {
                p_m.z = tc.getInterpolatedz_at_any_cost(p_m.x * 100, p_m.y * 100, 0);
            }
            // If no point received a depth there is nothing to interpolate from, so every z is set
            // to 0 and the scaling step is skipped.
            if (v.All(k => k.z == EVector3D.GetUnknownzValue()))
            {
                foreach (EVector3D p_m in v)
                {
                    p_m.z = 0;
                }
                return;
            }
            // Otherwise, unknown z values are filled in from the known ones before the scaling
            // step.
            Geometry.InterpolateInvalid_z(v, EVector3D.GetUnknownzValue());
            foreach (EVector3D p_m in v)
            {
                p_m.z *= .01;
            }
        }

        /// <summary>
        /// True when the strips rise in y and, within one row, each strip ends before the next one
        /// begins. (y=2, x 0..3) followed by (y=2, x 3..5) fails because they share column 3. Empty
        /// and single-strip lists count as sorted.
        /// </summary>
        public static bool isSorted(List<CellStrip> v)
        {
            for (int i = 1; i < v.Count; i++)
            {
                CellStrip a = v[i - 1];
                CellStrip b = v[i];
                if (a.y > b.y)
                {
                    return false;
                }
                else if ((a.y == b.y && a.xend >= b.xbeg))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Scans k outward from strip.index in both directions and stops at the first strip more
        /// than one row away, which is only correct when k is sorted by y. Rows y-1, y and y+1 are
        /// visited; each unused strip among them that shares a column with strip is marked used and
        /// appended to v.
        /// </summary>
        private void appendNeighbors(CellStrip strip, List<CellStrip> k)
        {
            // go down
            for (int i = strip.index - 1; i >= 0; i--)
            {
                if (k[i].y < strip.y - 1)
                {
                    break;
                }
                else if (!k[i].used && k[i].overlapsx(strip))
                {
                    k[i].used = true;
                    this.v.Add(k[i]);
                }
            }
            // go up
            for (int i = strip.index + 1; i < k.Count; i++)
            {
                if (k[i].y > strip.y + 1)
                {
                    break;
                }
                else if (!k[i].used && k[i].overlapsx(strip))
                {
                    k[i].used = true;
                    this.v.Add(k[i]);
                }
            }
        }

        /// <summary>
        /// Sorts biggest first: more cells, then a larger bounding-box area, a taller box, a wider
        /// box and a higher centre y each come earlier, because each of those comparisons is
        /// negated. Only the final tie-break on centre x is ascending. A 20-cell cluster sorts
        /// before a 12-cell one.
        /// </summary>
        public int CompareTo(CellCluster other)
        {
            int compare = getNumCells().CompareTo(other.getNumCells());
            if (compare != 0)
            {
                return -compare;
            }
            ImageBox pbox = getImageBox();
            ImageBox qbox = other.getImageBox();
            double parea = pbox.dx * pbox.dy;
            double qarea = qbox.dx * qbox.dy;
            compare = parea.CompareTo(qarea);
            if (compare != 0)
            {
                return -compare;
            }
            compare = pbox.dy.CompareTo(qbox.dy);
            if (compare != 0)
            {
                return -compare;
            }
            compare = pbox.dx.CompareTo(qbox.dx);
            if (compare != 0)
            {
                return -compare;
            }
            compare = pbox.Center.y.CompareTo(qbox.Center.y);
            if (compare != 0)
            {
                return -compare;
            }
            return pbox.Center.x.CompareTo(qbox.Center.x);
        }

        /// <summary>
        /// An outline in metres, made of one outer ring plus a list of hole rings, each ring being
        /// a list of points.
        /// </summary>
        public class Polygon
        {
            public List<EVector3D> outeredge;
            public List<List<EVector3D>> holes;

            /// <summary>
            /// Ring areas are taken as absolute values, so winding direction has no effect; the
            /// area of each hole is subtracted from the outer area.
            /// </summary>
            public double area()
            {
                double area = Math.Abs(Geometry.area(outeredge));
                foreach (List<EVector3D> hole in holes)
                {
                    area -= Math.Abs(Geometry.area(hole));
                }
                return area;
            }

            // packs this outline of outeredge and holes into one list of positions
            public List<EVector3D> pack()
            {
                List<EVector3D> all = new List<EVector3D>();
                all.AddRange(outeredge);
                foreach (List<EVector3D> hole in holes)
                {
                    all.AddRange(hole);
                }
                return all;
            }

            // outeredge and holes are outline parts. Joined by pack() they form the outline
            public List<List<EVector3D>> parts()
            {
                List<List<EVector3D>> parts = new List<List<EVector3D>>();
                parts.Add(outeredge);
                parts.AddRange(holes);
                return parts;
            }

            // inverse distance weighted z over the outer ring and hole rings;
            // returns 0 when there is no ring or no valid sample
            public double getZ_IDW(double x, double y, double power = 2, double epsilon = 1e-9)
            {
                // Without an outer ring there is nothing to weight, and a power that is zero or
                // negative falls back to 2.
                if (outeredge == null || outeredge.Count == 0) return 0;
                if (power <= 0) power = 2;

                // Distance-squared accumulator with exact-hit fast path.
                double sumW = 0, sumZW = 0;
                double exactZ = double.NaN;
                bool exactHit = false, anyPoint = false;

                // The outer ring is accumulated first, then each hole; an exact hit on any ring
                // ends the search at once with that point's z.
                exactHit = AccumulateIDW(outeredge,   x, y, power, epsilon, ref sumW, ref sumZW, ref exactZ, ref anyPoint);
                if (exactHit) return exactZ;

                if (holes != null)
                {
                    for (int h = 0; h < holes.Count && !exactHit; h++)
                    {
                        exactHit = AccumulateIDW(holes[h], x, y, power, epsilon, ref sumW, ref sumZW, ref exactZ, ref anyPoint);
                        if (exactHit) return exactZ;
                    }
                }

                // Returns 0 when no point with a non-NaN z contributed a weight.
                if (!anyPoint || sumW == 0) return 0;
                return sumZW / sumW;
            }

            /// <summary>
            /// Adds each point's weight 1 / d^power, computed as d2^(power/2); with power 2, a
            /// point at distance 2 has d2 = 4 and weight 0.25. A point within squared distance
            /// epsilon counts as an exact hit, and its z is returned as it is, before the NaN
            /// check. Other points with a NaN z are skipped.
            /// </summary>
            private static bool AccumulateIDW(List<EVector3D> pts, double x, double y,
                double power, double epsilon,
                ref double sumW, ref double sumZW, ref double exactZ, ref bool anyPoint)
            {
                if (pts == null) return false;
                for (int i = 0; i < pts.Count; i++)
                {
                    EVector3D p = pts[i];
                    double dx = x - p.x;
                    double dy = y - p.y;
                    double d2 = dx * dx + dy * dy;
                    if (d2 <= epsilon) { exactZ = p.z; return true; }
                    if (double.IsNaN(p.z)) continue;
                    double w = 1.0 / System.Math.Pow(d2, 0.5 * power);
                    sumW  += w;
                    sumZW += w * p.z;
                    anyPoint = true;
                }
                return false;
            }

            /// <summary>
            /// Fewer than three outer points cannot enclose an area, so the origin is returned.
            /// </summary>
            public EVector3D getClosestPointToCenter()
            {
                if (outeredge == null || outeredge.Count < 3)
                {
                    return new EVector3D(0, 0, 0);
                }
                double sumX = 0;
                double sumY = 0;
                double sumZ = 0;

                for (int i = 0; i < outeredge.Count; i++)
                {
                    EVector3D v = outeredge[i];
                    sumX += v.x;
                    sumY += v.y;
                    sumZ += v.z;
                }

                // The centre is the mean of the outer vertices, not an area centroid, and its z is
                // the mean z of the outer ring.
                double invN = 1.0 / outeredge.Count;
                double cx = sumX * invN;
                double cy = sumY * invN;
                double cz = sumZ * invN;

                // If the mean lies inside the outer ring it is returned. Otherwise, for example
                // when a U-shaped cluster's mean falls in the notch, a copy of the nearest outer
                // vertex is returned instead.
                if (PointInPolygon(outeredge, cx, cy))
                {
                    return new EVector3D(cx, cy, cz);
                }

                double bestDist = double.MaxValue;
                EVector3D best = outeredge[0];

                for (int i = 0; i < outeredge.Count; i++)
                {
                    EVector3D v = outeredge[i];
                    double dx = v.x - cx;
                    double dy = v.y - cy;
                    double d = dx * dx + dy * dy;

                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = v;
                    }
                }

                return new EVector3D(best.x, best.y, best.z);
            }

            /// <summary>
            /// Even-odd ray test: each edge from ring[j] to ring[i] whose ends lie on opposite
            /// sides of the horizontal line at y toggles the result when the crossing lies to the
            /// right of x. j = i++ keeps j one step behind i, starting with the closing edge from
            /// the last point to the first.
            /// </summary>
            private static bool PointInPolygon(List<EVector3D> ring, double x, double y)
            {
                bool inside = false;
                int count = ring.Count;
                int i = 0;
                int j = count - 1;

                while (i < count)
                {
                    EVector3D pi = ring[i];
                    EVector3D pj = ring[j];
                    if (pi.y > y != pj.y > y &&
                        x < (pj.x - pi.x) * (y - pi.y) / (pj.y - pi.y == 0 ? 1e-30 : pj.y - pi.y) + pi.x)
                    {
                        inside = !inside;
                    }
                    j = i++;
                }
                return inside;
            }
        }
    }
}
