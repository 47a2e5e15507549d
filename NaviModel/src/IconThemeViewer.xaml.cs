/*
 * Shows every installed theme's icons side by side in a window, with a list of the current system
 * colors for reference. UpdateIcons reads each theme's PNG files plus the shared DefaultIcons
 * folder and builds a map from icon name to theme to bitmap. From that map it produces one sorted
 * IconNames list and one ThemeIcons entry per theme, whose Icons list follows the IconNames order.
 * A file watcher on the theme folder reruns UpdateIcons whenever files change. Bindings read the
 * window itself as DataContext, and the property setters raise PropertyChanged so the view
 * refreshes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Alvetro.Utils;
using SelroNor.WPF.Controls;
using AlvetroWindow = Alvetro.Common.Licence.WPF.Controls.AlvetroWindow;

namespace NaviModel
{
    public partial class IconThemeViewer : AlvetroWindow, INotifyPropertyChanged
    {
        private ObservableCollection<Bitmap> _icons = new ObservableCollection<Bitmap>();
        /// <summary>
        /// UpdateColors runs before InitializeComponent, and UpdateIcons runs after it. DataContext
        /// is set last, once ColorList, IconNames and Icons2 are filled. _themeName later decides
        /// which icon variants UpdateIcons prefers.
        /// </summary>
        public IconThemeViewer(string name)
        {
            this._themeName = name;
            this._themeFolder = ThemeManager.themeFolder + "\\" + name;
            this.UpdateColors();
            System.Drawing.Color menuBar = System.Drawing.SystemColors.MenuBar;
            // FromRgb drops the system color's alpha channel, so the background is always opaque.
            this.BackgroundColor = System.Windows.Media.Color.FromRgb(menuBar.R, menuBar.G, menuBar.B);
            this.w1 = new EFileSystemWatcher();
            // Any change reported under ThemeManager.themeFolder routes onSkinChanged through
            // GlobalSingleton.MF_BeginInvoke, which rebuilds the whole icon grid.
            this.w1.start(ThemeManager.themeFolder, "*.*", delegate
            {
                GlobalSingleton.MF_BeginInvoke(delegate
                {
                    this.onSkinChanged();
                });
            }, true);
            // Stopping the watcher on close keeps its callback from rebuilding icons for a window
            // that is gone.
            this.Closed += delegate(object sender, EventArgs args)
            {
                this.w1.stop();
            };
            this.InitializeComponent();
            this.UpdateIcons();
            base.DataContext = this;
        }
        private void onSkinChanged()
        {
            // The 200 ms pause delays reading after a change notice, so files still being written
            // are less likely to be read part-way.
            Thread.Sleep(200);
            this.UpdateIcons();
        }
        private void UpdateColors()
        {
            // Every public static property of SystemColors is a Color, which makes the cast below
            // hold. Each entry is named like "MenuBar - 240;240;240".
            PropertyInfo[] properties = typeof(System.Drawing.SystemColors).GetProperties();
            List<ColorInfo> colorInfos = new List<ColorInfo>();
            foreach (PropertyInfo propertyInfo in properties)
            {
                System.Drawing.Color drawingColor = (System.Drawing.Color)propertyInfo.GetValue(null);
                System.Windows.Media.Color mediaColor = System.Windows.Media.Color.FromRgb(drawingColor.R, drawingColor.G, drawingColor.B);
                colorInfos.Add(new ColorInfo
                {
                    Color = mediaColor,
                    Name = string.Format("{0} - {1};{2};{3}", new object[]
                    {
                        propertyInfo.Name,
                        drawingColor.R,
                        drawingColor.G,
                        drawingColor.B
                    })
                });
            }
            this.ColorList = colorInfos;
        }
        private void UpdateIcons()
        {
            // Icon names are keyed without their theme suffix. For example, save_dark.png in theme
            // Dark is stored as iconsByName["save"]["Dark"].
            List<string> themes = ThemeManager.getThemes();
            Dictionary<string, Dictionary<string, Bitmap>> iconsByName = new Dictionary<string, Dictionary<string, Bitmap>>();
            Dictionary<string, AlvetroTheme> themesByName = new Dictionary<string, AlvetroTheme>();
            int themeCount = 0;
            foreach (string themeName in themes)
            {
                themeCount++;
                AlvetroTheme alvetroTheme = ThemeManager.createTheme(themeName);
                themesByName.Add(themeName, alvetroTheme);
                string path = Path.Combine(ThemeManager.themeFolder, themeName);
                List<Bitmap> themeBitmaps = new List<Bitmap>();
                List<string> iconFileNames = new List<string>();
                // Both folders are searched recursively. A name found in both gives two bitmaps in
                // themeBitmaps.
                foreach (string iconFile in Directory.EnumerateFiles(path, "*.png", SearchOption.AllDirectories).Concat(Directory.EnumerateFiles(Path.Combine(ThemeManager.themeFolder, "DefaultIcons"), "*.png", SearchOption.AllDirectories)))
                {
                    bool include = true;
                    // Skips files carrying another theme's lowercase suffix. With themes Dark and
                    // Light, building Dark drops save_light.png but keeps save.png and
                    // save_dark.png. The match is case-sensitive, so save_Light.png would not be
                    // dropped.
                    foreach (string otherSuffix in themes.Where((string x)=>{return x != themeName;}).Select((string x)=>{return "_" + x.ToLower() + ".png";}))
                    {
                        if (iconFile.EndsWith(otherSuffix))
                        {
                            include = false;
                            break;
                        }
                    }
                    if (include)
                    {
                        // The theme resolves the bitmap by base file name. Tag carries that name
                        // through the filtering and renaming below.
                        Bitmap themeBitmap = alvetroTheme.GetThemeBitmap(Path.GetFileNameWithoutExtension(iconFile));
                        themeBitmap.Tag = Path.GetFileNameWithoutExtension(iconFile);
                        themeBitmaps.Add(themeBitmap);
                        iconFileNames.Add(Path.GetFileNameWithoutExtension(iconFile));
                    }
                }
                // Finds base names that also have a variant suffixed with the window's own
                // _themeName, not the loop's theme. If _themeName is Dark and both save and
                // save_dark exist, save is excluded, so save_dark stands in for it. The query is
                // deferred and is evaluated on each Contains check.
                IEnumerable<string> explicitDefineIcons = iconFileNames.Where((string x)=>{return iconFileNames.Contains(x + "_" + this._themeName.ToLower());});
                foreach (Bitmap iconBitmap in themeBitmaps.Where((Bitmap x)=>{return !explicitDefineIcons.Contains((string)x.Tag);}))
                {
                    // Replace removes every occurrence of "_" plus the lowercase theme name, not
                    // just a trailing one.
                    iconBitmap.Tag = ((string)iconBitmap.Tag).Replace("_" + (themeName.ToLower() ?? ""), "");
                    if (!iconsByName.ContainsKey((string)iconBitmap.Tag))
                    {
                        iconsByName[(string)iconBitmap.Tag] = new Dictionary<string, Bitmap>();
                    }
                    // A later bitmap with the same stripped name overwrites the earlier one for
                    // this theme. DefaultIcons files are enumerated after the theme's own files.
                    iconsByName[(string)iconBitmap.Tag][themeName] = iconBitmap;
                }
            }
            // Dictionary keys are already unique. Sorting gives every theme the same icon order.
            this.IconNames = iconsByName.Select((x)=>{return x.Key;}).Distinct().OrderBy((string x)=>{return x;}).ToList<string>();
            this.OnPropertyChanged("IconNames");
            List<ThemeIcons> themeIconsList = new List<ThemeIcons>();
            foreach (string currentTheme in themes)
            {
                ThemeIcons themeIcons = new ThemeIcons();
                themeIcons.Name = currentTheme;
                // A theme that does not define MenuBar returns Color.Empty and gets a light grey
                // (240, 240, 240) background.
                System.Drawing.Color systemColor = themesByName[currentTheme].getSystemColor("MenuBar");
                if (systemColor == System.Drawing.Color.Empty)
                {
                    themeIcons.MenuBackground = System.Windows.Media.Color.FromRgb(240, 240, 240);
                }
                else
                {
                    themeIcons.MenuBackground = System.Windows.Media.Color.FromRgb(systemColor.R, systemColor.G, systemColor.B);
                }
                // Icons holds one slot per IconNames entry, so index i in every theme refers to
                // the same icon name. A missing icon gets a null slot to keep the alignment.
                foreach (string iconName in this.IconNames)
                {
                    Bitmap themeIcon;
                    if (iconsByName[iconName].TryGetValue(currentTheme, out themeIcon))
                    {
                        // Tag is cleared on every theme's icons except those of the theme named
                        // exactly "Dark".
                        if (currentTheme != "Dark")
                        {
                            themeIcon.Tag = null;
                        }
                        themeIcons.Icons.Add(themeIcon);
                    }
                    else
                    {
                        themeIcons.Icons.Add(null);
                    }
                }

                themeIconsList.Add(themeIcons);
            }
            // Assigning through the property raises PropertyChanged for Icons2, which refreshes
            // the per-theme lists in the view.
            this.Icons2 = themeIconsList;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers in this class pass the property name explicitly rather than relying on
        /// CallerMemberName.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Saves the clicked icon as PNG. The sender's Parent must carry a Bitmap as DataContext;
        /// if it does not, the as-cast yields null and Save throws. A cancelled dialog returns an
        /// empty name and nothing is written.
        /// </summary>
        private void BitmapSaveAs(object sender, RoutedEventArgs e)
        {
            string fileName = EFile.saveFileDialog("*.png|*.png", "c:\\ALVETRO\\Themes", null, null);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            (((dynamic)sender).Parent.DataContext as Bitmap).Save(fileName);
        }
        /// <summary>
        /// This auto-property raises no notification itself, so UpdateIcons raises "IconNames" by
        /// hand after setting it.
        /// </summary>
        public List<string> IconNames { get; set; }
        public List<ThemeIcons> Icons2 { 
            get => this._icons2;
            set
            {
                this._icons2 = value;
                this.OnPropertyChanged("Icons2");
            }
        }
        public ObservableCollection<Bitmap> Icons
        {
            get
            {
                return this._icons;
            }
            set
            {
                this._icons = value;
                this.OnPropertyChanged("Icons");
            }
        }
        public List<ColorInfo> ColorList
        {
            get
            {
                return this._colorList;
            }
            set
            {
                this._colorList = value;
                this.OnPropertyChanged("ColorList");
            }
        }
        public System.Windows.Media.Color BackgroundColor
        {
            get
            {
                return this._backgroundColor;
            }
            set
            {
                this._backgroundColor = value;
                this.OnPropertyChanged("BackgroundColor");
            }
        }
        /// <summary>
        /// One row of the system color list: the color plus a label with its property name and RGB
        /// values.
        /// </summary>
        public class ColorInfo
        {
            public System.Windows.Media.Color Color { get; set; }
            public string Name { get; set; }
        }
        /// <summary>
        /// One theme's column: its name, its menu background color, and icons aligned with
        /// IconNames, with null where the theme lacks an icon.
        /// </summary>
        public class ThemeIcons
        {
            public string Name { get; set; }
            public System.Windows.Media.Color MenuBackground { get; set; }
            public List<Bitmap> Icons { get; set; } = new List<Bitmap>();
        }
        private string _themeName;
        private string _themeFolder;
        private EFileSystemWatcher w1;
        private System.Windows.Media.Color _backgroundColor;
        private List<ColorInfo> _colorList;

        private List<ThemeIcons> _icons2;
    }
}
