/*
 * Imports point clouds into on-disk databases and registers them in the project. Point files
 * arrive from drag-and-drop, import templates or direct calls. Each one gets an import transform
 * and georeference options, then a DatabasePipeline through GetConverter. The cloud is added to
 * the project, and a background command passes the file to a loader chosen by extension. Points
 * held in memory are copied through a fixed-size buffer into records tagged with a source id.
 * Stored database versions are compared with the pipeline's version and, after asking the user,
 * upgraded before the method returns.
 */
using System;
using System.IO;
using System.Collections.Generic;

using static NaviModel.ENMSelectable;

using Alvetro.Common.PointCloud;

using System.Windows.Forms;

using Alvetro.Common.MGeometry;

using Alvetro.Utils;

using System.Threading.Tasks;
using System.Reflection;
using NaviModel.ProjectTree;
using Alvetro.Common.PointCloud;
using System.Linq;
using NaviModel.Pointcloud.Database.Loaders;
using Alvetro.Common.Utils;
using System.Collections;
using Alvetro.Common.Model;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;

using System.ComponentModel;

namespace NaviModel.Pointcloud.Database
{
    public static partial class DatabaseManager
    {
        /// <summary>
        /// Lets the generic importer drive Load with an ImportTemplate. The template is converted
        /// with as, so a template of another type reaches Load as null, and the loader is then
        /// picked from the file extension alone.
        /// </summary>
        public class ImportableInstance : Alvetro.Utils.Importable
        {
            public void LoadFromTemplate(Alvetro.Utils.EImportTemplate template, string sFile)
            {
                // Uses the fixed project-unit-to-meter transform, so no scale prompt appears here
                // as it does for a user drop.
                Load(sFile, Alvetro.Utils.EUtil.GetImportTransformFromProjectUnitToMeter(), (template as ImportTemplate));
            }
            public string GetFolderTypeName()
            {
                return null;
            }
        }
        /// <summary>
        /// Compares the version stored in the database with the pipeline's own version. Only a
        /// stored version above zero that differs triggers anything: stored 3 with latest 5 shows a
        /// prompt, while stored 0 or -1 falls through. The prompt runs on the main thread while
        /// this thread blocks on its result. The upgrade runs on the thread pool while this thread
        /// blocks on Wait, so the method returns only once the upgrade has finished or been
        /// declined.
        /// </summary>
        public static void CheckAndDoUpdateOfDatabase(Alvetro.Common.PointCloud.DatabasePipeline pcDatabase)
        {
            int latest = pcDatabase.GetVersion;
            int current = pcDatabase.LoadDatabaseVersion();
            
            if (current > 0 && current != latest)
            {// If current < 0, there's a problem. Treat it in the OpenOrBuildNew method

                var answer = NMUtilities.MainInvokeAsync(() => AskUserForUpgrade(pcDatabase, latest, current)).GetAwaiter().GetResult();

                // An answer of 1 leaves the database at its old version; any other answer runs the
                // upgrade.
                if (answer == 1)
                {
                    return;
                }

                // Upgrade progress and messages go to GlobalSingleton.LogMessage.
                Task.Run(async () =>
                {
                    await pcDatabase.UpgradeDatabase(current, latest, GlobalSingleton.LogMessage);
                    return;
                }).Wait();
            }
        }
        private static int AskUserForUpgrade(Alvetro.Common.PointCloud.DatabasePipeline pcDatabase, int latest, int current)
        {
            // Returns whatever ShowWarning yields for the Yes|No choice; the caller only tests it
            // against 1.
            var answer = Alvetro.Utils.EMessageBox.ShowWarning($"{System.IO.Path.GetFileName(pcDatabase.DatabaseDir)} database needs to be upgraded ({current}v < {latest}v).\n" +
                                                            $"Upgrade will happen once in the background without interupting the software. Do not close software else you are risking corrupting the database.\n" +
                                                             "Would like to upgrade it?", "Old database version", "Yes|No");
            return answer;
        }
        /// <summary>
        /// Merges only the first two children of the point cloud parent, in list order. With fewer
        /// than two children nothing happens, and any further children are ignored.
        /// </summary>
        public static void s_onMergePointclouds(logWindowParams parameters)
        {
            NaviModel.ProjectTree.PointCloudManager pcManager = DatabaseUtil.GetPointCloudParent();
            if (pcManager.m_Children.Count < 2)
                return;

            DatabasePointcloud pc1 = pcManager.m_Children[0] as DatabasePointcloud;
            DatabasePointcloud pc2 = pcManager.m_Children[1] as DatabasePointcloud;
            DatabaseUtil.MergePointclouds(new List<DatabasePointcloud>(2) { pc1, pc2 }, false);
        }

