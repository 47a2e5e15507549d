/*
 * Finds gap clusters over the whole survey when no boundary is given. Tiles with data, plus their
 * left and right neighbours, become 64 by 64 grids of accepted-point counts read straight from the
 * survey points. Each grid adds its non-cluster cells to the valid-cell total and yields strips,
 * with edge strips kept in a separate list. The inner strips are stretched to a bounding frame and
 * clustered, and the first resulting cluster is discarded. The remaining strips plus the edge
 * strips are then clustered again and filtered by size.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using NaviModel.CellClusters;
using System.Collections.Generic;
using System.Linq;
using static NaviModel.CellClusters.CellClustering;

namespace NaviModel.FindGapsNS
{
    class DD
    {
        public static List<CellCluster> createClustersNoPolygon(SplitProgress  sp, NaviModelBaseDB db, int numCellsForGap, ref int totalValidCells, int id, NaviModel.CellClusters.CellClustering.cellfilter f)
        {
            List<CellStrip> strips = new List<CellStrip>();
            List<CellStrip> edgestrips = new List<CellStrip>();

            Region polyRegion = new AcceptAllRegion();

            sp.startStage(0.6);
            List<int[]> maps = db.getMapsByLookup(id, 32);
            maps = addLeftAndRightNeighborMaps(maps);

            for (int i = 0; i < maps.Count; i++)
            {
                int[] cells = buildcntmap(db, maps, i);
                totalValidCells += countNotClusterCells(cells,f);
                CollectStrips(cells, maps[i], db.m_mapInfo.mapsize, edgestrips, null, strips, polyRegion, f);
                sp.cb((i + 1.0) / maps.Count, null);
            }

            addEdgeStrips(strips);
            // The first cluster returned for the framed strips is discarded, and only the strips
            // of the others are re-clustered with the edge strips.
            List<CellCluster> cluss = removeFirstCluster(CellClustering.CreateClusters(strips, sp.startStage(0.8)));
            List<CellStrip> allstrips = new List<CellStrip>();
            foreach(CellCluster cl in cluss)
            {
                allstrips.AddRange(cl.v);
            }
            allstrips.AddRange(edgestrips);
            return CellClustering.CreateClusters(allstrips, sp.startStage(1.0)).Where(k => k.getNumCells() >= numCellsForGap).ToList();
        }

        private static int[] buildcntmap(NaviModelBaseDB db, List<int[]> maps, int i)
        {
            // A cell stays int.MinValue when no point falls in it, becomes 0 on its first point
            // and then counts accepted points; e.g. three points of which two are accepted give 2.
            int[] res = new int[64 * 64];
            for(int j = 0; j < res.Length; j++)
            {
                res[j]=int.MinValue;
            }
            int dx = (int)(maps[i][0] * db.mapSize_cm(32));
            int dy = (int)(maps[i][1] * db.mapSize_cm(32));
            foreach (DatabaseRecord r in db.iteratePointsInTile(maps[i][0], maps[i][1]))
            {
                // The point's cm coordinate minus the tile origin, divided by the cell size, gives
                // column and row; e.g. E 12345 cm with origin 10000 cm and 100 cm cells gives
                // column 23.
                int x = (r.E_cm_asInteger - dx) / db.cellSize;
                int y = (r.N_cm_asInteger - dy) / db.cellSize;
                int j = x + y * 64;
                if(res[j]== int.MinValue)
                {
                    res[j] = 0;
                }
                if (r.IsAccepted)
                {
                    res[j]++;
                }
            }
            return res;
        }

        private static List<CellCluster> removeFirstCluster(List<CellCluster> v)
        {
            // An empty list yields a new empty list.
            if (v.Count > 0)
            {
                return v.GetRange(1, (v.Count - 1));
            }
            return v.GetRange(0, v.Count);
        }

        private static List<int[]> addLeftAndRightNeighborMaps(List<int[]> maps)
        {
            List<int[]> res = new List<int[]>(maps.Count * 2);
            foreach (int[] k in maps)
            {
                // Each neighbour keeps the tile's y and third value with x shifted by one.
                // Originals are appended and duplicates removed, so point-free tiles beside data
                // tiles also produce grids, with every cell left at int.MinValue.
                res.Add(new[] { k[0] - 1, k[1], k[2] });
                res.Add(new[] { k[0] + 1, k[1], k[2] });
            }
            res.AddRange(maps);
            return DBSurvey.removeDoubletMaps(res);
        }

        private static int countNotClusterCells(int[] map, NaviModel.CellClusters.CellClustering.cellfilter f)
        {
            if (map == null)
            {
                // A null map stands for 4096 cells of int.MinValue, so either all or none of them
                // count, depending on the filter.
                if (f.isClusterCell(int.MinValue))
                {
                    return 0;
                }
                return 64 * 64;
            }
         
            int ccount = 0;
            int i = 0;
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    if (!f.isClusterCell(map[i]))
                    {
                        ccount++;
                    }
                    i++;
                }
            }

            return ccount;
        }

        private static void addEdgeStrips(List<CellStrip> cellStrips)
        {
            // The scan below treats consecutive strips with equal y as one row; its inner loop
            // leaves i on the row's last strip.
            cellStrips.Sort();
            EBoundingBoxi bb = new EBoundingBoxi();
            foreach (CellStrip cs in cellStrips)
            {
                bb.add(cs.xbeg, cs.y);
                bb.add(cs.xend, cs.y);
            }
            for (int i = 0; i < cellStrips.Count; i++)
            {
                int y = cellStrips[i].y;
                int j = i;
                int k = i;
                for (; ; )
                {
                    if (i == cellStrips.Count-1 || cellStrips[i + 1].y != y)
                    {
                        k = i;
                        break;
                    }
                    i++;
                }

                // The first strip of each row now starts at the box's left edge and the last ends
                // at its right edge; a lone strip gets both. E.g. strips 3-7 and 10-12 in a box
                // spanning x 0-20 become 0-7 and 10-20.
                cellStrips[j].xbeg = bb.xmin;
                cellStrips[k].xend = bb.xmax;
            }
            // Two full-width strips, one row above and one below the box, close the frame.
            CellStrip cellStrip = new CellStrip();
            cellStrip.y = bb.ymin - 1;
            cellStrip.xbeg = bb.xmin;
            cellStrip.xend = bb.xmax;
            cellStrips.Add(cellStrip);
            cellStrip = new CellStrip();
            cellStrip.y = bb.ymax + 1;
            cellStrip.xbeg = bb.xmin;
            cellStrip.xend = bb.xmax;
            cellStrips.Add(cellStrip);
        }
    }
}
