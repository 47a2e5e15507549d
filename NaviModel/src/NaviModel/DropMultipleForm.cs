/*
 * Holds a multi-line text box with one file path per line; "Add files..." appends the picker's
 * selection to it. When the form closes with OK, the lines become m_vFiles. On Cancel, m_vFiles
 * keeps its earlier value, which starts as an empty array.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Collects several files to load at once, as if they were dropped together: paths typed or pasted one a
    /// line, or added with the file picker. m_vFiles holds them after OK.
    /// </summary>
    public class DropMultipleForm : Form
    {
        public string[] m_vFiles = new string[0];

        private readonly TextBox files = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };

        public DropMultipleForm()
        {
            Text = "Load multiple files";
            Width = 600;
            Height = 400;
            var add = new Button { Text = "Add files...", Width = 100 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancel, ok, add });
            Controls.Add(files);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            add.Click += (s, e) => onAddFiles();
            FormClosing += (s, e) =>
            {
                // Each line is trimmed of spaces and then of surrounding quotes, and blank lines
                // are dropped. Example: the line  "C:\a b.txt"  with its quotes becomes C:\a
                // b.txt.
                if (DialogResult == DialogResult.OK)
                    m_vFiles = files.Lines.Select(l => l.Trim().Trim('"')).Where(l => l.Length > 0).ToArray();
            };
        }

        private void onAddFiles()
        {
            using (var d = new OpenFileDialog { Multiselect = true })
            {
                // A line break is inserted only when the text is non-empty and does not already
                // end with one, so each added name starts on its own line with no blank line
                // before it.
                if (d.ShowDialog(this) == DialogResult.OK)
                    files.AppendText((files.TextLength > 0 && !files.Text.EndsWith(Environment.NewLine) ? Environment.NewLine : "") + string.Join(Environment.NewLine, d.FileNames));
            }
        }
    }
}
