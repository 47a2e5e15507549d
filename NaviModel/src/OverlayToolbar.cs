/*
 * Draws small icon toolbars over a view, hit-tests them, and switches the view between them and
 * its regular toolbar and top menu. Containers supply the items. For each of the nine alignment
 * slots, draw filters the matching containers into groups split at separators, lays the groups
 * out, and records a hit rectangle for each enabled button. click and getTouch then search those
 * rectangles, so they only see what the last draw produced. toggleToolbar builds the toolbar from
 * the view's OverlayToolbarSection entries. Each section holds '|'-joined function keys, which
 * PPMenuContainer resolves into command buttons, and sections persist through ESerializer.
 */
using System.Collections.Generic;

using static CaltaTec.Overlay;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Linq;
using static SelroNor.AutoForm;
using SelroNor;
using System;
using System.Windows.Forms;
using System.Drawing;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    public class OverlayToolbar : IOverlayToolbar
    {
		/// <summary>
		/// Hit areas from the most recent draw, in drawing order; rebuilt on every draw.
		/// </summary>
		List<clickrect> rects = new List<clickrect>();
        public List<OMenuContainer> toolbars = new List<OMenuContainer>();
        public OverlayToolbar(List<OMenuContainer> v)
        {
            toolbars = v;
        }
        /// <summary>
        /// Counts any container that yields at least one item, without checking container or button
        /// visibility, so it can report content that draw later filters away.
        /// </summary>
        public bool hasContent()
        {
            foreach (var c in toolbars)
            {
                if (c.GetItems().Any()) return true;
            }
            return false;
        }
        public void draw(GraphicsWrapper g, Parameters args)
        {
            // Cleared first so hit areas from a previous frame or layout cannot receive clicks.
            rects.Clear();

            // Horizontal containers are drawn before vertical ones, slot by slot over alignx and
            // aligny from 0 to 2.
            var hrz = toolbars.Where(k => k.horizontal).ToList();
            for (var ay = 0; ay <= 2; ay++)
            {
                for (var ax = 0; ax <= 2; ax++)
                {
                    var hhh =filter( hrz.Where(k => k.alignx == ax && k.aligny == ay).ToList());
                    drawtb(g, args,hhh , ax, ay, false, false);
                }
            }

            var vertical = toolbars.Where(k => !k.horizontal).ToList();
            for (var ay = 0; ay <= 2; ay++)
            {
                for (var ax = 0; ax <= 2; ax++)
                {
                    var ggg = filter(vertical.Where(k => k.alignx == ax && k.aligny == ay).ToList());
                    drawtb(g, args, ggg, ax, ay, true, false);
                }
            }
        }

        /// <summary>
        /// Lays out the groups of one alignment slot as a single strip, moving x or y through the
        /// groups by reference. makeroom is passed false by both calls in draw, so the downward
        /// shift below never applies.
        /// </summary>
        void drawtb(GraphicsWrapper g, Parameters args, List<List<OMenuItem>> groups, int alignx, int aligny, bool vertical, bool makeroom)
        {
            if (groups.Count == 0) return;
            SkinPalette skin = GlobalSingleton.getSkinColors(-1);

            GraphicsWrapper.GraphicsFont f = g.CreateFont("Roboto", 9);
            GraphicsWrapper.GraphicsBrush b = g.CreateBrush(skin.c6);
            // Each button is a 32-pixel square, the screen margin is 16, and the gap between
            // groups is 32/3 = 10 (10 is also the minimum).
            int lineh = 32;
            int spacing = lineh / 2;
            int m = lineh / 3;
            if (m < 10) m = 10;

            int sum = 0;
            for (int n = 0; n < groups.Count; n++)
                sum += groups[n].Count;

            // Strip length, for example groups of 3 and 2 buttons: 5*32 + 1*10 = 170 pixels.
            int fullwidth = (sum * lineh) + (groups.Count - 1) * m;

            int w = 0;
            int h = 0;
            int x = spacing;
            int y = spacing;
            if (vertical)
            {
                w = lineh;
                h = fullwidth;
            }
            else
            {
                w = fullwidth;
                h = lineh;
            }
            // An alignment of 0 hugs the top or left margin, 1 centres the strip, and 2 hugs the
            // bottom or right margin. For example, alignx 2 on an 800-wide view with w = 170 gives
            // x = 800-170-16 = 614.
            if (aligny == 0) y = spacing;
            if (aligny == 1) y = (int)(g.Height * 0.5 - h * 0.5);
            if (aligny == 2) y = (int)(g.Height - h - spacing);
            if (alignx == 0) x = spacing;
            if (alignx == 1) x = (int)(g.Width * 0.5 - w * 0.5);
            if (alignx == 2) x = (int)(g.Width - w - spacing);

            if ((vertical && aligny == 0) && makeroom)
            {
                y += w + m;
            }

            foreach (var v in groups)
            {
                drawtoolbar(g, args, skin, ref y, f, b, lineh, m, ref x, v, vertical);
            }
        }

        /// <summary>
        /// Turns containers into drawable button groups: only visible containers, then hidden
        /// buttons and nested containers are removed, edge separators are trimmed, and emptied
        /// groups are dropped.
        /// </summary>
        static List<List<OMenuItem>> filter(List<OMenuContainer> tbs)
        {
            var groups = seperateAll(tbs.Where(k => k.Visible).ToList());

            foreach (var g in groups)
            {
                removeHidden(g);
                removeContainers(g);
                trimSeperators(g);
            }

            removeEmptyGroups(groups);
            return groups;
        }
        /// <summary>
        /// Each container starts a fresh group, and each separator closes the current group and is
        /// itself left out. For example, [A, sep, B, C] becomes [[A], [B, C]]. Back-to-back
        /// separators leave empty groups, which removeEmptyGroups discards.
        /// </summary>
        static List<List<OMenuItem>> seperateAll(List<OMenuContainer> toolbars)
        {
            var ret = new List<List<OMenuItem>>();
            foreach (var g in toolbars)
            {
                List<OMenuItem> cgroup = null;
                foreach (var m in g.GetItems())
                {
                    var ms = m is OMenuSeparator;
                    if (cgroup == null || ms)
                    {
                        cgroup = new List<OMenuItem>();
                        ret.Add(cgroup);

                        // A separator opens the new group but is not added to it.
                        if (ms) continue;
                    }
                    cgroup.Add(m);
                }
            }
            return ret;
        }

        static void removeHidden(List<OMenuItem> v)
        {
            for (int n = 0; n < v.Count; n++)
                if (v[n] is OMenuButton && !(v[n] as OMenuButton).Visible)
                {
                    // Decrementing the index keeps the loop on the element that shifted into this
                    // position.
                    v.RemoveAt(n--);
                }
        }
        /// <summary>
        /// Removes nested containers so that only buttons and separators reach the layout.
        /// </summary>
        static void removeContainers(List<OMenuItem> gg)
        {
            for (int k = 0; k < gg.Count; k++)
                if (gg[k] is OMenuContainer && !(gg[k] is OMenuButton))
                {
                    gg.RemoveAt(k--);
                }
        }

        /// <summary>
        /// Strips separators from both ends until the first and last items are not separators, or
        /// the list is empty.
        /// </summary>
        static void trimSeperators(List<OMenuItem> qq)
        {
            while (true)
            {
                if (!qq.Any()) break;
                if (qq.First() is OMenuSeparator)
                    qq.RemoveAt(0);
                else if (qq.Last() is OMenuSeparator)
                    qq.RemoveAt(qq.Count - 1);
                else break;
            }
        }
        static void removeEmptyGroups (List<List<OMenuItem>> groups)
        {
            for (int k = 0; k < groups.Count; k++)
                if (groups[k].Count == 0) groups.RemoveAt(k--);
        }

        /// <summary>
        /// Draws one group at x,y and advances the position past it. The spacing parameter receives
        /// the group gap, not the screen margin.
        /// </summary>
        void drawtoolbar(GraphicsWrapper g, Parameters args, SkinPalette skin, ref int y, GraphicsWrapper.GraphicsFont f, GraphicsWrapper.GraphicsBrush b, int lineh, int spacing, ref int x, List<OMenuItem> v, bool vertical)
        {
            int fullwidth = v.Count * lineh;
            ERectangle r = null;
            if (vertical)
            {
                // The background is inflated by 3 pixels on each side and drawn with 5-pixel
                // corners behind the whole group.
                r = new ERectangle(x, y, lineh, fullwidth).inflate(3);
            }
            else
            {
                r = new ERectangle(x, y, fullwidth, lineh).inflate(3);
            }
            g.FillRectangleRounded(g.CreateBrush(skin.c1), r, 5);

            foreach (var m in v)
            {
                var b1 = m as OMenuButton;
                if (b1 != null)
                {
                    var img = b1.Image;
                    ERectangle r2 = new ERectangle(x, y, lineh, lineh);
                    System.Drawing.Color c = skin.c1;
                    var fillrect = false;
                    var enabled = b1.Enabled;
                    var chkd = b1.Checked;
                    var onmouse = r2.Contains(args.mousex, args.mousey);

                    // Disabled buttons get a faded image and never show the checked or hover
                    // highlight.
                    if (!enabled)
                    {
                        img = img.scalePixels(255, 255, 255, 30);
                        chkd = false;
                        onmouse = false;
                    }

                    if (chkd)
                    {
                        c = skin.c3;
                        fillrect = true;
                    }
                    if (onmouse)
                    {
                        // Hovering brightens whichever colour applies, including the checked
                        // colour.
                        c = c.Boost(3);
                        fillrect = true;
                    }

                    if (fillrect) g.FillRectangleRounded(g.CreateBrush(c), r2, 3);

                    // Only enabled buttons become clickable, so a click on a disabled one falls
                    // through to the caller.
                    if (enabled)
                    {
                        var a = new clickrect();
                        a.r = r2;
                        a.a = b1.OnClickEvent;
                        a.text = b1.Text;
                        rects.Add(a);
                    }
                    g.DrawBitmap(img, r2);

                    if (vertical) y += lineh;
                    else x += lineh;
                }
                // Separators and containers still occupy a full cell, which keeps the position in
                // step with the background length of Count * lineh.
                if (m is OMenuSeparator)
                {
                    if (vertical) y += lineh;
                    else x += lineh;
                }
                if (m is OMenuContainer)
                {
                    if (vertical) y += lineh;
                    else x += lineh;
                }
            }

            // Leaves the group gap before the next group in the same strip.
            if (vertical) y += spacing;
            else x += spacing;
        }

        /// <summary>
        /// Runs the first recorded button under the point with a null argument dictionary. It
        /// returns true only when a button handled the click, so the caller can tell whether the
        /// click was consumed.
        /// </summary>
        public bool click(int x, int y)
        {
            foreach (var v in rects)
            {
                if (v.r.Contains(x, y))
                {
                    v.a(null);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the text of the first enabled button under the point, or null when there is
        /// none. PP buttons report an empty string.
        /// </summary>
        public string getTouch(int x, int y)
        {
            foreach (var v in rects)
            {
                if (v.r.Contains(x, y))
                {
                    return v.text;
                }
            }
            return null;
        }

        public static void s_onNewToolbar()
        {
            toggleToolbar(GlobalSingleton.DataModel.getCurrentViewNode());
        }

        /// <summary>
        /// Flips the overlay state of a view. When the overlay has content, it reinstates the
        /// regular toolbar and top menu and installs the empty overlay. Otherwise it builds the
        /// overlay from the view's sections and turns off the legend, target location, palette and
        /// scalebar drawing.
        /// </summary>
        public static void toggleToolbar(NM3DViewNode view)
        {
            if (OverlayToolbarOn(view))
            {
                GlobalSingleton.MF.setToolbarVisible(true);
                GlobalSingleton.MF.setTopMenuVisible(true);
                if (view == null) return;
                view.overlaytb = new NoOverlayToolbar();
            }
            else
            {
                // This setting is cleared even when view is null, and that early return also skips
                // the view refresh.
                GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bHideToolbarWhenInactive = false;
                if (view == null) return;

                var gg = new List<OMenuContainer>();
                foreach (OverlayToolbarSection section in view.OverlayFunctions)
                {
                    gg.Add(section.Container);
                }
                view.overlaytb = new OverlayToolbar(gg);
                view.glp.StaticPar.m_bDrawLegend = false;
                view.glp.StaticPar.m_bDrawTargetLocation = false;
                view.glp.StaticPar.m_bDrawPalette = false;
                view.glp.StaticPar.m_bDrawScalebar = false;
            }
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// "On" means the installed overlay has content, so an overlay built from sections with no
        /// resolvable functions counts as off. A non-null view must already have an overlay
        /// installed.
        /// </summary>
        public static bool OverlayToolbarOn(NM3DViewNode view)
        {
            return view != null && view.overlaytb.hasContent();
        }

        /// <summary>
        /// Toggling twice, off then on, rebuilds the containers from the current sections. Nothing
        /// happens while the overlay is off.
        /// </summary>
        public static void RefreshOverlayToolbars()
        {
            var view = GlobalSingleton.DataModel.getCurrentViewNode();
            if (OverlayToolbarOn(view))
            {
                toggleToolbar(view);
                toggleToolbar(view);
            }
        }


        public class OMenuItem
        {
        }
        /// <summary>
        /// alignx and aligny each run from 0 to 2, meaning left/centre/right and top/middle/bottom
        /// as used in drawtb.
        /// </summary>
        public abstract class OMenuContainer : OMenuItem
        {
            public abstract bool Visible { get; }
            public abstract IEnumerable<OMenuItem> GetItems();

            public int alignx, aligny; public bool horizontal;
            public OMenuContainer(int alignx, int aligny, bool horizontal)
            {
                this.alignx = alignx;
                this.aligny = aligny;
                this.horizontal = horizontal;
            }
        }
        public abstract class OMenuSeparator : OMenuItem
        {
        }
        public abstract class OMenuButton : OMenuItem
        {
            public abstract bool Visible { get; }
            public abstract System.Drawing.Bitmap Image { get; }
            public abstract string Name { get; }
            public abstract bool Enabled { get; }
            public abstract bool Checked { get; }
            public abstract string Text { get; }
            public abstract Action<System.Collections.Generic.Dictionary<string, string>> OnClickEvent { get; }
        }
        /// <summary>
        /// Adapts a GUI menu container into a horizontal top-left toolbar. Only buttons and
        /// separators are carried over, and new wrappers are built on each GetItems call.
        /// </summary>
        public class JamMenuContainer : OMenuContainer
        {
            private NaviModel.GUI.Menu.EMenuContainer m;
            public JamMenuContainer(NaviModel.GUI.Menu.EMenuContainer m)
                : base(0, 0, true)
            {
                this.m = m;
            }

            public override bool Visible => m.Visible;

            public override IEnumerable<OMenuItem> GetItems()
            {
                List<OMenuItem> ret = new List<OMenuItem>();
                foreach (var m2 in m.GetItems())
                {
                    var b = m2 as NaviModel.GUI.Menu.EMenuButton;
                    if (b != null) ret.Add(new JamMenuButton(b));
                    var sep = m2 as NaviModel.GUI.Menu.EMenuSeparator;
                    if (sep != null) ret.Add(new JamMenuSeparator(sep));
                }
                return ret;
            }
        }
        public class JamMenuSeparator : OMenuSeparator
        {
            private NaviModel.GUI.Menu.EMenuSeparator m;
            public JamMenuSeparator(NaviModel.GUI.Menu.EMenuSeparator m)
            {
                this.m = m;
            }
        }
        public class JamMenuButton : OMenuButton
        {
            NaviModel.GUI.Menu.EMenuButton b;
            public JamMenuButton(NaviModel.GUI.Menu.EMenuButton b)
            {
                this.b = b;
            }
            public override string Text => b.Text;
            public override bool Visible => b.Visible;
            public override System.Drawing.Bitmap Image => b.Image;
            public override string Name => b.Name;
            public override bool Enabled => b.Enabled;
            public override bool Checked => b.Checked;
            public override Action<Dictionary<string, string>> OnClickEvent => b.OnClickEvent;
        }

        public class PPMenuContainer : OMenuContainer
        {
            public override bool Visible => true;
            List<OMenuItem> items = new List<OMenuItem>();
            public PPMenuContainer() : base(0, 0, true)
            {
            }
            /// <summary>
            /// Builds one button for each '|'-separated command key by looking up the property
            /// "Command;" plus the key. Button commands become execute buttons, boolean commands
            /// become toggles, and any other property is skipped.
            /// </summary>
            public PPMenuContainer(string commands, int alignx, int aligny, bool horizontal) : base(alignx, aligny, horizontal)
            {
                foreach (var c in commands.Split('|'))
                {
                    var p = PropertyManager.getProperty("Command;" + c);

                    var b2 = p as IProjectButton;
                    if (b2 != null) add(new PPMenuButton(b2));

                    var b3 = p as IProjectBool;
                    if (b3 != null) add(new PPMenuBool(b3));
                }
            }
            public override IEnumerable<OMenuItem> GetItems()
            {
                return items;
            }
            internal void add(OMenuItem m)
            {
                items.Add(m);
            }
        }
        public class PPMenuSeparator : OMenuSeparator
        {
            private NaviModel.GUI.Menu.EMenuSeparator m;
            public PPMenuSeparator(NaviModel.GUI.Menu.EMenuSeparator m)
            {
                this.m = m;
            }
        }
        public class PPMenuButton : OMenuButton
        {
            IProjectButton b;
            public PPMenuButton(IProjectButton b)
            {
                EUtil.Assert(b != null);
                this.b = b;
            }
            /// <summary>
            /// An empty text means getTouch returns "" over these buttons.
            /// </summary>
            public override string Text => "";
            public override bool Visible => true;
            public override System.Drawing.Bitmap Image => b.Icon();
            public override string Name => "somename";
            public override bool Enabled => b.isEnabled();
            public override bool Checked => false;
            public override Action<Dictionary<string, string>> OnClickEvent => onclick;
            private void onclick(Dictionary<string, string> k)
            {
                b.execute();
            }
        }
        /// <summary>
        /// Shows a boolean command as a button whose checked highlight follows the value and whose
        /// click toggles it.
        /// </summary>
        public class PPMenuBool : OMenuButton
        {
            IProjectBool b;
            public PPMenuBool(IProjectBool b)
            {
                EUtil.Assert(b != null);
                this.b = b;
            }
            public override string Text => "";
            public override bool Visible => true;
            public override System.Drawing.Bitmap Image => b.Icon();
            public override string Name => "somename";
            public override bool Enabled => b.isEnabled();
            public override bool Checked => b.isChecked();
            public override Action<Dictionary<string, string>> OnClickEvent => onclick;
            private void onclick(Dictionary<string, string> k)
            {
                b.toggle();
            }
        }






        /// <summary>
        /// Holds what draw captured for one enabled button: its cell, its click action and its
        /// touch text.
        /// </summary>
        private class clickrect
        {
            public ERectangle r;
            public Action<Dictionary<string, string>> a;
			public string text;
        }








        /// <summary>
        /// Stores one overlay toolbar: its alignment slot, orientation and '|'-joined function
        /// keys. It can be serialized and edited through a property grid or a generated form.
        /// </summary>
        public class OverlayToolbarSection : ESerializable, dynamicGridContent.IPropertyHost, Host
        {
            /// <summary>
            /// PositionX and PositionY index these arrays, so they must stay within 0 to 2.
            /// </summary>
            string[] xPositions = { "Left", "Center", "Right" };
            string[] yPositions = { "Top", "Middle", "Bottom" };

            protected int PositionX;
            protected int PositionY;
            protected bool Horizontal;
            protected string FunctionKeys;

            /// <summary>
            /// Lowercases each key, looks up that function's text, and joins the texts with "| ".
            /// No keys gives "".
            /// </summary>
            public virtual string Name
            {
                get
                {
                    var functions = Workspace.Functions.getFunctions();

                    if (!FunctionKeys.Any()) return "";

                    var functionTexts = FunctionKeys.Split('|').Select((splitFunction) => functions[splitFunction.ToLower()].Text).ToList();
                    return string.Join("| ", functionTexts);
                }
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public OverlayToolbarSection() : base()
            {
                FunctionKeys = "";
            }

            /// <summary>
            /// Creates a new container on every access, so command properties are looked up again
            /// each time.
            /// </summary>
            public OverlayToolbar.PPMenuContainer Container => new OverlayToolbar.PPMenuContainer(FunctionKeys, PositionX, PositionY, Horizontal);
            /// <summary>
            /// Constructor
            /// </summary>
            public OverlayToolbarSection(int positionX,int positionY,bool horizontal, string functionKeys) : base()
            {
                this.PositionX = positionX;
                this.PositionY = positionY;
                this.Horizontal = horizontal;
                this.FunctionKeys = functionKeys;
            }

            /// <summary>
            /// Offers only functions that have an icon and preselects the current keys, dropping
            /// keys it cannot find. A null result means the dialog was cancelled, and the keys are
            /// left unchanged.
            /// </summary>
            public void SelectFunctions()
            {
                var functions = Workspace.Functions.getFunctions().Where(o => o.Value.Icon != null).ToDictionary((k) => k.Key, (p) => p.Value);

                List<int> indicies = new List<int>();
                indicies = FunctionKeys.Split('|').Select((splitFunction) => functions.Keys.ToList().IndexOf(splitFunction.ToLower())).Where((o) => o >= 0).ToList();
                var towrite = functions.Values.Select((o) => new List<string>() { o.Text }).ToList();

                var ret = EUtil.listSelectMultiple(new List<string> { "Function" }, towrite, "Functions",0, ColumnHeaderAutoResizeStyle.ColumnContent,  null, indicies, null);

                if (ret == null) return;
                // The dialog returns row positions, which map back to keys through the same
                // dictionary order used to build the rows.
                var selectedFunctions = ret.Select((o) => functions.Keys.ToList()[o]).ToList();

                FunctionKeys = string.Join("|", selectedFunctions);
                // Rebuilds any visible overlay so that the new function list takes effect at once.
                OverlayToolbar.RefreshOverlayToolbars();
            }

            /// <summary>
            /// The same call is used for both loading and saving through the ref fields, under the
            /// tags shown.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeInt(ref PositionX, "PosX");
                ser.SerializeInt(ref PositionY, "PosY");
                ser.SerializeBool(ref Horizontal, "Horizontal");
                ser.SerializeString(ref FunctionKeys, "FunctionKey");
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
                throw new NotSupportedException();
            }

            public string GetTypeName()
            {
                return s_GetTypeName();
            }
            /// <summary>
            /// The type tag under which the serializer identifies sections.
            /// </summary>
            public static string s_GetTypeName()
            {
                return "OverlayToolbarFunction";
            }

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                // Renders the slot as text, for example PositionY 2 and PositionX 0 give "Bottom
                // Left".
                dgc.addStringReadOnly("Position", $"{yPositions[PositionY]} {xPositions[PositionX]}");
                dgc.addBool("Horizontal", "Horizontal", "");
                dgc.addTextButton("Edit Functions", () => Name, OnClickEditFunctions, "");
            }
            void OnClickEditFunctions()
            {
                SelectFunctions();
            }
            /// <summary>
            /// The combo boxes write selected indices straight into the position fields by
            /// reference, so the arrays above bound their values.
            /// </summary>
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Combo("Vertical Alignment", ref this.PositionY, yPositions, true);
                v.Combo("Horizontal Alignment", ref this.PositionX, xPositions, true);
                v.Check2("Horizontal", ref this.Horizontal);
                v.Button("Edit Functions", this.OnClickEditFunctions, true);
                v.Label(Name);
            }
        }

    }
}
