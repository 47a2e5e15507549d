using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>
    /// What nmcli does before its dispatch, behind the dongle check (Program.Main, CLIRun.execute), a run of one
    /// command as the dispatch calls it (command_name.execute(xmlFile)), and one terrain database that createdtm
    /// makes once from two survey files for the commands that read a database.
    /// Survey data (UTM 32N, 1 m cells, all in one 64-cell tile): a.xyz covers cells x 0..9, b.xyz x 6..15, y 0..15,
    /// two points a cell; a lies at 10.0 m, b at 10.4 m (cells x 6..9 overlap); b has no points in cells x 11..14,
    /// y 10..12 (a gap of 12 cells); a has a 1 m high rock in cells x 2..3, y 12..13 (9.0 m); the second point of
    /// a's cells x 0..4, y 0..3 is marked deleted (20 points).
    /// </summary>
    [CollectionDefinition("NmcliDtm")]
    public class NmcliDtmCollection { }

    static class DtmJob
    {
        public const double E0 = 500000, N0 = 6200000;
        public const int Points = 320 + 296, Deleted = 20;
        static readonly object gate = new object();
        static string db;
        [ThreadStatic] static List<string> lines;

        static DtmJob()
        {
            if (Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS") == null)
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", Environment.ProcessorCount.ToString());
            NaviModel.GlobalSingleton.SetStartupProgram(new NaviModel.NaviModelApplication());
            Alvetro.Utils.ECrashLog.Init();
        }

        public static string NewDir()
        {
            var d = Path.Combine(Path.GetTempPath(), "nmcli_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Writes the job file and calls command_name.execute(path); returns the lines it logged on this thread.</summary>
        public static List<string> Run(string name, string dir, string xml)
        {
            var path = Path.Combine(dir, name + ".xml");
            File.WriteAllText(path, xml);
            if (!(Alvetro.Utils.Log.logger is Catcher)) Alvetro.Utils.Log.logger = new Catcher(Alvetro.Utils.Log.logger);
            var asm = typeof(NaviModel.CLIRun).Assembly;
            var cmd = asm.GetType("NaviModel.command_" + name) ?? asm.GetType("NaviModel.nmcli.command_" + name);
            lines = new List<string>();
            try { cmd.GetMethod("execute").Invoke(null, new object[] { path }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            return lines;
        }

        /// <summary>The job's message for a mistake the command checks itself.</summary>
        public static string Error(string name, string dir, string xml)
        {
            return Assert.ThrowsAny<Exception>(() => Run(name, dir, xml)).Message;
        }

        /// <summary>The shared database, made by createdtm on first use.</summary>
        public static string Db
        {
            get
            {
                lock (gate)
                {
                    if (db != null) return db;
                    var dir = NewDir();
                    var a = new StringBuilder();
                    var b = new StringBuilder();
                    for (int x = 0; x < 16; x++)
                        for (int y = 0; y < 16; y++)
                            for (int k = 0; k < 2; k++)
                            {
                                string xy = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2} {1:F2} ", E0 + x + 0.25 + 0.5 * k, N0 + y + 0.5);
                                if (x <= 9)
                                    a.Append(xy + (x >= 2 && x <= 3 && y >= 12 && y <= 13 ? "9.00" : "10.00") + (k == 1 && x <= 4 && y <= 3 ? " R" : "") + "\n");
                                if (x >= 6 && !(x >= 11 && x <= 14 && y >= 10 && y <= 12))
                                    b.Append(xy + "10.40\n");
                            }
                    File.WriteAllText(Path.Combine(dir, "a.xyz"), a.ToString());
                    File.WriteAllText(Path.Combine(dir, "b.xyz"), b.ToString());
                    var path = Path.Combine(dir, "dtm.db");
                    Run("createdtm", dir, "<CreateDTM><Files>a.xyz\nb.xyz</Files><Model Path=\"" + path + "\" CellSize=\"1 m\" " +
                        "CreateMinimumSurface=\"yes\" CreateMaximumSurface=\"yes\" OverwriteExistingFile=\"yes\"/></CreateDTM>");
                    return db = path;
                }
            }
        }

        /// <summary>Keeps what the running command logs on the test's thread and passes everything on.</summary>
        class Catcher : Alvetro.Utils.Log.MessageEater
        {
            readonly Alvetro.Utils.Log.MessageEater next;
            public Catcher(Alvetro.Utils.Log.MessageEater next) { this.next = next; }
            public void logError(string s) { lines?.Add(s); next.logError(s); }
            public void logMessage(string s) { lines?.Add(s); next.logMessage(s); }
            public void logMessage(IEnumerable<string> s) { var l = s.ToList(); lines?.AddRange(l); next.logMessage(l); }
        }
    }
}
