using Alvetro.Utils;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Alvetro.Common.AlertCenter;

namespace NaviModel.Dredging
{
    /// <summary>
    /// Starts, reloads and stops the external positioning and data-monitoring programs. Blocking
    /// waits run either on a background task or in the stop path that runs on exit.
    /// </summary>
    public class ManageExternalPrograms
    {
        public void StartAllExternalPrograms(string npConfigPath, string dmConfigPath)
        {
            // Both config paths are required; if either is missing, neither program is started.
            if (string.IsNullOrEmpty(npConfigPath) || string.IsNullOrEmpty(dmConfigPath))
            {
                // No need to start NP and/or DM.
                EMessageBox.Show("Config files not defined for NaviPac and/or DataMon. Thus, NaviPac and DataMon not started.", "Program loading info");
                return;
            }

            if (Environment.GetEnvironmentVariable("EIVAHOME") == null)
            {
                EMessageBox.Show("Could not locate NaviPac install directory. Thus, NaviPac and DataMon could not be started.", "Program loading warning");
                return;
            }

            // Since this task may take some time to finish, do it in background.
            Task.Run(() =>
                     {
                         // NaviPac starts before DataMon on the same task, so DataMon is launched
                         // only after StartNaviPac returns, which can take up to about six
                         // seconds.
                         StartNaviPac(npConfigPath);
                         StartDataMon(dmConfigPath);
                     });
        }

        public void StopAllExternalPrograms()
        {
            // The first call may show a modal Yes/No question, so it must run where a message box
            // can be shown.
            if (!WeShouldStopExternalPrograms())
                return;
            StopNaviPac();
            StopDataMon();
        }

        public void ReloadDataMon(string dmConfigPath)
        {
            Task.Run(() =>
                     {
                         StopDataMon();
                         // Gives the killed DataMon a second to release its files before a new
                         // instance is started with the new config.
                         Thread.Sleep(1000);
                         StartDataMon(dmConfigPath);
                     });
        }

        public void StopDataMon()
        {
            // Kills every process named DataMon, including instances this class did not start.
            KillProcess("DataMon");
        }

        /// <summary>
        /// Problems here are reported through AlertAbout rather than a blocking dialog, because
        /// this normally runs on the background task.
        /// </summary>
        protected void StartNaviPac(string npConfigPath)
        {
            if (!File.Exists(npConfigPath))
            {
                AlertAbout.Error("NaviPac loader", "Could not find NaviPac config file: " + npConfigPath + ". Please restore the file and restart UCA.");
                return;
            }

            if (IsNaviPacRunning())
            {
                AlertAbout.Warning("NaviPac loader", "Could not load NaviPac because it is already running.");
                return;
            }

            try
            {
                // Checked again because StartNaviPac can be called without going through
                // StartAllExternalPrograms.
                if (Environment.GetEnvironmentVariable("EIVAHOME") == null)
                {
                    AlertAbout.Error("NaviPac loader", "Could not locate NaviPac install directory. NaviPac not started.");
                    return;
                }

                // Following code modifies the np file on and off. If the file gets modified between here and the 
                // NaviPac process initializes, we may get a file access violation. To be sure it is not an issue,
                // load the current content of the file into buffer1. 
                var buffer1 = XDocument.Load(npConfigPath);
                // then make the modification into that buffer
                buffer1.Descendants("NaviPacProject").FirstOrDefault().SetAttributeValue("allInclusive", true);
                // Now see if the buffer1 is different from the file that is on the disk
                if (!XNode.DeepEquals(buffer1, XDocument.Load(npConfigPath)))
                {
                    // Now we can save the np-file that has "allInclusive" = true in it:
                    buffer1.Save(npConfigPath);
                } // Else we just continue.

                // The path is quoted here; RunSchTask strips the quotes again before writing it to
                // startProject.np.
                StartNaviPacInternal($"\"{npConfigPath}\"");

                GlobalSingleton.LogMessage("NaviPac started.");
            }
            catch (Exception e)
            {
                // Don't want to use eMessageBox since this call may (will) take time if NaviPac is running.
                AlertAbout.Error("NaviPac loader", "An error was encountered when trying to open NaviPac: " + e);
            }
        }

        /// <summary>
        /// Returns when the DataIONT process appears or after about six seconds, whichever comes
        /// first. A timeout is not reported as an error.
        /// </summary>
        private void StartNaviPacInternal(string arguments)
        {
            // PROCINF.DB is deleted before both starting and stopping, so a stale copy is never
            // left in place.
            DeletePossibleCorruptFile();
            RunSchTask(arguments);

            // Wait for external app to finish before returning because using synchronous run 
            // to ensure the command has processed before exiting
            Thread.Sleep(1000);
            // Polls every 100 ms for up to 5 seconds after the fixed 1 second wait.
            var timeout = DateTime.Now.AddSeconds(5);
            while (!IsNaviPacRunning())
            {
                Thread.Sleep(100);
                if (DateTime.Now > timeout)
                    break;
            }
        }

        private void StopNaviPac()
        {
            DeletePossibleCorruptFile();

            // The scheduled task reads startProject.np, so "stopNaviPac" is written there instead
            // of a project path to make the same task stop NaviPac.
            RunSchTask("stopNaviPac");
            // Wait for external app to finish before returning because using synchronous run 
            // to ensure the command has processed before exiting
            var timeout = DateTime.Now.AddSeconds(10);
            // Gives NaviPac up to 10 seconds to exit; after that the method returns even if it is
            // still running.
            while (IsNaviPacRunning())
            {
                Thread.Sleep(100);
                if (DateTime.Now > timeout)
                    break;
            }
        }

