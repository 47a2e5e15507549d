using System;
using System.IO;

namespace Alvetro.Utils
{
    public static partial class EFile
    {
        /// <summary>Creates the folder (and its parents); null, with an error message, when it cannot be made.</summary>
        public static DirectoryInfo CreateDirectory(string path)
        {
            try
            {
                ECrashLog.sLogMessage("Create directory: " + path);
                return Directory.CreateDirectory(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                report(e, path, true);
                return null;
            }
        }
    }
}
