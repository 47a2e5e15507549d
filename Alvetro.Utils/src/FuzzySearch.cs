/*
 * Picks, from a list of names, the one with the smallest Levenshtein edit distance to a given
 * name, comparing both in lower case.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils
{
    /// <summary>Finds the candidate closest to a name (fewest single-character edits, case ignored).</summary>
    public static class FuzzySearch
    {
        /// <summary>
        /// Ties keep the earliest candidate. An empty list returns null, and a null name or
        /// candidate is compared as an empty string.
        /// </summary>
        public static string GetBestMatch(string name, List<string> candidates)
        {
            string best = null; int bestd = int.MaxValue;
            foreach (var c in candidates)
            {
                int d = distance((name ?? "").ToLowerInvariant(), (c ?? "").ToLowerInvariant());
                if (d < bestd) { bestd = d; best = c; }
            }
            return best;
        }

        /// <summary>Levenshtein distance.</summary>
        private static int distance(string a, string b)
        {
            // Keeps only two rows of the edit table; for example "kitten" and "sitting" give 3.
            var prev = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++) prev[j] = j;
            for (int i = 1; i <= a.Length; i++)
            {
                var cur = new int[b.Length + 1];
                cur[0] = i;
                for (int j = 1; j <= b.Length; j++)
                    cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
                prev = cur;
            }
            return prev[b.Length];
        }
    }
}
