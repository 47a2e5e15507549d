using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Alvetro.DBIO;
using Alvetro.Utils;
using SelroNor;
using NaviModel;
using Tests.NaviModelProgram;

namespace Tests.JobsB
{
    /// <summary>
    /// Shared steps of the B/C job tests in the main window (behind the licence check): a folder, survey files the
    /// test writes, a drop as the window's drop handler makes it, message boxes answered by a button's label, and
    /// polling for what the program's job threads and dialogs bring.
    /// </summary>
    static class Job
    {
        public static MainWindow W => MainWindow.Instance;
        public static DataModel DM => GlobalSingleton.DataModel;
        static readonly CultureInfo C = CultureInfo.InvariantCulture;

        public static string Dir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jb-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
        }

        /// <summary>An "E N Z" file of n x n points, 1 m apart from (e0, n0) at cell centres, z = z(i, j).</summary>
        public static string Xyz(string path, double e0, double n0, int n, Func<int, int, double> z)
        {
            var s = new StringBuilder();
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    s.AppendFormat(C, "{0:F2} {1:F2} {2:F2}\n", e0 + i + 0.5, n0 + j + 0.5, z(i, j));
            File.WriteAllText(path, s.ToString());
            return path;
        }

        /// <summary>Message boxes with a button starting with one of labels are answered with it (others with the first).</summary>
        public static void Answer(params string[] labels)
        {
            EMessageBox.defaultAnswer2 = (message, caption, buttons, icon) =>
            {
                W.Messages.Enqueue(caption + ": " + message);
                var b = (buttons ?? "").Split('|').Select(x => x.Split('{')[0]).ToList();
                return Math.Max(0, b.FindIndex(x => labels.Any(l => x.StartsWith(l))));
            };
        }

        /// <summary>Drops the files as the main window's drop handler does (not waiting: the drop may open dialogs).</summary>
        public static void Drop(params string[] files)
        {
            W.Form.BeginInvoke(new Action(() => DM.OnDragDrop(files, false)));
        }

        public static T Until<T>(Func<T> f, int seconds = 60) where T : class
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
            {
                var r = W.Do(f);
                if (r != null) return r;
            }
            throw new TimeoutException("nothing came in " + seconds + " s; messages: " + string.Join(" / ", W.Messages));
        }

        /// <summary>The open dialog of type T, once it shows.</summary>
        public static T Dialog<T>() where T : Form => Until(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible));

        public static string Message(string caption) => Until(() => W.Messages.LastOrDefault(m => m.StartsWith(caption)));

        /// <summary>Fills a text box of a window by its name.</summary>
        public static void Type(Control f, string name, string text) => f.Controls.Find(name, true)[0].Text = text;

        /// <summary>
        /// Drops the files, takes "Create DTM" (one model, a new one), fills the new-model window with the name and
        /// cell size and presses OK, then waits until the import added the files to the model.
        /// </summary>
        public static DBSurvey CreateDtm(string name, string cell, params string[] files)
        {
            Answer("Create DTM", "Just one model", "No, create a new model");
            Drop(files);
            var f = Dialog<IndexDTMWindow>();
            W.Do(() => { Type(f, "NameTextBox", name); Type(f, "CellSize_TextBox", cell); ((Button)f.AcceptButton).PerformClick(); });
            return Until(() => DM.GetSurveyManager(true).getSelectables<DBSurvey>().FirstOrDefault(s =>
                Path.GetFileNameWithoutExtension(s.tree?.db?.FileName ?? "") == name && s.getSelectables<DBSurveyFile>().Count == files.Length), 180);
        }

        /// <summary>A model of two files (a: 8 x 8 cells at 10 m plus the column number, b: the next 8 columns at 30 m), made once.</summary>
        public static readonly Lazy<DBSurvey> Dtm = new Lazy<DBSurvey>(() =>
        {
            var d = Dir();
            return CreateDtm("two", "1", Xyz(Path.Combine(d, "a.xyz"), E0, N0, 8, (i, j) => 10 + i), Xyz(Path.Combine(d, "b.xyz"), E0 + 8, N0, 8, (i, j) => 30));
        });
        public const double E0 = 500000, N0 = 6200000;

        /// <summary>Clicks a project-tree node's context-menu item (path through its sub-menus) as the tree fetches them, not waiting.</summary>
        public static void Menu(ESelectable node, params string[] path)
        {
            W.Form.BeginInvoke(new Action(() =>
            {
                var items = new ContextMenuStrip().Items;
                node.GetContextMenuItems(items);
                ToolStripMenuItem m = null;
                foreach (var p in path)
                {
                    m = items.OfType<ToolStripMenuItem>().First(i => i.Text == p);
                    items = m.DropDownItems;
                }
                m.PerformClick();
            }));
        }

        /// <summary>Presses OK in the program's settings window of that caption.</summary>
        public static void Ok(string caption)
        {
            var f = Until(() => Application.OpenForms.OfType<AutoForm>().FirstOrDefault(x => x.Visible && x.Text == caption));
            W.Do(() => ((Button)f.AcceptButton).PerformClick());
        }

        /// <summary>What the log window shows.</summary>
        public static string Log() => W.Do(() => W.Form._LogWindow.Controls.OfType<RichTextBox>().First().Text);
    }
}
