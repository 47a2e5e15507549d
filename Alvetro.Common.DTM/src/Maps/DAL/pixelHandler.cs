/*
 * Reads and writes single pixels of a tiled raster at one tree level, loading whole tiles on
 * demand through the tiledb interface. Loaded tiles sit in a linked list with recently found ones
 * near the front. Past 1000 tiles the list evicts from the back and saves dirty tiles as they go.
 * A reader/writer scheme on lockCnt guards the list, and each container's own monitor guards its
 * pixels. Callers can pass a per-thread object from createThreadData to reuse the last tile they
 * hit. With fastCheck, a coarser index tile decides whether a tile exists before it is loaded.
 * getInterpolatedPixel combines up to four pixels bilinearly and treats int.MinValue as "no data".
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Alvetro.Common.DTM.Maps.DAL
{
    public class pixelHandler
    {
        public const int invalidPixel = int.MinValue;
        public int mapSize;
        public int mapSizeShift;
        public int fileid;
        public int treeLevel;

        /// <summary>
        /// Source and sink of the tile arrays; it also supplies mapSizeShift, the log2 of the tile
        /// edge length.
        /// </summary>
        tiledb db;
        bool _fastCheck;
        /// <summary>
        /// Containers of loaded tiles. New and frequently hit tiles go to the front and eviction
        /// takes from the back.
        /// </summary>
        LinkList list = new LinkList();

        private class container : LinkList.Element
        {
            public int[]? map;
            public int X;
            public int Y;
            public bool dirty;
            /// <summary>
            /// Set under the container's lock when the tile leaves the list, so a per-thread
            /// shortcut to it is no longer used.
            /// </summary>
            public volatile bool evicted;
            public container(int mapX, int mapY)
            {
                this.X = mapX;
                this.Y = mapY;
            }

            public container(int mapX, int mapY, pixelHandler ph)
            {
                var ti = new DTMTileInfo();
                ti.tX = mapX;
                ti.tY = mapY;
                ti.level = ph.treeLevel;
                ti.mapID = ph.fileid;
                map = ph.db.loadMap(ti);

                this.X = mapX;
                this.Y = mapY;
            }

            /// <summary>
            /// Allocates an all-invalid square tile only if none was loaded, so the first write
            /// into an empty tile leaves its other pixels as no-data.
            /// </summary>
            internal void createMap(int mapres)
            {
                if (map == null)
                {
                    map = new int[mapres * mapres];
                    for (var i = 0; i < map.Length; i++)
                        map[i] = int.MinValue;
                }
            }
        }

        public pixelHandler(int treeLevel, tiledb db, int fileID, bool fastCheck)
        {
            this.treeLevel = treeLevel;
            this.db = db;

            this.mapSizeShift = db.getMapSizeShift();
            this.mapSize = 1 << mapSizeShift;
            this.fileid = fileID;
            this._fastCheck = fastCheck;
        }

        private void saveMap(container map)
        {
            // Tiles that are clean, unloaded or entirely int.MinValue are not written.
            if (!map.dirty) return;
            if (map.map == null) return;

            var allInt64Min = true;
            for (var i = 0; i < map.map.Length; i++)
                if (map.map[i] != int.MinValue)
                {
                    allInt64Min = false;
                    break;
                }

            if (allInt64Min)
                return;

            var t = new DTMTileInfo();
            t.tX = map.X;
            t.tY = map.Y;
            t.level = this.treeLevel;
            t.mapID = this.fileid;
            db.saveMap(t, map.map); ;
        }

        private void houseceeping()
        {
            // Evicts from the back until at most 1000 tiles remain. Each evicted tile is flagged
            // and saved under its own lock, so it cannot change while it is being written.
            while (list.Count > 1000)
            {
                writeLock();
                var lastmap = (container)list.DequeueLast();
                if (lastmap != null)
                    lock (lastmap)
                    {
                        lastmap.evicted = true;
                        saveMap(lastmap);
                    }
                writeUnLock();
            }
        }

        /// <summary>
        /// Empties the whole list, saving each dirty tile. cb gets the number of tiles already
        /// handled, from 0 up to the starting count minus 1.
        /// </summary>
        public void saveAll(Action<int> cb)
        {
            var c = list.Count;
            while (list.Count > 0)
            {
                cb((int)(c - list.Count));
                writeLock();
                var lastmap = (container)list.DequeueLast();
                writeUnLock();
                saveMap(lastmap);
            }
        }

        private container getMap(int mapX, int mapY, object? td)
        {
            // When the index says the tile does not exist, a fresh unlisted container with a null
            // map is returned, so reads yield int.MinValue without touching the database.
            if (_fastCheck && !tileExists(mapX, mapY))
                return new container(mapX, mapY);

            container? map;
            ThreadData? d = null;

            // Fast path: the thread's last tile is reused if it still matches and has not been
            // evicted, and then no lock is taken.
            if (td != null)
            {
                d = (ThreadData)td;
                map = d.lastMap;
                if (map != null && !map.evicted && map.X == mapX && map.Y == mapY)
                    return map;
            }
            var iterations = 0;
            readLock();
            map = (container)list.First;
            while (map != null)
            {
                iterations++;
                if (map.X == mapX && map.Y == mapY)
                {
                    readUnlock();

                    // A hit found more than 20 steps deep is moved to the front, which keeps busy
                    // tiles near the head and away from eviction.
                    if (iterations > 20)
                    {
                        writeLock();
                        list.Remove(map);
                        list.AddFirst(map);
                        writeUnLock();
                    }

                    if (d != null)
                        d.lastMap = map;
                    return map;
                }

                map = (container)map.Next;
            }
            readUnlock();

            // The tile is read from the database with no lock held, so other threads can keep
            // reading the list during the load.
            var newMap = new container(mapX, mapY, this);

            writeLock();
            // The list is searched again under the write lock because another thread may have
            // inserted the same tile during the load; in that case its container wins and the
            // freshly loaded one is dropped.
            map = (container)list.First;
            while (map != null)
            {
                if (map.X == mapX && map.Y == mapY)
                {
                    writeUnLock();

                    if (d != null)
                        d.lastMap = map;
                    return map;
                }

                map = (container)map.Next;
            }


            map = newMap;
            list.AddFirst(map);
            writeUnLock();

            houseceeping();


            if (d != null)
                d.lastMap = map;

            return map;
        }

        /// <summary>
        /// lockCnt holds the number of active readers while it is 0 or more. A writer subtracts
        /// 1000, so any negative value blocks new readers and other writers, which retry every
        /// millisecond.
        /// </summary>
        private void readLock()
        {
            while (true)
            {
                lock (this)
                {
                    if (this.lockCnt >= 0)
                    {
                        this.lockCnt += 1;
                        break;
                    }
                }
                Thread.Sleep(1);
            }
            
        }
        private void readUnlock()
        {
            lock (this)
                this.lockCnt -= 1;
        }
        private void writeUnLock()
        {
            lock (this)
                this.lockCnt += 1000;
        }

        /// <summary>
        /// Claims writer status first, then waits for readers to drain. For example, with 2 readers
        /// lockCnt becomes -998 and reaches -1000 only after both call readUnlock.
        /// </summary>
        private void writeLock()
        {
            while (true)
            {
                lock (this)
                {
                    if (this.lockCnt >= 0)
                    {
                        this.lockCnt -= 1000;
                        break;
                    }
                }
                Thread.Sleep(1);
            }

            while (this.lockCnt != -1000)
                Thread.Sleep(1);
        }


        int lockCnt;
        /// <summary>
        /// Returns an opaque per-caller object for the threadData parameters. Passing null instead
        /// just disables the last-tile shortcut.
        /// </summary>
        public object createThreadData()
        {
            return new ThreadData();
        }

        /// <summary>
        /// Index tiles keyed by packed coordinates. Once read, an entry, including a null one, is
        /// never reloaded or removed.
        /// </summary>
        Dictionary<long, int[]> indexTiles = new Dictionary<long, int[]>();
        public bool mapExists(int mapX, int mapY, object threadData)
        {
            if (this._fastCheck)
                return tileExists(mapX, mapY);

            // Without fastCheck, existence means the tile could be loaded, which caches it.
            return this.getMap(mapX, mapY, threadData).map != null;
        }

        public int getPixel(int globalX, int globalY, int localX, int localY, object threadData)
        {
            // Brings the in-tile coordinates into 0..mapSize-1 and moves the tile index to match.
            // For example, with mapSize 256 a localX of -1 becomes 255 in tile globalX-1. This
            // lets interpolation ask for neighbours across tile edges.
            while (localX >= mapSize)
            {
                localX -= mapSize;
                globalX += 1;
            }

            while (localX < 0)
            {
                localX += mapSize;
                globalX -= 1;
            }

            while (localY >= mapSize)
            {
                localY -= mapSize;
                globalY += 1;
            }

            while (localY < 0)
            {
                localY += mapSize;
                globalY -= 1;
            }

            var map = getMap(globalX, globalY, threadData);
            if (map.map == null) return int.MinValue;

            var data = map.map;
            if (data == null)
                return int.MinValue;

            // Row-major index: localX + localY * mapSize.
            var idx = localX + (localY << mapSizeShift);
            if (idx < 0) return int.MinValue;
            if (idx >= data.Length) return int.MinValue;


            return data[idx];

        }

        /// <summary>
        /// tx and ty are tile coordinates at treeLevel. Shifting by mapSizeShift picks the index
        /// tile one mapSizeShift coarser, and the low bits pick its cell. For example, with shift
        /// 8, tile (300, 5) is cell 44 + 5*256 = 1324 of index tile (1, 0).
        /// </summary>
        bool tileExists(int tx, int ty)
        {
            int mapX;
            int mapY;

            mapX = tx >> mapSizeShift;
            mapY = ty >> mapSizeShift;


            long mx = mapX;
            long my = mapY;

            // mapX goes in the upper 32 bits and mapY in the lower 32; the mask stops a negative
            // mapY from filling the upper half with sign bits.
            var key = (mx<<32) | (my & 0xffffffffL);

            int[]? map;
            lock (indexTiles)
            {
                if (!indexTiles.TryGetValue(key, out map))
                {
				    var ti = new DTMTileInfo();
				    ti.tX = mapX;
				    ti.tY = mapY;
				    ti.level = this.treeLevel - mapSizeShift;
				    ti.mapID = fileid;
                    map = db.loadMap(ti);
                    this.indexTiles[key] = map;
                }
            }

            if (map == null) return false;

            int idx;

            mapX = tx & (mapSize - 1);
            mapY = ty & (mapSize - 1);
            idx = mapX + (mapY << mapSizeShift);

            if (idx < 0) return false;
            if (idx >= map.Length) return false;

            // A tile counts as present when its index cell holds anything other than int.MinValue.
            return map[idx] != int.MinValue;
        }

        /// <summary>
        /// The local coordinates are used as given, unlike in getPixel, so they must already be in
        /// 0..mapSize-1.
        /// </summary>
        public void setPixel(int globalX, int globalY, int localX, int localY, int z, object threadData)
        {
            var map = getMap(globalX, globalY, threadData);

            lock (map)
            {
                if (map.map == null) map.createMap(mapSize);
                map.dirty = true;
                map.map[localX + (localY << mapSizeShift)] = z;
            }
        }

        public void setPixel(int x, int y, int val, object threadObj)
        {
            // Arithmetic shift and mask split a pixel coordinate, also for negative values. For
            // example, with shift 8, x = -1 gives tile -1 and local 255.
            var globalX = x >> mapSizeShift;
            var globalY = y >> mapSizeShift;
            var localX = x & (mapSize - 1);
            var localY = y & (mapSize - 1);

            this.setPixel(globalX, globalY, localX, localY, val, threadObj);
        }

        public int getPixel(int X, int Y, object threadObj)
        {
            var globalX = X >> mapSizeShift;
            var globalY = Y >> mapSizeShift;
            var localX = X & (mapSize - 1);
            var localY = Y & (mapSize - 1);

            return this.getPixel(globalX, globalY, localX, localY, threadObj);
        }

        public double getInterpolatedPixel(EVector2D exactPixel, object threadObj)
        {
            return getInterpolatedPixel(exactPixel.x, exactPixel.y, threadObj);
        }

        /// <summary>
        /// Bilinear interpolation over pixel centres. The result is normalized by the total weight
        /// of the valid neighbours only, and the function returns -2.1474836480E9, which equals
        /// int.MinValue, when no usable value exists.
        /// </summary>
        public double getInterpolatedPixel(double x, double y, object threadObj)
        {
            {
                var x0 = (int)Math.Floor(x);
                var y0 = (int)Math.Floor(y);

                // When the pixel containing the point is invalid, only points lying exactly on its
                // lower x or y edge go on to interpolation.
                if (getPixel(x0, y0, threadObj) == int.MinValue)
                {
                    var dx = x - x0;
                    var dy = y - y0;
                    if (dx > 0 && dy > 0)
                        return -2.1474836480E9;
                }
            }

            int globalX;
            int globalY;

            int localX;
            int localY;

            double fx;
            double fy;

            // Pixel centres sit at +0.5. For example, x = 10.7 gives mx 10.2, localX 10 and fx
            // 0.2, so pixels 10 and 11 get weights 0.8 and 0.2 along x.
            var mx = (x - 0.5);
            var my = (y - 0.5);

            localX = (int)Math.Floor(mx);
            localY = (int)Math.Floor(my);

            fx = mx - localX;
            fy = my - localY;

            double w;
            double wsum = 0.0;

            double t;
            double tsum = 0.0;

            globalX = localX >> mapSizeShift;
            globalY = localY >> mapSizeShift;

            localX &= mapSize - 1;
            localY &= mapSize - 1;

            // localX+1 or localY+1 can equal mapSize here; getPixel then moves into the
            // neighbouring tile.
            var z00 = getPixel(globalX, globalY, localX, localY, threadObj);


            if (z00 != int.MinValue)
            {
                w = (1 - fx) * (1 - fy);
                wsum += w;
                tsum += z00 * w;
            }

            var z10 = getPixel(globalX, globalY, localX + 1, localY, threadObj);
            if (z10 != int.MinValue)
            {
                w = (fx) * (1 - fy);
                wsum += w;
                tsum += z10 * w;
            }

            var z01 = getPixel(globalX, globalY, localX, localY + 1, threadObj);
            if (z01 != int.MinValue)
            {
                w = (1 - fx) * (fy);
                wsum += w;
                tsum += z01 * w;
            }

            var z11 = getPixel(globalX, globalY, localX + 1, localY + 1, threadObj);
            if (z11 != int.MinValue)
            {
                w = (fx) * (fy);
                wsum += w;
                tsum += z11 * w;
            }

            //naive method to limit extrapolation up to mapcellsize
            if (fx < 0.5 && z00 == int.MinValue && z01 == int.MinValue)
                return -2.1474836480E9;

            if (fx > 0.5 && z10 == int.MinValue && z11 == int.MinValue)
                return -2.1474836480E9;

            if (fy < 0.5 && z00 == int.MinValue && z10 == int.MinValue)
                return -2.1474836480E9;

            if (fy > 0.5 && z01 == int.MinValue && z11 == int.MinValue)
                return -2.1474836480E9;


            // All four samples are invalid.
            if (wsum == 0) return -2.1474836480E9;

            return tsum / wsum;
        }

        /// <summary>
        /// Per-caller memo of the last tile returned by getMap.
        /// </summary>
        class ThreadData
        {
            public container? lastMap;
        }

        public interface tiledb
        {
            int getMapSizeShift();
            void saveMap(DTMTileInfo dtmTile, int[] tile);
            int[]? loadMap(DTMTileInfo dtmTile);
        }
    }
}
