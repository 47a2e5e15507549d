/*
 * Saves and restores two settings files, the recent-files list and NMSettings.ini, by copying each
 * one to a sibling file with "bu" appended. RestoreSettings copies the backups back, deletes them,
 * reloads the options and refreshes all views.
 */
using System;
using System.IO;

namespace NaviModel
{
    class RobotHelp
    {

        public static void BackupSettings()
        {
            Backup(Alvetro.Utils.Recent.getPath());
            Backup(Alvetro.Utils.EUtil.GetProgramDataFolder() + "\\NMSettings.ini");
        }

        public static void RestoreSettings()
        {
            RestoreFiles();
            GlobalSingleton.NaviModelOptions = NaviModelOptions.FromProgramData();
            GlobalSingleton.updateAllViews();
        }
        public static void RestoreFiles()
        {
            Restore(Alvetro.Utils.EUtil.GetProgramDataFolder() + "\\NMSettings.ini");
            Restore(Alvetro.Utils.Recent.getPath());
        }
        private static void Backup(string fn)
        {
            var fnbu = fn + "bu";
            // An existing backup is never overwritten, so repeated calls keep the earliest saved
            // state.
            if (!File.Exists(fnbu) && File.Exists(fn))
            {
                File.Copy(fn, fnbu);
            }
        }

        private static void Restore(string fn)
        {
            // Failures are swallowed, so a failed restore of one file does not stop the other.
            try
            {
                var fnbu = fn + "bu";
                if (File.Exists(fnbu))
                {
                    File.Copy(fnbu, fn, true);
                    File.Delete(fnbu);
                }
            }
            catch (Exception)
            { }
        }

        public static bool IsAnimating()
        {
            return Alvetro.Common.MGeometry.EAnimationManager.Instance().IsAnimating();
        }
    }
}
