/*
 * Plain data node for one context menu entry: its text, an optional image, an optional click
 * action and any nested child entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NaviModel.GUI.ContextMenu
{
    public class EContextMenuItem
    {
        public string Text { get; set; }

        public List<EContextMenuItem> DropDownItems { get; set; }

        public Action Click;

        public Image Image { get; set; }

        public EContextMenuItem(string text)
        {
            Text = text;
            DropDownItems = new List<EContextMenuItem>();
        }
    }
}
