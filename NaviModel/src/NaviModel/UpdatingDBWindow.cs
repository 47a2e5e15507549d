using System;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Shown while an old survey database is upgraded (DBSurvey's open: DBupdate.tryUpdate runs on
    /// the calling thread, so each progress report repaints the window itself). The caller closes it.
    /// </summary>
    public class UpdatingDBWindow : Form
    {
        Label label;
        ProgressBar bar;

        public UpdatingDBWindow()
        {
            Text = "Updating database";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            label = new Label { Left = 10, Top = 10, Width = 360, Text = "Updating database..." };
            bar = new ProgressBar { Left = 10, Top = 35, Width = 360, Minimum = 0, Maximum = 100 };
            Controls.Add(label);
            Controls.Add(bar);
            ClientSize = new System.Drawing.Size(380, 70);
            Show();
            Refresh();
        }

        /// <summary>d is the fraction done (0..1).</summary>
        public void OnProgress(string s, double d)
        {
            label.Text = s;
            bar.Value = (int)Math.Round(Math.Max(0, Math.Min(1, d)) * 100);
            Refresh();
        }
    }
}
