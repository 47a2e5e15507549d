/*
 * A dialog lists QC expressions, each with a row colour. The constructor fills the grid from the
 * pairs given, and GetQcExpressions reads them back after the dialog closes. A colour is kept only
 * as the back colour of its row's Color cell, and that cell's text stays empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Event
{
    /// <summary>
    /// Edits the QC expressions of an event grid: each row an expression (over the grid's column
    /// names, see the help) and the colour given to the rows where it holds. Double-clicking the
    /// colour cell picks the colour.
    /// </summary>
    public class QcExpressionWindow : Form
    {
        private readonly DataGridView m_Grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true };

        public QcExpressionWindow(IEnumerable<KeyValuePair<string, Color>> expressions, string helpString)
        {
            Text = "QC Expressions";
            Size = new Size(520, 420);
            StartPosition = FormStartPosition.CenterParent;

            m_Grid.Columns.Add("Expression", "Expression");
            // The Color column is read-only so nothing can be typed into it. Colours change only
            // through the double-click handler below.
            m_Grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Color", HeaderText = "Color", ReadOnly = true });
            m_Grid.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            foreach (var e in expressions)
            {
                int row = m_Grid.Rows.Add(e.Key, "");
                m_Grid.Rows[row].Cells[1].Style.BackColor = e.Value;
            }
            m_Grid.CellDoubleClick += (s, e) =>
            {
                // Double-clicks on the Expression column and on the header row, whose index is -1,
                // are ignored. The colour dialog opens on the cell's current colour.
                if (e.ColumnIndex != 1 || e.RowIndex < 0)
                    return;
                var cell = m_Grid.Rows[e.RowIndex].Cells[1];
                using (var dlg = new ColorDialog { Color = cell.Style.BackColor })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        cell.Style.BackColor = dlg.Color;
            };

            var help = new TextBox { Text = helpString, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 110 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // The fill-docked grid is added first so it is docked last and takes the space left
            // above the help box. The buttons, added last, are docked first at the very bottom.
            Controls.Add(m_Grid);
            Controls.Add(help);
            Controls.Add(buttons);
        }

        /// <summary>The expressions in the grid (empty ones left out) with their colours.</summary>
        public List<KeyValuePair<string, Color>> GetQcExpressions()
        {
            // The empty new-row line and rows whose expression is blank are dropped. A row whose
            // colour was never chosen returns the default back colour of its cell style.
            return m_Grid.Rows.Cast<DataGridViewRow>()
                .Where(r => !r.IsNewRow && !string.IsNullOrWhiteSpace(r.Cells[0].Value as string))
                .Select(r => new KeyValuePair<string, Color>((string)r.Cells[0].Value, r.Cells[1].Style.BackColor))
                .ToList();
        }
    }
}
