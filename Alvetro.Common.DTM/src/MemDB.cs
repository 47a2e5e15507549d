using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.DTM.Points.DAL;
using System.Collections;
using System.Globalization;

namespace Alvetro.Common.DTM
{
	/// <summary>
	/// Represents a naviModel stored in memory, this is useful for tests that do not wish to utilize any
	/// file system resources.
	/// </summary>
	public class MemDB : NaviModelBaseDB
	{
		private readonly string name;

		#region IDataBase interface
		//--------------------------------- IDataBase ---------------------------------------------

		public override string FileName
		{
			get { return ""; }
		}

		//------------------------------------------------------------------------

		[DebuggerDisplay("filename id={id} name={name}")]
		class filename
		{
			public int id;
			public string name = string.Empty;

			public filename(int id, string name)
			{
				this.id = id;
				this.name = name;
			}
		}

		/// <summary>
		/// Id to filename data.
		/// </summary>
		List<filename> filenames = new List<filename>();

		class reportentry
		{
			public string line;
			public string who;
			public DateTime time;
			public reportentry(string msg, string who, DateTime time)
			{
				this.line = msg;
				this.who = who;
				this.time = time;
			}
		}

		List<reportentry> reporttable = new List<reportentry>();

		class settingsentry
		{
			public readonly int x;
			public readonly int y;
			public readonly int z;
			public readonly string key;
			public readonly string val;
			public settingsentry(int x, int y, int z, string key, string val)
			{
				this.x = x;
				this.y = y;
				this.z = z;
				this.key = key;
				this.val = val;
			}
		}

		List<settingsentry> settings = new List<settingsentry>();


		[DebuggerDisplay("fileid={fileid} xyz=({x},{y},{z})")]
		class tileentry
		{
			public int fileid;
			public int[] xyz;
			public int[] data;
			public int numcells;
			public tileentry(int fileID, int[] xyz, int[] data)
			{
				this.fileid = fileID;
				this.xyz = xyz;
				this.data = data;
			}
		}

		List<tileentry> tiles = new List<tileentry>();

		/// <summary>
		/// Constructor, creates a empty data base.
		/// </summary>
		/// <param name="name">Name of the data base</param>
		/// <param name="cellsize">Cell size of the created grids by this object.</param>
		public MemDB(string name, int cellsize)
		{
			m_mapInfo = new mapInfo(64);
			this.name = name;
			cellSize = cellsize;
			// Registering these two names first gives them ids 0 and 1 on a new instance, before
			// any point source file is added.
			getFileID("depth.map", true);
			getFileID("count.map", true);
			// The point store receives the same filenames and settings lists, not copies, so a
			// file id or setting written through either object is visible to the other.
			pointDB = new MemPointDB(name, this.filenames, this.settings, cellSize);
		}

		/// <summary>
		/// Should release resource loaded from a SQLite DataBase.
		/// </summary>
		/// <remarks>
		/// Only called when a DB is created from a file.
		/// </remarks>
		public override void disposeSQLite()
		{
		}

		/// <summary>
		/// Retrieves a list of Depth map tile info.
		/// </summary>
		/// <remarks>
		/// Only needed to get the GHOST maps i.e. Depth and Count which are typically NOT a multiple of a cellsize.
		/// </remarks>
		/// <param name="FileID">a FileID pointing to a database file name see tableFileNames.</param>
		/// <returns>
		/// The x, y and level of each tile of the map.
		/// </returns>
		public override List<int[]> getAllMaps(int FileID)
		{
			// The returned arrays are the stored key arrays themselves; changing their contents
			// changes which tile an entry matches.
			return tiles.Where(k => k.fileid == FileID).Select(g => g.xyz).ToList();
		}

		public override List<int[]> getAllMaps(int FileID, int level)
		{
			var r = new List<int[]>();
			foreach (var t in tiles)
			{
				if (t.fileid == FileID && t.xyz[2] == level)
					r.Add(t.xyz);
			}
			return r;
		}

		public override List<string> getAllSurfaces()
		{
			return filenames.Where(k => k.name.EndsWith(".map")).Select(k => k.name).ToList();
		}

