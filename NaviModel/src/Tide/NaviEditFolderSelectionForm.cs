/*
 * A modal folder picker over a NaviEdit folder tree. The tree is built recursively from a loadTree
 * root, with each node's Tag holding its loadTree. A selection stores that folder's name and ID
 * and enables OK. Before any selection, the name is empty and the ID is −1.
 */
using System.Windows.Forms;
using SelroNor;

namespace NaviModel.Tide
{
    /// <summary>
    /// Dialog that lets the user pick a folder of a NaviEdit database folder tree (as read by
    /// NEDBAccess.loadEverything). On OK, SelectedFolderName and SelectedFolderId name the chosen
    /// folder; OK is only possible with a folder selected.
    /// </summary>
    public class NaviEditFolderSelectionForm : Form
    {
        /// <summary>
        /// HideSelection is off so the chosen folder stays highlighted while the buttons have
        /// focus.
        /// </summary>
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };

        public string SelectedFolderName { get; private set; } = string.Empty;

        /// <summary>
        /// −1 means no folder chosen.
        /// </summary>
        public int SelectedFolderId { get; private set; } = -1;

        public NaviEditFolderSelectionForm(NEDBAccess.loadTree root)
        {
            Text = "Select NaviEdit folder";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(360, 420);

            // Disabled until a node is selected, so OK always returns a real folder.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            // A null root or a root without a folder leaves the tree empty, and OK stays disabled.
            if (root?.folder != null)
            {
                tree.Nodes.Add(CreateNode(root));
                tree.ExpandAll();
            }
            tree.AfterSelect += (s, e) =>
            {
                // Every node carries its loadTree in Tag, set by CreateNode.
                var folder = (NEDBAccess.loadTree)e.Node.Tag;
                SelectedFolderName = folder.name;
                SelectedFolderId = folder.folder.ID;
                ok.Enabled = true;
            };

            Controls.Add(tree);
            Controls.Add(buttons);
        }

        private static TreeNode CreateNode(NEDBAccess.loadTree folder)
        {
            var node = new TreeNode(folder.name) { Tag = folder };
            // Recurses through subFolders, so the tree's depth follows the data's depth.
            foreach (var sub in folder.subFolders)
                node.Nodes.Add(CreateNode(sub));
            return node;
        }
    }
}
