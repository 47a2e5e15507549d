/*
 * Counts the deleted points in each cell, reading every point of the tile, rejected ones included.
 * A cell that holds points but none deleted shows 0, a cell with no points keeps Int32.MinValue,
 * and parent tiles take the maximum of their children's values.
 */
using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    /// <summary>
    /// Simpel count map
    /// </summary>        
    public class DeletedCountIndexer : MapIndexer
    {
        public DeletedCountIndexer(mapInfo mi) : base(mi) { }

        public static string s_MapFileName() { return "Deleted count.map"; }
        public override string GetMapFilename() { return s_MapFileName(); }

        public override void loadData(MapCreateNode creator)
        {
            base.loadData(creator);
        }

        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            for (int i = 0; i < map.Length; i++)
                map[i] = Int32.MinValue;

            foreach (DatabaseRecord p in mapIndexerData.points)
            {
                int i = (int)((p.E_cm_asInteger - creator.e_cm) / creator.mci.cellSize);
                int j = (int)((p.N_cm_asInteger - creator.n_cm) / creator.mci.cellSize);
                int mapindex = i + j * m_mapInfo.mapsize;

                // The first point in a cell, deleted or not, turns no-data into 0, so covered
                // cells differ from empty ones: points flagged deleted false, true, true give 2.
                if (map[mapindex] == Int32.MinValue) map[mapindex] = 0;
                if (p.deleted == true)
                    map[mapindex]++;
            }
        }
        public override void CreateMapFromChildren(MapCreateNode[] children) { SimpleDownscale(new SimpleDownscaler(mapDownscaleMax), children, GetMapFilename()); }

        public override MapIndexer clone(mapInfo m) { return new DeletedCountIndexer(m); }
    }
}
