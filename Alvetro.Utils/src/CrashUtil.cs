/*
 * Splits a crash file name, taken without its extension, at spaces. The last three parts become
 * time, id and version, and the parts before them, rejoined with single spaces, form the program
 * name. For example, "My Tool 1.2 a7 1530.txt" gives program "My Tool", version "1.2", id "a7" and
 * time "1530".
 */
using System;
using System.Text;
using System.IO;

namespace Alvetro.Utils {
    public class CrashUtil {
        public static bool getCrashInfoFromFileName(string fn, ref String program, ref String version, ref String id, ref String time) {
            String[] a = Path.GetFileNameWithoutExtension(fn).Split(' ');
            // With fewer than four parts it returns false and leaves the ref arguments unchanged;
            // four parts leave at least one part for the program.
            if (a.Length < 4) return false;
            int i = a.Length;
            time = a[--i]; id = a[--i]; version = a[--i]; StringBuilder sb = new StringBuilder();
            for (int c=0; c < i; c++) {
                if (c>0) 
                    sb.Append(' ');
                sb.Append(a[c]);
            }
            program = sb.ToString();
            return true;
        }
    }
}
