/// ////////////////////////////////////// CreateMapHelper ////////////////////////////////

using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Threading;

namespace CaltaTec
{
    /// ////////////////////////////////////// CreateInterpolateTree ////////////////////////////////

    public class CreateInterpolateTree
    {
        /// <summary>
        /// Tile coordinates and level of this node. The root is at level 0, its children are at
        /// level 1 with x and y of -1 or 0, and each deeper level doubles the parent's coordinates
        /// and adds one bit. Level 32 marks a leaf.
        /// </summary>
        int x, y, z;
        /// <summary>
        /// Pixel grid of this node, row-major with stride mapsize. Leaves load it from the cache.
        /// Inner nodes build it from their children. The value int.MinValue marks an empty cell.
        /// </summary>
        int[] myMap;
        /// <summary>
        /// Quadrants indexed as xbit + 2*ybit. The same layout is used by addMap and by the
        /// averaging loop in create.
        /// </summary>
        CreateInterpolateTree[] Childs = new CreateInterpolateTree[4];
        /// <summary>
        /// Height range seen below this node. zmin staying at int.MaxValue means no value was
        /// found, and the parent then skips this child.
        /// </summary>
        int zmin = int.MaxValue, zmax = int.MinValue;

        private CreateInterpolateTree(int tx, int ty, int tz)
        {
            x = tx;
            y = ty;
            z = tz;
        }

