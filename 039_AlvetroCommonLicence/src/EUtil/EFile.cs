using System.IO;
using Microsoft.Win32;

namespace Alvetro.Common.Licence.EUtil
{
    /// <summary>
    /// File dialogs that remember the folder last used under a setting name (HKCU\Software\Alvetro\FileDialogs).
    /// </summary>
    public static class EFile
    {
        private const string Key = @"HKEY_CURRENT_USER\Software\Alvetro\FileDialogs";

        /// <summary>
        /// Asks where to save. Returns the chosen path, or null when cancelled.
        /// </summary>
        public static string saveFileDialog(string filter, string defaultPath = null, string settingName = null, string title = null)
        {
            var dialog = new SaveFileDialog { Filter = filter };
            if (title != null)
                dialog.Title = title;
            if (!string.IsNullOrEmpty(defaultPath))
            {
                dialog.FileName = Path.GetFileName(defaultPath);
                dialog.InitialDirectory = Path.GetDirectoryName(defaultPath);
            }
            var last = GetLastFolder(settingName);
            if (last != null)
                dialog.InitialDirectory = last;
            if (dialog.ShowDialog() != true)
                return null;
            SetLastFolder(settingName, Path.GetDirectoryName(dialog.FileName));
            return dialog.FileName;
        }

        internal static string GetLastFolder(string settingName)
        {
            if (string.IsNullOrEmpty(settingName))
                return null;
            try
            {
                var folder = Registry.GetValue(Key, settingName, null) as string;
                return Directory.Exists(folder) ? folder : null;
            }
            catch
            {
                return null;
            }
        }

        internal static void SetLastFolder(string settingName, string folder)
        {
            if (string.IsNullOrEmpty(settingName))
                return;
            try
            {
                Registry.SetValue(Key, settingName, folder);
            }
            catch
            {
            }
        }
    }
}
