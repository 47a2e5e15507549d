/*
 * Builds a map of mean raw backscatter per cell from one tile's points, skipping rejected points
 * and points without backscatter. The mean is stored times 1000 as an integer, with Int32.MinValue
 * marking empty cells, and parent tiles average their children's maps.
 */
using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    public class BackscatterIndexer : MapIndexer
    {
        public BackscatterIndexer(mapInfo mi) : base(mi) { }

        public static string s_MapFileName() { return "Backscatter.map"; }
        public override string GetMapFilename() { return s_MapFileName(); }

        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            int[] count = new int[map.Length];
            double[] sum = new double[map.Length];

            foreach (var p in mapIndexerData.points)
            {
                if (p.IsRejected) continue;
                if (!p.hasbackscatter) continue;

                int i = (int)((p.E_cm_asInteger - creator.e_cm) / creator.mci.cellSize);
                int j = (int)((p.N_cm_asInteger - creator.n_cm) / creator.mci.cellSize);
                int mapindex = i + j * m_mapInfo.mapsize;

                count[mapindex]++;
                // Sums stay in double and the ×1000 scaling is applied only to the finished mean:
                // values 0.4, 0.5 and 0.9 give 1.8 / 3 = 0.6, stored as 600.
                sum[mapindex] += p.backscatter;
            }
            
            for (int i = 0; i < map.Length; i++)
            {
                if (count[i] == 0)
                {
                    // Empty cells get the no-data value rather than 0, so they differ from a real
                    // zero mean.
                    map[i] = Int32.MinValue;
                }
                else
                {
                    map[i] = (int)(1000.0 * sum[i] / count[i]);
                }
            }
        }

        public override void CreateMapFromChildren(MapCreateNode[] children) { SimpleDownscale(new SimpleDownscaler(mapDownscaleAvg), children, GetMapFilename()); }
        public override MapIndexer clone(mapInfo m) { return new BackscatterIndexer(m); }
    }
}
