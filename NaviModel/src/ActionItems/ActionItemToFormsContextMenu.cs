/*
 * Turns an ActionCollection tree into WinForms ToolStrip items. It walks the tree recursively: a
 * nested collection becomes a submenu when it has a visible child, an action item becomes a
 * clickable menu item, and a separator is added unless the last item already is one. Hidden
 * collections and items produce nothing.
 */
using Alvetro.Utils;
using System;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.ActionItems
{
    public static class ActionItemToFormsContextMenu
    {
        public static void AppendMenuItems(ToolStripItemCollection toolstrip, ActionCollection actions)
        {
            if (actions.IsVisible)
            {
                foreach (var ia in actions.Items)
                {
                    if (ia.IsVisible)
                    {
                        if (ia is ActionCollection acol)
                        {
                            // The visibility check looks only one level down. A submenu whose only
                            // visible children are empty collections or separators still appears,
                            // with no usable entries.
                            if (acol.Items.Any(x => x.IsVisible))
                            {
                                ToolStripMenuItem tsmi = new ToolStripMenuItem(acol.Name);
                                toolstrip.Add(tsmi);
                                AppendMenuItems(tsmi.DropDownItems, acol);
                            }
                        }
                        else if (ia is ActionItem ai)
                        {
                            AppendMenuItems(toolstrip, ai);
                        }
                        else if (ia is ActionSeparator amsi)
                        {
                            // An empty strip also gets a separator. Only a separator directly
                            // after another separator is skipped, so trailing separators remain.
                            if (toolstrip.Count <= 0 || toolstrip[toolstrip.Count - 1] as ToolStripSeparator == null)
                            {
                                toolstrip.Add(new ToolStripSeparator());
                            }
                        }
                    }
                }
            }
        }

        private static void AppendMenuItems(ToolStripItemCollection toolstrip, ActionItem ai)
        {
            if (!ai.IsVisible) return;

            var newItem = new ToolStripMenuItem(ai.Name);
            if (!ai.IsEnabled) newItem.Enabled = false;
            // A null IsChecked leaves the item unchecked.
            if (ai.IsChecked != null) newItem.Checked = ai.IsChecked.Value;

            if (ai.Icon != null)
                newItem.Image = EUtil.getIconImage(ai.Icon);
            if (ai.Shortcut != null)
                newItem.ShortcutKeyDisplayString = ai.Shortcut;

            // On click, the pre-click notification runs first, then the action, then the
            // tree-context callback. Any reordering changes what those callbacks see.
            newItem.Click += (sender, args) =>
            {
                DataModel.OnPreContextMenuClick(null, newItem);
                ai.OnClick();
                GlobalSingleton.DataModel.OnTreeContextPerformed();
            };
            newItem.Tag = "click_handled_externally";

            toolstrip.Add(newItem);
        }
    }
}
