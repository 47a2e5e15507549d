using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>
    /// File access with the program's error handling: a file that cannot be opened gives null and,
    /// unless asked to stay quiet, an error message naming the file; opened files are noted in
    /// the crash log.
    /// </summary>
    public static partial class EFile
    {
        private static void report(Exception e, string fn, bool verbose)
        {
            ECrashLog.sLogMessage("EFile: " + fn + ": " + e.Message);
            if (verbose && !TestRobotForm.playing)
                EMessageBox.ShowError(e.Message + "\n" + fn, "File error");
        }

        /// <summary>A new text file (replacing any old one); null when it cannot be created.</summary>
        public static StreamWriter writeFile(string fn, bool silent = false)
        {
            try
            {
                ECrashLog.sLogMessage("Write file: " + fn);
                return new StreamWriter(fn, false);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                report(e, fn, !silent);
                return null;
            }
        }

        public static Stream writeFileStream(string fn, bool silent = false)
        {
            try
            {
                ECrashLog.sLogMessage("Write file: " + fn);
                return new FileStream(fn, FileMode.Create, FileAccess.Write);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                report(e, fn, !silent);
                return null;
            }
        }

        /// <summary>The text file opened for reading (encoding from its byte order mark, else enc or UTF-8); null when missing or locked.</summary>
        public static StreamReader readTextFile(string fn, bool isverbose = true, Encoding enc = null)
        {
            try
            {
                ECrashLog.sLogMessage("Read file: " + fn);
                return new StreamReader(new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), enc ?? Encoding.UTF8, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                report(e, fn, isverbose);
                return null;
            }
        }

        public static BinaryReader readFile(string fn, bool isverbose = true)
        {
            try
            {
                ECrashLog.sLogMessage("Read file: " + fn);
                return new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                report(e, fn, isverbose);
                return null;
            }
        }

        /// <summary>The whole text of the file; null when it cannot be read.</summary>
        public static string ReadAllText(string fn, bool isverbose = true, Encoding enc = null)
        {
            using (var sr = readTextFile(fn, isverbose, enc))
                return sr?.ReadToEnd();
        }

        /// <summary>Deletes the file if it exists; false when it exists and cannot be deleted.</summary>
        public static bool Delete(string fn, bool silent = false)
        {
            try
            {
                if (File.Exists(fn)) File.Delete(fn);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                report(e, fn, !silent);
                return false;
            }
        }

        /// <summary>
        /// Asks where to save; the folder chosen last under settingName (kept in Recent) is offered
        /// again. Returns the chosen path, or null when cancelled.
        /// </summary>
        public static string saveFileDialog(string filter, string defaultPath = null, string settingName = null, string title = null)
        {
            using (var dialog = new SaveFileDialog { Filter = filter })
            {
                if (title != null) dialog.Title = title;
                if (!string.IsNullOrEmpty(defaultPath))
                {
                    if (Directory.Exists(defaultPath)) dialog.InitialDirectory = defaultPath;
                    else
                    {
                        dialog.FileName = Path.GetFileName(defaultPath);
                        dialog.InitialDirectory = Path.GetDirectoryName(defaultPath);
                    }
                }
                string last = settingName != null ? Recent.getString("EFile." + settingName, null) : null;
                if (last != null && Directory.Exists(last)) dialog.InitialDirectory = last;
                if (dialog.ShowDialog() != DialogResult.OK) return null;
                if (settingName != null) Recent.setString("EFile." + settingName, Path.GetDirectoryName(dialog.FileName));
                onFileSave?.Invoke(dialog.FileName);
                return dialog.FileName;
            }
        }
    }
}
