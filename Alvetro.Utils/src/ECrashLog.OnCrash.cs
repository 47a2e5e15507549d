using System;

namespace Alvetro.Utils
{
    public static partial class ECrashLog
    {
        /// <summary>Logs a caught exception: its type, message and stack trace (or hands it to crashEater when one is set).</summary>
        public static void sOnCrash(Exception e)
        {
            if (crashEater != null) { crashEater(e); return; }
            sLogMessage("Exception " + e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }
    }
}
