using System;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>Key combinations of commands and hotkeys, as WinForms key values.</summary>
    public enum Shortcuts
    {
        ALT = Keys.Alt, CONTROL = Keys.Control, SHIFT = Keys.Shift, CONTROL_SHIFT = Keys.Control | Keys.Shift,
        LEFT = Keys.Left, RIGHT = Keys.Right, C = Keys.C, E = Keys.E, X = Keys.X, NUM3 = Keys.D3, F1 = Keys.F1, F2 = Keys.F2,
        CTRL_1 = Keys.Control | Keys.D1, CTRL_2 = Keys.Control | Keys.D2, CTRL_3 = Keys.Control | Keys.D3, CTRL_4 = Keys.Control | Keys.D4,
        CONTROL_1 = CTRL_1, CONTROL_2 = CTRL_2, CONTROL_3 = CTRL_3, CONTROL_4 = CTRL_4,
        CTRL_B = Keys.Control | Keys.B, CTRL_C = Keys.Control | Keys.C, CTRL_G = Keys.Control | Keys.G, CTRL_K = Keys.Control | Keys.K,
        CTRL_L = Keys.Control | Keys.L, CTRL_O = Keys.Control | Keys.O, CTRL_P = Keys.Control | Keys.P,
        CONTROL_L = CTRL_L, CONTROL_O = CTRL_O, CONTROL_P = CTRL_P,
        CTRL_F1 = Keys.Control | Keys.F1, CTRL_F2 = Keys.Control | Keys.F2,
        CTRL_SHIFT_P = Keys.Control | Keys.Shift | Keys.P, CTRL_SHIFT_X = Keys.Control | Keys.Shift | Keys.X
    }

    /// <summary>The text a command shows on its button.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class CaptionAttribute : Attribute
    {
        public string Caption;
        public CaptionAttribute(string caption) { Caption = caption; }
    }

    /// <summary>The toolbar tab(s) a command's button sits on, e.g. "3D,PT3D" or "Profiles+S-CAN/S-LCB".</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class AlignmentAttribute : Attribute
    {
        public string Alignment;
        public AlignmentAttribute(string alignment = null) { Alignment = alignment; }
    }

    /// <summary>The group of buttons a command belongs to within its tab.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class GroupAttribute : Attribute
    {
        public string Group;
        public GroupAttribute(string group = null) { Group = group; }
    }

    /// <summary>The image (resource name) of a command's button.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class IconAttribute : Attribute
    {
        public string Icon;
        public IconAttribute(string icon) { Icon = icon; }
    }

    /// <summary>Shows a command as a large toolbar button with the given image.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class BigButtonAttribute : Attribute
    {
        public enum Type { Normal, New }

        public string Image;
        public Type ButtonType;
        public bool ShowInToolbar = true;
        public bool ShowInMenu = true;
        public string Caption;
        public string Alignment;
        public int TargetPriority;

        public BigButtonAttribute() { }

        public BigButtonAttribute(string image) { Image = image; }

        public BigButtonAttribute(string image, Type type) { Image = image; ButtonType = type; }

        public BigButtonAttribute(string image, bool showInToolbar, bool showInMenu, string alignment = null, string caption = null)
        {
            Image = image;
            ShowInToolbar = showInToolbar;
            ShowInMenu = showInMenu;
            Alignment = alignment;
            Caption = caption;
        }
    }

    /// <summary>A key that runs a command: the key text, optional name and description, the modifier and the key.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class HotkeyAttribute : Attribute
    {
        public string KeyText;
        public string Name;
        public string Description;
        public Shortcuts Modifier;
        public Shortcuts Key;
        public bool Toggle;

        public HotkeyAttribute(string keyText, Shortcuts modifier, Shortcuts key) : this(keyText, null, null, modifier, key) { }

        public HotkeyAttribute(string keyText, string name, string description, Shortcuts modifier, Shortcuts key, bool toggle = false)
        {
            KeyText = keyText;
            Name = name;
            Description = description;
            Modifier = modifier;
            Key = key;
            Toggle = toggle;
        }
    }

    /// <summary>Lists a command in the main window's menus: caption, tooltip, where it shows and its order.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class WindowsTargetAttribute : Attribute
    {
        public string Caption;
        public string Tooltip;
        public bool ShowInMenu;
        public bool ShowInToolbar;
        public int Order;
        public string image;
        /// <summary>The icon (resource name) shown for the command where a small image is used.</summary>
        public string Icon;
        public string alignment;
        public int TargetPriority;
        public Shortcuts Shortcut;
        public string PreCondition;
        /// <summary>False for a command that is listed (menu, toolbar) but does not open a window of its own.</summary>
        public bool IsWindowsTarget = true;

        public WindowsTargetAttribute() { }

        public WindowsTargetAttribute(string caption, string tooltip, bool showInMenu, bool showInToolbar, int order = 0)
        {
            Caption = caption;
            Tooltip = tooltip;
            ShowInMenu = showInMenu;
            ShowInToolbar = showInToolbar;
            Order = order;
        }
    }
}
