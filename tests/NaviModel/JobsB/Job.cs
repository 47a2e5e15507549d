using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Alvetro.DBIO;
using Alvetro.Utils;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB
{
    /// <summary>
    /// Steps of the B/C job tests beside the main window's own: survey files the test writes, a DTM made from them
    /// once.
    /// </summary>
    static class Job
    {
        static readonly CultureInfo C = CultureInfo.InvariantCulture;

        /// <summary>An "E N Z" file of n x n points, 1 m apart from (e0, n0) at cell centres, z = z(i, j).</summary>
        public static string Xyz(string path, double e0, double n0, int n, Func<int, int, double> z)
        {
            var s = new StringBuilder();
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    s.AppendFormat(C, "{0:F2} {1:F2} {2:F2}\n", e0 + i + 0.5, n0 + j + 0.5, z(i, j));
            File.WriteAllText(path, s.ToString());
            return path;
        }

        /// <summary>A model of two files (a: 8 x 8 cells at 10 m plus the column number, b: the next 8 columns at 30 m), made once.</summary>
        public static readonly Lazy<DBSurvey> Dtm = new Lazy<DBSurvey>(() =>
        {
            var d = Dir();
            return W.Dtm("two", Xyz(Path.Combine(d, "a.xyz"), E0, N0, 8, (i, j) => 10 + i), Xyz(Path.Combine(d, "b.xyz"), E0 + 8, N0, 8, (i, j) => 30));
        });
        public const double E0 = 500000, N0 = 6200000;

        /// <summary>The model's depth (cm) in the named surface at the cell centre (e, n) m from the origin.</summary>
        public static double Z(DBSurvey s, string surface, double e, double n) => W.Do(() => s.GetDTMZ((E0 + e) * 100, (N0 + n) * 100, surface));
    }
}
