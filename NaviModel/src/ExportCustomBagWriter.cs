/*
 * Collects survey points into a sparse grid of per-cell running sums and later writes that grid
 * out as a BAG raster. open records the output file name, the geodesy and the bounding boxes.
 * writepoint is called for each point; it folds the point's z and intensity into the cell under
 * its x and y and tracks the z and intensity extremes. close sizes the raster from the occupied
 * cells, creates the BAG file through a RasterFacade and hands the grid to a typed
 * BagExportCustomWriter chosen by the configured data type. The calls therefore need the order
 * open, then writepoint any number of times, then close.
 */
using System;
using Alvetro.Common.MGeometry;
using Alvetro.Common;
using Alvetro.GDAL.Raster;
using static Alvetro.Utils.GlobalUnitScheme;
using ZenbeDex;
using NaviModel.DTM.Exporters;
using RasterDataType = Alvetro.GDAL.Raster.RasterDataTypes.RasterDataType;
using RasterTypes = Alvetro.GDAL.Raster.RasterDataTypes.RasterTypes;

namespace NaviModel {
    public class ExportCustomBagWriter : ISomeWriter {
        string fn;
        Alvetro.MGeodesy.SimpleGeodesy geodesy;
        private ExportCustomSettings.BagDescriptorSettings settings;
        private double cellSizeUnitSchemeXyScaled;
        private EBoundingBox sourceDataBb;
        private EBoundingBox destinationDataBb;

        public ExportCustomBagWriter(ExportCustomSettings.BagDescriptorSettings settings) {
            this.settings = settings;
            // The cell size passes through the unit scheme's XY scaling once, here. writepoint and
            // close both use this scaled size, so cell indices and the geotransform stay in the
            // same units.
            this.cellSizeUnitSchemeXyScaled = GetXYValue(this.settings.cellSize);
        }

        #region exportparameters

        /// <summary>
        /// Maps the settings' data type onto the GDAL raster type, and any value not listed falls
        /// back to Float32. The file is created with this type and filled with the element type
        /// picked in CreateExportWriter, so the two mappings must agree.
        /// </summary>
        private RasterDataType toRasterDataType() {
            switch ( this.settings.rasterDataType ) {
                case ExportCustomSettings.BagDescriptorSettings.RasterDataType.Byte:
                    return RasterDataType.Byte;
                case ExportCustomSettings.BagDescriptorSettings.RasterDataType.UInt16:
                    return RasterDataType.UInt16;
                case ExportCustomSettings.BagDescriptorSettings.RasterDataType.Int16:
                    return RasterDataType.Int16;
                case ExportCustomSettings.BagDescriptorSettings.RasterDataType.UInt32:
                    return RasterDataType.UInt32;
                case ExportCustomSettings.BagDescriptorSettings.RasterDataType.Int32:
                    return RasterDataType.Int32;
                case ExportCustomSettings.BagDescriptorSettings.RasterDataType.Float32:
                    return RasterDataType.Float32;
                case ExportCustomSettings.BagDescriptorSettings.RasterDataType.Float64:
                    return RasterDataType.Float64;
                default:
                    return RasterDataType.Float32;
            }
        }

        private RasterTypes toRasterType() {
            return RasterTypes.DEPTHS;
        }

        #endregion

        /* Running average respectively over Z and intensity in a tile. */
        public class valueCell {
            /// <summary>
            /// A cell stores sums and a count rather than a mean, so each point costs one add, and
            /// the mean is formed only when the raster is written: points with z 4 and 6 give zSum
            /// 10, num 2 and a mean of 5.
            /// </summary>
            public double zSum, valSum;
            public int num;

            internal void add(double z, double value) {
                valSum += value;
                zSum += z;
                ++num;
            }
        }

        /// <summary>
        /// Sparse map from cell indices to cells, in which cells exist only where at least one
        /// point landed.
        /// </summary>
        private QuadMap<valueCell> quadMap = new QuadMap<valueCell>(null);
        /// <summary>
        /// The extremes start at the opposite ends of the double range, so the first point sets
        /// both the minimum and the maximum.
        /// </summary>
        private double intensityMinValue = double.MaxValue;
        private double intensityMaxValue = double.MinValue;
        private double zMinValue = double.MaxValue;
        private double zMaxValue = double.MinValue;

        public void open(string fn, BlobStats stats, Alvetro.MGeodesy.SimpleGeodesy geo) {
            this.fn = fn;
            this.geodesy = geo;
            this.sourceDataBb = stats.sourcebox;
            this.destinationDataBb = stats.destinbox;
        }

        public void writepoint(EVector3D xyz, EVector3D rgb, float intensity) {
            // First store value to allow for computing the BAG's intensity min/max values
            if ( xyz.z > zMaxValue ) {
                zMaxValue = xyz.z;
            }
            if (xyz.z < zMinValue ) {
                zMinValue = xyz.z;
            }
            if ( intensity > intensityMaxValue ) {
                intensityMaxValue = intensity;
            }
            if ( intensity < intensityMinValue ) {
                intensityMinValue = intensity;
            }

            int i, j;
            // Geometry.calculateMapCell_ fills i and j from the point's x and y and the scaled
            // cell size, so all points that fall in one cell share a valueCell.
            Geometry.calculateMapCell_(xyz.x, xyz.y, cellSizeUnitSchemeXyScaled, out i, out j);

            valueCell k = quadMap.getPixel(i, j);
            // The cell is created lazily and its first point is added straight after, which keeps
            // num at 1 or more in every stored cell.
            if (k == null) {
                k = new valueCell();
                quadMap.setPixel(i, j, k);
            }
            k.add(xyz.z, intensity);
        }

