using System;
using System.IO;
using System.Linq;
using Alvetro.Utils;
using Xunit;
using static Tests.JobsA.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA
{
    // Q. Utilities (Tools and Help), in the main window behind the licence check.
    public class UtilityJobs
    {
        [Fact] // Q71: the text file comparer writes the lines only in file 1, only in file 2 and in both beside file 1, and counts them.
        public void TextFileComparerWritesTheLinesOfEachFileAndOfBoth()
        {
            W.Answer();
            string d = Dir(), f1 = Path.Combine(d, "a.xyz"), f2 = Path.Combine(d, "b.xyz");
            File.WriteAllText(f1, "1 2 3\n4 5 6\n7 8 9\n");
            File.WriteAllText(f2, "4 5 6\n7 8 9\n10 11 12\n13 14 15\n");
            W.Do(() => { Recent.setString("TextFileComparerFile1", f1); Recent.setString("TextFileComparerFile2", f2); });
            W.Menu("TextFileComparer");
            var f = W.Settings("Text File Comparer");
            W.Do(() => Click(f, "OK"));
            Assert.Equal("Text File Comparer: 1 lines only in file 1\n2 lines only in file 2\n2 lines in both files\n\nResult in " + d, W.Message("Text File Comparer"));
            Assert.Equal(new[] { "1 2 3" }, File.ReadAllLines(Path.Combine(d, "a.onlyin1.xyz")));
            Assert.Equal(new[] { "10 11 12", "13 14 15" }, File.ReadAllLines(Path.Combine(d, "a.onlyin2.xyz")));
            Assert.Equal(new[] { "4 5 6", "7 8 9" }, File.ReadAllLines(Path.Combine(d, "a.inboth.xyz")));
        }

        [Fact] // Q71's own check: the NED monitor is a program beside the install; when it is not there, the user is told.
        public void NedMonitorNotInstalledIsReported()
        {
            W.Answer();
            W.Menu("NedMonitor");
            Assert.EndsWith("NedMonitor.exe does not exist", W.Message("NedMonitor was not found"));
        }

        [Fact] // Q71: the SBD splitter needs the project's track: with none it stops with its message.
        public void SbdSplitterWithoutATrackSaysSo()
        {
            W.Answer();
            W.Menu("SBDSplitter");
            Assert.StartsWith("Split SBD: No track data.", W.Message("Split SBD"));
        }

        [Fact] // Q72: the help links run to opening their web address (no browser here: the attempt is logged).
        public void DownloadSiteOpensItsAddress()
        {
            int start = File.ReadAllText(ECrashLog.GetLogFile()).Length;
            W.Menu("DownloadSite");
            W.Until(() => File.ReadAllText(ECrashLog.GetLogFile()).Substring(start).Contains("startProcess http://download.product-vendor.example") ? "" : null);
        }

        [Fact] // Q72: About builds its box up to the box's artwork, whose resources are not in the sources: it stops there.
        public void AboutRunsToItsArtwork()
        {
            var e = Record.Exception(() => W.Do(() => NaviModel.Workspace.Functions.GetFunction("About").Functionality(null)));
            Assert.IsType<System.Resources.MissingManifestResourceException>(e?.GetBaseException());
            Assert.Contains("AboutBoxGraphics", e.GetBaseException().Message);
        }

        [Fact] // Q71: File Associations registers the checked file types for this program.
        public void FileAssociationsRegisterTheProgram()
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\NaviModelTestRunner.rlx", false);
            W.Answer();
            W.Menu("FileAssociations");
            Ok<CheckBoxWindow>();
            string cmd = W.Until(() => Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\NaviModelTestRunner.rlx\shell\open\command")?.GetValue("") as string);
            Assert.Equal("\"" + System.Windows.Forms.Application.ExecutablePath + "\" \"%1\"", cmd);
            Assert.Equal("NaviModelTestRunner.nmp", Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\.nmp").GetValue(""));
        }

        [Fact] // Q72: Fix Program Resolution sizes the main window to the chosen resolution.
        public void ProgramResolutionSizesTheWindow()
        {
            W.Answer();
            W.Do(() => Recent.setString("ProgramResolutions", "600 x 400,620 x 420"));
            W.Menu("FixProgramResolution");
            Ok<SelroNor.AutoForm>();
            Assert.Equal("600x400", W.Until(() => W.Form.Width == 600 ? W.Form.Width + "x" + W.Form.Height : null));
        }
    }
}
