using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Asks where to place an automatic digitized line: the line (one of the names given), start and end KP,
    /// the profile width and the distance step. m_nResult is 1 after OK (0 after cancel); m_aValues holds
    /// start KP, end KP, width and step in that order, m_sLine the line chosen.
    /// </summary>
    public class NewAutoDigiLineForm : Form
    {
        public int m_nResult;
        public double[] m_aValues = { 15.3, 15.5, 5, 0.001 };
        public string m_sLine = "";

        private readonly ComboBox comboLine = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly TextBox[] boxes = { new TextBox(), new TextBox(), new TextBox(), new TextBox() };

        public NewAutoDigiLineForm(List<string> vLines)
        {
            Text = "New automatic digitized line";
            Width = 380;
            Height = 280;
            comboLine.Items.AddRange(vLines.ToArray());
            if (comboLine.Items.Count > 0)
                comboLine.SelectedIndex = 0;
            var rows = new Panel { Dock = DockStyle.Fill };
            var t = OptionRows.Create(rows);
            OptionRows.Add(t, "Line", comboLine);
            string[] captions = { "Start KP", "End KP", "Profile width", "Distance step" };
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].Text = m_aValues[i].ToString(CultureInfo.InvariantCulture);
                OptionRows.Add(t, captions[i], boxes[i]);
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(rows);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK)
                    return;
                for (int i = 0; i < boxes.Length; i++)
                    if (double.TryParse(boxes[i].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                        m_aValues[i] = v;
                m_sLine = comboLine.SelectedItem as string ?? "";
                m_nResult = 1;
            };
        }
    }
}
