/*
 * Builds one two-column TableLayoutPanel: a message row across both columns, three label-and-combo
 * rows added through AddRow, then a right-aligned OK/Cancel row. Each new row's index is taken
 * from table.RowCount, which also grows the table.
 */
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Dialog for applying a burial status along a pipe between pairs of events: the event type
    /// that starts a stretch, the one that ends it, and the status (action) to apply. The caller
    /// fills the three lists (and may retitle the labels) and reads the selections after OK.
    /// </summary>
    public class ApplyFromEventsForm : Form
    {
        /// <summary>
        /// DropDownList allows no typed text, so a selection is either one of the caller's items or
        /// none (SelectedIndex -1).
        /// </summary>
        public readonly ComboBox begCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        public readonly ComboBox endCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        public readonly ComboBox actionCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        public readonly Label messageLabel = new Label { AutoSize = true, Margin = new Padding(3, 3, 3, 9) };
        public readonly Label startLabel = new Label { Text = "Start event" };
        public readonly Label endLabel = new Label { Text = "End event" };

        public ApplyFromEventsForm()
        {
            Text = "Apply burial status from events";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // GrowAndShrink sizes the dialog to the table, so a long message text set by the
            // caller widens it.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8), Dock = DockStyle.Fill };
            table.Controls.Add(messageLabel, 0, table.RowCount++);
            table.SetColumnSpan(messageLabel, 2);
            AddRow(table, startLabel, begCombo);
            AddRow(table, endLabel, endCombo);
            AddRow(table, new Label { Text = "Burial status" }, actionCombo);

            // Buttons with a DialogResult close the modal dialog with that result, so no click
            // handlers are needed.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            // RightToLeft flow puts the first control added rightmost, so Cancel sits right of OK.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // RowCount is read without incrementing because this is the last row; here it is 4
            // (message 0, start 1, end 2, status 3).
            table.Controls.Add(buttons, 0, table.RowCount);
            table.SetColumnSpan(buttons, 2);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
        }

        private static void AddRow(TableLayoutPanel table, Label label, Control control)
        {
            // The post-increment returns the old count, so the label and control share that new
            // row.
            int row = table.RowCount++;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            label.Margin = new Padding(3, 6, 3, 3);
            table.Controls.Add(label, 0, row);
            table.Controls.Add(control, 1, row);
        }
    }
}
