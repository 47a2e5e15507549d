using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Alvetro.Utils.Usage
{
    /// <summary>
    /// The usage statistics collected from the files UsageLogger flushes to the shared folder
    /// (usage.yyyy-MM-dd.txt: "#app=", "#userid=" headers, then owner¤item path¤count lines), added up
    /// per program, owner and item path.
    /// </summary>
    public class UsageLib
    {
        /// <summary>Where UsageLogger.writeusage(false) puts the files.</summary>
        public static string folder = @"\\fileserver.example\data\DataSets\Internal_use_only\_TestData\CrashReportsDataFiles";

        public class Entry
        {
            public string program;
            public string host;
            public string path;
            public int cnt;
            public HashSet<string> users = new HashSet<string>();
            public DateTime seen = DateTime.MinValue;
            /// <summary>The days (yyyy-MM-dd) of the files in which the item was clicked.</summary>
            public List<string> dates_of_use = new List<string>();
        }

        public List<Entry> entries = new List<Entry>();

        public static bool available()
        {
            try { return Directory.Exists(folder); }
            catch (Exception) { return false; }
        }

        /// <summary>Reads every usage file of the folder; none when it is not available.</summary>
        public static UsageLib readStats()
        {
            var lib = new UsageLib();
            if (!available())
                return lib;
            var byKey = new Dictionary<string, Entry>();
            foreach (string fn in Directory.GetFiles(folder, "usage.*.txt"))
            {
                string day = Path.GetFileNameWithoutExtension(fn).Substring("usage.".Length);
                DateTime.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date);
                string app = "", user = "";
                string[] lines;
                try { lines = File.ReadAllLines(fn); }
                catch (Exception) { continue; }
                foreach (string line in lines)
                {
                    if (line.StartsWith("#app=")) { app = line.Substring(5); continue; }
                    if (line.StartsWith("#userid=")) { user = line.Substring(8); continue; }
                    if (line.StartsWith("#")) continue;
                    string[] p = line.Split('¤');
                    if (p.Length != 3 || !int.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                        continue;
                    string key = app + "¤" + p[0] + "¤" + p[1];
                    if (!byKey.TryGetValue(key, out Entry e))
                    {
                        e = new Entry { program = app, host = p[0], path = p[1] };
                        byKey.Add(key, e);
                        lib.entries.Add(e);
                    }
                    e.cnt += n;
                    e.users.Add(user);
                    if (date > e.seen) e.seen = date;
                    if (n > 0 && !e.dates_of_use.Contains(day)) e.dates_of_use.Add(day);
                }
            }
            return lib;
        }

        /// <summary>The entry of a menu item (owner and item path as UsageLogger logs them), over all programs.</summary>
        public bool getEntry(string owner, ToolStripItem item, out Entry entry)
        {
            string path = UsageLogger.getMenuItemPath(item);
            var found = entries.Where(k => k.host == owner && k.path == path).ToList();
            entry = null;
            if (found.Count == 0)
                return false;
            entry = new Entry { host = owner, path = path, cnt = found.Sum(k => k.cnt), seen = found.Max(k => k.seen) };
            return true;
        }
    }
}
