/*
 * Shows a fixed-size modal dialog where the user edits a name pattern and sees, below it, the name
 * the given converter makes from it. Every keystroke copies the text box into the public
 * m_sPattern field and converts it again, so the caller reads the result from that field after
 * ShowDialog. The field changes while the user types, even if the dialog is then cancelled.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>Asks for a name pattern (see NameConverter), showing the name it gives for the converter's sample values.</summary>
    public class NamePatternForm : Form
    {
        /// <summary>
        /// Starting pattern, shown in the text box when the dialog opens; a caller may read it back
        /// afterwards.
        /// </summary>
        public string m_sPattern = "{Pipeline}_{MinKp}-{MaxKp}";

        public NamePatternForm(NameConverter converter)
        {
            Text = "Name pattern";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            var help = new Label { Text = "Placeholders: {MinKp} {MaxKp} {Pipeline} {Survey} {Previous} {Date}", Dock = DockStyle.Top, Height = 24, Padding = new Padding(6, 6, 6, 0) };
            var pattern = new TextBox { Text = m_sPattern, Dock = DockStyle.Top };
            // Converted once here so the preview is already filled in before any typing.
            var preview = new Label { Text = converter.Convert(m_sPattern), Dock = DockStyle.Top, Height = 24, Padding = new Padding(6, 6, 6, 0) };
            pattern.TextChanged += (s, e) =>
            {
                m_sPattern = pattern.Text;
                preview.Text = converter.Convert(m_sPattern);
            };
            // Giving the buttons a DialogResult closes the modal dialog with that result, so no
            // click handlers are needed.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            // Docked controls are laid out from the last added to the first. The buttons therefore
            // take the bottom first, then help, pattern and preview stack downward from the top in
            // that order.
            Controls.Add(preview);
            Controls.Add(pattern);
            Controls.Add(help);
            Controls.Add(buttons);
            ClientSize = new Size(420, 110);
        }
    }
}
