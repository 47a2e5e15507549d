/*
 * Imports a BAG raster as raw survey points into a NaviModelBaseDB through a dbRawPointIndexer.
 * The constructor opens the raster and records any failure in ErrorString, so IsValid should be
 * checked before Execute. AddSettings, fed from CreateSettings, supplies the z transform, user CRS
 * and regrid method that rasterReader uses. Execute checks the file, optionally regrids it to a
 * temporary file, and reads it row by row. Each row's samples are rescaled, filtered, written to
 * the indexer and used to invalidate maps. Execute finishes the indexer and clears it, so it can
 * run only once per instance. Outcomes collect in ExecuteMessage and HasErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.Utils;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;
using Alvetro.MGeodesy;
using Alvetro.GDAL.Raster;
using static Alvetro.DBIO.ModelImporterSettings;

namespace Alvetro.DBIO
{
    public class SurveyReaderRasterBag : Command, ISurveyReader
    {
        SimpleGeodesy geo;
        RasterFacade raster;
        private List<Filtering.ScanFilterBase> rasterImportFilters;
        private SourceTransform rasterImportTransform;
        private RasterCRS rasterImportUserdefinedCrs;
        private RasterDataTypes.RasterResamplingTypes rasterImportRegridMethod;

        new static string commandName = "Survey Reader Raster Bag";
        /// <summary>
        /// Non-empty only when Initialize failed; IsValid tests its length.
        /// </summary>
        private string errorString = string.Empty; // check with isValid
        private List<UInt32> scanTimeHeadMasks = new List<UInt32>();
        private string executeMessage = string.Empty;

        public SurveyReaderRasterBag(NaviModelBaseDB nmDb, string fn, int fileID, SimpleGeodesy geo, ImportOptions importOptions, List<Filtering.ScanFilterBase> filters, SourceTransform transform, Form mainForm = null)
            : base(SurveyReaderRasterBag.commandName)
        {
            this._mainForm = mainForm;

            string err;
            // When the open fails, errorString gets the reason and geo, nmDb, cmd and wr stay
            // unset.
            if (!this.Initialize(nmDb, fn, fileID, filters, transform, out err, geo))
                errorString = err;
        }

        string fn;
        int currentFileID;
        NaviModelBaseDB nmDb;
        dbRawPointIndexer wr;
        commitMapData cmd;

        private bool Initialize(NaviModelBaseDB nmDb, string fileName, int fileID, List<Filtering.ScanFilterBase> importFilters,
            SourceTransform transform, out string errMsg, SimpleGeodesy geo = null)
        {
            errMsg = string.Empty;
            rasterImportFilters = importFilters;
            rasterImportTransform = transform;
            fn = fileName;
            raster = new RasterFacade();
            // Returns before any database objects are created, leaving wr and cmd null.
            if (!raster.TryOpen(fileName, out errMsg))
                return false;

            this.geo = geo;
            this.nmDb = nmDb;
            currentFileID = fileID;
            cmd = new commitMapData(this.nmDb);
            wr = NaviModelBaseDB.createIndexer(this.nmDb, currentFileID);

            return true;
        }

        /// <summary>
        /// True when construction opened the raster, i.e. no error text was stored.
        /// </summary>
        public bool IsValid
        {
            get { return errorString.Length <= 0; }
        }

        public string ErrorString
        {
            get { return errorString; }

        }

        bool hasErrorMessage = false;

        public override void Execute()
        {
            //Setup importer
            string errMsg = string.Empty;

            //Check importer
            if (!IsSupportedRaster(fn, out errMsg))
            {
                AddExecuteMessage(errMsg, true);
                return;
            }

            try
            {
                string reasonForFail = string.Empty;
                if (rasterReader(raster, out reasonForFail))
                {
                    AddExecuteMessage("Raster " + fn + " imported successfully.", false);
                }
                else
                {
                    AddExecuteMessage("Error importing raster " + fn + " for DTM generation. " + reasonForFail, true);
                }
            }
            catch (Exception exce)
            {
                Common.AlertCenter.AlertAbout.Error("598957134", exce.Message);
                AddExecuteMessage("Error reading file " + fn + ", exception message: " + exce.Message, true);
            }

            //Close output indexer
            wr.done();
            wr = null;

        }

        /// <summary>
        /// Reads every row of the raster (or its regridded copy) into the database and reports true
        /// when all rows were processed. It returns false with a reason in errMessage for a failed
        /// regrid, an unsupported band count or a rejected CRS. The caller catches any exceptions.
        /// </summary>
        private bool rasterReader(RasterFacade rasterFacade, out string errMessage)
        {
            errMessage = string.Empty;

            if (rasterFacade == null)
                throw new ArgumentNullException("rasterFacade");

            //Resample here, if needs
            RasterFacade resampledRaster = rasterFacade;
            string tempFileName = string.Empty;
            // The regrid method comes from AddSettings; without it the enum's default value
            // decides whether resampling happens.
            if (RasterDataTypes.PerformResampling(rasterImportRegridMethod))
            {
                tempFileName = EUtil.getTempFileName(".tmp");

                // -1 is passed when the NaviModel reference system has no EPSG code.
                int raster_croid = -1;
                if (this.geo.GetAlvetroReferenceSystem().RefSystemEpsg.HasValue)
                    raster_croid = this.geo.GetAlvetroReferenceSystem().RefSystemEpsg.Value;

                RasterCRS nm_crs = new RasterCRS(raster_croid);

                // A non-empty return is opened as the resampled raster; an empty return ends the
                // import with false.
                string reasonForFail = rasterFacade.GdalRegridRaster(tempFileName, rasterImportRegridMethod, ref errMessage, nm_crs, rasterImportUserdefinedCrs);
                if (!String.IsNullOrEmpty(reasonForFail))
                    resampledRaster = new RasterFacade(reasonForFail);
                else
                    return false;
            }

            //Support only 2 bands or 3 bands input

            if ((resampledRaster.RasterBandCount != 2) && (resampledRaster.RasterBandCount != 3))
                return false;

            // Band 1 supplies the statistics and band sizes for every row read below.
            RasterBandStatistics stats = resampledRaster.RasterBandStatistics(1); //Assume data in band 1, z in meters, x/y in meters

            //SW
            var LL = resampledRaster.RasterPositionLowerLeft; //Position Lower Left, assuming band have same size all over!
            //NE
            var UR = resampledRaster.RasterPositionUpperRight; //Position Upper Right, assuming band have same size all over!

            //Prepare data
            int bandSize = stats.BandSizeX;
            Alvetro.GDAL.Raster.RasterGeoTransform geoTrf = resampledRaster.RasterGeoPositionTransform;
            double gridScalePxlToGeo = 1.0d; //Replaced by the CRS scaling for projected systems

            int bandSizeY = stats.BandSizeY;
            int lineCount = 0;

            // Row buffers are allocated once with one slot per column and refilled on each row
            // read.
            double[] line_x_cm = new double[bandSize]; //cm from grid x/y in m * 100 
            double[] line_y_cm = new double[bandSize];
            double[] line_z_cm = new double[bandSize];

            //Scale from Grid to NaviModel
            RasterCRS raster_crs = resampledRaster.RasterCRS;
            // Only projected CRSs, or rasters with no CRS, are accepted. A raster without a CRS
            // keeps the 1.0 scale, so its coordinates are taken as metres.
            if (raster_crs.IsGeographic() && raster_crs.hasCRS)
            {
                errMessage = "CRS Error - Geographic systems not yet supported.";
                return false;
            }
            else if (raster_crs.IsGeocentric() && raster_crs.hasCRS)
            {
                errMessage = "CRS Error - Geocentric systems not yet supported.";
                return false;
            }
            else if (raster_crs.IsProjected() && raster_crs.hasCRS)
            {
                // For example, ScalingXY of 1.0 gives the factor 100, turning metres into
                // centimetres.
                gridScalePxlToGeo = raster_crs.ScalingXY;
            }
            else if (raster_crs.hasCRS)
            {
                errMessage = "CRS Error - Invalid CRS of unknown type (Radians?).";
                return false;
            }
            double xyM2cmScaleFactor = 100 * gridScalePxlToGeo;     //NaviModel unit as cm, data * CrsScale (normally 1.0!) * 100
            double xyCm2MbScaleFactor = 100 * gridScalePxlToGeo;     //NaviModel unit as cm, data * CrsScale (normally 1.0!) * 100
            // Folds the user z scale into the metre-to-centimetre factor; for example, zscale 2
            // gives 50.
            double zScale = 100.0 / rasterImportTransform.zscale;

            int numberSamples = 0;
            //Read line by line, add each raster sample to DB
            do
            {
                // Only rows that the facade reports as read are added; on a false return the row
                // is skipped but the loop and progress continue.
                if (resampledRaster.ReadRasterRowNaviModelConvension(lineCount, stats,
                      ref line_x_cm, ref line_y_cm, ref line_z_cm,
                      xyM2cmScaleFactor,
                      xyCm2MbScaleFactor,
                      zScale,
                      ref numberSamples))
                {
                    // The count passed is bandSize minus the numberSamples value from the row
                    // read; addRasterRow uses that many leading entries of each buffer and ignores
                    // counts of zero or less.
                    addRasterRow(bandSize - numberSamples, line_x_cm, line_y_cm, line_z_cm);                    
                }

                // Progress is set before the increment, so with 100 rows the last row reports 0.99
                // until it is set to 1.0 below.
                m_dProgress = (double)(lineCount) / (double)bandSizeY;
                lineCount++;
            } while (lineCount < bandSizeY);

            m_dProgress = 1.0;

            // Delete failures are only reported as error messages; the import still returns true.
            try
            {
                if (!string.IsNullOrEmpty(tempFileName) && File.Exists(tempFileName))
                    File.Delete(tempFileName);
            }
            catch (Exception e)
            {
                AddExecuteMessage("Error deleting temporary file " + tempFileName + " - " + e.Message, true);
            }

            return true;
        }

        /// <summary>
        /// Accepts only names ending in "bag" (case-insensitive, no dot required) that the BAG
        /// driver opens and that have 2 or 3 bands. Any other name returns false with an empty
        /// errorMsg. The extension test uses the fn field, while the open uses the parameter.
        /// </summary>
        private bool IsSupportedRaster(string fileName, out string errorMsg)
        {
            errorMsg = string.Empty;
            try
            {
                if (fn.ToLower(CultureInfo.InvariantCulture).EndsWith("bag")) // BathymicGridArchive format
                {
                    // A separate facade from the one opened in Initialize, used only for this
                    // check.
                    RasterFacade prepeerBag = new RasterFacade();
                    string reasonForFail = string.Empty;

                    if (!prepeerBag.TryOpen(fileName, out reasonForFail))
                    {
                        errorMsg = "Error reading raster file " + fn + ". " + reasonForFail;
                        return false;
                    }

                    if (string.Compare(prepeerBag.RasterDriverName, "BAG", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        int numberOfBands = prepeerBag.RasterBandCount;
                        if ((numberOfBands == 2) || (numberOfBands == 3))
                        {
                            return true;
                        }
                    }
                    // Also reached when the driver is not BAG, so the band-count message is given
                    // in that case too.
                    errorMsg = "Error reading raster file " + fn + ". Raster must contain 2 or 3 bands (band=" + prepeerBag.RasterBandCount + ").";
                }
            }
            catch (RasterFacadeException e)
            {
                errorMsg = "Error reading raster file " + fn + " " + e.Message;
            }

            return false;
        }

        /// <summary>
        /// Converts the first numberSamples centimetre values back to metres. Each point gets index
        /// i into one shared attribute buffer for the file. The row then goes through every import
        /// filter in order before being written and used to invalidate maps.
        /// </summary>
        private void addRasterRow(int numberSamples,
            double[] x_cm, double[] y_cm, double[] z_cm
            )
        {
            if (numberSamples <= 0)
                return;

            double zscale = this.GetDefaultZScaling();

            List<DatabaseRecord> dbRawPoints = new List<DatabaseRecord>(numberSamples);
            var attBuffer = new AttributesBuffer(numberSamples, nmDb.pointDB.GetAttributesInfo(currentFileID));

            //Convert line buffer to our list of db points
            for (int i = 0; i < numberSamples; i++)
            {
                DatabaseRecord lidar_sample;

                lidar_sample = new DatabaseRecord(
                  x_cm[i] * 0.01, //Convert back to m for import routine
                  y_cm[i] * 0.01, //Convert back to m for import routine
                  z_cm[i] * 0.01 * zscale, //Convert back to m for import routine, also correct vertial scale
                  attBuffer, i); //attIndex is i

                dbRawPoints.Add(lidar_sample);
            }

            if ((rasterImportFilters != null) && (rasterImportFilters.Any()))
            {
                // The whole row is filtered as one scan numbered 1, because of the pre-increment.
                uint scanNumber = 0; // A raster does not have any scans
                Filtering.ScanToFilter scanToFiler = new Filtering.ScanToFilter(dbRawPoints, ++scanNumber);
                foreach (Filtering.ScanFilterBase currentfilter in rasterImportFilters)
                {
                    // Each filter receives the previous filter's output; a null result drops the
                    // whole row without writing anything.
                    scanToFiler = currentfilter.DoFilter(scanToFiler);
                    if (scanToFiler == null)
                        return;
                }
                dbRawPoints = scanToFiler.DbRawPoints;
            }

            wr.addPoints(dbRawPoints);
            // Invalidates maps through the shared commitMapData, which GetCommitMapData exposes.
            nmDb.InvalidateMaps(cmd, dbRawPoints);
        }

        private double GetDefaultZScaling()
        {
            return 1.0;
        }

        private Form _mainForm;

        public string ExecuteMessage
        {
            get { return executeMessage; }
        }

        public bool HasErrorMessage
        {
            get { return hasErrorMessage; }
        }

        public Form MF
        {
            get { return _mainForm; }
        }

        /// <summary>
        /// Joins messages with a single space; error messages also set HasErrorMessage and go to
        /// the crash log.
        /// </summary>
        private void AddExecuteMessage(string message, bool isError)
        {
            if (executeMessage.Length > 0)
                executeMessage += " ";
            executeMessage += message;

            if (isError)
            {
                hasErrorMessage = true;
                ECrashLog.sLogMessage(message);
            }
        }

        public bool HasReaderSettings()
        {
            int bands = raster.RasterBandCount;
            if ((bands == 2) || (bands == 3))
                return true;

            return false;
        }

        /// <summary>
        /// Seeds the settings with band 1's min and max. It also gives the raster's and NaviModel's
        /// CRS for display in the settings dialog.
        /// </summary>
        public IModelImporterSettings CreateSettings(out string settingsCaption)
        {
            settingsCaption = "Bag import settings";
            RasterImportSettings rasterImportSettings = new RasterImportSettings(rasterImportFilters, rasterImportTransform);
            var statistics = raster.RasterBandStatistics(1);
            rasterImportSettings.UpdateAndTransformMinMax(statistics.MinValue, statistics.MaxValue);

            var raster_crs = raster.RasterCRS;
            if (raster.RasterCRS.hasCRS)
            {
                rasterImportSettings.RasterCRS = SimpleGeodesy.Load(raster.RasterCRS.GetWKT()); //Used for display only in user settings dialog
            }
            rasterImportSettings.NaviModelCRS = geo; // Used for display only in user settings dialog
            return rasterImportSettings;
        }

        /// <summary>
        /// Settings of any other type are ignored, leaving the current transform, user CRS and
        /// regrid method.
        /// </summary>
        public void AddSettings(IModelImporterSettings settings)
        {
            RasterImportSettings rasterImportSettings = settings as RasterImportSettings;
            if (rasterImportSettings != null)
            {
                rasterImportTransform = rasterImportSettings.GetTransform();
                rasterImportUserdefinedCrs = rasterImportSettings.UserdefinedCRS;
                rasterImportRegridMethod = rasterImportSettings.RegridMethod;
            }
        }

        public commitMapData GetCommitMapData()
        {
            return cmd;
        }
        /// <summary>
        /// Returns a new empty list; the points go straight to the indexer in addRasterRow.
        /// </summary>
        public List<List<DatabaseRecord>> GetDbPoints()
        {
            return new List<List<DatabaseRecord>>();
        }

        public override void Dispose()
        {
            base.Dispose();
            raster = null;
        }
    }
}
