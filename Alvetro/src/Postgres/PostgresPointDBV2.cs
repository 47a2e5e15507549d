/*
 * Stores point-cloud records in PostgreSQL as compressed blobs. Each blob is one row of pointsdata
 * with its bounding box, file names live in pointsnames, and per-file key/value strings live in
 * metadata. Writers pack a list of records with a packer built from the file's attribute
 * description, compress it and store it with its box. Readers select id/sourceid lists by file,
 * box or polygon and give them, with a BlobFetcher over this instance, to a BlobIterator. Database
 * triggers keep per-file blob and point counters in metadata in step with pointsdata. Attribute
 * descriptions are cached per file id.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.BasicStructure;
using NpgsqlTypes;
using Npgsql;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Points.DAL;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Globalization;
using Newtonsoft.Json;
using Alvetro.Common.SystemExtensions;

namespace Alvetro.Postgres
{
    /// <summary>
    /// A PointDB interface implemented with the postgresql database.
    /// </summary>
    public class PostgresPointDBV2 : IPointDB
    {
        /// <summary>
        /// Only used to derive tileSize.
        /// </summary>
        private readonly int cellSize;
        /// <summary>
        /// Edge length of the smallest box that the polygon search splits down to: cellSize shifted
        /// left by 6, that is cellSize * 64. For example, a cellSize of 100 gives a tileSize of
        /// 6400.
        /// </summary>
        private readonly int tileSize;
        /// <summary>
        /// Per-file attribute descriptions. GetAttributesInfo fills it, SetAttributesInfo
        /// overwrites an entry and DeleteAttributesInfo removes one.
        /// </summary>
        private ConcurrentDictionary<int, AttributesInfo> AttributesInfoCache { get; set; }
        /// <summary>
        /// These initial values are replaced by the constructor arguments.
        /// </summary>
        public readonly string dbName = "testdbpoint";
        public readonly string host = "localhost";
        public readonly string login = "postgres";
        public readonly string password = "test";
        /// <summary>
        /// Built once in the constructor; every operation opens and disposes its own connection
        /// from it.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// A single database connection is not thread safe.
        /// </summary>
        private readonly object _insertUpdateLock = new object();
        /// <summary>
        /// Passed to the blob packer factory on every pack and unpack, so the same revision must be
        /// used to read blobs that were written with it.
        /// </summary>
        public readonly int DBRevisionNumber;
        private IBlobPackerFactory blobPackerFactory;

        /// <summary>
        /// Order matters: the fields and the connection string are set first, because
        /// CreateDatabase, createTables and later queries read them. The cache is created last.
        /// </summary>
        public PostgresPointDBV2(IBlobPackerFactory blobPackerFactory, string name, int cellSize, string host, string login, string password, string dbName, int rev)
        {
            this.cellSize = cellSize;
            this.tileSize = this.cellSize << 6;
            this.host = host;
            this.login = login;
            this.password = password;
            this.dbName = dbName;
            this.DBRevisionNumber = rev;

            // Plain concatenation of the four values into an Npgsql key/value connection string.
            this.connectionString = "Host=" + this.host + ";Username=" + this.login + ";Password=" + this.password + ";Database=" + this.dbName;
            this.blobPackerFactory = blobPackerFactory;

            bool test = true;
            PostgresUtils.CreateDatabase(host, login, password, dbName, test);

            // Opening a connection makes an unreachable database throw here, before createTables
            // runs.
            using (NpgsqlConnection conn = new NpgsqlConnection(this.connectionString))
            {
                conn.Open();
                createTables();
            }

            AttributesInfoCache = new ConcurrentDictionary<int, AttributesInfo>();
        }

        /// <summary>
        /// Creates the schema and the triggers that keep the per-file counters. Each statement goes
        /// through ExecuteQuery separately, and its boolean result is not checked.
        /// </summary>
        private void createTables()
        {
            //points/beams tables, id is blobid, sourceid is fileid, bbx* means bounding box xmax, data is the block as byte array
            //pointsnames, beamsnames tables, id is fileid, name is file name
            //metadatakv table, sourceid is fileid, store per file meta data; key/value pairs of strings
            ExecuteQuery("CREATE TABLE pointsnames (id serial PRIMARY KEY, name varchar(20));");
            // The bounding box columns are doubles, although GetBoundingBox fills them from the
            // integer centimetre fields of the records. npoints is the record count of the blob
            // and feeds the counter triggers.
            ExecuteQuery("CREATE TABLE pointsdata (id serial PRIMARY KEY, bbxmin double precision, bbxmax double precision, bbymin double precision, bbymax double precision, bbzmin double precision, bbzmax double precision, sourceid int, npoints int, data bytea);");
            ExecuteQuery("CREATE INDEX pointsdata_sourceid ON pointsdata (sourceid);");
            // This gist index is on the same box(point(bbxmin, bbymin), point(bbxmax, bbymax))
            // expression that getBlobsInBoundingBox and IsIntersecting test with &&, so those
            // queries can use it.
            ExecuteQuery("CREATE INDEX pointsdata_boundingbox2d ON pointsdata USING gist (box(point(bbxmin, bbymin), point(bbxmax, bbymax)));");
            
            // metadata has no key or uniqueness constraint, which is why setMetaData deletes
            // before inserting. The triggers that follow seed npointsdata and npoints with '0'
            // when a name is inserted, add 1 and the blob's npoints on each blob insert, recompute
            // npoints as a SUM on update, subtract on delete, and drop both rows when the name is
            // deleted. For example, two blobs of 100 and 250 points give npointsdata '2' and
            // npoints '350'. Deleting the first leaves '1' and '250'.
            ExecuteQuery("CREATE TABLE metadata (sourceid int, key text, value text);");

            //when adding new files to points, update the metadata
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_rows_a() RETURNS trigger AS $_beams_rows_a$ "
                + "BEGIN "
                + "INSERT INTO metadata Values(NEW.id, 'npointsdata', '0'); "
                + "INSERT INTO metadata Values(NEW.id, 'npoints', '0'); "
                + "RETURN NULL;"
                + "END; $_beams_rows_a$ LANGUAGE plpgsql;"
                + "CREATE TRIGGER _beams_rows_a AFTER INSERT ON pointsnames FOR EACH ROW EXECUTE PROCEDURE _beams_rows_a();");

            //when removing files from points, update the metadata
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_rows_d() RETURNS trigger AS $_beams_rows_d$ "
                + "BEGIN "
                + "DELETE FROM metadata where sourceid=OLD.id AND key='npointsdata'; "
                + "DELETE FROM metadata where sourceid=OLD.id AND key='npoints'; "
                + "RETURN NULL;"
                + "END; $_beams_rows_d$ LANGUAGE plpgsql;"
                + "CREATE TRIGGER _beams_rows_d AFTER DELETE ON pointsnames FOR EACH ROW EXECUTE PROCEDURE _beams_rows_d();");

            //when adding new blobs to pointsdata, update the metadata
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_add_trigger() RETURNS trigger AS $_beams_add_trigger$ "
                + "BEGIN "
                + "UPDATE metadata SET value=(value::int + 1)::text WHERE sourceid=NEW.sourceid AND key='npointsdata'; "
                + "UPDATE metadata SET value=(value::int + NEW.npoints)::text WHERE sourceid=NEW.sourceid AND key='npoints'; "
                + "RETURN NULL;"
                + "END; $_beams_add_trigger$ LANGUAGE plpgsql;"
                + "CREATE TRIGGER _beams_add_trigger AFTER INSERT ON pointsdata FOR EACH ROW EXECUTE PROCEDURE _beams_add_trigger();");

            //when updating blobs in pointsdata, update the metadata
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_update_trigger() RETURNS trigger AS $_beams_update_trigger$ "
                + "BEGIN "
                + "UPDATE metadata SET value=(SELECT SUM(npoints) FROM pointsdata WHERE sourceid=NEW.sourceid) WHERE sourceid=NEW.sourceid AND key='npoints';"
                + "RETURN NULL;"
                + "END; $_beams_update_trigger$ LANGUAGE plpgsql;"
                + "CREATE TRIGGER _beams_update_trigger AFTER UPDATE ON pointsdata FOR EACH ROW EXECUTE PROCEDURE _beams_update_trigger();");

            //when removing blobs from pointsdata, update the metadata
            ExecuteQuery("CREATE OR REPLACE FUNCTION _beams_del_trigger() RETURNS trigger AS $_beams_del_trigger$ "
                + "BEGIN "
                + "UPDATE metadata SET value=(value::int - 1)::text WHERE sourceid=OLD.sourceid AND key='npointsdata'; "
                + "UPDATE metadata SET value=(value::int - OLD.npoints)::text WHERE sourceid=OLD.sourceid AND key='npoints'; "
                + "RETURN NULL;"
                + "END; $_beams_del_trigger$ LANGUAGE plpgsql;"
                + "CREATE TRIGGER _beams_del_trigger AFTER DELETE ON pointsdata FOR EACH ROW EXECUTE PROCEDURE _beams_del_trigger();");
        }

        /// <summary>
        /// Every caller in this class discards the returned flag.
        /// </summary>
        private bool ExecuteQuery(string query)
        {
            return PostgresUtils.ExecuteQuery(query, connectionString);
        }

        #region Insert/update

        /// <summary>
        /// Rewrites existing blobs in place. The records are grouped by blobID, and each group
        /// replaces the whole content, box and npoints of that blob. A group must therefore hold
        /// every point the blob should keep. Points missing from the group are dropped from the
        /// blob.
        /// </summary>
        public void update(List<DatabaseRecord> sourcePoints)
        {
            lock (_insertUpdateLock)
            {
                List<List<DatabaseRecord>> sortedbyblobid = sourcePoints.GroupByAttribute(o => o.blobID);
                foreach (List<DatabaseRecord> points in sortedbyblobid)
                {
                    // The first record of the group supplies both the row id to update and the
                    // file whose attributes drive the packing.
                    int blobid = points[0].blobID;
                    int fileID = points[0].sourceID;
                    var blobPacker = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID));
                    // The box is recomputed from the new points, so the stored box follows the new
                    // content.
                    BoundingBox bb = GetBoundingBox(points);
                    byte[] data = blobPacker.points2blob(points, points.Count);
                    data = CompressionTool.CompressByteArray(data);

                    using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
                    {
                        conn.Open();
                        // Update data
                        NpgsqlCommand cmd = new NpgsqlCommand("UPDATE pointsdata SET bbxmin=@bbxmin, bbxmax=@bbxmax, bbymin=@bbymin, bbymax=@bbymax, bbzmin=@bbzmin, bbzmax=@bbzmax, npoints=@npoints, data=@data WHERE id=@blobid;", conn);
                        cmd.Parameters.Add("@bbxmin", NpgsqlDbType.Double).Value = bb.xmin;
                        cmd.Parameters.Add("@bbxmax", NpgsqlDbType.Double).Value = bb.xmax;
                        cmd.Parameters.Add("@bbymin", NpgsqlDbType.Double).Value = bb.ymin;
                        cmd.Parameters.Add("@bbymax", NpgsqlDbType.Double).Value = bb.ymax;
                        cmd.Parameters.Add("@bbzmin", NpgsqlDbType.Double).Value = bb.zmin;
                        cmd.Parameters.Add("@bbzmax", NpgsqlDbType.Double).Value = bb.zmax;
                        cmd.Parameters.Add("@npoints", NpgsqlDbType.Integer).Value = points.Count;
                        cmd.Parameters.Add(new NpgsqlParameter { ParameterName = "@data", Value = data, Size = data.Length, NpgsqlDbType = NpgsqlDbType.Bytea });
                        cmd.Parameters.Add("@blobid", NpgsqlDbType.Integer).Value = blobid;
                        cmd.ExecuteNonQuery();
                    }
                }
            } //lock insert transaction
        }
        /// <summary>
        /// Packs, compresses and stores the points as one new blob of fileID, and returns the id
        /// the database assigned to it. The insert trigger adds 1 to npointsdata and points.Count
        /// to npoints for that file.
        /// </summary>
        public uint insert(int fileID, List<DatabaseRecord> points)
        {
            lock (_insertUpdateLock)
            {
                // The box is taken from the uncompressed records before packing. For an empty
                // list, see GetBoundingBox.
                BoundingBox bb = GetBoundingBox(points);
                var blobPacker = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID));
                uint retVal = 0;
                using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
                {
                    byte[] data = blobPacker.points2blob(points, points.Count);
                    data = CompressionTool.CompressByteArray(data);
                    conn.Open();
                    NpgsqlCommand cmd = new NpgsqlCommand("INSERT INTO pointsdata (bbxmin, bbxmax, bbymin, bbymax, bbzmin, bbzmax, sourceid, npoints, data) VALUES (@bbxmin, @bbxmax, @bbymin, @bbymax, @bbzmin, @bbzmax, @sourceid, @npoints, @data) RETURNING id;", conn);
                    cmd.Parameters.Add("@bbxmin", NpgsqlDbType.Double).Value = bb.xmin;
                    cmd.Parameters.Add("@bbxmax", NpgsqlDbType.Double).Value = bb.xmax;
                    cmd.Parameters.Add("@bbymin", NpgsqlDbType.Double).Value = bb.ymin;
                    cmd.Parameters.Add("@bbymax", NpgsqlDbType.Double).Value = bb.ymax;
                    cmd.Parameters.Add("@bbzmin", NpgsqlDbType.Double).Value = bb.zmin;
                    cmd.Parameters.Add("@bbzmax", NpgsqlDbType.Double).Value = bb.zmax;
                    cmd.Parameters.Add("@sourceid", NpgsqlDbType.Integer).Value = fileID;
                    cmd.Parameters.Add("@npoints", NpgsqlDbType.Integer).Value = points.Count;
                    cmd.Parameters.Add(new NpgsqlParameter { ParameterName = "@data", Value = data, NpgsqlDbType = NpgsqlDbType.Bytea });
                    // Stays 0 if RETURNING yields no row, so a return value of 0 means no id was
                    // read.
                    int id = 0;
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only the first returned row is needed, because RETURNING id gives
                            // one row per inserted row.
                            id = int.Parse(reader[0].ToString());
                            break;
                        }
                    }
                    retVal = (uint)id;
                }
                return retVal;
            } //insert lock
        }
        #endregion

        /// <summary>
        /// Scans the records once, keeping the minimum and maximum of the E, N and Depth centimetre
        /// values. For example, E values 100 and 250, N 40 and 40, and Depth -5 and 3 give x
        /// 100..250, y 40..40 and z -5..3.
        /// </summary>
        private BoundingBox GetBoundingBox(in List<DatabaseRecord> points)
        {
            BoundingBox bb = new BoundingBox();
            // The starting values are the long extremes, so the first record sets all six bounds.
            // An empty list keeps min at MaxValue and max at MinValue.
            bb.xmin = long.MaxValue;
            bb.xmax = long.MinValue;
            bb.ymin = long.MaxValue;
            bb.ymax = long.MinValue;
            bb.zmin = long.MaxValue;
            bb.zmax = long.MinValue;
            foreach (DatabaseRecord rec in points)
            {
                if (rec.E_cm_asInteger < bb.xmin) bb.xmin = rec.E_cm_asInteger;
                if (rec.E_cm_asInteger > bb.xmax) bb.xmax = rec.E_cm_asInteger;
                if (rec.N_cm_asInteger < bb.ymin) bb.ymin = rec.N_cm_asInteger;
                if (rec.N_cm_asInteger > bb.ymax) bb.ymax = rec.N_cm_asInteger;
                if (rec.Depth_cm_asInteger < bb.zmin) bb.zmin = rec.Depth_cm_asInteger;
                if (rec.Depth_cm_asInteger > bb.zmax) bb.zmax = rec.Depth_cm_asInteger;
            }
            return bb;
        }
        
        /// <summary>
        /// From a stored blob, null on failure. Puts the IDs in the points from the blob ID and file ID
        /// </summary>
        /// <param name="blobid">the blob</param>
        /// <returns>the collection of beams and their points</returns>
        public List<DatabaseRecord> loadblob(int blobid)
        {
            // Stays null when no row has the given id.
            List<DatabaseRecord> retBlockPoints = null;

            // The id is formatted straight into the SQL text.
            string query = String.Format("SELECT sourceid, data FROM pointsdata WHERE id={0}", blobid);
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;

                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The bytea column is copied through a stream into a byte array. It is
                        // then decompressed, which reverses the CompressByteArray step in insert
                        // and update.
                        MemoryStream ms = new MemoryStream();
                        using (Stream output = reader.GetStream(1))
                            output.CopyTo(ms);
                        byte[] data = ms.ToArray();
                        data = CompressionTool.DecompressByteArray(data);

                        int fileID = reader.GetInt32(0);
                        // Unpacking uses the attributes of the file that owns the blob, read from
                        // the same row. The resulting records are tagged with that file id and the
                        // blob id.
                        retBlockPoints = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).blob2points(data, fileID, blobid);
                    }
                }
            }

            return retBlockPoints;
        }
        
        //cb called with a double between 0 and 1
        public void doOptimize(progressCallback cb)
        {
            // Recomputes the bounding box of every stored blob from its unpacked points, and
            // rewrites the stored box only where it differs.
            int totalCount;
            // The total for progress is the sum of the per-file npointsdata counters kept by the
            // triggers. If that query fails, nothing is done.
            if (!PostgresUtils.TryGetFirstRowInt32FromQuery("SELECT SUM(value::int)::int FROM metadata WHERE key='npointsdata'", out totalCount, connectionString))
            {
                return;
            }

            int currentCount = 0;
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT id, data, bbxmin, bbxmax, bbymin, bbymax, bbzmin, bbzmax, sourceid FROM pointsdata";
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Progress is reported before each blob is handled, so four blobs give 0,
                        // 0.25, 0.5 and 0.75.
                        cb((double)currentCount++ / (double)totalCount, null);
                        int blobid = reader.GetInt32(0);
                        MemoryStream ms = new MemoryStream();
                        using (Stream output = reader.GetStream(1))
                            output.CopyTo(ms);
                        byte[] data = ms.ToArray();
                        data = CompressionTool.DecompressByteArray(data);
                        // Every blob is unpacked with the attributes of its own file and tagged
                        // with that file id. Only the coordinates are used
                        // afterwards, to rebuild the bounding box.
                        int fileID = reader.GetInt32(8);
                        List<DatabaseRecord> points = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).blob2points(data, fileID, blobid);
                        //check bounding box in the database
                        long oldxmin, oldxmax, oldymin, oldymax, oldzmin, oldzmax;
                        int isOk = 1;
                        // The stored doubles are truncated to long so that they compare with the
                        // integer centimetre bounds from GetBoundingBox.
                        oldxmin = (long)reader.GetDouble(2);
                        oldxmax = (long)reader.GetDouble(3);
                        oldymin = (long)reader.GetDouble(4);
                        oldymax = (long)reader.GetDouble(5);
                        oldzmin = (long)reader.GetDouble(6);
                        oldzmax = (long)reader.GetDouble(7);
                        BoundingBox bb = GetBoundingBox(points);
                        // isOk is ANDed across all six comparisons, so a single differing bound
                        // triggers the rewrite.
                        isOk &= oldxmin == bb.xmin ? 1 : 0;
                        isOk &= oldxmax == bb.xmax ? 1 : 0;
                        isOk &= oldymin == bb.ymin ? 1 : 0;
                        isOk &= oldymax == bb.ymax ? 1 : 0;
                        isOk &= oldzmin == bb.zmin ? 1 : 0;
                        isOk &= oldzmax == bb.zmax ? 1 : 0;
                        if (isOk == 0)
                        {
                            // The new bounds are written as literal numbers into the SQL text.
                            // This UPDATE also fires the update trigger, which recomputes the
                            // file's npoints.
                            string setQuery = "UPDATE pointsdata SET " +
                                String.Format("bbxmin={0}, ", bb.xmin) +
                                String.Format("bbxmax={0}, ", bb.xmax) +
                                String.Format("bbymin={0}, ", bb.ymin) +
                                String.Format("bbymax={0}, ", bb.ymax) +
                                String.Format("bbzmin={0}, ", bb.zmin) +
                                String.Format("bbzmax={0} ", bb.zmax);
                            setQuery += String.Format("WHERE id={0}", blobid);
                            // This runs through ExecuteQuery on a separate connection while the
                            // reader stays open on conn.
                            ExecuteQuery(setQuery);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// For each file the order is: blobs first, so the delete trigger adjusts the counters;
        /// then the name, whose trigger drops the counter rows; then any metadata left, such as the
        /// bounds and AttributesInfo. An empty id array returns at once.
        /// </summary>
        public void removeBeamFiles(progressCallback cb, int[] ids)
        {
            if (ids.Length < 1)
                return;
            foreach (int fileID in ids)
            {
                ExecuteQuery(String.Format("DELETE FROM pointsdata WHERE sourceid={0}", fileID));
                ExecuteQuery(String.Format("DELETE FROM pointsnames WHERE id={0}", fileID));
                ExecuteQuery(String.Format("DELETE FROM metadata WHERE sourceid={0}", fileID));
            }
        }
        
        #region loading
        public IEnumerable<List<DatabaseRecord>> iteratePoints(progressCallback cb)
        {
            // Selects every blob with no point filter.
            return new BlobIterator(PostgresUtils.readBlockCollection("SELECT id, sourceid FROM pointsdata", connectionString), new BlobFetcher(this), null, cb);
        }
        /// <summary>
        /// Iterates all the bins in the containing all the files.
        /// </summary>
        /// <param name="pointSourceIDs">the point cloud files to iterate, or null  iterate all the file IDs.</param>
        /// <param name="cb">the progress callback</param>
        /// <returns></returns>
        public IEnumerable<List<DatabaseRecord>> iteratePoints(int[] pointSourceIDs, progressCallback cb)
        {
            // A null array means every file. Otherwise one query runs per file id, and the results
            // are appended in the order of the array.
            if (pointSourceIDs == null)
            {
                return iteratePoints(cb);
            }
            else
            {
                BlobList blockIDs = new BlobList();
                foreach (var id in pointSourceIDs)
                {
                    blockIDs.AddRange(PostgresUtils.readBlockCollection(string.Format("SELECT id, sourceid FROM pointsdata WHERE sourceid={0}", id), connectionString));
                }
                return new BlobIterator(blockIDs, new BlobFetcher(this), null, cb);
            }

        }
        /// <summary>
        /// The box query selects candidate blobs whose stored 2D box overlaps bb, and the point
        /// filter then trims individual points. includePointsOnMaxEdge chooses between the
        /// inclusive and the exclusive box filter.
        /// </summary>
        public IEnumerable<List<DatabaseRecord>> iteratePointsInBox(EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge = true)
        {
            var blobIDs = getBlobsInBoundingBox(bb);
            var pointFilter = createBoxFilter(bb, includePointsOnMaxEdge);
            return iteratePoints(blobIDs, pointFilter, cb);
        }

        /// <summary>
        /// true keeps points lying on the maximum edges of the box; false gives
        /// BoundingBoxFilterExclusive.
        /// </summary>
        private static PointFilter createBoxFilter(EBoundingBox bb, bool includePointsOnMaxEdge)
        {
            if (includePointsOnMaxEdge)
            {
                return new BoundingBoxFilter(bb);
            }

            return new BoundingBoxFilterExclusive(bb);
        }

        /// <summary>
        /// Tiles are gathered by the quad recursion in CollectTiles, then each point is tested
        /// against the polygon itself.
        /// </summary>
        public IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(EPolygon2D polygon, progressCallback cb)
        {
            var tiles = new BlobList();
            GetTilesInBoundary(polygon, tiles);

            var pointFilter = createPolygonFilter(polygon);
            return iteratePoints(tiles, pointFilter, cb);
        }

        private void GetTilesInBoundary(EPolygon2D boundary, BlobList bl)
        {
            // CalculateQuadRootBox gives the starting box for the quad recursion from the polygon
            // and tileSize.
            EBoundingBox qRootBox = EBoundingBox.CalculateQuadRootBox(boundary, tileSize);
            CollectTiles(boundary, qRootBox, bl);
            // A blob whose box crosses a quad boundary overlaps several leaf boxes and is returned
            // by each of those queries, so duplicates are removed once at the end.
            bl.removeDuplicate();
        }

        /// <summary>
        /// Asks the database whether any stored blob box overlaps bb in 2D. This lets CollectTiles
        /// skip subdividing areas that hold no data.
        /// </summary>
        private bool IsIntersecting(EBoundingBox bb)
        {
            bool exists;
            // The result of GetFirstRowBoolFromQuery is ignored, so exists is whatever that call
            // leaves in it.
            PostgresUtils.GetFirstRowBoolFromQuery(string.Format("SELECT EXISTS(SELECT 1 FROM pointsdata WHERE (box(point(bbxmin, bbymin), point(bbxmax, bbymax)) && " +
                "box(point({0}, {1}), point({2}, {3}))))", bb.xmin, bb.ymin, bb.xmax, bb.ymax), out exists, connectionString);
            return exists;
        }

        /// <summary>
        /// Collect all blob IDs within the boundary.
        /// </summary>
        /// <param name="boundary">has smaller bounding box than bb</param>
        /// <param name="bb">quad aligned bounding box</param>
        /// <param name="bl">output set of blobs </param>
        private void CollectTiles(EPolygon2D boundary, EBoundingBox bb, BlobList bl)
        {
            // The polygon is classified against this box. If the box is outside, nothing is added.
            // If it is inside, every overlapping blob is added. If it is crossed by the polygon
            // and holds data, the box is split into four quads until a box's dx equals tileSize.
            EPolygon2D.ClipCodes clipCode = boundary.calculateClipCode(bb);
            switch (clipCode)
            {
                case EPolygon2D.ClipCodes.BoxOusidePolygon:
                    {
                        // The boundary is outside this bounding box.
                        break;
                    }
                case EPolygon2D.ClipCodes.BoxInsidePolygon:
                    {
                        bl.AddRange(getBlobsInBoundingBox(bb)); // All good, all are completely within.
                        break;
                    }
                case EPolygon2D.ClipCodes.BoxIntersecting:
                default:
                    {
                        if (IsIntersecting(bb))
                        {
                            // The recursion stops only when dx equals tileSize exactly. For
                            // example, a root box four tiles wide goes 4 to 2 to 1 tile across.
                            if (bb.dx == tileSize) // Can't split anymore
                            {
                                bl.AddRange(getBlobsInBoundingBox(bb));
                                break;
                            }
                            CollectTiles(boundary, bb.GetQuad(0), bl);
                            CollectTiles(boundary, bb.GetQuad(1), bl);
                            CollectTiles(boundary, bb.GetQuad(2), bl);
                            CollectTiles(boundary, bb.GetQuad(3), bl);
                        }
                        // Bounding boxes are divided into areas, so no duplicates. Don't add the bb itself, since it might not match the tile at all (but be part of it).
                        break;
                    }
            }
        }

        /// <summary>
        /// Points are kept or dropped by PolygonFilter. The coarse tile selection only limits which
        /// blobs get loaded.
        /// </summary>
        private static PointFilter createPolygonFilter(EPolygon2D polygon)
        {
            PointFilter pointFilter = new PolygonFilter(polygon);
            return pointFilter;
        }
        #endregion

        #region attributes
        /// <summary>
        /// Returns the id/sourceid pairs of blobs whose 2D box overlaps bb. With &amp;&amp;, boxes
        /// that only share an edge or a corner also count as overlapping.
        /// </summary>
        private BlobList getBlobsInBoundingBox(EBoundingBox bb)
        {
            return PostgresUtils.readBlockCollection("SELECT id, sourceid FROM pointsdata WHERE (box(point(bbxmin, bbymin), point(bbxmax, bbymax)) && " +
                        String.Format("box(point({0}, {1}), point({2}, {3})))", bb.xmin, bb.ymin, bb.xmax, bb.ymax), connectionString);
        }
        /// <summary>
        /// Clears both the cached copy and the stored row, so the next GetAttributesInfo reads
        /// metadata again and falls back to a default AttributesInfo.
        /// </summary>
        private void DeleteAttributesInfo(int fileID)
        {
            AttributesInfo _;
            AttributesInfoCache.TryRemove(fileID, out _);
            ExecuteQuery("DELETE FROM metadata WHERE sourceid=" + fileID + " AND key='AttributesInfo';");
        }
        /// <summary>
        /// Deletes the file's blobs, whose trigger adjusts the counters, and its attribute
        /// description. The name row and the other metadata keys stay.
        /// </summary>
        public void deleteRawPoints(int fileID)
        {
            ExecuteQuery("DELETE FROM pointsdata WHERE sourceid=" + fileID + ";");
            DeleteAttributesInfo(fileID);
        }

        /// <summary>
        /// Returns the existing id for the name, or creates one when create is true. The result is
        /// -1 for a null or empty name, for an unknown name with create false, or when the insert
        /// fails. An example of failure is a name longer than the varchar(20) column.
        /// </summary>
        public int getFileID(string fileName, bool create = true)
        {
            if (string.IsNullOrEmpty(fileName))
                return -1;
            int test;
            if (getFirstRowInt32WithName("SELECT id FROM pointsnames WHERE name=@name;", fileName, out test))
                return test;
            if (!create)
                return -1;
            int ret;
            // Inserting a name fires _beams_rows_a, which seeds the file's npointsdata and npoints
            // counters with '0'.
            if (!getFirstRowInt32WithName("INSERT INTO pointsnames (name) VALUES (@name) RETURNING id;", fileName, out ret))
                return -1;
            return ret;
        }

        private bool getFirstRowInt32WithName(string query, string name, out int value)
        {
            value = 0;
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
                {
                    conn.Open();
                    NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                    cmd.Parameters.Add("@name", NpgsqlDbType.Varchar).Value = name;
                    object result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                        return false;
                    value = Convert.ToInt32(result, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (NpgsqlException)
            {
                return false;
            }
        }

        public void updateFileName(int fileID, string fileName)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand("UPDATE pointsnames SET name=@name WHERE id=@id;", conn);
                cmd.Parameters.Add("@name", NpgsqlDbType.Varchar).Value = fileName;
                cmd.Parameters.Add("@id", NpgsqlDbType.Integer).Value = fileID;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads ids from pointsdata, so only files that hold at least one blob are listed. A name
        /// registered without blobs does not appear.
        /// </summary>
        public List<int> getAllBeamDataFileIds()
        {
            List<int> ret = new List<int>();
            string query = "SELECT DISTINCT sourceid FROM pointsdata";
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                NpgsqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;

                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int fileId = reader.GetInt32(0);
                        ret.Add(fileId);
                    }
                }
            }

            return ret;
        }

        // A catch and suppress which doesn't use exceptions for normal runtime functionality.
        private string getMetaData(int sourceID, string key)
        {
            // Any exception is turned into null. The numeric getters then report it as false
            // through TryParse, which fails on null. The key is formatted into the SQL text.
            string queryResult = null;
            try
            {
                queryResult = PostgresUtils.GetFirstRowStringFromQuery($"SELECT value FROM metadata WHERE sourceid={sourceID} AND key='{key}'", connectionString);
            }
            catch (Exception)
            {
                queryResult = null;
            }

            return queryResult;
        }

        /// <summary>
        /// Metadata rows are not unique, so the old rows for the key are deleted before the new one
        /// is inserted. Both steps use one connection without a transaction. A null value is stored
        /// as SQL NULL. The result is false if Npgsql throws, and the setters below ignore it.
        /// </summary>
        private bool setMetaData(int sourceID, string key, string value)
        {
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
                {
                    conn.Open();
                    NpgsqlCommand deleteCmd = new NpgsqlCommand("DELETE FROM metadata WHERE sourceid=@sourceid and key=@key", conn);
                    deleteCmd.Parameters.Add("@sourceid", NpgsqlDbType.Integer).Value = sourceID;
                    deleteCmd.Parameters.Add("@key", NpgsqlDbType.Text).Value = key;
                    deleteCmd.ExecuteNonQuery();

                    NpgsqlCommand insertCmd = new NpgsqlCommand("INSERT INTO metadata VALUES(@sourceid, @key, @value);", conn);
                    insertCmd.Parameters.Add("@sourceid", NpgsqlDbType.Integer).Value = sourceID;
                    insertCmd.Parameters.Add("@key", NpgsqlDbType.Text).Value = key;
                    insertCmd.Parameters.Add("@value", NpgsqlDbType.Text).Value = (object)value ?? DBNull.Value;
                    insertCmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (NpgsqlException)
            {
                return false;
            }
        }

        public bool getNbPoints(int fileID, out int value)
        {
            // npoints is the counter maintained by the pointsdata triggers.
            return int.TryParse(getMetaData(fileID, "npoints"), out value);
        }

        public bool getZMax(int fileID, out double value)
        {
            // Parsed with the invariant culture, matching the formatting in setZMax, so for
            // example "12.5" reads back as 12.5 in any locale.
            return Double.TryParse(getMetaData(fileID, "zmax"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public void setZMax(int fileID, double value)
        {
            // Written with the invariant culture, so 12.5 is always stored as "12.5" and never
            // with a locale decimal comma.
            setMetaData(fileID, "zmax", value.ToString(CultureInfo.InvariantCulture));
        }

        public bool getZMin(int fileID, out double value)
        {
            return Double.TryParse(getMetaData(fileID, "zmin"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public void setZMin(int fileID, double value)
        {
            setMetaData(fileID, "zmin", value.ToString(CultureInfo.InvariantCulture));
        }

        public bool getEMin(int fileID, out double value)
        {
            return Double.TryParse(getMetaData(fileID, "emin"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public void setEMin(int fileID, double value)
        {
            setMetaData(fileID, "emin", value.ToString(CultureInfo.InvariantCulture));
        }

        public bool getEMax(int fileID, out double value)
        {
            return Double.TryParse(getMetaData(fileID, "emax"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public void setEMax(int fileID, double value)
        {
            setMetaData(fileID, "emax", value.ToString(CultureInfo.InvariantCulture));
        }

        public bool getNMin(int fileID, out double value)
        {
            return Double.TryParse(getMetaData(fileID, "nmin"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public void setNMin(int fileID, double value)
        {
            setMetaData(fileID, "nmin", value.ToString(CultureInfo.InvariantCulture));
        }

        public bool getNMax(int fileID, out double value)
        {
            return Double.TryParse(getMetaData(fileID, "nmax"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public void setNMax(int fileID, double value)
        {
            setMetaData(fileID, "nmax", value.ToString(CultureInfo.InvariantCulture));
        }

        public string getFileName(int fileID)
        {
            // Returns null when no name row exists for the id.
            if (PostgresUtils.TryGetFirstRowStringFromQuery("SELECT name FROM pointsnames WHERE id=" + fileID, out string fileName, connectionString))
            {
                return fileName;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region iterator implementation
        /// <summary>
        /// Builds an iterator over the given blobs with the point filter f. The callback argument
        /// to BlobIterator is null.
        /// </summary>
        private IEnumerable<List<DatabaseRecord>> iteratePoints(BlobList blockIDs, PointFilter f, progressCallback cb)
        {
            return new BlobIterator(blockIDs, new BlobFetcher(this), f, null);
        }

        /// <summary>
        /// Every method opens and disposes its own connection, so this class holds no connection to
        /// close.
        /// </summary>
        public void closeConnection()
        {
        }

        /// <summary>
        /// Each inner list becomes one blob through insert, which takes the lock per blob. The
        /// returned ids are discarded.
        /// </summary>
        public void BatchInsert(int fileID, List<List<DatabaseRecord>> points)
        {
            for (int i = 0; i < points.Count; i++)
            {
                insert(fileID, points[i]);
            }
        }

        /// <summary>
        /// Reads the top-level "Version" property of the JSON. A missing property or a value that
        /// is not a number throws, which GetAttributesInfo catches.
        /// </summary>
        private static int GetVersion(string json)
        {
            return (int)JObject.Parse(json)["Version"];
        }

        /// <summary>
        /// A cached entry is returned directly. Otherwise the AttributesInfo metadata is read. A
        /// missing value, an unknown version or any exception all give a default AttributesInfo,
        /// and an exception is also logged. Whatever is produced is cached, so a failed read is not
        /// retried until SetAttributesInfo or DeleteAttributesInfo changes the entry.
        /// </summary>
        public AttributesInfo GetAttributesInfo(int fileID)
        {
            AttributesInfo ret;
            if (AttributesInfoCache.TryGetValue(fileID, out ret)) return ret;

            try
            {
                string dtoJson = getMetaData(fileID, "AttributesInfo");
                if (dtoJson == null)
                {
                    ret = new AttributesInfo(); // Data probably normal but historically created without AttributesInfo.
                }
                else
                {
                    int version = GetVersion(dtoJson);
                    // Only Version_1 JSON is deserialized into attributes.
                    if (version == AttributesInfo.Version_1)
                    {
                        var dto = JsonConvert.DeserializeObject<AttributesInfoDTO>(dtoJson);
                        ret = EAttribute.CreateFromDTO(dto.Attributes);
                    }
                    else
                    {
                        // Old databases, will be updated to the new format in a migration script.
                        ret = new AttributesInfo();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.logError("E3493", $"Deserialize AttributesInfo. {ex.Message}");
                ret = new AttributesInfo(); // Gives a basic attribute set for the point cloud. Better than nothing.
            }

            // The cache is filled on every path out of the try, including the fallbacks.
            AttributesInfoCache[fileID] = ret;
            return ret;
        }

        /// <summary>
        /// Stores the description as Version_1 JSON under the AttributesInfo key, replacing any
        /// earlier row. The cache then holds the given object, so the next GetAttributesInfo
        /// returns it without a query.
        /// </summary>
        public void SetAttributesInfo(int fileID, AttributesInfo attributesInfo)
        {
            var dto = new AttributesInfoDTO
            {
                Version = AttributesInfo.Version_1,
                Attributes = EAttribute.ConvertToDTO(attributesInfo)
            };
            var json = JsonConvert.SerializeObject(dto);
            setMetaData(fileID, "AttributesInfo", json);
            AttributesInfoCache[fileID] = attributesInfo;
        }
        #endregion
    }
}
