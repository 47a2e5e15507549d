/*
 * Stores a gridded depth model in one SQLite file and implements the NaviModelBaseDB storage calls
 * on top of it. Tile grids go into the data table as length-prefixed int blobs keyed by tile x, y,
 * level and file id, and the filenames table maps surface and source names to those ids. Metadata
 * lives in the Settings table as key/value rows addressed by an (x, y, z) triple: (0,0,-1) holds
 * global values, (fileID,0,-1) per-file values, and tile coordinates hold per-tile values. A
 * constructor opens one connection, commonConstruct shares it with the point database it creates,
 * and triggers keep per-file beam counters in Settings consistent. Polylines and a text report log
 * have their own tables.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Alvetro.Common.DTM;
using Microsoft.Data.Sqlite;
using Alvetro.Common.DTM.Maps.Helpers;
using System.Threading;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Globalization;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Maps;

namespace Alvetro.SQlite
{
    public class NaviModelDBSQLiteZOrder : NaviModelBaseDB, IDisposable
    {
        #region Fields

        /// <summary>
        /// Written as 'filerev' into every newly created file and returned by LatestVersion; an
        /// opened file keeps whatever revision it stores.
        /// </summary>
        private static int LATESTDBREVISION = 7;
        private string fileName;
        private SqliteConnection connection;
        /// <summary>
        /// Process-wide message list shared by all instances; getErrors drains it while holding a
        /// lock on the list itself.
        /// </summary>
        static readonly List<string> Errors = new List<string>();

        public override string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// Held from MonitorLockDB until MonitorUnLockDB, around an exclusive SQLite transaction.
        /// </summary>
        private readonly object dbLock = new object();
        /// <summary>
        /// Shared by setSetting and removeSetting so a delete-then-insert replacement does not
        /// interleave with another write on the same lock; reads use getSettingLock instead.
        /// </summary>
        private readonly object setSettingLock = new object();
        private readonly object getSettingLock = new object();
        /// <summary>
        /// Serializes tryLoadMap calls only; saveMap and removeMap each hold their own separate
        /// lock.
        /// </summary>
        private readonly object loadMapLock = new object();
        private readonly object saveMapLock = new object();
        private readonly object removeMapLock = new object();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Opens an existing file. The file must exist on disk, and commonConstruct then throws if
        /// the Settings rows it needs cannot be read.
        /// </summary>
        public NaviModelDBSQLiteZOrder(IBlobPackerFactory blobPackerFactory ,string FileName)
        {
            if (!File.Exists(FileName))
            {
                throw new Exception("File not found: " + FileName);
            }

            commonConstruct(blobPackerFactory, FileName);
        }

        /// <summary>
        /// Creates a new file: it must not exist yet, and its folder must. Path.GetDirectoryName
        /// returns an empty string for a bare file name, and Directory.Exists of that is false, so
        /// a path without a folder is rejected.
        /// </summary>
        public NaviModelDBSQLiteZOrder(IBlobPackerFactory blobPackerFactory, string FileName, int cellSize, int mapSize = 64, int intensityCellSize = -1)
        {
            if (File.Exists(FileName))
            {
                throw new Exception("File already exists: " + FileName);
            }

            string folder = Path.GetDirectoryName(FileName);

            if (!Directory.Exists(folder))
            {
                throw new Exception("Folder does not exist " + folder);
            }

            this.fileName = FileName;
            // The connection stays open for the object's lifetime; commonConstruct sees that it is
            // already set and reuses it.
            this.connection = new SqliteConnection("Data Source=" + FileName);
            connection.Open();

            // The schema has to exist before the Settings inserts below can succeed.
            createTables();

            DBRevisionNumber = LATESTDBREVISION;

            this.cellSize = cellSize;
            // An intensityCellSize of -1 means the same as cellSize in memory; commonConstruct
            // later assigns cellSizeIntensity again from what it reads.
            this.cellSizeIntensity = intensityCellSize == -1 ? cellSize : intensityCellSize;

            // For example, 100 becomes 64, and 2000, being out of range, also becomes 64.
            mapSize = repairMapSize(mapSize);

            // These global rows at (0,0,-1) are what commonConstruct reads back; without them the
            // new object would be rejected as not a NaviModel file.
            ExecuteQuery("INSERT INTO Settings VALUES(0,0,-1,'mapSize'," + mapSize.ToString() + ");");
            ExecuteQuery("INSERT INTO Settings VALUES(0,0,-1,'cellSize'," + cellSize.ToString() + ");");
            ExecuteQuery("INSERT INTO Settings VALUES(0,0,-1,'filerev'," + LATESTDBREVISION.ToString() + ");");

            // Only a positive intensity cell size is stored, so the default -1 leaves no row and
            // the open path falls back to -1.
            if (intensityCellSize > 0)
            {
                ExecuteQuery("INSERT INTO Settings VALUES(0,0,-1,'cellSizeIntensity'," + intensityCellSize.ToString() + ");");
            }

            commonConstruct(blobPackerFactory, FileName);
        }

        #endregion Constructors

        #region Functions

        /// <summary>
        /// Falls back to 64 outside 64..1024, then rounds down to a power of two: it shifts right
        /// down to 1 while counting the shifts, then shifts back. For 100 the sequence 50, 25, 12,
        /// 6, 3, 1 takes six shifts, and 1 &lt;&lt; 6 gives 64; 1024 stays 1024.
        /// </summary>
        private int repairMapSize(int mapSize)
        {
            if (mapSize < 64 || mapSize > 1024)
            {
                mapSize = 64;
            }

            int logMapSize = 0;
            while (mapSize != 1)
            {
                mapSize >>= 1;
                logMapSize++;
            }
            mapSize <<= logMapSize;
            return mapSize;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null passes through as null.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Unlike Dispose, also closes the point database's connection, which works on the same
        /// file.
        /// </summary>
        public override void disposeSQLite()
        {
            connection.Close();
            pointDB.closeConnection();
        }

        /// <summary>
        /// Opens its own short-lived connection so a file can be checked without constructing the
        /// model. Returns -1 if anything throws or no row is found; a stored value that does not
        /// parse gives 0, because int.TryParse writes 0 to its out argument on failure.
        /// </summary>
        public static int getDatabaseRevision(string fn)
        {
            int rev = -1;
            try
            {
                SqliteConnection db = new SqliteConnection("Data Source=" + fn);

                db.Open();

                string query = "SELECT value FROM Settings WHERE x=0 AND y=0 AND z=-1 AND key='filerev'";

                SqliteCommand command = db.CreateCommand();
                command.CommandText = query;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int.TryParse(reader.GetString(0), out rev);
                        break;
                    }
                }
                db.Close();
            }
            catch (Exception)
            {
            }
            return rev;
        }

        /// <summary>
        /// The check ignores case, so "Model.DB" and "x.nmdb" both pass.
        /// </summary>
        public static bool isDBExtension(string sFile)
        {
            string sFileLower = sFile.ToLower();
            return sFileLower.EndsWith(".db") || sFileLower.EndsWith(".nmdb");
        }

        public static string DBExtension()
        {
            return ".db";
        }

        public static int LatestVersion()
        {
            return LATESTDBREVISION;
        }

        /// <summary>
        /// Open a db file as a db model
        /// </summary>
        /// <param name="dbFileName">
        /// The path to the db file.
        /// </param>
        /// <returns>
        /// An object of type NaviModelBaseDB if the db is valid of sqlite project or
        /// null otherwise.
        /// </returns>
        public static NaviModelBaseDB open(string dbFileName)
        {
            NaviModelBaseDB db;
            try
            {
                // Any failure in the opening constructor, whether a missing file or missing
                // settings, becomes a null result.
                db = new NaviModelDBSQLiteZOrder(new BlobPackerFactory(), dbFileName);
            }
            catch (Exception)
            {
                return null;
            }
            return db;
        }

        /// <summary>
        /// Delegates to MSQLiteUtils; the bool result is what MonitorLockDB and optimize test.
        /// </summary>
        private bool ExecuteQuery(string query)
        {
            return MSQLiteUtils.ExecuteQuery(query, connection);
        }

        private bool ExecuteQueryWithParameters(string query, params object[] values)
        {
            try
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i.ToString(), values[i] ?? DBNull.Value);
                    }
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the full current schema on a brand-new file; each statement runs separately
        /// through ExecuteQuery.
        /// </summary>
        private void createTables()
        {
            //Create the filenames table to maintain the file list
            ExecuteQuery("CREATE TABLE filenames (id INTEGER PRIMARY KEY, name varchar(20));");

            //Create the data tables to store the depth data
            //{x,y,z} = Coordinate of the block in the grid
            //zlow = Minimum z value of the block
            //zhigh= Maximum z value of the block
            //fileid = File
            //nbeams = Number of beams in the block
            //data = Encoded raw measurements.
            ExecuteQuery("CREATE TABLE data (x int,y int,z int,fileid int, data blob);");
            ExecuteQuery("CREATE INDEX idx_x ON data (x);");
            ExecuteQuery("CREATE INDEX idx_z ON data (z);");
            ExecuteQuery("CREATE INDEX idx_xyz ON data (x,y,z);");
            // The (x,y,z,fileid) index matches the lookups in tryLoadMap and removeMap and the
            // delete done by the data insert trigger.
            ExecuteQuery("CREATE INDEX idx_xyzf ON data (x,y,z,fileid);");


            // Only the table, indexes and counter triggers for BeamData are set up here; fileid
            // ties each block to a filenames row and its counters.
            ExecuteQuery("CREATE TABLE BeamData (id INTEGER PRIMARY KEY, zlow int64, zhigh int64, fileid int, nbeams int,data blob);");
            ExecuteQuery("CREATE INDEX BeamData_fileid ON BeamData (fileid);");
            ExecuteQuery("CREATE INDEX BeamData_zl ON BeamData (zlow);");
            ExecuteQuery("CREATE INDEX BeamData_zlzh ON BeamData (zlow,zhigh);");
            // IF NOT EXISTS lets optimize run the same statement on older files.
            ExecuteQuery("CREATE INDEX IF NOT EXISTS BeamData_zlzh_id_fileid ON BeamData (zlow, zhigh, id, fileid);");


            //Create the settings table to save some metadata
            ExecuteQuery("CREATE TABLE Settings (x int,y int,z int, key text, value text);");
            // Settings lookups by coordinate use this index, and the key is filtered after it.
            ExecuteQuery("CREATE INDEX Settings_xyz ON Settings (x,y,z);");

            //create some triggers to handle consistency with the numbers of block and numbers of beams per file
            //table settings keeps 0 0 -1 nbeamdata (number of beamdata blocks) and 0 0 -1 nbeams (number of measurements) per file.

            //When a new file is added. initialize the number of blocks and measurements to zero.
            ExecuteQuery("CREATE TRIGGER _beams_rows_a AFTER INSERT ON filenames BEGIN INSERT INTO settings Values(new.id,0,-1,'nbeamdata',0); INSERT INTO settings Values(new.id,0,-1,'nbeams',0); END;");
            //When a file is removed delete its numbers of blocks and measurements
            ExecuteQuery("CREATE TRIGGER _beams_rows_d DELETE ON filenames BEGIN DELETE FROM settings where y=0 AND x=old.id AND z=-1 AND key='nbeamdata'; DELETE FROM settings where y=0 AND x=old.id AND z=-1 AND key='nbeams'; END;");
            //When a beamdata block added increment numbers of blocks and measurements
            ExecuteQuery("CREATE TRIGGER _beams_add_trigger INSERT ON BeamData BEGIN UPDATE settings SET value=value+1 WHERE y=0 AND x=new.fileid AND z=-1 AND key='nbeamdata';UPDATE settings SET value=value+new.nbeams WHERE y=0 AND x=new.fileid AND z=-1 AND key='nbeams';END;");
            //When a beamdata block updated recalculate the numbers of measurements
            ExecuteQuery("CREATE TRIGGER _beams_update_trigger AFTER UPDATE ON BeamData BEGIN UPDATE settings SET value=(SELECT SUM(nbeams) FROM beamdata WHERE fileid=new.fileid) WHERE  y=0 AND x=new.fileid AND z=-1 AND key='nbeams';END;");
            //When a beamdata block deleted recalculate the numbers of measurements and blocks
            ExecuteQuery("CREATE TRIGGER _beams_del_trigger DELETE ON BeamData BEGIN UPDATE settings SET value=value-1 WHERE y=0 AND x=old.fileid AND z=-1 AND key='nbeamdata'; UPDATE settings SET value=value-old.nbeams WHERE y=0 AND x=old.fileid AND z=-1 AND key='nbeams'; END;");
            //This trigger prevent accidental insertion of overlapping blocks overwriting the old blocks.
            ExecuteQuery("CREATE TRIGGER _data_insert_trigger BEFORE INSERT ON data BEGIN DELETE FROM data WHERE x=new.x AND y=new.y AND z=new.z AND fileid=new.fileid; END;");

            //Keep NaviEdit and other reports here.
            ExecuteQuery("CREATE TABLE Report (id INTEGER PRIMARY KEY, line text);");

            // Polygon rows own their PolygonPoint rows through polygonid; the delete trigger below
            // removes the points with their polygon, which removePolyline relies on.
            ExecuteQuery("CREATE TABLE Polygon (id INTEGER PRIMARY KEY, type int, name text);");
            ExecuteQuery("CREATE TABLE PolygonPoint (id INTEGER PRIMARY KEY, polygonid int, x int, y int, z int);");
            ExecuteQuery("CREATE TRIGGER _polygon_del_trigger DELETE ON Polygon BEGIN DELETE FROM PolygonPoint WHERE polygonid=old.id; END;");

            //NaviTool Model Data Tables
            ExecuteQuery("CREATE TABLE TinModelTriangles (id INTEGER PRIMARY KEY, elow, nlow, ehigh, nhigh, data);");
            ExecuteQuery("CREATE TABLE TinModelLines (startid INTEGER PRIMARY KEY, data);");

            //Data Report
            ExecuteQuery("ALTER TABLE Report add column time;");
            // Together with the time column above, this who column is written by report and read
            // by getReport.
            ExecuteQuery("ALTER TABLE Report add column who;");
        }

        /// <summary>
        /// Returns true only when both statements succeed, since each result is and-ed into ret.
        /// VACUUM rewrites the whole file.
        /// </summary>
        public override bool optimize()
        {
            bool ret = true;

            //Since version 5 an index is created by default, but we need to update all databases for this
            ret &= ExecuteQuery("CREATE INDEX IF NOT EXISTS BeamData_zlzh_id_fileid ON BeamData (zlow, zhigh, id, fileid);");

            //Optimize database file by re packing it
            ret &= ExecuteQuery("VACUUM");
            return ret;
        }

        /// <summary>
        /// Returns a copy of the queued messages and empties the shared list within the same lock,
        /// so each message is handed out once.
        /// </summary>
        public static List<string> getErrors()
        {
            List<string> errs = new List<string>();
            lock (Errors)
            {
                errs.AddRange(Errors);
                Errors.Clear();
            }
            return errs;
        }

        /// <summary>
        /// Must be paired with MonitorUnLockDB on the same thread, since Monitor.Exit requires the
        /// owning thread. After taking the in-process lock it retries BEGIN EXCLUSIVE every 10 ms
        /// until SQLite grants it, so it blocks while another connection holds the file.
        /// </summary>
        public override void MonitorLockDB()
        {
            Monitor.Enter(dbLock);
            // Temporary tables and indices stay in memory during the locked section;
            // MonitorUnLockDB restores the default.
            ExecuteQuery("PRAGMA temp_store=\"memory\";");
            while (true)
            {
                if (ExecuteQuery("BEGIN EXCLUSIVE;"))
                {
                    break;
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }

        public override void MonitorUnLockDB()
        {
            ExecuteQuery("PRAGMA temp_store=default;");
            // Ends the exclusive transaction, committing it, before the in-process lock is
            // released.
            ExecuteQuery("END;");
            Monitor.Exit(dbLock);
        }

        /// <summary>
        /// Finishes both constructors: it reads back the global settings, validates them and builds
        /// the point database on the same connection. Each check is and-ed into ret as 0 or 1, so
        /// any single failure leaves 0 and the file is rejected.
        /// </summary>
        private void commonConstruct(IBlobPackerFactory blobPackerFactory, string FileName)
        {
            fileName = FileName;

            int ret = 1;
            // The create constructor has already opened the connection; only the open-existing
            // path opens it here.
            if (connection == null)
            {
                connection = new SqliteConnection("Data Source=" + FileName);
                connection.Open();
            }
            int vMapSize;
            ret &= saveMapLock == null ? 0 : 1;
            ret &= setSettingLock == null ? 0 : 1;
            ret &= loadMapLock == null ? 0 : 1;
            ret &= int.TryParse(getMapSize(), out vMapSize) ? 1 : 0;
            // DBRevisionNumber comes from the file, so an older file keeps its own revision rather
            // than LATESTDBREVISION.
            ret &= int.TryParse(getFileRev(), out DBRevisionNumber) ? 1 : 0;
            // cellSize must parse and be positive; a stored 0 or negative value rejects the file.
            ret &= getCellSize(0, out cellSize) ? 1 : 0;
            ret &= cellSize > 0 ? 1 : 0;
            // A missing or unparsable intensity cell size is kept as -1 rather than failing the
            // open.
            if (!int.TryParse(getCellSizeIntensity(), out cellSizeIntensity))
            {
                cellSizeIntensity = -1;
            }

            if (ret == 0)
            {
                throw new Exception("Not a NaviModel DB file");
            }

            m_mapInfo = new Alvetro.Common.DTM.Maps.Helpers.mapInfo(vMapSize);
            // When no max.map entry exists, any filenames row called maximum.map is renamed to
            // max.map, keeping its id and therefore its data.
            if (getFileID("max.map", false) < 0)
            {
                ExecuteQuery("UPDATE filenames SET name='max.map' WHERE name='maximum.map'");
            }

            // Ensures depth.map and count.map have ids, creating the rows if absent; each new row
            // also gets counter rows from the filenames insert trigger.
            getFileID("depth.map", true);
            getFileID("count.map", true);

            // The point database receives this same connection, so closing it affects pointDB as
            // well; disposeSQLite closes both.
            pointDB = new MSQLitePointDB(blobPackerFactory, DBRevisionNumber, FileName, connection, DBRevisionNumber, cellSize);
            ((MSQLitePointDB)pointDB).createIntensitySearchIndexAsync();
        }

        /// <summary>
        /// Keeps at most one row per coordinate and key by deleting before inserting; the insert is
        /// parameterized, so the value can hold any text or be null.
        /// </summary>
        protected override void setSetting(int x, int y, int z, string key, string value)
        {
            lock (setSettingLock)
            {
                ExecuteQuery(string.Format("DELETE FROM Settings WHERE x={0} AND y={1} AND z={2} and key='{3}'", x, y, z, escapeSql(key)));
                ExecuteQueryWithParameters("INSERT INTO Settings VALUES(@p0,@p1,@p2,@p3,@p4);", x, y, z, key, value);
            }
        }

        protected override void removeSetting(int x, int y, int z, string key)
        {
            lock (setSettingLock)
            {
                ExecuteQuery(string.Format("DELETE FROM Settings WHERE x={0} AND y={1} AND z={2} and key='{3}'", x, y, z, escapeSql(key)));
            }
        }

        /// <summary>
        /// Reads the first matching value; the key is quote-escaped and the coordinates are
        /// formatted as integers.
        /// </summary>
        protected override string getSetting(int x, int y, int z, string key)
        {
            string ret = null;
            lock (getSettingLock)
            {
                ret = MSQLiteUtils.GetFirstRowStringFromQuery(string.Format("SELECT value FROM Settings WHERE x={0} AND y={1} AND z={2} AND key='{3}'", x, y, z, escapeSql(key)), connection);
            }

            return ret;
        }

        /// <summary>
        /// Runs the same query as getSetting under the same lock.
        /// </summary>
        protected override string tryGetSetting(int x, int y, int z, string key)
        {
            string ret = null;
            lock (getSettingLock)
            {
                ret = MSQLiteUtils.GetFirstRowStringFromQuery(string.Format("SELECT value FROM Settings WHERE x={0} AND y={1} AND z={2} AND key='{3}'", x, y, z, escapeSql(key)), connection);
            }
            return ret;
        }

        /// <summary>
        /// Looks up a name's id. When the name is absent and create is true, it inserts the name
        /// and returns the new rowid, which also fires the trigger that adds the file's nbeamdata
        /// and nbeams counter rows. A null or empty name gives -1 without touching the table.
        /// </summary>
        public override int getFileID(string fileName, bool create = true)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return -1;
            }

            int fid;
            if (MSQLiteUtils.GetFirstRowInt32FromQuery("SELECT id FROM filenames WHERE name='" + escapeSql(fileName) + "';", connection, out fid))
            {
                return fid;
            }
            else if (!create)
            {
                return -1;
            }

            ExecuteQuery("INSERT INTO filenames (name) VALUES ('" + escapeSql(fileName) + "');");
            return (int)MSQLiteUtils.LastInsertId(connection);
        }

        /// <summary>
        /// Get the filename based on fileID
        /// </summary>
        /// <param name="fileID">
        /// the ID of the file.
        /// </param>
        /// <returns>
        /// The filename associate with the fileID
        /// </returns>
        public override string getFileName(int fileID)
        {
            string fileName;

            // Returns null when no row with this id can be read.
            if (MSQLiteUtils.TryGetFirstRowStringFromQuery("SELECT name FROM filenames WHERE id=" + fileID.ToString(), out fileName, connection))
            {
                return fileName;
            }

            return null;
        }

        public override int getMaxFileID()
        {
            int maxFileID = 0;
            MSQLiteUtils.TryGetFirstRowInt32FromQuery("SELECT MAX(id) FROM filenames;", out maxFileID, connection);
            return maxFileID;
        }

        /// <summary>
        /// Names come back in whatever order SQLite yields them, since the query has no ORDER BY.
        /// </summary>
        public override List<string> getFileNames()
        {
            List<string> fileNames = new List<string>();

            string query = "SELECT name FROM filenames;";
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = query;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string fileName = reader.GetString(0);
                    fileNames.Add(fileName);
                }
            }

            return fileNames;
        }

        /// <summary>
        /// Data rows for every selected id are deleted before any filenames row, so no name
        /// disappears while its blocks remain. Deleting a filenames row fires the trigger that
        /// removes its nbeamdata and nbeams settings.
        /// </summary>
        public override void removeRaiFiles(int[] ids)
        {
            List<int> fileIDS = RaiFileIdsToDelete(ids);

            if (fileIDS.Count > 0)
            {
                foreach (int id in fileIDS)
                {
                    //Remove all associated data blocks

                    ExecuteQuery(string.Format("DELETE FROM data WHERE fileid={0}", id));
                }
                foreach (int id in fileIDS)
                {
                    //remove all file names.
                    ExecuteQuery(string.Format("DELETE FROM filenames WHERE id={0}", id));
                }
            }
        }

        /// <summary>
        /// Lists each file id that has at least one BeamData block, once each.
        /// </summary>
        public List<int> getAllBeamDataFileIds()
        {
            List<int> fileIds = new List<int>();

            string query = "SELECT DISTINCT fileid FROM BeamData";
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = query;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    int fileid = reader.GetInt32(0);
                    fileIds.Add(fileid);
                }
            }

            return fileIds;
        }

        /// <summary>
        /// Matches any name containing ".map", e.g. depth.map, count.map and max.map.
        /// </summary>
        public override List<string> getAllSurfaces()
        {
            List<string> res = new List<string>();

            string query = "SELECT name FROM filenames WHERE name LIKE '%.map%'";
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = query;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string fileName = reader.GetString(0);
                    res.Add(fileName);
                }
            }

            return res;
        }

        /// <summary>
        /// Returns every stored tile of one file as an {x, y, level} triple.
        /// </summary>
        public override List<int[]> getAllMaps(int fileID)
        {
            List<int[]> res = new List<int[]>();

            string query = "SELECT x,y,z FROM data WHERE fileid=" + fileID.ToString();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = query;
            using (SqliteDataReader reader = command.ExecuteReader())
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

            return res;
        }

        public override List<int[]> getAllMaps(int fileID, int level)
        {
            List<int[]> res = new List<int[]>();

            string query = string.Format("SELECT x,y,z FROM data WHERE fileid={0} AND z={1}", fileID.ToString(), level);
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = query;
            using (SqliteDataReader reader = command.ExecuteReader())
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

            return res;
        }

        /// <summary>
        /// Writes the per-file cell size only when none is stored yet and returns false otherwise,
        /// so an existing value is never replaced.
        /// </summary>
        public bool trySetCellSize(int newCellSize, int fileID)
        {
            if (getSetting(fileID, 0, -1, "cellSize") != null)
            {
                return false;
            }
            setSetting(fileID, 0, -1, "cellSize", newCellSize.ToString());
            return true;
        }

        /// <summary>
        /// Reads the tile blob and strips the length header that saveMap puts in front. A saved
        /// array of 3 ints makes a 16-byte blob, which gives 4 ints, and the last 3 are returned.
        /// When no row exists res stays null but the result is still true; false means the query or
        /// the copy threw.
        /// </summary>
        public override bool tryLoadMap(DTMTileInfo dtmTile, out int[] res)
        {
            res = null;
            lock (loadMapLock)
            {
                try
                {
                    string query = string.Format("SELECT data FROM data WHERE x={0} AND y={1} AND z={2} and fileid={3} LIMIT 1;", dtmTile.tX, dtmTile.tY, dtmTile.level, dtmTile.mapID);
                    SqliteCommand command = connection.CreateCommand();
                    command.CommandText = query;
                    MemoryStream ms = new MemoryStream();

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            using (var stream = reader.GetStream(0))
                            {
                                stream.CopyTo(ms);
                            }
                        }
                    }
                    var bytes = ms.ToArray();

                    if (bytes.Length != 0)
                    {
                        int[] data = new int[bytes.Length / 4];

                        Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
                        res = new int[data.Length - 1];
                        Array.Copy(data, 1, res, 0, res.Length);
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public override void removeMap(DTMTileInfo dtmTile)
        {
            lock (removeMapLock)
            {
                ExecuteQuery(string.Format("DELETE FROM data WHERE x={0} AND y={1} AND z={2} and fileid={3}", dtmTile.tX, dtmTile.tY, dtmTile.level, dtmTile.mapID));
            }
        }

        /// <summary>
        /// Prefixes the array with its length, copies it to bytes in the platform's native layout
        /// and inserts it. The BEFORE INSERT trigger on data first deletes any row with the same x,
        /// y, level and file id, so saving a tile replaces it instead of duplicating it.
        /// </summary>
        public override void saveMap(DTMTileInfo dtmTile, int[] data)
        {
            lock (saveMapLock)
            {
                int[] data2 = new int[data.Length + 1];
                data2[0] = data.Length;
                Array.Copy(data, 0, data2, 1, data.Length);

                byte[] bytes = new byte[data2.Length * 4];
                Buffer.BlockCopy(data2, 0, bytes, 0, bytes.Length);
                SqliteCommand command = new SqliteCommand("INSERT INTO data VALUES(@x,@y,@z,@fileID,@d);", connection);
                command.Parameters.Add("@x", SqliteType.Integer).Value = dtmTile.tX;
                command.Parameters.Add("@y", SqliteType.Integer).Value = dtmTile.tY;
                command.Parameters.Add("@z", SqliteType.Integer).Value = dtmTile.level;
                command.Parameters.Add("@fileID", SqliteType.Integer).Value = dtmTile.mapID;
                command.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "@d",
                    Value = bytes,
                    Size = bytes.Length,
                    DbType = DbType.Binary
                });
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes every tile of one file but keeps its filenames row and its settings.
        /// </summary>
        public override void removeAllMaps(int mapFileID)
        {
            ExecuteQuery("DELETE FROM data WHERE fileid=" + mapFileID.ToString());
        }

        /// <summary>
        /// Removes the name, its tile blobs and its zmin/zmax settings; the filenames delete also
        /// fires the trigger that drops its beam counters.
        /// </summary>
        public override void removefileName(int fileID)
        {
            ExecuteQuery("DELETE FROM filenames WHERE id=" + fileID.ToString());
            deleteData(fileID);
            deleteSettings(fileID);
        }

        private void deleteData(int fileID)
        {
            ExecuteQuery("DELETE FROM data WHERE fileid=" + fileID.ToString());
        }

        /// <summary>
        /// Matches on the key alone, so the zmin/zmax rows of every tile of the file go, whatever
        /// their coordinates. Keys are compared exactly, so id 1 removes 'zmin1' but not 'zmin12'.
        /// </summary>
        private void deleteSettings(int fileID)
        {
            ExecuteQuery("DELETE FROM Settings WHERE key ='zmin" + fileID.ToString() + "'");
            ExecuteQuery("DELETE FROM Settings WHERE key ='zmax" + fileID.ToString() + "'");
        }

        /// <summary>
        /// Clears the tiles of files whose names appear in the SQL list built by
        /// GeometryModes.geometryModeNamesSQL; the filenames rows themselves stay.
        /// </summary>
        public override void removeAllMaps()
        {
            string geometryModeNames = GeometryModes.geometryModeNamesSQL();
            string query = "DELETE FROM data WHERE fileid IN " +
                             "(SELECT id FROM [filenames] WHERE name IN " +
                                geometryModeNames +
                             ")";
            ExecuteQuery(query);
        }

        /// <summary>
        /// Collects ExternalPath values from every coordinate, so links of all files come back
        /// together, with duplicates removed.
        /// </summary>
        public override List<string> getExternalLinks()
        {
            List<string> res = new List<string>();
            string query = "SELECT value FROM Settings WHERE key='ExternalPath'";
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = query;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string setting_value = reader.GetString(0);
                    res.Add(setting_value);
                }
            }

            return res.Distinct().ToList();
        }

        /// <summary>
        /// Deletes the ExternalPath rows of all files at once.
        /// </summary>
        public override void removeExternalLink()
        {
            ExecuteQuery("DELETE FROM Settings WHERE (key='ExternalPath')");
        }

        /// <summary>
        /// Copies the ExternalPath and NE settings plus ModifiedFiles into newDB inside its
        /// exclusive lock, so all six copies land in one transaction. newDB must be a
        /// NaviModelDBSQLiteZOrder, because each row is written through that class's setSetting.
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
        /// Each matching row keeps its coordinates and key, and setSetting on the target replaces
        /// any row already stored there.
        /// </summary>
        private void copySettingsWithKey(string key, NaviModelBaseDB newDB)
        {
            string query = "SELECT x,y,z,key,value FROM Settings WHERE key='" + escapeSql(key) + "'";
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = query;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    int x = reader.GetInt32(0);
                    int y = reader.GetInt32(1);
                    int z = reader.GetInt32(2);
                    string k = reader.GetString(3);
                    string v = reader.GetString(4);
                    (newDB as NaviModelDBSQLiteZOrder).setSetting(x, y, z, k, v);
                }
            }
        }

        /// <summary>
        /// A db_id of -1 marks a polyline that is not stored. Deleting the Polygon row fires the
        /// trigger that deletes its PolygonPoint rows.
        /// </summary>
        public override void removePolyline(DataPolyline pl)
        {
            if (pl.db_id == -1)
            {
                return;
            }
            ExecuteQuery("DELETE FROM Polygon WHERE id=" + pl.db_id.ToString());
            pl.db_id = -1;
        }

        /// <summary>
        /// Always stores the polyline as a new row: one that is already stored is deleted first and
        /// receives a fresh id, so its id changes on every save.
        /// </summary>
        public override void addPolyline(DataPolyline pl)
        {
            if (pl.db_id != -1)
            {
                removePolyline(pl);
            }

            ExecuteQueryWithParameters("INSERT INTO Polygon (type,name) VALUES(@p0,@p1)", (int)pl.type, pl.name);
            pl.db_id = (int)MSQLiteUtils.LastInsertId(connection);

            // Coordinates are cast to int, which truncates toward zero: 12.7 is stored as 12 and
            // -3.9 as -3.
            foreach (EVector3D point3D in pl.points)
            {
                ExecuteQuery(string.Format("INSERT INTO PolygonPoint (polygonid,x,y,z) VALUES ({0},{1},{2},{3});", pl.db_id, (int)point3D.x, (int)point3D.y, (int)point3D.z));
            }
        }

        /// <summary>
        /// Reads all polygons first and closes that reader, then loads each polygon's points with
        /// its own query; ordering by id keeps the points in insertion order.
        /// </summary>
        public override List<DataPolyline> getPolyLines()
        {
            List<DataPolyline> res = new List<DataPolyline>();

            SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT type,name,id FROM Polygon ORDER BY id";
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    DataPolyline dpl = new DataPolyline();
                    int type = reader.GetInt32(0);
                    string name = reader.GetString(1);
                    int id = reader.GetInt32(2);

                    dpl.type = (DataPolyline.polyType)type;
                    dpl.name = name;
                    dpl.db_id = id;

                    res.Add(dpl);
                }
            }

            foreach (DataPolyline dpl in res)
            {
                command = connection.CreateCommand();
                command.CommandText = string.Format("SELECT x,y,z FROM PolygonPoint WHERE polygonid={0} ORDER BY id", dpl.db_id);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        dpl.points.Add(new EVector3D(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2)));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the filenames that start with the given prefix; the prefix is quote-escaped for
        /// the LIKE literal.
        /// </summary>
        protected override List<string> GetAllNaviEditExternalSurfaces(string naviEditPathForBlock)
        {
            List<string> res = new List<string>();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT name FROM filenames WHERE name LIKE '" + escapeSql(naviEditPathForBlock) + "%'";
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string fileName = reader.GetString(0);
                    res.Add(fileName);
                }
            }

            return res;
        }

        /// <summary>
        /// Looks in the database's folder for files named as the database file followed by a
        /// pattern such as ".a-b-c.d.patch".
        /// </summary>
        public override string[] getScanPatchFiles()
        {
            return Directory.GetFiles(Path.GetDirectoryName(FileName), Path.GetFileName(FileName) + ".*-*-*.*.patch");
        }

        /// <summary>
        /// A file at dir/survey.db gives "survey".
        /// </summary>
        public override string getDbName()
        {
            return Path.GetFileNameWithoutExtension(FileName);
        }

        /// <summary>
        /// A null or empty who falls back to the current user's name, and a null or empty message
        /// writes nothing. The time is stored with datetime('now'), which SQLite gives in UTC;
        /// getReport converts it back to local time.
        /// </summary>
        public override void report(string msg, string who = null)
        {
            if (string.IsNullOrEmpty(who))
            {
                who = System.Environment.UserName;
            }
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
            string ExecuteUsers = who == null ?
                        System.Environment.UserName : who;
            ExecuteQueryWithParameters("INSERT INTO Report (line, who, time) VALUES(@p0,@p1,datetime('now'));", msg, ExecuteUsers);
        }

        /// <summary>
        /// Returns entries in insertion order, with the stored time converted to local time and
        /// parsed into entry.when.
        /// </summary>
        public override List<ReportEntry> getReport()
        {
            List<ReportEntry> res = new List<ReportEntry>();

            SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT line, who, datetime(time,'localtime') FROM Report ORDER BY id;";
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    ReportEntry entry = new ReportEntry();
                    entry.str = reader.GetString(0);
                    entry.who = reader.GetString(1);
                    entry.when = DateTime.Now;
                    DateTime.TryParse(reader.GetString(2), out entry.when);
                    res.Add(entry);
                }
            }
            return res;
        }

        /// <summary>
        /// Closes only this connection; disposeSQLite also closes the point database.
        /// </summary>
        public void Dispose()
        {
            connection.Close();
        }

        public override string getSettingExternalConnection(int x, int y, int z, string key)
        {
            //This method is being use by NaviModelDBImpl.MSQlitePointDB on
            //associateWithCoord which is being triggerd by regenerateTops
            //which is being called my GetHeightTile that uses the
            //RADIUS_EXTENT const which is not suported for more generic
            //grid based files that have different size than the 32 x 32
            //squares. So I as temp sol. I send a clone of the settings at
            //the start of the database and forget about these side effect
            //in the future.
            return getSetting(x, y, z, key);
        }

        /// <summary>
        /// Per-file settings live at (fileID, 0, -1).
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
        /// Surface info is global and keyed by "SurfaceInfo" plus the map name, e.g.
        /// SurfaceInfodepth.map.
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
        /// Reads the per-file cellSize row; commonConstruct calls it with 0 to read the global
        /// value.
        /// </summary>
        public override bool getCellSize(int fileID, out int value)
        {
            bool ret = int.TryParse(getSetting(fileID, 0, -1, "cellSize"), out value);
            return ret;
        }

        /// <summary>
        /// Returns true only when both values parse. Keys carry the map id: mapID 3 at tile (10,
        /// 4), level 2, reads zmin3 and zmax3 at (10, 4, 2). Parsing uses the invariant culture.
        /// </summary>
        public override bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax)
        {
            int x = dtmTile.tX;
            int y = dtmTile.tY;
            int z = dtmTile.level;

            bool ret = true;
            ret &= double.TryParse(getSetting(x, y, z, "zmin" + dtmTile.mapID.ToString()),
                                NumberStyles.Float, CultureInfo.InvariantCulture, out zmin);
            ret &= double.TryParse(getSetting(x, y, z, "zmax" + dtmTile.mapID.ToString()),
                                NumberStyles.Float, CultureInfo.InvariantCulture, out zmax);
            return ret;
        }

        public override void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax)
        {
            int x = dtmTile.tX;
            int y = dtmTile.tY;
            int z = dtmTile.level;

            // "R" with the invariant culture writes a round-trippable string with a dot as decimal
            // separator, so getZMinMax reads back the same double on any locale.
            setSetting(x, y, z, "zmin" + dtmTile.mapID.ToString(), zmin.ToString("R", CultureInfo.InvariantCulture));
            setSetting(x, y, z, "zmax" + dtmTile.mapID.ToString(), zmax.ToString("R", CultureInfo.InvariantCulture));
        }

        public override void removeZMinMax(DTMTileInfo dtmTile)
        {
            removeSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID.ToString());
            removeSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID.ToString());
        }

        /// <summary>
        /// Renames in place; the id, and therefore the tiles and settings keyed by it, stay
        /// unchanged.
        /// </summary>
        public override void updateFileName(int fileID, string fileName)
        {
            ExecuteQuery("UPDATE filenames SET name='" + escapeSql(fileName) + "' WHERE id=" + fileID.ToString());
        }

        /// <summary>
        /// A count of 0 deletes the row instead of storing 0, so only non-zero counts remain in
        /// Settings.
        /// </summary>
        public override void setNumCells(DTMTileInfo t, int numcells)
        {
            int dtmid = t.mapID;
            int x = t.tX;
            int y = t.tY;
            int z = t.level;

            if (numcells == 0)
            {
                removeSetting(x, y, z, "numcells" + dtmid.ToString());

                return;
            }
            setSetting(x, y, z, "numcells" + dtmid.ToString(), numcells.ToString());
        }

        /// <summary>
        /// Sums the surface's numcells rows across tiles stored at z=32 only; rows at other levels
        /// are ignored. Tiles holding 10, 20 and 5 give 35, and an unparsable value adds nothing.
        /// </summary>
        public override int getNumCells(int surfaceid)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT value FROM Settings WHERE z=32 AND key='numcells" + surfaceid.ToString() + "'";

            int res = 0;
            int v = 0;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (int.TryParse(reader.GetString(0), out v))
                    {
                        res += v;
                    }
                }
            }
            return res;
        }

        #endregion Functions
    }
}
