/*
 * Flags lines of a project file where $(ProjectDir), $(SolutionDir) or $(OutDir) appear without
 * surrounding quotes. An occurrence is accepted after a quote, '>' or ';', on echo lines, or when
 * "rem" appears before it.
 */
using System;

namespace NaviModel.SourceCodeChecking
{
    class File_vcxproj
    {
        public static void checkFile_vcxproj(string fn, IssueRepo errors)
        {
            string[] lines = System.IO.File.ReadAllLines(fn);

            for (int line = 0; line < lines.Length; line++)
            {
                string s = lines[line];
                // Issue line numbers are 1-based.
                checkForMissingQuotesInPath(fn, s, line + 1, errors);
            }
        }

        static void checkForMissingQuotesInPath(string fn, string s, int line, IssueRepo errors)
        {
            check("$(ProjectDir)", fn, s, line, errors);
            check("$(SolutionDir)", fn, s, line, errors);
            check("$(OutDir)", fn, s, line, errors);
        }


        static void check(string key, string fn, string s, int line, IssueRepo errors)
        {
            // Only the first occurrence of the key on a line is checked.
            int i = s.IndexOf(key);
            if (i < 0)
                return;

            // These checks look at the untrimmed line; a key at position 0 skips them and goes on
            // to the remaining checks.
            if (i > 0 && s[i - 1] == '"')
                return;

            if (i > 0 && s[i - 1] == '>')
                return;

            if (i > 0 && s[i - 1] == ';')
                return;

            // After trimming, the index is recomputed so Substring below measures against the
            // trimmed text.
            s = s.Trim();
            i = s.IndexOf(key);

            if (s.StartsWith("echo"))
                return;

            string before = s.Substring(0, i);

            // Contains matches "rem" anywhere before the key, including inside other words.
            if (before.Contains("rem"))
                return;

            errors.logProblem(WarningType.MissingPathQuotes, fn, line, s, "Missing quotes around " + key);
        }

    }
}
