/*
 * Stores point records in PostgreSQL as packed blobs. A write packs a record list with a blob
 * packer from blobPackerFactory, chosen by DBRevisionNumber and the file's attribute description,
 * and tags the row with the Z-order range of its points for cellSize; reads unpack the same way.
 * Range and iteration methods select blob ids by overlapping Z ranges or by file and pass them to
 * a BlobIterator with a BlobFetcher over this store. Every method opens and disposes its own
 * connection, inserts and updates share one lock, and attribute descriptions are cached per file
 * id.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Alvetro.Postgres
{
    /// <summary>
    /// Point store of NaviModelDBPostgresZOrder, in the same database: packed point blobs live in
    /// BeamData with their Z-order range (zlow, zhigh), file names in filenames, per-file values in
    /// Settings with x as the file id (y=0, z=-1 bounds and counts, z=-2 the attribute description).
    /// </summary>
    public class PostgresPointDB : IZOrderPointDB
    {
        /// <summary>
        /// Per-file attribute descriptions, filled on the first GetAttributesInfo, replaced by
        /// SetAttributesInfo and dropped by deleteRawPoints; every pack and unpack reads from it.
        /// </summary>
        private ConcurrentDictionary<int, AttributesInfo> AttributesInfoCache { get; set; }
        private readonly int DBRevisionNumber;
        /// <summary>
        /// Must match the cell size the stored zlow and zhigh were computed with, or range queries
        /// select the wrong blobs.
        /// </summary>
        private readonly int cellSize;
        private readonly string connectionString;
        private readonly IBlobPackerFactory blobPackerFactory;
        /// <summary>
        /// Serializes update and insert within this instance only; reads and deletes do not take
        /// it.
        /// </summary>
        private readonly object _insertUpdateLock = new object();

        public PostgresPointDB(IBlobPackerFactory blobPackerFactory, int DBRevisionNumber, string name, string connectionString, int rev, int cellSize)
        {
            this.DBRevisionNumber = DBRevisionNumber;
            this.connectionString = connectionString;
            this.cellSize = cellSize;
            this.blobPackerFactory = blobPackerFactory;
            AttributesInfoCache = new ConcurrentDictionary<int, AttributesInfo>();
        }

        private bool ExecuteQuery(string query, params NpgsqlParameter[] parameters)
        {
            return PostgresUtils.ExecuteQuery(query, connectionString, parameters);
        }

        private object writeBlob(string sql, int id, int fileID, List<DatabaseRecord> points)
        {
            // The blob is packed with the attribute description of fileID; if none is stored yet,
            // an empty one is used and cached.
            byte[] blob = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).points2blob(points, points.Count);
            // zlow and zhigh come from ZOrderUtils.getZOrder over these points, and range queries
            // match blobs on these two values alone.
            ZOrderUtils.getZOrder(points, cellSize, out long zlow, out long zhigh);

            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                // All six parameters are bound for both statements; each SQL text uses only the
                // ones it names.
                cmd.Parameters.Add("@zlow", NpgsqlDbType.Bigint).Value = zlow;
                cmd.Parameters.Add("@zhigh", NpgsqlDbType.Bigint).Value = zhigh;
                cmd.Parameters.Add("@nbeams", NpgsqlDbType.Integer).Value = points.Count;
                cmd.Parameters.Add("@fileid", NpgsqlDbType.Integer).Value = fileID;
                cmd.Parameters.Add("@id", NpgsqlDbType.Integer).Value = id;
                cmd.Parameters.Add("@data", NpgsqlDbType.Bytea).Value = blob;
                // Gives the new id for INSERT ... RETURNING id, and null for the UPDATE.
                return cmd.ExecuteScalar();
            }
        }

        public void update(List<DatabaseRecord> sourcePoints)
        {
            lock (_insertUpdateLock)
            {
                // One UPDATE per blob id; the first record of each group gives blob and file id.
                foreach (List<DatabaseRecord> points in sourcePoints.GroupByAttribute(o => o.blobID))
                {
                    // Each group replaces the whole blob, so it must hold every record that blob
                    // is to keep; records left out are gone from it.
                    writeBlob("UPDATE BeamData SET zlow=@zlow, zhigh=@zhigh, nbeams=@nbeams, data=@data WHERE id=@id;",
                        points[0].blobID, points[0].sourceID, points);
                }
            }
        }

        public uint insert(int fileID, List<DatabaseRecord> points)
        {
            lock (_insertUpdateLock)
            {
                var id = writeBlob("INSERT INTO BeamData (zlow, zhigh, nbeams, fileid, data) VALUES(@zlow, @zhigh, @nbeams, @fileid, @data) RETURNING id;", 0, fileID, points);
                // The returned id is widened to long, then cast to uint for the caller.
                return (uint)Convert.ToInt64(id);
            }
        }

        public void BatchInsert(int fileID, List<List<DatabaseRecord>> points)
        {
            // Each list becomes its own blob row with its own turn on the lock, and the new ids
            // are not returned.
            for (int i = 0; i < points.Count; i++)
            {
                insert(fileID, points[i]);
            }
        }

        public List<DatabaseRecord> loadblob(int blobid)
        {
            // Stays null when no row has blobid.
            List<DatabaseRecord> points = null;
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand("SELECT fileid, data FROM BeamData WHERE id=@id", conn);
                cmd.Parameters.Add("@id", NpgsqlDbType.Integer).Value = blobid;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int fileID = reader.GetInt32(0);
                        byte[] blob = (byte[])reader.GetValue(1);
                        // Decoding needs the same revision and attribute description as packing
                        // did, and the row's fileid picks the description.
                        points = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).blob2points(blob, fileID, blobid);
                    }
                }
            }
            return points;
        }

        #region files

        public int getFileID(string fileName, bool create = true)
        {
            // -1 stands for no file: an empty name, or a name not found while create is false.
            if (string.IsNullOrEmpty(fileName))
            {
                return -1;
            }

            if (getFirstRowInt32WithName("SELECT id FROM filenames WHERE name=@name;", fileName, out int fileID))
            {
                return fileID;
            }
            if (!create)
            {
                return -1;
            }

            // Lookup and insert are separate statements; the insert's RETURNING id gives the new
            // id.
            getFirstRowInt32WithName("INSERT INTO filenames (name) VALUES (@name) RETURNING id;", fileName, out fileID);
            return fileID;
        }

        private bool getFirstRowInt32WithName(string query, string name, out int value)
        {
            // value stays -1 unless a non-null scalar comes back.
            value = -1;
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(query, conn);
                cmd.Parameters.Add("@name", NpgsqlDbType.Varchar).Value = name;
                object result = cmd.ExecuteScalar();
                if (result == null || result == DBNull.Value)
                    return false;
                value = Convert.ToInt32(result, CultureInfo.InvariantCulture);
                return true;
            }
        }

        public string getFileName(int fileID)
        {
            // null when no row has that id.
            if (PostgresUtils.TryGetFirstRowStringFromQuery("SELECT name FROM filenames WHERE id=@id", out string result, connectionString, new NpgsqlParameter("@id", fileID)))
            {
                return result;
            }
            return null;
        }

        public void removeBeamFiles(progressCallback cb, int[] ids)
        {
            if (ids.Length < 1)
            {
                return;
            }

            // The blob rows of all ids are deleted first, then the names, then the z=-1 bounds and
            // counts, each statement as its own command.
            foreach (int id in ids)
            {
                ExecuteQuery("DELETE FROM BeamData WHERE fileid=@fileid", new NpgsqlParameter("@fileid", id));
            }
            foreach (int id in ids)
            {
                ExecuteQuery("DELETE FROM filenames WHERE id=@id", new NpgsqlParameter("@id", id));
            }
            foreach (int id in ids)
            {
                ExecuteQuery("DELETE FROM Settings WHERE x=@fileid AND y=0 AND z=-1", new NpgsqlParameter("@fileid", id));
            }
        }

        public void deleteRawPoints(int fileID)
        {
            // Removes the blobs and the attribute description but keeps the file name and the z=-1
            // values; the cache entry is dropped before the Settings row is deleted.
            ExecuteQuery("DELETE FROM BeamData WHERE fileid=@fileid;", new NpgsqlParameter("@fileid", fileID));
            AttributesInfoCache.TryRemove(fileID, out var _);
            ExecuteQuery("DELETE FROM Settings WHERE x=@fileid AND y=0 AND z=-2 AND key='AttributesInfo';", new NpgsqlParameter("@fileid", fileID));
        }

        #endregion files

        /// <summary>
        /// Recomputes each blob's zlow and zhigh from its first and last point and rewrites the
        /// rows whose stored values differ.
        /// </summary>
        public void doOptimize(progressCallback cb)
        {
            // totalBeams, the sum of the per-file nbeamdata settings, serves only as the
            // denominator of the progress fraction; with no result the method returns without
            // scanning.
            if (!PostgresUtils.TryGetFirstRowInt32FromQuery("SELECT SUM(value::int) FROM Settings WHERE y=0 AND z=-1 AND key='nbeamdata'", out int totalBeams, connectionString))
            {
                return;
            }

            var updates = new List<long[]>();
            int beamCounter = 0;
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                using (var reader = new NpgsqlCommand("SELECT id, data, zlow, zhigh, fileid FROM BeamData", conn).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Progress is reported before each row, so it runs from 0 up to (n - 1) /
                        // n.
                        cb((double)beamCounter / totalBeams, null);
                        beamCounter++;

                        int blobid = reader.GetInt32(0);
                        int fileID = reader.GetInt32(4);
                        List<DatabaseRecord> points = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).blob2points((byte[])reader.GetValue(1), fileID, blobid);
                        // These are the Z values of the first and last decoded points; a blob
                        // stored as [100, 200] whose points now give 100 and 180 is queued for a
                        // rewrite.
                        long zff = ZOrderUtils.zfromEN(points[0].E_cm_asInteger, points[0].N_cm_asInteger, cellSize);
                        long zlf = ZOrderUtils.zfromEN(points[points.Count - 1].E_cm_asInteger, points[points.Count - 1].N_cm_asInteger, cellSize);
                        if (zff != reader.GetInt64(2) || zlf != reader.GetInt64(3))
                        {
                            // The id is carried in the long array and cast back to int when the
                            // update is applied.
                            updates.Add(new long[] { zff, zlf, blobid });
                        }
                    }
                }
            }

            // The rewrites run only after the scan's reader and connection are disposed, each one
            // through ExecuteQuery.
            foreach (var u in updates)
            {
                ExecuteQuery("UPDATE BeamData SET zlow=@zlow, zhigh=@zhigh WHERE id=@id",
                    new NpgsqlParameter("@zlow", u[0]), new NpgsqlParameter("@zhigh", u[1]), new NpgsqlParameter("@id", (int)u[2]));
            }
        }

        public BlobIndex readBlobIndex()
        {
            var ids = new List<BlobList.ID>();
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                using (var reader = new NpgsqlCommand("SELECT id, fileid, zlow, zhigh FROM BeamData", conn).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, in the order selected: id, fileid, zlow,
                        // zhigh.
                        ids.Add(new BlobList.ID(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt64(2), reader.GetInt64(3)));
                    }
                }
            }
            return new BlobIndex(ids);
        }

        /// <summary>
        /// Blobs whose [zlow, zhigh] overlaps [zl, zh].
        /// </summary>
        public BlobList getBlobsInRange(long zl, long zh)
        {
            // A blob [100, 200] matches the range [150, 300], since 100 <= 300 and 200 >= 150, but
            // not [201, 300], since 200 < 201.
            return PostgresUtils.readBlockCollection("SELECT id, fileid FROM BeamData WHERE zlow<=@zh AND zhigh>=@zl", connectionString,
                new NpgsqlParameter("@zh", zh), new NpgsqlParameter("@zl", zl));
        }

        public bool rangeTouched(long z0, long z1)
        {
            // Uses the same overlap test as getBlobsInRange, answered with EXISTS instead of
            // listing ids.
            PostgresUtils.GetFirstRowBoolFromQuery("SELECT EXISTS(SELECT 1 FROM BeamData WHERE (zlow <= @z1 AND zhigh >= @z0))", out bool touched, connectionString,
                new NpgsqlParameter("@z1", z1), new NpgsqlParameter("@z0", z0));
            return touched;
        }

        #region settings

        private string getSetting(int x, int y, int z, string key)
        {
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand("SELECT value FROM Settings WHERE x=@x AND y=@y AND z=@z AND key=@key", conn);
                cmd.Parameters.Add("@x", NpgsqlDbType.Integer).Value = x;
                cmd.Parameters.Add("@y", NpgsqlDbType.Integer).Value = y;
                cmd.Parameters.Add("@z", NpgsqlDbType.Integer).Value = z;
                cmd.Parameters.Add("@key", NpgsqlDbType.Text).Value = key;
                var value = cmd.ExecuteScalar();
                // null both when no row matches and when the stored value is SQL NULL.
                return value == null || value == DBNull.Value ? null : (string)value;
            }
        }

        /// <summary>
        /// Upsert as delete then insert, one row per (x, y, z, key).
        /// </summary>
        private void setSetting(int x, int y, int z, string key, string value)
        {
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                // Both statements share one connection and each commits on its own, since no
                // transaction is opened. The INSERT is positional, so the Settings columns must be
                // x, y, z, key, value in that order.
                foreach (var sql in new[] { "DELETE FROM Settings WHERE x=@x AND y=@y AND z=@z AND key=@key", "INSERT INTO Settings VALUES(@x, @y, @z, @key, @value)" })
                {
                    var cmd = new NpgsqlCommand(sql, conn);
                    cmd.Parameters.Add("@x", NpgsqlDbType.Integer).Value = x;
                    cmd.Parameters.Add("@y", NpgsqlDbType.Integer).Value = y;
                    cmd.Parameters.Add("@z", NpgsqlDbType.Integer).Value = z;
                    cmd.Parameters.Add("@key", NpgsqlDbType.Text).Value = key;
                    // A null value is stored as SQL NULL, which getSetting returns as null.
                    cmd.Parameters.Add("@value", NpgsqlDbType.Text).Value = (object)value ?? DBNull.Value;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private bool getDouble(int fileID, string key, out double value)
        {
            // A missing setting gives null, which TryParse rejects, so the result is false and
            // value is 0.
            return double.TryParse(getSetting(fileID, 0, -1, key), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private void setDouble(int fileID, string key, double value)
        {
            setSetting(fileID, 0, -1, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool getNbPoints(int fileID, out int value)
        {
            // Unlike the double settings, this value is parsed with the current culture.
            return int.TryParse(getSetting(fileID, 0, -1, "nbeams"), out value);
        }

        public bool getZMax(int fileID, out double value) => getDouble(fileID, "zmax", out value);
        public void setZMax(int fileID, double value) => setDouble(fileID, "zmax", value);
        public bool getZMin(int fileID, out double value) => getDouble(fileID, "zmin", out value);
        public void setZMin(int fileID, double value) => setDouble(fileID, "zmin", value);
        public bool getEMin(int fileID, out double value) => getDouble(fileID, "emin", out value);
        public void setEMin(int fileID, double value) => setDouble(fileID, "emin", value);
        public bool getEMax(int fileID, out double value) => getDouble(fileID, "emax", out value);
        public void setEMax(int fileID, double value) => setDouble(fileID, "emax", value);
        public bool getNMin(int fileID, out double value) => getDouble(fileID, "nmin", out value);
        public void setNMin(int fileID, double value) => setDouble(fileID, "nmin", value);
        public bool getNMax(int fileID, out double value) => getDouble(fileID, "nmax", out value);
        public void setNMax(int fileID, double value) => setDouble(fileID, "nmax", value);

        #endregion settings

        #region iteration

        public IEnumerable<List<DatabaseRecord>> iteratePoints(progressCallback cb)
        {
            // Covers every blob row of every file, with no point filter.
            return new BlobIterator(PostgresUtils.readBlockCollection("SELECT id, fileid FROM BeamData", connectionString), new BlobFetcher(this), null, cb);
        }

        public IEnumerable<List<DatabaseRecord>> iteratePoints(int[] pointSourceIDs, progressCallback cb)
        {
            // null means all files.
            if (pointSourceIDs == null)
            {
                return iteratePoints(cb);
            }

            var blockIDs = new BlobList();
            foreach (int pointSourceID in pointSourceIDs)
            {
                // Runs one query per id and concatenates the results in the given order, so a
                // repeated id lists its blobs twice.
                blockIDs.AddRange(PostgresUtils.readBlockCollection("SELECT id, fileid FROM BeamData WHERE fileid=@fileid", connectionString, new NpgsqlParameter("@fileid", pointSourceID)));
            }
            return new BlobIterator(blockIDs, new BlobFetcher(this), null, cb);
        }

        public IEnumerable<List<DatabaseRecord>> iteratePoints(BlobList blockIDs, PointFilter f, progressCallback cb)
        {
            return new BlobIterator(blockIDs, new BlobFetcher(this), f, cb);
        }

        public IEnumerable<List<DatabaseRecord>> iteratePointsInBox(EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge = true)
        {
            // Handled by ZOrderUtils with this store and cellSize; includePointsOnMaxEdge is
            // passed through.
            return ZOrderUtils.iteratePointsInBox(this, cellSize, bb, cb, includePointsOnMaxEdge);
        }

        public IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(EPolygon2D polygon, progressCallback cb)
        {
            return ZOrderUtils.iteratePointsInPolygon(this, cellSize, polygon, cb);
        }

        #endregion iteration

        /// <summary>
        /// No method keeps a connection open past its own call, so there is nothing to close here.
        /// </summary>
        public void closeConnection()
        {
        }

        #region attributes

        public AttributesInfo GetAttributesInfo(int fileID)
        {
            // Two callers that miss the cache at once may both read the setting, and the last
            // store into the cache wins.
            if (!AttributesInfoCache.TryGetValue(fileID, out var attributesInfo))
            {
                try
                {
                    var json = getSetting(fileID, 0, -2, "AttributesInfo");
                    // A missing row or a Version other than Version_1 gives an empty description;
                    // malformed JSON throws and is caught below.
                    if (json != null && JObject.Parse(json)["Version"].Value<int>() == AttributesInfo.Version_1)
                    {
                        attributesInfo = EAttribute.CreateFromDTO(JsonConvert.DeserializeObject<AttributesInfoDTO>(json).Attributes);
                    }
                    else
                    {
                        attributesInfo = new AttributesInfo();
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged, and an empty description is used and cached like a
                    // loaded one.
                    ErrorLog.logError("E3493", "Deserialize AttributesInfo. " + e.Message);
                    attributesInfo = new AttributesInfo();
                }
                // Cached even when empty, so a description stored later by other code is not seen
                // until SetAttributesInfo or deleteRawPoints resets the entry.
                AttributesInfoCache[fileID] = attributesInfo;
            }
            return attributesInfo;
        }

        public void SetAttributesInfo(int fileID, AttributesInfo attributesInfo)
        {
            var dto = new AttributesInfoDTO { Version = AttributesInfo.Version_1, Attributes = EAttribute.ConvertToDTO(attributesInfo) };
            // The database is written before the cache, so a failing write leaves the cache
            // unchanged.
            setSetting(fileID, 0, -2, "AttributesInfo", JsonConvert.SerializeObject(dto));
            AttributesInfoCache[fileID] = attributesInfo;
        }

        #endregion attributes
    }
}
