/*
 * Builds or reopens a DTM database and imports survey files into it, as one command driven by an
 * XML parameter file. execute fills createdtm_parameters through exposeQ, checks the input files
 * in veryfyInput, opens or creates the database in getDb, registers each requested surface map,
 * builds scan filters in GetScanFilters and hands all of it to a DBSurveyImporter. The import work
 * runs through the global command queue, so execute then blocks in waitJobs, which polls that
 * queue and the importer's progress. During the run, message box prompts get their answer from
 * getMessageBoxAnswer instead of from a user.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using System;
using System.Collections.Generic;
using System.IO;
using Alvetro.Common.Model;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.DBIO;
using Alvetro.MGeodesy;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using Alvetro.Common.DTM.Maps.Indexers;
using System.Threading;
using System.Globalization;
using Alvetro.DBIO.Filtering;
using CaltaTec;

namespace NaviModel {
    class command_createdtm {
        /// <summary>
        /// exposeQ fills these fields from the XML file. Booleans left unset stay false, so only
        /// the surfaces asked for are registered. Cell sizes are in metres and are turned into
        /// whole centimetres in getDb.
        /// </summary>
        private class createdtm_parameters {
            public List<String> files;
            public double cellSize_m = 1.0;
            /// <summary>
            /// This default of -1 becomes -100 in getDb when the XML gives no intensity cell size.
            /// </summary>
            public double cellSizeIntensity_m = -1.0;
            public string dbfile;
            public bool minSurface;
            public bool maxSurface;
            public bool medSurface;
            public bool stdSurface;
            public bool rejectedCountSurface;
            public bool deletedCountSurface;
            public bool backscatterSurface;
            public bool qualitySurface;
            public bool fileCountSurface;
            public bool overwrite;
            public bool readIntensity;
            public nmcli.DTMFilters filters;
        }

        public static void execute(string xml_file) {
            // exposeQ is passed in as the binding between XML paths and fields, so a new parameter
            // needs both a field in createdtm_parameters and a line in exposeQ.
            createdtm_parameters p = CommandUtil.getAndLogParameter<createdtm_parameters>(xml_file, "CreateDTM", exposeQ);
            // This check runs before the database is touched, so a missing input file aborts the
            // command before any db file is deleted or created.
            veryfyInput(p);

            NaviModelBaseDB db = getDb(p);

            // The hook is installed before the importer is created, so prompts raised through it
            // during import are answered by getMessageBoxAnswer.
            EMessageBox.defaultAnswer2 = getMessageBoxAnswer;
            
            // create map
            if (p.minSurface) {
                // Each requested surface is looked up by its map file name with the create flag
                // set. Surfaces whose flag is false are not touched.
                db.getFileID(MinIndexer.s_MapFileName(), true);
            }
            if (p.maxSurface) {
                db.getFileID(MaxIndexer.s_MapFileName(), true);
            }
            if (p.medSurface) {
                db.getFileID(MedianIndexer.s_MapFileName(), true);
            }
            if (p.stdSurface) {
                db.getFileID(StdIndexer.s_MapFileName(), true);
            }
            if (p.rejectedCountSurface) {
                db.getFileID(RejectedCountIndexer.s_MapFileName(), true);
            }
            if (p.deletedCountSurface) {
                db.getFileID(DeletedCountIndexer.s_MapFileName(), true);
            }
            if (p.fileCountSurface) {
                db.getFileID(FileCountIndexer.s_MapFileName(), true);
            }
            if (p.backscatterSurface) {
                db.getFileID(BackscatterIndexer.s_MapFileName(), true);
            }
            if (p.qualitySurface) {
                db.getFileID(QualityIndexer.s_MapFileName(), true);
            }

            // Geodesy is initialised before the SimpleGeodesy below is built. The reference system
            // is fixed in code here and is not read from the parameters.
            Geodesy.init();

            ImportOptions options = new ImportOptions(false);
            options.needIntensity = p.readIntensity;

            SimpleGeodesy geodesy = new SimpleGeodesy(ReferenceSystem.WGS84_UTM32N);
            List<ScanFilterBase> scanFilters = GetScanFilters(p.filters);
            DBSurveyImporter importer = new DBSurveyImporter(db, geodesy, options, scanFilters, (string)null);
            importer.AddFiles(p.files, null);
            // Without this call, execute would return while the import work is still queued.
            // waitJobs also writes the progress lines to the log.
            waitJobs(importer);
        }

        /// <summary>
        /// Turns the CLI filter descriptions into importer scan filters, keeping their order. A
        /// null filters object, a null Filters list and an empty list all give null rather than an
        /// empty list. A non-empty list whose entries match none of the checks below gives an empty
        /// list, because unmatched entries are skipped without notice.
        /// </summary>
        private static List<ScanFilterBase> GetScanFilters(nmcli.DTMFilters filters)
        {
            if (filters == null)
            {
                return null;
            }

            if (filters.Filters == null)
            {
                return null;
            }

            if (filters.Filters.Count == 0)
            {
                return null;
            }

            List<ScanFilterBase> filterList = new List<ScanFilterBase>();
            foreach (nmcli.FilterBase filter in filters.Filters)
            {
                #region ScanFilterBase
                // The first type check that matches wins, and each branch continues straight to
                // the next entry, so one entry yields at most one scan filter.
                if (filter is nmcli.AverageDepth)
                {
                    var castFilter = filter as nmcli.AverageDepth;
                    filterList.Add(new AverageFilterScan(castFilter.MinThreshold_cm, castFilter.MaxThreshold_cm));
                    continue;
                }
                if (filter is nmcli.DepthFilter)
                {
                    var castFilter = filter as nmcli.DepthFilter;
                    filterList.Add(new DepthFilter(castFilter.MinThreshold_cm, castFilter.MaxThreshold_cm));
                    continue;
                }
                if (filter is nmcli.MinMaxDepth)
                {
                    var castFilter = filter as nmcli.MinMaxDepth;
                    // MinMaxDepth maps to the same DepthFilter class as DepthFilter and takes the
                    // same two centimetre thresholds.
                    filterList.Add(new DepthFilter(castFilter.MinThreshold_cm, castFilter.MaxThreshold_cm));
                    continue;
                }
                if (filter is nmcli.FlipZFilter)
                {
                    filterList.Add(new FlipZFilter());
                    continue;
                }
                if (filter is nmcli.MedianDepth)
                {
                    var castFilter = filter as nmcli.MedianDepth;
                    filterList.Add(new MedianFilterScan(castFilter.MinThreshold_cm, castFilter.MaxThreshold_cm));
                    continue;
                }
                if (filter is nmcli.RemoveEveryNthPoint)
                {
                    var castFilter = filter as nmcli.RemoveEveryNthPoint;
                    filterList.Add(new ReduceFilterPointsScan(castFilter.NthPoint));
                    continue;
                }
                if (filter is nmcli.KeepOnlyEveryNthPoint)
                {
                    var castFilter = filter as nmcli.KeepOnlyEveryNthPoint;
                    filterList.Add(new ReduceFilterPointsScan2(castFilter.NthPoint));
                    continue;
                }
                if (filter is nmcli.RemoveEveryNthScan)
                {
                    var castFilter = filter as nmcli.RemoveEveryNthScan;
                    filterList.Add(new ReduceFilterScan(castFilter.NthScan));
                    continue;
                }
                if (filter is nmcli.KeepOnlyEveryNthScan)
                {
                    var castFilter = filter as nmcli.KeepOnlyEveryNthScan;
                    filterList.Add(new ReduceFilterScan2(castFilter.NthScan));
                    continue;
                }
                if (filter is nmcli.ScaleFilter)
                {
                    var castFilter = filter as nmcli.ScaleFilter;
                    filterList.Add(new ScaleFilter(castFilter.EastingScale, castFilter.NorthingScale, castFilter.DepthScale));
                    continue;
                }

                #endregion
            }
            return filterList;
        }

        /// <summary>
        /// With overwrite set, an existing file is deleted first, so the check below falls through
        /// to creating a new database. Otherwise an existing file is opened as it is, and the cell
        /// size parameters have no effect.
        /// </summary>
        private static NaviModelBaseDB getDb(createdtm_parameters p) {
            if (p.overwrite && File.Exists(p.dbfile)) {
                File.Delete(p.dbfile);
            }

            if (File.Exists(p.dbfile)) {
                return DbFactory.opendb(p.dbfile);
            } else {
                // ensure path
                string dir = Path.GetDirectoryName(p.dbfile);
                // GetDirectoryName returns an empty string for a bare file name. In that case
                // nothing is created and the file goes in the current directory.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }
                // Cell sizes are passed as whole centimetres via Math.Round, which rounds halves
                // to even. For example, 1.0 m gives 100, 0.125 m gives 12.5 and then 12, and the
                // default intensity size of -1 m gives -100.
                return new NaviModelDB(
                    new BlobPackerFactory(),
                    p.dbfile,
                    (int)Math.Round(p.cellSize_m * 100.0),
                    64,
                    (int)Math.Round(p.cellSizeIntensity_m * 100)
                    );
            }
        }

        /// <summary>
        /// Returns 0 for every message, caption and button set. The checks on message and buttons
        /// do not change the result.
        /// </summary>
        private static int getMessageBoxAnswer(string message, string caption, string buttons, MessageIcon icon) {
            if (message == "What to do with already existing files?") {
                if (buttons == "Replace existing files|Skip existing files|Cancel") {
                    return 0;
                } else {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Entries that start with "naviedit:" skip the existence check, and every other entry must
        /// exist on disk. p.files must be non-null here, because the loop dereferences it.
        /// </summary>
        private static void veryfyInput(createdtm_parameters p) {
            // check files exist
            foreach (string file in p.files) {
                if (!file.StartsWith("naviedit:")) {
                    if (!File.Exists(file)) {
                        throw new Exception("File " + file + " does not exist");
                    }
                }
            }
        }      

        /// <summary>
        /// Each call binds one XML path to a field by reference, which lets getAndLogParameter fill
        /// the field while reading the file.
        /// </summary>
        private static void exposeQ(createdtm_parameters p, CliSerializer q) {
            q.FileList("Files", ref p.files);
            q.NeBlocks("Database", ref p.files);
            q.DoubleWithXY("Model/CellSize", ref p.cellSize_m);
            q.AttributeString("Model/Path", ref p.dbfile);
            q.AttributeBool("Model/CreateMinimumSurface", ref p.minSurface);
            q.AttributeBool("Model/CreateMaximumSurface", ref p.maxSurface);
            q.AttributeBool("Model/CreateMedianSurface", ref p.medSurface);
            q.AttributeBool("Model/CreateStdSurface", ref p.stdSurface);
            q.AttributeBool("Model/CreateRejectedCountSurface", ref p.rejectedCountSurface);
            q.AttributeBool("Model/CreateDeletedCountSurface", ref p.deletedCountSurface);
            q.AttributeBool("Model/CreateBackscatterSurface", ref p.backscatterSurface);
            q.AttributeBool("Model/CreateQualitySurface", ref p.qualitySurface);
            q.AttributeBool("Model/CreateFileCountSurface", ref p.fileCountSurface);
            q.AttributeBool("Model/OverwriteExistingFile", ref p.overwrite);
            q.AttributeBool("Model/ReadIntensity", ref p.readIntensity);
            q.DoubleWithXY("Model/CellSizeIntensity", ref p.cellSizeIntensity_m);
            q.AttributeDTMFilters("DTMFilters", ref p.filters);
        }

        /// <summary>
        /// Polls every 200 ms. It returns once the global command queue has been found empty on 10
        /// polls, counted since the last progress change. A change in progress resets the count,
        /// while a poll that finds a non-empty queue neither adds to it nor resets it. So the
        /// shortest wait after the queue drains with steady progress is about 2 seconds.
        /// </summary>
        private static void waitJobs(DBSurveyImporter si) {
            double lastProgress = -1;
            int equalsInARow = 0;
            while (true) {
                if (ECmdManager.GlobalManager.queueSize() == 0) {
                    equalsInARow++;
                    if (equalsInARow == 10) {
                        break;
                    }
                }

                double progress = si.getProgress();
                if (progress != lastProgress) {
                    // The invariant culture keeps '.' as the decimal separator whatever the
                    // machine's locale, so 0.5 is logged as progress:0.5.
                    Log.message("progress:" + progress.ToString(CultureInfo.InvariantCulture));
                    equalsInARow = 0;
                    lastProgress = progress;
                }

                System.Threading.Thread.Sleep(200);
            }

            // A final progress of 1 is logged after the loop in every case, even if the importer's
            // last reported value was lower.
            Log.message("progress:" + 1.ToString());
        }

    }
}
