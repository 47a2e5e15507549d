/*
 * Converts between absolute and relative backslash-separated paths. getAbsolutePath joins a
 * relative path onto a reference directory and collapses ".." segments; getRelativePath walks the
 * reference directory upward, adding one "..\" per stripped segment, until the target lies beneath
 * it. Its comparisons ignore case, while the returned text keeps the original casing.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace Alvetro.Common.Utils
{
    public static class PathTool
    {
        /// <summary>
        /// A path counts as absolute when it starts with "\\" or has a colon at index 1, as in
        /// "c:\x".
        /// </summary>
        public static bool isAbsolutePath(string fn)
        {
            if (fn.StartsWith(@"\\"))
            {
                // accept shares as valid absolute path start
                return true;
            }
            // check for local path
            if (fn.IndexOf(':') == 1) { return true; }
            return false;
        }
        public static string getAbsolutePath(string refdir, string rel)
        {
            try
            {
                // Null or empty input yields an empty string rather than the reference directory.
                if (rel == null) { return ""; }
                if (rel == "") { return ""; }
                var path = isAbsolutePath(rel) ? rel : Path.Combine(refdir, rel);
                return removeBackDirectoriesFromPath(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        static string removeBackDirectoriesFromPath(string fn)
        {
            if (!fn.Contains(@"\..\")) { return fn; }
            List<string> subs = fn.Split('\\').ToList();
            // Each ".." removes itself and the segment before it, and i steps back two to resume
            // after them: "c:\a\b\..\c" becomes "c:\a\c". A path ending in "\.." has no "\..\" and
            // is returned unchanged.
            for (int i = 1; i < subs.Count; i++)
            {
                if (subs[i] == "..")
                {
                    subs.RemoveAt(i);
                    subs.RemoveAt(i-1);
                    i -= 2;
                }
            }
            return string.Join("\\", subs);
        }
        public static string getRelativePath(string abs, string refdir)
        {
            if (abs == null) { return ""; }
            if (abs == "") { return ""; }
            string a = abs.ToLower();
            // Trimming the trailing backslash makes "c:\x\" and "c:\x" compare alike.
            string r = refdir.ToLower().TrimEnd('\\');
            if (!sameDrive(a, r)) { return abs; }
            string prefix = "";
            // Example: abs "c:\x\y\f.txt" with refdir "c:\x\z" fails once, r shrinks to "c:\x"
            // with prefix "..\", and the result is "..\y\f.txt".
            while (r.Length > 0)
            {
                if (StartsWithSameDirectory(a, r))
                {
                    if (abs.Length == r.Length)
                    {
                        // is precisely the referrence
                        return abs;
                    }
                    return prefix + abs.Substring(r.Length+1); // one because of the \ removed
                }

                // slip last local directory and try again
                int k = r.LastIndexOf(@"\");
                r = r.Substring(0, k);
                prefix += @"..\";
            }

            // Reached only once r has been shortened to empty.
            if (a.StartsWith(r))
            {
                if (a.Length == r.Length)
                {
                    return abs;
                }
                return abs.Substring(r.Length + 1); // one because of the \ removed
            }
            return abs;
        }
        /// <summary>
        /// Drops the last segment of target (normally the file name) before the prefix test. The
        /// test matches whole directory segments, so "c:\ab" does not match reference "c:\a".
        /// </summary>
        private static bool StartsWithSameDirectory(string target, string reference)
        {
            int k = target.LastIndexOf(@"\");
            target = target.Substring(0, k); // remove last local directory
            if (target == reference || target.StartsWith(reference + @"\")) { return true; }
            return false;
        }
        private static bool sameDrive(string a, string r)
        {
            // The first segment is the drive, such as "c:", or empty for a share; for two shares
            // index 2 holds the server name, so "\\srv1\a" and "\\srv2\a" differ.
            var aa = a.Split('\\');
            var rr = r.Split('\\');
            if (aa[0] != rr[0]) { return false; }
            if (a.StartsWith(@"\\") && r.StartsWith(@"\\"))
            {
                // network
                if (aa.Length > 2 && rr.Length > 2)
                {
                    if (aa[2] != rr[2])
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
