/*
 * Grids points into square cells and writes them as a GeoTIFF raster through RasterFacade.
 * writepoint bins x and y into a QuadMap of valueCell sums and tracks z and intensity extremes.
 * close sizes the raster from the occupied cell range, builds the geotransform and creates the
 * file with an EPSG code or WKT. It then hands the QuadMap to a RasterExportCustomWriter<T> chosen
 * by the configured data type, which writes one row at a time (mean z in one band, or mean r, g, b
 * in three) and then saves and disposes the facade. open must run before close, since it supplies
 * the file name and geodesy.
 */
using Alvetro.Common.MGeometry;
using Alvetro.GDAL.Raster;
using static Alvetro.GDAL.Raster.RasterDataTypes;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using NaviModel.DTM.Exporters;
using System;
using System.Globalization;
using static Alvetro.Common.MGeometry.Geometry;

namespace NaviModel
{
    public class ExportCustomGeoTiffWriter : ISomeWriter
    {
        private string fn;
        /// <summary>
        /// Per-cell sums and point count; means are sum / num, and num is at least 1 because a cell
        /// is created just before its first add.
        /// </summary>
        public class valueCell
        {
            public double zSum;
            public double valSum;
            public double rsum, gsum, bsum;
            public int num;

            internal void add(EVector3D rgb, double z, double value)
            {
                rsum += rgb.x;
                gsum += rgb.y;
                bsum += rgb.z;
                valSum += value;
                zSum += z;
                num++;
            }
        }

        private QuadMap<valueCell> quadMap = new QuadMap<valueCell>(null);

        /// <summary>
        /// Settings cell size times GlobalUnitScheme.GetXYValue(1.0); the same value bins points in
        /// writepoint and sets the pixel size in close, so raster cells line up with the bins.
        /// </summary>
        private double cellSizeUnitSchemeXyScaled;
        private SimpleGeodesy geodesy;
        /// <summary>
        /// Extremes start at the opposite limits so the first point sets both; Double.MinValue is
        /// the most negative double.
        /// </summary>
        private double intensityMinValue = Double.MaxValue;
        private double intensityMaxValue = Double.MinValue;
        private double zMinValue = Double.MaxValue;
        private double zMaxValue = Double.MinValue;
        private ExportCustomSettings.GeotiffDescriptorSettings settings;
        private EBoundingBox sourceDataBb;
        private EBoundingBox destinationDataBb;


        public ExportCustomGeoTiffWriter(ExportCustomSettings.GeotiffDescriptorSettings settings)
        {
            this.settings = settings;
            cellSizeUnitSchemeXyScaled = this.settings.cellSize * GlobalUnitScheme.GetXYValue(1.0);
        }

        public void open(string fn, BlobStats stats, SimpleGeodesy geo)
        {
            this.fn = fn;
            geodesy = geo;
            sourceDataBb = stats.sourcebox;
            destinationDataBb = stats.destinbox; 
        }

        public void writepoint(EVector3D xyz, EVector3D rgb, float intensity)
        {

            if (xyz.z > zMaxValue)
                zMaxValue = xyz.z;
            if (xyz.z < zMinValue)
                zMinValue = xyz.z;
            if (intensity > intensityMaxValue)
                intensityMaxValue = intensity;
            if (intensity < intensityMinValue)
                intensityMinValue = intensity;


            // Points falling in the same cell share one valueCell; a new cell is stored before add
            // so that later points in it find it.
            calculateMapCell_(xyz.x, xyz.y, cellSizeUnitSchemeXyScaled, out int mx, out int my);
            valueCell c = quadMap.getPixel(mx, my);
            if (c == null)
            {
                c = new valueCell();
                quadMap.setPixel(mx, my, c);
            }
            c.add(rgb, xyz.z, intensity);
        }

