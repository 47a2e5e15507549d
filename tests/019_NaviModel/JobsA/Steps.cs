using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using Tests.NaviModelProgram;

namespace Tests.JobsA
{
    /// <summary>
    /// Shared steps of the A/F/Q job tests in the main window (behind the licence check): a folder, a menu function or a
    /// log-window command run as the program runs it, message boxes answered by a button's label, the open dialog
    /// answered as a user does, and a poll for what the program's threads bring.
    /// </summary>
    static class Steps
    {
        public static MainWindow W => MainWindow.Instance;
        public static DataModel DM => GlobalSingleton.DataModel;

        public static string Dir() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ja-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;

        /// <summary>The menu/toolbar key's function, as its item runs it when clicked (not waiting: it may open dialogs).</summary>
        public static void Menu(string key) =>
            W.Form.BeginInvoke(new Action(() => NaviModel.Workspace.Functions.GetFunction(key).Functionality(null)));

        /// <summary>A line typed in the log window.</summary>
        public static void Command(string line) => W.Do(() => DM.OnLogWindowUserCommand(line));

        /// <summary>Message boxes are answered with the button of the first of labels they hold (else the first button).</summary>
        public static void Answer(params string[] labels)
        {
            mark = W.Messages.Count;
            EMessageBox.defaultAnswer2 = (message, caption, buttons, icon) =>
            {
                W.Messages.Enqueue(caption + ": " + message);
                var b = (buttons ?? "").Split('|').Select(x => x.Split('{')[0]).ToList();
                return Math.Max(0, labels.Select(l => b.FindIndex(x => x.StartsWith(l))).FirstOrDefault(i => i >= 0));
            };
        }

        public static T Until<T>(Func<T> f, int seconds = 60) where T : class
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
            {
                var r = W.Do(f);
                if (r != null) return r;
            }
            throw new TimeoutException("nothing came in " + seconds + " s; messages: " + string.Join(" / ", W.Messages.Skip(mark)) + "; window thread: " + W.Failure);
        }

        static int mark;

        /// <summary>The message box with this caption shown since the last Answer, once it shows.</summary>
        public static string Message(string caption) => Until(() => W.Messages.Skip(mark).LastOrDefault(m => m.StartsWith(caption)));

        /// <summary>The open dialog of type T, once it shows; closed with OK as its OK button does.</summary>
        public static T Ok<T>() where T : Form
        {
            var f = Until(() => Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible));
            W.Do(() => f.DialogResult = DialogResult.OK);
            return f;
        }

        /// <summary>The open/save file dialog, once it shows, answered with the path typed into its name box and its button.</summary>
        public static void FileDialog(string path)
        {
            var form = Until(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "DialogForm"));
            W.Do(() =>
            {
                var controls = All(form).ToList();
                controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save").PerformClick();
            });
        }

        /// <summary>The texts of the labels of the open form of type T, once it shows; then closed.</summary>
        public static string[] Texts<T>() where T : Form
        {
            var f = Until(() => Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible));
            return W.Do(() => { var t = All(f).OfType<Label>().Select(l => l.Text).ToArray(); f.Close(); return t; });
        }

        static System.Collections.Generic.IEnumerable<Control> All(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    }
}
