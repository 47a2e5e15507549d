using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ProjectStyles;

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

        public MainForm Form { get; private set; }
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
                        if ((bool)Call("CreateDataModel", Program.startupProject))
                            Call("InitializeViews");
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

        object Call(string method, params object[] args) =>
            typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);

        /// <summary>Runs f on the window's thread.</summary>
        public T Do<T>(Func<T> f) => (T)Form.Invoke(f);

        public void Do(Action a) => Form.Invoke(a);
    }
}
