using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel.Commands;

namespace NaviModel
{
    /// <summary>
    /// The text export of an object's data: the user ticks the columns the object offers
    /// (ENMSelectable.GetDataTypes), picks the file, the separator and the step along the line;
    /// CmdExport gathers the columns in the job queue and the rows are written when it completes
    /// (a header line with the column names, then one line per row).
    /// </summary>
    public class AsciiExportForm : Form
    {
        /// <summary>Where export problems are told (the data model).</summary>
        public interface ErrorListener
        {
        }

        /// <summary>The columns an object offers: data type, description and the group it is listed under.</summary>
        public class ExportTypes
        {
            public class Entry
            {
                public string DataType;
                public string Description;
                public string Category;
            }

            public readonly List<Entry> Entries = new List<Entry>();

            public void Add(string dataType, string description, string category)
            {
                Entries.Add(new Entry { DataType = dataType, Description = description, Category = category });
            }

            public int Count => Entries.Count;

            /// <summary>The data type of entry i.</summary>
            public string GetType(int i) => Entries[i].DataType;

            public void Remove(int i)
            {
                Entries.RemoveAt(i);
            }

            /// <summary>One "type|description" line per entry.</summary>
            public List<string> GetDataTypes() => Entries.Select(k => k.DataType + "|" + k.Description).ToList();
        }

        /// <summary>The settings a column's data provider reads while exporting (shown by name, one per name).</summary>
        public class PropertyObject
        {
            /// <summary>A setting: a field or property of target, its caption and description, and the scale it is shown with (or its unit).</summary>
            public class DGCObject
            {
                public string Name;
                public object Target;
                public string Member;
                public string Description;
                public double Scale = 1;
                public string Unit = "";

                public DGCObject(string name, object target, string member, string description, double scale)
                {
                    Name = name;
                    Target = target;
                    Member = member;
                    Description = description;
                    Scale = scale;
                }

                public DGCObject(string name, object target, string member, string unit, string description)
                {
                    Name = name;
                    Target = target;
                    Member = member;
                    Unit = unit;
                    Description = description;
                }
            }

            public readonly List<DGCObject> Properties = new List<DGCObject>();

            public void AddPropertie(DGCObject o)
            {
                if (!Properties.Any(k => k.Name == o.Name))
                    Properties.Add(o);
            }
        }

        /// <summary>One exported column: its data type, format ("3", "10,2", a date format...) and the object that fills it.</summary>
        public class EColumnItem
        {
            public string m_DataType;
            public string m_sFormat;
            public ENMSelectable m_DataProvider;

            public EColumnItem(string dataType, string format, ENMSelectable provider)
            {
                m_DataType = dataType;
                m_sFormat = format;
                m_DataProvider = provider;
            }

            public override string ToString() => m_DataType;
        }

        private readonly ENMSelectable _provider;
        private readonly double _startKP;
        private readonly double _endKP;
        private readonly bool _generalLineExport;
        private readonly List<ExportTypes.Entry> _types;

        private readonly CheckedListBox _columns = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly TextBox _file = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox _separator = new TextBox { Text = ",", Width = 40 };
        private readonly TextBox _format = new TextBox { Text = "3", Width = 60 };
        private readonly NumericUpDown _step_m = new NumericUpDown { DecimalPlaces = 2, Minimum = 0, Maximum = 100000, Value = 1 };

        /// <summary>The whole object (no chainage range), written to sFile.</summary>
        public AsciiExportForm(ENMSelectable o, string sFile, ErrorListener listener)
            : this(o, 1e300, -1e300, sFile, false, listener)
        {
        }

        /// <summary>
        /// The part of o between the chainages kpbeg and kpend (1e300/-1e300: all of it), written to
        /// sFile. With generalLineExport the data model fills a column first and o only what it leaves.
        /// </summary>
        public AsciiExportForm(ENMSelectable o, double kpbeg, double kpend, string sFile, bool generalLineExport, ErrorListener listener)
        {
            _provider = o;
            _startKP = kpbeg;
            _endKP = kpend;
            _generalLineExport = generalLineExport;

            var et = new ExportTypes();
            o.GetDataTypes(et);
            _types = et.Entries;

            Text = "Export " + o.GetLabel();
            Size = new Size(520, 480);
            StartPosition = FormStartPosition.CenterParent;

            foreach (var t in _types)
                _columns.Items.Add(string.IsNullOrEmpty(t.Description) ? t.DataType : t.DataType + " - " + t.Description);
            _file.Text = sFile ?? "";

            var browse = new Button { Text = "...", Width = 30 };
            browse.Click += (s, e) =>
            {
                string fn = EFile.saveFileDialog("Text files|*.txt;*.csv|All files|*.*", _file.Text, "AsciiExport");
                if (fn != null)
                    _file.Text = fn;
            };
            var export = new Button { Text = "Export", DialogResult = DialogResult.None };
            export.Click += (s, e) => onExport();
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            CancelButton = cancel;

            var fileRow = new TableLayoutPanel { Dock = DockStyle.Top, Height = 30, ColumnCount = 3 };
            fileRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fileRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            fileRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fileRow.Controls.Add(new Label { Text = "File", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            fileRow.Controls.Add(_file, 1, 0);
            fileRow.Controls.Add(browse, 2, 0);

            var options = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 64 };
            options.Controls.Add(new Label { Text = "Separator", AutoSize = true });
            options.Controls.Add(_separator);
            options.Controls.Add(new Label { Text = "Format", AutoSize = true });
            options.Controls.Add(_format);
            options.Controls.Add(new Label { Text = "Step (m)", AutoSize = true });
            options.Controls.Add(_step_m);
            options.Controls.Add(export);
            options.Controls.Add(cancel);

            Controls.Add(_columns);
            Controls.Add(fileRow);
            Controls.Add(options);
        }

        /// <summary>The columns ticked, in the order offered.</summary>
        private List<EColumnItem> chosenColumns()
        {
            return _columns.CheckedIndices.Cast<int>()
                .Select(i => new EColumnItem(_types[i].DataType, _format.Text, _provider)).ToList();
        }

        private void onExport()
        {
            List<EColumnItem> columns = chosenColumns();
            string file = _file.Text.Trim();
            if (columns.Count == 0 || file.Length == 0)
            {
                EMessageBox.ShowWarning("Choose at least one column and a file.", "Export");
                return;
            }

            var eo = new ExportOptions
            {
                m_vExportData = columns,
                m_StartKP = _startKP,
                m_EndKP = _endKP,
                m_dStep_cm = (double)_step_m.Value * 100,
                m_bGeneralLineExport = _generalLineExport
            };
            var cmd = new CmdExport(eo, GlobalUnitScheme.instance) { m_sName = Path.GetFileNameWithoutExtension(file) };
            string separator = _separator.Text;
            cmd.CommandCompleted += (c, result) => writeFile(file, separator, (object[])result);
            GlobalSingleton.CmdManager.AddCommand(cmd);
            Close();
        }

        /// <summary>Writes CmdExport's result (columns, row count, metadata): the column names, then the rows.</summary>
        internal static void writeFile(string file, string separator, object[] result)
        {
            var columns = (tempStringContainer[])result[0];
            int rows = (int)result[1];
            using (var w = new StreamWriter(file))
            {
                w.WriteLine(string.Join(separator, columns.Select(c => c.Name)));
                foreach (var c in columns)
                    c.Rewind();
                for (int i = 0; i < rows; i++)
                    w.WriteLine(string.Join(separator, columns.Select(c => c.ReadLine() ?? "")));
            }
        }
    }
}
