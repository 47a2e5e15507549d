/*
 * Applies a stored cleaning patch to the point database. commitCleaningPatch opens the patch file
 * named by cs.patchdb and walks its data blocks. For each block it loads the point block with the
 * same id from mdb.pointDB and hands both to handleData, which asks cs.deletePoint about each
 * point and collects the records whose deleted flag changes. Collected records are counted by
 * countCleanedPoints and written through mdb.modifyPoints whenever more than 100000 have gathered,
 * and once more at the end.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using static CaltaTec.CleanColor;
using Alvetro.Utils;
using Alvetro.Common.BasicStructure;

namespace CaltaTec
{
    public class CleaningStats
    {
        public string error;
        public int numgood;
        public int numbad;
    }

    /// <summary>
    /// Filled by countCleanedPoints: numDeleted counts written records with the deleted flag set,
    /// numAccepted the others; records whose flag did not change are not counted at all.
    /// </summary>
    public class PatchCommitResult
    {
        public int numAccepted;
        public int numDeleted;
    }

    public class Cleaning
    {
        /// <summary>
        /// Returns an empty result when db is null or the patch file cannot be opened, and shows an
        /// error box in the second case. cb gets progress as row / total, e.g. block 250 of 1000
        /// reports 0.25.
        /// </summary>
        public static PatchCommitResult commitCleaningPatch(NaviModelBaseDB db, cleanSaver cs, progressCallback cb, commitMapData cmd, EPolygon2D area)
        {
            ECrashLog.sLogMessage("NaviModel -> 3.4.10.0 -> [3803225907] A");
            var pcr = new PatchCommitResult();

            NaviModelBaseDB mdb = db;
            if (mdb == null)
                return pcr;

            ModelTmpData fb = null;
            try
            {
                fb = new ModelTmpData(cs.patchdb);
            }
            catch (Exception)
            {
                EMessageBox.ShowError("Unable to open file :\n" + cs.patchdb, "File error");
                return pcr;
            }

            int row = 0;
            double total = fb.getRowCount();

            if (total == 0)
                total = 1000; //to avoid division '0'

            var modPoints = new List<DatabaseRecord>();

            foreach (ModelTmpData.dataBlock db_ in fb.data())
            {
                row++;
                if (db_ == null)
                    continue;

                cb?.Invoke(row / total, null);

                var dBase = mdb.pointDB.loadblob(db_.id);
                if (dBase == null)
                    continue;

                handleData(cs, modPoints, db_.data, dBase, area, mdb);

                // Each batch is counted, written and then replaced by a new list, so no record is
                // counted or written twice.
                if (modPoints.Count > 100000)
                {
                    countCleanedPoints(modPoints, pcr);
                    mdb.modifyPoints(modPoints, cmd, false, null, true);
                    modPoints = new List<DatabaseRecord>();
                }
            }

            if (modPoints.Count > 0)
            {
                countCleanedPoints(modPoints, pcr);
                mdb.modifyPoints(modPoints, cmd, false, null, true); //this is update at end so mdb.DBChanged is set!

            }
            // fb is disposed only after the final batch has been written.
            fb.Dispose();

            return pcr;
        }

        /// <summary>
        /// Each 64-bit entry of data pairs with the record at the same index in pts. The low 32
        /// bits give the value clN passed to cs.deletePoint. The high 32 bits, read at byte offset
        /// 4 (the high half on a little-endian machine), give clWD. Entries are skipped when they
        /// are zero, lie past the end of pts, have a low half of int.MinValue, or lie outside area.
        /// </summary>
        private static unsafe void handleData(cleanSaver cs, List<DatabaseRecord> modPoints, ulong[] data, List<DatabaseRecord> pts, EPolygon2D area, NaviModelBaseDB mdb)
        {
            for (int j = 0; j < data.Length; j++)
            {
                if (data[j] == 0ul)
                    continue;

                int clN, clWD;

                fixed (ulong* valueAddress = data)
                {
                    clN = *(int*)(valueAddress + j);
                    clWD = *(int*)((byte*)(valueAddress + j) + 4);
                }

                if (j >= pts.Count)
                    continue;

                //read color
                clN = (int)(data[j] & 0xffffffff);

                if (clN == int.MinValue)
                    continue;

                var dr = pts[j];

                if (area != null && !area.pointInside(dr.E_cm_asInteger, dr.N_cm_asInteger))
                    continue;

                bool keepIt = cs.deletePoint(dr, clN, mdb);

                // A record whose flag already matches the decision is not added, so only real
                // changes reach modifyPoints.
                if (keepIt == dr.deleted)
                    continue;

                dr.deleted = keepIt;

                // clWD is scaled by 0.01 into the third position value, e.g. 12345 becomes 123.45.
                double dd = clWD * 0.01;
                dr.ModifyPosition(dr.X, dr.Y, dd);

                modPoints.Add(dr);
            }
        }

        private static void countCleanedPoints(List<DatabaseRecord> modPoints, PatchCommitResult pcr)
        {
            foreach (var dr in modPoints)
            {
                if(dr.deleted)
                    pcr.numDeleted++;
                else
                    pcr.numAccepted++;
            }
        }
    }
}
