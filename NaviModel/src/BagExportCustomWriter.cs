/*
 * Turns the averaged cells of a quad map into the rows of a two-band raster of element type T and
 * hands them to a RasterFacade. The constructor derives the raster's width and height from the
 * map's bounds. GenerateExport then walks the rows from the top down, writing each cell's mean Z
 * to one band and its mean value to the other, with the no-data value wherever the map has no
 * cell. SaveExport must come last, because it saves the file and disposes the facade.
 */
using System;
using Alvetro.GDAL.Raster;
using Alvetro.Common.MGeometry;
using System.Runtime.CompilerServices;
using NaviModel.DTM.Exporters;
using System.Globalization;


namespace NaviModel {
    public class BagExportCustomWriter<T> : ExportCustomBagWriter.IExportCustomWriter where T : IComparable<T> {
        ExportCustomSettings.BagDescriptorSettings _settings;
        private RasterFacade _rasterFacade;
        private Alvetro.GDAL.Raster.IRasterWriter<T> _rasterWriter;
        private QuadMap<ExportCustomBagWriter.valueCell> _quadMap;
        int x0, y1, w, h;

        public BagExportCustomWriter( RasterFacade rasterFacade, ExportCustomSettings.BagDescriptorSettings settings, QuadMap<ExportCustomBagWriter.valueCell> quadMap) {
            this._settings = settings;
            this._rasterFacade = rasterFacade;
            this._quadMap = quadMap;

            int k, l;
            // The four values are used as minimum x, minimum y, maximum x and maximum y, and the
            // width and height are their plain differences, so x from 10 to 15 gives w = 5; close
            // sizes the raster with the same bounds and arithmetic.
            _quadMap.getBounds(out x0, out k, out l, out y1);
            w = l - x0;
            h = y1 - k;

            _rasterWriter = RasterWriterFactory.CreateWriter<T>();
        }

        public void ApplyGapFilling( IDbSurveyExporterProgress progress) {

        }

        public void GenerateExport( IDbSurveyExporterProgress progress ) {
            var rasterBufferZ = new T[w];
            var rasterBufferStat = new T[w];
            const int bandCount = 2;

            WriteRasterBand( _quadMap, bandCount, ref rasterBufferZ, ref rasterBufferStat, progress );
        }

        private void WriteRasterBand(QuadMap<ExportCustomBagWriter.valueCell> quadMap, int bandCount, ref T[] rasterBufferZ, ref T[] rasterBufferStat, IDbSurveyExporterProgress progress) {

            // Combine into buffer and save in chunks of 1 to reduce memory footprint
            int rows = h;
            double dRows = rows;
            int rowSpan = 1;
            int numElements = rasterBufferZ.Length; 

            if (progress != null) {
                progress.OnProgress(0.0, "Writing raster");
            }

            double noDataValueDouble = Convert.ToDouble(_settings.noDataValueForRaster, System.Globalization.CultureInfo.InvariantCulture);
            // For an integer T, Convert.ChangeType rounds to the nearest whole number and throws
            // OverflowException when the value does not fit, for example a no-data value of -9999
            // with T = Byte.
            T noDataValue = (T)Convert.ChangeType(noDataValueDouble, typeof(T));

            for (int i = 0; i < rows; i++) {
                if ( i % 5 == 0 && progress != null) {
                    progress.OnProgress( (double)i/dRows, "Writing raster");
                }

                for (int j = 0; j < w; j++) {
                    // Rows are read from the top: raster row 0 is map row y1 - 1, which matches
                    // the geotransform whose origin is at the maximum y.
                    var v = quadMap.getPixel(x0 + j, y1 - 1 - i);

                    if (v != null) {
                        // num is at least 1 for every stored cell, since a cell is only created
                        // right before a point is added to it; for example zSum 30 with num 3
                        // gives 10.
                        double zValue = v.zSum / v.num;
                        double changeValue = v.valSum / v.num;
                        rasterBufferZ[j] = (T)Convert.ChangeType(zValue, typeof(T));
                        rasterBufferStat[j] = (T)Convert.ChangeType(changeValue, typeof(T));
                    } else {
                        rasterBufferZ[j] = noDataValue;
                        rasterBufferStat[j] = noDataValue;
                    }
                }
                T bufferNoDataValue = ConvertValue<T>(noDataValueDouble);

                int offsetY = i;
                int offsetX = 0;
                // Each row goes out as a one-row block at x offset 0. Z goes to band bandCount - 1
                // (1) and the value goes to band bandCount (2), and both buffers are refilled for
                // the next row.
                _rasterFacade.AddBlockNewRaster(rasterBufferZ, bufferNoDataValue, offsetX, offsetY, numElements, rowSpan, _rasterWriter, bandCount - 1);
                _rasterFacade.AddBlockNewRaster(rasterBufferStat, bufferNoDataValue, offsetX, offsetY, numElements, rowSpan, _rasterWriter, bandCount);
            }

            if( progress != null ) {
                progress.OnProgress(1.0, "Writing raster");   
            }
        }

        /// <summary>
        /// Boxes the value and converts it with Convert.ChangeType, under the same rounding and
        /// overflow rules as the casts above.
        /// </summary>
        static TS ConvertValue<TS>(object value) {
            return (TS)Convert.ChangeType(value, typeof(TS));
        }

        public void SaveExport(IDbSurveyExporterProgress progress ) {
            if( progress != null ) {
                progress.OnProgress(0.1, "Saving raster");
            }

            _rasterFacade.SaveNewBag();
            // Disposing here ends this writer's use of the facade, so nothing may call it
            // afterwards.
            _rasterFacade.Dispose();

            if (progress != null) {
                progress.OnProgress(1.0, "Raster saved");
            }
        }
    }
}
