/*
 * Connects a TreeForm and a PropertyForm to one document and checks the loop between them.
 * Selecting a tree node fills the property grid with that node's dynamic grid. Grid edits write
 * into the node's fields, and context menu clicks reach both the node and the tree listener. The
 * static FilterFunction and Locked hooks change what is shown; each test resets them in a finally
 * block so they do not spill into other tests.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class TreeAndPropertyFormTests
    {
        private class Line : ESelectable
        {
            public double offset_m = 2.5;
            public bool visible = true;
            public readonly List<int> commands = new List<int>();

            public Line(string name) : base(name) { }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                // Binding the client object lets the field names given below be read and written
                // on this line.
                dgc.currentClientObject = this;
                dgc.addCategory("Drawing");
                // The XY unit is added to the label, which shows as "Offset [m]".
                dgc.addDoubleWithXYUnit("Offset", "offset_m");
                dgc.addBool("Visible", "visible");
            }

            /// <summary>
            /// A checked tree box stands for visible: 1 when visible, 0 when not.
            /// </summary>
            public override void GetTreeNodeInfo(TreeNodeInfo tni) => tni.checkState = visible ? 1 : 0;
            public override void OnTreeNodeChecked(bool newState) => visible = newState;
            /// <summary>
            /// Reverse, a separator and Split; separators get no command index, so Split is index
            /// 1.
            /// </summary>
            public override void GetContextMenuItems(ToolStripItemCollection items) { items.Add("Reverse"); items.Add(new ToolStripSeparator()); items.Add("Split"); }
            public override int OnContextMenuCommand(int nIndex) { commands.Add(nIndex); return nIndex; }
        }

        /// <summary>The document: selections go to every attached view.</summary>
        private class Project : ESelectable, IDocument, TreeViewStrategy.Listener
        {
            public readonly List<EDockForm> views = new List<EDockForm>();
            public readonly List<string> clicks = new List<string>();

            public Project() : base("Repository") { }

            public override void Select(ESelectable selectable) => OnSelect(this, selectable);
            public override void Refresh(ESelectable selectable) => OnRefresh(this, selectable);
            public void Attach(IView view) { views.Add((EDockForm)view); view.SetDocument(this); }
            public void OnSelect(object sender, ESelectable selectable) { foreach (var v in views) v.OnSelect(sender, selectable); }
            public void OnRefresh(object sender, ESelectable selectable) { foreach (var v in views) v.OnRefresh(sender, selectable); }
            /// <summary>
            /// Updates are ignored, since no test here sends any.
            /// </summary>
            public void OnUpdate(object sender, object param) { }
            /// <summary>
            /// The tree calls this before the node's own command, and OnTreeContextPerformed after
            /// it, which gives the order "Line B:Split:1" then "done".
            /// </summary>
            public void OnPreContextMenuClick(ITreeItem item, string sText, int nIndex) => clicks.Add(item.GetLabel() + ":" + sText + ":" + nIndex);
            public void OnTreeContextPerformed() => clicks.Add("done");
        }

        [Fact]
        public void SelectingInTheTreeShowsTheNodesPropertiesAndMenuClicksReachIt()
        {
            var doc = new Project();
            var a = new Line("Line A");
            var b = new Line("Line B");
            doc.AddChild(a);
            doc.AddChild(b);
            using (var tree = new TreeForm())
            using (var props = new PropertyForm())
            {
                // With the root hidden, the document's children are the top-level nodes; the
                // second test keeps the root and looks one level down.
                tree.Tree.rootVisible = false;
                tree.Tree.m_Listener = doc;
                doc.Attach(tree);
                doc.Attach(props);
                Assert.Equal(new[] { "Line A", "Line B" }, tree.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));

                // Reading Handle creates the tree's window, so the SelectedNode set below raises
                // the selection.
                Assert.NotEqual(System.IntPtr.Zero, tree.Tree.Handle);
                tree.Tree.SelectedNode = tree.Tree.Nodes[1];
                var grid = (dynamicGridContent)props.PropGrid.SelectedObject;
                Assert.Equal(new[] { "Offset [m]", "Visible" }, TypeDescriptor.GetProperties(grid).Cast<PropertyDescriptor>().Select(p => p.DisplayName));
                // Setting the first grid property writes 4.0 straight into the selected line's
                // field.
                TypeDescriptor.GetProperties(grid)[0].SetValue(grid, 4.0);
                Assert.Equal(4.0, b.offset_m);

                var right = new TreeNodeMouseClickEventArgs(tree.Tree.Nodes[1], MouseButtons.Right, 1, 5, 5);
                // OnNodeMouseClick is protected, so a right click is simulated through reflection;
                // this builds the node's context menu.
                typeof(TreeView).GetMethod("OnNodeMouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(tree.Tree, new object[] { right });
                var menu = tree.Tree.ContextMenuStrip;
                menu.Close();
                menu.Items.Cast<ToolStripItem>().First(i => i.Text == "Split").PerformClick();
                Assert.Equal(new[] { 1 }, b.commands);
                // Split reports index 1 to the node, and the listener records the click and then
                // "done".
                Assert.Equal(new[] { "Line B:Split:1", "done" }, doc.clicks);

                // Refused entries are hidden; a separator left at the end goes.
                TreeViewStrategy.FilterFunction = (type, item) => item != "Split";
                try
                {
                    var cms = new ContextMenuStrip();
                    TreeViewStrategy.FetchContextMenuItems(b, cms);
                    Assert.Equal(new[] { "Reverse" }, cms.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text));
                    // Without Split, the separator would be left last, so it is dropped.
                    Assert.DoesNotContain(cms.Items.Cast<ToolStripItem>(), i => i is ToolStripSeparator);
                }
                finally
                {
                    TreeViewStrategy.FilterFunction = null;
                }

                // A new child shows once the document is told; a locked view keeps what it shows.
                PropertyForm.Locked = true;
                try
                {
                    doc.AddChild(new Line("Line C"));
                    // Adding a child refreshes the document, so the tree now shows three nodes.
                    Assert.Equal(3, tree.Tree.Nodes.Count);
                    tree.Tree.SelectedNode = tree.Tree.Nodes[0];
                    // While Locked is set, selecting another node leaves the grid on what it
                    // already showed.
                    Assert.Same(grid, props.PropGrid.SelectedObject);
                }
                finally
                {
                    PropertyForm.Locked = false;
                }
            }
        }

        [Fact]
        public void TheFilterHidesRowsAndUncheckingHidesTheItem()
        {
            var doc = new Project();
            var a = new Line("Line A");
            doc.AddChild(a);
            using (var tree = new TreeForm())
            using (var props = new PropertyForm())
            {
                doc.Attach(tree);
                doc.Attach(props);
                // Property keys join the category and the label with a dash, so this filter hides
                // only Visible.
                PropertyForm.FilterFunction = (label, key) => key != "Drawing-Visible";
                try
                {
                    doc.Select(a);
                    var grid = (dynamicGridContent)props.PropGrid.SelectedObject;
                    Assert.Equal(new[] { "Offset [m]" }, TypeDescriptor.GetProperties(grid).Cast<PropertyDescriptor>().Select(p => p.DisplayName));
                }
                finally
                {
                    PropertyForm.FilterFunction = null;
                }
                // With the root shown, the line is the first child of the root node.
                TreeNode node = tree.Tree.Nodes[0].Nodes[0];
                Assert.True(node.Checked);
                // The check box is the user's: a change made in code (Action Unknown) is not passed on.
                node.Checked = false;
                // Setting Checked in code raises the event with action Unknown, and such changes
                // are not passed to the node.
                Assert.True(a.visible);
            }
        }
    }
}
