using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.DBIO;
using NaviModel;
using SelroNor;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB2
{
    /// <summary>
    /// Steps of the B11-B16 job tests beside the main window's own: survey files the test writes, a terrain model made
    /// by a drop, a settings form filled as a user does, a tree node's context item clicked as the tree sends it.
    /// </summary>
    static class Steps
    {
        public const double E0 = 1000, N0 = 2000;

        /// <summary>The settings form of that caption, once it shows: its text boxes get the texts in order, then OK.</summary>
        public static void Fill(string caption, params string[] texts)
        {
            var f = W.Until(() => Application.OpenForms.OfType<AutoForm>().FirstOrDefault(x => x.Visible && x.Text == caption));
            W.Do(() =>
            {
                var boxes = All(f).OfType<TextBox>().ToList();
                for (int i = 0; i < texts.Length; i++)
                    boxes[i].Text = texts[i];
                All(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
        }

        /// <summary>A line typed in the log window, not waiting (the command may open dialogs).</summary>
        public static void Type(string line) => W.Form.BeginInvoke(new Action(() => DM.OnLogWindowUserCommand(line)));
    }
}
