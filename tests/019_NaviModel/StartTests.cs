using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.NaviModelProgram
{
    // The program's start (NaviModel.NaviModelApplication.Main -> Program.Main), run as the README's start command runs it.
    public class StartTests
    {
        static string Exe => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "NaviModel", "debug", "NaviModel.exe"));

        static int Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                p.StandardOutput.ReadToEndAsync();
                p.StandardError.ReadToEndAsync();
                Assert.True(p.WaitForExit(120000), "the program did not end");
                return p.ExitCode;
            }
        }

        // An argument that is neither a switch nor an existing file or folder ends the start with -100, before the
        // licence check.
        [Fact]
        public void AMissingStartFile_EndsTheStartWithMinus100()
        {
            Assert.Equal(-100 & 0xFF, Run(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nmp")) & 0xFF);
        }
    }
}