		public override int getFileID(string fileName, bool create = true)
		{
			if (fileName == null)
				return -1;
			var f = filenames.FirstOrDefault(k => k.name == fileName);
			if (f != null)
				return f.id;
			if (!create)
				return -1;
			// The new id is one more than the largest id in use, so on an unbroken list the ids run
			// 0, 1, 2 and so on.
			f = new filename(getMaxFileID() + 1, fileName);
			filenames.Add(f);
			return f.id;
		}

		public override string getFileName(int fileID)
		{
			var f = filenames.FirstOrDefault(k => k.id == fileID);
			if (f == null)
				return null;
			return f.name;
		}

		public override void updateFileName(int fileID, string fileName)
		{
			var f = filenames.FirstOrDefault(k => k.id == fileID);
			if (f == null)
				return;
			f.name = fileName;
		}

		public override List<string> getFileNames()
		{
			return filenames.Select(k => k.name).ToList();
		}

		public override int getMaxFileID()
		{
			// -1 means no file names are registered.
			if (filenames.Count == 0)
				return -1;
			return filenames.Max(k => k.id);
		}


		List<DataPolyline> polylines = new List<DataPolyline>();

		public override void addPolyline(DataPolyline p)
		{
			polylines.Add(p);
		}

		/// <summary>
		/// Retrieves polylines stored in data base
		/// </summary>
		public override List<DataPolyline> getPolyLines()
		{
			// The live list is returned, so callers that add to it or remove from it change the
			// stored polylines.
			return polylines;
		}

		/// <summary>
		/// Retrieves the report for this project.
		/// </summary>
		public override List<ReportEntry> getReport()
		{
			throw new NotImplementedException();
		}

		protected override string tryGetSetting(int x, int y, int z, string key)
		{
			return getSetting(x, y, z, key);
		}

		protected override string getSetting(int x, int y, int z, string key)
		{
			lock (settings)
				foreach (var e in settings)
				{
					if (e.x == x && e.y == y && e.z == z && e.key == key)
						return e.val;
				}
			return null;
		}

		protected override void removeSetting(int x, int y, int z, string key)
		{
			lock (settings)
			{
				for (int i = 0; i < settings.Count; i++)
				{
					var e = settings[i];
					if (e.x == x && e.y == y && e.z == z && e.key == key)
					{
						settings.RemoveAt(i);
						break;
					}
				}
			}
		}



		protected override List<string> GetAllNaviEditExternalSurfaces(string neBlockIdentifier)
		{
			return new List<string>();
		}

		/// <summary>
		/// Removes all tiles in the DB.
		/// </summary>
		public override void removeAllMaps()
		{
			tiles = new List<tileentry>();
		}

		/// <summary>
		/// Removes all tiles on a specific surface.
		/// </summary>
		public override void removeAllMaps(int fileID)
		{
			for (int i = 0; i < tiles.Count; i++)
			{
				if (tiles[i].fileid == fileID)
					tiles.RemoveAt(i--);
			}
		}

		/// <summary>
		/// Removes a single tile.
		/// </summary>
		public override void removeMap(DTMTileInfo dtmTile)
		{
			lock (tiles)
			{
				for (int i = 0; i < tiles.Count; i++)
				{
					var e = tiles[i];
					if (e.xyz[0] == dtmTile.tX && e.xyz[1] == dtmTile.tY && e.xyz[2] == dtmTile.level
						&& e.fileid == dtmTile.mapID)
					{
						tiles.RemoveAt(i);
						break;
					}
				}
			}
		}

		public override void removePolyline(DataPolyline pl)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Adds a string to the report table in the data base.
		/// </summary>
		/// <seealso cref="getReport"/>
		/// <param name="msg">message to add to the report</param>
		/// <param name="who">A optional username, which defaults to the current running user name.</param>
		public override void report(string msg, string who = null)
		{
			// A missing user name is filled from the environment, and an empty message is dropped
			// without a row.
			if (String.IsNullOrEmpty(who))
				who = Environment.UserName;
			if (String.IsNullOrEmpty(msg))
				return;
			reporttable.Add(new reportentry(msg, who, DateTime.Now));
		}

