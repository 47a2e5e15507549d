using System;

namespace NaviModel
{
    // The attributes the command methods of DataModel carry (DataModel.MenuActions.cs) beside SelroNor's
    // Caption/WindowsTarget/...: they only hold their values. No file of the program reads them
    // (the command framework that would turn them into menus, tool strips, job-runner entries and
    // start-up calls is not in the sources), so none of them gates or runs anything by itself;
    // the licence checks stay where the methods make them (DataModel.CheckProgramFeature).

    /// <summary>The kinds of job a command may be limited to (MinIntJob).</summary>
    public enum eJobType
    {
        DREDGING,
        NAVISCAN
    }

    /// <summary>Program versions, oldest first; MinLevel names the first one a command is offered in.</summary>
    public enum LegacyMigration
    {
        I2_0_1,
        I2_1_1,
        I2_3_0,
        I3_0_0,
        I3_0_1,
        I3_0_1_3,
        I3_1_1,
        I3_4_0,
        I5_7_0
    }

    /// <summary>The first program version (LegacyMigration) in which a command is offered.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class MinLevelAttribute : Attribute
    {
        public LegacyMigration Level;
        public MinLevelAttribute(LegacyMigration level) { Level = level; }
    }

    /// <summary>
    /// A command's entry in the job runner: its dotted path ("File.Projects.Open Project"), and two
    /// values the callers give without naming them (a flag and a number, 0 when left out).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class JobRunnerTargetAttribute : Attribute
    {
        public string Path;
        public bool Flag;
        public int Level;

        public JobRunnerTargetAttribute(string path, bool flag = false, int level = 0)
        {
            Path = path;
            Flag = flag;
            Level = level;
        }
    }

    /// <summary>The kind of job and the lowest level of it for which a command is offered.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class MinIntJobAttribute : Attribute
    {
        public eJobType JobType;
        public int Level;

        public MinIntJobAttribute(eJobType jobType, int level)
        {
            JobType = jobType;
            Level = level;
        }
    }

    /// <summary>Puts a command on a tool strip: the strip's index, the position on it and the kind of node it serves.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class ToolStripTargetAttribute : Attribute
    {
        public int Index;
        public int Position;
        public selectableType ForType;

        public ToolStripTargetAttribute(int index) { Index = index; }

        public ToolStripTargetAttribute(int index, int position, selectableType forType)
        {
            Index = index;
            Position = position;
            ForType = forType;
        }
    }

    /// <summary>The icon (resource name) of a command, with a tooltip and where it shows.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class IconTargetAttribute : Attribute
    {
        public string Icon;
        public string Tooltip;
        public bool ShowInMenu;
        public bool ShowInToolbar;

        public IconTargetAttribute(string icon) { Icon = icon; }

        public IconTargetAttribute(string icon, string tooltip, bool showInMenu, bool showInToolbar)
        {
            Icon = icon;
            Tooltip = tooltip;
            ShowInMenu = showInMenu;
            ShowInToolbar = showInToolbar;
        }
    }

    /// <summary>The image file shown for a command.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ImageTargetAttribute : Attribute
    {
        public string Image;
        public ImageTargetAttribute(string image) { Image = image; }
    }

    /// <summary>The key combination of a command, as WinForms key names joined by '+' ("Control+Alt+D1").</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ShortcutTargetAttribute : Attribute
    {
        public string Keys;
        public ShortcutTargetAttribute(string keys) { Keys = keys; }
    }

    /// <summary>Lists a command in a context menu: the menu path, the caption and whether it shows.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ContextMenuTargetAttribute : Attribute
    {
        public string Path;
        public string Caption;
        public bool Visible;

        public ContextMenuTargetAttribute(string path, string caption, bool visible)
        {
            Path = path;
            Caption = caption;
            Visible = visible;
        }
    }

    /// <summary>The order of a command among the others of its group.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class PriorityAttribute : Attribute
    {
        public int Priority;
        public PriorityAttribute(int priority) { Priority = priority; }
    }

    /// <summary>The program feature a command needs.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class CheckLicenseAttribute : Attribute
    {
        public DataModel.programFeatures Feature;
        public CheckLicenseAttribute(DataModel.programFeatures feature) { Feature = feature; }
    }

    /// <summary>The program feature a command needs and the extension feature it belongs to.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class CheckExtensionLicenseAttribute : Attribute
    {
        public DataModel.programFeatures Feature;
        public DataModel.programFeatures Extension;

        public CheckExtensionLicenseAttribute(DataModel.programFeatures feature, DataModel.programFeatures extension)
        {
            Feature = feature;
            Extension = extension;
        }
    }

    /// <summary>The icon of a command and the user agreement screen that comes with it.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class CheckIconLicenseAttribute : Attribute
    {
        public string Icon;
        public UserAgreementConstants.Screens Screen;

        public CheckIconLicenseAttribute(string icon, UserAgreementConstants.Screens screen)
        {
            Icon = icon;
            Screen = screen;
        }
    }

    /// <summary>A command the program may run at start-up, with its order (0 when left out).</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class InitStartupAttribute : Attribute
    {
        public int Order;
        public InitStartupAttribute(int order = 0) { Order = order; }
    }

    /// <summary>A command run when the program starts, with its order.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class StartupTrigerAttribute : Attribute
    {
        public int Order;
        public StartupTrigerAttribute(int order) { Order = order; }
    }

    /// <summary>Marks a command that switches something on and off.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class JobIsToggleAttribute : Attribute
    {
    }

    /// <summary>Where a command stands in the options' key list: its group and the caption shown there.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class OptionsCaptionAttribute : Attribute
    {
        public string Group;
        public string Caption;

        public OptionsCaptionAttribute(string group, string caption)
        {
            Group = group;
            Caption = caption;
        }
    }

    /// <summary>Shows a command as a small toolbar button.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class SmallButtonAttribute : Attribute
    {
    }

    /// <summary>The node types a command puts into the project tree.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ChildTreeAttribute : Attribute
    {
        public Type[] Types;
        public ChildTreeAttribute(Type[] types) { Types = types; }
    }

    /// <summary>Captions made from a command's name; Ignore marks a command that keeps its own [Caption].</summary>
    public class AutoCaptionAttribute : Attribute
    {
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
        public class Ignore : Attribute
        {
        }
    }
}
