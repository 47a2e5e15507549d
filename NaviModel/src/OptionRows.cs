/*
 * Builds a two-column table inside a control and appends caption and control rows to it. Create
 * must run before Add, and the rows appear in the order of the calls.
 */
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>Lays an options control out as rows of a caption and its control.</summary>
    internal static class OptionRows
    {
        public static TableLayoutPanel Create(Control owner)
        {
            // The first column is as wide as the widest caption, and the second takes the rest of
            // the width.
            var t = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            t.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            owner.Controls.Add(t);
            return t;
        }

        public static void Add(TableLayoutPanel t, string caption, Control c)
        {
            // The post-increment uses the old count as the row index. The first Add fills row 0
            // and leaves RowCount at 1.
            int row = t.RowCount++;
            t.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            c.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            t.Controls.Add(c, 1, row);
        }
    }
}
