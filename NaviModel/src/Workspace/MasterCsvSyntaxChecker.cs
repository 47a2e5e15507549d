/*
 * Checks the layout of master.csv before it is compiled and logs each problem, with a 1-based line
 * number, into the IssueRepo passed in. checkMasterCsv reads the master file once and runs every
 * check over the same lines; one check failing does not stop the others. Compile stops if any
 * issue was logged. The rules cover tabs, six-space indents, matching <name> and </name> scope
 * lines, one comma per program, no empty lines, and commas and semicolons at the same character
 * positions on every line.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.Workspace
{
    class MasterCsvSyntaxChecker
    {
        public static void checkMasterCsv(NaviModel.SourceCodeChecking.IssueRepo errors)
        {
            var fn = Compiler.GetMasterLocation();
            var a = File.ReadAllLines(fn);
            checkTabs(a, fn, errors);
            checkIndent(a, fn, errors);
            checkScopes(a, fn, errors);
            checkCommas(a, fn, errors);
            checkEmpty(a, fn, errors);
            checkAlign(a, fn, errors, ',');
            checkAlign(a, fn, errors, ';');
        }

        /// <summary>
        /// Lines are grouped by the positions of alignchar. The largest group size counts as
        /// correct, and every line in a smaller group is flagged. If 40 lines share one comma
        /// layout and 2 use another, those 2 are reported; groups tied at the largest size are all
        /// accepted.
        /// </summary>
        private static void checkAlign(string[] a, string fn, NaviModel.SourceCodeChecking.IssueRepo errors, char alignchar)
        {
            var b = getHashLinesDictionary(a, alignchar);

            var max = b.Max(k => k.Value.Count);

            foreach (var KP in b)
            {
                if (KP.Value.Count == max) continue;
                foreach (var v in KP.Value)
                {
                    errors.logProblem(NaviModel.SourceCodeChecking.WarningType.MasterCsv, fn, v, "", "Characters " + alignchar + " are not aligned");
                }
            }
        }

        /// <summary>
        /// Maps a hash of the positions to the 1-based numbers of the lines that share it; lines
        /// without the character are ignored.
        /// </summary>
        private static Dictionary<int, List<int>> getHashLinesDictionary(string[] a, char alignchar)
        {
            var commIndHash = new Dictionary<int, List<int>>();
            for (int i = 0; i < a.Length; i++)
            {
                if (!a[i].Contains(alignchar)) continue;

                var hash = getHashOfCommaIndexes(a[i], alignchar);

                if (!commIndHash.TryGetValue(hash, out var collection))
                {
                    collection = new List<int>();
                    commIndHash.Add(hash, collection);
                }
                collection.Add(i + 1);
            }

            return commIndHash;
        }

        /// <summary>
        /// Lines with the character at the same indexes get the same value from Hash.
        /// </summary>
        private static int getHashOfCommaIndexes(string line, char alignchar)
        {
            Hash h = default;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == alignchar) h.add(i);
            }
            return h.val;
        }

        private static void checkEmpty(string[] a, string fn, NaviModel.SourceCodeChecking.IssueRepo errors)
        {
            _ = Compiler.getProgramsAndWorkspaces().Count;
            for (int i = 0; i < a.Length; i++)
            {
                // Only lines that are exactly empty are flagged; lines holding only whitespace
                // pass this check.
                if (a[i] == string.Empty)
                {
                    errors.logProblem(NaviModel.SourceCodeChecking.WarningType.MasterCsv, fn, i + 1, a[i], "Empty lines not allowed");
                }
            }
        }

        private static void checkCommas(string[] a, string fn, NaviModel.SourceCodeChecking.IssueRepo errors)
        {
            // One comma per program: the item column plus one column for each program, e.g. 10
            // commas for the ten default programs.
            int numCommas = Compiler.getProgramsAndWorkspaces().Count;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] == string.Empty) continue;
                if (a[i].Where(k => k == ',').Count() != numCommas)
                {
                    errors.logProblem(NaviModel.SourceCodeChecking.WarningType.MasterCsv, fn, i + 1, a[i], "Line does not have " + numCommas + " commas");
                }
            }
        }

        private static void checkScopes(string[] a, string fn, NaviModel.SourceCodeChecking.IssueRepo errors)
        {
            for (int i = 0; i < a.Length; i++)
            {
                // Each line whose trimmed text starts with "</" is treated as a scope end and
                // checked against its start.
                if (a[i].Trim().StartsWith("</"))
                {
                    checkScope(a, i, fn, errors);
                }
            }
        }

        private static void checkScope(string[] a, int i1, string fn, NaviModel.SourceCodeChecking.IssueRepo errors)
        {
            int indexOfOpeningBrace  = a[i1].IndexOf("</");
            int indexOfClosingBrace  = a[i1].IndexOf(">");
            // Takes the text between "</" and the first '>', e.g. "      </Tools>,x,..." gives
            // Tools.
            string scopeName         = a[i1].Substring(indexOfOpeningBrace + 2, indexOfClosingBrace - indexOfOpeningBrace - 2);
            int beginingScopeLocation = findScopeBeg(a, i1, scopeName);

            if (beginingScopeLocation == -1)
            {
                errors.logProblem(NaviModel.SourceCodeChecking.WarningType.MasterCsv, fn, i1 + 1, a[i1], "Scope start was not found");
                return;
            }
            // The start and end tags must begin in the same column.
            if (a[beginingScopeLocation].IndexOf('<') != a[i1].IndexOf('<'))
            {
                errors.logProblem(NaviModel.SourceCodeChecking.WarningType.MasterCsv, fn, beginingScopeLocation + 1, a[beginingScopeLocation], "Scope start and stop indents don't match");
            }

            if (!checkColsAreSame(a[beginingScopeLocation], a[i1]))
            {
                errors.logProblem(NaviModel.SourceCodeChecking.WarningType.MasterCsv, fn, beginingScopeLocation + 1, a[beginingScopeLocation], "Scope start and stop X's don't match");
            }
        }

        /// <summary>
        /// Compares everything from the first comma on, so the start and end lines must carry
        /// identical marks for every program.
        /// </summary>
        private static bool checkColsAreSame(string v1, string v2)
        {
            int index1 = v1.IndexOf(',');
            int index2 = v2.IndexOf(',');
            string rest2 = v2.Substring(index2);
            string rest1 = v1.Substring(index1);
            bool areSame = rest1 == rest2;
            return areSame;
        }

        /// <summary>
        /// Walks upward from the end line to the nearest line whose trimmed text starts with
        /// &lt;name&gt;, and returns -1 if there is none.
        /// </summary>
        private static int findScopeBeg(string[] a, int i1, string name)
        {
            for (int i = i1; i >= 0; i--)
            {
                if (a[i].Trim().StartsWith("<" + name + ">")) return i;
            }

            return -1;
        }

        private static void checkTabs(string[] a, string fn, NaviModel.SourceCodeChecking.IssueRepo errors)
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i].Contains('\t'))
                {
                    int lnno = i + 1;
                    errors.logProblem(NaviModel.SourceCodeChecking.WarningType.MasterCsv, fn, lnno, "", "Tabs are not allowed in master.csv");
                }
            }
        }

        private static void checkIndent(string[] a, string fn, NaviModel.SourceCodeChecking.IssueRepo errors)
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (!goodindent(a[i]))
                {
                    int lnno = i + 1;
                    errors.logProblem(NaviModel.SourceCodeChecking.WarningType.MasterCsv, fn, lnno, "", "Indent needs to be spaces in multiple of 6. Tabs are not allowed");
                }
            }
        }

        private static bool goodindent(string s)
        {
            // Counts leading whitespace: 12 spaces pass, 8 fail. Tabs count as whitespace here,
            // and checkTabs also reports them.
            return (s.Length - s.TrimStart().Length) % 6 == 0;
        }
    }
}
