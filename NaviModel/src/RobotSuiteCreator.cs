/*
 * Lets the user pick a root folder, collects one .nms script from each of its subfolders, and
 * shows them in a multi-select list of file name and full text. Both public entry points follow
 * the same steps: getRootFolder asks for the folder and checks it, readAllScripts builds the
 * Script list, and getRow turns each script into a display row. The chosen scripts' full paths are
 * written one per line into a .robotsuite file, or a folder is opened.
 */
using Alvetro.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
    public class RobotSuiteCreator
    {
        /// <summary>
        /// Holds a script's full path together with its whole text, which is shown in the list's
        /// second column.
        /// </summary>
        private class Script
        {
            public string fn;
            public string contents;
        }

        public static void s_onFindScript()
        {
            string task = "Select script(s)";
            string robotdir;
            if (!getRootFolder(task, out robotdir)) return;
            

            var scripts = readAllScripts(robotdir);

            // The rows keep the order of scripts, so each index returned by the selection dialog
            // points straight into scripts.
            var rows = scripts.Select(g => getRow(g)).ToList();

            var sel = EUtil.listSelectMultiple(new List<string> { "File", "Contents" },
                                                rows, 
                                                task, 
                                                0, 
                                                ColumnHeaderAutoResizeStyle.ColumnContent);
            if (sel == null) return;
            if (sel.Count == 0) return;

            // With a single selection there is no playlist prompt; that script's path goes
            // straight to OpenFolder.
            if (sel.Count == 1)
                EUtil.OpenFolder(scripts[sel[0]].fn);

            if (sel.Count > 1)
            {
                var act = EMessageBox.Show("What to to with selected scripts?", "Scripts", "Create playlist|Open folder|Cancel");

                // The result follows the button order above: 0 writes a playlist, 1 opens the root
                // folder, and Cancel or any other value does nothing.
                if (act == 0)
                {
                    var n = EUtil.GetUserString("Playlist name", "Create playlist");
                    if (n == null) return;

                    // The playlist is written into the root folder, and StreamWriter overwrites
                    // any existing file with the same name.
                    var fn = Path.Combine(robotdir, n) + ".robotsuite";

                    StreamWriter w = new StreamWriter(fn);
                    foreach (var s in sel)
                    {
                        w.WriteLine(scripts[s].fn);
                    }
                    w.Close();                    

                    EUtil.OpenFolder(fn);
                }

                if (act == 1)
                {
                    EUtil.OpenFolder(robotdir);
                }

            }
        }

        public static void s_onCreateSuite()
        {
            string task = "Create .robotsuite";
            string robotdir;
            if (!getRootFolder(task, out robotdir)) return;
            

            var scripts = readAllScripts(robotdir);

            var rows = scripts.Select(g => getRow(g)).ToList();

            var sel = EUtil.listSelectMultiple(new List<string> { "File", "Contents" },
                                                rows,
                                                task,
                                                0,
                                                ColumnHeaderAutoResizeStyle.ColumnContent);            
            // Unlike s_onFindScript, an empty selection is not rejected here, so an empty suite
            // file can be written.
            if (sel == null) return;

            string n = EUtil.GetUserString("Name of suite", "Create Suite");
            if (n == null) return;

            StreamWriter w = new StreamWriter(robotdir + "\\" + n + ".robotsuite");
            foreach (var s in sel)
            {
                w.WriteLine(scripts[s].fn);
            }
            w.Close();

        }

        private static List<string> getRow(Script g)
        {
            return new List<string>() { Path.GetFileName(g.fn), g.contents };
        }

        private static bool getRootFolder(string task, out string robotdir)
        {
            // A null result ends the task before the existence check.
            robotdir = EUtil.GetUserFolder("Root folder of scripts?", task, "recentsuitefolder", "\\\\fileserver.example\\data\\DataSets\\Internal_use_only\\RobotTests\\NM4.9");
            if (robotdir == null) return false;

            if (!Directory.Exists(robotdir))
            {
                EMessageBox.ShowError("Directory does not exist\n" + robotdir, task);
                return false;
            }

            return true;
        }
        
        private static List<Script> readAllScripts(string root)
        {
            List<Script> a = new List<Script>();

            // Only the immediate subfolders are searched, so files lying in the root itself are
            // ignored. A subfolder with several .nms files adds only the first one that GetFiles
            // returns.
            foreach (var s in Directory.GetDirectories(root))
            {
                var f = Directory.GetFiles(s, "*.nms").FirstOrDefault();
                if (f != null)
                {
                    var s1 = new Script();
                    s1.fn = f;
                    s1.contents = File.ReadAllText(f);
                    a.Add(s1);
                }
            }

            return a;
        }
    }
}
