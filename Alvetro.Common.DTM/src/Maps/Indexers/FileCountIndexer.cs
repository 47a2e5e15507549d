/*
 * Counts how many distinct source files put points into each cell, reading every point of the
 * tile, rejected ones included. Cells without points get Int32.MinValue, and parent tiles take the
 * maximum of their children's counts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    /// <summary>
    /// Simpel count map
    /// </summary>        
    public class FileCountIndexer : MapIndexer
    {
        public FileCountIndexer(mapInfo mi) : base(mi) { }

        public static string s_MapFileName() { return "File count.map"; }
        public override string GetMapFilename() { return s_MapFileName(); }

        public override void loadData(MapCreateNode creator)
        {
            base.loadData(creator);
        }

        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            // One list per cell, created only when a point lands there, so a null entry marks an
            // empty cell.
            List<int>[] counter = new List<int>[map.Length];

            foreach (DatabaseRecord p in mapIndexerData.points)
            {
                int i = (int)((p.E_cm_asInteger - creator.e_cm) / creator.mci.cellSize);
                int j = (int)((p.N_cm_asInteger - creator.n_cm) / creator.mci.cellSize);
                int mapindex = i + j * m_mapInfo.mapsize;

                if (counter[mapindex] == null) counter[mapindex] = new List<int>();
                // Each sourceID is added once per cell: points from files 3, 3 and 7 give a count
                // of 2.
                if (counter[mapindex].Contains(p.sourceID) == false)
                    counter[mapindex].Add(p.sourceID);
            }
            for (int i = 0; i < map.Length; i++)
            {
                if (counter[i] == null) map[i] = Int32.MinValue;
                else map[i] = counter[i].Count;
            }
        }
        /// <summary>
        /// A parent's value is the largest child count, not a count of distinct files across all
        /// its children.
        /// </summary>
        public override void CreateMapFromChildren(MapCreateNode[] children) { SimpleDownscale(new SimpleDownscaler(mapDownscaleMax), children, GetMapFilename()); }

        public override MapIndexer clone(mapInfo m) { return new FileCountIndexer(m); }
    }
}
