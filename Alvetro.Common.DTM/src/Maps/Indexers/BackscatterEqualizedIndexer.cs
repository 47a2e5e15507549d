/*
 * Builds a map of mean backscatter per cell in which each point's value first passes through an
 * IBackscatterFilter, so the result depends on the filter given to the constructor. Cells are
 * filled from the points of one leaf tile, and parent tiles average their children's maps. clone
 * hands the same filter instance to every copy.
 */
using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    /// <summary>
    /// Viser backscatter værdier relateret til de omkringliggende flader ud fra en TVG kurve.
    /// </summary>    
    public  class BackscatterEqualizedIndexer : MapIndexer
    {
        public IBackscatterFilter bsfilter;
        public BackscatterEqualizedIndexer(mapInfo mi, IBackscatterFilter bsfilter)
            : base(mi)
        {
            // Without a filter the raw backscatter is used unchanged, which makes the output equal
            // to BackscatterIndexer's.
            this.bsfilter = bsfilter ?? new RawBackscatterFilter();
        }

        public static string s_MapFileName()
        {
            return "BackscatterEqualized.map";
        }

        public override string GetMapFilename()
        {
            return s_MapFileName();
        }

        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            int[] count = new int[map.Length];
            double[] sum_value = new double[map.Length];

            foreach (DatabaseRecord p in mapIndexerData.points)
            {
                if (p.IsRejected) continue;
                if (!p.hasbackscatter) continue;

                // Column and row come from the point's offset to the tile origin in cm, truncated
                // by integer division: with cellSize 100, an offset of 250 cm gives column 2, and
                // mapindex is row-major with mapsize cells per row.
                int i = (int)((p.E_cm_asInteger - creator.e_cm) / creator.mci.cellSize);
                int j = (int)((p.N_cm_asInteger - creator.n_cm) / creator.mci.cellSize);
                int mapindex = i + j * m_mapInfo.mapsize;

                count[mapindex]++;
                double val = bsfilter.getCorrectedValue(p);
                sum_value[mapindex] += val;
            }

            for (int i = 0; i < map.Length; i++)
            {
                if (count[i] == 0)
                {
                    map[i] = Int32.MinValue;
                }
                else
                {
                    // The mean is stored as an integer times 1000: corrected values 1.5 and 2.5
                    // give 2.0, stored as 2000.
                    map[i] = (int)(1000.0 * sum_value[i] / count[i]);
                }
            }
        }

        public override void CreateMapFromChildren(MapCreateNode[] childs)
        {
            SimpleDownscale(new SimpleDownscaler(mapDownscaleAvg), childs, GetMapFilename());
        }

        public override MapIndexer clone(mapInfo m)
        {
            return new BackscatterEqualizedIndexer(m, bsfilter);
        }

        private class RawBackscatterFilter : IBackscatterFilter
        {
            public float getCorrectedValue(DatabaseRecord p)
            {
                return p.backscatter;
            }
        }
    }
}
