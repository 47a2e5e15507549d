using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>Told where the sliders of a range row (AutoControl.Handler.addRangeSlider) are, in percent.</summary>
    public interface IRangeChangeHandler
    {
        void LeftRangeUpdate(double percent);
        void RightRangeUpdate(double percent);
    }

    /// <summary>Button rows with a status bulb or a context menu, task rows, and rows holding a control of the host's.</summary>
    public partial class AutoControl
    {
        internal partial class Line
        {
            public Color? Bulb;
            public Action<List<object>> ContextItems;
            public Action<object> ContextClick;
            public int ButtonHeight;
            public IRangeChangeHandler RangeTarget;
        }

        /// <summary>A button row's bulb (a dot before its text), height and right-click menu.</summary>
        private void SyncButton(Line r)
        {
            var b = (Button)r.Editor;
            if (r.ButtonHeight > 0)
            {
                b.AutoSize = false;
                b.Height = r.ButtonHeight;
            }
            if (r.Bulb.HasValue)
            {
                var dot = new Bitmap(12, 12);
                using (var g = Graphics.FromImage(dot))
                using (var brush = new SolidBrush(r.Bulb.Value))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.FillEllipse(brush, 1, 1, 10, 10);
                }
                b.Image?.Dispose();
                b.Image = dot;
                b.TextImageRelation = TextImageRelation.ImageBeforeText;
            }
            if (r.ContextItems != null && b.ContextMenuStrip == null)
            {
                b.ContextMenuStrip = new ContextMenuStrip();
                b.ContextMenuStrip.Opening += (s, e) =>
                {
                    var items = new List<object>();
                    r.ContextItems?.Invoke(items);
                    b.ContextMenuStrip.Items.Clear();
                    foreach (var item in items)
                    {
                        var it = item;
                        b.ContextMenuStrip.Items.Add(it.ToString(), null, (s2, e2) => { r.ContextClick?.Invoke(it); Run(null); });
                    }
                    e.Cancel = items.Count == 0;
                };
            }
        }

        public partial class Handler
        {
            /// <summary>A button with a bulb of the given colour (transparent: none lit) before its text.</summary>
            public void ButtonWithBulb(string id, string text, Action onClick, Color bulb, bool fullWidth = false, bool enabled = true)
            {
                Button(text, onClick, fullWidth, enabled);
                Line r = now[now.Count - 1];
                r.Bulb = bulb;
                r.ButtonHeight = buttonh;
            }

            /// <summary>A button with a bulb whose right-click menu lists the items getItems fills; onContextClick gets the one chosen.</summary>
            public void ButtonWithContextBtnAndBulb(string id, string text, Action onClick, Color bulb, Action<List<object>> getItems, Action<object> onContextClick, bool fullWidth = false, bool enabled = true)
            {
                ButtonWithBulb(id, text, onClick, bulb, fullWidth, enabled);
                Line r = now[now.Count - 1];
                r.ContextItems = getItems;
                r.ContextClick = onContextClick;
            }

            /// <summary>One button; onClick gets index.</summary>
            public void TKSButton(string id, string text, Action<int> onClick, int index, bool enabled = true, bool visible = true)
            {
                Button(text, () => onClick(index), false, enabled);
                SetVisible(now[now.Count - 1], visible);
            }

            /// <summary>A row of buttons; the one pressed gets index and tag.</summary>
            public void TKSButtons(string caption, string[] labels, Action<int, object>[] onClick, int index, object tag, bool enabled = true)
            {
                Buttons(caption, labels, i => onClick[i](index, tag), null, enabled);
            }

            /// <summary>A read-only text with buttons after it; the one pressed gets index and tag.</summary>
            public void TKSTaskRow(string id, string caption, string text, string[] labels, Action<int, object>[] onClick, int index, object tag, bool enabled = true)
            {
                String(caption, ref text, null, true, null, true);
                Buttons("", labels, i => onClick[i](index, tag), null, enabled);
            }

            /// <summary>A caption with one button; onClick gets tag.</summary>
            public void StringButtonsReadOnlyNoTextBox(string caption, string button, object tag, Action<object> onClick)
            {
                Buttons(caption, new[] { button }, i => onClick(tag));
            }

            /// <summary>A list of files: added with "..." (several at once), emptied with "Clear".</summary>
            public void Files(string caption, List<string> files, string filter)
            {
                string shown = string.Join("; ", files);
                String(caption, ref shown, null, true, null, true);
                Buttons("", new[] { "...", "Clear" }, i =>
                {
                    if (i == 1)
                    {
                        files.Clear();
                        return;
                    }
                    using (var d = new OpenFileDialog { Multiselect = true, Filter = filter.Contains("|") ? filter : "(*" + filter + ")|*" + filter })
                        if (d.ShowDialog() == DialogResult.OK)
                            files.AddRange(d.FileNames.Where(f => !files.Contains(f)));
                });
            }

            /// <summary>One check box per name, side by side; values[i] is the i-th one's state.</summary>
            public void MultiSelectRowQ(string caption, List<string> names, ref List<bool> values)
            {
                CheckBoxes(caption, ref values, names);
            }

            /// <summary>A check with a colour after it.</summary>
            public void CheckColor(string caption, ref bool value, ref Color color)
            {
                Check(caption, ref value);
                Color(caption + " colour", ref color);
            }

            /// <summary>A row showing a control of the host's (made by the host when null).</summary>
            public void Graph<T>(string caption, ref T control) where T : Control, new()
            {
                if (control == null)
                    control = new T();
                ControlRow(caption, control, 200);
            }

            /// <summary>
            /// A choice of a detector class, shown by name (classes maps class ids to names, headers[0] is the
            /// caption); chosenId and chosenName take the class picked.
            /// </summary>
            public void DLAddEvent(List<string> headers, Dictionary<string, string> classes, bool multiSelect, int column, ref string chosenName, ref string chosenId, bool editing)
            {
                string id = chosenId;
                Combo(headers.Count > 0 ? headers[0] : "", ref id, classes.Keys.ToList(), k => classes[k]);
                if (id != null && classes.ContainsKey(id))
                {
                    chosenId = id;
                    chosenName = classes[id];
                }
            }

            /// <summary>A row showing the event type tree; visibility[i] says whether its i-th menu button shows.</summary>
            public void DLSetupEvents(TreeView tree, bool[] visibility)
            {
                ControlRow("DLSetupEvents", tree, 200);
            }

            /// <summary>
            /// A range chosen with two sliders (0 to 100 percent): moving the left one calls target.LeftRangeUpdate,
            /// the right one target.RightRangeUpdate, with the slider's percent; the left never passes the right.
            /// </summary>
            public void addRangeSlider(string id, string caption, IRangeChangeHandler target)
            {
                Line r = ControlRow(id, null, 0);
                r.RangeTarget = target;
                if (r.Editor != null)
                    return;
                var panel = new TableLayoutPanel { ColumnCount = 3, Height = 36, Anchor = AnchorStyles.Left | AnchorStyles.Right, Margin = Padding.Empty };
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                var left = new TrackBar { Minimum = 0, Maximum = 100, Value = 0, TickStyle = TickStyle.None, Dock = DockStyle.Fill };
                var right = new TrackBar { Minimum = 0, Maximum = 100, Value = 100, TickStyle = TickStyle.None, Dock = DockStyle.Fill };
                left.ValueChanged += (s, e) =>
                {
                    if (left.Value > right.Value)
                        left.Value = right.Value;
                    r.RangeTarget?.LeftRangeUpdate(left.Value);
                    owner.Run(null);
                };
                right.ValueChanged += (s, e) =>
                {
                    if (right.Value < left.Value)
                        right.Value = left.Value;
                    r.RangeTarget?.RightRangeUpdate(right.Value);
                    owner.Run(null);
                };
                panel.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
                panel.Controls.Add(left, 1, 0);
                panel.Controls.Add(right, 2, 0);
                r.Editor = panel;
                r.VisibleChanged = true;
            }

            /// <summary>A property grid showing o's properties.</summary>
            public void PropertyGrid(object o)
            {
                Line r = ControlRow("PropertyGrid", null, 300);
                var grid = (System.Windows.Forms.PropertyGrid)(r.Editor ?? (r.Editor = new System.Windows.Forms.PropertyGrid { Height = 300, Anchor = AnchorStyles.Left | AnchorStyles.Right }));
                if (grid.SelectedObject != o)
                    grid.SelectedObject = o;
            }

            private Line ControlRow(string caption, Control control, int height)
            {
                Line r = Next(RowKind.Custom, caption);
                r.Constructed = true;
                SetVisible(r, true);
                if (control != null && r.Editor != control)
                {
                    control.Height = Math.Max(control.Height, height);
                    control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                    r.Editor = control;
                    r.VisibleChanged = true;
                }
                return r;
            }
        }
    }
}
