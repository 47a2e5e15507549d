using System;
using System.Globalization;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// The non-modal "Level out" dialog of a DB survey (LevelOut.onLevelOut). It edits the level-out
    /// settings in place, so the sample-circle preview LevelOut draws while the form is open follows
    /// the values typed; Execute saves them and hands them to the host, closing always tells it.
    /// </summary>
    public class LevelOutForm : Form
    {
        public interface Host
        {
            void levelOutExecute(LevelOut.levelOutSettings los);
            void levelOutFormClosing();
        }

        public LevelOut.levelOutSettings settings;
        Host host;

        public LevelOutForm(LevelOut.levelOutSettings los, Host host)
        {
            settings = los;
            this.host = host;
            Text = "Level out";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;

            int top = 10;
            addNumber("Grid size (m)", settings.gridSize_m, v => settings.gridSize_m = v, ref top);
            addNumber("Sample size (m)", settings.sampleSize_m, v => settings.sampleSize_m = v, ref top);
            addNumber("Smoothing", settings.smoothing, v => settings.smoothing = v, ref top);

            var backup = new CheckBox { Text = "Make backup of the database", Checked = settings.makeBackup, Left = 10, Top = top, Width = 260 };
            backup.CheckedChanged += (s, e) => settings.makeBackup = backup.Checked;
            Controls.Add(backup);
            top += 35;

            var execute = new Button { Text = "Execute", Left = 100, Top = top, Width = 80 };
            execute.Click += (s, e) =>
            {
                settings.saveSettings();
                host.levelOutExecute(settings);
                Close();
            };
            var cancel = new Button { Text = "Cancel", Left = 190, Top = top, Width = 80 };
            cancel.Click += (s, e) => Close();
            Controls.Add(execute);
            Controls.Add(cancel);
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(280, top + 35);

            FormClosing += (s, e) => host.levelOutFormClosing();
        }

        // A value that does not parse as a positive number is ignored; the setting keeps its last value.
        void addNumber(string label, double value, Action<double> set, ref int top)
        {
            Controls.Add(new Label { Text = label, Left = 10, Top = top + 3, Width = 120 });
            var box = new TextBox { Text = value.ToString(CultureInfo.CurrentCulture), Left = 140, Top = top, Width = 130 };
            box.TextChanged += (s, e) =>
            {
                if (double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double v) && v > 0)
                    set(v);
            };
            Controls.Add(box);
            top += 28;
        }
    }
}
