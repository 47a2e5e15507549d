/*
 * Appends timestamped diagnostic lines to one text file per machine in a shared network folder,
 * and does nothing unless robotLog is set.
 */
using System;
using System.IO;

namespace Alvetro.Utils
{
    /// <summary>
    /// Accumulate diagnostic information in a log file (for remote absences of Debuggers)
    /// </summary>
	public class RobotDiagnostics
    {
        /// <summary>
        /// Lock object that serialises writes from threads of this process, so their lines do not
        /// interleave in the file.
        /// </summary>
        static object l = new object();
        public static bool robotLog = false;
        public static int rev = 0;
        public static void log(string logid_five_random_digits, string message)
        {
            if (!robotLog)
                return;
            lock (l)
            {
                // Parsed once from the fourth dot-separated part of the application version, which
                // must be an integer, then reused.
                if (rev == 0)
                    rev = int.Parse(EUtil.GetApplicationVersionSVNRevCompensated().Split('.')[3]);

                //just in case someone did not provide string.
                if (message == null) message = "null";

                string underuse = @"\\fileserver.example\data\DataSets\Internal_use_only\RobotTests\robotdiagnosticslog";
                Directory.CreateDirectory(underuse);
                // Opened in append mode and reopened for every line.
                var output = new StreamWriter(Path.Combine(underuse, Environment.MachineName) + ".txt", true);
                output.WriteLine(DateTime.Now.ToStringEE() + " " + rev.ToString() + " "+ logid_five_random_digits + ": " + message);
                output.Close();
            }
        }
    }
}
