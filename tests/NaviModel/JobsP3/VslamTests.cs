using System.IO;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using SelroNor.Forms.AlvetroIO;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsP3
{
    // J61: log command "vslamserverconnect" lists the local replay camera among the external servers of the connect
    // dialog (once, however often it runs). Picked there, EOnline makes a replay camera in the VSLAM manager, which
    // only the DiscoveryPoweredbyNaviSuite application puts in a project: with none, CreateInstrument returns (its check).
    public class VslamTests
    {
        [Fact]
        public void TheLocalReplayServerIsListedAndItsCameraWantsTheVslamManager()
        {
            const string entry = "localhost:0000;VSlamCamera;Local Replay; BradanexCacheFolderReplay";
            W.Command("vslamserverconnect");
            W.Command("vslamserverconnect");
            Assert.Single(File.ReadAllLines(ServerSelectForm.ServerConfigFile), entry);

            W.Answer();
            W.Context(DM.GetManager<EOnline>(true), "Connect");
            var dialog = W.Dialog<ServerSelectForm>();
            var item = W.Until(() => All(dialog).OfType<ListView>().Single().Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == "Local Replay"));
            Assert.Equal(new[] { "Local Replay", "VSlamCamera", "127.0.0.1:0" }, W.Do(() => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()));
            W.Do(() =>
            {
                item.Selected = true;
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Assert.True(W.Wait(() => !dialog.Visible));
            Assert.DoesNotContain(W.Do(() => DM.getSelectables<SelroNor.ESelectable>().Select(s => s.GetType().Name).ToList()),
                name => name == "VSLAMManager" || name == "ReplayPhotogrammetryCamera");
        }

        // J61: a keyframe list naming an image the processed folder lacks is reported, and the next copy (the image there) runs.
        [Fact]
        public void AKeyframeCopyMissingAnImageIsReportedAndTheNextCopyRuns()
        {
            W.Answer();
            Tests.JobsK.Steps.Program("NaviModel.Photogrammetry.VSLAMManager").GetField("CurrentRunName").SetValue(null, "run1");
            string output = Path.Combine(DM.getProjectFolder(), "vSLAMCache", "run1", "Aoutput"), keyframes = Path.Combine(output, "Keyframe");
            Directory.CreateDirectory(keyframes);
            foreach (var side in new[] { "left", "right" })
            {
                Directory.CreateDirectory(Path.Combine(output, "processed", side));
                File.WriteAllText(Path.Combine(output, "processed", side, "k0.jpg"), side);
                File.WriteAllLines(Path.Combine(keyframes, side == "left" ? "LeftKeyframe.txt" : "RightKeyframe.txt"), new[] { "k0.jpg", "k1.jpg" });
            }
            var handler = Tests.JobsK.Steps.Program("NaviModel.Photogrammetry.CopyKeyframeHandler");
            Call(handler, "CopyKeyframes", "Aoutput");
            Assert.Contains("k1.jpg", W.Message("Cannot copy keyframes"));
            foreach (var side in new[] { "left", "right" })
                File.WriteAllText(Path.Combine(output, "processed", side, "k1.jpg"), side);
            Call(handler, "CopyKeyframes", "Aoutput");
            Assert.True(W.Wait(() => File.Exists(Path.Combine(keyframes, "right", "k1.jpg"))));
        }
    }
}
