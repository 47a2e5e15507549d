/*
 * Holds an optional mapping from lower-cased column names to column indices and answers lookups
 * against it. When no mapping is set, every property is included, IndexOf returns 0 and no items
 * remain. ToString writes each pair as "Name: key Index: value" with no separator, and the string
 * constructor splits that text back into pairs.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro;
using Alvetro.Utils;
using System.Diagnostics;

namespace NaviModel.Event
{
    public class TableSetup
    {
        Dictionary<string, int> ColumnIndex;

        /// <summary>
        /// Returns a read-only view over the dictionary, or null when none is set.
        /// </summary>
        public IReadOnlyDictionary<string, int> GetColumnIndex()
        {
            if(ColumnIndex == null)
            {
                return null;
            }
            return new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(ColumnIndex);
        }

        /// <summary>
        /// Copies the map with lower-cased keys; keys that differ only in case collapse, and the
        /// last one enumerated wins.
        /// </summary>
        public TableSetup(Dictionary<string, int> columnIndex)
        {
            if (columnIndex != null)
            {
                ECrashLog.sLogMessage("FISH-84561");
                ECrashLog.sLogMessage(new StackTrace().ToString());
                var tmpDictionary = new Dictionary<string, int>();
                foreach (var kv in columnIndex)
                {
                    if (tmpDictionary.ContainsKey(kv.Key.ToLower()))
                    {
                        tmpDictionary[kv.Key.ToLower()] = kv.Value;
                    }
                    else
                    {
                        tmpDictionary.Add(kv.Key.ToLower(), kv.Value);
                    }
                }

                ColumnIndex = tmpDictionary;
            }
        }

        /// <summary>
        /// Names are matched case-insensitively by lowering them; an unknown name yields
        /// int.MaxValue.
        /// </summary>
        public int IndexOf(string name)
        {
            if (ColumnIndex == null)
            {
                return 0;
            }
            return ColumnIndex.ContainsKey(name.ToLower()) ? ColumnIndex[name.ToLower()] : int.MaxValue;
        }
        public bool IncludeProperty(string name)
        {
            if (ColumnIndex == null)
            {
                return true;
            }
            return ColumnIndex.ContainsKey(name.ToLower());
        }
        /// <summary>
        /// Lists mapped names missing from the given dictionary, using that dictionary's own key
        /// comparison.
        /// </summary>
        public List<string> GetRemaningItems(Dictionary<string, int> vAlreadyIncludedItems)
        {
            if (ColumnIndex == null)
            {
                return new List<string>();
            }
            var allItem = ColumnIndex.Keys.Where(key => !vAlreadyIncludedItems.ContainsKey(key));
            return allItem.ToList();
        }

        public override string ToString()
        {
            if (ColumnIndex == null)
            {
                return string.Empty.ToString();
            }
            return ColumnIndex.Keys.Aggregate(string.Empty, (current, key) => current + string.Format("Name: {0} Index: {1}", key, ColumnIndex[key]));
        }

        public TableSetup()
        { }

        /// <summary>
        /// Parses the ToString format. Example: "Name: a Index: 1Name: b Index: 2" splits into "a
        /// ", "1", "b ", "2"; keys are trimmed and each pair whose value parses as an integer is
        /// added. Fewer than two pieces leaves the mapping unset.
        /// </summary>
        public TableSetup(string str)
        {
            var substrings = str.Split(new string[] { "Name: ", "Index: " }, StringSplitOptions.RemoveEmptyEntries);
            if (substrings.Length >= 2)
            {
                ECrashLog.sLogMessage("FISH-54476:"+ str);
                ECrashLog.sLogMessage(new StackTrace().ToString());
                for (int i = 0; i < substrings.Length; i += 2)
                {
                    var key = substrings[i].TrimEnd();
                    if (int.TryParse(substrings[i + 1], out int value))
                    {
                        if (ColumnIndex == null)
                        {
                            ColumnIndex = new Dictionary<string, int>();
                        }
                        ColumnIndex.Add(key, value);
                    };
                }
            }
        }
    }
}
