/*
 * Checks that indexing 64 points in a row with dbRawPointIndexer_V1 and invalidating maps for them
 * in a MemDB marks exactly one map dirty. The points have X from 0 to 63 with Y and Z at 0, and
 * true comes back only when commitMapData reports one dirty map after done().
 */
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.BasicStructure;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Points.Indexation
{
    public class dbRawPointIndexer_V1QuickTest
    {

        public static bool CheckNumberOfDirtyMaps()
        {
            int pointsUsedInTest = 64;

            var db = new MemDB("A", 100);
            int fileid = db.getFileID("File1", true);
            var pts = buildHorizontalRowOfPoints(pointsUsedInTest);

            var dirtymaps = new commitMapData(db);

            var indexer = new dbRawPointIndexer_V1(db, fileid);
            indexer.addPoints(pts);
            db.InvalidateMaps(dirtymaps, pts);
            indexer.done();

            bool result = true && dirtymaps.numDirtyMaps == 1;

            return result;
        }

        private static List<DatabaseRecord> buildHorizontalRowOfPoints(int numPoints)
        {
            var pts = new List<DatabaseRecord>();

            for(int i=0; i< numPoints; i++)
            {
                DatabaseRecord p = new DatabaseRecord(i, 0, 0, new AttributesBuffer(1, new AttributesInfo()), 0);
                pts.Add(p);
            }

            return pts;
        }

    }
}
