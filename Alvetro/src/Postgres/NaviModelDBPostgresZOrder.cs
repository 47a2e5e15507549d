/*
 * Stores a NaviModel DTM coverage in a PostgreSQL database. The database holds tiles of
 * precomputed elevation data keyed by tile x, y, level and file id, plus a key-value Settings
 * table, file names, beam-data counters kept by triggers, polygons and a report log. Each
 * operation opens its own short-lived Npgsql connection from the stored connection string, or
 * passes that string to PostgresUtils, so no connection is held between calls. Both constructors
 * end in commonConstruct, which reads mapSize, filerev and cellSize back from Settings and throws
 * if any is missing or invalid; the creating constructor therefore writes those rows first. Global
 * settings sit at coordinates (0,0,-1) and per-file settings at (fileID,0,-1).
 */
using Alvetro.Common;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.DTM.Maps;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using Alvetro.Common.DTM.Maps.Helpers;
using Npgsql;
using NpgsqlTypes;


namespace Alvetro.Postgres
{
    // The full data model:
    // 
    // Table: data
    // Purpose: DTM data, stored per tile.
    // Columns:
    //   x    - Tile x
    //   y    - Tile y
    //   z    - Level of the tile
    //   fileid - Foreign key to FileNames
    //   zmin - The minimum z-value for the tile
    //   zmax - Same as zmin, but the maximum z-value
    //   data - Precomputed DTM data


    // Table: beamdata
    // Purpose:
    // Holds data from the echo sounder 

    // Table: filenames
    // Name of the files merged into this coverage. 
    // Columns: id, name
    // The file id is used to look up in the different data tables

    // Table: settings
    // General key-value pair used for miscellaneous settings for individual files

    // Table: Report
    // Log lines with the time and the user who wrote them

    // Tables: Polygon, PolygonPoint
    // Polygon contain a header row containing the type of polygon, the name, and a unique id. The polygonPoint-table contains the actual coordinates

    public class NaviModelDBPostgresZOrder : NaviModelBaseDB
    {
        /// <summary>
        /// Npgsql key-value string built once in the constructor from host, login, password and
        /// dbName; every query in the class connects with it.
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Set by commonConstruct and not used for connecting; getDbName derives a name from it,
        /// and it is handed on to PostgresPointDB.
        /// </summary>
        private string fileName;
        public override string FileName { get { return fileName; } }

        /// <summary>
        /// Written as the 'filerev' setting when a database is created; commonConstruct later reads
        /// that row back into DBRevisionNumber.
        /// </summary>
        static int LATESTDBREVISION = 7;
        /// <summary>
        /// These initial values are replaced by both constructors before the connection string is
        /// built.
        /// </summary>
        public readonly string dbName = "testdbdtm";
        public readonly string host = "localhost";
        public readonly string login = "postgres";
        public readonly string password = "<password>";

        /// <summary>
        /// Taken only through MonitorLockDB/MonitorUnLockDB, so callers can hold it across several
        /// calls, as copyNELink does on its target.
        /// </summary>
        private readonly object dbLock = new object();
        /// <summary>
        /// Each lock serializes one kind of operation within this instance only: setSettingLock
        /// covers setSetting and removeSetting together, while reads, tile loads, saves and tile
        /// removals each have their own lock.
        /// </summary>
        private readonly object setSettingLock = new object();
        private readonly object getSettingLock = new object();
        private readonly object loadMapLock = new object();
        private readonly object saveMapLock = new object();
        private readonly object removeMapLock = new object();

        /// <summary>
        /// Opens an existing database. commonConstruct throws "Not a NaviModel DB file" when the
        /// required global settings cannot be read or parsed.
        /// </summary>
        public NaviModelDBPostgresZOrder(IBlobPackerFactory blobPackerFactory, string host, string login, string password, string dbName, string FileName)
        {
            this.host = host;
            this.login = login;
            this.password = password;
            this.dbName = dbName;

            // The four values are concatenated as given, so each must already be a valid Npgsql
            // connection-string value.
            connectionString = "Host=" + this.host + ";Username=" + this.login + ";Password=" + this.password + ";Database=" + this.dbName;
            commonConstruct(blobPackerFactory, FileName);
        }

        /// <summary>
        /// Creates the database when it is missing (PostgresUtils.CreateDatabase), then builds the
        /// tables and writes the global settings row by row. intensityCellSize of -1 means the
        /// intensity grid uses cellSize.
        /// </summary>
        public NaviModelDBPostgresZOrder(IBlobPackerFactory blobPackerFactory, string host, string login, string password, string dbName, bool overwrite, string FileName, int cellSize, int mapSize = 64, int intensityCellSize = -1)
        {
            this.host = host;
            this.login = login;
            this.password = password;
            this.dbName = dbName;

            // This must run before any table is created, because the connection string below names
            // dbName as the target database.
            PostgresUtils.CreateDatabase(this.host, this.login, this.password, this.dbName, overwrite);
            
            connectionString = "Host=" + this.host + ";Username=" + this.login + ";Password=" + this.password + ";Database=" + this.dbName;
            fileName = FileName;

            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                // Tables and triggers must exist before the Settings inserts below, and before
                // commonConstruct looks up or creates file ids.
                createTables();

                // commonConstruct overwrites this from the 'filerev' row, which the insert below
                // sets to the same value.
                DBRevisionNumber = LATESTDBREVISION;

                this.cellSize = cellSize;
                // Only a positive intensityCellSize gets its own Settings row. commonConstruct
                // then replaces cellSizeIntensity with whatever getCellSizeIntensity parses, or -1
                // when nothing parses.
                if (intensityCellSize == -1)
                    cellSizeIntensity = cellSize;
                else
                    cellSizeIntensity = intensityCellSize;


                // Example: 100 becomes 64, 1000 becomes 512 and 2000 (out of range) becomes 64,
                // before it is written to Settings.
                mapSize = repairMapSize(mapSize);

                // Global rows at (0,0,-1). commonConstruct needs mapSize, cellSize and filerev to
                // parse as integers, or construction fails.
                ExecuteQuery("INSERT INTO Settings VALUES(0,0,-1,'mapSize'," + mapSize + ");");
                ExecuteQuery("INSERT INTO Settings VALUES(0,0,-1,'cellSize'," + cellSize + ");");
                ExecuteQuery("INSERT INTO Settings VALUES(0,0,-1,'filerev'," + LATESTDBREVISION + ");");
                // A value of 0 or -1 writes no row, so reopening the database leaves
                // cellSizeIntensity at whatever getCellSizeIntensity yields.
                if (intensityCellSize > 0)
                {
                    ExecuteQuery("INSERT INTO Settings VALUES(0,0,-1,'cellSizeIntensity'," + intensityCellSize + ");");
                }
            }

