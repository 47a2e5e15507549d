using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;

namespace SelroNor
{
    /// <summary>
    /// The layout members hosts use to place controls of their own: a host's row that switches on
    /// exposeaction.construct makes its controls (placed from y down, within clientw) and registers them
    /// with addControl; on later passes it finds them with getControl. Such a row is a panel spanning the
    /// whole width, built once by a construct pass that runs after the pass that first met the row.
    /// </summary>
    public partial class AutoControl
    {
        private readonly Dictionary<string, Control> namedControls = new Dictionary<string, Control>();
        private int nameSize;
        /// <summary>The least width of the captions, in pixels.</summary>
        internal int captionWidth;
        private int appliedRev = -1;
        private Timer refreshTimer;
        private readonly AutoControlInstance.instance instance = AutoControlInstance.register();

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (Disposing)
                instance.alive = false;
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// A panel for host; skin (null: defaultSkin) sets its look, hostName names it, width is its
        /// starting width; autoScroll lets it scroll its rows, border draws a frame round it.
        /// </summary>
        public AutoControl(AutoForm.Host host, ACSkin skin, string hostName, int width, bool autoScroll = true, bool border = false) : this(host, skin)
        {
            if (hostName != null)
                Name = hostName;
            Width = width;
            AutoScroll = autoScroll;
            BorderStyle = border ? BorderStyle.FixedSingle : BorderStyle.None;
        }

        /// <summary>Shows the host's values twice a second, so values the host changes by itself appear; not while the user is in the panel.</summary>
        public void startTimer()
        {
            if (refreshTimer != null)
                return;
            refreshTimer = new Timer { Interval = 500 };
            refreshTimer.Tick += (s, e) =>
            {
                if (!ContainsFocus && Visible)
                    Run(null);
            };
            refreshTimer.Start();
            Disposed += (s, e) => refreshTimer.Dispose();
        }

        /// <summary>Indents a row by its tab depth and gives its caption the width setNameSize asked for.</summary>
        private void Indent(Line r)
        {
            if (r.Label == null)
                return;
            r.Label.Margin = new Padding(3 + 16 * r.Indent, r.Label.Margin.Top, 3, r.Label.Margin.Bottom);
            r.Label.MinimumSize = new Size(Math.Max(captionWidth, nameSize * TextRenderer.MeasureText("x", Font).Width), 0);
        }

        internal partial class Line
        {
            public int Indent;
            public bool TabDisabled;
            public bool Constructed;
            public int Height;
            public Action<Graphics, ERectangle> Paint;
            public int ComboStyle;
        }

        private void CreateLayout(Line r)
        {
            if (r.Kind != RowKind.Draw)
                return;
            var p = new DrawPanel { Anchor = AnchorStyles.Left | AnchorStyles.Right, Margin = new Padding(skin.margin) };
            p.Paint += (s, e) => r.Paint?.Invoke(e.Graphics, new ERectangle(0, 0, p.ClientSize.Width, p.ClientSize.Height));
            r.Editor = p;
        }

        private void SyncLayout(Line r)
        {
            if (r.Kind != RowKind.Draw)
                return;
            r.Editor.Height = r.Height;
            r.Editor.Invalidate();
        }

        private class DrawPanel : Panel
        {
            public DrawPanel()
            {
                DoubleBuffered = true;
                ResizeRedraw = true;
            }
        }

        public partial class ACSkin
        {
            /// <summary>Theme images for the skin's controls.</summary>
            public interface ImageHost
            {
                Bitmap getChecksImage();
                Bitmap sliderKnobImage();
                Bitmap sliderTrackImage();
                Bitmap rangeTrackImage();
                Bitmap sectionOpenCloseBitmap();
                Bitmap comboDropdownBitmap();
                Bitmap comboDropdownManyBitmap();
            }

            public ImageHost imagehost;
            /// <summary>Raised by whoever changes the skin; panels take the new look on their next pass.</summary>
            public int rev;
            /// <summary>Space between a caption and its editor, and between rows placed by hosts.</summary>
            public int distance = 5;
            /// <summary>Space kept round a text box's text inside its background.</summary>
            public int textBoxBackgroundMargin = 3;
            public Color labelTextColor = SystemColors.ControlText;
            public Color valueTextColor = SystemColors.WindowText;
            public Color valueTextColorDisabled = SystemColors.GrayText;
            public BorderStyle textFieldsBorderStyle = BorderStyle.Fixed3D;
            public Color buttonColor = SystemColors.Control;
            public Color buttonToggled = SystemColors.Highlight;
            /// <summary>Buttons of one row drawn as one group.</summary>
            public bool buttonsgroup = true;
            /// <summary>Check boxes before their caption instead of after it.</summary>
            public bool checkLeft;
            public Color sectionTextColor = SystemColors.ControlText;
            public Color sectionBackgroundColor = SystemColors.Control;
            public Color sectionOpenCloseColor = SystemColors.Highlight;
            public double sectionHeightFrac = 1;
            public double sectionFontSizeFrac = 1;
            public bool sectionFontBold = true;
            public bool sectionJekTextRendering = true;
        }

        public partial class Handler
        {
            private Line custom;
            private int customY;
            private bool constructing;
            internal bool constructPending;
            private readonly Stack<bool> tabs = new Stack<bool>();

            /// <summary>Height of the buttons of the present pass (0: their natural height).</summary>
            public int buttonh;

            /// <summary>Set by a host whose values are not valid as a whole; OK is then refused.</summary>
            public bool validateError;

            private void BeginLayout()
            {
                custom = null;
                buttonh = 0;
                validateError = false;
                tabs.Clear();
                if (owner.appliedRev != owner.skin.rev)
                {
                    owner.appliedRev = owner.skin.rev;
                    owner.BackColor = owner.skin.bgColor;
                }
            }