        /// <summary>
        /// Descends one level per call until level 32, creating missing children on the way. map[0]
        /// and map[1] are tile coordinates and map[2] is their level. At the root the sign picks
        /// the child. For example, map {5,-3,..} gives m1=1 and m2=0, so a child at (0,-1) in slot
        /// 1. Deeper, the bit (map[2]-z-1) of each coordinate is taken, most significant first.
        /// </summary>
        private void addMap(int[] map)
        {
            if (z == 32)
                return;

            int m1, m2, m3;
            if (z == 0)
            {
                m1 = m2 = 0;
                if (map[0] >= 0) m1 = 1;
                if (map[1] >= 0) m2 = 1;
                m3 = m1 + (m2 << 1);
                if (Childs[m3] == null)
                {
                    Childs[m3] = new CreateInterpolateTree(m1 - 1, m2 - 1, z + 1);
                }
            }
            else
            {
                m1 = ((map[0] >> (map[2] - z - 1)) & 1);
                m2 = ((map[1] >> (map[2] - z - 1)) & 1);
                m3 = m1 + (m2 << 1);
                if (Childs[m3] == null)
                {
                    Childs[m3] = new CreateInterpolateTree((x << 1) + m1, (y << 1) + m2, z + 1);
                }
            }
            Childs[m3].addMap(map);
        }
        /// <summary>
        /// Builds the whole tree up front from the list of map IDs. Entries that share a path reuse
        /// the existing nodes, so duplicates add no new leaves.
        /// </summary>
        public CreateInterpolateTree(List<int[]> maps)
        {
            x = 0;
            y = 0;
            z = 0;
            foreach (int[] m in maps)
                addMap(m);
        }
        /// <summary>
        /// Post-order walk. Children are finished first so their maps exist before this node
        /// averages them. progress counts processed nodes and is threaded through the recursion,
        /// with cb called once per node.
        /// </summary>
        private int create(NaviModelBaseDB db, int fileid, System.Action<int> cb, int progress, DBContentCache dbCache)
        {
            DTMTileInfo info = new DTMTileInfo()
            {
                tX = x,
                tY = y,
                level = z,
                mapID = fileid
            };

            if (z == 32)
            {
                // Leaves take their data as stored and only record its height range.
                myMap = dbCache.loadMap(info);
                saveMinMaxFromMyMap(dbCache, fileid);
                progress++;
                cb(progress);
                return progress;
            }

            foreach (CreateInterpolateTree c in Childs)
            {
                if (c != null)
                {
                    progress = c.create(db, fileid, cb, progress, dbCache);
                }
            }
            // Starts fully empty so that quadrants with no child, or with no data, stay
            // int.MinValue.
            myMap = new int[db.m_mapInfo.mapsizeSQ];
            for (int i = 0; i < db.m_mapInfo.mapsizeSQ; i++)
                myMap[i] = int.MinValue;

            bool hasWork = false;
            for (int O2 = 0; O2 < 2; O2++)
            {
                for (int O3 = 0; O3 < 2; O3++)
                {
                    // O2 is the x bit and O3 the y bit, matching the slot layout used in addMap.
                    CreateInterpolateTree C = this.Childs[O2 + O3 * 2];
                    if (C != null && C.myMap != null)
                    {
                        for (int x = 0; x < db.m_mapInfo.mapsize2; x++)
                        {
                            for (int y = 0; y < db.m_mapInfo.mapsize2; y++)
                            {
                                // Downsamples the child by 2: each output cell is the integer mean
                                // of the non-empty cells in a 2x2 block. For example, 10, 11,
                                // empty and 13 give 34/3 = 11. A block with no data leaves the
                                // cell empty.
                                int z = 0, n = 0;
                                for (int x2 = 0; x2 < 2; x2++)
                                {
                                    for (int y2 = 0; y2 < 2; y2++)
                                    {
                                        if (C.myMap[((x * 2) + x2) + ((y * 2) + y2) * db.m_mapInfo.mapsize] != int.MinValue)
                                        {
                                            z += C.myMap[((x * 2) + x2) + ((y * 2) + y2) * db.m_mapInfo.mapsize];
                                            n++;
                                        }
                                    }
                                }

                                if (n > 0)
                                {
                                    hasWork = true;
                                    z /= n;
                                    // Places the averaged cell into this node's quadrant. The
                                    // quadrant is offset by mapsize2 columns for O2=1 and by
                                    // mapsize2 rows for O3=1.
                                    int re = O2 * db.m_mapInfo.mapsize2 + x + (O3 * db.m_mapInfo.mapsize2 + y) * db.m_mapInfo.mapsize;
                                    myMap[re] = z;
                                }
                            }
                        }
                    }
                }
            }
            // Nodes that got no data are neither written nor given a height range. Their zmin
            // stays int.MaxValue.
            if (hasWork)
            {
                dbCache.ProduceMapData(info, myMap);
                dbCache.ConsumeMapData();
                saveMinMaxFromChildren(fileid, dbCache);
            }
            // Must come after saveMinMaxFromChildren, which reads Childs. Dropping the children
            // lets their maps be released once this level is built.
            Childs = null;
            progress++;
            cb(progress);
            return progress;
        }
        /// <summary>
        /// numMaps has to run before create, because create nulls Childs. Progress is reported as a
        /// fraction: processed nodes / total nodes. The cache is flushed once after the whole walk.
        /// </summary>
        public void create(NaviModelBaseDB db, int fileid, geometryProgress cb)
        {
            double amount = numMaps();
            DBContentCache dbCache = new DBContentCache(db);
            create(db, fileid, (i) => cb(i / amount), 0, dbCache);
            dbCache.Flush();
        }
        /// <summary>
        /// Merges the ranges of children that saw data, then stores this node's range for its tile.
        /// </summary>
        private void saveMinMaxFromChildren(int fileid, DBContentCache dbCache)
        {
            for (int id = 0; id < Childs.Length; id++)
            {
                CreateInterpolateTree c = Childs[id];
                if (c != null)
                {
                    if (c.zmin != int.MaxValue)
                    {
                        if (c.zmin < zmin) zmin = c.zmin;
                        if (c.zmax > zmax) zmax = c.zmax;
                    }
                }
            }
            DTMTileInfo info = new DTMTileInfo()
            {
                tX = x,
                tY = y,
                level = z,
                mapID = fileid
            };
            dbCache.setSetting(info, zmin, zmax);
        }

