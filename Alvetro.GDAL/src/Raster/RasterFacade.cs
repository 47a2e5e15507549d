using System;
using System.Collections.Generic;
using System.IO;
using OSGeo.GDAL;

namespace Alvetro.GDAL.Raster
{
    /// <summary>A position in the raster's CRS.</summary>
    public struct Point2D
    {
        public double X;
        public double Y;

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>Size, value range and no-data value of one band.</summary>
    public class RasterBandStatistics
    {
        public int BandSizeX;
        public int BandSizeY;
        public double MinValue;
        public double MaxValue;
        public bool HasNoDataValue;
        public double NoDataValue;
        /// <summary>Mean and standard deviation of the valid samples; NaN when the band has none.</summary>
        public double Mean = double.NaN;
        public double Std = double.NaN;
    }

    /// <summary>
    /// GDAL's six geotransform coefficients: geo x = [0] + col * [1] + row * [2], geo y = [3] + col * [4] + row * [5]
    /// (col, row at the pixel's upper-left corner).
    /// </summary>
    public class RasterGeoTransform
    {
        private readonly double[] coefficients;

        public RasterGeoTransform(double[] coefficients)
        {
            this.coefficients = coefficients;
        }

        public double this[int i] { get { return coefficients[i]; } }

        public static implicit operator double[](RasterGeoTransform t)
        {
            return (double[])t.coefficients.Clone();
        }

        /// <summary>Geo position of a raster position (pixel units, 0,0 = upper-left corner of the first pixel).</summary>
        public Point2D PixelToGeo(double col, double row)
        {
            return new Point2D(coefficients[0] + col * coefficients[1] + row * coefficients[2],
                               coefficients[3] + col * coefficients[4] + row * coefficients[5]);
        }
    }

    /// <summary>
    /// Reads rasters (GeoTIFF, ESRI ASCII grid, BAG ...) through GDAL: bands, statistics, CRS, georeferencing,
    /// rows of samples, and re-gridding to another CRS with gdalwarp.
    /// </summary>
    public partial class RasterFacade
    {
        private Dataset dataset;
        private string fileName;

        public RasterFacade()
        {
            Initialize.All();
        }

        /// <summary>Opens the file; throws RasterFacadeException when GDAL cannot.</summary>
        public RasterFacade(string fileName, bool update = false) : this()
        {
            try
            {
                dataset = Gdal.Open(fileName, update ? Access.GA_Update : Access.GA_ReadOnly);
                this.fileName = fileName;
            }
            catch (ApplicationException e)
            {
                throw new RasterFacadeException(e.Message, e);
            }
        }

