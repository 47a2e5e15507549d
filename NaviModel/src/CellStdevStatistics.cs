/*
 * Builds a histogram of per-cell spread in depth values across every depth tile of a
 * NaviModelBaseDB. For each tile, the non-rejected points are binned into grid cells, and each
 * filled cell's standard deviation is recorded. Progress is reported once per tile through the
 * callback. The histogram field is replaced only after all tiles are done.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using System;

namespace NaviModel
{
    public class CellStdevStatistics
    {
        public string dbfile;
        public Histogram cellVarianceHistogram;

        public void collecStats(NaviModelBaseDB db, progressCallback cb)
        {
            dbfile = db.FileName;
            // This local shadows the field, so readers of the field never see a partly filled
            // histogram while collection runs.
            var cellVarianceHistogram = new Histogram();

            var depthID = db.getFileID("depth.map");
            var depthtiles = db.getAllMaps(depthID, 32);
            // There is one accumulator per cell of a single tile, reused for every tile after a
            // Reset.
            var stats = new EStatistics[db.m_mapInfo.mapsize * db.m_mapInfo.mapsize];
            for (int i = 0; i < stats.Length; i++)
            {
                stats[i] = new EStatistics(false);
            }
            int count = 0;
            foreach (int[] maptile in depthtiles)
            {
                foreach (var stat in stats)
                {
                    stat.Reset();
                }

                // This is the tile origin in centimetres. For example, with mapsize 64 and
                // cellSize 20, tile (2,3) starts at x 2560 and y 3840.
                int tileOriginXCell = maptile[0] * db.m_mapInfo.mapsize * db.cellSize;
                int tileOriginYCell = maptile[1] * db.m_mapInfo.mapsize * db.cellSize;
                foreach (var item in db.iteratePointsInTile(maptile[0], maptile[1]))
                {
                    if (item.IsRejected) continue;
                    // This is the cell index inside the tile. With the numbers above, a point at E
                    // 2605 gives (2605-2560)/20 = 2.
                    int lx = (item.E_cm_asInteger - tileOriginXCell) / db.cellSize;
                    int ly = (item.N_cm_asInteger - tileOriginYCell) / db.cellSize;
                    stats[lx + ly * db.m_mapInfo.mapsize].AddValue(item.Z);
                }

                foreach (var stat in stats)
                {
                    if (stat.Num() > 0)
                    {
                        // The value is scaled by 100 and rounded, so a spread of 0.034 becomes 3.
                        int v = (int)Math.Round(stat.Stddev() * 100);
                        cellVarianceHistogram.add(v);
                    }
                }
                count++;
                cb((double)count / depthtiles.Count, null);
            }

            this.cellVarianceHistogram = cellVarianceHistogram;
        }
    }
}
