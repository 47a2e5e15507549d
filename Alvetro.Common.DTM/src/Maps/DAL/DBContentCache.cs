/*
 * Caches digital terrain tiles in memory in front of a NaviModelBaseDB and delays the writes.
 * loadMap reads a tile through to the database once and keeps the result. ProduceMapData replaces
 * a tile's contents and marks it dirty. removeMap and setSetting only queue work. Flush runs under
 * the database monitor lock: it first runs the queued operations, then empties the whole tile
 * cache and writes every dirty tile back. ConsumeMapData calls Flush once 1000 or more tiles are
 * cached, which bounds memory.
 */
#nullable enable

using Alvetro.Common.BasicStructure;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Maps.DAL
{
    public class DBContentCache
    {
        public NaviModelBaseDB db;

        public long cellSize => db.cellSize;

        /// <summary>
        /// Entries stay only until the next Flush, which removes every key, clean or dirty, so a
        /// later loadMap goes back to the database.
        /// </summary>
        ConcurrentDictionary<DTMTileInfo, CacheMap> cache 
            = new ConcurrentDictionary<DTMTileInfo, CacheMap>();

        /// <summary>
        /// Queued removals and z range updates. They take effect only in Flush, and they run there
        /// before the cached tiles are written.
        /// </summary>
        List<flushItem> flushItems = new List<flushItem>();

        /// <summary>
        /// Remembers the id returned for each file name, so the database is asked at most once per
        /// name unless two first calls race.
        /// </summary>
        ConcurrentDictionary<string, int> fileIDs
            = new ConcurrentDictionary<string, int>();

        public DBContentCache(NaviModelBaseDB db)
        {
            this.db = db;
        }



        public void Flush()
        {
            db.MonitorLockDB();
            try
            {
                List<flushItem> items;
                // The list is copied under its lock and the items run outside it, so removeMap and
                // setSetting on other threads are not blocked during database work.
                lock (this.flushItems) items = this.flushItems.ToList();
                foreach (var i in items) i.flush(db);
                // Only the executed prefix is removed; items queued while the copy was being
                // flushed stay for the next Flush.
                lock (this.flushItems) this.flushItems.RemoveRange(0, items.Count);
                
                foreach (var k in this.cache.Keys.ToList())
                {
                    CacheMap? c;
                    if (this.cache.TryRemove(k, out c))
                        if (c.dirty)
                        {
                            // A tile with no usable cell is treated as empty: its stored map is
                            // removed and its cell count is set to 0.
                            if (fetchMinMax(c.map, out var zmin, out var zmax, out var numcells))
                            {
                                db.saveMap(c.dtmTile, c.map);
                                // Only level 32 tiles get a cell count and z range written here;
                                // other levels store just the map.
                                if (c.dtmTile.level == 32)
                                {
                                    db.setNumCells(c.dtmTile, numcells);
                                    db.setZMinMax(c.dtmTile, zmin, zmax);
                                }
                            }
                            else
                            {
                                db.setNumCells(c.dtmTile, 0);
                                db.removeMap(c.dtmTile);
                            }
                            c.dirty = false;
                        }
                }
            }

            finally
            {
                db.MonitorUnLockDB();
            }

                      

        }

        

        /// <summary>
        /// Skips int.MinValue and int.MaxValue as no-data cells. For example [5, MinValue, 9] gives
        /// numcells 2, zmin 5 and zmax 9. It returns false for a null array or when no cell is
        /// usable.
        /// </summary>
        private bool fetchMinMax(int[]? tile, out int zmin, out int zmax, out int numcells)
        {
            zmin = int.MaxValue;
            zmax = int.MinValue;
            numcells = 0;

            if (tile == null) return false;

            for (var i = 0; i < tile.Length; i++)
                if (tile[i] != int.MinValue && tile[i] != int.MaxValue)
                {
                    numcells += 1;
                    if (tile[i] > zmax) zmax = tile[i];
                    if (tile[i] < zmin) zmin = tile[i];
                }

            if (zmin == int.MaxValue) return false;
            if (zmax == int.MinValue) return false;

            return true;
        }

        CacheMap getCacheMap(DTMTileInfo dtmTile)
        {
            if (this.cache.TryGetValue(dtmTile, out var map)) return map;

            map = new CacheMap();
            map.dtmTile.tX = dtmTile.tX;
            map.dtmTile.tY = dtmTile.tY;
            map.dtmTile.level = dtmTile.level;
            map.dtmTile.mapID = dtmTile.mapID;
            // If another thread added the tile first, its stored map is returned instead.
            return this.cache.GetOrAdd(dtmTile, map);
        }

        public int[]? loadMap(int tx, int ty, int tz, int id)
        {
            return loadMap(new DTMTileInfo(tx, ty, tz, id));
        }

        public int[]? loadMap(DTMTileInfo dtmTile)
        {
            var map = getCacheMap(dtmTile);
            // dataValid separates "not read yet" from "read and the database had nothing", so a
            // missing tile is cached as null and not fetched again.
            if (map.dataValid) return map.map;
            map.map = db.loadMap(dtmTile);
            map.dataValid = true;
            return map.map;
        }

        public delegate void onSaveMapDel(DTMTileInfo dtmTile, int[] data);
        public event onSaveMapDel onSaveMap;

        public void ProduceMapData(DTMTileInfo dtmTile, int[] data)
        {
            // Subscribers are called for every call, even when the content turns out to be
            // unchanged below.
            if(onSaveMap!=null)
                onSaveMap(dtmTile, data);

            var map = getCacheMap(dtmTile);
            if (map.map != null && map.map.Length == data.Length)
            {
                // An element-wise equal array leaves the dirty flag as it was, so resubmitting the
                // same data causes no write.
                var eq = true;
                for (var i = 0; i < data.Length; i++)
                    if (data[i] != map.map[i])
                    {
                        eq = false;
                        break;
                    }

                if (eq) return; // no action is needed, same content was given
            }

            // The data is copied so later changes to the caller's array do not reach the cache.
            map.map = (int[])data.Clone();
            map.dirty = true;
            map.dataValid = true;
        }

        public void ConsumeMapData()
        {
            // Each call is a possible flush point; below 1000 cached tiles it does nothing.
            if (this.cache.Count >= 1000) Flush();
        }

        private class CacheMap
        {
            public DTMTileInfo dtmTile;

            public int[]? map;
            public bool dirty;
            public bool dataValid;
        }

        public int getFileID(string fn)
        {
            if (this.fileIDs.TryGetValue(fn, out var id)) return id;
            id = db.getFileID(fn, true);
            this.fileIDs.TryAdd(fn, id);

            return id;
        }

        /// <summary>
        /// Queued only; the removal reaches the database at the next Flush, with z used as the
        /// level and fileID as the map id.
        /// </summary>
        public void removeMap(int x, int y, int z, int fileID)
        {
            var f = new removeMapFlushItem();
            f.x = x;
            f.y = y;
            f.z = z;
            f.fileID = fileID;

            lock (this.flushItems) this.flushItems.Add(f);
        }

        public DatabaseRecord[] GetPointsInTileAsArray(int tx, int ty)
        {
            return db.iteratePointsInTile(tx, ty).ToArray();
        }

        /// <summary>
        /// Queued like removeMap; the z range is written at the next Flush.
        /// </summary>
        public void setSetting(DTMTileInfo dtmTile, int zmin, int zmax)
        {
            var f = new setSettingFlushItem();
            f.dtmTile = dtmTile;
            f.zmin = zmin;
            f.zmax = zmax;

            lock (this.flushItems) this.flushItems.Add(f);
        }

        private abstract class flushItem
        {
            public abstract void flush(NaviModelBaseDB db);
        }

        private class removeMapFlushItem : flushItem
        {
            public int x;
            public int y;
            public int z;
            public int fileID;

            public override void flush(NaviModelBaseDB db)
            {
                var t = new DTMTileInfo();
                t.tX = x;
                t.tY = y;
                t.level = z;
                t.mapID = fileID;
                db.removeMap(t);
            }

        }

        private class setSettingFlushItem : flushItem
        {
            public DTMTileInfo dtmTile;
            public int zmin;
            public int zmax;

            public override void flush(NaviModelBaseDB db)
            {
                db.setZMinMax(dtmTile, zmin, zmax);
            }
        }
    }
}
