using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    public partial class AutoControl
    {
        /// <summary>What a label part shows; a label procedure fills it on every run.</summary>
        public class LabelSettings
        {
            public enum eStatus { Normal, Information, Good, Bad, NA, warning }

            public string text = "";
            public eStatus status;
            /// <summary>0 left, 1 centre, 2 right.</summary>
            public int alignx;
        }

        /// <summary>What a button part shows; its setup procedure may change it on every run.</summary>
        public class ButtonSettings
        {
            public string text;
            public bool enabled = true;
            /// <summary>Name of the icon the original shows; kept only (SelroNor holds no icons).</summary>
            public string image;
        }

        internal enum PartKind { Label, Button, Toggle, Text, Radio, Combo, Slider }

        /// <summary>One part of a Row, as the host asked for it in the last run, and its control.</summary>
        internal class Part
        {
            public PartKind Kind;
            public Control Control;
            public bool Dirty, Editing;
            public object Pending, Value;
            public bool Enabled = true;
            public string Text, ParseError;
            public Func<string, (string, object)> Parser;
            public string[] Items;
            public double Min, Max;
            public LabelSettings.eStatus Status;
            public int AlignX;
            public Action Click;
            public Color Fore = Color.Empty, Back = Color.Empty;
            public double FontScale = 1;
        }

        internal partial class Line
        {
            public RowQ Parts;
            public string Shown;
            // A row of the Handler with parts after its editor: editor and parts share the cell.
            public TableLayoutPanel Cell;
            public FlowLayoutPanel PartsPanel;
            // A text row whose characters are hidden (Handler.Password).
            public bool Secret;

            public bool NeedsCell => Kind != RowKind.Parts && Editor != null && Parts != null && Parts.parts.Count > 0 && Cell == null;
        }

        private Control EditorCell(Line r)
        {
            if (r.Cell == null && !r.NeedsCell)
                return r.Editor;
            if (r.Cell == null)
            {
                r.PartsPanel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
                r.Cell = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, AutoSize = true, Margin = Padding.Empty };
                r.Cell.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                r.Cell.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                r.Cell.Controls.Add(r.Editor, 0, 0);
                r.Cell.Controls.Add(r.PartsPanel, 1, 0);
                r.Parts.rebuild = true;
            }
            return r.Cell;
        }

        /// <summary>
        /// A row of parts side by side (Handler.KRow / JekRow): labels, buttons, toggles, numbers,
        /// texts and choices, each call adding one part and returning the row for the next; parent is
        /// the Handler. As with the Handler's rows, an edit the user made in a part since the last run
        /// is written into the part's ref before the call returns.
        /// </summary>
        public class Row
        {
            public Handler parent;
            internal Line line;
            internal List<Part> parts = new List<Part>();
            internal bool rebuild;
            private int next;

            internal void Begin(Handler h)
            {
                parent = h;
                next = 0;
            }

            /// <summary>Drops parts the host no longer asks for.</summary>
            internal void Trim()
            {
                if (next < parts.Count)
                {
                    parts.RemoveRange(next, parts.Count - next);
                    rebuild = true;
                }
            }

            private Part Take(PartKind kind)
            {
                Part p;
                if (next < parts.Count && parts[next].Kind == kind)
                    p = parts[next];
                else
                {
                    p = new Part { Kind = kind };
                    if (next < parts.Count)
                        parts[next] = p;
                    else
                        parts.Add(p);
                    rebuild = true;
                }
                next++;
                return p;
            }

            private bool Store<T>(Part p, ref T value)
            {
                bool edited = p.Dirty;
                if (edited)
                {
                    value = (T)p.Pending;
                    p.Dirty = false;
                    parent.PartStored(line);
                }
                p.Value = value;
                return edited;
            }

            public Row label(string text, int width = 0)
            {
                Part p = Take(PartKind.Label);
                p.Text = text ?? "";
                p.Status = LabelSettings.eStatus.Normal;
                p.AlignX = 0;
                p.Fore = p.Back = Color.Empty;
                p.FontScale = 1;
                return this;
            }

            /// <summary>A label that proc fills on every run; proc gets the part's index in the row.</summary>
            public Row label(Action<LabelSettings, int> proc, int width = 0)
            {
                int index = next;
                Part p = Take(PartKind.Label);
                var s = new LabelSettings();
                proc(s, index);
                p.Text = s.text ?? "";
                p.Status = s.status;
                p.AlignX = s.alignx;
                return this;
            }

            /// <summary>A button; onClick gets its text; setup may change text and enabled on every run.</summary>
            public Row button(string text, Action<string> onClick, Action<string, ButtonSettings> setup = null, int width = 0, bool enabled = true, bool small = false)
            {
                Part p = Take(PartKind.Button);
                var s = new ButtonSettings { text = text, enabled = enabled };
                setup?.Invoke(text, s);
                p.Text = s.text ?? "";
                p.Enabled = s.enabled;
                p.Click = () => onClick?.Invoke(text);
                return this;
            }

            public Row toggle(ref bool value, bool enabled = true)
            {
                Part p = Take(PartKind.Toggle);
                p.Enabled = enabled;
                Store(p, ref value);
                return this;
            }

            /// <summary>A number shown as value * scale with decimals (-1: as many as needed), then its unit.</summary>
            public Row Double(ref double value, bool enabled = true, string unit = "", double scale = 1, int decimals = -1)
            {
                Part p = Take(PartKind.Text);
                p.Enabled = enabled;
                p.Parser = t => Handler.ParseDouble(t, scale);
                Store(p, ref value);
                p.Text = Handler.FormatDouble(value * scale, decimals);
                return string.IsNullOrEmpty(unit) ? this : label(unit);
            }

            /// <summary>A number part; width (in the row's columns) is not needed here.</summary>
            public Row Double(ref double value, bool enabled, int width) => Double(ref value, enabled);

            /// <summary>A horizontal distance held in metres.</summary>
            public Row DoubleXY(ref double value_m, bool enabled = true) => Double(ref value_m, enabled, XYUnit, XYScale);

            /// <summary>A volume held in cubic metres.</summary>
            public Row DoubleVolume(ref double value_m3, bool enabled = true) => Double(ref value_m3, enabled, VolumeUnit);

            public Row text(ref string value, bool enabled = true)
            {
                Part p = Take(PartKind.Text);
                p.Enabled = enabled;
                p.Parser = t => (null, t);
                Store(p, ref value);
                p.Text = value ?? "";
                return this;
            }

            /// <summary>One of options by index; onChanged runs after the user picked one.</summary>
            public Row radio(ref int index, IList<string> options, Action<int> onChanged = null, bool enabled = true, bool wantsUndoState = true)
            {
                Part p = Take(PartKind.Radio);
                if (p.Items != null && !p.Items.SequenceEqual(options))
                    rebuild = true;
                p.Items = options.ToArray();
                p.Enabled = enabled;
                if (Store(p, ref index))
                    onChanged?.Invoke(index);
                return this;
            }

            /// <summary>One of items by index, in a drop-down list.</summary>
            public Row combo(ref int index, string[] items, bool enabled = true)
            {
                Part p = Take(PartKind.Combo);
                p.Items = items;
                p.Enabled = enabled;
                Store(p, ref index);
                return this;
            }

            public Row slider(ref double value, double min, double max)
            {
                Part p = Take(PartKind.Slider);
                p.Min = min;
                p.Max = max;
                Store(p, ref value);
                return this;
            }
        }

        /// <summary>The row type KRow/JekRow hand out (callers cast to it).</summary>
        public class RowQ : Row
        {
        }

        public partial class Handler
        {
            /// <summary>A row of parts without caption; id tells it from the other rows.</summary>
            public Row KRow(string id, Action<Row> build = null) => PartsRow(id, "", build);

            /// <summary>A row of parts after a caption; "Caption|id" shows Caption only.</summary>
            public Row JekRow(string caption, Action<Row> build = null)
            {
                int bar = caption.IndexOf('|');
                return PartsRow(caption, bar < 0 ? caption : caption.Substring(0, bar), build);
            }

            private Row PartsRow(string key, string shown, Action<Row> build)
            {
                Line r = Next(RowKind.Parts, key);
                r.Shown = shown;
                if (r.Parts == null)
                    r.Parts = new RowQ { line = r };
                r.Parts.Begin(this);
                SetVisible(r, true);
                build?.Invoke(r.Parts);
                return r.Parts;
            }

            internal void PartStored(Line r) => Stored(r);

            /// <summary>A text row showing its characters hidden.</summary>
            public Row Password(string caption, ref string value, string error = null, bool enabled = true)
            {
                Line r = TextRow(caption, enabled, false, true, error, text => (null, text));
                r.Secret = true;
                if (r.Dirty)
                {
                    value = (string)r.Pending;
                    Stored(r);
                }
                r.Text = value ?? "";
                return Attach(r);
            }

            /// <summary>A row of one text (id keys the row) at fontScale times the panel's font, in the given colours.</summary>
            public Row LabelColor(string id, string text, double fontScale, Color backColor, Color foreColor)
            {
                Row row = KRow(id).label(text);
                Part p = row.parts[row.parts.Count - 1];
                p.FontScale = fontScale;
                p.Back = backColor;
                p.Fore = foreColor;
                return row;
            }

            /// <summary>The panel this handler fills.</summary>
            public AutoControl f => owner;

            /// <summary>The row of parts that follows a row's editor (parts added to it sit after the editor).</summary>
            private Row Attach(Line r)
            {
                if (r.Parts == null)
                    r.Parts = new RowQ { line = r };
                r.Parts.Begin(this);
                return r.Parts;
            }

            /// <summary>A number row; attributes adds parts after it (as with JekRow's build).</summary>
            public Row Double(string caption, ref double value, string unit, double scale, string error, bool enabled, int precision, Action<Row> attributes, bool visible = true)
            {
                Row row = Double(caption, ref value, unit, scale, error, enabled, precision, visible);
                attributes?.Invoke(row);
                return row;
            }
        }

        internal const string VolumeUnit = "m³";

        /// <summary>While set, the user's edits do not reach the host.</summary>
        public bool ignoreEvents;

        private int running;
        private bool renewPending;

        /// <summary>
        /// Builds every row anew. Called from the host's ExposeGui (as 019's hosts do when their
        /// rows change shape), the rebuild runs once the present pass has finished.
        /// </summary>
        public void renewGui()
        {
            if (running > 0)
                renewPending = true;
            else
                setHost(host);
        }

        private void SyncParts(Line r)
        {
            Row row = r.Parts;
            row.Trim();
            Control panel = r.Kind == RowKind.Parts ? r.Editor : r.PartsPanel;
            if (row.rebuild)
            {
                foreach (Control c in panel.Controls.Cast<Control>().ToList())
                    c.Dispose();
                panel.Controls.Clear();
                foreach (Part p in row.parts)
                {
                    p.Control = MakePart(r, p);
                    panel.Controls.Add(p.Control);
                }
                row.rebuild = false;
            }
            foreach (Part p in row.parts)
                SyncPart(p);
        }

        private Control MakePart(Line r, Part p)
        {
            switch (p.Kind)
            {
                case PartKind.Label:
                    return new Label { AutoSize = true, Padding = new Padding(0, 4, 0, 0) };
                case PartKind.Button:
                    var b = new Button { AutoSize = true };
                    b.Click += (s, e) => { p.Click?.Invoke(); Run(null); };
                    return b;
                case PartKind.Toggle:
                    var cb = new CheckBox { AutoSize = true };
                    cb.CheckedChanged += (s, e) => PartEdited(r, p, cb.Checked);
                    return cb;
                case PartKind.Text:
                    var tb = new TextBox { Width = 80 };
                    tb.TextChanged += (s, e) =>
                    {
                        if (syncing || ignoreEvents)
                            return;
                        object value;
                        var parsed = p.Parser(tb.Text);
                        p.ParseError = parsed.Item1;
                        value = parsed.Item2;
                        if (p.ParseError == null)
                        {
                            p.Pending = value;
                            p.Dirty = true;
                        }
                        // The text being typed stays as it is while the host runs.
                        p.Editing = true;
                        try { Run(r); }
                        finally { p.Editing = false; }
                    };
                    return tb;
                case PartKind.Radio:
                    var flow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
                    for (int i = 0; i < p.Items.Length; i++)
                    {
                        int id = i;
                        var rb = new RadioButton { Text = p.Items[i], AutoSize = true };
                        rb.CheckedChanged += (s, e) => { if (rb.Checked) PartEdited(r, p, id); };
                        flow.Controls.Add(rb);
                    }
                    return flow;
                case PartKind.Combo:
                    var co = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    co.SelectedIndexChanged += (s, e) => { if (co.SelectedIndex >= 0) PartEdited(r, p, co.SelectedIndex); };
                    return co;
                default:
                    var tr = new TrackBar { Minimum = 0, Maximum = SliderSteps, TickStyle = TickStyle.None };
                    tr.ValueChanged += (s, e) => PartEdited(r, p, p.Min + (p.Max - p.Min) * tr.Value / SliderSteps);
                    return tr;
            }
        }

        private void PartEdited(Line r, Part p, object value)
        {
            if (syncing || ignoreEvents)
                return;
            p.Pending = value;
            p.Dirty = true;
            Run(r);
        }

        private void SyncPart(Part p)
        {
            Control c = p.Control;
            c.Enabled = p.Enabled;
            switch (p.Kind)
            {
                case PartKind.Label:
                    var l = (Label)c;
                    l.Text = p.Text;
                    l.TextAlign = p.AlignX == 1 ? ContentAlignment.MiddleCenter : p.AlignX == 2 ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
                    l.ForeColor = p.Fore.IsEmpty ? StatusColor(p.Status) : p.Fore;
                    l.BackColor = p.Back.IsEmpty ? Color.Transparent : p.Back;
                    float size = (float)(Font.Size * p.FontScale);
                    if (l.Font.Size != size)
                        l.Font = new Font(l.Font.FontFamily, size);
                    break;
                case PartKind.Button:
                    c.Text = p.Text;
                    break;
                case PartKind.Toggle:
                    ((CheckBox)c).Checked = (bool)p.Value;
                    break;
                case PartKind.Text:
                    if (!p.Editing && p.ParseError == null && c.Text != p.Text)
                        c.Text = p.Text;
                    c.BackColor = p.ParseError == null ? skin.textBoxBackgroundColor : Color.MistyRose;
                    break;
                case PartKind.Radio:
                    var radios = c.Controls.Cast<RadioButton>().ToList();
                    for (int i = 0; i < radios.Count; i++)
                        radios[i].Checked = i == (int)p.Value;
                    break;
                case PartKind.Combo:
                    var co = (ComboBox)c;
                    if (!co.Items.Cast<string>().SequenceEqual(p.Items))
                    {
                        co.Items.Clear();
                        co.Items.AddRange(p.Items);
                    }
                    int idx = (int)p.Value;
                    co.SelectedIndex = idx >= 0 && idx < p.Items.Length ? idx : -1;
                    break;
                case PartKind.Slider:
                    var tr = (TrackBar)c;
                    double v = Convert.ToDouble(p.Value);
                    int pos = p.Max > p.Min ? (int)Math.Round((v - p.Min) / (p.Max - p.Min) * SliderSteps) : 0;
                    tr.Value = Math.Max(0, Math.Min(SliderSteps, pos));
                    break;
            }
        }

        private static Color StatusColor(LabelSettings.eStatus status)
        {
            switch (status)
            {
                case LabelSettings.eStatus.Good: return Color.Green;
                case LabelSettings.eStatus.Bad: return Color.Red;
                case LabelSettings.eStatus.warning: return Color.DarkOrange;
                case LabelSettings.eStatus.Information: return Color.RoyalBlue;
                case LabelSettings.eStatus.NA: return Color.Gray;
                default: return SystemColors.ControlText;
            }
        }
    }
}