        /// <summary>
        /// Matched exactly, leading dot included, against each dropped file's FileExtension when
        /// filtering drops; LoadFromFile lower-cases the extension before choosing a loader.
        /// </summary>
        private readonly static string[] SupportedExtensions = new string[] { ".pcdb",".xyz", ".las", ".laz", ".sbd", ".kmall", ".all", ".ply", ".asc" };

        /// <summary>
        /// Offers a single "Point Cloud (Database)" drop action that carries only files with a
        /// supported extension and keeps the original userDrop flag; choosing it calls
        /// Load(DropInfo).
        /// </summary>
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            List<EFileInfo> fifl = new List<EFileInfo>();
            foreach (EFileInfo fi in di.Files.Where(x => SupportedExtensions.Contains(x.FileExtension)))
            {
                fifl.Add(fi);
            }
            DropInfo ndi = new DropInfo(fifl, di.userDrop);
            da.Add(ndi, "Point Cloud (Database)", Load, "PointCloud");
        }
        public static void Load(DropInfo dropInfo)
        {
            List<EFileInfo> fifl = dropInfo.Files;
            bool userDrop = dropInfo.userDrop;

            // New databases are created under the project's point-cloud folder, so loading is
            // refused until the project is saved. The warning is posted to the main thread, and no
            // file is loaded.
            if (!DatabaseUtil.ProjectIsSaved())
            {
                GlobalSingleton.MF_BeginInvoke(() => Alvetro.Utils.EMessageBox.ShowWarning("Please save your project before you continue loading the point cloud(s)", "Load point cloud(s)"));
                return;
            }

            // A user drop asks for the source scale once and applies it to every dropped file;
            // other callers use the fixed project-unit-to-meter transform.
            SourceTransform importTransform = userDrop ? ScaleFinder.GetSourceImportInfoFromUserOnce(fifl) : EUtil.GetImportTransformFromProjectUnitToMeter();

            foreach (EFileInfo fi in fifl)
            {
                Load(fi.fn, importTransform);
            }
        }

        /// <summary>
        /// Each new database gets its own subfolder inside the folder returned here.
        /// </summary>
        public static string GetDatabaseDirForCreation()
        {
            return NaviModel.ProjectTree.PointCloudManager.GetFolderPath(true);
        }

        public static void Load(string filepath, Alvetro.Common.Utils.SourceTransform transform, DatabaseManager.ImportTemplate template = null)
        {
            // A missing file returns silently, with no message and no project entry.
            if (!File.Exists(filepath))
                return;
            
            string pcName = Path.GetFileNameWithoutExtension(filepath);

            // A .pcdb file is an existing database, so it is registered from its own directory,
            // and no pipeline or background command is created.
            if (Path.GetExtension(filepath) == ".pcdb")
            {// Loading a database, not a file of points
                LoadDatabaseFile(filepath, pcName);
                return;
            }

            // The database folder is named after the file without its extension: importing
            // "survey.las" creates a "survey" folder inside the point-cloud folder.
            string databaseDir = Path.Combine(GetDatabaseDirForCreation(), pcName);

            Alvetro.Common.PointCloud.DatabasePipelineUtil.PointcloudImportOptions pcImportInfo = GetPointcloudImportOptions(transform);

            // ShowWarning is handed over as the prompt GetConverter uses for an existing database.
            // When it reports a problem or the user declines, nothing is added to the project.
            var pcDatabase = GetConverter(databaseDir, pcName, Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState.newDb, out var everythingOK, EMessageBox.ShowWarning, pcImportInfo);
            if (!everythingOK)
                return;

            // The cloud enters the project before loading starts, wired to the pipeline's
            // DatabaseFinished and cancellation token, so the queued command fills a database the
            // project already lists.
            DatabaseUtil.AddPointCloudInProject(databaseDir, pcName, pcDatabase.DatabaseFinished, pcDatabase.GetCancellationToken);

            Load(filepath, transform, template, pcDatabase, pcName);
        }

