using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    // EFile members the program calls (null/false on failure, with a log line, like the rest of EFile).
    public static partial class EFile
    {
        /// <summary>Told the file name chosen in every save dialog (the test robot records them).</summary>
        public static Action<string> onFileSave;

        public static string Exists(string fn) => Exists(fn, false);

        private static T tryLog<T>(string what, string fn, Func<T> f, T failed)
        {
            try { return f(); }
            catch (Exception e) { ECrashLog.sLogMessage(what + " " + fn + ": " + e.Message); return failed; }
        }

        /// <summary>The lines of the text file; null when it can't be read.</summary>
        public static string[] ReadAllLines(string fn, Encoding enc = null, bool isverbose = true)
        {
            if (!File.Exists(fn)) { if (isverbose) ECrashLog.sLogMessage("File not found: " + fn); return null; }
            return tryLog("ReadAllLines", fn, () => File.ReadAllLines(fn, enc ?? Encoding.UTF8), null);
        }

        public static bool WriteAllText(string fn, string text) => tryLog("WriteAllText", fn, () => { File.WriteAllText(fn, text); return true; }, false);
        public static bool WriteAllBytes(string fn, byte[] data) => tryLog("WriteAllBytes", fn, () => { File.WriteAllBytes(fn, data); return true; }, false);
        public static bool Copy(string from, string to, bool overwrite) => tryLog("Copy", from, () => { File.Copy(from, to, overwrite); return true; }, false);

        /// <summary>Moves the file; an existing target is replaced only when overwrite is set.</summary>
        public static bool Move(string from, string to, bool overwrite = false)
        {
            return tryLog("Move", from, () =>
            {
                if (overwrite && File.Exists(to)) File.Delete(to);
                File.Move(from, to);
                return true;
            }, false);
        }

        public static FileInfo GetFileInfo(string fn) => tryLog("GetFileInfo", fn, () => new FileInfo(fn), null);

        /// <summary>A writer appending to the file (made when missing); null when it can't be opened.</summary>
        public static StreamWriter appendFile(string fn) => tryLog("appendFile", fn, () => new StreamWriter(fn, true), null);

        public static Stream readFileStream(string fn) => tryLog("readFileStream", fn, () => (Stream)new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), null);

        /// <summary>A new empty file in the temp folder, open for writing (deleted when closed).</summary>
        public static FileStream OpenTempFile()
        {
            string fn = Path.Combine(EUtil.getTempFolder(), Guid.NewGuid().ToString("N") + ".tmp");
            return new FileStream(fn, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
        }

        /// <summary>True when writing was given up (the file could not be opened, so no writer was made).</summary>
        public static bool isAborted(StreamWriter sw) => sw == null;

        /// <summary>Copies the folder's files into target (made when missing), sub folders too when recursive.</summary>
        public static void DirectoryCopy(string source, string target, bool recursive)
        {
            Directory.CreateDirectory(target);
            foreach (var f in Directory.GetFiles(source)) File.Copy(f, Path.Combine(target, Path.GetFileName(f)), true);
            if (recursive)
                foreach (var d in Directory.GetDirectories(source)) DirectoryCopy(d, Path.Combine(target, Path.GetFileName(d)), true);
        }

        /// <summary>
        /// Asks for a file to open; the folder chosen last under caption (kept in Recent) is offered again
        /// unless initialDir is given. Null when cancelled.
        /// </summary>
        public static string openFileDialog(string filter, string initialDir = null, string caption = null)
        {
            using (var d = new OpenFileDialog { Filter = filter })
            {
                if (caption != null) d.Title = caption;
                string key = "EFile.open." + (caption ?? filter);
                string dir = initialDir ?? Recent.getString(key, null);
                if (dir != null && Directory.Exists(dir)) d.InitialDirectory = dir;
                if (d.ShowDialog() != DialogResult.OK) return null;
                Recent.setString(key, Path.GetDirectoryName(d.FileName));
                return d.FileName;
            }
        }

        /// <summary>Asks for a folder; null when cancelled.</summary>
        public static string openFolderDialog(string description = null)
        {
            using (var d = new FolderBrowserDialog { Description = description ?? "" })
                return d.ShowDialog() == DialogResult.OK ? d.SelectedPath : null;
        }
    }
}
