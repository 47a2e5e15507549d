/*
 * Writes the same small terrain model to each store class and opens it again to check what comes
 * back. The stores are SQLite z-order, PostgreSQL z-order and PostgreSQL v2. Fill indexes 32
 * soundings under one file ID, builds the maps from them and adds a polyline. AssertModel reads
 * depths at chosen points, the polyline and the soundings. Fresh drops any PostgreSQL database of
 * the same name, so each run starts from nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.MGeometry;
using Alvetro.Postgres;
using Alvetro.SQlite;
using Xunit;

namespace Tests.AlvetroStores
{
    /// <summary>
    /// Terrain models written to PostgreSQL (the server .ci/run starts on localhost, role postgres,
    /// password test) and to SQLite, then opened again and read back.
    /// </summary>
    public class TerrainModelStoreTests
    {
        const string Host = "localhost", Login = "postgres", Password = "test";

        static DatabaseRecord P(double e, double n, double depth)
        {
            // Each sounding gets its own one-slot attribute buffer at index 0, since these tests
            // use no attributes.
            return new DatabaseRecord(e, n, depth, new AttributesBuffer(1, new AttributesInfo()), 0);
        }

        /// <summary>
        /// 4 x 4 cells of 1 m, two soundings per cell, depth 11 m + 1 m per column; one polyline.
        /// </summary>
        static void Fill(NaviModelBaseDB db)
        {
            int fid = db.getFileID("survey1", true);
            var pts = new List<DatabaseRecord>();
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                {
                    pts.Add(P(x + 0.5, y + 0.5, 10 + x));
                    // The two soundings per cell are 2 m apart in depth, so column 3 holds 13 and
                    // 15.
                    pts.Add(P(x + 0.3, y + 0.5, 12 + x));
                }
            var indexer = NaviModelBaseDB.createIndexer(db, fid);
            indexer.addPoints(pts);
            indexer.done();
            // Maps are built from the stored points, so this comes only after the indexer is done.
            db.createMapsFromPoints(null, null);
            // The apostrophe checks that the name survives quoting when stored.
            var pl = new DataPolyline { name = "edge's line" };
            pl.points.Add(new EVector3D(100, 200, 300));
            pl.points.Add(new EVector3D(400, 500, 600));
            db.addPolyline(pl);
        }

        /// <summary>The name, with no database of it or of its "_rawpoints" left from an earlier run.</summary>
        static string Fresh(string name)
        {
            // Connects to the postgres database, since a database cannot be dropped while
            // connected to it.
            using (var conn = new Npgsql.NpgsqlConnection("Host=" + Host + ";Username=" + Login + ";Password=" + Password + ";Database=postgres"))
            {
                conn.Open();
                foreach (string db in new[] { name, name + "_rawpoints" })
                    new Npgsql.NpgsqlCommand("DROP DATABASE IF EXISTS \"" + db + "\"", conn).ExecuteNonQuery();
            }
            return name;
        }

        static double DepthAt(NaviModelBaseDB db, double e, double n)
        {
            var v = new List<EVector3D> { new EVector3D(e, n, 0) };
            // GetDTMZ writes the map value into z of each given vector.
            db.GetDTMZ(v, "depth.map", 0, 0, 0, null);
            return v[0].z;
        }

        static void AssertModel(NaviModelBaseDB db, bool withPoints)
        {
            Assert.NotNull(db);
            // Values come back in hundredths of Fill's metres. A 1 m cell reads 100, and (50, 50)
            // lies in column 0 with depth 11 m, read as 1100.
            Assert.Equal(100, db.cellSize);
            Assert.Equal(1100, DepthAt(db, 50, 50));
            // (350, 250) lies in column 3, giving 11 + 3 = 14 m, read as 1400. (1050, 150) lies in
            // column 10, outside the 4 x 4 grid, and reads int.MinValue.
            Assert.Equal(1400, DepthAt(db, 350, 250));
            Assert.Equal(int.MinValue, DepthAt(db, 1050, 150));
            var pl = db.getPolyLines().Single();
            Assert.Equal("edge's line", pl.name);
            Assert.Equal(600, pl.points[1].z);
            if (withPoints)
            {
                var pts = db.pointDB.iteratePoints(null).SelectMany(l => l).ToList();
                Assert.Equal(32, pts.Count);
                // At northing 250 in column 3 lie the soundings at easting 350 and 330, and both
                // divide to 3, so two are found.
                Assert.Equal(2, pts.Count(p => p.E_cm_asInteger / 100 == 3 && p.N_cm_asInteger == 250));
                // The box covers two cells of two soundings each, 4 in all.
                Assert.Equal(4, db.pointDB.iteratePointsInBox(new EBoundingBox(0, 100, 0, 200), null).SelectMany(l => l).Count());
            }
        }

        [Fact]
        public void SQLiteModelIsWrittenAndReadBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "nm051_" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                // The constructor creates the file, and disposeSQLite closes it before open reads
                // it back.
                var db = new NaviModelDBSQLiteZOrder(new BlobPackerFactory(), file, 100);
                Fill(db);
                db.disposeSQLite();

                var back = NaviModelDBSQLiteZOrder.open(file);
                AssertModel(back, true);
                back.disposeSQLite();
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void PostgresZOrderModelIsWrittenAndReadBack()
        {
            var db = new NaviModelDBPostgresZOrder(new BlobPackerFactory(), Host, Login, Password, Fresh("nm051_zorder"), true, "zorder", 100);
            Fill(db);

            var back = NaviModelDBPostgresZOrder.open(Host, Login, Password, "nm051_zorder", "zorder");
            AssertModel(back, true);
        }

        [Fact]
        public void PostgresV2ModelIsWrittenAndReadBack()
        {
            var db = new NaviModelDBPostgresV2(new BlobPackerFactory(), Host, Login, Password, Fresh("nm051_v2"), true, "v2", 100);
            Fill(db);
            // The v2 store is checked once as written and again after reopening.
            AssertModel(db, true);

            // Reopened, the model's soundings come back from its "_rawpoints" database with its maps.
            var back = NaviModelDBPostgresV2.open(Host, Login, Password, "nm051_v2", "v2");
            AssertModel(back, true);
        }

        /// <summary>
        /// A report line written to either PostgreSQL model is read back with its author and a time of now.
        /// </summary>
        [Fact]
        public void PostgresReportLinesAreWrittenAndReadBack()
        {
            var stores = new NaviModelBaseDB[]
            {
                new NaviModelDBPostgresZOrder(new BlobPackerFactory(), Host, Login, Password, Fresh("nm051_report_zorder"), true, "zorder", 100),
                new NaviModelDBPostgresV2(new BlobPackerFactory(), Host, Login, Password, Fresh("nm051_report_v2"), true, "v2", 100),
            };
            foreach (var db in stores)
            {
                // A margin of 2 s on both sides allows for rounding of the stored time.
                DateTime before = DateTime.Now.AddSeconds(-2);
                db.report("Tide applied to survey1", "anna");

                ReportEntry entry = db.getReport().Single(e => e.str == "Tide applied to survey1");
                Assert.Equal("anna", entry.who);
                Assert.InRange(entry.when, before, DateTime.Now.AddSeconds(2));
            }
        }

        [Fact]
        public void StoresRefuseWhatIsNotTheirs()
        {
            // A PostgreSQL database without the Settings rows is not a NaviModel database.
            PostgresUtils.CreateDatabase(Host, Login, Password, "nm051_empty", true);
            Assert.Null(NaviModelDBPostgresZOrder.open(Host, Login, Password, "nm051_empty", "empty"));
            Assert.Null(NaviModelDBPostgresV2.open(Host, Login, Password, "nm051_empty", "empty"));

            string file = Path.GetTempFileName();
            try
            {
                // An existing file is never overwritten, and a file that is no model is not opened.
                var e = Assert.Throws<Exception>(() => new NaviModelDBSQLiteZOrder(new BlobPackerFactory(), file, 100));
                Assert.StartsWith("File already exists", e.Message);
                // open gives null both for this empty file and for a path that does not exist.
                Assert.Null(NaviModelDBSQLiteZOrder.open(file));
                Assert.Null(NaviModelDBSQLiteZOrder.open(file + ".missing"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