		/// <summary>
		/// Used to insert or update a DTM tile in the data base.
		/// </summary>
		/// <param name="dtmTile">The dtm tile which specify what should be saved.</param>
		/// <param name="data">The data of the DTM tile.</param>
		public override void saveMap(DTMTileInfo dtmTile, int[] data)
		{
			lock (tiles)
			{
				// Removing first keeps at most one entry per (tX, tY, level, mapID). The nested
				// lock in removeMap is the same monitor on the same thread, so it re-enters
				// instead of blocking. A replaced tile starts again with numcells 0.
				removeMap(dtmTile);
				tiles.Add(new tileentry(dtmTile.mapID, new[] { dtmTile.tX, dtmTile.tY, dtmTile.level }, data));
			}
		}

		protected override void setSetting(int x, int y, int z, string key, string val)
		{
			lock (settings)
			{
				// An existing key is removed and the new entry appended, so each (x, y, z, key)
				// holds one value and a rewritten setting moves to the end of the list.
				for (int i = 0; i < settings.Count; i++)
				{
					var e = settings[i];
					if (e.x == x && e.y == y && e.z == z && e.key == key)
					{
						settings.RemoveAt(i);
						break;
					}
				}
				var s = new settingsentry(x, y, z, key, val);
				settings.Add(s);
			}
		}

		public override string[] getScanPatchFiles()
		{
			return new string[0];
		}

		#endregion

		//--------------------------------------------------------------------------------------------
		#region IDTMMapDb interface
		//---------------------------------------- DTMMapDb -----------------------------------------

		/// <summary>
		/// Retrieves the name of the data base.
		/// </summary>
		/// <remarks>
		/// For file based data bases the data base name is the path to the file e.g. the file extension is not stripped.
		/// </remarks>
		public override string getDbName()
		{
			return name;
		}

		/// <summary>
		/// Tries to load a single dtm tile.
		/// </summary>
		/// <param name="dtmTile">Specification of the DTM tile.</param>
		public override bool tryLoadMap(DTMTileInfo dtmTile, out int[] map)
		{
			lock (tiles)
			{
				map = null;
				foreach (var t in tiles)
				{
					if (t.xyz[0] == dtmTile.tX && t.xyz[1] == dtmTile.tY && t.xyz[2] == dtmTile.level
						&& t.fileid == dtmTile.mapID)
					{
						map = t.data;
						return true;
					}
				}
			}
			return true;
		}

		public override void removefileName(int fileID)
		{
			throw new NotImplementedException();
		}

		#endregion

		//--------------------------------------------------------------------------------------------

		public override string getSettingExternalConnection(int x, int y, int z, string key)
		{
			return getSetting(x, y, z, key);
		}


		//--------------------------------------------------------------------------------------------
		#region IMapInfoDB
		//---------------------------------- IMapInfoDB --------------------------------------------

		/// <summary>
		/// Gets the path of the external database.
		/// </summary>
		/// <param name="fileID">The file id of the map.</param>
		/// <returns>The full path of the external database, or null if the map is not an external map.</returns>
		public override string getExternalPath(int fileID)
		{
			// Per-file values live at (fileID, 0, -1); removeBeamFiles deletes every setting with
			// that shape for the ids it removes.
			return getSetting(fileID, 0, -1, "ExternalPath");
		}

		/// <summary>
		/// Sets the external path of a external database.
		/// </summary>
		/// <param name="fileID">The file id of the map.</param>
		/// <param name="value">The full path of the external database file.</param>
		public override void setExternalPath(int fileID, string value)
		{
			setSetting(fileID, 0, -1, "ExternalPath", value);
		}

		/// <summary>
		/// Gets information about the areas considered by and fixed for surface revision.
		/// </summary>
		/// <param name="fileID">The file id of the map.</param>
		/// <returns>Returns information about the fixed areas of the data base stored as a json string</returns>
		public override string getCleanedRegionInfo(int fileID)
		{
			return getSetting(fileID, 0, -1, "CLEANED_REGION_INFO");
		}

