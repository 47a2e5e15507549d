//EM5
using static NaviModel.DataModel;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using Alvetro.Utils.Properties;
using IxbeLia;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Globalization;
using System.Threading.Tasks;
using VelodyneLidar;


namespace NaviModel.TPUTPE {
    /// <summary>
    /// Hosts the CHRT settings form (AutoForm.Host) and gets periodic onTick calls (TimerTarget).
    /// Setup runs in the constructor: it loads a timestamped copy of clientserver.xml into the
    /// fields below, writes the engine script, and then saves. The form edits those fields by ref,
    /// and onTick writes changes back to the XML copy and the script. makeCalculation starts the
    /// engine client process. CHRT_Exited then writes the log, imports the depth dump and clears
    /// the working folders.
    /// </summary>
    public class CUBEClient : AutoForm.Host, TimerTarget {
        #region variables
        //These variables are public to use easily in the javascript-interface

        //input variables
        public int m_NumberOfScans;
        /// <summary>
        /// Replaced in the constructor by a timestamped file in the CHRT output folder; the
        /// script's "get depth full" line writes to this path and CHRT_Exited imports from it.
        /// </summary>
        public string m_DepthOutputPath = "";
        public string m_BAGOutputPath = "";
        /// <summary>
        /// The default is replaced in the constructor by the zone of the geodesy's projection; it
        /// reaches the script only when BAG output is enabled.
        /// </summary>
        public int m_UTMZone = 32;
        /// <summary>
        /// Together with m_ToBlock this forms the "commit from to" range in the script; the
        /// constructor sets it to 1..blockNumber.
        /// </summary>
        public int m_FromBlock = 1;
        public int m_ToBlock = 1;
        /// <summary>
        /// Written as "refine N" between the first and the rendezvous commit in the script.
        /// </summary>
        public int m_RefinementNumber = 2;
        public double lowResolution = 32;
        public double maxResolution = 0.25;
        /// <summary>
        /// Fixed when the instance is created, so every script rewrite during this session uses the
        /// same grid name.
        /// </summary>
        public string m_gridName = "Grid_" + DateTime.Now.ToString(TPUHelper.getCHRTDateTimeFormatString());
        public string m_backingdir = "";
        /// <summary>
        /// Watched by onTick; a new value is passed to runCommand, which sets it back to empty.
        /// </summary>
        public string m_strCHRTCommand = "";
        public string m_sDepthMapName = "CHRT Depth";
        public string m_sHypothsisCountName = "CHRT Hypothsisnumber";
        public string m_sHypothsisStrengthName = "CHRT Hypothsisstrength";
        public string m_sVarianceMapName = "CHRT Variance";
        public string m_sSoundingCountMapName = "CHRT Count";
        /// <summary>
        /// Used only by importDepthResult1, as the side length of each tile it builds (64 x 64 =
        /// 4096 values).
        /// </summary>
        public int m_MapSize = 64;
        /// <summary>
        /// These defaults equal what the constructor derives from cellsize 25 and mapsize 64
        /// (25*64*1e-2 = 16 and 25*1e-2 = 0.25); the constructor overwrites both once a survey
        /// exists.
        /// </summary>
        public double m_HighResolutionCellSize = 16;
        public double m_LowResolutionCellSize = 0.25;

        public string m_datalist = "";
        /// <summary>
        /// Set when the instance is created; CHRT_Exited names the engine log file after it.
        /// </summary>
        public DateTime startDate = DateTime.Now;
        public string m_datafolder = "";
        /// <summary>
        /// Points at the installed file only until the constructor copies it and switches this
        /// field to the copy, which every later load, save and engine start uses.
        /// </summary>
        public string m_setupConfigFile = Path.Combine(TPUHelper.getCHRTInstallFolder(), "clientserver.xml");
        /// <summary>
        /// Fixed-name script that the constructor rewrites and then copies to the dated
        /// m_cubeScriptPath; the engine runs the copy.
        /// </summary>
        public string m_CUBEScriptfile = Path.Combine(TPUHelper.getCHRTScriptFolder(true), "startup.cmd");

        /// <summary>
        /// Surveys that results go into; m_surveyIndex selects the one whose tree database supplies
        /// cell and map size.
        /// </summary>
        List<DBSurvey> m_ListOfSurveys = new List<DBSurvey>();

        // a path to the user script file where all inventory:1 files are stored in from selection
        string m_cubeScriptPath = "";

        /// <summary>
        /// Non-null while an engine process started by StartCHRTProcess is alive; CHRT_Exited sets
        /// it back to null.
        /// </summary>
        private EProcess CUBEProcess = null;

        /// <summary>
        /// Current survey of the data model, fetched on the main thread and used only to match a
        /// label in the constructor.
        /// </summary>
        private DBSurvey surv;

        /// <summary>
        /// Entry order defines the combo indexes in disambiguation_method; saveXMLFile writes the
        /// chosen entry in lower case.
        /// </summary>
        List<string> disambiagtionList = new List<string>();
        /// <summary>
        /// Labels of all surveys, filled only when more than one survey is given.
        /// </summary>
        List<string> check_names = new List<string>();

        /// <summary>
        /// Stays 0 unless the constructor finds a survey whose label matches the current survey.
        /// </summary>
        private int m_surveyIndex = 0;
        private CHRTSurfaceGenerator _mainFormData = null;

        /// <summary>
        /// Index into disambiagtionList, bound to the combo box; loadXMLFile sets it from the
        /// file's method when that method is in the list.
        /// </summary>
        int disambiguation_method = 0;

        private Alvetro.MGeodesy.SimpleGeodesy _Geodesy = null;

        /// <summary>
        /// Collects stdout and stderr lines from the engine; callbacks run on other threads, so
        /// every access locks the collection.
        /// </summary>
        StringCollection OutputValues = new StringCollection();
        /// <summary>
        /// Set by CHRT_Exited; onTick closes the form when it sees it become true.
        /// </summary>
        private bool m_bCloseForm = false;
        /// <summary>
        /// Log window visibility captured in Show; Kill hides the log window again if it was hidden
        /// then.
        /// </summary>
        bool LogisVisible;
        /// <summary>
        /// Bound to the "Show log window" check box; onTick shows or toggles the log window when it
        /// changes.
        /// </summary>
        bool ShowLog = false;

        AutoForm f;

        //Client Server config file
        //CubeGrid
        private double CubeGrid_Scattering_DistanceExponent;
        private double CubeGrid_Scattering_UncertExpansion;
        private int CubeGrid_QueueLength;
        private double CubeGrid_DynamicLinearModel_OutlierOffset;
        private double CubeGrid_DynamicLinearModel_BayesFactorThreshold;
        private int CubeGrid_DynamicLinearModel_MonitorRunlength;
        private int CubeGrid_Disambiguation_MinContext;
        private int CubeGrid_Disambiguation_MaxContext;
        /// <summary>
        /// Holds the method text as read; saveXMLFile does not use it and writes the combo entry
        /// instead.
        /// </summary>
        private string CubeGrid_Disambiguation_Method = "";
        private int CubeGrid_Blunders_Fixed;
        private int CubeGrid_Blunders_UncertaintyScale;
        private double CubeGrid_Blunders_DepthScale;
        //Super Grid
        private double SuperGrid_PositionCoverageFactor;
        private int SuperGrid_MinSamples;
        private double SuperGrid_SampleNoiseFactor;
        private double SuperGrid_EigenvalueScale;
        private int SuperGrid_AreaBlendPoint;
        private int SuperGrid_AreaBlendWidth;
        //MemoryManagement
        private double MemoryManagement_Global_VMReserveFraction;
        private int MemoryManagement_Global_StatisticsWindow;
        private int MemoryManagement_Global_DefaultQuantum;
        private int MemoryManagement_Global_DefaultPreallocation;
        private int MemoryManagement_SuperGrid_Quantum;
        private int MemoryManagement_CubeGrid_Quantum;
        private int MemoryManagement_CubeGrid_FileBits;
        private double MemoryManagement_CubeGrid_HypothesisSafetyFactor;
        //ClientServer
        //Client:
        private string ClientServer_Client_CommandPort = "";
        private string ClientServer_Client_ResultPort = "";
        private string ClientServer_Client_DiscoveryPort = "";
        private int ClientServer_Client_AlertThreads;
        private int ClientServer_Client_ReceiverTimeout;
        //Server:
        private string ClientServer_Server_CommandPort = "";
        private string ClientServer_Server_ResultPort = "";
        private string ClientServer_Server_DiscoveryPort = "";
        private int ClientServer_Server_ExecThreads;
        private int ClientServer_Server_ReceiverTimeout;
        private string ClientServer_Server_BackingDir = "";
        private string ClientServer_Server_Username = "";
        private string ClientServer_Server_Password = "";
        //General
        private int ClientServer_DiscoveryTimeout;
        private int ClientServer_CommandTimeout;
        private int ClientServer_ResultsTimeout;
        /// <summary>
        /// The constructor overrides the file's value with the user-folder template copy after
        /// loading, so the first save points the config at that copy.
        /// </summary>
        private string ClientServer_BAGMetadataTemplate = "";

