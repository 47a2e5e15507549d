/*
 * Static entry point that hands toolbar, menu and context menu building to the specific
 * converters. It also turns shortcut keys into display text, looking a shortcut up by the item's
 * visible text in the global shortcut settings.
 */
using NaviModel.GUI.ContextMenu;
using NaviModel.GUI.Menu;
using System;
using System.Windows.Forms;

namespace NaviModel.GUI.GUIConverters
{
    public class Converter
    {
        internal static ToolStripItem GetSeparator()
        {
            return new ToolStripSeparator();
        }

        public static ToolStrip GetToolbar(EMenuContainer strip)
        {
            return ToolbarConverter.GetToolbar(strip);
        }

        public static ToolStripMenuItem GetMenu(EMenuContainer strip)
        {
            return MenuConverter.GetMenu(strip);
        }

        public static ContextMenuStrip GetContextMenu(EContextMenuStrip menuStrip)
        {
            return ContextmenuConverter.GetContextMenu(menuStrip);
        }

        public static string getShortcutString(string text)
        {
            // Linear scan where the first setting whose text matches exactly wins. No match gives
            // null.
            foreach (NaviModelOptions.ShortcutSettings.ShortcutItem si in GlobalSingleton.NaviModelOptions.GetShortcutSettings().ShortCuts)
                if (si.text == text)
                    return getShortcutString(si.keys);
            // default;
            return null;
        }

        public static string getShortcutString(Shortcut keys)
        {
            if (keys == Shortcut.None)
                return null;
            // Builds display text from the enum name, so Shortcut.CtrlShiftA becomes
            // "Ctrl+Shift+A" and Shortcut.F5 stays "F5".
            return 
                keys.ToString().Replace("Ctrl", "Ctrl+").Replace("Alt", "Alt+").Replace("Shift", "Shift+");
        }
    }
}
