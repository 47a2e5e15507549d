/*
 * Exports depth rasters as a LAS or LAZ point cloud through laszip. The constructor picks the
 * depth and intensity providers, joins all provider extents into one pixel-mode grid, fills the
 * header and opens the output file. GenerateExport then walks the grid row by row from the top and
 * writes one point for each depth sample that is not no-data. SaveExport closes the file. Calls
 * must run in that order, since the writer, header and raster dimensions set in the constructor
 * are shared by every later step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alvetro.Common.MGeometry;
using laszip.net;
using Alvetro.GDAL.Raster;
using Microsoft.Extensions.Logging;
using NaviModel.Dredging;

namespace NaviModel.DTM.Exporters
{
    /// <summary>
    /// LAS Writer
    /// </summary>
    public class LasWriter : IDBSurveyExportWriter
    {
        //The settings this writer should follow
        DBSurveyExportLASSettings _settings;

        /// <summary>
        /// Providers are looked up by SurfaceName, matched case-insensitively against "depth.map"
        /// and "intensity.map". An index stays -1 when its surface is missing; a missing intensity
        /// surface gives every point intensity 0.
        /// </summary>
        private List<IValueProvider> _valueProviderList;
        /// <summary>
        /// _lasWriter is opened in the constructor and closed in SaveExport; _header is filled in
        /// the constructor and written back by GenerateExport with the final count and z bounds.
        /// </summary>
        laszip.net.laszip_dll _lasWriter;
        laszip.net.laszip_header _header;

        /// <summary>
        /// Only set by this initializer, so RasterModeIsPixel is true and the grid-mode branches
        /// below do not run.
        /// </summary>
        private bool _rasterModeIsPixel = true;
        private int _depthMapProviderIndex = -1;
        private int _intensityMapProviderIndex = -1;
        /// <summary>
        /// Raster size and top-left corner in metres, filled by CalcRasterDimensions in the
        /// constructor; -1 marks them unset until then.
        /// </summary>
        private int _width_px = -1;
        private int _height_px = -1;
        private double _topLeftX_m = -1;
        private double _topLeftY_m = -1;


        /// <summary>
        /// Constructor
        /// </summary>
        public LasWriter(DBSurveyExportLASSettings settings, List<IValueProvider> valueProviderList)
        {
            _settings = settings;
            _valueProviderList = valueProviderList;

            EBoundingBox commonBoundingBox_cm = new EBoundingBox();
            int idx = 0;
            foreach (IValueProvider provider in valueProviderList)
            {
                // Names match after lower-casing, so "Depth.MAP" also counts; if two providers
                // share a name, the later one's index wins.
                if (provider.SurfaceName.ToLowerInvariant() == "depth.map")
                    _depthMapProviderIndex = idx;
                if (provider.SurfaceName.ToLowerInvariant() == "intensity.map")
                    _intensityMapProviderIndex = idx;
                // Every provider's extent joins the union, whatever its name, so the raster covers
                // them all.
                commonBoundingBox_cm.Add(provider.GlobalBoundingBox);
                idx++;
            }

            //Calc the raster dimensions based on the common bounding box
            double cellSize_m = _settings.CellSize;
            // Pixel mode puts the top-left half a cell up and left of the snapped corner; the
            // half-cell step in PopulateAllBuffers undoes this, so point samples land on cell
            // centres.
            WriterHelper.CalcRasterDimensions(commonBoundingBox_cm, cellSize_m, out _topLeftX_m, out _topLeftY_m, out _width_px, out _height_px, rasterModeIsPixel: true);
            int epsgVal = _settings.GetGeodesy().GetAlvetroReferenceSystem().RefSystemEpsg.GetValueOrDefault(4326);
            double[] projExtentsGeoTransform = DBSurveyExporterHelper.CreateRasterGeoTransform(
                rotation_deg: 0,
                GetTopLeftX_m(),
                GetTopLeftY_m(),
                cellSize_m,
                cellSize_m,
                false);

            bool exportAsLaz = _settings.ExportFormatIsLaz;
            _lasWriter = new laszip.net.laszip_dll();
            // Each laszip call returns 0 on success; any other code becomes a
            // DBSurveyExporterException carrying the library's error text.
            int rc = _lasWriter.laszip_clean();
            if (rc != 0)
            {
                string errorStr = _lasWriter.laszip_get_error();
                throw new DBSurveyExporterException("Error initializing LAS/Z writer. " + errorStr);
            }
            _header = _lasWriter.header;
            // Creation day and year come from the local clock at construction.
            _header.file_creation_day = Convert.ToUInt16(DateTime.Now.DayOfYear);
            _header.file_creation_year = Convert.ToUInt16(DateTime.Now.Year);
            _header.point_data_format = 0;
            // The full grid size is the starting count. GenerateExport replaces it with the number
            // of points actually written, which is lower when cells hold no data. Example: 300 x
            // 200 pixels gives 60000.
            _header.number_of_point_records = (uint)(GetWidth_px() * GetHeight_px());
            // Header bounds are set in metres, the unit the point coordinates are scaled from. The
            // box holds no depths, so the z bounds start empty and WriteLasPoints widens them to
            // the points written.
            _header.min_x = commonBoundingBox_cm.xmin * DBSurveyExporterHelper.CM2M;
            _header.max_x = commonBoundingBox_cm.xmax * DBSurveyExporterHelper.CM2M;
            _header.min_y = commonBoundingBox_cm.ymin * DBSurveyExporterHelper.CM2M;
            _header.max_y = commonBoundingBox_cm.ymax * DBSurveyExporterHelper.CM2M;
            _header.min_z = double.MaxValue;
            _header.max_z = double.MinValue;

            // Scale 0.01 stores X, Y and Z as whole centimetres; WriteLasPoints divides metre
            // values by these factors.
            _header.x_scale_factor = 0.01;
            _header.y_scale_factor = 0.01;
            _header.z_scale_factor = 0.01;
            _header.file_source_ID = 0;
            _header.global_encoding = 8;// four bit denotes that this file is OGC compliant (coordinate system encoded with WKT)

            rc = _lasWriter.laszip_set_header(_header);
            if (rc != 0)
            {
                string errorStr = _lasWriter.laszip_get_error();
                throw new DBSurveyExporterException("Error updating header by LAS/Z writer. " + errorStr);
            }
            // ExportFormatIsLaz chooses compressed LAZ output over plain LAS; the header is set
            // before this, so the file is opened with it.
            rc = _lasWriter.laszip_open_writer(_settings.ExporterFileName, exportAsLaz);
            if (rc != 0)
            {
                string errorStr = _lasWriter.laszip_get_error();
                throw new DBSurveyExporterException("Error initializing LAS/Z writer. " + errorStr);
            }
            string wtkStr = settings.GetGeodesy().ToWKT();
            // The WKT of the settings' geodesy goes in as ASCII bytes; Convert.ToUInt16 throws
            // OverflowException if the text is longer than 65535 characters.
            _lasWriter.laszip_set_geoascii_params(Convert.ToUInt16(wtkStr.Length), System.Text.Encoding.ASCII.GetBytes(wtkStr));
            // Six doubles of the geotransform built above are stored as the geo double parameters.
            _lasWriter.laszip_set_geodouble_params(6, projExtentsGeoTransform);

        }
        private bool RasterModeIsPixel
        {
            get { return _rasterModeIsPixel; }
        }
        private bool RasterModeIsGrid
        {
            get { return !_rasterModeIsPixel; }
        }
        private double GetTopLeftX_m()
        {
            return _topLeftX_m;
        }
        private double GetTopLeftY_m()
        {
            return _topLeftY_m;
        }
        private double GetPxSize_m()
        {
            return _settings.CellSize;
        }
        /// <summary>
        /// Cell size in centimetres, the unit the row start and buffer code work in.
        /// </summary>
        private double GetPxSize_cm()
        {
            return _settings.CellSize * DBSurveyExporterHelper.M2CM;
        }
        private int GetHeight_px()
        {
            return _height_px;
        }
        private int GetWidth_px()
        {
            return _width_px;
        }
        private bool HasIntensityProvider
        {
            get
            {
                return !(_intensityMapProviderIndex == -1);
            }
        }
        private IValueProvider GetIntensityProvider()
        {
            // Returns null when no intensity.map provider was found; PopulateAllBuffers then
            // writes intensity 0.
            return HasIntensityProvider ? _valueProviderList[_intensityMapProviderIndex] : null;
        }

        private bool HasDepthProvider
        {
            get
            {
                return !(_depthMapProviderIndex == -1);
            }
        }
        private IValueProvider GetDepthProvider()
        {
            // With no depth.map provider the index is -1, and the List indexer throws
            // ArgumentOutOfRangeException.
            return _valueProviderList[_depthMapProviderIndex];
        }


        /// <summary>
        /// Write and generator export data
        /// </summary>
        public void GenerateExport(IDbSurveyExporterProgress progress)
        {
            int width = GetWidth_px();
            // Both buffers hold one reusable vector per raster column; each row overwrites them in
            // place, so they are allocated once per export.
            List<EVector3D> depthBuffer = new List<EVector3D>();
            List<EVector3D> intensityBuffer = new List<EVector3D>();
            for (int i = 0; i < width; i++)
            {
                depthBuffer.Add(new EVector3D());
                intensityBuffer.Add(new EVector3D());
            }

            // The depth provider is dereferenced without checking (the settings refuse a survey
            // without depth.map); a missing intensity provider is passed on as null.
            uint numPointsWritten = WriteLasRows(GetDepthProvider(), GetIntensityProvider(), ref depthBuffer, ref intensityBuffer, progress);
            // Rewrites the record count and the z bounds in the header once all points are written.
            _header.number_of_point_records = numPointsWritten;
            // Writes the final count and z bounds back to the file header.
            _lasWriter.laszip_update_header(_header);
            if (progress != null)
                progress.OnProgress(1, "Writing Las/z");
        }

        private uint WriteLasRows(IValueProvider depthProvider, IValueProvider intensityProvider, ref List<EVector3D> depthBuffer, ref List<EVector3D> intensityBuffer, IDbSurveyExporterProgress progress)
        {
            uint numPointsWritten = 0;
            // Grid mode samples cell corners and needs one extra row; pixel mode uses the pixel
            // height.
            int height = RasterModeIsPixel ? GetHeight_px() : GetHeight_px() + 1;
            double iterations = height;
            if (progress != null) progress.OnProgress(0, "Writing Las/z");

            for (int r = 0; r < height; r++)
            {
                // Progress is reported every fifth row as the fraction of rows started. Example:
                // row 50 of 100 reports 0.5. The last steps report 0.98 here and then 1 from
                // GenerateExport.
                if (r % 5 == 0 && progress != null)  progress.OnProgress(r / iterations, "Writing Las/z");
                // Row starts move down one cell per row, since Y shrinks from the top edge.
                GetLineStartPointData(r, out double startPosX_cm, out double startPosY_cm);

                int bufferSamples = PopulateAllBuffers(GetDepthProvider(), ref depthBuffer, GetIntensityProvider(), ref intensityBuffer, GetPxSize_cm(), startPosX_cm, startPosY_cm);
                // Rows whose depth samples are all no-data write nothing.
                if (bufferSamples > 0)
                {
                    uint howManyWritenInBuffer = WriteLasPoints(depthBuffer, intensityBuffer, bufferSamples);
                    numPointsWritten += howManyWritenInBuffer;

                }
            }
            if (progress != null) progress.OnProgress(0.98, "Writing Las/z");
            return numPointsWritten;
        }


        /// <summary>
        /// Writess the intensity and depth buffers to the Las writer
        /// </summary>
        private uint WriteLasPoints(List<EVector3D> depthBuffer, List<EVector3D> intensityBuffer, int bufferSamplesToUse)
        {
            uint howManyPointsWrrittenInBuffer = 0;
            // Multiplying by -1 flips each depth's sign: a depth of 12.34 becomes Z = -1234 at
            // scale 0.01, and the z bounds see -12.34.
            double depthMultiplier = -1;
            double x_scale_factor = _header.x_scale_factor;
            double y_scale_factor = _header.y_scale_factor;
            double z_scale_factor = _header.z_scale_factor;
            for (int i = 0; i < bufferSamplesToUse; i++)
            {
                // Only the first bufferSamplesToUse entries are current; entries past them are
                // left over from earlier rows. A point whose intensity converts to Int32.MinValue
                // is skipped and not counted.
                if (Convert.ToInt32(intensityBuffer[i].z) == Int32.MinValue)
                    continue;
                laszip_point p = new laszip_point();
                p.X = Convert.ToInt32(depthBuffer[i].x / x_scale_factor);
                p.Y = Convert.ToInt32(depthBuffer[i].y / y_scale_factor);
                p.Z = Convert.ToInt32(depthBuffer[i].z * depthMultiplier / z_scale_factor); //negative
                // Bounds use the rounded stored Z, so they match the written values.
                _header.min_z = Math.Min(_header.min_z, p.Z * z_scale_factor);
                _header.max_z = Math.Max(_header.max_z, p.Z * z_scale_factor);

                // Convert.ToUInt16 rounds the intensity and throws OverflowException for values
                // outside 0 to 65535.
                p.intensity = Convert.ToUInt16(intensityBuffer[i].z);
                _lasWriter.laszip_set_point(p);
                _lasWriter.laszip_write_point();
                howManyPointsWrrittenInBuffer++;
            }
            return howManyPointsWrrittenInBuffer;
        }

        /// <summary>
        /// Fills one buffer from one provider the way PopulateAllBuffers fills the depth buffer,
        /// but keeps positions in centimetres; returns the packed count of samples that are not
        /// no-data.
        /// </summary>
        private int PopulateBuffer(IValueProvider provider, ref List<EVector3D> buffer, double pixelSize_cm, double startPosX_cm,
            double startPosY_cm)
        {
            double currPosX_cm = startPosX_cm;
            double currPosY_cm = startPosY_cm;
            double xOffset_cm = 0;
            double yOffset_cm = 0;
            if (RasterModeIsPixel)
            {
                xOffset_cm = 0.5 * pixelSize_cm;
                yOffset_cm = 0.5 * pixelSize_cm;
            }
            // Pixel mode moves the query start half a cell right and down, to the corner of the
            // first cell.
            EVector2D bottomLeftCornerPosition_m = new EVector2D((startPosX_cm + xOffset_cm) * DBSurveyExporterHelper.CM2M, (startPosY_cm - yOffset_cm) * DBSurveyExporterHelper.CM2M);
            uint numElements = Convert.ToUInt32(buffer.Count);
            double pixelSize_m = pixelSize_cm * DBSurveyExporterHelper.CM2M;
            double dataMultiplier;
            int[] values = provider.GetValues<int>(bottomLeftCornerPosition_m, numElements, 1, pixelSize_m, pixelSize_m, 0, out dataMultiplier);
            int noDataValue = Convert.ToInt32(provider.NoDataValue);
            int samples = 0;
            for (int i = 0; i < buffer.Count; i++)
            {
                if (values[i] != noDataValue)
                {
                    currPosX_cm = startPosX_cm + (i * pixelSize_cm) + xOffset_cm;
                    currPosY_cm = startPosY_cm - yOffset_cm;
                    buffer[samples].set(currPosX_cm, currPosY_cm, values[i] * dataMultiplier);
                    samples++;
                }
            }
            return samples;
        }
        /// <summary>
        /// Reads one raster row of depth and optional intensity. Samples with valid depth are
        /// packed to the front of both buffers at the same index, and the count packed is returned.
        /// </summary>
        private int PopulateAllBuffers(IValueProvider depthProvider, ref List<EVector3D> depthBuffer, IValueProvider intensityProvider, ref List<EVector3D> intensityBuffer, double pixelSize_cm,
            double startPosX_cm,
            double startPosY_cm)
        {
            double currPosX_cm = startPosX_cm;
            double currPosY_cm = startPosY_cm;
            double xOffset_cm = 0;
            double yOffset_cm = 0;
            if (RasterModeIsPixel)
            {
                xOffset_cm = 0.5 * pixelSize_cm;
                yOffset_cm = 0.5 * pixelSize_cm;
            }
            // Example in pixel mode with 2 m cells and snapped corner (1234, 5678): the top-left
            // is (1233, 5679), so row 0 queries from (1234, 5678) and its first point sits at the
            // cell centre (1235, 5677).
            EVector2D bottomLeftCornerPosition_m = new EVector2D((startPosX_cm + xOffset_cm) * DBSurveyExporterHelper.CM2M, (startPosY_cm - yOffset_cm) * DBSurveyExporterHelper.CM2M);
            uint numElements = Convert.ToUInt32(depthBuffer.Count);
            double pixelSize_m = pixelSize_cm * DBSurveyExporterHelper.CM2M;
            double dataMultiplier;
            // dataMultiplier scales the provider's integer samples into real values; the no-data
            // test below runs on the raw integers, before scaling.
            int[] values = depthProvider.GetValues<int>(bottomLeftCornerPosition_m, numElements, 1, pixelSize_m, pixelSize_m, 0, out dataMultiplier);
            int[] intValues = System.Array.Empty<int>();
            double intDataMultiplier = 0;
            bool hasIntensity = true;
            // Reads intensity only when there is an intensity provider and its extent is valid.
            // Otherwise every intensity is 0.
            if (intensityProvider != null && intensityProvider.GlobalBoundingBox.IsValidXY)
            {
                intValues = intensityProvider.GetValues<int>(bottomLeftCornerPosition_m, numElements, 1, pixelSize_m, pixelSize_m, 0, out intDataMultiplier);
                // The flag is cleared once intensity values are read, and only then does the loop
                // below use them.
                hasIntensity = false;
            }
            int noDataValue = Convert.ToInt32(depthProvider.NoDataValue);
            int samples = 0;
            double halfVoxel = 0.5 * pixelSize_m;
            for (int i = 0; i < numElements; i++)
            {
                // Only depth's no-data value filters samples; intensity at a kept sample is used
                // as read, with no no-data test.
                if (values[i] != noDataValue)
                {
                    // These positions are in metres: the metre corner plus i cells and half a
                    // cell, which WriteLasPoints divides by the 0.01 scale.
                    currPosX_cm = bottomLeftCornerPosition_m.x + (i * pixelSize_m) + halfVoxel;
                    currPosY_cm = bottomLeftCornerPosition_m.y - halfVoxel;
                    depthBuffer[samples].set(currPosX_cm, currPosY_cm, values[i] * dataMultiplier);
                    double intensity = 0;
                    if (!hasIntensity)
                        intensity = intValues[i] * intDataMultiplier;
                    intensityBuffer[samples].set(currPosX_cm, currPosY_cm, intensity);
                    samples++;
                }
            }
            return samples;
        }


        /// <summary>
        /// Gives the left edge and Y of row rowIdx in centimetres; in grid mode both shift half a
        /// cell outward.
        /// </summary>
        private void GetLineStartPointData(int rowIdx, out double startPosX_cm, out double startPosY_cm)
        {
            double tmp = 0;
            if (RasterModeIsGrid)
                tmp = GetPxSize_m() * 0.5 * DBSurveyExporterHelper.M2CM;
            startPosX_cm = (GetTopLeftX_m() * DBSurveyExporterHelper.M2CM) - tmp;
            startPosY_cm = (GetTopLeftY_m() * DBSurveyExporterHelper.M2CM) - rowIdx * GetPxSize_m() * DBSurveyExporterHelper.M2CM + tmp;
        }



        public void SaveExport(IDbSurveyExporterProgress progress)
        {
            // Closes the file after GenerateExport has written the points and updated the header,
            // then releases the laszip state.
            _lasWriter.laszip_close_writer();
            _lasWriter.laszip_clean();
        }

        public void ApplyGapFilling(IDbSurveyExporterProgress progress)
        {
        }
    }
}