        /// <summary>
        /// Queues the actual read as a background command that receives a progress callback; the
        /// filepath, transform and template are passed on to LoadPointCloudFromFile unchanged.
        /// </summary>
        private static void Load(string filepath, Alvetro.Common.Utils.SourceTransform transform, DatabaseManager.ImportTemplate template, Alvetro.Common.PointCloud.DatabasePipeline pcDatabase, string pcName)
        {
            GlobalSingleton.addCommand("Loading point cloud " + pcName,
                delegate (object par, Alvetro.Common.MGeometry.progressCallback cb)
                {
                    DatabaseManager.LoadPointCloudFromFile(filepath, pcDatabase, cb, template, transform);
                }, null).commandAborted = () =>
                {
                    pcDatabase.onDone(null);// Need to make sure event is triggered
                };
        }
        /// <summary>
        /// Follows the same queued pattern as file loading, but the pipeline comes from
        /// PreparePointcloudDatabaseFromDataSource, and nothing is queued when that returns false.
        /// </summary>
        public static void Load(IDataSource dataSource)
        {
            if (PreparePointcloudDatabaseFromDataSource(dataSource, out Alvetro.Common.PointCloud.DatabasePipeline dbPipeline))
            {
                GlobalSingleton.addCommand("Loading point cloud " + dataSource.Name,
                delegate (object par, Alvetro.Common.MGeometry.progressCallback cb)
                {
                    DatabaseManager.LoadPointFromDataSource(dataSource, dbPipeline, cb);
                }, null).commandAborted = () =>
                {
                    dbPipeline.onDone(null);// Need to make sure event is triggered
                };
            }
        }
        private static void LoadPointFromDataSource(IDataSource dataSource, Alvetro.Common.PointCloud.DatabasePipeline dbPipeline, Alvetro.Common.MGeometry.progressCallback progress)
        {
            // The loader is created only for the work its constructor does; the instance is not
            // stored.
            new Loaders.DbLoader(dataSource, dbPipeline, progress);
        }

        /// <summary>
        /// Builds georeference and scale options for a new database: WKT and EPSG code from the
        /// project geodesy, with EPSG -1 when the reference system has none, plus XY and Z scales
        /// taken from the import transform.
        /// </summary>
        public static Alvetro.Common.PointCloud.DatabasePipelineUtil.PointcloudImportOptions GetPointcloudImportOptions(SourceTransform srcTransform = null)
        {
            // Without an initialised application, fixed options are returned: EPSG -1, a
            // placeholder WKT, Z orientation 1 and unit scales.
            if (!NMUtilities.ApplicationHasInitialized())
                return new Alvetro.Common.PointCloud.DatabasePipelineUtil.PointcloudImportOptions(-1, "not_provided", 1, 1, 1);// Database test case

            string wkt = GlobalSingleton.DataModel.GetGeodesy().ToWKT();

            int? epsgCode = GlobalSingleton.DataModel.GetGeodesy().GetAlvetroReferenceSystem().RefSystemEpsg;
            int rs = epsgCode.HasValue ? epsgCode.Value : -1;

            // Scale used to generate LAS is in_meter / scale = database
            // So in_meters = database * scale
            double evaXYScale, evaZOrientation, evaZScale;
            if (srcTransform == null)
            {
                // With no transform supplied, one is built from ScaleFinder's import info, with
                // the Z import scale multiplied by the meter scale.
                ScaleFinder.GetImportInfo(out double evaScaleMeter, out double evaXYImportScale, out double geodesyZScale, out double evaZImportScale);
                srcTransform = new SourceTransform(evaXYImportScale, geodesyZScale, evaZImportScale * evaScaleMeter);
            }
            evaXYScale = srcTransform.xscale;
            // The signed Z scale is split into a direction and a magnitude: zscale -0.01 gives
            // orientation -1 and Z scale 0.01, zscale 2 gives 1 and 2, and zscale 0 gives
            // orientation -1 and scale 0.
            evaZOrientation = srcTransform.zscale > 0 ? 1 : -1;
            evaZScale = Math.Abs(srcTransform.zscale);

            return new Alvetro.Common.PointCloud.DatabasePipelineUtil.PointcloudImportOptions(rs, wkt, evaZOrientation, evaXYScale, evaZScale);
        }
        private static void LoadDatabaseFile(string filepath, string pcName)
        {
            // Registers an existing database under its containing directory with only a name,
            // without a DatabaseFinished event or cancellation token.
            DatabaseUtil.AddPointCloudInProject(Path.GetDirectoryName(filepath), pcName);
        }
        /// <summary>
        /// Builds a database from in-memory records laid out as X, Y, Z followed by attribute
        /// values. The first record fixes the layout. records is walked by Any, by First and by the
        /// foreach, so it must yield the same points on each pass.
        /// </summary>
        private static void CreatePointcloudFromPoints(Alvetro.Common.PointCloud.DatabasePipeline pcDatabase, IEnumerable<double[]> records, List<string> attributesName = null, progressCallback cb = null)
        {
            if (records == null || !records.Any())
                return;
            var cancelToken = pcDatabase.GetCancellationToken;
            string pcName = pcDatabase.PcName;
            var firstPt = records.First();
            // A record needs at least X, Y and Z; otherwise the error is logged on the main thread
            // and the pipeline's token is cancelled.
            if (firstPt.Length < 3)
            {
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError($"Pointcloud {pcName} has less than 3 values per record. It won't be created"));
                cancelToken.Cancel();// Need to trigger for database to dispone
                return;
            }

