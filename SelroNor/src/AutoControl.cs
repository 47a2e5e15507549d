/*
 * Builds a WinForms panel of captioned rows from a host's ExposeGui calls and keeps it in two-way
 * sync with the host's fields. Each run calls Begin, ExposeGui and End on the shared Handler. The
 * handler pairs every call with the Line at the same index from the last run when kind and caption
 * match, and reuses that Line's controls. A control event stores a Pending value, marks the Line
 * Dirty and runs again, and the handler then writes the value into the host's ref. The table is
 * rebuilt only when rows appear, vanish, swap places or change visibility.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// A panel whose rows are described by an AutoForm.Host. The host's ExposeGui is run again on
    /// every edit: a row the user changed writes its value into the ref the host passes for it,
    /// then every row shows the value the host hands over now. Rows are matched by position, kind
    /// and caption, so a host may add or drop rows depending on its values.
    /// </summary>
    public partial class AutoControl : UserControl
    {
        /// <summary>
        /// A null host means no rows: Run returns at once until setHost supplies one.
        /// </summary>
        private AutoForm.Host host;
        /// <summary>
        /// One Handler serves every run, and Begin clears its per-run state each time.
        /// </summary>
        public readonly Handler handler;
        /// <summary>
        /// Column 0 sizes itself to the captions, and column 1 takes the remaining width.
        /// </summary>
        private readonly TableLayoutPanel table;
        /// <summary>
        /// Holds the rows of the last run in host call order; Handler.Next matches each new call
        /// against this list by index.
        /// </summary>
        internal List<Line> rows = new List<Line>();
        /// <summary>
        /// Fold state is keyed by section caption, so sections that share a caption fold together.
        /// It survives both runs and setHost.
        /// </summary>
        private readonly Dictionary<string, bool> sectionExpanded = new Dictionary<string, bool>();
        /// <summary>
        /// True while RunOnce pushes host values into controls, so the change events this raises
        /// are not taken as user edits.
        /// </summary>
        private bool syncing;

        public AutoControl(AutoForm.Host host, ACSkin skin = null)
        {
            this.host = host;
            // skin must be set before the lines below read its colours, margin and border flag.
            this.skin = skin ?? defaultSkin;
            handler = new Handler(this);
            table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AutoScroll = true;
            BackColor = this.skin.bgColor;
            Padding = new Padding(this.skin.margin);
            BorderStyle = this.skin.border ? BorderStyle.FixedSingle : BorderStyle.None;
            Controls.Add(table);
            // Runs last, once the table is in Controls, so the rows exist as soon as the control
            // is built; with a null host nothing happens.
            Run(null);
        }

        /// <summary>An empty panel; setHost gives it its rows.</summary>
        public AutoControl() : this(null)
        {
        }

        /// <summary>Shows the rows of another host.</summary>
        public void setHost(AutoForm.Host host)
        {
            this.host = host;
            // Old rows are dropped before the run, so the new host's calls cannot reuse controls
            // from the old host's rows that share kind and caption. Fold states are kept.
            rows.ForEach(r => r.Dispose());
            rows = new List<Line>();
            table.Controls.Clear();
            Run(null);
        }

        /// <summary>First error of a visible or hidden row (own validation or the host's), null if none.</summary>
        public string FirstError => rows.Select(r => r.ErrorText).FirstOrDefault(e => e != null) ?? (handler.validateError ? "Some values are not valid" : null);

        /// <summary>Height the rows need, for forms sizing themselves to their content.</summary>
        public int ContentHeight => table.GetPreferredSize(new Size(Width, 0)).Height;

        /// <summary>Runs the host once: pending edits go into the host, then the controls show the host's values.</summary>
        internal void Run(Line source)
        {
            if (host == null)
                return;
            // Counts nesting, because a run can start another through control events; the finally
            // keeps the count right even if the host throws.
            running++;
            try
            {
                RunOnce(source);
            }
            finally
            {
                running--;
            }
            // A rebuild requested through renewPending waits until the outermost run has ended,
            // because setHost disposes rows that runs still in progress are holding.
            if (running == 0 && renewPending)
            {
                renewPending = false;
                setHost(host);
            }
        }

        private void RunOnce(Line source)
        {
            instance.cnt++;
            List<Line> old = rows;
            // The handler is in store mode only when a control started this run. A null source, as
            // from the constructor, setHost, a section click or a button, means configtoview.
            handler.Begin(old, source != null);
            host.ExposeGui(handler);
            List<Line> now = handler.End();
            if (handler.dirty || handler.varsChanged())
            {
                // An edit was stored (or the host changed values while storing it): run the host
                // once more, so errors and rows that depend on the new value show it.
                handler.Begin(now, false);
                // The second pass matches against this pass's rows, so it keeps the same Line
                // objects and controls.
                host.ExposeGui(handler);
                now = handler.End();
            }
            if (handler.constructPending)
                now = handler.Construct(now, host);
            foreach (Line r in now)
                r.Parts?.Trim();
            // A new layout is needed when the row count changes, any row asks for a cell, a
            // different Line sits at some index, or a row's visibility flipped. For example, a
            // host that adds a row once a box is ticked turns 4 rows into 5. Otherwise the
            // controls stay in place and only their values are refreshed.
            bool relayout = now.Count != old.Count || now.Any(r => r.NeedsCell);
            for (int i = 0; i < now.Count && !relayout; i++)
                relayout = now[i] != old[i] || now[i].VisibleChanged;
            // rows is replaced before the old rows are disposed, and only rows of the last run
            // that this run did not reuse lose their controls.
            rows = now;
            foreach (Line r in old.Except(now))
                r.Dispose();
            if (relayout)
                Arrange(now);
            syncing = true;
            try
            {
                // The text being typed is left as it is; every other control shows the host's value.
                foreach (Line r in now)
                    if (r != source || r.Kind != RowKind.Text)
                        Sync(r);
                    else if (r.PartsPanel != null)
                        SyncParts(r);
                // A text row that is being typed in was skipped by the loop, so its error colours
                // are refreshed here after its parse result changed.
                if (source != null)
                    ShowError(source);
            }
            finally
            {
                syncing = false;
            }
        }

        private void Arrange(List<Line> now)
        {
            // Layout is suspended while the table is refilled from scratch, so it is computed only
            // once, at ResumeLayout.
            table.SuspendLayout();
            table.Controls.Clear();
            table.RowStyles.Clear();
            table.RowCount = 0;
            foreach (Line r in now)
            {
                // Cleared here so the next run reports only visibility changes made after this
                // layout.
                r.VisibleChanged = false;
                // Controls are made once per Line, and a Line without a Label has never been laid
                // out.
                if (r.Label == null)
                    Create(r);
                // Hidden rows keep their controls but get no table row until a later relayout
                // shows them.
                if (!r.Visible)
                    continue;
                int at = table.RowCount++;
                table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                Indent(r);
                // && binds tighter than ||, so a Parts row spans both columns only when Shown is
                // empty, while every Custom or Draw row does.
                if (r.Kind == RowKind.Parts && r.Shown == "" || r.Kind == RowKind.Custom || r.Kind == RowKind.Draw)
                {
                    // A row without caption: its parts take the whole width.
                    table.Controls.Add(r.Editor, 0, at);
                    table.SetColumnSpan(r.Editor, 2);
                }
                else if (r.Editor == null)
                {
                    // Rows with no editor, such as sections, headers and separators, let their
                    // label span both columns.
                    table.Controls.Add(r.Label, 0, at);
                    table.SetColumnSpan(r.Label, 2);
                }
                else
                {
                    table.Controls.Add(r.Label, 0, at);
                    table.Controls.Add(EditorCell(r), 1, at);
                }
            }
            table.ResumeLayout();
        }

        private void Create(Line r)
        {
            // Every row gets a caption label first, and some kinds then restyle or replace it.
            r.Label = new Label { Text = r.Caption, AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(0, 4, 0, 0) };
            switch (r.Kind)
            {
                case RowKind.Section:
                    r.Label.Font = new Font(Font, FontStyle.Bold);
                    r.Label.Cursor = Cursors.Hand;
                    // sectionExpanded already holds this caption, because Handler.Section calls
                    // IsExpanded before any layout creates the label. Running the host again lets
                    // SetVisible hide or show the rows under the section.
                    r.Label.Click += (s, e) => { sectionExpanded[r.Caption] = !sectionExpanded[r.Caption]; Run(null); };
                    break;
                case RowKind.Header:
                    r.Label.Font = new Font(Font, FontStyle.Bold);
                    break;
                case RowKind.Separator:
                    // A separator is a 2-pixel sunken line in place of text.
                    r.Label = new Label { Text = "", AutoSize = false, Height = 2, BorderStyle = BorderStyle.Fixed3D, Dock = DockStyle.Fill, Margin = new Padding(3, 6, 3, 6) };
                    break;
                case RowKind.Check:
                    var cb = new CheckBox { AutoSize = true };
                    cb.CheckedChanged += (s, e) => Edited(r, cb.Checked);
                    r.Editor = cb;
                    break;
                case RowKind.Text:
                    var tb = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = r.Secret };
                    // TextEdited does not check syncing itself, so the check is made here;
                    // otherwise text set by Sync would be parsed as an edit.
                    tb.TextChanged += (s, e) => { if (!syncing) TextEdited(r, tb.Text); };
                    r.Editor = tb;
                    break;
                case RowKind.Combo:
                    // Only editable combos accept typed text; the others restrict input to the
                    // list.
                    var co = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = r.Editable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList };
                    co.FlatStyle = r.ComboStyle == (int)AutoControlCombo.defaultStyles.DROPDOWN ? FlatStyle.Flat : FlatStyle.Standard;
                    // The index maps to the object in r.Items, so the host gets the item itself
                    // rather than its text. An index of -1 from a cleared selection is ignored.
                    co.SelectedIndexChanged += (s, e) => { if (co.SelectedIndex >= 0) Edited(r, r.Items[co.SelectedIndex]); };
                    // Typed text is sent only while no entry is selected.
                    if (r.Editable)
                        co.TextChanged += (s, e) => { if (!syncing && co.SelectedIndex < 0) Edited(r, co.Text); };
                    r.Editor = co;
                    break;
                case RowKind.Button:
                    var b = new Button { Text = r.Caption, AutoSize = true };
                    // The host runs after the click so that any changes the callback made to its
                    // fields show up.
                    b.Click += (s, e) => { r.Click?.Invoke(); Run(null); };
                    r.Label.Text = "";
                    r.Editor = b;
                    break;
                case RowKind.Buttons:
                    var flow = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                    for (int i = 0; i < r.ButtonLabels.Length; i++)
                    {
                        // Each button gets its own copy of i; otherwise the lambdas would share
                        // the loop variable and all report ButtonLabels.Length.
                        int id = i;
                        var bi = new Button { Text = r.ButtonLabels[i], AutoSize = true };
                        bi.Click += (s, e) => { r.ClickIndex?.Invoke(id); Run(null); };
                        flow.Controls.Add(bi);
                    }
                    r.Editor = flow;
                    break;
                case RowKind.Slider:
                    var tr = new TrackBar { Minimum = 0, Maximum = SliderSteps, TickStyle = TickStyle.None, Dock = DockStyle.Fill };
                    // Position 0..1000 maps linearly onto Min..Max: with Min 0 and Max 10,
                    // position 250 gives 2.5.
                    tr.ValueChanged += (s, e) => Edited(r, r.Min + (r.Max - r.Min) * tr.Value / SliderSteps);
                    r.Editor = tr;
                    break;
                default:
                    CreateMore(r);
                    break;
            }
        }

        /// <summary>
        /// This is the track bar's resolution: each step is (Max - Min) / 1000.
        /// </summary>
        internal const int SliderSteps = 1000;

        private void Edited(Line r, object value)
        {
            if (syncing || ignoreEvents)
                return;
            // The value waits in Pending until the handler's call for this row copies it into the
            // host's ref during Run.
            r.Pending = value;
            r.Dirty = true;
            Run(r);
        }

        private void TextEdited(Line r, string text)
        {
            if (ignoreEvents)
                return;
            r.Text = text;
            object value;
            // A refused text sets ParseError and leaves Pending untouched, so the host keeps its
            // value. For example, "12,5" in a Double row fails invariant parsing and shows "Not a
            // number".
            string error = r.Parse(text, out value);
            r.ParseError = error;
            if (error == null)
            {
                r.Pending = value;
                r.Dirty = true;
            }
            // The run happens even for a refused text, so that the error colours appear.
            Run(r);
        }

        private void Sync(Line r)
        {
            if (r.Editor != null)
                r.Editor.Enabled = r.Enabled && !r.TabDisabled;
            switch (r.Kind)
            {
                case RowKind.Check:
                    ((CheckBox)r.Editor).Checked = (bool)r.Value;
                    break;
                case RowKind.Text:
                    var tb = (TextBox)r.Editor;
                    tb.ReadOnly = r.ReadOnly;
                    // A refused text stays, with its error, until the user mends it.
                    if (r.ParseError == null && tb.Text != r.Text)
                        tb.Text = r.Text;
                    break;
                case RowKind.Combo:
                    var co = (ComboBox)r.Editor;
                    // The list is rebuilt only when the item texts differ, so an unchanged list
                    // keeps the combo's current state.
                    if (!co.Items.Cast<string>().SequenceEqual(r.ItemTexts))
                    {
                        co.Items.Clear();
                        co.Items.AddRange(r.ItemTexts);
                    }
                    // Object equality is used against the stored items; a value outside the list
                    // gives -1, which clears the selection.
                    int idx = Array.FindIndex(r.Items, x => Equals(x, r.Value));
                    co.SelectedIndex = idx;
                    // An editable combo shows a typed value that is not among the items as its
                    // text.
                    if (idx < 0 && r.Editable)
                        co.Text = r.Value as string ?? "";
                    break;
                case RowKind.Slider:
                    var tr = (TrackBar)r.Editor;
                    double v = Convert.ToDouble(r.Value);
                    // This reverses the mapping in Create, with rounding and clamping: with Min 0
                    // and Max 10, a value of 2.5 gives 250 and a value of 12 gives 1000. When Max
                    // <= Min the position is 0, which avoids a zero or negative span.
                    int pos = r.Max > r.Min ? (int)Math.Round((v - r.Min) / (r.Max - r.Min) * SliderSteps) : 0;
                    tr.Value = Math.Max(0, Math.Min(SliderSteps, pos));
                    // The caption shows the current value with at most four significant digits;
                    // for example, 3.14159 appears as "3.142".
                    r.Label.Text = r.Caption + " (" + v.ToString("G4", CultureInfo.InvariantCulture) + ")";
                    break;
                default:
                    SyncMore(r);
                    break;
            }
            if (r.Kind != RowKind.Parts && r.PartsPanel != null)
                SyncParts(r);
            ShowError(r);
        }

        private void ShowError(Line r)
        {
            if (r.Editor == null)
                return;
            string e = r.ErrorText;
            // An error tints the editor and turns the caption red; without one, the skin colours
            // are restored.
            r.Editor.BackColor = e == null ? (r.Kind == RowKind.Text ? skin.textBoxBackgroundColor : BackColor) : Color.MistyRose;
            r.Label.ForeColor = e == null ? (r.Kind == RowKind.Section ? skin.sectionTextColor : skin.labelTextColor) : Color.Red;
        }

        internal bool IsExpanded(string section, bool expanded)
        {
            // The host's default applies only the first time a caption is seen; after that the
            // user's fold wins.
            if (!sectionExpanded.ContainsKey(section))
                sectionExpanded[section] = expanded;
            return sectionExpanded[section];
        }

        /// <summary>
        /// Kinds that Create's and Sync's switches do not handle go to CreateMore and SyncMore.
        /// </summary>
        internal enum RowKind { Section, Header, Separator, Check, Text, Combo, Button, Buttons, Slider, Info, Radio, Path, Parts, Custom, Draw }

        /// <summary>One row of the panel: what the host asked for in the last run and its controls.</summary>
        internal partial class Line
        {
            public RowKind Kind;
            public string Caption;
            public Label Label;
            public Control Editor;
            /// <summary>
            /// Set by a control event; the handler's next call for this row copies Pending into the
            /// host's ref.
            /// </summary>
            public bool Dirty;
            public object Pending;
            /// <summary>
            /// Holds the host's value as of the last run, which Sync shows.
            /// </summary>
            public object Value;
            public string Text;
            /// <summary>
            /// ParseError comes from parsing typed text and Error comes from the host; ErrorText
            /// prefers ParseError.
            /// </summary>
            public string ParseError;
            public string Error;
            public bool Enabled = true;
            public bool ReadOnly;
            public bool Visible = true;
            /// <summary>
            /// Set when Visible flips; RunOnce then lays the table out again, and Arrange clears
            /// it.
            /// </summary>
            public bool VisibleChanged;
            public bool Editable;
            public object[] Items;
            public string[] ItemTexts;
            public string[] ButtonLabels;
            public Action Click;
            public Action<int> ClickIndex;
            public double Min, Max;
            /// <summary>
            /// TextRow sets this for text rows and Parse uses it. It returns an error message or
            /// null, together with the parsed value.
            /// </summary>
            public Func<string, (string error, object value)> Parser;

            public string ErrorText => ParseError ?? Error;

            public string Parse(string text, out object value)
            {
                var p = Parser(text);
                value = p.value;
                return p.error;
            }

            public void Dispose()
            {
                Label?.Dispose();
                Editor?.Dispose();
                Cell?.Dispose();
            }
        }

        /// <summary>
        /// Handed to AutoForm.Host.ExposeGui. Each call stands for one row; a value the user changed
        /// in that row since the last run is written into the ref before the call returns.
        /// </summary>
        public partial class Handler
        {
            private readonly AutoControl owner;
            private List<Line> old;
            private List<Line> now;
            /// <summary>
            /// False after a folded section until the next section begins; SetVisible then hides
            /// the rows in between.
            /// </summary>
            private bool sectionOpen = true;

            internal Handler(AutoControl owner)
            {
                this.owner = owner;
            }

            internal void Begin(List<Line> old, bool storing)
            {
                // old is what Next matches against, and now collects this pass's rows in call
                // order.
                this.old = old;
                now = new List<Line>();
                sectionOpen = true;
                action = storing ? exposeaction.store : exposeaction.configtoview;
                changed = false;
                dirty = false;
                BeginLayout();
            }

            internal List<Line> End()
            {
                FinishCustom();
                return now;
            }

            private Line Next(RowKind kind, string caption)
            {
                FinishCustom();
                int i = now.Count;
                // Reuse is by index. If the rows were [Check "A", Text "B"] and the host now skips
                // A, call 0 (Text "B") meets Check "A" and gets a new Line, and the old "B" is
                // disposed later. So inserting or removing a row recreates every row after it. A
                // reused Line keeps Dirty and Pending, which is how an edit reaches the matching
                // call.
                Line r = i < old.Count && old[i].Kind == kind && old[i].Caption == caption ? old[i] : new Line { Kind = kind, Caption = caption };
                now.Add(r);
                Layout(r);
                return r;
            }

            private void SetVisible(Line r, bool visible)
            {
                // Section titles always show; other rows show only while the current section is
                // open.
                visible &= sectionOpen || r.Kind == RowKind.Section;
                if (r.Visible != visible)
                    r.VisibleChanged = true;
                r.Visible = visible;
            }

            /// <summary>Starts a titled group; clicking the title folds the rows up to the next section.</summary>
            public void Section(string caption, bool expanded = true, bool startWithLeft = true)
            {
                Line r = Next(RowKind.Section, caption);
                SetVisible(r, true);
                // Read after the section's own row is made, so folding hides only the rows below
                // the title.
                sectionOpen = owner.IsExpanded(caption, expanded);
            }

            public void LabelHeader(string caption)
            {
                SetVisible(Next(RowKind.Header, caption), true);
            }

            public void Separator(string name)
            {
                SetVisible(Next(RowKind.Separator, name), true);
            }

            public void Check(string caption, ref bool value)
            {
                Line r = Next(RowKind.Check, caption);
                // A pending user edit overwrites the caller's field, and Value then records what
                // the host now holds, for Sync.
                if (r.Dirty)
                {
                    value = (bool)r.Pending;
                    Stored(r);
                }
                r.Value = value;
                SetVisible(r, true);
            }

            public Row String(string caption, ref string value, string error = null, bool enabled = true, Func<string, string> validationFunction = null, bool readOnly = false, bool wantsUndoState = true)
            {
                // Text passes through unchanged; the only error comes from validationFunction,
                // where null means valid.
                Line r = TextRow(caption, enabled, readOnly, true, error, text =>
                {
                    string e = validationFunction?.Invoke(text);
                    return (e, text);
                });
                if (r.Dirty)
                {
                    value = (string)r.Pending;
                    Stored(r);
                }
                r.Text = value ?? "";
                return Attach(r);
            }

            /// <summary>A number shown as value * scale in the given unit, with precision decimals (-1: as many as needed).</summary>
            public Row Double(string caption, ref double value, string unit = "", double scale = 1, string error = null, bool enabled = true, int precision = -1, bool visible = true)
            {
                // Parsing divides by scale and display multiplies by it: with scale 100, a value
                // of 0.25 shows as "25", and typing "30" stores 0.3.
                Line r = TextRow(Titled(caption, unit), enabled, false, visible, error, text => ParseDouble(text, scale));
                if (r.Dirty)
                {
                    value = (double)r.Pending;
                    Stored(r);
                }
                // Precision -1 uses the round-trip format; precision 2 shows 25 as "25.00".
                r.Text = FormatDouble(value * scale, precision);
                return Attach(r);
            }

            /// <summary>A horizontal distance held in metres, shown and typed in the project's XY unit (024's GlobalUnitScheme).</summary>
            public Row DoubleWithXYUnit(string caption, ref double value_m, double scale = 1, string error = null, bool enabled = true, int precision = -1, bool visible = true)
            {
                // The caller's scale is multiplied by the unit scale, and the unit's short name is
                // added to the caption.
                return Double(caption, ref value_m, Alvetro.Utils.GlobalUnitScheme.GetXYUnitShortName(), scale * Alvetro.Utils.GlobalUnitScheme.GetXYUnitScale(), error, enabled, precision, visible);
            }

            /// <summary>A vertical distance held in metres, shown and typed in the project's Z unit.</summary>
            public Row DoubleWithZUnit(string caption, ref double value_m, double scale = 1, string error = null, bool enabled = true, int precision = -1, bool visible = true)
            {
                return Double(caption, ref value_m, Alvetro.Utils.GlobalUnitScheme.GetZUnitShortName(), scale * Alvetro.Utils.GlobalUnitScheme.GetZUnitScale(), error, enabled, precision, visible);
            }

            /// <summary>A travel time held in seconds.</summary>
            public void DoubleWithTravelTimeUnit(string caption, ref double value_s, double scale = 1, string error = null, bool enabled = true, int precision = -1, bool visible = true)
            {
                // Travel times use the fixed unit label "s" and only the caller's scale.
                Double(caption, ref value_s, TravelTimeUnit, scale, error, enabled, precision, visible);
            }

            /// <summary>A choice among the values of an enum.</summary>
            public void Combo<T>(string caption, ref T value, string error = null, bool enabled = true, bool wantsUndoState = true) where T : struct, Enum
            {
                // Every value of T is offered and shown through its ToString; typed text is never
                // allowed.
                T[] items = (T[])Enum.GetValues(typeof(T));
                Combo(caption, ref value, items, null, false, error, enabled, wantsUndoState);
            }

            /// <summary>A choice among items, shown through toText (ToString when null); an editable string combo also takes typed text.</summary>
            public void Combo<T>(string caption, ref T value, IEnumerable<T> items, Func<T, string> toText = null, bool editable = false, string error = null, bool enabled = true, bool wantsUndoState = true)
            {
                Line r = Next(RowKind.Combo, caption);
                // Typing is allowed only for string items, because typed text is cast back to T
                // when it is stored.
                r.Editable = editable && typeof(T) == typeof(string);
                // ComboStyle is set only before Create has made the controls, since Create reads
                // it just once.
                if (r.Label == null)
                    r.ComboStyle = AutoControlCombo.defaultStyle;
                if (r.Dirty)
                {
                    value = (T)r.Pending;
                    Stored(r);
                }
                T[] list = items.ToArray();
                r.Items = list.Cast<object>().ToArray();
                // The item texts line up with Items by index, so a selected index finds its item;
                // a null item shows as an empty entry.
                r.ItemTexts = list.Select(x => toText != null ? toText(x) : x?.ToString() ?? "").ToArray();
                r.Value = value;
                r.Error = error;
                r.Enabled = enabled;
                SetVisible(r, true);
            }

            public void Button(string caption, Action onClick = null)
            {
                Line r = Next(RowKind.Button, caption);
                // The callback is replaced on every run, so a click calls the latest closure the
                // host passed.
                r.Click = onClick;
                SetVisible(r, true);
            }

            /// <summary>A row of buttons; onClick gets the index of the one pressed.</summary>
            public void Buttons(string caption, string[] labels, Action<int> onClick)
            {
                Line r = Next(RowKind.Buttons, caption);
                // Create makes one button per label only once, so changed labels need a fresh
                // Line. The replaced Line is not in now, so it is disposed after the run.
                if (r.ButtonLabels != null && !r.ButtonLabels.SequenceEqual(labels))
                    r = now[now.Count - 1] = new Line { Kind = RowKind.Buttons, Caption = caption };
                r.ButtonLabels = labels;
                r.ClickIndex = onClick;
                SetVisible(r, true);
            }

            public void Slider(string caption, ref double value, double min, double max)
            {
                Line r = Next(RowKind.Slider, caption);
                if (r.Dirty)
                {
                    value = (double)r.Pending;
                    Stored(r);
                }
                r.Min = min;
                r.Max = max;
                r.Value = value;
                SetVisible(r, true);
            }

            public void Slider(string caption, ref float value, double min, double max)
            {
                // The value is routed through a double and narrowed back to float after any stored
                // edit.
                double d = value;
                Slider(caption, ref d, min, max);
                value = (float)d;
            }

            /// <summary>
            /// Shared setup for text rows. The caption passed in already includes any unit, so a
            /// changed unit name gives a different caption and therefore a new Line.
            /// </summary>
            private Line TextRow(string caption, bool enabled, bool readOnly, bool visible, string error, Func<string, (string, object)> parser)
            {
                Line r = Next(RowKind.Text, caption);
                r.Enabled = enabled;
                r.ReadOnly = readOnly;
                r.Error = error;
                r.Parser = parser;
                SetVisible(r, visible);
                return r;
            }

            /// <summary>
            /// For example, "Depth" with unit "m" gives "Depth [m]", and an empty unit leaves the
            /// caption unchanged.
            /// </summary>
            private static string Titled(string caption, string unit) => string.IsNullOrEmpty(unit) ? caption : caption + " [" + unit + "]";

            internal static (string, object) ParseDouble(string text, double scale)
            {
                double d;
                // Parsing uses the invariant culture with NumberStyles.Float, so a sign, decimal
                // point, exponent and surrounding spaces pass, but thousands separators do not.
                // "1e3" with scale 1000 yields 1.
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return ("Not a number", null);
                return (null, d / scale);
            }

            /// <summary>
            /// "F" gives a fixed number of decimals; "R" gives the shortest text that parses back
            /// to the same double.
            /// </summary>
            internal static string FormatDouble(double d, int precision) =>
                precision >= 0 ? d.ToString("F" + precision, CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
        }

        // The project's XY and Z units (024's GlobalUnitScheme): the label of the rows that name them;
        // their values are held in metres and shown times XYScale / ZScale.
        internal static string XYUnit => Alvetro.Utils.GlobalUnitScheme.GetXYUnitShortName();
        internal static string ZUnit => Alvetro.Utils.GlobalUnitScheme.GetZUnitShortName();
        internal static double XYScale => Alvetro.Utils.GlobalUnitScheme.GetXYUnitScale();
        internal static double ZScale => Alvetro.Utils.GlobalUnitScheme.GetZUnitScale();
        /// <summary>
        /// The label for travel-time rows; no unit scale applies to them.
        /// </summary>
        internal const string TravelTimeUnit = "s";
    }
}
