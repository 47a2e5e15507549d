using System;
using System.IO;
using System.Linq;
using System.Threading;
using Alvetro.Utils;
using NaviModel;
using Tests.NaviModelProgram;

namespace Tests.JobsJ
{
    /// <summary>
    /// Shared steps of the J/N job tests in the main window (behind the licence check): a folder, a drop as the
    /// window's drop handler makes it, message boxes answered by a button's label, and polling for what the program's
    /// threads and timers bring.
    /// </summary>
    static class Steps
    {
        public static MainWindow W => MainWindow.Instance;
        public static DataModel DM => GlobalSingleton.DataModel;

        public static string Dir() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jj-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;

        /// <summary>Message boxes whose buttons hold label are answered with that button (others with the first).</summary>
        public static void Answer(string label)
        {
            EMessageBox.defaultAnswer2 = (message, caption, buttons, icon) =>
            {
                W.Messages.Enqueue(caption + ": " + message);
                var b = (buttons ?? "").Split('|').Select(x => x.Split('{')[0]).ToList();
                return Math.Max(0, b.FindIndex(x => label != null && x.StartsWith(label)));
            };
        }

        /// <summary>Drops the files as the main window's drop handler does (not waiting: the drop may open dialogs).</summary>
        public static void Drop(params string[] files) => W.Form.BeginInvoke(new Action(() => DM.OnDragDrop(files, false)));

        public static T Until<T>(Func<T> f, int seconds = 60) where T : class
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
            {
                var r = W.Do(f);
                if (r != null) return r;
            }
            throw new TimeoutException("nothing came in " + seconds + " s; messages: " + string.Join(" / ", W.Messages), W.Failure);
        }

        public static string Message(string caption) => Until(() => W.Messages.LastOrDefault(m => m.StartsWith(caption)));
    }
}