            commonConstruct(blobPackerFactory, FileName);
        }

        /// <summary>
        /// Clamps values outside 64..1024 to 64, then rounds down to a power of two. It shifts
        /// right until one bit is left, counting the shifts, then shifts back. Example: 100 → 50,
        /// 25, 12, 6, 3, 1 is six shifts, so the result is 1 &lt;&lt; 6 = 64; 1024 stays 1024.
        /// </summary>
        private int repairMapSize(int mapSize)
        {       
            if (mapSize < 64 || mapSize > 1024)
                mapSize = 64;

            var previtr = 0;

            // The loop always ends, because mapSize is at least 64 here and each shift halves it.
            while (mapSize != 1)
            {
                mapSize >>= 1;
                previtr++;
            }

            mapSize <<= previtr;

            return mapSize;
        }

        /// <summary>
        /// Only the point database keeps a connection to close; the tile and settings queries in
        /// this class open and dispose their own.
        /// </summary>
        public override void disposeSQLite()
        {
            pointDB.closeConnection();
        }

        /// <summary>
        /// Returns the 'filerev' global setting of the database named by fn. It returns -1 when the
        /// connection or query throws (the exception is swallowed) or when no row comes back. A row
        /// whose value does not parse gives 0, because int.TryParse sets its out value to 0 on
        /// failure.
        /// </summary>
        public static int getDatabaseRevision(string fn)
        {
            var res = -1;
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection("Data Source=" + fn))
                {
                    connection.Open();
                    var com = @"SELECT value FROM Settings WHERE x=0 AND y=0 AND z=-1 AND key='filerev'";

                    NpgsqlCommand command = connection.CreateCommand();
                    command.CommandText = com;
                    using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                    {
                        // Only the first row is read; break leaves the loop after it.
                        while (reader.Read())
                        {
                            int.TryParse(reader.GetString(0), out res);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            { }


            return res;
        }

        /// <summary>
        /// Wraps the opening constructor with a new BlobPackerFactory and returns null on any
        /// exception, including the "Not a NaviModel DB file" check in commonConstruct.
        /// </summary>
        public static NaviModelBaseDB open(string host, string login, string password, string dbName, string dbFileName)
        {
            NaviModelBaseDB res = null;
            try
            {
                res = new NaviModelDBPostgresZOrder(new BlobPackerFactory(), host, login, password, dbName, dbFileName);
            }
            catch (System.Exception)
            {
                return null;
            }
            return res;
        }

        /// <summary>
        /// Returns the success flag from PostgresUtils; most callers in this class ignore it.
        /// </summary>
        private bool ExecuteQuery(string query)
        {
            return PostgresUtils.ExecuteQuery(query, connectionString);
        }

        /// <summary>
        /// Builds a SQL string literal by doubling single quotes, so a'b becomes 'a''b'. A null
        /// value becomes the unquoted keyword NULL.
        /// </summary>
        private static string SqlString(string value)
        {
            return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// The order matters: each table is created before its indexes and triggers, and Settings
        /// exists before the triggers that write into it can fire. The success of each statement is
        /// not checked.
        /// </summary>
        private void createTables()
        {
            ExecuteQuery("CREATE TABLE filenames (id serial PRIMARY KEY, name varchar(20));");
            // The (x, y, z, fileid) primary key is the conflict target that saveMap's upsert
            // depends on. New rows get zmin and zmax of 0 until setZMinMax updates them.
            ExecuteQuery("CREATE TABLE data (x int, y int, z int, fileid int, zmin float DEFAULT 0, zmax float DEFAULT 0, data bytea, primary key(x, y, z, fileid));");
            ExecuteQuery("CREATE INDEX idx_x ON data (x);");
            ExecuteQuery("CREATE INDEX idx_z ON data (z);");
            ExecuteQuery("CREATE INDEX idx_xyz ON data (x,y,z);");
            ExecuteQuery("CREATE INDEX idx_xyzf ON data (x,y,z,fileid);");

            // Each BeamData row belongs to a file through fileid; its nbeams value feeds the
            // per-file counters kept by the triggers below.
            ExecuteQuery("CREATE TABLE BeamData (id serial PRIMARY KEY, zlow bigint, zhigh bigint, fileid int, nbeams int, data bytea);");
            ExecuteQuery("CREATE INDEX BeamData_fileid ON BeamData (fileid);");
            ExecuteQuery("CREATE INDEX BeamData_zl ON BeamData (zlow);");
            ExecuteQuery("CREATE INDEX BeamData_zlzh ON BeamData (zlow,zhigh);");
            ExecuteQuery("CREATE INDEX IF NOT EXISTS BeamData_zlzh_id_fileid ON BeamData (zlow, zhigh, id, fileid);");
            // Settings has no unique key, so setSetting deletes before inserting to keep one row
            // per (x, y, z, key).
            ExecuteQuery("CREATE TABLE Settings (x int, y int, z int, key text, value text);");
            ExecuteQuery("CREATE INDEX Settings_xyz ON Settings (x,y,z);");

            // Triggers to hold the number of beam data rows and the number of beams per file
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_rows_a() RETURNS trigger AS $_beams_rows_a$ BEGIN INSERT INTO settings Values(NEW.id, 0, -1, 'nbeamdata', '0'); INSERT INTO settings Values(NEW.id, 0, -1, 'nbeams', '0'); RETURN NULL;END; $_beams_rows_a$ LANGUAGE plpgsql;CREATE TRIGGER _beams_rows_a AFTER INSERT ON filenames FOR EACH ROW EXECUTE PROCEDURE _beams_rows_a();");

            // The insert trigger above gives each new filenames row two counters at (id,0,-1),
            // 'nbeamdata' and 'nbeams', both '0'. This delete trigger removes those two rows when
            // the file row goes.
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_rows_d() RETURNS trigger AS $_beams_rows_d$ BEGIN DELETE FROM settings where y=0 AND x=OLD.id AND z=-1 AND key='nbeamdata'; DELETE FROM settings where y=0 AND x=OLD.id AND z=-1 AND key='nbeams'; RETURN NULL;END; $_beams_rows_d$ LANGUAGE plpgsql;CREATE TRIGGER _beams_rows_d AFTER DELETE ON filenames FOR EACH ROW EXECUTE PROCEDURE _beams_rows_d();");

            // The counters are stored as text, so each update casts to int and back. Example: a
            // file with counters 2 and 40 that gets a BeamData row with nbeams 8 ends at 3 and 48.
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_add_trigger() RETURNS trigger AS $_beams_add_trigger$ BEGIN UPDATE settings SET value=(value::int + 1)::text WHERE y=0 AND x=NEW.fileid AND z=-1 AND key='nbeamdata'; UPDATE settings SET value=(value::int + NEW.nbeams)::text WHERE y=0 AND x=NEW.fileid AND z=-1 AND key='nbeams'; RETURN NULL;END; $_beams_add_trigger$ LANGUAGE plpgsql;CREATE TRIGGER _beams_add_trigger AFTER INSERT ON BeamData FOR EACH ROW EXECUTE PROCEDURE _beams_add_trigger();");

            // On update, nbeams is recomputed as the sum over all of the file's rows instead of
            // being adjusted; nbeamdata is left alone because an update does not change the row
            // count.
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_update_trigger() RETURNS trigger AS $_beams_update_trigger$ BEGIN UPDATE settings SET value=(SELECT SUM(nbeams) FROM beamdata WHERE fileid=NEW.fileid) WHERE  y=0 AND x=NEW.fileid AND z=-1 AND key='nbeams';RETURN NULL;END; $_beams_update_trigger$ LANGUAGE plpgsql;CREATE TRIGGER _beams_update_trigger AFTER UPDATE ON BeamData FOR EACH ROW EXECUTE PROCEDURE _beams_update_trigger();");

            // The delete trigger mirrors the insert trigger: it subtracts one row and OLD.nbeams
            // from the file's counters.
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_del_trigger() RETURNS trigger AS $_beams_del_trigger$ BEGIN UPDATE settings SET value=(value::int - 1)::text WHERE y=0 AND x=OLD.fileid AND z=-1 AND key='nbeamdata'; UPDATE settings SET value=(value::int - OLD.nbeams)::text WHERE y=0 AND x=OLD.fileid AND z=-1 AND key='nbeams'; RETURN NULL;END; $_beams_del_trigger$ LANGUAGE plpgsql;CREATE TRIGGER _beams_del_trigger AFTER DELETE ON BeamData FOR EACH ROW EXECUTE PROCEDURE _beams_del_trigger();");


            ExecuteQuery("CREATE TABLE Report (id serial PRIMARY KEY, line text);");
            ExecuteQuery("CREATE TABLE Polygon (id serial PRIMARY KEY, type int, name text);");
            ExecuteQuery("CREATE TABLE PolygonPoint (id serial PRIMARY KEY, polygonid int, x int, y int, z int);");
            // Deleting a Polygon row removes its points through this trigger, so removePolyline
            // only deletes the header row.
            ExecuteQuery("CREATE OR REPLACE FUNCTION _polygon_del_trigger() RETURNS trigger AS $_polygon_del_trigger$ BEGIN DELETE FROM PolygonPoint WHERE polygonid=OLD.id; RETURN NULL;END; $_polygon_del_trigger$ LANGUAGE plpgsql;CREATE TRIGGER _polygon_del_trigger AFTER DELETE ON Polygon FOR EACH ROW EXECUTE PROCEDURE _polygon_del_trigger();");

            // The time and who columns are added after the table is created; report writes both
            // and getReport reads both.
            ExecuteQuery("ALTER TABLE Report add column time text;");
            ExecuteQuery("ALTER TABLE Report add column who text;");
        }

        /// <summary>
        /// Uses &amp; rather than &amp;&amp;, so VACUUM still runs when the index statement fails;
        /// the result is true only if both succeed.
        /// </summary>
        public override bool optimize()
        {
            bool res = true;

            res &= ExecuteQuery("CREATE INDEX IF NOT EXISTS BeamData_zlzh_id_fileid ON BeamData (zlow, zhigh, id, fileid);");
            res &= ExecuteQuery("VACUUM");

            return res;
        }

        /// <summary>
        /// Static, so it is shared by every instance; access is guarded by locking the list itself.
        /// </summary>
        static List<string> Errors = new List<string>();

        /// <summary>
        /// Copies and clears the list under one lock, so each queued error is returned to exactly
        /// one caller.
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

        /// <summary>
        /// Must be paired with MonitorUnLockDB on the same thread. Monitor is re-entrant, so nested
        /// calls from one thread need matching exits.
        /// </summary>
        public override void MonitorLockDB()
        {
            Monitor.Enter(dbLock);
        }

        public override void MonitorUnLockDB()
        {
            Monitor.Exit(dbLock);
        }

        /// <summary>
        /// The checks are joined with bitwise &amp;, so every getter runs even after one fails.
        /// That matters because the out parameters fill mapSize, DBRevisionNumber and cellSize. A
        /// missing or non-numeric setting, or a cellSize of 0 or less, makes res 0 and throws.
        /// After that it builds mapInfo, normalizes legacy map names and creates the point
        /// database.
        /// </summary>
        private void commonConstruct(IBlobPackerFactory blobPackerFactory, string FileName)
        {
            fileName = FileName;

            int mapSize;
            int res = 1 &
                        (saveMapLock != null ? 1 : 0) &
                        (setSettingLock != null ? 1 : 0) &
                        (loadMapLock != null ? 1 : 0) &
                        (Int32.TryParse(getMapSize(), out mapSize) ? 1 : 0) &
                        (Int32.TryParse(getFileRev(), out DBRevisionNumber) ? 1 : 0) &
                        (getCellSize(0, out cellSize) ? 1 : 0) &
                        (cellSize > 0 ? 1 : 0);

            // Intensity cell size is optional; when it does not parse, -1 is stored and the check
            // above is not affected.
            if (!Int32.TryParse(getCellSizeIntensity(), out cellSizeIntensity))
                cellSizeIntensity = -1;

            if (res <= 0)
                throw new Exception("Not a NaviModel DB file");

            // Built from the mapSize read back from Settings, not from the constructor argument.
            m_mapInfo = new mapInfo(mapSize);

            // When no 'max.map' file exists, any row still named 'maximum.map' is renamed to it;
            // create is false so the lookup adds no row.
            if (getFileID("max.map", false) < 0)
                ExecuteQuery("UPDATE filenames SET name='max.map' WHERE name='maximum.map'");

            // These two file ids are created if absent, which also fires the trigger that adds
            // their beam counters.
            getFileID("depth.map", true);
            getFileID("count.map", true);

            // The point database gets the same connection string, revision and cellSize, so it
            // works on the same PostgreSQL database.
            pointDB = new PostgresPointDB(blobPackerFactory, DBRevisionNumber, FileName, connectionString, DBRevisionNumber, cellSize);
        }

        /// <summary>
        /// Reads the bounds stored in the tile's data row. When no row matches, the result is false
        /// and both outputs stay Double.MinValue.
        /// </summary>
        public override bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax)
        {
            bool rowFound = false;
            zmin = Double.MinValue;
            zmax = Double.MinValue;

            var q = string.Format("SELECT zmin, zmax FROM data WHERE x={0} AND y={1} AND z={2} AND fileid={3} LIMIT 1", new object[] { dtmTile.tX, dtmTile.tY, dtmTile.level, dtmTile.mapID });

            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = q;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        zmin = reader.GetDouble(0);
                        zmax = reader.GetDouble(1);
                        rowFound = true;
                    }
                }
            }

