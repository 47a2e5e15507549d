/*
 * Loads a theme from its folder under ThemeManager.themeFolder: the skin comes from name.vssf,
 * settings from settings.txt, and bitmaps from the Drawings subfolder or the shared DefaultIcons
 * folder. startWatchingThemeFolder watches these locations and routes each change through the main
 * form's BeginInvoke. A skin change reloads the skin, and a bitmap change clears the cache and
 * rebuilds toolbars. A settings change does the same for icon keys, then reapplies the AutoControl
 * skin. hasVisualStyle is set only from whether the .vssf file existed at construction.
 */
using SelroNor;
using Alvetro.Utils;
using SkinSoft.VisualStyler;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
	public class DiskTheme:AlvetroTheme
	{
		public DiskTheme(string name):base(name)
        {
			_stylerFilePath = ThemeManager.themeFolder + "\\" + name + "\\" + name + ".vssf";
			_settingsFilePath = ThemeManager.themeFolder +"\\"+ name + "\\settings.txt";

			hasVisualStyle = File.Exists(_stylerFilePath);
			
			settings = new MapFile(_settingsFilePath);
		}

		
		/// <summary>
		/// Reads the whole file into memory, so the returned stream does not keep the .vssf file
		/// open while the styler or XML parser uses it.
		/// </summary>
		protected override Stream getStylerStream()
		{
			if (_stylerFilePath == null||!File.Exists(_stylerFilePath))
				return null;
			return new MemoryStream(File.ReadAllBytes(_stylerFilePath));
		}
		/// <summary>
		/// The watchers are static and shared by every DiskTheme, so close stops whichever set was
		/// started last, whatever the instance.
		/// </summary>
		static EFileSystemWatcher w1;
		static EFileSystemWatcher w2;
		static EFileSystemWatcher w3;
		static EFileSystemWatcher w4;
		public void startWatchingThemeFolder()
		{
			// Stops any earlier watchers before replacing the static references, so no previous
			// watcher is left running unreferenced.
			close();
			w1 = new EFileSystemWatcher();
			w1.start(Path.GetDirectoryName(_stylerFilePath),Path.GetFileName( _stylerFilePath), () => GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(onSkinChanged)),false);
			w2 = new EFileSystemWatcher();
			w2.start(Path.GetDirectoryName(_settingsFilePath), Path.GetFileName(_settingsFilePath), () => GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(onSettingsChanged)),false);

			w3 = new EFileSystemWatcher();
			w3.start(ThemeManager.themeFolder + "\\" + name + "\\Drawings", "*.*", () => GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(onDrawingChanged)),true);

			w4 = new EFileSystemWatcher();
			w4.start(ThemeManager.themeFolder + "\\DefaultIcons", "*.*", () => GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(onDrawingChanged)),true);
		}

		internal override void close()
		{
			if (w1 != null)
			{
				w1.stop();
			}
			if (w2 != null)
			{
				w2.stop();
			}
			if (w3 != null)
			{
				w3.stop();
			}
			if (w4 != null)
			{
				w4.stop();
			}
		}

		/// <summary>
		/// Clearing the cache first makes CreateToolbars reload bitmaps from disk instead of
		/// reusing stale ones.
		/// </summary>
		private void onDrawingChanged()
		{
			var mf=GlobalSingleton.MF;
			if (mf == null)
				return;

			_cache.Clear();
			mf.CreateToolbars();
		}

		
		
		private void onSkinChanged()
		{
			loadSkinSoftSkin();
		}

		
		private void onSettingsChanged()
		{
            // Icon-related changes, meaning any key starting with "Icon.", also rebuild the
            // toolbars; the AutoControl skin is reapplied on every settings change.
            if (settings.update().Any(x => x.Key.StartsWith("Icon.")))
            {
                onDrawingChanged();
            }
            ThemeManager.applyAutoControlSkin(AutoControl.defaultSkin);
		}

		private void copyThemeToSourceCode()
		{
			string themename = Path.GetFileNameWithoutExtension(_stylerFilePath);
			string path = Path.GetDirectoryName(_stylerFilePath);
			string targetpath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(EUtil.GetInstallFolder())) , "EUtils\\Themes\\" + themename);
			EFile.DirectoryCopy(path, targetpath, true);
		}

        /// <summary>
        /// Removes this theme's folder under SkinSoft's public Images directory, then tries the two
        /// editor paths in order and stops at the first that exists. The settings file is opened in
        /// the text editor whether or not an editor started.
        /// </summary>
        public override void onEdit()
        {
            string tmpImgFolder = @"C:\Users\Public\Documents\SkinSoft\VisualStyler\Images\" + name;
            if (Directory.Exists(tmpImgFolder))
                EUtil.deleteDirectory(tmpImgFolder);

            bool started = false;
            if (!started)
                started = tryStartSkinEditor(@"C:\ALVETRO\SkinEditor\SkinEditor.exe", _stylerFilePath);

            if (!started)
                started = tryStartSkinEditor(@"C:\Program Files (x86)\SkinSoft\VisualStyler.Net\Tools\SkinEditor.exe", _stylerFilePath);

            GlobalSingleton.DataModel.StartTextEditor(_settingsFilePath, false);
        }

        private bool tryStartSkinEditor(string skineditorexe, string vssf)
        {
            if (!File.Exists(skineditorexe))
            {
                return false;
            }
            EProcess.Start(skineditorexe, vssf);
            return true;
        }









        protected override Bitmap loadBitmap(string resource)
		{
			return tryGetBitmapFromFile(resource);
		}

		/// <summary>
		/// Tries the theme-specific name before the plain one. For resource "Open" in theme "Dark",
		/// the order is Drawings\Open_Dark.png, DefaultIcons\Open_Dark.png, Drawings\Open.png, then
		/// DefaultIcons\Open.png.
		/// </summary>
		private Bitmap tryGetBitmapFromFile(string resource)
		{
			Bitmap bm = null;
			if (bm == null)
			{
                bm= tryReadFile(resource + "_" + name + ".png");
            }

			if (bm == null)
			{
				bm = tryReadFile(resource + ".png");
			}
			return bm;
		}

		/// <summary>
		/// Images from the theme's own Drawings folder are used as they are; shared DefaultIcons
		/// images are tinted through ApplyTheme.
		/// </summary>
		private Bitmap tryReadFile(string fn)
		{
			string fullfn = ThemeManager.themeFolder + "\\" + name + "\\Drawings\\" + fn;
			if (File.Exists(fullfn))
			{
				return fullfn.ImageFromFile();
			}

			 fullfn = ThemeManager.themeFolder + "\\DefaultIcons\\" + fn;
			if (File.Exists(fullfn))
			{
				return ApplyTheme(fullfn.ImageFromFile());
			}
			return null;
		}
	}
}
