/*
 * A small dialog for the start and end KP of a new pipe. OK parses both boxes with the invariant
 * culture and, on success, stores them and closes with result 1. Use mouse closes with
 * DialogResult.OK but result 2 and no values. Cancel leaves result 0. Callers must read m_nResult,
 * not only the DialogResult.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace NaviModel.UI
{
    /// <summary>
    /// Asks for the KP range of a new pipe: start and end typed, or "Use mouse..." to pick them in the view.
    /// m_nResult is 1 for OK (m_aValues holds start and end), 2 for Use mouse, 0 when cancelled.
    /// </summary>
    public class NewPipeForm : Form
    {
        /// <summary>
        /// Set only by OK, as {start, end}; stays null for Use mouse and Cancel.
        /// </summary>
        public double[] m_aValues;
        /// <summary>
        /// Keeps its default 0 unless OK or Use mouse is clicked.
        /// </summary>
        public int m_nResult;

        private readonly TextBox kp0 = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox kp1 = new TextBox { Dock = DockStyle.Fill };

        /// <summary>
        /// Runs the full constructor, then blanks both boxes so no 0 is prefilled.
        /// </summary>
        public NewPipeForm() : this(0, 0)
        {
            kp0.Text = kp1.Text = "";
        }

        public NewPipeForm(double initialkp0, double initialkp1)
        {
            Text = "New pipe";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            kp0.Text = initialkp0.ToString(CultureInfo.InvariantCulture);
            kp1.Text = initialkp1.ToString(CultureInfo.InvariantCulture);
            var table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(6) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.Controls.Add(new Label { Text = "KP start", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            table.Controls.Add(kp0, 1, 0);
            table.Controls.Add(new Label { Text = "KP end", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            table.Controls.Add(kp1, 1, 1);
            // OK has no DialogResult, so a parse failure keeps the dialog open; only a valid parse
            // sets DialogResult.
            var ok = new Button { Text = "OK" };
            // This button closes the dialog with OK, and its click sets m_nResult to 2 first.
            var mouse = new Button { Text = "Use mouse...", AutoSize = true, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                double a, b;
                // Invariant culture means "1.5" parses and "1,5" does not, whatever the system
                // locale; both boxes must parse.
                if (!double.TryParse(kp0.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out a) || !double.TryParse(kp1.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                {
                    MessageBox.Show(this, "Enter the start and end KP as numbers.", Text);
                    return;
                }
                m_aValues = new[] { a, b };
                m_nResult = 1;
                DialogResult = DialogResult.OK;
            };
            mouse.Click += (s, e) => m_nResult = 2;
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(mouse);
            buttons.Controls.Add(ok);
            // Enter runs the same validation as clicking OK.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
            Controls.Add(buttons);
            ClientSize = new Size(320, 110);
        }
    }
}
