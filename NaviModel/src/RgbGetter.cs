/*
 * Gives each exported 3D point a colour. create builds a ColormodeGetter when the survey has a
 * database, the rgb option names a colour mode and global GL parameters exist. That getter renders
 * the colour mode through a private DBTree, which is set up with the mode's palette and displayer
 * and the global light settings. Any missing part falls back to a solid grey getter. DepthGetter
 * instead spreads z across a colour ramp. ColormodeGetter samples pixels from tile bitmaps, which
 * it keeps in a recently-used cache. close releases anything a getter holds.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;
using Alvetro.GDAL;
using Alvetro.Utils;
using CaltaTec;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel
{
    public abstract class RgbGetter
    {
        public static RgbGetter create(DBSurvey sur, string rgb)
        {
            // The null-conditional chain yields a null db for a null survey or tree, which leads
            // to the grey fallback.
            var db = sur?.tree?.db;
            if (db != null && rgb!=null)
            {                
                var cm = sur.getColorMode(rgb);
                if (cm != null)
                {
                    var oldglp = GlobalSingleton.glp;
                    if (oldglp != null)
                    {
                        var tree = new DBTree(db, null);
                        tree.m_DrawEnv.pal = cm.getPalette();
                        tree.m_currentColor = cm.getDisplayer();
                        tree.m_currentGeometryMap = new GeoMode_AverageDisplayer(sur.tree.db.m_mapInfo);
                        tree.m_DrawEnv.glp = oldglp;
                        tree.m_DrawEnv.lightSettings = oldglp.StaticPar.lightSettings;
                        tree.m_DrawEnv.needRawBeams = false;
                        tree.m_DrawEnv.contourSettings = null;
                        return new ColormodeGetter(tree);
                    }
                }
            }
            return new SolidColorGetter(Color.FromArgb(100, 100, 100));
        }

        internal abstract Color getColor(EVector3D pi);

        internal abstract void close();
    }
    class DepthGetter: RgbGetter
    {
        private double zmin, zmax;
        private List<EVector3D> shire;

        public DepthGetter(BlobStats stats)
        {
            zmin = stats.sourcebox.zmin;
            zmax = stats.sourcebox.zmax;
            // Ramp entries are turned into 3D vectors so that PointAlongLine can interpolate their
            // three components as red, green and blue.
            shire = EUtil.aShire.Select(k=>new EVector3D(k)).ToList();
        }

        internal override void close(){}
        internal override Color getColor(EVector3D pi)
        {
            // Position along the ramp: with zmin 0, zmax 10 and 5 ramp colours, z 5 gives 2.0.
            // Equal zmin and zmax give the first ramp colour.
            double p = zmax != zmin ? (pi.z - zmin) / (zmax - zmin) * (shire.Count - 1) : 0;
            var c = Geometry.PointAlongLine(shire, p);
            // Components are truncated to int; Color.FromArgb throws for values outside 0..255.
            int r = (int)c.x;
            int g = (int)c.y;
            int b = (int)c.z;
            return Color.FromArgb(r, g, b);
        }
    }
    public class SolidColorGetter : RgbGetter
    {
        private Color c;

        public SolidColorGetter(Color c)
        {
            this.c = c;
        }

        internal override Color getColor(EVector3D pi)
        {
            return c;
        }
        
        internal override void close() { }
    }

    public class ColormodeGetter : RgbGetter
    {
        private DBTree tree;
        private List<item> bmcache = new List<item>();
        public ColormodeGetter(DBTree tree)
        {
            this.tree = tree;
        }


        internal override Color getColor(EVector3D p_m)
        {
            // Metres are rounded to centimetres, the unit that tile and cell arithmetic uses.
            int x_cm = Geometry.roundToCentimeters(p_m.x);
            int y_cm = Geometry.roundToCentimeters(p_m.y);
            tree.db.en2tile(x_cm, y_cm, 32, out var tx, out var ty);
            var bm = getbm(tx, ty);
            int ts = (int)tree.db.mapSize_cm(32);
            // The tile origin in centimetres is the tile index times the tile size.
            int tminx = tx * ts;
            int tminy = ty * ts;
            // Integer division gives the cell inside the tile. With a tile size of 6400 cm and a
            // cell size of 100 cm, x_cm 12345 in tile 1 gives (12345 - 6400) / 100 = 59.
            int index_x = (x_cm - tminx) / tree.db.cellSize;
            int index_y = (y_cm - tminy) / tree.db.cellSize;
            // The row is flipped as 63 - index_y, so northing that rises upward maps onto bitmap
            // rows counted from the top.
            return bm.GetPixel(index_x, 63 - index_y);
        }

        internal override void close()
        {
            // Every cached bitmap is disposed; after close the getter must not be used.
            foreach (var v in bmcache)
            {
                v.bm.Dispose();
            }
        }

        /// <summary>
        /// The cache is ordered most-recent-first. A hit moves its entry to the front. A miss
        /// renders the tile bitmap, inserts it at the front, and trims the cache to 100 entries by
        /// disposing from the end.
        /// </summary>
        private Bitmap getbm(int tx, int ty)
        {
            long key = Geometry.pack(tx, ty);
            for (int i = 0; i < bmcache.Count; i++)
            {
                if (bmcache[i].key == key)
                {
                    if (i != 0)
                    {
                        var b = bmcache[i];
                        bmcache.RemoveAt(i);
                        bmcache.Insert(0, b);
                    }
                    return bmcache[0].bm;
                }
            }
            var bm = tree.createNodeBitmap(new int[] { tx, ty, 32 });
            bmcache.Insert(0, new item(key, bm));
            while (bmcache.Count > 100)
            {
                var i = bmcache.Count - 1;
                bmcache[i].bm.Dispose();
                bmcache.RemoveAt(i);
            }
            return bm;
        }

        private class item
        {
            public Bitmap bm;
            public long key;
            public item(long key, Bitmap bm)
            {
                this.key = key;
                this.bm = bm;
            }
        }
    }
}
