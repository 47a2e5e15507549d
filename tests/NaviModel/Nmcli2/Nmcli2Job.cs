using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>
    /// One run of a command as nmcli's dispatch calls it (command_name.execute(xmlFile), DtmJob's run behind the dongle
    /// check) with its message boxes kept, and the inputs the Nmcli2 tests write.
    /// </summary>
    [CollectionDefinition("Nmcli2")]
    public class Nmcli2Collection { }

    static class Nmcli2Job
    {
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>A new folder (DtmJob's, whose first use does what nmcli does before its dispatch).</summary>
        public static string NewDir() => DtmJob.NewDir();

        /// <summary>The message boxes of the last run, answered with their first button (as createdtm's answerer does).</summary>
        public static List<string> Messages = new List<string>();

        /// <summary>Writes the job file and calls command_name.execute(path), as CLIRun's dispatch does (DtmJob.Run), its messages kept.</summary>
        public static void Run(string name, string dir, string xml)
        {
            Messages = new List<string>();
            Alvetro.Utils.EMessageBox.defaultAnswer2 = (m, c, b, i) => { Messages.Add(m); return 0; };
            DtmJob.Run(name, dir, xml);
        }

        /// <summary>The message of the command's own error.</summary>
        public static string Error(string name, string dir, string xml)
        {
            return Assert.ThrowsAny<Exception>(() => Run(name, dir, xml)).Message;
        }

        static Type Command(string name) => typeof(NaviModel.CLIRun).Assembly.GetType("NaviModel.command_" + name);

        /// <summary>The command's own (private) parameter class, its fields set as the job file sets them.</summary>
        public static object Parameters(string name, string cls, params (string field, object value)[] fields)
        {
            var p = Activator.CreateInstance(Command(name).GetNestedType(cls, System.Reflection.BindingFlags.NonPublic), true);
            foreach (var (field, value) in fields)
                p.GetType().GetField(field).SetValue(p, value);
            return p;
        }

        /// <summary>Calls the command's (private) static method, for the work it does behind a feature check.</summary>
        public static object Call(string name, string method, params object[] args) =>
            Command(name).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, args);

        /// <summary>An ESerializer file holding one ImportTemplate with the given string items.</summary>
        public static string Template(string dir, string name, params string[] items)
        {
            var sb = new StringBuilder("<ImportTemplate>\n");
            for (int i = 0; i + 1 < items.Length; i += 2)
                sb.Append("<" + items[i] + ">" + items[i + 1] + "</" + items[i] + ">\n");
            File.WriteAllText(Path.Combine(dir, name), sb.Append("</ImportTemplate>\n").ToString());
            return Path.Combine(dir, name);
        }

        /// <summary>A straight runline file (RLX text) from (x0,y0) to (x1,y1), KP 0 to its length.</summary>
        public static string Runline(string dir, double x0, double y0, double x1, double y1)
        {
            double len = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
            var fn = Path.Combine(dir, "line.rlx");
            File.WriteAllText(fn, "\"line\";0;0;\"Meter\"\n" + string.Join(";", new[] { x0, y0, x1, y1, 0, len, 0, 1, 0 }.Select(v => v.ToString(Inv))) + "\n");
            return fn;
        }

        public const double E0 = 500000, N0 = 6200000;

        /// <summary>
        /// A terrain database made by createdtm (1 m cells, UTM 32N) from one .xyz survey: cells x 0..19, y 0..9 at
        /// depth 10 + 0.1 y m, two points a cell, except the cells x 8..13 (a 6 m gap across the survey).
        /// </summary>
        public static string Db(string dir)
        {
            var sb = new StringBuilder();
            for (int x = 0; x < 20; x++)
                for (int y = 0; y < 10; y++)
                    for (int k = 0; k < 2; k++)
                        if (x < 8 || x > 13)
                            sb.AppendFormat(Inv, "{0:F2} {1:F2} {2:F2}\n", E0 + x + 0.25 + 0.5 * k, N0 + y + 0.5, 10 + 0.1 * y);
            File.WriteAllText(Path.Combine(dir, "survey.xyz"), sb.ToString());
            var db = Path.Combine(dir, "dtm.db");
            Run("createdtm", dir, "<CreateDTM><Files>" + Path.Combine(dir, "survey.xyz") + "</Files><Model Path=\"" + db +
                "\" CellSize=\"1 m\" OverwriteExistingFile=\"yes\"/></CreateDTM>");
            return db;
        }

        public static double[] Nums(string line, params char[] sep) =>
            line.Split(sep.Length == 0 ? new[] { ' ' } : sep, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, Inv)).ToArray();
    }
}
