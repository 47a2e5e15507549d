using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alvetro.DBIO;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ActionItems;
using NaviModel.ProjectStyles;
using SelroNor;

namespace Tests.NaviModelProgram
{
    /// <summary>
    /// The main window as the program opens it, behind the licence check, once per test process: on a thread of its
    /// own (the program's main thread), what Program.Main does before the check (theme, DLL path, geodesy, start
    /// program, plugins), a new project in a temporary folder made by the code that the start-up wizard runs, then
    /// MainForm shown under Xvfb.
    /// </summary>
    public sealed class MainWindow
    {
        static readonly Lazy<MainWindow> instance = new Lazy<MainWindow>(() => new MainWindow());
        public static MainWindow Instance => instance.Value;
        public static MainWindow W => instance.Value;

        public MainForm Form { get; private set; }
        /// <summary>The map views docked in the window (read on the window's thread).</summary>
        public IEnumerable<MapForm> MapForms => Form.DockPanel.Contents.Select(c => c.DockHandler.Form).OfType<MapForm>();
        public string ProjectFile { get; private set; }
        /// <summary>The message boxes that the program showed ("caption: message"), answered with their first button.</summary>
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Messages = new System.Collections.Concurrent.ConcurrentQueue<string>();
        /// <summary>What the window's thread raised and nothing handled (the program logs these and goes on).</summary>
        public Exception Failure { get; private set; }

        MainWindow()
        {
            var shown = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                try
                {
                    Application.ThreadException += (s, e) => { Failure = Failure ?? e.Exception; };
                    EMessageBox.defaultAnswer2 = (message, caption, buttons, icon) => { Messages.Enqueue(caption + ": " + message); return 0; };
                    ThemeManager.SetCurrentTheme("Dark");
                    ECrashLog.Attach("Main-Thread", Program.appendCrashInfo);
                    EUtil.saveProgramDllPath(AppDomain.CurrentDomain.BaseDirectory);
                    Alvetro.MGeodesy.Definitions.Geodesy.init();
                    GlobalSingleton.SetStartupProgram(new NaviModelApplication());
                    Alvetro.GDAL.Initialize.All();
                    typeof(Program).GetMethod("wireup_plugins", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                    // The installer's part: the program's data folder holds a workspace folder, which the workspace
                    // fills with its default files.
                    Directory.CreateDirectory(Path.Combine(EUtil.GetProgramDataFolder(), "Workspace", EUtil.GetApplicationName()));

                    string parent = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nm-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
                    ProjectStyle project = ProjectStyle.createNewProject(Path.Combine(parent, "Survey.nmp"), null, null, out string error);
                    if (project == null)
                        throw new Exception(error);
                    ProjectFile = project.GetNMPfullpath();
                    Program.startupProject = ProjectFile;

                    Form = new MainForm();
                    // The window's load checks the licence again (MainForm.MainFormInitialize), and no dongle is
                    // found here: the load runs from behind that check, as OnFormLoad runs it after a valid licence.
                    Form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Form, "OnFormLoad");
                    Form.Load += (s, e) =>
                    {
                        WindowPosition.load(Form);
                        if ((bool)Run("CreateDataModel", Program.startupProject))
                            Run("InitializeViews");
                    };
                    Form.Shown += (s, e) => shown.Set();
                    Application.Run(Form);
                }
                catch (Exception e)
                {
                    Failure = e;
                    shown.Set();
                }
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (!shown.WaitOne(120000))
                throw new TimeoutException("the main window did not show");
            if (Failure != null)
                throw new Exception("the main window failed to open: " + string.Join("; ", Messages), Failure);
        }

        object Run(string method, params object[] args) =>
            typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);

        /// <summary>Runs f on the window's thread.</summary>
        public T Do<T>(Func<T> f) => (T)Form.Invoke(f);

        public void Do(Action a) => Form.Invoke(a);

        /// <summary>The window, checked to have raised nothing unhandled on its thread so far.</summary>
        public static MainWindow Checked
        {
            get { Xunit.Assert.Null(W.Failure); return W; }
        }

        // The steps that job tests share: a folder for their input, the program's entries as a user reaches them
        // (a menu function, a log-window command, a drop, a tree node's context item or its hidden action), a method
        // called by reflection, message boxes answered by a button's label, forms filled, a terrain model made by a
        // drop, and polling for what the program's threads, timers and dialogs bring.

        public static DataModel DM => GlobalSingleton.DataModel;

        public static string Dir() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "job-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;

        /// <summary>A free port on 127.0.0.1, for a peer the test serves or a port the program opens.</summary>
        public static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The menu/toolbar key's function, as its item runs it when clicked (not waiting: it may open dialogs).</summary>
        public void Menu(string key) => Form.BeginInvoke(new Action(() => NaviModel.Workspace.Functions.GetFunction(key).Functionality(null)));

