/*
 * Checks the process-wide crash log and the EFile helpers. Messages written through the static
 * ECrashLog calls must land in the file GetLogFile names. A message logged between sScopeBeg and
 * sScopeEnd gets extra indent, and the scope writes BEGIN and END lines. Reading missing files
 * gives null.
 */
using System;
using System.IO;
using Alvetro.Utils;
using Xunit;

namespace Tests.AlvetroUtils
{
    public class CrashLogTests
    {
        [Fact]
        public void MessagesGoToTheLogFileIndentedByScope()
        {
            // A fresh tag tells this run's lines apart from older entries in the shared log file.
            string tag = Guid.NewGuid().ToString("N");
            int scope = ECrashLog.sScopeBeg("job " + tag);
            ECrashLog.sLogMessage("inside " + tag);
            ECrashLog.sScopeEnd(scope);
            ECrashLog.sLogMessage("after " + tag);

            string[] lines = File.ReadAllLines(ECrashLog.GetLogFile());
            Assert.Contains(lines, l => l.EndsWith("BEGIN job " + tag));
            Assert.Contains(lines, l => l.EndsWith("]   inside " + tag));
            Assert.Contains(lines, l => l.EndsWith("] after " + tag));
            Assert.Contains(lines, l => l.EndsWith("END job " + tag));
        }

        [Fact]
        public void MissingFilesGiveNullWithoutAMessage()
        {
            string fn = Path.Combine(EUtil.getTempFolder("UtilTests"), "missing_" + Guid.NewGuid().ToString("N") + ".txt");
            Assert.Null(EFile.readTextFile(fn, false));
            Assert.Null(EFile.ReadAllText(fn, false));
            // The target lies under a path that does not exist, so writeFile returns null.
            Assert.Null(EFile.writeFile(Path.Combine(fn, "sub", "x.txt"), true));
            Assert.True(EFile.Delete(fn));
        }
    }
}
