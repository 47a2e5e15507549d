using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NaviModel
{
    /// <summary>
    /// Draws a DTM north up into an image with the colours its tree draws (colour mode, palette and
    /// light as the survey set them up, e.g. with initTreeForDataFetching) and writes it with its
    /// world file and .prj. Cells without data stay transparent.
    /// </summary>
    public static class GeoImageMaker
    {
        /// <summary>
        /// bb_cm is the area in centimetres; the image has one pixel per cellsize_m, its upper left
        /// pixel centre half a cell inside the box's north-west corner. Colours are read from the
        /// finest (level 32) tiles of the tree, one tile row at a time. Throws when the image can't
        /// be written.
        /// </summary>
        public static void saveGeoImage_risky(DBTree tree, EBoundingBox bb_cm, double cellsize_m, string fn, UnitScheme us, SimpleGeodesy geo, Action<double, string> cb)
        {
            double cellsize_cm = cellsize_m * 100.0;
            int w = Math.Max(1, (int)Math.Ceiling(bb_cm.dx / cellsize_cm));
            int h = Math.Max(1, (int)Math.Ceiling(bb_cm.dy / cellsize_cm));
            long ts = tree.db.mapSize_cm(32);
            int[] pixels = new int[w * h];
            var tiles = new Dictionary<int, int[]>();
            int tileRow = int.MinValue, tres = 0;

            for (int row = 0; row < h; row++)
            {
                int y_cm = Geometry.roundToCentimeters((bb_cm.ymax - (row + 0.5) * cellsize_cm) * 0.01);
                for (int col = 0; col < w; col++)
                {
                    int x_cm = Geometry.roundToCentimeters((bb_cm.xmin + (col + 0.5) * cellsize_cm) * 0.01);
                    tree.db.en2tile(x_cm, y_cm, 32, out int tx, out int ty);
                    // The rows go southwards, so a tile row once left is not needed again.
                    if (ty != tileRow)
                    {
                        tiles.Clear();
                        tileRow = ty;
                    }
                    if (!tiles.TryGetValue(tx, out int[] tile))
                    {
                        tile = null;
                        using (Bitmap bm = tree.createNodeBitmap(new int[] { tx, ty, 32 }))
                            if (bm != null)
                                tile = EUtil.getPixelsFromBitmap(bm, out tres, out _);
                        tiles[tx] = tile;
                    }
                    if (tile == null)
                        continue;
                    // Bitmap row 0 is the tile's north edge.
                    int ix = (int)((x_cm - tx * ts) * tres / ts);
                    int iy = tres - 1 - (int)((y_cm - ty * ts) * tres / ts);
                    pixels[row * w + col] = tile[iy * tres + ix];
                }
                cb((row + 1.0) / h, (row + 1) + "/" + h);
            }

            using (Bitmap image = EUtil.getBitmapFromPixels(pixels, w, h))
                image.Save(fn, EUtil.getImageFormat(fn));
            double s = cellsize_cm * 0.01;
            new WorldFileWriter(us, geo).writeWorldFile(fn, new EVector2D(s, 0), new EVector2D(0, -s),
                new EVector2D(bb_cm.xmin * 0.01 + s * 0.5, bb_cm.ymax * 0.01 - s * 0.5));
        }
    }
}
