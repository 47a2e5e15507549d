using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;

namespace SelroNor.WPF
{
    /// <summary>WPF dialogs shown from WinForms or WPF windows.</summary>
    public static class WpfUtils
    {
        // The folder last used per caller key, for the next dialog of that key.
        private static readonly Dictionary<string, string> recentFolders = new Dictionary<string, string>();

        /// <summary>
        /// Asks for a file to save as, of the given extension (".ext" or "ext"), starting in the
        /// folder last used under key, else in folder. Returns the path, or null on cancel.
        /// </summary>
        public static string SaveFileDialog(object owner, string key, string folder, string extension, string title, string fileNameLabel)
        {
            string ext = (extension ?? "").TrimStart('.');
            string start;
            if (!recentFolders.TryGetValue(key ?? "", out start) || !Directory.Exists(start))
                start = folder;
            var d = new Microsoft.Win32.SaveFileDialog
            {
                Title = title,
                InitialDirectory = start ?? "",
                DefaultExt = ext,
                AddExtension = true,
                Filter = ext.Length > 0 ? fileNameLabel + " (*." + ext + ")|*." + ext : "All files|*.*",
            };
            if ((owner is Window w ? d.ShowDialog(w) : d.ShowDialog()) != true)
                return null;
            recentFolders[key ?? ""] = Path.GetDirectoryName(d.FileName);
            return d.FileName;
        }

        /// <summary>Makes window a child of owner, a WPF Window or a WinForms window.</summary>
        internal static void SetOwner(Window window, object owner)
        {
            if (owner is Window w)
                window.Owner = w;
            else if (owner is System.Windows.Forms.IWin32Window f)
                new WindowInteropHelper(window).Owner = f.Handle;
        }
    }
}
