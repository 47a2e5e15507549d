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

        /// <summary>An "E N Z" file of n x n points, 1 m apart from (e0, n0) at cell centres, z = z(i, j).</summary>
        public static string Xyz(string path, double e0, double n0, int n, Func<int, int, double> z)
        {
            var s = new StringBuilder();
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    s.AppendFormat(CultureInfo.InvariantCulture, "{0:F2} {1:F2} {2:F2}\n", e0 + i + 0.5, n0 + j + 0.5, z(i, j));
            File.WriteAllText(path, s.ToString());
            return path;
        }

        /// <summary>Drops the files, takes "Create DTM" as one new model of that name and cell size (m), waits for the import.</summary>
        public static DBSurvey CreateDtm(string name, string cell, params string[] files)
        {
            W.Answer("Create DTM", "Just one model", "No, create a new model");
            W.Drop(files);
            var f = W.Dialog<IndexDTMWindow>();
            W.Do(() =>
            {
                f.Controls.Find("NameTextBox", true)[0].Text = name;
                f.Controls.Find("CellSize_TextBox", true)[0].Text = cell;
                ((Button)f.AcceptButton).PerformClick();
            });
            return W.Until(() => DM.GetSurveyManager(true).getSelectables<DBSurvey>().FirstOrDefault(s =>
                Path.GetFileNameWithoutExtension(s.tree?.db?.FileName ?? "") == name && s.getSelectables<DBSurveyFile>().Count == files.Length), 180);
        }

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
