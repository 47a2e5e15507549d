/*
 * Builds, places and saves the application's toolbars inside a WinForms ToolStripContainer. Each
 * toolbar is modeled as an EMenuContainer whose Panel ("T", "B", "L" or "R"), Row, Order and
 * Visible values decide where it goes; addToolstripsToPanel turns those values into joins on a
 * ToolStripPanel. Saving reads the ClickOnceHackToolStrip controls actually on screen and writes
 * one XML file with a row string per panel. loadlayout reads such a file back into the containers,
 * and those values take effect only once LayoutToolStrips rebuilds the panels from them.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using NaviModel.GUI.GUIConverters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace NaviModel
{
    class ToolbarTools
    {
        /// <summary>
        /// Registers a new toolbar and appends it to the top panel. Row and Order come from the Tag
        /// containers of the strips already in the top panel. Every tagged strip is then removed
        /// and all of them, plus the new one, are rejoined so the panel rebuilds its rows from
        /// stored Row/Order. The context menu is rebuilt so the new toolbar gets a visibility item.
        /// </summary>
        public static void addToolbar(GUI.Menu.EMenuContainer toolbar, List<GUI.Menu.EMenuContainer> m_vEToolStrips, ToolStripContainer m_ToolStripContainer, Action saveAsdefault, Action saveInSource)
        {
            ToolStrip realToolbar = GUI.GUIConverters.Converter.GetToolbar(toolbar);
            m_vEToolStrips.Add(toolbar);


            m_ToolStripContainer.SuspendLayout();
            List<ToolStrip> toolStrips = m_ToolStripContainer.TopToolStripPanel.Controls.OfType<ToolStrip>().Where(x => x.Tag is GUI.Menu.EMenuContainer).ToList();
            IEnumerable<GUI.Menu.EMenuContainer> menus = toolStrips.Select(x => x.Tag).OfType<GUI.Menu.EMenuContainer>();

            // With no tagged top-panel toolbar the new one goes in row 0, order 0; otherwise the new
            // toolbar always goes in the highest row already used, not in a new row.
            int firstFreeRow = menus.Select(x => x.Row).DefaultIfEmpty(0).Max();
            // Example: if the highest used row is 1 and its strips have orders 0, 1 and 2, the
            // maximum is 2 and the new toolbar gets order 3; with no strips in that row the
            // default -1 gives order 0.
            int firstFreeColumn = menus.Where(x => x.Row == firstFreeRow).Select(x => x.Order).DefaultIfEmpty(-1).Max();
            toolbar.Row = firstFreeRow;
            toolbar.Order = firstFreeColumn + 1;
            toolbar.Panel = "T";

            foreach (ToolStrip ts in toolStrips)
            {
                m_ToolStripContainer.TopToolStripPanel.Controls.Remove(ts);
            }
            toolStrips.Add(realToolbar);
            addToolstripsToPanel(toolStrips, m_ToolStripContainer.TopToolStripPanel);

            m_ToolStripContainer.TopToolStripPanel.ContextMenuStrip = CreateToolStripContextMenu(m_vEToolStrips, saveAsdefault, saveInSource);

            m_ToolStripContainer.ResumeLayout(true);

        }

        /// <summary>
        /// Records the layout file's path relative to the project under the given tag, so the
        /// project file points at its layout, then writes the layout to the absolute path.
        /// </summary>
        public static void onSaveToolbarLayoutInProject(ToolStripContainer m_ToolStripContainer, ESerializer ser, string toolbarProjectFileTag)
        {
            string fn = toolbarlayoutfn_project(out string rel);
            ser.SerializeString(ref rel, toolbarProjectFileTag);
            saveToolbarLayout(fn, m_ToolStripContainer);
        }
        public static void onSaveToolbarLayoutAsDefault(ToolStripContainer m_ToolStripContainer)
        {
            saveToolbarLayout(toolbarlayoutfn_default(), m_ToolStripContainer);
        }
        public static void onSaveToolbarLayoutInSource(ToolStripContainer m_ToolStripContainer)
        {
            saveToolbarLayout(toolbarlayoutfn_source(), m_ToolStripContainer);
        }

        /// <summary>
        /// Writes a "toolbars" root with one child per panel whose text is that panel's row string;
        /// XDocument.Save replaces any existing file at fn.
        /// </summary>
        static void saveToolbarLayout(string fn, ToolStripContainer container)
        {
            XElement topElem = new XElement("top", getPanelSaveString(container.TopToolStripPanel, true));
            XElement bottomElem = new XElement("bottom", getPanelSaveString(container.BottomToolStripPanel, true));
            XElement leftElem = new XElement("left", getPanelSaveString(container.LeftToolStripPanel, false));
            XElement rightElem = new XElement("right", getPanelSaveString(container.RightToolStripPanel, false));
            XDocument doc = new XDocument(
                new XElement("toolbars",
                    topElem,
                    bottomElem,
                    leftElem,
                    rightElem));
            doc.Save(fn);
        }

        /// <summary>
        /// Encodes a panel as rows separated by ";" with the strip names in each row separated by
        /// ",". Horizontal panels group strips by their Top pixel position and order each group by
        /// Left; vertical panels swap the axes, so each "row" is a column. Only
        /// ClickOnceHackToolStrip controls are written. Example: "A" at Left 0 and hidden "B" at
        /// Left 80 (both at Top 0), plus "C" at Top 25, give "A,!B;C".
        /// </summary>
        static string getPanelSaveString(ToolStripPanel panel, bool leftToRight)
        {
            List<string> rows = new List<string>();

            List<ClickOnceHackToolStrip> tsi = panel.Controls.OfType<ClickOnceHackToolStrip>().ToList();
            if (leftToRight)
            {
                foreach (IGrouping<int, ClickOnceHackToolStrip> row in
                    tsi.GroupBy(x => x.Top).OrderBy(x => x.Key).ToList()
                )
                {
                    List<string> rowCols = getNames(row.OrderBy(x => x.Left).ToList());
                    string rowString = string.Join(",", rowCols);
                    rows.Add(rowString);
                }
            }
            else
            {
                foreach (IGrouping<int, ClickOnceHackToolStrip> row in
                    tsi.GroupBy(x => x.Left).OrderBy(x => x.Key).ToList()
                )
                {
                    List<string> rowCols = getNames(row.OrderBy(x => x.Top).ToList());
                    string rowString = string.Join(",", rowCols);
                    rows.Add(rowString);
                }
            }
            
            string s = string.Join(";", rows);

            return s;
        }

        /// <summary>
        /// Hidden strips get a "!" prefix, which UpdateToolstrip looks for when the layout is read
        /// back.
        /// </summary>
        static List<string> getNames(List<ClickOnceHackToolStrip> strips)
        {
            List<string> l = new List<string>();
            foreach (ClickOnceHackToolStrip ts in strips)
            {
                string n = ts.Name;
                if (!ts.Visible)
                {
                    n = "!" + n;
                }
                l.Add(n);
            }
            return l;
        }

        static string toolbarlayoutfn_project(out string relPath)
        {
            return GlobalSingleton.DataModel.ProjectStyle.GetToolbarLayoutFilePath(out relPath);
        }

        static string toolbarlayoutfn_default()
        {
            return Path.Combine(EUtil.GetProgramDataFolder(), "ToolbarLayout.xml");
        }

        static string toolbarlayoutfn_workspace()
        {
            return Path.Combine(GlobalSingleton.CurrentWorkspace.Folder.FullName, "ToolbarLayout.xml");
        }
        static string toolbarlayoutfn_source()
        {
            // The file goes into ProgramData\Workspace\<current workspace name> below the parent
            // source folder returned by Geometry.getParentSourceCodeFolder.
            string fn = Path.Combine(Geometry.getParentSourceCodeFolder("RenriNix") + @"\ProgramData\Workspace\" + GlobalSingleton.CurrentWorkspace.Name, "ToolbarLayout.xml");
            return fn;
        }

        /// <summary>
        /// Drops the container from the model list and removes its ToolStrip from whichever of the
        /// four panels holds it.
        /// </summary>
        public static void removeToolbar(GUI.Menu.EMenuContainer toolbar, List<GUI.Menu.EMenuContainer> m_vEToolStrips, ToolStripContainer m_ToolStripContainer)
        {
            m_vEToolStrips.Remove(toolbar);

            // layout menu strips
            m_ToolStripContainer.SuspendLayout();
            RemoveToolbarFromPanel(toolbar, m_ToolStripContainer.TopToolStripPanel);
            RemoveToolbarFromPanel(toolbar, m_ToolStripContainer.BottomToolStripPanel);
            RemoveToolbarFromPanel(toolbar, m_ToolStripContainer.LeftToolStripPanel);
            RemoveToolbarFromPanel(toolbar, m_ToolStripContainer.RightToolStripPanel);
            m_ToolStripContainer.ResumeLayout(true);
        }

        /// <summary>
        /// Full rebuild: all four panels are emptied, the top panel gets its renderer and a fresh
        /// context menu, and every container is converted and joined into the panel named by its
        /// Panel value. A container whose Panel is none of "T", "B", "L" or "R" is placed nowhere.
        /// </summary>
        public static void LayoutToolStrips(ToolStripContainer m_ToolStripContainer, List<GUI.Menu.EMenuContainer> m_vEToolStrips, Action saveDefault, Action saveWorkspace)
        {
            m_ToolStripContainer.SuspendLayout();
            m_ToolStripContainer.TopToolStripPanel.Controls.Clear();
            m_ToolStripContainer.LeftToolStripPanel.Controls.Clear();
            m_ToolStripContainer.BottomToolStripPanel.Controls.Clear();
            m_ToolStripContainer.RightToolStripPanel.Controls.Clear();

            m_ToolStripContainer.TopToolStripPanel.Renderer = new ToolbarLogoRenderer();

            m_ToolStripContainer.TopToolStripPanel.ContextMenuStrip = CreateToolStripContextMenu(m_vEToolStrips, saveDefault, saveWorkspace);

            LayoutToolStripsInPanels(m_vEToolStrips, m_ToolStripContainer);
            m_ToolStripContainer.ResumeLayout(true);
        }

        public static void addToolstripsToPanel(IEnumerable<ToolStrip> toolStrips, ToolStripPanel panel)
        {
            List<ToolStrip> addedInvisible = new List<ToolStrip>();
            // Rows are joined in ascending Row order; a strip with no container Tag falls under a
            // null key, which sorts first and is treated as row 0.
            IEnumerable<IGrouping<int?, ToolStrip>> grp = toolStrips.GroupBy(x => ((GUI.Menu.EMenuContainer)x.Tag)?.Row).OrderBy(x => x.Key);
            foreach (IGrouping<int?, ToolStrip> ts in grp)
            {
                var row = ts.Key
.GetValueOrDefault();

                // Within a row, strips are joined from the highest Order down. Because of the
                // Reverse before the stable descending sort, strips with equal Order are joined in
                // the opposite of their incoming order.
                var sub = ts.Reverse().OrderByDescending(x => ((GUI.Menu.EMenuContainer)x.Tag)?.Order);

                foreach (ToolStrip cts in sub)
                {
                    // Hidden strips are made visible while they are joined so the panel gives them
                    // a slot in the row. They are hidden again only after every row has been
                    // joined.
                    bool loadInvis = cts.Visible;
                    cts.Visible = true;
                    panel.Join(cts, row);
                    if (!loadInvis)
                    {
                        addedInvisible.Add(cts);
                    }
                }
            }
            addedInvisible.ForEach(x => x.Visible = false);
        }

        /// <summary>
        /// Builds the panel's right-click menu: one checkable item per container, a separator, then
        /// a "Save as default" command. Each item's Tag is its container, and the Opened handler
        /// uses it to refresh check marks from the current Visible values.
        /// </summary>
        static ContextMenuStrip CreateToolStripContextMenu(List<GUI.Menu.EMenuContainer> m_vEToolStrips, Action saveLayoutAsDefault, Action saveLayoutInSource)
        {
            ContextMenuStrip toolStripMenu = new ContextMenuStrip();
            foreach (var strip in m_vEToolStrips)
            {
                // Clicking flips the container's Visible and the item's check mark, then redraws
                // all views; the item text is passed through WorkspaceXML.GetStringFromXml.
                toolStripMenu.Items.Add(NaviModel.Workspace.WorkspaceXML.GetStringFromXml(strip.Text), null, (s, e) => {
                    strip.Visible = !strip.Visible;

                    ToolStripMenuItem menuItem = s as ToolStripMenuItem;
                    if (menuItem != null)
                    {
                        menuItem.Checked = !menuItem.Checked;
                    }

                    GlobalSingleton.updateAllViews();
                }).Tag = strip;
            }
            // Cancelling closes caused by item clicks keeps the menu open, so several toolbars can
            // be toggled in one visit.
            toolStripMenu.Closing += (sender, args) => {
                if (args.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
                {
                    args.Cancel = true;
                }
            };
            toolStripMenu.Items.Add(new ToolStripSeparator());

            toolStripMenu.Items.Add("Save as default", null, (sender, args) => {
                saveLayoutAsDefault();
                // The explicit Close is needed because the Closing handler cancels item-click
                // closes; a Close call has a different CloseReason and is not cancelled.
                toolStripMenu.Close();
            });

            toolStripMenu.Opened += (sender, args) => {
                // OfType skips the separator. Tags of type ToolStrip, EMenuContainer or EDockForm
                // set Checked from their Visible; any other tag leaves the item unchanged.
                foreach (ToolStripMenuItem item in toolStripMenu.Items.OfType<ToolStripMenuItem>())
                {
                    if (item.Tag != null)
                    {
                        if (item.Tag is ToolStrip)
                        {
                            ToolStrip type = (ToolStrip)item.Tag;
                            item.Checked = type.Visible;
                        }
                        if (item.Tag is GUI.Menu.EMenuContainer)
                        {
                            GUI.Menu.EMenuContainer type = item.Tag as GUI.Menu.EMenuContainer;
                            item.Checked = type.Visible;
                        }
                        if (item.Tag is EDockForm)
                        {
                            EDockForm type = (EDockForm)item.Tag;
                            item.Checked = type.Visible;
                        }
                    }
                }
            };
            return toolStripMenu;
        }

        /// <summary>
        /// Finds the layout file for the project the serializer reads, or returns null when the
        /// project has no style or no candidate exists. Candidates are tried in this order: the
        /// relative path stored in the project under the style's tag, resolved against the project
        /// path; then the style's default project layout path; then ToolbarLayout.xml in the
        /// workspace folder.
        /// </summary>
        private static string getToolbarLayoutFile(ESerializer ser)
        {
            var style = ProjectStyles.ProjectStyle.fromExistingPath(ser.m_sFile);

            if (style != null)
            {
                string tlfile = null;
                
                //check if in project that file is stated. if not it is considered to be an old project then
                string rel = "";
                ser.SerializeString(ref rel, style.GetToolbarLayoutProjectFileTag(), "");
                tlfile = PathTool.getAbsolutePath(DataModel.getProjectPath(), rel);
                if (File.Exists(tlfile))
                {
                    return tlfile;
                }

                //neither in project file...then use the default project file val
                tlfile = toolbarlayoutfn_project(out rel);
                if (File.Exists(tlfile))
                {
                    return tlfile;
                }

                tlfile = toolbarlayoutfn_workspace();
                if (File.Exists(tlfile))
                {
                    return tlfile;
                }
            }

            return null;
        }

        private static void LayoutToolStripsInPanels(List<GUI.Menu.EMenuContainer> m_vEToolStrips, ToolStripContainer m_ToolStripContainer)
        {
            List<ToolStrip> tsstrips = m_vEToolStrips.Select(GUI.GUIConverters.Converter.GetToolbar).ToList();
            List<ToolStrip> toptoolbars = tsstrips.Where(x => ((GUI.Menu.EMenuContainer)x.Tag)?.Panel == "T").ToList();
            List<ToolStrip> bottomtoolbars = tsstrips.Where(x => ((GUI.Menu.EMenuContainer)x.Tag)?.Panel == "B").ToList();
            List<ToolStrip> lefttoolbars = tsstrips.Where(x => ((GUI.Menu.EMenuContainer)x.Tag)?.Panel == "L").ToList();
            List<ToolStrip> righttoolbars = tsstrips.Where(x => ((GUI.Menu.EMenuContainer)x.Tag)?.Panel == "R").ToList();
            addToolstripsToPanel(toptoolbars, m_ToolStripContainer.TopToolStripPanel);
            addToolstripsToPanel(bottomtoolbars, m_ToolStripContainer.BottomToolStripPanel);
            addToolstripsToPanel(lefttoolbars, m_ToolStripContainer.LeftToolStripPanel);
            addToolstripsToPanel(righttoolbars, m_ToolStripContainer.RightToolStripPanel);
        }

        private static void RemoveToolbarFromPanel(GUI.Menu.EMenuContainer toolbar, ToolStripPanel panel)
        {
            // Matching is by reference equality between the strip's Tag and the container.
            foreach (ToolStrip tsp in panel.Controls.OfType<ToolStrip>().Where(x => x.Tag == toolbar))
            {
                panel.Controls.Remove(tsp);
            }
        }

        //Load the layout from file and set rows, cols and visus
        public static void loadlayout(List<GUI.Menu.EMenuContainer> m_vEMenuStrips)
        {

            // Every container is first reset to the top panel, visible, row 0. These defaults stay
            // in effect when there is no layout file or it cannot be parsed. Order is not reset
            // here.
            foreach (var menu in m_vEMenuStrips)
            {
                menu.Panel = "T";
                menu.Visible = true;
                menu.Row = 0;
            }

            string filename = getToolbarLayoutFile(new ESerializer(GlobalSingleton.DataModel._ProjectFilePath));
            // File.Exists returns false for a null path, which covers getToolbarLayoutFile finding
            // nothing.
            if (!File.Exists(filename))
            {
                return;
            }

            XDocument doc;
            try
            {
                doc = XDocument.Load(filename);
            }
            catch (Exception)
            {
                return;
            }
            
            // A missing panel element reads as an empty string.
            var top = doc.Root.getElement("top")?.Value ?? "";
            var bottom = doc.Root.getElement("bottom")?.Value ?? "";
            var left = doc.Root.getElement("left")?.Value ?? "";
            var right = doc.Root.getElement("right")?.Value ?? "";

            foreach (var menu in m_vEMenuStrips)
            {
                // The panel is chosen by a substring test of the container's name against each
                // whole panel string. Later tests override earlier ones, so precedence is right,
                // left, bottom, top. A name found in no panel keeps "T" and is looked up in the
                // top string.
                var related = top;
                if (top.Contains(menu.Name))
                {
                    menu.Panel = "T";
                    related = top;
                }
                if (bottom.Contains(menu.Name))
                {
                    menu.Panel = "B";
                    related = bottom;
                }
                if (left.Contains(menu.Name))
                {
                    menu.Panel = "L";
                    related = left;
                }
                if (right.Contains(menu.Name))
                {
                    menu.Panel = "R";
                    related = right;
                }
                UpdateToolstrip(menu, related);
            }
        }

        /// <summary>
        /// Sets Row, Order and Visible from one panel string. Row is the index of the first ";"
        /// line containing the name, or 0 if none does. Order is the name's exact index in that
        /// line's "," list, either plain (visible) or with a "!" prefix (hidden). Example: in
        /// "A,!B;C,D", D gets Row 1, Order 1, visible; B gets Row 0, Order 1, hidden.
        /// </summary>
        static void UpdateToolstrip(GUI.Menu.EMenuContainer toolStrip, string layout)
        {
            int rowIndex = 0;

            // -1 means not yet found, so step a) always runs.
            int toolIndexInLayout = -1;
            bool visible = true;

            //first find the row line of the layout with this toolstrip in it
            string[] lines = layout.Split(';');
            for (int rl = 0; rl < lines.Length; rl++)
            {
                if (lines[rl].Contains(toolStrip.Name))
                {
                    rowIndex = rl;
                    break;
                }
            }

            //the current layout row with the text "tool1, tool2"
            var toollist = lines[rowIndex].Split(',').ToList();

            //a) the order where visible == true
            if (toolIndexInLayout == -1)
            {
                toolIndexInLayout = toollist.IndexOf(toolStrip.Name);
                if (toolIndexInLayout >= 0)
                {
                    visible = true; 
                }
            }
            //b) the order where visible == false, always has !
            if (toolIndexInLayout == -1)
            {
                toolIndexInLayout = toollist.IndexOf("!"+toolStrip.Name);
                if (toolIndexInLayout >= 0)
                {
                    visible = false;
                }
            }
            //c) we cannot find it in the layout at all. This could happen if we just added a new toolstrip, but then its new > 100 and
            //will fallback to the default layout. 
            if (toolIndexInLayout == -1)
            {
                // An empty layout string splits into one empty entry, so such a toolbar ends in
                // row 0 with Order 100 and stays visible.
                toolIndexInLayout = 100;
            }

            toolStrip.Row = rowIndex;
            toolStrip.Order = toolIndexInLayout;
            toolStrip.Visible = visible;
        }
    }
}
