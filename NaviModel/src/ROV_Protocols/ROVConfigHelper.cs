/*
 * Launches and stops the external configuration, navigation and sonar programs that go with the
 * ROV, and builds the paths and command lines they take. Each entry point first checks that the
 * program's install location can be found. It then checks by process name whether the program is
 * already running, and only then starts it through RunProcess. Install locations come from three
 * sources: a folder next to the application's install folder, a per-user registry value, and an
 * environment variable. Every project file passed on a command line is resolved under
 * ProgramData\DefaultProjects\<ROV type>.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvetro.Utils;
using Microsoft.Win32;

namespace NaviModel.ROV_Protocols
{
    internal class ROVConfigHelper
    {
        #region ConfigProcess
        const string ConfigProcessName = "NaviSuiteConfig";

        /// <summary>
        /// Shows a message and returns when the config folder is missing or a process named
        /// ConfigProcessName is already running, so this call never starts a second copy while one
        /// is found. Any exception thrown along the way is caught and dropped, so callers never see
        /// a failure.
        /// </summary>
        public static void StartNaviSuiteConfig()
        {
            try
            {
                if (!IsNaviSuiteConfigInstalled(out var path))
                {
                    GlobalSingleton.LogError($"Could not locate install directory of config program: {path}");

                    EMessageBox.Show("Could not locate install directory of config program. Sonar setup not started.");
                    return;
                }

                if (IsNaviSuiteConfigRunning())
                {
                    Alvetro.Utils.EMessageBox.Show("Config is already open.");
                    return;
                }
                StartNaviSuiteConfigProcess();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Counts the program as installed only if the folder from GetMobulaConfigDirectory exists
        /// on disk; path is set either way so the caller can log it.
        /// </summary>
        private static bool IsNaviSuiteConfigInstalled(out string path)
        {
            path = GetMobulaConfigDirectory();
            return Directory.Exists(path);
        }

        private static bool IsNaviSuiteConfigRunning()
        {
            // GetProcessesByName matches the name without extension, so any running process of
            // that name counts, wherever it was started from.
            return Process.GetProcessesByName(ConfigProcessName).Any();
        }

        private static void StartNaviSuiteConfigProcess()
        {
            var filePath = GetMobulaConfigDirectory() + "\\" + ConfigProcessName + ".exe";
            // The .nsp project path is quoted so a path containing spaces stays a single argument.
            var arguments = $"\"{GetDefaultNaviSuiteConfigFilePath()}\"";

            RunProcess(filePath, arguments);
        }
        #endregion

        #region NaviPacSetup

        /// <summary>
        /// Follows the same guard order as StartNaviSuiteConfig: install check, then running check,
        /// then start.
        /// </summary>
        public static void StartNaviPacSetup()
        {
            try
            {
                if (!IsNaviPacInstalled(out var path))
                {
                    // GetNaviPacInstallLocation gives null when the environment variable is unset,
                    // so the log states that cause instead of an empty path.
                    if (path is null) { path = "EIVAHOME not set"; }
                    GlobalSingleton.LogError($"Could not locate install directory of NaviPac: {path}");

                    EMessageBox.Show("Could not locate install directory of navigation setup program. If this is a first time installation, then please reboot your computer. Navigation setup not started.");
                    return;
                }

                if (IsNaviPacRunning())
                {
                    Alvetro.Utils.EMessageBox.Show("Navigation setup is already open.");
                    return;
                }
                StartNaviPacSetupProcess();
            }
            catch (Exception)
            { }
        }

        private static bool IsNaviPacRunning()
        {
            // Setup counts as open when any process of this name runs; online logging is detected
            // by a different process name in IsNaviPacOnlineRunning.
            return Process.GetProcessesByName("NaviPac").Any();
        }

        private static void StartNaviPacSetupProcess()
        {
            // Builds <install location>\bin\NaviPac.exe; a start failure here shows its own
            // message instead of reaching the caller's catch.
            var optimisedFilePath = Path.Combine(GetNaviPacInstallLocation(), "bin", "NaviPac.exe");
            var argumentsOptimised = $"\"{GetDefaultNaviPacProjectFilePath()}\"";
            try
            {
                RunProcess(optimisedFilePath, argumentsOptimised);
            }
            catch (Exception)
            {
                Alvetro.Utils.EMessageBox.Show("Could not start navigation setup.", "Failed to start navigation setup");
            }
        }

        #endregion

        #region GoOnline
        /// <summary>
        /// The sonar side is toggled on every call: stopped if it is running, started otherwise.
        /// The navigation side is toggled only when the flag is set and the license variant is Pro
        /// or All.
        /// </summary>
        public static void GoOnline(bool shouldStartNaviPacLogging)
        {
            GoOnlineNaviScan();

            var variant = Utility.GetMobulaLicenseVariant();
            if (variant == Utility.MobulaVariant.Pro || variant == Utility.MobulaVariant.All)
            {
                if (shouldStartNaviPacLogging)
                {
                    GoOnlineNaviPac();
                }
            }
        }

        private static void GoOnlineNaviScan()
        {
            if (!IsNaviScanInstalled())
            {
                EMessageBox.Show("Could not locate install directory of NaviScan. Sonar logging not started.");
                return;
            }

            // A running instance is treated as a request to go offline: the stop command is sent
            // and nothing is started in the same call.
            if (IsNaviScanRunning())
            {
                StopNaviScan();
                return;
            }

            StartNaviScanOnlineProcess();
        }

        private static bool IsNaviScanInstalled()
        {
            return (GetNaviScanInstallPath() != null);
        }

        private static string GetNaviScanInstallPath()
        {
            // Registry.GetValue returns null when the key or value is missing, and that null is
            // what IsNaviScanInstalled reads as not installed; the folder itself is never checked.
            return (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Alvetro\NaviScan", "LatestInstallDir", null);
        }


        const string NaviScanProcessName = "NaviScan";
        public static bool IsNaviScanRunning()
        {
            return Process.GetProcessesByName(NaviScanProcessName).Any();
        }

        private static void StopNaviScan()
        {
            var installDir = GetNaviScanInstallPath();
            if (installDir == null) return;

            var filePath = Path.Combine(installDir, "bin", "NSConfig.exe");
            var arguments = "/stoponline";

            RunProcess(filePath, arguments);

            // Blocks the calling thread for 300 ms after the stop command is launched.
            System.Threading.Thread.Sleep(300);
        }

        private static void StartNaviScanOnlineProcess()
        {
            var installDir = GetNaviScanInstallPath();
            var filePath = Path.Combine(installDir, "bin", "NSConfig.exe");

            // Resulting command line: /npp:"<ProgramData>\DefaultProjects\<ROV type>\Config.nsp"
            // /online.
            var arguments = $"/npp:\"{GetDefaultNaviSuiteConfigFilePath()}\"";
            arguments += $" /online";

            try
            {
                RunProcess(filePath, arguments);
            }
            catch (Exception)
            {
                Alvetro.Utils.EMessageBox.Show("Could not start NaviScan.", "Failed to start NaviScan");
            }
        }
        #endregion

        #region NaviPacProcess

        public static void GoOnlineNaviPac()
        {
            try
            {
                if (!IsNaviPacInstalled(out var naviPacPath))
                {
                    if (naviPacPath is null) { naviPacPath = "EIVAHOME not set"; }

                    GlobalSingleton.LogError($"Could not locate install directory of NaviPac: {naviPacPath}");

                    EMessageBox.Show("Could not locate install directory of NaviPac. Sonar logging not started.");
                    return;
                }

                // Online state is read from whether a DataIONT process runs; if one does, this
                // call stops it and returns, so repeated calls alternate between start and stop.
                if (IsNaviPacOnlineRunning())
                {
                    StopNaviPac();
                    return;
                }

                StartNaviPacOnlineProcess();
            }
            catch (Exception exc)
            {
                GlobalSingleton.LogError($"Unable to start NaviPac: {exc}");
            }
        }

        private static bool IsNaviPacInstalled(out string path)
        {
            // Installed here only means the environment variable is set; no folder is checked.
            path = GetNaviPacInstallLocation();

            return GetNaviPacInstallLocation() != null;
        }

        public static bool IsNaviPacOnlineRunning()
        {
            return Process.GetProcessesByName("DataIONT").Length > 0;
        }

        private static void StopNaviPac()
        {
            RunProcess(Path.Combine(GetNaviPacInstallLocation(), "bin", "StopNaviPac.exe"));
        }

        private static void StartNaviPacOnlineProcess()
        {
            var filePath = Path.Combine(GetNaviPacInstallLocation(), "bin", "RunNP.exe");

            var arguments = $"\"{GetDefaultNaviPacProjectFilePath()}\"";
            arguments += $" -AllInclusive";

            try
            {
                RunProcess(filePath, arguments);
            }
            catch (Exception)
            {
                Alvetro.Utils.EMessageBox.Show("Could not start NaviPac.", "Failed to start NaviPac");
            }
        }
        #endregion

        #region Paths

        public static string GetMobulaConfigDirectory()
        {
            // Appending \.. makes the config folder a sibling of the install folder: install
            // folder A\B and variant V give A\B\..\<prefix> V Config. Each call logs all three
            // values, so a full StartNaviSuiteConfig run, which calls this twice, logs them twice.
            var bundleDirectory = EUtil.GetInstallFolder() + "\\..";
            var mobulaVariant = Utility.GetMobulaVariant();
            var configDir = $"{bundleDirectory}\\Mobula {mobulaVariant} Config";

            GlobalSingleton.LogMessage($"Mobula variant:\t{mobulaVariant}");
            GlobalSingleton.LogMessage($"Bundle directory:\t{bundleDirectory}");
            GlobalSingleton.LogMessage($"Config directory:\t{configDir}");
            return configDir;
        }

        public static string GetNaviSuiteConfigName()
        {
            return ConfigProcessName;
        }

        public static string GetNaviScanOnlineArguments()
        {
            var path = GetDefaultNaviSuiteConfigFilePath();

            return $"/online";
        }

        public static string GetNaviPacOnlineArguments()
        {
            var path = GetDefaultNaviPacProjectFilePath();

            return $"\"{path}\" -AllInclusive";
        }

        public static string GetDefaultNaviSuiteConfigFilePath()
        {
            // Resolves to <ProgramData>\DefaultProjects\<ROV type>\Config.nsp, so the project used
            // follows the ROV type reported by Utility.
            return GetConfigurationFileWithName("Config.nsp");
        }

        public static string GetDefaultNaviPacProjectFilePath()
        {
            return GetConfigurationFileWithName("Config.npp");
        }

        private static string GetConfigurationFileWithName(string configurationFileName)
        {
            return Path.Combine(GetConfigurationFilesForROVDirectory(), configurationFileName);
        }

        private static string GetConfigurationFilesForROVDirectory()
        {
            return Path.Combine(GetProgramDataDefaultProjectsDirectory(), Utility.GetROVType());
        }

        private static string GetProgramDataDefaultProjectsDirectory()
        {
            return Path.Combine(EUtil.GetProgramDataFolder(), "DefaultProjects");
        }

        private static string GetNaviPacInstallLocation()
        {
            // The null result for an unset variable matters: the path-building callers run only
            // after IsNaviPacInstalled has passed, since Path.Combine throws on null.
            return Environment.GetEnvironmentVariable("EIVAHOME");
        }

        /// <summary>
        /// Every launch in this class passes through here, so the log records each command before
        /// EProcess.Start runs it; arguments default to empty for the stop command.
        /// </summary>
        private static void RunProcess(string filePath, string arguments = "")
        {
            GlobalSingleton.LogMessage($"Starting process: {filePath}\t{arguments}");
            EProcess.Start(filePath, arguments);
        }
        #endregion
    }
}
