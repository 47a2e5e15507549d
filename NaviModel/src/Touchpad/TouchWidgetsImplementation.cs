/*
 * Defines three touchpad widgets that each bind to a project property by id. Each looks the
 * property up through PropertyManager and gets a null object when it is missing or of another
 * kind. TextCommandWidget paints a labelled button and, on click, opens an AutoForm of preset
 * commands taken from its pipe-separated settings, then executes the chosen text. StringWidget
 * shows a string value and edits it through a similar dialog. StateWidget shows a state value
 * through a selectable design: a coloured key/value panel with an optional per-second bar history,
 * a gauge, or a cached line-graph bitmap. Each widget persists its id, design and options through
 * ESerializer and exposes them in the dynamic property grid.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Touchpad
{
    /// <summary>
    /// Button widget whose click asks the user for a command text and passes it to the bound
    /// text-command property.
    /// </summary>
    internal class TextCommandWidget : FixedSizeWidget
    {
        // settings
        public string id;
        /// <summary>
        /// Preset list in the form name=command, with entries separated by '|'; each valid entry
        /// becomes one button in the click dialog. The serializer default below is the same text.
        /// </summary>
        public string commands = "Command 1=CMD1|Command 2=CMD2|Command 3=CMD3";

        //implementation
        public TextCommandWidget() {}

        /// <summary>
        /// Paints a button panel with the widget name as text and, when the bound model supplies an
        /// icon, a bitmap cell beside it.
        /// </summary>
        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            var bm = getTextCommandModel().Icon();

            var bgcolor = pa.skin.buttonColor;
            var brdcolor = pa.skin.buttonBorderColor;

            pa.addRect(this, r);
            pa.drawPanel(gw, r, bgcolor, brdcolor);

            textcell t = new textcell(1);
            t.addline(EModel.Name, pa.font1);
            t.paint(gw, pa, r.deflate(pa.caph, 0), true);

            if (bm != null)
            {
                // Icon size is twice the caption height, rounded; e.g. a caph of 7.3 gives 15.
                var sz = Math.Round(pa.caph * 2);
                var r2 = r.SplitHorizontal(-1, sz, 1 * pa.caph)[1];
                var b = new bmcell(bm, sz);
                b.paint(gw, pa, r2, true);
            }
        }

        public override int getPaintHash(ERectangle r, PaintArgs pa)
        {
            var h = base.getPaintHash(r, pa);
            return h;
        }

        /// <summary>
        /// Returns the property registered under id, or a NullTextCommand when id is unknown or
        /// names a property of another kind, so callers never check for null.
        /// </summary>
        private IProjectTextCommand getTextCommandModel()
        {
            var m = PropertyManager.getProperty(id) as IProjectTextCommand;
            return m ?? (IProjectTextCommand)new NullTextCommand();
        }
        /// <summary>
        /// Executes only when the dialog is confirmed; a cancel, or no selectable touchpad view,
        /// leaves the model untouched.
        /// </summary>
        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            base.onLeftMouseDown(e);
            if (getValueFromUserUsingAutoForm(out var s))
            {
                var m = getTextCommandModel();
                m.execute(s);
            }
        }

        /// <summary>
        /// Builds a StringHost from the name and presets and shows it as a modal AutoForm owned by
        /// the selected touchpad view's form. On OK it returns the Command field, which the user
        /// may have edited. It returns false with s empty when no TouchpadViewNode is selectable or
        /// the dialog is dismissed.
        /// </summary>
        private bool getValueFromUserUsingAutoForm(out string s)
        {
            s = "";
            var acSkin = new ACSkin("a");
            acSkin.margin = 30;
            acSkin.border = false;
            var data = new StringHost(EModel.Name, commands);
            var f = new SelroNor.AutoForm(data, m_Parent.GetLabel(), 300, false, acSkin);
            var tpvn = GlobalSingleton.DataModel.getSelectable<TouchpadViewNode>();
            if (tpvn != null)
            {
                var ef = tpvn.getForm();
                if (f.ShowDialog(ef))
                {
                    s = data.command;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a button that shows the current id and opens the property picker, and an editable
        /// field bound by name to the commands setting.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("Target", getText, onSelectButtonProperty);
            dgc.addString("Commands", "commands");
        }

        /// <summary>
        /// Dialog model with one button per preset plus a free text field; the field's text is what
        /// the caller reads after OK.
        /// </summary>
        class StringHost : SelroNor.AutoForm.Host
        {
            public string name;
            public string command;
            cmd[] commands;

            public StringHost(string name, string s)
            {
                this.name = name;
                var l = new List<cmd>();
                // Entries that cmd.fromstring rejects are dropped. Example: "A=X|bad|=Y| B = Z "
                // keeps A→X and B→Z.
                foreach (var x in s.Split('|'))
                {
                    var c = cmd.fromstring(x);
                    if (c != null)
                        l.Add(c);
                }

                commands = l.ToArray();
                // The first preset pre-fills the field; with no valid entries, command keeps its
                // default.
                if (commands.Any())
                    command = commands.FirstOrDefault().command;
            }

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                foreach (var c in commands)
                {
                    // Each button overwrites the field with its own command. The foreach variable
                    // is fresh for each iteration, so every lambda keeps its own entry.
                    v.Button(c.name, () => command = c.command);
                }

                v.String("Command", ref command);
            }

            class cmd
            {
                public string name;
                public string command;

                cmd(string name, string command)
                {
                    this.name = name;
                    this.command = command;
                }

                /// <summary>
                /// Splits at the first '=' and returns null when there is none or the name would be
                /// empty (index 0). Name and value are trimmed; the value may be empty or contain
                /// further '=' signs.
                /// </summary>
                internal static cmd fromstring(string s)
                {
                    var n = s.IndexOf('=');
                    if (n <= 0)
                        return null;

                    var m = s.Substring(0, n).Trim();
                    var val = s.Substring(n + 1).Trim();

                    return new cmd(m, val);
                }
            }
        }

        private string getText()
        {
            return id;
        }

        /// <summary>
        /// Lets the user pick a TextCommand property. A null result (cancel) changes nothing;
        /// otherwise both id and the shown name come from the pick, replacing any custom name.
        /// </summary>
        private void onSelectButtonProperty()
        {
            var l = PropertyManager.getProjectPropertyFromUser(new string[] { "TextCommand" });
            if (l == null)
                return;
            id = l.id;
            EModel.Name = l.name;
        }

        /// <summary>
        /// The id is stored under the key Command and the presets under Options, whose default
        /// equals the field initializer.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref id, "Command");
            ser.SerializeString(ref commands, "Options", "Command 1=CMD1|Command 2=CMD2|Command 3=CMD3");
        }

        public override string type()
        {
            return "TextCommand";
        }

        public override IProjectProperty getModel()
        {
            return getTextCommandModel();
        }
    }

    //---------------------------------------------------------------------

    internal class StringWidget : TouchWidget
    {
        // settings
        public string id;

        //designs
        stringdesign[] designs = new stringdesign[]{
            new stringeditfield()
        };


        /// <summary>
        /// Active design, set from the designs array so that SerializeOptions can store it as a
        /// choice among those instances.
        /// </summary>
        stringdesign d;
        protected bool drawname = true;

        // implementation
        public StringWidget()
        {
            // Designs need owner to reach the widget name, the parent skin and the parent label
            // when they open the edit dialog.
            d = designs[0];
            foreach (var s in designs)
                s.owner = this;
        }


        /// <summary>
        /// Falls back to a NullString when id is unknown or names a non-string property.
        /// </summary>
        IProjectString getStringModel()
        {
            var m = PropertyManager.getProperty(id) as IProjectString;
            return m ?? (IProjectString)new NullString();
        }

        public override void onPaint(Alvetro.Utils.GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);
            pa.label.getRectangles(r, out var rn, out var r2, pa, drawname);
            pa.label.paintLabel(gw, EModel.Name, rn, pa);
            d.paint(gw, r2, pa, getStringModel());
        }

        public override int getPaintHash(ERectangle r, PaintArgs pa)
        {
            var h = base.getPaintHash(r, pa);
            var m = getStringModel();
            // Multiplication binds before xor, i.e. (h*397)^hash, so a change of the value text
            // normally changes the result.
            return h * 397 ^ m.getValue().GetHashCode();
        }

        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            base.onLeftMouseDown(e);
            // Editing is delegated to the active design with the current model.
            d.onClick(e, getStringModel());
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref id, "id");
            // The design is stored as a choice among designs, so a loaded widget reuses one of the
            // instances created by the field initializer.
            ser.SerializeOptions("Design", ref d, designs);
            ser.SerializeBool(ref drawname, "DrawName", true);
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("String ID", () => id, onSelectStringProperty);
            dgc.addBool("Draw name", "drawname");
            dgc.addClass(d);
        }


        void onSelectStringProperty()
        {
            var l = PropertyManager.getProjectPropertyFromUser(new string[] { "String" });
            if (l == null)
                return;
            id = l.id;
            EModel.Name = l.name;
        }

        /// <summary>
        /// Content height comes from the design and is passed through the label helper together
        /// with drawname.
        /// </summary>
        public override double getheight(PaintArgs pa)
        {
            var h = d.getheight(pa, getStringModel());
            return pa.label.getHeight(h, pa, drawname);
        }

        public override double getwidth(PaintArgs pa)
        {
            return -1;
        }

        public override string type()
        {
            return "String";
        }

        public override IProjectProperty getModel()
        {
            return getStringModel();
        }


        /// <summary>
        /// Base for string display styles. Subclasses paint, react to clicks and size themselves,
        /// and they share the edit dialog below.
        /// </summary>
        abstract class stringdesign : DynamicGridOption
        {
            public StringWidget owner;
            public abstract void paint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IProjectString cc);
            public abstract void onClick(TouchMouseArgs e, IProjectString m);
            public abstract double getheight(PaintArgs pa, IProjectString m);
            protected bool getValueFromUser(out string d, IProjectString m)
            {
                return getValueFromUserUsingAutoForm(out d, m);
            }
            /// <summary>
            /// Pre-fills the dialog with the current value and colours it from the parent touchpad
            /// skin. On OK, val holds the edited text and true is returned. Otherwise val stays the
            /// current value and the result is false.
            /// </summary>
            bool getValueFromUserUsingAutoForm(out string val, IProjectString m)
            {
                val = m.getValue();
                var c = new StringHost(owner.EModel.Name, val);
                var skin = owner.getParent<TouchpadViewNode>().getSkin();
                var acSkin = new ACSkin("a");
                acSkin.bgColor = skin.bg2;
                acSkin.textBoxBackgroundColor = skin.bg1;
                acSkin.margin = 30;
                acSkin.border = false;
                var f = new AutoForm(c, owner.m_Parent.GetLabel(), 300, false, acSkin);
                var tpvn = GlobalSingleton.DataModel.getSelectable<TouchpadViewNode>();
                if (tpvn != null)
                {
                    var ef = tpvn.getForm();
                    if (f.ShowDialog(ef))
                    {
                        val = c.val;
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// A single labelled text field bound to val by reference, so edits land in val.
            /// </summary>
            class StringHost : SelroNor.AutoForm.Host
            {
                public string name;
                public string val;

                public StringHost(string name, string val)
                {
                    this.name = name;
                    this.val = val;
                }

                public void ExposeGui(SelroNor.AutoControl.Handler v)
                {
                    v.String(name, ref val);
                }
            }
        }

        class stringeditfield : stringdesign
        {
            public override void GetDynamicGrid(dynamicGridContent dgc) { }
            public override void Serialize(ESerializer ser)
            {
            }

            public override void paint(GraphicsWrapper gw, ERectangle R, PaintArgs pa, IProjectString m)
            {
                // Shows OFFLINE instead of the value while the model reports itself invalid.
                var s = "OFFLINE";
                if (m.isValid())
                    s = m.getValue();

                var brd = pa.skin.buttonBorderColor;
                var bg = pa.skin.bg1;
                var color = pa.skin.textColor;
                var b = gw.CreateBrush(color);
                pa.drawPanel(gw, R, bg, brd);
                gw.DrawStringCenteredClipped(s, pa.font, b, R, pa.caph);
            }

            public override void onClick(TouchMouseArgs e, IProjectString m)
            {
                // Writes back only when the dialog is confirmed.
                if (getValueFromUser(out var s, m))
                    m.setValue(s);
            }

            public override double getheight(PaintArgs pa, IProjectString m)
            {
                return 4 * pa.font1.caph;
            }
        }
    }

    //--------------------------------------

    internal class StateWidget : TouchWidget
    {
        /// <summary>
        /// Static name returned by GetTypeName; it can be called without an instance.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "StateWidget";
        }

        // settings
        public string id;

        //designs
        statedesign[] designs = new statedesign[]{
            new keyval(),
            new gauge(),
            new Graph()
        };

        // instance data
        statedesign d;
        bool drawname = true;

        // implementation
        public StateWidget()
        {
            // Defaults to keyval. The owner reference lets gauge print the widget name.
            d = designs[0];
            foreach (var s in designs)
                s.owner = this;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Switches the active design to the Graph instance in designs and leaves d unchanged if
        /// there is none.
        /// </summary>
        public void setDesign_graph()
        {
            foreach (var s in designs)
            {
                if ((s as Graph) != null)
                {
                    d = s;
                    return;
                }
            }
        }

        IProjectState getStateModel()
        {
            var m = PropertyManager.getProperty(id) as IProjectState;
            return m ?? (IProjectState)new NullState();
        }

        public override void onPaint(Alvetro.Utils.GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);
            pa.label.getRectangles(r, out var rn, out var r2, pa, drawname);
            pa.label.paintLabel(gw, EModel.Name, rn, pa);
            d.paint(gw, r2, pa, getStateModel());
        }

        public override int getPaintHash(ERectangle r, PaintArgs pa)
        {
            var h = base.getPaintHash(r, pa);
            var m = getStateModel();
            // The hash covers both value and attributes, so a change in either normally changes
            // the result.
            return (h * 397 ^ m.getValue().GetHashCode()) * 397 ^ m.getAttributes().GetHashCode();
        }

        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            base.onLeftMouseDown(e);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref id, "id");
            ser.SerializeOptions("Design", ref d, designs);
            ser.SerializeBool(ref drawname, "DrawName", true);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("State ID", () => id, onSelectStateProperty);
            dgc.addBool("Draw name", "drawname");

            // addList binds the field d by name to a choice among the designs instances; addClass
            // then adds the active design's own settings.
            dgc.addList("Design", "d", designs);
            dgc.addClass(d);
        }

        void onSelectStateProperty()
        {
            var l = PropertyManager.getProjectPropertyFromUser(new string[] { "State" });
            if (l == null)
                return;
            id = l.id;
            EModel.Name = l.name;
        }

        public override double getheight(PaintArgs pa)
        {
            var h = d.getheight(pa, getStateModel());
            return pa.label.getHeight(h, pa, drawname);
        }

        public override double getwidth(PaintArgs pa)
        {
            return -1;
        }

        public override string type()
        {
            return "State";
        }

        public override IProjectProperty getModel()
        {
            return getStateModel();
        }

        /// <summary>
        /// Forwards each tick to the active design, which is how keyval samples values for its
        /// history chart.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            base.OnTimer(ticks);
            d.onTimer(ticks, getStateModel());
            return false;
        }

        /// <summary>
        /// Display styles for a state value; onTimer is optional and does nothing by default.
        /// </summary>
        abstract class statedesign : DynamicGridOption
        {
            public StateWidget owner;
            public abstract void paint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IProjectState m);
            public abstract double getheight(PaintArgs pa, IProjectState m);
            public virtual void onTimer(int ticks, IProjectState m)
            {
            }
        }

        /// <summary>
        /// Coloured panel with the value centred, optionally over a bar chart of recent values.
        /// </summary>
        class keyval : statedesign
        {
            bg currentbg;
            bg[] backgrounds = new bg[]{
                new nonebg(),
                new graphbg()
            };

            public keyval()
            {
                currentbg = backgrounds[0];
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addList("Background", "currentbg", backgrounds);
                dgc.addClass(currentbg);
            }
            public override void Serialize(ESerializer ser)
            {
                ser.SerializeOptions("Design", ref currentbg, backgrounds);
            }

            public override double getheight(PaintArgs pa, IProjectState m)
            {
                return 4 * pa.caph;
            }

            public override void paint(GraphicsWrapper gw, ERectangle R, PaintArgs pa, IProjectState m)
            {
                var bg = getBgColor(pa, m);
                var color = pa.skin.textColor;
                // Good and warning state colours get the dark text colour; every other background
                // keeps the normal text colour.
                if (bg == pa.skin.tabstategood || bg == pa.skin.tabstatewarning)
                {
                    color = pa.skin.darkTextColor;
                }
                var b = gw.CreateBrush(color);
                pa.drawPanel(gw, R, bg, bg);
                // The background chart is inset by one caption height and drawn before the value,
                // so the text stays on top.
                currentbg.draw(gw, pa, R.deflate(pa.caph, pa.caph));
                string s = FormatAutomatic(m.getValue());
                gw.DrawStringCenteredClipped(s, pa.font, b, R, pa.caph);
            }

            /// <summary>
            /// Uses the attribute-derived state colour when the model is valid and that colour is
            /// not Transparent; otherwise falls back to skin bg2.
            /// </summary>
            private static System.Drawing.Color getBgColor(PaintArgs pa, IProjectState m)
            {
                if (m.isValid())
                {
                    var a = Attributes.getStateColor(pa, m.getAttributes());
                    if (a != System.Drawing.Color.Transparent)
                        return a;
                }

                return pa.skin.bg2;
            }

            public override void onTimer(int ticks, IProjectState m)
            {
                base.onTimer(ticks, m);
                currentbg.ontimer(ticks, m);
            }

            /// <summary>
            /// Only integer values inside the time windows are rewritten as UTC date text. Anything
            /// else, e.g. 12.5 or a word, is shown as received.
            /// </summary>
            private static string FormatAutomatic(string s)
            {
                tryFormatUnixTimeToUtc(ref s);
                return s;
            }

            /// <summary>
            /// Any exception during conversion is swallowed and s stays unchanged.
            /// </summary>
            private static bool tryFormatUnixTimeToUtc(ref string s)
            {
                if (long.TryParse(s, out var t))
                {
                    try
                    {
                        var dto = getReasonableDateTimeOffset(t);
                        if (dto != DateTimeOffset.MinValue)
                        {
                            // ToString uses the current culture's date format.
                            s = dto.UtcDateTime.ToString();
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return false;
            }

            /// <summary>
            /// Reads t as seconds when it lies strictly between the two bounds from ToUnixTime.
            /// Otherwise it reads t as milliseconds when it lies between those bounds times 1000,
            /// so an instant in seconds and the same instant with three extra digits give the same
            /// result. DateTimeOffset.MinValue signals that t is in neither window.
            /// </summary>
            private static DateTimeOffset getReasonableDateTimeOffset(long t)
            {
                double lo = Alvetro.Utils.Extensions.ToUnixTime(new DateTime(2010, 1, 1, 0, 0, 0));
                double hi = Alvetro.Utils.Extensions.ToUnixTime(new DateTime(2040, 1, 1, 0, 0, 0));
                if (lo < t && t < hi)
                    return DateTimeOffset.FromUnixTimeSeconds(t);

                lo *= 1000;
                hi *= 1000;
                if (lo < t && t < hi)
                    return DateTimeOffset.FromUnixTimeMilliseconds(t);

                return DateTimeOffset.MinValue;
            }

            /// <summary>
            /// Background that does nothing; subclasses override draw and ontimer.
            /// </summary>
            class bg : DynamicGridOption
            {
                public override void Serialize(ESerializer ser)
                {
                }

                public override void GetDynamicGrid(dynamicGridContent dgc)
                {
                }

                public virtual void draw(GraphicsWrapper gw, PaintArgs pa, ERectangle eRectangle)
                {
                }

                public virtual void ontimer(int ticks, IProjectState m)
                {
                }
            }

            class nonebg : bg
            {
                public override string getOptionName()
                {
                    return "None";
                }
            }
            /// <summary>
            /// Bar chart of the last 30 whole seconds, kept in a 60-slot ring indexed by the
            /// wall-clock second.
            /// </summary>
            class graphbg : bg
            {
                sec[] secs = new sec[60];//one point per second, for one minute
                /// <summary>
                /// Number of columns drawn; it has to stay within secs.Length for every column to
                /// map to a distinct slot.
                /// </summary>
                int num = 30;
                /// <summary>
                /// Slot of the second currently being accumulated.
                /// </summary>
                int current;

                public override string getOptionName()
                {
                    return "Graph";
                }

                public override void draw(GraphicsWrapper gw, PaintArgs pa, ERectangle graphrect)
                {
                    var colwidth = getColumnWidth(graphrect);

                    // Nothing is drawn when no column has a sample.
                    if (!calculateminmax(out var min, out var max))
                        return;

                    var left = graphrect.Left;
                    // The right edge is reduced by one column width, so the last bar ends at the
                    // rectangle edge.
                    var right = graphrect.Right - colwidth;

                    for (int i = 0; i < num; i++)
                    {
                        var v = getValueAtColumn(i);
                        if (v != 1e300)
                        {
                            // Columns are spread evenly: column 0 starts at left and column num-1
                            // at right.
                            var x = left + i * (right - left) / (num - 1);
                            // Maps min to Bottom-1 and max to Top-2. Example: Top 0, Bottom 41,
                            // min 0, max 10 and v 5 give y = 5*(-42)/10 + 40 = 19, so the bar is
                            // 22 high.
                            var y = (v - min) * (graphrect.Top - graphrect.Bottom - 1) / (max - min) + graphrect.Bottom - 1;

                            gw.FillRectangle(pa.bgbrush3, x, y, colwidth, graphrect.Bottom - y);
                        }
                    }

                }

                public override void ontimer(int ticks, IProjectState m)
                {
                    // Commas become dots before parsing, so 3,5 is read as 3.5. A sample is taken
                    // only when exactly one number results.
                    var vals = Geometry.parseLine(m.getValue().Replace(',','.'));
                    if (vals.Count == 1)
                    {
                        // On entering a new second the slot is reset; every later tick in that
                        // second adds to the same average.
                        int i = DateTime.Now.Second;
                        if (current != i)
                        {
                            current = i;
                            // Calls go straight to the array element, so the struct changes in
                            // place; a local copy would lose the update.
                            secs[current].clear();
                        }

                        secs[current].add(vals[0]);
                    }
                }

                /// <summary>
                /// Maps column i to slot current-num+i, wrapped into the ring. Example with current
                /// 40 and num 30: column 0 reads slot 10 and column 29 reads slot 39. The second
                /// still being filled is not shown.
                /// </summary>
                private double getValueAtColumn(int i)
                {
                    i = current - num + i;
                    i = Geometry.indexModuloCircularArray(i, secs.Length);
                    return secs[i].val;
                }

                /// <summary>
                /// Tries gaps of 3, 2 and then 1 between columns, and keeps the first gap whose
                /// column width exceeds it. Example with num 30 and width 237: gap 3 gives
                /// (237-87)/30 = 5. Width 119 fails gaps 3 and 2, and gap 1 gives (119-29)/30 = 3.
                /// </summary>
                private double getColumnWidth(ERectangle graphrect)
                {
                    for (int q = 3; q > 0; q--)
                    {
                        var spacewidth = (num - 1) * q;
                        var colwidth = (graphrect.Width - spacewidth) / num;
                        if (colwidth > q)
                            return colwidth;
                    }

                    return graphrect.Width / num;
                }

                /// <summary>
                /// Skips empty columns (1e300) and returns false when all are empty. Equal min and
                /// max are widened by 1 each, so the y scaling never divides by zero.
                /// </summary>
                private bool calculateminmax(out double min, out double max)
                {
                    max = -1e300;
                    min = 1e300;
                    for (int i = 0; i < num; i++)
                    {
                        var v = getValueAtColumn(i);
                        if (v != 1e300)
                        {
                            min = Math.Min(min, v);
                            max = Math.Max(max, v);
                        }
                    }

                    if (min == max)
                    {
                        min -= 1;
                        max += 1;
                    }

                    return min != 1e300;
                }

                /// <summary>
                /// Running sum and count for one second; val is their mean, or 1e300 when there are
                /// no samples.
                /// </summary>
                struct sec
                {
                    public double sum;
                    public int num;

                    public double val => num == 0 ? 1e300 : sum / num;

                    public void clear()
                    {
                        sum = 0;
                        num = 0;
                    }

                    internal void add(double v)
                    {
                        sum += v;
                        num++;
                    }
                }
            }



        }

        /// <summary>
        /// Gauge between a configurable min and max, with defaults 0 and 100.
        /// </summary>
        class gauge : statedesign
        {
            double min;
            double max = 100;

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addDouble("Min", "min");
                dgc.addDouble("Max", "max");
            }

            public override double getheight(PaintArgs pa, IProjectState m)
            {
                return pa.font1.caph * 10;
            }

            public override void paint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IProjectState m)
            {
                double v = double.NaN;
                // Only the first space-separated token is read, e.g. 42.5 from "42.5 %". If it
                // does not parse, NaN goes to the gauge.
                var first = m.getValue().Split(' ')[0];
                double t = 0;
                if (EUtil.Parse(first, ref t))
                    v = t;

                GaugeDrawing.drawGauge(gw, r, pa.font1.font, pa.textbrush, pa.font1.font, pa.textbrush, min, max, v, owner.EModel.Name, pa.skin.gaugeColorLeft, pa.skin.bg1);
            }

            public override void Serialize(ESerializer ser)
            {
                ser.SerializeDouble(ref min, "min", 0);
                ser.SerializeDouble(ref max, "max", 100);
            }
        }

        /// <summary>
        /// Renders a line graph from a comma-separated value into a cached bitmap.
        /// </summary>
        class Graph : statedesign
        {
            Bitmap graphbm;
            int ydir;

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                // List index 0 is Up and 1 is Down; drawGraph inverts the Y axis for 1.
                dgc.addList("Y-Axis", "ydir", new[] { "Up", "Down" });
            }
            public override void Serialize(ESerializer ser)
            {
                ser.SerializeInt(ref ydir, "yaxisdir", 0);
            }

            public override double getheight(PaintArgs pa, IProjectState m)
            {
                return -1;
            }

            public override void paint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IProjectState m)
            {
                var s = m.getValue();
                // Size is truncated to whole pixels; a zero or negative size skips drawing.
                var w = (int)r.Width;
                var h = (int)r.Height;

                if (w > 0 && h > 0)
                {
                    Hash hash = new Hash();
                    hash.add(w);
                    hash.add(h);
                    hash.add(s);
                    hash.add(ydir);

                    // The bitmap is rebuilt only when size, value text or axis direction differ
                    // from the last key recorded for this design, and the old bitmap is disposed
                    // first.
                    if (DirtyCheck.begin(this, "bm").add(hash.val).isDirty())
                    {
                        graphbm?.Dispose();
                        graphbm = drawGraph(w, h, s, ydir);
                    }
                    gw.DrawBitmap(graphbm, r);
                }
            }

            /// <summary>
            /// Expects xlabel, ylabel, xunit and yunit, followed by x,y pairs in invariant culture.
            /// Example: "t,v,s,m,0,1,1,3,2" gives axes t [s] and v [m] and points (0,1) and (1,3);
            /// the unpaired 2 is ignored. Fewer than four parts leave ? labels and no points.
            /// </summary>
            static Bitmap drawGraph(int w, int h, string s, int ydir)
            {
                var bNegative = true;
                var line = new List<EVector2D>();

                var xlab = "?";
                var ylab = "?";
                var xunit = "?";
                var yunit = "?";

                var p = s.Split(',');
                if (p.Length >= 4)
                {
                    int i = 0;
                    xlab = p[i++];
                    ylab = p[i++];
                    xunit = p[i++];
                    yunit = p[i++];

                    for (; i < p.Length - 1; i += 2)
                    {
                        // Pairs where either number fails to parse are skipped.
                        if (bNegative &
                            double.TryParse(p[i], NumberStyles.Any, CultureInfo.InvariantCulture, out var a) &
                            double.TryParse(p[i + 1], NumberStyles.Any, CultureInfo.InvariantCulture, out var b)
                            )
                        {
                            line.Add(new EVector2D(a, b));
                        }
                    }
                }

                // The caller owns the returned bitmap; only the Graphics is disposed here.
                var bm = new Bitmap(w, h);
                var g = Graphics.FromImage(bm);
                GraphicsWrapper gw = new FormGraphicsWrapper(g, new Rectangle(0, 0, w, h));

                GraphPainter p2 = new GraphPainter();
                GraphPainter.GraphLine line1 = new GraphPainter.GraphLine(line, Color.White);
                p2.colorhost = new CH();
                p2.invertedY = ydir == 1;
                p2.gridstyle = 1;
                p2.XLabel = xlab + " [" + xunit + "]";
                p2.YLabel = ylab + " [" + yunit + "]";
                p2.addLine(line1);
                p2.draw(gw, 100);

                g.Dispose();
                return bm;
            }

            /// <summary>
            /// Keeps the base graph colours but makes the background transparent, so the panel
            /// underneath shows through the bitmap.
            /// </summary>
            class CH : NaviModelGraphColorHost
            {
                public override void getGraphColors(GraphPainter.skin s)
                {
                    base.getGraphColors(s);
                    s.bgcolor = Color.Transparent;
                }
            }
        }
    }

}