        /// <summary>False with GDAL's reason when the file is missing or no driver reads it.</summary>
        public bool TryOpen(string fileName, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!File.Exists(fileName))
            {
                errorMessage = "File not found: " + fileName;
                return false;
            }
            try
            {
                dataset = Gdal.Open(fileName, Access.GA_ReadOnly);
                this.fileName = fileName;
                return true;
            }
            catch (ApplicationException e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        private Dataset Data
        {
            get
            {
                if (dataset == null) throw new RasterFacadeException("No raster is open");
                return dataset;
            }
        }

        public string RasterDriverName { get { return Data.GetDriver().ShortName; } }

        public int RasterBandCount { get { return Data.RasterCount; } }

        private Band GetBand(int band)
        {
            if (band < 1 || band > Data.RasterCount)
                throw new RasterFacadeException("Raster " + fileName + " has no band " + band);
            return Data.GetRasterBand(band);
        }

        public bool RasterBandHasColorTable(int band)
        {
            return GetBand(band).GetRasterColorTable() != null;
        }

        public RasterBandStatistics RasterBandStatistics(int band)
        {
            Band b = GetBand(band);
            var minMax = new double[2];
            try
            {
                b.ComputeRasterMinMax(minMax, 0);
            }
            catch (ApplicationException e)
            {
                throw new RasterFacadeException(e.Message, e);
            }
            b.GetNoDataValue(out double noData, out int hasNoData);
            double mean = double.NaN, std = double.NaN;
            try
            {
                b.ComputeStatistics(false, out _, out _, out mean, out std, null, null);
            }
            catch (ApplicationException)
            {
            }
            return new RasterBandStatistics
            {
                Mean = mean,
                Std = std,
                BandSizeX = Data.RasterXSize,
                BandSizeY = Data.RasterYSize,
                MinValue = minMax[0],
                MaxValue = minMax[1],
                HasNoDataValue = hasNoData != 0,
                NoDataValue = noData
            };
        }

        public RasterGeoTransform RasterGeoPositionTransform
        {
            get
            {
                var t = new double[6];
                Data.GetGeoTransform(t);
                return new RasterGeoTransform(t);
            }
        }

        /// <summary>South-west corner of the raster's extent.</summary>
        public Point2D RasterPositionLowerLeft
        {
            get
            {
                var t = RasterGeoPositionTransform;
                var a = t.PixelToGeo(0, 0);
                var b = t.PixelToGeo(Data.RasterXSize, Data.RasterYSize);
                return new Point2D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
            }
        }

        /// <summary>North-east corner of the raster's extent.</summary>
        public Point2D RasterPositionUpperRight
        {
            get
            {
                var t = RasterGeoPositionTransform;
                var a = t.PixelToGeo(0, 0);
                var b = t.PixelToGeo(Data.RasterXSize, Data.RasterYSize);
                return new Point2D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
            }
        }

        public RasterCRS RasterCRS { get { return new RasterCRS(Data.GetProjectionRef() ?? string.Empty); } }

        /// <summary>
        /// Reads row lineNumber of band 1 as positions at the pixel centres and values, each multiplied by its
        /// scale (e.g. 100 for metres to centimetres). No-data samples are left out: the valid samples fill the
        /// start of the arrays and skippedSamples tells how many were left out. False when the row can't be read.
        /// </summary>
        public bool ReadRasterRowNaviModelConvension(int lineNumber, RasterBandStatistics statistics, ref double[] x, ref double[] y, ref double[] z,
            double scaleX, double scaleY, double scaleZ, ref int skippedSamples)
        {
            int width = statistics.BandSizeX;
            if (lineNumber < 0 || lineNumber >= statistics.BandSizeY)
                return false;
            var row = new double[width];
            try
            {
                GetBand(1).ReadRaster(0, lineNumber, width, 1, row, width, 1, 0, 0);
            }
            catch (ApplicationException)
            {
                return false;
            }
            var t = RasterGeoPositionTransform;
            int n = 0;
            for (int col = 0; col < width; col++)
            {
                double v = row[col];
                if (double.IsNaN(v) || (statistics.HasNoDataValue && v == statistics.NoDataValue))
                    continue;
                Point2D p = t.PixelToGeo(col + 0.5, lineNumber + 0.5);
                x[n] = p.X * scaleX;
                y[n] = p.Y * scaleY;
                z[n] = v * scaleZ;
                n++;
            }
            skippedSamples = width - n;
            return true;
        }

        /// <summary>
        /// Warps the raster into targetCrs with the resampling method (gdalwarp -t_srs -r), taking the raster's
        /// CRS as sourceCrs when the user gave one. Returns the new file's name, or empty with the reason in errMessage.
        /// </summary>
        public string GdalRegridRaster(string destinationFile, RasterDataTypes.RasterResamplingTypes method, ref string errMessage, RasterCRS targetCrs, RasterCRS sourceCrs)
        {
            var options = new List<string> { "-of", "GTiff", "-r", RasterDataTypes.RasterResamplingDataTypeToString(method) };
            if (targetCrs != null && targetCrs.hasCRS)
            {
                options.Add("-t_srs");
                options.Add(targetCrs.GetWKT());
            }
            if (sourceCrs != null && sourceCrs.hasCRS)
            {
                options.Add("-s_srs");
                options.Add(sourceCrs.GetWKT());
            }
            try
            {
                using (var warpOptions = new GDALWarpAppOptions(options.ToArray()))
                using (Gdal.Warp(destinationFile, new[] { Data }, warpOptions, null, null))
                {
                }
                return destinationFile;
            }
            catch (ApplicationException e)
            {
                errMessage = e.Message;
                return string.Empty;
            }
        }
    }
}
