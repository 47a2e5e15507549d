/*
 * Rewrites master.csv in place as a reformatted table. Each line is split on commas, and in every
 * cell after the first, empty ';' parts are filled with a space. EUtil.formatTable then lays the
 * rows out before the file is overwritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel.Workspace
{
    class MasterFixer
    {
        public static void s_onFixMasterCsv()
        {
            var fn = Compiler.GetMasterLocation();
            var a = File.ReadAllLines(fn);
            var rows = new List<List<string>>();
            for (int i = 0; i < a.Length; i++)
            {
                List<string> row = a[i].Split(',').ToList();
                fixrow(row);
                rows.Add(row);
            }
            a = EUtil.formatTable(rows, null, "   ,").ToArray();
            File.WriteAllLines(fn, a);
        }

        private static void fixrow(List<string> r)
        {
            // Column 0 and cells without ';' are left unchanged; e.g. "x;;x" becomes "x; ;x".
            for (int i = 1; i < r.Count; i++)
            {
                if (!r[i].Contains(';')) continue;
                var f = r[i].Split(';');
                for (int j = 0; j < f.Length; j++)
                {
                    string w = f[j];
                    while (w.Length < 1) w += " ";
                    f[j] = w;
                }
                r[i] = String.Join(";", f);
            }
        }
    }
}
