/*
 * Reads a text file of KEY=VALUE lines into a sorted map with case-insensitive keys and returns
 * typed values from it. A getter returns the stored value when the key exists. When the key is
 * missing, the getter puts the default into the map and saves the whole map at once, both to this
 * file and to settings.txt in each sibling folder, where only missing keys are added. A map loaded
 * from a stream has no file name, so its saves write nothing. update reloads the file and reports
 * what changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using System.Globalization;

namespace NaviModel
{ 
    // A class that makes reading, update and saving files easier
    // The class takes any text-file with lines formatted as: KEY=VALUE.
    // The class provides an easy method for changing a single line in the text-file, adding lines etc.
    public class MapFile
    {
        private string fn;
        private SortedDictionary<string, string> map;

        public MapFile(string fn)
        {
            this.fn = fn;
            map = load(fn);
        }
        /// <summary>
        /// Keeps no file name, so getters still add defaults to the map but save skips writing.
        /// </summary>
        public MapFile(Stream settingsStream, string name)
        {
            map = load(settingsStream);
        }

        private void onFileUpdated()
        {
            map = load(fn);
        }

        /// <summary>
        /// Returns the old pairs not found unchanged after reloading: the old values of changed
        /// keys and keys that were removed; keys that appear only in the new file are not reported.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> update()  // keys in both but different
        {
            var oldlist = map.ToList();
            map = load(fn);
            return oldlist.Except(map);
        }

        /// <summary>
        /// A missing or unreadable file is logged and yields an empty map, so getters fall back to
        /// their defaults and write them out.
        /// </summary>
        private static SortedDictionary<string, string> load(string fn)
        {
            try
            {
                return load(File.OpenRead(fn));
            }
            catch (Exception e)
            {
                Alvetro.Utils.ECrashLog.sLogMessage(@"54jk534 load mapfile " + e.Message);
                return new SortedDictionary<string, string>();
            }
        }

        /// <summary>
        /// The StreamReader disposes the stream it reads, including the one opened by the file
        /// overload.
        /// </summary>
        private static SortedDictionary<string, string> load(Stream settingsStream)
        {
            var newSettings = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var file = new StreamReader(settingsStream))
                {
                    string line;
                    while ((line = file.ReadLine()) != null)
                    {
                        // Lines starting with # are skipped, and only lines with exactly one '='
                        // are kept, so a value that contains '=' is dropped.
                        if (!line.StartsWith(@"#")) // remark row..
                        {
                            var tabPos = line.Split('=');
                            if (tabPos.Length == 2)
                            {
                                try 
                                {
                                    // A value that matches an earlier key takes that key's value:
                                    // after A=1, the line B=A stores 1 for B. A repeated key makes
                                    // Add throw; the error is logged and the first value stays.
                                    if (newSettings.ContainsKey(tabPos[1]))
                                        newSettings.Add(tabPos[0], newSettings[tabPos[1]]);
                                    else
                                        newSettings.Add(tabPos[0], tabPos[1]); 
                                }
                                catch (Exception e)
                                {
                                    Alvetro.Utils.ECrashLog.sLogMessage(@"Recent.Load()/mapadd: "+e.Message);
                                }
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Alvetro.Utils.ECrashLog.sLogMessage(@"5fgdss4 load mapfile " + e.Message);
            }
            return newSettings;
        }
        /// <summary>
        /// Writes only the loaded pairs, so remark lines disappear and alias values are written out
        /// already resolved.
        /// </summary>
        private void save(SortedDictionary<string, string> map)
        {
            if (map == null) return;
            if (fn == null) return;
            save(map, fn);
            saveMissingKeysIntoTheOtherThemes(map, fn);
        }
        /// <summary>
        /// Goes two folders up from the file: for themes/Dark/settings.txt it visits every folder
        /// under themes, including Dark itself. A folder without settings.txt loads as an empty map
        /// and gets a new file holding every key; values already present in a folder are never
        /// overwritten.
        /// </summary>
        private static void saveMissingKeysIntoTheOtherThemes(SortedDictionary<string, string> map, string fn)
        {
            foreach (var themepath in Directory.GetDirectories(Path.GetDirectoryName(Path.GetDirectoryName(fn))))
            {
                var settingspath = themepath+"/settings.txt";
                SortedDictionary<string, string> themeMap = load(settingspath);
                foreach (var pair in map)
                {
                    string val = null;
                    if(!themeMap.TryGetValue(pair.Key, out val))
                    {
                        themeMap[pair.Key] = pair.Value;
                    }
                }
                save(themeMap, settingspath);
            }
        }
        /// <summary>
        /// Write errors are ignored without logging.
        /// </summary>
        private static void save(SortedDictionary<string, string> map, string fn)
        {
            try
            {
                StreamWriter file = new StreamWriter(fn);
                foreach (var d in map)
                {
                    file.WriteLine(d.Key + @"=" + d.Value);
                }
                file.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A value like SystemColors.Control resolves to that SystemColors property. An unknown
        /// name falls through to the R;G;B parse and gives the default. A stored value that fails
        /// to parse also gives the default and is not written back; only a missing key gets stored.
        /// </summary>
        public Color getColor(string name, Color defaultValue)
        {
            if (string.IsNullOrEmpty(name)) return defaultValue;
            var newcolor = defaultValue;
            string val;
            if (map.TryGetValue(name, out val))
            {
                if (val.StartsWith("SystemColors"))
                {
                    string ss = val.Replace("SystemColors.", "");
                    var prop = typeof(SystemColors).GetProperties().FirstOrDefault(col => ss == col.Name);
                    if(prop!=null)
                    {
                        return (System.Drawing.Color)prop.GetValue(null);
                    }
                }
                var csrgb = val.Split(';');
                if (csrgb.Length == 3)
                {
                    int red, green, blue;
                    bool succeeded = true;
                    // The non-short-circuit & runs all three TryParse calls, which the compiler
                    // needs before the three values are read below.
                    succeeded = succeeded & int.TryParse(csrgb[0], out red);
                    succeeded = succeeded & int.TryParse(csrgb[1], out green);
                    succeeded = succeeded & int.TryParse(csrgb[2], out blue);
                    red = Geometry.limit(red, 0, 255);
                    green = Geometry.limit(green, 0, 255);
                    blue = Geometry.limit(blue, 0, 255);
                    if (succeeded)
                    {
                        newcolor = Color.FromArgb(red, green, blue);
                    }
                }

                return newcolor;
            }
            setColor(name, defaultValue);
            return defaultValue;
        }

        private void setColor(string name, Color c)
        {
            if (string.IsNullOrEmpty(name)) return;
            // Alpha is not stored; a color is written as R;G;B, such as 0;175;216.
            map[name] = c.R.ToString() + ";" + c.G.ToString() + ";" + c.B.ToString();
            save(map);
        }

        public bool getBool(string name, bool defaultValue)
        {
            if (string.IsNullOrEmpty(name)) return defaultValue;

            string val;
            if (map.TryGetValue(name, out val))
            {
                // After lowercasing, yes, true and on mean true; any other stored text means
                // false.
                val = val.ToLower();
                if (val == "yes") return true;
                if (val == "true") return true;
                if (val == "on") return true;
                return false;
            }
            setBool(name, defaultValue);
            return defaultValue;
        }
        private void setBool(string name, bool b)
        {
            if (string.IsNullOrEmpty(name)) return;
            map[name] = (b ? "yes" : "no");
            this.save(map);
        }

        public double getDouble(string name, double defaultValue)
        {
            if (string.IsNullOrEmpty(name)) return defaultValue;
            double val = defaultValue;
            string strval;
            if (map.TryGetValue(name, out strval))
            {
                // Uses the invariant culture, so a dot is the decimal separator. A value that
                // fails to parse gives 0 rather than the default, because TryParse sets its output
                // to 0.
                double.TryParse(strval, NumberStyles.Number, CultureInfo.InvariantCulture, out val);
            }
            else
            {
                setDouble(name, defaultValue);
            }
            return val;
        }

        private void setDouble(string name, double d)
        {
            if (string.IsNullOrEmpty(name)) return;
            map[name] = d.ToString(CultureInfo.InvariantCulture);
            this.save(map);
        }

        public int getInt(string name, int defaultValue)
        {
            if (string.IsNullOrEmpty(name)) return defaultValue;
            int val = defaultValue;
            string strval;
            if (map.TryGetValue(name, out strval))
            {
                // As in getDouble, a stored value that cannot be parsed returns 0, not the
                // default.
                int.TryParse(strval, NumberStyles.Number, CultureInfo.InvariantCulture, out val);
            }
            else
            {
                setInt(name, defaultValue);
            }
            return val;
        }

        /// <summary>
        /// Public, unlike the other setters; each call saves the whole map and fills in the sibling
        /// theme folders.
        /// </summary>
        public void setInt(string name, int d)
        {
            if (string.IsNullOrEmpty(name)) return;
            map[name] = d.ToString(CultureInfo.InvariantCulture);
            this.save(map);
        }
    }
}
