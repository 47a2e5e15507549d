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

        // An SBD packet as SBDFile reads it: spec, body size, milliseconds after the start packet, no sub packets, body.
        static byte[] Packet(char spec, uint ms, params short[] body)
        {
            var m = new MemoryStream();
            using (var b = new BinaryWriter(m))
            {
                b.Write(new[] { (byte)spec, (byte)0, (byte)0, (byte)0 });
                b.Write(body.Length * 2);
                b.Write(ms);
                b.Write(0L);
                b.Write((ushort)0);
                foreach (var v in body) b.Write(v);
            }
            return m.ToArray();
        }

        [Fact] // Q71: the SBD splitter keeps the packets logged while the track was inside the boundary (the file's start, events and
               // the like always; nothing before the start) in a new file beside the file, and says how many files it made.
        public void SbdSplitterKeepsThePacketsLoggedInsideTheBoundary()
        {
            // The vehicle runs east at 1 m/s from 10:00:00; the boundary spans 4 to 8 m east.
            JobsD3.Steps.Drop(new[] { "Create a new track" }, JobsD3.Steps.File("Sbd run.mgtr", Enumerable.Range(0, 11).Select(i =>
                FormattableString.Invariant($"2026-12-13,10.00.{i:00}.000,{JobsC.Steps.E0 + i},{JobsC.Steps.N0 + 5},-5,0,0,0,0,0,1.5707963,0,0,0")).ToArray()));
            JobsD3.Steps.Track("Sbd run");
            var line = JobsC.Steps.Line("Sbd box", (4, 0), (8, 0), (8, 10), (4, 10), (4, 0));
            string dir = Dir(), sbd = Path.Combine(dir, "Dive.sbd");
            var file = new MemoryStream();
            file.Write(BitConverter.GetBytes(8), 0, 4);
            file.Write(new byte[4], 0, 4);
            foreach (var p in new[] { Packet('X', 0), Packet('S', 0, 2026, 12, 0, 13, 10, 0, 0, 0), Packet('X', 1000), Packet('X', 3000), Packet('X', 5000),
                Packet('E', 6000), Packet('X', 7000), Packet('X', 9000), Packet('D', 9500) })
                file.Write(p, 0, p.Length);
            File.WriteAllBytes(sbd, file.ToArray());

            W.Answer("OK");
            W.Menu("SBDSplitter");
            var f = W.Settings("SBD Splitter");
            Assert.Equal(W.Do(() => line.GetLabel()), W.Do(() => Row(f, "Boundary").Text));
            W.Fill("SBD Splitter", ("SBD File or Folder", sbd));
            Assert.Equal("1 SBD files ready: What do you want to do with the fileS?", W.Message("1 SBD files ready"));

            var kept = new System.Collections.Generic.List<string>();
            var r = new SBDFile();
            Assert.True(r.open(Path.Combine(dir, "Dive_1.sbd")));
            while (r.readNextPacket(out var head, out _))
            {
                kept.Add((char)head.spec[0] + "" + head.rel_time);
                r.skipPacket();
            }
            r.close();
            Assert.Equal(new[] { "S0", "X5000", "E6000", "X7000", "D9500" }, kept);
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
