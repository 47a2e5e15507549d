/*
 * Compares the current contents of the install folder with a snapshot stored as c:\temp\<folder
 * name>.txt, and reports the entries that were added or removed. checkForChangesInExecutableDir is
 * the entry point and must run first, because it sets exedir, which every other method reads.
 * Files and subfolders are listed by name, with folders marked by a "<DIR>" prefix. Differences go
 * to a timestamped change list in c:\temp and a message box.
 */
using Alvetro.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel {
    class BinDirChangeChecker
    {
        string exedir;

        public void checkForChangesInExecutableDir()
        {
            exedir = EUtil.GetInstallFolder();
            List<string> nowfiles = getNowFiles();
            List<string> filelist = loadFileList();
            // With no snapshot, or an empty one, the current listing becomes the baseline, so the
            // first run reports nothing.
            if(filelist.Count == 0)
            filelist.AddRange(nowfiles);
            List<string> allfiles = mergeLists(nowfiles, filelist);

            nowfiles.Sort();
            filelist.Sort();
            allfiles.Sort();
            List<string> newfiles = new List<string>();
            List<string> remfiles = new List<string>();
            // allfiles is the union of both lists. An entry missing from the current listing was
            // removed, and one missing from the snapshot is new. Example: snapshot {a, b}, now {b,
            // c} gives the union {a, b, c}, with a removed and c new.
            foreach(var f in allfiles)
            {
                if (!nowfiles.Contains(f))
                    remfiles.Add(f);
                if (!filelist.Contains(f))
                    newfiles.Add(f);
            }
            // The snapshot is replaced before the message is shown, so each change is reported
            // only once.
            File.WriteAllLines(getFileListFilename(), nowfiles);
            if(newfiles.Count > 0 || remfiles.Count > 0)
                showMessageAboutChanges(newfiles, remfiles);
        }

        private void showMessageAboutChanges(List<string> newfiles, List<string> remfiles)
        {
            var dirname = Path.GetFileName(exedir);
            List<string> list = new List<string>();
            list.Add("***** new files *****");
            list.AddRange(newfiles);
            list.Add("***** removed files *****");
            list.AddRange(remfiles);

            // The timestamp in the name keeps each report in its own file.
            var filename = @"c:\temp\" + dirname + ".changelist." + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt";
            File.WriteAllLines(filename, list);

            string textmsg = "Executable dir changed. Don't forget to reflect in installer if nessasary:\n";
            textmsg += "\n";
            textmsg += newfiles.Count + " new files\n";
            textmsg += formstFileList(newfiles) + "\n";
            textmsg += remfiles.Count + " files removed\n";
            textmsg += formstFileList(remfiles);

            // A return value of 1 opens the saved change list and the install folder.
            if(EMessageBox.Show(textmsg, dirname + " dir changed", "OK|Open changelist and exe folder{folder}")==1)
            {
                EUtil.OpenFolder(filename);
                EUtil.OpenFolder(exedir);
            }
        }

        private string formstFileList(List<string> files)
        {
            string ret = "";
            for(int i = 0; i < files.Count; i++)
            {
                if(i == 10)
                {
                    ret += "...\n";
                    break;
                }
                ret += (i + 1).ToString() + " " + files[i] + "\n";
            }
            return ret;
        }

        private static List<string> mergeLists(List<string> nowfiles, List<string> filelist)
        {
            var ret = new List<string>();
            ret.AddRange(nowfiles);
            ret.AddRange(filelist);

            // Distinct leaves one copy of each entry found in both lists.
            return ret.Distinct().ToList();
        }

        private List<string> getNowFiles()
        {
            // The prefix keeps a folder distinct from a file with the same name.
            var direct = from k in Directory.GetDirectories(exedir)
                         select "<DIR>" + Path.GetFileName(k);
            var filet = from k in Directory.GetFiles(exedir)
                        select Path.GetFileName(k);

            var l = new List<string>();
            l.AddRange(filet);
            l.AddRange(direct);
            removeIrrelavantFiles(l);
            return l;
        }

        private static void removeIrrelavantFiles(List<string> nowfiles)
        {
            // These three names are dropped from the current listing, so they never show up as new
            // or removed.
            nowfiles.Remove("Microsoft.VisualStudio.TestPlatform.MSTest.TestAdapter.dll");
            nowfiles.Remove("Microsoft.VisualStudio.TestPlatform.MSTestAdapter.PlatformServices.dll");
            nowfiles.Remove("Microsoft.VisualStudio.TestPlatform.MSTestAdapter.PlatformServices.Interface.dll");
        }

        private List<string> loadFileList()
        {
            var fn = getFileListFilename();
            if(File.Exists(fn))
                return File.ReadAllLines(fn).ToList();
            return new List<string>();
        }

        private string getFileListFilename()
        {
            // The snapshot sits in the same folder as the change lists, named after the install
            // folder alone.
            return @"c:\temp\" + Path.GetFileName(exedir) + ".txt";
        }
    }
}
