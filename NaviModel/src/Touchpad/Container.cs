/*
 * Base for touchpad widgets that hold other widgets. It provides the context menu and keyboard
 * actions to paste, export, repair, ungroup and add children. Pasting reads a clipboard text of
 * the form "CUT|guid|data" or "COPY|data", where data is a serialized widget; for a cut, the
 * widget found by the GUID is deleted after the paste. New property widgets are built by
 * `createTouchWidget`, which maps a property type name to the matching widget class. Containers
 * cannot be moved outside their parent's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.Touchpad
{
    class Container : TouchWidget
    {
        public Container()
        {
        }

        /// <summary>
        /// One of the container's widgets was picked; containers that arrange by selection react.
        /// </summary>
        public virtual void onChildSelected(TouchWidget w) { }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            ActionEater ae = new ContextWrap(this, items);
            // Paste is enabled only when the clipboard text starts with one of the two prefixes
            // that `onPaste` understands.
            ae.add("Paste", onPaste, clipboardCanPaste(), false, "Ctrl+V");
            ae.addSeparator();
            ae.add("Export panel...", onExportPanel, true, false, null);
            ae.add("Repair references", () => TouchpadRepair.onRepair(this), true, false, null);
            ae.addSeparator();
            // A container directly under the view node has no enclosing container to ungroup into,
            // so the item is left out there.
            if (!(m_Parent is TouchpadViewNode))
                ae.add("Ungroup", onUngroup, true, false, null);
            ae.add("Add", new Action<ActionEater>(getAddItems));
        }

        private void onExportPanel()
        {
            string path = NaviModel.UI.GUI.saveFileDialog(this, ".tpp", "Export panel");
            if (path == null)
                return;
            if (ESerializer.Save(path, this, true))
            {
                EUtil.showFileReadyMessage(path, "Panel exported", true, false);
                return;
            }
            EMessageBox.ShowError(path, "Failed to export panel");
        }

        /// <summary>
        /// The children are collected first and then detached, so the child list is not changed
        /// while it is enumerated. Each child is inserted before this container in the parent,
        /// which keeps the original order, and the now empty container is removed last.
        /// </summary>
        private void onUngroup()
        {
            List<TouchWidget> children = this.GetChildren<TouchWidget>();
            foreach (TouchWidget child in children)
                RemoveChild(child, ESelectable.RemoveEvents.All);
            foreach (TouchWidget child in children)
                m_Parent.InsertChildBefore(this, child);
            m_Parent.RemoveChild(this, ESelectable.RemoveEvents.All);
        }

        private void getAddItems(ActionEater m)
        {
            m.add("Widgets...", onAddWidgets, true, false, null);
            m.add("Container(s)", onAddContainers, true, false, null);
            m.addSeparator();
            m.add("Spacing", () => AddChild(new SpaceWidget()), true, false, null);
            m.add("Browser", () => AddChild(new BrowserWidget()), true, false, null);
            m.add("Label", () => AddChild(new LabelWidget()), true, false, null);
            m.add("Sensor Availability", () => AddChild(new SensorAvailabilityWidget()), true, false, null);
            m.add("Log widget", () => AddChild(new LogWidget()), true, false, null);
        }

        /// <summary>
        /// Each comma-separated name becomes one `UltimateContainer` with surrounding spaces
        /// trimmed. "A, B" gives containers "A" and "B"; an empty string gives one container with
        /// an empty name. Containers added to an `OntopMenu` are also given `initroot`.
        /// </summary>
        private void onAddContainers()
        {
            string names = EUtil.GetUserString("Comma separated list of names", "Add containers", "Container", null);
            if (names == null)
                return;
            foreach (string name in names.Split(','))
            {
                UltimateContainer uc = new UltimateContainer();
                uc.EModel.Name = name.Trim();
                if (this is OntopMenu)
                    uc.initroot();
                AddChild(uc);
            }
        }

        private void onPaste()
        {
            string text = Clipboard.GetText();
            // A cut needs exactly three parts: the GUID of the source widget and its serialized
            // form. The paste happens only when both the loaded widget and the source are found;
            // the source is then deleted, which completes the move.
            if (text.StartsWith("CUT|"))
            {
                string[] parts = text.Split('|');
                if (parts.Length == 3)
                {
                    string guid = parts[1];
                    TouchWidget w = ESerializer.Load(parts[2], GlobalSingleton.DataModel) as TouchWidget;
                    var source = GlobalSingleton.DataModel.GetSelectableByGUID(guid);
                    if (w != null && source != null)
                    {
                        AddChild(w);
                        source.Delete();
                    }
                }
            }
            // A copy needs exactly two parts. Serialized data that contains '|' splits into more
            // parts and is not pasted.
            if (text.StartsWith("COPY|"))
            {
                string[] parts = text.Split('|');
                if (parts.Length == 2)
                {
                    TouchWidget w = ESerializer.Load(parts[1], GlobalSingleton.DataModel) as TouchWidget;
                    if (w != null)
                        AddChild(w);
                }
            }
        }

        private bool clipboardCanPaste()
        {
            string text = Clipboard.GetText();
            if (text == null)
                return false;
            bool cut = text.StartsWith("CUT|");
            bool copy = text.StartsWith("COPY|");
            return cut | copy;
        }

        private void onAddWidgets()
        {
            // All seven offered types have a case in `createTouchWidget`. A cancelled dialog
            // returns null and adds nothing.
            List<ProjectPropertyInfo> props = PropertyManager.getProjectPropertiesFromUser(new string[] { "Bool", "Button", "Enum", "Numeric", "TextCommand", "State", "String" });
            if (props == null)
                return;
            foreach (ProjectPropertyInfo prop in props)
            {
                TouchWidget w = createTouchWidget(prop);
                AddChild(w);
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        public override ENMSelectable.moveToOptions ableToMoveTo()
        {
            return ENMSelectable.moveToOptions.withinMyParentType;
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            // Returning true marks Ctrl+V as handled, so the base class does not also process it.
            if (e.Control && e.KeyCode == Keys.V)
            {
                onPaste();
                return true;
            }
            return base.OnKeyDown(e);
        }

        /// <summary>
        /// Reuses the first `UltimateContainer` whose name equals the property's group; otherwise a
        /// new one with that name is created and added.
        /// </summary>
        private Container getContainer(string propid)
        {
            string group = getGroup(propid);
            UltimateContainer uc = getSelectables<UltimateContainer>().Where(k => k.EModel.Name == group).FirstOrDefault();
            if (uc != null)
                return uc;
            uc = new UltimateContainer();
            uc.EModel.Name = group;
            AddChild(uc);
            return uc;
        }

        /// <summary>
        /// The group is the second-to-last backslash segment: "Nav\\Pumps\\Pump1" gives "Pumps". An
        /// id without a backslash goes to "General".
        /// </summary>
        private string getGroup(string s)
        {
            string[] parts = s.Split('\\');
            if (parts.Length < 2)
                return "General";
            return parts[parts.Length - 2];
        }

        /// <summary>
        /// Returns null for any type name not listed here, so callers must handle that.
        /// </summary>
        public static TouchWidget createTouchWidget(ProjectPropertyInfo prop)
        {
            TouchWidget w = null;
            if (prop.type == "Bool")
                w = new BoolWidget() { id = prop.id };
            else if (prop.type == "Button")
                w = new ButtonWidget() { id = prop.id };
            else if (prop.type == "Enum")
                w = new EnumWidget() { id = prop.id };
            else if (prop.type == "Numeric")
                w = new NumericTouchWidget() { id = prop.id };
            else if (prop.type == "TextCommand")
                w = new TextCommandWidget() { id = prop.id };
            else if (prop.type == "State")
            {
                StateWidget sw = new StateWidget();
                sw.id = prop.id;
                w = sw;
                IProjectState ps = PropertyManager.getProperty(prop.id) as IProjectState;
                // The comparison ignores case: a state whose type is "Graph" or "graph" gets the
                // graph design.
                if (ps != null && ps.getType().ToLower() == "graph")
                    sw.setDesign_graph();
            }
            else if (prop.type == "String")
                w = new StringWidget() { id = prop.id };
            // The new widget is labelled with the property's name.
            if (w != null)
                w.EModel.Name = prop.name;
            return w;
        }
    }
}
