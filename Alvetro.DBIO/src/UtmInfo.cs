/*
 * Maps Web Mercator world pixels or tiles at a zoom level to a UTM zone label. The label is built
 * from the share of the map width to the left of the point and from which half of the map height
 * it lies in. inMoreUtmZones compares labels at box or tile corners to detect zone changes.
 * GetMaxLevel picks the zoom level whose ground resolution brackets a given cell size.
 */
using Alvetro.Common.MGeometry;
using System;

namespace Alvetro.DBIO
{
    public static class UtmInfo
    {
        /// <summary>
        /// Tile edge length in pixels, used to turn tile indices into pixel coordinates.
        /// </summary>
        static int tileSize = 256;

        public static bool IsNewUtmZone(long pixelX, long pixelY, int level, string lastZone)
        {
            if (getUtmZone(pixelX, pixelY, level).Equals(lastZone))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Zone number is the ceiling of 60 times pixelX over the map size. For example, a pixel at
        /// half the map width gives 30, and a pixel at x 0 gives 0. Points in the upper half of the
        /// map (pixelY below half the size) get "N", others "S".
        /// </summary>
        public static string getUtmZone(long pixelX, long pixelY, int level) 
        {

            int relLong;
            string northing;
            long mapSize = TileSystem.MapSize(level);
            if (pixelY < mapSize / 2) 
            {
                northing = "N";
            }
            else 
            {
                northing = "S";
                          
            }
            double relNpx = (double)pixelX / mapSize;
            relLong = (int)Math.Ceiling(60 * relNpx);
            return "WGS 84 UTM " + relLong  + northing;
        }

        /// <summary>
        /// Same rule as the pixel overload, using the tile's top-left pixel (tile index times 256).
        /// </summary>
        public static string getUtmZone(int tileX, int tileY, int level)
        {

            int relLong;
            string northing;
            long mapSize = TileSystem.MapSize(level);
            if (tileY * tileSize < mapSize / 2)
            {
                northing = "N";
            }
            else
            {
                northing = "S";

            }
            double relNpx = (double)tileX * tileSize / mapSize;
            relLong = (int)Math.Ceiling(60 * relNpx);
            return "WGS 84 UTM " + relLong + northing;
        }

        //return true if tile crosses more that one utm zone
        public static bool inMoreUtmZones(int tileX, int tileY, int level) 
        {
            EVector2D[] corners = new EVector2D[4];
            corners[0] = new EVector2D(tileX * tileSize, tileY * tileSize);
            corners[1] = new EVector2D(tileX * tileSize + tileSize - 1, tileY * tileSize);
            corners[2] = new EVector2D(tileX * tileSize, tileY * tileSize + tileSize - 1);
            corners[3] = new EVector2D(tileX * tileSize + tileSize - 1, tileX * tileSize + tileSize - 1);

            string lastZone = UtmInfo.getUtmZone((long)corners[0].x, (long)corners[0].y, level);

            for (int i = 1; i < corners.Length - 1; i++) 
            {
                // The coordinates are cast to int here and widened back to long for the pixel
                // overload.
                if (IsNewUtmZone((int)corners[i].x, (int)corners[i].y, level, lastZone))
                {
                    return true;
                }

                lastZone = getUtmZone((long)corners[i].x, (long)corners[i].y, level);
            }
            return false;
        }

        /// <summary>
        /// Uses the ground resolution at the image's centre latitude and returns the first level i
        /// in 1..23 where cellSize lies between the resolutions of levels i and i+1. For example,
        /// if levels 17 and 18 give 0.8 and 0.4, a cellSize of 0.5 returns 17.
        /// </summary>
        public static int GetMaxLevel(double cellSize, WebMercatorImage mercator) 
        {
            double gRes1 = 0;
            double gRes2 = 0;
            double latitude = mercator.bbWGS84.Center.y;

            for (int i = 1; i < 24; i++) 
            {
                gRes1 = TileSystem.GroundResolution(latitude, i);
                gRes2 = TileSystem.GroundResolution(latitude, i + 1);
                if (cellSize <= gRes1 && cellSize >=gRes2) 
                {
                    return i;
                }
            }
            // After the loop gRes1 holds level 23's resolution, so a finer cell returns 23; a cell
            // coarser than every bracket returns 0.
            if (cellSize < gRes1)
            {
                return 23;
            }
            return 0;
        }

        /// <summary>
        /// The box corners are treated as world pixels at maxLevel and checked with the same corner
        /// comparison as the tile overload.
        /// </summary>
        public static bool inMoreUtmZones(EBoundingBox bbMerc, int maxLevel) 
        {
            EVector2D[] corners = new EVector2D[4];
            corners[0] = new EVector2D(bbMerc.xmin, bbMerc.ymin);
            corners[1] = new EVector2D(bbMerc.xmax, bbMerc.ymin);
            corners[2] = new EVector2D(bbMerc.xmin, bbMerc.ymax);
            corners[3] = new EVector2D(bbMerc.xmax, bbMerc.ymax);

            string lastZone = UtmInfo.getUtmZone((long)corners[0].x, (long)corners[0].y, maxLevel);

            for (int i = 1; i < corners.Length - 1; i++)
            {
                if (IsNewUtmZone((int)corners[i].x, (int)corners[i].y, maxLevel, lastZone))
                {
                    return true;
                }

                lastZone = getUtmZone((long)corners[i].x, (long)corners[i].y, maxLevel);
            }
            return false;
        }
    }
}
