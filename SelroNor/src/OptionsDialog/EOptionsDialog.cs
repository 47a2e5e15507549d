using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;

namespace SelroNor.OptionsDialog
{
    /// <summary>The page an options item shows on the right of the options dialog.</summary>
    public class ESimplePanel : UserControl
    {
        /// <summary>Shows the item's settings.</summary>
        public virtual void ShowItem(EOptionsItem item)
        {
        }
    }

    /// <summary>A page showing an item's dynamicGridContent in a property grid.</summary>
    public class EOptionsDynPropGridControl : ESimplePanel
    {
        public readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };

        public EOptionsDynPropGridControl()
        {
            Controls.Add(grid);
        }

        public override void ShowItem(EOptionsItem item)
        {
            grid.SelectedObject = new dynamicGridContent(item);
        }
    }

    /// <summary>
    /// One page of an options dialog: a node of the options tree (its sub pages are its children)
    /// whose GetControl page shows its settings; the tree saves and loads through ESerializer.
    /// </summary>
    public class EOptionsItem : ESelectable, ESerializable
    {
        protected ESimplePanel m_Control;

        public EOptionsItem()
        {
        }

        public EOptionsItem(string name) : base(name)
        {
        }

        /// <summary>The page for this item (a property grid of its GetDynamicGrid unless overridden).</summary>
        public virtual ESimplePanel GetControl() => m_Control ?? (m_Control = new EOptionsDynPropGridControl());

        public virtual void Serialize(ESerializer ser)
        {
            ser.SerializeList(this, "Items");
        }

        /// <summary>Saving hands out the sub pages; loading takes the loaded ones in their place.</summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            if (bSaving)
                v.AddRange(m_Children.OfType<ESerializable>());
            else
            {
                ClearChildren();
                foreach (ESelectable s in v.OfType<ESelectable>())
                    AddChild(s);
            }
        }
    }

    /// <summary>The root of an options tree, named by the dialog; it creates the pages a loaded tree names.</summary>
    public class EOptions : EOptionsItem, IObjectFactory
    {
        public EOptions(string name) : base(name)
        {
        }

        /// <summary>The page for a saved type name; null for a name this tree does not know.</summary>
        public virtual ESerializable CreateSerializable(string sTypeName, string guid = null) => null;
    }

    /// <summary>
    /// The options dialog: the options tree on the left, the chosen page on the right, OK and
    /// Cancel below. Pages edit their objects directly; the caller keeps or drops them by the result.
    /// </summary>
    public class EOptionsDialog : Form
    {
        private readonly EOptions doc;
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 200, HideSelection = false };
        private readonly Panel page = new Panel { Dock = DockStyle.Fill };

        public EOptionsDialog(EOptions doc)
        {
            this.doc = doc;
            Text = doc.GetLabel();
            Size = new Size(760, 520);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
            bottom.Controls.Add(cancel);
            bottom.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(page);
            Controls.Add(tree);
            Controls.Add(bottom);
            tree.Nodes.Add(Node(doc));
            tree.ExpandAll();
            tree.AfterSelect += (s, e) => Show((EOptionsItem)e.Node.Tag);
            tree.SelectedNode = tree.Nodes[0];
        }

        private static TreeNode Node(EOptionsItem item)
        {
            var n = new TreeNode(item.GetLabel()) { Tag = item };
            foreach (EOptionsItem c in item.m_Children.OfType<EOptionsItem>())
                n.Nodes.Add(Node(c));
            return n;
        }

        /// <summary>The item whose page is shown.</summary>
        public EOptionsItem Current { get; private set; }

        private void Show(EOptionsItem item)
        {
            Current = item;
            page.Controls.Clear();
            ESimplePanel p = item.GetControl();
            if (p == null)
                return;
            p.Dock = DockStyle.Fill;
            p.ShowItem(item);
            page.Controls.Add(p);
        }
    }
}
