/*
 * Imports points into blobs that each cover a narrow, continuous z-order range, and includes
 * self-checks of that property. Each record gets a z key from its integer easting and northing. A
 * batch is sorted by key, and each point goes to the first cached blob whose [zlow, zhigh]
 * contains it; a blob reaching pointsPerBlob splits into smaller blobs. The cache is a linked list
 * kept most recently used first; after each batch the least recently used blobs are flushed and
 * dropped until the cache fits ImportMaxBeamsInMem. done flushes the rest and stores the file's
 * bounding box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Points.Indexation
{
    /// <summary>
    /// Bulk point creator.
    /// Builds tiles
    /// </summary>
    public class dbRawPointIndexer_ZOrderContinuity : dbRawPointIndexer
    {
        /// <summary>
        /// Continuing an import extends the bounding box already stored for the file; a fresh box
        /// is used when none exists.
        /// </summary>
        public dbRawPointIndexer_ZOrderContinuity(NaviModelBaseDB db, int fileID) : base(db, fileID)
        {
            bb = db.getBoundingBox(fileID);
            if (bb == null)
            {
                bb = new EBoundingBox();
            }
        }

        /// <summary>
        /// Builds a record from metre coordinates with an attribute buffer based on the file's
        /// attribute info, sets its backscatter to i and inserts it at once; unlike addPoints, this
        /// path neither sorts nor trims the cache.
        /// </summary>
        public void addPoint(double x_m, double y_m, double z_m, float i = float.MaxValue)
        {
            DatabaseRecord rec = new DatabaseRecord(x_m, y_m, z_m, new AttributesBuffer(1, db.pointDB.GetAttributesInfo(fileID)), 0);
            rec.backscatter = i;
            var z = ZOrderUtils.zfromEN(rec.E_cm_asInteger, rec.N_cm_asInteger, db.cellSize);
            ZOrderRawPoint qp = new ZOrderRawPoint(z, rec);

            insertPoint(qp, DatabaseRecordUtilities.EditPointMethod.Default);
        }

        public override void addPoints(List<DatabaseRecord> points, DatabaseRecordUtilities.EditPointMethod editMethod = DatabaseRecordUtilities.EditPointMethod.Default)
        {
            List<ZOrderRawPoint> zpoints = new List<ZOrderRawPoint>();


            foreach (DatabaseRecord rec in points)
            {
                var z = ZOrderUtils.zfromEN(rec.E_cm_asInteger, rec.N_cm_asInteger, db.cellSize);
                ZOrderRawPoint qp = new ZOrderRawPoint(z, rec);
                zpoints.Add(qp);
            }

            // Sorting by z means consecutive points usually fall in the same blob, which
            // getDestinationBlob keeps at the front, so the linear search mostly stops at the
            // first node.
            zpoints.Sort(ZOrderRawPoint.sorter);

            foreach(var qp in zpoints)
            {
                insertPoint(qp,editMethod);
            }

            // Trimming runs once per batch, so the cache can exceed ImportMaxBeamsInMem while a
            // batch is being inserted.
            CleanupCache();

        }

        public override void addPoints(List<DatabaseRecord> pts)
        {
            addPoints(pts, DatabaseRecordUtilities.EditPointMethod.Default);
        }

        /// <summary>
        /// Insert 
        /// </summary>
        /// <param name="point"></param>
        /// <param name="editMethod"></param>
        private void insertPoint(ZOrderRawPoint point, DatabaseRecordUtilities.EditPointMethod editMethod)
        {
            // Filtered points are still stored but do not widen the bounding box.
            if (!point.p.ne_filtered)
            {
                bb.Add(point.p.E_cm_asInteger, point.p.N_cm_asInteger, point.p.Depth_cm_asInteger);
            }

            Blob blob = getDestinationBlob(point.z);
            blob.add(point, editMethod);
        }


        public override void done()
        {
            // commit blobs
            foreach (Blob b in blobCache)
            {
                FlushBlob(b);
            }


            db.setBoundingBox(fileID, bb);
        }

        /// <summary>
        /// Find blob for the given Z-order ( Z-order curve value) - linear search to simplify mem handling.
        /// </summary>
        /// <param name="zOrder">point Z-order</param>
        /// <returns>Blob where the point should be placed</returns>
        Blob getDestinationBlob(long zOrder)
        {
            // A new blob starts with the full long range, so it takes every key until a split
            // narrows it to its own points; a key outside every cached blob's range gets a fresh
            // blob.
            LinkedListNode<Blob> blobnode = blobCache.First;
            for(blobnode = blobCache.First; blobnode != null; blobnode = blobnode.Next)
            {
                if (blobnode.Value.contains(zOrder))
                {
                    if (blobnode.Value != blobCache.First.Value)
                    {
                        // A found node that is not first is unlinked and its blob re-added at the
                        // head, so First.Value is the blob that contains zOrder.
                        blobCache.Remove(blobnode);
                        blobCache.AddFirst(blobnode.Value);
                    }


                    return blobCache.First.Value;
                }
            }

            var blob = new Blob(blobCache);
            blobCache.AddFirst(blob);
            return blob;
        }

        void CleanupCache()
        {
            while (blobCache.Count > NaviModelBaseDB.ImportMaxBeamsInMem)// cache full
            {
                // The last node is the least recently used blob. It is written before removal, so
                // later points in its range go to another cached blob or to a new one that is
                // stored separately.
                Blob bs = blobCache.Last.Value;
                FlushBlob(bs);
                blobCache.RemoveLast();
            }
        }

        /// <summary>
        /// A cached group of points with its z range. blobid stays -1 until the first flush inserts
        /// it, and dirty marks unsaved changes. blobCache is the indexer's shared list, so split
        /// can put the blobs it creates straight into the cache.
        /// </summary>
        [DebuggerDisplay("blobID={blobID} zl={zlow} zh={zhigh} dirty={dirty}")]
        public class Blob
        {
            public Blob(LinkedList<Blob> blobCache)
            {
                this.blobCache = blobCache;
            }

            public static long counter;

            public int blobid = -1;
            public bool dirty = true;
            public List<ZOrderRawPoint> points = new List<ZOrderRawPoint>(pointsPerBlob);
            public long zlow = Int64.MinValue;
            public long zhigh = Int64.MaxValue;
            private LinkedList<Blob> blobCache;

            public bool contains(long z)
            {
                return zlow <= z && z <= zhigh;
            }

            public void add(ZOrderRawPoint zp, DatabaseRecordUtilities.EditPointMethod editMethod = DatabaseRecordUtilities.EditPointMethod.Default)
            {
                // Any exception is written to the console and not rethrown, so the import moves on
                // to the next point.
                try
                {
                    bool addPoint = true;

                    // Remove or discard old point
                    if (editMethod == DatabaseRecordUtilities.EditPointMethod.RemoveAllHigherInWater ||
                        editMethod == DatabaseRecordUtilities.EditPointMethod.RemoveAllDeeperInWater)
                    {
                        // Only the two duplicate-resolving edit methods scan the blob, and they
                        // compare z keys only, so points with equal keys compete as one position.
                        for (int i = 0; i < points.Count; i++)
                        {
                            if (points[i].z == zp.z)
                            {
                                // RemoveAllHigherInWater keeps the larger Z (depth) and
                                // RemoveAllDeeperInWater keeps the smaller Z; when the old point wins, the new
                                // point is dropped.
                                if ((editMethod == DatabaseRecordUtilities.EditPointMethod.RemoveAllHigherInWater && points[i].p.Z < zp.p.Z) ||
                                    (editMethod == DatabaseRecordUtilities.EditPointMethod.RemoveAllDeeperInWater && points[i].p.Z > zp.p.Z))
                                {
                                    points.RemoveAt(i);
                                    // Stepping i back after RemoveAt keeps the point that moved
                                    // into slot i from being skipped.
                                    i--;
                                }
                                else
                                {
                                    addPoint = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (addPoint)
                    {
                        points.Add(zp);
                        dirty = true;
                    }
                    if (points.Count >= pointsPerBlob)
                    {
                        split();
                    }

                }catch(Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            private void split()
            {
                // Both the gap scan and the First/Last ranges below assume points in key order.
                SortPointsInBlob();

                List<int> splitpoints = new List<int>();

                // Find splitpoints due to ZOrder discontinuety
                for (int i = 1; i < points.Count; i++)
                {
                    // A key jump over 4096 between neighbours marks a break. splitpoints collects
                    // the index where each new run starts, and Count is appended as the end of the
                    // last run; keys 0, 1, 2, 9000, 9001 give splitpoints 3, 5.
                    if (( points[i].z - points[i - 1].z) > 4096L)
                    {
                        splitpoints.Add(i);
                    }
                }

                splitpoints.Add(points.Count);


                

                // Create new blobs from discontinuety blob splits
                int endPartial = splitpoints[0]; // the last partial block ends here
                // Every run after the first break becomes its own blob at the head of the cache,
                // with a range fitted to its points; the first run, [0, endPartial), stays in this
                // blob.
                for (int i = 1; i < splitpoints.Count; i++)
                {

                    int endBlock = splitpoints[i]; // the last complete block ends here
                    int startBlock = splitpoints[i - 1];
                    int countBlock = endBlock - startBlock;
                    {
                        Blob b = new Blob(blobCache);
                        b.points = points.GetRange(startBlock, countBlock);
                        b.dirty = true;
                        b.zlow = b.points.First().z;
                        b.zhigh = b.points.Last().z;
                        blobCache.AddFirst(b);
                    }
                }

                int countPartial = endPartial;
                int maxSplitSize = pointsPerBlob / 2;
                // With no break the first run is the whole blob. With pointsPerBlob of 10,
                // endPartial is 10 and maxSplitSize 5, so points 5..9 go to a new blob and this
                // blob keeps 0..4. startPartial is at least 1 here, so this blob never ends empty.
                if (countPartial > maxSplitSize) // must be smaller than pointsPerBlob.
                {
                    int startPartial = endPartial - maxSplitSize;
                    countPartial = maxSplitSize;


                    {
                        Blob b = new Blob(blobCache);
                        b.points = points.GetRange(startPartial, countPartial);
                        b.dirty = true;
                        b.zlow = b.points.First().z;
                        b.zhigh = b.points.Last().z;
                        blobCache.AddFirst(b);
                    }

                    endPartial = startPartial;
                }

                // This blob keeps its blobid, so its points are updated in place on flush, while
                // the blobs made above have blobid -1 and are inserted. Its range shrinks from the
                // initial full range to its first and last keys.
                points = points.GetRange(0, endPartial);
                dirty = true;
                zlow = points.First().z;
                zhigh = points.Last().z;
            }

            internal void SortPointsInBlob()
            {
                points.Sort(ZOrderRawPoint.sorter);
            }
        }


        // add cached blobs to linked list
        LinkedList<Blob> blobCache = new LinkedList<Blob>();

        void FlushBlob(Blob blob)
        {
            if (blob.dirty)
            {
                List<DatabaseRecord> pointsToStore = new List<DatabaseRecord>();
                foreach(var zp in blob.points)
                {
                    // Records are stamped with the blob id before storing; for a blob not yet
                    // stored that is -1, and insert returns the id kept for later updates.
                    zp.p.blobID = blob.blobid;
                    pointsToStore.Add(zp.p);
                }
                if (blob.blobid == -1)
                {
                    blob.blobid = (int)pointdb.insert(fileID, pointsToStore);
                }
                else
                {
                    pointdb.update(pointsToStore);
                }

                // Clean blobs are skipped by later flushes, so an unchanged blob is not written
                // again.
                blob.dirty = false;
            }
        }
    }

    /// <summary>
    /// Pairs a record with its z key. sorter compares keys only, and List.Sort is not stable, so
    /// the order of records with equal keys is not defined.
    /// </summary>
    [DebuggerDisplay("qpoint z={z}")]
    public struct ZOrderRawPoint
    {
        public long z;
        public DatabaseRecord p;
        public static long counter;
        public ZOrderRawPoint(long z, DatabaseRecord p)
        {
            this.z = z;
            this.p = p;
        }

        public static zSorter sorter = new zSorter();

        public class zSorter : IComparer<ZOrderRawPoint>
        {

            public int Compare(ZOrderRawPoint x, ZOrderRawPoint y)
            {
                return x.z.CompareTo(y.z);
            }
        }
    }

    /// <summary>
    /// This test class has a simple pupose. See if the build file command 'does what it says'
    /// and that the blobs we build are "Z order continuous".
    ///
    /// Goal: locality principle. To avoid large file reads : read few close together Z-values.
    /// </summary>
    public class dbRawPointIndexer_ZOrderContinuityQuickTest
    {

        /// <summary>
        /// Helpers that read back every blob by querying the index over the full long range, plus
        /// builders of synthetic scans.
        /// </summary>
        class Help
        {

            public static bool points_in_blob_are_all_in_the_blob_z_range(NaviModelBaseDB db)
            {
                IZOrderPointDB zpdb = db.pointDB as IZOrderPointDB;
                if (zpdb == null)
                {
                    return false;
                }
                // Each listed blob is loaded, and every point's recomputed key must lie within the
                // range recorded in the index; a point database without the z-order interface
                // fails the check.
                BlobList basketsIncludingRange = zpdb.readBlobIndex().getBlobsInRange(Int64.MinValue, Int64.MaxValue);
                foreach (var id in basketsIncludingRange.IDs)
                {
                    int blobid = id.blockID;
                    int fileID = id.fileID;
                    var blob = db.pointDB.loadblob(blobid);

                    foreach (var p in blob)
                    {
                        long zp = ZOrderUtils.zfromEN(p.E_cm_asInteger, p.N_cm_asInteger, db.cellSize);
                        if (id.zlow <= zp && zp <= id.zhigh)
                        {
                            // Okay
                        }
                        else
                        {
                            return false; // Point is not inside blob z-range
                        }
                    }
                }
                return true;
            }

            public static int count_points(NaviModelBaseDB db)
            {
                IZOrderPointDB zpdb = db.pointDB as IZOrderPointDB;
                if (zpdb == null)
                {
                    return 0;
                }
                BlobList basketsIncludingRange = zpdb.readBlobIndex().getBlobsInRange(Int64.MinValue, Int64.MaxValue);
                int numPoints = 0;
                foreach (var id in basketsIncludingRange.IDs)
                {
                    int blobid = id.blockID;
                    int fileID = id.fileID;
                    var blob = db.pointDB.loadblob(blobid);
                    numPoints += blob.Count;
                }
                return numPoints;
            }

            // Point scannings for over 45 deg 'sea' floor
            public static List<List<DatabaseRecord>> build45degScans_cm()
            {

                // Produces 1001 scans (dd 0..1000) of 201 points (ss -100..100), 201201 points in
                // all. Each coordinate is truncated to an integer and multiplied by 0.01.
                EVector3D start = new EVector3D(5e5, 6e6, 0.0);
                EVector3D dir = new EVector3D(45.0);
                EVector3D sd = dir.hatcw();

               
                List<List<DatabaseRecord>> scans = new List<List<DatabaseRecord>>();
                for (int dd = 0; dd <= 1000; dd++)
                {
                    List<DatabaseRecord> scan = new List<DatabaseRecord>();
                    for (int ss = -100; ss <= 100; ss++)
                    {
                        var point = start + dir * dd + sd * ss;
                        DatabaseRecord rec = new DatabaseRecord((int)point.x * 0.01, (int)point.y * 0.01, (int)point.z * 0.01, new AttributesBuffer(1, new AttributesInfo()), 0);
                        scan.Add(rec);
                    }
                    scans.Add(scan);
                }

                return scans;
            }

            public static List<DatabaseRecord> buildHorizontalRowOfPoints(int numPoints)
            {

            
                List<DatabaseRecord> scan = new List<DatabaseRecord>();
                for (int n = 0;n < numPoints; n++)
                {
                    // The n-th point is placed at (n, 0, 0).
                    DatabaseRecord rec = new DatabaseRecord((double)n, 0.0, 0.0, new AttributesBuffer(1, new AttributesInfo()), 0);
                    scan.Add(rec);
                }

                return scan;
            }
        }


        public static bool CheckNumberOfDirtyMaps()
        {
            MemDB db = new MemDB("A", 100);
            int fileID = db.getFileID("File1", true);
            // Puts ImportMaxBeamsInMem/2 + 1 points in one row; the test expects two maps to be
            // marked dirty and every point to be found in a blob whose range holds it.
            var points = Help.buildHorizontalRowOfPoints(NaviModelBaseDB.ImportMaxBeamsInMem/2 + 1);
            {
                var cd = new commitMapData(db);
                dbRawPointIndexer_ZOrderContinuity dih = new dbRawPointIndexer_ZOrderContinuity(db, fileID);
                dih.addPoints(points);
                db.InvalidateMaps(cd, points);

                dih.done(); // flush

                return
                   1 == 1
                && cd.numDirtyMaps == 2 // We expect 2 maps to have been touched for this 'stroke'
                && blobSanity(db, NaviModelBaseDB.ImportMaxBeamsInMem / 2 + 1)
                  ;
            }
        }


        // When applying the decision logic to build blocks - 
        // do blocks remain 'Z-order coherent' ?
        public static bool CheckZIndexContinuetySplittingBlobs()
        {
            bool result = true;
            // Exactly pointsPerBlob points in one batch all land in the first blob, whose full
            // range contains every key, so the last add reaches the limit and triggers split.
            int takenBlockSize = dbRawPointIndexer.pointsPerBlob;

            MemDB db = new MemDB("A", 100);
            int fileID = db.getFileID("File1", true);
            var points = Help.buildHorizontalRowOfPoints(takenBlockSize);

            List<long> zValues = new List<long>();
            for(int i = 0; i < points.Count; i++)
            {
                zValues.Add(ZOrderUtils.zfromEN(points[i].E_cm_asInteger, points[i].N_cm_asInteger, db.cellSize));
            }

            zValues.Sort();

            long zlow = zValues.First();
            long zhigh = zValues.Last();

            {
                var cd = new commitMapData(db);
                dbRawPointIndexer_ZOrderContinuity dih = new dbRawPointIndexer_ZOrderContinuity(db, fileID);
                dih.addPoints(points);
                db.InvalidateMaps(cd, points);

                dih.done(); // flush


                IZOrderPointDB zpdb = db.pointDB as IZOrderPointDB;
                if (zpdb == null)
                {
                    return false;
                }
                // Each returned blob's recorded bounds must equal the keys of its first and last
                // loaded records, and neighbouring keys must differ by less than 4096. The total
                // count must also match, and result &= keeps every check running.
                BlobList result_IDs = zpdb.readBlobIndex().getBlobsInRange(zlow, zhigh);
                int numPointsFound = 0;
                for (int i = 0; i < result_IDs.Length; i++)
                {
                    List<DatabaseRecord> recs = db.pointDB.loadblob((int)result_IDs.IDs[i].blockID);

                    long recz;

                    recz = ZOrderUtils.zfromEN(recs[0].E_cm_asInteger, recs[0].N_cm_asInteger, db.cellSize);
                    result &= result_IDs.IDs[i].zlow == recz;

                    recz = ZOrderUtils.zfromEN(recs[recs.Count - 1].E_cm_asInteger, recs[recs.Count - 1].N_cm_asInteger, db.cellSize);
                    result &= result_IDs.IDs[i].zhigh == recz;

                    for (int r = 1; r < recs.Count; r++)
                    {
                        var rz = ZOrderUtils.zfromEN(recs[r].E_cm_asInteger, recs[r].N_cm_asInteger, db.cellSize);
                        var prz = ZOrderUtils.zfromEN(recs[r - 1].E_cm_asInteger, recs[r - 1].N_cm_asInteger, db.cellSize);
                        result &= (rz - prz) < 4096L;


                        result &= result_IDs.IDs[i].zlow <= rz && rz <= result_IDs.IDs[i].zhigh;
                        result &= result_IDs.IDs[i].zlow <= prz && prz <= result_IDs.IDs[i].zhigh;

                    }
                    
                    numPointsFound += recs.Count;

                }

                result &= numPointsFound == takenBlockSize;
                result &= Help.points_in_blob_are_all_in_the_blob_z_range(db);
                return result;
            }
        }

        public static bool PointsInBlobsAreInsideZRange()
        {
            bool result = true;

            MemDB db = new MemDB("A", 100);
            int fileID = db.getFileID("File1", true);

            List<List<DatabaseRecord>> scans = Help.build45degScans_cm();
             {
                var cd = new commitMapData(db);
                dbRawPointIndexer_ZOrderContinuity dih = new dbRawPointIndexer_ZOrderContinuity(db, fileID);
                foreach (var scan in scans)
                {
                    dih.addPoints(scan);
                    db.InvalidateMaps(cd, scan);
                }

                dih.done(); // flush

                // 1001 scans of 201 points give the 201201 records expected here.
                return result & blobSanity(db, 1000*201+201);
             }
         
        }

        /// <summary>
        /// The non-short-circuit &amp; runs both helpers even when the first one fails.
        /// </summary>
        private static bool blobSanity(NaviModelBaseDB db, int expectedNumPoints)
        {
            bool result = true;
            return result 
                & Help.points_in_blob_are_all_in_the_blob_z_range(db) 
                & Help.count_points(db) == expectedNumPoints;
        }
    }
}
