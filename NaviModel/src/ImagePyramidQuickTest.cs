/*
 * Checks a tile pyramid builder by passing it one 64x64 base tile filled with 500 and reading back
 * every level. For levels 32 down to 1, the valid region in the top-left corner must halve in side
 * length each step, down to one pixel, and every pixel outside it must be int.MinValue. Level 0
 * must hold 500 only at pixel (32, 32).
 */
using Alvetro.Common.DTM;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Collections.Generic;

namespace NaviModel
{
    public class ImagePyramidQuickTest
    {
        public static bool createTilePyramid()
        {
            bool verify = true;
            verify &= createTilePyramidTest(NaviModelBaseDBTools.createTilePyramid);
            return verify;
        }

        /// <summary>
        /// The builder is passed in as a delegate, so the same checks run on whichever routine is
        /// given.
        /// </summary>
        private static bool createTilePyramidTest(
            System.Action<List<int[]>, string, List<int[]>, NaviModelBaseDB, progressCallback> createTilePyramid)
        {
            #region setup
            var db = new MemDB("A", 100);
            var a = new int[64 * 64];
            var bases = new List<int[]>() { a };
            for (int i = 0; i < a.Length; i++) a[i] = 500;
            var tiles = new List<int[]>();
            // A single tile entry of {0, 0, 32}, matching level 32, where the full 64x64 area is
            // expected.
            tiles.Add(new int[] { 0, 0, 32 });

            createTilePyramid(bases, "A.map", tiles, db, null);

            int mapid = db.getFileID("A.map");

            int mapsize = 64;
            int tilesize = 32;
            bool verify = true;

            // Side length of the valid region per level: 64 at level 32, 32 at 31, 16 at 30, down
            // to 1 at level 26, where it stays through level 1.
            while (tilesize >= 1)
            {
                // Each level is read as a 64-pixel-wide image and every pixel is checked, not only
                // the valid region.
                var pi = new PixelImage(db.loadMap(mapid, 0, 0, tilesize), 64);
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        var pix = pi.getPixel(x, y);
                        if (x < mapsize && y < mapsize)
                        {
                            verify &= pix == 500;
                        }
                        else
                        {
                            verify &= pix == int.MinValue;
                        }
                    }
                }
                tilesize--;
                // The shift halves the side but stops at 1, so every lower level still expects its
                // corner pixel to be 500.
                if (mapsize > 1) mapsize >>= 1;
            }

            var basis = db.loadMap(mapid, 0, 0, 0);
            for (int i = 0; i < 64 * 64; i++)
            {
                // Index 32 * 64 + 32 is x = 32, y = 32, the only pixel of level 0 that must hold
                // 500.
                if (i == 32 * 64 + 32)
                {
                    verify &= basis[i] == 500;
                }
                else
                {
                    verify &= basis[i] == int.MinValue;
                }
            }

            #endregion

            return verify;
        }
    }
}