        public void close(progressCallback cb)
        {
            new EBoundingBox(destinationDataBb).SnapBounding(cellSizeUnitSchemeXyScaled);
            // All cells;
            int x0, y0, x1, y1;
            // w and h come from the occupied cell range and match the bounds that
            // RasterExportCustomWriter reads again from the same QuadMap.
            quadMap.getBounds(out x0, out y0, out x1, out y1);
            int w = x1 - x0;
            int h = y1 - y0;

            // Start coordinate of the raster settings. 
            double topLeftY = x0 * cellSizeUnitSchemeXyScaled;
            // Despite the names, topLeftY is the left edge from column index x0 and topLeftX is
            // the top edge from the upper bound y1, each times the cell size; with x0 = 10, y1 =
            // 20 and 0.5 they are 5 and 10. Raster row 0 holds cell row y1 - 1, so this corner is
            // the top left.
            double topLeftX = y1 * cellSizeUnitSchemeXyScaled;

            double[] geoTransform = new double[6];
            geoTransform = RasterFacade.CreateRasterGeoTransform(0.0, topLeftY, topLeftX, cellSizeUnitSchemeXyScaled, cellSizeUnitSchemeXyScaled);

            var rasterFacade = new RasterFacade();

            // The EPSG code of the reference system is preferred; when it is null the raster gets
            // the geodesy's WKT instead.
            int? epsg = geodesy.GetAlvetroReferenceSystem().RefSystemEpsg;

            var rasterOptions = settings.GetExportSettings(out var rasterOptionsValues);

            if (epsg != null)
            {
                rasterFacade.CreateNewRaster(w, h, fn, (int)epsg, geoTransform,
                    toRasterDataType(), settings.noDataValueForRaster, toRasterType(),
                    rasterOptions, rasterOptionsValues);
            }
            else
            {
                rasterFacade.CreateNewRaster(w, h, fn, geodesy.ToWKT(), geoTransform,
                    toRasterDataType(), settings.noDataValueForRaster, toRasterType(),
                    rasterOptions, rasterOptionsValues);
            }

            // The writer is built after CreateNewRaster, because it fills the raster held by
            // rasterFacade.
            var exportCustomWriter = CreateExportWriter(rasterFacade, quadMap);

            var prog = new DbSurveyExporterProgress(cb);
            // GenerateExport must precede SaveExport, which saves and disposes the facade.
            exportCustomWriter.GenerateExport(prog);
            exportCustomWriter.SaveExport(prog);
        }

        /// <summary>
        /// Steps a typed raster writer offers; close calls GenerateExport and then SaveExport.
        /// </summary>
        public interface IExportCustomWriter
        {
            void GenerateExport(IDbSurveyExporterProgress progress);
            void SaveExport(IDbSurveyExporterProgress progress);

            void ApplyGapFilling(IDbSurveyExporterProgress progress);

        }

        /// <summary>
        /// Picks the element type T matching settings.rasterDataType, so cell values are converted
        /// to the file's band type; any other value throws RasterFacadeException, which from close
        /// happens after the raster file has been created.
        /// </summary>
        public ExportCustomGeoTiffWriter.IExportCustomWriter CreateExportWriter(RasterFacade rasterFacade, QuadMap<valueCell> quadMap)
        {
            if (settings.rasterDataType == ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Byte)
            {
                return new RasterExportCustomWriter<byte>(rasterFacade, settings, quadMap);
            }
            else if (settings.rasterDataType == ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Int16)
            {
                return new RasterExportCustomWriter<Int16>(rasterFacade, settings, quadMap);
            }
            else if (settings.rasterDataType == ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.UInt16)
            {
                return new RasterExportCustomWriter<UInt16>(rasterFacade, settings, quadMap);
            }
            else if (settings.rasterDataType == ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Int32)
            {
                return new RasterExportCustomWriter<int>(rasterFacade, settings, quadMap);
            }
            else if (settings.rasterDataType == ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.UInt32)
            {
                return new RasterExportCustomWriter<UInt32>(rasterFacade, settings, quadMap);
            }
            else if (settings.rasterDataType == ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Float32)
            {
                return new RasterExportCustomWriter<float>(rasterFacade, settings, quadMap);
            }
            else if (settings.rasterDataType == ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Float64)
            {
                return new RasterExportCustomWriter<double>(rasterFacade, settings, quadMap);
            }

            throw new RasterFacadeException("Unsupported data type '" + settings.rasterDataType + "' specified for ExportCustomWriter.");
        }
        /// <summary>
        /// Maps the settings enum to the raster library's type for CreateNewRaster; unlisted values
        /// become Float32 here, while CreateExportWriter throws for them.
        /// </summary>
        private RasterDataType toRasterDataType()
        {
            switch (settings.rasterDataType)
            {
                case ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Byte:
                    return RasterDataType.Byte;
                case ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.UInt16:
                    return RasterDataType.UInt16;
                case ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Int16:
                    return RasterDataType.Int16;
                case ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.UInt32:
                    return RasterDataType.UInt32;
                case ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Int32:
                    return RasterDataType.Int32;
                case ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Float32:
                    return RasterDataType.Float32;
                case ExportCustomSettings.GeotiffDescriptorSettings.RasterDataType.Float64:
                    return RasterDataType.Float64;
                default:
                    return RasterDataType.Float32;
            }
        }
        /// <summary>
        /// A single band holds mean z; otherwise three bands hold mean r, g and b.
        /// </summary>
        private RasterTypes toRasterType()
        {
            return settings.isSingleBand ? RasterTypes.SingleBand : RasterTypes.RGB;
        }
    }

