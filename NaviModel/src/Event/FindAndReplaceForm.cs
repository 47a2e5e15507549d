/*
 * Shows a modal dialog that asks for a find text, a replacement text and a case option, then
 * rewrites every matching editable string cell in one column of a grid. Show builds the private
 * form and checks the result. After OK it walks the rows and calls Replace on each cell that holds
 * the text. It counts changed cells, not occurrences, and then repaints the grid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.Event
{
    /// <summary>
    /// Finds a text in one column of an event grid and replaces it in every editable cell of that
    /// column (the grid writes the new values to the events).
    /// </summary>
    public class FindAndReplaceForm : Form
    {
        private readonly TextBox m_Find = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox m_Replace = new TextBox { Dock = DockStyle.Top };
        private readonly CheckBox m_MatchCase = new CheckBox { Text = "Match case", Dock = DockStyle.Top };

        private FindAndReplaceForm(string columnName)
        {
            Text = "Find and Replace in " + columnName;
            Size = new Size(360, 190);
            StartPosition = FormStartPosition.CenterParent;

            // Right-docked controls added later are placed first, so Cancel ends up rightmost with
            // Replace All to its left. Enter and Esc reach these two buttons through AcceptButton
            // and CancelButton.
            var ok = new Button { Text = "Replace All", DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 90 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // Top-docked controls added later are docked first, so the form shows them in the
            // reverse of these calls: the Find label at the top, then the find box, then "Replace
            // with", then its box, then Match case. The button panel, added last, is docked first
            // at the bottom.
            Controls.Add(m_MatchCase);
            Controls.Add(m_Replace);
            Controls.Add(new Label { Text = "Replace with", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(m_Find);
            Controls.Add(new Label { Text = "Find", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(buttons);
        }

        /// <summary>Asks for the texts and replaces them in the column; returns the number of cells changed.</summary>
        public static int Show(DataGridView grid, int column)
        {
            // A column index outside the grid returns 0 without showing the dialog.
            if (column < 0 || column >= grid.Columns.Count)
                return 0;
            using (var form = new FindAndReplaceForm(grid.Columns[column].HeaderText))
            {
                // An empty find text also returns 0. Replace needs a non-empty find text, because
                // otherwise its loop would never move past the match.
                if (form.ShowDialog(grid) != DialogResult.OK || form.m_Find.Text.Length == 0)
                    return 0;
                var comparison = form.m_MatchCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                int changed = 0;
                foreach (DataGridViewRow row in grid.Rows)
                {
                    var cell = row.Cells[column];
                    // Read-only cells and values that are not strings, such as null, are skipped.
                    if (cell.ReadOnly || !(cell.Value is string text) || text.IndexOf(form.m_Find.Text, comparison) < 0)
                        continue;
                    cell.Value = Replace(text, form.m_Find.Text, form.m_Replace.Text, comparison);
                    changed++;
                }
                grid.Refresh();
                return changed;
            }
        }

        private static string Replace(string text, string find, string replace, StringComparison comparison)
        {
            int i;
            int start = 0;
            // start moves past the inserted replacement, so text it brings in is never searched
            // again. For example, "aaa" with find "a" and replace "aa" becomes "aaaaaa" after
            // three passes. With OrdinalIgnoreCase, "abAB" with find "ab" and replace "x" becomes
            // "xx".
            while ((i = text.IndexOf(find, start, comparison)) >= 0)
            {
                text = text.Substring(0, i) + replace + text.Substring(i + find.Length);
                start = i + replace.Length;
            }
            return text;
        }
    }
}
