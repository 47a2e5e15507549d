using System;
using System.IO;
using System.Linq;
using System.Threading;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD
{
    // Shared steps of the D/E/G job tests: the main window behind the licence check, a folder for the input files,
    // a drop as the program drops a file, and a poll for work the program finishes on its own threads.
    static class Jobs
    {
        public static MainWindow Window()
        {
            var w = MainWindow.Instance;
            Assert.Null(w.Failure);
            return w;
        }

        public static string File(string name, string text)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jobsd-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
            string fn = Path.Combine(dir, name);
            System.IO.File.WriteAllText(fn, text);
            return fn;
        }

        public static void Drop(params string[] files) => Window().Do(() => GlobalSingleton.DataModel.OnDragDrop(files, false));

        /// <summary>Answers the next settings form (AutoForm) the window shows: act gets it on the window's thread.</summary>
        public static void OnNextForm(Action<SelroNor.AutoForm> act) => Window().Do(() =>
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                var f = System.Windows.Forms.Application.OpenForms.OfType<SelroNor.AutoForm>().FirstOrDefault(x => x.Visible);
                if (f == null)
                    return;
                System.Windows.Forms.Application.Idle -= idle;
                act(f);
            };
            System.Windows.Forms.Application.Idle += idle;
        });

        public static void Click(System.Windows.Forms.Form f, string text) =>
            f.Controls.OfType<System.Windows.Forms.FlowLayoutPanel>().Single().Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == text).PerformClick();

        public static System.Collections.Generic.IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control c) =>
            c.Controls.Cast<System.Windows.Forms.Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>The message boxes shown since the given count.</summary>
        public static string[] MessagesAfter(int count) => Window().Messages.Skip(count).ToArray();

        public static T Poll<T>(Func<T> f, int seconds = 20) where T : class
        {
            var w = Window();
            T r = null;
            for (int i = 0; i < seconds * 10 && r == null; i++, Thread.Sleep(100))
                r = w.Do(f);
            return r;
        }
    }
}
