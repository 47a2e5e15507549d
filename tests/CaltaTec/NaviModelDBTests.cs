/*
 * Tests the persistence of NaviModelDB and ModelTmpData files. The first test builds a model with
 * getFileID, an indexer fed with records, done and createMapsFromPoints. It then releases the
 * SQLite handle and reopens the file with NaviModelDB.open, checking sampled depths, the point
 * count and the stored file name. The second test shows that the constructor refuses an existing
 * file, and that open returns null for a file that is not a model or does not exist. The third
 * checks that setExtra overwrites a key and that the value survives reopening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Xunit;

namespace Tests.CaltaTecPart
{
    public class NaviModelDBTests
    {
        /// <summary>
        /// GetDTMZ fills in the z of each vector in place from the named map, so the helper reads
        /// the depth back from the list. The remaining arguments are passed as zeros and null.
        /// </summary>
        static double DepthAt(NaviModelBaseDB db, double e, double n)
        {
            var v = new List<EVector3D> { new EVector3D(e, n, 0) };
            db.GetDTMZ(v, "depth.map", 0, 0, 0, null);
            return v[0].z;
        }

        [Fact]
        public void ModelWrittenToAFileIsReadBackAfterReopening()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nm018_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string fn = Path.Combine(dir, "model.db");
            try
            {
                // The last argument is the cell size in cm, so points 1 m apart land in separate
                // cells.
                var db = new NaviModelDB(new BlobPackerFactory(), fn, 100);
                int fid = db.getFileID("survey1", true);
                var pts = new List<DatabaseRecord>();
                // Three points at x = 0.5, 1.5 and 2.5 m and y = 0.5 m, with depths of 10, 11 and
                // 12 m.
                for (int x = 0; x < 3; x++)
                    pts.Add(new DatabaseRecord(x + 0.5, 0.5, 10 + x, new AttributesBuffer(1, new AttributesInfo()), 0));
                var indexer = NaviModelBaseDB.createIndexer(db, fid);
                indexer.addPoints(pts);
                indexer.done();
                db.createMapsFromPoints(null, null);
                // Releases the SQLite handle so that the file is closed before it is opened again
                // below.
                db.disposeSQLite();

                var again = NaviModelDB.open(fn);
                Assert.NotNull(again);
                // Queries are in cm. (50, 50) lies in the first point's cell, giving 10 m as 1000,
                // and (250, 50) lies in the third, giving 1200.
                Assert.Equal(1000, DepthAt(again, 50, 50));
                Assert.Equal(1200, DepthAt(again, 250, 50));
                // (50, 250) is 2.5 m north, where no point was added, and an empty cell reads back
                // as int.MinValue.
                Assert.Equal(int.MinValue, DepthAt(again, 50, 250));
                Assert.Equal(3, again.pointDB.iteratePoints(null).Sum(b => b.Count));
                Assert.Equal("survey1", again.getFileName(fid));
                again.disposeSQLite();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ExistingFileIsNotOverwrittenAndAForeignFileIsNotOpened()
        {
            string fn = Path.GetTempFileName();
            try
            {
                File.WriteAllText(fn, "not a model");
                // The constructor throws a plain Exception rather than overwrite a file that
                // already exists.
                Assert.Throws<Exception>(() => new NaviModelDB(new BlobPackerFactory(), fn, 100));
                Assert.Null(NaviModelDB.open(fn));
                Assert.Null(NaviModelDB.open(fn + ".missing"));
            }
            finally
            {
                File.Delete(fn);
            }
        }

        // A cleaning patch (ModelTmpData) whose extra value is set again, e.g. a rerun score writing "minf" anew,
        // reads back the latest value after reopening.
        [Fact]
        public void PatchExtraValueSetTwiceReadsBackTheLatest()
        {
            string fn = Path.Combine(Path.GetTempPath(), "patch018_" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                using (var patch = new ModelTmpData(fn))
                {
                    // The second setExtra on the same key must replace the first value, not add a
                    // second entry.
                    patch.setExtra("minf", "1");
                    patch.setExtra("minf", "5");
                    Assert.Equal("5", patch.getExtra("minf"));
                }
                using (var patch = new ModelTmpData(fn))
                    Assert.Equal("5", patch.getExtra("minf"));
            }
            finally
            {
                File.Delete(fn);
            }
        }
    }
}
