/*
 * Queues point deletion changes for a NaviEdit block and writes them in bulk. Each record's scan
 * index is turned into a time-head mask, cached per scan index, and the point is added to a
 * pending list. The list is written to the block when it grows past ten million points, and close
 * writes whatever remains. registerUpdateTime stores the block's report line count in the model
 * database.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using SelroNor;
using System.Collections.Generic;

namespace NaviModel
{
    class NaviEditWriter : ExternalWriter
    {
        NaviEditBlock blk;
        NaviModelBaseDB db;

        /// <summary>
        /// Maps a scan index to its time-head mask, so db.getScanTimeHead runs once per scan index.
        /// The key does not include sourceID, so a later record with the same scan index but
        /// another source reuses the first mask.
        /// </summary>
        private Dictionary<int, uint> NEIds = new Dictionary<int, uint>();
        private List<NEDBAccess.NEDBModifyPoint> pointsToCommit = new List<NEDBAccess.NEDBModifyPoint>(100000);


        public NaviEditWriter(string path, NaviModelBaseDB db)
        {
            this.db = db;

            var p = path;
            blk = NEDBAccess.openBlock(p, false);
        }

        public override bool updatePoints(List<DatabaseRecord> pts)
        {
            // Without a database no masks can be resolved, so nothing is queued and false is
            // returned.
            if (db == null)
                return false;

            foreach (DatabaseRecord pt in pts)
            {

                NEDBAccess.NEDBModifyPoint newPt = new NEDBAccess.NEDBModifyPoint();

                var scanIndex = pt.scanIndex;
                var beamIndex = pt.beamIndex;

                if (!NEIds.TryGetValue(scanIndex, out newPt.timeHeadMask))
                {
                    newPt.timeHeadMask = db.getScanTimeHead(pt.sourceID, scanIndex);
                    NEIds.Add(scanIndex, newPt.timeHeadMask);
                }
                newPt.beamNumber = beamIndex;
                newPt.deleted = pt.deleted;
                pointsToCommit.Add(newPt);
            }

            // Points stay queued across calls until more than 10,000,000 are pending. Smaller
            // batches are written only by close.
            if (pointsToCommit.Count > 10000000)
            {
                if (!modifyDeleted(pointsToCommit))
                    return false;
                pointsToCommit.Clear();
            }

            return true;
        }

        public override void close()
        {
            // Flushes the remainder. The result of modifyDeleted is not checked, and the list is
            // cleared either way.
            if (pointsToCommit.Count > 0)
            {
                modifyDeleted(pointsToCommit);
                pointsToCommit.Clear();
            }
        }

        public override void registerUpdateTime(NaviModelBaseDB db, int nmid)
        {
            // The count is stored as a string under nmid in the database that is passed in, which
            // may differ from the one given to the constructor.
            var cnt = blk.getReport();
            var count = cnt.numLines;

            db.setNEReportSize(nmid, count.ToString());
        }

        private bool modifyDeleted(IEnumerable<NEDBAccess.NEDBModifyPoint> pointsToCommit)
        {
            if (blk == null)
                return false;

            blk.modifyDeleted(pointsToCommit);

            return true;
        }
    }
}
