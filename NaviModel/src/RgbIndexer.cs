using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NaviModel
{
    internal class RgbIndexer
    {
        /* Coming in we have a set of solid colored image cells. Cells with color = 0 
         * should be regarded as not-a-data cell. So we index among the three quad-quad tiles 
         * and in the lowest tile, we set the values to the averages of the above valid sample cells */
        private TileSet dirtyTiles = new TileSet();


            /** Extracts the tiles from the db around the image and renders the image in leaf tile cells. Collects dirty tiles into the dirtyTiles set.*/

        public void addImageToDbLayer(TileDB db, PixelHost ph, Alvetro.Common.MGeometry.progressCallback cb = null)
        {
            /* Partition image into cells So collect the tiles spanned by the image */
            double tilesize_m = db.tilesize_m;
            // Tiles are taken in world tile indices; tile (tx, ty) covers tx*tilesize_m to
            // (tx+1)*tilesize_m, so the grid origin is the world origin.
            List<int[]> tiles = ph.getTiles(tilesize_m);
            double pixelSize = ph.getPixelSize_m();
            // The target leaf resolution is only a starting value; getTilePixels can raise it when
            // a stored tile is already finer.
            int tileres_px = getLeafResolution(db, pixelSize);

            int p = 0;
            foreach (int[] tile in tiles)
            {
                if (cb != null)
                    cb(1.0 * p / tiles.Count, "Tile " + p);
                /* In each tile we insert pixels into the tile grid.*/
                int[] rgb = getTilePixels(db, ref tileres_px, tile);

                double x0 = tile[0] * tilesize_m;
                double y0 = tile[1] * tilesize_m;
                int q = 0;
                // Cells are stored row by row, j outer and i inner, so q equals i + j *
                // tileres_px, matching the indexing used by the pyramid code.
                for (int j = 0; j < tileres_px; j++)
                {
                    for (int i = 0; i < tileres_px; i++)
                    {
                        // Each cell is sampled at its lower-left corner, not its centre. Example:
                        // with tilesize_m 100 and tileres_px 4, cell i=1 samples x0 + 25.
                        double x = x0 + i * tilesize_m / tileres_px;
                        double y = y0 + j * tilesize_m / tileres_px;
                        int ccc;
                        // Cells outside the image keep their earlier value, so painting a new
                        // image over a tile preserves data already there.
                        if (ph.getPixelAt(x, y, out ccc))
                        {
                            rgb[q] = ccc;
                        }
                        q++;
                    }
                }

                // In each tile there is a set of 'morsels' for reach pixel, either full colored, black or transparent = no sample
                db.saveMap(tile[0], tile[1], 32, rgb);
                p++;
            }
            // Only leaf tiles are recorded; parent levels are derived from this set later, so
            // images added in several calls are combined before the pyramid is built.
            dirtyTiles.add(tiles);
        }

        /** Loads a tile from the database. Enlargens it to fit the resolution requested
         * by other tiles inserted later.
         * @param tileres pointer to resolution that will be returned 
         * @param tile the indices to the tile
         */

        private int[] getTilePixels(TileDB db, ref int tileres,int[] tile)
        {
            int[] rgb = db.loadMap(tile[0], tile[1], 32);
            if (rgb == null)
            {
                // A missing tile starts as all zeros, and alpha 0 marks every cell as having no
                // sample.
                rgb = new int[tileres * tileres];
            }
            // Tiles are assumed square; the side length is recovered from the array length.
            int res1 = (int)Math.Sqrt(rgb.Length);
            if (res1 > tileres)
                tileres = res1;
            if (tileres > res1)
            {
                // Enlarging happens only by doubling, so a stored tile reaches tileres exactly
                // only when tileres is the stored resolution times a power of two.
                rgb = enlargeToFit(rgb, tileres);
            }

            return rgb;
        }

        /** enlargen thre pixel matrix so that it has resolution tileres
         * The resolution in meters still is unchanged.
         */
        private int[] enlargeToFit(int[] rgb, int tileres)
        {
            while (true)
            {
                int res = (int)Math.Sqrt(rgb.Length);
                if (res >= tileres)
                    break;
                rgb = enlargeToDoubleSize(rgb);
            }
            return rgb;
        }

        /** enlargen tile to double size in each direction
         */
        private int[] enlargeToDoubleSize(int[] rgb)
        {
            int n = (int)Math.Sqrt(rgb.Length);
            int nn = n * 2;
            int[] q = new int[nn * nn];
            int p = 0;
            for (int j = 0; j < nn; j++)
            {
                int jp = j / 2;
                for (int i = 0; i < nn; i++)
                {
                    int ip = i / 2;
                    // Each source pixel becomes a 2x2 block (nearest neighbour), so the tile keeps
                    // the same ground coverage.
                    q[p++] = rgb[ip + jp * n];
                }
            }
            return q;
        }

        /** Iterates up the pyramid until resolution is decent overall */
        public void buildParentTiles(TileDB tiledb, Alvetro.Common.MGeometry.progressCallback cb = null)
        {
            List<int[]> tiles = dirtyTiles.getTiles();
            // Level 31 is built from level 32, and each pass returns the parent set as the input
            // for the next, ending at level 0.
            for (int level = 31; level >= 0; level--)
            {
                tiles = buildLevel(level, tiles, tiledb);
            }
        }

        /** return coordinate system for loaded world file, or null if it could not be read. */
        public static Alvetro.Common.MGeometry.ECoordSystem3D getImageCS(string fn)
        {
            Alvetro.Common.MGeometry.EVector3D O = new Alvetro.Common.MGeometry.EVector3D();
            Alvetro.Common.MGeometry.EVector3D X = new Alvetro.Common.MGeometry.EVector3D();
            Alvetro.Common.MGeometry.EVector3D Y = new Alvetro.Common.MGeometry.EVector3D();
            if (NMGeoTif.readWorldReference(fn, out X.x, out X.y, out Y.x, out Y.y, out O.x, out O.y, null))
            {
                return new Alvetro.Common.MGeometry.ECoordSystem3D() { P = O, X = X, Y = Y };
            }
            return null;
        }

        /* Determine at which leaf resolution to operate from the optimal cell size */
        private static int getLeafResolution(TileDB db, double optimalCellSize_m)
        {
            int tileres = db.tileres;
            double tilesize_m = db.tilesize_m;
            int maxres = 1;
            while (true)
            {
                // Doubling stops at the first resolution whose cell is finer than the image pixel.
                // Example: 100 m tile, tileres 64, 0.5 m pixels: 64 -> 128 -> 256 (0.39 m).
                if (tilesize_m / tileres < optimalCellSize_m)
                    break;
                // maxResolutionMagnitude caps the doubling: with the default 5, tileres grows at
                // most 16 times.
                if (maxres >= db.maxResolutionMagnitude)
                {
                    return tileres;
                }
                tileres *= 2;
                maxres++;
            }
            return tileres;
        }

        /** build one pyram,idlevel */
        private static List<int[]> buildLevel(int z, List<int[]> tiles, TileDB db)
        {
            List<int[]> parentTiles = calculateParentTiles(tiles);

            foreach (int[] pt in parentTiles)
            {
                int parentx = pt[0];
                int parenty = pt[1];

                // Parents always get the base resolution, so children enlarged at leaf level are
                // averaged down to it.
                int cas_px = db.getTileRes_px();
                int[] m0 = db.loadMap(parentx * 2, parenty * 2, z + 1);
                int[] m1 = db.loadMap(parentx * 2 + 1, parenty * 2, z + 1);
                int[] m2 = db.loadMap(parentx * 2, parenty * 2 + 1, z + 1);
                int[] m3 = db.loadMap(parentx * 2 + 1, parenty * 2 + 1, z + 1);

                tile q0 = new tile(m0);
                tile q1 = new tile(m1);
                tile q2 = new tile(m2);
                tile q3 = new tile(m3);

                quad q = new quad(q0, q1, q2, q3);
                int[] pm = new int[cas_px * cas_px];
                // Each parent cell spans 1/cas_px of the parent, which is 2/cas_px of a child.
                // With equal resolutions, each parent cell therefore averages a 2x2 child block.
                double ccelw = 1.0 / cas_px;
                for (int j = 0; j < cas_px; j++)
                {
                    for (int i = 0; i < cas_px; i++)
                    {
                        double fx = i / (double)cas_px;
                        double fy = j / (double)cas_px;
                        List<int> parax = q.get(fx, fy, ccelw);
                        Alvetro.Common.MGeometry.EVector3D vv = new Alvetro.Common.MGeometry.EVector3D();
                        int n = 0;
                        foreach (int w in parax )
                        {
                            // Only children with nonzero alpha count; transparent and
                            // never-written cells are left out of the average.
                            if (w >> 24 != 0)
                            {
                                Alvetro.Common.MGeometry.EVector3D v = new Alvetro.Common.MGeometry.EVector3D(w);
                                vv.Add(v);
                                n++;
                            }
                        }
                        // A cell with no valid child gets alpha 0, so it still counts as no data
                        // one level further up.
                        int ss = 0xFFFFFF;
                        if (n > 0)
                        {
                            vv.Scale(1.0 / n);
                            ss = vv.GetColor() + (255 << 24);
                        }
                        pm[i + j * cas_px] = ss;
                    }
                }
                db.saveMap(pt[0], pt[1], z, pm);
            }

            return parentTiles;
        }

        /** collect the parent tile indices of the given tiles */
        private static List<int[]> calculateParentTiles(List<int[]> tiles)
        {
            TileSet parents = new TileSet();
            foreach (int[] t in tiles)
            {
                // Arithmetic shift floors toward negative infinity, so -1 maps to -1 and negative
                // indices pair up the same way buildLevel loads the children.
                parents.add(t[0] >> 1, t[1] >> 1);
            }
            return parents.getTiles();
        }

        /** a sorted set of distinct tile indices, each packed into a long */
        private class TileSet
        {
            private List<long> set = new List<long>();

            public void add(List<int[]> tiles)
            {
                lock (set)
                {
                    foreach (int[] t in tiles)
                    {
                        set.Add(tolong(t));
                    }
                    set = set.Distinct().ToList();
                    set.Sort();
                }
            }

            public void add(int x, int y)
            {
                // Duplicates are allowed here; getTiles removes them and sorts the set.
                set.Add(tolong(x, y));
            }

            public List<int[]> getTiles()
            {
                set = set.Distinct().ToList();
                set.Sort();
                List<int[]> tiles = new List<int[]>();
                foreach (long q in set)
                {
                    tiles.Add(totile(q));
                }
                return tiles;
            }

            private int[] totile(long q)
            {
                return new int[] { (int)(q >> 32), (int)(q & 0xFFFFFFFFL) };
            }

            private long tolong(int[] t)
            {
                return tolong(t[0], t[1]);
            }

            private long tolong(int x, int y)
            {
                long lx = x;
                long ly = y;
                // x is kept in the high 32 bits and y in the low 32; masking y keeps a negative y
                // from overwriting the x bits.
                return (lx << 32) | (ly & 0xFFFFFFFFL);
            }
        }

        private class quad
        {
            private readonly tile[] a;

            public quad(tile q0, tile q1, tile q2, tile q3)
            {
                a = new tile[4];
                a[0] = q0;
                a[1] = q1;
                a[2] = q2;
                a[3] = q3;
            }

            public List<int> get(double fracx, double fracy, double fracw)
            {
                // Quadrant order is 0 for lower x and lower y, 1 for higher x, 2 for higher y and
                // 3 for both. This matches m0 to m3 in buildLevel.
                int quadrant = 0;
                if (fracx >= 0.5)
                {
                    quadrant += 1;
                    fracx -= 0.5;
                }
                if (fracy >= 0.5)
                {
                    quadrant += 2;
                    fracy -= 0.5;
                }
                // Coordinates are rescaled from parent fractions to child fractions, doubling the
                // width.
                return a[quadrant].getCells(fracx * 2, fracy * 2, fracw * 2);
            }
        };

        /** a tile cell is a res x res matrix of integer rgb colors */
        private class tile
        {
            private int[] a;
            private int res;

            public tile(int[] a)
            {
                this.a = a;
                // A missing child tile leaves res at 0, and getCells then returns an empty list.
                if (a == null)
                    return;
                res = (int)Math.Sqrt(a.Length);
            }

            /** return a list of a selected pixels for a given submatrix of selected size */
            public List<int> getCells(double fracx, double fracy, double fracw)
            {
                // Bounds are truncated. If res*fracw is under 1, the range can be empty, and the
                // parent cell gets no samples from this tile.
                int l = (int)(res * fracx);
                int r = (int)(res * (fracx + fracw));
                int w0 = (int)(res * fracy);
                int w = (int)(res * (fracy + fracw));
                List<int> q = new List<int>();
                if (a == null)
                {
                    return q;
                }

                for (int j = w0; j < w; j++)
                {
                    for (int i = l; i < r; i++)
                    {
                        int x = i + j * res;
                        q.Add(a[x]);
                    }
                }
                return q;
            }
        }

    }
}
