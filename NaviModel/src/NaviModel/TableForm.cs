using System;
using System.Windows.Forms;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// The docked attribute table (one per program, MainForm._TableForm). A shape file fills it lazily
    /// (IsInitialized false until filled or failed); double clicking a row moves to that record's geometry.
    /// </summary>
    public class TableForm : EDockForm
    {
        DataGridView grid = new DataGridView();
        Action<int> onRowDoubleClick;

        public bool IsInitialized { get; private set; }

        public TableForm()
        {
            Text = TabText = "Table";
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                    onRowDoubleClick?.Invoke(e.RowIndex);
            };
            Controls.Add(grid);
        }

        /// <summary>Shows table under caption; onRowDoubleClick gets the row index.</summary>
        public void SetWindowControls(string caption, System.Data.DataTable table, Action<int> onRowDoubleClick)
        {
            Text = TabText = caption;
            this.onRowDoubleClick = onRowDoubleClick;
            grid.DataSource = table;
            MarkInitialized();
        }

        public void MarkInitialized()
        {
            IsInitialized = true;
        }
    }
}
