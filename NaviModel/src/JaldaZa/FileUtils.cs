using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Utils;

namespace JaldaZa
{
    /// <summary>
    /// File helpers of the project sync: the named filter lists (words or paths whose files are
    /// not synced, e.g. "Remote"), kept one entry per line in Filters\&lt;name&gt;.txt in the program
    /// data folder, and small file checks.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>The file list a NaviScan master serves (NS_FileListing).</summary>
        public class NaviScanFileListing
        {
            public List<string> fileList = new List<string>();
        }

        private static string filtersFolder => Path.Combine(EUtil.GetProgramDataFolder(), "Filters");

        private static string filterFile(string name) => Path.Combine(filtersFolder, name + ".txt");

        /// <summary>The entries of the filter list name (empty when it has none).</summary>
        public static List<string> ReadFilters(string name)
        {
            string file = filterFile(name);
            if (!File.Exists(file))
                return new List<string>();
            return File.ReadAllLines(file).Select(k => k.Trim()).Where(k => k.Length > 0).ToList();
        }

        /// <summary>Writes the filter list name with the given entries (none when null).</summary>
        public static void WriteDefaultFiltersToFile(string name, IEnumerable<string> filters)
        {
            Directory.CreateDirectory(filtersFolder);
            File.WriteAllLines(filterFile(name), filters ?? Enumerable.Empty<string>());
        }

        /// <summary>Adds entry to the filter list name unless it is there.</summary>
        public static void AddFilterToFile(string entry, string name)
        {
            List<string> filters = ReadFilters(name);
            if (filters.Contains(entry, StringComparer.OrdinalIgnoreCase))
                return;
            filters.Add(entry);
            WriteDefaultFiltersToFile(name, filters);
        }

        /// <summary>Takes entry out of every filter list.</summary>
        public static void RemoveFilter(string entry)
        {
            if (!Directory.Exists(filtersFolder))
                return;
            foreach (string file in Directory.GetFiles(filtersFolder, "*.txt"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                List<string> filters = ReadFilters(name);
                if (filters.RemoveAll(k => string.Equals(k, entry, StringComparison.OrdinalIgnoreCase)) > 0)
                    WriteDefaultFiltersToFile(name, filters);
            }
        }

        /// <summary>True when text contains any of the words (case ignored).</summary>
        public static bool WordContains(string text, IEnumerable<string> words)
        {
            return text != null && words.Any(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>True when the file name hits the "Remote" filter list.</summary>
        public static bool FilterBlacklistsWord(string filename) => WordContains(filename, ReadFilters("Remote"));

        /// <summary>True when no other process holds the file (or there is no file).</summary>
        public static bool IsFileReady(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    return true;
            }
            catch (FileNotFoundException)
            {
                return true;
            }
            catch (DirectoryNotFoundException)
            {
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>The name a download is written to before it replaces target (beside it).</summary>
        public static string GetTempName(string target) => target + ".part";
    }
}
