/*
 * Gives per-point values for export from stored surfaces. SurfaceValueGetter reads cells of a
 * stock surface map through a TileCache and divides them by the map scale. ColormodeValueGetter
 * evaluates a survey colour mode through a private DBTree. It caches the node data arrays of the
 * ten most recent tiles and returns 0 when there is no tree or no data.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using CaltaTec;
using System.Collections.Generic;

namespace NaviModel
{
    class SurfaceValueGetter
    {
        private TileCache tc;

        public static SurfaceValueGetter create(NaviModelBaseDB db, string surfacename)
        {
            // Returns null for an unknown surface name. The file id is looked up without creating
            // it, and a negative id is treated as absent.
            var a = StockSurface.getInfo(surfacename);
            if (a == null)
            {
                return null;
            }
            var mapid = db.getFileID(a.mapfn, false);
            if (mapid < 0)
            {
                return null;
            }
            return new SurfaceValueGetter(db, mapid, a.mapscale);
        }
        private int scale = 1;
        private SurfaceValueGetter(NaviModelBaseDB db, int mapid, int scale)
        {
            tc = new TileCache(db, 32, mapid);
            this.scale = scale;
        }
        public float getIntensity(double x_m, double y_m)
        {
            int x_cm = Geometry.roundToCentimeters(x_m);
            int y_cm = Geometry.roundToCentimeters(y_m);
            // The stored cell is divided by the map scale; a stored 250 with scale 10 gives 25.
            return tc.getCell(x_cm, y_cm) / scale;
        }
    }
    public class ColormodeValueGetter
    {
        private DBTree tree;
        private List<item> bmcache = new List<item>();

        private ColormodeValueGetter(DBTree tree)
        {
            this.tree = tree;
        }

        public float getIntensity(double x_m, double y_m)
        {
            // tree is null when create found no colour mode, so every query returns 0.
            var db = tree?.db;
            if (db == null)
            {
                return 0;
            }
            int x_cm = Geometry.roundToCentimeters(x_m);
            int y_cm = Geometry.roundToCentimeters(y_m);
            db.en2tile(x_cm, y_cm, 32, out var tx, out var ty);
            var bm = getbm(tx,ty);
            if (bm == null)
            {
                return 0;
            }
            int ts = (int)db.mapSize_cm(32);
            int tminx = tx * ts;
            int tminy = ty * ts;
            // The cell index inside the tile is derived the same way as in
            // ColormodeGetter.getColor.
            int index_x = (x_cm - tminx) / db.cellSize;
            int index_y = (y_cm - tminy) / db.cellSize;
            // The data is row-major and 64 cells wide, with no row flip; index_x 3 and index_y 2
            // read element 131.
            return (float)bm[index_x + index_y*64];
        }

        /// <summary>
        /// This uses the same most-recent-first cache as ColormodeGetter, capped at 10 entries. The
        /// arrays are simply dropped, because there is nothing to dispose.
        /// </summary>
        private double[] getbm(int tx, int ty)
        {
            long key = Geometry.pack(tx, ty);
            for (int i = 0; i < bmcache.Count; i++)
            {
                if (bmcache[i].key == key)
                {
                    if (i!=0)
                    {
                        var b = bmcache[i];
                        bmcache.RemoveAt(i);
                        bmcache.Insert(0, b);
                    }
                    return bmcache[0].bm;
                }
            } 
            // Node data is requested for the displayer that create stored in m_currentColor.
            var bm = tree.GetNodeData(tx, ty, 32, tree.m_currentColor);
            bmcache.Insert(0, new item(key, bm));
            while (bmcache.Count > 10)
            {
                var i = bmcache.Count - 1;
                bmcache.RemoveAt(i);
            }
            return bm;
        }

        public static ColormodeValueGetter create(DBSurvey sur, string igetter)
        {
            var oldglp = GlobalSingleton.glp;
            var cm = sur.getColorMode(igetter);
            if (cm == null)
            {
                // With no matching colour mode, a tree-less getter is returned instead of null,
                // and it yields 0 everywhere.
                return new ColormodeValueGetter(null);
            }
            var tree = new DBTree(sur.tree.db, null);
            tree.m_DrawEnv.pal = cm.getPalette();
            tree.m_currentColor = cm.getDisplayer();
            tree.m_currentGeometryMap = new GeoMode_AverageDisplayer(sur.tree.db.m_mapInfo);
            tree.m_DrawEnv.glp = oldglp;
            tree.m_DrawEnv.lightSettings = oldglp.StaticPar.lightSettings;
            tree.m_DrawEnv.needRawBeams = false;
            tree.m_DrawEnv.contourSettings = null;
            return new ColormodeValueGetter(tree);
        }

        private class item
        {
            public double[] bm;
            public long key;
            public item(long key, double[] bm)
            {
                this.key = key;
                this.bm = bm;
            }
        }
    }
}
