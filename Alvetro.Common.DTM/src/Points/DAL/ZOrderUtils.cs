/*
 * Computes z-order keys from east/north coordinates and uses them to find the point blobs a
 * polygon or box can touch. For a polygon, BlobListCollector splits a quad-aligned root box
 * recursively and gathers blobs by z range. For a box, aligned square sub-boxes whose keys form
 * contiguous ranges cover the area. The blob list is deduplicated and passed with a matching point
 * filter to iteratePoints, so points outside the area are filtered out.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;

namespace Alvetro.Common.DTM.Points.DAL
{
    public static class ZOrderUtils
    {
        class BlobListCollector
        {
            IZOrderPointDB pointDB;
            int cellSize;
            int tileSize;
            BlobList blobList = new BlobList();

            public BlobListCollector(IZOrderPointDB pointDB, int cellSize)
            {
                this.pointDB = pointDB;
                this.cellSize = cellSize;
                // A tile is 64 cells on a side.
                this.tileSize = cellSize << 6;
            }

            public BlobList getTilesInBoundary(EPolygon2D boundary)
            {
                var bb = EBoundingBox.CalculateQuadRootBox(boundary, tileSize);
                collectTiles(boundary, bb);
                blobList.removeDuplicate();
                return blobList;
            }

            void inside(EBoundingBox bb)
            {
                long from, to;
                getZRange(bb, out from, out to);
                blobList.AddRange(pointDB.getBlobsInRange(from, to));
            }

            bool intersecting(EBoundingBox bb)
            {
                long from, to;
                getZRange(bb, out from, out to);
                if (!pointDB.rangeTouched(from, to))
                    return false;
                // At tile size the box is not split further: its blobs are taken whole and
                // recursion stops.
                if (bb.dx == tileSize)
                {
                    blobList.AddRange(pointDB.getBlobsInRange(from, to));
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Takes the keys of the lower-left cell and of the cell just inside the max corner;
            /// subtracting 1.0 leaves the max edge to the next box. For a square aligned to its own
            /// power-of-two size in cells, every cell key lies between these two.
            /// </summary>
            void getZRange(EBoundingBox bb, out long z0, out long z1)
            {
                int xz0 = (int)bb.xmin;
                int yz0 = (int)bb.ymin;
                int xz1 = (int)(bb.xmax - 1.0);
                int yz1 = (int)(bb.ymax - 1.0);

                z0 = ZOrderUtils.zfromEN(xz0, yz0, cellSize);
                z1 = ZOrderUtils.zfromEN(xz1, yz1, cellSize);
            }
            /// <summary>
            /// True when the box is square and its side is tileSize times a power of two below
            /// 2^30.
            /// </summary>
            bool box_is_a_proper_tile(EBoundingBox bb)
            {
                if (bb.dx != bb.dy)
                    return false;
                long x = tileSize;
                for (int i = 0; i < 30; i++)
                {
                    if (bb.dx == x)
                    {
                        return true;
                    }
                    x = (x << 1);
                }
                return false;
            }

            /// <summary>
            /// An outside box is dropped, and a BoxIntersecting code adds every blob in the box's z
            /// range without splitting. Otherwise, intersecting decides whether the box is split
            /// into four quads.
            /// </summary>
            void collectTiles(EPolygon2D boundary, EBoundingBox bb)
            {
                var cl = boundary.calculateClipCode(bb);

                if (cl == EPolygon2D.ClipCodes.BoxOusidePolygon)
                    return;
                if (cl == EPolygon2D.ClipCodes.BoxIntersecting)
                {
                    inside(bb);
                    return;
                }
                if (intersecting(bb))
                {
                    collectTiles(boundary, bb.GetQuad(0));
                    collectTiles(boundary, bb.GetQuad(1));
                    collectTiles(boundary, bb.GetQuad(2));
                    collectTiles(boundary, bb.GetQuad(3));
                }
            }
        }

        public static IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(IZOrderPointDB pointDB, int cellSize, EPolygon2D polygon, progressCallback cb)
        {
            var blc = new BlobListCollector(pointDB, cellSize);
            var ptBlc = blc.getTilesInBoundary(polygon);
            return pointDB.iteratePoints(ptBlc, createPolygonFilter(polygon), cb);
        }

        public static IEnumerable<List<DatabaseRecord>> iteratePointsInBox(IZOrderPointDB pointDB, int cellSize, EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge=true)
        {//x0, y0, x1, y1 boundingbox
            var ptBlc = new BlobList();
            if (bb.dx > 10000000.0 || bb.dy > 10000000.0)
            {// indeholder flere tal end int limit, tjek ikke alle cellere.
                ptBlc = pointDB.getBlobsInRange( long.MinValue, long.MaxValue);
            }
            else
            {
                // get parameters required to collect the tiles to search
                int iSubBoxSize_px = getSubBoxSize_px(bb, cellSize);
                int iSubBoxSize_cm = iSubBoxSize_px * cellSize;
                int subX0;
                int subY0;
                Geometry.calculateMapCell(bb.xmin, bb.ymin, iSubBoxSize_cm, out subX0, out subY0);
                // Start corners are multiples of the sub-box size, so each sub-box's keys run from
                // bOx through bOx + px² - 1.
                int startX = subX0 * iSubBoxSize_cm;
                int startY = subY0 * iSubBoxSize_cm;

                int y = startY;
                // The do-while visits at least one sub-box per row and column, even for an empty
                // box.
                do
                {
                    int x = startX;
                    do
                    {
                        long bOx = zfromEN(x, y, cellSize);// beginning of x,y cell
                        long eOx = bOx + iSubBoxSize_px * iSubBoxSize_px - 1;// end of x,y cell
                        ptBlc.AddRange(pointDB.getBlobsInRange(bOx, eOx));
                        x += iSubBoxSize_cm;
                    } while (!isAtEnd(includePointsOnMaxEdge, x, bb.xmax));
                    y += iSubBoxSize_cm;
                } while (!isAtEnd(includePointsOnMaxEdge, y, bb.ymax));
                ptBlc.removeDuplicate();
            }

            var filter = createBoxFilter(bb, includePointsOnMaxEdge);

            return pointDB.iteratePoints(ptBlc, filter, cb);
        }
        /// <summary>
        /// When the max edge is included, a sub-box starting exactly at end is still visited;
        /// otherwise the loop stops there.
        /// </summary>
        public static bool isAtEnd(bool includePointsOnMaxEdge, int e, double end)
        {
            if (includePointsOnMaxEdge)
            {
                if (e <= end)
                    return false;
                return true;
            }
            else
            {
                if (e < end)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Returns the smallest power of two not below 0.3 of the shorter side in cells, and at
        /// least 1. Example: a 1000 × 2000 cm box with cellSize 10 gives 30, so 32 cells, or 320 cm
        /// sub-boxes.
        /// </summary>
        private static int getSubBoxSize_px(EBoundingBox bb, int cellSize)
        {// helper function till iteratePoints

            int maxGridSize = (int)Math.Round(0.3* Math.Min(bb.dx, bb.dy)/ cellSize);
            int i;
            for (i = 1; i < maxGridSize; i <<= 1) ;

            return i;
        }

        private static PointFilter createBoxFilter(EBoundingBox bb, bool includePointsOnMaxEdge)
        {
            if (includePointsOnMaxEdge)
                return new BoundingBoxFilter(bb);
            else
            {
                return new BoundingBoxFilterExclusive(bb);
            }
        }
        private static PointFilter createPolygonFilter(EPolygon2D polygon)
        {
            return new PolygonFilter(polygon);
        }

        /// <summary>
        /// For an empty list, zLow stays Int64.MaxValue and zHigh Int64.MinValue.
        /// </summary>
        public static void getZOrder(in List<DatabaseRecord> points, int cellSize, out long zLow, out long zHigh)
        {
            zLow = Int64.MaxValue;
            zHigh = Int64.MinValue;
            foreach (var p in points)
            {
                var z = zfromEN(p.E_cm_asInteger, p.N_cm_asInteger, cellSize);
                if (z < zLow) zLow = z;
                if (z > zHigh) zHigh = z;
            }
        }

        /// <summary>
        /// Interleaves the low 16 bits: x bit i goes to bit 2i and y bit i to bit 2i+1. Example: x
        /// = 3, y = 0 gives 5; x = 0, y = 1 gives 2.
        /// </summary>
        private static UInt32 izfromxy(int x, int y)
        {
            int ret_z = 0;

            for (int i = 0; i < 16; i++)
            {
                ret_z |= (((x >> i) & 1) << (i * 2 + 0));
                ret_z |= (((y >> i) & 1) << (i * 2 + 1));
            }
            return (UInt32)ret_z;
        }

        /// <summary>
        /// The high 32 bits interleave the upper halves of x and y, and the low 32 bits the lower
        /// halves. y's sign lands in the long's sign bit and the XOR flips x's sign bit. Comparing
        /// keys as signed longs therefore orders negative coordinates below non-negative ones on
        /// both axes.
        /// </summary>
        public static long zfromxy(int ix, int iy)
        {
            long x = ix;
            long y = iy;
            long ret_z = (((long)(izfromxy(((int)x >> 16) ^ 0x8000, (int)y >> 16))) << 32) + izfromxy((int)x, (int)y);
            return ret_z;
        }

        /// <summary>
        /// Shifting negatives by cellSize - 1 turns C#'s truncating division into floor division.
        /// With cellSize 10, e = -1 gives cell -1 and e = -11 gives -2.
        /// </summary>
        public static long zfromEN(int e, int n, int cellSize)
        {// from east to east north, also handles negative coordinates correctly
            if (e < 0) e -= (cellSize - 1);
            if (n < 0) n -= (cellSize - 1);
            return zfromxy(e / cellSize, n / cellSize);
        }

    }
}
