using System;
using System.IO;

namespace Alvetro.Common.Licence.EUtil
{
    /// <summary>
    /// The licence dialogs' log: timestamped lines in the temp folder's Licence.log, and on the trace output.
    /// </summary>
    public static class ECrashLog
    {
        private static readonly object _lock = new object();
        private static bool _attached;

        private static string LogFile => Path.Combine(EUtil.getTempFolder(null), "Licence.log");

        public static void sLogMessage(string message)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            System.Diagnostics.Trace.WriteLine(line);
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch
                {
                }
            }
        }

        /// <summary>Logs exceptions that no handler catches (once per process).</summary>
        public static void Attach()
        {
            if (_attached)
                return;
            _attached = true;
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                sLogMessage(new ECrashLogException("Unhandled exception", e.ExceptionObject as Exception).ToString());
        }
    }
}