        private bool m_bShowSetup = false;
        private bool m_bAdvancedSetup = false;
        /// <summary>
        /// The five surface flags and their map names are passed to CHRTDepthMapReader to choose
        /// which layers are imported.
        /// </summary>
        private bool m_DepthSurface = true;
        private bool m_VarianceSurface = true;
        private bool m_HypothsisStrengthSurface = false;
        private bool m_HypothsisCountSurface = false;
        private bool m_SoundingCountSurface = true;
        /// <summary>
        /// When true, writeCUBEScript adds the projection and BAG export lines before the plain
        /// depth dump.
        /// </summary>
        private bool m_GenerateBAGFile = false;

        //values to use for tbe display report in map
        //this could (should?) be collapsed into a single named type
        List<EVector3D> position = new List<EVector3D>();
        /// <summary>
        /// One color per entry in position; cellSize is appended only by importDepthResult1.
        /// </summary>
        List<System.Drawing.Color> positionColor = new List<Color>();
        List<double> cellSize = new List<double>();
        
        /// <summary>
        /// Created by importDepthResult; onTick copies its position list whenever that list's count
        /// changes.
        /// </summary>
        CHRTDepthMapReader reader;

        /// <summary>
        /// Each DirtyCheck is filled once per onTick with the values it watches, and isDirty
        /// reports whether they differ from what the previous tick added.
        /// </summary>
        DirtyCheck CommandLineUpdate = new DirtyCheck();
        DirtyCheck showLogWindow = new DirtyCheck();
        DirtyCheck formResize = new DirtyCheck();
        /// <summary>
        /// Cleared by Kill, and also at the start of makeCalculation.
        /// </summary>
        public bool isAlive = true;
        /// <summary>
        /// Set by importDepthResult; separate from m_bCloseForm, which is what onTick acts on.
        /// </summary>
        public bool _bCloseForm;
        DirtyCheck CUBEParameters = new DirtyCheck();
        DirtyCheck ReaderPositionList = new DirtyCheck();
        DirtyCheck CloseForm = new DirtyCheck();
        DirtyCheck GenerateBAGfile = new DirtyCheck();
        /// <summary>
        /// True only during the first onTick, when the DirtyChecks have no earlier values; several
        /// branches skip their action on that tick.
        /// </summary>
        bool firstTimeOnTick = true;
        #endregion

        /// <summary>
        /// Order matters: the config copy is loaded before anything is saved, the template and
        /// backing dir override loaded values, cell sizes come from the survey before the script is
        /// written, and saving comes last. With no survey the constructor returns early, leaving
        /// m_cubeScriptPath empty and the config copy unsaved.
        /// </summary>
        public CUBEClient(CHRTSurfaceGenerator mainForm, string datalist, string datafolder, int blockNumber, List<DBSurvey> surveysForResults) {
            // Registers for onTick right away; Kill removes the registration.
            GlobalSingleton.DataModel.addTimerTarget(this);

            m_datalist = datalist;
            m_datafolder = datafolder;
            _mainFormData = mainForm;

            // Needs at least one edit block; falls back to the data model's geodesy when the block
            // returns none.
            _Geodesy = mainForm.m_Editblocks[0].getGeodesy() ?? GlobalSingleton.DataModel.GetGeodesy();

            string date = DateTime.Now.ToString(TPUHelper.getCHRTDateTimeFormatString());
            // Both output names share the same timestamp prefix, e.g. "<date>_depth_full.txt" and
            // "<date>_depth_full.bag".
            m_DepthOutputPath = Path.Combine(TPUHelper.getCHRTOutputFolder(true), date + "_depth_full.txt");
            m_BAGOutputPath = Path.Combine(TPUHelper.getCHRTBAGFolder(true), date + "_depth_full.bag");
            //check the config file, avoid overwiting standard setup for clientserver.xml update on 30/08/2012
            string temp_setup = Path.Combine(TPUHelper.getCHRTSetupFolder(true), date + "clientserver.xml");

            // File.Copy without overwrite throws IOException if a file with this timestamped name
            // already exists.
            File.Copy(m_setupConfigFile, temp_setup);

            m_setupConfigFile = temp_setup;
            // The order of these four entries sets the combo indexes 0 to 3.
            disambiagtionList.Add("Prior");
            disambiagtionList.Add("Likelihood");
            disambiagtionList.Add("Posterior");
            disambiagtionList.Add("Predsurf");
            // This loads every engine parameter shown in the form, and picks the configured
            // method from the list above. loadXMLFile must run before saveXMLFile, or the save
            // would write the zero defaults back.
            loadXMLFile(m_setupConfigFile);

            // The template is copied into the setup folder only once; an existing user copy is
            // kept as it is.
            string bagMetadataTemplate = Path.Combine(TPUHelper.getCHRTInstallFolder(), "chrt_bag_metadata_template.xml");
            var outBagMetadataTemplate = Path.Combine(TPUHelper.getCHRTSetupFolder(true), "chrt_bag_metadata_template.xml");
            ClientServer_BAGMetadataTemplate = outBagMetadataTemplate;
            if (!File.Exists(outBagMetadataTemplate))
            {
                File.Copy(bagMetadataTemplate, outBagMetadataTemplate);
            }
            // Overrides the backing dir loaded from the file with the user temp folder; the save
            // at the end of the constructor writes it into the config copy.
            ClientServer_Server_BackingDir = TPUHelper.getCHRTTempFolder(true);

            //Set UTM Zone
            Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem alvetroRef = _Geodesy.GetAlvetroReferenceSystem();
            // Cast to int, so the zone stored is the integer part of the projection's zone.
            m_UTMZone = (int)alvetroRef.Projection.Zone;

            //Copy config data if it does not exist in user folder
            String configdataFolderMaster = TPUHelper.getCHRTInstallConfigdataFolder();
            String configdataFolder = TPUHelper.getCHRTConfigdataFolder(true);
            // Only an empty user folder is seeded. Each path is rebuilt by cutting the master
            // prefix, e.g. master M and file M\sub\f.xml become user U\sub\f.xml; directories are
            // created first so the file copies have a target.
            if(!Directory.EnumerateFileSystemEntries(configdataFolder).Any()){ //user folder is empty
                //Copy folder structure
                foreach (string dirPath in Directory.GetDirectories(configdataFolderMaster, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(configdataFolder + dirPath.Substring(configdataFolderMaster.Length));

                //Copy all files
                foreach (string newPath in Directory.GetFiles(configdataFolderMaster, "*.*", SearchOption.AllDirectories))
                    File.Copy(newPath, configdataFolder + newPath.Substring(configdataFolderMaster.Length));
            }

            // The commit range in the script covers blocks 1 through blockNumber.
            m_FromBlock = 1;
            m_ToBlock = blockNumber;

            m_ListOfSurveys = surveysForResults;

            // With a single survey there is nothing to choose and m_surveyIndex stays 0.
            if (m_ListOfSurveys.Count > 1) {
                
                // surv is read right after this call, so the lookup on the main thread must have
                // run by then; a null result leaves selected_name empty and index 0.
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate(){ surv = GlobalSingleton.DataModel.GetSurvey() as DBSurvey; }));
                
                string selected_name = "";

                if (surv != null)
                    selected_name = surv.GetLabel();

                // When several surveys share the selected label, the last match wins.
                for (int i = 0; i < m_ListOfSurveys.Count; i++) {
                    check_names.Add(m_ListOfSurveys[i].GetLabel());

                    if (selected_name == m_ListOfSurveys[i].GetLabel())
                        m_surveyIndex = i;
                }
            }

            int cellsize = 0;
            int mapsize = 0;

            // An empty survey list shows an error and ends construction here, so no script is
            // written and makeCalculation later reports the empty script path as missing.
            if(m_ListOfSurveys.Count > 0) {

                cellsize = m_ListOfSurveys[m_surveyIndex].tree.db.cellSize;
                mapsize = m_ListOfSurveys[m_surveyIndex].tree.db.m_mapInfo.mapsize;

            } else {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { Alvetro.Utils.EMessageBox.ShowError("No survey available. Please create a survey first. ", "Project error"); }));
                return;
            }

            // Example: cellsize 50 and mapsize 64 give a high-resolution cell size of 32 and a low
            // one of 0.5, written on the script's grid line.
            m_HighResolutionCellSize = cellsize * mapsize * 1e-2;
            m_LowResolutionCellSize = cellsize * 1.0e-2;

            //Write the CUBE script file
            writeCUBEScript(m_CUBEScriptfile);

            // The engine is pointed at this dated copy; chrtCommand opens it for editing and
            // onTick rewrites it when BAG settings or the data folder change.
            m_cubeScriptPath = TPUHelper.getCHRTScriptFolder(false) + "\\" + date + "startup.cmd";
            // Copies whatever the fixed-name script holds now, so writeCUBEScript above must have
            // run first.
            File.Copy(m_CUBEScriptfile, m_cubeScriptPath);

            // Make sure all files are up-to-date and written to disk
            saveXMLFile(m_setupConfigFile);

