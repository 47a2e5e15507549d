using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;

namespace Alvetro.DBIO
{
    class LocalCoordinateSys
    {
        protected static double mapSize_m = 20000000.0;
        protected static double mapCenter_m = mapSize_m / 2;
        protected static int tileSize = 256;

        public static void TileXy2En(int tileX, int tileY, int level, out double e, out double n)
        {
            e = tileX * MPrTile(level) - mapCenter_m;
            n = mapCenter_m - tileY * MPrTile(level);
        }

        public static void En2TileXy(double e, double n, int level, out int tileX, out int tileY)
        {
            tileX = (int)((e + mapCenter_m) / MPrTile(level));
            tileY = (int)((mapCenter_m - n) / MPrTile(level));
        }

        public static void Pixel2En(int pxlX, int pxlY, int level, out double e, out double n)
        {
            e = pxlX * Resolution(level) - mapCenter_m;
            n = mapCenter_m - pxlY * Resolution(level);
        }

        public static void En2Pixel(double e, double n, int level, out long pxlX, out long pxlY)
        {
            pxlX = (long)((e + mapCenter_m) / Resolution(level));
            pxlY = (long)(( mapCenter_m - n) / Resolution(level));
        }

        public static void Pixel2Tile(long pxlX, long pxlY, out int tileX, out int tileY)
        {
            tileX = (int)(pxlX / tileSize);
            tileY = (int)(pxlY / tileSize);
        }

        public static void Tile2Pixel(int tileX, int tileY, out long pxlX, out long pxlY)
        {
            pxlX = tileX * tileSize;
            pxlY = tileY * tileSize;
        }

        public static double MPrTile(int level)
        {
            return mapSize_m / Math.Pow(2, level);
        }

        public static double Resolution(int level)
        {
            return mapSize_m / MapSize_pxl(level);
        }

        public static double MapSize_pxl(int level)
        {
            return (uint)(tileSize << level);
        }
        public static EBoundingBox GetPixelBB(EBoundingBox bb_en, int level)
        {
            EBoundingBox bb_pixel = new EBoundingBox();

            var corners = bb_en.GetCorners();

            foreach (EVector3D corner in corners)
            {
                long pxlX, pxlY;
                En2Pixel(corner.x, corner.y, level, out pxlX, out pxlY);
                bb_pixel.Add(new EVector2D(pxlX, pxlY));
            }
            return bb_pixel;
        }

        public static void GetCenteredBB_m(EBoundingBox bb_m)
        {
        }

        public static void GetEnOrigin(EVector3D enVec)
        {
            enVec.x -= mapCenter_m;
        }

        public static int GetMaxLevel(double cellSize)
        {
            double res0 = 0;
            double res1 = 0;

            for (int lev = 1; lev < 24; lev++)
            {
                res0 = Resolution(lev);
                res1 = Resolution(lev + 1);

                if (cellSize <= res0 && cellSize >= res1)
                    return lev + 1;
            }

            if (cellSize < res0)
                return 23;

            return 0;
        }
    }
}
