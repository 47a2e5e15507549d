/*
 * Edits a list of named distances in a grid and, when the window closes with OK, turns the usable
 * rows into Options. readOptions runs from FormClosing only on OK, so m_vOptions is filled before
 * ShowDialog returns to the caller. A cancel leaves the list as it was.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Asks for the user-defined flag lines of a pipe (EPipeLine.GetUserFlags): one row per line with
    /// its name, distance and the distance's unit (metres, or pipe radii as EFlagLine measures its
    /// inner seabed lines). On OK, m_vOptions holds the rows that have a name and a number.
    /// </summary>
    public class UserFlagsWindow : Form
    {
        /// <summary>
        /// The enum names are also the texts of the unit column, and the code compares them as
        /// strings.
        /// </summary>
        public enum distanceEnum { M, R }

        public class Options
        {
            public string sName;
            public double dDistance;
            /// <summary>
            /// The unit that dDistance is measured in.
            /// </summary>
            public distanceEnum enhed;
        }

        public List<Options> m_vOptions = new List<Options>();
        DataGridView grid;

        public UserFlagsWindow()
        {
            Text = "User defined flag lines";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            grid = new DataGridView { Left = 10, Top = 10, Width = 380, Height = 200, AllowUserToAddRows = true };
            grid.Columns.Add("name", "Name");
            grid.Columns.Add("distance", "Distance");
            var unit = new DataGridViewComboBoxColumn { Name = "unit", HeaderText = "Unit" };
            unit.Items.AddRange(distanceEnum.M.ToString(), distanceEnum.R.ToString());
            // An unset unit cell shows M but its value stays null. readOptions treats any value
            // other than "R" as M.
            unit.DefaultCellStyle.NullValue = distanceEnum.M.ToString();
            grid.Columns.Add(unit);
            Controls.Add(grid);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 220, Top = 220, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 310, Top = 220, Width = 80 };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(400, 255);

            // The OK and Cancel buttons set DialogResult before the window closes, so this check
            // sees the user's choice.
            FormClosing += (s, e) => { if (DialogResult == DialogResult.OK) readOptions(); };
        }

        void readOptions()
        {
            m_vOptions.Clear();
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Skips the empty row the grid keeps at the bottom for adding new rows.
                if (row.IsNewRow) continue;
                string name = row.Cells["name"].Value as string;
                string dist = row.Cells["distance"].Value as string;
                // A row without a name, or whose distance does not parse in the current culture,
                // is dropped. For example, "12,5" parses in a culture that uses a decimal comma
                // but fails in one that uses a point.
                if (string.IsNullOrWhiteSpace(name) || !double.TryParse(dist, NumberStyles.Float, CultureInfo.CurrentCulture, out double d))
                    continue;
                m_vOptions.Add(new Options
                {
                    sName = name.Trim(),
                    dDistance = d,
                    enhed = row.Cells["unit"].Value as string == distanceEnum.R.ToString() ? distanceEnum.R : distanceEnum.M
                });
            }
        }
    }
}