		/// <summary>
		/// Sets the information about the areas considered by and fixed for surface revision.
		/// </summary>
		/// <param name="fileID">The file id of the map.</param>
		/// <param name="value">Information about the fixed areas of the data base stored as a json string.</param>
		public override void setCleanedRegionInfo(int fileID, string value)
		{
			setSetting(fileID, 0, -1, "CLEANED_REGION_INFO", value);
		}

		/// <summary>
		/// Gets the surface info.
		/// </summary>
		/// <param name="mapName">The surface name.</param>
		public override string getSurfaceInfo(string mapName)
		{
			// The name is appended to the key, so "a.map" is stored as "SurfaceInfoa.map". It sits
			// at (0, 0, -1), the slot a file id of 0 also uses, so removing file id 0 through
			// removeBeamFiles drops it too.
			return getSetting(0, 0, -1, "SurfaceInfo" + mapName);
		}

		/// <summary>
		/// Sets the surface info.
		/// </summary>
		/// <param name="mapName">The surface name.</param>
		/// <param name="value">The value.</param>
		public override void setSurfaceInfo(string mapName, string value)
		{
			setSetting(0, 0, -1, "SurfaceInfo" + mapName, value);
		}

		/// <summary>
		/// Gets the cell size of a map.
		/// </summary>
		/// <remarks>Used too inspect MEME 1 data bases.</remarks>
		/// <param name="fileID">FileID of the map.</param>
		/// <param name="value">Cell size, for maps with inconsistent cell size it is -1</param>
		/// <returns>True if value has been set.</returns>
		public override bool getCellSize(int fileID, out int value)
		{
			// Returns false, with value 0, when the setting is absent or not an integer.
			return int.TryParse(getSetting(fileID, 0, -1, "cellSize"), out value);
		}

