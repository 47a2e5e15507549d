/*
 * Groups incoming points by map tile in a cache of per-tile blobs, most recently used first, and
 * writes blobs to the point database in batches. addPoints moves a blob to the commit queue once
 * it grows past pointsPerBlob. It also moves cache entries beyond 200 into the queue. The queue is
 * inserted once it holds more than 20 blobs, and done writes the queue and the cached blobs before
 * the base class finishes.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.DTM.Points.Indexation
{
    /// <summary>
    /// Bulk point creator.
    /// Builds tiles
    /// </summary>
    public class dbRawPointIndexer_V2 : dbRawPointIndexer
    {
        /// <summary>
        /// Tilesize = cellsize * mapsize
        /// </summary>
        int tileSize;


        public dbRawPointIndexer_V2(NaviModelBaseDB nmdb, int fileID) : base(nmdb, fileID)
        {
            // A tile spans cellSize times mapsize, the side length used to turn a point into tile
            // indices.
            tileSize = db.cellSize * db.m_mapInfo.mapsize;
        }

        const int maxElementsInCache = 200;

        List<Blob> cache = new List<Blob>();

        List<Blob> blobsToCommit = new List<Blob>();

        int numberOfElementsForBatchInsert = 20;

        public override void addPoints(List<DatabaseRecord> points)
        {
            foreach (DatabaseRecord rec in points)
            {
                if (!rec.ne_filtered)
                {
                    bb.Add(rec.E_cm, rec.N_cm, rec.depth_cm);
                }

                Blob blob = getBlob(rec.E_cm_asInteger, rec.N_cm_asInteger);

                blob.add(rec);

                // getBlob has just placed this blob at cache[0], so RemoveAt(0) drops exactly it.
                // A blob is queued when it holds pointsPerBlob + 1 points.
                if (blob.pts.Count > pointsPerBlob)
                {
                    blobsToCommit.Add(blob);
                    cache.RemoveAt(0);
                }
            }

            // Cleanup any leftover Blobs in cache
            if (cache.Count > maxElementsInCache)
            {
                int s = cache.Count;
                // Tail entries are the least recently used, since getBlob moves hits to the front;
                // with 230 cached, entries 200..229 are queued and removed.
                for (int i = maxElementsInCache; i < s; i++)
                {
                    blobsToCommit.Add(cache[i]);
                }
                cache.RemoveRange(maxElementsInCache, s - maxElementsInCache);
            }

            // Commit full Blobs in batches.
            if (blobsToCommit.Count > numberOfElementsForBatchInsert)
            {
                flushBlobs(blobsToCommit);
                blobsToCommit.Clear();
            }
        }

        private void flushBlobs(List<Blob> lb)
        {
            // The database monitor lock is held across the whole batch and released in finally
            // even if an insert throws.
            db.MonitorLockDB();

            try
            {
                for (int i = 0; i < lb.Count; i++)
                {
                    pointdb.insert(fileID, lb[i].pts);
                }
            }
            finally
            {
                db.MonitorUnLockDB();
            }
        }

        /// <summary>
        /// The edit method is not used here; records take the same tile path as addPoints(pts).
        /// </summary>
        public override void addPoints(List<DatabaseRecord> pts, DatabaseRecordUtilities.EditPointMethod editMethod = DatabaseRecordUtilities.EditPointMethod.Default)
        {
            addPoints(pts);
        }

        public override void done()
        {
            flush(true);

            base.done();
        }

        protected void flush(bool flushAll)
        {
            if (flushAll)
            {
                flushBlobs(blobsToCommit);
                blobsToCommit.Clear();
            }

            flushBlobs(cache);
        }

        /// <summary>
        /// Helper class to collect points belonging to a tile.
        /// </summary>
        internal class Blob
        {
            /// <summary>
            /// Points belonging to the blob.
            /// </summary>
            public List<DatabaseRecord> pts = new List<DatabaseRecord>();


            /// <summary>
            /// tile x index.
            /// </summary>
            public int tx;
            /// <summary>
            /// tile y index.
            /// </summary>
            public int ty;

            public void add(DatabaseRecord p)
            {
                pts.Add(p);
            }
        }

        /// <summary>
        /// Find or create blob structure of cell e,n 
        /// </summary>
        /// <param name="e">easting cm</param>
        /// <param name="n">northing cm</param>
        /// <returns></returns>
        private Blob getBlob(int e, int n)
        {
            int tx;
            int ty;
            Geometry.calculateMapCell(e, n, tileSize, out tx, out ty);
            // Linear search; on a hit, the entries before it shift one place back and the hit goes
            // to index 0, keeping the most recently used first. A new tile's blob is also inserted
            // at the front.
            for (int i = 0; i < cache.Count; i++)
            {
                Blob b = cache[i];
                if (b.tx == tx && b.ty == ty)
                {
                    // cache entries are in random order. Improving search speed by moving found element to front.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        cache[j + 1] = cache[j];
                    }

                    cache[0] = b;

                    return b;
                }
            }

            
            Blob bnew = new Blob {tx = tx, ty = ty};
            cache.Insert(0, bnew);
            return bnew;
        }

    }

}