            // Creating list of attributes
            int attrCount = firstPt.Length - 3;
            // The first record {x, y, z, a, b} gives two double attributes. They take their names
            // from attributesName, or become "Unknown#0" and "Unknown#1" where names are missing
            // or the list is too short.
            List<EAttribute> eattrList = new List<EAttribute>();
            for (int i = 0; i < attrCount; i++)
            {
                string attrName = $"Unknown#{i}";
                if (attributesName != null && attributesName.Count > i)
                {
                    attrName = attributesName[i];
                }
                eattrList.Add(new EAttributeDouble(attrName));
            }
            AttributesInfo attributesInfo = new AttributesInfo(eattrList);

            // The pipeline is started with the attribute layout, its progress routed through
            // UpdateProgress, before the provider source is registered and any record arrives.
            pcDatabase.ExecutePipeline(attributesInfo, delegate (string state, string message, float progress)
            {
                UpdateProgress(state, message, progress, cb);
            });

            pcDatabase.AddProviderSource(typeof(DatabaseManager));
            // StoreSource yields the id stamped as sourceID on every record of this load.
            pcDatabase.StoreSource(pcName, out int id);
            
            // Points are staged in a buffer sized by pointsBufferSize and written to the database
            // in batches.
            LoaderPointsBuffer pb = new LoaderPointsBuffer(pointsBufferSize, attrCount);

