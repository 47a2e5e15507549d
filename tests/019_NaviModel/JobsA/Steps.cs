using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA
{
    /// <summary>
    /// Steps of the A/F/Q job tests beside the main window's own: a dialog answered as a user does.
    /// </summary>
    static class Steps
    {
        /// <summary>The open dialog of type T, once it shows; closed with OK as its OK button does.</summary>
        public static T Ok<T>() where T : Form
        {
            var f = W.Dialog<T>();
            W.Do(() => f.DialogResult = DialogResult.OK);
            return f;
        }

        /// <summary>The open/save file dialog, once it shows, answered with the path typed into its name box and its button.</summary>
        public static void FileDialog(string path)
        {
            var form = W.Until(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "DialogForm"));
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
            var f = W.Dialog<T>();
            return W.Do(() => { var t = All(f).OfType<Label>().Select(l => l.Text).ToArray(); f.Close(); return t; });
        }
    }
}
