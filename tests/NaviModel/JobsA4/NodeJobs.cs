using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ProjectTree;
using Xunit;
using static Tests.JobsC.Steps;
using static Tests.JobsG2.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA4
{
    // A8: generic actions of a project-tree node (ENMSelectable.GetActions), clicked in its context menu.
    public class NodeJobs
    {
        [Fact] // Follow makes the map view follow the node clicked (its view node's follow object, which its properties name);
               // Visible hides and shows that node alone.
        public void FollowAndVisibleActOnTheNodeClicked()
        {
            W.Command("utm 32 n");
            var a = Line("Route A", (0, 0), (50, 50));
            var b = Line("Route B", (100, 0), (150, 20));
            foreach (var node in new[] { a, b })
            {
                W.Context(node, "Follow");
                Assert.True(W.Wait(() => DM.getFollowObject() == node));
            }
            Assert.Same(b, W.Do(() => DM.getSelectables<NM3DViewNode>().First().getFollowObject()));

            W.Context(a, "Visible");
            Assert.True(W.Wait(() => !a.IsVisible()));
            Assert.True(W.Do(() => b.IsVisible()));
            W.Context(a, "Visible");
            Assert.True(W.Wait(() => a.IsVisible()));
            W.Do(() => Call(DM, "setFollowObject", new object[] { null }));
        }

        [Fact] // "New group..." on the images (the one manager whose sub-nodes group) and "Flatten" on a group ask for the General
               // feature, which the licence table grants no product: the menu leaves them out. Behind that check, "New group..."
               // puts the images ticked into a group of the name typed, where the first of them was; "Flatten" puts them back
               // in their order. The images themselves load behind the LoadGeoImage feature: the test loads them as the drop
               // does after it.
        public void NewGroupAndFlattenMoveTheImagesTicked()
        {
            var images = new[] { "North", "Middle", "South" }.Select(name =>
            {
                string fn = Path.Combine(Dir(), name + ".png");
                using (var bm = new Bitmap(8, 8)) bm.Save(fn, ImageFormat.Png);
                return W.Do(() =>
                {
                    var t = new NMGeoTif();
                    Assert.True(t.LoadNow(fn));
                    t.addToProject();
                    return (ENMSelectable)t;
                });
            }).ToArray();
            var manager = W.Do(() => DM.GetManager<ImagesManager>(false));
            var menu = W.Do(() => (ContextMenuStrip)typeof(SelroNor.TreeViewStrategy).GetMethod("ContextMenuFor", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(W.Form._TreeForm.Tree, new object[] { manager }));
            Assert.Contains("Info window", menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.DoesNotContain("New group...", menu.Items.Cast<ToolStripItem>().Select(i => i.Text));

            W.Click(W.Action(manager, "New group..."));
            var list = W.Dialog<ListSelectWindow>();
            W.Do(() =>
            {
                foreach (ListViewItem i in list.getListSelectControl().listView1.Items)
                    i.Checked = i.Text != "South";
                list.DialogResult = DialogResult.OK;
            });
            W.Fill("New Group", ("Name of group?", "Pair"));
            var group = W.Until(() => manager.m_Children.OfType<NMGroup>().FirstOrDefault());
            Assert.Equal("Pair", W.Do(() => group.EModel.Name));
            Assert.Equal(new[] { images[0], images[1] }, W.Do(() => group.m_Children.Cast<ENMSelectable>().ToArray()));
            Assert.Equal(new ENMSelectable[] { group, images[2] }, W.Do(() => manager.m_Children.Cast<ENMSelectable>().ToArray()));

            W.Click(W.Action(group, "Flatten"));
            Assert.True(W.Wait(() => group.m_Parent == null));
            Assert.Equal(images, W.Do(() => manager.m_Children.Cast<ENMSelectable>().ToArray()));
            Assert.All(images, i => Assert.Same(manager, i.m_Parent));
        }
    }
}
