using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ProjectStyles;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsZExit
{
    // The start's "-saveas <folder>" and the program's exit (File > Exit: MainForm.onExit -> DataModel.Close), in the
    // main window behind the licence check. The exit closes the process's one window, so this group runs on its own
    // and its classes run in name order (SaveAs, then the exits).
    public class SaveAsTests
    {
        // From the start command, "-saveas" takes the next argument as its project path (a path that does not exist is not
        // refused with -100 as a stray argument is) and the start runs to the licence check; nothing is made there.
        [Fact]
        public void SaveAsFromTheStartRunsToTheLicenceCheck()
        {
            string dir = MainWindow.Dir(), path = Path.Combine(dir, "Site.nmp");
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "NaviModel", "debug", "NaviModel.exe"));
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" -saveas \"" + path + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                var o = p.StandardOutput.ReadToEndAsync();
                var e = p.StandardError.ReadToEndAsync();
                Assert.True(p.WaitForExit(120000));
                Assert.Equal(1, p.ExitCode);
                Assert.Contains("LicenceActivator.ShowDialog", o.Result + e.Result);
            }
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        // Behind the check, as Main goes on: "-saveas <folder>/Site.nmp" with no "<folder>/Site.nmp\\Site.nmp" there gets a
        // new default project (the start wizard's CreateNewDefaultProject), made in the project style of the day as
        // "<folder>/Site/Site.nmp", which the window opens. Given again, Main's lookup still finds nothing (it looks for
        // the older style's "Site.nmp\\Site.nmp"), so it asks for a new project again: writing its files over the
        // project that the window holds open fails, and the start says why.
        [Fact]
        public void SaveAsMakesTheProjectAndTheWindowOpensIt()
        {
            var w = MainWindow.Instance;
            string path = Path.Combine(MainWindow.Dir(), "Site.nmp");
            string made = NaviModel.Wizards.StartupWizard.CreateNewDefaultProject(path);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "Site", "Site.nmp"), made);
            w.Do(() => MainWindow.DM.OpenProject(made));
            Assert.Equal(made, w.Do(() => MainWindow.DM._ProjectFilePath));
            string tree = w.Do(() => string.Join("|", w.Form._TreeForm.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text)));
            Assert.Equal(ProjectStyle.fromExistingPath(made).GetProjectNameForProjectTree(), tree);

            Assert.False(File.Exists(path + "\\" + Path.GetFileName(path)));
            Assert.False(File.Exists(path + "/" + Path.GetFileName(path)));
            w.Answer();
            Assert.Null(w.Do(() => NaviModel.Wizards.StartupWizard.CreateNewDefaultProject(path)));
            Assert.Equal("New project: Sharing violation on path " + made, w.Message("New project"));
            Assert.Equal(made, w.Do(() => MainWindow.DM._ProjectFilePath));
        }
    }

    // The exit's own check: with a job still running, it asks; "Cancel" keeps the project and the window.
    public class WindowExitCancelledTests
    {
        [Fact]
        public void ExitWhileAJobRunsCanBeCancelled()
        {
            var w = MainWindow.Instance;
            var running = new ManualResetEvent(false);
            GlobalSingleton.CmdManager.Add("Wait", new simpleCommand((o, cb) => { running.Set(); Thread.Sleep(600000); }));
            Assert.True(running.WaitOne(30000));
            var dm = MainWindow.DM;
            w.Answer("Cancel");
            w.Menu("exit");
            Assert.StartsWith("Closing project: Jobs are still running", w.Message("Closing project"));
            Thread.Sleep(1000);
            Assert.False(w.Form.IsDisposed);
            Assert.Same(dm, MainWindow.DM);
            Assert.NotNull(w.Do(() => MainWindow.DM._ProjectFilePath));
        }
    }

    // File > Exit: the jobs are stopped, the data model closes its project (the project file that it holds open
    // against writers is let go) and the window's message loop ends.
    public class WindowExitTests
    {
        static bool Writable(string file)
        {
            try { File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite).Close(); return true; }
            catch (IOException) { return false; }
        }

        [Fact]
        public void ExitClosesTheProjectAndTheWindow()
        {
            var w = MainWindow.Instance;
            string nmp = w.Do(() => MainWindow.DM._ProjectFilePath);
            Assert.False(Writable(nmp));
            w.Answer("Yes, stop jobs");
            w.Menu("exit");
            for (int i = 0; i < 300 && !w.Form.IsDisposed; i++)
                Thread.Sleep(100);
            Assert.True(w.Form.IsDisposed, string.Join(" / ", w.Recent));
            Assert.True(Writable(nmp));
            Assert.Equal(0, GlobalSingleton.CmdManager.queueSize());
        }
    }
}
