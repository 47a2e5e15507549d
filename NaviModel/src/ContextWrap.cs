/*
 * Wraps a WinForms item collection behind ActionEater so callers can build a context menu for one
 * selectable object. Each item click first reports the selection and the clicked item to
 * DataModel, then runs the caller's action. Submenus are new wrappers over a menu item's drop-down
 * list that share the same selection.
 */
using System;
using System.Windows.Forms;
using SelroNor;

namespace NaviModel
{
    public class ContextWrap  : ActionEater
    {
        private ToolStripItemCollection items;
        private ENMSelectable sel;

        public ContextWrap(ENMSelectable sel, ToolStripItemCollection items)
        {
            this.items = items;
            this.sel = sel;
        }

        public ActionEater add(string text, Action action, bool enabled = true, bool ischecked = false, string shortcut = null)
        {
            var mnuSetAsMaster = additem(text);
            // The lambda captures the new item so that click can pass that exact item on to
            // DataModel.
            mnuSetAsMaster.Click += (a, b) => click(mnuSetAsMaster, action);
            mnuSetAsMaster.Enabled = enabled;
            mnuSetAsMaster.Checked = ischecked;
            mnuSetAsMaster.ShortcutKeyDisplayString = shortcut;
            return this;
        }

        /// <summary>
        /// Returns a wrapper over the new item's drop-down list, not this one, so later add calls
        /// on the result go into the submenu.
        /// </summary>
        public ActionEater addMenu(string text)
        {
           var sub = additem(text);
           return new ContextWrap(sel, sub.DropDownItems);
        }

        public void add(string text, Action<ActionEater> getItems)
        {
           // getItems fills the submenu through that wrapper.
           ActionEater submenu = addMenu(text);
           getItems(submenu);
        }

        public void addSeparator()
        { 
            if (items.Count == 0)
                return;

            //do not add separator if menu is empty
            items.Add(new ToolStripSeparator());
            
        }

        /// <summary>
        /// returns last item added
        /// </summary>
        private ToolStripMenuItem additem(string text)
        {
            ToolStripMenuItem res = (items.Add(text) as ToolStripMenuItem);
            res.Tag = "click_handled_externally";
            return res;
        }

        private void click(ToolStripMenuItem item, Action action)
        {
            DataModel.OnPreContextMenuClick(sel, item);
            action();
        }
       
    }
}
