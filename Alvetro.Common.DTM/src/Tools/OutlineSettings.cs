/*
 * Holds the outline parameters and derives the raster cell size by shifting db.cellSize left by 32
 * - level; e.g. cellSize 1 at level 28 gives 16.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;

namespace Alvetro.Common.DTM.Tools
{
    public class OutlineSettings
    {
        public int level;
        public double simplify_m;
        public int smooth;
        public double remove_m;
        public double remove_m2;
        public bool removeholes;

        public int getCellSize(NaviModelBaseDB db)
        {
            return db.cellSize << (32 - level);
        }
    }
}