            try
            {
                foreach (double[] pt in records)
                {
                    // On cancellation the loop stops, but points already staged are still flushed
                    // after it.
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // Filling buffer
                    pb.XArray[pb.Counter] = pt[0];
                    pb.YArray[pb.Counter] = pt[1];
                    pb.ZArray[pb.Counter] = pt[2];
                    for (int attrIndex = 0; attrIndex < attrCount;attrIndex++)
                    {
                        // Values are read by position. A record shorter than the first throws
                        // here, and the catch turns that into a logged error and cancellation;
                        // extra values in longer records are ignored.
                        pb.AttributesArray[pb.Counter][attrIndex] = pt[attrIndex+3];
                    }

                    pb.Counter++;

                    // With a capacity of 800, 2000 records flush at 800 and 1600, and the
                    // remaining 400 are written after the loop.
                    if (pb.Counter >= pb.Capacity)// If buffer if full, push records
                    {
                        AddRecordsInBuffer(pcDatabase, pb, attributesInfo,id);
                        pb.Counter = 0;
                    }
                }

                if (pb.Counter > 0)// Missing points in buffer
                {
                    AddRecordsInBuffer(pcDatabase, pb, attributesInfo, id);
                }

            }
            catch (Exception e)
            {
                // The message is copied into a local so the lambda posted to the main thread can
                // log it after this method has returned.
                string msg = e.Message;
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError($"Pointcloud {pcName} failed to load all points with this error message: {msg}"));
                cancelToken.Cancel();// Need to trigger for database to dispone
            }
        }
        /// <summary>
        /// Converts staged points into DatabaseRecords that share one AttributesBuffer of exactly
        /// Counter rows, row i holding point i. Staged attribute j is written to
        /// Attributes_Excl_XYZ[j], so that list must keep the order in which the attributes were
        /// created. Each record is passed to AddRecords on its own, with true as the second
        /// argument.
        /// </summary>
        private static void AddRecordsInBuffer(Alvetro.Common.PointCloud.DatabasePipeline pcDatabase, LoaderPointsBuffer pb, AttributesInfo attributesInfo, int srcID)
        {

            // Flushing buffer
            AttributesBuffer dbBuffer = new AttributesBuffer(pb.Counter, attributesInfo);
            // Convert Loader-buffer to DB-buffer
            for (int i = 0; i < pb.Counter; i++)
            {
                DatabaseRecord dbRecord = new DatabaseRecord(pb.XArray[i], pb.YArray[i], pb.ZArray[i], dbBuffer, i) { sourceID = srcID };
                for (int j = 0; j < attributesInfo.Attributes_Excl_XYZ.Count; j++)
                {
                    attributesInfo.Attributes_Excl_XYZ[j].SetValueAsDouble(dbRecord, pb.AttributesArray[i][j]);
                }
                pcDatabase.AddRecords(dbRecord, true);
            }
        }
        /// <summary>
        /// Runs inside the queued command for file imports; the transform and template are passed
        /// on to the loader unchanged.
        /// </summary>
        public static void LoadPointCloudFromFile(string filepath, Alvetro.Common.PointCloud.DatabasePipeline pcDatabase, progressCallback cb = null, DatabaseManager.ImportTemplate template = null, SourceTransform transform = null)
        {
            var dbState = pcDatabase.GetDbState;

            // Only a newDb or append database accepts points. Any other state returns without
            // loading.
            if (dbState != Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState.newDb &&
                dbState != Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState.append)
            {
                return;
            }

            LoadFromFile(filepath, transform, pcDatabase, cb, template);
        }
        /// <summary>
        /// Picks a loader by the lower-cased extension. The checks run in order, so a template
        /// sends any file not taken by the LAS or sonar branches to XYZLoader, a .ply file
        /// included. An extension that no branch matches, with no template, loads nothing.
        /// </summary>
        private static void LoadFromFile(string filepath, SourceTransform transform, Alvetro.Common.PointCloud.DatabasePipeline pcDatabase, Alvetro.Common.MGeometry.progressCallback cb, DatabaseManager.ImportTemplate template)
        {
            string pcName = Path.GetFileNameWithoutExtension(filepath);
            string ext = Path.GetExtension(filepath).ToLower();
            if (ext == ".las" || ext == ".laz")
            {
                new LASLoader(filepath, pcName, pcDatabase, transform, cb);
            }
            else if (ext == ".sbd" || ext == ".kmall" || ext == ".all" || ext == ".asc")
            {
                new CommonLoader(filepath, pcName, pcDatabase, transform, cb);
            }
            else if (ext == ".xyz" || template != null)
            {
                new XYZLoader(filepath, pcName, pcDatabase, transform, cb, template);
            }
            else if(ext == ".ply")
            {
                new PLYLoader(filepath, pcName, pcDatabase, transform, cb);
            }
        }
        /// <summary>
        /// Forwards pipeline progress. A non-blank state reports the numeric progress to cb when
        /// one is given. A non-blank message is logged on the main thread, as an error when it
        /// contains the exact text "ERROR" and as a plain message otherwise. For example, "ERROR:
        /// disk full" goes to LogError and "Indexing done" goes to LogMessage.
        /// </summary>
        public static void UpdateProgress(string state, string message, float progress, progressCallback cb = null)
        {
            if (cb != null && !string.IsNullOrWhiteSpace(state))
            {
                cb((double)progress, state);
            }
            
            if (string.IsNullOrWhiteSpace(message))
                return;

            if (message.Contains("ERROR"))
            {
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError(message));
                return;
            }

            GlobalSingleton.MF_BeginInvoke(()=> GlobalSingleton.LogMessage(message));

        }

        /// <summary>
        /// Create converter to the point cloud database format.
        /// Verifies if database already exists and asks user wether to overwrite or not.
        /// </summary>
        public static Alvetro.Common.PointCloud.DatabasePipeline GetConverter(string databaseDir, string pcName, Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState dbState, out bool everythingOK, Func<string, string, string, int> userAction = null, Alvetro.Common.PointCloud.DatabasePipelineUtil.PointcloudImportOptions pcImportInfo = null, string splitBlobsByAttribute = null)
        {
            // Missing options are computed with the default transform from ScaleFinder.
            if (pcImportInfo == null)
                pcImportInfo = GetPointcloudImportOptions();

            // Stays null for any state other than newDb or append, so DatabaseSQL then gets no
            // logger.
            Action<string> TrackProgreesHandler = null;
            // Progress is logged only while building (newDb or append). Opening a finished
            // database stays quiet.
            if (dbState == Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState.newDb ||
                dbState == Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState.append)
            {
                TrackProgreesHandler = s => GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogMessage(s));
            }

            // everythingOK, userAction and splitBlobsByAttribute pass straight through to
            // DatabaseSQL, and the progress handler is handed over as its logError.
            return new Alvetro.Common.PointCloud.DatabaseSQL(databaseDir, pcName,
                pcImportInfo,
                dbState, out everythingOK,
                logError: TrackProgreesHandler,
                userAction: userAction, splitBlobsByAttribute: splitBlobsByAttribute);
        }
        /// <summary>
        /// This function is used when creating a new PC in NaviEdit to store the sonar lines
        /// </summary>
        public static Alvetro.Common.PointCloud.DatabasePipeline PreparePointcloudDatabaseForNaviEdit(string pcName)
        {
            // The database folder is named after pcName inside the point-cloud folder, joined with
            // a backslash.
            string databaseDir = GetDatabaseDirForCreation() + "\\" + pcName;

            var pcDatabase = GetConverter(databaseDir, pcName, Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState.newDb, out var everythingOK, EMessageBox.ShowWarning);
            // Only when the converter reports success is the cloud added to the project and the
            // pipeline started with the sonar attributes; the pipeline object is returned either
            // way.
            if (everythingOK)
            {
                DatabaseUtil.AddPointCloudInProject(databaseDir, pcName, pcDatabase.DatabaseFinished, pcDatabase.GetCancellationToken);

                var attributesInfo = GetSonarAttributes();

                // No progress callback is given here, so only the pipeline's messages are logged.
                pcDatabase.ExecutePipeline(attributesInfo, delegate (string state, string message, float progress)
                {
                    UpdateProgress(state, message, progress, null);
                });
                
            }
            return pcDatabase;
        }
        /// <summary>
        /// Four float attributes, in this order: intensity, quality, range_sec and angle_deg, using
        /// AttributesInfo's names.
        /// </summary>
        public static AttributesInfo GetSonarAttributes()
        {
            return new AttributesInfo(new List<EAttribute>()
                    {
                        new EAttributeFloat(AttributesInfo.intensity),
                        new EAttributeFloat(AttributesInfo.quality),
                        new EAttributeFloat(AttributesInfo.range_sec),
                        new EAttributeFloat(AttributesInfo.angle_deg),
                    }
            );
        }
        /// <summary>
        /// Returns a new list of every DatabasePointcloud child except target, compared by
        /// reference. Children of other types are skipped, and a null target or one not in the tree
        /// gives all of them.
        /// </summary>
        public static IEnumerable<DatabasePointcloud> GetAllPointcloudsExceptTarget(DatabasePointcloud target)
        {
            List<DatabasePointcloud> lNamePsLibelMus = new List<DatabasePointcloud>();
            DatabasePointcloud[] arrPointclouds = DatabaseUtil.GetPointCloudParent().m_Children.OfType<DatabasePointcloud>().ToArray();
            lNamePsLibelMus.AddRange(arrPointclouds.Where(t => { return t != target; }));
            return lNamePsLibelMus;
        }
        /// <summary>
        /// Column mapping for text imports. Each column setting is a string, where "" or "-1" means
        /// not set and the number before any '[' selects the column.
        /// </summary>
        public class ImportTemplate : Alvetro.Utils.EImportTemplate
        {
            /// <summary>
            /// Serialised under the key "Geographic" with default false, and exposed to the
            /// property grid as IsGeographic.
            /// </summary>
            public bool m_bGeographic = false;
            [DisplayName("X"), Category("Columns"), PropertyOrder(0), Description("X Column")]
            public string X { get { return m_sX; } set { m_sX = value; } }
            [DisplayName("Y"), Category("Columns"), PropertyOrder(0), Description("Y Column")]
            public string Y { get { return m_sY; } set { m_sY = value; } }
            [DisplayName("Z"), Category("Columns"), PropertyOrder(0), Description("Z Column, -1 or empty if there's no depth")]
            public string Z { get { return m_sZ; } set { m_sZ = value; } }
            [DisplayName("Red"), Category("Columns"), PropertyOrder(0), Description("Red Column, -1 or empty if no Red")]
            public string Red { get { return m_sR; } set { m_sR = value; } }
            [DisplayName("Green"), Category("Columns"), PropertyOrder(0), Description("Green Column, -1 or empty if there's no Green")]
            public string Green { get { return m_sG; } set { m_sG = value; } }
            [DisplayName("Blue"), Category("Columns"), PropertyOrder(0), Description("Blue Column, -1 or empty if there's no blue")]
            public string Blue { get { return m_sB; } set { m_sB = value; } }
            [DisplayName("Intensity"), Category("Columns"), PropertyOrder(0), Description("Intensity Column, -1 or empty if there's no intensities")]
            public string Intensity { get { return m_sI; } set { m_sI = value; } }
            [DisplayName("CP"), Category("Columns"), PropertyOrder(0), Description("CP Column, -1 or empty if there's no CP")]
            public string CP { get { return m_sC; } set { m_sC = value; } }
            [DisplayName("Methane"), Category("Columns"), PropertyOrder(0), Description("Methane Column, -1 or empty if there's no methane")]
            public string Methane { get { return m_sM; } set { m_sM = value; } }
            [DisplayName("Lat/Long"), Category("Geodesy"), PropertyOrder(0), Description("If the file you are importing is geographical coordinates, in degrees.")]
            public bool IsGeographic { get { return m_bGeographic; } set { m_bGeographic = value; } }

            public string m_sX = "";
            public string m_sY = "";
            public string m_sZ = "";
            public string m_sR = "";
            public string m_sG = "";
            public string m_sB = "";
            public string m_sI = "";
            public string m_sC = "";
            public string m_sM = "";

            public ImportTemplate() : base(null) { }

            /// <summary>
            /// Registers all nine columns with their labels in fixed order, whether set or not.
            /// </summary>
            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sX, "X");
                cl.Add(m_sY, "Y");
                cl.Add(m_sZ, "Z");
                cl.Add(m_sR, "Red");
                cl.Add(m_sG, "Green");
                cl.Add(m_sB, "Blue");
                cl.Add(m_sI, "Intensity");
                cl.Add(m_sC, "CP");
                cl.Add(m_sM, "Methane");
            }

            /// <summary>
            /// The keys are short ("R", "G", "I" and so on), not the property names. X, Y and Z
            /// default to "1", "2" and "3"; the other columns default to empty.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref m_sX, "X", "1");
                ser.SerializeString(ref m_sY, "Y", "2");
                ser.SerializeString(ref m_sZ, "Z", "3");
                ser.SerializeString(ref m_sR, "R", "");
                ser.SerializeString(ref m_sG, "G", "");
                ser.SerializeString(ref m_sB, "B", "");
                ser.SerializeString(ref m_sI, "I", "");
                ser.SerializeString(ref m_sC, "C", "");
                ser.SerializeString(ref m_sM, "M", "");
                ser.SerializeBool(ref m_bGeographic, "Geographic", false);
            }
            /// <summary>
            /// Only the exact texts "" and "-1" count as unset, so " " or "0" count as set.
            /// </summary>
            public bool IsSet(string value)
            {
                return value != "" && value != "-1";
            }
            /// <summary>
            /// Parses the text before the first '[': "3[Depth]" gives 3, "12" gives 12, and
            /// "[Depth]" or "abc" gives -1. value must not be null, since Split is called on it.
            /// </summary>
            public int GetValue(string value)
            {
                if (Int32.TryParse((value.Split('['))[0], out int nValue))
                    return nValue;
                else
                    return -1;
            }

        }

        /// <summary>
        /// Ties the "Point Cloud (Database)" name, the same label the drop action shows, to
        /// ImportTemplate and ImportableInstance for the generic importer.
        /// </summary>
        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName()
            {
                return "Point Cloud (Database)";
            }

            public override EImportTemplate CreateImportableTemplate()
            {
                return new ImportTemplate();
            }

            public override Importable CreateImportableInstance()
            {
                return new ImportableInstance();
            }
        }
        /// <summary>
        /// Number of points staged in CreatePointcloudFromPoints before each flush to the database.
        /// </summary>
        public const int pointsBufferSize = 800;
        public static ulong overviewStep = 1000;

    }
}
