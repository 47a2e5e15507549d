/*
 * Exports a list of value providers into one raster file through RasterFacade, one band per
 * provider. The constructor derives the raster size and top-left corner from a clip geometry, or
 * from the providers' extent when there is none. It then builds a geotransform in the export CRS
 * units and creates the empty raster. GenerateExport fills each band row by row from its provider,
 * ApplyGapFilling runs gap filling over every band, and SaveExport persists the raster, passing
 * the clip geometry along.
 */
using Alvetro.Common.Utils;
using Alvetro.GDAL.Raster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.DTM.Exporters
{
    public class RasterWriter<T> : IDBSurveyExportWriter where T : IComparable<T>
    {
        private DBSurveyExportRasterSettings _settings;
        private RasterFacade _rasterFacade;
        private IRasterWriter<T> _rasterWriter;
        private List<IValueProvider> _valueProviderList;
        private IExportRasterGeometry _clipGeometry;
        private double _rasterAngle_deg;
        /// <summary>
        /// Starts true and is not changed in this class, so rows are pixel-based. Grid mode would
        /// write one extra row and shift start positions by half a pixel.
        /// </summary>
        private bool _rasterModeIsPixel = true;
        /// <summary>
        /// The -1 values mark unset; CalcRasterDimensions fills size and top-left corner through
        /// out parameters in the constructor.
        /// </summary>
        private int _rasterWidth_px = -1;
        private int _rasterHeight_px = -1;
        private double _topLeftX_m = -1;
        private double _topLeftY_m = -1;
        /// <summary>
        /// Stays empty until the constructor builds the geotransform in CRS units.
        /// </summary>
        private double[] _rasterGeoTransform = Array.Empty<double>();
        private ISurfaceScaling _writerScaling = new SurfaceScaling();

        public RasterWriter(DBSurveyExportRasterSettings settings, List<IValueProvider> valueProviderList, IExportRasterGeometry clipGeometry)
        {
            _settings = settings;
            _rasterFacade = new RasterFacade();
            _valueProviderList = valueProviderList;
            _clipGeometry = clipGeometry;
            _writerScaling = settings.GetWriterScaling();
            // A clip geometry also supplies the rotation angle. Without one, _rasterAngle_deg
            // stays 0 and the extent comes from the value providers.
            if (clipGeometry != null)
                // settings from clipping geometry
                WriterHelper.CalcRasterDimensions<T>(clipGeometry, GetPxSize_m(), out _topLeftX_m, out _topLeftY_m, out _rasterWidth_px, out _rasterHeight_px, out _rasterAngle_deg, RasterModeIsPixel);
            else
                // settings from projects bounding box                
                WriterHelper.CalcRasterDimensions<T>(_valueProviderList, GetPxSize_m(), out _topLeftX_m, out _topLeftY_m, out _rasterWidth_px, out _rasterHeight_px, RasterModeIsPixel);

            // Falls back to EPSG 4326 when the geodesy settings carry no EPSG code.
            var exportEpsgCode = _settings.GetGeodesy().GetAlvetroReferenceSystem().RefSystemEpsg ?? 4326;

            // Calculate XY scaling factor (CRS values to meters)
            double xyScalingFromCrsInUnitsPerMeter = XyScalingFromCrsInUnitsPerMeter(exportEpsgCode);

            // The offset values are calculated on the basis of the pixel size
            double pixelSize_crsUnits = GetPxSize_m() * xyScalingFromCrsInUnitsPerMeter;
            
            // Corner coordinates are held in metres and multiplied by the CRS factor, so the
            // geotransform is in the CRS's own units. With a factor of 1, a top-left of (1000,
            // 2000) m and 0.5 m cells pass through unchanged.
            _rasterGeoTransform = DBSurveyExporterHelper.CreateRasterGeoTransform(_rasterAngle_deg, _topLeftX_m * xyScalingFromCrsInUnitsPerMeter, _topLeftY_m * xyScalingFromCrsInUnitsPerMeter,
                pixelSize_crsUnits, pixelSize_crsUnits, RasterModeIsGrid);

            var noDataValue = _settings.GetNoDataValue();
            var exportSettings = settings.GetExportSettings(out var exportOptions);
            // The raster must exist before GenerateExport adds blocks and before gap filling or
            // saving.
            _rasterFacade.CreateNewRaster(_rasterWidth_px, _rasterHeight_px, settings.ExporterFileName, exportEpsgCode, _rasterGeoTransform, _settings.toRasterDataType(), noDataValue, _settings.toRasterType(), exportSettings, exportOptions);
            // This typed writer is passed to every AddBlockNewRaster call.
            _rasterWriter = RasterWriterFactory.CreateWriter<T>();
        }
        
        /// <summary>
        /// Method is calculating XY scaling factor for given EPSG code. It will determine factor to convert CRS (Coordinate system)
        /// units to meters.
        /// </summary>
        /// <param name="crsEpsg">EPSG code of the coordinate system for which we determining XY scaling factors</param>
        private static double XyScalingFromCrsInUnitsPerMeter(int crsEpsg)
        {
            var raseterCrs = new RasterCRS(crsEpsg);
            var xyScaling = raseterCrs.ScalingXY;

            double oneUnitScaling = Alvetro.Utils.GlobalUnitScheme.GetXYValue(1.0);
            // A ScalingXY of 0 is treated as 1, which avoids dividing by zero. Otherwise the
            // reciprocal is returned, e.g. a ScalingXY of 0.5 gives 2.
            if (xyScaling == 0) { xyScaling = 1; }
            else { xyScaling = 1 / xyScaling; }

            return xyScaling;
        }

        private double[] GetGeoTransform()
        {
            return _rasterGeoTransform;
        }
        private double GetTopLeftX_m() { return _topLeftX_m; }
        private double GetTopLeftY_m() { return _topLeftY_m; }
        private double GetPxSize_m() { return _settings.CellSize; }
        private double GetPxSize_cm() { return _settings.CellSize * DBSurveyExporterHelper.M2CM; }
        private int GetRasterHeight_px() { return _rasterHeight_px; }        
        private int GetRasterWidth_px() { return _rasterWidth_px; }
        private bool RasterModeIsPixel => _rasterModeIsPixel;
        private bool RasterModeIsGrid => !_rasterModeIsPixel;


        public void ApplyGapFilling(IDbSurveyExporterProgress progress)
        {
            int bandCount = _rasterFacade.RasterBandCount;
            IRasterFacadeProgress gapFillingProgress = new RasterWriterProgress(progress);
            // Bands are numbered from 1, matching the numbering GenerateExport uses when writing
            // them.
            for (int i = 1; i <= bandCount; ++i)
            {
                gapFillingProgress.CallBackData = $"Band {i} ";
                _rasterFacade.GabFillingNewRaster(i, 3, 1, gapFillingProgress);
            }
        }

        public void GenerateExport(IDbSurveyExporterProgress progress)
        {
            // One row wide. PopulateRasterBuffer replaces it by reference with the array the
            // provider returns, so its initial contents are never written.
            T[] tmpRasterBuffer = new T[GetRasterWidth_px()];
            int bandNumber = 1;
            foreach (IValueProvider valueProvider in _valueProviderList)
            {
                WriteRasterBand(valueProvider, bandNumber, ref tmpRasterBuffer, progress);
                ++bandNumber;
            }

        }

        private void WriteRasterBand(IValueProvider provider, int bandNumber, ref T[] rasterBuffer, IDbSurveyExporterProgress progress)
        {
            // Pixel mode writes exactly height rows; grid mode writes height + 1 rows.
            int rowCount = RasterModeIsPixel ? GetRasterHeight_px() : GetRasterHeight_px() + 1;
            double rowCountDouble = rowCount;
            int rowCountToWrite_px = 1;
            // The width comes from the initial buffer and is used for every row's block.
            int rasterWidth_px = rasterBuffer.Length;
            progress?.OnProgress(0, "Writing raster");
            for (int row = 0; row < rowCount; ++row)
            {
                // Progress is reported every fifth row, e.g. rows 0, 5 and 10 of 100 report 0.0,
                // 0.05 and 0.10.
                if (row % 5 == 0)
                    progress?.OnProgress(row / rowCountDouble, "Writing raster");

                CalculateStartPositions(row, out var startPosX_cm, out var startPosY_cm);
                PopulateRasterBuffer(provider, ref rasterBuffer, GetPxSize_cm(), startPosX_cm, startPosY_cm);

                // Convert.ChangeType converts the provider's no-data to T and throws if the value
                // cannot be represented in T.
                T noDataVal = ConvertValue<T>(provider.NoDataValue);

                // Writes one row at x offset 0 and y offset row. The scale passed combines the
                // provider's scale factor with the writer scaling taken from the settings.
                _rasterFacade.AddBlockNewRaster(rasterBuffer, noDataVal, 0, row, rasterWidth_px, rowCountToWrite_px, _rasterWriter, bandNumber, provider.ScaleFactor * _writerScaling.ScaleFactor);
            }

            progress?.OnProgress(1, "Writing raster");
        }
        private static TS ConvertValue<TS>(object value)
        {
            return (TS)Convert.ChangeType(value, typeof(TS));
        }

        private void PopulateRasterBuffer(IValueProvider provider, ref T[] rasterBuffer, double pixelSize_cm, double startPosX_cm, double startPosY_cm)
        {
            // Centimetre inputs are converted back to metres for the provider, which samples
            // width_px values in a single row with equal x and y spacing.
            double pixelSize_m = pixelSize_cm * DBSurveyExporterHelper.CM2M;
            uint width_px = Convert.ToUInt32(_rasterWidth_px);
            uint height_px = Convert.ToUInt32(_rasterHeight_px);
            Alvetro.Common.MGeometry.EVector2D pos = new Alvetro.Common.MGeometry.EVector2D(startPosX_cm * DBSurveyExporterHelper.CM2M, startPosY_cm * DBSurveyExporterHelper.CM2M);
            rasterBuffer = provider.GetValues<T>(pos, width_px, 1, pixelSize_m, pixelSize_m, 0, out double prevElevation);
        }

        private void CalculateStartPositions(int rowIdx, out double startPosX_cm, out double startPosY_cm)
        {
            // Each row starts one pixel lower than the one above. With top-left Y 100 m and 0.5 m
            // cells, row 4 starts at 10000 − 4·50 = 9800 cm. In grid mode X moves back and Y moves
            // up by half a pixel.
            double pixelSize_cm = GetPxSize_m() * DBSurveyExporterHelper.M2CM;

            double offset = 0;
            if (RasterModeIsGrid) offset = pixelSize_cm * 0.5;
            startPosX_cm = GetTopLeftX_m() * DBSurveyExporterHelper.M2CM - offset;
            startPosY_cm = GetTopLeftY_m() * DBSurveyExporterHelper.M2CM - rowIdx * pixelSize_cm + offset;
        }

        private void CalculateStartPositions(int rowIdx, double[] geoTransform, out double startPosX_cm, out double startPosY_cm)
        {
            startPosX_cm = rowIdx * geoTransform[1] + geoTransform[0];
            startPosY_cm = rowIdx * geoTransform[5] + geoTransform[3];
        }

        public void SaveExport(IDbSurveyExporterProgress progress)
        {
            // Progress starts at 0.1 and jumps to 1 once SaveNewRaster returns. The clip geometry,
            // which may be null, is passed through.
            progress?.OnProgress(0.1, "Saving raster");
            _rasterFacade.SaveNewRaster(_clipGeometry);
            progress?.OnProgress(1, "Saving raster");
        }
    }
}
