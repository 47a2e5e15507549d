/*
 * Builds one grid tab per settings group object. Reflection finds each public instance field that
 * a TypeConverter can turn into and out of a string, and shows it as a text row. _rows remembers
 * which group and field each row belongs to. On OK, Apply converts every row first and writes the
 * values into the group objects only when all of them parse, so a bad value changes nothing.
 * m_Settings is the options object passed in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Tools\Options: the program's options (general, runline, eventing, waypoint), one tab per group,
    /// one row per setting. The options are changed only on OK; m_Settings is then the changed options.
    /// </summary>
    public class NMsettingsWindow : Form
    {
        public NaviModelOptions m_Settings;

        /// <summary>
        /// Links each grid row back to its field and to the group object that owns that field.
        /// </summary>
        private readonly List<(object group, FieldInfo field, DataGridViewRow row)> _rows = new List<(object, FieldInfo, DataGridViewRow)>();

        public NMsettingsWindow(NaviModelOptions options)
        {
            m_Settings = options;
            Text = "Options";
            Width = 640;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;

            var tabs = new TabControl { Dock = DockStyle.Fill };
            AddTab(tabs, "General", options.GetGeneralSettings());
            AddTab(tabs, "Runlines", options.GetRunlineSettings());
            AddTab(tabs, "Eventing", options.GetEventingSettings());
            AddTab(tabs, "Waypoints", options.GetWaypointSettings());

            var ok = new Button { Text = "OK" };
            // Only Cancel closes by itself; OK has no DialogResult, so clicking it or pressing
            // Enter runs Apply, which closes the form only on success.
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => Apply();
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            bar.Controls.Add(cancel);
            // The bar flows right to left, so Cancel, added first, sits at the far right with OK
            // beside it.
            bar.Controls.Add(ok);
            Controls.Add(tabs);
            Controls.Add(bar);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>A row for every public field the grid can show as text and read back.</summary>
        private void AddTab(TabControl tabs, string name, object group)
        {
            var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            grid.Columns.Add("Setting", "Setting");
            grid.Columns.Add("Value", "Value");
            grid.Columns[0].ReadOnly = true;
            // Only public instance fields are listed; properties and non-public fields do not
            // appear.
            foreach (FieldInfo f in group.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                TypeConverter tc = TypeDescriptor.GetConverter(f.FieldType);
                // Fields whose converter cannot go both ways with strings get no row and are never
                // written back.
                if (!tc.CanConvertFrom(typeof(string)) || !tc.CanConvertTo(typeof(string)))
                    continue;
                // The invariant culture is used both here and in Apply, so 0.5 is shown and read
                // as "0.5" whatever the system locale is.
                int i = grid.Rows.Add(f.Name, tc.ConvertToString(null, CultureInfo.InvariantCulture, f.GetValue(group)));
                _rows.Add((group, f, grid.Rows[i]));
            }
            var page = new TabPage(name);
            page.Controls.Add(grid);
            tabs.TabPages.Add(page);
        }

        /// <summary>Reads every row; on a value that does not parse, says which and keeps the window open.</summary>
        private void Apply()
        {
            var values = new List<(object group, FieldInfo field, object value)>();
            foreach (var (group, field, row) in _rows)
            {
                // A cell whose value is null is read as an empty string.
                string text = Convert.ToString(row.Cells[1].Value, CultureInfo.InvariantCulture) ?? "";
                try
                {
                    values.Add((group, field, TypeDescriptor.GetConverter(field.FieldType).ConvertFromString(null, CultureInfo.InvariantCulture, text)));
                }
                catch (Exception)
                {
                    // The message names the rejected text and the setting. Returning here leaves
                    // every group untouched, including values already converted on earlier rows.
                    MessageBox.Show(this, $"'{text}' is not a valid value for {row.Cells[0].Value}.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // This is reached only when every row parsed, so all fields are written together.
            foreach (var (group, field, value) in values)
                field.SetValue(group, value);
            // Setting DialogResult on the modal form closes it with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
