/*
 * Self-check for pixelHandler that returns false at the first wrong reading and true when all
 * readings pass. Each check builds its own handler over a stub tile store, writes a few pixels,
 * and compares getPixel and getInterpolatedPixel against fixed expectations. Together the checks
 * pin down that pixel (x, y) covers the closed square from (x, y) to (x+1, y+1). Points on that
 * square, including its edges and corners, are defined, a shared edge averages its two pixels, and
 * points a quarter pixel outside any set square are invalid.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.DTM.Maps.DAL
{
    public class PixelHandlerQuickTest
    {
        /// <summary>
        /// Runs the pair checks at (1,1) and at combinations of 0 and 7, then the single-pixel
        /// checks at those corners and at negative coordinates, then the L-shape check; the order
        /// only decides which failure is seen first.
        /// </summary>
        public static bool doPixelHandlerTest()
        {
            if (!checkTwoPixels(1, 1))
                return false;
            if (!checkTwoPixels(0, 0))
                return false;
            if (!checkTwoPixels(0, 7))
                return false;
            if (!checkTwoPixels(7, 0))
                return false;
            if (!checkTwoPixels(7, 7))
                return false;

            if (!checkSinglePixel(0, 0))
                return false;
            if (!checkSinglePixel(0, 7))
                return false;
            if (!checkSinglePixel(7, 0))
                return false;
            if (!checkSinglePixel(7, 7))
                return false;
            if (!checkSinglePixel(-1, 0))
                return false;
            if (!checkSinglePixel(-1, -1))
                return false;

            if (!checkCorner())
                return false;
            return true;
        }

        private static bool checkTwoPixels(int x, int y)
        {
            // A fresh handler per check keeps pixels written by earlier checks from affecting this
            // one, and the thread data object from createThreadData goes with every call.
            pixelHandler ph = new pixelHandler(32, new pixelh(), 0, false);

            object o = ph.createThreadData();
            EVector2D p_center0 = new EVector2D(x + 0.5, y + 0.5);
            EVector2D p_center1 = new EVector2D(x + 0.5, y + 1.5);
            EVector2D p_mid01 = new EVector2D(x, y + 1);
            EVector2D p_tri1_0 = new EVector2D(x + 1.25, y + 0.75);
            EVector2D p_tri1_1 = new EVector2D(x - 0.25, y + 1);
            EVector2D p_tri1_2 = new EVector2D(x + 1, y);
            EVector2D p_tri0_0 = new EVector2D(x, y);
            EVector2D p_test_sf_0 = new EVector2D(x - 25, y + 2);
            EVector2D p_test_sf_1 = new EVector2D(x, y + 2.25);
            EVector2D p_test_sf_2 = new EVector2D(x + 1, y + 2.25);
            EVector2D p_test_sf_3 = new EVector2D(x + 1.25, y + 2);
            EVector2D p_test_sf_4 = new EVector2D(x + 1.25, y + 1);
            EVector2D p_test_def_0 = new EVector2D(x, y + 2);
            EVector2D p_test_def_1 = new EVector2D(x + 1, y + 2);
            EVector2D p_test_def_2 = new EVector2D(x + 1, y + 1);

            // Pixel (x,y) holds 1 and the next pixel in y holds 2, so the two share the edge at
            // y+1.
            ph.setPixel(x, y, 1, o);
            ph.setPixel(x, y + 1, 2, o);

            if (ph.getPixel(x, y, o) != 1) return false;
            if (ph.getPixel(x, y + 1, o) != 2) return false;

            // Centers read back the stored values, and the point (x, y+1) on the shared edge
            // averages them to 1.5.
            if (ph.getInterpolatedPixel(p_center0, o) != 1) return false;
            if (ph.getInterpolatedPixel(p_center1, o) != 2) return false;
            if (ph.getInterpolatedPixel(p_mid01, o) != 1.5) return false;

            // A quarter pixel beyond the pair on either side is invalid, while (x+1, y) and (x,
            // y), both corners of the first square, read 1.
            if (ph.getInterpolatedPixel(p_tri1_0, o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(p_tri1_1, o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(p_tri1_2, o) != 1) return false;
            if (ph.getInterpolatedPixel(p_tri0_0, o) != 1) return false;

            // Points past the far edge at y+2, one far away at x-25, and ones to the right of the
            // pair must all be invalid.
            if (ph.getInterpolatedPixel(p_test_sf_0, o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(p_test_sf_1, o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(p_test_sf_2, o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(p_test_sf_3, o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(p_test_sf_4, o) != pixelHandler.invalidPixel) return false;

            // Points exactly on the far edge belong to the second pixel and read 2, and (x+1, y+1)
            // on the shared edge reads 1.5 again.
            if (ph.getInterpolatedPixel(p_test_def_0, o) != 2) return false;
            if (ph.getInterpolatedPixel(p_test_def_1, o) != 2) return false;
            if (ph.getInterpolatedPixel(p_test_def_2, o) != 1.5) return false;

            return true;
        }

        /// <summary>
        /// Sets (1,1), (2,0) and (2,1) but not (1,0); the point (1.75, 0.75) lies inside the empty
        /// cell, so it must be invalid even though three surrounding pixels hold values.
        /// </summary>
        private static bool checkCorner()
        {
            pixelHandler ph = new pixelHandler(32, new pixelh(), 0, false);

            object o = ph.createThreadData();
            ph.setPixel(1, 1, 10, o);
            ph.setPixel(2, 0, 10, o);
            ph.setPixel(2, 1, 10, o);

            if (ph.getInterpolatedPixel(new EVector2D(1.75, 0.75), o) != pixelHandler.invalidPixel) return false;
            return true;
        }

        private static bool checkSinglePixel(int x, int y)
        {
            pixelHandler ph = new pixelHandler(32, new pixelh(), 0, false);

            object o = ph.createThreadData();
            ph.setPixel(x, y, 10, o);

            // getPixel must report int.MinValue for all eight unset neighbours, while the
            // interpolated readings below are compared with pixelHandler.invalidPixel.
            if (ph.getPixel(x - 1, y - 1, o) != int.MinValue) return false;
            if (ph.getPixel(x + 0, y - 1, o) != int.MinValue) return false;
            if (ph.getPixel(x + 1, y - 1, o) != int.MinValue) return false;
            if (ph.getPixel(x - 1, y + 0, o) != int.MinValue) return false;
            if (ph.getPixel(x + 0, y + 0, o) != 10) return false;
            if (ph.getPixel(x + 1, y + 0, o) != int.MinValue) return false;
            if (ph.getPixel(x - 1, y + 1, o) != int.MinValue) return false;
            if (ph.getPixel(x + 0, y + 1, o) != int.MinValue) return false;
            if (ph.getPixel(x + 1, y + 1, o) != int.MinValue) return false;

            // All nine points on the closed unit square, corners and edge midpoints included, read
            // the single value 10, so a lone pixel interpolates flat.
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.0, y + 0.0), o) != 10) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.5, y + 0.0), o) != 10) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 1.0, y + 0.0), o) != 10) return false;

            if (ph.getInterpolatedPixel(new EVector2D(x + 0.0, y + 0.5), o) != 10) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.5, y + 0.5), o) != 10) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 1.0, y + 0.5), o) != 10) return false;

            if (ph.getInterpolatedPixel(new EVector2D(x + 0.0, y + 1.0), o) != 10) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.5, y + 1.0), o) != 10) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 1.0, y + 1.0), o) != 10) return false;

            // A ring of points a quarter pixel outside the square, before and after it in y and to
            // its left in x, must be invalid.
            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y - 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.0, y - 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.25, y - 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.5, y - 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.75, y - 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 1.0, y - 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 1.25, y - 0.25), o) != pixelHandler.invalidPixel) return false;

            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y + 1.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.0, y + 1.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.25, y + 1.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.5, y + 1.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 0.75, y + 1.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 1.0, y + 1.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x + 1.25, y + 1.25), o) != pixelHandler.invalidPixel) return false;

            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y - 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y + 0.0), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y + 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y + 0.5), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y + 0.75), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y + 1.0), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 0.25, y + 1.25), o) != pixelHandler.invalidPixel) return false;

            // A full column further left, at x-1.25, where no pixel is set, must be invalid too.
            if (ph.getInterpolatedPixel(new EVector2D(x - 1.25, y - 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 1.25, y + 0.0), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 1.25, y + 0.25), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 1.25, y + 0.5), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 1.25, y + 0.75), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 1.25, y + 1.0), o) != pixelHandler.invalidPixel) return false;
            if (ph.getInterpolatedPixel(new EVector2D(x - 1.25, y + 1.25), o) != pixelHandler.invalidPixel) return false;

            return true;
        }

        /// <summary>
        /// Stub tile store with a map size shift of 3, a save that discards the tile, and a load
        /// that returns null instead of tile data.
        /// </summary>
        private class pixelh : pixelHandler.tiledb
        {
            #region tiledb
            public int getMapSizeShift()
            {
                return 3;
            }
            public void saveMap(DTMTileInfo dtmTile, int[] tile)
            {

            }
            public int[] loadMap(DTMTileInfo dtmTile)
            {
                return null;
            }
            #endregion
        }
    }
}