		/// <summary>
		/// Retrieves the minimum and maximum z-value of a single tile.
		/// </summary>
		/// <param name="dtmTile">A dtm tile.</param>
		/// <param name="zmin">The minimum z value of the tile,
		///  or equal to NULL if the value has not been set.</param>
		/// <param name="zmax">The maximum z value of the tile,(see zmin remarks).</param>
		/// <returns>True if values has been set.</returns>
		public override bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax)
		{
			var s = true;
			// The map id is part of the key, so two surfaces can keep separate ranges for the same
			// tile coordinates; mapID 3 uses "zmin3" and "zmax3". Both lookups always run, and the
			// result is true only when both values exist and parse.
			s &= double.TryParse(getSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID.ToString()),
				NumberStyles.Float, CultureInfo.InvariantCulture, out zmin);
			s &= double.TryParse(getSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID.ToString()),
					NumberStyles.Float, CultureInfo.InvariantCulture, out zmax);
			return s;
		}

		/// <summary>
		/// Sets the minimum and maximum z-value of a single tile.
		/// </summary>
		/// <param name="dtmTile">A dtm tile.</param>
		/// <param name="zmin">The minimum z value of the tile</param>
		/// <param name="zmax">The maximum z value of the tile</param>
		public override void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax)
		{
			// The invariant culture keeps the decimal point as "." so getZMinMax parses the text
			// back to the same value on any machine locale.
			setSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID.ToString(), zmin.ToString(CultureInfo.InvariantCulture));
			setSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID.ToString(), zmax.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Removes the minimum and maximum z-value of a single tile.
		/// </summary>
		/// <param name="dtmTile">A dtm tile.</param>
		public override void removeZMinMax(DTMTileInfo dtmTile)
		{
			removeSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID.ToString());
			removeSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID.ToString());
		}

		/// <summary>
		/// Sets the number of non-empty grid cells for a tile.
		/// </summary>
		/// <param name="t">The tile.</param>
		/// <param name="numcells">The number non-empty grid cells for this tile.</param>
		public override void setNumCells(DTMTileInfo t, int numcells)
		{
			// getTile adds an entry with null data when the tile is not stored yet, so counts can
			// be set before the tile is saved.
			this.getTile(t).numcells = numcells;
		}

		/// <summary>
		/// Gets the number of non-empty grid cells for an entire surface.
		/// </summary>
		/// <param name="surfaceid">The fileid of the surface, the fileid can be stored in the DTMTileInfo.mapId value.</param>
		/// <returns>The total number of non-empty grid cells for the surface.</returns>
		public override int getNumCells(int surfaceid)
		{
			lock (tiles)
			{
				int s = 0;
				foreach (var t in tiles)
				{
					// Only tiles at level 32 are summed, so counts set on other levels never reach
					// the surface total.
					if (t.fileid == surfaceid && t.xyz[2] == 32)
					{
						s += t.numcells;
					}
				}
				return s;
			}
		}

		/// <summary>
		/// Finds the tile with this key, or adds and returns an empty one, so it never returns
		/// null.
		/// </summary>
		private tileentry getTile(DTMTileInfo t)
		{
			lock (tiles)
			{
				foreach (var te in tiles)
				{
					if (te.xyz[0] == t.tX && te.xyz[1] == t.tY && te.xyz[2] == t.level
						&& te.fileid == t.mapID)
					{
						return te;
					}
				}
				var n = new tileentry(t.mapID, new int[] { t.tX, t.tY, t.level }, null);
				tiles.Add(n);
				return n;
			}
		}

		//--------------------------------------------------------------------------------------------

		#endregion

		public override void removeRaiFiles(int[] ids)
		{
			RaiFileIdsToDelete(ids);
		}


		/// <summary>
		/// A blob aggregates points that are likely to be queried together.
		/// </summary>
		[DebuggerDisplay("blobid={blobid} fileid={fileid} points={numpoints} cells={numcells}")]
		private class pointblob
		{
			/// <summary>
			/// Only X, Y, Z and the deleted flag are kept, in parallel arrays; every other field of
			/// the incoming records is lost.
			/// </summary>
			private class pointlist
			{
				double[] e_m;
				double[] n_m;
				double[] d_m;
				bool[] deleted;
				public int Count { get { return e_m.Length; } }
				public pointlist(List<DatabaseRecord> points)
				{
					int len = points.Count;

					e_m = new double[len];
					n_m = new double[len];
					d_m = new double[len];
					deleted = new bool[len];

					for (int i = 0; i < len; i++)
					{
						e_m[i] = points[i].X;
						n_m[i] = points[i].Y;
						d_m[i] = points[i].Z;
						deleted[i] = points[i].deleted;
					}
				}

				/// <summary>
				/// Records are rebuilt with a fresh one-entry attribute buffer, and blobIndex is
				/// each point's position in the blob.
				/// </summary>
				public List<DatabaseRecord> todbrawpoints(int fileid, int blobid)
				{
					
					var attributesInfo = new AttributesInfo();
					int len = e_m.Length;
					var points = new List<DatabaseRecord>(len);

					for (int i = 0; i < len; i++)
					{
						var r = new DatabaseRecord(e_m[i], n_m[i], d_m[i], new AttributesBuffer(1, attributesInfo), 0);
						r.sourceID = fileid;
						r.blobID = blobid;
						r.blobIndex = i;
						r.deleted = deleted[i];
						points.Add(r);
					}
					return points;
				}
			}




			public int blobid;
			public range zrange;
			public int numpoints { get { return v.Count; } }

			public long numcells { get { return zrange.numcells_covered; } }

			public int fileid;
			private pointlist v;

			/// <summary>
			/// Each read builds new record objects, so edits to the returned list reach the blob
			/// only when the list is assigned back, for example through update.
			/// </summary>
			public List<DatabaseRecord> points
			{
				get { return v.todbrawpoints(fileid, blobid); }
				set { v = new pointlist(value); }
			}

			public pointblob(int blobid, long zl, long zh, int fileid, List<DatabaseRecord> points)
			{
				this.blobid = blobid;
				this.zrange = new range(zl, zh);
				this.fileid = fileid;
				this.points = points;
			}
		}

		class range
		{
			public long zl;
			public long zh;

			/// <summary>
			/// Both ends are inclusive: zl 4 and zh 7 cover 4 cells.
			/// </summary>
			public long numcells_covered { get { return zh - zl + 1; } }

			public range(long zl, long zh)
			{
				this.zl = zl;
				this.zh = zh;
			}

			/// <summary>
			/// Checks if another range intersects with this one.
			/// </summary>
			/// <returns>True if they intersect, false otherwise.</returns>
			public bool touch(range r)
			{
				// Ranges that share only an end point still touch, so [1,3] and [3,5] intersect.
				if (r.zh < zl)
					return false;
				if (r.zl > zh)
					return false;
				return true;
			}

			/// <summary>
			/// Check if another range intersects with this one.
			/// </summary>
			/// <returns>True if they intersect, otherwise false.</returns>
			public bool touch(long zl, long zh)
			{
				if (zh < this.zl)
					return false;
				if (zl > this.zh)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Implements point storage and indexing.
		/// </summary>
		private class MemPointDB : Alvetro.Common.DTM.Points.DAL.IZOrderPointDB, IPointDB
		{
			private List<filename> filenames;
			private List<settingsentry> settings;
			private readonly int cellSize;
			ConcurrentDictionary<int, AttributesInfo> AttributesInfoCache
			{
				get;
				set;
			}

			List<pointblob> blobs = new List<pointblob>();

			/// <summary>
			/// Constructor.
			/// </summary>
			public MemPointDB(string name, List<filename> filenames, List<settingsentry> setting, int cellSize)
			{
				this.filenames = filenames;
				this.settings = setting;
				this.cellSize = cellSize;
				this.AttributesInfoCache = new ConcurrentDictionary<int, AttributesInfo>();
				
			}

			#region IPointDB interface

			public uint insert(int fileID, List<DatabaseRecord> points)
			{
				// Blob ids start at 1 and are one more than the largest blob id currently held.
				int blobid = blobs.Count == 0 ? 1 : blobs.Max(k => k.blobid) + 1;

				long zl, zh;
				// The blob's z-order range is taken from its points at this cell size, and range
				// queries use only that range.
				Points.DAL.ZOrderUtils.getZOrder(points, cellSize, out zl, out zh);
				var blob = new pointblob(blobid, zl, zh, fileID, points);
				blobs.Add(blob);
				return (uint)blobid;
			}

			public void update(List<DatabaseRecord> sourcePoints)
			{
				// Each group replaces the whole point list and z range of its blob, so points of
				// that blob missing from the group are gone afterwards.
				foreach (var group in sourcePoints.GroupByAttribute(o => o.blobID))
				{
					int blobId = group[0].blobID;
					long zl, zh;
					Alvetro.Common.DTM.Points.DAL.ZOrderUtils.getZOrder(group, cellSize, out zl, out zh);
					// The blob id must already exist here.
					var blob = blobs.FirstOrDefault(k => k.blobid == blobId);
					blob.zrange.zl = zl;
					blob.zrange.zh = zh;
					blob.points = group;
				}
			}

			public List<DatabaseRecord> loadblob(int blobid)
			{
				var blob = blobs.FirstOrDefault(k => k.blobid == blobid);
				return blob.points;
			}

			#endregion

			#region IFileNamesDB interface

			public int getFileID(string fileName, bool create = true)
			{
				if (fileName == null)
					return -1;
				var f = filenames.FirstOrDefault(k => k.name == fileName);
				if (f != null)
					return f.id;
				if (!create)
					return -1;
				f = new filename(filenames.Count == 0 ? 0 : filenames.Max(k => k.id) + 1, fileName);
				filenames.Add(f);
				return f.id;
			}

			public string getFileName(int fileID)
			{
				var f = filenames.FirstOrDefault(k => k.id == fileID);
				if (f == null)
					return null;
				return f.name;
			}

			#endregion

			public void removeBeamFiles(progressCallback cb, int[] ids)
			{
				// An empty id list leaves blobs, names and settings unchanged.
				if (ids.Length < 1) return;

				for (int i = 0; i < blobs.Count; i++)
				{
					var b = blobs[i];
					if (ids.Contains(b.fileid))
						blobs.RemoveAt(i--);
				}
				// Ids of removed names are not reused or shifted; the other entries keep their
				// ids.
				for (int i = 0; i < filenames.Count; i++)
				{
					if (ids.Contains(filenames[i].id))
						filenames.RemoveAt(i--);
				}
				for (int i = 0; i < settings.Count; i++)
				{
					// Only per-file settings at (id, 0, -1) go; tile settings are left alone.
					if (ids.Contains(settings[i].x) && settings[i].y == 0 && settings[i].z == -1)
						settings.RemoveAt(i--);
				}
			}

			public void doOptimize(progressCallback cb)
			{
				throw new NotImplementedException();
			}

			public BlobIndex readBlobIndex()
			{
				var r = new List<BlobList.ID>();
				foreach (var l in blobs)
				{
					r.Add(new BlobList.ID(l.blobid, l.fileid, l.zrange.zl, l.zrange.zh));
				}
				return new BlobIndex(r);
			}

			public BlobList getBlobsInRange(long zl, long zh)
			{
				var r = new BlobList();
				foreach (var l in blobs)
				{
					if (l.zrange.touch(zl, zh))
						r.Add(new BlobList.ID(l.blobid, l.fileid, l.zrange.zl, l.zrange.zh));
				}
				return r;
			}

			public void deleteRawPoints(int fileID)
			{
				// Per-file settings and the file name stay; only the blobs and the cached
				// attribute info are dropped.
				blobs = blobs.Where(k => k.fileid != fileID).ToList();
				AttributesInfo info;
				this.AttributesInfoCache.TryRemove(fileID, out info);
			}

			public bool getNbPoints(int fileID, out int value)
			{
				// Always true; a file with no blobs gives 0.
				value = blobs.Where(k => k.fileid == fileID).Sum(k => k.numpoints);
				return true;
			}

			public bool getZMax(int fileID, out double value)
			{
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

			public IEnumerable<List<DatabaseRecord>> iteratePoints(progressCallback cb)
			{
				return new point_iterator(blobs);
			}

			public IEnumerable<List<DatabaseRecord>> iteratePoints(int[] pointSourceIDs, progressCallback cb)
			{
				return new point_iterator(blobs, pointSourceIDs);
			}

			public IEnumerable<List<DatabaseRecord>> iteratePoints(BlobList blockIDs, Alvetro.Common.BasicStructure.Helpers.PointFilter f, progressCallback cb)
			{
				return new point_iterator(blobs, blockIDs, f);
			}

			private string getSetting(int x, int y, int z, string key)
			{
				lock (settings)
					foreach (var e in settings)
					{
						if (e.x == x && e.y == y && e.z == z && e.key == key)
							return e.val;
					}
				return null;
			}

			private void setSetting(int x, int y, int z, string key, string val)
			{
				lock (settings)
				{
					for (int i = 0; i < settings.Count; i++)
					{
						var e = settings[i];
						if (e.x == x && e.y == y && e.z == z && e.key == key)
						{
							settings.RemoveAt(i);
							break;
						}
					}
					var s = new settingsentry(x, y, z, key, val);
					settings.Add(s);
				}
			}

			public IEnumerable<List<DatabaseRecord>> iteratePointsInBox(EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge = true)
			{
				return Points.DAL.ZOrderUtils.iteratePointsInBox(this, cellSize, bb, cb, includePointsOnMaxEdge);
			}

			public IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(EPolygon2D polygon, progressCallback cb)
			{
				return Points.DAL.ZOrderUtils.iteratePointsInPolygon(this, cellSize, polygon, cb);
			}

			/// <summary>
			/// z0 and z1 are inclusive on both sides.
			/// </summary>
			public bool rangeTouched(long z0, long z1)
			{
				// z0 and z1 are inclusive
				foreach (var x in blobs)
				{
					if (x.zrange.touch(z0, z1))
						return true;
				}
				return false;
			}

			public void closeConnection()
			{
			}

			public void BatchInsert(int fileID, List<List<DatabaseRecord>> points)
			{
				for (int i = 0; i < points.Count; i++)
					this.insert(fileID, points[i]);
			}

			/// <summary>
			/// Attribute info is cached per file id, and the first read for a file stores a new
			/// empty instance in the cache.
			/// </summary>
			public AttributesInfo GetAttributesInfo(int fileID)
			{
				AttributesInfo attributesInfo;
				if (false == this.AttributesInfoCache.TryGetValue(fileID, out attributesInfo))
				{
					var str = getSetting(0, 0, -1, "AttributesInfo");

					attributesInfo = new AttributesInfo();

					this.AttributesInfoCache[fileID] = attributesInfo;
				}

				return attributesInfo;
			}

			/// <summary>
			/// The stored setting uses one shared key at (0, 0, -1) for all files, while the cache
			/// keeps a separate instance per file id.
			/// </summary>
			public void SetAttributesInfo(int fileID, AttributesInfo attributesInfo)
			{
				var str = "Empty";

				setSetting(0, 0, -1, "AttributesInfo", str);

				this.AttributesInfoCache[fileID] = attributesInfo;
			}



		}

		/// <summary>
		/// The enumerable is its own enumerator, so each instance can be walked only once; another
		/// pass needs a new iterator.
		/// </summary>
		private class point_iterator : IEnumerable<List<DatabaseRecord>>, IEnumerable, IEnumerator<List<DatabaseRecord>>, IEnumerator, IDisposable
		{
			private readonly List<pointblob> blobs;
			private readonly Alvetro.Common.BasicStructure.Helpers.PointFilter filter;

			int current = -1;

			public point_iterator(List<pointblob> blobs)
			{
				// This keeps the caller's list itself, so blobs added to or removed from it during
				// a walk change what is visited; the other constructors take a filtered copy.
				this.blobs = blobs;
			}

			public point_iterator(List<pointblob> blobs, int[] fileIDs)
			{
				this.blobs = blobs.Where(k => fileIDs.Contains(k.fileid)).ToList();

			}

			public point_iterator(List<pointblob> blobs, long zlow, long zhigh)
			{
				this.blobs = blobs.Where(k => k.zrange.touch(zlow, zhigh)).ToList();
			}

			public point_iterator(List<pointblob> blobs, BlobList blockIDs, Alvetro.Common.BasicStructure.Helpers.PointFilter f)
				: this(blobs)
			{
				// Block ids in the list are matched against blob ids.
				var blockList = blockIDs.IDs.Select(k => k.blockID).ToList();
				this.blobs = blobs.Where(k => blockList.Contains(k.blobid)).ToList();
				filter = f;
			}

			#region IEnumerable<T>
			/// <summary>
			/// Each read rebuilds the blob's records, so reading Current twice gives two separate
			/// lists.
			/// </summary>
			public List<DatabaseRecord> Current
			{
				get
				{
					if (filter == null)
						return this.blobs[current].points;

					// The filter picks from the fresh copy of the records, and the stored blob is
					// never modified.
					return filter.selectBeams(blobs[current].points);
				}
			}
			#endregion


			#region IDisposable Members

			public void Dispose()
			{

			}

			#endregion

			#region IEnumerable Members

			IEnumerator<List<DatabaseRecord>> IEnumerable<List<DatabaseRecord>>.GetEnumerator()
			{
				return this;
			}

			#endregion

			#region IEnumerator Members

			object IEnumerator.Current
			{
				get { throw new NotImplementedException(); }
			}

			public bool MoveNext()
			{
				// Starts at -1, so the first call moves to blob 0; false once every blob has been
				// visited.
				current++;
				return (current < blobs.Count);
			}

			public void Reset()
			{
				throw new NotImplementedException();
			}

			#endregion

			#region IEnumerable Members

			IEnumerator IEnumerable.GetEnumerator()
			{
				throw new NotImplementedException();
			}

			#endregion
		}
	}
}