            private void Layout(Line r)
            {
                r.Indent = tabs.Count;
                r.TabDisabled = tabs.Contains(false);
            }

            /// <summary>Runs the host once more to build the rows met for the first time, then once to show their values.</summary>
            internal List<Line> Construct(List<Line> rows, AutoForm.Host host)
            {
                constructPending = false;
                Begin(rows, false);
                constructing = true;
                try
                {
                    host.ExposeGui(this);
                }
                finally
                {
                    constructing = false;
                }
                Begin(End(), false);
                host.ExposeGui(this);
                return End();
            }

            /// <summary>In a construct pass: construct while the next row (or the one being built) is still unbuilt.</summary>
            private exposeaction ConstructAction()
            {
                if (custom != null)
                    return exposeaction.construct;
                int i = now.Count;
                return i < old.Count && old[i].Kind == RowKind.Custom && !old[i].Constructed && old[i].Caption != "" ? exposeaction.construct : exposeaction.configtoview;
            }

            /// <summary>The host's own row named name (the one just met when the host asks again).</summary>
            private Line CustomRow(string name)
            {
                if (now.Count > 0 && now[now.Count - 1].Kind == RowKind.Custom && now[now.Count - 1].Caption == name)
                    return now[now.Count - 1];
                Line r = Next(RowKind.Custom, name);
                SetVisible(r, true);
                if (r.Editor == null)
                {
                    r.Editor = new Panel { Width = clientw, Height = 0, Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top, Margin = Padding.Empty };
                    constructPending = true;
                }
                if (constructing && !r.Constructed)
                {
                    r.Constructed = true;
                    custom = r;
                    customY = 0;
                }
                return r;
            }

            /// <summary>Ends the row being built: its panel is as high as the controls placed in it.</summary>
            private void FinishCustom()
            {
                if (custom == null)
                    return;
                custom.Editor.Height = customY;
                custom = null;
            }

            /// <summary>The key under which a host's row named name registers its controls.</summary>
            public string idFromName(string name)
            {
                CustomRow(name);
                return owner.GetHashCode() + "/" + name;
            }

            /// <summary>The caption of a host's row named name.</summary>
            public string textFromName(string name)
            {
                CustomRow(name);
                return name;
            }

            /// <summary>
            /// Where the next control goes: in a row being built, from its top; elsewhere the height of the
            /// rows, and adding to it leaves that much space before the next row.
            /// </summary>
            public int y
            {
                get { return custom != null ? customY : owner.ContentHeight; }
                set
                {
                    if (custom != null)
                    {
                        customY = value;
                        return;
                    }
                    Line r = Next(RowKind.Custom, "");
                    SetVisible(r, true);
                    if (r.Editor == null)
                        r.Editor = new Panel { Margin = Padding.Empty };
                    r.Editor.Height = Math.Max(0, value - owner.ContentHeight);
                }
            }

            /// <summary>Height of the rows that are hidden now (folded sections, hidden rows).</summary>
            public int hiddenSpace => owner.rows.Where(r => !r.Visible && r.Editor != null).Sum(r => r.Editor.PreferredSize.Height);

            /// <summary>Width a row has for its controls.</summary>
            public int clientw => owner.table.Width > 0 ? owner.table.Width : owner.ClientSize.Width - owner.Padding.Horizontal;

            /// <summary>Height of a text box in the panel's font.</summary>
            public int textboxh
            {
                get
                {
                    using (var t = new TextBox { Font = owner.Font })
                        return t.PreferredHeight;
                }
            }

            public int getTextWidth(string text) => TextRenderer.MeasureText(text, owner.Font).Width;

            /// <summary>Width of a caption: its text, at least the width setNameSize asked for.</summary>
            public int getNameSize(string caption) => Math.Max(getTextWidth(caption), owner.nameSize * getTextWidth("x"));

            /// <summary>Makes the captions at least characters wide.</summary>
            public void setNameSize(int characters)
            {
                owner.nameSize = characters;
            }

            public Label newLabel() => new Label { AutoSize = false, Height = textboxh, ForeColor = owner.skin.labelTextColor, BackColor = System.Drawing.Color.Transparent, TextAlign = ContentAlignment.MiddleLeft };

            public TextBox newTextBox() => new TextBox { BorderStyle = owner.skin.textFieldsBorderStyle, BackColor = owner.skin.textBoxBackgroundColor, ForeColor = owner.skin.valueTextColor };

            /// <summary>Registers a host's control under id; in a row being built the control moves into that row.</summary>
            public void addControl(string id, Control control)
            {
                owner.namedControls[id] = control;
                if (custom != null)
                    custom.Editor.Controls.Add(control);
            }

            public Control getControl(string id)
            {
                Control c;
                return owner.namedControls.TryGetValue(id, out c) ? c : null;
            }

            public void setEnabled(Control control, bool enabled)
            {
                control.Enabled = enabled;
            }

            /// <summary>Indents the rows up to tabOut; they are disabled unless enabled.</summary>
            public void tabIn(bool enabled = true)
            {
                tabs.Push(enabled);
            }

            public void tabOut()
            {
                if (tabs.Count > 0)
                    tabs.Pop();
            }

            /// <summary>A row of the given height drawn by paint (graphics and the row's rectangle).</summary>
            public void CustomDraw(string id, int height, Action<Graphics, ERectangle> paint)
            {
                Line r = Next(RowKind.Draw, id);
                r.Height = height;
                r.Paint = paint;
                SetVisible(r, true);
            }
        }
    }
}
