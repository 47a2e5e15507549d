using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    public partial class AutoControl
    {
        /// <summary>
        /// What a run of the host's ExposeGui is for: store means the user just changed a row and
        /// the new value is being written into the host; configtoview means the rows only show the
        /// host's values. The other names are the pass kinds hosts switch on.
        /// </summary>
        public enum exposeaction
        {
            configtoview, viewtoconfig, store, apply, change, e_change, clicked, construct, destroy,
            each_frame, FromVal, kLoad, onchanged_finalvalue, runcommand
        }

        /// <summary>The look of the rows.</summary>
        public ACSkin skin;

        /// <summary>The look of controls made without a skin of their own; the user may change it.</summary>
        public static ACSkin defaultSkin = new ACSkin("Default");

        /// <summary>The look of an AutoControl: background, text box background, margin and border.</summary>
        public partial class ACSkin : AutoForm.Host
        {
            public string name;
            public Color bgColor = SystemColors.Control;
            public Color textBoxBackgroundColor = SystemColors.Window;
            public int margin = 3;
            public bool border;

            public ACSkin(string name)
            {
                this.name = name;
            }

            public void ExposeGui(Handler v)
            {
                v.Section(name);
                v.Int("Margin", ref margin, "px", 1, margin >= 0 ? null : "Must be >= 0");
                v.Check("Border", ref border);
                Colour(v, "Background", ref bgColor);
                Colour(v, "Text box background", ref textBoxBackgroundColor);
            }

            internal static void Colour(Handler v, string caption, ref Color c)
            {
                string hex = ColorTranslator.ToHtml(c);
                v.String(caption, ref hex, null, true, s =>
                {
                    try { ColorTranslator.FromHtml(s); return null; }
                    catch (Exception) { return "Not a colour"; }
                });
                c = ColorTranslator.FromHtml(hex);
            }
        }

        private void CreateMore(Line r)
        {
            switch (r.Kind)
            {
                case RowKind.Info:
                    r.Editor = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(0, 4, 0, 0) };
                    if (r.Text == null)
                        r.Editor = null;
                    break;
                case RowKind.Radio:
                    var flow = new AutoControlRadio { AutoSize = true, WrapContents = false, FlowDirection = r.Editable ? FlowDirection.LeftToRight : FlowDirection.TopDown };
                    for (int i = 0; i < r.ButtonLabels.Length; i++)
                    {
                        int id = i;
                        var rb = new RadioButton { Text = r.ButtonLabels[i], AutoSize = true };
                        rb.CheckedChanged += (s, e) => { if (rb.Checked) Edited(r, id); };
                        flow.Controls.Add(rb);
                    }
                    r.Editor = flow;
                    break;
                case RowKind.Path:
                    var panel = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, AutoSize = true };
                    panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                    panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    var tb = new TextBox { Dock = DockStyle.Fill };
                    tb.TextChanged += (s, e) => { if (!syncing) TextEdited(r, tb.Text); };
                    var browse = new Button { Text = "...", AutoSize = true };
                    browse.Click += (s, e) =>
                    {
                        string picked = r.Editable ? PickFolder(tb.Text) : PickFile(tb.Text, r.Filter);
                        if (picked != null)
                            tb.Text = picked;
                    };
                    panel.Controls.Add(tb, 0, 0);
                    panel.Controls.Add(browse, 1, 0);
                    r.Editor = panel;
                    break;
                case RowKind.Draw:
                    CreateLayout(r);
                    break;
                case RowKind.Parts:
                    r.Label.Text = r.Shown;
                    r.Editor = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
                    break;
            }
        }

        private void SyncMore(Line r)
        {
            switch (r.Kind)
            {
                case RowKind.Info:
                    if (r.Editor != null)
                        r.Editor.Text = r.Text;
                    break;
                case RowKind.Radio:
                    var buttons = r.Editor.Controls.Cast<RadioButton>().ToList();
                    for (int i = 0; i < buttons.Count; i++)
                        buttons[i].Checked = i == (int)r.Value;
                    break;
                case RowKind.Path:
                    var tb = (TextBox)r.Editor.Controls[0];
                    if (tb.Text != r.Text)
                        tb.Text = r.Text;
                    break;
                case RowKind.Parts:
                    SyncParts(r);
                    break;
                case RowKind.Draw:
                    SyncLayout(r);
                    break;
                case RowKind.Button:
                    SyncButton(r);
                    break;
            }
        }

        private static string PickFolder(string start)
        {
            using (var d = new FolderBrowserDialog { SelectedPath = start })
                return d.ShowDialog() == DialogResult.OK ? d.SelectedPath : null;
        }

        private static string PickFile(string start, string filter)
        {
            using (var d = new OpenFileDialog { FileName = start, Filter = string.IsNullOrEmpty(filter) ? "All files|*.*" : filter })
                return d.ShowDialog() == DialogResult.OK ? d.FileName : null;
        }

        internal const string SpeedUnit = "m/s";

        internal partial class Line
        {
            public string Filter;
        }

        public partial class Handler
        {
            private bool changed;
            private Line lastStored;

            /// <summary>The kind of the present run (see exposeaction).</summary>
            public exposeaction action { get { return constructing ? ConstructAction() : _action; } private set { _action = value; } }
            private exposeaction _action;

            /// <summary>Set by a host that changed its values while storing an edit; the rows are then shown again.</summary>
            public bool dirty;

            /// <summary>True when a row stored a user's edit in this run so far.</summary>
            public bool varsChanged() => changed;

            private void Stored(Line r)
            {
                r.Dirty = false;
                changed = true;
                lastStored = r;
            }

            /// <summary>Runs onChange when the row just added stored a user's edit in this run.</summary>
            public void setChangeHandler(Action onChange)
            {
                if (now.Count > 0 && lastStored == now[now.Count - 1])
                {
                    lastStored = null;
                    onChange();
                }
            }

            /// <summary>Folds the section of that caption up.</summary>
            public void CloseSection(string caption)
            {
                owner.sectionExpanded[caption] = false;
            }

            /// <summary>A line of text; with a text, caption and text side by side.</summary>
            public void Label(string caption, string text = null)
            {
                Line r = Next(RowKind.Info, caption);
                if ((r.Text == null) != (text == null) && r.Label != null)
                    r = now[now.Count - 1] = new Line { Kind = RowKind.Info, Caption = caption };
                r.Text = text;
                SetVisible(r, true);
            }

            /// <summary>A caption and text; bold draws the text bold.</summary>
            public void Label(string caption, string text, bool bold)
            {
                Label(caption, text);
            }

            /// <summary>A caption and text; the number is the text's column width in characters (ignored).</summary>
            public void Label(string caption, string text, int width)
            {
                Label(caption, text);
            }

            /// <summary>A value shown read-only.</summary>
            public void String(string caption, string text)
            {
                string v = text;
                String(caption, ref v, null, true, null, true);
            }

            public void Check(string caption, ref bool value, bool wantsUndoState, bool enabled = true, bool visible = true, bool hideIfUnchecked = false)
            {
                Check(caption, ref value);
                Line r = now[now.Count - 1];
                r.Enabled = enabled;
                SetVisible(r, visible);
            }

            /// <summary>A whole number; error (or invalidReason) refuses the value shown, an empty text counting as none.</summary>
            public void Int(string caption, ref int value, string unit = "", int step = 1, string error = null, bool enabled = true, bool visible = true, string invalidReason = null)
            {
                string e = string.IsNullOrEmpty(error) ? (string.IsNullOrEmpty(invalidReason) ? null : invalidReason) : error;
                Line r = TextRow(Titled(caption, unit), enabled, false, visible, e, text =>
                {
                    int n;
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? (null, (object)n) : ("Not a whole number", null);
                });
                if (r.Dirty)
                {
                    value = (int)r.Pending;
                    Stored(r);
                }
                r.Text = value.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>A choice of one of the items by its index.</summary>
            public void Combo(string caption, ref int index, IEnumerable<string> items, bool editable = false, string error = null, bool enabled = true, bool wantsUndoState = true)
            {
                string[] texts = items.ToArray();
                Combo(caption, ref index, Enumerable.Range(0, texts.Length), i => texts[i], false, error, enabled, wantsUndoState);
            }

            /// <summary>Option buttons, one per option; index is the one chosen.</summary>
            public void Radio(string caption, ref int index, IEnumerable<string> options, bool horizontal = false, bool enabled = true)
            {
                string[] labels = options.ToArray();
                Line r = Next(RowKind.Radio, caption);
                if (r.ButtonLabels != null && (!r.ButtonLabels.SequenceEqual(labels) || r.Editable != horizontal))
                    r = now[now.Count - 1] = new Line { Kind = RowKind.Radio, Caption = caption };
                r.ButtonLabels = labels;
                r.Editable = horizontal;
                if (r.Dirty)
                {
                    index = (int)r.Pending;
                    Stored(r);
                }
                r.Value = index;
                r.Enabled = enabled;
                SetVisible(r, true);
            }

            /// <summary>Option buttons for the values of an enum.</summary>
            public void RadioEnum<T>(string caption, ref T value, bool horizontal = false, bool show = true) where T : struct, Enum
            {
                T[] values = (T[])Enum.GetValues(typeof(T));
                int i = Array.IndexOf(values, value);
                Radio(caption, ref i, values.Select(x => x.ToString()), horizontal);
                if (i >= 0)
                    value = values[i];
                SetVisible(now[now.Count - 1], show);
            }

            /// <summary>Two option buttons for false and true, labelled "falseText|trueText".</summary>
            public void RadioBool(string caption, ref bool value, string labels, bool horizontal = true, bool enabled = true, string error = null)
            {
                int i = value ? 1 : 0;
                Radio(caption, ref i, labels.Split('|'), horizontal, enabled);
                value = i == 1;
            }

            public void Button(string caption, Action onClick, bool fullWidth, bool enabled = true)
            {
                Button(caption, onClick);
                now[now.Count - 1].Enabled = enabled;
            }

            /// <summary>Buttons whose enabled states come from enabled (all enabled when null).</summary>
            public void Buttons(string caption, string[] labels, Action<int> onClick, bool[] enabled, bool allEnabled = true)
            {
                Buttons(caption ?? "", labels, onClick);
                Line r = now[now.Count - 1];
                r.Enabled = allEnabled;
                if (r.Editor != null && enabled != null)
                    for (int i = 0; i < labels.Length && i < enabled.Length; i++)
                        r.Editor.Controls[i].Enabled = enabled[i];
            }

            /// <summary>A slider; logarithmic spreads min..max evenly in log scale; unit and decimals title the value.</summary>
            public void Slider(string caption, ref double value, double min, double max, bool logarithmic, bool enabled = true, string unit = "", int decimals = -1, double scale = 1)
            {
                Slider(Titled(caption, unit), ref value, min, max);
                now[now.Count - 1].Enabled = enabled;
            }

            /// <summary>
            /// A text the host supplies, shown read-only, with buttons after it (onClick gets the
            /// index); error() marks the row. saveKey/load (remembering a choice between sessions)
            /// are not kept here.
            /// </summary>
            public void StringButtonsReadOnly(string caption, string[] buttons, Func<string> text, Action<int> onClick, Func<string> saveKey = null, Action<string> load = null, Func<string> error = null)
            {
                string t = text?.Invoke() ?? "";
                String(caption, ref t, error?.Invoke(), true, null, true);
                Buttons("", buttons, onClick);
            }

            /// <summary>An editable text with buttons after it; onClick gets the index of the one pressed.</summary>
            public void StringButton(string caption, ref string value, string[] buttons, Action<int> onClick, bool enabled = true)
            {
                String(caption, ref value, null, enabled);
                Buttons("", buttons, onClick, null, enabled);
            }

            /// <summary>An editable text with one button after it.</summary>
            public void StringButton(string caption, ref string value, string button, Action onClick, bool enabled = true)
            {
                StringButton(caption, ref value, new[] { button }, i => onClick(), enabled);
            }

            /// <summary>A switch (shown as a check box).</summary>
            public void Check2(string caption, ref bool value, bool enabled = true, bool visible = true)
            {
                Check(caption, ref value, true, enabled, visible);
            }

            /// <summary>A switch read through get and written through set.</summary>
            public void Check2(string caption, Func<bool> get, Action<bool> set)
            {
                bool b = get();
                Check(caption, ref b);
                if (b != get())
                    set(b);
            }

            /// <summary>A slider over a horizontal distance (value * scale is metres), shown in the project's XY unit.</summary>
            public void SliderWithXYUnit(string caption, ref double value, double min, double max, double scale = 1, bool logarithmic = false, int decimals = -1)
            {
                scale *= XYScale;
                double m = value * scale, shown = m;
                Slider(caption, ref m, min * scale, max * scale, logarithmic, true, XYUnit, decimals);
                if (m != shown)
                    value = m / scale;
            }

            /// <summary>A slider over a horizontal distance read through get and written through set.</summary>
            public void SliderWithXYUnit(string caption, Func<double> get, Action<double> set, double min, double max, double scale = 1, bool logarithmic = false, int decimals = -1)
            {
                double v = get();
                SliderWithXYUnit(caption, ref v, min, max, scale, logarithmic, decimals);
                if (v != get())
                    set(v);
            }

            /// <summary>A horizontal distance in metres (the setAtt hook of the callers is not offered).</summary>
            public void JekDoubleXY(string caption, ref double value_m, string error = null, bool enabled = true, int precision = -1)
            {
                DoubleWithXYUnit(caption, ref value_m, 1, error, enabled, precision);
            }

            /// <summary>A horizontal distance in metres read through get and written through set.</summary>
            public void JekDoubleXY(string caption, Func<double> get, Action<double> set, string error = null, bool enabled = true, int precision = -1, string tooltip = null)
            {
                Through(get, set, (ref double d) => JekDoubleXY(caption, ref d, error, enabled, precision));
            }

            /// <summary>A vertical distance in metres.</summary>
            public void JekDoubleZ(string caption, ref double value_m, string error = null, bool enabled = true, int precision = -1, string tooltip = null)
            {
                DoubleWithZUnit(caption, ref value_m, 1, error, enabled, precision);
            }

            public void JekDoubleZ(string caption, Func<double> get, Action<double> set, string error = null, bool enabled = true, int precision = -1, string tooltip = null)
            {
                Through(get, set, (ref double d) => JekDoubleZ(caption, ref d, error, enabled, precision));
            }

            /// <summary>A speed in metres per second read through get and written through set.</summary>
            public void JekDoubleSpeed(string caption, Func<double> get, Action<double> set, string error = null, bool enabled = true, int precision = -1)
            {
                Through(get, set, (ref double d) => DoubleWithSpeedUnit(caption, ref d, error, enabled, precision));
            }

            public void DoubleWithSpeedUnit(string caption, ref double value_mps, string error = null, bool enabled = true, int precision = -1)
            {
                Double(caption, ref value_mps, SpeedUnit, 1, error, enabled, precision);
            }

            /// <summary>An angle in degrees (value * scale).</summary>
            public void DoubleWithDirectionUnit(string caption, ref double value_deg, double scale = 1, string error = null, bool enabled = true)
            {
                Double(caption, ref value_deg, dynamicGridContent.DirectionUnit, scale, string.IsNullOrEmpty(error) ? null : error, enabled);
            }

            /// <summary>A kilometre post value, shown as held (modifyBeforeSend is the caller's own flag, not used here).</summary>
            public void DoubleWithKPUnit(string caption, ref double kp, string error = null, bool enabled = true, bool modifyBeforeSend = false)
            {
                Double(caption, ref kp, dynamicGridContent.KPUnit, 1, error, enabled);
            }

            /// <summary>A slider over a speed in metres per second (value * scale).</summary>
            public void SliderWithSpeedUnit(string caption, ref double value, double min, double max, double scale = 1, bool logarithmic = false, int decimals = -1)
            {
                double m = value * scale, shown = m;
                Slider(caption, ref m, min * scale, max * scale, logarithmic, true, SpeedUnit, decimals);
                if (m != shown)
                    value = m / scale;
            }

            public void IntNumericUpDown(string caption, ref int value, string unit = "", int step = 1, string error = null, bool enabled = true, bool visible = true, string invalidReason = null)
            {
                Int(caption, ref value, unit, step, error, enabled, visible, invalidReason);
            }

            /// <summary>One check box per name; values[i] is the state of names[i].</summary>
            public void CheckBoxes(string caption, ref List<bool> values, IList<string> names)
            {
                LabelHeader(caption);
                for (int i = 0; i < names.Count && i < values.Count; i++)
                {
                    bool b = values[i];
                    Check(names[i], ref b);
                    values[i] = b;
                }
            }

            /// <summary>A check box per item, under the caption (height, the list's height in pixels, is not needed here).</summary>
            public void CheckList(string caption, ref List<CheckItem> items, int height)
            {
                LabelHeader(caption);
                foreach (CheckItem item in items)
                    Check(item.Text, ref item.Checked);
            }

            /// <summary>A colour, typed as a name or #rrggbb.</summary>
            public void Color(string caption, ref Color value)
            {
                ACSkin.Colour(this, caption, ref value);
            }

            /// <summary>A number with a button after it; onClick gets the button's index (0).</summary>
            public void DoubleButton(string caption, ref double value, string unit, double scale, string button, Action<int> onClick, string error = null, bool enabled = true)
            {
                Double(caption, ref value, unit, scale, error, enabled);
                Buttons("", new[] { button }, onClick, null, enabled);
            }

            private delegate void RefRow(ref double d);

            // Shows get()'s value in a row and hands an edit to set.
            private static void Through(Func<double> get, Action<double> set, RefRow row)
            {
                double d = get(), shown = d;
                row(ref d);
                if (d != shown)
                    set(d);
            }

            /// <summary>A folder path typed or picked.</summary>
            public void Folder(string caption, ref string path)
            {
                PathRow(caption, ref path, true, null, true);
            }

            /// <summary>A file path typed or picked, with an OpenFileDialog filter ("Name|*.ext").</summary>
            public void File(string caption, ref string path, string filter = "", bool enabled = true)
            {
                PathRow(caption, ref path, false, filter, enabled);
            }

            private void PathRow(string caption, ref string path, bool folder, string filter, bool enabled)
            {
                Line r = Next(RowKind.Path, caption);
                r.Editable = folder;
                r.Filter = filter;
                r.Parser = text => (null, text);
                r.Enabled = enabled;
                if (r.Dirty)
                {
                    path = (string)r.Pending;
                    Stored(r);
                }
                r.Text = path ?? "";
                SetVisible(r, true);
            }
        }
    }
}
