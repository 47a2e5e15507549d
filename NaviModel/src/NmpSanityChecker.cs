/*
 * Scans a saved project file, and the folder with the same name next to it, for lines holding
 * absolute drive or network paths. The scan stops at the first file that has one and warns the
 * user about it. Lines inside a LiveFolder block, lines inside a DBSurvey block marked external,
 * and lines carrying certain known tags are accepted. Any exception quietly ends the scan.
 */
using System;
using System.Linq;
using System.IO;
using SelroNor;
using DataIO;
using Alvetro.Utils;
using NaviModel;

namespace NaviModel
{
    class NmpSanityChecker
    {
        String nmpFile;
        String[] lines;
 
        public static void check(String nmpFile)
        {
            try
            {
                NmpSanityChecker checker = new NmpSanityChecker();

                if (!checker.checkFile(nmpFile))
                {
                    return;
                }

                // A project at proj\site.nmp gives the folder proj\site; the folder is checked
                // only when the project file itself passes.
                String folder = Path.Combine(Path.GetDirectoryName(nmpFile), Path.GetFileNameWithoutExtension(nmpFile));
                if (Directory.Exists(folder))
                {
                    checkDirectory(folder);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recurses depth first through ASCII files only, with a new checker for each file because
        /// a checker holds that file's lines. The first failure stops the whole walk, so at most
        /// one warning appears.
        /// </summary>
        private static Boolean checkDirectory(String dir)
        {
            foreach (String file in Directory.GetFiles(dir))
            {
                if (EUtil.IsAsciiFile(file) && !new NmpSanityChecker().checkFile(file))
                {
                    return false;
                }
            }
            foreach (String subdir in Directory.GetDirectories(dir))
            {
                if (!checkDirectory(subdir))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first flagged line is examined: if it carries one of the accepted tags the file
        /// passes, and later lines are not checked. The line number in the message is the
        /// zero-based index.
        /// </summary>
        private Boolean checkFile(String nmpFile)
        {
            this.nmpFile = nmpFile;
            lines = File.ReadAllLines(nmpFile);
            int line = getLineThatContainsAbsolutePath();
            if (line < 0)
            {
                return true;
            }

            if (lines[line].Contains("<DBFile>")) { return true; }
            if (lines[line].Contains("<EventFile>")) { return true; }
            if (lines[line].Contains("<FolderToMonitor>")) { return true; }
            if (lines[line].Contains("<recordPath>")) { return true; }
            if (lines[line].Contains("<RecordFolder>")) { return true; }
            if (lines[line].Contains("<S>")) { return true; }

            int result = EMessageBox.Show("Absolute path found at\n" + nmpFile + " (line " + line + ")\n\nThe saved project contains an absolute path to a file or a folder. Paths should typically be saved relatively, so the project can be moved to another drive.", "ABSOLUTE PATH IN PROJECT", "Let me see, open containing folder|I don't care", MessageIcon.Warning, null);
            // Option 0 opens the folder containing the file; option 1 shows a short follow-up
            // message.
            if (result == 0) { EUtil.OpenFolder(nmpFile); }
            if (result == 1) { EMessageBox.Show("You should!", "I don't care", "I will"); }

            return false;
        }

        /// <summary>
        /// Searches backward from startingFrom, including that line, for a whole line that equals s
        /// after trimming and ignoring case; returns -1 when none is found.
        /// </summary>
        private Int32 findPrev(int startingFrom, String s)
        {
            s.ToLower();
            for (int i = startingFrom; i >= 0; i--)
            {
                if (lines[i].Trim().ToLower() == s.ToLower())
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Searches forward in the same way, but returns lines.Length when nothing is found, so an
        /// unclosed block runs to the end of the file.
        /// </summary>
        private Int32 findNext(int startingFrom, String s)
        {
            s.ToLower();
            int i = startingFrom;
            for (; i < lines.Length; i++)
            {
                if (lines[i].Trim().ToLower() == s.ToLower())
                {
                    return i;
                }
            }
            return i;
        }

        /// <summary>
        /// Matches drive roots c: to f: followed by a backslash, or a double backslash as used in
        /// network paths; other drive letters are not matched.
        /// </summary>
        private Boolean lineContainsAbsolutePath(int i)
        {
            String line = lines[i].ToLower();
            if (line.Contains("c:\\")) { return true; }
            if (line.Contains("d:\\")) { return true; }
            if (line.Contains("e:\\")) { return true; }
            if (line.Contains("f:\\")) { return true; }
            if (line.Contains("\\\\")) { return true; }
            return false;
        }

        private int getLineThatContainsAbsolutePath()
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (lineContainsAbsolutePath(i) && !lineIsPathToExternalDBSurvey(i) && !lineIsPathToExternalLiveFolder(i))
                {
                    return i;
                }
            }
            return -1;
        }

        private Boolean lineIsPathToExternalDBSurvey(int i)
        {
            int p = findPrev(i, "<DBSurvey>");
            if (p == -1)
            {
                return false;
            }
            int n = findNext(p, "</DBSurvey>");
            if (p < i && i < n)
            {
                for (int j = p; j <= n; j++)
                {
                    if (lines[j].Trim() == "<External>TRUE</External>")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any line strictly inside a LiveFolder block is accepted, with no External marker
        /// required.
        /// </summary>
        private Boolean lineIsPathToExternalLiveFolder(int i)
        {
            int p = findPrev(i, "<LiveFolder>");
            if (p == -1)
            {
                return false;
            }
            int n = findNext(p, "</LiveFolder>");
            if (p < i && i < n)
            {
                return true;
            }
            return false;
        }

    }
}
