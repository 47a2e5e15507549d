/*
 * Builds a depth map in which each cell averages the Z of only those points that come from the
 * highest sourceID found in that cell, stored times 100 and rounded. Rejected points are not
 * filtered out, and parent tiles average their children's maps.
 */
using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    public class LatestIndexer : MapIndexer
    {
        public LatestIndexer(mapInfo mi): base(mi) { }

        public static string s_MapFileName() { return "latest.map"; }
        public override string GetMapFilename() { return s_MapFileName(); }

        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            // Per cell: the highest source id seen so far, plus the sum and count of Z for that id
            // alone; lastFile starts at 0.
            int[] lastFile = new int[m_mapInfo.mapsizeSQ];
            double[] sum = new double[m_mapInfo.mapsizeSQ];
            int[] count = new int[m_mapInfo.mapsizeSQ];

            foreach (DatabaseRecord p in mapIndexerData.points)
            {
                int i = (int)((p.E_cm_asInteger - creator.e_cm) / creator.mci.cellSize);
                int j = (int)((p.N_cm_asInteger - creator.n_cm) / creator.mci.cellSize);
                int mapindex = i + j * m_mapInfo.mapsize;

                int fileid = p.sourceID;
                // A higher id discards what was gathered for lower ids: points from file 2 (Z 5.0)
                // and then file 4 (Z 6.0 and 6.2) leave a mean of 6.1, stored as 610.
                if (fileid > lastFile[mapindex])
                {
                    lastFile[mapindex] = fileid;
                    count[mapindex] = 0;
                    sum[mapindex] = 0;
                }

                // Points from an id below the current one are ignored, so the result does not
                // depend on the order of the points.
                if (fileid == lastFile[mapindex])
                {
                    count[mapindex]++;
                    sum[mapindex] += p.Z;
                }
            }

            for (int i = 0; i < map.Length; i++)
            {
                if (count[i] > 0) map[i] = (int)Math.Round(100.0 * sum[i] / count[i]);
                else map[i] = Int32.MinValue;
            }
        }

        public override void CreateMapFromChildren(MapCreateNode[] children) { SimpleDownscale(new SimpleDownscaler(mapDownscaleAvg), children, GetMapFilename()); }

        public override MapIndexer clone(mapInfo m) { return new LatestIndexer(m); }
    }
}
