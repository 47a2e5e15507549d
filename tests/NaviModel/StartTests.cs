using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.NaviModelProgram
{
    // The program's start (NaviModel.NaviModelApplication.Main -> Program.Main), run as the README's start command runs it.
    public class StartTests
    {
        static string Exe(string project, string exe) => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", project, "debug", exe));

        static string output;

        static int Run(params string[] args) => RunExe(Exe("NaviModel", "NaviModel.exe"), args);

        static int RunExe(string exe, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                var o = p.StandardOutput.ReadToEndAsync();
                var e = p.StandardError.ReadToEndAsync();
                Assert.True(p.WaitForExit(120000), "the program did not end");
                output = o.Result + e.Result;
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

        // With no argument the start runs to the licence check: no dongle, so Main opens the licence activator, a WPF
        // window that Mono can't show, and the run ends there; nothing passes the check.
        [Fact]
        public void TheStartWithoutArguments_StopsAtTheLicenceActivator()
        {
            Assert.Equal(1, Run());
            Assert.Contains("LicenceActivator.ShowDialog", output);
        }

        // nmcli's start checks the dongle before it reads the job: with none it logs "No dongle" and exits with -1.
        [Fact]
        public void NmcliWithoutADongle_SaysNoDongleAndExitsWithMinus1()
        {
            string job = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(job, "<createdtm/>");
            Assert.Equal(-1 & 0xFF, RunExe(Exe("NMCLI", "nmcli.exe"), job) & 0xFF);
            Assert.Contains("No dongle", output);
        }
    }
}
