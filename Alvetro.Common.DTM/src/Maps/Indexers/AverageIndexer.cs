/*
 * Produces the "depth.map" grid as the mean depth per cell. calculateCountMap supplies per-cell
 * counts, and depths are summed by the cell index stored for each point in mapIndexerData. Each
 * sum is divided by its count, and coarser levels come from SimpleDownscale with mapDownscaleAvg.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    public class AverageIndexer : MapIndexer
    {
        public AverageIndexer(Helpers.mapInfo mi) : base(mi)
        {
        }
        public static string s_MapFileName()
        {
            return "depth.map";
        }

        public override string GetMapFilename()
        {
            return s_MapFileName();
        }

        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            int[] cnts = calculateCountMap(mapIndexerData.indexes, mapIndexerData.count);

            // Sums are kept as long so that many depths in one cell do not wrap the int range
            // before the division.
            long[] sum = new long[map.Length];
            for (int i = 0; i < mapIndexerData.count; i++)
            {
                int idx = mapIndexerData.indexes[i];
                sum[idx] += mapIndexerData.depths[i];
            }
            for (int i = 0; i < map.Length; i++)
            {
                // Empty cells, or counts equal to int.MinValue, get int.MinValue; otherwise
                // integer division truncates toward zero, so a sum of -7 over 2 points gives -3.
                if (cnts[i] == 0 || cnts[i] == int.MinValue)
                    map[i] = int.MinValue;
                else
                {
                    map[i] = (int)(sum[i] / cnts[i]);
                }
            }
        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleAvg, children, GetMapFilename());
        }
        public override MapIndexer clone(Helpers.mapInfo m)
        {
            return new AverageIndexer(m);
        }
    }
}
