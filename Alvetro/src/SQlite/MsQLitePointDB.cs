/*
 * Stores point records in SQLite as packed blobs in a BeamData table. Each row carries a file id,
 * a point count and the Z-order range zlow..zhigh of its points, so box, polygon and range
 * searches only need the rows whose range overlaps the query. Every pack and unpack goes through a
 * packer from the factory, built from the revision number and the file's attribute layout;
 * GetAttributesInfo loads that layout from the Settings table and caches it. File names live in a
 * filenames table, and per-file values live in Settings rows addressed by (x, y, z, key).
 * MSQLiteUtils wraps command execution on the one shared connection, which separate lock objects
 * partly serialize.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.MGeometry;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Alvetro.SQlite
{
	/// <summary>
	/// Has no Open or Dispose call of its own: the connection given to the constructor is used as
	/// it is by every method.
	/// </summary>
	public class MSQLitePointDB : IZOrderPointDB
	{
		/// <summary>
		/// Attribute layouts keyed by file id. An entry is filled by GetAttributesInfo, replaced by
		/// SetAttributesInfo and dropped by DeleteAttributesInfo.
		/// </summary>
		private ConcurrentDictionary<int, AttributesInfo> AttributesInfoCache { get; set; }
		/// <summary>
		/// Passed to every CreateBlobPacker call, so blobs are packed and unpacked under the same
		/// revision.
		/// </summary>
		private readonly int DBRevisionNumber;
		/// <summary>
		/// Grid cell size for every Z-order computation here; blobs written with one value and
		/// searched with another would have ranges that do not match.
		/// </summary>
		private readonly int cellSize;
		/// <summary>
		/// Used only as the lock in loadblob.
		/// </summary>
		private readonly object selectStmt;
		private readonly SqliteConnection connection;
		private IBlobPackerFactory blobPackerFactory;

		public MSQLitePointDB(IBlobPackerFactory blobPackerFactory, int DBRevisionNumber, string name, SqliteConnection connection, int rev, int cellSize)
		{
			this.DBRevisionNumber = DBRevisionNumber;
			selectStmt = new object();
			this.connection = connection;
			this.cellSize = cellSize;
			AttributesInfoCache = new ConcurrentDictionary<int, AttributesInfo>();
			this.blobPackerFactory = blobPackerFactory;
		}

		/// <summary>
		/// Held by MonitorLockDB until MonitorUnLockDB releases it; Monitor.Exit must run on the
		/// thread that entered.
		/// </summary>
		private readonly object dbLock = new object();
		/// <summary>
		/// getSetting and setSetting take different locks, so each lock only orders calls of its
		/// own method.
		/// </summary>
		private readonly object getSettingLock = new object();
		private readonly object setSettingLock = new object();
		private readonly object _insertUpdateLock = new object();

		/// <summary>
		/// Rewrites existing blobs in place. Records are grouped by blobID, and each group becomes
		/// the new content of that row with a freshly computed Z range and count.
		/// </summary>
		public void update(List<DatabaseRecord> sourcePoints)
		{
			lock (_insertUpdateLock)
			{
				foreach (List<DatabaseRecord> group in sourcePoints.GroupByAttribute(o => o.blobID))
				{
					List<DatabaseRecord> points = group;
					// The first record of a group supplies both the row id and the source file
					// whose attribute layout packs the whole group.
					int blobid = points[0].blobID;
					int fileid = points[0].sourceID;

					byte[] blob = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileid)).points2blob(points, points.Count);
					long zlow = 0, zhigh = 0;
					// The Z range is computed after packing; getZOrder only reads the list.
					ZOrderUtils.getZOrder(points, cellSize, out zlow, out zhigh);

					SqliteCommand sql = new SqliteCommand(
							@"UPDATE BeamData SET zlow=@zlow, zhigh=@zhigh, nbeams=@nbeams, data=@data WHERE id=@blobid;"
							, connection);

					sql.Parameters.Add("@zlow", SqliteType.Integer).Value = zlow;
					sql.Parameters.Add("@zhigh", SqliteType.Integer).Value = zhigh;
					sql.Parameters.Add("@nbeams", SqliteType.Integer).Value = points.Count;
					sql.Parameters.Add(new SqliteParameter() { ParameterName = "@data", Value = blob, Size = blob.Length, DbType = DbType.Binary });
					sql.Parameters.Add("@blobid", SqliteType.Integer).Value = blobid;

					sql.ExecuteNonQuery();
				}
			}
		}


		//INSERT
		public uint insert(int fileID, List<DatabaseRecord> points)
		{
			byte[] blob;
			// The last_insert_rowid read below happens while this lock is still held, so another
			// insert or update through this object cannot run between the INSERT and the id
			// lookup.
			lock (_insertUpdateLock)
			{
				blob = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).points2blob(points, points.Count);
				long zlow = 0, zhigh = 0;
				ZOrderUtils.getZOrder(points, cellSize, out zlow, out zhigh);

				SqliteCommand sql = new SqliteCommand(
						@"INSERT INTO BeamData (zlow, zhigh, nbeams, fileid, data) VALUES(@zlow,@zhigh,@nbeams,@fileid,@blob);"
						, connection);

				sql.Parameters.Add("@zlow", SqliteType.Integer).Value = zlow;
				sql.Parameters.Add("@zhigh", SqliteType.Integer).Value = zhigh;
				sql.Parameters.Add("@nbeams", SqliteType.Integer).Value = points.Count;
				sql.Parameters.Add("@fileid", SqliteType.Integer).Value = fileID;
				sql.Parameters.Add(new SqliteParameter() { ParameterName = "@blob", Value = blob, Size = blob.Length, DbType = DbType.Binary });

				sql.ExecuteNonQuery();
				// The rowid is per connection and comes back as a long; it is cast to uint as the
				// new blob id.
				return (uint)MSQLiteUtils.LastInsertId(connection);
			}
		}


		/// <summary>
		/// Returns null when no row has this id; otherwise the blob is copied out of the reader's
		/// stream and unpacked with its file's attribute layout.
		/// </summary>
		public List<DatabaseRecord> loadblob(int blobid)
		{
			List<DatabaseRecord> points = null;
			lock (selectStmt)
			{
				string query = string.Format("SELECT fileid, data FROM BeamData WHERE id={0}", blobid);
				var cmd = connection.CreateCommand();
				cmd.CommandText = query;

				using (var rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						MemoryStream ms = new MemoryStream();
						using (var s = rdr.GetStream(1))
						{
							s.CopyTo(ms);
						}
						byte[] blob = ms.ToArray();
						int fileID = rdr.GetInt32(0);
						points = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).blob2points(blob, fileID, blobid);
					}
				}
			}
			return points;
		}


		#region files
		/// <summary>
		/// Returns -1 for a null or empty name, or for an unknown name when create is false.
		/// Otherwise it returns the existing id, or inserts the name and returns the new rowid.
		/// </summary>
		public int getFileID(String fileName, bool create = true)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return -1;
			}

			int fileID = -1;

			if (MSQLiteUtils.GetFirstRowInt32FromQuery("SELECT id FROM filenames WHERE name=@name;", connection, out fileID, new SqliteParameter("@name", fileName)))
			{
				return fileID;
			}
			else if (!create)
			{
				return -1;
			}

			MSQLiteUtils.ExecuteQuery("INSERT INTO filenames (name) VALUES (@name);", connection, new SqliteParameter("@name", fileName));

			return (int)MSQLiteUtils.LastInsertId(connection);
		}

		/// <summary>
		/// Returns null both when the query fails and when no row has this id.
		/// </summary>
		public String getFileName(int fileID)
		{
			string result;
			if (MSQLiteUtils.TryGetFirstRowStringFromQuery("SELECT name FROM filenames WHERE id=" + fileID, out result, connection))
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Removes, for each id, first its blobs, then its name row, then its per-file Settings
		/// rows (x = id, y = 0, z = -1, the address that the min/max getters and setters use). An
		/// empty array does nothing.
		/// </summary>
		public void removeBeamFiles(progressCallback cb, int[] ids)
		{
			if (ids.Length < 1)
			{
				return;
			}

			foreach (int id in ids)
			{
				MSQLiteUtils.ExecuteQuery(string.Format("DELETE FROM BeamData WHERE fileid={0}", id), connection);
			}

			foreach (int id in ids)
			{
				MSQLiteUtils.ExecuteQuery(string.Format("DELETE FROM filenames WHERE id={0}", id), connection);
			}


			foreach (int id in ids)
			{
				MSQLiteUtils.ExecuteQuery(string.Format("DELETE FROM Settings WHERE x={0} AND y=0 AND z=-1", id), connection);
			}
		}
		#endregion files

		/// <summary>
		/// Repairs stored Z ranges inside an exclusive transaction. Each blob is unpacked, its
		/// first and last points are turned into Z-order values, and zlow/zhigh are rewritten when
		/// either differs. The expected total comes from summing the 'nbeamdata' settings of all
		/// files.
		/// </summary>
		public void doOptimize(progressCallback cb)
		{
			//lock the database
			int totalBeams;

			if (MSQLiteUtils.TryGetFirstRowInt32FromQuery("SELECT SUM(value) FROM Settings WHERE y=0 AND z=-1 AND key='nbeamdata'", out totalBeams, connection))
			{
				int beamCounter = 0;
				MonitorLockDB();
				var cmd = connection.CreateCommand();
				cmd.CommandText = "SELECT id, data, zlow, zhigh, fileid FROM BeamData";

				using (var rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						// Progress is reported before the counter moves, so with a total of 4 the
						// calls report 0, 0.25, 0.5 and 0.75.
						cb((double)beamCounter / totalBeams, null);
						beamCounter++;

						int blobid = rdr.GetInt32(0);

						MemoryStream ms = new MemoryStream();
						using (var s = rdr.GetStream(1))
						{
							s.CopyTo(ms);
						}
						byte[] blob = ms.ToArray();

						// Each blob is unpacked with the attribute layout of its own file.
						int fileID = rdr.GetInt32(4);
						List<DatabaseRecord> points = blobPackerFactory.CreateBlobPacker(DBRevisionNumber, GetAttributesInfo(fileID)).blob2points(blob, fileID, blobid);

						bool needsToBeUpdated = false;

						long zff = ZOrderUtils.zfromEN(points[0].E_cm_asInteger, points[0].N_cm_asInteger, cellSize);
						long zflow = rdr.GetInt64(2);

						if (zff != zflow)
						{
							needsToBeUpdated = true;
						}


						long zlf = ZOrderUtils.zfromEN(points[points.Count - 1].E_cm_asInteger, points[points.Count - 1].N_cm_asInteger, cellSize);
						long zlfhigh = rdr.GetInt64(3);

						if (zlf != zlfhigh)
						{
							needsToBeUpdated = true;
						}

						if (needsToBeUpdated)
						{
							MSQLiteUtils.ExecuteQuery(string.Format("UPDATE BeamData SET zlow={0}, zhigh={1} WHERE id={2}", zff, zlf, blobid), connection);
						}
					}
				}

				MonitorUnLockDB();
			}
		}

		/// <summary>
		/// Reads the id, file id and Z range of every row in one full scan.
		/// </summary>
		public BlobIndex readBlobIndex()
		{
			List<BlobList.ID> ids = new List<BlobList.ID>();

			var cmd = connection.CreateCommand();
			cmd.CommandText = "SELECT id,fileid,zlow,zhigh FROM BeamData";

			using (var rdr = cmd.ExecuteReader())
			{
				while (rdr.Read())
				{
					int blobid = rdr.GetInt32(0);
					int fileid = rdr.GetInt32(1);
					long zlow = rdr.GetInt64(2);
					long zhigh = rdr.GetInt64(3);

					ids.Add(new BlobList.ID(blobid, fileid, zlow, zhigh));
				}
			}

			return new BlobIndex(ids);
		}

		/// <summary>
		/// Overlap test for closed ranges: a blob spanning 10..20 matches the query 15..30 (10
		/// &lt;= 30 and 20 &gt;= 15) but not 21..30 (20 &gt;= 21 fails).
		/// </summary>
		public BlobList getBlobsInRange(long zl, long zh)
		{
			return MSQLiteUtils.readBlockCollection("SELECT id, fileid FROM BeamData WHERE zlow<=" + zh + " AND zhigh>=" + zl, connection);
		}

		public bool getNbPoints(int fileID, out int value)
		{
			// getSetting returns null for a missing key, and TryParse then fails, so false means
			// absent or unparsable.
			return int.TryParse(getSetting(fileID, 0, -1, "nbeams"), out value);
		}

		/// <summary>
		/// The cache entry goes first, so the next GetAttributesInfo reads the store again and
		/// falls back to a default layout once the row is gone.
		/// </summary>
		private void DeleteAttributesInfo(int fileID)
        {
			AttributesInfoCache.TryRemove(fileID, out var aa);
			MSQLiteUtils.ExecuteQuery("DELETE FROM settings WHERE x=" + fileID + " AND y=0 AND z=-2 AND key='AttributesInfo';", connection);
		}

		/// <summary>
		/// Deletes the file's blobs and its attribute layout; the name row and the z = -1 settings
		/// stay.
		/// </summary>
		public void deleteRawPoints(int fileID)
		{
			MSQLiteUtils.ExecuteQuery("DELETE FROM BeamData WHERE fileid=" + fileID + ";", connection);
			DeleteAttributesInfo(fileID);
		}

		public bool getZMax(int fileID, out double value)
		{
			// Every min/max value is stored as invariant-culture text, so "12.5" reads back the
			// same under any current culture.
			return double.TryParse(getSetting(fileID, 0, -1, "zmax"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public void setZMax(int fileID, double value)
		{
			setSetting(fileID, 0, -1, "zmax", value.ToString(CultureInfo.InvariantCulture));
		}

		public bool getZMin(int fileID, out double value)
		{
			return double.TryParse(getSetting(fileID, 0, -1, "zmin"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public void setZMin(int fileID, double value)
		{
			setSetting(fileID, 0, -1, "zmin", value.ToString(CultureInfo.InvariantCulture));
		}

		public bool getEMin(int fileID, out double value)
		{
			return double.TryParse(getSetting(fileID, 0, -1, "emin"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public void setEMin(int fileID, double value)
		{
			setSetting(fileID, 0, -1, "emin", value.ToString(CultureInfo.InvariantCulture));
		}

		public bool getEMax(int fileID, out double value)
		{
			return double.TryParse(getSetting(fileID, 0, -1, "emax"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public void setEMax(int fileID, double value)
		{
			setSetting(fileID, 0, -1, "emax", value.ToString(CultureInfo.InvariantCulture));
		}

		public bool getNMin(int fileID, out double value)
		{
			return double.TryParse(getSetting(fileID, 0, -1, "nmin"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public void setNMin(int fileID, double value)
		{
			setSetting(fileID, 0, -1, "nmin", value.ToString(CultureInfo.InvariantCulture));
		}

		public bool getNMax(int fileID, out double value)
		{
			return double.TryParse(getSetting(fileID, 0, -1, "nmax"), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public void setNMax(int fileID, double value)
		{
			setSetting(fileID, 0, -1, "nmax", value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Walks every blob. A BlobFetcher over this database is handed to BlobIterator, with no
		/// point filter.
		/// </summary>
		public IEnumerable<List<DatabaseRecord>> iteratePoints(progressCallback cb)
		{
			return new BlobIterator(MSQLiteUtils.readBlockCollection("SELECT id, fileid FROM BeamData", connection), new BlobFetcher(this), null, cb);
		}

		/// <summary>
		/// A null array means all files. An empty array gives an empty blob list.
		/// </summary>
		public IEnumerable<List<DatabaseRecord>> iteratePoints(int[] pointSourceIDs, progressCallback cb)
		{
			if (pointSourceIDs == null)
			{
				return iteratePoints(cb);
			}

			BlobList blockIDs = new BlobList();

			foreach (int pointSourceID in pointSourceIDs)
			{
				blockIDs.AddRange(MSQLiteUtils.readBlockCollection("SELECT id, fileid FROM BeamData WHERE fileid=" + pointSourceID, connection));
			}

			return new BlobIterator(blockIDs, new BlobFetcher(this), null, cb);
		}

		/// <summary>
		/// Settings rows are addressed by the integer triple plus the key; returns null when no row
		/// matches.
		/// </summary>
		string getSetting(int x, int y, int z, string key)
		{
			string value = null;

			lock (getSettingLock)
			{
				value = MSQLiteUtils.GetFirstRowStringFromQuery(string.Format("SELECT value FROM Settings WHERE x={0} AND y={1} AND z={2} AND key=@key", x, y, z), connection, new SqliteParameter("@key", key));
			}

			return value;
		}

		/// <summary>
		/// Writes by deleting any matching row and then inserting, so writes through here leave at
		/// most one row per address and key.
		/// </summary>
		void setSetting(int x, int y, int z, string key, string value)
		{
			lock (setSettingLock)
			{
				MSQLiteUtils.ExecuteQuery(string.Format("DELETE FROM Settings WHERE x={0} AND y={1} AND z={2} and key=@key", x, y, z), connection, new SqliteParameter("@key", key));
				MSQLiteUtils.ExecuteQuery(string.Format("INSERT INTO Settings VALUES({0},{1},{2},@key,@value);", x, y, z), connection, new SqliteParameter("@key", key), new SqliteParameter("@value", value));
			}
		}



		public IEnumerable<List<DatabaseRecord>> iteratePoints(BlobList blockIDs, PointFilter f, progressCallback cb)
		{
			// The filter goes to BlobIterator with a null progress callback.
			return new BlobIterator(blockIDs, new BlobFetcher(this), f, null);
		}

		/// <summary>
		/// Takes the in-process monitor first, then retries BEGIN EXCLUSIVE every 10 ms.
		/// ExecuteQuery turns a busy or locked failure into false, so the loop spins until SQLite
		/// grants the lock.
		/// </summary>
		void MonitorLockDB()
		{
			Monitor.Enter(dbLock);
			MSQLiteUtils.ExecuteQuery("PRAGMA temp_store=\"memory\";", connection);
			while (!MSQLiteUtils.ExecuteQuery("BEGIN EXCLUSIVE;", connection))
			{
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Undoes MonitorLockDB in reverse: restores temp_store, commits with END, then releases
		/// the monitor. It must run on the locking thread.
		/// </summary>
		void MonitorUnLockDB()
		{
			MSQLiteUtils.ExecuteQuery("PRAGMA temp_store=default;", connection);
			MSQLiteUtils.ExecuteQuery("END;", connection);
			Monitor.Exit(dbLock);
		}

		/// <summary>
		/// Delegates to ZOrderUtils with this database and the cell size the blobs were indexed
		/// with.
		/// </summary>
		public IEnumerable<List<DatabaseRecord>> iteratePointsInBox(EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge = true)
		{
			return ZOrderUtils.iteratePointsInBox(this, cellSize, bb, cb, includePointsOnMaxEdge);
		}


		public IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(EPolygon2D polygon, progressCallback cb)
		{
			return ZOrderUtils.iteratePointsInPolygon(this, cellSize, polygon, cb);
		}

		/* returns true if data exists in range */
		public bool rangeTouched(long z0, long z1)
		{
			// EXISTS always yields one row holding 0 or 1, so a becomes 1 only when some blob's
			// range overlaps z0..z1.
			int a;
			MSQLiteUtils.GetFirstRowInt32FromQuery(string.Format("SELECT EXISTS(SELECT 1 FROM BeamData WHERE(zlow <= {0} AND zhigh >= {1}))", z1, z0), connection, out a);
			return a == 1;
		}

		/// <summary>
		/// Builds, on its own connection in the background, the covering index of the Z-range
		/// search (getBlobsInRange) that databases from before version 5 lack; optimize builds the
		/// same one.
		/// </summary>
		public void createIntensitySearchIndexAsync()
		{
			// ReadWrite: never creates the file anew should it be gone by then.
			string connectionString = new SqliteConnectionStringBuilder(connection.ConnectionString) { Mode = SqliteOpenMode.ReadWrite }.ToString();
			// Fire and forget: the Task is not kept, so callers cannot wait for the index. A
			// separate connection keeps the shared one out of the background thread.
			System.Threading.Tasks.Task.Run(() =>
			{
				using (var c = new SqliteConnection(connectionString))
				{
					c.Open();
					MSQLiteUtils.ExecuteQuery("CREATE INDEX IF NOT EXISTS BeamData_zlzh_id_fileid ON BeamData (zlow, zhigh, id, fileid);", c);
				}
			});
		}

		/// <summary>
		/// Empty: the connection stays open.
		/// </summary>
		public void closeConnection()
		{
		}

		/// <summary>
		/// Each inner list becomes its own blob row. The insert lock is taken per list, not for the
		/// whole batch, so other inserts may interleave and the returned ids are discarded.
		/// </summary>
		public void BatchInsert(int fileID, List<List<DatabaseRecord>> points)
		{
			for (int i = 0; i < points.Count; i++)
			{
				insert(fileID, points[i]);
			}
		}

		/// <summary>
		/// Malformed JSON or a missing Version key throws here; GetAttributesInfo catches it.
		/// </summary>
		private static int GetVersion(string json)
		{
			// Parse the JSON
			var result = JObject.Parse(json);
			return result["Version"].Value<int>();
		}
		/// <summary>
		/// Cache first, otherwise the Settings row at (fileID, 0, -2). A missing row, an unknown
		/// version, or any exception while reading (logged as E3493) yields a default
		/// AttributesInfo. The result is cached in every case, so a broken row is not read again
		/// until it is set or deleted.
		/// </summary>
		public AttributesInfo GetAttributesInfo(int fileID)
		{
			if (!AttributesInfoCache.TryGetValue(fileID, out var attributesInfo))
			{
				try
				{
					var attributesInfoString = getSetting(fileID, 0, -2, "AttributesInfo");
					if (attributesInfoString == null)
					{
						attributesInfo = new AttributesInfo();
					}
					else
					{
						// This check is done in order to maintain backward compatibility.
						if (GetVersion(attributesInfoString) == AttributesInfo.Version_1)
                        {
							var attributesInfoDTO = JsonConvert.DeserializeObject<AttributesInfoDTO>(attributesInfoString);
							attributesInfo = EAttribute.CreateFromDTO(attributesInfoDTO.Attributes);
                        }
						else
                        {
							attributesInfo = new AttributesInfo();
						}					
					}
					
				}
				catch (Exception e)
				{
					ErrorLog.logError("E3493", "Deserialize AttributesInfo. " + e.Message);
					attributesInfo = new AttributesInfo();
				}

				AttributesInfoCache[fileID] = attributesInfo;
			}

			return attributesInfo;
		}

		/// <summary>
		/// Always writes the version 1 layout, the only version GetAttributesInfo deserializes. The
		/// Settings row is written before the cache is updated.
		/// </summary>
		public void SetAttributesInfo(int fileID, AttributesInfo attributesInfo)
		{
			
			var dto = new AttributesInfoDTO();
			dto.Version = AttributesInfo.Version_1;
			dto.Attributes = EAttribute.ConvertToDTO(attributesInfo);
			var attrInfoStr = JsonConvert.SerializeObject(dto);
			
			setSetting(fileID, 0, -2, "AttributesInfo", attrInfoStr);
			AttributesInfoCache[fileID] = attributesInfo;
		}
	}

	static class MSQLiteUtils
	{
		/// <summary>
		/// Returns column 0 of the first row, or null when the query yields no rows.
		/// </summary>
		public static String GetFirstRowStringFromQuery(string query, SqliteConnection connection, params SqliteParameter[] parameters)
		{
			var cmd = connection.CreateCommand();
			cmd.CommandText = query;
			foreach (var parameter in parameters)
			{
				cmd.Parameters.Add(parameter);
			}
			using (var rdr = cmd.ExecuteReader())
			{
				String str = null;
				while (rdr.Read())
				{
					str = rdr.GetString(0);
					break;
				}
				return str;
			}
		}

		/// <summary>
		/// Returns false with value -1 when there are no rows; otherwise it returns true with
		/// column 0 of the first row.
		/// </summary>
		public static bool GetFirstRowInt32FromQuery(string query, SqliteConnection connection, out int value, params SqliteParameter[] parameters)
		{
			var cmd = connection.CreateCommand();
			cmd.CommandText = query;
			foreach (var parameter in parameters)
			{
				cmd.Parameters.Add(parameter);
			}
			using (var rdr = cmd.ExecuteReader())
			{
				value = -1;
				while (rdr.Read())
				{
					value = rdr.GetInt32(0);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Swallows every exception and reports it as false; MonitorLockDB's retry loop relies on
		/// this.
		/// </summary>
		public static bool ExecuteQuery(string query, SqliteConnection connection, params SqliteParameter[] parameters)
		{
			try
			{
				var command = connection.CreateCommand();
				command.CommandText = query;
				foreach (var parameter in parameters)
				{
					command.Parameters.Add(parameter);
				}
				command.ExecuteNonQuery();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Runs the query twice: once as a non-query to see whether it executes, then again to
		/// read. value stays null if the first run failed.
		/// </summary>
		public static bool TryGetFirstRowStringFromQuery(string query, out string value, SqliteConnection connection)
		{
			var executed = ExecuteQuery(query, connection);
			value = null;

			if (executed)
			{
				value = GetFirstRowStringFromQuery(query, connection);
			}

			return executed;
		}

		/// <summary>
		/// Runs the query twice. The read runs even when the first run failed, and value is -1 when
		/// there are no rows.
		/// </summary>
		public static bool TryGetFirstRowInt32FromQuery(string query, out int value, SqliteConnection connection)
		{
			var executed = ExecuteQuery(query, connection);
			GetFirstRowInt32FromQuery(query, connection, out value);
			return executed;
		}

		/// <summary>
		/// last_insert_rowid is per connection, so this gives the right id only on the connection
		/// that did the insert.
		/// </summary>
		public static long LastInsertId(SqliteConnection connection)
		{
			var cmd = connection.CreateCommand();
			cmd.CommandText = "SELECT last_insert_rowid()";

			return (long)cmd.ExecuteScalar();
		}

		/// <summary>
		/// The query must return the blob id as column 0 and the file id as column 1.
		/// </summary>
		public static BlobList readBlockCollection(string sql, SqliteConnection connection)
		{
			BlobList l = new BlobList();

			string query = sql;
			var cmd = connection.CreateCommand();
			cmd.CommandText = query;

			using (var rdr = cmd.ExecuteReader())
			{
				while (rdr.Read())
				{
					int blobid = rdr.GetInt32(0);
					int fileid = rdr.GetInt32(1);

					l.Add(blobid, fileid);
				}
			}

			return l;
		}
	}
}
