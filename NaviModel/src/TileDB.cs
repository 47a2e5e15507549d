/*
 * Maps tile x, y and pyramid level onto map records of one map id in a NaviModelBaseDB, and
 * derives tile size and resolution from that database's map info.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM;
using Alvetro.Utils;


namespace NaviModel
{
	/** Wrapper that gives simple access to the NaviModelDB. */
    public class TileDB
    {
        private int id;
        public NaviModelBaseDB db;
        public double tilesize_m
        {
            // Pixels per tile times cellSize, scaled by 0.01. For example, mapsize 256 with
            // cellSize 50 gives 128.
            get { return db.m_mapInfo.mapsize * db.cellSize*0.01; }
        }
        public int tileres
        {
            get { return db.m_mapInfo.mapsize; }
        }

        /// <summary>
        /// This default of 5 is always replaced by the constructor's maxres argument.
        /// </summary>
        public int maxResolutionMagnitude = 5;

        public TileDB(NaviModelBaseDB db, int id, int maxres)
        {
            this.db = db;
            this.id = id;
            maxResolutionMagnitude = maxres;
        }

        internal int getTileRes_px()
        {
            // This returns the same value as tileres.
            return db.m_mapInfo.mapsize ;
        }

        public int[] loadMap(int tx, int ty, int tz)
        {
            // Tiles are keyed by x, y, level and this wrapper's id, so several maps can share one
            // database.
            DTMTileInfo q = new DTMTileInfo();
            q.tX = tx;
            q.tY = ty;
            q.level = tz;
            q.mapID = this.id;
            return db.loadMap(q);
        }

        internal void saveMap(int tx, int ty, int tz, int[] rgb)
        {
            // Uses the same key fields as loadMap, so a saved tile is read back by the same tx, ty
            // and tz.
            DTMTileInfo q = new DTMTileInfo();
            q.tX = tx;
            q.tY = ty;
            q.level = tz;
            q.mapID = id;
            db.saveMap(q, rgb);
        }
    }
}