        /// <summary>A line typed in the log window.</summary>
        public void Command(string line) => Do(() => DM.OnLogWindowUserCommand(line));

        /// <summary>Drops the files as the window's drop handler does (not waiting: the drop may open dialogs).</summary>
        public void Drop(params string[] files) => Form.BeginInvoke(new Action(() => DM.OnDragDrop(files, false)));

        /// <summary>Clicks a tree node's context-menu item (its path through sub-menus) in the menu the project tree makes for it, not waiting.</summary>
        public void Context(ESelectable node, params string[] path) => Form.BeginInvoke(new Action(() => ContextItem(node, path).PerformClick()));

        /// <summary>A tree node's context-menu item (its path through sub-menus) in the menu the project tree makes for it (on the window's thread).</summary>
        public ToolStripMenuItem ContextItem(ESelectable node, params string[] path)
        {
            var menu = (ContextMenuStrip)typeof(TreeViewStrategy).GetMethod("ContextMenuFor", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form._TreeForm.Tree, new object[] { node });
            var items = menu.Items;
            ToolStripMenuItem m = null;
            foreach (var p in path)
            {
                m = items.OfType<ToolStripMenuItem>().First(i => i.Text == p);
                items = m.DropDownItems;
            }
            return m;
        }

        /// <summary>A node's action item as the tree's menu or its view builds it (its own, header and foot actions), also where a
        /// feature check hides it: by the names of its collections, then its own (found anywhere below them).</summary>
        public ActionItem Action(ENMSelectable node, params string[] path) => Do(() =>
        {
            var ac = new ActionCollection("");
            node.GetActions(ac);
            if (node is NaviModel.MissionPlan.IHeaderActions h) { h.GetHeaderActions(ac); h.GetFootActions(ac); }
            foreach (var name in path.Take(path.Length - 1))
                ac = ac.Items.OfType<ActionCollection>().First(c => c.Name == name);
            IEnumerable<IActionItem> Items(ActionCollection c) => c.Items.SelectMany(i => i is ActionCollection s ? Items(s) : new[] { i });
            return Items(ac).OfType<ActionItem>().First(i => i.Name == path.Last());
        });

        /// <summary>Runs the action item as its menu item does, not waiting (it may open dialogs).</summary>
        public void Click(ActionItem a) => Form.BeginInvoke(a.OnClick);

        /// <summary>Calls the object's method (a Type's static one), public or not, by its name and argument count, on the window's thread.</summary>
        public static object Call(object o, string method, params object[] args)
        {
            var m = (o as Type ?? o.GetType()).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(x => x.Name == method && x.GetParameters().Length == args.Length && !x.IsGenericMethod);
            return W.Do(() => m.Invoke(o is Type ? null : o, args));
        }

        int mark;

        /// <summary>From now on message boxes are answered with the button of the first of labels they hold (else the first button).</summary>
        public void Answer(params string[] labels)
        {
            mark = Messages.Count;
            EMessageBox.defaultAnswer2 = (message, caption, buttons, icon) =>
            {
                Messages.Enqueue(caption + ": " + message);
                var b = (buttons ?? "").Split('|').Select(x => x.Split('{')[0]).ToList();
                return Math.Max(0, labels.Select(l => b.FindIndex(x => x.StartsWith(l))).FirstOrDefault(i => i >= 0));
            };
        }

        /// <summary>The message boxes shown since the last Answer.</summary>
        public string[] Recent => Messages.Skip(mark).ToArray();

