using Alvetro.Common.MGeometry;
using OSGeo.GDAL;
using OSGeo.OSR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Alvetro.GDAL.Raster
{
    /// <summary>gdalinfo's command line options, added one by one.</summary>
    public class ArgumentOptions
    {
        private readonly List<string> options = new List<string>();

        public void addOption(string option) => options.Add(option);

        public string[] ToArray() => options.ToArray();
    }

    /// <summary>
    /// Writing new rasters: the raster is built in memory (GDAL's MEM driver) band block by band block
    /// and written to its file by SaveNewRaster with the driver its extension names (BAG for
    /// CreateNewBag), with the creation options given when it was created.
    /// </summary>
    public partial class RasterFacade : IDisposable
    {
        private string newRasterDriver;
        private string[] newRasterOptions;

        /// <summary>The six GDAL geotransform coefficients; with useGrid the corner is a cell centre and moves half a cell.</summary>
        public static double[] CreateRasterGeoTransform(double rotation_deg, double topLeftX, double topLeftY, double cellSizeX, double cellSizeY, bool useGrid = true)
        {
            double rotation_rad = rotation_deg * Math.PI / 180.0;
            var gt = new double[6];
            gt[0] = topLeftX;
            gt[1] = Math.Cos(rotation_rad) * cellSizeX;
            gt[2] = -Math.Sin(rotation_rad) * cellSizeX;
            gt[3] = topLeftY;
            gt[4] = Math.Sin(rotation_rad) * cellSizeY;
            gt[5] = -Math.Cos(rotation_rad) * cellSizeY;
            if (useGrid)
            {
                gt[0] -= cellSizeX * 0.5;
                gt[3] -= cellSizeY * 0.5;
            }
            return gt;
        }

        public void CreateNewRaster(int width, int height, string fileName, int epsg, double[] geoTransform, RasterDataTypes.RasterDataType dataType, double noDataValue, RasterDataTypes.RasterTypes rasterType, string[] options, string[] compressorOptions)
        {
            CreateNewRaster(width, height, fileName, EpsgToWkt(epsg), geoTransform, dataType, noDataValue, rasterType, options, compressorOptions);
        }

        public void CreateNewRaster(int width, int height, string fileName, string wkt, double[] geoTransform, RasterDataTypes.RasterDataType dataType, double noDataValue, RasterDataTypes.RasterTypes rasterType, string[] options, string[] compressorOptions)
        {
            CreateNew(width, height, fileName, DriverFor(fileName), wkt, geoTransform, dataType, noDataValue, rasterType, options.Concat(compressorOptions ?? new string[0]).ToArray());
        }

        /// <summary>A new BAG (depth and uncertainty bands); customMetaData are further creation options of the BAG driver.</summary>
        public void CreateNewBag(int width, int height, string fileName, int epsg, double[] geoTransform, RasterDataTypes.RasterDataType dataType, double noDataValue, RasterDataTypes.RasterTypes rasterType, string[] options, string[] customMetaData)
        {
            CreateNewBag(width, height, fileName, EpsgToWkt(epsg), geoTransform, dataType, noDataValue, rasterType, options, customMetaData);
        }

        public void CreateNewBag(int width, int height, string fileName, string wkt, double[] geoTransform, RasterDataTypes.RasterDataType dataType, double noDataValue, RasterDataTypes.RasterTypes rasterType, string[] options, string[] customMetaData)
        {
            CreateNew(width, height, fileName, "BAG", wkt, geoTransform, dataType, noDataValue, rasterType, options.Concat(customMetaData ?? new string[0]).ToArray());
        }

        private void CreateNew(int width, int height, string fileName, string driver, string wkt, double[] geoTransform, RasterDataTypes.RasterDataType dataType, double noDataValue, RasterDataTypes.RasterTypes rasterType, string[] options)
        {
            int bands = rasterType == RasterDataTypes.RasterTypes.RGB ? 3 : rasterType == RasterDataTypes.RasterTypes.ARGB ? 4 : rasterType == RasterDataTypes.RasterTypes.DEPTHS ? 2 : 1;
            try
            {
                dataset = Gdal.GetDriverByName("MEM").Create("", width, height, bands, RasterDataTypes.RasterDataTypeToGDTDataType(dataType), null);
                dataset.SetGeoTransform(geoTransform);
                if (!string.IsNullOrEmpty(wkt))
                    dataset.SetProjection(wkt);
                for (int b = 1; b <= bands; b++)
                    dataset.GetRasterBand(b).SetNoDataValue(noDataValue);
            }
            catch (ApplicationException e)
            {
                throw new RasterFacadeException(e.Message, e);
            }
            this.fileName = fileName;
            newRasterDriver = driver;
            newRasterOptions = options;
        }

        private static string EpsgToWkt(int epsg)
        {
            using (var srs = new SpatialReference(""))
            {
                srs.ImportFromEPSG(epsg);
                srs.ExportToWkt(out string wkt);
                return wkt;
            }
        }

        private static string DriverFor(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".bag": return "BAG";
                case ".asc": return "AAIGrid";
                case ".img": return "HFA";
                default: return "GTiff";
            }
        }

        /// <summary>Writes a block of band <paramref name="band"/> (1-based) through the writer, scaled by scaleFactor.</summary>
        public void AddBlockNewRaster<T>(T[] buffer, T noDataValue, int posX, int posY, int width, int height, IRasterWriter<T> writer, int band, double scaleFactor = 1.0)
        {
            writer.WriteBlock(GetBand(band), buffer, noDataValue, posX, posY, width, height, scaleFactor);
        }

        /// <summary>Fills the band's no-data pixels from valid pixels up to maxSearchDist pixels away, then smooths.</summary>
        public void GabFillingNewRaster(int band, double maxSearchDist, int smoothingIterations, IRasterFacadeProgress progress)
        {
            progress?.OnProgress(0, progress.CallBackData + "gap filling");
            try
            {
                Gdal.FillNodata(GetBand(band), null, maxSearchDist, smoothingIterations, null, null, null);
            }
            catch (ApplicationException e)
            {
                throw new RasterFacadeException(e.Message, e);
            }
            progress?.OnProgress(1, progress.CallBackData + "gap filling");
        }

        /// <summary>Writes the new raster to its file; with a clip geometry, pixels whose centre is outside its polygon become no-data first.</summary>
        public void SaveNewRaster(IExportRasterGeometry clipGeometry)
        {
            if (clipGeometry?.Polygon != null)
                Clip(clipGeometry.Polygon);
            try
            {
                using (Gdal.GetDriverByName(newRasterDriver).CreateCopy(fileName, Data, 0, newRasterOptions, null, null))
                {
                }
            }
            catch (ApplicationException e)
            {
                throw new RasterFacadeException(e.Message, e);
            }
        }

        /// <summary>Writes the new BAG to its file (as SaveNewRaster, without clipping).</summary>
        public void SaveNewBag() => SaveNewRaster(null);

        private void Clip(EPolygon2D polygon)
        {
            RasterGeoTransform t = RasterGeoPositionTransform;
            int w = Data.RasterXSize;
            var row = new double[w];
            for (int b = 1; b <= Data.RasterCount; b++)
            {
                Band band = GetBand(b);
                band.GetNoDataValue(out double noData, out int hasNoData);
                for (int y = 0; y < Data.RasterYSize; y++)
                {
                    band.ReadRaster(0, y, w, 1, row, w, 1, 0, 0);
                    bool changed = false;
                    for (int x = 0; x < w; x++)
                    {
                        Point2D p = t.PixelToGeo(x + 0.5, y + 0.5);
                        if (!polygon.Contains(p.X, p.Y))
                        {
                            row[x] = hasNoData != 0 ? noData : double.NaN;
                            changed = true;
                        }
                    }
                    if (changed)
                        band.WriteRaster(0, y, w, 1, row, w, 1, 0, 0);
                }
            }
        }

        /// <summary>Reads row <paramref name="row"/> of band <paramref name="band"/> (1-based) into values (one per column).</summary>
        public void ReadRasterRow(int band, int row, double[] values)
        {
            try
            {
                GetBand(band).ReadRaster(0, row, values.Length, 1, values, values.Length, 1, 0, 0);
            }
            catch (ApplicationException e)
            {
                throw new RasterFacadeException(e.Message, e);
            }
        }

        /// <summary>True when the raster has GDAL's default geotransform (0, 1, 0, 0, 0, 1), i.e. no georeferencing.</summary>
        public bool RasterGeoPositionTransformIsDefault()
        {
            RasterGeoTransform t = RasterGeoPositionTransform;
            return t[0] == 0 && t[1] == 1 && t[2] == 0 && t[3] == 0 && t[4] == 0 && t[5] == 1;
        }

        /// <summary>gdalinfo's report of the raster with the given options.</summary>
        public string GetRasterInformation(ArgumentOptions options)
        {
            using (var o = new GDALInfoOptions(options.ToArray()))
                return Gdal.GDALInfo(Data, o);
        }

        public void Dispose()
        {
            dataset?.Dispose();
            dataset = null;
        }
    }
}
