/*
 * Finds gap clusters inside a polygon boundary. Geometry.getTilesInBoundary splits the tiles into
 * two lists. Each tile is loaded by the given map id, its non-cluster cells are added to the
 * caller's valid-cell total, and its cells are turned into strips. Tiles in the first list are
 * tested cell by cell against the polygon, while tiles in the second accept every cell.
 * CellClustering.CreateClusters merges all strips, and clusters smaller than numCellsForGap are
 * dropped.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using NaviModel.CellClusters;
using System.Collections.Generic;
using System.Linq;
using static NaviModel.CellClusters.CellClustering;

namespace NaviModel.FindGapsNS
{
    class CC
    {
        public static List<CellCluster> createClustersInPolygon(EPolygon2D polygon, SplitProgress sp, NaviModelBaseDB db, int numCellsForGap, ref int totalValidCells, int id, NaviModel.CellClusters.CellClustering.cellfilter f)
        {
            List<CellStrip> strips = new List<CellStrip>();
            sp.startStage(0.6);
            List<int[]> mapA = new List<int[]>();
            List<int[]> mapC = new List<int[]>();
            Geometry.getTilesInBoundary(polygon, db.mapSize_cm(32), mapA, mapC);
            Region polyRegion = new PolygonRegion(polygon, db.cellSize);
            for (int i = 0; i < mapA.Count; i++)
            {
                int[] t = mapA[i];
                int[] cells = db.loadMap(id, t[0], t[1], 32);
                totalValidCells += countNotClusterCellsInRegion(cells, t, db.m_mapInfo.mapsize, polyRegion,f);
                // The same list is passed for both strip outputs, so edge strips and inner strips
                // are clustered together in one pass, unlike the no-polygon path.
                CollectStrips(cells, t, db.m_mapInfo.mapsize, strips, null, strips, polyRegion, f);
                sp.cb((i + 1.0) / mapA.Count,null);
            }
            Region acceptAllRegion = new AcceptAllRegion();
            for (int i = 0; i < mapC.Count; i++)
            {
                int[] t = mapC[i];
                int[] cells = db.loadMap(id, t[0], t[1], 32);
                totalValidCells += countNotClusterCellsInRegion(cells, t, db.m_mapInfo.mapsize, acceptAllRegion,f);
                CollectStrips(cells, t, db.m_mapInfo.mapsize, strips, null, strips, acceptAllRegion,f);
                sp.cb((i + 1.0) / mapC.Count,null);
            }

            return CellClustering.CreateClusters(strips, sp.startStage(1.0)).Where(k => k.getNumCells() >= numCellsForGap).ToList();
        }

        private static int countNotClusterCellsInRegion(int[] map, int[] t, int mapsize, Region region, NaviModel.CellClusters.CellClustering.cellfilter f)
        {
            // xs and ys are the global cell indices of the tile's first cell; e.g. tile (3, 2)
            // with mapsize 64 starts at cell (192, 128).
            int xs = t[0] * mapsize;
            int ys = t[1] * mapsize;

            int ccount = 0;
            int i = 0;
            for (int y = 0; y < mapsize; y++)
            {
                for (int x = 0; x < mapsize; x++)
                {
                    if (region.cellInside(xs + x, ys + y))
                    {
                        // A null map makes every in-region cell read as int.MinValue, which the
                        // filter then judges like any other value.
                        int v = map == null ? int.MinValue : map[i];
                        if (!f.isClusterCell(v))
                        {
                            ccount++;
                        }
                    }
                    // i advances for every cell, inside the region or not, so it stays equal to y
                    // * mapsize + x.
                    i++;
                }
            }

            return ccount;
        }
    }
}
