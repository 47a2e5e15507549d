using System;
using Alvetro.GDAL.Raster;

namespace Alvetro.DBIO
{
    /// <summary>
    /// A TIFF (GeoTIFF) image read through GDAL: its pixels as packed colours (as freeImageReader packs
    /// them: alpha, blue, green, red from the high byte; a one-band image as grey) and its georeferencing
    /// from the file's own tags.
    /// </summary>
    public class tiffImageReader : ImageReader
    {
        private readonly int[][] data;
        private readonly RasterFacade raster;

        public tiffImageReader(string fn)
        {
            raster = new RasterFacade(fn);
            RasterBandStatistics s1 = raster.RasterBandStatistics(1);
            width = s1.BandSizeX;
            height = s1.BandSizeY;
            int bands = Math.Min(raster.RasterBandCount, 3);
            data = new int[height][];
            for (int y = 0; y < height; y++)
                data[y] = new int[width];
            for (int b = 0; b < bands; b++)
            {
                RasterBandStatistics s = raster.RasterBandStatistics(b + 1);
                double scale = s.MaxValue > s.MinValue ? 255.0 / (s.MaxValue - s.MinValue) : 0;
                double[] row = new double[width];
                for (int y = 0; y < height; y++)
                {
                    raster.ReadRasterRow(b + 1, y, row);
                    for (int x = 0; x < width; x++)
                    {
                        int v = double.IsNaN(row[x]) ? 0 : (int)Math.Round((row[x] - s.MinValue) * scale);
                        data[y][x] |= bands == 1 ? (v << 16) | (v << 8) | v : v << (8 * b);
                    }
                }
            }
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    data[y][x] |= unchecked((int)0xFF000000);
        }

        /// <summary>The georeferencing from the GeoTIFF tags (GDAL's geotransform); false when the file has none.</summary>
        public override bool readWorldCoordinates(string fn)
        {
            if (raster.RasterGeoPositionTransformIsDefault())
                return false;
            RasterGeoTransform t = raster.RasterGeoPositionTransform;
            image_pxl_ToGeo_m = new Alvetro.Common.MGeometry.EMatrix3D(new double[] { t[1], t[2], t[0], t[4], t[5], t[3], 0, 0, 1 });
            return true;
        }

        public override int this[int x, int y]
        {
            get
            {
                if (y < 0 || y >= height) return int.MinValue;
                if (x < 0 || x >= width) return int.MinValue;
                return data[y][x];
            }
        }
    }
}
