/*
 * Buffers point records with a Z-order key built from their integer E/N values and db.cellSize,
 * and writes them to the point database in sorted blocks of pointsPerBlob. Once a call would push
 * the buffer past 200000 records, everything is sorted, every full block is written and the short
 * tail is kept. done() also writes the last short block before the base stores the bounding box.
 */
using System;
using System.Linq;
using Alvetro.Common.Utils;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.DTM.Points.Indexation
{
    public class dbRawPointIndexer_V1 : dbRawPointIndexer
    {
        private ZOrderRawPoint[] points;
        private int nPoints;

        public dbRawPointIndexer_V1(NaviModelBaseDB db, int fileID) : base(db, fileID)
        {
            // The 300000 capacity covers the 200000 limit checked in addPoints plus one incoming
            // list. addPoints grows it when a single larger list needs more room.
            points = new ZOrderRawPoint[300000];
            nPoints = 0;
        }

        private void flush(bool flushAll)
        {
            // Sorting includes the tail carried over from the previous flush, so each block
            // written holds consecutive keys of the sorted buffer.
            Array.Sort(points, 0, nPoints, ZOrderRawPoint.sorter);

            int N = pointsPerBlob;
            var buffer = new DatabaseRecord[N];
            
            // The database stays locked across all block inserts; the finally releases it even on
            // the early return that keeps the tail.
            db.MonitorLockDB();
            try
            {
                int i = 0;
                while(i < nPoints)                    
                {
                    int n = Math.Min(N, nPoints - i);
                    if (n == 0)
                        break;

                    // Example: 40000 sorted records with flushAll false insert two blocks of 16384
                    // and move the last 7232 to the front. With flushAll true the buffer shrinks
                    // so exactly n records are inserted.
                    if (n < N)
                    {
                        if (flushAll == false)
                        {
                            Array.Copy(points, i, points, 0, n);
                            nPoints = n;
                            return;
                        }

                        Array.Resize<DatabaseRecord>(ref buffer, n);
                    }

                    for (int q = 0; q < n; ++q)
                        buffer[q] = points[i + q].p;

                    pointdb.insert(fileID, buffer.ToList());
                    i += pointsPerBlob;
                }

            }
            finally
            {
                db.MonitorUnLockDB();
            }

            // Reached when every record was written, including a partial flush whose count is an
            // exact multiple of pointsPerBlob.
            nPoints = 0;
        }

        public override void done()
        {
            flush(true);
            base.done();
        }

        private static void accuracyDiagnostics()
        {
            double accuracy_cm = Temp.popDouble("saveloaderror_m2", -1);
            if (accuracy_cm < 0)
                return;

            double accuracy = Math.Sqrt(accuracy_cm);
            double accuracy_um = accuracy * 1000000; //from m to um

            string msg = "Point storing accuracy = " + accuracy + " m (" + accuracy_um + " um)";
        }

        public override void addPoints(System.Collections.Generic.List<DatabaseRecord> pts)
        {
            if (pts.Count + nPoints > 200000)
                flush(false);

            // Needed when a single list is larger than the room left even after flushing.
            if (nPoints + pts.Count > points.Length)
                Array.Resize(ref points, nPoints + pts.Count);


            for (int i = 0; i < pts.Count; ++i)
            {
                DatabaseRecord p = pts[i];

                // ne_filtered points are still indexed but do not widen the bounding box.
                if (!p.ne_filtered)
                    bb.Add(p.E_cm, p.N_cm, p.depth_cm);

                points[nPoints++] = new ZOrderRawPoint(ZOrderUtils.zfromEN(p.E_cm_asInteger, p.N_cm_asInteger, db.cellSize), p);
            }
        }

        public override void addPoints(System.Collections.Generic.List<DatabaseRecord> pts, DatabaseRecordUtilities.EditPointMethod editMethod = DatabaseRecordUtilities.EditPointMethod.Default)
        {
            addPoints(pts);
        }
    }
}
