using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Alvetro.Utils
{
    /// <summary>
    /// The program's log: timestamped lines in GetLogDir()\&lt;application&gt;.log (also on the trace
    /// output), with nested scopes and the files being worked on, so a crash report shows what ran.
    /// </summary>
    public static partial class ECrashLog
    {
        private static readonly object _lock = new object();
        private static readonly List<string> scopes = new List<string>();
        private static readonly List<string> files = new List<string>();
        private static string logDir;

        /// <summary>The folder the log files are written to (created when missing).</summary>
        public static string GetLogDir()
        {
            if (logDir == null)
                logDir = EUtil.getTempFolder("Log");
            Directory.CreateDirectory(logDir);
            return logDir;
        }

        public static string GetLogFile()
        {
            return Path.Combine(GetLogDir(), EUtil.GetApplicationName() + ".log");
        }

        /// <summary>Writes the text as one line, with time and thread, to the log file and the trace output.</summary>
        public static void writeLogLine(string s)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)
                + " [" + Thread.CurrentThread.ManagedThreadId + "] " + s;
            System.Diagnostics.Trace.WriteLine(line);
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(GetLogFile(), line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>Logs a message, indented by the open scopes.</summary>
        public static void sLogMessage(string s)
        {
            int depth;
            lock (_lock) depth = scopes.Count;
            writeLogLine(new string(' ', 2 * depth) + s);
        }

        /// <summary>Opens a named scope and logs its start; returns the index sScopeEnd closes.</summary>
        public static int sScopeBeg(string name)
        {
            sLogMessage("BEGIN " + name);
            lock (_lock)
            {
                scopes.Add(name);
                return scopes.Count - 1;
            }
        }

        /// <summary>Closes the scope opened with index idx (and any opened inside it) and logs its end.</summary>
        public static void sScopeEnd(int idx)
        {
            string name = null;
            lock (_lock)
            {
                if (idx >= 0 && idx < scopes.Count)
                {
                    name = scopes[idx];
                    scopes.RemoveRange(idx, scopes.Count - idx);
                }
            }
            if (name != null) sLogMessage("END " + name);
        }

        /// <summary>Logs a failed check with its id (the id finds the place in the code); true checks log nothing.</summary>
        public static void sLogAssert(bool condition, long id)
        {
            if (!condition) sLogMessage("ASSERT failed: " + id);
        }

        /// <summary>Notes the file being read or written until sPopFile.</summary>
        public static void sPushFile(string file)
        {
            lock (_lock) files.Add(file);
            sLogMessage("Open file: " + file);
        }

        public static void sPopFile(string file)
        {
            lock (_lock)
            {
                int i = files.LastIndexOf(file);
                if (i >= 0) files.RemoveAt(i);
            }
            sLogMessage("Close file: " + file);
        }

        /// <summary>The files pushed and not yet popped, innermost last.</summary>
        public static List<string> GetOpenFiles()
        {
            lock (_lock) return new List<string>(files);
        }
    }
}
