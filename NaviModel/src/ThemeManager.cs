/*
 * Holds the active theme in the static current field and switches themes. SetCurrentTheme closes
 * the old one, builds the new one, installs painter, color host and WPF theme, rebuilds toolbars
 * and skin, and pushes theme settings into the AutoControl skin. For a disk theme, it also starts
 * folder watching. Theme names come from folders under themeFolder plus embedded resources, and a
 * folder takes precedence over a resource of the same name. Static command handlers pick skins
 * from a local folder, which is seeded from a network share when needed, and open the skin folder,
 * the theme editor or the icon viewer.
 */
using SelroNor;
using Alvetro.Utils;
using SkinSoft.VisualStyler;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class ThemeManager
    {
        /// <summary>
        /// Read from the main form on each access, so it requires GlobalSingleton.MF to be set.
        /// </summary>
        private static SkinSoft.VisualStyler.VisualStyler styler => GlobalSingleton.MF.styler;
        public static AlvetroTheme current;
        private static string skinFolder = @"C:\Users\Public\Documents\SkinSoft\VisualStyler\Skins";
        private static string alvetroSkinFolder = @"\\fileserver.example\Data\Users\designer\Skins";

        public static string themeFolder => @"c:\alvetro\Themes";


        /// <summary>
        /// current is assigned before applyAutoControlSkin runs, because that method reads every
        /// value from current. Toolbars and the skin are refreshed only when a main form exists,
        /// while the AutoControl skin is always reapplied.
        /// </summary>
        public static void SetCurrentTheme(string name)
        {
            if (current != null) 
                current.close();

            current = createTheme(name);
            WeifenPainter.painter = new ThemePainter();
            AlvetroThemeColors.host = new ColorHost();
            AlvetroThemeColors.SetWpfTheme(name);

            MainForm mf = GlobalSingleton.MF;
            if (mf != null)
            {
                updateToolbarBitmaps(mf);
                current.loadSkinSoftSkin();
            }

            applyAutoControlSkin(AutoControl.defaultSkin);
            DiskTheme disktheme = current as DiskTheme;
            if (disktheme != null)
            {
                disktheme.startWatchingThemeFolder();
            }
        }

        /// <summary>
        /// Each field comes from a theme setting, with a built-in dark-palette default when the key
        /// is absent. rev is incremented once per call, after all fields are written.
        /// </summary>
        internal static void applyAutoControlSkin(AutoControl.ACSkin skin)
        {
            AutoControl.defaultSkin.imagehost = new AutoFormImageHost(); //needed to allow icon themes
            skin.border = false;
            skin.bgColor = current.getColor("AutoForm.Background.Color", Color.FromArgb(30, 37, 38));
            skin.margin = current.getInt("AutoForm.Layout.Margin", 10);
            skin.distance = current.getInt("AutoForm.Layout.Distance", 5);
            skin.buttonsgroup = false;
            skin.buttonColor = current.getColor("AutoForm.Bottons.Color", Color.FromArgb(60, 64, 66));
            skin.buttonToggled = current.getColor("AutoForm.Bottons.Color.Toggled", Color.FromArgb(0, 176, 220));
            skin.sectionHeightFrac = current.getDouble("AutoForm.Section.HeightFrac", 1);
            skin.sectionBackgroundColor = current.getColor("AutoForm.Section.Background.Color", Color.FromArgb(30, 37, 38));
            skin.sectionOpenCloseColor = current.getColor("AutoForm.Section.Icon.Color", Color.FromArgb(0, 176, 220));
            skin.sectionFontSizeFrac = current.getDouble("AutoForm.Section.Font.SizeFrac", 1.4);
            skin.sectionJekTextRendering = current.getBool("AutoForm.Section.Font.Smooth", true);
            skin.sectionFontBold = current.getBool("AutoForm.Section.Font.Bold", true);
            skin.sectionTextColor = current.getColor("AutoForm.Section.Font.Color", Color.FromArgb(255, 255, 255));
            skin.labelTextColor = current.getColor("AutoForm.Label.Font.Color", Color.FromArgb(206, 206, 206));
            skin.textBoxBackgroundColor = current.getColor("AutoForm.TextBox.Background.Color", Color.FromArgb(14, 18, 19));
            skin.textBoxBackgroundMargin = current.getInt("AutoForm.TextBox.Background.Margin", 3);
            skin.textFieldsBorderStyle = BorderStyle.None;
            skin.valueTextColor = current.getColor("AutoForm.TextBox.Font.Color", Color.FromArgb(155, 165, 170));
            skin.valueTextColorDisabled = current.getColor("AutoForm.TextBox.Font.Disabled.Color", Color.FromArgb(92, 98, 101));
            skin.checkLeft = current.getBool("AutoForm.Check.Left", false);
            skin.rev++;
        }

        private static void updateToolbarBitmaps(MainForm mf)
        {
            mf.CreateToolbars();
        }

 

        /// <summary>
        /// Captures one theme name so a menu item can switch to it.
        /// </summary>
        class ActionEntry
        {
            private string name;

            public ActionEntry(string name)
            {
                this.name = name;
            }

            public void execute()
            {
                SetCurrentTheme(name);
            }
        }

        /// <summary>
        /// A folder under themeFolder wins; any other name is treated as a ResourceTheme.
        /// </summary>
        public static AlvetroTheme createTheme(string name)
        {
            if (Directory.Exists(themeFolder + "\\" + name))
            {
                return new DiskTheme(name);
            }
            else
            {
                return new ResourceTheme(name);
            }

        }
        public static void s_onSkin(ENMSelectable.logWindowParams args)
        {
            // A single argument only steps GlobalSkin: "+" goes forward, "-" goes back, and any
            // other single value does nothing. No dialog is shown in that case.
            if (args.Length == 1)
            {
                if (args[0] == "+")
                {
                    GlobalSkin.next(true);
                }
                if (args[0] == "-")
                {
                    GlobalSkin.prev(true);
                }
                return;
            }

            


            // The skin folder is seeded from the network share only when it or ALVETRO.vssf is
            // missing.
            if (!Directory.Exists(skinFolder)
                || !File.Exists(Path.Combine(skinFolder, "ALVETRO.vssf")))
            {
                // Without the share there is nothing to seed from, so the command stops after the
                // error.
                if (!Directory.Exists(alvetroSkinFolder))
                {
                    EMessageBox.ShowError("Please be on VPN first time you run this command", "Skin error");
                    return;
                }
                Directory.CreateDirectory(skinFolder);
                EUtil.copyFilesAndFolders(alvetroSkinFolder, skinFolder);
            }


            string skinfile;
            // The chosen skin file is loaded only when the browser dialog returns OK.
            if (styler.ShowStyleBrowserDialog("skin select", skinFolder, out skinfile) == DialogResult.OK)
            {
                styler.LoadVisualStyle(skinfile);
            }
        }
        public static void s_onSkin2(ENMSelectable.logWindowParams args)
        {
            onSkinFolder();
        }
        public static void onSkinFolder(ENMSelectable.logWindowParams args)
        {
            onSkinFolder();
        }
        public static void s_onEditSkin(ENMSelectable.logWindowParams args)
        {
            current.onEdit();
        }

        /// <summary>
        /// First converts every other theme that is still a ResourceTheme with the false argument.
        /// Then it converts the current theme, if it is a resource theme, with the default
        /// argument, before opening its viewer.
        /// </summary>
        public static void s_onRikke(ENMSelectable.logWindowParams args)
        {
            foreach (string x in getThemes())
            {
                if (current.name != x)
                {
                    AlvetroTheme theme = ThemeManager.createTheme(x);
                    if (theme is ResourceTheme)
                    {
                        ((ResourceTheme)theme).ConvertToDiskTheme(false);
                    }
                }
            }
            if (current is ResourceTheme)
            {
                ((ResourceTheme)current).ConvertToDiskTheme();
            }
            current.onRikke();
        }

        private static void onSkinFolder()
        {
            EProcess.Start("explorer", skinFolder);
        }

        /// <summary>
        /// Folder names come first, skipping any path containing "DefaultIcons". Embedded names
        /// follow, taken from the fourth dot-separated segment of resources starting with
        /// "Alvetro.Utils.Themes" ("Alvetro.Utils.Themes.Dark.x" gives "Dark"). Names already found
        /// as folders are not added twice.
        /// </summary>
        public static List<string> getThemes()
        {
            var result=new List<String>();
            if (!string.IsNullOrWhiteSpace(ThemeManager.themeFolder)
                && Directory.Exists(ThemeManager.themeFolder))
            {
                foreach (var x in Directory.GetDirectories(ThemeManager.themeFolder))
                {
                    if (!x.Contains("DefaultIcons"))
                    {
                        result.Add(Path.GetFileName(x));
                    }
                }
            }
            foreach (var x in typeof(EUtil).Assembly.GetManifestResourceNames()
                .Where(x => x.StartsWith("Alvetro.Utils.Themes"))
                .Select(x => x.Split('.')[3]).Distinct())
            {
                if (!result.Contains(x))
                {
                    result.Add(x);
                }
            }
            return result;
        }

        internal static void addThemeMenu(ActionEater m)
        {
            m.add("Theme",getThemeMenu);
        }

        private static void getThemeMenu(ActionEater m)
        {
            foreach (var x in getThemes())
            {
                // One entry per theme, checked when it matches the current theme's name.
                m.add(x, new ActionEntry(x).execute, true, x == current.name);
            }
        }
    }
}
