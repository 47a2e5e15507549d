/*
 * Runs the desktop application's start-up and shutdown. Main checks the .NET framework, applies
 * the saved theme, sets the DLL and working directories, initialises geodesy and GDAL and wires up
 * plugins, then turns the command-line arguments into the static startup fields. When the
 * RequireDongle feature is on, a licence has to be found before any window opens: from local keys,
 * from a floating server licence, or through the activation dialog. If no argument chose a
 * project, DoStartUp picks one. MainForm then runs, and shutdown logging follows. FixProgramData
 * is a separate helper that copies program data from the source tree, gated by install.nsi
 * defines.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Alvetro.Common.Licence;
using Alvetro.Common.Licence.LicenceActivator;
using Alvetro.Common.Licence.WPF.Windows;
using LicenceActivator = Alvetro.Common.Licence.LicenceActivator.LicenceActivator;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.GDAL;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using Alvetro.Utils.AboutBox;
using MetadataExtractor.Formats.Exif;
using Microsoft.Win32;
using NaviModel.Wizards;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using static Alvetro.AlvetroLock;
using Path = System.IO.Path;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class Program
    {
        /// <summary>
        /// Win32 call that adds the given folder to the process DLL search path, so native
        /// libraries beside the executable are found whatever the current directory is.
        /// </summary>
        [DllImport("Kernel32")]
        private static extern bool SetDllDirectory(string path);

        /// <summary>
        /// Copies data from the source tree into the local program-data folder. It is driven by the
        /// source folder layout and by the per-application !define block in install.nsi.
        /// </summary>
        private class FixProgramData
        {
            public static void compileMasterCsvIntoSourceWorkspace()
            {
                Workspace.Compiler.Compile(Workspace.Compiler.GetMasterLocation());
            }

            /// <summary>
            /// Copies each workspace subfolder under ProgramData\Workspace\&lt;application name&gt;
            /// into the target Workspace folder, then copies each template folder. A folder passed
            /// with a key is copied only when KeyLibrary.shouldCopy allows it, and a folder passed
            /// with a null key is always copied.
            /// </summary>
            public static void copyProgramData()
            {
                KeyLibrary kl = new KeyLibrary();
                string sourceDir = Alvetro.Common.MGeometry.Geometry.getParentSourceCodeFolder("RenriNix") + @"\ProgramData";
                string targetdir = EUtil.GetProgramDataFolder();

                string wss = sourceDir + @"\Workspace\";
                string key1 = EUtil.GetApplicationName();
                string sss = wss + key1;
                string tdd = targetdir + @"\Workspace";
                foreach (string sd in Directory.GetDirectories(sss))
                {
                    EUtil.copy(sd, tdd);
                }

                kl.copy(null, sourceDir + @"\Event Collection Templates", targetdir);
                kl.copy(null, sourceDir + @"\ImportTemplates", targetdir);
                kl.copy(null, sourceDir + @"\MapServers", targetdir);
                kl.copy("K_MISSION_CONFIG_FILES", sourceDir + @"\MissionConfigFiles", targetdir);
                kl.copy("K_MOBULA_CONFIG", sourceDir + @"\MobulaConfigurationFiles\Eventing", targetdir + @"\DefaultProjects");
                kl.copy("K_MOBULA_CONFIG", sourceDir + @"\MobulaConfigurationFiles\BlueROV2", targetdir + @"\DefaultProjects");
                kl.copy("K_MOBULA_CONFIG", sourceDir + @"\MobulaConfigurationFiles\VideoRayDefender", targetdir + @"\DefaultProjects");
                kl.copy(null, sourceDir + @"\NavigationChartSymbols", targetdir);
                kl.copy("K_OUTLINES", sourceDir + @"\Outlines", targetdir);
                kl.copy(null, sourceDir + @"\Palettes", targetdir);
                kl.copy("K_PIPE_WINDOW_SETS", sourceDir + @"\PipeWindowSets", targetdir);
                kl.copy(null, sourceDir + @"\ProjectTemplates", targetdir);
                kl.copy("K_TRENCHERS", sourceDir + @"\Trenchers", targetdir);
            }

            /// <summary>
            /// Holds the !define key/value pairs read from install.nsi for the current application.
            /// These decide which optional data folders are copied.
            /// </summary>
            private class KeyLibrary
            {
                private Dictionary<string, string> d = new Dictionary<string, string>();
                public KeyLibrary()
                {
                    d = readProgramDefinitionsFromInstallNsi();
                }

                /// <summary>
                /// Returns an empty string, not null, for a key that is not defined.
                /// </summary>
                public string valueof(string key)
                {
                    if (d.TryGetValue(key, out string value))
                    {
                        return value;
                    }
                    return "";
                }

                /// <summary>
                /// Skips lines until one reads exactly !if "${CFG_APP_NAME}" == "&lt;app&gt;", and
                /// throws if the file ends first. Every line after that, up to !endif, must start
                /// with !define or an exception is thrown. A later duplicate key overwrites the
                /// earlier one.
                /// </summary>
                private static Dictionary<string, string> readProgramDefinitionsFromInstallNsi()
                {
                    Dictionary<string, string> ret = new Dictionary<string, string>();
                    string p = EUtil.GetApplicationName();
                    string ee = Alvetro.Common.MGeometry.Geometry.getParentSourceCodeFolder("RenriNix") + "\\install.nsi";
                    StreamReader sr = new StreamReader(ee);
                    string line;
                    while ((line = sr.ReadLine()) != "!if \"${CFG_APP_NAME}\" == \"" + p + "\"")
                    {
                        if (line == null)
                        {
                            throw new Exception("no block found in install.nsi for " + p);
                        }
                    }
                    while (true)
                    {
                        string l = sr.ReadLine();
                        if (l == "!endif")
                        {
                            break;
                        }

                        if (!l.StartsWith("!define"))
                        {
                            throw new Exception("unexpected format");
                        }

                        // Each define line needs the form "!define KEY VALUE" with one space after
                        // !define. For example, "!define K_OUTLINES 1" gives key "K_OUTLINES" and
                        // value "1".
                        int startInd = 8; //!define<space>
                        int k = l.IndexOf(' ', startInd);
                        string key1 = l.Substring(startInd, k - startInd);
                        string v1 = l.Substring(k).Trim();

                        ret[key1] = v1;
                    }

                    return ret;
                }

                public void copy(string key, string source, string targetdir)
                {
                    if (shouldCopy(key))
                    {
                        EUtil.copy(source, targetdir);
                    }
                }

                /// <summary>
                /// A null key always copies. A key missing from install.nsi also copies. A key that
                /// is present copies only when its value is exactly "1", so "0" or "yes" skip the
                /// folder.
                /// </summary>
                private bool shouldCopy(string key)
                {
                    if (key == null)
                    {
                        return true;
                    }

                    return !d.TryGetValue(key, out string value) || value == "1";
                }
            }
        }

        /// <summary>
        /// The startup fields are filled while the arguments are parsed and by DoStartUp.
        /// startupLoadOrSaveAs holds the -saveas target, startupProject the project to open, and
        /// startupDrop a file to hand over after loading.
        /// </summary>
        public static string startupLoadOrSaveAs = null;
        public static string startupProject = null;
        public static string startupDrop = null;

        /// <summary>
        /// Compared against Path.GetExtension with List.Contains, so the match is case-sensitive:
        /// ".NMP" does not count as a project.
        /// </summary>
        public static List<string> ProjectExtensions = new List<string> { ".nmp", ".hmp", ".qsp", ".uca", ".mbl", ".pio", ".acq", ".nvs" };

        /// <summary>
        /// Orders objects by the full name of their runtime type. It uses string.CompareTo, which
        /// is culture-sensitive.
        /// </summary>
        private class typesorter : IComparer<object>
        {
            public int Compare(object x, object y)
            {
                return x.GetType().FullName.CompareTo(y.GetType().FullName);
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed from builds where
        /// DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        private static void ShutDown()
        {
            GC.Collect();
        }

        private static bool _bootDebug = false;

        /// <summary>
        /// Writes only after "-debug" has switched it on. Each line is appended to AlvetroBoot.txt
        /// in the user's Documents folder.
        /// </summary>
        public static void BootDebug(string text)
        {
            if (!_bootDebug)
            {
                return;
            }

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            File.AppendAllText(Path.Combine(folder, "AlvetroBoot.txt"), text + Environment.NewLine);
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first throttled licence-server check in
        /// HaveValidDongle always goes ahead.
        /// </summary>
        private static DateTime _lastLicenceServerCheck;

        public static void Main(string[] par, RenriNixApplication program)
        {
            // Runs before anything else in Main, including the framework check.
            RobotHelp.RestoreFiles();

            try
            {
                // Startup is stopped only when exactly one TargetFrameworkAttribute is found and
                // it is reported as unsupported. A missing attribute or an exception is only
                // logged, and startup continues.
                object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(TargetFrameworkAttribute), false);
                if (attrs.Length == 1)
                {
                    if (attrs[0] is TargetFrameworkAttribute tfa)
                    {
                        if (!EUtil.SupportDotNetVersion(tfa))
                        {
                            EMessageBox.Show(
                                "You are missing the required .NET Framework:\n" + tfa?.FrameworkDisplayName + "\nPlease reinstall this framework",
                                "Missing .NET framework", MessageIcon.Error, true);
                            return;
                        }
                    }
                }
                else
                {
                    ECrashLog.sLogMessage("ERROR: Could not get TargetFrameworkAttribute!" + attrs.Length);
                }
            }
            catch (Exception ex)
            {
                ECrashLog.sLogMessage("ERROR: Could not get TargetFramework !" + ex);
            }

            // An optional app.config setting. When it is present and non-empty, it replaces the
            // licence server URL before any licence call is made.
            string licServerEndpoint = System.Configuration.ConfigurationManager.AppSettings["LicAlvetroComEndPoint"];
            if (!String.IsNullOrEmpty(licServerEndpoint))
            {
                LicenceServer.UpdateServerURL(licServerEndpoint);
                ECrashLog.sLogMessage("Switching to Server URL: " + licServerEndpoint);
            }


            // The theme is applied before any dialog can appear, so the framework message above is
            // the only one that uses the default theme.
            ThemeManager.SetCurrentTheme(GetSavedTheme());

            Application.EnableVisualStyles();

            ECrashLog.Attach("Main-Thread", appendCrashInfo);
            AppDomain currentDomain = AppDomain.CurrentDomain;
            SetDllDirectory(currentDomain.BaseDirectory);
            EUtil.saveProgramDllPath(currentDomain.BaseDirectory);
            // Relative paths used later resolve against the executable's folder, not the folder
            // the program was launched from.
            Directory.SetCurrentDirectory(currentDomain.BaseDirectory);
            WeifenLuo.WinFormsUI.Docking.DockContent.ALVETRO_DefaultSideBySideDocking = true;
            Geodesy.init();
            ECrashLog.sLogMessage("Started with arguments: " + string.Join(" ", par));

            // The startup program is registered before wireup_plugins, which reads its plugin
            // assemblies through GlobalSingleton.RenriNixApplication.
            GlobalSingleton.SetStartupProgram(program);
            UnmanagedDllInitializationWorkAround();
            wireup_plugins();
            List<string> sa = new List<string>(par.Length);
            for (int i = 0; i < par.Length; i++)
            {
                if (par[i].StartsWith("file://"))
                {
                    _ = par[i];
                    par[i] = HttpUtility.UrlDecode(par[i]).Substring(7);
                }

                sa.Add(par[i].StartsWith("-") ? par[i].ToLower() : par[i]);
            }


            for (int i = 0; i < sa.Count; i++)
            {
                // Deletes the previous boot log before enabling logging, so AlvetroBoot.txt holds
                // only the current start.
                if (sa[i] == "-debug")
                {
                    string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string rr = Path.Combine(desktop, "AlvetroBoot.txt");
                    if (File.Exists(rr))
                    {
                        File.Delete(rr);
                    }

                    _bootDebug = true;
                    BootDebug("BootDebug enabled. New boot");
                }
                else if (sa[i] == "-saveas")
                {
                    // -saveas takes the next argument as its value. The index is advanced even
                    // when there is no next argument.
                    string arg = i + 1 < sa.Count ? sa[i + 1] : null;
                    if (arg != null)
                    {
                        startupLoadOrSaveAs = arg;
                    }

                    i++;
                }
                else if (sa[i] == "-temp")
                {
                    // A project path that appears later in the arguments overwrites this temporary
                    // project.
                    startupProject = StartupWizard.CreateTempProject();
                }
                else
                {
                    string s = sa[i];

                    // Any argument that is not a switch must be an existing file or directory.
                    // Otherwise exit code -100 is set and Main returns before any window opens.
                    if ((File.Exists(s) || Directory.Exists(s)))
                    {
                        string ext = Path.GetExtension(s);
                        if (ProjectExtensions.Contains(ext))
                        {
                            startupProject = s;
                            // Parsing stops at the first project file, so any arguments after it
                            // are ignored.
                            break;
                        }

                        // Test queues and robot suites get a fresh temporary project to run in.
                        // Any other existing path only becomes startupDrop, and the last one given
                        // wins.
                        if (ext == ".testqueue" || ext == ".robotsuite")
                        {
                            startupProject = StartupWizard.CreateTempProject();
                            startupDrop = s;
                        }
                        else
                        {
                            startupDrop = s;
                        }
                    }
                    else
                    {
                        ECrashLog.sLogMessage("Project does not exist, or unknown parameter: " + s);
                        Environment.ExitCode = -100;
                        return;
                    }
                }
            }

            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            // The licence gate applies only when the RequireDongle program feature is on.
            if (DataModel.CheckProgramFeature(false, DataModel.programFeatures.RequireDongle, null))
            {
                DisableLegacyNetworkDongleWhenUsingAlvetroLicenceServer();
                LicenceServer.UpdateLicences();

                ApplicationType appType = program.GetApplicationType();
                // The activation dialog is shown in the Dark theme and is given a callback so it
                // can test the licence again itself. The saved theme is restored only if a valid
                // licence results.
                if (!HaveValidDongle(appType, false))
                {
                    ThemeManager.SetCurrentTheme("Dark");
                    try
                    {
                        LicenceActivator.ShowDialog(EUtil.GetApplicationName(),
                                                    () => HaveValidDongle(appType, false));
                    }
                    catch (ManagementException e_wmi)
                    {
                        var errorMessage = new StringBuilder();
                        errorMessage.AppendLine($"Fatal error: Windows WMI is corrupt (Error code: {e_wmi.ErrorCode})");
                        errorMessage.AppendLine("Start up of " + EUtil.GetApplicationName() +" is consequently aborted.");
                        errorMessage.AppendLine(String.Empty);
                        errorMessage.AppendLine("Using a PowerShell script the WMI can be tested and verified e.g. by try to fetch the processor ID.");
                        errorMessage.AppendLine("Open a PowerShell terminal and enter the snippet below:");
                        errorMessage.AppendLine("Get-CimInstance -ClassName Win32_Processor | Select-Object -Property processorID");

                        ECrashLog.sLogMessage(errorMessage + $"(Error code: {e_wmi.ErrorCode})");
                        
                        EMessageBox.Show(
                            errorMessage.ToString(),
                            "Windows WMI Error",
                            MessageIcon.Error,
                            true);

                        Environment.Exit(30);
                        return;
                    }

                    // after that the access check gets repeated. 
                    // If the user doesnt have a valid dongle NaviModel didnt start
                    if (!HaveValidDongle(appType, false))
                    {
                        Environment.Exit(40);
                        return;
                    }

                    ThemeManager.SetCurrentTheme(GetSavedTheme());
                }
            }

            BootDebug("StartupWizard");

            // The -saveas folder is expected to contain a project file named after itself. For
            // example, "C:\p\Site.nmp" is looked up as "C:\p\Site.nmp\Site.nmp". If that file
            // exists it is loaded as startupDrop; otherwise a new default project is created
            // there.
            if (startupProject == null)
            {
                if (startupLoadOrSaveAs != null)
                {
                    string startupF = startupLoadOrSaveAs;
                    string stupdd = Path.GetFileNameWithoutExtension(startupF);
                    string stupee = Path.GetExtension(startupF);
                    string startupFile = startupF + "\\" + stupdd + stupee;
                    if (!File.Exists(startupFile))
                    {
                        startupProject = StartupWizard.CreateNewDefaultProject(startupLoadOrSaveAs);
                    }
                    else
                    {
                        startupDrop = startupFile;
                    }

                    startupLoadOrSaveAs = null;
                }
                else

                if (DoStartUp())
                {
                    return;
                }
            }


            BootDebug("Creating MainForm");
            MainForm mainForm = new MainForm();
            BootDebug("MainForm Created. Running");
            try
            {
                Application.Run(mainForm);
            }
            catch (ObjectDisposedException exception)
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine("Failed to load " + program.GetApplicationType().ToString() + " (" + startupProject + ")");
                message.AppendLine("If the problem persists, please contact ALVETRO support and provide a copy of the project and the log file.");
                message.AppendLine();

                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendLine("Error message: " + exception.Message);
                errorMessage.AppendLine("ObjectDisposedException stacktrace:");
                errorMessage.AppendLine(exception.StackTrace);
                errorMessage.AppendLine();

                ECrashLog.sLogMessage(message.ToString() + errorMessage);
                EMessageBox.ShowError(message.ToString(), "Project load error");
                Environment.ExitCode = -200;
            }
            finally
            {
                mainForm.Dispose();
                mainForm = null;
            }

            // Collections are forced before the usage and crash-log exit hooks run.
            GC.Collect();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GlobalSingleton.MF.usage.onExit();
            ECrashLog.sOnExit();
            RobotDiagnostics.log("F3418", "Exit program");
        }


        /// <summary>
        /// Returns true only when the startup wizard was cancelled, which is a null path. Otherwise
        /// it sets startupProject and returns false. Without the StartupWizard feature, a temporary
        /// project is always used.
        /// </summary>
        private static bool DoStartUp()
        {
            if (DataModel.CheckProgramFeature(false, DataModel.programFeatures.StartupWizard, null))
            {
                string path = "";

                if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("LOAD_RECENT_PROJECT_AT_STARTUP", false))
                {
                    // Holding Shift at startup skips loading the recent project.
                    bool shiftDown = Control.ModifierKeys == Keys.Shift;

                    string recent = Recent.getString("Recent Projects", null);
                    if (!string.IsNullOrEmpty(recent) && !shiftDown)
                    {
                        // "Recent Projects" is a '|'-separated list, and only its first entry is
                        // considered.
                        string latestRecent = recent.Split('|')[0];
                        if (Directory.Exists(latestRecent) || File.Exists(latestRecent))
                        {
                            // The default of Int32.MaxValue hours means no age limit. With a limit
                            // of 24, a project last written 30 hours ago is not loaded
                            // automatically.
                            int ageMax = GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("AUTOLOAD_RECENT_PROJECT_MAX_AGE_HOURS", Int32.MaxValue); 

                            FileInfo fi = new FileInfo(latestRecent);
                            if ((DateTime.Now - fi.LastWriteTime).TotalHours < ageMax)
                            {
                                path = latestRecent;
                            }
                        }
                    }

                    // A dropped file from the arguments replaces the recent project with a
                    // temporary one. This check happens only when the load-recent setting is on.
                    if (startupDrop != null)
                    {
                        path = StartupWizard.CreateTempProject();
                    }

                    if (string.IsNullOrEmpty(path))
                    {
                        path = StartupWizardHelper.ShowWizard();
                    }
                }
                else
                {
                    path = StartupWizardHelper.ShowWizard();
                }

                if (path == null)
                {
                    return true;
                }

                startupProject = path;
            }
            else
            {
                startupProject = StartupWizard.CreateTempProject();
            }
            return false;
        }

        private static void UnmanagedDllInitializationWorkAround()
        {
            Alvetro.GDAL.Initialize.All();
        }

        /// <summary>
        /// Finds every type whose name ends with "PluginHook" in the plugin assemblies and calls
        /// each of its public static void methods named "wireup". Such methods must take no
        /// parameters, because they are invoked with no arguments.
        /// </summary>
        private static void wireup_plugins()
        {
            foreach (Assembly a in GlobalSingleton.RenriNixApplication.PluginAssemblies())
            {
                foreach (Type t in a.GetTypesSafe())
                {
                    if (t.Name.EndsWith("PluginHook"))
                    {
                        foreach (MethodInfo m in t.GetMethods())
                        {
                            if (m.Name == "wireup" && m.IsStatic && m.ReturnType == typeof(void) && m.IsPublic)
                            {
                                m.Invoke(null, null);
                            }
                        }
                    }
                }
            }

            // After all hooks have run, the plugin action registry must report itself complete, or
            // startup fails with an exception.
            if (!PluginActions.everything_wired_up())
            {
                throw new Exception("E56195 Plugins were not wired up properly");
            }
        }

        /// <summary>
        /// checks if a ezl dongle of a valid type is inserted
        /// </summary>
        /// <param name="appType">application type the dongle console is checked for</param>
        /// <param name="requireFullLicence">if false, a valid free server licence is also accepted</param>
        /// <param name="keyToCheck">[optional] AlvetroLock key to check that the application has affirmative permissions for.
        ///                               when given an argument, the actual permission bits are not read from the actual dongle, but is instead read from the key object.</param>
        public static bool HaveValidDongle(ApplicationType appType, bool requireFullLicence, key keyToCheck = null)
        {
            // Before the keys are checked, the current floating licence is maintained. If it has
            // expired, its file is deleted and it is cleared. If less than a third of the floating
            // length remains, it is renewed. For example, with a 900 s length, renewal happens
            // once fewer than 300 s are left.
            var currentSoftLock = LicenceCheckout.CurrentFloatingLicence;
            if (UsingALVETROLicenceServer && currentSoftLock != null)
            {
                double secondsFromThisSoftLockHasBeenUseable = (currentSoftLock.ExpireDate - DateTime.Now).TotalSeconds;
                int floatingLength = LicenceCheckout.LicenceServerFloatingLength_secs;
                if (secondsFromThisSoftLockHasBeenUseable <= 0)
                {
                    try { File.Delete(currentSoftLock.SourcePath); }
                    catch { }
                    LicenceCheckout.CurrentFloatingLicence = null;

                    GlobalSingleton.DataModel?.updateTitle();
                }
                else if (secondsFromThisSoftLockHasBeenUseable < floatingLength / 3d)
                {
                    string nextPath = LicenceCheckout.ExtendFloatingLicence(currentSoftLock, false);
                    if (nextPath != null)
                    {
                        // The old licence file is removed and replaced only when the renewed file
                        // parses into a key. Otherwise the current licence stays until it expires.
                        var nextSoftLock = ParseSoftDongle(File.ReadAllText(nextPath));
                        if (nextSoftLock != null) //if server dev decided to report ok with no new licence
                        {
                            try { File.Delete(currentSoftLock.SourcePath); }
                            catch { }
                            LicenceCheckout.CurrentFloatingLicence = nextSoftLock;

                            GlobalSingleton.DataModel?.updateTitle();
                        }
                    }
                }
            }

            // Without an explicit key, every key found from the startup path is tried. The first
            // one that passes the permission check wins.
            List<key> keysToCheck;
            if (keyToCheck == null)
            {
                keysToCheck = getAllKeys(Application.StartupPath);
            }
            else
            {
                keysToCheck = new List<key> { keyToCheck };
            }

            foreach (var key in keysToCheck)
            {
                var dp = GetDonglePermissions(key);
                if (HaveValidDongle(appType, dp))
                {
                    // When no floating licence is held yet, a matching server key whose file ends
                    // in ".floating" is adopted as the current floating licence.
                    if (UsingALVETROLicenceServer && currentSoftLock == null)
                    {
                        if (key is SoftDongleKey softDongleKey && softDongleKey.IsServerLicence && softDongleKey.SourcePath.EndsWith(".floating"))
                        {
                            LicenceCheckout.CurrentFloatingLicence = softDongleKey;
                        }
                    }
                    return true;
                }
            }


            // When an explicit key was given, the result depends only on that key, and the server
            // is never contacted.
            if (keyToCheck != null)
            {
                return false;
            }

            if (UsingALVETROLicenceServer)
            {
                // Server checkouts are throttled to one every 5 seconds. The exception is when a
                // full licence is required and none is held, which always goes to the server.
                bool shouldCheckForServerAvailability = (currentSoftLock == null && requireFullLicence);
                if ((DateTime.Now - _lastLicenceServerCheck).TotalSeconds > 5 || shouldCheckForServerAvailability)
                {
                    _lastLicenceServerCheck = DateTime.Now;
                    return LicenceServerCheckDongle(appType, requireFullLicence);
                }
            }

            return false;
        }

        public static void DisableLegacyNetworkDongleWhenUsingAlvetroLicenceServer()
        {
            Alvetro.AlvetroLock.DisableLegacyNetworkDongleWhenUsingAlvetroLicenceServer();
        }

        /// <summary>
        /// Single-permit gate so that only one floating-licence checkout runs at a time.
        /// </summary>
        public static readonly SemaphoreSlim DongleSemaphore = new SemaphoreSlim(1);
        private static bool LicenceServerCheckDongle(ApplicationType appType, bool requireFullLicence, bool isRetry = false)
        {
            // If the gate is not free within 50 ms, the method returns false without contacting
            // the server.
            if (DongleSemaphore.Wait(50))
            {
                try
                {
                    // The checkout is given a callback that validates the returned permission
                    // flags through the same HaveValidDongle mapping for this application type.
                    var newSoftLock = LicenceCheckout.TryCheckoutFloatingLicence(ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion(), requireFullLicence, flags => HaveValidDongle(appType, GetDonglePermissions(flags)));
                    if (newSoftLock != null)
                    {
                        GlobalSingleton.DataModel?.updateTitle();
                        return true;
                    }
                    else if (!requireFullLicence && LicenceCheckout.HasValidFreeServerLicence)
                    {
                        GlobalSingleton.DataModel?.updateTitle();
                        return true;
                    }
                }
                finally
                {
                    DongleSemaphore.Release();
                }
            }

            return false;
        }

        /// <summary>
        /// Maps permission bits to application types. The Analyser accepts the FULL and both
        /// INTEGRATOR variants, or any variant ordered at or above ROBOTICALIGNMENT. QuickStitch
        /// also accepts a NaviModel permission, and NMCli accepts WfmServer or NaviModel. Any other
        /// combination is rejected.
        /// </summary>
        public static bool HaveValidDongle(ApplicationType appType, DonglePermissions dp)
        {
            if (dp.NaviModel && (appType == ApplicationType.NaviModelAnalyser) && dp.Variant == TypeFlags.FULL)
            {
                return true;
            }
            if (dp.NaviModel && (appType == ApplicationType.NaviModelAnalyser) && dp.Variant == TypeFlags.INTEGRATOR_UNSTITCHED)
            {
                return true;
            }
            if (dp.NaviModel && (appType == ApplicationType.NaviModelAnalyser) && dp.Variant == TypeFlags.INTEGRATOR_STITCHED_AND_BASICDISPLAY)
            {
                return true;
            }
            if (dp.NaviModel && (appType == ApplicationType.NaviModelAnalyser) && dp.Variant >= TypeFlags.ROBOTICALIGNMENT)
            {
                return true;
            }
            if ((dp.QuickStitch || dp.NaviModel) && appType == ApplicationType.QuickStitch)
            {
                return true;
            }
            if (dp.Perio && appType == ApplicationType.Perio)
            {
                return true;
            }
            if (dp.UCA && appType == ApplicationType.Uca)
            {
                return true;
            }
            if (dp.Mobula && appType == ApplicationType.Mobula)
            {
                return true;
            }
            if (dp.VSLAM && appType == ApplicationType.DiscoveryPoweredbyNaviSuite)
            {
                return true;
            }
            if ((dp.WfmServer || dp.NaviModel) && appType == ApplicationType.NMCli)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the first NMSettings.ini line that starts with "NMTheme" and splits into exactly
        /// two parts at '='. For example, "NMTheme = Light" gives "Light". If the file or a usable
        /// line is missing, the result is "Dark".
        /// </summary>
        private static string GetSavedTheme()
        {
            string nmSettings = Path.Combine(EUtil.GetProgramDataFolder(), "NMSettings.ini");
            if (File.Exists(nmSettings))
            {
                string[] settings = File.ReadAllLines(nmSettings);
                foreach (string setting in settings)
                {
                    if (setting.StartsWith("NMTheme"))
                    {
                        var v = setting.Split('=');
                        if (v.Length == 2)
                        {
                            return v[1].Trim();
                        }
                    }
                }
            }

            return "Dark";
        }

        /// <summary>
        /// Registered as the crash-log callback in Main; it adds nothing to crash reports.
        /// </summary>
        public static void appendCrashInfo(StreamWriter sw)
        {
        }

        private static class OptimusEnabler
        {
            [DllImport("nvapi.dll")]
            public static extern int NvAPI_Initialize();
        }
    }
}
