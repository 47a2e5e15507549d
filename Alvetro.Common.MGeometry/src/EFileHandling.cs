/*
 * Provides paths under a per-application folder in the system temp directory, named after the
 * entry assembly's product name. getTempFileName reserves a fresh name there by creating an empty
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Alvetro.Common.MGeometry
{
    public class EFileHandling
    {
        public static string getTempFileName(string extension = ".tmp")
        {
            // Make non existing, unique file name
            string sFile = Guid.NewGuid().ToString() + extension;
            // Prefix path and write empty file to disk
            string sTempFile = System.IO.Path.Combine(getTempFolder(), sFile);

            // Creating and closing an empty file makes the name exist on disk before it is
            // returned.
            File.Create(sTempFile).Close();

            return sTempFile;
        }

        public static string getTempFolder(string fileName = null)
        {
            // CreateDirectory does nothing when the folder exists; a fileName argument adds and
            // creates one subfolder.
            string sTempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), GetApplicationName()).TrimEnd('\\');
            System.IO.Directory.CreateDirectory(sTempFolder);
            if (fileName != null)
            {
                sTempFolder = System.IO.Path.Combine(sTempFolder, fileName);
                System.IO.Directory.CreateDirectory(sTempFolder);
            }
            return sTempFolder;
        }

        public static string GetApplicationName()
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductName;
        }
    }
}
