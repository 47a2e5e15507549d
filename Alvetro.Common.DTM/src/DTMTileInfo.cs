/*
 * Holds a tile's X and Y grid position, its level and a map identifier in one mutable value type.
 */
namespace Alvetro.Common.DTM
{
    public struct DTMTileInfo
    {
        public int tX;
        public int tY;
        public int level;
        public int mapID;

        /// <summary>
        /// The tz argument is stored in level.
        /// </summary>
        public DTMTileInfo(int tx,int ty,int tz,int id)
        {
            tX = tx;
            tY = ty;
            level = tz;
            mapID = id;
        }
    }
}
