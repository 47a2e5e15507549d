/*
 * Splits a square tile of grid cells into horizontal runs ("strips") and groups those strips into
 * clusters. It sorts cells as empty, passing a value filter, or failing it. CollectStrips walks
 * one tile row by row and appends runs to caller-supplied lists, using a Region to skip cells and
 * a cellfilter to classify values. CreateClusters then sorts the strips, joins runs on the same
 * row and builds CellCluster objects from the result, reporting progress in two stages.
 * saveStripsAsImage draws a strip list as a bitmap, shrinking it when it is too wide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using System.Drawing.Imaging;
using System.Drawing;

namespace NaviModel.CellClusters
{
    public class CellClustering
    {
        /// <summary>
        /// Fills the three lists with strips from tile (ttt[0], ttt[1]) of size w by w. A null list
        /// means that category is not collected. A null map treats every in-region cell as empty.
        /// </summary>
        public static void CollectStrips(int[] map, int[] ttt, int w, List<CellStrip> positiveStrips, List<CellStrip> negativeStrips, List<CellStrip> emptyStrips, Region region, cellfilter f)
        {
            // The tile index times the tile width gives the global cell position of the tile's
            // first column and row.
            int xOffset = ttt[0] * w;
            int yOffset = ttt[1] * w;
            // Index into map, read row-major. It advances for every cell, including those outside
            // the region, so it stays aligned with the tile's w*w values.
            int valueIndex = 0;
            for (int y = yOffset; y < yOffset + w; y++)
            {
                // The strips are reset at each row, so a run never wraps onto the next row.
                CellStrip emptyStrip = null;
                CellStrip positiveStrip = null;
                CellStrip negativeStrip = null;
                for (int x = xOffset; x < xOffset + w; x++)
                {

                    // A skipped cell leaves a gap in x, so the next collected cell in that
                    // category starts a new strip instead of extending the old one.
                    if (region.cellInside(x, y))
                    {
                        // int.MinValue marks a cell with no value. With a gefilter of 5, a row
                        // holding (no value, 5, 6, 3) gives one empty strip of length 1, one
                        // positive strip of length 2 and one negative strip of length 1.
                        int val = (map == null) ? int.MinValue : map[valueIndex];

                        // we make empty, positive and negative strips independently so 
                        // an empty cell does not belong to a positive strip
                        if (val == int.MinValue)
                        {
                            addCellToStrip(x, y, ref emptyStrip, emptyStrips);
                        }
                        else if (f.isClusterCell(val))
                        {
                            addCellToStrip(x, y, ref positiveStrip, positiveStrips);
                        }
                        else
                        {
                            addCellToStrip(x, y, ref negativeStrip, negativeStrips);
                        }
                    }
                    valueIndex++;
                }
            }
        }

        /// <summary>
        /// Extends the current run by one cell if x directly follows its end; otherwise starts a
        /// new one-cell strip and appends it to v. Because current is passed by ref, the caller's
        /// per-row strip tracks the newest run.
        /// </summary>
        private static void addCellToStrip(int x, int y, ref CellStrip current, List<CellStrip> v)
        {
            if (v == null)
            {
                return;
            }
            // For example, with current covering 4..6, x = 7 extends it to 4..7, but x = 9 starts
            // a new strip at 9.
            if (current == null || x != current.xend + 1) // not a match or null
            {
                current = new CellStrip();
                current.y = y;
                current.xbeg = x;
                v.Add(current);
            }
            current.xend = x;
        }

        /// <summary>
        /// Sorting must happen first, because the horizontal merge only compares each strip with
        /// the one before it.
        /// </summary>
        public static List<CellCluster> CreateClusters(List<CellStrip> cellStrips, Alvetro.Common.MGeometry.progressCallback cb)
        {
            SplitProgress sp = new SplitProgress("Merging strips", cb);
            cellStrips.Sort();
            cellStrips = mergeHorizontally(cellStrips, sp.startStage(0.5));
            return createClusters(cellStrips, sp.startStage(1.0));
        }
        /// <summary>
        /// Walks the sorted strips and folds each one into the running strip when mergeStrip allows
        /// it. The merge changes xend and edge on the input objects themselves, so the returned
        /// list shares those objects.
        /// </summary>
        private static List<CellStrip> mergeHorizontally(List<CellStrip> cellStrips, Alvetro.Common.MGeometry.progressCallback cb)
        {
            if (cellStrips.Count < 2)
            {
                return cellStrips;
            }
            // The merge is only correct for strips sorted so that neighbours on a row come one
            // after another.
            EUtil.Assert(CellCluster.isSorted(cellStrips));
            List<CellStrip> v = new List<CellStrip>();
            CellStrip currentStrip = cellStrips[0];
            v.Add(currentStrip);


            for (int j = 1; j < cellStrips.Count; j++)
            {
                if (mergeStrip(currentStrip, cellStrips[j])) // have updated the current strip
                {
                    // Taking the newer strip's edge flag lets a following strip be checked against
                    // the flag of the last strip that was joined.
                    currentStrip.xend = cellStrips[j].xend;
                    currentStrip.edge = cellStrips[j].edge;
                }
                else // need a new strip
                {
                    currentStrip = cellStrips[j];
                    v.Add(currentStrip);
                }
                // Progress goes from near 0 up to 1 as strips are consumed.
                if (cb != null) cb((j + 1.0) / cellStrips.Count, null);
            }
            return v;
        }

        /// <summary>
        /// Numbers each strip by its position and clears its used flag, then seeds a new cluster
        /// from each strip still unused when the loop reaches it. The CellCluster constructor
        /// receives the whole list and the start index, so strips it has marked used are skipped as
        /// seeds.
        /// </summary>
        private static List<CellCluster> createClusters(List<CellStrip> cellStrips, Alvetro.Common.MGeometry.progressCallback cb)
        {
            applyCellStripIndex(cellStrips);

            List<CellCluster> clusters = new List<CellCluster>();
            for (int i = 0; i < cellStrips.Count; i++)
            {
                if (cellStrips[i].used == false)
                {
                    CellCluster c = new CellCluster(cellStrips, i);
                    clusters.Add(c);
                }
                cb((i + 1.0) / cellStrips.Count, "Building Clusters");
            }
            // sort before returning
            clusters.Sort();
            return clusters;
        }
        /// <summary>
        /// Two strips on the same row merge when they touch, such as 2..4 followed by 5..7, which
        /// becomes 2..7. They also merge when both carry the edge flag, even across a gap, so 2..4
        /// and 8..9 become 2..9.
        /// </summary>
        private static Boolean mergeStrip(CellStrip currentStrip, CellStrip newStrip)
        {
            if (currentStrip.y != newStrip.y) return false;
            if (currentStrip.xend + 1 == newStrip.xbeg) return true;
            if (currentStrip.edge && newStrip.edge) return true;
            return false;
        }
        private static void applyCellStripIndex(List<CellStrip> cellStrips)
        {
            for (int i = 0; i < cellStrips.Count; i++)
            {
                cellStrips[i].index = i;
                cellStrips[i].used = false;
            }
        }

        /// <summary>
        /// Renders each strip as a one-pixel-high line inside the strips' bounding box. Edge strips
        /// are drawn green and the rest red.
        /// </summary>
        public static void saveStripsAsImage(List<CellStrip> cellStrips, string fn)
        {
            EBoundingBoxi ib = new EBoundingBoxi();
            foreach (CellStrip cellStrip in cellStrips)
            {
                ib.add(cellStrip.xbeg, cellStrip.y, 0);
                ib.add(cellStrip.xend, cellStrip.y, 0);
            }
            int overview = 1;
            int dx = ib.dx + 1;
            int dy = ib.dy + 1;
            // The scale factor doubles until the image is at most 10000 pixels wide; the height is
            // not limited. A span of 25000 cells gives 12500 at factor 2 and 6250 at factor 4.
            while (dx > 10000)
            {
                overview = overview * 2;
                // Adding overview - 1 before dividing rounds up, so the last partial block still
                // gets a pixel.
                dx = (ib.dx + 1 + (overview - 1)) / overview;
                dy = (ib.dy + 1 + (overview - 1)) / overview;
            }
            var img = new Bitmap(dx, dy);
            var g = Graphics.FromImage(img);
            for (int i = 0; i < cellStrips.Count; i++)
            {
                var cs = cellStrips[i];
                int xbeg = (cs.xbeg - ib.xmin) / overview;
                int xend = ((cs.xend - ib.xmin) + 1) / overview;
                int y = (cs.y - ib.ymin) / overview;
                // The row is flipped (dy - 1 - y), so larger y values appear higher in the image.
                g.FillRectangle(cs.edge ? Brushes.Green : Brushes.Red, xbeg, dy - 1 - y, xend - xbeg, 1);
            }
            img.Save(fn);
            img.Dispose();
        }


        public CellClustering() { }

        public abstract class Region
        {
            public abstract bool cellInside(int x, int y);
            public abstract bool enInside(double e, double n);
            public abstract bool boxOutside(EBoundingBox bb);
        }
        /// <summary>
        /// A region bounded by a polygon in coordinate units. A cell (x, y) covers the square from
        /// x*cellSize to (x+1)*cellSize. A null polygon accepts everything.
        /// </summary>
        public class PolygonRegion : Region
        {
            int cellSize;
            EPolygon2D pol;
            public PolygonRegion(EPolygon2D pol, int cellSize)
            {
                this.pol = pol;
                this.cellSize = cellSize;
            }

            public override bool boxOutside(EBoundingBox bb)
            {
                if (pol == null) return false;
                return pol.Touch(bb) == false;
            }

            /// <summary>
            /// A cell counts as inside when its square merely touches the polygon, so boundary
            /// cells that are partly covered are included.
            /// </summary>
            public override bool cellInside(int x, int y)
            {
                if (pol == null) return true;
                EBoundingBox bb = new EBoundingBox();
                bb.xmin = x * this.cellSize;
                bb.ymin = y * this.cellSize;
                bb.xmax = bb.xmin + this.cellSize;
                bb.ymax = bb.ymin + this.cellSize;
                return pol.Touch(bb);
            }
            public override bool enInside(double e, double n)
            {
                if (pol == null) return true;
                return pol.Contains(e, n);
            }

            internal bool valid()
            {
                return pol != null;
            }
        }
        public class AcceptAllRegion : Region
        {
            public override bool cellInside(int x, int y)
            {
                return true;
            }
            public override bool enInside(double e, double n)
            {
                return true;
            }
            public override bool boxOutside(EBoundingBox bb)
            {
                return false;
            }
        }

        public abstract class cellfilter
        {
            public abstract bool isClusterCell(int val);
        }

        /// <summary>
        /// Accepts values below the limit. Paired with gefilter at the same limit, every value goes
        /// to exactly one of the two.
        /// </summary>
        public class ltfilter : cellfilter
        {
            double limit;
            public ltfilter(double limit)
            {
                this.limit = limit;
            }

            public override bool isClusterCell(int val)
            {
                return val < limit;
            }
        }
        public class gefilter : cellfilter
        {
            double limit;
            public gefilter(double limit)
            {
                this.limit = limit;
            }

            public override bool isClusterCell(int val)
            {
                return val >= limit;
            }
        }
    }
}
