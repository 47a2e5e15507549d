/*
 * Holds all values in one dictionary, loaded lazily from the file on first access and kept for the
 * life of the process, and every setter rewrites the whole file. Access goes through _lock. The
 * typed getters and setters convert to and from invariant strings over getString and setString,
 * while escape and unescape keep newlines and '=' out of the raw lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Alvetro.Utils
{
    /// <summary>
    /// Values the user entered last (dialog inputs, folders, "don't show again" choices), kept
    /// per key in recent.txt of the user's application data folder, one "key=value" a line.
    /// </summary>
    public static partial class Recent
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Null until load first runs; after that the file is never read again, so changes other
        /// processes make to it are not seen.
        /// </summary>
        private static Dictionary<string, string> values;

        public static string FileName
        {
            get
            {
                // Building the path also creates the folder, so merely reading FileName may touch
                // the disk.
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ALVETRO", EUtil.GetApplicationName());
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "recent.txt");
            }
        }

        private static Dictionary<string, string> load()
        {
            if (values != null) return values;
            values = new Dictionary<string, string>();
            try
            {
                // An IOException leaves whatever was parsed before it, possibly nothing, as the
                // values.
                if (File.Exists(FileName))
                    foreach (string line in File.ReadAllLines(FileName))
                    {
                        int i = line.IndexOf('=');
                        // Lines with no '=' or with an empty key are skipped; escaped keys hold no
                        // '=', so the first one always splits key from value.
                        if (i > 0) values[unescape(line.Substring(0, i))] = unescape(line.Substring(i + 1));
                    }
            }
            catch (IOException)
            {
            }
            return values;
        }

        private static void save()
        {
            var lines = new List<string>();
            foreach (var kv in values) lines.Add(escape(kv.Key) + "=" + escape(kv.Value));
            try
            {
                // A failed write is ignored and the new value stays in memory for this process.
                File.WriteAllLines(FileName, lines);
            }
            catch (IOException)
            {
            }
        }

        private static string escape(string s)
        {
            // Backslashes are doubled first so that those added by the later replacements are not
            // doubled again: key a=b becomes a\eb, and value c\d becomes c\\d.
            return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
        }

        private static string unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // A backslash takes the next character as is unless it is n, r or e; a lone
                // trailing backslash is kept.
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static string getString(string key, string defaultValue)
        {
            if (key == null) return defaultValue;
            lock (_lock) return load().TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void setString(string key, string value)
        {
            if (key == null) return;
            lock (_lock)
            {
                // A null value is saved as an empty string, so doKeyExist becomes true for that
                // key.
                load()[key] = value ?? "";
                save();
            }
        }

        public static double getDouble(string key, double defaultValue)
        {
            string s = getString(key, null);
            return s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : defaultValue;
        }

        public static void setDouble(string key, double value)
        {
            // The round-trip format R keeps the exact double on reload.
            setString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static bool getBool(string key, bool defaultValue)
        {
            string s = getString(key, null);
            // bool.ToString writes True or False and bool.TryParse ignores case, so the pair
            // round-trips.
            return s != null && bool.TryParse(s, out bool b) ? b : defaultValue;
        }

        public static void setBool(string key, bool value)
        {
            setString(key, value.ToString());
        }
    
        /// <summary>The file the values are kept in.</summary>
        public static string getPath()
        {
            return FileName;
        }

        public static bool doKeyExist(string key)
        {
            lock (_lock) return key != null && load().ContainsKey(key);
        }

        public static System.Drawing.Color getColor(string key, System.Drawing.Color defaultValue)
        {
            string s = getString(key, null);
            return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb) ? System.Drawing.Color.FromArgb(argb) : defaultValue;
        }

        public static void setColor(string key, System.Drawing.Color value)
        {
            // Stored as the signed 32-bit ARGB integer, which is negative whenever alpha is 128 or
            // more.
            setString(key, value.ToArgb().ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The value kept by name; the default when missing or no longer a member of T.</summary>
        public static T getEnum<T>(string key, T defaultValue) where T : struct
        {
            string s = getString(key, null);
            // Enum.TryParse also accepts numeric strings; Enum.IsDefined then rejects those that
            // name no member.
            return s != null && Enum.TryParse(s, out T v) && Enum.IsDefined(typeof(T), v) ? v : defaultValue;
        }

        public static void setEnum<T>(string key, T value) where T : struct
        {
            setString(key, value.ToString());
        }
    }
}
