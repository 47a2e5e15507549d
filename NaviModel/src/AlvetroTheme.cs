/*
 * Wraps one visual theme: it applies or removes the application-wide skin, reads typed settings,
 * and produces toolbar bitmaps. Subclasses supply the skin stream, the raw bitmaps and the editor
 * and close actions, and must assign settings before any getter runs. GetThemeBitmap checks the
 * shared BitmapCache first, loads on a miss, then tints, resizes and caches the result. onTimer
 * runs layout and skin checks on the main form, and getSystemColor parses colors out of the same
 * skin stream that loadSkinSoftSkin loads.
 */
using Alvetro.Utils;
using SkinSoft.VisualStyler;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public abstract class AlvetroTheme
    {
        /// <summary>
        /// Fallback image for the overloads that pass no default bitmap, so a missing resource
        /// still yields a non-null image.
        /// </summary>
        private static Bitmap emptybitmap = new Bitmap(4, 4);
        public readonly string name;
        protected string _stylerFilePath;
        protected string _settingsFilePath;
        public bool hasVisualStyle;
        protected MapFile settings;

        public string theme { get { return name; } }

        protected BitmapCache _cache = new BitmapCache();

        protected Dictionary<string, string> map = new Dictionary<string, string>();

        public AlvetroTheme(string themename)
        {
            this.name = themename;
        }

        /// <summary>
        /// With a visual style, it configures the styler, keeps the ClickOnceHackToolStrip type
        /// unskinned and loads the subclass's stream. Without one, it removes the skin and shuts
        /// the styler down.
        /// </summary>
        public void loadSkinSoftSkin()
        {
            SkinSoft.VisualStyler.VisualStyler styler = GlobalSingleton.MF.styler;

            if (hasVisualStyle)
            {
                styler.EnableAeroOptimizations = false;
                styler.DoubleBufferForms = true;
                SkinSoft.VisualStyler.VisualStyler.ExcludeControlType(typeof(NaviModel.GUI.GUIConverters.ClickOnceHackToolStrip));
                

                styler.LoadVisualStyle(getStylerStream());
            }
            else
            {
                SkinSoft.VisualStyler.VisualStyler.RemoveApplicationSkin(true);
                styler.Shutdown();
            }

        }


      

        /// <summary>
        /// Runs the property-grid, padding and skin checks in that order against the current main
        /// form.
        /// </summary>
        public void onTimer()
        {
            fixPropertyGrid();
            fixPadding();
            fixSleepHypernate();
        }

        /// <summary>
        /// Parks the grid at (-1,-1) with a size two pixels larger than its parent's client area,
        /// so its one-pixel border falls outside the parent. For example, a 300x200 client gives a
        /// 302x202 grid. Geometry is rewritten only when it differs, but colors are fixed on every
        /// call.
        /// </summary>
        private void fixPropertyGrid()
        {
            PropertyGrid pg = GlobalSingleton.MF?._PropForm?.PropGrid;
            if (pg == null)
                return;
            Control c = pg.Parent;
            if (c == null)
                return;
            int width = c.ClientRectangle.Width + 2;
            int height = c.ClientRectangle.Height + 2;

            if (pg.Location.X != -1 || pg.Location.Y != -1 || pg.Width != width || pg.Height != height)
            {
                pg.Dock = DockStyle.None;
                pg.Location = new Point(-1, -1);
                pg.Size = new Size(width, height);
            }
            AlvetroThemeColors.FixPropertyGridColors(pg);
        }

        /// <summary>
        /// A maximized main form gets 4 pixels of padding on the left, right and bottom and none on
        /// top; other window states get no padding.
        /// </summary>
        private void fixPadding()
        {
            var mf = GlobalSingleton.MF;
            if (mf.WindowState == FormWindowState.Maximized)
            {
                mf.Padding = new Padding(4, 0, 4, 4);
            }
            else
            {
                mf.Padding = new Padding(0, 0, 0, 0);
            }
        }

 


        /// <summary>
        /// If the red channel of the skinned Control color no longer matches SystemColors.Control,
        /// the skin is restored and the current theme's skin is loaded again.
        /// </summary>
        private void fixSleepHypernate()
        {
            if (hasVisualStyle)
            {
                if (SystemColors.Control.R != SkinSoft.VisualStyler.VisualStyler.GetSkinnedColor(KnownColor.Control).R)
                {
                    SkinSoft.VisualStyler.VisualStyler.RestoreApplicationSkin();
                    ThemeManager.current.loadSkinSoftSkin();
                }

            }
        }
  

        public Bitmap GetThemeBitmap(string resource, int? size, Color? colorscale)
        {
            return GetThemeBitmap(resource, size, colorscale, emptybitmap);
        }

        public Bitmap GetThemeBitmap(string resource, int? size = null)
        {
            return GetThemeBitmap(resource, size, null, emptybitmap);
        }

        /// <summary>
        /// A cache hit returns immediately, even when the cached value is null. On a miss the
        /// loaded, tinted and resized bitmap is stored under the same resource, size and color key.
        /// </summary>
        public Bitmap GetThemeBitmap(string resource, int? size, Color? colorscale, Bitmap defaultBitmap)
        {
            Bitmap bm = null;
            if (!_cache.getImage(resource, size, colorscale, out bm))
            {
                bm = loadBitmap(resource);
                if (bm == null)
                    bm = defaultBitmap;

                if (bm != null)
                {
                    if (colorscale != null)
                        bm = bm.scalePixels(colorscale.Value);

                    if (size != null)
                    {
                        // Keeps the aspect ratio from the requested width: a 32x16 source with
                        // size 24 gives h = 24*16/32 = 12.
                        int w = size.Value;
                        int h = w * bm.Height / bm.Width;
                        if (bm.Width != w || bm.Width != h)
                            bm = EUtil.resizeImage(bm, w, h);
                    }
                }
                _cache.set(resource, size, colorscale, bm);
            }
            return bm;
        }

        public Color getColor(string settingname, Color defaultval)
        {
            return settings.getColor(settingname, defaultval);
        }
        /// <summary>
        /// Re-reads the skin stream as XML and looks for an attribute with the given name on the
        /// root's SYSMETRICS element. A value such as "30 37 38" becomes Color.FromArgb(30, 37,
        /// 38). It returns Color.Empty when there is no stream or no such attribute.
        /// </summary>
        public Color getSystemColor(string name)
        {
            Stream stream = getStylerStream();
            if (stream == null)
                return Color.Empty;

            XDocument doc = XDocument.Load(stream);

            XElement sysmetrics = doc.Root.Element("SYSMETRICS");
            XAttribute attrib = sysmetrics.Attribute(name);
            if (attrib != null)
            {
                int[] rgb = attrib.Value.Split(' ').Select(int.Parse).ToArray();
                return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
            }

            return Color.Empty;
        }

        protected abstract Stream getStylerStream();

        protected abstract Bitmap loadBitmap(string resource);


        public abstract void onEdit();

        internal abstract void close();

        /// <summary>
        /// Tints a bitmap with the toolbar foreground color setting, falling back to white.
        /// </summary>
        protected Bitmap ApplyTheme(Bitmap bm)
        {
            Color c = getColor("Toolbar.Botton.Foreground.Color", Color.White);
            return bm.scalePixels(c);
        }

        public bool getBool(string settingname, bool defaultval)
        {
            return settings.getBool(settingname, defaultval);
        }

        public double getDouble(string settingname, double defaultval)
        {
            return settings.getDouble(settingname, defaultval);
        }

        public int getInt(string settingname, int defaultval)
        {
            return settings.getInt(settingname, defaultval);
        }

        /// <summary>
        /// Opens an IconThemeViewer for this theme's name as a WPF window.
        /// </summary>
        public void onRikke()
        {
			var w = new IconThemeViewer(name);
			((System.Windows.Window)w).Show();
        }
    }
}
