/*
 * Turns an EContextMenuStrip into a WinForms ContextMenuStrip. Top-level entries become menu items
 * whose click writes the entry text to the crash log and then runs the entry's action. Nested
 * entries are built recursively by GetDropDownItems and run their action without logging. The
 * crash log parameter frame pushed at the start is popped before the method returns.
 */
using Alvetro.Utils;
using NaviModel.GUI.ContextMenu;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.GUI.GUIConverters
{
    public class ContextmenuConverter
    {
        public static ContextMenuStrip GetContextMenu(EContextMenuStrip menuStrip)
        {
            ECrashLog.sPushParameters().add(string.Join(" ", menuStrip.Items.Where(x => x != null).Select(x => { return string.Format("Item: {0} Text: {1}", x, x.Text); })));
            ContextMenuStrip output = new ContextMenuStrip();

            // Null entries in Items are skipped here and in the logging above.
            foreach (var item in menuStrip.Items.Where(x => x != null))
            {
                ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(item.Text, item.Image);
                toolStripMenuItem.DropDownItems.AddRange(GetDropDownItems(item));
                var currentItem = item;
                if (item.Click != null)
                {
                    toolStripMenuItem.Click += (s, e) =>
                    {
                        ECrashLog.sLogMessage(string.Format("[{0}]", currentItem.Text));

                        currentItem.Click();
                    };
                }
                output.Items.Add(toolStripMenuItem);
            };

            ECrashLog.sPopParameters();
            return output;
        }

        private static ToolStripItem[] GetDropDownItems(EContextMenuItem menuItem)
        {
            // The array is sized to the child count, so an entry without children gives an empty
            // array and the recursion stops there.
            ToolStripItem[] items = new ToolStripItem[menuItem.DropDownItems.Count];
            for (int i = 0; i < items.Length; i++)
            {
                EContextMenuItem item = menuItem.DropDownItems[i];
                ToolStripItem[] dropdown = GetDropDownItems(item);

                // Every child gets a click handler, and a child whose Click is null does nothing
                // when clicked.
                ToolStripMenuItem output = new ToolStripMenuItem(item.Text, item.Image, (s, e) => { item.Click?.Invoke(); });
                if (dropdown.Any()) output.DropDownItems.AddRange(dropdown);
                items[i] = output;
            }
            return items;
        }
    }
}