        /// <summary>f's value on the window's thread once it is not null.</summary>
        public T Until<T>(Func<T> f, int seconds = 60) where T : class
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
            {
                var r = Do(f);
                if (r != null) return r;
            }
            throw new TimeoutException("nothing came in " + seconds + " s; messages: " + string.Join(" / ", Recent), Failure);
        }

        /// <summary>Whether the condition held on the window's thread within the time.</summary>
        public bool Wait(Func<bool> condition, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (Do(condition))
                    return true;
            return false;
        }

        /// <summary>The message box with this caption shown since the last Answer, once it shows.</summary>
        public string Message(string caption) => Until(() => Recent.LastOrDefault(m => m.StartsWith(caption)));

        /// <summary>The open dialog of type T, once it shows.</summary>
        public T Dialog<T>() where T : System.Windows.Forms.Form => Until(() => Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible));

        /// <summary>The open/save file dialog, once it shows, answered with the path typed into its name box and its button.</summary>
        public void FileDialog(string path)
        {
            var form = Until(() => Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "DialogForm"));
            Do(() =>
            {
                var controls = All(form).ToList();
                controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save").PerformClick();
            });
        }

        /// <summary>The open settings form (AutoForm) with this caption, once it shows.</summary>
        public AutoForm Settings(string caption) => Until(() => Application.OpenForms.OfType<AutoForm>().LastOrDefault(f => f.Visible && f.Text == caption));

        /// <summary>The settings form with this caption, once it shows: its rows set by label (a check box by "true"), then OK.</summary>
        public AutoForm Fill(string caption, params (string label, string text)[] rows)
        {
            var f = Settings(caption);
            Do(() =>
            {
                foreach (var (label, text) in rows)
                    if (Row(f, label) is CheckBox c) c.Checked = text == "true"; else Row(f, label).Text = text;
                Click(f, "OK");
            });
            return f;
        }

        /// <summary>The editor of the form's row whose label starts with label: the first control after it holding none (a "..." row's box).</summary>
        public static Control Row(Control form, string label) =>
            All(form).SkipWhile(c => !(c is Label && c.Text.StartsWith(label))).Skip(1).First(c => c.Controls.Count == 0);

        /// <summary>Presses the form's button with this text.</summary>
        public static void Click(Control form, string text) => All(form).OfType<Button>().First(b => b.Text == text).PerformClick();

        /// <summary>Sets the node's property-grid row (its label, or its label before its unit "[...]") as the grid sets it:
        /// a text through the row's converter.</summary>
        public static void Property(ENMSelectable node, string label, object value) => W.Do(() =>
        {
            var dgc = new dynamicGridContent(node);
            var row = GridRow(dgc, label);
            row.SetValue(dgc, value is string text && row.PropertyType != typeof(string) ? row.Converter.ConvertFromInvariantString(text) : value);
        });

        /// <summary>Presses the "..." button of the node's property-grid row (its label) as the grid's editor does, not waiting
        /// (it may open dialogs).</summary>
        public void RowButton(ENMSelectable node, string label) => Form.BeginInvoke(new Action(() =>
        {
            var dgc = new dynamicGridContent(node);
            var row = GridRow(dgc, label);
            ((System.Drawing.Design.UITypeEditor)row.GetEditor(typeof(System.Drawing.Design.UITypeEditor))).EditValue(null, null, row.GetValue(dgc));
        }));

        /// <summary>The object list (ListSelectWindow), once it shows, answered with the row holding these texts once it is listed.</summary>
        public void Pick(params string[] texts)
        {
            var list = Dialog<Alvetro.Utils.ListSelectWindow>();
            var row = Until(() => list.getListSelectControl().listView1.Items.Cast<ListViewItem>()
                .FirstOrDefault(i => texts.All(t => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(x => x.Text == t))));
            Do(() =>
            {
                row.Selected = true;
                list.DialogResult = DialogResult.OK;
            });
            Wait(() => !list.Visible);
        }

        static System.ComponentModel.PropertyDescriptor GridRow(dynamicGridContent dgc, string label) =>
            ((System.ComponentModel.ICustomTypeDescriptor)dgc).GetProperties().Cast<System.ComponentModel.PropertyDescriptor>()
                .First(p => p.DisplayName == label || p.DisplayName.StartsWith(label + " ["));

        /// <summary>The new terrain model window (IndexDTMWindow), once it shows: its name (null: the one offered) and cell size typed, then OK.</summary>
        public IndexDTMWindow NewModel(string name, string cell)
        {
            var f = Dialog<IndexDTMWindow>();
            Do(() =>
            {
                if (name != null) f.Controls.Find("NameTextBox", true)[0].Text = name;
                f.Controls.Find("CellSize_TextBox", true)[0].Text = cell;
                ((Button)f.AcceptButton).PerformClick();
            });
            return f;
        }

        /// <summary>The terrain model whose database is named name, once it holds this many files.</summary>
        public DBSurvey Model(string name, int files) => Until(() => DM.GetSurveyManager(true).getSelectables<DBSurvey>().FirstOrDefault(s =>
            Path.GetFileNameWithoutExtension(s.tree?.db?.FileName ?? "") == name && s.getSelectables<DBSurveyFile>().Count == files), 180);

        /// <summary>Drops the files and takes "Create DTM": one new model of 1 m cells named name, once it holds them.</summary>
        public DBSurvey Dtm(string name, params string[] files)
        {
            Answer("Create DTM", "Just one model", "No, create a new model");
            Drop(files);
            NewModel(name, "1");
            return Model(name, files.Length);
        }

        /// <summary>"New Waypoint" (workspace key newwaypointbutton) named name, at the view's target moved to at (in metres) first; once it is there.</summary>
        public Waypoint NewWaypoint(string name, Alvetro.Common.MGeometry.EVector3D at = null)
        {
            if (at != null)
                Do(() => GlobalSingleton.setCameraTarget(at * 100));
            Menu("newwaypointbutton");
            Fill("New Waypoint", ("Name", name));
            return Until(() => DM.getSelectables<Waypoint>().LastOrDefault(x => x.EModel.Name == name));
        }

        /// <summary>What the log window shows.</summary>
        public string Log() => Do(() => Form._LogWindow.Controls.OfType<RichTextBox>().First().Text);

        /// <summary>The control and all controls inside it.</summary>
        public static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    }
}
