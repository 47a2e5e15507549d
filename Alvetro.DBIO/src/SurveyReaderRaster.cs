/*
 * Imports a single-band raster file (ASCII grid or GeoTIFF) as DTM points into a model database
 * through the Command framework. The constructor opens the file and keeps any error, which IsValid
 * reports. CreateSettings builds a RasterImportSettings from the band statistics and CRS, and
 * AddSettings reads back the edited transform, user-defined CRS and re-grid method, so it has to
 * run before Execute for those choices to apply. Execute checks the file, optionally re-grids it
 * to a temporary file, reads it row by row, filters each row, writes the points to the indexer and
 * then finishes and releases the indexer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Utils;
using Alvetro.DBIO.Filtering;
using Alvetro.GDAL.Raster;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using Alvetro.Common.AlertCenter;

namespace Alvetro.DBIO
{
    /// <summary>
    /// usage-notes :
    ///             construction-extraction-done
    /// </summary>
    public class SurveyReaderRaster : Command, ISurveyReader
    {

        /// <summary>
        /// Passed to the base Command constructor as the command's name.
        /// </summary>
        private static string commandName = "Survey Reader Raster";
        private SimpleGeodesy geo = null;
        private RasterFacade raster;

        // note: messy placement of filtering among ModelConfigurationSettings, DbIo.
        private List<ScanFilterBase> rasterImportFilters;
        /// <summary>
        /// Starts as the transform given at construction; AddSettings replaces it with the
        /// settings' combined transform, whose zscale sets the vertical scale used in rasterReader.
        /// </summary>
        private SourceTransform rasterImportTransform;
        /// <summary>
        /// Only set through AddSettings; stays null unless a user-defined CRS was applied in the
        /// settings dialog.
        /// </summary>
        private RasterCRS rasterImportUserdefinedCrs;
        private RasterDataTypes.RasterResamplingTypes rasterImportRegridMethod;

        string fn;
        private List<UInt32> scanTimeHeadMasks = new List<UInt32>();
        string executeMessage = string.Empty;
        private bool hasErrorMessage;
        private string errorString;
        private int currentFileID;
        NaviModelBaseDB nmDb;
        /// <summary>
        /// Created in Initialize for the current file ID, fed by addRasterRow, then finished and
        /// set to null at the end of Execute.
        /// </summary>
        dbRawPointIndexer wr = null;
        commitMapData cmd;

        private Form _mainForm = null;

        /// <summary>
        /// Construction does not throw on a bad file: the open error goes into errorString, which
        /// makes IsValid false so the factory can discard this reader.
        /// </summary>
        public SurveyReaderRaster(NaviModelBaseDB nmDb, string fn, int fileID, SimpleGeodesy geo, ImportOptions importOptions, List<ScanFilterBase> filters, SourceTransform transform, Form mainForm = null) : base(commandName)
        {
            this.errorString = string.Empty;
            this._mainForm = mainForm;
            string errorMessage;
            if (!this.Initialize(nmDb, fn, fileID, filters, transform, out errorMessage, geo))
            {
                this.errorString = errorMessage;
            }
            
        }

        /// <summary>
        /// Filters and transform are stored before the open attempt; geo, database, commit data and
        /// indexer are only set when TryOpen succeeds.
        /// </summary>
        private bool Initialize(NaviModelBaseDB nmDb, string fileName, int fileID, List<ScanFilterBase> importFilters, SourceTransform transform, out string errorMessage, SimpleGeodesy geo = null)
        {
            errorMessage = string.Empty;
            this.rasterImportFilters = importFilters;
            this.rasterImportTransform = transform;
            
            this.fn = fileName;

            this.raster = new RasterFacade();
            if (!raster.TryOpen(fileName, out errorMessage))
            {
                return false;
            }
            this.geo = geo;
            this.nmDb = nmDb;
            this.currentFileID = fileID;
            this.cmd = new commitMapData(this.nmDb);
            this.wr = NaviModelBaseDB.createIndexer(this.nmDb, currentFileID);

            return true;
        }

        public bool IsValid
        {
            get
            {
                // Valid exactly when no construction error text was recorded.
                return this.errorString.Length <= 0;
            }
        }

        public string ErrorString
        {
            get
            {
                return errorString;
            }
        }

        public override void Execute()
        {
            // The support check opens the file a second time, independent of the facade opened in
            // Initialize.
            string errorMsgIsSupported = string.Empty;
            if (!IsSupportedRaster(this.fn, out errorMsgIsSupported))
            {
                this.AddExecuteMessage(errorMsgIsSupported, true);
                return;
            }

            try
            {
                string errMsgFromImport = string.Empty;
                if (this.rasterReader(this.raster, out errMsgFromImport))
                {
                    this.AddExecuteMessage("Raster " + this.fn + " imported successfully.", false);
                }
                else
                {
                    this.AddExecuteMessage("Error importing raster " + this.fn + " for DTM generation. " + errMsgFromImport, true);
                }

            }
            catch (Exception ex)
            {
                AlertAbout.Error("593257134", ex.Message, null);

                this.AddExecuteMessage("Error reading file " + this.fn + ", exception message: " + ex.Message, true);
            }

            // Reached after a successful import, a failed import or a caught exception; the early
            // return for an unsupported raster does not get here.
            this.wr.done();
            this.wr = null;
        }

        /// <summary>
        /// scans a grid file returns true if succes false if failed
        /// </summary>
        /// <param name="rasterFacade"></param>
        /// <returns></returns>
        private bool rasterReader(RasterFacade rasterFacade, out string errMessage)
        {
            errMessage = string.Empty;
            if (rasterFacade == null)
            {
                throw new ArgumentNullException("rasterFacade");
            }

            // Points at the original raster unless re-gridding below swaps in the facade for the
            // temporary output.
            RasterFacade processingRasterFacade = rasterFacade;

            string tmpRegridFilename = string.Empty;
            if (RasterDataTypes.PerformResampling(this.rasterImportRegridMethod))
            {
                tmpRegridFilename = EUtil.getTempFileName(".tmp");
                // Stays -1 when the model's reference system has no EPSG code; that value is still
                // passed to RasterCRS.
                int nmEpsgCrs = -1;
                if (this.geo.GetAlvetroReferenceSystem().RefSystemEpsg.HasValue)
                {
                    nmEpsgCrs = this.geo.GetAlvetroReferenceSystem().RefSystemEpsg.Value;
                }
                RasterCRS nmCrs = new RasterCRS(nmEpsgCrs);
                // Writes the re-gridded raster into the temporary file, using the user-defined CRS
                // as source; an empty returned name means failure, with the reason placed in
                // errMessage.
                string gdalRasterTmpName = rasterFacade.GdalRegridRaster(tmpRegridFilename, this.rasterImportRegridMethod, ref errMessage, nmCrs, this.rasterImportUserdefinedCrs);
                if(!(string.IsNullOrEmpty(gdalRasterTmpName)))
                {
                    processingRasterFacade = new RasterFacade(gdalRasterTmpName, false);
                }
                else
                {
                    return false;
                }
            }

            // Returns false without setting errMessage, so Execute reports the error with no extra
            // reason.
            if (processingRasterFacade.RasterBandCount != 1)
            {
                // only raster with a single band are supported.
                return false;
            }

            // statistics (Min, Max, dimensions, points...)
            RasterBandStatistics rasterStatistics = processingRasterFacade.RasterBandStatistics(1);
            Point2D lowerLeft = processingRasterFacade.RasterPositionLowerLeft;
            Point2D upperRight = processingRasterFacade.RasterPositionUpperRight;
            int bandSizeX = rasterStatistics.BandSizeX;
            int bandSizeY = rasterStatistics.BandSizeY;
            int lineNumber = 0;

            // Attaining double[] trough heap allocation.
            double[] xArr = new double[bandSizeX];
            // One row's worth of buffers, sized to the band width and reused for every row.
            double[] yArr = new double[bandSizeX];
            double[] zArr = new double[bandSizeX];

            RasterGeoTransform geoTransform = processingRasterFacade.RasterGeoPositionTransform;

            // Remains 1 when the raster has no CRS, so coordinates are read unscaled.
            double worldScale = 1.0f;
            RasterCRS rCRS = processingRasterFacade.RasterCRS;

            // Each branch needs hasCRS: geographic and geocentric CRSs are rejected, projected
            // ones give their XY scaling, and a CRS of any other type is rejected.
            if (rCRS.IsGeographic() && rCRS.hasCRS)
            {
                errMessage = "CRS Error - Geographic systems not yet supported.";
                return false;
            }
            else if (rCRS.IsGeocentric() && rCRS.hasCRS)
            {
                // we must make sure the right rho along latitude is chosen.
                errMessage = "CRS Error - Geocentric systems not yet supported.";
                return false;
            }
            else if (rCRS.IsProjected() && rCRS.hasCRS)
            {
                worldScale = rCRS.ScalingXY;
            }
            else
            {
                if (rCRS.hasCRS)
                {
                    errMessage = "CRS Error - Invalid CRS of unknown type (Radians?).";
                    return false;
                }
            }

            // Rows are read in centimetres and addRasterRow multiplies by 0.01 again; with
            // worldScale 1, an x of 1234.5 becomes 123450 and then 1234.5. A zscale of -1 gives
            // scaleZ -100, flipping heights.
            double scale4 = 100.0D * worldScale;
            double scaleZ = 100.0D * rasterImportTransform.zscale;
            // Set by each row read; addRasterRow then uses only the first bandSizeX -
            // skippedSamples entries of the buffers.
            int skippedSamples = -1;
            // As a do-while, the body runs once even when bandSizeY is 0.
            do
            {
                if (processingRasterFacade.ReadRasterRowNaviModelConvension(lineNumber, rasterStatistics, ref xArr, ref yArr, ref zArr, scale4, scale4, scaleZ, ref skippedSamples))
                {
                   addRasterRow(bandSizeX - skippedSamples, xArr, yArr, zArr);
                }
                m_dProgress =  (double)lineNumber / (double)bandSizeY;
                lineNumber++;
            } while (lineNumber < bandSizeY);

            m_dProgress = 1.0;
            // clean-up
            
            // delete temp file in case of gdal warp.
            try
            {
                // Only a re-grid creates this temporary file; a failure to delete it is reported
                // as an execute error but the import still returns true.
                if (!string.IsNullOrEmpty(tmpRegridFilename) && File.Exists(tmpRegridFilename))
                {
                    File.Delete(tmpRegridFilename);
                }
            }
            catch(Exception e)
            {
                this.AddExecuteMessage("Error deleting temporary file " + fn + " - " + e.Message, true);
            }
            
            return true;
        }

        /// <summary>
        /// Accepts only names ending in tif, tiff or asc whose single band has no colour table; any
        /// other extension returns false with an empty message.
        /// </summary>
        private bool IsSupportedRaster(string fileName, out string errorMsg)
        {
            errorMsg = string.Empty;
            RasterFacade testRaster;
            try
            {
                if (fn.ToLower(CultureInfo.InvariantCulture).EndsWith("tif") || fn.ToLower(CultureInfo.InvariantCulture).EndsWith("tiff") || fn.ToLower(CultureInfo.InvariantCulture).EndsWith("asc"))
                {
                    testRaster = new RasterFacade();
                    string errMessageFile;
                    if(!testRaster.TryOpen(fileName, out errMessageFile))
                    {
                        errorMsg = "Error reading raster file " + fn + ". " + errMessageFile;
                        return false;
                    }
                    // A colour table marks a palette image rather than elevation data, so such
                    // rasters are refused.
                    if (testRaster.RasterBandCount == 1 && !testRaster.RasterBandHasColorTable(1))
                    {
                        return true;
                    }
                    else
                    {
                        errorMsg = "Error reading raster file " + fn + ". Raster contains more than 1 band (band="+testRaster.RasterBandCount.ToString()+") or contain color table.";
                    }
                }
            }
            catch(RasterFacadeException rfe)
            {
                errorMsg = "Error reading raster file " + fn + " " + rfe.Message;
            }
            return false;
        }

        /// <summary>
        /// Rows with no valid samples are skipped entirely.
        /// </summary>
        private void addRasterRow(int numberSamples, double[] x_cm, double[] y_cm, double[] z_cm)
        {
            if (numberSamples <= 0)
                return;
            double defaultZScale = GetDefaultZScaling();// navicore defined - so forget about user-defined-transform-options!!!

            List<DatabaseRecord> l = new List<DatabaseRecord>(numberSamples);
            // One attributes buffer per row, shared by all its records; each record refers to its
            // slot by index i.
            AttributesBuffer ab = new AttributesBuffer(numberSamples, nmDb.pointDB.GetAttributesInfo(currentFileID));
            for (int i = 0; i < numberSamples; i++)
            {
                // Converts centimetres back to model units; defaultZScale is always 1.0, so the
                // vertical user scale comes only from scaleZ in rasterReader.
                DatabaseRecord r = new DatabaseRecord(x_cm[i] * 0.01D, y_cm[i] * 0.01D, z_cm[i] * 0.01D * defaultZScale, ab, i);

                l.Add(r);
            }

            // Filters are chained, each getting the previous one's output; a null result discards
            // the whole row, so nothing from it reaches the indexer.
            if (this.rasterImportFilters != null && this.rasterImportFilters.Any())
            {
                uint head = 0;
                // head is pre-incremented, so the first scan gets head ID 1.
                ScanToFilter sf = new ScanToFilter(l, ++head); // a ScanId is pr. convention always besides a HeadID counting from 1 and upwards
                foreach (ScanFilterBase sff in this.rasterImportFilters)
                {
                    sf = sff.DoFilter(sf);
                    if (sf == null)
                    {
                        return;
                    }
                }
                l = sf.DbRawPoints;
            }
            // The points are added to the indexer before the maps covering them are invalidated
            // through the shared commit data.
            wr.addPoints(l);
            // check if db-caching flagging is needed
            nmDb.InvalidateMaps(cmd, l);
        }

        private double GetDefaultZScaling()
        {
            return 1.0;
        }

        /// <summary>
        /// Returns execute message generated from the execute-part of the class - e.g. during status-refresment. Note this execute part is normal triggered from the real-time update of model-data in a irregular and asynchronous basis.
        /// </summary>
        public string ExecuteMessage
        {
            get
            {
                return executeMessage;
            }
        }

        /// <summary>
        /// Returns state-flag of an error related to a message issued by execute function - 
        /// </summary>
        public bool HasErrorMessage
        {
            get
            {
                return hasErrorMessage;
            }
        }

        public Form MF
        {
            get
            {
                return this._mainForm;
            }
        }

        /// <summary>
        /// Messages are joined with a single space; an error sets hasErrorMessage, which nothing
        /// resets, and is also written to the crash log.
        /// </summary>
        private void AddExecuteMessage(string message, bool isError)
        {
            if (executeMessage.Length > 0)
            {
                executeMessage += " ";
            }
            executeMessage += message;

            if(isError)
            {
                this.hasErrorMessage = true;
                ECrashLog.sLogMessage(message);
            }
        }

        /// <summary>
        /// Same rule as IsSupportedRaster, applied to the facade already opened in Initialize:
        /// exactly one band and no colour table.
        /// </summary>
        public bool HasReaderSettings()
        {
            // Only accepting raster format with 1 band - normal for DTM's
            if (this.raster.RasterBandCount != 1)
            {
                return false;
            }

            // also exclude images
            if (this.raster.RasterBandHasColorTable(1))
            {
                return false;
            }

            return true;
        }

        public ModelImporterSettings.IModelImporterSettings CreateSettings(out string settingsCaption)
        {
            settingsCaption = "Raster import settings";
            // Built from the current filters and transform, so every ScaleFilter's ZScale is
            // multiplied into the settings' vertical scale before the Z-range below is computed.
            ModelImporterSettings.RasterImportSettings settings = new ModelImporterSettings.RasterImportSettings(this.rasterImportFilters,this.rasterImportTransform);

            // statistics (Min, Max, dimensions, points...)
            RasterBandStatistics rasterStatistics = this.raster.RasterBandStatistics(1);
            // Band 1 min and max are scaled by that combined zscale; with zscale -1 and a range of
            // -10..5, the settings show -5..10.
            settings.UpdateAndTransformMinMax(rasterStatistics.MinValue, rasterStatistics.MaxValue);

            // The raster CRS is set only when the file carries one; otherwise it stays null, which
            // the settings treat as a CRS mismatch that needs a user-defined CRS.
            if (this.raster.RasterCRS.hasCRS)
            {
               settings.RasterCRS = SimpleGeodesy.Load(this.raster.RasterCRS.GetWKT());
            }

            settings.NaviModelCRS = this.geo;

            return settings;
        }

        // not just the session-settings, this also includes configurable settings in program-gui etc.
        public void AddSettings(ModelImporterSettings.IModelImporterSettings settings)
        {
            // Settings of any other type are ignored and leave the current transform, CRS and
            // re-grid method as they were.
            if (settings is ModelImporterSettings.RasterImportSettings)
            {
                // Not just Vertical scale, but also other options pr. model like intensity scaling etc.
                ModelImporterSettings.RasterImportSettings rasterSettings = settings as ModelImporterSettings.RasterImportSettings;
                // The returned transform is the settings' CRS transform times their combined
                // import transform, which already includes the scale filters' ZScale.
                this.rasterImportTransform = rasterSettings.GetTransform();
                this.rasterImportUserdefinedCrs = rasterSettings.UserdefinedCRS;
                this.rasterImportRegridMethod = rasterSettings.RegridMethod;
            }
        }

        public commitMapData GetCommitMapData()
        {
            return this.cmd;
        }

        public List<List<DatabaseRecord>> GetDbPoints()
        {
            // Always empty: rasterReader passes its points directly to the indexer rather than
            // keeping them here.
            List<List<DatabaseRecord>> points = new List<List<DatabaseRecord>>();
            return points;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Only the reference to the facade is dropped here.
            this.raster = null;

        }
    }
}
