/*
 * Walks the directory tree and flags solution files that appear to come from a Visual Studio
 * version older than 2017. For each .sln, the first non-blank line is taken as the file format
 * line and the next non-blank line as the Visual Studio line. The last space-separated word of the
 * Visual Studio line is turned into a year by ConvertVersionToYear. A solution without Visual
 * Studio on that line is reported as unknown, quoting the format version. Unlike the walk in
 * IllegalCode, obj directories are searched here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.SourceCodeChecking
{
    class OutdatedSolutions
    {
        public static void checkForOutdatedSolutions(IssueRepo errors)
        {
            checkDirectoryForSolutions(errors.rootdir, errors);
        }

        private static void checkDirectoryForSolutions(string dir, IssueRepo errors)
        {
            if (dir == null) return;
            foreach (string fn in Directory.GetFiles(dir))
            {
                if (fn.EndsWith(".sln")) RegisterSolutionVersion(fn, errors);
            }
            foreach (string subdir in Directory.GetDirectories(dir))
            {
                if (subdir.EndsWith(".svn") || subdir.EndsWith(".vs") || subdir.EndsWith("bin_Debug") || subdir.EndsWith("bin_Release") || subdir.EndsWith("3rd")) continue;
                checkDirectoryForSolutions(subdir, errors);
            }
        }

        private static void RegisterSolutionVersion(string fn, IssueRepo errors)
        {
            string[] lines = System.IO.File.ReadAllLines(fn);

            int lineIdx = 0;
            MoveForwardIfEmptyLine(ref lineIdx, lines);
            string fileFormatVersion = lines[lineIdx];

            lineIdx++;
            MoveForwardIfEmptyLine(ref lineIdx, lines);
            string visStudioVersion = lines[lineIdx];

            if (visStudioVersion.Contains("Visual Studio"))
            {
                // Keeps the text after the last space. Example: # Visual Studio 14 gives 14, which
                // converts to 2015 and is reported, while # Visual Studio Version 16 gives 16,
                // which converts to 2019 and is not.
                string year = visStudioVersion.Remove(0, visStudioVersion.LastIndexOf(' ') + 1).Trim();
                year = ConvertVersionToYear(year);
                int yearAsInt;
                bool isInteger = int.TryParse(year, out yearAsInt);

                if(isInteger && yearAsInt < 2017)
                {
                    errors.logProblem(WarningType.PossibleOutdatedSolutions, fn, 0, "", "Visual Studio " + year + ". Please check if the solution is outdated and not used and if so, please remove it along with all its files");
                }
            }
            else
            {
                string fileVersion = fileFormatVersion.Remove(0, fileFormatVersion.LastIndexOf(' ') + 1).Trim();
                errors.logProblem(WarningType.PossibleOutdatedSolutions, fn, 0, "Visual Studio UKNOWN, file format " + fileVersion, "Probably solution is outdated and not used and if so, please remove it along with all its files");
            }
        }

        /// <summary>
        /// Values below 100 are treated as major version numbers and mapped to release years.
        /// Larger values, such as 2013 from # Visual Studio 2013, are returned unchanged and
        /// compared directly as years. Version 6 maps to 6, which is still below 2017.
        /// </summary>
        private static string ConvertVersionToYear(string version)
        {
            float floatVersion;
            if (float.TryParse(version, out floatVersion) && floatVersion < 100)
            {
                if (floatVersion == 16) return 2019.ToString();
                else if (floatVersion == 15) return 2017.ToString();
                else if (floatVersion == 14) return 2015.ToString();
                else if (floatVersion == 12) return 2013.ToString();
                else if (floatVersion == 11) return 2012.ToString();
                else if (floatVersion == 10) return 2010.ToString();
                else if (floatVersion == 9) return 2008.ToString();
                else if (floatVersion == 8) return 2005.ToString();
                else if (floatVersion == 7.1f) return 2003.ToString();
                else if (floatVersion == 7) return 2002.ToString();
                else if (floatVersion == 6) return 6.ToString();
                else if (floatVersion == 5) return 1997.ToString();
                else return "OLD!";
            }

            return version;
        }

        /// <summary>
        /// Advances lineIdx past consecutive blank lines, recursing once per blank line.
        /// </summary>
        private static void MoveForwardIfEmptyLine(ref int lineIdx, string[] allLines)
        {
            if (string.IsNullOrWhiteSpace(allLines[lineIdx]))
            {
                lineIdx++;
                MoveForwardIfEmptyLine(ref lineIdx, allLines);
            }
        }
    }
}
