/*
 * Round-trips points through the SQL point-cloud database. Each test writes a new database in its
 * instance's temporary folder through the pipeline, then reopens it as a viewer to query by
 * source, by box and by flags. xUnit creates a new instance for every test, and Dispose removes
 * the folder. The second point written is always marked deleted, and the flag tests rely on this.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.PointCloud;
using Xunit;

namespace Tests.PointCloud
{
    public class DatabaseSQLTests : IDisposable
    {
        /// <summary>
        /// GUID-named, so instances never share a database file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pcdb_" + Guid.NewGuid().ToString("N"));
        readonly DatabasePipelineUtil.PointcloudImportOptions options = new DatabasePipelineUtil.PointcloudImportOptions(-1, "", 1, 1, 1);

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        // Writes the points through the pipeline as a loader does and waits until it has stored them.
        void write(string source, params double[] xyz)
        {
            bool ok;
            var db = new DatabaseSQL(dir, "cloud", options, DatabasePipeline.DatabaseState.newDb, out ok);
            Assert.True(ok);
            var info = new AttributesInfo();
            // The pipeline is started before any record is added. onDone followed by WaitToFinish
            // blocks until every record is stored.
            db.ExecutePipeline(info, null);
            int sourceID;
            Assert.True(db.StoreSource(source, out sourceID));
            var buffer = new AttributesBuffer(xyz.Length / 3, info);
            for (int i = 0; i < xyz.Length; i += 3)
                db.AddRecords(new DatabaseRecord(xyz[i], xyz[i + 1], xyz[i + 2], buffer, i / 3) { sourceID = sourceID, deleted = i == 3 });
            db.onDone();
            db.WaitToFinish();
        }

        DatabaseSQL open()
        {
            bool ok;
            // The viewer state opens the file just written. Metadata is loaded before any query.
            var db = new DatabaseSQL(dir, "cloud", options, DatabasePipeline.DatabaseState.viewer, out ok);
            Assert.True(ok);
            db.LoadMetadataInfo();
            return db;
        }

        [Fact]
        public void PointsWrittenThroughThePipelineReadBackFromTheFile()
        {
            write("line1", 10, 20, -5, 11, 21, -6, 12.5, 22.5, -7);
            Assert.True(File.Exists(Path.Combine(dir, "cloud" + DatabaseSQL.databaseExt)));

            var db = open();
            // Sorted by X so the checks do not depend on storage order.
            var back = db.GetAllRecordsFromSource("line1").OrderBy(r => r.X).ToList();
            db.CloseDatabase();

            Assert.Equal(new[] { 10, 11, 12.5 }, back.Select(r => r.X));
            Assert.Equal(new[] { -5.0, -6, -7 }, back.Select(r => r.Z));
            Assert.Equal(new[] { false, true, false }, back.Select(r => r.deleted));
        }
    
        [Fact]
        public void BoxQueryReturnsOnlyPointsInsideAndARejectedPointLeavesCameraCoverage()
        {
            write("line1", 10, 20, -5, 11, 21, -6, 12.5, 22.5, -7);
            var db = open();

            // The box x 10.5..13, y 20.5..23, z -10..0 excludes (10,20,-5) and keeps 11 and 12.5.
            // The deleted point 11 is still returned by this query.
            var inBox = db.GetRecordsWithinBBOx(10.5, 20.5, -10, 13, 23, 0).OrderBy(r => r.X).ToList();
            Assert.Equal(new[] { 11, 12.5 }, inBox.Select(r => r.X));

            long affected = 0;
            // Only the point at 12.5 is flagged, so one record is reported as affected.
            Assert.True(db.UpdateFlagsOfRecords(DatabasePipelineUtil.Flag.Rejected, inBox.Where(r => r.X == 12.5).ToList(), ref affected));
            Assert.Equal(1, affected);

            // 11 was written deleted and 12.5 is now rejected: only 10 is still seen.
            var seen = db.GetCameraCoveragePointsWithinBBox(0, 0, -10, 100, 100, 0);
            db.CloseDatabase();
            Assert.Equal(new[] { 10.0 }, seen.Select(p => p.x));
        }

        [Fact]
        public void RejectByAttributeFlagsTheMatchingPointBehindAHiddenOne()
        {
            // Far apart, so all three land in the root node; the second is written deleted.
            write("line1", 0, 0, -5, 1000000, 0, -6, 2000000, 0, -7);
            var db = open();
            // The root node "1" at level 1 is filled from the file's hierarchy, and the attribute
            // update then searches from it.
            var root = new OctreeNodeBasic("1") { level = 1 };
            int deepest = 0;
            Assert.True(db.LoadNodesHierarchy(root, 0, ref deepest, out List<OctreeNodeBasic> nodes));

            // Flags the points whose x attribute equals 2000000.
            db.UpdateFlagsByAttributes(DatabasePipelineUtil.Flag.Rejected, new Dictionary<string, double> { { AttributesInfo.x, 2000000 } }, root: root);

            // 1000000 was written deleted and 2000000 is now rejected: only 0 is still seen.
            var seen = db.GetCameraCoveragePointsWithinBBox(-1, -1, -10, 3000000, 1, 0);
            db.CloseDatabase();
            Assert.Equal(new[] { 0.0 }, seen.Select(p => p.x));
        }
    }
}
