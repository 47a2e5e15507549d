using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Picks the flag lines a flag line bases its depth on (EFlagLine.depthFrom other than Depth): the
    /// offered lines are listed by name with check boxes; on OK m_vFlags holds the checked ones, and
    /// it stays empty when the dialog is cancelled (the caller then keeps its previous list).
    /// </summary>
    public class FlagLineDepthWindow : Form
    {
        public List<EFlagLine> m_vFlags = new List<EFlagLine>();

        public FlagLineDepthWindow(List<EFlagLine> flags, string caption)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            var list = new CheckedListBox { Left = 10, Top = 10, Width = 280, Height = 200, CheckOnClick = true };
            foreach (var f in flags)
                list.Items.Add(f.EModel.Name);
            Controls.Add(list);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 120, Top = 220, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 210, Top = 220, Width = 80 };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(300, 255);

            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK)
                    return;
                foreach (int i in list.CheckedIndices)
                    m_vFlags.Add(flags[i]);
            };
        }
    }
}