        /// <summary>
        /// Does nothing when EIVAHOME is not set.
        /// </summary>
        private void DeletePossibleCorruptFile()
        {
            var alvetroHome = Environment.GetEnvironmentVariable("EIVAHOME");
            if (alvetroHome == null)
                return;

            var procinfFile = Path.Combine(alvetroHome, @"db", "PROCINF.DB");
            if (File.Exists(procinfFile))
                File.Delete(procinfFile);
        }

        // Returns true if the process was started successfully
        // Throws exception if task could not start process
        private bool RunSchTask(string arguments)
        {
            if (!Directory.Exists(GetNaviPacProgramDataFolder()))
                Directory.CreateDirectory(GetNaviPacProgramDataFolder());
            // The file holds only the unquoted argument, overwriting whatever the previous start
            // or stop wrote.
            File.WriteAllText(Path.Combine(GetNaviPacProgramDataFolder(), "startProject.np"), arguments.Trim(new char[] { '"' }));
            // Starting through schtasks runs NaviPac via the AlvetroRunNP task rather than as a
            // child of this process.
            if (!RunProcess("schtasks", out var stdOut, out var exitCode, "/Run /TN AlvetroRunNP"))
            {
                // Only a nonzero exit within one second reaches this dialog; a schtasks call that
                // is still running counts as success.
                MessageBox.Show($"Could not start NaviPac\nErrorCode:{exitCode}\n{stdOut}", "Failed to start NaviPac", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        public static string GetNaviPacProgramDataFolder()
        {
            return Path.GetDirectoryName(EUtil.GetProgramDataFolder()) + "\\NaviPac";
        }

        private void RunProcess(string filePath, string arguments = "")
        {
            RunProcess(filePath, out _, out _, arguments);
        }

        /// <summary>
        /// Returns true when the process exits with code 0 within 1 second, and also when it has
        /// not exited by then. The exit code is -1 in the second case.
        /// </summary>
        private bool RunProcess(string filePath, out string stdOut, out int exitCode, string arguments = "")
        {
            EProcess process = new EProcess();
            process.StartInfo.FileName = filePath;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Provide up to 1 second for process to finish
            if (process.WaitForExit(1000))
            {
                exitCode = process.ExitCode;
                stdOut = process.StandardOutput.ReadToEnd();
            }
            else
            {
                // Process didn't exit
                exitCode = -1;
                // This read blocks until the process closes its output, so the one second limit
                // does not bound the total wait.
                stdOut = process.StandardOutput.ReadToEnd();
                process.Exited += (sender, args) =>
                                  {
                                      var _ = process.ExitCode;
                                  };
                return true;
            }

            return exitCode == 0;
        }

        private bool IsNaviPacRunning()
        {
            // NaviPac is considered running when a process named DataIONT exists.
            return Process.GetProcessesByName("DataIONT").Length > 0;
        }

        private void StartDataMon(string dmConfigPath)
        {
            if (!File.Exists(dmConfigPath))
            {
                AlertAbout.Error("DataMon loader", "Could not find DataMon config file: " + dmConfigPath + ". Please restore the file and restart UCA.");
                return;
            }

            if (Process.GetProcessesByName("DataMon").Length > 0)
            {
                AlertAbout.Warning("DataMon loader", "Could not load DataMon because it is already running");
                return;
            }

            try
            {
                var alvetroHome = Environment.GetEnvironmentVariable("EIVAHOME");
                if (alvetroHome == null)
                {
                    AlertAbout.Error("DataMon loader", "Could not locate NaviPac install directory. DataMon not started.");
                    return;
                }

                // Starts DataMon.exe from the Bin folder under EIVAHOME, passing the config path
                // in quotes so paths with spaces stay one argument.
                EProcess.Start(Path.Combine(alvetroHome, "Bin" + "\\" + "DataMon.exe"), $"\"{dmConfigPath}\"");

                GlobalSingleton.LogMessage("DataMon started.");
            }
            catch (Exception e)
            {
                // Don't want to use eMessageBox since this call may (will) take time if DataMon is running.
                AlertAbout.Error("DataMon loader", "An error was encountered when trying to open DataMon: " + e);
            }
        }

        protected bool WeShouldStopExternalPrograms()
        {
            // The answer is asked once and stored under StopExternalApps, so later exits reuse it
            // without asking again.
            if (!Recent.doKeyExist("StopExternalApps"))
            {
                MessageBoxResult result = MessageBox.Show("Should closing of UCA also close DataMon and stop NaviPac?", "Stop External Applications?", MessageBoxButton.YesNo);
                Recent.setBool("StopExternalApps", result == MessageBoxResult.Yes);
            }
            return Recent.getBool("StopExternalApps");
        }

        private static void KillProcess(string processName)
        {
            foreach (Process p in Process.GetProcessesByName(processName))
            {
                try
                {
                    p.Kill();
                    // Waits with no timeout, so a process that ignores the kill blocks the caller.
                    p.WaitForExit();
                }
                catch (Exception)
                {
                    // Process already exited
                }
            }
        }

    }
}
