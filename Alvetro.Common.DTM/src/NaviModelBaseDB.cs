/*
 * Abstract base for a tiled terrain-model database. Derived classes supply the storage primitives:
 * tiles stored as int arrays keyed by x, y, level and file id, string settings keyed by x, y, z
 * and a name, polylines and file names. This part builds queries, edits and height lookups on top
 * of them. Point data comes from pointDB in batches, which these methods flatten. Point edits load
 * a blob, change it, write it back and record each touched tile in a commitMapData.
 * createMapsFromPoints then regenerates those tiles, refreshes bounding boxes between
 * MonitorLockDB and MonitorUnLockDB, and bumps the stored generation number. Cleaned regions are
 * cached lazily and guarded by cleanRegionLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Maps.Indexers;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using System.Threading;
using System.Collections.Concurrent;

namespace Alvetro.Common.DTM
{
    public abstract partial class NaviModelBaseDB : Maps.DAL.pixelHandler.tiledb
    {
        /// <summary>
        /// Tile geometry shared by the coordinate helpers: mapsize is the number of cells along one
        /// side of a tile, so a tile's int array holds mapsize × mapsize values in rows of
        /// increasing y.
        /// </summary>
        public mapInfo m_mapInfo;
        public int DBRevisionNumber;
        public IPointDB pointDB;

        /// <summary>
        /// Cell width at tree level 32, in the same centimetre units that mapSize_cm returns; each
        /// level below 32 doubles it.
        /// </summary>
        public int cellSize = 10;
        public int cellSizeIntensity = -1;

        /// <summary>
        /// Tracks which source files have been edited; modifyPoints and UpdateModifiedPoints flag
        /// every distinct sourceID they touch here.
        /// </summary>
        private ModifiedFiles modifiedFiles = new ModifiedFiles();
        /// <summary>
        /// Cache for getRawPointInfo, mapping sourceID in the high 32 bits and scan index in the
        /// low 32 bits to the packed time/head value; it is emptied entirely once it passes 100000
        /// entries.
        /// </summary>
        private ConcurrentDictionary<long, uint> neidmap = new ConcurrentDictionary<long, uint>();

        protected NaviModelBaseDB()
        {
        }

        public static int ImportMaxBeamsInMem = 100;

        public abstract string FileName { get; }

        public abstract void report(string msg, string who = null);

        public abstract List<ReportEntry> getReport();

        public abstract void removePolyline(DataPolyline pl);

        public abstract void addPolyline(DataPolyline pl);

        public abstract List<DataPolyline> getPolyLines();

        public abstract string[] getScanPatchFiles();

        public abstract string getDbName();

        public abstract void removeAllMaps();

        public abstract void removefileName(int fileID);

        public abstract void removeAllMaps(int fileID);

        public abstract void removeRaiFiles(int[] ids);

        public abstract void disposeSQLite();

        public abstract void removeMap(DTMTileInfo dtmTile);

        public abstract void saveMap(DTMTileInfo dtmTile, int[] data);

        public abstract List<int[]> getAllMaps(int FileID);

        public abstract List<int[]> getAllMaps(int FileID, int level);

        /// <summary>
        /// loadMap calls this in a loop and sleeps 10 ms after each false, so false should mean
        /// "try again" rather than "no tile".
        /// </summary>
        public abstract bool tryLoadMap(DTMTileInfo dtmTile, out int[] map);

        /// <summary>
        /// With create set to false, callers here treat a result of -1 as a name that is not
        /// registered.
        /// </summary>
        public abstract int getFileID(string fileName, bool create = true);

        public abstract string getFileName(int fileID);

        public abstract void updateFileName(int fileID, string fileName);

        public abstract int getMaxFileID();

        public abstract List<string> getAllSurfaces();

        public abstract List<string> getFileNames();

        /// <summary>
        /// Settings in this class use z = -1 for per-file and global values (global ones at x = 0,
        /// y = 0) and z = -2 for per-scan values, with the scan index in y.
        /// </summary>
        protected abstract void setSetting(int x, int y, int z, string key, string value);

        protected abstract string getSetting(int x, int y, int z, string key);

        protected abstract void removeSetting(int x, int y, int z, string key);

        protected abstract string tryGetSetting(int x, int y, int z, string key);

        public abstract string getSettingExternalConnection(int x, int y, int z, string key);

        public abstract bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax);

        public abstract void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax);

        public abstract void setNumCells(DTMTileInfo dtmTile, int numcells);

        public abstract int getNumCells(int surfaceid);

        public abstract void removeZMinMax(DTMTileInfo dtmTile);

        public abstract string getExternalPath(int fileID);

        public abstract void setExternalPath(int fileID, string value);

        public abstract string getCleanedRegionInfo(int fileID);

        public abstract void setCleanedRegionInfo(int fileID, string value);

        public abstract string getSurfaceInfo(string mapName);

        public abstract void setSurfaceInfo(string mapName, string value);

        public abstract bool getCellSize(int fileID, out int value);

        protected abstract List<string> GetAllNaviEditExternalSurfaces(string neBlockIdentifier);

        public int getMapSizeShift()
        {
            return m_mapInfo.mapsizeShift;
        }

        public virtual bool optimize()
        {
            return false;
        }

        /// <summary>
        /// No-op by default; createMapsFromPoints calls this pair around each bounding-box pass, so
        /// an override can serialise those writes.
        /// </summary>
        public virtual void MonitorLockDB()
        {

        }

        public virtual void MonitorUnLockDB()
        {

        }

        /// <summary>
        /// xyz is read as x, y, level, in the same order that getMapsByLookup and getMapBoundingBox
        /// use.
        /// </summary>
        public void saveMap(int fid, int[] xyz, int[] tile)
        {
            saveMap(new DTMTileInfo(xyz[0], xyz[1], xyz[2], fid), tile);
        }

        public int[] loadMap(int fid, int tx, int ty, int tz)
        {
            return loadMap(new DTMTileInfo(tx, ty, tz, fid));
        }

        public int[] loadMap(int fid, int[] xyz)
        {
            return loadMap(new DTMTileInfo(xyz[0], xyz[1], xyz[2], fid));
        }

        /// <summary>
        /// A mapID of -1 yields null at once. Otherwise the call does not return until tryLoadMap
        /// reports success, retrying every 10 ms.
        /// </summary>
        public virtual int[] loadMap(DTMTileInfo dtmTile)
        {
            if (dtmTile.mapID == -1) return null;
            while (true)
            {
                int[] dat;
                if (tryLoadMap(dtmTile, out dat)) return dat;
                Thread.Sleep(10);
            }
        }

        public List<int[]> getMapsByLookup(int mapid, int level)
        {
            int mapSize = m_mapInfo.mapsize;
            // mapsize2 is the smallest exponent of at least 1 with 2^mapsize2 ≥ mapsize; for
            // example, mapsize 256 gives 8.
            int mapsize2 = 1;

            while ((1 << mapsize2) < mapSize) mapsize2++;
            
            List<int[]> rs = new List<int[]>();

            // Each tile at level k has one cell per tile at the requested level, so occupied cells
            // of the coarser tiles list the finer tiles without loading them. When the level is
            // too shallow for that (k < 0), the stored index is queried directly.
            int k = level - mapsize2;
            if(k < 0)
            {
                return getAllMaps(mapid, level);
            }

            var map = getAllMaps(mapid, k);
            DTMTileInfo tinfo = new DTMTileInfo();
            tinfo.mapID = mapid;
            for (int i = 0; i < map.Count; i++)
            {
                tinfo.tX = map[i][0];
                tinfo.tY = map[i][1];
                tinfo.level = map[i][2];
                int[] data = loadMap(tinfo);
                if (data != null)
                {
                    int idx = 0;
                    for (int y = 0; y < mapSize; y++)
                    {
                        for (int x = 0; x < mapSize; x++)
                        {
                            // int.MinValue marks an empty cell. As an example, with mapsize 256
                            // and level 32, cell (10, 2) of stored tile (3, 5) at level 24 gives
                            // tile (3·256+10, 5·256+2, 32) = (778, 1282, 32).
                            if (data[idx++] != int.MinValue)
                            {
                                int x0 = (tinfo.tX << mapsize2) + x;
                                int y0 = (tinfo.tY << mapsize2) + y;
                                rs.Add(new int[] { x0, y0, level });
                            }
                        }
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// Both lists are sorted in place with MapSorter before the x, y and level of each entry
        /// are compared, so the caller sees its lists reordered. Lists of different length return
        /// false without sorting.
        /// </summary>
        private static bool MapsListsAreEqual(List<int[]> maps, List<int[]> maps2)
        {
            if (maps.Count != maps2.Count)
            {
                return false;
            }
            maps.Sort(new MapSorter());
            maps2.Sort(new MapSorter());
            for (int i = 0; i < maps.Count; i++)
            {
                if (maps[i][0] != maps2[i][0])
                {
                    return false;
                }
                if (maps[i][1] != maps2[i][1])
                {
                    return false;
                }
                if (maps[i][2] != maps2[i][2])
                {
                    return false;
                }
            }
            return true;
        }

        public string getNEReportSize(int fileID)
        {
            return getSetting(fileID, 0, -1, "NEReportSize");
        }

        public void setNEReportSize(int fileID, string value)
        {
            setSetting(fileID, 0, -1, "NEReportSize", value);
        }

        public string getNEBlockStartTime(int fileID)
        {
            return getSetting(fileID, 0, -1, "NEBlockStartTime");
        }

        public void setNEBlockStartTime(int fileID, string value)
        {
            setSetting(fileID, 0, -1, "NEBlockStartTime", value);
        }

        public string getNEBlockEndTime(int fileID)
        {
            return getSetting(fileID, 0, -1, "NEBlockEndTime");
        }

        public void setNEBlockEndTime(int fileID, string value)
        {
            setSetting(fileID, 0, -1, "NEBlockEndTime", value);
        }

        /// <summary>
        /// Returns uint.MaxValue when the setting is missing or does not parse; getRawPointInfo
        /// treats that value as "no scan info".
        /// </summary>
        public uint getScanTimeHead(int fileid, int scanIndex)
        {
            string timeHeadStr = getSetting(fileid, scanIndex, -2, "NE_TimeHead");
            uint timeAndHead;
            if (timeHeadStr != null && uint.TryParse(timeHeadStr, out timeAndHead))
            {
                return timeAndHead;
            }
            return uint.MaxValue;
        }

        public void setScanInfo(int fileID, int scanIndex, uint time, uint head)
        {
            // The head occupies the low two bits and the time the rest. For example, time 1000 and
            // head 2 pack to 4002, and getRawPointInfo decodes 4002 >> 2 = 1000 and 4002 & 3 = 2.
            // A head above 3 would change the decoded time, and time bits above bit 29 are lost.
            uint timeAndHead = time << 2 | head;
            setSetting(fileID, scanIndex, -2, "NE_TimeHead", timeAndHead.ToString());
        }

        public string getMapSize()
        {
            return getSetting(0, 0, -1, "mapSize");
        }

        public string getFileRev()
        {
            return getSetting(0, 0, -1, "filerev");
        }

        public string getCellSizeIntensity()
        {
            return getSetting(0, 0, -1, "cellSizeIntensity");
        }

        /// <summary>
        /// Returns false when the key is missing or its value is not an integer; val is then 0.
        /// </summary>
        private bool tryGetIntSetting(int x, int y, int z, string key, out int val)
        {
            string s = tryGetSetting(x, y, z, key);
            return int.TryParse(s, out val) && s != null;
        }

        /// <summary>
        /// A missing or non-numeric value gives -1.
        /// </summary>
        public int getGeneration()
        {
            int generation;
            if (!int.TryParse(getSetting(0, 0, -1, "generation"), out generation))
            {
                generation = -1;
            }
            return generation;
        }

        public int tryGetGeneration()
        {
            int generation;
            if (tryGetIntSetting(0, 0, -1, "generation", out generation))
            {
                return generation;
            }
            return -1;
        }

        /// <summary>
        /// A database with no generation yet reads -1, so the first call stores and returns 0.
        /// </summary>
        public int increaseGeneration()
        {
            int generation = getGeneration();
            generation++;
            setSetting(0, 0, -1, "generation", generation.ToString());
            return generation;
        }

        /// <summary>
        /// Level 32 is the finest level, where a cell is exactly cellSize wide; calculateQuadLevel
        /// and mapSize_cm count down from it.
        /// </summary>
        public int getMaxTreeDepth()
        {
            return 32;
        }

        public void calculateQuadLevel(int samplingsize, out int z, out int zcellsize)
        {
            calculateQuadLevel(samplingsize, cellSize, out z, out zcellsize);
        }

        /// <summary>
        /// Doubles the cell and steps one level coarser until the cell reaches samplingsize. For
        /// example, a cell size of 10 with samplingsize 35 goes 10 → 20 → 40 and gives z = 30 and
        /// zcellsize = 40. A samplingsize at or below dbcellsize, including 0, gives level 32 with
        /// dbcellsize. dbcellsize must be positive or the loop never ends for a positive
        /// samplingsize.
        /// </summary>
        public static void calculateQuadLevel(int samplingsize, int dbcellsize, out int z, out int zcellsize)
        {
            zcellsize = dbcellsize;
            z = 32;
            while (zcellsize < samplingsize)
            {
                z = z - 1;
                zcellsize = zcellsize * 2;
            }
        }

        public void tile2en(int tx, int ty, int tz, out long E_cm, out long N_cm)
        {
            long size_cm = mapSize_cm(tz);
            // Level 0 is one tile centred on the origin, so its corner lies half a tile below zero
            // on both axes. Other levels place tile i at i × tile width.
            if (tz == 0)
            {
                E_cm = -size_cm / 2L;
                N_cm = -size_cm / 2L;
                return;
            }
            E_cm = tx * size_cm;
            N_cm = ty * size_cm;
        }

        /// <summary>
        /// Inverse of tile2en for levels above 0. It delegates the division to
        /// Geometry.calculateMapCell, with the level's tile width cast to int.
        /// </summary>
        public void en2tile(int E_cm, int N_cm, int tz, out int tx, out int ty)
        {
            int x, y;
            Geometry.calculateMapCell(E_cm, N_cm, (int)mapSize_cm(tz), out x, out y);
            tx = x;
            ty = y;
        }

        /// <summary>
        /// Tile width in cm at level tz: cellSize shifted left by 32 − tz, times mapsize. For
        /// example, cellSize 10 and mapsize 256 give 2560 at level 32 and 40·256 = 10240 at level
        /// 30. Levels deeper than 32 shift right instead.
        /// </summary>
        public long mapSize_cm(int tz)
        {
            long size_cm = cellSize;
            if (tz > 32)
            {
                size_cm >>= tz - 32;
            }
            else
            {
                size_cm <<= 32 - tz;
            }
            size_cm *= m_mapInfo.mapsize;
            return size_cm;
        }

        public virtual void removeExternalLink()
        {
        }

        public virtual List<string> getExternalLinks()
        {
            return new List<string>();
        }

        /// <summary>
        /// Candidate tiles always come from the "depth.map" surface via getAllMapsAtLevel and are
        /// then filtered against the box using the level's tile width.
        /// </summary>
        public List<int[]> getMapsInBox(EBoundingBox bb, int level)
        {
            List<int[]> maps = getAllMapsAtLevel(level);
            long cellsize_cm = mapSize_cm(level);
            return Geometry.getTilesInBox(bb, maps, cellsize_cm);
        }

        public List<int[]> getAllMapsAtLevel(int level)
        {
            int fileid = getFileID("depth.map", false);
            return getMapsByLookup(fileid, level);
        }

        /// <summary>
        /// A tile is kept when its rectangle, from index × width to (index + 1) × width on each
        /// axis, touches the boundary polygon.
        /// </summary>
        public List<int[]> getMapsInBoundary(EPolygon2D boundary, int level)
        {
            List<int[]> maps = getAllMapsAtLevel(level);

            List<int[]> rs = new List<int[]>();

            long cellsize_cm = mapSize_cm(level);
            EBoundingBox bbmap = new EBoundingBox();
            foreach (int[] mapidx in maps)
            {
                bbmap.xmin = mapidx[0] * cellsize_cm;
                bbmap.ymin = mapidx[1] * cellsize_cm;
                bbmap.xmax = (mapidx[0] + 1) * cellsize_cm;
                bbmap.ymax = (mapidx[1] + 1) * cellsize_cm;
                if (boundary.Touch(bbmap))
                {
                    rs.Add(mapidx);
                }
            }
            return rs;
        }

        /// <summary>
        /// Does nothing when no ids or no commit object are given. Otherwise it streams every point
        /// batch of those files and marks the tiles under them as invalid.
        /// </summary>
        public void InvalidateMaps(progressCallback cb, commitMapData cmd, int[] fileIDs)
        {
            if (fileIDs.Length < 1)
            {
                return;
            }

            if (cmd == null)
            {
                return;
            }

            foreach (var point in pointDB.iteratePoints(fileIDs, cb))
            {
                InvalidateMaps(cmd, point);
            }
        }

        public void InvalidateMaps(commitMapData cmd, List<DatabaseRecord> pts)
        {
            cmd?.invalidateMaps(pts);
        }

        /// <summary>
        /// x and y are converted with DatabaseRecord.m2cm before the tile holding that position is
        /// invalidated; z is not used.
        /// </summary>
        public void InvalidateMaps(commitMapData cmd, double x, double y, double z)
        {
            if (cmd == null)
            {
                return;
            }

            int E_cm = DatabaseRecord.m2cm(x);
            int N_cm = DatabaseRecord.m2cm(y);
            cmd.invalidateMap(E_cm, N_cm);
        }

        /// <summary>
        /// The box runs from e0 to e0 + boxsize in easting and from n0 to n0 + boxsize in northing.
        /// </summary>
        public List<DatabaseRecord> getPointsInBox(int e0, int n0, int boxsize, int maxVals, bool includePointsOnMaxEdge = true)
        {
            EBoundingBox bb = new EBoundingBox(e0, e0 + boxsize, n0, n0 + boxsize);
            var rs = new List<DatabaseRecord>();
            foreach (var point in pointDB.iteratePointsInBox(bb, null, includePointsOnMaxEdge))
            {
                rs.AddRange(point);
            }
            return rs;
        }

        /// <summary>
        /// Iterates over all points in a bounding box.
        /// </summary>
        /// <param name="bb"></param>
        /// <param name="includePointsOnMaxEdge"></param>
        /// <returns></returns>
        public IEnumerable<DatabaseRecord> iteratePointsInBox(EBoundingBox bb, bool includePointsOnMaxEdge = true)
        {
            // pointDB yields batches; these are flattened lazily, so nothing is read until the
            // caller enumerates.
            foreach (var point in pointDB.iteratePointsInBox(bb, null, includePointsOnMaxEdge))
            {
                foreach (var p in point)
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// Iterates over all points in a tile index. For example tx=0 and ty=0 is the tile from 0 to the tile size
        /// in easting and from 0 to the tile size in northing, where the tile size is the cell size times the map size.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="ty"></param>
        /// <returns></returns>
        public IEnumerable<DatabaseRecord> iteratePointsInTile(int tx, int ty)
        {
            // Uses the level-32 tile width; for example, cellSize 10 and mapsize 256 give 2560, so
            // tx = 2 spans 5120 to 7680. Passing false leaves out points on the upper E and N
            // edges.
            int cellsize_cm = cellSize * m_mapInfo.mapsize;
            int E_cm = tx * cellsize_cm;
            int N_cm = ty * cellsize_cm;
            int E2_cm = E_cm + cellsize_cm;
            int N2_cm = N_cm + cellsize_cm;

            EBoundingBox bb = new EBoundingBox(E_cm, E2_cm, N_cm, N2_cm);
            foreach (var point in pointDB.iteratePointsInBox(bb, null, false))
            {
                foreach (var p in point)
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// Returns all the raw points in the db whose deleted flag equals the given value, note might lead to memory exhaust.
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="deleted"></param>
        /// <returns></returns>
        public List<DatabaseRecord> getPointsInEntireDtm(progressCallback cb, bool deleted)
        {
            List<DatabaseRecord> rs = new List<DatabaseRecord>();
            foreach (var point in pointDB.iteratePoints(cb))
            {
                foreach (var rec in point)
                {
                    // Only records whose deleted flag equals the argument are kept, so separate
                    // calls are needed to get deleted and live points.
                    if (rec.deleted == deleted)
                    {
                        rs.Add(rec);
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// Query all points inside of the boundary, note if you ask for points inside a too large boundary you
        /// might explode the memory.
        /// </summary>
        /// <param name="boundary"></param>
        /// <param name="includeAccepted"></param>
        /// <param name="includeDeleted"></param>
        /// <param name="includeFiltered"></param>
        /// <returns></returns>
        public List<DatabaseRecord> getPointsInBoundary(EPolygon2D boundary, bool includeAccepted, bool includeDeleted, bool includeFiltered)
        {
            List<DatabaseRecord> rs = new List<DatabaseRecord>();
            foreach (var point in pointDB.iteratePointsInPolygon(boundary, null))
            {
                foreach (var rec in point)
                {
                    // A record is dropped as soon as any excluded category applies. For example,
                    // an accepted point that is also deleted is returned only when both
                    // includeAccepted and includeDeleted are true.
                    if (!includeAccepted && rec.IsAccepted)
                    {
                        continue;
                    }

                    if (!includeDeleted && rec.deleted)
                    {
                        continue;
                    }

                    if (!includeFiltered && rec.ne_filtered)
                    {
                        continue;
                    }
                    rs.Add(rec);
                }
            }
            return rs;
        }

        /// <summary>
        /// Returns all the raw points, it might be a lot.
        /// </summary>
        /// <returns></returns>
        public List<DatabaseRecord> getPointsInEntireDtm()
        {
            List<DatabaseRecord> rs = new List<DatabaseRecord>();
            foreach (var points in pointDB.iteratePoints(null))
            {
                foreach (var rec in points)
                {
                    rs.Add(rec);
                }
            }

            return rs;
        }

        /// <summary>
        /// Get all points in a specific file in the db, note there is no guaranty about the order,
        /// and also, might contain millions of points, so might take long time and also use a lot of memory.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public List<DatabaseRecord> getPointsInFile(string filename)
        {
            List<DatabaseRecord> rs = new List<DatabaseRecord>();

            int fid = getFileID(filename, false);
            if (fid == -1) return rs; //file does not exist.
            foreach (var points in pointDB.iteratePoints(new int[] { fid }, null))
            {
                rs.AddRange(points);
            }
            return rs;
        }

        protected List<int> RaiFileIdsToDelete(int[] ids)
        {
            List<int> rs = new List<int>();
            for (int i = 0; i < ids.Length; i++)
            {
                string fn = getNaviEditPathForBlock(ids[i]);
                if (!string.IsNullOrEmpty(fn))
                {
                    List<string> rais = GetAllNaviEditExternalSurfaces(fn);
                    foreach (string fn_rai in rais)
                    {
                        int irai = getFileID(fn_rai, true);
                        rs.Add(irai);
                    }
                }
            }
            return rs;
        }

        public string getNaviEditPathForBlock(int nmid)
        {
            string dbPath = getExternalPath(nmid);
            if (dbPath == null)
            {
                return null;
            }

            if (dbPath.StartsWith("naviedit://"))
            {
                return dbPath;
            }

            return null;
        }

        /// <summary>
        /// The tracker is passed this database on each call, so it can read or store state through
        /// it.
        /// </summary>
        public bool fileModified(int nmid)
        {
            return modifiedFiles.fileModified(nmid, this);
        }

        public void setModified(int nmid, bool modified)
        {
            modifiedFiles.setModified(nmid, modified, this);
        }

        public List<int> getModifiedFiles()
        {
            return modifiedFiles.getModifiedFiles(this);
        }

        /// <summary>
        /// Ids are joined with commas, so [3, 7] becomes "3,7". An empty list is stored as "NONE"
        /// rather than as an empty string.
        /// </summary>
        public void saveModifiedFilesList(List<int> nmid)
        {
            string modifiedFilesString = String.Join(",", nmid.Select(id => id.ToString()));
            if (String.IsNullOrEmpty(modifiedFilesString))
            {
                modifiedFilesString = "NONE";
            }
            setSetting(0, 0, -1, "ModifiedFiles", modifiedFilesString);
        }

        /// <summary>
        /// Both "NONE" and an empty value read back as an empty list. Any entry that fails
        /// Convert.ToInt32 makes the whole result empty instead of throwing.
        /// </summary>
        public List<int> loadModifiedFilesList()
        {
            try
            {
                string modfiedFileStr = getSetting(0, 0, -1, "ModifiedFiles");
                if (String.IsNullOrEmpty(modfiedFileStr))
                {
                    return new List<int>();
                }
                if (modfiedFileStr == "NONE")
                {
                    return new List<int>();
                }
                var rs = modfiedFileStr.Split(',').Select(k => Convert.ToInt32(k)).ToList();
                return rs;
            }
            catch (Exception)
            {
            }

            return new List<int>();
        }

        /// <summary>
        /// The TVG map is keyed by file in x and head in y.
        /// </summary>
        public void setBackscatterTvgMap(int fileid, int head, string s)
        {
            setSetting(fileid, head, -1, "TvgMap", s);
        }

        public string getBackscatterTvgMap(int fileid, int head)
        {
            return getSetting(fileid, head, -1, "TvgMap");
        }

        /// <summary>
        /// Removes only the entry stored at file 0, head 0.
        /// </summary>
        public void removeBackscatterTvgMap()
        {
            removeSetting(0, 0, -1, "TvgMap");
        }

        /// <summary>
        /// Every distinct sourceID is flagged modified before the pointDB check, so files are
        /// flagged even when there is no point store. A caller-supplied cmd only collects invalid
        /// tiles, and the caller must rebuild them. When cmd is null, a private one is created and
        /// the tiles are rebuilt before returning.
        /// </summary>
        public void modifyPoints(List<DatabaseRecord> points, commitMapData cmd, bool changeSpecialFlags = false, progressCallback cb = null, bool modify_z = true)
        {
            if (points == null || points.Count == 0)
            {
                return;
            }

            foreach (int i in points.Select(x => x.sourceID).Distinct())
            {
                setModified(i, true);
            }

            if (this.pointDB == null)
            {
                return;
            }

            // update[j] marks points already written, so each blob is loaded and saved once. For
            // example, with points in blobs A, B, A, step 0 loads A and applies points 0 and 2,
            // step 1 handles B, and step 2 is skipped.
            bool[] update = new bool[points.Count];
            bool createNewMap = false;

            if (cmd == null)
            {
                createNewMap = true;
                cmd = new commitMapData(this);
            }

            for (int i = 0; i < update.Length; i++)
            {
                update[i] = false;
            }

            ProgressHandler ph = new ProgressHandler(cb);

            // Two outer progress steps when this call will also rebuild tiles, otherwise one.
            ph.start((createNewMap) ? 2 : 1, "");

            ph.start(update.Length, "Flagging Points");
            for (int i = 0; i < update.Length; i++)
            {
                ph.tick();
                var p = points[i];

                if (update[i])
                {
                    continue;
                }

                var blob = this.pointDB.loadblob(p.blobID);

                // If the blob cannot be loaded, its points are skipped and stay unflagged, so each
                // later point of that blob tries again.
                if (blob == null)
                {
                    continue;
                }

                for (int j = i; j < update.Length; j++)
                {
                    // The tile is invalidated from the incoming point's position. Points whose
                    // blobIndex falls outside the blob are not applied.
                    if ((points[j].blobID == p.blobID) && (points[j].blobIndex < blob.Count))
                    {
                        if (cmd != null)
                        {
                            cmd.invalidateMap(points[j].E_cm_asInteger, points[j].N_cm_asInteger);
                        }
                        int idx = points[j].blobIndex;

                        if (idx < 0 || idx >= blob.Count)
                        {
                            continue;
                        }

                        // deleted is always copied. Z is copied only with modify_z and keeps the
                        // blob's own X and Y. Scan index, beam index and the filter flag are
                        // copied only with changeSpecialFlags.
                        blob[idx].deleted = points[j].deleted;

                        if (modify_z)
                        {
                            blob[idx].ModifyPosition(blob[idx].X, blob[idx].Y, points[j].Z);
                        }

                        if (changeSpecialFlags)
                        {
                            blob[idx].scanIndex = points[j].scanIndex;
                            blob[idx].beamIndex = points[j].beamIndex;
                            blob[idx].ne_filtered = points[j].ne_filtered;
                        }

                        update[j] = true;
                    }
                }
                this.pointDB.update(blob);
            }
            ph.end();

            ph.tick();

            // Tiles are rebuilt only when this call created the commit object.
            if (createNewMap)
            {
                createMapsFromPoints(ph.start("Creating detail levels"), cmd);
                ph.end();
            }

            ph.tick();
            ph.end();
        }

        /// <summary>
        /// Unlike modifyPoints, this copies only the deleted flag, invalidates tiles from the
        /// stored point positions, and always rebuilds tiles with its own commit object.
        /// indexInBlob is used without a range check, and an empty list returns before anything is
        /// flagged or rebuilt.
        /// </summary>
        public void UpdateModifiedPoints(List<ModifiedPoint> modifiedPoints)
        {
            if (modifiedPoints.Count == 0)
            {
                return;
            }

            foreach (int id in modifiedPoints.Select(x => x.sourceID).Distinct())
            {
                setModified(id, true);
            }

            commitMapData cmd = new commitMapData(this);

            var modifiedBlobs = modifiedPoints.GroupByAttribute(o => o.blobID);
            foreach (var blob in modifiedBlobs)
            {
                int blobId = blob[0].blobID;
                List<DatabaseRecord> b = this.pointDB.loadblob(blobId);

                foreach (var p in blob)
                {
                    int idx = p.indexInBlob;
                    b[idx].deleted = p.deleted;
                    cmd.invalidateMap(b[idx].E_cm_asInteger, b[idx].N_cm_asInteger);
                }

                this.pointDB.update(b);
            }

            createMapsFromPoints(null, cmd);
        }

        /// <summary>
        /// Static and shared by every instance; replacing it changes what createIndexer returns for
        /// all databases.
        /// </summary>
        public static IDBIndexerFactory indexerfactory = new IndexerFactoryV1();
        public static dbRawPointIndexer createIndexer(NaviModelBaseDB db, int fileid)
        {
            return indexerfactory.createIndexer(db, fileid);
        }

        /// <summary>
        /// Progress weights are 20/5/80/5, and the first task counts only for a full rebuild (cmd
        /// is null). A full rebuild invalidates the tile of every point and deletes all stored
        /// tiles first. Leaf boxes at dirty tiles are then removed, tiles are regenerated from
        /// points, and boxes are updated. Any exception is logged under E3491 and swallowed, and
        /// the generation is then left unchanged.
        /// </summary>
        public void createMapsFromPoints(progressCallback cb, commitMapData cmd)
        {
            try
            {
                ProgressTaskList pt = new ProgressTaskList(cb);
                pt.addTask(20, cmd == null);
                pt.addTask(5, true);
                pt.addTask(80, true);
                pt.addTask(5, true);

                if (cmd == null)
                {
                    cmd = getFullCommitMapData(pt.next());
                    removeAllMaps();
                }

                List<MapIndexer> indexers = MapIndexer.getIndexers(this);

                {
                    // These are the file ids of every indexer's map file, so the box passes touch
                    // only those surfaces.
                    List<int> invalidIDList = indexers.Select(k => getFileID(k.GetMapFilename(), false)).ToList();

                    var invalidMaps = cmd.getInvalidMaps();
                    var dpTree = new directdb(this);

                    bbupdater.node n = bbupdater.getTree(invalidMaps);

                    MonitorLockDB();
                    bbupdater.removeLeafBoxesAtDirtyTiles(dpTree, n, invalidIDList, pt.next());
                    MonitorUnLockDB();

                    MapCreateNode.createMapsFromPoints(cmd, indexers, pt.next());

                    MonitorLockDB();
                    bbupdater.updateBoxes(dpTree, n, invalidIDList, pt.next());
                    MonitorUnLockDB();
                }

                increaseGeneration();
            }
            catch (Exception ex)
            {
                ErrorLog.logError("E3491", "Create surfaces. " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the tile of every point in the store as invalid.
        /// </summary>
        private commitMapData getFullCommitMapData(progressCallback cb)
        {
            commitMapData cmd = new commitMapData(this);

            foreach (var points in this.pointDB.iteratePoints(cb))
            {
                cmd.invalidateMaps(points);
            }
            return cmd;
        }

        /// <summary>
        /// For example, a level-32 width of 2560 and xyz (2, 3, 32) give x from 5120 to 7680 and y
        /// from 7680 to 10240.
        /// </summary>
        public EBoundingBox getMapBoundingBox(int[] xyz)
        {
            long cellsize_cm = this.mapSize_cm(xyz[2]);

            return new EBoundingBox()
            {
                xmin = xyz[0] * cellsize_cm,
                xmax = (xyz[0] + 1) * cellsize_cm,
                ymin = xyz[1] * cellsize_cm,
                ymax = (xyz[1] + 1) * cellsize_cm
            };
        }

        public DataPolyline addCleanedRegion(string name, List<EVector3D> area)
        {
            DataPolyline dpl = new DataPolyline();
            dpl.name = name;
            // The list is copied, so later changes to the caller's list do not alter the stored
            // polyline.
            dpl.points = new List<EVector3D>(area);
            dpl.type = DataPolyline.polyType.CleanedArea;
            addPolyline(dpl);


            CleanedRegion cr = new CleanedRegion(dpl);
            // addPolyline runs first, so if the cache has not been loaded yet, loadCleanRegions
            // picks the new region up from storage instead of appending cr.
            lock (cleanRegionLock)
            {
                if (cleanedRegions == null)
                {
                    loadCleanRegions();
                }
                else
                {
                    cleanedRegions.Add(cr);
                }
            }
            return dpl;
        }

        /// <summary>
        /// The export stops entirely the first time the handler returns false.
        /// </summary>
        public void exportRawPoints(DBPointHandler ph, progressCallback cb)
        {
            foreach (var points in pointDB.iteratePoints(cb))
            {
                foreach (var p in points)
                {
                    if (!ph.handleRawPoint(p))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for points without an external id. A rawPointInfo with unset fields means
        /// no scan info was stored.
        /// </summary>
        public rawPointInfo getRawPointInfo(DatabaseRecord p)
        {
            if (!p.hasExternalID)
            {
                return null;
            }

            int scanIndex = p.scanIndex;

            rawPointInfo rs = new rawPointInfo();
            uint timeAndHead;

            // The uint cast keeps a negative scan index from overwriting the sourceID bits. For
            // example, sourceID 5 and scan 7 give 5·2^32 + 7 = 21474836487.
            long key = p.sourceID;
            key <<= 32;
            key |= (uint)scanIndex;

            // Misses (uint.MaxValue) are cached too, so a later setScanInfo is not seen for that
            // key until the cache is cleared.
            if (!this.neidmap.TryGetValue(key, out timeAndHead))
            {
                timeAndHead = getScanTimeHead(p.sourceID, scanIndex);
                this.neidmap[key] = timeAndHead;
                if (neidmap.Count > 100000)
                {
                    neidmap.Clear();
                }
            }

            if (timeAndHead == uint.MaxValue)
            {
                return rs;
            }

            uint time_ms = timeAndHead >> 2;
            uint headIndex = timeAndHead & 3u;
            rs.headIndex = headIndex;
            rs.scanTime_ms = time_ms;
            return rs;
        }

        /// <summary>
        /// Writes z into each non-null vector from vEN[iBeg] to vEN[iEnd] inclusive, read from
        /// surface mapName at the level chosen by calculateQuadLevel. lastPixelHandler is reused
        /// only when its file and level match; a newly built handler is not handed back to the
        /// caller.
        /// </summary>
        public void GetDTMZ(List<EVector3D> vEN, string mapName, int iBeg, int iEnd, int nCellSize, geometryProgress progressCallback, pixelHandler lastPixelHandler = null)
        {
            int zlevel = 0;
            int nCellSize_cm;
            calculateQuadLevel(nCellSize, out zlevel, out nCellSize_cm);

            double inv = 1d / ((double)nCellSize_cm);

            pixelHandler pxlHandler = lastPixelHandler;

            if ((pxlHandler == null) || pxlHandler.fileid != getFileID(mapName, false) || pxlHandler.treeLevel != zlevel)
            {
                pxlHandler = new pixelHandler(zlevel, this, getFileID(mapName, false), true);
            }

            object zdata = pxlHandler.createThreadData();

            // nCellSize 0 means the finest level and a nearest-cell read. Points whose coordinates
            // overflow the cell calculation are skipped and keep their old z.
            if (nCellSize == 0)
            {
                for (int i = iBeg; i <= iEnd; i++)
                {
                    if (progressCallback != null)
                    {
                        progressCallback((double)(i - iBeg) / (double)(iEnd - iBeg));
                    }

                    if (vEN[i] == null) continue;

                    EVector3D p = vEN[i];

                    int x_cm;
                    int y_cm;
                    try
                    {
                        Geometry.calculateMapCell(p.x, p.y, nCellSize_cm, out x_cm, out y_cm);
                    }
                    catch (OverflowException)
                    {
                        continue;
                    }

                    p.z = pxlHandler.getPixel(x_cm, y_cm, zdata);
                }
                return;
            }

            EVector2D np = new EVector2D();
            for (int i = iBeg; i <= iEnd; i++)
            {
                if (vEN[i] != null)
                {
                    EVector3D p = vEN[i];

                    // Interpolation works in cell units, so with 40 cm cells a point at x = 1000
                    // is sampled at 25.
                    np.x = p.x * inv;
                    np.y = p.y * inv;

                    p.z = pxlHandler.getInterpolatedPixel(np, zdata);
                }
            }
        }

        //just for one point
        public int GetDTMZ(EVector3D PointPosition, int nCellSize, GeometryMapDisplayer disp, pixelHandler lastPixelHandler = null)
        {
            int dtmz = Int32.MinValue;
            int level = 0;
            int nCellSize_cm;

            calculateQuadLevel(nCellSize, out level, out nCellSize_cm);
            
            pixelHandler pxlHandler = lastPixelHandler;
            if ((pxlHandler == null) || (pxlHandler.fileid != disp.getMapFileID(this)) || (pxlHandler.treeLevel != level))
            {
                pxlHandler = new pixelHandler(level, this, disp.getMapFileID(this), true);
            }

            object data = pxlHandler.createThreadData();

            if (nCellSize == 0)
            {
                try
                {
                    int x_cm;
                    int y_cm;
                    Geometry.calculateMapCell(PointPosition.x, PointPosition.y, nCellSize_cm, out x_cm, out y_cm);

                    dtmz = pxlHandler.getPixel(x_cm, y_cm, data);
                }
                catch (OverflowException)
                {
                }
            }
            else
            {
                EVector2D np = new EVector2D();
                // As in the list version, these coordinates are divided by the cell size.
                np.x = PointPosition.x / (double)nCellSize_cm;
                np.y = PointPosition.y / (double)nCellSize_cm;

                dtmz = (int)Math.Round(pxlHandler.getInterpolatedPixel(np, data));
            }

            return dtmz;
        }
        
        /// <summary>
        /// Fills map pixels with surface heights. t maps pixel (xx, yy) to world coordinates
        /// through swcorner, u and v, and the cell size follows the longer of the two pixel axes.
        /// Only tiles that exist at that level are visited. Each tile's corners are taken back to
        /// pixel space through the inverse transform to limit the pixel loop.
        /// </summary>
        public void GetDTMZ(IntMap map, Transform t, EPolygon2D bounding, geometryProgress cb, int mapid)
        {
            int css = (int)Math.Max(t.u.Length, t.v.Length);

            int level;
            int cellsize_cm;
            calculateQuadLevel(css, out level, out cellsize_cm);

            double inv = 1d / ((double)cellsize_cm);

            EBoundingBox bigbox = new EBoundingBox();
            // bigbox first holds the world extent of the four image corners, which gives the tile
            // range. Later it is reused for each tile's own rectangle.
            bigbox.Add(t.swcorner);
            bigbox.Add(t.swcorner + t.u * map.w);
            bigbox.Add(t.swcorner + t.v * map.h);
            bigbox.Add(t.swcorner + t.u * map.w + t.v * map.h);

            Transform tinvers = t.invers(); //point transform

            int x0_tile, y0_tile;
            en2tile((int)bigbox.xmin, (int)bigbox.ymin, level, out x0_tile, out y0_tile);

            int x1_tile, y1_tile;
            en2tile((int)bigbox.xmax, (int)bigbox.ymax, level, out x1_tile, out y1_tile);

            // The tile count is used only to scale progress, which advances once per tile whether
            // or not the tile exists.
            int n = (y1_tile - y0_tile + 1) * (x1_tile - x0_tile + 1);
            int ncomp = 0;

            pixelHandler pxlHandler = new pixelHandler(level, this, mapid, true);

            object zdata = pxlHandler.createThreadData();

            for (int iy = y0_tile; iy <= y1_tile; iy++)
            {
                for (int ix = x0_tile; ix <= x1_tile; ix++)
                {
                    if (cb != null)
                    {
                        ncomp++;
                        cb(ncomp / (double)n);
                    }

                    if (!pxlHandler.mapExists(ix, iy, zdata)) continue;

                    {
                        // For example, mapsize 256, 40 cm cells and ix = 3 give x from 30720 to
                        // 40960.
                        bigbox.xmin = ix * m_mapInfo.mapsize * cellsize_cm;
                        bigbox.xmax = (ix + 1) * m_mapInfo.mapsize * cellsize_cm;
                        bigbox.ymin = iy * m_mapInfo.mapsize * cellsize_cm;
                        bigbox.ymax = (iy + 1) * m_mapInfo.mapsize * cellsize_cm;

                        EVector2D V = new EVector2D();

                        EBoundingBox smallbox = new EBoundingBox();
                        smallbox.Add(tinvers.transform(new EVector2D(bigbox.xmin, bigbox.ymin)));
                        smallbox.Add(tinvers.transform(new EVector2D(bigbox.xmax, bigbox.ymin)));
                        smallbox.Add(tinvers.transform(new EVector2D(bigbox.xmin, bigbox.ymax)));
                        smallbox.Add(tinvers.transform(new EVector2D(bigbox.xmax, bigbox.ymax)));

                        for (int yy = (int)smallbox.ymin - 1; yy <= (int)smallbox.ymax; yy++)
                        {
                            // V starts two pixels left and gains u before each test, so at column
                            // xx it equals t.transform(xx, yy).
                            V = t.transform((int)smallbox.xmin - 2, yy);
                            for (int xx = (int)smallbox.xmin - 1; xx <= (int)smallbox.xmax; xx++)
                            {
                                V += t.u;
                                // The tile-rectangle test makes each pixel come from the tile that
                                // contains it, even though the inverse-transformed range overlaps
                                // neighbours.
                                if (xx >= 0 && yy >= 0 && xx < map.w && yy < map.h && bigbox.Contains(V.x, V.y))
                                {
                                    int dtmz = 0;
                                    EVector2D np = new EVector2D();
                                    np.x = V.x * inv;
                                    np.y = V.y * inv;

                                    dtmz = (int)pxlHandler.getInterpolatedPixel(np, zdata);
                                    // int.MinValue from interpolation means no data, and the pixel
                                    // is left untouched. A null bounding polygon accepts every
                                    // position.
                                    if (dtmz != Int32.MinValue)
                                    {
                                        if (bounding == null || bounding.Contains(V.x, V.y))
                                            map.setPixel(xx, yy, dtmz);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guards cleanedRegions; every load, read and append of the cache happens inside this
        /// lock.
        /// </summary>
        private object cleanRegionLock = new object();
        /// <summary>
        /// Rebuilds the cache from the stored polylines, dropping anything added only in memory.
        /// </summary>
        public void updateRegionList()
        {
            lock (cleanRegionLock)
            {
                loadCleanRegions();
            }
        }
        /// <summary>
        /// Returns a new list, so callers can iterate outside the lock; the CleanedRegion objects
        /// themselves are shared.
        /// </summary>
        public List<CleanedRegion> getCleanedRegions()
        {
            List<CleanedRegion> rs = new List<CleanedRegion>();
            lock (cleanRegionLock)
            {
                if (cleanedRegions == null)
                {
                    loadCleanRegions();
                }

                foreach (CleanedRegion cr in cleanedRegions)
                {
                    rs.Add(cr);
                }
            }
            return rs;
        }

        public List<CleanedRegion> getCleanedRegions(long x0_cm, long y0_cm, long x1_cm, long y1_cm)
        {
            List<CleanedRegion> rs = new List<CleanedRegion>();
            lock (cleanRegionLock)
            {
                if (cleanedRegions == null)
                {
                    loadCleanRegions();
                }

                foreach (CleanedRegion cr in cleanedRegions)
                {
                    if (cr.touchesBox(x0_cm, y0_cm, x1_cm, y1_cm))
                    {
                        rs.Add(cr);
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// Null until first use. loadCleanRegions replaces it and must be called with
        /// cleanRegionLock held.
        /// </summary>
        List<CleanedRegion> cleanedRegions = null;
        private void loadCleanRegions()
        {
            // Only polylines of type CleanedArea become regions.
            cleanedRegions = new List<CleanedRegion>();
            foreach (DataPolyline pl in getPolyLines())
            {
                if (pl.type == DataPolyline.polyType.CleanedArea)
                {
                    cleanedRegions.Add(new CleanedRegion(pl));
                }
            }
        }

        /// <summary>
        /// Visits every occupied level-32 tile of the surface in x-then-y order, not only those
        /// near the region, and hands each loaded tile to handleMap. Iteration stops as soon as
        /// handlecell returns false. The region's bounding box is used only for the progress total,
        /// dblox² + dbloxy².
        /// </summary>
        public void iterateCells(EPolygon2D region, int surfaceid, Func<int, int, int, bool, bool> handlecell, progressCallback cb = null)
        {
            var maps = getMapsByLookup(surfaceid, 32);
            maps.Sort(sss);

            int irainterval = cellSize;

            // WA is the level-32 tile width in cm; for example, cellSize 10 and mapsize 256 give
            // 2560.
            int WA = irainterval * m_mapInfo.mapsize;

            // V is scratch space that handleMap overwrites for each corner test.
            EVector2D V = new EVector2D(); //leftmost bottom corner
            long E_orig, N_orig;
            int x_orig, y_orig;

            EBoundingBox bb = region.getBoundingBox();

            int tile_t8_x, tile_t8_y;
            en2tile((int)bb.xmin, (int)bb.ymin, 32, out tile_t8_x, out tile_t8_y);
            tile2en(tile_t8_x, tile_t8_y, 32, out E_orig, out N_orig);
            x_orig = (int)E_orig;
            y_orig = (int)N_orig;

            en2tile((int)bb.xmax, (int)bb.ymax, 32, out tile_t8_x, out tile_t8_y);
            tile2en(tile_t8_x, tile_t8_y, 32, out E_orig, out N_orig);
            int x1_orig = (int)E_orig;
            int y1_orig = (int)N_orig;

            int dblox = (x1_orig - x_orig) / WA + 1;
            int dbloxy = (y1_orig - y_orig) / WA + 1;


            double progressDone = 0;
            double progressAll = dblox * dblox;
            progressAll += dbloxy * dbloxy;

            foreach (var map in maps)
            {
                int mapXidx = map[0];
                int mapYidx = map[1];
                int mapX = mapXidx * m_mapInfo.mapsize * cellSize;
                int mapY = mapYidx * m_mapInfo.mapsize * cellSize;

                if (cb != null)
                {
                    cb(progressDone / progressAll, null);
                }
                progressDone++;

                int[] intMap = this.loadMap(surfaceid, mapXidx, mapYidx, 32);

                if (intMap == null)
                {
                    continue;
                }

                if (!handleMap(V, mapX, mapY, WA, irainterval, region, intMap, handlecell))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Walks the cells row by row in the same order as the tile array. It tests each cell's
        /// four corners against the region and carries the right-hand results over as the next
        /// cell's left-hand ones, so each step adds only two new tests. Cells with no corner inside
        /// are skipped, so a region lying inside one cell without covering a corner gives no call.
        /// Other cells call handlecell with the cell centre, the raw value (int.MinValue included)
        /// and true when fewer than four corners are inside.
        /// </summary>
        private bool handleMap(
            EVector2D V,
            int mapX, int mapY, int dbNodeSize, int dbCellSize,
            EPolygon2D region,
            int[] intMap,
            Func<int, int, int, bool, bool> handlecell)
        {
            // Integer halving gives the centre offset; for example, a cell of 10 at x = 20 in a
            // tile starting at 5120 is reported at 5125.
            int dbcellsize = dbCellSize / 2;
            int imagecellsize = dbCellSize;

            int idx = 0;
            for (int y = 0; y < dbNodeSize; y += dbCellSize)
            {
                V.x = mapX;
                V.y = mapY + y;
                bool insideLL = region.pointInside(V);

                V.x = mapX;
                V.y = mapY + y + imagecellsize;
                bool insideUL = region.pointInside(V);
                for (int x = 0; x < dbNodeSize; x += dbCellSize)
                {
                    int dtmz = intMap[idx++];

                    V.x = mapX + x + imagecellsize;
                    V.y = mapY + y;
                    bool insideLR = region.pointInside(V);

                    V.x = mapX + x + imagecellsize;
                    V.y = mapY + y + imagecellsize;
                    bool insideUR = region.pointInside(V);

                    int insideCount = 0;
                    if (insideLR)
                    {
                        insideCount++;
                    }
                    if (insideUR)
                    {
                        insideCount++;
                    }
                    if (insideUL)
                    {
                        insideCount++;
                    }
                    if (insideLL)
                    {
                        insideCount++;
                    }

                    insideUL = insideUR;
                    insideLL = insideLR;

                    if (insideCount == 0)
                    {
                        continue;
                    }

                    bool allInside = insideCount == 4;
                    if (!handlecell(mapX + x + dbcellsize, mapY + y + dbcellsize, dtmz, !allInside))
                    {
                        return false;
                    }
                }
            }
            return true;
        }



        /// <summary>
        /// Orders tile entries by x, then by y; the level is ignored because all entries here are
        /// level 32.
        /// </summary>
        private int sss(int[] a, int[] b)
        {
            int i = a[0].CompareTo(b[0]);
            if (i != 0) return i;
            i = a[1].CompareTo(b[1]);
            if (i != 0) return i;
            return 0;
        }
    }
}