            // Auto-run starts the engine straight away, without waiting for the user to press OK.
            if (mainForm.m_bAutoRun && !mainForm.m_bRunCUBESettingsDialog) {
                makeCalculation();
            }
        }

        /// <summary>
        /// Runs from the polling task in Show once the form has closed, so it executes off the UI
        /// thread.
        /// </summary>
        public void Kill() {
            // Killing raises Exited, so CHRT_Exited still runs its import and cleanup for the
            // killed run.
            if (CUBEProcess != null) {
                CUBEProcess.Kill();
            }

            // Only undoes a log window that became visible during this session; one already
            // visible at Show stays open.
            if (!LogisVisible && GlobalSingleton.MF._LogWindow.Visible) {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._LogWindow); }));
            }

            // Stops onTick calls; the DirtyChecks get no further updates after this.
            GlobalSingleton.DataModel.removeTimerTarget(this);
            
            if (GlobalSingleton.glp != null)
                GlobalSingleton.glp.updateView();
            
            // Marks the client as finished for code that polls isAlive.
            isAlive = false;
        }

        /// <summary>
        /// Button handler for the "CHRT script" button; index 0 is its only button.
        /// </summary>
        public void chrtCommand(int num) {
            if (num == 0) {
                if (!File.Exists(m_cubeScriptPath)) {
                    GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { Alvetro.Utils.EMessageBox.ShowError("Unable to find file :\n" + m_cubeScriptPath, "File error"); }));
                    return;
                }

                // The script is converted to DOS line endings before it opens in the text editor.
                Alvetro.Utils.EUtil.Unix2Dos(m_cubeScriptPath);
                Alvetro.Utils.EUtil.StartTextEditor(m_cubeScriptPath, false, null);
            }
        }

        /// <summary>
        /// Index 0 opens the config copy in a text editor; index 1 reads it back into the fields,
        /// and onTick then saves them only if a value differs.
        /// </summary>
        public void reloadValues(int num) {
            switch (num) {
                case 0:
                    if (!File.Exists(m_setupConfigFile)) {
                        GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { Alvetro.Utils.EMessageBox.ShowError("Unable to find file :\n" + m_setupConfigFile, "File error"); }));
                        return;
                    }

                    //Changed line end to DOS endline
                    Alvetro.Utils.EUtil.Unix2Dos(m_setupConfigFile);
                    Alvetro.Utils.EUtil.StartTextEditor(m_setupConfigFile, false, null);
                    break;
                case 1:
                    // Parse errors in a hand-edited file surface here, since loadXMLFile does not
                    // catch them.
                    loadXMLFile(m_setupConfigFile);
                    break;
            }
        }

        /// <summary>
        /// Checks run on the calling thread and return early with a message box; the start itself
        /// runs on a worker task. No XML save happens here, so edits reach the engine only through
        /// onTick's save.
        /// </summary>
        public void makeCalculation() {
            // Check if the data folder exists
            if (!Directory.Exists(m_datafolder)) {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel( delegate(){ Alvetro.Utils.EMessageBox.ShowError("Unable to find folder :\n" + m_datafolder, "File error"); }));
                return;
            }

            if (!File.Exists(m_setupConfigFile)) {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { Alvetro.Utils.EMessageBox.ShowError("Unable to find file :\n" + m_setupConfigFile, "File error"); }));
                return;
            }

            if (!File.Exists(m_cubeScriptPath)) {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { Alvetro.Utils.EMessageBox.ShowError("Unable to find file :\n" + m_cubeScriptPath, "File error"); }));
                return;
            }

            // Cleared before the worker starts; it is not set back to true on any path.
            isAlive = false;

            // Polls every 50 ms until the main form sets _bReadyToRunCHRT, with no timeout.
            Task.Run(() => {
                while (!_mainFormData._bReadyToRunCHRT)
                    System.Threading.Thread.Sleep(50);
            
            string exepath = TPUHelper.getCHRTSGEngineClientExe();
            // Example: --local --config-file "<setup copy>" --source "<dated script>"; the quotes
            // keep paths with spaces as one argument.
            string arguments = "--local --config-file" + " \"" + m_setupConfigFile + "\"" + " --source \"" + m_cubeScriptPath + "\"";

            // A running engine is not replaced silently; the user is asked first.
            if (CUBEProcess != null) {
                int opt = 0;
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { opt = Alvetro.Utils.EMessageBox.Show("Running CHRT must be shut down", "Terminate CHRT", "Terminate|OK", Alvetro.Utils.MessageIcon.Exclamation, null); }));
                
                // opt starts at 0, so the kill and restart happen when the dialog returns 0, its
                // first button.
                if (opt == 0) {
                    // Unhooking Exited first keeps CHRT_Exited from importing and cleaning up for
                    // the run being killed here.
                    CUBEProcess.Exited -= new EventHandler(CHRT_Exited);
                    CUBEProcess.Kill();
                    StartCHRTProcess(exepath, arguments);
                }
            } else {
                StartCHRTProcess(exepath, arguments);
            }
            });
        }

        /// <summary>
        /// Shared by makeCalculation and runCommand. Output goes to OutputValues, the exit goes to
        /// CHRT_Exited, and any stderr line containing "error", "ERROR" or "Error" kills the
        /// process, which also ends in CHRT_Exited.
        /// </summary>
        private void StartCHRTProcess(string exepath, string arguments) {
            GlobalSingleton.LogMessage("CHRT process started: " + arguments);

            CUBEProcess = new EProcess();

            CUBEProcess.StartInfo.FileName = exepath;
            CUBEProcess.StartInfo.WorkingDirectory = TPUHelper.getCHRTInstallFolder();
            CUBEProcess.StartInfo.Arguments = arguments;
            // Redirection requires UseShellExecute false; CreateNoWindow hides the console of the
            // engine client.
            CUBEProcess.StartInfo.UseShellExecute = false;
            CUBEProcess.StartInfo.RedirectStandardOutput = true;
            CUBEProcess.StartInfo.RedirectStandardInput = true;
            CUBEProcess.StartInfo.RedirectStandardError = true;
            CUBEProcess.StartInfo.CreateNoWindow = true;
            // Path.PathSeparator is the path-list separator, so only trailing characters of that
            // kind are removed from the folder path.
            string binfolder = @TPUHelper.getCHRTConfigdataFolder(true).TrimEnd(Path.PathSeparator);
            // The engine gets BAG_HOME pointing at the user configdata folder seeded in the
            // constructor.
            CUBEProcess.StartInfo.EnvironmentVariables["BAG_HOME"] = binfolder;

            // Exited is raised only when this is true.
            CUBEProcess.EnableRaisingEvents = true;
            CUBEProcess.Exited += new EventHandler(CHRT_Exited); //Displayed in another function

            CUBEProcess.OutputDataReceived +=
            new DataReceivedEventHandler(
                delegate(object s, DataReceivedEventArgs e) {
                    // A null e.Data marks the end of the stream; it is added too and appears as an
                    // empty line in the log file.
                    lock (OutputValues) {
                        OutputValues.Add(e.Data);
                    }
                });

            CUBEProcess.ErrorDataReceived +=
                new DataReceivedEventHandler(
                    delegate(object s, DataReceivedEventArgs e) {
                        lock (OutputValues) {
                            if (e.Data != null) {
                                OutputValues.Add(e.Data);
                                
                                GlobalSingleton.LogMessage(e.Data);
                                // The match is case-sensitive apart from these three spellings, so
                                // e.g. "eRRor" does not stop the run; any match kills the process
                                // right away.
                                if ((e.Data.Contains("error")) || (e.Data.Contains("ERROR")) || (e.Data.Contains("Error"))) {
                                    if (!CUBEProcess.HasExited)
                                        CUBEProcess.Kill();
                                }
                            }
                        }
                    });

            // Handlers are attached before Start so no early output or exit is missed.
            CUBEProcess.Start();

            //start the messaging from the process
            CUBEProcess.BeginErrorReadLine();
            // Asynchronous reading of both streams can only begin after Start.
            CUBEProcess.BeginOutputReadLine();
        }

        /// <summary>
        /// Runs on a thread-pool thread when the engine exits. It reports non-zero exit codes,
        /// writes the log, imports the depth dump, deletes files in the data and output folders and
        /// subdirectories of the temp folder, then flags the form for closing.
        /// </summary>
        void CHRT_Exited(object sender, EventArgs e) {
            if (CUBEProcess != null) {
                // One specific exit code gets a graphics-card hint, any other non-zero code a
                // generic error, and exit code 0 shows nothing.
                if (CUBEProcess.ExitCode == -1073741819) {
                    GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { EMessageBox.Show("CHRT process error could be graphic card related, try switching to another graphics card if possible", "CHRT error", MessageIcon.Error, false); }));
                } else if (CUBEProcess.ExitCode != 0) {
                    GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { EMessageBox.Show("CHRT process exited with an unknown error", "CHRT error", MessageIcon.Error, false); }));
                }

                // Write the log file
                StreamWriter sw = EFile.writeFile(Path.Combine(TPUHelper.getCHRTLOGFolder(true), startDate.ToString(TPUHelper.getCHRTDateTimeFormatString()) + ".txt"));

                // Copies the collected output into the log file, named by startDate in the CHRT
                // log folder.
                lock (OutputValues) {
                    foreach (string s in OutputValues) {
                        sw.WriteLine(s);
                    }
                }

                // Waits for the redirected streams to finish, then frees the process handle before
                // the writer is closed.
                CUBEProcess.WaitForExit();
                CUBEProcess.Close();
                sw.Close();
            }

            (sender as Process)?.Close();
            // Clearing the field lets the next makeCalculation or runCommand start a new process
            // without asking.
            CUBEProcess = null;

            // The import runs before the folders below are emptied.
            importDepthResult(m_DepthOutputPath);

            // Files are deleted only when they can be opened for reading; locked files are left in
            // place.
            DirectoryInfo files_in_temp = new DirectoryInfo(CHRTSurfaceGenerator.getDataFolder());
            FileInfo[] files = files_in_temp.GetFiles();
            foreach (FileInfo file in files) {
                if (isFileAccessible(file.FullName))
                    file.Delete();
            }

            DirectoryInfo d = new DirectoryInfo(CHRTSurfaceGenerator.getOutputFolder());
            FileInfo[] out_files = d.GetFiles();

            foreach (FileInfo file in out_files) {
                if (isFileAccessible(file.FullName))
                    file.Delete();
            }

            // Subdirectories are removed recursively; a failure is logged on the main thread and
            // the loop goes on with the next one.
            DirectoryInfo filesintemp = new DirectoryInfo(CHRTSurfaceGenerator.getTempFolder());
            DirectoryInfo[] filediretory = filesintemp.GetDirectories();

            foreach (DirectoryInfo dir in filediretory) {
                try {
                    dir.Delete(true);
                } catch (Exception exception) {
                    string msg = exception.ToString();
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(delegate() { GlobalSingleton.LogError("Could not delete directory: " + dir.FullName + " with this message: " + msg); }));
                }
            }

            // onTick sees this on its next call and closes the form.
            m_bCloseForm = true;
        }

        /// <summary>
        /// Opens and closes the file at once; returns false only on IOException, such as a file
        /// held by another process, and other exceptions propagate.
        /// </summary>
        private bool isFileAccessible(string fn) {
            try {
                using (File.OpenRead(fn)) {
                }
                return true;
            } catch (IOException) {
                return false;
            }
        }

        /// <summary>
        /// Remembers log window visibility, opens the form, and starts a task that waits for the
        /// form to close and then calls Kill.
        /// </summary>
        public void Show() {
            LogisVisible = GlobalSingleton.MF._LogWindow.Visible;

            f = new AutoForm(this, "CHRT Client", 800, false, null, null, 600);

            f.Icon = (Icon)Resources.bulletListIcon;
            f.Height = 800;

            bool cancelClicked = false;

            // Closing the form by any means sets this flag, including OK, cancel and the close
            // from onTick.
            f.FormClosed += delegate(object s, FormClosedEventArgs e) { cancelClicked = true; };

            // OK starts the calculation; cancel only asks the main form to close.
            f.Show(GlobalSingleton.MF, new AutoForm.OnClick_del(delegate(AutoForm.Host o) { mainThreadEndMethodOK(o); }), new AutoForm.OnClick_del(delegate(AutoForm.Host o) { mainThreadEndMethodCancel(o); }));

            // Polls every 100 ms; Kill runs once on this worker thread.
            Task.Run(() => {
                while (!cancelClicked)
                    System.Threading.Thread.Sleep(100);
                Kill();
            });
        }

        /// <summary>
        /// OK handler; runs the same checks and start as auto-run.
        /// </summary>
        private void mainThreadEndMethodOK(object args) {
            makeCalculation();
        }

        /// <summary>
        /// Cancel handler; only sets the main form's close flag, leaving any running process alone.
        /// </summary>
        private void mainThreadEndMethodCancel(object args) {
            _mainFormData._closeForm = true;
        }

        /// <summary>
        /// Reads the first CubeGrid, SuperGrid, MemoryManagement and ClientServer element in
        /// document order (each loop ends with break). Values are read from the first attribute of
        /// each named child, numbers with the invariant culture. A missing child or an unparsable
        /// number throws to the caller, and true is returned only when all reads succeed.
        /// </summary>
        public bool loadXMLFile(string path) {
            XDocument xml = XDocument.Load(path);

            // MemoryManagement has its own CubeGrid child, so this takes whichever CubeGrid comes
            // first in the file; the same holds for SuperGrid below.
            IEnumerable<XElement> CubeGrid = xml.Descendants("CubeGrid");
            foreach (XElement element in CubeGrid) {
                // InvariantCulture makes "0.5" parse the same on every system locale.
                CubeGrid_QueueLength = int.Parse(element.Element("QueueLength").FirstAttribute.Value, CultureInfo.InvariantCulture);

                // These inner loops have no break, so if a section repeats, the last one read
                // wins.
                IEnumerable<XElement> Scattering = element.DescendantsAndSelf("Scattering");
                foreach (XElement ele in Scattering) {
                    CubeGrid_Scattering_DistanceExponent = double.Parse(ele.Element("DistanceExponent").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    CubeGrid_Scattering_UncertExpansion = double.Parse(ele.Element("UncertExpansion").FirstAttribute.Value, CultureInfo.InvariantCulture);
                }

                IEnumerable<XElement> DynamicLinearModel = element.DescendantsAndSelf("DynamicLinearModel");
                foreach (XElement ele in DynamicLinearModel) {
                    CubeGrid_DynamicLinearModel_OutlierOffset = double.Parse(ele.Element("OutlierOffset").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    CubeGrid_DynamicLinearModel_BayesFactorThreshold = double.Parse(ele.Element("BayesFactorThreshold").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    CubeGrid_DynamicLinearModel_MonitorRunlength = int.Parse(ele.Element("MonitorRunlength").FirstAttribute.Value, CultureInfo.InvariantCulture);
                }

                IEnumerable<XElement> Disambiguation = element.DescendantsAndSelf("Disambiguation");
                foreach (XElement ele in Disambiguation) {
                    // The method text is kept as read, and the combo index disambiguation_method
                    // is derived from it when it names a list entry. The save writes the combo
                    // choice, so the file's method is kept unless the user picks another.
                    CubeGrid_Disambiguation_Method = ele.Element("Method").FirstAttribute.Value;
                    int methodIndex = disambiagtionList.FindIndex(m => string.Equals(m, CubeGrid_Disambiguation_Method, StringComparison.OrdinalIgnoreCase));
                    // A method that matches no entry leaves the index unchanged, 0 on the first
                    // load, so a later save writes that entry, e.g. "prior".
                    if (methodIndex >= 0)
                        disambiguation_method = methodIndex;
                    CubeGrid_Disambiguation_MinContext = int.Parse(ele.Element("MinContext").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    CubeGrid_Disambiguation_MaxContext = int.Parse(ele.Element("MaxContext").FirstAttribute.Value, CultureInfo.InvariantCulture);
                }

                IEnumerable<XElement> Blunders = element.DescendantsAndSelf("Blunders");
                foreach (XElement ele in Blunders) {
                    CubeGrid_Blunders_Fixed = int.Parse(ele.Element("Fixed").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    CubeGrid_Blunders_UncertaintyScale = int.Parse(ele.Element("UncertaintyScale").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    CubeGrid_Blunders_DepthScale = double.Parse(ele.Element("DepthScale").FirstAttribute.Value, CultureInfo.InvariantCulture);
                }

                // Only the first CubeGrid element is processed.
                break;
            }

            IEnumerable<XElement> SuperGrid = xml.Descendants("SuperGrid");
            foreach (XElement element in SuperGrid) {
                SuperGrid_PositionCoverageFactor = double.Parse(element.Element("PositionCoverageFactor").FirstAttribute.Value, CultureInfo.InvariantCulture);
                SuperGrid_MinSamples = int.Parse(element.Element("MinSamples").FirstAttribute.Value, CultureInfo.InvariantCulture);
                SuperGrid_SampleNoiseFactor = double.Parse(element.Element("SampleNoiseFactor").FirstAttribute.Value, CultureInfo.InvariantCulture);
                SuperGrid_EigenvalueScale = double.Parse(element.Element("EigenvalueScale").FirstAttribute.Value, CultureInfo.InvariantCulture);
                SuperGrid_AreaBlendPoint = int.Parse(element.Element("AreaBlendPoint").FirstAttribute.Value, CultureInfo.InvariantCulture);
                SuperGrid_AreaBlendWidth = int.Parse(element.Element("AreaBlendWidth").FirstAttribute.Value, CultureInfo.InvariantCulture);
                break;
            }

            IEnumerable<XElement> MemoryManagement = xml.Descendants("MemoryManagement");
            foreach (XElement element in MemoryManagement) {
                IEnumerable<XElement> Global = element.DescendantsAndSelf("Global");
                foreach (XElement ele in Global) {
                    MemoryManagement_Global_VMReserveFraction = double.Parse(ele.Element("VMReserveFraction").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    MemoryManagement_Global_StatisticsWindow = int.Parse(ele.Element("StatisticsWindow").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    MemoryManagement_Global_DefaultQuantum = int.Parse(ele.Element("DefaultQuantum").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    MemoryManagement_Global_DefaultPreallocation = int.Parse(ele.Element("DefaultPreallocation").FirstAttribute.Value, CultureInfo.InvariantCulture);
                }
                
                // These nested SuperGrid and CubeGrid elements hold the memory quantums, separate
                // from the top-level sections read above.
                IEnumerable<XElement> SuperGrids = element.DescendantsAndSelf("SuperGrid");
                foreach (XElement ele in SuperGrids) {
                    MemoryManagement_SuperGrid_Quantum = int.Parse(ele.Element("Quantum").FirstAttribute.Value, CultureInfo.InvariantCulture);
                }

                IEnumerable<XElement> CubeGrids = element.DescendantsAndSelf("CubeGrid");
                foreach (XElement ele in CubeGrids) {
                    MemoryManagement_CubeGrid_Quantum = int.Parse(ele.Element("Quantum").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    MemoryManagement_CubeGrid_FileBits = int.Parse(ele.Element("FileBits").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    MemoryManagement_CubeGrid_HypothesisSafetyFactor = double.Parse(ele.Element("HypothesisSafetyFactor").FirstAttribute.Value, CultureInfo.InvariantCulture);
                }

                break;
            }

            // Port values are kept as strings; thread counts and timeouts are parsed as ints.
            IEnumerable<XElement> ClientServer = xml.Descendants("ClientServer");
            foreach (XElement element in ClientServer) {
                IEnumerable<XElement> Client = element.DescendantsAndSelf("Client");
                foreach (XElement ele in Client) {
                    ClientServer_Client_CommandPort = ele.Element("CommandPort").FirstAttribute.Value;
                    ClientServer_Client_ResultPort = ele.Element("ResultPort").FirstAttribute.Value;
                    ClientServer_Client_DiscoveryPort = ele.Element("DiscoveryPort").FirstAttribute.Value;
                    ClientServer_Client_AlertThreads = int.Parse(ele.Element("AlertThreads").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    ClientServer_Client_ReceiverTimeout = int.Parse(ele.Element("ReceiverTimeout").FirstAttribute.Value, CultureInfo.InvariantCulture);
                }

                IEnumerable<XElement> Server = element.DescendantsAndSelf("Server");
                foreach (XElement ele in Server) {
                    ClientServer_Server_CommandPort = ele.Element("CommandPort").FirstAttribute.Value;
                    ClientServer_Server_ResultPort = ele.Element("ResultPort").FirstAttribute.Value;
                    ClientServer_Server_DiscoveryPort = ele.Element("DiscoveryPort").FirstAttribute.Value;
                    ClientServer_Server_ExecThreads = int.Parse(ele.Element("ExecThreads").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    ClientServer_Server_ReceiverTimeout = int.Parse(ele.Element("ReceiverTimeout").FirstAttribute.Value, CultureInfo.InvariantCulture);
                    ClientServer_Server_BackingDir = ele.Element("BackingDir").FirstAttribute.Value;
                    ClientServer_Server_Username = ele.Element("Username").FirstAttribute.Value;
                    ClientServer_Server_Password = ele.Element("Password").FirstAttribute.Value;
                }

                // These four timeout and template values sit directly under ClientServer, not
                // under Client or Server.
                ClientServer_DiscoveryTimeout = int.Parse(element.Element("DiscoveryTimeout").FirstAttribute.Value, CultureInfo.InvariantCulture);
                ClientServer_CommandTimeout = int.Parse(element.Element("CommandTimeout").FirstAttribute.Value, CultureInfo.InvariantCulture);
                ClientServer_ResultsTimeout = int.Parse(element.Element("ResultsTimeout").FirstAttribute.Value, CultureInfo.InvariantCulture);
                ClientServer_BAGMetadataTemplate = element.Element("BAGMetadataTemplate").FirstAttribute.Value;
                break;
            }

            return true;
        }

        /// <summary>
        /// Reloads the file and overwrites only the first-attribute values of the same elements
        /// loadXMLFile reads, so the rest of the file is kept. It must follow a load, or the zero
        /// defaults of unread fields are written. A save error is logged, not thrown, and the
        /// result is true in every case.
        /// </summary>
        public bool saveXMLFile(string path) {
            XDocument xml = XDocument.Load(path);

            IEnumerable<XElement> CubeGrid = xml.Descendants("CubeGrid");
            foreach (XElement element in CubeGrid) {
                // XAttribute.SetValue formats numbers culture-invariantly, matching the invariant
                // parsing in loadXMLFile.
                element.Element("QueueLength").FirstAttribute.SetValue(CubeGrid_QueueLength);

                IEnumerable<XElement> Scattering = element.DescendantsAndSelf("Scattering");
                foreach (XElement ele in Scattering) {
                    ele.Element("DistanceExponent").FirstAttribute.SetValue(CubeGrid_Scattering_DistanceExponent);
                    ele.Element("UncertExpansion").FirstAttribute.SetValue(CubeGrid_Scattering_UncertExpansion);
                }

                IEnumerable<XElement> DynamicLinearModel = element.DescendantsAndSelf("DynamicLinearModel");
                foreach (XElement ele in DynamicLinearModel) {
                    ele.Element("OutlierOffset").FirstAttribute.SetValue(CubeGrid_DynamicLinearModel_OutlierOffset);
                    ele.Element("BayesFactorThreshold").FirstAttribute.SetValue(CubeGrid_DynamicLinearModel_BayesFactorThreshold);
                    ele.Element("MonitorRunlength").FirstAttribute.SetValue(CubeGrid_DynamicLinearModel_MonitorRunlength);
                }

                IEnumerable<XElement> Disambiguation = element.DescendantsAndSelf("Disambiguation");
                foreach (XElement ele in Disambiguation) {
                    // Writes the combo choice in lower case, e.g. index 2 writes "posterior"; the
                    // stored method text is not used.
                    ele.Element("Method").FirstAttribute.SetValue(disambiagtionList[disambiguation_method].ToLower());
                    ele.Element("MinContext").FirstAttribute.SetValue(CubeGrid_Disambiguation_MinContext);
                    ele.Element("MaxContext").FirstAttribute.SetValue(CubeGrid_Disambiguation_MaxContext);
                }

                IEnumerable<XElement> Blunders = element.DescendantsAndSelf("Blunders");
                foreach (XElement ele in Blunders) {
                    ele.Element("Fixed").FirstAttribute.SetValue(CubeGrid_Blunders_Fixed);
                    ele.Element("UncertaintyScale").FirstAttribute.SetValue(CubeGrid_Blunders_UncertaintyScale);
                    ele.Element("DepthScale").FirstAttribute.SetValue(CubeGrid_Blunders_DepthScale);
                }

                break;
            }

            IEnumerable<XElement> SuperGrid = xml.Descendants("SuperGrid");
            foreach (XElement element in SuperGrid) {
                element.Element("PositionCoverageFactor").FirstAttribute.SetValue(SuperGrid_PositionCoverageFactor);
                element.Element("MinSamples").FirstAttribute.SetValue(SuperGrid_MinSamples);
                element.Element("SampleNoiseFactor").FirstAttribute.SetValue(SuperGrid_SampleNoiseFactor);
                element.Element("EigenvalueScale").FirstAttribute.SetValue(SuperGrid_EigenvalueScale);
                element.Element("AreaBlendPoint").FirstAttribute.SetValue(SuperGrid_AreaBlendPoint);
                element.Element("AreaBlendWidth").FirstAttribute.SetValue(SuperGrid_AreaBlendWidth);
                break;
            }

            IEnumerable<XElement> MemoryManagement = xml.Descendants("MemoryManagement");
            foreach (XElement element in MemoryManagement) {
                IEnumerable<XElement> Global = element.DescendantsAndSelf("Global");
                foreach (XElement ele in Global) {
                    ele.Element("VMReserveFraction").FirstAttribute.SetValue(MemoryManagement_Global_VMReserveFraction);
                    ele.Element("StatisticsWindow").FirstAttribute.SetValue(MemoryManagement_Global_StatisticsWindow);
                    ele.Element("DefaultQuantum").FirstAttribute.SetValue(MemoryManagement_Global_DefaultQuantum);
                    ele.Element("DefaultPreallocation").FirstAttribute.SetValue(MemoryManagement_Global_DefaultPreallocation);
                }
                
                IEnumerable<XElement> SuperGrids = element.DescendantsAndSelf("SuperGrid");
                foreach (XElement ele in SuperGrids) {
                    ele.Element("Quantum").FirstAttribute.SetValue(MemoryManagement_SuperGrid_Quantum);
                }

                IEnumerable<XElement> CubeGrids = element.DescendantsAndSelf("CubeGrid");
                foreach (XElement ele in CubeGrids) {
                    ele.Element("Quantum").FirstAttribute.SetValue(MemoryManagement_CubeGrid_Quantum);
                    ele.Element("FileBits").FirstAttribute.SetValue(MemoryManagement_CubeGrid_FileBits);
                    ele.Element("HypothesisSafetyFactor").FirstAttribute.SetValue(MemoryManagement_CubeGrid_HypothesisSafetyFactor);
                }

                break;
            }

            IEnumerable<XElement> ClientServer = xml.Descendants("ClientServer");
            foreach (XElement element in ClientServer) {
                IEnumerable<XElement> Client = element.DescendantsAndSelf("Client");
                foreach (XElement ele in Client) {
                    ele.Element("CommandPort").FirstAttribute.SetValue(ClientServer_Client_CommandPort);
                    ele.Element("ResultPort").FirstAttribute.SetValue(ClientServer_Client_ResultPort);
                    ele.Element("DiscoveryPort").FirstAttribute.SetValue(ClientServer_Client_DiscoveryPort);
                    ele.Element("AlertThreads").FirstAttribute.SetValue(ClientServer_Client_AlertThreads);
                    ele.Element("ReceiverTimeout").FirstAttribute.SetValue(ClientServer_Client_ReceiverTimeout);
                }

                IEnumerable<XElement> Server = element.DescendantsAndSelf("Server");
                foreach (XElement ele in Server) {
                    ele.Element("CommandPort").FirstAttribute.SetValue(ClientServer_Server_CommandPort);
                    ele.Element("ResultPort").FirstAttribute.SetValue(ClientServer_Server_ResultPort);
                    ele.Element("DiscoveryPort").FirstAttribute.SetValue(ClientServer_Server_DiscoveryPort);
                    ele.Element("ExecThreads").FirstAttribute.SetValue(ClientServer_Server_ExecThreads);
                    ele.Element("ReceiverTimeout").FirstAttribute.SetValue(ClientServer_Server_ReceiverTimeout);
                    ele.Element("BackingDir").FirstAttribute.SetValue(ClientServer_Server_BackingDir);
                    ele.Element("Username").FirstAttribute.SetValue(ClientServer_Server_Username);
                    ele.Element("Password").FirstAttribute.SetValue(ClientServer_Server_Password);
                }

                element.Element("DiscoveryTimeout").FirstAttribute.SetValue(ClientServer_DiscoveryTimeout);
                element.Element("CommandTimeout").FirstAttribute.SetValue(ClientServer_CommandTimeout);
                element.Element("ResultsTimeout").FirstAttribute.SetValue(ClientServer_ResultsTimeout);
                element.Element("BAGMetadataTemplate").FirstAttribute.SetValue(ClientServer_BAGMetadataTemplate);
                break;
            }

            // Any save exception is logged to the crash log and then ignored.
            try {
                xml.Save(path);
            } catch (Exception exc) {
                ECrashLog.sLogMessage("CHRT XML saveback error: " + exc.Message);
            }
            return true;
        }

        /// <summary>
        /// Writes the engine command script: inventory setup, grid definition, two commits around a
        /// refine, an optional BAG export and the depth dump. Returns false without writing for an
        /// empty path or a missing directory, and also when an IOException occurs.
        /// </summary>
        public bool writeCUBEScript(string scriptPath) {
            var isSuccessful = true;
            if (scriptPath.Length == 0) { return false; }
            if (!Directory.Exists(Path.GetDirectoryName(scriptPath))) { return false; }

            try {
                StreamWriter file1 = new StreamWriter (scriptPath);

                file1.WriteLine("inventory");
                file1.WriteLine("attach 1");
                file1.WriteLine("filelist " + m_datalist);
                file1.WriteLine("set basedir " + m_datafolder);
                // Example: "grid Grid_<date> 16 0.25"; invariant formatting keeps a dot as the
                // decimal mark.
                file1.WriteLine("grid " + m_gridName + " " + m_HighResolutionCellSize.ToString(CultureInfo.InvariantCulture) + " " + m_LowResolutionCellSize.ToString(CultureInfo.InvariantCulture));
                // With blockNumber 3 this writes "commit 1 3".
                file1.WriteLine(string.Format("commit {0} {1}", m_FromBlock, m_ToBlock));
                file1.WriteLine(string.Format("refine {0}", m_RefinementNumber));
                // The file list is given a second time for the rendezvous commit that follows the
                // refine.
                file1.WriteLine("filelist " + m_datalist);
                file1.WriteLine(string.Format("commit {0} {1} rendezvous", m_FromBlock, m_ToBlock));
                file1.WriteLine("set bbox current");
                
                // Projection and BAG export come before the plain dump, so the BAG file and the
                // text dump are both produced when the flag is set.
                if (m_GenerateBAGFile) {
                    file1.WriteLine(String.Format("set projection utm {0}", m_UTMZone));
                    file1.WriteLine("get depth full bag " + m_BAGOutputPath);
                }
                // The text dump is always written; its path is the one CHRT_Exited imports.
                file1.WriteLine("get depth full " + m_DepthOutputPath);
                file1.WriteLine("drop");
                file1.WriteLine("detach");
                file1.WriteLine("exit");

                file1.Close();
            } catch (IOException e) {
                isSuccessful = false;
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { Alvetro.Utils.EMessageBox.ShowError(e.Message, "Read error"); }));
            }
            return isSuccessful;
        }

        /// <summary>
        /// Builds the form from the fields by ref, so edits go straight into the fields that onTick
        /// watches. Each validation argument is null when the value is valid and an error text
        /// otherwise, computed from the value at build time.
        /// </summary>
        public void ExposeGui(Handler v) {
            v.Section("Selection of CHRT surfaces");
            v.Check("Depth ", ref m_DepthSurface, false, true);
            v.String("Depth map name: ", ref m_sDepthMapName, null, false, null, true);

            v.Check("Variance ", ref m_VarianceSurface, false, true);
            v.String("Variance map name: ", ref m_sVarianceMapName, null, false, null, true);

            v.Check("Count", ref m_SoundingCountSurface, false, true );
            v.String("Count map name: ", ref m_sSoundingCountMapName, null, false, null, true);

            v.Check("Hypothsis strength ", ref m_HypothsisStrengthSurface, false, true);
            v.String("Hypothsis strength map name: ", ref m_sHypothsisStrengthName, null, false, null, true);

            v.Check("Hypothsis count ", ref m_HypothsisCountSurface, false, true);
            v.String("Hypothsis count map name: ", ref m_sHypothsisCountName, null, false, null, true);

            v.Section("CHRT commands");
            // The button's index goes to chrtCommand, which opens the script when it gets 0.
            v.Buttons("", new string[] { "CHRT script" }, chrtCommand, null, true);
            
            v.Section("Cube Grid");
            v.Double("Distance Exponent", ref CubeGrid_Scattering_DistanceExponent, "", 1, (CubeGrid_Scattering_DistanceExponent > 0.0) ? null: "Value must be > 0");
            v.Double("Uncertainty Expansion", ref CubeGrid_Scattering_UncertExpansion, "", 1, (CubeGrid_Scattering_UncertExpansion > 0.0) ? null : "Value must be > 0");
            // The combo stores an index into disambiagtionList, not the method text.
            v.Combo("Disambiguation method", ref disambiguation_method, disambiagtionList);
            v.Int("Minimum Context", ref CubeGrid_Disambiguation_MinContext, "m", 1, (CubeGrid_Disambiguation_MinContext > 0) ? null : "Value must be > 0");
            v.Int("Maximum Context", ref CubeGrid_Disambiguation_MaxContext, "m", 1, (CubeGrid_Disambiguation_MaxContext > 0) ? null : "Value must be > 0");

            v.Section("Super Grid");
            v.Double("Position Coverage Factor", ref SuperGrid_PositionCoverageFactor, "", 1, (SuperGrid_PositionCoverageFactor > 0.0) ? null : "Value must be > 0");
            v.Int("Minimum Sample nr. ", ref SuperGrid_MinSamples, "", 1, (SuperGrid_MinSamples > 0) ? null : "Value must be > 0");
            v.Double("Sample Noise Factor ", ref SuperGrid_SampleNoiseFactor, "", 1, (SuperGrid_SampleNoiseFactor >= 0.0) ? null : "Value must be > 0");

            v.Section("BAG output");
            // The BAG fields below appear only while the box is ticked; changing them makes onTick
            // rewrite the script.
            v.Check("Create BAG file ", ref m_GenerateBAGFile, true, true);
            if (m_GenerateBAGFile) {
                v.Int("UTM zone", ref m_UTMZone, "", 1, (m_UTMZone > 0) ? null : "Value must be > 0");
                v.String("BAG output path: ", ref m_BAGOutputPath, null, true, null, true);
            }

            v.Section("Advanced Setup");

            // The log check box is offered only when the log window was hidden at Show.
            if (!LogisVisible)
                v.Check("Show log window", ref ShowLog, false, true);

            // The check box disappears once ticked, so the advanced block stays visible for the
            // rest of this form's life.
            if (!m_bAdvancedSetup)
                v.Check("Show advanced settings", ref m_bAdvancedSetup, true, true);

            if (m_bAdvancedSetup) {
                v.Double("Dynamic Linear Model Outlier Offset", ref CubeGrid_DynamicLinearModel_OutlierOffset, "", 1, (CubeGrid_DynamicLinearModel_OutlierOffset > 0.0) ? null : "Value must be > 0");
                v.Double("Dynamic Linear Model Bayes Factor Threshold", ref CubeGrid_DynamicLinearModel_BayesFactorThreshold, "", 1, (CubeGrid_DynamicLinearModel_BayesFactorThreshold > 0.0) ? null : "Value must be > 0");
                v.Int("Dynamic Linear Model Monitor Runlength", ref CubeGrid_DynamicLinearModel_MonitorRunlength, "", 1, (CubeGrid_DynamicLinearModel_MonitorRunlength > 0) ? null : "Value must be > 0");
                v.Int("Blunders Fixed", ref CubeGrid_Blunders_Fixed, "m", 1, (CubeGrid_Blunders_Fixed > 0) ? null : "Value must be > 0");
                v.Int("Blunders Uncertainty Scale ", ref CubeGrid_Blunders_UncertaintyScale, "", 1, (CubeGrid_Blunders_UncertaintyScale > 0) ? null : "Value must be > 0");
                v.Double("Blunders Depth Scale ", ref CubeGrid_Blunders_DepthScale, "", 1, (CubeGrid_Blunders_DepthScale > 0.0) ? null : "Value must be > 0");
                v.Double("Super Grid Eigenvalue Scale", ref SuperGrid_EigenvalueScale, "", 1, (SuperGrid_EigenvalueScale > 0.0) ? null : "Value must be > 0");
                v.Int("Super Grid Area Blend Point ", ref SuperGrid_AreaBlendPoint, "", 1, (SuperGrid_AreaBlendPoint > 0) ? null : "Value must be > 0");
                v.Int("Super Grid Area Blend Width ", ref SuperGrid_AreaBlendWidth, "", 1, (SuperGrid_AreaBlendWidth > 0) ? null : "Value must be > 0");
                v.File("BAG Metadata Template ", ref ClientServer_BAGMetadataTemplate, null, true);
                v.Folder("Backing Directory", ref ClientServer_Server_BackingDir);
                v.Folder("Data folder", ref m_datafolder);
            }
        }

        /// <summary>
        /// Hands the dump and the chosen layers to CHRTDepthMapReader; onTick picks up the reader's
        /// position list afterwards.
        /// </summary>
        public void importDepthResult(string outPut_DepthDump) {
            double cellsize = 0;
            double mapsize = 0;
            
            // With no surveys, 0 is passed for both sizes.
            if (m_ListOfSurveys.Count > 0) {
                cellsize = m_ListOfSurveys[m_surveyIndex].tree.db.cellSize;
                mapsize = m_ListOfSurveys[m_surveyIndex].tree.db.m_mapInfo.mapsize;
            }

            reader = new CHRTDepthMapReader(
                outPut_DepthDump,
                m_LowResolutionCellSize,
                m_HighResolutionCellSize,
                (int)mapsize,
                (int)cellsize,
                m_DepthSurface,
                m_VarianceSurface,
                m_HypothsisCountSurface,
                m_HypothsisStrengthSurface,
                m_SoundingCountSurface,
                m_ListOfSurveys,
                m_sDepthMapName,
                m_sVarianceMapName,
                m_sHypothsisCountName,
                m_sHypothsisStrengthName,
                m_sSoundingCountMapName);

            // Sets _bCloseForm, which onTick does not watch.
            _bCloseForm = true;
        }

        /// <summary>
        /// Parses a space-separated dump into 64 x 64 tiles and display points, then builds a
        /// surface from the tiles. Each line needs six numbers, and column 6 from the third line
        /// on. The first line's columns 2 and 3, times 100, give the map shift. A line whose column
        /// 6 is 0 starts a tile; the lines after it fill the tile.
        /// </summary>
        public void importDepthResult1(string outPut_DepthDump) {
            string mapfn;
            string name;
            int i = 0;
            int z = 0;
            string line;
            StreamReader file = new StreamReader(outPut_DepthDump);
            double mapshift_x = 0;
            double mapshift_y = 0;
            bool start = true;
            bool first = true;
            double highRes=0;

            EVector3D position_mapInfo = new EVector3D();

            List<MapLevel32> mapList = new List<MapLevel32>();
            
            MapLevel32 m1 = new MapLevel32();

            // Sized again for each tile from that tile's header.
            double[] X_array = new double[0];
            double[,] Z1 = new double[0, 0];

            while ((line = file.ReadLine()) != null) {
                // Any line with too few columns or a non-numeric field throws; the reader is then
                // not closed.
                string[] text = line.Split(' ');

                // the read point values
                double x1 = Math.Round(Convert.ToDouble(text[0], CultureInfo.InvariantCulture), 4);
                double y1 = Math.Round(Convert.ToDouble(text[1], CultureInfo.InvariantCulture), 4);
                double depth = Math.Round(Convert.ToDouble(text[2], CultureInfo.InvariantCulture), 4);
                double hypCount = Math.Round(Convert.ToDouble(text[3], CultureInfo.InvariantCulture), 4);
                double hypStrength = Math.Round(Convert.ToDouble(text[4], CultureInfo.InvariantCulture), 4);
                double varince = Math.Round(Convert.ToDouble(text[5], CultureInfo.InvariantCulture), 4);

                // Example: first line columns 2 and 3 of 3200 and 5600 give shifts of 320000 and
                // 560000.
                if (first) {
                    mapshift_x = Math.Round((Convert.ToDouble(text[2], CultureInfo.InvariantCulture)), 6) *1e2;
                    mapshift_y = Math.Round((Convert.ToDouble(text[3], CultureInfo.InvariantCulture)), 6) *1e2;
                }

                first = false;

                // this is nesesary to have the first 2 to values, because that is not the real map read
                if (i < 2)
                    i++;
                else {
                    // the index of vertex is always 6
                    double index = Math.Round(Convert.ToDouble(text[6], CultureInfo.InvariantCulture), 4);

                    // z counts the data lines left in the tile; when it reaches 1, the next line
                    // is only consumed to bring z to 0.
                    if (z == 1)
                        z--;
                    else if (index == 0) // make new map
                    {
                        // A tile is kept only when |X + Y| > 0; the empty start tile (0, 0) is
                        // never kept, nor is any tile where X = -Y.
                        if (Math.Abs(m1.X+ m1.Y) > 0)
                        {
                            mapList.Add(m1);
                        }

                        m1 = new MapLevel32();

                        // Example: with 64 and 0.25 the divisor is 64*0.25*100 = 1600, so shift
                        // 320000 adds 200, and x1 = 3 gives X = 203.
                        m1.X = (int)x1 + (int)( mapshift_x/ (m_MapSize * m_LowResolutionCellSize*100));
                        m1.Y = (int)y1 + (int)( mapshift_y / (m_MapSize * m_LowResolutionCellSize*100));
                        m1.Z = 32;

                        highRes = depth;

                        // 64 x 64 = 4096 slots, matching the 4095 cap used below.
                        m1.dataValues = new int[m_MapSize * m_MapSize];

                        m1.cellSize = m_LowResolutionCellSize * 100;
                        m1.mapSize = m_MapSize;

                        // Header column 5 gives the row count; z is one more, so the line after
                        // the last data line is skipped.
                        z = (int)varince + 1;

                        highRes = highRes*100;
                        // The tile origin for display is the map shift plus 100 times the
                        // high-resolution size per tile step, at a fixed height of 1800.
                        position_mapInfo = new EVector3D(
                            mapshift_x + (100 * m_HighResolutionCellSize * x1),
                            mapshift_y + (100 * m_HighResolutionCellSize * y1),
                            1800
                        );
                        positionColor.Add(Color.Blue);
                        cellSize.Add(4 * highRes);
                        position.Add(position_mapInfo);

                        start = true;
                        // Sized by the header count; Z1 is the square grid filled below.
                        X_array = new double[(int)varince];
                        Z1 = new double[(int)varince, (int)varince];
                    }
                    else if (m1.dataValues != null) {
                        // Math.Min because of made upp TXT to create map
                        m1.dataValues[Math.Min((int)x1 + (m_MapSize * (int)y1), 4095)] = (int)(depth * 1000);

                        // Coordinates are capped at the last index so a value beyond the count
                        // still lands in the array; the depth is stored times 100.
                        Z1[(int)Math.Min(x1, X_array.Length - 1), (int)Math.Min(y1, X_array.Length - 1)] = depth*100; //Gets adjusted to rotated box coordinate system
                        EVector3D pos = new EVector3D(
                            position_mapInfo.x + ( highRes * x1),
                            position_mapInfo.y + ( highRes * y1),
                            (depth * 100)
                        );
                        cellSize.Add(highRes);

                        // The first point of each tile is green and the rest red.
                        if (start) //The first pixel is always accepted....
                            positionColor.Add(Color.Green);
                        else
                            positionColor.Add(Color.Red);

                        position.Add(pos);
                        start = false;
                        z--;
                        i++;
                    }
                }
            }
            file.Close();

            // Keeps the last tile, which has no following header to push it.
            if (m1.dataValues != null)
                mapList.Add(m1);

            // Moves the camera to the 11th point when there are more than ten.
            if (position.Count > 10)
                GlobalSingleton.setCameraTarget(position[10]);
            
            bool isFinnished = false;
            
            if (m_ListOfSurveys.Count > 0) {
                string mapName = "CHRTsurface.map";

                var values = new List<int[]>();
                var coord = new List<int[]>();
                
                // The catch drops a tile that cannot be copied and keeps going.
                for (int i2 = 0; i2 < mapList.Count; i2++) {
                    try {
                        int[] dataB = mapList[i2].dataValues;
                        int[] coor = { mapList[i2].X, mapList[i2].Y, mapList[i2].Z };

                        values.Add(dataB);
                        coord.Add(coor);
                    } catch (Exception) {
                    }
                }

                // Derives the file name and the display name for the surface from the map name.
                GeometryMapDisplayer.getnames(mapName, out name, out mapfn);
                                    
                // The surface is registered on the main thread, and the tile data is queued only
                // when that call returns true.
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate() { isFinnished = SurfaceBuilding.addExtraSurface(mapfn, name, m_ListOfSurveys[m_surveyIndex].tree.db, false, false); }) );

                // values, mapName and coord go to wCreateSurfaceFromTiles through the command
                // manager, in this order.
                if (isFinnished) {
                    GlobalSingleton.CmdManager.Add("Creating Surface", new Alvetro.Utils.simpleCommand(m_ListOfSurveys[m_surveyIndex].wCreateSurfaceFromTiles), new object[] { values, mapName, coord });
                }
            }
        }

        /// <summary>
        /// Same lookup the constructor performs through MF_Invoke.
        /// </summary>
        private void fop() {
            surv = GlobalSingleton.DataModel.GetSurvey() as DBSurvey;
        }

        /// <summary>
        /// A tile: dataValues is row-major, index x + mapSize*y, with depths stored as int
        /// thousandths; X, Y, Z are the tile's coordinates. As a struct it is copied into lists,
        /// but the copy shares the same dataValues array.
        /// </summary>
        public struct MapLevel32
        {
            public int[] dataValues;
            public int X;
            public int Y;
            public int Z;
            public double cellSize;
            public double mapSize;
        }

        /// <summary>
        /// Starts an engine client if none runs, then logs the command and clears the field. The
        /// command text is only logged here, not sent to the process.
        /// </summary>
        public void runCommand(string Command) {
            if (string.IsNullOrEmpty(Command))
                return;
            
            // this will start the need C++, part if not running
            if (CUBEProcess == null) {
                String exepath = TPUHelper.getCHRTSGEngineClientExe();
                // Unlike makeCalculation, no --source script is passed, so the engine starts with
                // the config only.
                String arguments = "--local --config-file" + " \"" + m_setupConfigFile + '"';
                StartCHRTProcess(exepath, arguments);
            }

            // called from a linker
            if (Command.Length > 1) {
                // Commands of a single character are not logged.
                GlobalSingleton.LogMessage(Command);
            }

            // Clearing the field makes the next onTick see a change to empty, which runCommand
            // returns on at once.
            m_strCHRTCommand = string.Empty;
        }

        /// <summary>
        /// Takes the reader's position list as is and makes a new all-red color list of the same
        /// length.
        /// </summary>
        private void updatePosition() {
            // Shares the reader's list object rather than a copy.
            position = reader.position;
            positionColor = new List<Color>();
            
            for (int i = 0; i < position.Count; i++) {
                positionColor.Add(Color.Red);
            }
        }

        #region dirtychecks
        /// <summary>
        /// Runs once per timer tick. Each DirtyCheck compares this tick's values with the last, and
        /// acts on changes: closing the form, showing the log, rewriting the script, refreshing
        /// positions, running a typed command and saving the XML copy. On the first tick, actions
        /// guarded by firstTimeOnTick are skipped because there is nothing to compare.
        /// </summary>
        public void onTick() {
            // Not guarded by firstTimeOnTick, so a close flag already set is acted on at once.
            CloseForm.begin();
            CloseForm.add(m_bCloseForm);
            if (CloseForm.isDirty()) {
                if (m_bCloseForm) {
                    f?.Close();
                }
            }

            showLogWindow.begin();
            showLogWindow.add(ShowLog);
            // Ticking shows the log window, and unticking toggles it on the main thread.
            if (showLogWindow.isDirty() && !firstTimeOnTick) {
                if (ShowLog)
                    GlobalSingleton.MF.showLogWindow();
                else
                    GlobalSingleton.MF_Invoke( new GlobalSingleton.voidDel(delegate() { GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._LogWindow); }));
            }

            formResize.begin();
            formResize.add(m_bShowSetup);
            formResize.isDirty();

            GenerateBAGfile.begin();
            GenerateBAGfile.add(m_GenerateBAGFile);
            GenerateBAGfile.add(m_UTMZone);
            GenerateBAGfile.add(m_BAGOutputPath);
            GenerateBAGfile.add(m_datafolder);
            // Also covers m_datafolder, since the script's basedir line uses it. With BAG on, the
            // script is rewritten even on the first tick; an empty m_cubeScriptPath makes
            // writeCUBEScript return false.
            if (GenerateBAGfile.isDirty()) {
                if (m_GenerateBAGFile) {
                    writeCUBEScript(m_cubeScriptPath);
                } else {
                    //Just to make sure the variables are set correctly
                    if (!firstTimeOnTick) {
                        writeCUBEScript(m_cubeScriptPath);
                    }
                }
            }

            // Tracks only the count, so a list changing without changing size does not refresh the
            // display.
            ReaderPositionList.begin();
            if (reader != null) {
                ReaderPositionList.add(reader.position.Count);
                if (ReaderPositionList.isDirty()) {
                    updatePosition();
                }
            }

            // Fires when a command is typed and again when runCommand clears it.
            CommandLineUpdate.begin();
            CommandLineUpdate.add(m_strCHRTCommand);
            if (CommandLineUpdate.isDirty()) {
                runCommand(m_strCHRTCommand);
            }

            // Covers every loaded config value, so any form edit after the first tick saves the
            // whole XML copy.
            CUBEParameters.begin();
            CUBEParameters.add(CubeGrid_Scattering_DistanceExponent);
            CUBEParameters.add(CubeGrid_Scattering_UncertExpansion);
            CUBEParameters.add(CubeGrid_QueueLength);
            CUBEParameters.add(CubeGrid_DynamicLinearModel_OutlierOffset);
            CUBEParameters.add(CubeGrid_DynamicLinearModel_BayesFactorThreshold);
            CUBEParameters.add(CubeGrid_DynamicLinearModel_MonitorRunlength);
            CUBEParameters.add(CubeGrid_Disambiguation_MinContext);
            CUBEParameters.add(CubeGrid_Disambiguation_MaxContext);
            CUBEParameters.add(CubeGrid_Blunders_Fixed);
            CUBEParameters.add(CubeGrid_Blunders_UncertaintyScale);
            CUBEParameters.add(CubeGrid_Blunders_DepthScale);
            CUBEParameters.add(SuperGrid_PositionCoverageFactor);
            CUBEParameters.add(SuperGrid_MinSamples);
            CUBEParameters.add(SuperGrid_SampleNoiseFactor);
            CUBEParameters.add(SuperGrid_EigenvalueScale);
            CUBEParameters.add(SuperGrid_AreaBlendPoint);
            CUBEParameters.add(SuperGrid_AreaBlendWidth);
            CUBEParameters.add(MemoryManagement_Global_VMReserveFraction);
            CUBEParameters.add(MemoryManagement_Global_StatisticsWindow);
            CUBEParameters.add(MemoryManagement_Global_DefaultQuantum);
            CUBEParameters.add(MemoryManagement_Global_DefaultPreallocation);
            CUBEParameters.add(MemoryManagement_SuperGrid_Quantum);
            CUBEParameters.add(MemoryManagement_CubeGrid_Quantum);
            CUBEParameters.add(MemoryManagement_CubeGrid_FileBits);
            CUBEParameters.add(MemoryManagement_CubeGrid_HypothesisSafetyFactor);
            CUBEParameters.add(ClientServer_Client_CommandPort);
            CUBEParameters.add(ClientServer_Client_ResultPort);
            CUBEParameters.add(ClientServer_Client_DiscoveryPort);
            CUBEParameters.add(ClientServer_Client_AlertThreads);
            CUBEParameters.add(ClientServer_Client_ReceiverTimeout);
            CUBEParameters.add(ClientServer_Server_CommandPort);
            CUBEParameters.add(ClientServer_Server_ResultPort);
            CUBEParameters.add(ClientServer_Server_DiscoveryPort);
            CUBEParameters.add(ClientServer_Server_ExecThreads);
            CUBEParameters.add(ClientServer_Server_ReceiverTimeout);
            CUBEParameters.add(ClientServer_Server_BackingDir);
            CUBEParameters.add(ClientServer_Server_Username);
            CUBEParameters.add(ClientServer_Server_Password);
            CUBEParameters.add(ClientServer_DiscoveryTimeout);
            CUBEParameters.add(ClientServer_CommandTimeout);
            CUBEParameters.add(ClientServer_ResultsTimeout);
            CUBEParameters.add(ClientServer_BAGMetadataTemplate);
            // An index outside the list adds nothing here instead of throwing.
            if(this.disambiagtionList.Count > disambiguation_method)
                CUBEParameters.add(this.disambiagtionList[disambiguation_method]);
            
            if (CUBEParameters.isDirty() && !firstTimeOnTick) {
                saveXMLFile(m_setupConfigFile);
            }

            // Cleared at the end so later ticks compare against the values of this one.
            firstTimeOnTick = false;
        }
        #endregion
    }
}