            return rowFound;
        }

        /// <summary>
        /// InvariantCulture makes doubles print with a '.', so 12.5 is not written as "12,5", which
        /// would split the SQL value list. Only an existing tile row is updated; if saveMap has not
        /// stored the tile yet, nothing changes.
        /// </summary>
        public override void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax)
        {
            string q;
            q = string.Format(CultureInfo.InvariantCulture, "UPDATE data SET zmin={0}, zmax={1} WHERE (x={2} AND y={3} AND z={4} and fileid={5});", new object[] { zmin, zmax, dtmTile.tX, dtmTile.tY, dtmTile.level, dtmTile.mapID });

            ExecuteQuery(q);
        }

        /// <summary>
        /// zmin and zmax live in the tile's data row, so they go away with removeMap and
        /// removeAllMaps.
        /// </summary>
        public override void removeZMinMax(DTMTileInfo dtmTile)
        {
        }

        /// <summary>
        /// Replaces the setting by deleting every matching row and then inserting one. A null value
        /// leaves the key deleted, which is how callers clear a setting. The two statements run
        /// separately, guarded only by this instance's lock.
        /// </summary>
        protected override void setSetting(int x, int y, int z, string key, string value)
        {
            lock (setSettingLock)
            {
                ExecuteQuery(string.Format("DELETE FROM Settings WHERE x={0} AND y={1} AND z={2} and key={3}", x, y, z, SqlString(key)));
                if (value != null)
                    ExecuteQuery(string.Format("INSERT INTO Settings VALUES({0},{1},{2},{3},{4});", x, y, z, SqlString(key), SqlString(value)));
            }
        }

        /// <summary>
        /// Shares setSettingLock with setSetting, so a removal cannot interleave with a write in
        /// this instance.
        /// </summary>
        protected override void removeSetting(int x, int y, int z, string key)
        {
            lock (setSettingLock)
            {
                ExecuteQuery(string.Format("DELETE FROM Settings WHERE x={0} AND y={1} AND z={2} and key={3}", x, y, z, SqlString(key)));
            }
        }

        protected override string getSetting(int x, int y, int z, string key)
        {
            return tryGetSetting(x, y, z, key);
        }
        
        /// <summary>
        /// Any exception from the query is swallowed and reported as null, the same value callers
        /// get for an absent setting.
        /// </summary>
        protected override string tryGetSetting(int x, int y, int z, string key)
        {
            string res = null;
            lock (getSettingLock)
            {
                try
                {
                    var r = string.Format("SELECT value FROM Settings WHERE x={0} AND y={1} AND z={2} AND key={3}", x, y, z, SqlString(key));
                    res = PostgresUtils.GetFirstRowStringFromQuery(r, connectionString);
                }
                catch (Exception)
                {
                    res = null;
                }
            }
            return res;
        }

        /// <summary>
        /// Returns -1 for a null or empty name. Otherwise it returns the id of an existing row with
        /// that name. When none exists, it inserts one only if create is true and returns the id
        /// from RETURNING, which also fires the trigger that adds the file's beam counters. name is
        /// not unique in the table, so duplicates resolve to whichever row the query returns first.
        /// </summary>
        public override int getFileID(string fileName, bool create = true)
        {
            if (string.IsNullOrEmpty(fileName))
                return -1;


            if (PostgresUtils.GetFirstRowInt32FromQuery("SELECT id FROM filenames WHERE name=" + SqlString(fileName) + ";", out int res, connectionString))
                return res;

            if (!create)
                return -1;

            PostgresUtils.GetFirstRowInt32FromQuery("INSERT INTO filenames (name) VALUES (" + SqlString(fileName) + ") RETURNING id;", out int newID, connectionString);

            return newID;
        }

        /// <summary>
        /// Returns null when the query helper reports failure; otherwise it returns the first name
        /// read, if any.
        /// </summary>
        public override string getFileName(int fileID)
        {
            var q = "SELECT name FROM filenames WHERE id=" + fileID;
            if (TryGetFirstRowStringFromQuery(q, out string res))
            {
                return res;
            }
            else
                return null;
        }

        /// <summary>
        /// The query runs twice: once through ExecuteQuery to get a success flag, and once more to
        /// fetch the first value, which is read only when the first run succeeded.
        /// </summary>
        private bool TryGetFirstRowStringFromQuery(string query, out string value)
        {
            bool res = ExecuteQuery(query);
            value = null;
            if (res)
                value = PostgresUtils.GetFirstRowStringFromQuery(query, connectionString);
            return res;
        }

        /// <summary>
        /// Unlike the string variant, the value is read even when ExecuteQuery reports failure, so
        /// value always comes from PostgresUtils.
        /// </summary>
        private bool TryGetFirstRowInt32FromQuery(string query, out int value)
        {
            bool res = ExecuteQuery(query);
            PostgresUtils.GetFirstRowInt32FromQuery(query, out value, connectionString);

            return res;
        }

        /// <summary>
        /// The out value from the helper replaces the initial 0, so the result is whatever
        /// PostgresUtils reads for MAX(id).
        /// </summary>
        public override int getMaxFileID()
        {
            int res = 0;
            TryGetFirstRowInt32FromQuery("SELECT MAX(id) FROM filenames;", out res);
            return res;
        }

        /// <summary>
        /// There is no ORDER BY, so the list follows whatever row order PostgreSQL returns.
        /// </summary>
        public override List<string> getFileNames()
        {
            var res = new List<string>();
            var q = "SELECT name FROM filenames;";
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = q;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        res.Add(name);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// RaiFileIdsToDelete chooses which of the ids to remove. Tile rows are deleted before the
        /// filenames rows, and the filenames deletion fires the trigger that drops the beam
        /// counters. Unlike removefileName, this leaves the zmin/zmax settings in place.
        /// </summary>
        public override void removeRaiFiles(int[] ids)
        {
            List<int> fileIdsToDelete = RaiFileIdsToDelete(ids);

            if (fileIdsToDelete.Count > 0)
            {
                foreach (var id in fileIdsToDelete)
                    ExecuteQuery(string.Format("DELETE FROM data WHERE fileid={0}", id));
                foreach (var id in fileIdsToDelete)
                    ExecuteQuery(string.Format("DELETE FROM filenames WHERE id={0}", id));
            }
        }

        /// <summary>
        /// DISTINCT gives each file id once, however many BeamData rows it has.
        /// </summary>
        public List<int> getAllBeamDataFileIds()
        {
            var res = new List<int>();
            var q = "SELECT DISTINCT fileid FROM BeamData";
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = q;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        var i = reader.GetInt32(0);
                        res.Add(i);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// LIKE '%.map%' matches any name that contains ".map", such as depth.map. A query failure
        /// clears any partly read results and returns an empty list; a failure in Open is outside
        /// the try and propagates.
        /// </summary>
        public override List<string> getAllSurfaces()
        {
            var res = new List<string>();

            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                try
                {
                    var q = "SELECT name FROM filenames WHERE name LIKE '%.map%'";
                    NpgsqlCommand command = conn.CreateCommand();
                    command.CommandText = q;
                    using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                    {
                        while (reader.Read())
                        {
                            string name = reader.GetString(0);
                            res.Add(name);
                        }
                    }
                }
                catch (Exception)
                {
                    res.Clear();
                }
            }
            return res;
        }

        /// <summary>
        /// Each entry is {x, y, level} of one tile stored for fileID.
        /// </summary>
        public override List<int[]> getAllMaps(int fileID)
        {
            var res = new List<int[]>();

            var q = "SELECT x,y,z FROM data WHERE fileid=" + fileID;

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = q;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {

                        int[] pos = new int[3];
                        pos[0] = reader.GetInt32(0);
                        pos[1] = reader.GetInt32(1);
                        pos[2] = reader.GetInt32(2);
                        res.Add(pos);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Same as the overload above, restricted to one tile level.
        /// </summary>
        public override List<int[]> getAllMaps(int fileID, int level)
        {
            var res = new List<int[]>();

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();

                var q = string.Format("SELECT x,y,z FROM data WHERE fileid={0} AND z={1}",fileID.ToString(),level.ToString());

                command.CommandText = q;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {

                        int[] pos = new int[3];
                        pos[0] = reader.GetInt32(0);
                        pos[1] = reader.GetInt32(1);
                        pos[2] = reader.GetInt32(2);
                        res.Add(pos);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Writes cellSize only when the file has no such setting yet and reports whether it did.
        /// The read and the write are two separate calls with no shared lock.
        /// </summary>
        public bool trySetCellSize(int newCellSize, int fileID)
        {
            var cs = getSetting(fileID, 0, -1, "cellSize");
            if (cs != null)
                return false;
            setSetting(fileID, 0, -1, "cellSize", newCellSize.ToString());
            return true;
        }

        /// <summary>
        /// The sql must select two integer columns; each row is added to the BlobList as one pair.
        /// </summary>
        private BlobList readBlockCollection(string sql)
        {
            BlobList collection = new BlobList();
            var q = sql;

            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = q;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        int i;
                        int b;
                        i = reader.GetInt32(0);
                        b = reader.GetInt32(1);
                        collection.Add(i, b);
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Returns true whenever the query completes, even when no tile exists. In that case the
        /// stream stays empty and res stays null, so callers must check res. The bytes are turned
        /// back into ints with Buffer.BlockCopy in native byte order, reversing saveMap. Example:
        /// 16 bytes give 4 ints. A length that is not a multiple of four makes BlockCopy throw, and
        /// the catch turns that into false.
        /// </summary>
        public override bool tryLoadMap(DTMTileInfo dtmTile, out int[] res)
        {
            bool res1 = false;
            res = null;

            lock (loadMapLock)
            {

                using (var conn = new NpgsqlConnection(connectionString))
                {
                    conn.Open();
                    try
                    {
                        string q;
                        q = string.Format("SELECT data FROM data WHERE x={0} AND y={1} AND z={2} and fileid={3} LIMIT 1;", new string[] { dtmTile.tX.ToString(), dtmTile.tY.ToString(), dtmTile.level.ToString(), dtmTile.mapID.ToString() });

                        NpgsqlCommand command = conn.CreateCommand();
                        command.CommandText = q;
                        using (MemoryStream m = new MemoryStream())
                        using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            // LIMIT 1 means at most one blob is appended to the memory stream.
                            while (reader.Read())
                            {
                                using (Stream stream = reader.GetStream(0))
                                {
                                    stream.CopyTo(m);
                                }
                            }

                            var dat = m.ToArray();
                            if (dat.Length > 0)
                            {
                                res = new int[dat.Length / 4];
                                Buffer.BlockCopy(dat, 0, res, 0, dat.Length);
                            }
                            res1 = true;
                        }
                    }
                    catch (Exception)
                    {
                        res1 = false;
                    }
                }
            }
            return res1;
        }

        /// <summary>
        /// Deletes the whole tile row, including its zmin/zmax bounds.
        /// </summary>
        public override void removeMap(DTMTileInfo dtmTile)
        {
            lock (removeMapLock)
            {
                ExecuteQuery(string.Format("DELETE FROM data WHERE x={0} AND y={1} AND z={2} and fileid={3}", new string[] { dtmTile.tX.ToString(), dtmTile.tY.ToString(), dtmTile.level.ToString(), dtmTile.mapID.ToString() }));
            }
        }

        /// <summary>
        /// Upserts one tile. The ints are copied byte for byte into a bytea, so 4096 values become
        /// 16384 bytes. On a key conflict only data is replaced, so existing zmin/zmax stay
        /// unchanged, while a new row starts with both at 0. Values go in as typed parameters
        /// rather than being formatted into the SQL text.
        /// </summary>
        public override void saveMap(DTMTileInfo dtmTile, int[] data)
        {
            lock (saveMapLock)
            {
                using (var conn = new NpgsqlConnection(connectionString))
                {
                    // Convert all the elevation values to bytes
                    byte[] buffer = new byte[data.Length * sizeof(int)];
                    Buffer.BlockCopy(data, 0, buffer, 0, buffer.Length);

                    conn.Open();

                    string query = "INSERT INTO data (x, y, z, fileid, data) VALUES (@x, @y, @z, @fileID, @data) " +
                                    "ON CONFLICT (x, y, z, fileid) DO " +
                                    "UPDATE SET data=@data";

                    NpgsqlCommand command = conn.CreateCommand();
                    command.CommandText = query;
                    command.Parameters.Add("@x", NpgsqlTypes.NpgsqlDbType.Integer).Value = dtmTile.tX;
                    command.Parameters.Add("@y", NpgsqlTypes.NpgsqlDbType.Integer).Value = dtmTile.tY;
                    command.Parameters.Add("@z", NpgsqlTypes.NpgsqlDbType.Integer).Value = dtmTile.level;
                    command.Parameters.Add("@fileID", NpgsqlTypes.NpgsqlDbType.Integer).Value = dtmTile.mapID;
                    command.Parameters.Add(new NpgsqlParameter("@data", buffer) { Size = buffer.Length, NpgsqlDbType = NpgsqlDbType.Bytea });

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes every tile of one file but keeps its filenames row and settings.
        /// </summary>
        public override void removeAllMaps(int mapFileID)
        {
            ExecuteQuery("DELETE FROM data WHERE fileid=" + mapFileID);
        }

        /// <summary>
        /// The filenames deletion fires the trigger that drops the file's beam counters. Then the
        /// tile rows and the zmin/zmax keys are removed. Other per-file settings at (fileID,0,-1),
        /// such as ExternalPath, are kept.
        /// </summary>
        public override void removefileName(int fileID)
        {

            ExecuteQuery("DELETE FROM filenames WHERE id=" + fileID);
            deleteData(fileID);
            deleteSettings(fileID);
        }

        private void deleteData(int fileID)
        {
            ExecuteQuery("DELETE FROM data WHERE fileid=" + fileID);
        }

        /// <summary>
        /// Keys are matched whole, so for file 3 only 'zmin3' and 'zmax3' are removed and 'zmin31'
        /// is not.
        /// </summary>
        private void deleteSettings(int fileID)
        {
            ExecuteQuery("DELETE FROM Settings WHERE key ='zmin" + fileID + "'");
            ExecuteQuery("DELETE FROM Settings WHERE key ='zmax" + fileID + "'");
        }

        /// <summary>
        /// The string from geometryModeNamesSQL is placed straight after IN, so it must be a
        /// parenthesized SQL list of file names; tiles of every file named in it are deleted.
        /// </summary>
        public override void removeAllMaps()
        {
            string strSQL = GeometryModes.geometryModeNamesSQL();
            strSQL = @"DELETE FROM data WHERE fileid IN (SELECT id FROM filenames WHERE name IN " + strSQL + ")";
            ExecuteQuery(strSQL);
        }

        /// <summary>
        /// Collects ExternalPath from every file and global row; Distinct removes repeated paths
        /// and keeps the first occurrence of each.
        /// </summary>
        public override List<string> getExternalLinks()
        {
            var r = new List<string>();
            var q = @"SELECT value FROM Settings WHERE key='ExternalPath'";
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = q;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {

                        string name = reader.GetString(0);
                        r.Add(name);
                    }
                }
            }
            return r.Distinct().ToList();
        }

        /// <summary>
        /// Removes the ExternalPath setting for all files at once, not for a single file.
        /// </summary>
        public override void removeExternalLink()
        {
            ExecuteQuery(@"DELETE FROM Settings WHERE (key='ExternalPath')");
        }

        /// <summary>
        /// Holds the target's dbLock while the six keys are copied. The target must be a
        /// NaviModelDBPostgresZOrder; otherwise the cast in copySettingsWithKey yields null and the
        /// first copied row throws.
        /// </summary>
        public void copyNELink(NaviModelBaseDB newDB)
        {
            newDB.MonitorLockDB();
            copySettingsWithKey("ExternalPath", newDB);
            copySettingsWithKey("NEBlockEndTime", newDB);
            copySettingsWithKey("NEBlockStartTime", newDB);
            copySettingsWithKey("NE_TimeHead", newDB);
            copySettingsWithKey("NEReportSize", newDB);
            copySettingsWithKey("ModifiedFiles", newDB);
            newDB.MonitorUnLockDB();
        }

        /// <summary>
        /// Each row is written through the target's setSetting, so it replaces any setting with the
        /// same coordinates and key there. The key goes into the SQL between quotes as given.
        /// </summary>
        private void copySettingsWithKey(string key, NaviModelBaseDB newDB)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                var q = @"SELECT x,y,z,key,value FROM Settings WHERE key='" + key + "'";
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = q;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        int x, y, z;
                        string key2;
                        string value;
                        x = reader.GetInt32(0);
                        y = reader.GetInt32(1);
                        z = reader.GetInt32(2);
                        key2 = reader.GetString(3);
                        value = reader.GetString(4);

                        (newDB as NaviModelDBPostgresZOrder).setSetting(x, y, z, key2, value);
                    }
                }
            }
        }

        /// <summary>
        /// A db_id of -1 marks a polyline that is not stored. The delete trigger removes its
        /// points, and db_id is reset so a later addPolyline inserts it fresh.
        /// </summary>
        public override void removePolyline(DataPolyline pl)
        {
            if (pl.db_id == -1)
                return;
            ExecuteQuery(string.Format("DELETE FROM Polygon WHERE id=" + pl.db_id));
            pl.db_id = -1;
        }

        /// <summary>
        /// Re-adding a stored polyline removes the old rows first, so the polyline gets a new id.
        /// Point coordinates are cast to int, which truncates toward zero: 12.7 becomes 12 and -3.5
        /// becomes -3.
        /// </summary>
        public override void addPolyline(DataPolyline pl)
        {
            if (pl.db_id != -1)
                removePolyline(pl);

            int id;
            PostgresUtils.GetFirstRowInt32FromQuery(string.Format("INSERT INTO Polygon (type, name) VALUES({0}, {1}) RETURNING id;", (int)pl.type, SqlString(pl.name)), out id, connectionString);
            pl.db_id = id;

            foreach (var ef in pl.points)
            {
                ExecuteQuery(string.Format("INSERT INTO PolygonPoint (polygonid,x,y,z) VALUES ({0},{1},{2},{3});", pl.db_id, (int)ef.x, (int)ef.y, (int)ef.z));
            }
        }

        /// <summary>
        /// Two phases on one connection. The headers are read and their reader disposed before each
        /// point query runs, since a connection serves one open reader at a time. ORDER BY id
        /// returns polygons and points in insertion order.
        /// </summary>
        public override List<DataPolyline> getPolyLines()
        {
            var res = new List<DataPolyline>();
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = "SELECT type,name,id FROM Polygon ORDER BY id";
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        var p = new DataPolyline();
                        int type;
                        string name;
                        int dbid;
                        type = reader.GetInt32(0);
                        name = reader.GetString(1);
                        dbid = reader.GetInt32(2);
                        p.type = (DataPolyline.polyType)type;
                        p.name = name;
                        p.db_id = dbid;
                        res.Add(p);
                    }
                }

                foreach (var p in res)
                {
                    NpgsqlCommand commandp = conn.CreateCommand();
                    commandp.CommandText = string.Format("SELECT x,y,z FROM PolygonPoint WHERE polygonid={0} ORDER BY id", p.db_id);
                    using (NpgsqlDataReader reader = commandp.ExecuteReader(System.Data.CommandBehavior.Default))
                    {
                        while (reader.Read())
                        {
                            p.points.Add(new Alvetro.Common.MGeometry.EVector3D(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2)));
                        }
                    }
                }
            }

            return res;
        }

        
        /// <summary>
        /// The path becomes a LIKE prefix, so any % or _ characters inside it also act as
        /// wildcards.
        /// </summary>
        protected override List<string> GetAllNaviEditExternalSurfaces(string naviEditPathForBlock)
        {
            List<string> res = new List<string>();
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = "SELECT name FROM filenames WHERE name LIKE @prefix";
                command.Parameters.AddWithValue("@prefix", naviEditPathForBlock + "%");
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        var name = reader.GetString(0);
                        res.Add(name);
                    }
                }
            }
            return res;
        }

        public override string[] getScanPatchFiles()
        {
            return null;
        }

        /// <summary>
        /// Example: a FileName of area1.db gives area1.
        /// </summary>
        public override string getDbName()
        {
            return Path.GetFileNameWithoutExtension(this.FileName);
        }
        /// <summary>
        /// An empty who falls back to the current OS user name, and an empty msg writes nothing.
        /// The time is stored as UTC text in 'YYYY-MM-DD HH24:MI:SS' form, produced by the server's
        /// now().
        /// </summary>
        public override void report(string msg, string who = null)
        {
            if (string.IsNullOrEmpty(who))
                who = Environment.UserName;

            if (string.IsNullOrEmpty(msg))
                return;

            var who1 = who ?? Environment.UserName;
            ExecuteQuery("INSERT INTO Report (line, who, time) VALUES(" + SqlString(msg) + "," + SqlString(who1) + ",to_char(now() AT TIME ZONE 'UTC', 'YYYY-MM-DD HH24:MI:SS'));");
        }

        /// <summary>
        /// Stored times are parsed as UTC and, with AssumeUniversal, come back converted to local
        /// time. TryParse always overwrites the DateTime.Now set just before it, so an unparsable
        /// time gives DateTime.MinValue.
        /// </summary>
        public override List<ReportEntry> getReport()
        {
            var res = new List<ReportEntry>();
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = @"SELECT line, who, time FROM Report ORDER BY id;";
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        var rep = new ReportEntry();

                        rep.str = reader.GetString(0);
                        rep.who = reader.GetString(1);
                        rep.when = DateTime.Now;
                        DateTime.TryParse(reader.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out rep.when);

                        res.Add(rep);
                    }
                }
            }
            return res;
        }

        public override string getSettingExternalConnection(int x, int y, int z, string key)
        {
            return getSetting(x, y, z, key);
        }

        /// <summary>
        /// Per-file settings use the file id as x, with y 0 and z -1.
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
        /// The map name is appended to the key at global coordinates: "depth.map" becomes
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
        /// False when the row is missing or not numeric. commonConstruct passes 0, which reads the
        /// global (0,0,-1) row, since serial ids start at 1 and no file has id 0.
        /// </summary>
        public override bool getCellSize(int fileID, out int value)
        {
            return Int32.TryParse(getSetting(fileID, 0, -1, "cellSize"), out value);
        }

        public override void updateFileName(int fileID, string fileName)
        {
            ExecuteQuery("UPDATE filenames SET name=" + SqlString(fileName) + " WHERE id=" + fileID);
        }

        /// <summary>
        /// The count is stored at the tile's own coordinates under a key suffixed with the map id:
        /// map 2, tile (5,7,32) gives key 'numcells2' at (5,7,32). A count of 0 deletes the row
        /// instead of storing '0'.
        /// </summary>
        public override void setNumCells(DTMTileInfo t, int numcells)
        {
            var surfaceid = t.mapID;
            var x = t.tX;
            var y = t.tY;
            var z = t.level;
            if (numcells == 0)
            {
                removeSetting(x, y, z, "numcells" + surfaceid);
                return;
            }
            setSetting(x, y, z, "numcells" + surfaceid, numcells.ToString());
        }

        /// <summary>
        /// Sums the counts of every level-32 tile for the surface, skipping values that do not
        /// parse; it returns 0 when there are none.
        /// </summary>
        public override int getNumCells(int surfaceid)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand command = conn.CreateCommand();
                command.CommandText = "SELECT value FROM Settings WHERE z=32 AND key='numcells" + surfaceid + "'";
                var res = 0;
                using (NpgsqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        var p = 0;
                        if (int.TryParse(reader.GetString(0), out p))
                        {
                            res += p;
                        }
                    }
                }
                return res;
            }
        }
    }
}