    public class RasterExportCustomWriter<T> : ExportCustomGeoTiffWriter.IExportCustomWriter where T : IComparable<T>
    {

        private ExportCustomSettings.GeotiffDescriptorSettings _settings;
        private RasterFacade _rasterFacade;
        private IRasterWriter<T> _rasterWriter;
        private QuadMap<ExportCustomGeoTiffWriter.valueCell> _quadMap;
        /// <summary>
        /// Cell bounds read once in the constructor: x0 and y1 locate cells, while w and h give the
        /// row width and the row count.
        /// </summary>
        private int x0, y1, w, h;

        /// <summary>
        /// Creates an instance of the RasterExportCustomWriter class
        /// </summary>
        /// <param name="rasterFacade">The rasterFacade that contains the raster file to be written.</param>
        /// <param name="settings">The GeoTIFF export settings.</param>
        /// <param name="quadMap">The gridded cells to write.</param>

        public RasterExportCustomWriter(RasterFacade rasterFacade, ExportCustomSettings.GeotiffDescriptorSettings settings, QuadMap<ExportCustomGeoTiffWriter.valueCell> quadMap)
        {

            _settings = settings;

            _rasterFacade = rasterFacade;
            _quadMap = quadMap;

            _quadMap.getBounds(out x0, out int y0, out int x1, out y1);
            w = x1 - x0;
            h = y1 - y0;
            _rasterWriter = RasterWriterFactory.CreateWriter<T>();
        }

        public void ApplyGapFilling(IDbSurveyExporterProgress progress)
        {
        }


        public void GenerateExport(IDbSurveyExporterProgress progress)
        {
            // One row buffer of width w, reused for every row; the green and blue buffers are
            // added only for RGB output.
            T[] rasterBuffer = new T[w];

            int band = 1;

            WriteRasterBand(_quadMap, band, ref rasterBuffer, progress);
        }

