/*
 * Keeps a terrain model in PostgreSQL. Surface names (.map) live in mapsnames, compressed tile
 * grids in mapsdata, and key/value settings keyed by x, y and z in Settings. Polylines go in
 * Polygon and PolygonPoint, and a text log in Report. The creating constructor builds the database
 * and schema and writes the base settings; both constructors then run commonConstruct, which reads
 * those settings back and opens a companion PostgresPointDBV2 on a database named dbName plus
 * "_rawpoints". Names not ending in .map, and all name lookups by id, are delegated to that point
 * store. Each call opens its own connection from connectionString. Most SQL is built by
 * concatenation, with escapeSql quoting text, while saveMap and getNumCells use parameters.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Alvetro.Postgres
{
    /// <summary>
    /// Both constructors overwrite the default connection fields before building connectionString.
    /// Those fields are readonly, so only constructors can set them.
    /// </summary>
    public class NaviModelDBPostgresV2 : NaviModelBaseDB
    {
        public readonly string dbName = "testdbdtm";
        public readonly string host = "localhost";
        public readonly string login = "postgres";
        public readonly string password = "test";
        /// <summary>
        /// Written as the 'filerev' setting when a database is created. commonConstruct reads that
        /// setting back into DBRevisionNumber.
        /// </summary>
        private static int LATESTDBREVISION = 7;

        /// <summary>
        /// Assembled once in a constructor and reused by every query method and by ExecuteQuery.
        /// Every method opens a fresh connection with it.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// Static, so one list is shared by all instances. getErrors drains it under a lock on the
        /// list itself.
        /// </summary>
        private static List<string> Errors = new List<string>();
        private string fileName;

        /// <summary>
        /// Held only through MonitorLockDB and MonitorUnLockDB. Queries in this class do not take
        /// it themselves.
        /// </summary>
        private readonly object dbLock = new object();

        public override string FileName => fileName;

        #region constructors

        /// <summary>
        /// Opens an existing database. The Settings rows must already exist, otherwise
        /// commonConstruct throws.
        /// </summary>
        public NaviModelDBPostgresV2(IBlobPackerFactory blobPackerFactory, string host, string login, string password, string dbName, string FileName)
        {
            this.host = host;
            this.login = login;
            this.password = password;
            this.dbName = dbName;

            // Npgsql keyword format "Host=...;Username=...;Password=...;Database=...". Values are
            // concatenated as given, so a semicolon inside one would split the string.
            connectionString = "Host=" + this.host+";Username=" + this.login + ";Password=" + this.password +
                ";Database=" + this.dbName;

            commonConstruct(blobPackerFactory, FileName);
        }

        /// <summary>
        /// Creates the database when it is missing (PostgresUtils.CreateDatabase), builds the schema and writes
        /// the base settings before commonConstruct reads them back.
        /// </summary>
        public NaviModelDBPostgresV2(IBlobPackerFactory blobPackerFactory, string host, string login, string password, string dbName, 
            bool overwrite, string FileName, int cellSize, int mapSize = 64, int intensityCellSize = -1)
        {
            this.host = host;
            this.login = login;
            this.password = password;
            this.dbName = dbName;

            // With overwrite, an existing database may be replaced. This must run before any
            // query, because the schema and settings below need the database to exist.
            PostgresUtils.CreateDatabase(this.host, this.login, this.password, this.dbName, overwrite);

            connectionString = "Host=" + this.host + ";Username=" + this.login + ";Password=" + this.password +
    ";Database=" + this.dbName;

            fileName = FileName;

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                // Tables must exist before the Settings inserts below, or those inserts fail
                // inside ExecuteQuery.
                createTables();
                DBRevisionNumber = LATESTDBREVISION;

                this.cellSize = cellSize;
                // -1 is the "not given" marker, meaning the intensity grid uses the main cell
                // size. For example, cellSize 50 with intensityCellSize -1 gives cellSizeIntensity
                // 50.
                this.cellSizeIntensity = intensityCellSize == -1 ? cellSize : intensityCellSize;

                // Forces the tile size into 64..1024 and down to a power of two before it is
                // stored.
                mapSize = repairMapSize(mapSize);

                // Base settings sit at x=0, y=0, z=-1. That is where commonConstruct,
                // getCellSize(0, ...) and getDatabaseRevision look for them.
                ExecuteQuery("INSERT INTO Settings" + " VALUES(0,0,-1,'mapSize'," + mapSize.ToString() + ");");
                ExecuteQuery("INSERT INTO Settings" + " VALUES(0,0,-1,'cellSize'," + cellSize.ToString() + ");");
                ExecuteQuery("INSERT INTO Settings" + " VALUES(0,0,-1,'filerev'," + LATESTDBREVISION.ToString() + ");");

                // store intensity cell size only if != default
                if (intensityCellSize > 0) ExecuteQuery("INSERT INTO Settings" + " VALUES(0,0,-1,'cellSizeIntensity'," + intensityCellSize.ToString() + ");");
            }

            // Reads back the values just written, so a failed insert surfaces here as the "Not a
            // NaviModel DB file" exception.
            commonConstruct(blobPackerFactory, FileName);
        }

        #region misc

        /// <summary>
        /// Rounds down to a power of two by counting right shifts until 1, then shifting 1 back
        /// left. For example, 300 shifts eight times (150, 75, 37, 18, 9, 4, 2, 1) and returns 1
        /// &lt;&lt; 8 = 256. 1024 stays 1024, and 40 or 2000 become 64 first.
        /// </summary>
        private int repairMapSize(int mapSize)
        {
            if (mapSize < 64 || mapSize > 1024) mapSize = 64;

            var exp = 0;
            while (mapSize != 1)
            {
                mapSize >>= 1;
                exp++;
            }

            mapSize <<= exp;

            return mapSize;
        }

        /// <summary>
        /// Closes only the point store's connection. Map queries here use short-lived connections
        /// of their own.
        /// </summary>
        public override void disposeSQLite()
        {
            pointDB.closeConnection();
        }

        /// <summary>
        /// Returns -1 when the connection, the query or the table fails, or when no row exists. If
        /// a row exists but its value is not an integer, int.TryParse leaves 0.
        /// </summary>
        public static int getDatabaseRevision(string fn)
        {
            var res = -1;

            try
            {
                // The connection string here is the file path after "Data Source=", not the
                // Host/Username form the constructors build.
                using (var conn = new NpgsqlConnection("Data Source=" + fn))
                {
                    conn.Open();

                    var sql = "SELECT value FROM Settings WHERE x=0 AND y=0 AND z=-1 AND key='filerev'";
                    var sqlc = conn.CreateCommand();
                    sqlc.CommandText = sql;

                    using (var reader = sqlc.ExecuteReader())
                    {
                        // Only the first matching row is read.
                        while (reader.Read())
                        {
                            int.TryParse(reader.GetString(0), out res);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return res;
        }

        /// <summary>
        /// Returns null on any constructor exception, including the one commonConstruct throws when
        /// the settings are missing or unparsable.
        /// </summary>
        public static NaviModelBaseDB open(string host, string login, string password, string dbName, string dbFileName)
        {
            try
            {
                var mdb = new NaviModelDBPostgresV2(new BlobPackerFactory(), host, login, password, dbName, dbFileName);
                return mdb;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Executes sql query - either NonQuery or NonResult
        /// </summary>
        /// <param name="query"></param>
        /// <returns>true if query was completed</returns>
        private bool ExecuteQuery(string query)
        {
            // The result is whatever PostgresUtils.ExecuteQuery reports. Most callers in this
            // class ignore it.
            return PostgresUtils.ExecuteQuery(query, connectionString);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside '...' in SQL text: it's becomes it''s. A
        /// null input returns null.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value?.Replace("'", "''");
        }


        /// <summary>
        /// Creates Table(s) which will be used to store settings
        /// </summary>
        private void createTables()
        {
            ExecuteQuery("CREATE TABLE mapsnames (id serial PRIMARY KEY, name varchar(20));");
            // The primary key on (x, y, level, mapid) is what the ON CONFLICT clause in saveMap
            // targets. zmin and zmax default to 0 for rows saved without setZMinMax.
            ExecuteQuery("CREATE TABLE mapsdata (x int, y int, level int, mapid int, zmin float DEFAULT 0, zmax float DEFAULT 0, data bytea, primary key(x, y, level, mapid));");

            ExecuteQuery("CREATE INDEX idx_x ON mapsdata (x);");
            ExecuteQuery("CREATE INDEX idx_y ON mapsdata (y);");
            ExecuteQuery("CREATE INDEX idx_l ON mapsdata (level);");

            ExecuteQuery("CREATE INDEX idx_xyl ON mapsdata (x, y, level);");
            ExecuteQuery("CREATE INDEX idx_xylm ON mapsdata (x, y, level, mapid);");



            // Settings has no unique key, so setSetting deletes before it inserts to keep one row
            // per (x, y, z, key).
            ExecuteQuery("CREATE TABLE Settings (x int, y int, z int, key text, value text);");
            ExecuteQuery("CREATE INDEX Settings_xyz ON Settings (x,y,z);");
            ExecuteQuery("CREATE TABLE Report (id serial PRIMARY KEY, line text);");
            ExecuteQuery("CREATE TABLE Polygon (id serial PRIMARY KEY, type int, name text);");
            ExecuteQuery("CREATE TABLE PolygonPoint (id serial PRIMARY KEY, polygonid int, x int, y int, z int);");
            // The trigger removes a polygon's points after its Polygon row is deleted.
            // removePolyline and addPolyline depend on it to avoid orphaned PolygonPoint rows.
            ExecuteQuery("CREATE OR REPLACE FUNCTION _polygon_del_trigger() RETURNS trigger AS $_polygon_del_trigger$ BEGIN DELETE FROM PolygonPoint WHERE polygonid=OLD.id; RETURN NULL;END; $_polygon_del_trigger$ LANGUAGE plpgsql;" +
            "CREATE TRIGGER _polygon_del_trigger AFTER DELETE ON Polygon FOR EACH ROW EXECUTE PROCEDURE _polygon_del_trigger();");
            // The who and time columns are added after the table is created. report writes them
            // and getReport reads them.
            ExecuteQuery("ALTER TABLE Report add column time text;");
            ExecuteQuery("ALTER TABLE Report add column who text;");

        }

        /// <summary>
        /// Runs VACUUM through ExecuteQuery and returns its result.
        /// </summary>
        public override bool optimize()
        {
            return ExecuteQuery("VACUUM");
        }

        /// <summary>
        /// Hands back a snapshot of the collected errors and empties the shared list in the same
        /// locked step. A second call returns only errors added since.
        /// </summary>
        public static List<string> getErrors()
        {
            List<string> res = new List<string>();
            lock (Errors)
            {
                res.AddRange(Errors);
                Errors.Clear();
            }
            return res;
        }

        #endregion misc

        /// <summary>
        /// Monitor is re-entrant per thread. Each Enter must be matched by MonitorUnLockDB on the
        /// same thread, or Exit throws.
        /// </summary>
        public override void MonitorLockDB()
        {
            Monitor.Enter(dbLock);
        }

        public override void MonitorUnLockDB()
        {
            Monitor.Exit(dbLock);
        }

        #endregion constructors

        #region common construct

        /// <summary>
        /// Loads the base settings, checks them, and opens the point store. Both constructors end
        /// here.
        /// </summary>
        private void commonConstruct(IBlobPackerFactory blobPackerFactory, string FileName)
        {
            var ok = true;
            fileName = FileName;

            int mapSize;
            // Uses & rather than && so every read runs and every out value is assigned even after
            // an earlier one fails. The result is true only if map size, revision and cell size
            // all parse and cellSize is above 0.
            ok = ok
                & int.TryParse(getMapSize(), out mapSize)
                & int.TryParse(getFileRev(), out DBRevisionNumber)
                & getCellSize(0, out cellSize)
                & cellSize > 0;

            // A missing or non-numeric 'cellSizeIntensity' leaves -1 rather than failing
            // construction.
            if (!int.TryParse(getCellSizeIntensity(), out cellSizeIntensity))
            {
                cellSizeIntensity = -1;
            }

            if (!ok) throw new Exception("Not a NaviModel DB file");

            m_mapInfo = new Alvetro.Common.DTM.Maps.Helpers.mapInfo(mapSize);

            // If 'max.map' is not registered, any row named 'maximum.map' is renamed to it.
            if (getFileID("max.map", false) < 0)
            {
                ExecuteQuery("UPDATE mapsnames SET name='max.map' WHERE name='maximum.map'");
            }

            // With create left at its default, these two calls insert the surfaces when they are
            // missing. Every opened database therefore has both names in mapsnames.
            this.getFileID("depth.map");
            this.getFileID("count.map");

            // Raw points go to a second database named after this one with "_rawpoints" appended.
            // The revision read above is passed along.
            pointDB = new PostgresPointDBV2(blobPackerFactory, FileName, cellSize, host, login, password, dbName + "_rawpoints", DBRevisionNumber);
        }

        #endregion common construct

        #region ZMin ZMax

        /// <summary>
        /// Returns true only when a tile row exists. Otherwise both outputs stay double.MinValue. A
        /// tile saved by saveMap but never given bounds reads back 0 and 0 from the column
        /// defaults.
        /// </summary>
        public override bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax)
        {
            var res = false;
            zmin = double.MinValue;
            zmax = double.MinValue;

            var sql = "SELECT zmin, zmax FROM mapsdata WHERE x=" + dtmTile.tX + " AND y=" + dtmTile.tY + " AND level=" + dtmTile.level + " AND mapid=" + dtmTile.mapID + " LIMIT 1";
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = sql;

                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        zmin = reader.GetDouble(0);
                        zmax = reader.GetDouble(1);
                        res = true;
                    }
                }
            }

            return res;
        }

        public override void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax)
        {
            // InvariantCulture keeps the decimal point a dot whatever the machine's locale. UPDATE
            // changes only an existing tile row; with no row, nothing is stored.
            var sql = "UPDATE mapsdata SET zmin=" + zmin.ToString(CultureInfo.InvariantCulture) + ", zmax=" + zmax.ToString(CultureInfo.InvariantCulture) + " WHERE (x=" + dtmTile.tX + " AND y=" + dtmTile.tY + " AND level=" + dtmTile.level + " and mapid=" + dtmTile.mapID + ");";

            ExecuteQuery(sql);
        }

        public override void removeZMinMax(DTMTileInfo dtmTile)
        {
        }

        #endregion ZMin ZMax

        #region Settings

        /// <summary>
        /// inserts key-value pair into Settings table
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        protected override void setSetting(int x, int y, int z, string key, string value)
        {
            // Delete then insert keeps a single row per (x, y, z, key). These are two separate
            // statements, not one transaction.
            ExecuteQuery("DELETE FROM Settings WHERE x=" + x + " AND y=" + y + " AND z=" + z + " and key='" + escapeSql(key) + "'");
            ExecuteQuery("INSERT INTO Settings" + " VALUES(" + x + "," + y + "," + z + ",'" + escapeSql(key) + "','" + escapeSql(value) + "');");
        }

        protected override void removeSetting(int x, int y, int z, string key)
        {
            ExecuteQuery("DELETE FROM Settings WHERE x=" + x + " AND y=" + y + " AND z=" + z + " and key='" + escapeSql(key) + "'");
        }

        /// <summary>
        /// retrieves value for the given key from Settings table
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>returns associated value or null if the key or PathSearch information wasn't found</returns>
        protected override string getSetting(int x, int y, int z, string key)
        {
            return tryGetSetting(x, y, z, key);
        }

        /// <summary>
        /// Any exception from the helper is turned into null, the same result as a missing key.
        /// </summary>
        protected override string tryGetSetting(int x, int y, int z, string key)
        {
            string res = null;
            try
            {
                res = PostgresUtils.GetFirstRowStringFromQuery("SELECT value FROM Settings WHERE x=" + x + " AND y=" + y + " AND z=" + z + " AND key='" + escapeSql(key) + "'", connectionString);
            }
            catch (Exception e)
            {
                res = null;
            }
            return res;
        }

        #endregion Settings

        #region filenames

        /// <summary>
        /// Returns file ID for the given (.map) file
        /// </summary>
        /// <param name="fileName">name of file</param>
        /// <param name="create">whether to create new file in database if the file wasn't already there recorded</param>
        /// <returns>file ID for the given (.map) file</returns>
        public override int getFileID(string fileName, bool create = true)
        {
            // Only names ending in ".map" are surfaces stored in mapsnames. Any other name is
            // resolved by the point store.
            if (fileName.EndsWith(".map"))
            {
                if (string.IsNullOrEmpty(fileName)) return -1;

                int res = 0;
                // An existing name returns its id without inserting.
                if (PostgresUtils.GetFirstRowInt32FromQuery("SELECT id FROM mapsnames WHERE name='" + escapeSql(fileName) + "';", out res, connectionString))
                {
                    return res;
                }

                // With create false, an unknown surface gives -1. commonConstruct uses this to
                // test for 'max.map'.
                if (!create) return -1;

                // Insert new row and get its newly created id:
                int id;
                // RETURNING id yields the serial id of the new mapsnames row in the same
                // statement.
                PostgresUtils.GetFirstRowInt32FromQuery("INSERT INTO mapsnames (name) VALUES ('" + escapeSql(fileName) + "') RETURNING id;", out id, connectionString);

                return id;
            }
            else
            {
                return pointDB.getFileID(fileName, create);
            }
        }

        /// <summary>
        /// Returns file name for the given file ID
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns>file name for the given file ID</returns>
        public override string getFileName(int fileID)
        {
            // Ids are resolved by the point store even for ids that came from mapsnames.
            return pointDB.getFileName(fileID);
        }

        /// <summary>
        /// File names are kept by the point store (see getFileName), so the rename goes there too.
        /// </summary>
        public override void updateFileName(int fileID, string fileName)
        {
            ((PostgresPointDBV2)pointDB).updateFileName(fileID, fileName);
        }

        public override int getMaxFileID()
        {
            var res = 0;
            // Considers only mapsnames ids, not ids kept by the point store.
            PostgresUtils.TryGetFirstRowInt32FromQuery("SELECT MAX(id) FROM mapsnames;", out res, connectionString);
            return res;
        }

        /// <summary>
        /// Retrieves all file names existing in db
        /// </summary>
        /// <returns></returns>
        public override List<string> getFileNames()
        {
            // All names in mapsnames, in no specified order, since the query has no ORDER BY.
            List<string> resultList = new List<string>();

            var sql = "SELECT name FROM mapsnames;";

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = sql;

                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var fileName = reader.GetString(0);
                        resultList.Add(fileName);
                    }
                }
            }

            return resultList;
        }

        #endregion filenames

        #region Rai Data

        public override void removeRaiFiles(int[] ids)
        {
            // The base class decides which ids may be removed. Only those are deleted here.
            var deletables = RaiFileIdsToDelete(ids);

            if (deletables.Count > 0)
            {
                // Rows in data are deleted for every id before the filenames rows are removed.
                foreach (var id in deletables)
                {
                    ExecuteQuery("DELETE FROM data WHERE "
                    + "fileid=" + id
                    );
                }

                foreach (var id in deletables)
                {
                    ExecuteQuery("DELETE FROM filenames WHERE "
                     + "id=" + id
                     );
                }
            }
        }


        #endregion Rai Data

        #region Maps

        /// <summary>
        /// LIKE '%.map%' matches ".map" anywhere in the name, not only at the end.
        /// </summary>
        public override List<string> getAllSurfaces()
        {
            var surfs = new List<string>();

            var sql = "SELECT name FROM mapsnames WHERE name LIKE '%.map%'";

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                try
                {

                    var sqlc = conn.CreateCommand();
                    sqlc.CommandText = sql;

                    using (var reader = sqlc.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var fileName = reader.GetString(0);
                            surfs.Add(fileName);
                        }
                    }
                }
                catch (Exception e)
                {
                    // On a query failure the partial result is discarded and an empty list is
                    // returned.
                    surfs.Clear();
                }
            }

            return surfs;
        }

        /// <summary>
        /// Each entry is a three-element array: [x, y, level] of one stored tile of the surface.
        /// </summary>
        public override List<int[]> getAllMaps(int fileID)
        {
            var ls = new List<int[]>();

            var sql = "SELECT x, y, level FROM mapsdata WHERE mapid=" + fileID.ToString();
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = sql;

                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var key = new int[3];
                        key[0] = reader.GetInt32(0);
                        key[1] = reader.GetInt32(1);
                        key[2] = reader.GetInt32(2);
                        ls.Add(key);
                    }
                }
            }

            return ls;
        }

        /// <summary>
        /// Same as the overload above, restricted to one level.
        /// </summary>
        public override List<int[]> getAllMaps(int fileID, int level)
        {
            var ls = new List<int[]>();

            var sql = "SELECT x, y, level FROM mapsdata WHERE mapid=" + fileID.ToString() + " AND level=" + level;
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = sql;

                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var key = new int[3];
                        key[0] = reader.GetInt32(0);
                        key[1] = reader.GetInt32(1);
                        key[2] = reader.GetInt32(2);
                        ls.Add(key);
                    }
                }
            }

            return ls;
        }

        /// <summary>
        /// Tries to set a new cell size for the dtm - if size already existed the size remains unchanged
        /// and returns false - otherwise new size is set and returns true. NB! old (already existing) cell sizes will not be altered!
        /// </summary>
        /// <param name="newCellSize"></param>
        /// <returns></returns>
        public bool trySetCellSize(int newCellSize, int fileID)
        {
            // Per-file cell size sits at (fileID, 0, -1). Any existing value, even an unparsable
            // one, blocks the write.
            var oldVal = getSetting(fileID, 0, -1, "cellSize");
            if (oldVal != null)
            {
                return false;
            }
            else
            {
                setSetting(fileID, 0, -1, "cellSize", newCellSize.ToString());
                return true;
            }
        }

        /// <summary>
        /// Tries to load the map for the given DTMTileInfo object
        /// </summary>
        /// <param name="dtmTile"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public override bool tryLoadMap(DTMTileInfo dtmTile, out int[] res)
        {
            // Returns true whenever no exception occurs, even with no matching tile. In that case
            // res stays null when the decompressed data is empty.
            var success = false;
            res = null;

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                try
                {
                    var sql = "SELECT data FROM mapsdata WHERE x=" + dtmTile.tX + " AND y=" + dtmTile.tY + " AND level=" + dtmTile.level + " and mapid=" + dtmTile.mapID + " LIMIT 1;";

                    var sqlc = conn.CreateCommand();
                    sqlc.CommandText = sql;

                    // Bytes from every row read are appended here. LIMIT 1 keeps that to one tile.
                    var stream = new MemoryStream();
                    using (var reader = sqlc.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            using (var s = reader.GetStream(0))
                                s.CopyTo(stream);
                        }

                        var cmp = stream.ToArray();
                        cmp = CompressionTool.DecompressByteArray(cmp);
                        if (cmp.Length != 0)
                        {
                            // Four bytes per int in machine byte order, the inverse of saveMap.
                            // For example, 16384 decompressed bytes give a 4096-element (64 by 64)
                            // array.
                            res = new int[cmp.Length / 4];
                            System.Buffer.BlockCopy(cmp, 0, res, 0, cmp.Length);
                        }
                        success = true; // wasn't necessarily a hit - just didn't cause an exception
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Remove map from the database
        /// </summary>
        /// <param name="dtmTile"></param>
        public override void removeMap(DTMTileInfo dtmTile)
        {
            // Deletes at most one tile, as (x, y, level, mapid) is the table's primary key.
            ExecuteQuery("DELETE FROM mapsdata WHERE x=" + dtmTile.tX + " AND y=" + dtmTile.tY + " AND level=" + dtmTile.level + " and mapid=" + dtmTile.mapID) ;
        }

        /// <summary>
        /// saves map with data and x, y, level to db
        /// </summary>
        public override void saveMap(DTMTileInfo dtmTile, int[] data)
        {
            // Packs the ints as raw bytes (4 per value), compresses them, and upserts the tile.
            using (var conn = new NpgsqlConnection(connectionString))
            {
                var bytes = new byte[data.Length * 4];
                System.Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
                bytes = CompressionTool.CompressByteArray(bytes);

                conn.Open();

                // On conflict only data is replaced, so zmin and zmax set earlier by setZMinMax
                // survive a re-save. A new row starts with both at 0.
                var sql = "INSERT INTO mapsdata (x, y, level, mapid, data) VALUES (@x, @y, @level, @mapid, @data) ON CONFLICT (x, y, level, mapid) DO UPDATE SET data=@data";
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;

                cmd.Parameters.Add("@x", NpgsqlDbType.Integer).Value = dtmTile.tX;
                cmd.Parameters.Add("@y", NpgsqlDbType.Integer).Value = dtmTile.tY;
                cmd.Parameters.Add("@level", NpgsqlDbType.Integer).Value = dtmTile.level;
                cmd.Parameters.Add("@mapid", NpgsqlDbType.Integer).Value = dtmTile.mapID;
                // Sent as a bytea parameter, so the binary data needs no escaping in the SQL text.
                cmd.Parameters.Add(new NpgsqlParameter
                {
                    ParameterName = "@data",
                    Value = bytes,
                    Size = bytes.Length,
                    NpgsqlDbType = NpgsqlDbType.Bytea
                });

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes all maps with set mapFileID from database
        /// </summary>
        /// <param name="mapFileID"></param>
        public override void removeAllMaps(int mapFileID)
        {
            // Delete from mapsdata all rows with mapid equal to mapFileID
            ExecuteQuery("DELETE FROM mapsdata WHERE mapid=" + mapFileID.ToString());
        }

        /// <summary>
        /// Removes the surface name, then its tiles, then the settings keys 'zmin' + id and 'zmax'
        /// + id.
        /// </summary>
        public override void removefileName(int fileID)
        {
            ExecuteQuery("DELETE FROM mapsnames WHERE id=" + fileID.ToString());
            deleteData(fileID);
            deleteSettings(fileID);
        }

        private void deleteData(int fileID)
        {
            ExecuteQuery("DELETE FROM mapsdata WHERE mapid=" + fileID.ToString());
        }

        private void deleteSettings(int fileID)
        {
            // These deletes match the key at any x, y and z. For id 7 they remove every 'zmin7'
            // and 'zmax7' row.
            ExecuteQuery("DELETE FROM Settings WHERE key ='zmin" + fileID.ToString() + "'");
            ExecuteQuery("DELETE FROM Settings WHERE key ='zmax" + fileID.ToString() + "'");
        }

        public override void removeAllMaps()
        {
            // The text from geometryModeNamesSQL is placed right after IN, so it must be a valid
            // SQL list. Only tiles are deleted; the mapsnames rows stay.
            var geometryModeNames = Alvetro.Common.DTM.Maps.GeometryModes.geometryModeNamesSQL();
            var sqlstatement = "DELETE FROM mapsdata WHERE mapid IN (SELECT id FROM mapsnames WHERE name IN " + geometryModeNames + ")";
            ExecuteQuery(sqlstatement);
        }

        #endregion Maps

        #region External Link

        /// <summary>
        /// Collects 'ExternalPath' values from all files and coordinates. Distinct drops paths that
        /// several files share.
        /// </summary>
        public override List<string> getExternalLinks()
        {
            var paths = new List<string>();

            using (var conn = new NpgsqlConnection(connectionString))
            {
                var sql = "SELECT value FROM Settings WHERE key='ExternalPath'";

                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = sql;

                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var fileName = reader.GetString(0);
                        paths.Add(fileName);
                    }
                }
            }

            return paths.Distinct().ToList();
        }

        public override void removeExternalLink()
        {
            // Removes the external path of every file at once, unlike setExternalPath, which works
            // per file.
            ExecuteQuery("DELETE FROM Settings WHERE (key='ExternalPath')");
        }

        /// <summary>
        /// if this DB has an ExternalPath, copy all NaviEdit related settings to newDB
        /// </summary>
        /// <param name="newDB"></param>
        public void copyNELink(NaviModelBaseDB newDB)
        {
            // The target stays locked for the whole copy, and finally releases it even if a copy
            // throws.
            newDB.MonitorLockDB();
            try
            {
                // Each key keeps its x, y, z in the target, so per-file values land under the same
                // file ids there.
                this.copySettingsWithKey("ExternalPath", newDB);
                this.copySettingsWithKey("NEBlockEndTime", newDB);
                this.copySettingsWithKey("NEBlockStartTime", newDB);
                this.copySettingsWithKey("NE_TimeHead", newDB);
                this.copySettingsWithKey("NEReportSize", newDB);
                this.copySettingsWithKey("ModifiedFiles", newDB);
            }
            finally
            {
                newDB.MonitorUnLockDB();
            }
        }

        /// <summary>
        /// newDB must be a NaviModelDBPostgresV2, because each row is written through that type's
        /// setSetting.
        /// </summary>
        private void copySettingsWithKey(string key, NaviModelBaseDB newDB)
        {
            using (var conn = new NpgsqlConnection(connectionString))
            {
                var sql = "SELECT x, y, z, key, value FROM Settings WHERE key='" + escapeSql(key) + "'";

                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = sql;

                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int x = reader.GetInt32(0);
                        int y = reader.GetInt32(1);
                        int z = reader.GetInt32(2);
                        string k = reader.GetString(3);
                        string d = reader.GetString(4);

                        (newDB as NaviModelDBPostgresV2).setSetting(x, y, z, k, d);
                    }
                }
            }
        }

        #endregion External Link

        #region Polylines

        public override void removePolyline(DataPolyline pl)
        {
            // db_id -1 marks a polyline that is not stored. After deletion the trigger removes its
            // points and the id is reset to -1.
            if (pl.db_id == -1) return;

            ExecuteQuery("DELETE FROM Polygon WHERE id=" + pl.db_id.ToString());
            pl.db_id = -1;
        }

        /// <summary>
        /// Saving an already stored polyline deletes it first, so it gets a new id and fresh point
        /// rows.
        /// </summary>
        public override void addPolyline(DataPolyline pl)
        {
            if (pl.db_id != -1)
            {
                removePolyline(pl);
            }

            int id;
            PostgresUtils.GetFirstRowInt32FromQuery(string.Format("INSERT INTO Polygon (type, name) VALUES({0}, '{1}') RETURNING id;", (int)pl.type, escapeSql(pl.name)), out id, connectionString);
            pl.db_id = id;

            foreach (var p in pl.points)
            {
                // Coordinates are cast to int, truncating toward zero: 12.7 becomes 12 and -3.9
                // becomes -3. Each point is a separate insert.
                ExecuteQuery(string.Format("INSERT INTO PolygonPoint (polygonid,x,y,z) VALUES ({0},{1},{2},{3});", pl.db_id, (int)p.x, (int)p.y, (int)p.z));
            }
        }

        /// <summary>
        /// Loads all polylines in id order, then reads each one's points ordered by PolygonPoint
        /// id, which is insertion order.
        /// </summary>
        public override List<DataPolyline> getPolyLines()
        {
            var res = new List<DataPolyline>();

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = "SELECT type, name, id FROM Polygon ORDER BY id";
                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var dpl = new DataPolyline();

                        int type = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        int id = reader.GetInt32(2);

                        dpl.type = (DataPolyline.polyType)type;
                        dpl.name = name;
                        dpl.db_id = id;

                        res.Add(dpl);
                    }
                }

                // Runs after the first reader is closed, because an Npgsql connection allows only
                // one open reader at a time.
                foreach (var re in res)
                {
                    sqlc = conn.CreateCommand();
                    sqlc.CommandText = string.Format("SELECT x, y, z FROM PolygonPoint WHERE polygonid={0} ORDER BY id", re.db_id);
                    using (var reader = sqlc.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            re.points.Add(new EVector3D(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2)));
                        }
                    }
                }
            }

            return res;
        }

        #endregion Polylines

        #region NaviEditInfoExternalSurfaces

        /// <summary>
        /// Prefix match on the path. escapeSql only doubles quotes, so % or _ in the path still act
        /// as LIKE wildcards.
        /// </summary>
        protected override List<string> GetAllNaviEditExternalSurfaces(string naviEditPathForBlock)
        {
            var res = new List<string>();

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = "SELECT name FROM filenames WHERE name LIKE '" + escapeSql(naviEditPathForBlock) + "%'";
                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var fileName = reader.GetString(0);
                        res.Add(fileName);
                    }
                }
            }

            return res;
        }

        #endregion NaviEditInfoExternalSurfaces

        #region ScanPatchFiles

        public override string[] getScanPatchFiles()
        {
            // Callers get null rather than an empty array.
            return null;
        }

        #endregion ScanPatchFiles

        /// <summary>
        /// Derived from FileName, not from the Postgres database name. For example,
        /// "/data/survey.dtm" gives "survey".
        /// </summary>
        public override string getDbName()
        {
            return Path.GetFileNameWithoutExtension(FileName);
        }

        #region Report

        /// <summary>
        /// An empty who is replaced by the current OS user name. An empty message writes nothing.
        /// </summary>
        public override void report(string msg, string who = null)
        {
            if (string.IsNullOrEmpty(who)) who = Environment.UserName;

            if (string.IsNullOrEmpty(msg)) return;
            // The timestamp is produced by the server as UTC text in the form YYYY-MM-DD
            // HH24:MI:SS.
            ExecuteQuery("INSERT INTO Report (line, who, time) VALUES('"
                + escapeSql(msg) + "','"
                + escapeSql((who == null) ? Environment.UserName : who)
                + "',to_char(now() AT TIME ZONE 'UTC', 'YYYY-MM-DD HH24:MI:SS'));"
                );
        }

        /// <summary>
        /// Entries are returned in insertion order (id).
        /// </summary>
        public override List<ReportEntry> getReport()
        {
            var str = new List<ReportEntry>();

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                var sqlc = conn.CreateCommand();
                sqlc.CommandText = "SELECT line, who, time FROM Report ORDER BY id;";
                using (var reader = sqlc.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var re = new ReportEntry();
                        re.str = reader.GetString(0);
                        re.who = reader.GetString(1);
                        // Falls back to the current time, but TryParse writes DateTime.MinValue on
                        // failure, which replaces that fallback. time holds UTC text, which is
                        // read back as local time.
                        re.when = DateTime.Now;
                        DateTime.TryParse(reader.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out re.when);
                        str.Add(re);
                    }
                }
            }

            return str;
        }

        #endregion Report

        /// <summary>
        /// Reads Settings the same way as getSetting, with no separate connection.
        /// </summary>
        public override string getSettingExternalConnection(int x, int y, int z, string key)
        {
            return this.getSetting(x, y, z, key);
        }

        /// <summary>
        /// Per-file values such as this one sit at (fileID, 0, -1).
        /// </summary>
        public override string getExternalPath(int fileID)
        {
            return getSetting(fileID, 0, -1, "ExternalPath");
        }

        public override void setExternalPath(int fileID, string value)
        {
            setSetting(fileID, 0, -1, "ExternalPath", value);
        }

        public override string getCleanedRegionInfo(int fileID)
        {
            return getSetting(fileID, 0, -1, "CLEANED_REGION_INFO");
        }

        public override void setCleanedRegionInfo(int fileID, string value)
        {
            setSetting(fileID, 0, -1, "CLEANED_REGION_INFO", value);
        }

        /// <summary>
        /// Surface info is keyed by map name with file 0, so the key for "depth.map" is
        /// "SurfaceInfodepth.map".
        /// </summary>
        public override string getSurfaceInfo(string mapName)
        {
            return getSetting(0, 0, -1, "SurfaceInfo" + mapName);
        }

        public override void setSurfaceInfo(string mapName, string value)
        {
            setSetting(0, 0, -1, "SurfaceInfo" + mapName, value);
        }

        /// <summary>
        /// Returns false when the key is missing or not an integer. int.TryParse then leaves value
        /// at 0.
        /// </summary>
        public override bool getCellSize(int fileID, out int value)
        {
            return int.TryParse(getSetting(fileID, 0, -1, "cellSize"), out value);
        }

        /// <summary>
        /// Kept per tile in Settings under "numcells" + surface id; a count of zero removes the row.
        /// </summary>
        public override void setNumCells(DTMTileInfo t, int numcells)
        {
            if (numcells == 0)
            {
                removeSetting(t.tX, t.tY, t.level, "numcells" + t.mapID);
                return;
            }
            // The tile's coordinates become the row's x, y, z. For example, tile (3, 5) at level
            // 32 of surface 2 is stored under key "numcells2" at x=3, y=5, z=32.
            setSetting(t.tX, t.tY, t.level, "numcells" + t.mapID, numcells.ToString());
        }

        /// <summary>
        /// Sums the per-tile counts of the top level (32), as the other stores do.
        /// </summary>
        public override int getNumCells(int surfaceid)
        {
            var res = 0;
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                // The key is bound as a parameter rather than concatenated into the SQL.
                var cmd = new NpgsqlCommand("SELECT value FROM Settings WHERE z=32 AND key=@key", conn);
                cmd.Parameters.Add("@key", NpgsqlDbType.Text).Value = "numcells" + surfaceid;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Values that do not parse are skipped. Rows "10", "25" and "x" sum to 35.
                        if (int.TryParse(reader.GetString(0), out var p)) res += p;
                    }
                }
            }
            return res;
        }
    }
}
