/*
 * Root holder for the top-level entries of a context menu, which ContextmenuConverter turns into a
 * WinForms ContextMenuStrip.
 */
using System.Collections.Generic;

namespace NaviModel.GUI.ContextMenu
{
    public class EContextMenuStrip
    {
        public List<EContextMenuItem> Items { get; set; }

        public EContextMenuStrip()
        {
            Items = new List<EContextMenuItem>();
        }
    }
}
