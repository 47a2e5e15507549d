/*
 * Copies the newest matching installer executables from several network share folders into one
 * local folder, and only when the program runs under one specific Windows user name. For each
 * source folder, copylatest first clears leftover .temp files, then lists the .exe files whose
 * paths contain every filter word, newest first. It keeps the three newest of those plus any
 * written within the last seven days and copies the ones the target lacks. Last, it deletes target
 * files that match the same filters but are no longer in the kept set. run swallows every
 * exception, so an unreachable share or a locked file silently ends the pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Alvetro.Utils;

namespace NaviModel.BehindTheScene
{
    public class CopyInstallers
    {
        public static void run()
        {
            try
            {
                runrisky();
            }
            catch (Exception)
            {

            }
        }

        public static void runrisky()
        {
            // The user name is lower-cased before the comparison, so its case does not matter; for
            // any other user the method does nothing.
            if (Environment.UserName.ToLower() == "builduser")
            {
                copylatest(@"\\fileserver.example\data\Software\Software\NaviEdit", new string[] { "NaviEdit", "minimal", "main" }, @"C:\Users\builduser\OneDrive - Company\sw\latest");
                copylatest(@"\\fileserver.example\data\software\software\navimodel producer", new string[] { "NaviModel", "Internal", "main" }, @"C:\Users\builduser\OneDrive - Company\sw\latest");
                copylatest(@"\\fileserver.example\data\software\software\helmsman", new string[] { "Helmsman", "Internal", "main" }, @"C:\Users\builduser\OneDrive - Company\sw\latest");
                copylatest(@"\\fileserver.example\data\software\software\workflowmanager", new string[] { "WorkFlowManager" }, @"C:\Users\builduser\OneDrive - Company\sw\latest");
            }
        }

        static void copylatest(string sourcedir, string[] filters, string targetdir)
        {
            deleteTempFiles(targetdir);
            var currentFiles = getFiles(sourcedir, filters);
            currentFiles = relavant(currentFiles);

            foreach (var file in currentFiles)
            {
                string targetfile = Path.Combine(targetdir, Path.GetFileName(file));
                // A file already present under the same name is never overwritten, even if the
                // source copy is newer.
                if (!File.Exists(targetfile))
                {
                    // Copying under a .temp name and then renaming means a file with the final
                    // name is always complete; a copy cut short stays as .temp and is removed by
                    // deleteTempFiles on the next run.
                    File.Copy(file, targetfile + ".temp", true);
                    File.Move(targetfile + ".temp", targetfile);
                }
            }

            // From here on files are compared by file name only, so the source folder path plays
            // no part in the cleanup.
            currentFiles = currentFiles.Select(k => Path.GetFileName(k)).ToArray();
            var existingFiles = getFiles(targetdir, filters);
            foreach (var file in existingFiles)
            {
                var filename = Path.GetFileName(file);
                // Only target files matching the same filters are candidates, so unrelated files
                // in the target folder are left alone.
                if (!currentFiles.Contains(filename))
                {
                    File.Delete(file);
                }
            }
        }

        private static string[] relavant(string[] a)
        {
            List<string> rel = new List<string>();
            for (int i = 0; i < a.Length; i++)
            {
                // The input is sorted newest first. With ages of 1, 9, 12 and 20 days, the first
                // three are kept and the fourth is dropped; with ages of 1, 2, 3 and 5 days, all
                // four are kept.
                if (i < 3 || fileisnew(a[i]))
                {
                    rel.Add(a[i]);
                }
            }
            return rel.ToArray();
        }

        private static bool fileisnew(string fn)
        {
            return (DateTime.Now - new FileInfo(fn).LastWriteTime).TotalDays < 7;
        }

        private static void deleteTempFiles(string targetdir)
        {
            foreach (var file in Directory.GetFiles(targetdir, "*.temp")) {
                File.Delete(file);
            }
        }

        static string[] getFiles(string sourcedir, string[] filters)
        {
            var files = Directory.GetFiles(sourcedir, "*.exe").Where(k => acceptedByFilters(k, filters));
            return files.OrderByDescending(k => new FileInfo(k).LastWriteTime).ToArray();
        }

        private static bool acceptedByFilters(string fn, string[] filters)
        {
            foreach (var filter in filters)
            {
                // The match is case-sensitive and runs against the full path, directory included.
                if (!fn.Contains(filter))
                    return false;
            }
            return true;
        }
    }
}
