using System;

namespace Alvetro.DBIO
{
    /// <summary>
    /// Web Mercator (spherical, EPSG:3857) tiling: 256 pixel tiles, 2^level tiles across at each level,
    /// pixel (0, 0) at the north-west corner.
    /// </summary>
    public static class TileSystem
    {
        private const double EarthRadius = 6378137;
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;
        private const int TileSize = 256;

        public static long MapSize(int level)
        {
            return (long)TileSize << level;
        }

        /// <summary>Metres per pixel on the ground at the latitude (degrees) and level.</summary>
        public static double GroundResolution(double latitude, int level)
        {
            latitude = Math.Min(Math.Max(latitude, MinLatitude), MaxLatitude);
            return Math.Cos(latitude * Math.PI / 180) * 2 * Math.PI * EarthRadius / MapSize(level);
        }

        public static void LatLongToPixelXY(double latitude, double longitude, int level, out int pixelX, out int pixelY)
        {
            latitude = Math.Min(Math.Max(latitude, MinLatitude), MaxLatitude);
            double x = (longitude + 180) / 360;
            double sinLat = Math.Sin(latitude * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI);
            long size = MapSize(level);
            pixelX = (int)Math.Min(Math.Max(x * size + 0.5, 0), size - 1);
            pixelY = (int)Math.Min(Math.Max(y * size + 0.5, 0), size - 1);
        }

        public static void PixelXYToTileXY(int pixelX, int pixelY, out int tileX, out int tileY)
        {
            tileX = pixelX / TileSize;
            tileY = pixelY / TileSize;
        }
    }
}
