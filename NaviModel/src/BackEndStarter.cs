/*
 * Handles a one-argument "backend" command: "start" runs the built backend console executable with
 * the config file path as its argument, "config" opens the XML config file in a text editor, and
 * "build" asks whether to open the backend or the demo instrument solution. All paths come from a
 * project root two folders above the install folder. Any exception is caught and logged.
 */
using Alvetro.Utils;
using System;
using System.Diagnostics;
using System.IO;

namespace NaviModel
{
    ///<summary>
    ///  A class to control Alvetro backend
    ///</summary>
    class BackEndStarter
    {
        private static void printUsage()
        {
            GlobalSingleton.LogMessage("Usage:");
            GlobalSingleton.LogMessage("backend start");
            GlobalSingleton.LogMessage("backend config");
            GlobalSingleton.LogMessage("backend build");
        }

        /// <summary>
        /// Anything other than exactly one argument matching start, config or build (ignoring case)
        /// prints the usage text.
        /// </summary>
        public static void s_onBackend(ENMSelectable.logWindowParams v)
        {
            try
            {                
                // For example, an install folder of C:\P\X\bin gives a root of C:\P.
                string projDir=Path.GetFullPath(Path.Combine(EUtil.GetInstallFolder(), "..\\.."));

                string backendSln = projDir + "\\AlvetroBackendConsole\\AlvetroBackendConsole.sln";
                string demoInstrumentSln = projDir + "\\AlvetroDemoInstrument\\AlvetroDemoInstrument.sln";
                string binDir= projDir + "\\AlvetroBackendConsole\\bin\\Release\\netcoreapp3.1";
                string backendExeNetCore = projDir + "\\AlvetroBackendConsole\\bin\\Release\\netcoreapp3.1\\AlvetroBackendConsole.exe";
                string configFile = projDir + "\\AlvetroBackendCore\\EivabackendConfig.xml";

                if (v.Length == 1 && v[0].ToLower() == "start")
                {
                    if (checkBackendStatus(backendExeNetCore))
                    {
                        // The bin folder is the working directory, so paths the backend resolves
                        // relative to it point at its own build output.
                        EProcess.Start(new ProcessStartInfo(backendExeNetCore, EUtil.gnufs(configFile)) { WorkingDirectory = binDir });
                    }
                }
                else if (v.Length == 1 && v[0].ToLower() == "config")
                {
                    GlobalSingleton.DataModel.StartTextEditor(configFile, false);
                }
                else if (v.Length == 1 && v[0].ToLower() == "build")
                {
                    // The result is the button index in the order of the pipe-separated list: 0
                    // opens the backend solution, 1 the demo instrument solution, and 2 (Cancel)
                    // does nothing.
                    int res=EMessageBox.Show("What to build?", "Backend build", "Backend|Demo Instrument|Cancel");
                    if (res == 2) return;
                    if (res == 0) EProcess.Start(backendSln);
                    if (res == 1) EProcess.Start(demoInstrumentSln);
                }
                else
                {
                    printUsage(); 
                }
            }
            catch(Exception e1)
            {
                GlobalSingleton.LogError("4fgbh "+e1.Message);
            }
        }

        /// <summary>
        /// Returns false only when the executable is missing; an old build just logs a warning.
        /// </summary>
        private static bool checkBackendStatus(string exe)
        {
            FileInfo fi = new FileInfo(exe);
            if (!fi.Exists)
            {
                GlobalSingleton.LogError("AlvetroBackEndConsole.exe could not be found at "+ exe);
                return false;
            }

            DateTime now = DateTime.Now;
            DateTime last = fi.LastWriteTime;
            // Truncating both times to midnight counts calendar days. For example, written Monday
            // 23:00 and now Tuesday 01:00 of the next week gives 8, which triggers the warning.
            now = new DateTime(now.Year, now.Month, now.Day);
            last = new DateTime(last.Year, last.Month, last.Day);
            int numDays = (int) (now-last).TotalDays;

            if (numDays > 7)
            {
                GlobalSingleton.LogError("AlvetroBackEndConsole is getting old. Last built " + numDays + " days ago");
            }
            
            GlobalSingleton.LogMessage("Starting backend built on " + last.ToStringVV() + ". " + exe);
            return true;
        }
    }
}
