/*
 * Queues a batch of survey files for import on the global command manager, then queues surface
 * calculation once every reader has finished. AddFiles first screens each file: it resolves the
 * database file ID, asks once what to do with files that already hold beams, builds a reader and
 * gathers reader settings. Only then are the readers queued, each reporting back through
 * f_CommandCompleted. A waiting command polls numReadersRunning, which those completions
 * decrement, and queues mapCreator when the count reaches zero. getProgress weighs file loading
 * and map creation equally.
 */
using System.Collections.Generic;
using System.Threading;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using System;
using System.Linq;
using Alvetro.Common.DTM;
using SelroNor;
using Alvetro.Common.Utils;
using Alvetro.DBIO.Filtering;

namespace Alvetro.DBIO
{
    public class DBSurveyImporter
    {
        public ImportOptions options;
        public List<ScanFilterBase> filters;

        public List<int> importIds;
        
        public string defaultGeometry;

        private SimpleGeodesy m_geo;
        private int maxFiles = 0;
        /// <summary>
        /// Set in AddFiles, decremented under a lock in f_CommandCompleted, and polled without a
        /// lock by doWaitMaps.
        /// </summary>
        private volatile int numReadersRunning = 0;

        private Common.DTM.Maps.Helpers.commitMapData commitData;

        private NaviModelBaseDB base_db;

        /// <summary>
        /// Both callbacks start as no-ops, so they can be invoked without checks unless a caller
        /// assigns null.
        /// </summary>
        public Action<DBSurveyImporter> onImported = (i) => { };
        public Action<string, bool> onLogMessage = (a, b) => { };
        private double createMapsProgress;


        public DBSurveyImporter(NaviModelBaseDB db, SimpleGeodesy geo, ImportOptions options, List<ScanFilterBase> filters = null, string defaultGeometry = null)
        {
            base_db = db;

            m_geo = geo;
            this.filters = filters;

            this.options = options != null ? options : new ImportOptions(false);
            this.defaultGeometry = defaultGeometry;
        }

        public void AddFiles(List<string> files, List<SourceTransform> transforms = null)
        {
            // transforms is indexed in step with files, so a supplied list needs at least one
            // entry per file.
            if (transforms == null)
                transforms = files.Select((k) => SourceTransform.defaultTransform()).ToList();

            importIds = new List<int>();
            ECmdManager bigMan = ECmdManager.GlobalManager;

            bool alwaysDoReplace = false;
            bool prompt = false;

            //Prepare Commit Map Data
            commitData = new Common.DTM.Maps.Helpers.commitMapData(base_db);
            List<string> files2open = new List<string>();
            List<ISurveyReader> readerList = new List<ISurveyReader>();
            ModelImporterSettings.IModelImporterSettings settings = null;

            int i = 0;
            //Do screening of the data before importing
            foreach (string file in files)
            {
                var transform = transforms[i++];
                var filename = getdbFilename(file);
                if (filename == null)
                    continue;
                
                // A -1 ends the whole batch before any reader is queued, though importIds may
                // already hold earlier IDs.
                int fileId = base_db.getFileID(filename, create: true);
                if (fileId == -1)
                {
                    onLogMessage("Database file is locked. Please try again later.", true);
                    return;
                }

                if (base_db.hasBeamsForFileID(fileId))
                {
                    // The dialog appears only for the first file that already has beams, and its
                    // answer applies to the rest. Choice 2 cancels everything. Choice 1 sets
                    // alwaysDoReplace, and while that is set such files are skipped by the
                    // continue below; otherwise they are read again.
                    if (!prompt)
                    {
                        prompt = true;
                        int result = EMessageBox.Show("What to do with already existing files?", "One or more files already exist", "Replace existing files|Skip existing files|Cancel", MessageIcon.question);
                        if (result == 2)
                            return;
                        alwaysDoReplace = result == 1;
                    }

                    if (alwaysDoReplace)
                        continue;
                }

                //Factory construct the appropriate reader
                var reader = SurveyReaderFactory.CreateSurveyReader(base_db, file, fileId, m_geo, options, filters, transform);
                // Files for which the factory returns no reader are dropped without a message.
                if (reader != null)
                {
                    if (!HandleUserInteraction(reader, ref settings))
                        return;
                    importIds.Add(fileId);
                    files2open.Add(file);
                    readerList.Add(reader);
                }
            }

            // Both counters are set before any reader is queued, so no completion can decrement
            // them before they hold the batch size.
            maxFiles = files2open.Count;
            numReadersRunning = files2open.Count;

            int j = 0;
            foreach (string file in files2open)
            {
                base_db.report(file + " Added", null);

                //Read all files in here
                var reader = readerList[j++];
                reader.CommandCompleted += new CommandEventHandler(f_CommandCompleted);
                bigMan.AddCommand(reader as Command);
            }
            // The waiting command is added after all readers and gets the imported IDs, which it
            // passes on as the state of the surface command.
            bigMan.Add("File importer", doWaitMaps, importIds.ToArray(), true);
        }
        