        /// <summary>
        /// Scans the loaded grid ignoring empty cells. If loadMap returned null, no range is
        /// stored.
        /// </summary>
        private void saveMinMaxFromMyMap(DBContentCache dbCache, int fileid)
        {
            if (myMap == null) return;
            for (int i = 0; i < myMap.Length; i++)
            {
                int z = myMap[i];
                if (z != int.MinValue)
                {
                    if (z < zmin) zmin = z;
                    if (z > zmax) zmax = z;
                }
            }
            DTMTileInfo info = new DTMTileInfo()
            {
                tX = x,
                tY = y,
                level = z,
                mapID = fileid
            };
            dbCache.setSetting(info, zmin, zmax);
        }
        /// <summary>
        /// Counts every node including this one. This count is the denominator of the progress
        /// fraction.
        /// </summary>
        private int numMaps()
        {
            int sum = 0;
            for (int i = 0; i < Childs.Length; i++)
            {
                if (Childs[i] != null)
                    sum += Childs[i].numMaps();
            }
            return sum + 1;
        }
    }
    /// ////////////////////////////////////// CreateMapHelper ////////////////////////////////

    public abstract class CreateMapHelper
    {
        /// <summary>
        /// Work items, each an int[] map ID handed whole to processMap. pos is the index of the
        /// next unclaimed entry. Callers must fill maps, reader and writer before starting.
        /// </summary>
        public List<int[]> maps;
        public int pos;
        public pixelHandler reader, writer;
        /// <summary>
        /// Number of workers currently holding an item. It is changed only under lock(maps).
        /// </summary>
        public int runners;
        public int cells;
        /// <summary>
        /// Per-worker state. Each worker gets its own reader and writer thread data, so processMap
        /// can use them without sharing.
        /// </summary>
        protected class processData
        {
            public object readerThreadData;
            public object writerThreadData;
            public int[] mapID;
        }
        protected abstract void processMap(processData pd);
        public CreateMapHelper(int cells)
        {
            pos = 0;
            this.cells = cells;
        }
        /// <summary>
        /// Queues WorkerThreadCount()-1 extra workers and then runs one on the calling thread. The
        /// call returns after that worker has drained the list.
        /// </summary>
        public void startProcessMapThreads(progressCallback progress)
        {
            for (int i = 1; i < ECmdManager.GlobalManager.WorkerThreadCount(); i++)
                ECmdManager.GlobalManager.Add("Interpolate", run);

            run(null, progress);
        }
        /// <summary>
        /// The runners increment on entry balances the decrement at the top of each loop pass. A
        /// worker that claims an item increments again, so runners counts only busy workers. When
        /// the list is empty, the worker waits until all others finish. This keeps the calling
        /// thread from returning while other workers are still processing.
        /// </summary>
        private void run(object obj, progressCallback cb)
        {
            lock (maps)
            {
                runners++;
            }
            processData pd = new processData();
            pd.readerThreadData = reader.createThreadData();
            pd.writerThreadData = writer.createThreadData();
            while (true)
            {
                int[] mapIDs = null;
                lock (maps)
                {
                    runners--;
                    if (pos < maps.Count)
                    {
                        mapIDs = maps[pos++];
                        runners++;
                    }
                }
                if (mapIDs == null)
                {
                    while (runners > 0)
                        Thread.Sleep(10);
                    return;
                }
                pd.mapID = mapIDs;
                // Progress is the share of items claimed so far, not finished.
                cb?.Invoke((double)pos / maps.Count, "Interpolating");
                processMap(pd);
            }
        }

        public abstract string getTargetMapMode();

        public virtual void getSourceAndTargetMapID(ref string sourceMapName, ref string targetMapName)
        {

        }
        public virtual string getSurfaceInfo()
        {
            return "Radius=" + cells.ToString() + " cells=Size of the search area.";
        }
        /// <summary>
        /// Converts a node index and a pixel offset to metres. For example, node 3 with 50 m tiles
        /// plus pixel 10 at 25 cm gives 150 + 2.5 = 152.5 m.
        /// </summary>
        protected static double getWorldPos_m(double nodePos, double pixelPos, double cellSize_cm, double tileSize_m)
        {
            return nodePos * tileSize_m + pixelPos * cellSize_cm * 0.01;
        }
    }
}
