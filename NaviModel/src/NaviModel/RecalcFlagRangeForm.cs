using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Confirms recalculating a flag line along its pipe (EFlagLine.onRecalculate): shows the KP range
    /// that is recalculated and asks whether flags the user moved by hand are recalculated too.
    /// Yes starts it; m_bRecalcUserMovedFlags holds the choice.
    /// </summary>
    public class RecalcFlagRangeForm : Form
    {
        public bool m_bRecalcUserMovedFlags;

        public RecalcFlagRangeForm(double kpFrom, double kpTo)
        {
            Text = "Recalculate flag line";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            Controls.Add(new Label { Text = "Recalculate flags from KP " + kpFrom.ToString("0.000") + " to KP " + kpTo.ToString("0.000") + "?", Left = 10, Top = 10, Width = 330 });
            var moved = new CheckBox { Text = "Also recalculate flags moved by the user", Left = 10, Top = 35, Width = 330 };
            moved.CheckedChanged += (s, e) => m_bRecalcUserMovedFlags = moved.Checked;
            Controls.Add(moved);

            var yes = new Button { Text = "Yes", DialogResult = DialogResult.Yes, Left = 170, Top = 70, Width = 80 };
            var no = new Button { Text = "No", DialogResult = DialogResult.No, Left = 260, Top = 70, Width = 80 };
            Controls.Add(yes);
            Controls.Add(no);
            AcceptButton = yes;
            CancelButton = no;
            ClientSize = new System.Drawing.Size(350, 105);
        }
    }
}
