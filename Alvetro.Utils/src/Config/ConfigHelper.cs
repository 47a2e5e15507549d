/*
 * Launches and toggles external tools. GoOnline flips NaviScan online mode, and optionally NaviPac
 * online mode, by stopping whichever is running and starting whichever is not. The
 * OpenNaviSuiteConfig and OpenNaviPac overloads start a tool only when it is installed and not
 * already running, and report the outcome as a HelperResponse. NaviScan's install is found from a
 * registry value and NaviPac's from an environment variable naming a home directory.
 * GetDefaultNaviPacProjectFilePath picks a project from the ini file, the Db folder or a
 * program-data default, and MutexHelper serialises ini access.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Alvetro.Common.SystemExtensions;
using Microsoft.Win32;

namespace Alvetro.Utils.Config
{
	public static class ConfigHelper
	{
		public static void GoOnline()
		{
			GoOnline(false);
		}

		public static void GoOnline(bool naviPacShouldGoOnline)
		{
			GoOnline(naviPacShouldGoOnline, null, null);
		}

		/// <summary>
		/// Toggles rather than only starts: a tool that is already running is stopped instead.
		/// NaviScan is handled first, and failures inside the helpers are swallowed, so callers get
		/// no signal.
		/// </summary>
		public static void GoOnline(bool naviPacShouldGoOnline, string naviScanArguments, string naviPacArguments)
		{
			GoOnlineNaviScanOnline(naviScanArguments);

			if (naviPacShouldGoOnline)
			{
				GoOnlineNaviPac(naviPacArguments);
			}
		}

		static void GoOnlineNaviScanOnline(string naviScanArguments)
		{
			try
			{
				if (!NaviScanInstalled())
					return;

				if (NaviScanRunning())
				{
					StopNaviScanOnlineProcess();
					return;
				}

				StartNaviScanOnlineProcess(naviScanArguments);
			}
			catch (Exception) { }
		}

		public static HelperResponse OpenNaviSuiteConfig(string naviSuiteConfigDirectoryName, string naviSuiteConfigExeName, string naviSuiteConfigProcessName)
		{
			return OpenNaviSuiteConfig(naviSuiteConfigDirectoryName, naviSuiteConfigExeName, naviSuiteConfigProcessName, null);
		}

		/// <summary>
		/// Returns NotInstalled when the directory is missing and AlreadyRunning when a process
		/// with the given name exists; otherwise it returns Started, or Error on any exception.
		/// </summary>
		public static HelperResponse OpenNaviSuiteConfig(string naviSuiteConfigDirectoryName, string naviSuiteConfigExeName, string naviSuiteConfigProcessName, string naviSuiteConfigExeArguments)
		{
			try
			{
				if (!NaviSuiteConfigInstalled(naviSuiteConfigDirectoryName))
					return HelperResponse.NotInstalled;

				if (NaviSuiteConfigRunning(naviSuiteConfigProcessName))
					return HelperResponse.AlreadyRunning;

				return StartNaviSuiteConfigProcess(naviSuiteConfigDirectoryName, naviSuiteConfigExeName, naviSuiteConfigExeArguments);
			}
			catch (Exception) { return HelperResponse.Error; }
		}

		static bool NaviScanInstalled()
		{
			return GetNaviScanInstallPath() != null;
		}

		static bool NaviScanRunning()
		{
			return Process.GetProcessesByName("NaviScan").Any();
		}

		static void StartNaviScanOnlineProcess(string naviScanArguments)
		{
			try
			{
				if (naviScanArguments == null)
					naviScanArguments = string.Empty;

				RunProcess(Path.Combine(GetNaviScanInstallPath(), "bin", "NSConfig.exe"), naviScanArguments);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Runs NSConfig.exe with /stoponline, then blocks the calling thread for 300 ms before
		/// returning.
		/// </summary>
		static void StopNaviScanOnlineProcess()
		{
			try
			{
				const string FILE_PATH = "NSConfig.exe";
				var filePath = Path.Combine(GetNaviScanInstallPath(), "bin", FILE_PATH);
				string arguments = "/stoponline";
				RunProcess(filePath, arguments);
				Thread.Sleep(300);
			}
			catch (Exception) { }
		}

		static bool NaviSuiteConfigInstalled(string naviSuiteConfigPath)
		{
			return Directory.Exists(naviSuiteConfigPath);
		}

		/// <summary>
		/// GetProcessesByName matches the process name without the .exe extension.
		/// </summary>
		static bool NaviSuiteConfigRunning(string naviSuiteConfigProcessName)
		{
			return Process.GetProcessesByName(naviSuiteConfigProcessName).Any();
		}

		static HelperResponse StartNaviSuiteConfigProcess(string naviSuiteConfigDirectoryName, string naviSuiteConfigExeName, string naviSuiteConfigExeArguments)
		{
			try
			{
				// A case-sensitive substring test: "Tool" becomes "Tool.exe", while "Tool.exe" is
				// left as is.
				if (!naviSuiteConfigExeName.Contains(".exe"))
					naviSuiteConfigExeName += ".exe";
				RunProcess(naviSuiteConfigDirectoryName + "\\" + naviSuiteConfigExeName, naviSuiteConfigExeArguments);
				return HelperResponse.Started;
			}
			catch (Exception) { return HelperResponse.Error; }
		}

		static void GoOnlineNaviPac(string naviPacArguments)
		{
			try
			{
				if (!NaviPacInstalled())
					return;

				if (NaviPacOnlineRunning())
				{
					StopNaviPacOnlineProcess();
					return;
				}

				StartNaviPacOnlineProcess(naviPacArguments);
			}
			catch (Exception) { }
		}

		static void StartNaviPacOnlineProcess(string naviPacArguments)
		{
			try
			{
				if (naviPacArguments == null)
					naviPacArguments = string.Empty;

				RunProcess(Path.Combine(GetNaviPacInstallDirectory(), "bin", "RunNP.exe"), naviPacArguments);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Unlike the start path, this has no local catch; the handler in GoOnlineNaviPac absorbs
		/// its exceptions.
		/// </summary>
		static void StopNaviPacOnlineProcess()
		{
			var filePath = Path.Combine(GetNaviPacInstallDirectory(), "bin", "StopNaviPac.exe");
			var arguments = string.Empty;
			RunProcess(filePath, arguments);
		}

		public static HelperResponse OpenNaviPac()
		{
			return OpenNaviPac(null);
		}

		public static HelperResponse OpenNaviPac(string naviPacExeArguments)
		{
			try
			{
				if (!NaviPacInstalled())
					return HelperResponse.NotInstalled;

				if (NaviPacRunning())
					return HelperResponse.AlreadyRunning;

				return StartNaviPacProcess(naviPacExeArguments);
			}
			catch (Exception) { return HelperResponse.Error; }
		}

		static bool NaviPacInstalled()
		{
			return !string.IsNullOrEmpty(GetNaviPacInstallDirectory());
		}

		/// <summary>
		/// The install directory is the environment variable's value itself. It is null when the
		/// variable is unset or the folder is absent, because Directory.Exists returns false for
		/// null.
		/// </summary>
		static string GetNaviPacInstallDirectory()
		{
			string alvetroHome = Environment.GetEnvironmentVariable("EIVAHOME");

			if (!Directory.Exists(alvetroHome))
				return null;

			return alvetroHome;
		}

		/// <summary>
		/// The result depends only on whether a NaviScan process exists, since the first test also
		/// requires it; NaviPac online state alone never changes the icon.
		/// </summary>
		public static string GetSonarLoggingIcon()
        {
			if (NaviPacOnlineRunning() && NaviScanRunning())
				return "Mobula_RunSensorSetup_toggleon";

            if (NaviScanRunning())
                return "Mobula_RunSensorSetup_toggleon";

            return "Mobula_RunSensorSetup";
        }

		static bool NaviPacRunning()
		{
			return Process.GetProcessesByName("NaviPac").Any();
		}

		/// <summary>
		/// Online mode counts as running when a kernelNT process exists, which is separate from the
		/// NaviPac process that OpenNaviPac checks.
		/// </summary>
		static bool NaviPacOnlineRunning()
        {
			return Process.GetProcessesByName("kernelNT").Any();
        }

		static HelperResponse StartNaviPacProcess(string naviPacExeArguments)
		{
			try
			{
				RunProcess(Path.Combine(GetNaviPacInstallDirectory(), "bin", "NaviPac.exe"), naviPacExeArguments);
				return HelperResponse.Started;
			}
			catch (Exception) { return HelperResponse.Error; }
		}

		/// <summary>
		/// Reads LatestInstallDir under the current user's NaviScan key and yields null when the
		/// value is missing or not a string.
		/// </summary>
		static string GetNaviScanInstallPath()
		{
			return Registry.GetValue(@"HKEY_CURRENT_USER\Software\Alvetro\NaviScan", "LatestInstallDir", null) as string;

		}

		static void RunProcess(string filePath, string arguments)
		{
			if (arguments == null)
				arguments = string.Empty;

			EProcess.Start(filePath, arguments);
		}

		public static bool IsNaviPacEnabled()
		{
			string eivahome = GetNaviPacInstallDirectory();
			return eivahome == null ? false : Directory.Exists(eivahome);
		}

		public static string GetNaviSuiteConfigName()
		{
			return "NaviSuiteConfig";
		}

		public static string GetNaviScanOnlineArguments()
		{
			return "/online";
		}

		public static string GetNaviPacOnlineArguments()
		{
			// Quoting the project path keeps a path that contains spaces as a single argument.
			return string.Concat("\"" + GetDefaultNaviPacProjectFilePath() + "\"", " -AllInclusive");
		}

		public static string GetDefaultNaviSuiteConfigFilePath()
		{
			return GetConfigurationFileWithName("Config.nsp");
		}

		/// <summary>
		/// Fallback order: the ini StartupProjectFile when a Setup folder exists and names one,
		/// then the newest .npp in Db, then Config.npp under the program-data DefaultProjects
		/// folder. That last file is also used when no install directory exists.
		/// </summary>
		public static string GetDefaultNaviPacProjectFilePath()
		{
			string alvetroHome = GetNaviPacInstallDirectory();
			if (alvetroHome == null)
				return GetConfigurationFileWithName("Config.npp");

			string naviPacDB = Path.Combine(alvetroHome, "Db");
			string filePath;

			if (Directory.Exists(Path.Combine(alvetroHome, "Setup")))
			{
				filePath = DefaultNaviPacProjectFilePath();
				if (!string.IsNullOrEmpty(filePath))
                    return filePath;
				
			}

			if (!Directory.Exists(naviPacDB))
				return GetConfigurationFileWithName("Config.npp");

			filePath = GetRecentlySavedNavipacProjectFromDBDir(naviPacDB);
			if (!string.IsNullOrEmpty(filePath))
                return filePath;
			
			return GetConfigurationFileWithName("Config.npp");
		}	

		static string DefaultNaviPacProjectFilePath()
		{
			const string INI_SECTION = "notes";
			const string INI_KEY = "StartupProjectFile";
			return GetFromNavipacIni(INI_SECTION, INI_KEY);
		}
		
	  /// <summary>
	  /// Reads a value from navipac.ini in the home directory's Setup folder while holding the
	  /// shared ini mutex. It returns an empty string when the variable is unset, the file is
	  /// missing, the value is empty or reading fails; a failure is also written to the crash log.
	  /// </summary>
	  public static string GetFromNavipacIni(string section, string startupprojectfile)
	  {
		  string alvetroHome = Environment.GetEnvironmentVariable("EIVAHOME");
		  if (alvetroHome == null)
			  return "";
		  string iniFilePath = Path.Combine(Path.Combine(alvetroHome, "Setup"), "navipac.ini");
           if (File.Exists(iniFilePath))
           {
               try
               {
				   Config.ConfigHelper.MutexHelper.MutexIniTake();
                   EUtil.IniFile ini = new EUtil.IniFile(iniFilePath);
                   string filename = ini.IniReadValue(section, startupprojectfile);
                   if (!string.IsNullOrEmpty(filename))
                       return filename;
               }
               catch (Exception e)
               {
                   ECrashLog.writeLogLine(e.ToString());
               }
               finally
               {
				   Config.ConfigHelper.MutexHelper.MutexIniLeave();
               }
           }
           return "";
        }

		static string GetRecentlySavedNavipacProjectFromDBDir(string navipacDB)
		{
			DirectoryInfo di = new DirectoryInfo(navipacDB);
			// Picks the .npp file with the latest LastWriteTime, comparing the extension
			// case-insensitively and searching the top-level folder only.
			FileInfo mostRecentlyChangedFile = di.GetFiles()
								  .Where(f => f.Extension.Equals(".npp", StringComparison.OrdinalIgnoreCase))
								  .MaxBy(f => f.LastWriteTime);

            if (mostRecentlyChangedFile == null)
                return "";

			return mostRecentlyChangedFile.FullName;
		}

		static string GetConfigurationFileWithName(string configurationFileName)
		{
			return Path.Combine(GetConfigurationFile(), configurationFileName);
		}

		static string GetConfigurationFile()
		{
			// Path.Combine with a single argument returns it unchanged, so this is just the
			// DefaultProjects folder.
			return Path.Combine(GetProgramDataDefaultProjectsDirectory());
		}
		
		static string GetProgramDataDefaultProjectsDirectory()
		{
			return Path.Combine(EUtil.GetProgramDataFolder(), "DefaultProjects");
		}
		
		

		#region MutexHelper
        /// <summary>
        /// Named mutexes are visible to other processes, so these locks coordinate ini and services
        /// access across programs as well as threads. Each Take must be paired with Leave on the
        /// same thread, because ReleaseMutex throws when the caller does not own the mutex.
        /// </summary>
        public static class MutexHelper
        {
            private static Mutex m_mutexIni = new Mutex(false, "ENaviPacIniLocked::g_mtxLock");
			private static Mutex m_mutexServices = new Mutex(false, "EHttpServicesLocked::g_mtxLock");

            public static void MutexIniTake()
            {
                try
                {
                    // WaitOne blocks with no timeout. An AbandonedMutexException still grants
                    // ownership to the caller, so it is ignored and the matching Leave must still
                    // follow.
                    m_mutexIni.WaitOne();
                }
                catch (AbandonedMutexException) { }
			}

			public static void MutexIniLeave()
            {
                m_mutexIni.ReleaseMutex();
			}

			
			public static void MutexServicesTake()
            {
                try
                {
                    m_mutexServices.WaitOne();
                }
                catch (AbandonedMutexException) { }
			}

			public static void MutexServicesLeave()
            {
                m_mutexServices.ReleaseMutex();
            }
        }
		#endregion
	}
}
