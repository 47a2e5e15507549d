/*
 * Checks a resource header for numeric #define values that appear more than once and logs an
 * EqualResourceValue warning, with a 1-based line number, for each repeat. Values already seen are
 * kept in a sorted list so duplicates can be found by binary search.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.SourceCodeChecking
{
    class File_resource_h
    {
        public static void checkFile_resource_h(string fn, IssueRepo errors)
        {
            string[] lines = System.IO.File.ReadAllLines(fn);
            List<int> values = new List<int>();

            int lineno = 0;
            foreach (string line in lines)
            {
                lineno++;
                // Only lines that start exactly with "#define" are considered; indented ones are
                // skipped.
                if (line.StartsWith("#define"))
                {
                    // #define IDI_ICON1         101

                    string[] items = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Only space is a separator, so only lines of exactly "#define NAME VALUE"
                    // qualify; tab-separated or commented lines are skipped.
                    if (items.Length != 3)
                        continue;


                    // The _APS_NEXT_* defines hold the resource editor's next-free counters rather
                    // than resource IDs, so they are excluded.
                    if (items[1] == "_APS_NEXT_RESOURCE_VALUE")
                        continue;

                    if (items[1] == "_APS_NEXT_COMMAND_VALUE")
                        continue;

                    if (items[1] == "_APS_NEXT_CONTROL_VALUE")
                        continue;

                    if (items[1] == "_APS_NEXT_SYMED_VALUE")
                        continue;

                    int value;
                    bool ok = int.TryParse(items[2], out value);
                    // The search runs even when parsing failed; its result is used only if ok.
                    int pos = values.BinarySearch(value);

                    if (ok)
                    {
                        if (pos >= 0) // already in list
                        {
                            errors.logProblem(WarningType.EqualResourceValue, fn, lineno, line, "Multiple resource #define's with value " + value);
                        }
                        else
                        {
                            // ~pos is the insertion point that keeps the list sorted; for example,
                            // 101 into [100, 102] gives ~1 and is inserted at index 1.
                            values.Insert(~pos, value);
                        }
                    }
                }
            }
        }
    }
}
