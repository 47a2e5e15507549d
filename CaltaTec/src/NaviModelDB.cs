/*
 * Keeps a gridded terrain model in one SQLite file: tile blobs in the data table, per-file and
 * per-tile key/value pairs in Settings, and file names, beam-data counters, polylines and a report
 * log alongside them. Either constructor leads to commonConstruct, which prepares every statement,
 * reads map size, revision and cell size back from Settings, and builds a SQLitePointDB on the
 * same connection. Writers use one prepared statement each and serialise on a lock over the
 * connection object. Readers take a statement from a pool and reset and return it in a finally
 * block. MonitorLockDB/MonitorUnLockDB bracket an exclusive transaction, and disposeSQLite must be
 * the last call.
 */
using DataIO;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Statement = DataIO.SQLite.Statement;

namespace CaltaTec
{
    /// <summary>
    /// Passes itself as three of SQLitePointDB's constructor arguments, so the point store reaches
    /// settings, exclusive access and file names through the interfaces implemented here.
    /// </summary>
    public class NaviModelDB : NaviModelBaseDB, ISettingsManager, IExclusiveDatabaseAccess, IFileNamesManager
    {

        /// <summary>
        /// Taken from the open connection, so it is only valid between construction and
        /// disposeSQLite.
        /// </summary>
        public override string FileName => DB.fileName;

        /// <summary>
        /// Written as the 'filerev' setting of every newly created file and returned by
        /// LatestVersion. An existing file keeps whatever revision it stored.
        /// </summary>
        private static int LATESTDBREVISION = 7;

        /// <summary>
        /// The one connection shared with pointDB. The object itself is also the monitor for every
        /// lock(DB) and for MonitorLockDB, so all writers in this class and the exclusive
        /// transaction exclude each other.
        /// </summary>
        private DataIO.SQLite DB;

        /// <summary>
        /// Single write statements, each reused by every call. They are bound, stepped and reset
        /// only while lock(DB) is held, because two threads binding the same statement would mix
        /// their parameters.
        /// </summary>
        private Statement delSettingsByXYZKeyStmt;
        private Statement delSettingsByXYZStmt;
        private Statement delSettingsByKeyStmt;
        private Statement delSettingsByExternalPathStmt;
        private Statement insOrRepSettingsValuesXYZKeyValueStmt;
        private Statement insDataValuesXYLevelMapidDataStmt;
        private Statement delDataByXYZFileidStmt;
        private Statement delDataByFileidStmt;
        private Statement insReportValuesLineWhoTimeStmt;
        private Statement updFilenamesSetNameByIdStmt;
        private Statement insFilenamesValuesNameStmt;
        private Statement delFilenamesByIdStmt;
        private Statement insPolygonValuesTypeNameStmt;
        private Statement insPolygonPointsValuesPolygonidXYZStmt;
        private Statement delPolygonByIdStmt;

        /// <summary>
        /// Pools of read statements built lazily by the factories in commonConstruct. A reader
        /// takes one with Get and must reset it before Return so the next borrower starts from a
        /// fresh, unbound cursor.
        /// </summary>
        private ObjectPool<Statement> selSettingsValueByXYZKeyStmtPool;
        private ObjectPool<Statement> selDataDataByXYZFileidLimit1StmtPool;
        private ObjectPool<Statement> selSettingsValueByZ32KeyStmtPool;
        private ObjectPool<Statement> selFilenamesNameStmtPool;
        private ObjectPool<Statement> selFilenamesNameByIdStmtPool;
        private ObjectPool<Statement> selFilenamesIdByNameSmtPool;
        private ObjectPool<Statement> selFilenamesMaxIdStmtPool;
        private ObjectPool<Statement> selFilenamesNameByNameStmtPool;
        private ObjectPool<Statement> selBeamDataFileidStmtPool;
        private ObjectPool<Statement> selDataXYZByFileidStmtPool;
        private ObjectPool<Statement> selDataXYZByFileidLevelStmtPool;
        private ObjectPool<Statement> selSettingsValueByExternalPathStmtPool;
        private ObjectPool<Statement> selSettingsXYZKeyValueByKeyStmtPool;
        private ObjectPool<Statement> selPolygonTypeNameIdStmtPool;
        private ObjectPool<Statement> selPolygonPointXYZByPolygonidStmtPool;
        private ObjectPool<Statement> selReportLineWhoDatetimeStmtPool;

        /// <summary>
        /// Opens an existing model file. A missing file throws here, and a file without the
        /// expected settings throws "Not a NaviModel DB file" from commonConstruct.
        /// </summary>
        public NaviModelDB(IBlobPackerFactory blobPackerFactory, string FileName)
        {
            if (!File.Exists(FileName))
            {
                throw new Exception("File not found: " + FileName);
            }
            commonConstruct(blobPackerFactory, FileName);
        }

        /// <summary>
        /// Creates a new model file. It refuses to overwrite an existing file and needs the target
        /// folder to exist. intensityCellSize -1 means "same as cellSize".
        /// </summary>
        public NaviModelDB(IBlobPackerFactory blobPackerFactory, string FileName, int cellSize, int mapSize = 64, int intensityCellSize = -1)
        {
            if (File.Exists(FileName))
            {
                throw new Exception("File already exists: " + FileName);
            }

            string dir = Path.GetDirectoryName(FileName);
            if (!Directory.Exists(dir))
                throw new Exception("Folder does not exist " + dir);

            // Opening a path that does not exist yet creates the SQLite file, so the schema must
            // be built before anything is read.
            DB = new DataIO.SQLite(FileName);
            createTables();

            // These field values are provisional: commonConstruct parses revision, cell size and
            // intensity cell size again from Settings and overwrites them.
            this.DBRevisionNumber = LATESTDBREVISION;
            this.cellSize = cellSize;

            this.cellSizeIntensity = (intensityCellSize == -1) ? cellSize : intensityCellSize;

            // The stored map size is always a power of two between 64 and 1024, for example 100
            // becomes 64 and 1000 becomes 512.
            mapSize = repairMapSize(mapSize);

            // Database-wide values live at x=0, y=0, z=-1; getCellSize(0, ...) in commonConstruct
            // reads the cellSize row back from there.
            DB.exec($"INSERT INTO Settings VALUES(0,0,-1,'mapSize',{mapSize})" + ";");
            DB.exec($"INSERT INTO Settings VALUES(0,0,-1,'cellSize',{cellSize})" + ";");
            DB.exec($"INSERT INTO Settings VALUES(0,0,-1,'filerev',{LATESTDBREVISION})" + ";");

            // The intensity row is written only for an explicit positive size, so a file created
            // with the default -1 has no 'cellSizeIntensity' row.
            if (intensityCellSize > 0)
                DB.exec($"INSERT INTO Settings VALUES(0,0,-1,'cellSizeIntensity',{intensityCellSize})" + ";");

            // DB is already set, so commonConstruct reuses this connection rather than opening a
            // second one.
            commonConstruct(blobPackerFactory, FileName);
        }

