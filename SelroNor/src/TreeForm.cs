using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>What the project tree shows a line for.</summary>
    public interface ITreeItem
    {
        string GetLabel();
    }

    /// <summary>An item with a context menu: it adds its entries and runs entry number nIndex.</summary>
    public interface ITreeFormsContext
    {
        void GetContextMenuItems(ToolStripItemCollection items);

        int OnContextMenuCommand(int nIndex);
    }

    /// <summary>
    /// The project tree: one node per ESelectable below the root (the root too when rootVisible),
    /// labelled, checked, bolded and coloured as the items say. Selecting a node selects its item in
    /// the document; the context menu holds the item's own items; items may be dragged onto others
    /// when itemIsMovable and canMove allow it, and move does the moving.
    /// </summary>
    public class TreeViewStrategy : TreeView
    {
        /// <summary>Told about context menu clicks on the tree.</summary>
        public interface Listener
        {
            void OnPreContextMenuClick(ITreeItem item, string sText, int nIndex);

            void OnTreeContextPerformed();
        }

        /// <summary>Called with the item's label and the menu items before a context menu opens.</summary>
        public static Action<string, ToolStripItemCollection> onOpeningContextMenu;

        public Listener m_Listener;
        public bool rootVisible = true;
        /// <summary>The text rendering the user picked (0..2); kept for the caller, this tree draws text the system way.</summary>
        public int textRenderingMethod;
        public Func<object, bool> itemIsMovable = a => false;
        public Func<object, object, bool> canMove = (a, b) => false;
        public Action<object, object> move;

        private ESelectable root;
        private bool selecting;

        public TreeViewStrategy()
        {
            HideSelection = false;
            AllowDrop = true;
            CheckBoxes = true;
        }

        /// <summary>Shows the tree under root.</summary>
        public void SetRoot(ESelectable root)
        {
            this.root = root;
            Rebuild();
        }

        /// <summary>Builds the nodes again, keeping the expanded ones expanded.</summary>
        public void Rebuild()
        {
            var expanded = new HashSet<object>(All(Nodes).Where(n => n.IsExpanded).Select(n => n.Tag));
            BeginUpdate();
            Nodes.Clear();
            if (root != null)
            {
                if (rootVisible)
                    Nodes.Add(Make(root, expanded));
                else
                    foreach (ESelectable c in Visible(root))
                        Nodes.Add(Make(c, expanded));
            }
            EndUpdate();
        }

        private static IEnumerable<ESelectable> Visible(ESelectable s) => s.m_Children.OfType<ESelectable>().Where(c => c.IsVisibleInTree());

        private TreeNode Make(ESelectable s, HashSet<object> expanded)
        {
            var n = new TreeNode { Tag = s };
            Show(n, s);
            foreach (ESelectable c in Visible(s))
                n.Nodes.Add(Make(c, expanded));
            if (expanded.Contains(s) || s.IsExpanded())
                n.Expand();
            return n;
        }

        private void Show(TreeNode n, ESelectable s)
        {
            var tni = new TreeNodeInfo();
            s.GetTreeNodeInfo(tni);
            n.Text = s.GetLabel() + (string.IsNullOrEmpty(tni.sequenceMessage) ? "" : "  " + tni.sequenceMessage);
            n.ForeColor = s.GetTextColor();
            n.NodeFont = s.IsBold() ? new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) : null;
            n.Checked = tni.checkState == 1;
            n.ImageIndex = s.GetImage();
            n.SelectedImageIndex = s.GetSelectedImage();
            n.ToolTipText = string.Join("\n", tni.status_bulps.status_bulps.Select(b => b.text).Where(t => !string.IsNullOrEmpty(t)));
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        /// <summary>The node of an item, or null.</summary>
        public TreeNode Find(ESelectable s) => All(Nodes).FirstOrDefault(n => n.Tag == s);

        /// <summary>Shows an item's new label and state, and its children anew when they changed.</summary>
        public void RefreshItem(ESelectable s)
        {
            TreeNode n = Find(s);
            if (n == null)
            {
                Rebuild();
                return;
            }
            Show(n, s);
            if (!n.Nodes.Cast<TreeNode>().Select(x => x.Tag).SequenceEqual(Visible(s)))
                Rebuild();
        }

        /// <summary>Selects an item's node (opening its parents when the item asks for it).</summary>
        public void SelectItem(ESelectable s)
        {
            TreeNode n = Find(s);
            if (n == null || SelectedNode == n)
                return;
            selecting = true;
            if (s.expandToSelection())
                n.EnsureVisible();
            SelectedNode = n;
            selecting = false;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            var s = e.Node?.Tag as ESelectable;
            if (s == null || selecting)
                return;
            s.SetSelected(true);
            s.OnSelected();
            s.Select(s);
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            if (e.Action != TreeViewAction.Unknown)
                (e.Node.Tag as ESelectable)?.OnTreeNodeChecked(e.Node.Checked);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var s = SelectedNode?.Tag as ESelectable;
            if (s != null && s.OnKeyDown(e))
                e.Handled = true;
            base.OnKeyDown(e);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            var s = e.Node.Tag as ESelectable;
            if (e.Button != MouseButtons.Right || s == null || !s.HasContextMenu())
                return;
            SelectedNode = e.Node;
            ContextMenuStrip?.Dispose();
            ContextMenuStrip = ContextMenuFor(s);
            ContextMenuStrip.Show(this, e.Location);
        }

        /// <summary>Asked per menu item with (owner type name, item text); false hides the item.</summary>
        public static Func<string, string, bool> FilterFunction;

        /// <summary>While set (the user is picking items to hide), menu clicks hide the item instead of running it.</summary>
        public static bool SkipContextClick;

        /// <summary>Fills cms with the item's own entries, filtered, without stray separators.</summary>
        public static void FetchContextMenuItems(ITreeFormsContext context, ContextMenuStrip cms)
        {
            context.GetContextMenuItems(cms.Items);
            Filter(cms.Items, context);
            cleanupToolstripSeparators(cms.Items);
        }

        /// <summary>Hides the items (and sub-items) FilterFunction refuses for owner's type.</summary>
        public static void Filter(ToolStripItemCollection items, object owner)
        {
            if (FilterFunction == null || owner == null)
                return;
            string type = (owner as ESelectable)?.GetTypeName() ?? owner.GetType().Name;
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripSeparator)
                    continue;
                item.Available = FilterFunction(type, item.Text);
                if (item is ToolStripMenuItem m)
                    Filter(m.DropDownItems, owner);
            }
        }

        /// <summary>Removes separators at the start and end and any that follow another (hidden items do not count).</summary>
        public static void cleanupToolstripSeparators(ToolStripItemCollection items)
        {
            bool lastWasSeparator = true;
            foreach (ToolStripItem item in items.Cast<ToolStripItem>().ToList())
            {
                if (item is ToolStripSeparator)
                {
                    if (lastWasSeparator)
                        items.Remove(item);
                    lastWasSeparator = true;
                }
                else if (item.Available)
                    lastWasSeparator = false;
            }
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i] is ToolStripSeparator)
                    items.RemoveAt(i);
                else if (items[i].Available)
                    break;
            }
        }

        /// <summary>
        /// Whether a clicked menu item is a command to run: not a submenu, and not while the user picks
        /// items to hide (then the item is hidden instead).
        /// </summary>
        public static bool handleClick(ToolStripItem item)
        {
            if (item is ToolStripMenuItem m && m.DropDownItems.Count > 0)
                return false;
            if (SkipContextClick)
            {
                item.Available = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The item's own entries (FetchContextMenuItems), each run through the item's
        /// OnContextMenuCommand with its index among the top-level entries that are not separators,
        /// then Move up / Move down / Delete where the item has them.
        /// </summary>
        private ContextMenuStrip ContextMenuFor(ESelectable s)
        {
            var menu = new ContextMenuStrip();
            FetchContextMenuItems(s, menu);
            onOpeningContextMenu?.Invoke(s.GetLabel(), menu.Items);
            int index = 0;
            foreach (ToolStripItem item in menu.Items.Cast<ToolStripItem>().ToList())
            {
                if (item is ToolStripSeparator)
                    continue;
                int i = index++;
                item.Click += (o, e) =>
                {
                    if (!handleClick(item))
                        return;
                    m_Listener?.OnPreContextMenuClick(s, item.Text, i);
                    s.OnContextMenuCommand(i);
                    m_Listener?.OnTreeContextPerformed();
                };
            }
            if (s.HasContextMenuItemMoveUp() || s.HasContextMenuItemMoveDown() || s.HasContextMenuItemDelete())
                menu.Items.Add(new ToolStripSeparator());
            if (s.HasContextMenuItemMoveUp())
                menu.Items.Add("Move up", s.GetContextMenuItemMoveUpIcon(), s.OnMoveUp);
            if (s.HasContextMenuItemMoveDown())
                menu.Items.Add("Move down", s.GetContextMenuItemMoveDownIcon(), s.OnMoveDown);
            if (s.HasContextMenuItemDelete())
                menu.Items.Add("Delete", s.GetContextMenuItemDeleteIcon(), s.OnDelete);
            return menu;
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            if (e.Item is TreeNode n && itemIsMovable(n.Tag))
                DoDragDrop(n, DragDropEffects.Move);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effect = Target(e, out object item, out object onto) && canMove(item, onto) ? DragDropEffects.Move : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            if (Target(e, out object item, out object onto) && canMove(item, onto))
            {
                move?.Invoke(item, onto);
                Rebuild();
            }
        }

        private bool Target(DragEventArgs e, out object item, out object onto)
        {
            item = (e.Data.GetData(typeof(TreeNode)) as TreeNode)?.Tag;
            onto = GetNodeAt(PointToClient(new System.Drawing.Point(e.X, e.Y)))?.Tag;
            return item != null && onto != null && item != onto;
        }
    }

    /// <summary>The dockable project tree window of the document.</summary>
    public class TreeForm : EDockForm
    {
        public TreeViewStrategy Tree;

        /// <summary>Refreshes are gathered and shown once per timer tick instead of at once.</summary>
        public bool doCacheRefresh;

        private readonly HashSet<ESelectable> pending = new HashSet<ESelectable>();
        private readonly Timer timer;

        public TreeForm()
        {
            Name = "TreeForm";
            Text = TabText = "Project";
            // A static window of the main form: closing hides it, and the main form hands it the document.
            HideOnClose = true;
            Tree = new TreeViewStrategy { Dock = DockStyle.Fill };
            Controls.Add(Tree);
            timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) => FlushRefreshes();
            timer.Start();
        }

        public static string s_GetPersistString() => "TreeForm";

        protected override string GetPersistString() => s_GetPersistString();

        public override void SetDocument(IDocument doc)
        {
            base.SetDocument(doc);
            Tree.SetRoot(doc as ESelectable);
        }

        public override void OnSelect(ESelectable selectedObject)
        {
            if (selectedObject != null)
                Tree.SelectItem(selectedObject);
        }

        public override void OnRefresh(ESelectable selectedObject)
        {
            if (selectedObject == null)
                return;
            if (doCacheRefresh)
                pending.Add(selectedObject);
            else
                Tree.RefreshItem(selectedObject);
        }

        private void FlushRefreshes()
        {
            if (pending.Count == 0)
                return;
            var items = pending.ToList();
            pending.Clear();
            foreach (ESelectable s in items)
                Tree.RefreshItem(s);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
