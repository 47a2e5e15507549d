/*
 * Turns the master CSV into one output file per program flavor. onDesigner lets the user open the
 * master file, then watches its folder so each save runs Compile again. Compile first runs
 * MasterCsvSyntaxChecker and stops on any issue. Otherwise it loads the program list, reads the
 * master line by line, opens a new set of writers at every #File= line, and copies each item name
 * to the writers of the flavors marked x. The order of the program list sets both the master's
 * column order and the writer order, so the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Point = System.Drawing.Point;

namespace NaviModel.Workspace
{
    class Compiler
    {
        /// <summary>
        /// A program name with its flavors; each flavor gets its own output folder and its own slot
        /// in that program's master.csv column.
        /// </summary>
        public class program
        {
            public string name;
            public List<string> flavors;

            public program(string name, List<string> flavors)
            {
                this.name    = name;
                this.flavors = flavors;
            }
        }

        /// <summary>
        /// Known programs in their default order. The programs file may reorder them or change
        /// their flavors, but getProgramsAndWorkspaces drops entries with other names and appends
        /// any that are missing.
        /// </summary>
        static List<program> DefaultPrograms = new List<program>()
        {
            new program("NaviModel Producer", new List<string>() { "NaviModel Producer" }),
            new program("NaviModel Analyser", new List<string>() { "NaviModel Analyser" }),
            new program("NaviModel Viewer", new List<string>() { "NaviModel Viewer" }),
            new program("Helmsman", new List<string>() { "Surveyor", "Lite", "Helmsman" }),
            new program("QuickStitch", new List<string>() { "QuickStitch" }),
            new program("Uca", new List<string>() { "Uca" }),
            new program("Mobula", new List<string>() { "Mobula" }),
            new program("Perio", new List<string>() { "Perio" }),
            new program("KudaCore", new List<string>() { "USV", "Shore", "Manned" }),
            new program("Discovery Powered by NaviSuite", new List<string>() { "Discovery Powered by NaviSuite" }),
        };

        /// <summary>
        /// Created on the first onDesigner call that gets past the dialog, and kept for the rest of
        /// the process.
        /// </summary>
        static FileSystemWatcher masterWatcher;

        public static void onDesigner()
        {
            string master = GetMasterLocation();

            if (!File.Exists(master))
            {
                EMessageBox.ShowError("Source file wasn't found " + master, "Designer");
                return;
            }

            // Button indices follow the order in the button string: 0 opens the default editor, 1
            // opens the folder, 2 cancels.
            int response = EMessageBox.Show(
                "Choose default editor or open file location to manually open the file",
                "Designer",
                "Default .csv editor{.csv}|Open file folder|Cancel");

            if (response == 0) { EUtil.OpenFileInDefaultEditor(master, false); }
            if (response == 1) { EUtil.OpenFolder(master); }
            if (response == 2) { return; }

            // The watcher reacts to changes in any .csv in the master's folder, and each change
            // recompiles the master path captured here.
            if (masterWatcher == null)
            {
                masterWatcher = new FileSystemWatcher(Path.GetDirectoryName(master), "*.csv");
                masterWatcher.Changed += (sender, args) => onFileChanged(master);
                masterWatcher.EnableRaisingEvents = true;
            }
        }

        public static string GetMasterLocation()
        {
            // Looks next to the install folder first; the fixed fallback path is returned without
            // checking that it exists.
            var masterLoc = Path.GetDirectoryName(EUtil.GetInstallFolder()) + "\\NaviModel\\Workspace\\master.csv";
            if (! File.Exists(masterLoc)) masterLoc = @"c:\alvetro\master.csv";
            return masterLoc;
        }

        public static string GetProgramsAndWorkspacesLocation()
        {
            // Same lookup as GetMasterLocation. Despite the .csv extension, the methods below read
            // and write this file as XML.
            var progworkLoc = Path.GetDirectoryName(EUtil.GetInstallFolder()) + "\\NaviModel\\Workspace\\ProgramsAndWorkSpaces.csv";
            if (!File.Exists(progworkLoc))
                progworkLoc = @"c:\alvetro\ProgramsAndWorkSpaces.csv";
            return progworkLoc;
        }

        private static void onFileChanged(string master)
        {
            // The watcher raises Changed on its own thread; the compile is handed to
            // GlobalSingleton.invoke instead of running on that thread.
            GlobalSingleton.invoke(() =>
            {
                Compile(master);
            });
        }

        public static void Compile(string master)
        {
            // The syntax checker reads the file at GetMasterLocation, not the master argument. Any
            // issue it logs stops the compile before any output is written.
            var errorTmp = new NaviModel.SourceCodeChecking.IssueRepo(NaviModel.SourceCodeChecking.SccUtil.getSourceRootFolder());
            MasterCsvSyntaxChecker.checkMasterCsv(errorTmp);

            if (showErrorDialogIfAnyErrors(errorTmp.errors)) return;

            List <program>     progsworks = getProgramsAndWorkspaces();
            // FileShare.ReadWrite lets the master be read while an editor still has it open.
            var            sr         = new StreamReader(new FileStream(master, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            string         s          = null;
            List<StreamWriter> writers    = null;
            StringBuilder  errors     = new StringBuilder();
            int            lineno     = 0;
            try
            {
            // Lines before the first #File= line have no writers and are skipped. Empty lines and
            // lines that fail validateLine are skipped too; the validateLine failures are reported
            // after the loop.
            while ((s = sr.ReadLine()) != null)
            {
                lineno++;
                if (s == "") continue;
                if (!validateLine(s, lineno, master, errors)) continue;
                if (s.StartsWith("#File="))
                {
                    closeWriters(writers, master);
                    // Takes the text between the first '=' and the first comma, e.g.
                    // "#File=Menu.txt,,," gives Menu.txt. The previous file's writers are closed
                    // first, so each output file is complete.
                    string fn = s.Split(',')[0].Split('=')[1];
                    writers = createWriters(progsworks, fn);

                    continue;
                }
                if (writers == null) continue;

                string[] cols = s.Split(',');
                // Short rows are padded with nulls so that every program column can be indexed; a
                // padded cell counts as absent.
                if (progsworks.Count + 1 > cols.Length) Array.Resize(ref cols, progsworks.Count + 1);

                // i walks the flat writer list from createWriters: one writer per flavor, programs
                // in order. Each cell is split on ';' into one mark per flavor. For Helmsman
                // (Surveyor, Lite, Helmsman), the cell " ;x; " writes the item name only to the
                // Lite file.
                int i = 0;
                for (int j = 0; j < progsworks.Count; j++)
                {
                    string[] flavs = cols[j + 1]?.Split(';');

                    //if item is not available on the row
                    if (flavs == null)
                    {
                        // An absent cell moves i forward by one slot only.
                        i++;
                        continue;
                    }

                    //check if some Flavors are marked with x
                    for (int k = 0; k < flavs.Length; k++)
                    {
                        // Marks are trimmed and compared case-insensitively, so " X " counts.
                        // Trailing spaces are removed from the column 0 item name before it is
                        // written.
                        if (flavs[k]?.Trim().ToLower() == "x") writers[i].WriteLine(cols[0].TrimEnd());
                        i++;
                    }
                }

            }
            }
            finally
            {
                // Writers are closed even if reading throws, so partly written files are flushed
                // and released.
                sr.Close();
                closeWriters(writers, master);
            }
            // Reports the line problems gathered by validateLine, if there are any.
            showErrorDialogIfAnyErrors(master, errors);
        }


        /// <summary>
        /// Returns true whenever there is any issue, whichever button the user picks, so Compile
        /// stops.
        /// </summary>
        private static bool showErrorDialogIfAnyErrors(List<NaviModel.SourceCodeChecking.IssueRepo.Issue> errors)
        {
            if (errors.Count == 0) return false;
            var sb = new StringBuilder();
            sb.AppendLine("Error compiling master.csv");
            sb.AppendLine();
            sb.AppendLine();

            for (int i = 0; i < errors.Count; i++)
            {
                NaviModel.SourceCodeChecking.IssueRepo.Issue e = errors[i];
                sb.AppendLine($"{i + 1} (Line {e.lineno}) {e.message}");
                // Lists at most nine issues. With 12 issues it prints numbers 1 to 9 and then "3
                // more errors" (12 - 8 - 1).
                if (i == 8)
                {
                    sb.AppendLine("");
                    sb.AppendLine($"{errors.Count - i - 1} more errors");
                    break;
                }
            }
            Task.Run(new ButtonClickProtector("I don't care").run);

            EMessageBox.Show(sb.ToString(), "Master csv error", "I will fix it|I don't care", MessageIcon.Warning);

            return true;
		}

        /// <summary>
        /// Polls for the open EMessageBox that holds a button with the given text. While the cursor
        /// is over that button, it moves the whole box.
        /// </summary>
        private class ButtonClickProtector
        {
            EMessageBox           box;
            Button                button;
            private string        button_to_avoid;

            public ButtonClickProtector(string button_to_avoid)
            {
                this.button_to_avoid = button_to_avoid;
            }

            public void run()
            {
                // If no matching box appears within init's polling window, nothing is done.
                if (!init()) return;
                while (true)
                {
                    if (box.IsDisposed) break;
                    // Form changes must run on the UI thread, so move is queued with BeginInvoke
                    // every 100 ms until the box is disposed.
                    box.BeginInvoke(new Action(move));
                    Thread.Sleep(100);
                }
            }

            private bool init()
            {
                // Polls up to 20 times, 100 ms apart (about two seconds), waiting for the dialog
                // to be created.
                for (int i = 0; i < 20; i++)
                {
                    foreach (var o in Application.OpenForms)
                    {
                        var box = o as EMessageBox;
                        if (box == null) continue;

                        foreach (var o2 in box.Controls)
                        {
                            var button = o2 as Button;
                            if (button == null) continue;
                            if (button.Text != button_to_avoid) continue;

                            this.box    = box;
                            this.button = button;

                            return true;
                        }
                    }
                    Thread.Sleep(100);
                }
                return false;
            }

            private void move()
            {
                foreach (var o2 in box.Controls)
                {
                    var button = o2 as Button;
                    if (button == null) continue;

                    if (button.Text != button_to_avoid) continue;

                    // Cursor.Position is in screen coordinates. Converting it to the box's client
                    // coordinates makes it comparable with the button's Bounds.
                    Point cursorPoint = box.PointToClient(Cursor.Position);
                    if (button.Bounds.Contains(cursorPoint))
                    {
                        // The offset comes from the current millisecond. At 500 ms the EVector2D
                        // is built from 1080 * 500 / 1000 = 540, and the result is scaled by 100
                        // before being added to the box location.
                        EVector2D v = new EVector2D(1080 * DateTime.Now.Millisecond / 1000.0) * 100.0;
                        box.Location = new Point(box.Location.X + (int)v.x, box.Location.Y + (int)v.y);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Program names only, in the same order as the master.csv program columns.
        /// </summary>
        public static List<string> getPrograms()
        {
            return getProgramsAndWorkspaces().Select(k => k.name).ToList();
        }

        /// <summary>
        /// Reads the program list and falls back to DefaultPrograms, writing them to the file, when
        /// the file is missing, unreadable or empty. It then keeps only known names and appends any
        /// missing default at the end. The file is rewritten when the resulting count differs from
        /// the defaults.
        /// </summary>
        public static List<program> getProgramsAndWorkspaces()
        {
            string progLoc = GetProgramsAndWorkspacesLocation();
            var progsWorks = ReadProgramsFromXml(progLoc);
            if (!progsWorks.Any())
            {
                progsWorks = DefaultPrograms;
                WriteProgramsToXml(progLoc, progsWorks);
            }

            // Flavors come from the file, so a known program can have a different flavor list from
            // its default.
            progsWorks = progsWorks.Where(p => DefaultPrograms.Any(dp => dp.name == p.name)).ToList();


            foreach (var defaultProgram in DefaultPrograms)
            {
                if (progsWorks.All(p => p.name != defaultProgram.name))
                {
                    progsWorks.Add(defaultProgram);
                }
            }

            if (progsWorks.Count != DefaultPrograms.Count || !progsWorks.All(p => DefaultPrograms.Any(dp => dp.name == p.name)))
            {
                WriteProgramsToXml(progLoc, progsWorks);
            }

            return progsWorks;
        }

        public static void WriteProgramsToXml(string filePath,List<program> programs)
        {
            // Produces <Programs><Program Name=...><Flavor>...</Flavor></Program></Programs>, the
            // shape that ReadProgramsFromXml reads.
            XElement rootelem = new XElement("Programs");
            foreach (var program in programs)
            {
                XElement e = new XElement("Program");
                e.SetAttributeValue("Name", program.name);
                foreach (var progFlav in program.flavors)
                {
                    XElement flavor = new XElement("Flavor", progFlav);
                    e.Add(flavor);
                }
                rootelem.Add(e);
            }
            XDocument xDoc =  new XDocument( rootelem );
            try
            {
                xDoc.Save(filePath);
            }
            catch (IOException e)
            {
                // Only IOException is caught and logged; other save failures propagate to the
                // caller.
                EMessageBox.ShowError("An Error occurred trying to write, make sure the programsandworkspace.csv file is not open somewhere else", "Error Writing");
                ECrashLog.writeLogLine(e.ToString());
            }
        }

        public static List<program> ReadProgramsFromXml(string filePath)
        {
            var list = new List<program>();
            XDocument xdoc = default;
            
            // Any load failure, including a missing file, gives an empty list, which
            // getProgramsAndWorkspaces treats as a cue to restore the defaults.
            try
            {
                xdoc = XDocument.Load(filePath);
            }
            catch (Exception)
            {
                return list;
            }

            foreach (var child in xdoc.Descendants("Programs").Descendants("Program").ToList())
            {
                if (child == null) continue;

                // A Program without a Name attribute gets a null name, which the known-name filter
                // then drops.
                string name = child.Attribute("Name")?.Value;
                var Flavors = new List<string>();
                foreach (var flav in child.Descendants("Flavor").ToList())
                {
                    Flavors.Add(flav.Value);
                }

                list.Add(new program(name, Flavors));
            }

            return list;
        }

        private static void showErrorDialogIfAnyErrors(string master, StringBuilder errors)
        {
            // The dialog is shown only when errors were collected; button index 1 is "Open
            // containing folder".
            if (errors.Length <= 0 || EMessageBox.Show(
                    $"{master}\n\n{errors}",
                    "Error in master.csv",
                    "Ignore|Open containing folder",
                    MessageIcon.Warning) != 1)
            {
                return;
            }
            EUtil.OpenFolder(master);
        }

        private static bool validateLine(string s, int line, string fn, StringBuilder errors)
        {
            bool retval = true;
            if(s.Contains("\""))
            {
                // Messages are appended without separators and stop being added once the text
                // reaches 200 characters, but the line is still rejected.
                if (errors.Length < 200) errors.Append("Line " + line + ": Illegal character \"");
                retval = false;
            }
            if (s.Contains("\t"))
            {
                if (errors.Length < 200) errors.Append("Line " + line + ": Tabs in line (should be spaces)");
                retval = false;
            }
            return retval;
        }

        private static void closeWriters(List<StreamWriter> writers, string masterPath)
        {
            if (writers == null) return;
            for (int i = 0; i < writers.Count; i++) writers[i].Close();
        }

        private static List<StreamWriter> createWriters(List<program> programs, string file)
        {
            var sourceFolder = Geometry.getParentSourceCodeFolder("RenriNix");
            var dir = sourceFolder + @"\ProgramData\WorkSpace";
            List<StreamWriter> writers = new List<StreamWriter>();
            // Writers are created programs first, then flavors, which is the order Compile's index
            // i relies on.
            for (int i = 0; i < programs.Count; i++)
            {
                var programName = programs[i].name;
                foreach (var flavour in programs[i].flavors)
                {
                    string dirPath = dir + @"\" + programName + @"\" + flavour;
                    string path = dirPath + @"\" + file;
                    Directory.CreateDirectory(dirPath);
                    writers.Add(new StreamWriter(path));
                }
            }
            return writers;
        }
    }
}
