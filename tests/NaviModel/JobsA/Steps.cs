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

        /// <summary>The texts of the labels of the open form of type T, once it shows; then closed.</summary>
        public static string[] Texts<T>() where T : Form
        {
            var f = W.Dialog<T>();
            return W.Do(() => { var t = All(f).OfType<Label>().Select(l => l.Text).ToArray(); f.Close(); return t; });
        }
    }
}
