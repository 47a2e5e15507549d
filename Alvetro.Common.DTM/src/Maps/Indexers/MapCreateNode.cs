/*
 * Rebuilds map tiles over a quadtree of tile levels, from leaf level 32 up to the root, for the
 * tiles whose leaf maps were marked invalid. createMapsFromPoints converts those leaf tiles to
 * coordinates and builds only the branches that contain them, then walks the tree depth first.
 * Leaves are computed from their points by each indexer, and each parent with children is computed
 * from its four children's maps by each indexer's downscaler. Every node owns cloned indexers
 * whose map arrays hold its result; finished maps go to the shared DBContentCache, which is
 * flushed at the end, and progress is finished nodes over the nodes counted while building.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using System.Threading.Tasks;
using Alvetro.Common.DTM.Maps.DAL;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    public class MapCreateNode
    {
        /// <summary>
        /// Cache shared by every node of one tree; it supplies points, file ids and stored maps,
        /// and it takes the produced maps.
        /// </summary>
        public DBContentCache mci;
        public int tx;
        public int ty;
        public int tz;

        /// <summary>
        /// Tile origin in cm, computed once from tx, ty and tz by the database's tile2en.
        /// </summary>
        public long e_cm;
        public long n_cm;

        /// <summary>
        /// Null until BuildQuadtreeHierarchy creates the four children, and set back to null once
        /// this node's maps are made; leaves and branches without invalid maps keep null.
        /// </summary>
        List<MapCreateNode> childs;
        /// <summary>
        /// Invalid leaf maps routed into this node, with their first two entries already converted
        /// to E and N in cm.
        /// </summary>
        List<int[]> subMaps = new List<int[]>();

        /// <summary>
        /// Set once this node has computed its maps in this run; children without it load their
        /// stored maps before the parent downscales.
        /// </summary>
        bool didCreate;

        List<MapIndexer> m_Indexers;
        mapInfo m_mapInfo { get { return mci.db.m_mapInfo; } }

        private MapCreateNode(DBContentCache mci, int tx, int ty, int tz, List<MapIndexer> indexers)
        {
            this.mci = mci;
            this.tx = tx;
            this.ty = ty;
            this.tz = tz;
            m_Indexers = indexers;
            calcMapCoord_cm(tx, ty, tz, out e_cm, out n_cm);
        }

        /// <summary>
        /// tz is 0 at the root and grows by one per level, so leaves sit at 32.
        /// </summary>
        private const int LeafNodeLevel = 32; // points are placed here

        public void calcMapCoord_cm(int tx, int ty, int tz, out long E_cm, out long N_cm)
        {
            mci.db.tile2en(tx, ty, tz, out E_cm, out N_cm);
        }

        public void setSetting(DTMTileInfo dtmTile, int zmin, int zmax)
        {
            mci.setSetting(dtmTile, zmin, zmax);
        }

        /// <summary>
        /// Returns the first indexer whose map file name equals idx, or null.
        /// </summary>
        public MapIndexer getIndexer(string idx)
        {
            foreach (MapIndexer m in m_Indexers)
            {
                if (m.GetMapFilename() == idx) return m;
            }
            return null;
        }

        /// <summary>
        /// Each child gets its own clones, so no two nodes share a map array; leaves fill their
        /// arrays in parallel.
        /// </summary>
        private List<MapIndexer> cloneindexers()
        {
            List<MapIndexer> ns = new List<MapIndexer>(m_Indexers.Count);
            foreach (MapIndexer m in m_Indexers) ns.Add(m.clone(m_mapInfo));
            return ns;
        }

        /// <summary>
        /// Lets each indexer fill its map from stored data, for a child that was not recomputed.
        /// </summary>
        private void loadMaps()
        {
            foreach (MapIndexer m in m_Indexers)
                m.loadData(this);
        }

        private class ProgressInfo
        {
            public int totalMaps;
            public int finishedMaps;
            public progressCallback cb;

            internal void sendProgress()
            {
                if (cb == null) return;
                // Fraction of finished nodes, from 0 to 1.
                double p = (double)finishedMaps / (double)totalMaps;
                cb(p, "Calculating Surfaces");
            }
        }

        public static void createMapsFromPoints(commitMapData cmd, List<MapIndexer> indexers, progressCallback cb)
        {
            DBContentCache mci = cmd.dbcache;
            MapCreateNode tree = new MapCreateNode(mci, 0, 0, 0, indexers);
            int totalNodesCount = 0;
            // Also empties cmd's invalid list; totalNodesCount ends as the number of nodes
            // visited, empty children included.
            tree.BuildQuadtreeHierarchy(cmd, ref totalNodesCount);

            ProgressInfo ch = new ProgressInfo();
            ch.totalMaps = totalNodesCount;
            ch.cb = cb;

            CreateMapsFromPoints(tree, ch);
            mci.Flush();
        }

        private static void CreateMapsFromPoints(MapCreateNode node, ProgressInfo ch)
        {
            // ConsumeMapData runs on each visited node before its children are processed.
            node.mci.ConsumeMapData();
            // Here a node without children had no invalid maps below it and produces nothing; its
            // parent loads its stored maps instead.
            if (node.childs == null) return;

            // Children of a level-31 node are leaves, so their maps are made from points in
            // parallel, and their progress is reported afterwards in one sequential pass.
            if (node.tz == 31)
            {
                Parallel.ForEach(node.childs, child => {
                    child.createLevel32_fromPoints();
                });

                foreach (MapCreateNode child in node.childs)
                {
                    System.Threading.Interlocked.Increment(ref ch.finishedMaps);
                    ch.sendProgress();
                }
            }
            else
                foreach (MapCreateNode child in node.childs)
                {
                    CreateMapsFromPoints(child, ch);
                }

            // Runs only after all children are done, so the parent downscales from their current
            // maps.
            node.doCreateMapsFromChilds();
            System.Threading.Interlocked.Increment(ref ch.finishedMaps);
            ch.sendProgress();
        }

        private void BuildQuadtreeHierarchy(commitMapData cmd, ref int totalNodes)
        {
            List<int[]> invalidmaps = cmd.getInvalidMaps();
            foreach(int[] map in invalidmaps)
            {
                long e, n;
                // The leaf tile's x and y are replaced in place by its E/N origin in cm, cast to
                // int, which the quadrant split compares with the child origins.
                calcMapCoord_cm(map[0], map[1], LeafNodeLevel, out e, out n);
                map[0] = (int)e;
                map[1] = (int)n;
            }

            BuildQuadtreeHierarchy(invalidmaps, ref totalNodes);
            cmd.reset();
        }

        private void BuildQuadtreeHierarchy(List<int[]> maps, ref int totalNodes)
        {
            // Counted before the early returns, so empty children and leaves count too.
            totalNodes++;

            // Branches without invalid maps, and leaves, get no children.
            if (maps.Count == 0) return;
            if (tz == LeafNodeLevel) return;

            if (childs == null)
            {
                childs = new List<MapCreateNode>(4);

                // The root's four children use tile coordinates -1 and 0 in each axis instead of
                // doubled coordinates.
                if (tz == 0)
                {
                    childs.Add(new MapCreateNode(mci, -1, -1, tz + 1, cloneindexers()));
                    childs.Add(new MapCreateNode(mci, 0, -1, tz + 1, cloneindexers()));
                    childs.Add(new MapCreateNode(mci, -1, 0, tz + 1, cloneindexers()));
                    childs.Add(new MapCreateNode(mci, 0, 0, tz + 1, cloneindexers()));
                }
                else
                {
                    // Below the root, tile (tx, ty) splits into (2tx, 2ty), (2tx+1, 2ty), (2tx,
                    // 2ty+1) and (2tx+1, 2ty+1) at the next level.
                    childs.Add(new MapCreateNode(mci, tx * 2, ty * 2, tz + 1, cloneindexers()));
                    childs.Add(new MapCreateNode(mci, tx * 2 + 1, ty * 2, tz + 1, cloneindexers()));
                    childs.Add(new MapCreateNode(mci, tx * 2, ty * 2 + 1, tz + 1, cloneindexers()));
                    childs.Add(new MapCreateNode(mci, tx * 2 + 1, ty * 2 + 1, tz + 1, cloneindexers()));
                }
            }

            // The origin of childs[3] is the split point: E and N both below it go to childs[0], E
            // at or above with N below to childs[1], E below with N at or above to childs[2], and
            // both at or above to childs[3].
            long E_split = childs[3].e_cm;
            long N_split = childs[3].n_cm;

            // The four tests exclude each other and cover every case, so each map lands in exactly
            // one child.
            foreach (int[] map in maps)
            {
                if (map[0] < E_split && map[1] < N_split) childs[0].subMaps.Add(map);
                if (map[0] >= E_split && map[1] < N_split) childs[1].subMaps.Add(map);
                if (map[0] < E_split && map[1] >= N_split) childs[2].subMaps.Add(map);
                if (map[0] >= E_split && map[1] >= N_split) childs[3].subMaps.Add(map);
            }

            foreach (MapCreateNode child in childs)
            {
                child.BuildQuadtreeHierarchy(child.subMaps, ref totalNodes);
            }
        }

        /// <summary>
        /// Leaf computation: prepares cell data once for the tile's points and runs every indexer
        /// on it.
        /// </summary>
        private void createLevel32_fromPoints()
        {
            didCreate = true;

            // find punkter
            DatabaseRecord[] points = mci.GetPointsInTileAsArray(tx, ty);
            // Arrays are sized for all points, but only the first jj entries are filled, one per
            // non-rejected point in order, so entry k no longer lines up with points[k] once a
            // point has been skipped.
            int[] ind_all = new int[points.Length];
            int[] depth_all = new int[points.Length];
            int jj = 0;
            foreach (DatabaseRecord dbr in points)
            {
                if (dbr.IsRejected) continue;
                long tmpe_cm = dbr.E_cm_asInteger;
                long tmpn_cm = dbr.N_cm_asInteger;

                // Cell offset from the tile origin: with cellSize 100 and a point 250 cm east of
                // the origin, column i is 2; mapindex is row-major with mapsize cells per row.
                int i = (int)((tmpe_cm - e_cm) / mci.cellSize);
                int j = (int)((tmpn_cm - n_cm) / mci.cellSize);
                int mapindex = i + m_mapInfo.mapsize * j;
                // Any index outside the tile is counted in cell 0.
                if (mapindex < 0 || mapindex >= m_mapInfo.mapsizeSQ) mapindex = 0;
                ind_all[jj] = mapindex;
                depth_all[jj] = dbr.Depth_cm_asInteger;
                jj++;
            }

            MapIndexerData mapIndexerData = new MapIndexerData();
            mapIndexerData.points = points;
            mapIndexerData.indexes = ind_all;
            mapIndexerData.depths = depth_all;
            // points still holds every point, rejected ones included, so indexers that read it
            // skip rejected points on their own, as the backscatter indexers do.
            mapIndexerData.count = jj;

            DTMTileInfo tmp = new DTMTileInfo();
            tmp.tX = tx;
            tmp.tY = ty;
            tmp.level = tz;

            foreach (MapIndexer map in m_Indexers)
            {
                // A fresh zeroed array per indexer, which CreateMapFromPoints fills.
                map.map = new int[m_mapInfo.mapsizeSQ];

                map.CreateMapFromPoints(mapIndexerData, this);

                // The map is stored under the file id that the cache returns for the indexer's map
                // file name.
                tmp.mapID = mci.getFileID(map.GetMapFilename());
                mci.ProduceMapData(tmp, map.map);
            }

            points = null;
        }

        private void doCreateMapsFromChilds()
        {
            didCreate = true;
            foreach (MapCreateNode child in childs)
            {
                // Children not rebuilt in this run load their stored maps, so the parent
                // downscales from all four.
                if (child.didCreate == false) child.loadMaps();
            }

            // If no child ended up with a map, this tile's stored maps are removed instead of
            // written.
            if (hasChildrenWithMaps() == false)
            {
                foreach (MapIndexer map in m_Indexers)
                {
                    mci.removeMap(tx, ty, tz, mci.getFileID(map.GetMapFilename()));
                }
                return;
            }

            DTMTileInfo tmp = new DTMTileInfo();
            tmp.tX = tx;
            tmp.tY = ty;
            tmp.level = tz;

            foreach (MapIndexer map in m_Indexers)
            {
                map.map = new int[m_mapInfo.mapsizeSQ];

                map.CreateMapFromChildren(childs.ToArray());

                tmp.mapID = mci.getFileID(map.GetMapFilename());
                mci.ProduceMapData(tmp, map.map);
            }
            // Releases the references to the children once the parent's maps are made.
            childs = null;
        }

        /// <summary>
        /// Checks only each child's first indexer; a child counts as having maps when that
        /// indexer's map array is set.
        /// </summary>
        private bool hasChildrenWithMaps()
        {
            foreach (MapCreateNode child in childs)
            {
                if (child.m_Indexers.Count == 0) continue;
                else if (child.m_Indexers[0].map == null) continue;
                return true;
            }
            return false;
        }
    }
}
