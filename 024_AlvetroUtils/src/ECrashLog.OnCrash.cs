using System;

namespace Alvetro.Utils
{
    public static partial class ECrashLog
    {
        /// <summary>Logs a caught exception: its type, message and stack trace.</summary>
        public static void sOnCrash(Exception e)
        {
            sLogMessage("Exception " + e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }
    }
}
