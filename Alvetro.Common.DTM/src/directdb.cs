/*
 * Adapts a NaviModelBaseDB to the bbupdater idb interface, passing each tile Z-range read, write
 * and removal straight through without caching or checks.
 */
namespace Alvetro.Common.DTM
{
    public class directdb : Maps.Helpers.bbupdater.idb
    {
        NaviModelBaseDB db;
        public directdb(NaviModelBaseDB db)
        {
            this.db = db;
        }
        public void removeZMinMax(DTMTileInfo dtmTile)
        {
            db.removeZMinMax(dtmTile);
        }
        public void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax)
        {
            db.setZMinMax(dtmTile, zmin, zmax);
        }
        /// <summary>
        /// The result and both out values come unchanged from the database.
        /// </summary>
        public bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax)
        {
            return db.getZMinMax(dtmTile, out zmin,out zmax);
        }
    }
}
