/*
 * Serves a theme from resources embedded in the program's assemblies. The constructor builds the
 * styler (.vssf) and settings resource names from the theme name, sets hasVisualStyle from whether
 * the .vssf exists, and loads the settings. loadBitmap finds icons under NaviModel.ThemeIcons in
 * three steps: the theme's own variant, then the generic icon recoloured, then the project
 * resources. ConvertToDiskTheme writes the theme files and icons into the theme folder and can
 * make this theme current. onEdit runs that export first and then hands editing to whatever theme
 * is current afterwards.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SkinSoft.VisualStyler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    public class ResourceTheme : AlvetroTheme
    {
        public ResourceTheme(string name) : base(name)
        {
            // Theme files come from the assembly that defines EUtil, while icons are read from
            // this class's own assembly. For example, name "Dark" gives
            // "Alvetro.Utils.Themes.Dark.Dark.vssf" and "Alvetro.Utils.Themes.Dark.settings.txt".
            var files = typeof(EUtil).Assembly.GetManifestResourceNames();
            _stylerFilePath = "Alvetro.Utils.Themes." + name + "." + name + ".vssf";
            _settingsFilePath = "Alvetro.Utils.Themes." + name + ".settings.txt";

            // The base class checks this flag in loadSkinSoftSkin and fixSleepHypernate before it
            // asks for the styler stream, so a theme without an embedded .vssf falls back to the
            // plain look.
            hasVisualStyle = files.Contains(_stylerFilePath);


            settings = new MapFile(typeof(EUtil).Assembly.GetManifestResourceStream(_settingsFilePath), name);
        }


        protected override Stream getStylerStream()
        {
            // Returns null when the resource is absent; getSystemColor in the base class turns
            // that into Color.Empty.
            return typeof(EUtil).Assembly.GetManifestResourceStream(_stylerFilePath);
        }
        
        /// <summary>
        /// Copies embedded theme files to themeFolder\&lt;name&gt;, then sorts icons: this theme's
        /// "_&lt;name&gt;.png" variants into its Drawings folder, generic icons into DefaultIcons,
        /// and other themes' variants not at all.
        /// </summary>
        public void ConvertToDiskTheme(bool setTheme = true)
        {
            Directory.CreateDirectory(ThemeManager.themeFolder + "\\" + name);
            string themeNamespace = "Alvetro.Utils.Themes." + name + ".";
            // Stripping the namespace prefix leaves the file name. For example,
            // "Alvetro.Utils.Themes.Dark.settings.txt" is written as "settings.txt" in the theme's
            // folder.
            foreach (string resName in typeof(EUtil).Assembly.GetManifestResourceNames().Where(x => x.StartsWith(themeNamespace)))
            {
                // Create truncates, so a shorter resource leaves no old trailing bytes in
                // an existing file.
                FileStream fs = System.IO.File.Create(Path.Combine(ThemeManager.themeFolder, name, resName.Replace(themeNamespace, "")));
                Stream s = typeof(EUtil).Assembly.GetManifestResourceStream(resName);
                s.CopyTo(fs);
                fs.Close();
                s.Close();
            }
            string drawingsDir = ThemeManager.themeFolder + "\\" + name + "\\Drawings";
            Directory.CreateDirectory(drawingsDir);
            string defaultDir = ThemeManager.themeFolder + "\\DefaultIcons";
            Directory.CreateDirectory(defaultDir);

            string iconsNameSpace = "NaviModel.ThemeIcons.";
            var resourceNames=this.GetType().Assembly.GetManifestResourceNames().Where(x => x.StartsWith(iconsNameSpace));
            var theThemes=ThemeManager.getThemes();
            foreach (string resName in resourceNames)
            {
                // Each icon starts out as a DefaultIcons candidate. If its name ends in another
                // theme's suffix, it is dropped and no file is written.
                var dir = defaultDir;
                bool isDefault = true;
                // With themes Dark and Light and this theme named Dark,
                // "NaviModel.ThemeIcons.open_light.png" ends in "_light.png" and is skipped. The
                // name != x test is case-sensitive, while the suffix is lowercased.
                foreach (var ss in theThemes.Where(x => x != name).Select(x => "_" + x.ToLower() + ".png"))
                {
                    if (resName.EndsWith(ss))
                    {
                        isDefault = false;
                        break;
                    }
                }
                
                if (isDefault)
                {
                    // Theme names are lowercased for this suffix test, so icon resource names must
                    // use lowercase suffixes.
                    if (resName.EndsWith("_" + name.ToLower() + ".png"))
                    {
                        // Icons written to the Drawings folder keep their "_<name>.png" suffix in
                        // the file name.
                        dir = drawingsDir;
                    }
                    using (Stream s = this.GetType().Assembly.GetManifestResourceStream(resName))
                    {
                        using (FileStream fs = System.IO.File.Create(Path.Combine(dir, resName.Replace(iconsNameSpace, ""))))
                        {
                            s.CopyTo(fs);
                        }
                    }
                }
               
            }
            // With setTheme false, the files are only written and the current theme stays as it
            // was.
            if (setTheme)
            {
                ThemeManager.SetCurrentTheme(this.name);
            }
        }

        /// <summary>
        /// Editing needs files on disk, so the theme is exported and switched first; current is
        /// then the new DiskTheme.
        /// </summary>
        public override void onEdit()
        {
            ConvertToDiskTheme();
            ThemeManager.current.onEdit();
        }

        internal override void close()
        {
        }

        private Bitmap loadfromdisk(string resource)
        {
            string bitmapfile = Path.Combine(Path.GetDirectoryName(Geometry.getParentSourceCodeFolder("RenriNix")), @"Drawings\NaviModel\ThemeIcons") + "\\" + resource + ".png";
            if (File.Exists(bitmapfile))
            {
                return Image.FromFile(bitmapfile) as Bitmap;
            }

            return null;
        }
        private void addToSvnIfNotUnderSourceControl(string fn)
        {
            string text = EUtil.svn("status \"" + fn + "\"");
            if (string.IsNullOrEmpty(text)) return;

            if (text.StartsWith("?"))
            {
                EUtil.svn("add \"" + fn + "\"");
            }
        }
        /// <summary>
        /// A theme-specific "_&lt;name&gt;.png" icon is used as is; the generic one is recoloured
        /// by ApplyTheme; failing both, the project resources are tried.
        /// </summary>
        protected override Bitmap loadBitmap(string resource)
        {

            var assembly = GetType().Assembly;
            // The prefix match is case-insensitive, so "open" also collects "openfile.png" and
            // similar names. The exact comparisons below pick the wanted resource from this list.
            List<string> resources = assembly.GetManifestResourceNames()
                    .Where(x => x.ToLower().StartsWith(("NaviModel.ThemeIcons." + resource).ToLower())).ToList();
            if (resources.Any())
            {
                bool isinverted = false;
                string matchingResource = null;
                if (matchingResource == null)
                {
                    // The theme's own variant wins. For resource "open" and name "Dark", this
                    // looks for "NaviModel.ThemeIcons.open_dark.png", which is returned without
                    // recolouring.
                    matchingResource = resources.FirstOrDefault(x =>
                        x.Equals("NaviModel.ThemeIcons." + resource + "_" + name.ToLower() + ".png",
                            System.StringComparison.OrdinalIgnoreCase));
                    if (matchingResource != null)
                    {
                        isinverted = false;
                    }
                }

                if (matchingResource == null)
                {
                    // A generic icon found here is marked so that it is recoloured with the
                    // toolbar foreground colour before it is returned.
                    matchingResource = resources.FirstOrDefault(
                        x => x.Equals("NaviModel.ThemeIcons." + resource + ".png", System.StringComparison.OrdinalIgnoreCase));
                    if (matchingResource != null)
                    {
                        isinverted = true;
                    }
                }

                if (matchingResource != null)
                {
                    Bitmap bm = (Bitmap)Bitmap.FromStream(assembly.GetManifestResourceStream(matchingResource));

                    if (isinverted)
                    {
                        return ApplyTheme(bm);
                    }
                    else
                    {
                        return bm;
                    }
                }



            }

            // The last lookup uses the project's resource file by the same key. When nothing is
            // found, null is returned and GetThemeBitmap substitutes its default bitmap.
            Bitmap fallback = NaviModel.Properties.Resources.ResourceManager.GetObject(resource) as Bitmap;
            if (fallback != null)
            {
                return fallback;
            }

            return null;
        }
    }
}
