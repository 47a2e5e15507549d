/*
 * Shows a dashboard of widget tiles. The tiles are laid out by a selectable LayoutManager and
 * slide toward their layout targets over several frames. Left drag reorders tiles, a click selects
 * one, and a right click opens a context menu. The drag relies on `original` (layout targets),
 * `current` (animated rectangles) and `from`/`to` (drag indices): mousedown sets `from`, mousemove
 * sets `to`, onPaint previews the swap, and mouseup writes the new order into m_Children before
 * forcing a relayout. OnTimer repaints whenever a dirty hash or the animation reports a change,
 * and PaletteWidget, DefaultLogger and NothingLogger supply a legend tile and an optional
 * paint-timing overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.InfoWindow;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;

namespace NaviModel.Dashboard
{
    /// <summary>
    /// A selectable container whose Widget children are drawn as tiles on a DashboardForm; mouse,
    /// paint and timer calls from that form drive all the state below.
    /// </summary>
    public class NMDashboardView : ENMSelectable
    {
        /// <summary>
        /// Created on the first getForm call and reused afterwards; onPaint reads it directly.
        /// </summary>
        private DashboardForm form;
        /// <summary>
        /// Set on every mousedown, whatever the button, so mouseup can tell a click from a drag;
        /// onPaint uses it with mousemovepos as the drag offset.
        /// </summary>
        private EVector2D mousedownpos;
        private EVector2D mousemovepos;

        public static String s_GetTypeName()
        {
            return "DashBoard";
        }

        public override String GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Forwards to s_onDashboard, so both entry points open the same picker.
        /// </summary>
        public static void s_onDataView2(logWindowParams parameters) { s_onDashboard(parameters); }
        /// <summary>
        /// Asks the user for double or string live-data series and builds a new dashboard holding
        /// one widget per series, then adds it to the model's views; a null result from the picker
        /// ends the call with nothing added.
        /// </summary>
        public static void s_onDashboard(logWindowParams parameters)
        {
            var timereal = getItemsFromUser();
            if (timereal == null)
                return;
            NMDashboardView d = new NMDashboardView();
            d.addItems(timereal);
            GlobalSingleton.DataModel.GetViews().AddChild(d, true);
        }

        /// <summary>
        /// Layout targets from the last SplitGrid call, indexed like the widget list; hit testing
        /// and font fitting use these rather than the animated rectangles.
        /// </summary>
        private ERectangle[] original = new ERectangle[0];
        /// <summary>
        /// The rectangles actually drawn each frame, eased toward their targets by updateRectangles
        /// and rebuilt from original by resetCurrent.
        /// </summary>
        private ERectangle[] current = new ERectangle[0];
        /// <summary>
        /// Index of the tile being dragged and of the tile under the probe point; -1 means none.
        /// </summary>
        private int from = -1, to = -1;

        protected LayoutManager layout;
        /// <summary>
        /// When set, the next paint recomputes `original` even if the layout dirty key has not
        /// changed.
        /// </summary>
        private bool _forceLayout = false;
        /// <summary>
        /// Collects "repaint needed" from the timer, the dirty hash and the animation; OnTimer
        /// consumes it and clears it.
        /// </summary>
        private bool _invalidate = false;
        private int FontSizeOffset = 0;
        /// <summary>
        /// Base font height shared by all tiles; createFontsForCurrentLayout only shrinks it, and a
        /// relayout resets it to 200.
        /// </summary>
        private double fonth = 50;
        /// <summary>
        /// Used only when it is not Transparent and its Name is not "0", as for an unset Color;
        /// otherwise the skin's value color stays.
        /// </summary>
        internal Color valueColorOverride;

        /// <summary>
        /// Swapped between NothingLogger and DefaultLogger by the DEBUG info menu entry.
        /// </summary>
        private IPerformanceLogger performanceLogger = new NothingLogger();
        /// <summary>
        /// The layout strategies offered in the property grid and used by Serialize to store
        /// `layout` as one of these options; index 0 is the default.
        /// </summary>
        private LayoutManager[] layoutManagers = new LayoutManager[] { new Squares(), new Rectangles(), new ListView(), new AutoSize() };

        /// <summary>
        /// Controls both the Add Widget submenu and the one-step index shift in
        /// ExtraWidgetOnContextMenuCommand, so the two stay consistent.
        /// </summary>
        private protected bool _canAddWidgets = true;

        /// <summary>
        /// Passed to DrawParameters.getSkin; the property grid describes -1 as the global skin.
        /// </summary>
        protected int currentskin = -1;

        public NMDashboardView()
        {
            layout = layoutManagers[0];
            EModel.Name = "Dashboard";
        }

        /// <summary>
        /// Sets both flags: the next OnTimer invalidates the form, and the paint it triggers
        /// rebuilds the layout.
        /// </summary>
        public void ForceLayout()
        {
            _forceLayout = true;
            _invalidate = true;
        }

        /// <summary>
        /// Key presses on the form go to the data model rather than to this view.
        /// </summary>
        public void keydown(KeyEventArgs e)
        {
            GlobalSingleton.DataModel.OnKeyDown(e);
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            return base.OnKeyDown(e);
        }

        /// <summary>
        /// Every press cancels any earlier drag. Only a left press inside a tile's target rectangle
        /// starts one.
        /// </summary>
        internal void mousedown(MouseEventArgs e)
        {
            EVector2D pos = new EVector2D(e.Location.X, e.Location.Y);
            from = -1;
            to = -1;
            if (e.Button == MouseButtons.Left)
            {
                int tileat = getTileIndex(pos);
                if (0 <= tileat && tileat < original.Length)
                {
                    from = tileat;
                }
            }
            mousedownpos = pos;
        }

        /// <summary>
        /// Without the left button held, the drag is cancelled. While dragging, a probe point
        /// stands in for the cursor when looking up the hover tile `to`.
        /// </summary>
        public void mousemove(MouseEventArgs e)
        {
            EVector2D p = new EVector2D(e.Location.X, e.Location.Y);
            mousemovepos = p;
            if (!Mouse.leftIsCurrentlyDown())
            {
                from = -1;
                to = -1;
                return;
            }

            if (validIndex(from))
            {
                // With mixed tile sizes the cursor is used until it moves more than half the
                // dragged tile's shorter side from the press point. Example: a 100x60 tile gives
                // maxdistance 30, so after a 40 px drag p becomes (Left+30, Top+20) of the dragged
                // tile's drawn rectangle.
                if (useMivCenterPoint())
                {
                    double maxdistance = Math.Min(current[from].Width, current[from].Height) / 2.0;
                    if (p.Distance(mousedownpos) > maxdistance)
                    {
                        p = new EVector2D(current[from].Left + maxdistance, current[from].Top + 20);
                    }
                }
                else
                {
                    // With equal sizes the probe is the centre of the dragged tile's drawn
                    // rectangle, which onPaint moves along with the cursor.
                    double wd = current[from].Width * 0.5;
                    double ht = current[from].Height * 0.5;
                    p = new EVector2D(current[from].Left + wd, current[from].Top + ht);
                }
            }

            int tileat = getTileIndex(p);
            if (0 <= tileat && tileat < original.Length)
            {
                to = tileat;
            }
            // Repaints on every move so the swap preview follows the mouse.
            getForm().Invalidate();
        }

        /// <summary>
        /// True only when at least one tile differs in size from the first.
        /// </summary>
        private bool useMivCenterPoint()
        {
            if (allTilesHaveSameSize())
                return false;
            return true;
        }

        /// <summary>
        /// Compares every tile with tile 0; returns true for zero or one tile.
        /// </summary>
        private bool allTilesHaveSameSize()
        {
            for (int i = 1; i < original.Length; i++)
            {
                if (original[i].Width != original[0].Width)
                    return false;
                if (original[i].Height != original[0].Height)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Leaving the form drops the drag and snaps the drawn rectangles back to their targets.
        /// </summary>
        public void mouseleave()
        {
            resetCurrent();
        }

        /// <summary>
        /// Commits a drag. The dragged item is moved from `from` to `to` in the selectable list,
        /// and that order is then written back only into child slots whose m_bVisible is true, so
        /// the other children keep their slots.
        /// </summary>
        public void mouseup(MouseEventArgs e)
        {
            if (validmove())
            {
                List<ENMSelectable> all = getSelectables<ENMSelectable>(true);
                var wdef = all[from];
                all.RemoveAt(from);
                all.Insert(to, wdef);
                for (int i = 0; i < m_Children.Count; i++)
                {
                    if ((m_Children[i] as ENMSelectable).m_bVisible != true)
                        continue;
                    m_Children[i] = all[0];
                    all.RemoveAt(0);
                }
                Refresh();
            }
            // A release less than 2 px from the press counts as a click: on a tile it targets that
            // widget, elsewhere the dashboard itself. The tile index is checked against the list
            // too, because the list and `original` can differ in length.
            if (mousedownpos != null)
            {
                EVector2D p2 = new EVector2D(e.Location.X, e.Location.Y);
                if (p2.Distance(mousedownpos) < 2)
                {
                    int tileat = getTileIndex(p2);
                    if (validIndex(tileat))
                    {
                        List<ENMSelectable> all = getSelectables<ENMSelectable>(true);
                        if (0 <= tileat && tileat < all.Count)
                        {
                            ItemClicked(e, all[tileat]);
                        }
                    }
                    else
                    {
                        ItemClicked(e, this);
                    }
                }
            }
            // Runs after every release, drag or not, so the layout is rebuilt and the animated
            // state cleared.
            ForceLayout();
            resetCurrent();
        }

        /// <summary>
        /// A left click selects. Any other button opens a context menu and records the widget's
        /// position among the Widget children (-1 for the dashboard itself) so OnContextMenuCommand
        /// can route the chosen command.
        /// </summary>
        private void ItemClicked(MouseEventArgs e, ENMSelectable s)
        {
            if (e.Button == MouseButtons.Left)
            {
                Select(s);
            }
            else
            {
                _lastIndexContextMenu = getSelectables<Widget>(true).Cast<ENMSelectable>().ToList().IndexOf(s);
                ContextMenuStrip cms = new ContextMenuStrip();
                // The Add Widget entries and a separator go in only for widget menus; the
                // dashboard's own menu gets them through GetContextMenuItems.
                if (!(s is NMDashboardView))
                {
                    ExtraWidgetContextMenuItems(cms.Items);
                    cms.Items.Add(new ToolStripSeparator());
                }
                TreeViewStrategy.FetchContextMenuItems(s, cms);

                cms.Tag = this;
                cms.Show(form, e.Location);
                // The handler is attached after Show; clicks are resolved by the data model
                // through the Tag set above.
                cms.ItemClicked += new ToolStripItemClickedEventHandler(GlobalSingleton.DataModel.cms_ItemClicked);
            }
        }

        public override void getInfo(InfoWindowItems iw)
        {
            base.getInfo(iw);
        }

        public override EDockForm getForm()
        {
            if (form == null)
            {
                form = new DashboardForm(this);
            }
            return form;
        }

        /// <summary>
        /// Returns the first target rectangle containing the point, or -1; overlapping rectangles
        /// resolve to the lower index.
        /// </summary>
        int getTileIndex(EVector2D p)
        {
            for (int i = 0; i < original.Length; i++)
            {
                if (original[i].Contains(p.x, p.y))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Range check against `original`, not the widget list.
        /// </summary>
        bool validIndex(int index)
        {
            return 0 <= index && index < original.Length;
        }

        /// <summary>
        /// Each entry invokes one of the onAdd handlers below. The DEBUG entries appear only in the
        /// test version, and the DEBUG info entry shows as checked while DefaultLogger is active.
        /// </summary>
        public virtual void ExtraWidgetContextMenuItems(ToolStripItemCollection items)
        {
            var con = new ContextWrap(this, items);
            if (_canAddWidgets)
            {
                var addmenu = con.addMenu("Add Widget");
                addmenu.add("Text", onAddItem);
                addmenu.add("Roll", onAddRollWidget);
                addmenu.add("Gauge", onAddGaugeWidget);
                addmenu.add("Compass", OnAddCompassWidget);
                addmenu.add("Battery", onAddBatteryWidget);
                addmenu.add("Clock", onAddClockWidget);
                addmenu.add("Depth", onAddDepthWidget);
                addmenu.add("Free Text", onAddFreeTextWidget);
                addmenu.add("Palette", onAddPalette);
                if (DataModel.IsTestVersion())
                    addmenu.add("DEBUG Scale", onAddScale);
            }
            if (DataModel.IsTestVersion())
            {
                con.addSeparator();
                con.add("DEBUG info", onDebugInfo, true, isDebugLogger());
            }
        }

        /// <summary>
        /// On Context menu stuff, skip past the extra widget entries
        /// </summary>
        /// <param name="index">The index to check against</param>
        /// <returns>The index after the extra widget entries</returns>
        public virtual int ExtraWidgetOnContextMenuCommand(int index)
        {
            // Shifts the index by exactly one, however many entries the Add Widget submenu holds.
            if (_canAddWidgets)
            {
                index--;
            }
            return index;
        }

        /// <summary>
        /// Also part of the OnTimer dirty key, so toggling the logger causes a repaint.
        /// </summary>
        bool isDebugLogger() { return performanceLogger is DefaultLogger; }

        /// <summary>
        /// Toggles between the two loggers; each call replaces the logger with a fresh instance.
        /// </summary>
        void onDebugInfo()
        {
            if (isDebugLogger())
            {
                performanceLogger = new NothingLogger();
            }
            else
            {
                performanceLogger = new DefaultLogger();
            }
        }

        /// <summary>
        /// Index to context list clicked, see OnContextMenuCommand below
        /// </summary>
        private int _lastIndexContextMenu;
        /// <summary>
        /// This path builds the dashboard's own menu without the child items or separator that
        /// ItemClicked adds.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            // signal that we have to check the last sub-menu items in a child
            _lastIndexContextMenu = -1;
            // call to the originating
            base.GetContextMenuItems(items);

            // call to extra items
            this.ExtraWidgetContextMenuItems(items);
        }

        /// <summary>
        /// Handle item context menu calls
        /// We take over the handling of sub-items index if _lastIndexContextMenu == -1
        /// </summary>
        /// <param name="nIndex">Number from dictioanry to be called, usually you only care about last entry of dictionary</param>
        /// <returns>The number of action that was call, taking into account menus can return other actions</returns>
        public override int OnContextMenuCommand(int nIndex)
        {
            // check the original called
            if (this._lastIndexContextMenu == -1)
            {
                // Base handling runs only for the dashboard's own menu; a widget menu skips it and
                // passes the index on to the widget.
                nIndex = base.OnContextMenuCommand(nIndex);
            }

            // call for extra widget
            nIndex = ExtraWidgetOnContextMenuCommand(nIndex);

            // dispatch call for any object in widget collection, because we know that this objects are only method holders, not recievers
            if (this._lastIndexContextMenu > -1)
            {
                // The widget list is fetched again when the command arrives. If it has shrunk
                // since the menu opened, the index is out of range and the command is not
                // dispatched.
                var children = getSelectables<Widget>(true).Cast<ENMSelectable>().ToList();
                if (this._lastIndexContextMenu < children.Count)
                {
                    nIndex = children[_lastIndexContextMenu].OnContextMenuCommand(nIndex);
                }
            }

            return nIndex;
        }

        /// <summary>
        /// The string keys passed here ("layout", "valueColorOverride", "currentskin",
        /// "FontSizeOffset") are the names of this class's fields. Theme and the active layout's
        /// own settings appear only in the test version.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Layout");
            dgc.addList("Strategy", "layout", layoutManagers, "");
            dgc.addColor("Default value color", "valueColorOverride", "Overrides the default color of values, if transparent, use default");
            if (DataModel.IsTestVersion())
            {
                dgc.addClass(this.layout);
                dgc.addInt("Theme", "currentskin", "", 1, "-1 for global skin");
            }
            dgc.addInt("Font Size Offset", "FontSizeOffset", "", 1, "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Stores the layout as one of the layoutManagers options, so on load `layout` becomes
            // one of those shared instances.
            ser.SerializeOptions("layout", ref layout, layoutManagers);
            ser.SerializeInt(ref FontSizeOffset, "FontSizeOffset", 0);
            // The color goes through a nullable. On load, a missing value leaves
            // valueColorOverride as it was.
            Color? value = null;
            if (ser.IsSaving())
            {
                value = valueColorOverride;
            }
            ser.SerializeColor(ref value, "DashboardValueColor");
            if (ser.IsLoading() && value.HasValue)
            {
                valueColorOverride = value.Value;
            }
        }

        /// <summary>
        /// Each onAdd handler appends one new widget of a single type through AddChild; they are
        /// wired by name in ExtraWidgetContextMenuItems.
        /// </summary>
        private void onAddRollWidget()
        {
            AddChild(new RollWidget());
        }

        private void onAddGaugeWidget()
        {
            AddChild(new GaugeWidget());
        }

        private void onAddBatteryWidget()
        {
            AddChild(new BatteryWidget());
        }

        private void onAddClockWidget()
        {
            AddChild(new ClockWidget());
        }

        private void OnAddCompassWidget()
        {
            AddChild(new CompassWidget());
        }

        private void onAddDepthWidget()
        {
            AddChild(new DepthWidget());
        }

        protected void onAddFreeTextWidget()
        {
            AddChild(new FreeTextDBWidget());
        }

        private void onAddScale()
        {
            AddChild(new ScaleBarWidget());
        }

        private void onAddPalette()
        {
            AddChild(new PaletteWidget());
        }

        /// <summary>
        /// Uses the same picker as s_onDashboard but adds the chosen series to this dashboard.
        /// </summary>
        void onAddItem()
        {
            var timereal = getItemsFromUser();
            if (timereal == null)
                return;
            addItems(timereal);
        }

        /// <summary>
        /// Restricts the picker to double and string series; callers treat a null result as
        /// cancelled.
        /// </summary>
        private protected static List<TimeSeriesKey> getItemsFromUser()
        {
            return GlobalSingleton.LiveDataHandler.SelectLiveDataTypes(new List<Type>() { typeof(double), typeof(string) }, null, null);
        }

        /// <summary>
        /// Only an empty dashboard is renamed: first to the shared DataName, then to the shared
        /// provider's label, so the provider label wins when both apply.
        /// </summary>
        internal void addItems(List<TimeSeriesKey> t)
        {
            if (t == null || !t.Any())
                return;
            var allNamesSame = this.allNamesSame(t);
            var allSameProvider = this.allSameProvider(t);
            var showsubtitle = t.Count > 1;
            if (m_Children.Count == 0)
            {
                if (allNamesSame)
                {
                    EModel.Name = t[0].DataName;
                }
                if (allSameProvider)
                {
                    EModel.Name = t[0].DataProvider.GetLabel();
                }
            }
            for (int i = 0; i < t.Count; i++)
            {
                // Keys whose provider is not an ENMSelectable are skipped. Types other than double
                // and string produce no widget.
                if ((t[i]?.DataProvider as ENMSelectable) == null)
                    continue;
                var key = t[i].DataName;
                Widget toAdd = null;
                if (t[i].DataType == typeof(double))
                {
                    toAdd = new DoubleTypeWidget(t[i].DataProvider as ENMSelectable, key);
                }
                if (t[i].DataType == typeof(string))
                {
                    toAdd = new TextTypeWidget(t[i].DataProvider as ENMSelectable, key);
                }
                if (toAdd != null)
                {
                    // Several keys with one shared name take their provider's label as the title;
                    // otherwise the title is the data name. Example: "Depth" from two sensors
                    // gives a dashboard named "Depth" and tiles named after each sensor.
                    if (allNamesSame && showsubtitle)
                        toAdd.EModel.Name = (t[i].DataProvider as ENMSelectable).GetLabel();
                    else
                        toAdd.EModel.Name = key;
                    AddChild(toAdd);
                }
            }
        }

        /// <summary>
        /// Compares each name with the first; the caller has already rejected an empty list.
        /// </summary>
        private bool allNamesSame(List<TimeSeriesKey> t)
        {
            string same = t[0].DataName;
            for (int i = 1; i < t.Count; i++)
            {
                if (same != t[i].DataName)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares each provider with the first one.
        /// </summary>
        private bool allSameProvider(List<TimeSeriesKey> t)
        {
            var same = t[0].DataProvider;
            for (int i = 1; i < t.Count; i++)
            {
                if (same != t[i].DataProvider)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Combines the base result with a dirty key over the layout hash, widget appearance, value
        /// color and logger state. The key also keeps animation frames coming, because
        /// updateRectangles sets _invalidate while tiles move. It always returns false; repainting
        /// is done here by invalidating the form.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            _invalidate |= base.OnTimer(ticks);
            _invalidate |= DirtyCheck.begin(this, "tghbde").add(layout.GetHash()).add(getAppearanceHash()).add(valueColorOverride.Name).add(isDebugLogger()).isDirty();
            if (_invalidate)
            {
                getForm().Invalidate();
                _invalidate = false;
            }
            return false;
        }

        /// <summary>
        /// Microoptimization, get the widgets hash representing their current state
        /// </summary>
        private int getAppearanceHash()
        {
            // The order-sensitive 397-multiply/xor combination also changes when widgets are only
            // reordered.
            int h = 0;
            foreach (Widget item in this.getSelectables<Widget>(true))
            {
                h = (h * 397) ^ item.getAppearanceHash();
            }
            return h;
        }

        /// <summary>
        /// Draw order matters: skin, layout update, font fitting, the static tiles, and finally the
        /// dragged tile so it sits on top. With no widgets it returns before drawing anything.
        /// </summary>
        internal void onPaint(GraphicsWrapper gw)
        {
            performanceLogger.PaintStart();

            var widgets = getSelectables<Widget>(true);
            if (widgets.Count == 0)
                return;
            var dp = DrawParameters.getSkin(gw, currentskin);
            // The form background follows the skin on every paint.
            form.BackColor = dp.backgroundColor;
            if (valueColorOverride != Color.Transparent && valueColorOverride.Name != "0")
            {
                dp.valueColor = gw.CreateBrush(valueColorOverride);
            }

            updateRectangles(widgets, dp.margin, dp.spacing);

            // Set the font to display value, from same "row" items should have same size, from different layout should be aligned top
            createFontsForCurrentLayout(gw, widgets, dp);

            for (int i = 0; i < widgets.Count; i++)
            {
                // The dragged tile is skipped here and drawn after the loop.
                if (i == from && validIndex(from))
                    continue;
                if (i < 0 || i >= current.Length)
                    continue;
                drawTile(gw, dp, widgets[i], current[i]);
            }
            if (validIndex(from))
            {
                // The dragged tile ignores the easing and follows the cursor offset from its
                // target position.
                current[from].TopLeft = original[from].TopLeft + (mousemovepos - mousedownpos);
                drawTile(gw, dp, widgets[from], current[from]);
            }

            // Resets clipping to the whole form so the logger overlay can draw anywhere.
            gw.DontDrawOutside(0, 0, form.Width, form.Height);
            performanceLogger.PaintEnd(gw, this);
        }

        /// <summary>
        /// A widget whose text is "-" gets a red background, and selection overrides that colour.
        /// Clipping is set to the rectangle inflated by half the margin for the fill, then to the
        /// rectangle itself before the widget paints.
        /// </summary>
        static void drawTile(GraphicsWrapper gw, DrawParameters dp, Widget w, ERectangle rect)
        {
            var innerRect = rect.inflate(dp.margin / 2.0);
            gw.DontDrawOutside(innerRect.Left, innerRect.Top, innerRect.Width, innerRect.Height);
            Color bc = w.asString() == "-" ? CoreColors.Red : dp.bgbrush.Color;
            if (GlobalSingleton.DataModel.isSelected(w))
                bc = dp.selectedbgbrush.Color;
            FillRect(gw, rect, bc);
            gw.DontDrawOutside(rect.Left, rect.Top, rect.Width, rect.Height);
            w.onPaint(gw, rect, dp);
        }

        /// <summary>
        /// The full form size; updateRectangles shrinks it by the skin margin.
        /// </summary>
        ERectangle getViewRect()
        {
            double w = getForm().Width;
            double h = getForm().Height;
            return new ERectangle(0, 0, w, h);
        }

        /// <summary>
        /// The layout is recomputed only when forced or when its dirty key changes: widget count,
        /// view size, margin, spacing or layout hash.
        /// </summary>
        private void updateRectangles(List<Widget> widgets, double margin, double spacing)
        {
            var tempWidgets = widgets;
            var viewrect = getViewRect();
            if (_forceLayout || DirtyCheck.begin(this, "wrwe").add(widgets.Count).add(viewrect.Width).add(viewrect.Height).add(margin).add(spacing).add(layout.GetHash()).isDirty())
            {
                _forceLayout = false;
                original = layout.SplitGrid(viewrect.inflate(-margin), tempWidgets, spacing);
                resetCurrent();
                // 200 is above any height the fitting loop produces, so the next font pass shrinks
                // from there to fit the new tiles.
                fonth = 200; // need to create fonts again next frame
            }

            var wn = original.ToList();
            var twn = tempWidgets.ToList();
            // Drag preview: the widget list is reordered and laid out, then the dragged widget's
            // rectangle is moved back to slot `from` so indices match the real widget order.
            // Example: from 0, to 2, widgets [A,B,C] give twn [B,C,A], wn [rB,rC,rA], then
            // [rA,rB,rC].
            if (validmove())
            {
                var wf = twn[from];
                twn.RemoveAt(from);
                twn.Insert(to, wf);

                wn = layout.SplitGrid(viewrect.inflate(-margin), twn, spacing).ToList();

                var rt = wn[to];
                wn.RemoveAt(to);
                wn.Insert(from, rt);
            }

            // Each edge eases toward its target; any movement sets _invalidate, so the timer keeps
            // repainting until every rectangle arrives.
            for (int i = 0; i < current.Length; i++)
            {
                _invalidate |= movetowards(ref current[i].Left, wn[i].Left);
                _invalidate |= movetowards(ref current[i].Top, wn[i].Top);
                _invalidate |= movetowards(ref current[i].Width, wn[i].Width);
                _invalidate |= movetowards(ref current[i].Height, wn[i].Height);
            }
        }

        /// <summary>
        /// fonth carries over from widget to widget and from frame to frame and only shrinks here,
        /// by 2% per try, until the widget accepts its target rectangle or fonth drops below 5.
        /// Going from 200 to below 5 takes about 183 tries. The name font is half the value font,
        /// and both get the same offset.
        /// </summary>
        private void createFontsForCurrentLayout(GraphicsWrapper gw, List<Widget> v, DrawParameters dp)
        {
            for (int i = 0; i < v.Count; i++)
            {
                var w = v[i];
                if (w == null)
                    continue;
                while (true)
                {
                    dp.namefont = gw.CreateFont(dp.font, 0.5 * fonth + FontSizeOffset);
                    dp.valuefont = gw.CreateFont(dp.font, 1.0 * fonth + FontSizeOffset);

                    if (i >= 0 && i < original.Length && w.isGoodFontSize(dp, original[i], gw))
                        break;
                    if (fonth < 5)
                        break;
                    fonth *= 0.98;
                }
            }
        }

        /// <summary>
        /// Rebuilds `current` from `original` and ends any drag.
        /// </summary>
        private void resetCurrent()
        {
            current = clone(original);
            from = -1;
            to = -1;
        }

        /// <summary>
        /// Requires two different indices, both inside the layout.
        /// </summary>
        private bool validmove()
        {
            if (from == to)
                return false;
            return validIndex(from) && validIndex(to);
        }

        /// <summary>
        /// Covers 20% of the remaining distance per call and snaps once within 0.1. Example: 0
        /// toward 100 gives 20, 36, 48.8, and so on. Returns false only when already there.
        /// </summary>
        private bool movetowards(ref double pos, double target)
        {
            if (pos == target)
                return false;
            double diff = (target - pos) * 0.2;
            double pos2 = pos + diff;
            if (Math.Abs(pos2 - target) < 0.1)
            {
                pos2 = target;
            }
            pos = pos2;
            return true;
        }

        private ERectangle[] clone(ERectangle[] a)
        {
            return original.Select(k => k.Clone()).ToArray();
        }

        /// <summary>
        /// Static drawing helpers for widgets; this overload reuses a brush, the next one creates a
        /// brush per call.
        /// </summary>
        public static void FillRect(GraphicsWrapper gw, ERectangle r, GraphicsWrapper.GraphicsBrush b)
        {
            gw.FillRectangle(b, r.Left, r.Top, r.Width, r.Height);
        }

        public static void FillRect(GraphicsWrapper gw, ERectangle r, Color c)
        {
            var brush = gw.CreateBrush(c);
            gw.FillRectangle(brush, r.Left, r.Top, r.Width, r.Height);
        }

        /// <summary>
        /// Passes the alignment codes to GraphicsWrapper.DrawString unchanged.
        /// </summary>
        public static void drawString(GraphicsWrapper gw, GraphicsWrapper.GraphicsFont font, GraphicsWrapper.GraphicsBrush brush,
            double x, double y, int xalign, int yalign, String text)
        {
            gw.DrawString(text, font, brush, x, y, xalign, yalign);
        }

        public static void DebugFillRect(GraphicsWrapper gw, ERectangle r)
        {
        }

        static Random random = new Random(123);

        /// <summary>
        /// Clears hasVisible after the base fills the flags, so the dashboard offers no visibility
        /// property.
        /// </summary>
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = false;
        }

        static Color nextbgcolor()
        {
            return Color.FromArgb(random.Next(0, 0xFFFFFF) & 0x1F1F1F | unchecked((int)0xFF000000));
        }
    }

    /// <summary>
    /// A 2-column by 1-row tile that draws the palette legend obtained from `pb`: optional header
    /// rows, one swatch per colour, and labels beside the swatches.
    /// </summary>
    class PaletteWidget : Widget
    {
        private PaletteLegendBridge pb = new PaletteLegendBridge();
        /// <summary>
        /// `ascending` reverses the swatch order and `source` adds a source-name row; `title` is
        /// always true here, so the title row is always reserved.
        /// </summary>
        private bool ascending, source;
        private bool title = true;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Style");
            dgc.addBool("Ascending", "ascending", "");
            dgc.addBool("Source", "source", "");
            dgc.addCategory("Host");
            dgc.addClass(pb);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeSerializable(pb, "Palette");
            ser.SerializeBool(ref ascending, "Ascending", false);
            ser.SerializeBool(ref source, "ShowSource", false);
        }

        public override int Columns
        {
            get { return 2; }
        }

        public override int Rows
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns a fixed string other than "-", so drawTile never gives this tile the red
        /// background.
        /// </summary>
        public override string asString()
        {
            return "X";
        }

        /// <summary>
        /// 0 without a legend; otherwise combines source name, title, both flags, labels and
        /// colours in order, so any change repaints.
        /// </summary>
        public override int getAppearanceHash()
        {
            var pl = pb.getPaletteLegend();
            if (pl == null)
                return 0;
            int hashbucket = 0;
            hashbucket = (hashbucket * 397) ^ pl.sourceName.GetHashCode();
            hashbucket = (hashbucket * 397) ^ pl.title.GetHashCode();
            hashbucket = (hashbucket * 397) ^ ascending.GetHashCode();
            hashbucket = (hashbucket * 397) ^ source.GetHashCode();
            if (pl?.labels != null)
            {
                foreach (var item in pl.labels)
                {
                    hashbucket = (hashbucket * 397) ^ item.GetHashCode();
                }
            }
            foreach (var item in pl?.getColors())
            {
                hashbucket = (hashbucket * 397) ^ item.GetHashCode();
            }
            return hashbucket;
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle rect, DrawParameters dp)
        {
            var pl = pb.getPaletteLegend();
            if (pl == null)
                return;
            var colors = pl.getColors();
            List<string> labels = pl.labels;

            // Text is drawn in a fixed 9-point font, and its cap height sets both the header row
            // height and the minimum gap between labels.
            rect = rect.inflate(-10);
            GraphicsWrapper.GraphicsFont lf = gw.CreateFont(dp.font, 9);
            double h = gw.getFontMetrics(lf).caph;
            double margin = 10;
            if (labels == null)
                labels = new List<string>();

            // Colours and labels are reversed together, so labels stay paired with their swatches.
            if (ascending)
            {
                colors = Enumerable.Reverse(colors).ToArray();
                labels.Reverse();
            }

            // Each header adds a text row of height h plus a 10-unit gap. Example: with both
            // headers on, the heights start [h,10,h,10], skipIndex 0, skipTitle 2, and skip 4.
            var height = new List<double>();
            int skipIndex = -1;
            int skipTitle = -1;
            int skip = 0;
            if (source)
            {
                skipIndex = height.Count;
                height.Add(h); //font height
                height.Add(margin); 
                skip += 2;
            }
            if (title)
            {
                skipTitle = height.Count;
                height.Add(h); //font height
                height.Add(margin);
                skip += 2;
            }

            height.AddRange(LayoutSplitter.buildSizeList(colors.Length));
            var rects = rect.SplitVertical(height.ToArray());

            var skipped = rects.Take(skip).ToList();
            // After the header slices are removed, rects[i] is the swatch for colors[i].
            rects = rects.Skip(skip).ToArray(); //start interesting part

            if (skipIndex >= 0)
                gw.DrawString(pl.sourceName, lf, dp.nameColor, skipped[skipIndex].CenterX, skipped[skipIndex].Top, 1, 0);

            if (skipTitle >= 0)
                gw.DrawString(pl.title, lf, dp.nameColor, skipped[skipTitle].CenterX, skipped[skipTitle].Top, 1, 0);

            var br = gw.CreateBrush(Color.White);
            for (int i = 0; i < colors.Length; i++)
            {
                // Forces full alpha, because the palette colours are combined with 0xFF000000
                // before use.
                br.Color = Color.FromArgb(colors[i] | unchecked((int)0xFF000000));
                var r = rects[i];
                gw.FillRectangle(br, r.Left, r.Top, r.Width, r.Height);
            }

            // A label is skipped when its swatch centre is less than h below the last labelled
            // one. Example: with h 8 and centres 5, 10, 15, 20, labels go at 5 and 15. One label
            // per swatch prints that label; one extra label prints "a - b" intervals; any other
            // count prints nothing.
            if (labels.Any()) //write text that make sense
            {
                var brush = gw.CreateBrush(Color.White);
                var lastsaw = 0;
                var middles = rects.Select(k => k.CenterY).ToList();
                var sb = new StringBuilder();

                for (int i = 0; i < middles.Count; i++)
                {
                    if (i > 0 && middles[i] - middles[lastsaw] < h)
                        continue;//too close, just skip
                    lastsaw = i;

                    sb.Clear();
                    if (labels.Count == middles.Count)
                        sb.Append(labels[i]);
                    if (labels.Count == middles.Count + 1) //interval with both up and down
                    {
                        sb.Append(labels[i]);
                        sb.Append(" - ");
                        sb.Append(labels[i + 1]);
                    }

                    if (sb.Length > 0)
                    {
                        var p = middles[i];
                        gw.DrawString(sb.ToString(), lf, brush, rect.CenterX, p, 1, 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Times each paint between PaintStart and PaintEnd, draws the frame count and time at the
    /// top-left corner, and in the test version also records the time as a "Draw time" live series.
    /// </summary>
    public class DefaultLogger : IPerformanceLogger
    {
        public void PaintStart()
        {
            t0 = HiPerfTimer.GetTime_ms();
        }

        public void PaintEnd(GraphicsWrapper gw, ILiveDataProvider provider)
        {
            // Rounded to whole milliseconds; framecnt counts PaintEnd calls since this logger was
            // created.
            int dt = (int)Math.Round(HiPerfTimer.GetTime_ms() - t0);
            GraphicsWrapper.GraphicsBrush brush = gw.CreateBrush(AlvetroGraphColors.Orange);
            string msg = "framecnt=" + framecnt + ", onpaint()=" + dt + "ms";
            gw.DrawString(msg, gw.CreateFont("Roboto", 7), brush, 0, 0);
            if (DataModel.IsTestVersion())
                GlobalSingleton.LiveDataHandler.AddData(provider, dt, "Draw time", "Performance", "ms");
            framecnt++;
        }

        int framecnt;
        double t0;
    }

    /// <summary>
    /// The default logger; both calls do nothing, so painting carries no timing cost.
    /// </summary>
    public class NothingLogger : IPerformanceLogger
    {
        public void PaintEnd(GraphicsWrapper gw, ILiveDataProvider provider)
        {
        }

        public void PaintStart()
        {
        }
    }
}
