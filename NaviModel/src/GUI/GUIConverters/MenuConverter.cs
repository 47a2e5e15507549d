/*
 * Builds WinForms menu items from an EMenuContainer tree. GetMenu creates the top item, sets
 * Enabled once from EnableFunc, fills its drop-down and refills it each time the container raises
 * UpdateItemsEvent. Nested containers go back through Converter.GetMenu, so every level gets its
 * own refresh subscription. Button items log the click, run the model action and update all views.
 * They also copy Enabled, Checked and Visible from the model whenever it raises onUpdateStatus.
 */
using SelroNor;
using NaviModel.GUI.Menu;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.GUI.GUIConverters
{
    public class MenuConverter
    {
        public static ToolStripMenuItem GetMenu(EMenuContainer toolStrip)
        {
            ToolStripMenuItem menustrip = new ToolStripMenuItem(toolStrip.Text)
            {
                Name = toolStrip.Name,
                Image = toolStrip.Image
            };
            if (toolStrip.EnableFunc != null)
            {
                // Evaluated only here, so later changes in what EnableFunc returns do not reach
                // this item.
                menustrip.Enabled = toolStrip.EnableFunc(null);
            }

            Populate(menustrip, toolStrip.GetItems());

            toolStrip.UpdateItemsEvent += () =>
            {
                Populate(menustrip, toolStrip.GetItems());
            };

            return menustrip;
        }

        private static void Populate(ToolStripMenuItem vMenustrip, IEnumerable<EMenuItem> items)
        {
            // The whole clear-and-rebuild is passed to GlobalSingleton.MF_Invoke as one delegate.
            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
            {
                vMenustrip.DropDownItems.Clear();

                foreach (EMenuItem item in items)
                {
                    ToolStripItem toolstripItem = GetMenuItem(item);
                    if (toolstripItem != null)
                        vMenustrip.DropDownItems.Add(toolstripItem);
                }
            }));
        }

        private static ToolStripItem GetMenuItem(EMenuItem item)
        {
            ToolStripItem output = null;
            // Types are tested in order and a later match overwrites an earlier one. EMenuSlider
            // has no case here, so sliders and unknown types give null, which Populate skips.
            if (item is EMenuButton) output = GetMenuButton(item as EMenuButton);
            if (item is EMenuSeparator) output = Converter.GetSeparator();
            if (item is EMenuContainer) output = GetDropdownMenu(item as EMenuContainer);
            return output;
        }

        private static ToolStripItem GetDropdownMenu(EMenuContainer container)
        {
            return Converter.GetMenu(container);
        }


        private static ToolStripMenuItem GetMenuButton(EMenuButton item)
        {
            ToolStripMenuItem output = new ToolStripMenuItem(item.Text)
            {
                Checked = item.Checked,
                Image = item.Image,
                ImageScaling = item.IconScaling ? ToolStripItemImageScaling.SizeToFit : ToolStripItemImageScaling.None
            };

            output.Click += (object sender, System.EventArgs args) =>
            {
                GlobalSingleton.MF.LogToolStripItemClick(sender as ToolStripItem);
                item.OnClickEvent(item.Parameters);
                GlobalSingleton.updateAllViews();
            };

            // Shortcut text is re-read on every paint, so edits to the shortcut settings show
            // without rebuilding the item.
            output.Paint += (object x, PaintEventArgs y) => { output.ShortcutKeyDisplayString = Converter.getShortcutString(output.Text); };

            item.onUpdateStatus += () =>
            {
                output.Enabled = item.Enabled;
                output.Checked = item.Checked;
                output.Visible = item.Visible;
            };

            return output;
        }
    }
}
