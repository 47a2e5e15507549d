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
    }
}
