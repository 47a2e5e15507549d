/*
 * Counts the accepted points in each cell, using the cell indexes precomputed for the tile; cells
 * holding none get Int32.MinValue, and parent tiles average their children's counts.
 */
using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    /// <summary>
    /// Simpel count map
    /// </summary>        
    public class CountIndexer : MapIndexer
    {
        public CountIndexer(mapInfo mi) : base(mi) { }

        public static string s_MapFileName() { return "count.map"; }
        public override string GetMapFilename() { return s_MapFileName(); }

        public override void loadData(MapCreateNode creator)
        {
            base.loadData(creator);
        }

        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            // Cleared first because the counts are incremented in place in map.
            for (int i = 0; i < map.Length; i++) map[i] = 0;

            // Only the first count entries of indexes are valid, and they cover non-rejected
            // points only, so rejected points are not counted.
            for (int i = 0; i < mapIndexerData.count; i++)
            {
                map[mapIndexerData.indexes[i]]++;
            }

            // A cell with no points becomes no-data rather than 0.
            for (int i = 0; i < map.Length; i++) if (map[i] == 0) map[i] = Int32.MinValue;
        }
        public override void CreateMapFromChildren(MapCreateNode[] children) { SimpleDownscale(new SimpleDownscaler(mapDownscaleAvg), children, GetMapFilename()); }
        public override MapIndexer clone(mapInfo m) { return new CountIndexer(m); }
    }
}
