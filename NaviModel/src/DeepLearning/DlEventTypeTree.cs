/*
 * Mirrors an event-type hierarchy in a Windows Forms tree, lets callers attach, merge, edit and
 * remove deep-learning class links under event-type nodes, and writes those links back to the
 * event types held by the global data model. Nodes carry a DlEventType tag whose TreeType marks
 * them as an event type or a class link, and the traversal helpers cast children's tags to that
 * type. TraverseCollection builds nodes from the collection, filtered by the model name in _dlm,
 * and SetTreeNodes copies a built tree into the displayed one. UpdateEventCollection reads
 * ToGuidDict to push links back, and NodeSorter orders siblings.
 */
using SelroNor;
using NaviModel.Event;
using NaviModel.ProjectTree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.DeepLearning
{
    public class DlEventTypeTree
    {
        /// <summary>
        /// Model name that selects which class links are shown and which model saved links are
        /// stamped with; it stays null until SetModel sets it, so the constructor's tree holds
        /// event-type nodes only.
        /// </summary>
        private string _dlm;
        /// <summary>
        /// Root collection the tree mirrors; SetModel with a non-null argument and the
        /// parameterless DefaultSetup replace it.
        /// </summary>
        private EventCollection _ec;

        public TreeView TreeView { get; set; }

        public DlEventTypeTree(EventCollection ec)
        {
            _ec = ec;

            #region OnDispose
            var tv = new TreeView();
            // Rebuilds a view from _ec as it is when the old view is disposed, so a collection
            // swapped in later by SetModel or DefaultSetup is used; the rebuilt view gets none of
            // the drawing, sorting or expansion settings below.
            tv.Disposed += (sender, args) =>
            {
                var tempTv = new TreeView();
                TraverseCollection(null, _ec.GetChildElements(), ref tempTv);
                TreeView = tempTv;
            };

            #endregion
            TraverseCollection(null, ec.GetChildElements(), ref tv);
            TreeView = tv;
            TreeView.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            TreeView.DrawNode += (sender, e) => DlHelper.CustomDrawNode(sender, e, DlContext.MainForm);
            TreeView.TreeViewNodeSorter = new NodeSorter();
            TreeView.ExpandAll();
            TreeView.HideSelection = false;
            TreeView.Focus();
        }

        public void SetTreeNodes(TreeView tv)
        {
            // Always removes index 0 until empty, because removing by a rising index would skip
            // every node that slides into a freed slot.
            while (this.TreeView.Nodes.Count > 0)
                this.TreeView.Nodes[0].Remove();
            int num = tv.Nodes.Count;
            for (int index = 0; index < num; ++index)
            {
                // Clones each root with its subtree instead of moving it, since a node already in
                // another TreeView cannot be added to a second one.
                var copy = (TreeNode)tv.Nodes[index].Clone();
                this.TreeView.Nodes.Insert(index, copy);
            }
        }

        /// <summary>
        /// Sets the model filter first, so the rebuild keeps only class links whose DlModel equals
        /// m; a null ec keeps the current collection.
        /// </summary>
        public void SetModel(string m, EventCollection ec = null)
        {
            if (ec != null) _ec = ec;
            _dlm = m;
            var treeView = new TreeView();
            TraverseCollection(null, _ec.GetChildElements(), ref treeView);
            SetTreeNodes(treeView);
        }

        private void DeleteNodes()
        {
            for (int index = 0; index < TreeView.Nodes.Count; index++)
            {
                TreeView.Nodes[index].Remove();
            }
        }

        public void AddSubNode(TreeNode toNode, TreeNode newNode)
        {
            // Matching is by FullPath, so every node whose text path equals toNode's gets the
            // class, not only toNode itself.
            foreach (TreeNode node in TreeView.Nodes)
                TraverseTreeAddNode(node, ref toNode, ref newNode);
            // The new node's tag must be a DlEventType, or this cast throws.
            var newDLInfo = (DlEventType)newNode.Tag;
            newNode.Text = newDLInfo.ToString();
        }

        public void EditSubNode(TreeNode toEdit, DlEventType dlInfo)
        {
            // Like AddSubNode, this finds targets by text path; the node text is refreshed from
            // dlInfo afterwards either way.
            foreach (TreeNode node in TreeView.Nodes)
                TraverseTreeEditNode(node, ref toEdit, ref dlInfo);
            toEdit.Text = dlInfo.ToString();
            TreeView.Focus();
        }

        public void RemoveSubNode(TreeNode rmNode)
        {
            TreeView.Nodes.Remove(rmNode);
            TreeView.Focus();
        }

        public TreeView GetTreeView()
        {
            return TreeView;
        }

        public HashSet<string> GetUsedClasses()
        {
            var toRet = new HashSet<string>();
            // Walks the whole tree, so class nodes at any depth count; the set keeps each class
            // name once even when several event types use it.
            foreach (TreeNode node in TreeView.Nodes)
                TraverseTree(node, ref toRet);
            return toRet;
        }

        /// <summary>
        /// Removes all nodes of type DlClassName, so no classes are used in this setup
        /// </summary>
        public void AbortCurrentSetup()
        {
            // Nodes are collected first and removed afterwards, because removing while a foreach
            // walks the same collection makes the enumerator throw.
            var rmList = new List<TreeNode>();
            foreach (TreeNode node in TreeView.Nodes)
                TraverseTreeAbort(node, ref rmList);
            foreach (var node in rmList)
                RemoveSubNode(node);
        }

        private static void TraverseTree(TreeNode tn, ref HashSet<string> toRet)
        {
            if (tn.Tag is DlEventType)
            {
                var dlInfo = (DlEventType)tn.Tag;
                // Only class-link nodes contribute; event-type nodes are tagged with the same type
                // but are skipped here.
                if (dlInfo.TreeType == DlTreeType.dlClassType)
                    toRet.Add(dlInfo.DlClassName);
            }
            foreach (TreeNode node in tn.Nodes)
                TraverseTree(node, ref toRet);
        }

        private void TraverseTreeAbort(TreeNode tn, ref List<TreeNode> rmlist)
        {
            if (tn != null &&
                tn.Tag is DlEventType dl &&
                dl.TreeType == DlTreeType.dlClassType)
                rmlist.Add(tn);
            if (tn != null)
                foreach (TreeNode node in tn.Nodes)
                    TraverseTreeAbort(node, ref rmlist);
        }

        public TreeNode[] ToArray()
        {
            var toArray = new TreeNode[TreeView.GetNodeCount(true)];
            TreeView.Nodes.CopyTo(toArray, 0);
            return toArray;
        }

        public Dictionary<Guid, List<DlEventType>> ToGuidDict()
        {
            var toRet = new Dictionary<Guid, List<DlEventType>>();
            foreach (TreeNode node in TreeView.Nodes)
                TraverseTreeToDictGuid(node, ref toRet);
            return toRet;
        }

        private void TraverseCollection(TreeNode parent, ArrayList es, ref TreeView tv)
        {
            // Each element of es is cast to ENMSelectable by the foreach, so the list must hold
            // only such items.
            foreach (ENMSelectable child in es)
            {
                var n = new TreeNode(child.ToString());
                #region Fill Tag
                // Chooses the model for the event-type tag: the current filter when set, otherwise
                // the model of the event type's first class link. For example, with _dlm "A" every
                // tag gets "A"; with no filter and links from models "B" then "C", it gets "B".
                string dlm = null;
                if (!string.IsNullOrEmpty(_dlm))
                {
                    dlm = _dlm; // reset in mm selection
                }
                else
                {
                    if (child is EventType ev && ev.GetDlClasses().Any())
                    {
                        dlm = ev.GetDlClasses().FirstOrDefault()?.DlModel;
                    }
                }
                n.Tag = new DlEventType
                {
                    TreeType = DlTreeType.eventType,
                    EventTypeGuid = child.GUID,
                    DlModel = dlm
                };
                #endregion Fill Tag
                // Events themselves are not put in the view, yet their node is still built and
                // used as parent below, so anything under an event also stays out of the view.
                if (!(child is NaviModel.Event.Event))
                {
                    if (parent != null)
                        parent.Nodes.Add(n);
                    else
                        tv.Nodes.Add(n);
                }


                if (child is EventType et)
                    foreach (var cDLClass in et.GetDlClasses().ToArray())
                    {
                        var mm = cDLClass.DlModel;
                        var di = cDLClass;
                        // Class links appear only for the current model: with _dlm "A" and links
                        // from models "A" and "B", one class node is added; with no filter, none
                        // are.
                        if (!String.IsNullOrEmpty(_dlm) && mm == _dlm)
                        {
                            var dlTreeNode = new TreeNode(di.ToString())
                            {
                                Tag = di
                            };
                            n.Nodes.Add(dlTreeNode);
                        }
                    }
                TraverseCollection(n, child.m_Children, ref tv);
            }
        }

        private void TraverseTreeAddNode(TreeNode tn, ref TreeNode toNode, ref TreeNode newNode)
        {
            // Acts on every node whose path equals the target's, then keeps recursing, including
            // into a node just added here.
            if (toNode.FullPath == tn.FullPath && newNode.Tag is DlEventType newDlInfo)
            {
                var exists = false;
                foreach (TreeNode node in tn.Nodes)
                {
                    var dlInfo = (DlEventType)node.Tag;
                    // A class already listed under the target is merged rather than duplicated: a
                    // fresh trigger per edge of the new entry is appended to it and its text is
                    // redrawn from the merged data.
                    if (dlInfo.DlClassName == newDlInfo.DlClassName)
                    {
                        exists = true;
                        foreach (var trigger in newDlInfo.Triggers)
                            dlInfo.Triggers.Add(new DlTrigger(trigger.Edge));
                        node.Text = dlInfo.ToString();
                        node.Tag = dlInfo;
                        break;
                    }
                }
                if (!exists)
                    tn.Nodes.Add(newNode);
            }

            foreach (TreeNode node in tn.Nodes)
                TraverseTreeAddNode(node, ref toNode, ref newNode);
        }

        private static void TraverseTreeEditNode(TreeNode tn, ref TreeNode toEdit, ref DlEventType dlInfo)
        {
            // Same path match and merge as TraverseTreeAddNode, but when no child has the class
            // name the edited node's own tag is replaced by dlInfo.
            if (tn != null && toEdit.FullPath == tn.FullPath)
            {
                var exists = false;
                foreach (TreeNode node in tn.Nodes)
                {
                    var dlI = (DlEventType)node.Tag;
                    if (dlI.DlClassName == dlInfo.DlClassName)
                    {
                        exists = true;
                        foreach (var trigger in dlInfo.Triggers)
                            dlI.Triggers.Add(new DlTrigger(trigger.Edge));
                        node.Text = dlI.ToString();
                        node.Tag = dlI;
                        break;
                    }
                }
                if (!exists)
                    tn.Tag = dlInfo;
            }

            foreach (TreeNode node in tn.Nodes)
                TraverseTreeEditNode(node, ref toEdit, ref dlInfo);
        }

        private void TraverseTreeToDictGuid(TreeNode tn, ref Dictionary<Guid, List<DlEventType>> dict)
        {
            // Only event-type nodes with a real GUID become keys, and only their direct class-link
            // children are listed; nested event types are visited by the recursion below and get
            // their own entries.
            if (tn.Tag is DlEventType dl &&
                dl.TreeType == DlTreeType.eventType &&
                dl.EventTypeGuid != Guid.Empty)
            {
                var dlList = new List<DlEventType>();
                foreach (TreeNode node in tn.Nodes)
                {
                    var dlInfo = (DlEventType)node.Tag;
                    if (dlInfo.TreeType == DlTreeType.dlClassType)
                        dlList.Add(dlInfo);
                }

                // Event types without links are left out; a GUID on two nodes makes Add throw, so
                // each event type may appear once in the tree.
                if (dlList.Count > 0)
                    dict.Add(dl.EventTypeGuid, dlList);
            }
            foreach (TreeNode node in tn.Nodes)
                TraverseTreeToDictGuid(node, ref dict);
        }

        public void UpdateEventCollection()
        {
            _UpdateEventCollection(_ec.GetChildElements());
            // The project is marked changed after the write-back so the new links are saved.
            GlobalSingleton.DataModel.ProjectDirty = true;
            TreeView.Focus();
        }

        private void _UpdateEventCollection(ArrayList ecChilds)
        {
            // The dictionary is rebuilt from the tree on each recursive call, so every level sees
            // the tree's current links.
            var dict = ToGuidDict();
            foreach (var child in ecChilds)
                if (child is EventType temp)
                {
                    // Updates the event type in the global event manager with the same GUID, not
                    // the child object passed in; items it cannot find are skipped with all their
                    // descendants.
                    var eItem = GlobalSingleton.DataModel.GetEventManager(true)?.getSelectables<EventType>().FirstOrDefault(o => o.GUID == temp.GUID);
                    if (eItem != null)
                    {
                        // Existing links are cleared first, so the tree replaces the links it shows;
                        // links the tree does not list are kept. Every saved class is stamped with
                        // the current model, whatever model it carried before.
                        var keptClasses = eItem.GetDlClasses()
                            .Where(c => string.IsNullOrEmpty(_dlm) || c.DlModel != _dlm).ToList();
                        eItem.ResetDLClasses();
                        foreach (var kept in keptClasses)
                            eItem.AddDLClass(kept);
                        if (dict.ContainsKey(eItem.GUID))
                        {
                            foreach (var dlInfo in dict[eItem.GUID])
                            {
                                dlInfo.DlModel = _dlm;
                                eItem.AddDLClass(dlInfo);
                            }
                        }
                        // Recurses through the manager's item, so nesting follows the data model
                        // rather than the tree.
                        _UpdateEventCollection(eItem.GetChildElements());
                    }
                }
        }

        public void DefaultSetup(TreeView dlClassesTv, List<ESelectable> materials)
        {
            // The given tree is copied into the view before its nodes are used as the template for
            // the event types created below.
            SetTreeNodes(dlClassesTv);
            CreateEventTypesFromTreeView(TreeView, _ec,
                new HashSet<DlEdge> { DlEdge.PosMid },
                materials);
        }

        public void DefaultSetup()
        {
            UpdateEventCollection();
            // After writing back, the view is rebuilt from the data model's copy of the same
            // collection, and that copy becomes _ec; if none is found, view and _ec stay as they
            // were.
            var ec = GlobalSingleton.DataModel.GetEventManager(false)?.getSelectables<EventCollection>().FirstOrDefault(o => o.GUID == _ec.GUID);
            if (ec != null)
            {
                var tv = new TreeView();
                TraverseCollection(null, ec.GetChildElements(), ref tv);
                SetTreeNodes(tv);
                this.TreeView.Refresh();
                _ec = ec;
            }
        }

        private void CreateEventTypesFromTreeView(TreeView tv, EventCollection ec,
            HashSet<DlEdge> dLEdges, List<ESelectable> selectedMaterials)
        {
            for (var index = 0; index < selectedMaterials.Count; index++)
            {
                // One branch per selected material: the material's model name, or an empty name
                // when it is null, is the path under the collection, and each root class gets a
                // path beneath it.
                var mmEt = ec.CreateEventTypePath(selectedMaterials[index].EModel.Name ?? "", true);

                foreach (TreeNode node in tv.Nodes)
                {
                    if (node.Tag is DlEventType)
                    {
                        var dlInfo = (DlEventType)node.Tag;
                        // Writes into the template node's own tag, so each material pass
                        // overwrites the previous material's GUID before it is copied into new
                        // class links.
                        dlInfo.MaterialGuid = selectedMaterials[index].EModel.Id;
                        var dlClassPath = dlInfo.DlClassName ?? "";
                        var et = mmEt.CreateEventTypePath(dlClassPath, true);
                        AddDlToEventType(node, et, dLEdges);
                        TraverseTreeAddEventTypes(node, et, dLEdges);
                    }
                }
            }

        }

        private void TraverseTreeAddEventTypes(TreeNode tn, EventType et, HashSet<DlEdge> dLEdges)
        {
            if (tn.Tag is DlEventType)
            {
                foreach (TreeNode node in tn.Nodes)
                {
                    var dlInfo = (DlEventType)node.Tag;
                    // Only event-type children lead to new paths; class links are skipped so their
                    // siblings are still visited.
                    if (dlInfo.TreeType != DlTreeType.eventType)
                    {
                        // Skips children that are not event types, so children after them are
                        // still visited.
                        continue;
                    }
                    var dlClassPath = dlInfo.DlClassName ?? "";
                    var newEt = et.CreateEventTypePath(dlClassPath, true);
                    AddDlToEventType(node, newEt, dLEdges);
                    TraverseTreeAddEventTypes(node, newEt, dLEdges);
                }
            }
        }

        /// <summary>
        /// Adds under tn an event-type node for et and, beneath it, a class link copied from tn's
        /// tag with one trigger per requested edge, repeats removed by the trigger comparer.
        /// </summary>
        private void AddDlToEventType(TreeNode tn, EventType et, HashSet<DlEdge> dLEdges)
        {
            if (tn.Tag is DlEventType)
            {
                var dlInfo = (DlEventType)tn.Tag;
                var eTnode = new TreeNode
                {
                    Tag = new DlEventType
                    {
                        TreeType = DlTreeType.eventType,
                        EventTypeGuid = et.GUID
                    }
                };
                var triggers = new HashSet<DlTrigger>(new DlTriggerEqualityComparer());
                foreach (var edge in dLEdges)
                {
                    triggers.Add(new DlTrigger(edge));
                }
                var dlI = new DlEventType
                {
                    TreeType = DlTreeType.dlClassType,
                    DlClassId = dlInfo.DlClassId,
                    DlClassName = dlInfo.DlClassName,
                    Triggers = triggers,
                    IsUsedInSetup = true,
                    MaterialGuid = dlInfo.MaterialGuid
                };
                var newDlTn = new TreeNode
                {
                    Tag = dlI
                };
                // The link is attached only when the source tag names a class by both id and name;
                // nodes without a class add nothing.
                if (dlI.DlClassId != null && dlI.DlClassName != null)
                {
                    tn.Nodes.Add(eTnode);
                    // The event-type node has no text, so AddSubNode finds it through tn's path
                    // plus an empty segment, then adds the link or merges its triggers into a
                    // same-named link there.
                    AddSubNode(eTnode, newDlTn);
                }
            }
        }
    }

    /// <summary>
    /// Orders sibling nodes for the view: class links come before event types, and nodes of the
    /// same kind sort by the text before the first colon.
    /// </summary>
    public class NodeSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            TreeNode tx = x as TreeNode;
            TreeNode ty = y as TreeNode;

            // Returns 0 whenever either tag is not a DlEventType, so such nodes keep no defined
            // order against tagged ones.
            if (tx.Tag is DlEventType && 
                !(ty.Tag is DlEventType))
                return 0;

            if (tx.Tag is DlEventType && 
                ty.Tag is DlEventType)
            {
                var tvx = tx.Tag as DlEventType;
                var tvy = ty.Tag as DlEventType;
                // Example: a class link against an event type gives -1, so the link sorts first;
                // two nodes named "Car:3" and "Bike" compare "Car" with "Bike" and return a
                // positive value.
                if (tvx.TreeType == DlTreeType.dlClassType && 
                    tvy.TreeType == DlTreeType.eventType)
                    return -1;
                else if (tvx.TreeType == DlTreeType.eventType && 
                         tvy.TreeType == DlTreeType.dlClassType)
                    return 1;
                else
                    return string.Compare(tx.Text.Split(':')[0], ty.Text.Split(':')[0]);
            }
            return 0;
        }
    }
}