        /// <summary>
        /// Shared tail of both constructors. It prepares every statement, validates the file by
        /// parsing its core settings, then builds the map info and point store, and finally makes
        /// sure the standard surface names exist in filenames.
        /// </summary>
        private void commonConstruct(IBlobPackerFactory blobPackerFactory, String FileName)
        {
            bool ok = true;

            // Only the open-existing constructor reaches here with DB null; the create constructor
            // has already opened it.
            if (DB == null)
                DB = new DataIO.SQLite(FileName);

            // The unique index on (x, y, z, key) is what makes the INSERT OR REPLACE in setSetting
            // overwrite an existing setting instead of adding a second row. It is created here so
            // files from either constructor get it.
            DB.exec("CREATE UNIQUE INDEX IF NOT EXISTS Settings_xyzkey ON Settings(x, y, z, key);");

            // Uses the non-short-circuit & so every statement and pool is created and every
            // setting parsed even after one fails. ok ends false if any direct statement is null,
            // any of map size, revision or cell size fails to parse, or cell size is not positive.
            // The pool checks always pass because new never yields null.
            ok &=
                (delSettingsByXYZKeyStmt = createStmt("DELETE FROM Settings WHERE x=? AND y=? AND z=? and key=?")) != null &
                (delSettingsByXYZStmt = createStmt("DELETE FROM Settings WHERE x=? AND y=? AND z=?")) != null &
                (delSettingsByKeyStmt = createStmt("DELETE FROM Settings WHERE key=?")) != null &
                (insOrRepSettingsValuesXYZKeyValueStmt = createStmt("INSERT OR REPLACE INTO Settings (x, y, z, key, value) VALUES(?,?,?,?,?)")) != null &
                (delSettingsByExternalPathStmt = createStmt("DELETE FROM Settings WHERE (key='ExternalPath')")) != null &
                (insDataValuesXYLevelMapidDataStmt = createStmt("INSERT INTO data VALUES(?,?,?,?,?)")) != null &
                (delDataByXYZFileidStmt = createStmt("DELETE FROM data WHERE x=? AND y=? AND z=? and fileid=?")) != null &
                (delDataByFileidStmt = createStmt("DELETE FROM data WHERE fileid=?")) != null &
                (insFilenamesValuesNameStmt = createStmt("INSERT INTO filenames (name) VALUES (?)")) != null &
                (updFilenamesSetNameByIdStmt = createStmt("UPDATE filenames SET name=? WHERE id=?")) != null &
                (delFilenamesByIdStmt = createStmt("DELETE FROM filenames WHERE id=?")) != null &
                (insPolygonValuesTypeNameStmt = createStmt("INSERT INTO Polygon (type,name) VALUES(?,?)")) != null &
                (insPolygonPointsValuesPolygonidXYZStmt = createStmt("INSERT INTO PolygonPoint (polygonid,x,y,z) VALUES (?,?,?,?)")) != null &
                (delPolygonByIdStmt = createStmt("DELETE FROM Polygon WHERE id=?")) != null &
                (insReportValuesLineWhoTimeStmt = createStmt("INSERT INTO Report (line, who, time) VALUES(?,?,datetime('now'));")) != null &

                ((selSettingsValueByXYZKeyStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT value FROM Settings WHERE x=? AND y=? AND z=? AND key=?"))) != null) &
                ((selSettingsValueByExternalPathStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT value FROM Settings WHERE key='ExternalPath'"))) != null) &
                ((selSettingsXYZKeyValueByKeyStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT x,y,z,key,value FROM Settings WHERE key=?"))) != null) &
                ((selSettingsValueByZ32KeyStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT value FROM Settings WHERE z=32 AND key=?"))) != null) &
                ((selDataDataByXYZFileidLimit1StmtPool = new ObjectPool<Statement>(() => createStmt("SELECT data FROM data WHERE x=? AND y=? AND z=? and fileid=? LIMIT 1"))) != null) &
                ((selDataXYZByFileidStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT x,y,z FROM data WHERE fileid=?"))) != null) &
                ((selDataXYZByFileidLevelStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT x,y,z FROM data WHERE fileid=? AND z=?"))) != null) &

                ((selFilenamesNameStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT name FROM filenames"))) != null) &
                ((selFilenamesNameByIdStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT name FROM filenames WHERE id=?;"))) != null) &
                ((selFilenamesIdByNameSmtPool = new ObjectPool<Statement>(() => createStmt("SELECT id FROM filenames WHERE name=?;"))) != null) &
                ((selFilenamesMaxIdStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT MAX(id) FROM filenames"))) != null) &
                ((selFilenamesNameByNameStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT name FROM filenames WHERE name LIKE ?"))) != null) &
                ((selBeamDataFileidStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT DISTINCT fileid FROM BeamData"))) != null) &
                ((selPolygonTypeNameIdStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT type,name,id FROM Polygon ORDER BY id"))) != null) &
                ((selPolygonPointXYZByPolygonidStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT x,y,z FROM PolygonPoint WHERE polygonid=? ORDER BY id"))) != null) &
                ((selReportLineWhoDatetimeStmtPool = new ObjectPool<Statement>(() => createStmt("SELECT line, who, datetime(time,'localtime') FROM Report ORDER BY id"))) != null) &
                int.TryParse(getMapSize(), out var mapSize) &
                int.TryParse(getFileRev(), out DBRevisionNumber) &
                this.getCellSize(0, out cellSize) &
                cellSize > 0;

            // A missing or unparsable intensity cell size is not an error; it is recorded as -1
            // and does not affect ok.
            if (!int.TryParse(getCellSizeIntensity(), out cellSizeIntensity))
                cellSizeIntensity = -1;

            // Thrown after the statements were created; nothing is disposed here, so the
            // constructor leaves the connection open on this path.
            if (!ok)
                throw new Exception("Not a NaviModel DB file");

            m_mapInfo = new mapInfo(mapSize);

            // pointDB shares DB and the revision read above, so it must be created after the parse
            // succeeded.
            pointDB = new SQLitePointDB(blobPackerFactory, DBRevisionNumber, DB, cellSize, this, this, this);

            // Renames an older 'maximum.map' entry to 'max.map' only when no 'max.map' exists yet,
            // so a file holding both names is left unchanged.
            if (getFileID("max.map", create: false) < 0)
            {

                lock (DB)
                {
                    DB.exec("UPDATE filenames SET name='max.map' WHERE name='maximum.map'");
                }
            }

            // getFileID creates missing names by default, so after construction both 'depth.map'
            // and 'count.map' always have ids.
            getFileID("depth.map");
            getFileID("count.map");
        }

        /// <summary>
        /// Holds the lock so no writer is mid-step while statements are finalised. The point store
        /// is closed first because it uses the same connection, and the connection is disposed
        /// last, after every statement that depends on it.
        /// </summary>
        public override void disposeSQLite()
        {
            lock (DB)
            {
                pointDB.closeConnection();
                SQLiteUtil.SafeDisposeStmt(delSettingsByXYZKeyStmt);
                SQLiteUtil.SafeDisposeStmt(delSettingsByXYZStmt);
                SQLiteUtil.SafeDisposeStmt(delSettingsByKeyStmt);
                SQLiteUtil.SafeDisposeStmt(insOrRepSettingsValuesXYZKeyValueStmt);
                SQLiteUtil.SafeDisposeStmt(insDataValuesXYLevelMapidDataStmt);
                SQLiteUtil.SafeDisposeStmt(delDataByXYZFileidStmt);
                SQLiteUtil.SafeDisposeStmt(insReportValuesLineWhoTimeStmt);
                SQLiteUtil.SafeDisposeStmt(insFilenamesValuesNameStmt);
                SQLiteUtil.SafeDisposeStmt(updFilenamesSetNameByIdStmt);
                SQLiteUtil.SafeDisposeStmt(delDataByFileidStmt);
                SQLiteUtil.SafeDisposeStmt(delFilenamesByIdStmt);

                SQLiteUtil.SafeDisposeStmt(delSettingsByExternalPathStmt);
                SQLiteUtil.SafeDisposeStmt(insPolygonValuesTypeNameStmt);
                SQLiteUtil.SafeDisposeStmt(insPolygonPointsValuesPolygonidXYZStmt);
                SQLiteUtil.SafeDisposeStmt(delPolygonByIdStmt);

                selSettingsValueByXYZKeyStmtPool.Dispose();
                selDataDataByXYZFileidLimit1StmtPool.Dispose();

                selSettingsValueByZ32KeyStmtPool.Dispose();
                selFilenamesNameStmtPool.Dispose();
                selFilenamesNameByIdStmtPool.Dispose();
                selFilenamesIdByNameSmtPool.Dispose();
                selFilenamesMaxIdStmtPool.Dispose();
                selFilenamesNameByNameStmtPool.Dispose();
                selBeamDataFileidStmtPool.Dispose();
                selDataXYZByFileidStmtPool.Dispose();
                selDataXYZByFileidLevelStmtPool.Dispose();

                selSettingsValueByExternalPathStmtPool.Dispose();
                selSettingsXYZKeyValueByKeyStmtPool.Dispose();
                selPolygonTypeNameIdStmtPool.Dispose();
                selPolygonPointXYZByPolygonidStmtPool.Dispose();
                selReportLineWhoDatetimeStmtPool.Dispose();

                DB?.Dispose();

                // have to this here because .NET GC is not good at reliably cleaning this up
                GC.Collect();
            }
        }

        /// <summary>
        /// Clamps to 64 when outside 64..1024, then rounds down to a power of two by counting right
        /// shifts until 1 is left and shifting 1 back. For 100 the shifts give 50, 25, 12, 6, 3, 1,
        /// so mask is 6 and the result is 64. For 1000, mask is 9 and the result is 512.
        /// </summary>
        int repairMapSize(int mapSize)
        {
            if ((mapSize < 64) | (mapSize > 1024)) mapSize = 64; // map size must at least be 64
            int mask = 0;
            while (mapSize != 1)
            {
                mapSize = mapSize >> 1;
                mask++;
            }
            mapSize = mapSize << mask;
            return mapSize;
        }

        /// <summary>
        /// Reads the 'filerev' setting without building a full model object. It returns -1 for a
        /// missing file, a missing row or any exception. A present but non-numeric value gives 0,
        /// because int.TryParse sets its out value to 0 on failure.
        /// </summary>
        public static int getDatabaseRevision(string fn)
        {
            int rev = -1;
            try
            {
                if (!File.Exists(fn))
                    return -1;

                SQLite DB = new SQLite(fn);
                var stmt = DataIO.SQLite.Statement.createBlocking(DB, "SELECT value FROM Settings WHERE x=0 AND y=0 AND z=-1 AND key='filerev'");
                if (stmt.step() == SQLite.SqlResult.ROW)
                    int.TryParse(stmt.getColumn_string(0), out rev);
                stmt.Dispose();
                DB.Dispose();
            }
            catch (Exception) { }

            return rev;
        }

        /// <summary>
        /// Stores the cell count of one tile under the key "numcells" plus the surface id, for
        /// example "numcells3" at the tile's x, y and level.
        /// </summary>
        public override void setNumCells(DTMTileInfo t, int numcells)
        {
            int surfaceid = t.mapID;
            int x = t.tX;
            int y = t.tY;
            int level = t.level;
            // A count of 0 removes the row instead of storing "0", so only tiles with cells keep a
            // numcells entry.
            if (numcells == 0)
            {
                removeSetting(x, y, level, "numcells" + surfaceid);
            }
            else
            {
                setSetting(x, y, level, "numcells" + surfaceid, numcells.ToString());
            }
        }

        /// <summary>
        /// Sums every "numcells" row of the surface at z=32, so only counts stored for tiles at
        /// level 32 contribute. Two such tiles with 10 and 15 cells give 25. An unparsable value is
        /// skipped, and no rows give 0.
        /// </summary>
        public override int getNumCells(int surfaceid)
        {
            int ret = 0;
            var stmt = selSettingsValueByZ32KeyStmtPool.Get();
            try
            {
                stmt.bind_string(0, "numcells" + surfaceid.ToString());
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    int numcells;
                    if (int.TryParse(stmt.getColumn_string(0), out numcells))
                    {
                        ret += numcells;
                    }
                }
            }
            finally
            {
                stmt.reset();
                selSettingsValueByZ32KeyStmtPool.Return(stmt);
            }
            return ret;
        }

        /// <summary>
        /// Case-insensitive check, so "Model.NMDB" and "x.db" both return true. Any other ending
        /// returns false.
        /// </summary>
        public static bool isDBExtension(string sFile)
        {
            string str = sFile.ToLower();
            if (str.EndsWith(".db"))
                return true;
            if (str.EndsWith(".nmdb"))
                return true;
            return false;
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
        /// Any failure while opening returns null instead of throwing, whether the file is missing
        /// or is not a model database.
        /// </summary>
        public static NaviModelBaseDB open(string dbFileName)
        {
            NaviModelBaseDB dB;
            try
            {
                dB = new NaviModelDB(new BlobPackerFactory(), dbFileName);
            }
            catch (Exception)
            {
                return null;
            }
            return dB;
        }

        /// <summary>
        /// Builds the schema of a new file. The data table has no key, and uniqueness per (x, y, z,
        /// fileid) comes from the BEFORE INSERT trigger below.
        /// </summary>
        private void createTables()
        {
            DB.exec("CREATE TABLE filenames (id INTEGER PRIMARY KEY, name varchar(20));");
            // Column order is x, y, z, fileid, data; the positional INSERT used by saveMap depends
            // on it.
            DB.exec("CREATE TABLE data (x int,y int,z int,fileid int, data blob);");
            DB.exec("CREATE INDEX idx_x ON data (x);");
            DB.exec("CREATE INDEX idx_z ON data (z);");
            DB.exec("CREATE INDEX idx_xyz ON data (x,y,z);");
            DB.exec("CREATE INDEX idx_xyzf ON data (x,y,z,fileid);");
            // BeamData rows are counted per file through the triggers below. fileid refers to
            // filenames.id.
            DB.exec("CREATE TABLE BeamData (id INTEGER PRIMARY KEY, zlow int64, zhigh int64, fileid int, nbeams int,data blob);");
            DB.exec("CREATE INDEX BeamData_fileid ON BeamData (fileid);");
            DB.exec("CREATE INDEX BeamData_zl ON BeamData (zlow);");
            DB.exec("CREATE INDEX BeamData_zlzh ON BeamData (zlow,zhigh);");
            DB.exec("CREATE INDEX IF NOT EXISTS BeamData_zlzh_id_fileid ON BeamData (zlow, zhigh, id, fileid);");

            // Per-file values use x = file id, y = 0, z = -1; per-tile values use the tile's x, y
            // and level with the file id appended to the key.
            DB.exec("CREATE TABLE Settings (x int,y int,z int, key text, value text);");
            DB.exec("CREATE INDEX Settings_xyz ON Settings (x,y,z);");

            // link num beams to filenames table
            DB.exec("CREATE TRIGGER _beams_rows_a AFTER INSERT ON filenames BEGIN INSERT INTO settings Values(new.id,0,-1,'nbeamdata',0); INSERT INTO settings Values(new.id,0,-1,'nbeams',0); END;");
            // Removes the two counter rows of a deleted file name, so removeFileName also clears
            // its beam counters.
            DB.exec("CREATE TRIGGER _beams_rows_d DELETE ON filenames BEGIN DELETE FROM settings where y=0 AND x=old.id AND z=-1 AND key='nbeamdata'; DELETE FROM settings where y=0 AND x=old.id AND z=-1 AND key='nbeams'; END;");
            // Each BeamData insert adds 1 to 'nbeamdata' and the row's nbeams to 'nbeams' of its
            // file. Inserting a row with nbeams 40 into file 2 raises x=2's counters by 1 and 40.
            DB.exec("CREATE TRIGGER _beams_add_trigger INSERT ON BeamData BEGIN UPDATE settings SET value=value+1 WHERE y=0 AND x=new.fileid AND z=-1 AND key='nbeamdata';UPDATE settings SET value=value+new.nbeams WHERE y=0 AND x=new.fileid AND z=-1 AND key='nbeams';END;");

            // After an update 'nbeams' is recomputed as the full sum for the updated row's new
            // fileid. 'nbeamdata' is left unchanged, so moving a row between files leaves the old
            // file's counters as they were.
            DB.exec("CREATE TRIGGER _beams_update_trigger AFTER UPDATE ON BeamData BEGIN UPDATE settings SET value=(SELECT SUM(nbeams) FROM beamdata WHERE fileid=new.fileid) WHERE  y=0 AND x=new.fileid AND z=-1 AND key='nbeams';END;");

            // Undoes the insert trigger's increments using the deleted row's values.
            DB.exec("CREATE TRIGGER _beams_del_trigger DELETE ON BeamData BEGIN UPDATE settings SET value=value-1 WHERE y=0 AND x=old.fileid AND z=-1 AND key='nbeamdata'; UPDATE settings SET value=value-old.nbeams WHERE y=0 AND x=old.fileid AND z=-1 AND key='nbeams'; END;");

            // Deleting any existing tile with the same coordinates and file id before the insert
            // makes saveMap a replace, so tryLoadMap's LIMIT 1 sees the latest blob.
            DB.exec("CREATE TRIGGER _data_insert_trigger BEFORE INSERT ON data BEGIN DELETE FROM data WHERE x=new.x AND y=new.y AND z=new.z AND fileid=new.fileid; END;");

            // Report starts with id and line only; the ALTER TABLE calls at the end add time and
            // who.
            DB.exec("CREATE TABLE Report (id INTEGER PRIMARY KEY, line text);");
            DB.exec("CREATE TABLE Polygon (id INTEGER PRIMARY KEY, type int, name text);");
            DB.exec("CREATE TABLE PolygonPoint (id INTEGER PRIMARY KEY, polygonid int, x int, y int, z int);");
            // Deleting a polygon also deletes its points, which removePolyline relies on.
            DB.exec("CREATE TRIGGER _polygon_del_trigger DELETE ON Polygon BEGIN DELETE FROM PolygonPoint WHERE polygonid=old.id; END;");

            DB.exec("CREATE TABLE TinModelTriangles (id INTEGER PRIMARY KEY, elow, nlow, ehigh, nhigh, data);");
            DB.exec("CREATE TABLE TinModelLines (startid INTEGER PRIMARY KEY, data);");

            // Columns added this way come after line, so inserts into Report name their columns
            // instead of relying on position.
            DB.exec("ALTER TABLE Report add column time;");
            DB.exec("ALTER TABLE Report add column who;");
        }

        /// <summary>
        /// Adds the combined BeamData index to files that lack it, then runs VACUUM. The lock is
        /// held throughout, so writers wait until it finishes. Returns true only when both
        /// statements report DONE.
        /// </summary>
        public override bool optimize()
        {
            bool ok = true;
            lock (DB)
            {
                ok &= DB.exec("CREATE INDEX IF NOT EXISTS BeamData_zlzh_id_fileid ON BeamData (zlow, zhigh, id, fileid);") == SQLite.SqlResult.DONE;
                ok &= DB.exec("VACUUM") == SQLite.SqlResult.DONE;
            }
            return ok;
        }

        /// <summary>
        /// commonConstruct treats a null result as "not a model file".
        /// </summary>
        private Statement createStmt(string SQL)
        {
            return SQLiteUtil.createStmt(DB, SQL);
        }

        /// <summary>
        /// Enters the monitor before starting the SQLite transaction, so other threads of this
        /// process block on lock(DB) while the transaction is open. The same thread can still call
        /// the locked writers because the monitor is re-entrant.
        /// </summary>
        public override void MonitorLockDB()
        {
            if (DB == null)
            {
                ECrashLog.sLogMessage("ghbmj54 DB is null!!");
            }

            RobotDiagnostics.log("KT932", "A Monitor.Enter(DB)");
            Monitor.Enter(DB);
            RobotDiagnostics.log("KT932", "B Monitor.Enter(DB)");
            // The temporary-storage setting is reverted to default in MonitorUnLockDB.
            DB.exec("PRAGMA temp_store=\"memory\";"); //Needed for performance reasons.
            RobotDiagnostics.log("KT932", "C beg loop");
            // Retries every 10 ms until the exclusive transaction begins, with no timeout, so this
            // call waits as long as another connection holds the file.
            while (true)
            {
                if (DB.exec("BEGIN EXCLUSIVE;") == SQLite.SqlResult.DONE) //Waiting for grid info to be updated, or DBrevnr conversion.
                    break;
                Thread.Sleep(10);
            }
            RobotDiagnostics.log("KT932", "D end loop");
        }

        /// <summary>
        /// Must run on the thread that called MonitorLockDB, because Monitor.Exit throws when the
        /// caller does not own the monitor. END commits the transaction before the monitor is
        /// released.
        /// </summary>
        public override void MonitorUnLockDB()
        {
            DB.exec("PRAGMA temp_store=default;");
            DB.exec("END;");
            Monitor.Exit(DB);
        }

        /// <summary>
        /// Inserts or replaces the one row at (x, y, z, key) under the unique index, so setting the
        /// same key twice leaves one row with the last value.
        /// </summary>
        protected override void setSetting(int x, int y, int z, string key, string value)
        {
            lock (DB)
            {
                insOrRepSettingsValuesXYZKeyValueStmt.bind_int(0, x);
                insOrRepSettingsValuesXYZKeyValueStmt.bind_int(1, y);
                insOrRepSettingsValuesXYZKeyValueStmt.bind_int(2, z);
                insOrRepSettingsValuesXYZKeyValueStmt.bind_string(3, key);
                insOrRepSettingsValuesXYZKeyValueStmt.bind_string(4, value);
                SQLiteUtil.handleStep(insOrRepSettingsValuesXYZKeyValueStmt);
                insOrRepSettingsValuesXYZKeyValueStmt.reset();
            }
        }

        /// <summary>
        /// Deletes only the row with this exact key at this position; other keys at the same
        /// position stay.
        /// </summary>
        protected override void removeSetting(int x, int y, int z, string key)
        {
            lock (DB)
            {
                delSettingsByXYZKeyStmt.bind_int(0, x);
                delSettingsByXYZKeyStmt.bind_int(1, y);
                delSettingsByXYZKeyStmt.bind_int(2, z);
                delSettingsByXYZKeyStmt.bind_string(3, key);
                SQLiteUtil.handleStep(delSettingsByXYZKeyStmt);
                delSettingsByXYZKeyStmt.reset();
            }
        }

        /// <summary>
        /// Returns null when no row matches. Each call borrows its own pooled statement, so reads
        /// do not take the lock.
        /// </summary>
        protected override string getSetting(int x, int y, int z, string key)
        {
            string result = null;
            var stmt = selSettingsValueByXYZKeyStmtPool.Get();
            try
            {
                stmt.bind_int(0, x);
                stmt.bind_int(1, y);
                stmt.bind_int(2, z);
                stmt.bind_string(3, key);

                if (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    result = stmt.getColumn_string(0);
                }
            }
            finally
            {
                stmt.reset();
                selSettingsValueByXYZKeyStmtPool.Return(stmt);
            }
            return result;
        }

        /// <summary>
        /// Same lookup as getSetting, but it steps the statement directly instead of through
        /// SQLiteUtil.handleStep.
        /// </summary>
        protected override string tryGetSetting(int x, int y, int z, string key)
        {
            string result = null;
            var stmt = selSettingsValueByXYZKeyStmtPool.Get();
            try
            {
                stmt.bind_int(0, x);
                stmt.bind_int(1, y);
                stmt.bind_int(2, z);
                stmt.bind_string(3, key);

                if (stmt.step() == SQLite.SqlResult.ROW)
                {
                    result = stmt.getColumn_string(0);
                }
            }
            finally
            {
                stmt.reset();
                selSettingsValueByXYZKeyStmtPool.Return(stmt);
            }
            return result;
        }

        /// <summary>
        /// Get the fileID of a file. If it does not exist and create == true the filename 
        /// is created. If create == false then -1 is returned if the file does not exist.
        /// </summary>
        /// <param name="fileName">
        /// The name of the file to lookup.
        /// </param>
        /// <param name="create">
        /// If true a file is created with the name and a valid fileId is returned.
        /// If false -1 is returned if the file does not exist.
        /// </param>
        /// <returns>
        /// Returns the fileId if the file aready exists or was created. 
        /// If create == false -1 is returned.
        /// </returns>
        public override int getFileID(string fileName, bool create = true)
        {
            // A null or empty name never reaches the database and gives -1 even when create is
            // true.
            if (string.IsNullOrEmpty(fileName))
            {
                return -1;
            }

            // Find the file and return its fileID.
            var stmt = selFilenamesIdByNameSmtPool.Get();
            try
            {
                stmt.bind_string(0, fileName);
                if (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    return stmt.getColumn_int(0);
                }
            }
            finally
            {
                stmt.reset();
                selFilenamesIdByNameSmtPool.Return(stmt);
            }

            // File name not found!
            if (!create) // Create file if not present?
            {
                return -1;
            }

            // Create file and return its fileId
            return insertFileName(fileName);
        }
        

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public override string getFileName(int fileID)
        {
            string result = null;
            var stmt = selFilenamesNameByIdStmtPool.Get();
            try
            {
                stmt.bind_int(0, fileID);
                if (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    result = stmt.getColumn_string(0);
                }
            }
            finally
            {
                stmt.reset();
                selFilenamesNameByIdStmtPool.Return(stmt);
            }
            return result;
        }

        /// <summary>
        /// Renames in place, so the id and everything keyed by it stay attached to the file.
        /// </summary>
        public override void updateFileName(int fileID, string fileName)
        {
            lock (DB)
            {
                updFilenamesSetNameByIdStmt.bind_string(0, fileName);
                updFilenamesSetNameByIdStmt.bind_int(1, fileID);
                SQLiteUtil.handleStep(updFilenamesSetNameByIdStmt);
                updFilenamesSetNameByIdStmt.reset();
            }
        }

        /// <summary>
        /// Adds a row without checking for an existing name, so calling it directly can create
        /// duplicates that getFileID would resolve to one of them. The insert trigger also creates
        /// the file's beam counters.
        /// </summary>
        public int insertFileName(string fileName)
        {
            lock (DB)
            {
                insFilenamesValuesNameStmt.bind_string(0, fileName);
                SQLiteUtil.handleStep(insFilenamesValuesNameStmt);
                insFilenamesValuesNameStmt.reset();
                // The new id is read while the lock is still held, so no other writer in this
                // class can insert between the step and the read.
                return (int)DB.lastInsertID();
            }
        }

        /// <summary>
        /// Returns 0 when the query yields no row.
        /// </summary>
        public override int getMaxFileID()
        {
            int max = 0;
            var stmt = selFilenamesMaxIdStmtPool.Get();
            try
            {
                if (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    max = stmt.getColumn_int(0);
                }
            }
            finally
            {
                stmt.reset();
                selFilenamesMaxIdStmtPool.Return(stmt);
            }
            return max;
        }
        /// <summary>
        /// Returns every registered name in the database's natural order.
        /// </summary>
        public override List<string> getFileNames()
        {
            var fns = new List<string>();
            var stmt = selFilenamesNameStmtPool.Get();
            try
            {
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    fns.Add(stmt.getColumn_string(0));
                }
            }
            finally
            {
                stmt.reset();
                selFilenamesNameStmtPool.Return(stmt);
            }
            return fns;
        }
        /// <summary>
        /// For each id chosen by RaiFileIdsToDelete, removes its tiles and then its name row, whose
        /// delete trigger also drops the beam counters. Its zmin/zmax settings are not touched
        /// here.
        /// </summary>
        public override void removeRaiFiles(int[] ids)
        {
            var deleteIds = RaiFileIdsToDelete(ids);
            if(deleteIds.Count > 0)
            {
                foreach (var idToDelete in deleteIds)
                {
                    removeAllMaps(idToDelete);
                    removeFileName(idToDelete);
                }
            }   
        }
        /// <summary>
        /// Matches names that start with the given path, since "%" is appended. Any "%" or "_"
        /// inside the path is also treated as a LIKE wildcard.
        /// </summary>
        protected override List<string> GetAllNaviEditExternalSurfaces(string naviEditPathForBlock)
        {
            var res = new List<string>();
            var stmt = selFilenamesNameByNameStmtPool.Get();
            try
            {
                // For path "blk/", this matches "blk/a.map" and "blk/b" but not "x/blk/a.map".
                stmt.bind_string(0, naviEditPathForBlock + "%");
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    string fname = stmt.getColumn_string(0);
                    res.Add(fname);
                }
            }
            finally
            {
                stmt.reset();
                selFilenamesNameByNameStmtPool.Return(stmt);
            }
            return res;
        }

        /// <summary>
        /// Each file id appears once, whatever number of BeamData rows it has.
        /// </summary>
        public List<int> getAllBeamDataFileIds()
        {
            var res = new List<int>();
            var stmt = selBeamDataFileidStmtPool.Get();
            try
            {
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    res.Add(stmt.getColumn_int(0));
                }
            }
            finally
            {
                stmt.reset();
                selBeamDataFileidStmtPool.Return(stmt);
            }
            return res;
        }

        /// <summary>
        /// "%.map%" matches names containing ".map" anywhere, such as "depth.map" and
        /// "depth.map.old".
        /// </summary>
        public override List<string> getAllSurfaces()
        {
            var res = new List<string>();
            var stmt = selFilenamesNameByNameStmtPool.Get();
            try
            {
                stmt.bind_string(0, "%.map%");
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    string fname = stmt.getColumn_string(0);
                    res.Add(fname);
                }
            }
            finally
            {
                stmt.reset();
                selFilenamesNameByNameStmtPool.Return(stmt);
            }
            return res;
        }

        /// <summary>
        /// Returns the [x, y, level] coordinates of every stored tile of the file, without loading
        /// their blobs.
        /// </summary>
        public override List<int[]> getAllMaps(int fileID)
        {
            var ret = new List<int[]>();

            var stmt = selDataXYZByFileidStmtPool.Get();
            try
            {
                stmt.bind_int(0, fileID);
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    int[] xyz = new int[3];
                    xyz[0] = stmt.getColumn_int(0);
                    xyz[1] = stmt.getColumn_int(1);
                    xyz[2] = stmt.getColumn_int(2);
                    ret.Add(xyz);
                }
            }
            finally
            {
                stmt.reset();
                selDataXYZByFileidStmtPool.Return(stmt);
            }
            return ret;
        }

        /// <summary>
        /// Same as getAllMaps(fileID) but limited to one level.
        /// </summary>
        public override List<int[]> getAllMaps(int fileID, int level)
        {
            var ret = new List<int[]>();

            var stmt = selDataXYZByFileidLevelStmtPool.Get();
            try
            {
                stmt.bind_int(0, fileID);
                stmt.bind_int(1, level);
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    int[] xyz = new int[3];
                    xyz[0] = stmt.getColumn_int(0);
                    xyz[1] = stmt.getColumn_int(1);
                    xyz[2] = stmt.getColumn_int(2);
                    ret.Add(xyz);
                }
            }
            finally
            {
                stmt.reset();
                selDataXYZByFileidLevelStmtPool.Return(stmt);
            }
            return ret;
        }

        /// <summary>
        /// Writes only when the file has no parsable cellSize yet. An existing value is never
        /// changed and the call returns false.
        /// </summary>
        public bool trySetCellSize(int newCellSize, int fileID)
        {
            int currentCellSize;
            if (getCellSize(fileID, out currentCellSize))
                return false;

            setSetting(fileID, 0, -1, "cellSize", newCellSize.ToString());
            return true;
        }

        /// <summary>
        /// Returns true both when a tile was read and when none exists. On a miss res stays null,
        /// so callers must test res as well as the result. False means the step gave some other
        /// result code.
        /// </summary>
        public override bool tryLoadMap(DTMTileInfo dtmTile, out int[] res)
        {
            res = null;
            bool ok = false;

            var stmt = selDataDataByXYZFileidLimit1StmtPool.Get();
            try
            {
                stmt.bind_int(0, dtmTile.tX);
                stmt.bind_int(1, dtmTile.tY);
                stmt.bind_int(2, dtmTile.level);
                stmt.bind_int(3, dtmTile.mapID);

                var ret = SQLiteUtil.handleStep(stmt);

                if (ret == SQLite.SqlResult.ROW)
                {
                    // saveMap stores the array with its length in front, so [5, 7, 9] is stored as
                    // [3, 5, 7, 9]. Copying from index 1 gives back [5, 7, 9]; the prefix itself
                    // is not compared with the length.
                    int[] result = stmt.getColumn_intarray(0);
                    if (result.Length > 0) // should always have length == 0 or length > 0
                    {
                        res = new int[result.Length - 1];
                        Array.Copy(result, 1, res, 0, res.Length);
                    }
                    ok = true;
                }

                // OK and DONE leave res null but still count as success.
                if (ret == SQLite.SqlResult.OK)
                {
                    ok = true;
                }

                if (ret == SQLite.SqlResult.DONE)
                {
                    ok = true;
                }
            }
            finally
            {
                stmt.reset();
                selDataDataByXYZFileidLimit1StmtPool.Return(stmt);
            }
            return ok;
        }


        /// <summary>
        /// Deletes the tile blob only; its zmin, zmax and numcells settings are separate rows.
        /// </summary>
        public override void removeMap(DTMTileInfo dtmTile)
        {
            lock (DB)
            {
                delDataByXYZFileidStmt.bind_int(0, dtmTile.tX);
                delDataByXYZFileidStmt.bind_int(1, dtmTile.tY);
                delDataByXYZFileidStmt.bind_int(2, dtmTile.level);
                delDataByXYZFileidStmt.bind_int(3, dtmTile.mapID);
                SQLiteUtil.handleStep(delDataByXYZFileidStmt);
                delDataByXYZFileidStmt.reset();
            }
        }

        /// <summary>
        /// Holds the lock for the whole bind and step sequence because the insert statement is
        /// shared.
        /// </summary>
        public override void saveMap(DTMTileInfo dtmTile, int[] data)
        {
            lock (DB)
            {
                // Prepends the element count, for example a 4-element array becomes 5 elements
                // with 4 first; tryLoadMap strips it again.
                int[] ba = new int[data.Length + 1];
                ba[0] = data.Length;
                Array.Copy(data, 0, ba, 1, data.Length);
                insDataValuesXYLevelMapidDataStmt.bind_int(0, dtmTile.tX);
                insDataValuesXYLevelMapidDataStmt.bind_int(1, dtmTile.tY);
                insDataValuesXYLevelMapidDataStmt.bind_int(2, dtmTile.level);
                insDataValuesXYLevelMapidDataStmt.bind_int(3, dtmTile.mapID);
                insDataValuesXYLevelMapidDataStmt.bind_intarray(4, ba);
                SQLiteUtil.handleStep(insDataValuesXYLevelMapidDataStmt);
                insDataValuesXYLevelMapidDataStmt.reset();
            }
        }

        /// <summary>
        /// Removes every tile of one file but leaves its name, counters and settings.
        /// </summary>
        public override void removeAllMaps(int mapFileID)
        {
            lock (DB)
            {
                delDataByFileidStmt.bind_int(0, mapFileID);
                SQLiteUtil.handleStep(delDataByFileidStmt);
                delDataByFileidStmt.reset();
            }
        }
        /// <summary>
        /// Removes the name (and by trigger its beam counters), all tiles, and the zmin/zmax rows
        /// of that file id at every tile. Other per-tile settings such as numcells are not removed.
        /// </summary>
        public override void removefileName(int fileID)
        {
            removeFileName(fileID);
            deleteData(fileID);
            deleteSettings(fileID);
        }

        /// <summary>
        /// Deletes only the filenames row; the delete trigger removes the 'nbeamdata' and 'nbeams'
        /// settings of this id.
        /// </summary>
        public void removeFileName(int fileID)
        {
            lock (DB)
            {
                delFilenamesByIdStmt.bind_int(0, fileID);
                SQLiteUtil.handleStep(delFilenamesByIdStmt);
                delFilenamesByIdStmt.reset();
            }
        }

        /// <summary>
        /// Same deletion as removeAllMaps(int).
        /// </summary>
        public void deleteData(int fileID)
        {
            lock (DB)
            {
                delDataByFileidStmt.bind_int(0, fileID);
                SQLiteUtil.handleStep(delDataByFileidStmt);
                delDataByFileidStmt.reset();
            }
        }

        /// <summary>
        /// Deleting by key alone removes, for file 4, every "zmin4" and "zmax4" row across all
        /// tiles and levels.
        /// </summary>
        public void deleteSettings(int fileID)
        {
            deleteSetting("zmin" + fileID);
            deleteSetting("zmax" + fileID);
        }

        /// <summary>
        /// Removes every key stored at this position, not one key.
        /// </summary>
        public void deleteSetting(int x, int y, int z)
        {
            lock (DB)
            {
                delSettingsByXYZStmt.bind_int(0, x);
                delSettingsByXYZStmt.bind_int(1, y);
                delSettingsByXYZStmt.bind_int(2, z);
                SQLiteUtil.handleStep(delSettingsByXYZStmt);
                delSettingsByXYZStmt.reset();
            }
        }

        /// <summary>
        /// Removes the key at every position.
        /// </summary>
        public void deleteSetting(string key)
        {
            lock (DB)
            {
                delSettingsByKeyStmt.bind_string(0, key);
                SQLiteUtil.handleStep(delSettingsByKeyStmt);
                delSettingsByKeyStmt.reset();
            }
        }

        /// <summary>
        /// Deletes the tiles of every file whose name is in the list built by GeometryModes, while
        /// file names and settings stay. It builds and disposes a one-off statement and does not
        /// take lock(DB).
        /// </summary>
        public override void removeAllMaps()
        {
            var nms = GeometryModes.geometryModeNamesSQL();
            string deleteAll = $"DELETE FROM data WHERE fileid IN (SELECT id FROM [filenames] WHERE name IN {nms})";
            Statement stmt = createStmt(deleteAll);
            SQLiteUtil.handleStep(stmt);
            stmt.Dispose();
        }

        /// <summary>
        /// Collects ExternalPath values of every file. Several files linking to the same path give
        /// one entry.
        /// </summary>
        public override List<string> getExternalLinks()
        {
            List<string> res = new List<string>();
            var stmt = selSettingsValueByExternalPathStmtPool.Get();
            try
            {
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    res.Add(stmt.getColumn_string(0));
                }
            }
            finally
            {
                stmt.reset();
                selSettingsValueByExternalPathStmtPool.Return(stmt);
            }
            return res.Distinct().ToList();
        }

        /// <summary>
        /// Clears the external path of every file at once, not of a single file.
        /// </summary>
        public override void removeExternalLink()
        {
            lock (DB)
            {
                SQLiteUtil.handleStep(delSettingsByExternalPathStmt);
                delSettingsByExternalPathStmt.reset();
            }
        }

        /// <summary>
        /// Holds newDB's exclusive transaction while copying, so the target sees all keys or none.
        /// Each copied row keeps its x, y and z, and so stays attached to the same file ids in the
        /// target.
        /// </summary>
        public void copyNELink(NaviModelBaseDB newDB)
        {
            //Copy all the new Navi-edit settings.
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
        /// newDB must be a NaviModelDB, because rows are written through its setSetting. Rows
        /// already present at the same position and key in the target are replaced.
        /// </summary>
        private void copySettingsWithKey(string key, NaviModelBaseDB newDB)
        {
            var stmt = selSettingsXYZKeyValueByKeyStmtPool.Get();
            try
            {
                stmt.bind_string(0, key);
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    int x = stmt.getColumn_int(0);
                    int y = stmt.getColumn_int(1);
                    int z = stmt.getColumn_int(2);
                    string k = stmt.getColumn_string(3);
                    string v = stmt.getColumn_string(4);
                    (newDB as NaviModelDB).setSetting(x, y, z, k, v);
                }
            }
            finally
            {
                stmt.reset();
                selSettingsXYZKeyValueByKeyStmtPool.Return(stmt);
            }
        }





        /// <summary>
        /// A db_id of -1 means "not stored", so nothing is deleted. After deletion the polyline is
        /// marked as not stored, and the polygon delete trigger removes its points.
        /// </summary>
        public override void removePolyline(DataPolyline pl)
        {
            if (pl.db_id == -1) return;

            lock (DB)
            {
                delPolygonByIdStmt.bind_int(0, pl.db_id);
                SQLiteUtil.handleStep(delPolygonByIdStmt);
                delPolygonByIdStmt.reset();
                pl.db_id = -1;
            }
        }

        /// <summary>
        /// Storing an already stored polyline deletes it first, so every save gets a new id and a
        /// full set of points.
        /// </summary>
        public override void addPolyline(DataPolyline pl)
        {
            if (pl.db_id != -1) removePolyline(pl);

            lock (DB)
            {
                insPolygonValuesTypeNameStmt.bind_int(0, (int)pl.type);
                insPolygonValuesTypeNameStmt.bind_string(1, pl.name);
                SQLiteUtil.handleStep(insPolygonValuesTypeNameStmt);
                // The new id is read before the points are inserted, since each point row refers
                // to it.
                pl.db_id = (int)DB.lastInsertID();
                insPolygonValuesTypeNameStmt.reset();

                foreach (var p in pl.points)
                {
                    insPolygonPointsValuesPolygonidXYZStmt.bind_int(0, pl.db_id);
                    // Coordinates are cast to int, which drops fractions toward zero, for example
                    // 12.7 becomes 12 and -3.9 becomes -3.
                    insPolygonPointsValuesPolygonidXYZStmt.bind_int(1, (int)p.x);
                    insPolygonPointsValuesPolygonidXYZStmt.bind_int(2, (int)p.y);
                    insPolygonPointsValuesPolygonidXYZStmt.bind_int(3, (int)p.z);
                    SQLiteUtil.handleStep(insPolygonPointsValuesPolygonidXYZStmt);
                    insPolygonPointsValuesPolygonidXYZStmt.reset();
                }
            }
        }

        /// <summary>
        /// Reads in two passes: all polygons ordered by id, then the points of each one ordered by
        /// id. The first statement is returned before the second is taken, so at most one pooled
        /// statement is held at a time.
        /// </summary>
        public override List<DataPolyline> getPolyLines()
        {
            List<DataPolyline> pls = new List<DataPolyline>();
            var stmt = selPolygonTypeNameIdStmtPool.Get();
            Statement stmt2;
            try
            {
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    DataPolyline pl = new DataPolyline();
                    pl.type = (DataPolyline.polyType)stmt.getColumn_int(0);
                    pl.name = stmt.getColumn_string(1);
                    pl.db_id = stmt.getColumn_int(2);
                    pls.Add(pl);
                }
            }
            finally
            {
                stmt.reset();
                selPolygonTypeNameIdStmtPool.Return(stmt);
            }

            stmt2 = selPolygonPointXYZByPolygonidStmtPool.Get();
            try
            {
                foreach (DataPolyline pl in pls)
                {
                    stmt2.bind_int(0, pl.db_id);
                    while (SQLiteUtil.handleStep(stmt2) == SQLite.SqlResult.ROW)
                    {
                        pl.points.Add(new EVector3D(stmt2.getColumn_int(0), stmt2.getColumn_int(1), stmt2.getColumn_int(2)));
                    }
                    // Resetting after each polygon lets the same statement be bound again for the
                    // next id.
                    stmt2.reset();
                }
            }
            finally
            {
                stmt2.reset();
                selPolygonPointXYZByPolygonidStmtPool.Return(stmt2);
            }

            return pls;
        }

        /// <summary>
        /// For a model named "model.db", this lists files in the same folder that match
        /// "model.db.*-*-*.*.patch".
        /// </summary>
        public override string[] getScanPatchFiles()
        {
            return EFile.GetFiles(Path.GetDirectoryName(FileName),
                                  Path.GetFileName(FileName) + ".*-*-*.*.patch");
        }

        /// <summary>
        /// For "model.db" this gives "model".
        /// </summary>
        public override string getDbName()
        {
            return Path.GetFileNameWithoutExtension(this.FileName);
        }

        /// <summary>
        /// An empty message is not stored. An empty or null author is replaced by the current OS
        /// user name. The time is set by SQLite's datetime('now'), which is UTC.
        /// </summary>
        public override void report(string msg, string who = null)
        {
            if (string.IsNullOrEmpty(who))
                who = Environment.UserName;

            if (string.IsNullOrEmpty(msg))
                return;

            lock (DB)
            {
                insReportValuesLineWhoTimeStmt.bind_string(0, msg);

                if (who == null)
                    insReportValuesLineWhoTimeStmt.bind_string(1, Environment.UserName);
                else
                    insReportValuesLineWhoTimeStmt.bind_string(1, who);

                SQLiteUtil.handleStep(insReportValuesLineWhoTimeStmt);
                insReportValuesLineWhoTimeStmt.reset();
            }
        }

        /// <summary>
        /// Entries come back in insertion order. The query converts the stored UTC time to local
        /// time text, which is then parsed into when.
        /// </summary>
        public override List<ReportEntry> getReport()
        {
            var res = new List<ReportEntry>();
            var stmt = selReportLineWhoDatetimeStmtPool.Get();
            ReportEntry re;
            try
            {
                while (SQLiteUtil.handleStep(stmt) == SQLite.SqlResult.ROW)
                {
                    re = new ReportEntry();
                    re.str = stmt.getColumn_string(0);
                    re.who = stmt.getColumn_string(1);
                    re.when = DateTime.Now;
                    DateTime.TryParse(stmt.getColumn_string(2), out re.when);
                    res.Add(re);
                }
            }
            finally
            {
                stmt.reset();
                selReportLineWhoDatetimeStmtPool.Return(stmt);
            }
            return res;
        }

        public override string getSettingExternalConnection(int x, int y, int z, string key)
        {
            return getSetting(x, y, z, key);
        }

        public override string getExternalPath(int fileID)
        {
            // Per-file setting at x = file id, y = 0, z = -1, as with the other file-level keys
            // below.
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
        /// The map name is appended to the key, so "depth.map" is stored under
        /// "SurfaceInfodepth.map" at the database-wide position.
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
        /// File id 0 gives the database-wide cell size written at creation. Returns false when the
        /// row is missing or not an integer.
        /// </summary>
        public override bool getCellSize(int fileID, out int value)
        {
            return int.TryParse(getSetting(fileID, 0, -1, "cellSize"), out value);
        }

        /// <summary>
        /// Keys combine the bound and the map id, for example "zmin4" at the tile's x, y and level.
        /// The compound &amp; evaluates both parses, so both out values are set, and the result is
        /// true only if both parse.
        /// </summary>
        public override bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax)
        {
            bool r = true;
            // Invariant culture keeps "12.5" readable whatever the local decimal separator.
            r &= double.TryParse(getSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID), NumberStyles.Float, CultureInfo.InvariantCulture, out zmin);
            r &= double.TryParse(getSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID), NumberStyles.Float, CultureInfo.InvariantCulture, out zmax);
            return r;
        }

        /// <summary>
        /// Values are written with invariant culture so getZMinMax can parse them back.
        /// </summary>
        public override void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax)
        {
            setSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID, zmin.ToString(CultureInfo.InvariantCulture));
            setSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID, zmax.ToString(CultureInfo.InvariantCulture));
        }

        public override void removeZMinMax(DTMTileInfo dtmTile)
        {
            removeSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID);
            removeSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID);
        }

        /// <summary>
        /// The explicit interface members forward to the protected methods, so callers holding only
        /// the interface can still use the Settings table.
        /// </summary>
        void ISettingsManager.setSetting(int x, int y, int z, string key, string value)
        {
            this.setSetting(x, y, z, key, value);
        }

        string ISettingsManager.getSetting(int x, int y, int z, string key)
        {
            return this.getSetting(x, y, z, key);
        }

        /// <summary>
        /// Removes one key at the position, unlike the public deleteSetting overloads, which delete
        /// by position or by key alone.
        /// </summary>
        void ISettingsManager.deleteSetting(int x, int y, int z, string key)
        {
            this.removeSetting(x, y, z, key);
        }
    }
}
