/*
 * On write, DatabaseRecord lists go through a blob packer into one BeamData row per list, stored
 * with the Z-order range of their points. The packer is built from the database revision and the
 * file's attribute layout. On read, the packer is built from the row's file id and unpacks the
 * blob back into records. Range queries compare only the stored ranges, so a blob is found without
 * unpacking it. Every statement goes through run, which serializes use of the shared connection.
 * The attribute layout is cached per file and reused by every pack and unpack.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using DataIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Statement = DataIO.SQLite.Statement;

namespace CaltaTec
{
    /// <summary>
    /// The raw point store of a NaviModelDB file, on the file's own SQLite connection: packed point blobs in
    /// BeamData with their Z-order range (zlow, zhigh); file names, per-file values (Settings at x = file id,
    /// y = 0, z = -1 / -2) and the exclusive lock through the NaviModelDB that owns it.
    /// </summary>
    public class SQLitePointDB : IZOrderPointDB
    {
        private readonly IBlobPackerFactory blobPackerFactory;
        private readonly int DBRevisionNumber;
        private readonly SQLite DB;
        /// <summary>
        /// This is the grid size for Z-order keys. insert, update and doOptimize store ranges with
        /// it, and box and polygon iteration query with it, so it has to be the size the rows were
        /// written with.
        /// </summary>
        private readonly int cellSize;
        private readonly ISettingsManager settings;
        private readonly IExclusiveDatabaseAccess exclusiveAccess;
        private readonly IFileNamesManager fileNames;
        /// <summary>
        /// Holds the layout per file id. GetAttributesInfo fills it on first use, SetAttributesInfo
        /// replaces an entry and deleteRawPoints drops one.
        /// </summary>
        private readonly ConcurrentDictionary<int, AttributesInfo> AttributesInfoCache = new ConcurrentDictionary<int, AttributesInfo>();

        public SQLitePointDB(IBlobPackerFactory blobPackerFactory, int DBRevisionNumber, SQLite DB, int cellSize,
            ISettingsManager settings, IExclusiveDatabaseAccess exclusiveAccess, IFileNamesManager fileNames)
        {
            this.blobPackerFactory = blobPackerFactory;
            this.DBRevisionNumber = DBRevisionNumber;
            this.DB = DB;
            this.cellSize = cellSize;
            this.settings = settings;
            this.exclusiveAccess = exclusiveAccess;
            this.fileNames = fileNames;
        }

        /// <summary>Runs one statement with its values bound in order (int, long, string or byte[]); the action reads its rows.</summary>
        private void run(string sql, object[] values, Action<Statement> readRow = null)
        {
            // The lock lets only one statement use the connection at a time, from binding to the
            // last step. The using disposes the statement even when a bind or a step throws.
            lock (DB)
            {
                using (var stmt = SQLiteUtil.createStmt(DB, sql))
                {
                    // Values bind to the ? placeholders in order, so the array must list them in
                    // the same order as the SQL.
                    for (int i = 0; i < values.Length; i++)
                    {
                        switch (values[i])
                        {
                            case int v: stmt.bind_int(i, v); break;
                            case long v: stmt.bind_long(i, v); break;
                            case string v: stmt.bind_string(i, v); break;
                            case byte[] v: stmt.bind_bytearray(i, v); break;
                            default: throw new ArgumentException("Unsupported value " + values[i]);
                        }
                    }
                    SQLite.SqlResult r;
                    // Rows are handed to readRow while the statement is still open. Any result
                    // other than ROW ends the loop, and only DONE counts as success.
                    while ((r = SQLiteUtil.handleStep(stmt)) == SQLite.SqlResult.ROW)
                        readRow?.Invoke(stmt);
                    if (r != SQLite.SqlResult.DONE)
                        throw new SQLite.SQLiteException("SQLite error " + r + " in " + sql + ": " + DB.errorMessage());
                }
            }
        }

        private BlobList readBlockCollection(string sql, params object[] values)
        {
            var l = new BlobList();
            // Column 0 must be the blob id and column 1 its file id.
            run(sql, values, s => l.Add(s.getColumn_int(0), s.getColumn_int(1)));
            return l;
        }

        public uint insert(int fileID, List<DatabaseRecord> points)
        {
            byte[] blob = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).points2blob(points, points.Count);
            // zlow and zhigh bound the Z-order keys of the points at cellSize. This lets range
            // queries find the blob without unpacking it.
            ZOrderUtils.getZOrder(points, cellSize, out long zlow, out long zhigh);
            // Monitor locks are re-entrant, so run can take the same lock inside this one. Holding
            // it across the insert and lastInsertID keeps another thread's statement from changing
            // the last row id in between.
            lock (DB)
            {
                run("INSERT INTO BeamData (zlow, zhigh, nbeams, fileid, data) VALUES(?,?,?,?,?);", new object[] { zlow, zhigh, points.Count, fileID, blob });
                // The SQLite row id becomes the blob id, narrowed to uint.
                return (uint)DB.lastInsertID();
            }
        }

        public void BatchInsert(int fileID, List<List<DatabaseRecord>> points)
        {
            // Each inner list becomes its own blob through insert; an empty outer list writes
            // nothing.
            foreach (var p in points)
                insert(fileID, p);
        }

        /// <summary>Rewrites each blob of the records (grouped by blob id) with its new Z range.</summary>
        public void update(List<DatabaseRecord> sourcePoints)
        {
            // The records of one blob are repacked together and replace that row's data, count and
            // Z range. The row's file id stays as it was, and the layout comes from the first
            // record's sourceID.
            foreach (List<DatabaseRecord> points in sourcePoints.GroupByAttribute(o => o.blobID))
            {
                int blobid = points[0].blobID;
                byte[] blob = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(points[0].sourceID)).points2blob(points, points.Count);
                ZOrderUtils.getZOrder(points, cellSize, out long zlow, out long zhigh);
                run("UPDATE BeamData SET zlow=?, zhigh=?, nbeams=?, data=? WHERE id=?;", new object[] { zlow, zhigh, points.Count, blob, blobid });
            }
        }

        public List<DatabaseRecord> loadblob(int blobid)
        {
            List<DatabaseRecord> points = null;
            int fileID = 0;
            byte[] blob = null;
            // At most one row has this id. With none, blob stays null and null is returned rather
            // than an empty list.
            run("SELECT fileid, data FROM BeamData WHERE id=?", new object[] { blobid }, s => { fileID = s.getColumn_int(0); blob = s.getColumn_bytearray(1); });
            if (blob != null)
                points = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).blob2points(blob, fileID, blobid);
            return points;
        }

        public int getFileID(string fileName, bool create = true) { return fileNames.getFileID(fileName, create); }
        public string getFileName(int fileID) { return fileNames.getFileName(fileID); }

        public void removeBeamFiles(progressCallback cb, int[] ids)
        {
            // Deletes the blobs first, then the file names, then each id's z = -1 per-file values.
            foreach (int id in ids)
                run("DELETE FROM BeamData WHERE fileid=?", new object[] { id });
            foreach (int id in ids)
                run("DELETE FROM filenames WHERE id=?", new object[] { id });
            foreach (int id in ids)
                run("DELETE FROM Settings WHERE x=? AND y=0 AND z=-1", new object[] { id });
        }

        public void deleteRawPoints(int fileID)
        {
            run("DELETE FROM BeamData WHERE fileid=?", new object[] { fileID });
            // Drops the cached layout together with the stored one, so a later GetAttributesInfo
            // does not reuse the old layout from memory.
            AttributesInfoCache.TryRemove(fileID, out _);
            settings.deleteSetting(fileID, 0, -2, "AttributesInfo");
        }

        /// <summary>Under the exclusive lock, rewrites the Z range of every blob whose stored range differs from its points'.</summary>
        public void doOptimize(progressCallback cb)
        {
            // Takes the exclusive lock for the whole pass. The finally block releases it even if a
            // statement throws.
            exclusiveAccess.MonitorLockDB();
            try
            {
                var blobs = new List<Tuple<int, int, long, long>>();
                // All rows are read into memory first, so the UPDATEs below never run while this
                // SELECT is still stepping.
                run("SELECT id, fileid, zlow, zhigh FROM BeamData", new object[0],
                    s => blobs.Add(Tuple.Create(s.getColumn_int(0), s.getColumn_int(1), s.getColumn_long(2), s.getColumn_long(3))));
                for (int i = 0; i < blobs.Count; i++)
                {
                    // Progress is the fraction of blobs done before this one: at i = 3 of 10 it
                    // reports 0.3.
                    cb?.Invoke((double)i / blobs.Count, null);
                    var points = loadblob(blobs[i].Item1);
                    if (points == null || points.Count == 0)
                        continue;
                    // The new range comes from the E and N, in cm, of the first and last record. A
                    // row is rewritten only when one end differs, and missing or empty blobs are
                    // skipped.
                    long zl = ZOrderUtils.zfromEN(points[0].E_cm_asInteger, points[0].N_cm_asInteger, cellSize);
                    long zh = ZOrderUtils.zfromEN(points[points.Count - 1].E_cm_asInteger, points[points.Count - 1].N_cm_asInteger, cellSize);
                    if (zl != blobs[i].Item3 || zh != blobs[i].Item4)
                        run("UPDATE BeamData SET zlow=?, zhigh=? WHERE id=?", new object[] { zl, zh, blobs[i].Item1 });
                }
            }
            finally
            {
                exclusiveAccess.MonitorUnLockDB();
            }
        }

        /// <summary>The connection is the owning NaviModelDB's, which closes it.</summary>
        public void closeConnection()
        {
        }

        public BlobIndex readBlobIndex()
        {
            var ids = new List<BlobList.ID>();
            run("SELECT id, fileid, zlow, zhigh FROM BeamData", new object[0],
                s => ids.Add(new BlobList.ID(s.getColumn_int(0), s.getColumn_int(1), s.getColumn_long(2), s.getColumn_long(3))));
            return new BlobIndex(ids);
        }

        /// <summary>Blobs whose [zlow, zhigh] overlaps [zl, zh].</summary>
        public BlobList getBlobsInRange(long zl, long zh)
        {
            // This is an overlap test: zh binds to zlow<=? and zl binds to zhigh>=?. For a blob
            // stored as [10, 20], the query [15, 30] matches (10 <= 30 and 20 >= 15), while [21,
            // 30] does not.
            return readBlockCollection("SELECT id, fileid FROM BeamData WHERE zlow<=? AND zhigh>=?", zh, zl);
        }

        public bool rangeTouched(long z0, long z1)
        {
            bool touched = false;
            // LIMIT 1 stops at the first overlapping blob; touched stays false when no blob
            // overlaps.
            run("SELECT 1 FROM BeamData WHERE zlow<=? AND zhigh>=? LIMIT 1", new object[] { z1, z0 }, s => touched = true);
            return touched;
        }

        public IEnumerable<List<DatabaseRecord>> iteratePoints(progressCallback cb)
        {
            return new BlobIterator(readBlockCollection("SELECT id, fileid FROM BeamData"), new BlobFetcher(this), null, cb);
        }

        public IEnumerable<List<DatabaseRecord>> iteratePoints(int[] fileIDs, progressCallback cb)
        {
            // null means every file; an empty array gives an iterator over no blobs.
            if (fileIDs == null)
                return iteratePoints(cb);
            var blocks = new BlobList();
            // Blobs are listed file by file in the order of fileIDs. A repeated id lists its blobs
            // twice.
            foreach (int id in fileIDs)
                blocks.AddRange(readBlockCollection("SELECT id, fileid FROM BeamData WHERE fileid=?", id));
            return new BlobIterator(blocks, new BlobFetcher(this), null, cb);
        }

        public IEnumerable<List<DatabaseRecord>> iteratePoints(BlobList blockIDs, PointFilter f, progressCallback cb)
        {
            return new BlobIterator(blockIDs, new BlobFetcher(this), f, null);
        }

        public IEnumerable<List<DatabaseRecord>> iteratePointsInBox(EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge = true)
        {
            return ZOrderUtils.iteratePointsInBox(this, cellSize, bb, cb, includePointsOnMaxEdge);
        }

        public IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(EPolygon2D polygon, progressCallback cb)
        {
            return ZOrderUtils.iteratePointsInPolygon(this, cellSize, polygon, cb);
        }

        #region per-file values
        private bool getDouble(int fileID, string key, out double value)
        {
            // Invariant culture on both read and write keeps a value such as 12.5 readable on a
            // machine whose culture uses a decimal comma. A missing or unparsable value returns
            // false.
            return double.TryParse(settings.getSetting(fileID, 0, -1, key), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private void setDouble(int fileID, string key, double value)
        {
            settings.setSetting(fileID, 0, -1, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool getNbPoints(int fileID, out int value) { return int.TryParse(settings.getSetting(fileID, 0, -1, "nbeams"), out value); }
        public bool getZMax(int fileID, out double value) { return getDouble(fileID, "zmax", out value); }
        public void setZMax(int fileID, double value) { setDouble(fileID, "zmax", value); }
        public bool getZMin(int fileID, out double value) { return getDouble(fileID, "zmin", out value); }
        public void setZMin(int fileID, double value) { setDouble(fileID, "zmin", value); }
        public bool getEMin(int fileID, out double value) { return getDouble(fileID, "emin", out value); }
        public void setEMin(int fileID, double value) { setDouble(fileID, "emin", value); }
        public bool getEMax(int fileID, out double value) { return getDouble(fileID, "emax", out value); }
        public void setEMax(int fileID, double value) { setDouble(fileID, "emax", value); }
        public bool getNMin(int fileID, out double value) { return getDouble(fileID, "nmin", out value); }
        public void setNMin(int fileID, double value) { setDouble(fileID, "nmin", value); }
        public bool getNMax(int fileID, out double value) { return getDouble(fileID, "nmax", out value); }
        public void setNMax(int fileID, double value) { setDouble(fileID, "nmax", value); }

        /// <summary>The file's attribute layout (stored as JSON at z = -2); a missing or unreadable one gives the empty layout.</summary>
        public AttributesInfo GetAttributesInfo(int fileID)
        {
            // Only the first call for a file reads storage. A failed read is logged and the empty
            // layout is cached as well, so it is not tried again until deleteRawPoints or
            // SetAttributesInfo replaces the entry.
            if (!AttributesInfoCache.TryGetValue(fileID, out var info))
            {
                info = new AttributesInfo();
                try
                {
                    string json = settings.getSetting(fileID, 0, -2, "AttributesInfo");
                    // A JSON whose Version is not Version_1 leaves the empty layout in place.
                    if (json != null && JObject.Parse(json)["Version"].Value<int>() == AttributesInfo.Version_1)
                        info = EAttribute.CreateFromDTO(JsonConvert.DeserializeObject<AttributesInfoDTO>(json).Attributes);
                }
                catch (Exception e)
                {
                    ErrorLog.logError("E3493", "Deserialize AttributesInfo. " + e.Message);
                }
                AttributesInfoCache[fileID] = info;
            }
            return info;
        }

        public void SetAttributesInfo(int fileID, AttributesInfo attributesInfo)
        {
            var dto = new AttributesInfoDTO { Version = AttributesInfo.Version_1, Attributes = EAttribute.ConvertToDTO(attributesInfo) };
            // Stores the layout under Version_1 and updates the cache at once, so the next pack
            // uses it without reading storage again.
            settings.setSetting(fileID, 0, -2, "AttributesInfo", JsonConvert.SerializeObject(dto));
            AttributesInfoCache[fileID] = attributesInfo;
        }
        #endregion
    }
}
