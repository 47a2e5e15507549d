using System.Globalization;
using System.IO;
using System.Linq;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsG2
{
    /// <summary>Steps the G2 job tests share besides the window's own and the C/E folders' (GPX line, runlines).</summary>
    static class Steps
    {
        /// <summary>The rows of a ";"-separated table the program wrote (header first), cells trimmed.</summary>
        public static string[][] Table(string fn) =>
            File.ReadAllLines(fn).Where(l => l.Trim().Length > 0).Select(l => l.Split(';').Select(c => c.Trim()).ToArray()).ToArray();

        /// <summary>A cell as a number (NaN where the program wrote none, e.g. "NA").</summary>
        public static double D(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN;
    }
}
