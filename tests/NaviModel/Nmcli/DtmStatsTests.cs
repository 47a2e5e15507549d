/*
 * Tests the shared createdtm database directly, and then through the commands that report on it.
 * The point counts and the depth, min and max surfaces are read through the database and
 * TileCache. A ray is cast against the depth surface. rejectfraction, cellstdev and levelcheck are
 * checked by their log lines or their error text. Coordinates and depths in the database are in
 * centimetres.
 */
using System.IO;
using System.Linq;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using NaviModel;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>createdtm, and the commands that report statistics of its database (DtmJob describes the survey).</summary>
    [Collection("NmcliDtm")]
    public class DtmStatsTests
    {
        /// <summary>
        /// Reads the cell at offset (x, y) metres from E0/N0, aiming at the cell's centre in
        /// centimetres. For x = 1 that is E0*100 + 150.
        /// </summary>
        static int Cell(TileCache t, int x, int y) => t.getCell((int)(DtmJob.E0 * 100) + x * 100 + 50, (int)(DtmJob.N0 * 100) + y * 100 + 50);

        [Fact]
        public void Createdtm_ImportsBothFilesAndBuildsTheSurfaces()
        {
            var db = NaviModel.DbFactory.opendb(DtmJob.Db);
            // iteratePoints returns points in chunks, and SelectMany flattens them into one list.
            var a = db.pointDB.iteratePoints(new[] { db.getFileID("a.xyz", false) }, null).SelectMany(c => c).ToList();
            var b = db.pointDB.iteratePoints(new[] { db.getFileID("b.xyz", false) }, null).SelectMany(c => c).ToList();
            Assert.Equal(320, a.Count);
            Assert.Equal(296, b.Count);
            // All of the deleted points belong to a.
            Assert.Equal(DtmJob.Deleted, a.Count(p => p.deleted));

            var depth = new TileCache(db, 32, "depth.map");
            var min = new TileCache(db, 32, "min.map");
            var max = new TileCache(db, 32, "max.map");
            // The values are centimetres. a's cell is 10.0 m, b's cell is 10.4 m, and the rock is
            // 9.0 m. Cell (7, 5) lies in the overlap and averages 10.0 and 10.4 to 10.2.
            Assert.Equal(new[] { 1000, 1020, 1040, 900 }, new[] { Cell(depth, 1, 1), Cell(depth, 7, 5), Cell(depth, 12, 1), Cell(depth, 2, 12) });
            // In the overlap cell, the minimum is a's 10.0 m and the maximum is b's 10.4 m.
            Assert.Equal(new[] { 1000, 1040 }, new[] { Cell(min, 7, 5), Cell(max, 7, 5) });
            // The gap cell holds no surface value.
            Assert.Equal(int.MinValue, Cell(depth, 12, 11));
        }

        // A ray from 5 m depth over cell (12, 5), heading west and 45 degrees down, meets the surface in cell 7 (the overlap's
        // 10.2 m), 5.2 m west of its start.
        [Fact]
        public void RayHeadingWest_MeetsTheSurface()
        {
            var depth = new TileCache(NaviModel.DbFactory.opendb(DtmJob.Db), 32, "depth.map");
            // The origin is cell 12's centre (1250 cm) and cell 5's centre (550 cm), at 500 cm
            // depth. Depth grows with z, so (-1, 0, 1) heads west and down at 45°.
            var origin = new EVector3D(DtmJob.E0 * 100 + 1250, DtmJob.N0 * 100 + 550, 500);
            var hit = Assert.Single(depth.getRayIntersections(origin, new EVector3D(-1, 0, 1)));
            // Going down from 500 to 1020 cm takes 520 cm of westward travel, so the ray meets the
            // surface at 1250 − 520 = 730 cm.
            Assert.Equal(DtmJob.E0 * 100 + 730, hit.x, 0);
            Assert.Equal(1020, hit.z, 0);
        }

        [Fact]
        public void Rejectfraction_CountsTheDeletedPointsAgainstTheLimit()
        {
            var dir = DtmJob.NewDir();
            var log = DtmJob.Run("rejectfraction", dir, "<RejectFraction><Input dbfile=\"" + DtmJob.Db + "\" MaxAllowedPercentageDeleted_pct=\"5\"/></RejectFraction>");
            // The total is 320 + 296 = 616 points. 20 deleted points are 3.2% of them, which
            // prints as 3%.
            Assert.Contains("stats:Total=616 (100%)", log);
            Assert.Contains("stats:Deleted=20 (3%)", log);
            Assert.Contains("stats:Requirement was met, 3% is deleted, max allowed is 5%", log);

            // The same 3% is above a 2% limit, so the command fails with this message.
            Assert.Equal("Requirement not met, 3% is deleted, max allowed is 2%",
                DtmJob.Error("rejectfraction", dir, "<RejectFraction><Input dbfile=\"" + DtmJob.Db + "\" MaxAllowedPercentageDeleted_pct=\"2\"/></RejectFraction>"));
        }

        // 64 of the 244 cells hold a's 10.0 m and b's 10.4 m (stdev 0.2 m); the others one level only.
        [Fact]
        public void Cellstdev_FindsTheShareOfCellsBelowTheLimit()
        {
            var dir = DtmJob.NewDir();
            var log = DtmJob.Run("cellstdev", dir, "<CellStdev><Input dbfile=\"" + DtmJob.Db + "\" StandardDeviationLimit_m=\"0.10\" RequiredPercentageOfCells_pct=\"70\"/></CellStdev>");
            // The 180 single-level cells make 180 / 244 = 73.77% of the cells, which is above the
            // 70% requirement.
            Assert.Contains("stats:Requirement was met, 73.77% of the cells has a standard deviation less than 0.10 m. The requirement is 70.00%", log);
        }

        // In the overlap a lies 0.2 m above the cells' average, b 0.2 m below.
        [Fact]
        public void Levelcheck_ReportsEachFilesOffsetToTheOverlap()
        {
            var log = DtmJob.Run("levelcheck", DtmJob.NewDir(), "<LevelCheck><Input dbfile=\"" + DtmJob.Db + "\"/></LevelCheck>");
            Assert.Contains(log, l => l.StartsWith("stats:a.xyz;-0.20") && l.EndsWith(";above"));
            Assert.Contains(log, l => l.StartsWith("stats:b.xyz;+0.20") && l.EndsWith(";below"));
        }

        [Fact]
        public void Levelcheck_MissingDatabase_IsReported()
        {
            var dir = DtmJob.NewDir();
            var missing = Path.Combine(dir, "none.db");
            // A missing database file ends the command with an error naming the path.
            Assert.Equal("NaviModel dbfile " + missing + " does not exist", DtmJob.Error("levelcheck", dir, "<LevelCheck><Input dbfile=\"" + missing + "\"/></LevelCheck>"));
        }
    }
}