        private void WriteRasterBand(QuadMap<ExportCustomGeoTiffWriter.valueCell> quadMap, int bandNumber, ref T[] rasterBuffer, IDbSurveyExporterProgress progress)
        {

            double doubleHeight = h;
            double prog100percent = doubleHeight;
            // Each AddBlockNewRaster call passes the full width and 1 after the row index, so one
            // raster row is written per call.
            int bandWidth = 1;
            int width = rasterBuffer.Length;

            T[] rgb_g_buffer = null;
            T[] rgb_b_buffer = null;

            if (!_settings.isSingleBand)
            {
                rgb_g_buffer = new T[width];
                rgb_b_buffer = new T[width];
            }

            if (progress != null) progress.OnProgress(0, "Writing raster");

            // The no-data value is read with invariant culture and converted to T;
            // Convert.ChangeType throws OverflowException when it does not fit, for example -9999
            // for Byte.
            var noDataValue = System.Convert.ToDouble(_settings.noDataValueForRaster, CultureInfo.InvariantCulture);
            T noDataValueT = (T)System.Convert.ChangeType(noDataValue, typeof(T));

            for (int row = 0; row < h; row++)
            {
                
                // Progress is reported every fifth row as row / h; row 50 of 200 gives 0.25.
                if (row % 5 == 0 && progress != null) progress.OnProgress(row / prog100percent, "Writing raster");

                if (_settings.isSingleBand)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // Rows run from the top: row 0 reads cell row y1 - 1, so with y0 = 3 and
                        // y1 = 7, rows 0 to 3 read cell rows 6 down to 3.
                        ExportCustomGeoTiffWriter.valueCell c = _quadMap.getPixel(x0 + x, y1 - 1 - row);
                        if (c != null)
                        {
                            double val = c.zSum / c.num;

                            // For integer T, Convert.ChangeType rounds half to even, so a mean of
                            // 12.5 becomes 12 and 13.5 becomes 14; a mean outside T's range
                            // throws.
                            rasterBuffer[x] = (T)System.Convert.ChangeType(val, typeof(T));
                        }
                        else
                        {
                            // Cells without points get the no-data value.
                            rasterBuffer[x] = noDataValueT;
                        }
                    }
                    T blockBackgroundValue = ConvertValue<T>(noDataValue);

                    _rasterFacade.AddBlockNewRaster(rasterBuffer, blockBackgroundValue,
                        0, row,
                        width, bandWidth,
                        _rasterWriter, bandNumber);
                }
                else
                {
                    for (int x = 0; x < w; x++)
                    {
                        ExportCustomGeoTiffWriter.valueCell c = _quadMap.getPixel(x0 + x, y1 - 1 - row);
                        if (c != null)
                        {
                            int r, g, b;
                             // Mean colour per channel, truncated toward zero before conversion to
                             // T.
                             r = (int)(c.rsum / c.num);
                             g = (int)(c.gsum / c.num);
                             b = (int)(c.bsum / c.num);

                            rasterBuffer[x] = (T)System.Convert.ChangeType(r, typeof(T));
                            rgb_g_buffer[x] = (T)System.Convert.ChangeType(g, typeof(T));
                            rgb_b_buffer[x] = (T)System.Convert.ChangeType(b, typeof(T));
                        }
                        else
                        {
                            // Empty cells are written as 0 in all three bands, not as the no-data
                            // value that is passed as the block background.
                            rasterBuffer[x] = (T)System.Convert.ChangeType(0, typeof(T));
                            rgb_g_buffer[x] = (T)System.Convert.ChangeType(0, typeof(T));
                            rgb_b_buffer[x] = (T)System.Convert.ChangeType(0, typeof(T));
                        }

                    }
                    T blockBackgroundValue = ConvertValue<T>(noDataValue);

                    _rasterFacade.AddBlockNewRaster(rasterBuffer, blockBackgroundValue,
                        0, row,
                        width, bandWidth,
                        _rasterWriter, bandNumber);

                    // Green goes to band 2 and blue to band 3, with red in band 1 above.
                    _rasterFacade.AddBlockNewRaster(rgb_g_buffer, blockBackgroundValue,
                        0, row,
                        width, bandWidth,
                        _rasterWriter, bandNumber + 1);

                    _rasterFacade.AddBlockNewRaster(rgb_b_buffer, blockBackgroundValue,
                        0, row,
                        width, bandWidth,
                        _rasterWriter, bandNumber + 2);
                }
            }

            // Band statistics are computed once all rows are written.
            _rasterFacade.RasterBandStatistics(bandNumber);

            if (!_settings.isSingleBand)
            {
                _rasterFacade.RasterBandStatistics(bandNumber + 1);
                _rasterFacade.RasterBandStatistics(bandNumber + 2);
            }

            if (progress != null) progress.OnProgress(1, "Writing raster");
        }




        // Helpers

        private static TS ConvertValue<TS>(object value)
        {

            // Same Convert.ChangeType conversion as the inline casts, used here for the block
            // background value.
            return (TS)Convert.ChangeType(value, typeof(TS));
        }

        public void SaveExport(IDbSurveyExporterProgress progress)
        {
            if (progress != null) progress.OnProgress(0.1, "Saving raster");

            // The facade is disposed after saving, so this writer and its facade serve one export
            // only.
            _rasterFacade.SaveNewRaster(null);
            _rasterFacade.Dispose();

            if (progress != null) progress.OnProgress(1, "Raster saved");
        }

    }
}