        public void close(Alvetro.Common.MGeometry.progressCallback cb) {

            EBoundingBox sb = new EBoundingBox(destinationDataBb);
            sb.SnapBounding(cellSizeUnitSchemeXyScaled);

            // Compute output file dimensions
            int i, j, k, l;
            // These are the bounds of the occupied cells in index units, taken as min x, min y,
            // max x and max y.
            quadMap.getBounds(out i, out j, out k, out l);

            int width = k - i;
            int height = l - j;
            // Indices become map coordinates by multiplying them by the cell size: with i = 10, l
            // = 40 and a 0.5 cell, the top-left corner lies at x 5.0, y 20.0, which is the origin
            // the geotransform uses.
            double minx = i * cellSizeUnitSchemeXyScaled;
            double maxy = l * cellSizeUnitSchemeXyScaled;

            var n = new RasterFacade();

            int? referenceSystemEpsg = geodesy.GetAlvetroReferenceSystem().RefSystemEpsg;

            double[] geoTransform = new double[6];
            geoTransform = RasterFacade.CreateRasterGeoTransform(0, minx, maxy, cellSizeUnitSchemeXyScaled, cellSizeUnitSchemeXyScaled, false);

            string[] exportSettings = settings.GetExportSettings(out string[] customMetaData);

            // The reference system goes in as an EPSG code when the geodesy has one, and otherwise
            // as its WKT text.
            if (referenceSystemEpsg.HasValue) {
                n.CreateNewBag(width, height, fn, referenceSystemEpsg.Value, geoTransform, toRasterDataType(), this.settings.noDataValueForRaster, toRasterType(), exportSettings, customMetaData);
            } else { 
                n.CreateNewBag(width, height, fn, geodesy.ToWKT(), geoTransform, toRasterDataType(), this.settings.noDataValueForRaster, toRasterType(), exportSettings, customMetaData);
            }

            // The typed writer reads the same quadMap that writepoint filled. GenerateExport must
            // run before SaveExport, which saves and disposes the facade.
            IExportCustomWriter rasterExportor = CreateExportWriter(n, quadMap);
            var exportProgress = new DbSurveyExporterProgress(cb);

            rasterExportor.GenerateExport(exportProgress);
            rasterExportor.SaveExport(exportProgress);
        }

        /// <summary>
        /// Picks the generic element type that matches the configured data type, so the buffers
        /// line up with the band type given to CreateNewBag. An unlisted value throws a
        /// RasterFacadeException here instead of falling back as toRasterDataType does.
        /// </summary>
        public IExportCustomWriter CreateExportWriter(RasterFacade rasterFacade,  QuadMap<valueCell> quadMap) {
            if (this.settings.rasterDataType == ExportCustomSettings.BagDescriptorSettings.RasterDataType.Byte) {
                return new BagExportCustomWriter<Byte>(rasterFacade, settings, quadMap);
            } else if (this.settings.rasterDataType == ExportCustomSettings.BagDescriptorSettings.RasterDataType.Int16) {
                return new BagExportCustomWriter<Int16>(rasterFacade, settings, quadMap);
            } else if (this.settings.rasterDataType == ExportCustomSettings.BagDescriptorSettings.RasterDataType.UInt16) {
                return new BagExportCustomWriter<UInt16>(rasterFacade, settings, quadMap);
            } else if (this.settings.rasterDataType == ExportCustomSettings.BagDescriptorSettings.RasterDataType.Int32) {
                return new BagExportCustomWriter<Int32>(rasterFacade, settings, quadMap);
            } else if (this.settings.rasterDataType == ExportCustomSettings.BagDescriptorSettings.RasterDataType.UInt32) {
                return new BagExportCustomWriter<UInt32>(rasterFacade, settings, quadMap);
            } else if (this.settings.rasterDataType == ExportCustomSettings.BagDescriptorSettings.RasterDataType.Float32) {
                return new BagExportCustomWriter<float>(rasterFacade, settings, quadMap);
            } else if (this.settings.rasterDataType == ExportCustomSettings.BagDescriptorSettings.RasterDataType.Float64) {
                return new BagExportCustomWriter<double>(rasterFacade, settings, quadMap);
            } else {
                throw new RasterFacadeException("Unsupported data type '" + this.settings.rasterDataType.ToString() + "' specified for ExportCustomWriter.");
            }
        }

        /// <summary>
        /// Contract for the typed writers, which close drives by calling GenerateExport and then
        /// SaveExport.
        /// </summary>
        public interface IExportCustomWriter {
            void GenerateExport( IDbSurveyExporterProgress progress );
            void SaveExport( IDbSurveyExporterProgress progress );
            void ApplyGapFilling(IDbSurveyExporterProgress progress);
        }
    }
}
