/*
 * Builds the document model, enforces the licence dongle, routes dropped or opened files to their
 * importers, and manages the project file lock. The main constructor registers the instance
 * globally, loads settings and a default geodesy, then either opens the given project or creates
 * an empty one. A drop passes through doDrop, which first tries whole-drop handlers. Each
 * remaining loader records success in drop.vLoadedFiles, so later steps and the ASCII import form
 * only see files no earlier step claimed. Project locking pairs tryLockProject with unLockProject
 * through the shared lockStream and locker handles.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Licence.LicenceActivator;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using Alvetro.DBIO;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using NaviModel.CrossProfileAnalyzers;
using NaviModel.Models3D;
using NaviModel.NaviScan;
using NaviModel.Profiles;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using NaviModel.Serialization;
using NaviModel.Tools;
using NaviScanCommunication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NaviModel
{
    public partial class DataModel : ENMSelectable, SelroNor.IDocument, IDrawRoot, Alvetro.Common.ESerializer.IObjectFactory, GLParameters.IGraphicsErrorListener, ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// Opens sFile in the external text editor and returns true only when waitForExit is set
        /// and the file's last write time differs after the editor exits. Without waiting the
        /// result is always false, because the process may still be running. A null path shows an
        /// error and returns false.
        /// </summary>
        public bool StartTextEditor(string sFile, bool waitForExit = false)
        {
            if (sFile == null)
            {
                EMessageBox.ShowError("No file to open", "Text Editor");
                return false;
            }
            var fileChanged = false;

            var tChangeTime = DateTime.MinValue;
            // The write time is taken before launch only when waiting, since it is only compared
            // after a blocking call.
            if (waitForExit)
            {
                var fi0 = new FileInfo(sFile);
                tChangeTime = fi0.LastWriteTime;
            }

            EUtil.StartTextEditor(sFile, waitForExit);

            if (waitForExit)
            {
                var fi1 = new FileInfo(sFile);
                var tChangeTime1 = fi1.LastWriteTime;
                fileChanged = tChangeTime != tChangeTime1;
            }
            return fileChanged;
        }

        private Selector selector = new Selector();

        private Refresher refresher = new Refresher();

        public readonly LiveDataHandler LiveDataHandler = new LiveDataHandler(new DefaultNowProvider());
        public List<NaviModel.Profiles.TargetProfile> axisProfiles = new List<NaviModel.Profiles.TargetProfile>();
        public List<NaviModel.Runline.NMRunline> m_lEditRunlines = new List<NaviModel.Runline.NMRunline>();
        public List<string> m_vShownStripsTable = new List<string>();
        private MouseStoppedMoving mouseMovement = new MouseStoppedMoving();
        private ShoreLines shoreLines = new ShoreLines();
        private DateTime autoSaveLastSave = DateTime.MinValue;

        private NMReference<NaviSuiteConnectionNode> _navisuiteConnectionNodRef = new NMReference<NaviSuiteConnectionNode>();

        private SyncDateTimeHandler dtSyncHandler = new SyncDateTimeHandler();

        private bool doUpdateTitle = true;

        #region bobbles
        private List<EVector3D> m_vBobbles = new List<EVector3D>();
        private double m_dPrevTime = 1e300;

        private NMReference<ETrack> m_CurrentTrack_wr = new NMReference<ETrack>();
        /// <summary>
        /// Held as a WeakReference, so remembering the current provider does not keep it alive once
        /// the rest of the model drops it.
        /// </summary>
        private WeakReference m_CurrentKpProvider_wr = new System.WeakReference(null);
        private NMReference<BaseSurvey> m_CurrentSurvey_wr = new NMReference<BaseSurvey>();
        private NMReference<WaypointFile> m_CurrentWaypointContainer = new NMReference<WaypointFile>();

        #region STUFF TO DO WITH EVERY UPDATE, CONTROL MOUSE, VISIBLE ITEMS, UPDATE INJECTION, UPDATE CONSOLE
        private SelectableList slist = new SelectableList();
        public double m_dMouseMoveKp = 1e300;
        public double m_dVideoCursorKp = 1e300;
        public double m_dCameraTargetKp = 1e300;
        private List<string> messageList = new List<string>();
        private int[] timerIntervals = new int[100];
        private TimerTaskList timerTasks = new TimerTaskList();


        #endregion STUFF TO DO WITH EVERY UPDATE, CONTROL MOUSE, VISIBLE ITEMS, UPDATE INJECTION, UPDATE CONSOLE



        private List<ENMSelectable> dirtyObjects = new List<ENMSelectable>();
        /// <summary>
        /// Weak references again, so registering for timer ticks or drawing does not stop an object
        /// from being collected.
        /// </summary>
        private List<WeakReference> timerTargets = new List<WeakReference>();
        private List<WeakReference> drawObjects = new List<WeakReference>();


        private DirtyCheck geodesyDirtyCheck = new DirtyCheck();
        private DateTime lastGeoDirtyCheck = DateTime.Now;
        #endregion bobbles

        #region commandbar
        public CommandBar commandbar = new CommandBar(new CommandBar.NoExecutor());
        #endregion commandbar

        #region calculation doubles
        private double[] calcDoubles = new double[27];
        #endregion calculation doubles

        #region SlopeSnrSettings

        /// <summary>
        /// Thirteen zoom steps in metres, ascending from 10 m to 1,000,000 m.
        /// </summary>
        double[] zoomlevels_m = new double[] { 10, 20, 50, 100, 200, 500, 1000, 5000, 10000, 50000, 100000, 500000, 1000000 };
        #endregion SlopeSnrSettings

        #region DTMSlopeSettings
        /// <summary>
        /// Sample spacing in metres for the along-line and across-line slope sampling of the
        /// terrain model, both 4 m.
        /// </summary>
        private double DTMSlopeAlongLineSampledistance_m = 4;
        private double DTMSlopeAcrossLineSampledistance_m = 4;
        #endregion DTMSlopeSettings

        /// <summary>
        /// This constructor was added to create a minimal version of DataModel for unit testing. Right now it doesn't really do anything and just
        /// serves as a proof of concept for how to create a class for unit testing.
        /// </summary>
        protected DataModel(bool isTest) : base("DataModel")
        { }
        /// <summary>
        /// Default entry point: chains to the full constructor with a TypeSerializationService
        /// built on a GlobalSingletonWrapper.
        /// </summary>
        public DataModel(string project = null) : this(project, new TypeSerializationService(new GlobalSingletonWrapper()))
        {
        }


        /// <summary>
        /// Reads the RequireDongle feature flag once and caches it in _requireDongle; later calls
        /// reuse the cached value. The lockdown dialog opens only when a dongle is required, none
        /// is valid, and no lockdown is already waiting.
        /// </summary>
        public static void CheckForDongle()
        {
            if (!_requireDongle.HasValue)
                _requireDongle = CheckProgramFeature(false, programFeatures.RequireDongle);
            if (_requireDongle.Value && !HaveValidDongle() && !_waitingForDongle)
                DongleLockdown();
        }

        static void DongleLockdown()
        {

            // A count of zero means another lockdown currently holds the semaphore, so this call
            // backs out instead of stacking a second dialog.
            if (Program.DongleSemaphore.CurrentCount == 0)
                return;

            _waitingForDongle = true;
            bool keepOpen = true;
            string buttons = "Activate|Exit";
            // The "Save and exit" button is offered only when saving is licensed and the project
            // has a file path to save to.
            if (DataModel.CheckProgramFeature(false, programFeatures.SaveProject))
                if (!string.IsNullOrEmpty(GlobalSingleton.DataModel._ProjectFilePath))
                    buttons = "Activate|Save and exit|Exit";

            // All dialog work runs on the main form's thread through MF_Invoke, because Windows
            // Forms controls must be built and shown on their owning thread.
            GlobalSingleton.MF_Invoke(() =>
            {
                Program.DongleSemaphore.Wait();

                var form = new EMessageBox("Reasons for this could be:\n\nYour licence expired.\nYour hardware dongle was removed.\nLost connection to your licence server.",
                    "Licence not found", buttons);

                // Buttons are looked up by their caption text, so these strings must match the
                // captions passed in the buttons string above.
                var ctrlActivate = form.Controls.Find("Activate", true).FirstOrDefault();
                var ctrlSave = form.Controls.Find("Save and exit", true).FirstOrDefault();
                var ctrlExit = (form.Controls.Find("Exit", true).First() as Button);
                if (ctrlExit != null)
                    ctrlExit.Click += (sender, args) =>
                    {
                        keepOpen = false;
                        MainForm.triggerExitCodeOnClose = false;
                        ForceExit();
                    };
                if (ctrlSave != null)
                    ctrlSave.Click += (sender, args) =>
                    {
                        GlobalSingleton.DataModel.onSaveProject();
                        keepOpen = false;
                        MainForm.triggerExitCodeOnClose = false;
                        ForceExit();
                    };
                if (ctrlActivate != null)
                    ctrlActivate.Click += (sender, args) =>
                    {
                        LicenceActivator.ShowDialog(EUtil.GetApplicationName(), ()=>HaveValidDongle());
                    };
                // Closing is cancelled while keepOpen is true, so the user cannot dismiss the
                // dialog except through Exit, Save and exit, or a returning dongle.
                form.Closing += (sender, args) =>
                {
                    args.Cancel = keepOpen;
                };
                form.Closed += (sender, args) =>
                {
                    _waitingForDongle = false;
                };

                //check and close when dongle comes back
                Task.Factory.StartNew(() =>
                {
                    var res = false;
                    while (!res)
                    {
                        res = HaveValidDongle();
                        Thread.Sleep(100);
                    }
                    keepOpen = false;
                    GlobalSingleton.MF_Invoke(() => { form.Close(); form.Dispose(); });
                    _waitingForDongle = false;
                });

                // The semaphore is released before ShowDialog blocks, so it is held only while the
                // dialog is being set up.
                Program.DongleSemaphore.Release();

                form.ShowDialog();
            });
        }

        /// <summary>
        /// Starts a background task that ends the process with exit code 40 after 3 seconds, then
        /// asks Windows Forms to exit normally. If the normal shutdown has not finished by then,
        /// the process is ended anyway.
        /// </summary>
        public static void ForceExit()
        {
            RobotDiagnostics.log("D4377", "Force Exit");
            Task.Run(() => { Thread.Sleep(3000); Environment.Exit(40);} );
            Application.Exit();
        }

        /// <summary>
        /// false => no dongle, trial only
        /// true => dongle ok
        /// </summary>
        public static bool HaveValidDongle(Alvetro.AlvetroLock.key keyToCheck = null, bool requireFullLicence = false)
        {
            // Forwards to Program.HaveValidDongle using the running application's type, passing
            // the optional key and the full-licence requirement through unchanged.
            return Program.HaveValidDongle(GlobalSingleton.RenriNixApplication.GetApplicationType(),requireFullLicence, keyToCheck);
        }

        /// <summary>
        /// Full constructor. GlobalSingleton.DataModel is set first so that code reached through
        /// the later steps, which uses the global accessor, already sees this instance.
        /// </summary>
        public DataModel(string project, ITypeSerializationService typeSerializationService) : base("DataModel")
        {
            GlobalSingleton.DataModel = this;
            this.projectSettings = new ProjectSettings(true);

            // Calls LockUnlock when the main form's lock state does not match the settings: an
            // empty password while the form is locked, or a password while it is unlocked.
            if (string.IsNullOrEmpty(this.projectSettings.generalSettings.ProjectPassword) == GlobalSingleton.MF.IsLocked)
            {
                GlobalSingleton.MF.LockUnlock();
            }


            Alvetro.Utils.ECrashLog.Method.formater = new WeakReference(this);
            AlvetroWebColors.nextProfileColor = 0;
            CrossProfileAnalyzerData = new NaviModel.CrossProfileAnalyzers.CrossProfileStatistic();

            // A geodesy is set before any project is opened, so objects created while loading have
            // a reference system available.
            AlvetroReferenceSystem g = RecentGeodesy.GetDefaultGeodesy();
            setGeodesy(new SimpleGeodesy(g), false);

            _typeSerializationService = typeSerializationService;

            ClearChildren();

            // With no project path, an empty EProject is created and added, so _Project is
            // non-null after construction; _ProjectFilePath is set to "" to mark it as never
            // saved.
            if (project != null)
                OpenProject(project);
            else // always have an project (security)
            {
                _Project = new EProject();
                _Project.Create();
                AddChildNoLog(_Project);
                _ProjectFilePath = "";
            }

            updateTitle();

            // Connecting at startup happens only when the executable exists under the configured
            // m_sNaviEditDirectory and the ConnectToNaviEdit feature is licensed.
            if (File.Exists(GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_sNaviEditDirectory + @"\bin\Multibeam Interpreter.exe"))
            {
                var workspace = GlobalSingleton.CurrentWorkspace.Name;
                if (CheckProgramFeature(false, programFeatures.ConnectToNaviEdit))
                    onConnectToNaviEdit_CurrentServerSilently();
            }
            Refresh(this);
            // Cleared last, so the setup steps above do not leave a freshly built model flagged as
            // having unsaved changes.
            this.ProjectDirty = false;
        }
        /// <summary>
        /// Returns true at the first path longer than 255 characters, after showing a single error;
        /// doDrop then drops the whole batch rather than importing part of it. A null array counts
        /// as no long paths.
        /// </summary>
        private bool longPathAmongstFiles(string[] vFiles)
        {
            if (vFiles == null)
            {
                return false;
            }
            foreach (var item in vFiles)
            {
                if (!isFileOK(item))
                {
                    EMessageBox.ShowError("A file path is too long. It should be less than 255 characters", "File Import");
                    return true;
                }
            }
            return false;
        }

        public static bool isFileOK(string fullPathAndFilename)
        {
            // A length of 255 passes and 256 fails.
            return fullPathAndFilename.Length <= 255;
        }

        public void OnDragDrop(string fn, bool userDrop = false)
        {
            OnDragDrop(new[] { fn }, userDrop);
        }
        /// <summary>
        /// A null sequence is ignored. The import-licence check runs before the drop is logged, so
        /// an unlicensed drop leaves no trace in recent lists or logs.
        /// </summary>
        public void OnDragDrop(IEnumerable<string> files, bool userDrop = false)
        {
            if (files == null)
                return;
            EDropInfo drop = new EDropInfo(files.ToArray());

            if(!GlobalSingleton.RenriNixApplication.CanImportData())
            {
                Alvetro.Utils.EMessageBox.ShowError("Import data feature is not allowed without proper license/software", "Feature is disabled");
                return;
            }

            // Brackets the whole drop in a crash-log scope so that failures during import can be
            // tied to this drop.
            int iScopeID = Alvetro.Utils.ECrashLog.sScopeBeg();
            doDrop(drop, userDrop);
            Alvetro.Utils.ECrashLog.sScopeEnd(iScopeID);
        }

        private void doDrop(EDropInfo drop, bool userDrop)
        {
            RobotDiagnostics.log("G2134", "DROP1");
            // Drops are ignored while the main form is locked.
            if (GlobalSingleton.MF.IsLocked)
                return;
            RobotDiagnostics.log("G2134", "DROP2");


            // The bounding box and the project object are captured before loading so zoomToProject
            // can tell afterwards whether the drop filled an empty project.
            EBoundingBox projectBBeforeLoad = GetProjectBoundingBox();
            var projectBeforeLoad = _Project;

            string[] vFiles = drop.vFiles;

            if(longPathAmongstFiles(drop.vFiles))
            {
                return;
            }

            logDroppedFiles(vFiles);
            GlobalSingleton.LogRobotDrop(vFiles);
            RecentMenu.AddRecent(RecentMenu.RecentMenuTypes.RecentFiles, vFiles);
            RecentMenu.AddRecent(RecentMenu.RecentMenuTypes.RecentFolders, getDirectoryNames(vFiles));

            bool dropHandled = false;

            // A single .testqueue file is handed to the test queue loader and nothing else is
            // tried on it.
            if (vFiles.Length == 1)
            {
                if (vFiles.First().EndsWith(".testqueue"))
                {
                    TestRobotNMTasks.LoadQueueAction(new List<EFileInfo>() { new EFileInfo(vFiles.First()) });
                    dropHandled = true;
                }
            }

            RobotDiagnostics.log("G2134", "DROP3 " + dropHandled);
            // Whole-drop handlers are tried in order and the first one that returns true ends the
            // search; when any of them succeeds, the per-file steps inside the if block below are
            // skipped.
            if (!dropHandled) dropHandled = new DropGeneration3_miv(vFiles, userDrop).execute();
            if (!dropHandled) dropHandled = new DropGeneration2_jek(vFiles).execute();

            // These loaders run whether or not the drop was handled. Each marks the entries it
            // recognises in drop.vLoadedFiles.
            loadRobotScripts(drop);
            loadPipes(drop);
            loadKpTestFiles(drop);
            loadEventTabletFile(drop);
            loadMissionTemplate(drop);

            RobotDiagnostics.log("G2134", "DROP4 " + dropHandled);
            if (!dropHandled)
            {
                // Order matters: each step marks the files it consumed, removeHandled then
                // rebuilds the drop from the unmarked ones. Only if files remain unloaded after
                // OnDrop_obsolete is the ASCII import form opened for them.
                addObjects(drop, vFiles);
                runScripts(drop, vFiles);
                handleZIPFiles(drop, vFiles);
                importAutomatic(drop, vFiles);
                drop = removeHandled(drop);
                OnDrop_obsolete(drop);
            if (drop.GetNumberOfLoadedFiles() != drop.vFiles.Length)
            {
                    RobotDiagnostics.log("G2134", "DROP5 " + dropHandled);
                    importAscii(drop, vFiles);
                    RobotDiagnostics.log("G2134", "DROP6 " + dropHandled);
                }
            }

            // Zooms to the whole project only when the drop did not replace the project and the
            // project had no valid extent before, for example a first import into an empty
            // project.
            if (zoomToProject(projectBBeforeLoad, projectBeforeLoad))
            {
                GlobalSingleton.LogMessage("Q5418 Zoom to project after drop");
                GlobalSingleton.ZoomTo(GetProjectBoundingBox());
            }
            else
                GlobalSingleton.LogMessage("Q5418 No zoom");

            // Listeners receive the reduced drop when the per-file path ran, otherwise the
            // original one.
            Notify(NotificationType.FilesDropped, drop);
            RobotDiagnostics.log("G2134", "DROP7 " + dropHandled);
        }

        private EBoundingBox GetProjectBoundingBox()
        {
            // With no project, an empty EBoundingBox stands in, which zoomToProject treats like an
            // invalid box.
            if (_Project == null)
                return new EBoundingBox();
            return _Project.GetBoundingBox();
        }

        /// <summary>
        /// Files with the .etf extension, in any letter case, are loaded as eventing tablet setups
        /// and marked as loaded.
        /// </summary>
        private void loadEventTabletFile(EDropInfo drop)
        {
            if (drop.vFiles != null)
            {
                for (int i = 0; i < drop.vFiles.Length; i++)
                {
                    var file = drop.vFiles[i];
                    if (!string.IsNullOrEmpty(file) && Path.HasExtension(file))
                    {
                        if (Path.GetExtension(file).ToLower() != ".etf")
                            continue;

                        GlobalSingleton.MF._EventingTablet.LoadSetup(file);
                        drop.vLoadedFiles[i] = true;
                    }
                }
            }
        }


        /// <summary>
        /// Files with the .em extension, in any letter case, are loaded as templates into the
        /// MissionVehicle manager, which is created if needed, and marked as loaded.
        /// </summary>
        private void loadMissionTemplate(EDropInfo drop)
        {
            if (drop.vFiles != null)
            {
                for (int i = 0; i < drop.vFiles.Length; i++)
                {
                    var file = drop.vFiles[i];
                    if (!string.IsNullOrEmpty(file) && Path.HasExtension(file))
                    {
                        if (Path.GetExtension(file).ToLower() != ".em")
                            continue;

                        GlobalSingleton.DataModel.GetManager< NaviModel.MissionPlan.MissionVehicle > ( true ).LoadTemplate(file);
                        drop.vLoadedFiles[i] = true;
                    }
                }
            }
        }


        /// <summary>
        /// Returns false whenever _Project is a different object than before the drop, as when a
        /// project file was opened. Otherwise it returns true only if the earlier box was null or
        /// not valid.
        /// </summary>
        private bool zoomToProject(EBoundingBox bbBeforeLoad, EProject projectBeforeLoad)
        {
            if (projectBeforeLoad != _Project)
                return false;

            if (bbBeforeLoad == null)
                return true;

            if (!bbBeforeLoad.IsValid)
                return true;
            return false;
        }

        /// <summary>
        /// Collects the folder of each path for the recent-folders menu. A path that makes
        /// GetDirectoryName throw is skipped, so one bad entry does not stop the rest. Duplicates
        /// are kept.
        /// </summary>
        private static List<string> getDirectoryNames(string[] files)
        {
            var result = new List<string>();
            foreach (var f in files)
            {
                try
                {
                    result.Add(Path.GetDirectoryName(f));
                }
                catch (Exception) { }
            }

            return result;
        }

        /// <summary>
        /// The target folder name is the current time formatted with ToStringGG; the file list does
        /// not affect it.
        /// </summary>
        private string getNavieditTargetFolder(string[] aFiles)
        {
            return DateTime.Now.ToStringGG();
        }

        /// <summary>
        /// Requires the executable under the configured m_sNaviEditDirectory and shows an error if
        /// it is missing. Otherwise it opens a progress form whose worker runs
        /// NaviEditRoot.doImportNaviEdit with the arguments exe path, folder, files and form, in
        /// that order. The return value is true on every path.
        /// </summary>
        public bool importFilesToNaviEdit(string[] aFiles)
        {
            string sMIExe = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_sNaviEditDirectory + @"\bin\Multibeam Interpreter.exe";
            if (!File.Exists(sMIExe))
            {
                Alvetro.Utils.EMessageBox.ShowError("Couldn't find NaviEdit installation, please make sure NaviEdit is installed, and that the NaviEdit path setting points to the right location in Tools->options", "NaviEdit Installation");
                return true;
            }
            var sFolder = getNavieditTargetFolder(aFiles);
            if (sFolder == null)
                return true;
            ProgressForm frmProgress = new ProgressForm("Import SBD files", "Importing to SQL folder " + sFolder);
            frmProgress.Show(GlobalSingleton.MF);
            frmProgress.startWorker(NaviEditRoot.doImportNaviEdit, new object[] { sMIExe, sFolder, aFiles, frmProgress });
            return true;
        }

        /// <summary>
        /// Restores a saved setup bundle: a .zip under 10,000,000 bytes whose last text line reads
        /// "setup". Its content is extracted to a temporary NMSetup folder. Then any window layout,
        /// event hierarchy and project settings it contains are applied.
        /// </summary>
        private void handleZIPFiles(EDropInfo drop, string[] vFiles)
        {
            for (int i = 0; i < vFiles.Length; i++)
            {
                string sFile = vFiles[i].ToLower();
                var fi = EFile.GetFileInfo(sFile);
                if (fi == null)
                    continue;

                // The extension test runs on the lowercased path, so ".ZIP" also matches.
                if (Path.GetExtension(sFile) == ".zip" && fi.Length < 10 * 1000 * 1000)
                {
                    var tailData = GetTailData(sFile);
                    if (tailData.ToLower() == "setup") // is zip created by NM-save
                    {
                        // A missing LoadZip licence ends the whole loop with return, so later
                        // files in the drop are not checked for bundles either.
                        if (!CheckProgramFeature(true, programFeatures.LoadZip))
                            return;

                        string sTempDir = Path.Combine(Path.GetTempPath(), "NMSetup");
                        Directory.CreateDirectory(sTempDir);
                        var readAllBytes = File.ReadAllBytes(sFile);
                        // Just omiting the tail, but there are some unhandled "empty lines" to remove.
                        var stream = new MemoryStream(readAllBytes, 0, (int)fi.Length - tailData.Length - 1);
                        new ZipPacker().UncompressFile(sTempDir, stream, true, true);

                        string sIni = Path.Combine(sTempDir, "ProjectSettings.xml");
                        string sLayout = Path.Combine(sTempDir, "Layout.Config");
                        string sEvent = Path.Combine(sTempDir, "EventLayout.xml");
                        try
                        {
                            if (File.Exists(sLayout))
                            {
                                // The layout is copied into the window layout folder, overwriting
                                // any existing layout.config, and then loaded from there.
                                var sFile1 = getWindowLayoutFolder() + "\\layout.config";
                                File.Copy(sLayout, sFile1, true);
                                GlobalSingleton.MF.loadWindowConfig(sFile1);
                            }
                            if (File.Exists(sEvent))
                            {
                                var man = GlobalSingleton.DataModel.GetEventManager(true);
                                if (man != null)
                                    man.LoadEventHierarchy(sEvent);
                            }
                            if (File.Exists(sIni))
                            {
                                GlobalSingleton.DataModel.projectSettings.LoadXMLSettings(sIni);
                                // After new settings are loaded, existing objects are updated so
                                // they pick up the changed values.
                                ProjectSettingsWindow.UpdateExistingObjects();
                            }
                            // The bundle is marked as loaded only if none of the three steps
                            // threw. A failure is logged and the file stays unloaded for later
                            // importers.
                            drop.vLoadedFiles[i] = true;
                        }
                        catch (Exception)
                        {
                            GlobalSingleton.LogMessage("Not able to load setup bundle");
                        }
                        // The temporary folder is deleted after success or failure, so the next
                        // bundle extracts into an empty NMSetup folder.
                        Directory.Delete(sTempDir, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text after the last newline near the end of the file. It reads the last 10
        /// bytes, then 20, 30 and so on, for at most 11 tries, up to 110 bytes. For example, a file
        /// ending "...ta\nsetup" finds a newline in the first 10 bytes and yields "setup". If no
        /// newline appears within 110 bytes, the result is an empty string.
        /// </summary>
        private static string GetTailData(string sFile)
        {
            var sr = new FileStream(sFile, FileMode.Open, FileAccess.Read);
            int iStepsBack = 10; // will be multiple of 10 when looking for line change
            string s;
            string res = string.Empty;
            int step = 10; // prevent check: read till we find '\n' or 10 steps
            while (step-- >= 0)// read fixed amount, local buffer
            {
                var bBuffer = new byte[iStepsBack];
                sr.Seek(-iStepsBack, SeekOrigin.End);
                sr.Read(bBuffer, 0, iStepsBack);
                s = Encoding.ASCII.GetString(bBuffer);
                if (s.Contains("\n"))
                {
                    res = s.Split('\n').Last();
                    break;
                }
                iStepsBack += 10;
            }
            sr.Close();
            return res;
        }

        /// <summary>
        /// Builds a new EDropInfo holding only the files not marked as loaded, in their original
        /// order, so later steps index only the remaining files.
        /// </summary>
        private static EDropInfo removeHandled(EDropInfo drop)
        {
            List<string> lUnloadedFiles = new List<string>();
            for (int i = 0; i < drop.vLoadedFiles.Length; i++)
            {
                if (!drop.vLoadedFiles[i])
                    lUnloadedFiles.Add(drop.vFiles[i]);
            }
            drop = new EDropInfo(lUnloadedFiles.ToArray());
            return drop;
        }

        /// <summary>
        /// Imports files whose extension, without the dot, has a stored ASCII import association
        /// and whose content passes the ASCII check. For example, "points.xyz" is looked up as
        /// "xyz".
        /// </summary>
        private void importAutomatic(EDropInfo drop, string[] vFiles)
        {
            System.Collections.Hashtable fileAssociations = AsciiImportForm.GetFileAssociations();
            for (int i = 0; i < vFiles.Length; i++)
            {
                try
                {
                    string sExt = Path.GetExtension(vFiles[i]).Replace(".", "").Trim();
                    if (string.IsNullOrWhiteSpace(sExt))
                    {
                        continue;
                    }
                    else if (fileAssociations.ContainsKey(sExt) && EUtil.IsAsciiFile(vFiles[i], false))
                    {
                        // Without the AsciiImporter licence the loop stops at the first matching
                        // file, leaving it and all later files to the next steps.
                        if (!CheckProgramFeature(false, programFeatures.AsciiImporter))
                            break;
                        string sType = (string)fileAssociations[sExt];
                        // The loaded flag takes LoadAsciiFile's result, so a failed parse leaves
                        // the file for the interactive ASCII import form. Exceptions are swallowed
                        // per file for the same reason.
                        drop.vLoadedFiles[i] = LoadAsciiFile(vFiles[i], sType);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Resolves a type name with case-insensitive lookup, first as written and then with the
        /// "NaviModel." prefix, so "Foo" also tries "NaviModel.Foo". The instance is created
        /// through its parameterless constructor. It is added as a child only if it derives from
        /// ENMSelectable; a failing AddChild yields false.
        /// </summary>
        private bool addObject(string obj)
        {
            Type myType = Type.GetType(obj, false, true);
            if (myType == null)
                myType = Type.GetType("NaviModel." + obj, false, true);
            if (myType != null)
            {
                object myObj = Activator.CreateInstance(myType);
                if (myType.IsSubclassOf(typeof(ENMSelectable)))
                {
                    try
                    {
                        AddChild((ENMSelectable)myObj);
                        Refresh(this);
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Treats .nmscr files as scripts and .macro files as macros. A dropped bare name is first
        /// checked against "scripts\&lt;name&gt;.nmscr" relative to the working directory, so
        /// dropping "survey" runs scripts\survey.nmscr if that file exists.
        /// </summary>
        private void runScripts(EDropInfo drop, string[] vFiles)
        {
            for (int i = 0; i < vFiles.Length; i++)
            {
                var droppedFile = vFiles[i];
                var sFile = droppedFile.ToLower();
                if (File.Exists("scripts\\" + sFile + ".nmscr"))//let sait file be a name in the scripts folder
                    sFile = "scripts\\" + sFile + ".nmscr";
                if (sFile.EndsWith(".nmscr"))
                {
                    // A missing licence ends the whole loop with return, not just this file.
                    if (!CheckProgramFeature(true, programFeatures.LoadNmscr))
                        return;
                    // The script runs on its own thread, which is not joined. The file is marked
                    // as loaded once the thread starts, whatever the outcome of the script.
                    Thread thr0 = new Thread(() =>
                    {
                        new NMScripting().run(sFile);
                    });
                    thr0.Start();
                    drop.vLoadedFiles[i] = true;
                }
                if (sFile.EndsWith(".macro"))
                {
                    if (!CheckProgramFeature(true, programFeatures.LoadMacro))
                        return;
                    // The macro form is shown modeless, owned by the main form, and the drop
                    // continues at once.
                    MacroFrm form = new MacroFrm(sFile);
                    form.Show(GlobalSingleton.MF);
                    drop.vLoadedFiles[i] = true;
                }
            }
        }

        /// <summary>
        /// Entries starting with "/obj:", in any letter case, name an object type. The 5-character
        /// prefix is stripped before the name goes to addObject.
        /// </summary>
        private void addObjects(EDropInfo drop, string[] vFiles)
        {
            for (int i = 0; i < vFiles.Length; i++)
            {
                if (vFiles[i].ToLower().StartsWith("/obj:"))
                {
                    if (!CheckProgramFeature(true, programFeatures.LoadObjFile))
                        return;
                    if (addObject(vFiles[i].Substring(5)))
                        drop.vLoadedFiles[i] = true;
                }
            }
        }

        /// <summary>
        /// Writes the file count, then one line per entry with a size, "(DIR)", or a tag for the
        /// recognised scheme prefixes. Entries that match none get "(!)", and a failure while
        /// probing an entry logs the exception message instead.
        /// </summary>
        private void logDroppedFiles(string[] vFiles)
        {
            GlobalSingleton.LogMessage("Dropped " + vFiles.Length + " files:");
            foreach (string sFile0 in vFiles)
            {
                string sFile = sFile0.ToLower();
                string sResult;
                try
                {
                    if (File.Exists(sFile))
                    {
                        FileInfo fi = new FileInfo(sFile);
                        sResult = " (" + EUtil.Format(fi.Length, "", 1.0) + " bytes)";
                    }
                    else if (Directory.Exists(sFile))
                    {
                        sResult = " (DIR)";
                    }
                    else if (sFile.StartsWith(".\\"))
                    {
                        sResult = " (NaviEdit Block)";
                    }
                    else if (sFile.StartsWith("naviedit://"))
                    {
                        sResult = " (NaviEdit Block)";
                    }
                    else if (sFile.StartsWith("hips://"))
                    {
                        sResult = " (Caris Block)";
                        sFile = sFile.Substring(7);
                    }
                    else if (sFile.StartsWith("starfix://"))
                    {
                        sResult = " (Starfix Block)";
                        sFile = sFile.Substring(10);
                    }
                    else
                        sResult = " (!)";
                }
                catch (Exception ex)
                {
                    sResult = " (" + ex.Message + ")";
                }
                GlobalSingleton.LogMessage("   " + sFile + sResult);
            }
        }

        /// <summary>
        /// A null drop or file list is ignored. NMKpTest.readFile decides for each file whether it
        /// is a KP test file, and a true result marks it as loaded.
        /// </summary>
        private static void loadKpTestFiles(EDropInfo drop)
        {
            if (drop?.vFiles == null) return;
            for (int i = 0; i < drop.vFiles.Length; i++)
            {
                if (NaviModel.NMKpTest.readFile(drop.vFiles[i]))
                    drop.vLoadedFiles[i] = true;
            }
        }

        /// <summary>
        /// All .nms files in the drop are collected and opened together in one TestRobotForm. The
        /// static ShowGraph callback is set before ondrop receives the files.
        /// </summary>
        private static void loadRobotScripts(EDropInfo drop)
        {
            var robotFilesToOpen = new List<string>();
            for (int i = 0; i < drop.vFiles.Length; i++)
            {
                if (drop.vFiles[i].ToLower().EndsWith(".nms"))
                {
                    robotFilesToOpen.Add(drop.vFiles[i]);
                    drop.vLoadedFiles[i] = true;
                }
            }
            if (robotFilesToOpen.Count > 0)
            {
                TestRobotForm formRobot = new TestRobotForm(new TestRobotNMProjects());
                TestRobotForm.ShowGraph = ShowGraph;
                formRobot.ondrop(robotFilesToOpen.ToArray());
                formRobot.Show(GlobalSingleton.MF);
            }
        }

        /// <summary>
        /// Each file is offered to the pipeline loader, which gets the project's flag settings when
        /// a DataModel exists and null otherwise. A parsed pipeline is added to the pipes manager,
        /// which is created if needed.
        /// </summary>
        private void loadPipes(EDropInfo drop)
        {
            if (drop.vFiles != null)
            {
                for (int i = 0; i < drop.vFiles.Length; i++)
                {
                    var pipeLine = EPipeLineSaveLoad.LoadPipeLine(drop.vFiles[i], GlobalSingleton.DataModel?.projectSettings?.flagSettings);
                    if (pipeLine != null)
                    {
                        // The licence is checked only after a file parses as a pipeline, and a
                        // missing licence stops the loop for all remaining files.
                        if (!CheckProgramFeature(true, programFeatures.LoadPipe))
                            return;
                        this.GetPipesManager(true).AddChild(pipeLine);
                        drop.vLoadedFiles[i] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the interactive ASCII import form with every file of this drop not yet marked as
        /// loaded.
        /// </summary>
        private void importAscii(EDropInfo drop, string[] vFiles)
        {
            RobotDiagnostics.log("H5432", "DROP5-1");
            string[] aFiles = drop.GetUnloadedFiles();
            this.OpenAsciiImportForm(new List<string>(aFiles), null);
        }

        /// <summary>
        /// Must run on the main thread, which assertmain checks; callers on other threads use
        /// Notify_invoke. After the base and main-form listeners run, a ProjectSettingsChanged
        /// event sets the temporary "ForceRefresh" flag, and the selected item is refreshed.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o)
        {
            EUtil.assertmain();
            base.Notify(nEvent, o);
            GlobalSingleton.MF.OnNotify?.Invoke(nEvent, o);
            if (nEvent == NotificationType.ProjectSettingsChanged)
                Alvetro.Common.Utils.Temp.setBool("ForceRefresh", true);
            Refresh(_selectedItem);
        }

        public void Notify(NotificationType nEvent)
        {
            Notify(nEvent, null);
        }

        /// <summary>
        /// Marshals Notify through GlobalSingleton.invoke, so worker threads can raise
        /// notifications without breaking the main-thread rule.
        /// </summary>
        public void Notify_invoke(NotificationType nEvent, object o)
        {
            GlobalSingleton.invoke(() =>
            {
                Notify(nEvent, o);
            });
        }

        /// <summary>
        /// Places the lock file beside the project with a "~" prefix and ".lock.txt" suffix, so
        /// "folder\name" becomes "folder\~name.lock.txt".
        /// </summary>
        private string getLockFile()
        {
            string sDir = Path.GetDirectoryName(_ProjectFilePath);
            string sName = Path.GetFileName(_ProjectFilePath);
            return sDir + "\\~" + sName + ".lock.txt";
        }

        /// <summary>
        /// Closes any previous Locker first, so only one lock-owner file handle is held at a time.
        /// </summary>
        private void setLockOwner()
        {
            if (locker != null)
                locker.Close();
            locker = new Locker(getLockFile());
        }

        /// <summary>
        /// Reports the owner from the first line of the lock file and the time it was last written.
        /// Any failure, such as a missing or empty file, yields null so the caller omits the
        /// detail.
        /// </summary>
        private string getLockInfo()
        {
            try
            {
                string sLockFile = getLockFile();
                string[] lines = File.ReadAllLines(sLockFile);
                FileInfo fi = new FileInfo(sLockFile);
                return "Locked by " + lines[0] + " at " + fi.LastWriteTime.ToStringEE();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns null when the project was locked or while the test robot is playing, in which
        /// case locking is skipped. Otherwise it returns an error text, which is also logged.
        /// </summary>
        public string tryLockProject()
        {
            if (TestRobotForm.playing)
                return null;

            // Write access to the project folder is checked first, and any detail from
            // hasWriteAccess is replaced by a fixed message.
            string sError = EUtil.hasWriteAccess(Path.GetDirectoryName(_ProjectFilePath));
            if (sError != null)
            {
                sError = "Write access to project folder denied.";
                GlobalSingleton.LogMessage(sError);
                return sError;
            }

            // This instance's own handles are released first, so re-locking the same project is
            // not blocked by its own earlier lock.
            unLockProject();
            try
            {
                // Opening for read-write while sharing only reads fails if another process has the
                // file open for writing. Once that test passes, the file is reopened read-only and
                // kept open, still sharing only reads, so other processes can read it but not open
                // it for writing.
                lockStream = File.Open(_ProjectFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                lockStream.Close();
                lockStream.Dispose();
                lockStream = File.Open(_ProjectFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                setLockOwner();
                return null;
            }
            catch (Exception)
            {
            }
            // On failure lockStream is cleared, and the message names the current owner when the
            // lock file can be read.
            lockStream = null;

            sError = "The project is locked by another program.";
            string sLockInfo = getLockInfo();
            if (sLockInfo != null)
                sError = sError + "\n" + sLockInfo;

            EMessageBox.Show(sError, "Locked", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            GlobalSingleton.LogMessage("Project is locked");
            return sError;
        }

        /// <summary>
        /// Closes and clears both the project file stream and the lock-owner file. A handle that is
        /// already null is skipped, so a second call does nothing.
        /// </summary>
        public void unLockProject()
        {
            if (lockStream != null)
            {
                lockStream.Close();
                lockStream.Dispose();
                lockStream = null;
            }
            if (locker != null)
            {
                locker.Close();
                locker = null;
            }
        }
    }
}