        /// <summary>
        /// Returns false only when the settings dialog is not accepted. The first reader needing
        /// settings creates them and shows them in a dialog, unless hacks.no_crs_mismatch_dialog is
        /// set. Every later reader gets that same settings object through the ref parameter, with
        /// no dialog.
        /// </summary>
        private bool HandleUserInteraction(ISurveyReader reader, ref ModelImporterSettings.IModelImporterSettings settings)
        {
            if (!reader.HasReaderSettings())
                return true;

            if (settings != null)
            {
                reader.AddSettings(settings);
                return true;
            }

            settings = reader.CreateSettings(out string label);
            var f = settings.ToAutoFormHost();

            if(hacks.no_crs_mismatch_dialog)
            {
                reader.AddSettings(settings);
                return true;
            }

            var dlg = new AutoForm(f, label + " " + settings.GetAutoFormCaption()) { onClosing = settings.OnClosing };
            if (!dlg.ShowDialog(settings.MF))
            {
                return false; //abort execution
            }
            else
            {
                reader.AddSettings(settings);
                return true;
            }
        }

        /// <summary>
        /// Applies the naviedit, starfix, .\ and last-segment rules described for
        /// DBSurveyImportFileTask.getdbFilename. Any exception, such as one from a null url, gives
        /// null.
        /// </summary>
        public static string getdbFilename(string url, bool withExtension = true)
        {
            try
            {
                if (url.ToLower().StartsWith("naviedit://"))
                {
                    var ne = (NaviEditEntry)NEDBAccess.openBlock(url, false);
                    return ne?.name;
                }
                string[] ss = url.Split(new char[] { '\\', '/' });
                if (ss.Length == 0)
                    return null;

                if (ss[0] == "starfix:")
                {
                    return ss[ss.Length - 2];
                }

                if (url.StartsWith(@".\"))
                {
                    string[] ssx = url.Split(new char[] { '\\' });
                    if (ssx.Length == 4)
                    {
                        int xx = ssx[3].LastIndexOf('@');
                        if (xx > 0)
                        {
                            return ssx[3].Substring(0, xx);
                        }
                    }
                }


                string fName = ss[ss.Length - 1];
                if (!withExtension)
                    fName = System.IO.Path.GetFileNameWithoutExtension(fName);

                return fName;
            }
            catch (Exception)
            {
                //ignore
            }
            return null;
        }


        private void mapCreator(object obj, progressCallback progress)
        {
            // Progress is routed through onMapProgress, so getProgress sees the map fraction as
            // well as the command's own callback.
            base_db.createMapsFromPoints((f, s) => onMapProgress(f, s, progress), commitData);
            if (onImported != null)
                onImported(this);
        }

        private void onMapProgress(double f, string s, progressCallback progress)
        {
            if (progress != null)
                progress(f, s);

            createMapsProgress = f;
        }



        public double getProgress()
        {
            // For example, 4 files with 1 reader running give 0.75 loaded; with maps at 0.4 the
            // result is 0.375 + 0.2 = 0.575. Once doWaitMaps resets maxFiles, the load half counts
            // as 1.0.
            return 0.5 * getLoadFilesProgress() + 0.5 * createMapsProgress;
        }

        private double getLoadFilesProgress()
        {
            if (maxFiles == 0)
                return 1.0;

            int numDone = maxFiles - numReadersRunning;
            double r = 1.0 * numDone / maxFiles;

            return r;
        }

        private void doWaitMaps(object obj, progressCallback progress)
        {
            // Polls every 500 ms. With no files queued it exits at once and no surfaces are built.
            // Either way "Import finished." is logged, before the separately queued surface
            // command has run.
            while (true)
            {
                if (maxFiles == 0)
                    break;

                if (numReadersRunning == 0)
                {
                    // Resetting maxFiles makes getLoadFilesProgress report 1.0 from here on.
                    maxFiles = 0;
                    ECmdManager.GlobalManager.Add("Calculating Surfaces", mapCreator, obj);
                    break;
                }
                Thread.Sleep(500);
            }

            onLogMessage("Import finished.", false);
        }

        void f_CommandCompleted(Command cmd, object ob)
        {
            var ird = cmd as ISurveyReader;
            if(ird != null)
            {
                var message = ird.ExecuteMessage;
                if (!string.IsNullOrEmpty(message))
                {                    
                    onLogMessage(message, ird.HasErrorMessage);
                }
            }
            // The lock serializes commitData merges and the decrement, since several reader
            // commands may complete together and numReadersRunning-- is not atomic by itself.
            lock (this)
            {
                commitData.invalidateMaps(ird.GetCommitMapData());
                numReadersRunning--;
            }
        }
    }
}
