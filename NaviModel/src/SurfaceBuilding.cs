/*
 * Checks whether a new named surface may be added to a surface database, and clears or reserves
 * its map file entry. It also stores surface equations by name in surfaces.ini under the program
 * data folder, and rewrites an equation's letter variables as map file names. addExtraSurface
 * compares the request with the database's displayers and asks the user before replacing an
 * existing surface. WriteEquationSettings loads the whole ini through ReadEquationSettings,
 * changes one entry and writes every entry back. The nested comparer lets int arrays of at least
 * three elements act as dictionary or set keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Alvetro.Common.DTM.Maps;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM;
using PhotogrammetryUtils;

namespace NaviModel
{
    public class SurfaceBuilding
    {
        /// <summary>
        /// Returns false when the request matches a stock surface or the user declines an
        /// overwrite; otherwise it may clear the existing maps for mapfn and returns true. The
        /// displayer checks run first, so not even overwriteSurface gets past a stock-surface
        /// match.
        /// </summary>
        public static bool addExtraSurface(string mapfn, string name, NaviModelBaseDB db, bool targetIsSource, bool overwriteSurface)
        {
            foreach (var displayer in Alvetro.Common.DTM.Maps.GeometryMapDisplayer.getDisplayers(db))
            {
                var surfaceName = displayer.name();
                var surfaceMapfn = displayer.GetMapFilename();
                if (surfaceName.ToLower() == "flat")  // No trying to change name of Flat (may cause messed up results)
                    continue;

                // && binds tighter than ||, so this reads: the names match ignoring case and the
                // displayer is Minimum, Maximum or Count, or name is average in any case and the
                // displayer is Average. For example, "maximum" against displayer "Maximum" is
                // refused.
                if (name.ToLower() == surfaceName.ToLower() && 
                    (surfaceName == "Minimum" || surfaceName == "Maximum" || surfaceName == "Count") || 
                    name.ToLower() == "Average".ToLower() && surfaceName == "Average")
                {
                    EMessageBox.ShowWarning("Model type \"" + name + "\" already exists as a stock surface. If you want to recalculate this model type, choose \"Recalculate Surfaces...\" on the context menu.", "Create Surfaces");
                    return false;
                }

                // The same refusal keyed on the map file: mapfn matches the file of Minimum,
                // Maximum or Count ignoring case, or mapfn is depth.map in any case while an
                // Average displayer exists.
                if (mapfn.ToLower() == surfaceMapfn.ToLower() && 
                    (surfaceName == "Minimum" || surfaceName == "Maximum" || surfaceName == "Count") ||
                    mapfn.ToLower() == "depth.map" && surfaceName == "Average")
                {
                    EMessageBox.ShowWarning("Model type \"" + name + "\" already exists as a stock surface. If you want to recalculate this model type, choose \"Recalculate Surfaces...\" on the context menu.", "Create Surfaces");
                    return false;
                }
            }

            // The first lookup passes false as the create flag; -1 means mapfn has no entry yet,
            // and then no question is asked.
            var id = db.getFileID(mapfn, false);
            // With overwriteSurface the maps are removed without a prompt, even when id is -1.
            if(overwriteSurface)
            {
                db.removeAllMaps(id);
            }
            else if (id != -1)
            {
                // A dialog result of 0 continues; any other result returns false. When
                // targetIsSource is true, the existing maps are left in place.
                bool cancel = EMessageBox.ShowWarning("Model type \"" + name + "\" already exists. Do you want to overwrite it?", "Create Surfaces", "OK|Cancel") == 0;
                if (cancel)
                {
                    if (!targetIsSource)
                        db.removeAllMaps(id);
                }
                else
                    return false;
            }

            // This second lookup passes true as the create flag and runs after any removal above.
            var name2 = db.getFileID(mapfn, true);
            return true;
        }

        /// <summary>
        /// Read-modify-write: the whole file is rewritten, so a new equation for name replaces the
        /// old one and other names are kept. If ReadEquationSettings throws, the dictionary stays
        /// empty and the add is skipped, so no lines are written.
        /// </summary>
        public static void WriteEquationSettings(string equation, string name)
        {
            var fileName = Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "Surfaces\\surfaces.ini");
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            Dictionary<string, string> equations = new Dictionary<string, string>();
            List<string> equationdata = new List<string>();

            try
            {
                equations = ReadEquationSettings();
                if (equations.ContainsKey(name))
                    equations[name] = equation;
                else
                    equations.Add(name, equation);
                
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage(e.ToString());
            }

            try
            {
                // One "name,equation" line per entry. Everything after the first comma is read back
                // as the equation.
                equationdata.AddRange(equations.Select(setting => setting.Key + "," + setting.Value));
                File.WriteAllLines(fileName, equationdata);
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage(e.ToString());
            }
        }

        /// <summary>
        /// Lowercases the equation, then turns each variable letter into its displayer's map file
        /// name in angle brackets. Example: "A-B" with A on depth.map and B on max.map gives "a-b",
        /// then "&lt;a&gt;-&lt;b&gt;", then "&lt;depth.map&gt;-&lt;max.map&gt;". Every occurrence
        /// of a letter is wrapped, including letters inside longer words, and file names keep their
        /// own case.
        /// </summary>
        public static string replace_letters_with_mapfns(string equation, Dictionary<char, Alvetro.Common.DTM.Maps.GeometryMapDisplayer> variableDictionary)
        {
            var tempEquation = equation.ToLower();
            foreach (char letter in variableDictionary.Keys)
            {
                string letterString = letter.ToString().ToLower();
                tempEquation = tempEquation.Replace(letterString, "<" + letterString + ">"); // Replace the letter with <letter> so as to not overwrite the letter then the mapfn
            }
            foreach (KeyValuePair<char, Alvetro.Common.DTM.Maps.GeometryMapDisplayer> kv in variableDictionary)
            {
                var letterString = kv.Key.ToString().ToLower();
                var mapfn = kv.Value.GetMapFilename();
                tempEquation = tempEquation.Replace("<" + letterString + ">", "<" + mapfn + ">");
            }
            return tempEquation;
        }

        /// <summary>
        /// Returns an empty dictionary when the file is missing or cannot be read, and skips bad
        /// lines one at a time. A repeated name makes Add throw, so the first line for that name
        /// wins.
        /// </summary>
        public static Dictionary<string, string> ReadEquationSettings()
        {
            var readFileName = Path.Combine(EUtil.GetProgramDataFolder(), "Surfaces\\surfaces.ini");
            if (!Directory.Exists(Path.GetDirectoryName(readFileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(readFileName));

            var surfaceEquations = new Dictionary<string, string>();
            if (File.Exists(readFileName))
            {
                var surfaces = new List<string>();
                try
                {
                    var equations = File.ReadAllLines(readFileName).ToList();
                    foreach (string equationline in equations)
                    {
                        try
                        {
                            // The line is split at the first comma only. A line without a comma
                            // throws on equation[1] and is logged and skipped.
                            var equation = equationline.Split(new[] { ',' }, 2);
                            surfaceEquations.Add(equation[0], equation[1]);
                        }
                        catch (Exception e)
                        {
                            ECrashLog.sLogMessage(e.ToString());
                        }
                    }

                    return surfaceEquations;
                }
                catch (Exception e)
                {
                    ECrashLog.sLogMessage(e.ToString());
                    return surfaceEquations;
                }
            }
            else
                return surfaceEquations;
        }

        /// <summary>
        /// Equality looks at indices 0, 1 and 2 only, so both arrays need at least three elements;
        /// the hash folds in every element. For {1, 2, 3}: 0*397^1 = 1, 1*397^2 = 399, 399*397^3 =
        /// 158400.
        /// </summary>
        public class intArrayComparer : IEqualityComparer<int[]>
        {
            public bool Equals(int[] x, int[] y)
            {
                return x[0] == y[0] && x[1] == y[1] && x[2] == y[2];
            }

            public int GetHashCode(int[] x)
            {
                int hashCode = 0;
                for (int i = 0; i < x.Length; i++)
                {
                    // 397 a prime
                    hashCode = (hashCode * 397) ^ x[i];
                };
                return hashCode;
            }
        }
    }
}
