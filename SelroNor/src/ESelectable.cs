using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Model;

namespace SelroNor
{
    /// <summary>
    /// A node of the project tree: it has a parent, ordered children and a model (name, id,
    /// revision). Selection, refresh and update requests climb to the root, whose document
    /// (the data model) overrides Select/Refresh/Update and tells the open views. The virtuals
    /// below are what the tree and property windows ask a node; their defaults show a plain,
    /// removable, non-editable node.
    /// </summary>
    public class ESelectable : AutoForm.Host, dynamicGridContent.IPropertyHost, ITreeItem, ITreeFormsContext, IComparable, IDisposable
    {
        /// <summary>Why a child leaves its parent; handed on to the child's OnRemoved.</summary>
        public enum RemoveEvents
        {
            none, None, Nothing, NoEvents, doNone, kNone, ModeNothing, all, All,
            ACTIVATE_OTHER, BeforeRemove, ByDelete, CALL_FROM_PARENT, Code, Data, Delete, DELETED, Deleted,
            DeleteItem, DeleteObject, DisconnectParent, Dispose, DOCREMOVECHILDEVENT, DoRecalculateIndexes,
            DontSendAttributeChange, DontSendEvents, DontSetDirty, Expired, FullRemove, Gui_Delete, Locally,
            LostAllReferences, MacroDeleteSave, Manual, mDelete, ModeKeepData, Moved, NEW_PROJECT, NonMemory,
            NotSerializing, Notify, NotifyParent, OnDisconnect, OnItems, OnMissionCancel, OnSelectMgr,
            OnlyRemove, ParentInitiated, REMOVE, Remove, removeEvent_Remove, Recursive, Refresh,
            RemoveBecauseOfFormClosed, RemoveBecauseOfProjectClose, RemoveBecauseOfSelectableRemove,
            RemoveFromSave, RemoveRemote, RemoveSelf, Removed, RemovedByUser, removed_by_user,
            RemovedFromDataTree, SILENT, Silent, silent, SilentRemove, Slim, static_delete, System,
            TREE_CLEARED, TooMuchData, TreeUpdate, toRecycleBin, UIRemove, Undo, Undoable, Visible,
            keepItHidden, WithoutPIR
        }

        public delegate void ESelectableDelegate(ESelectable sel);

        public ArrayList m_Children = new ArrayList();
        public ESelectable m_Parent;

        /// <summary>Name, id and revision of the node.</summary>
        public Base EModel { get; set; }

        public ESelectable()
        {
            EModel = new Base { Id = Guid.NewGuid() };
        }

        public ESelectable(string sName) : this()
        {
            EModel.Name = sName;
        }

        /// <summary>The node's name (its model's).</summary>
        public string Name
        {
            get { return EModel?.Name; }
            set { EModel.Name = value; }
        }

        public virtual string GetLabel() => EModel?.Name ?? GetTypeName();

        public virtual string GetTypeName() => GetType().Name;

        /// <summary>Orders nodes by label (as the tree sorts them).</summary>
        public virtual int CompareTo(object obj) => string.Compare(GetLabel(), (obj as ESelectable)?.GetLabel(), StringComparison.CurrentCulture);

        /// <summary>Releases what a node holds (connections, files, windows); the base node holds nothing.</summary>
        public virtual void Dispose() { }

        #region tree structure

        public virtual void AddChild(ESelectable sel)
        {
            Insert(sel, m_Children.Count, true);
        }

        /// <summary>Adds sel at the end; the views are told only when doRefresh is set.</summary>
        public virtual void AddChild(ESelectable sel, bool doRefresh)
        {
            Insert(sel, m_Children.Count, doRefresh);
        }

        public virtual void AddChildAt(ESelectable sel, int Position)
        {
            Insert(sel, Position, true);
        }

        private void Insert(ESelectable sel, int position, bool refresh)
        {
            if (sel == null)
                return;
            sel.m_Parent?.m_Children.Remove(sel);
            position = Math.Max(0, Math.Min(position, m_Children.Count));
            m_Children.Insert(position, sel);
            sel.m_Parent = this;
            sel.OnAdded();
            if (refresh)
                Refresh(this);
        }

        /// <summary>Puts child in front of anchor (at the end when anchor is no child).</summary>
        public void InsertChildBefore(ESelectable anchor, ESelectable child)
        {
            int i = m_Children.IndexOf(anchor);
            AddChildAt(child, i < 0 ? m_Children.Count : i);
        }

        /// <summary>Puts child after anchor (at the end when anchor is no child).</summary>
        public void InsertChildAfter(ESelectable anchor, ESelectable child)
        {
            int i = m_Children.IndexOf(anchor);
            AddChildAt(child, i < 0 ? m_Children.Count : i + 1);
        }

        public void RemoveChild(ESelectable sel)
        {
            RemoveChild(sel, RemoveEvents.none);
        }

        public virtual void RemoveChild(ESelectable sel, RemoveEvents mode)
        {
            if (sel == null || !m_Children.Contains(sel))
                return;
            m_Children.Remove(sel);
            sel.m_Parent = null;
            sel.OnRemoved(mode);
            OnChildRemoved(sel);
            Refresh(this);
        }

        /// <summary>Removes every child, each told RemoveEvents.TREE_CLEARED.</summary>
        public virtual void ClearChildren()
        {
            foreach (ESelectable c in m_Children.OfType<ESelectable>().ToList())
                RemoveChild(c, RemoveEvents.TREE_CLEARED);
        }

        /// <summary>Drops the children without telling them (they are rebuilt by the caller).</summary>
        public virtual void ResetChildren()
        {
            m_Children.Clear();
        }

        public virtual void OnAdded() { }

        public virtual void OnRemoved(RemoveEvents mode) { }

        /// <summary>Told after sel has left this node's children.</summary>
        public virtual void OnChildRemoved(ESelectable sel) { }

        public virtual bool CanRemoveChild(ESelectable sel) => true;

        public virtual bool CanRemove() => m_Parent != null && m_Parent.CanRemoveChild(this);

        /// <summary>The tree's Delete command: removes the node from its parent when allowed.</summary>
        public virtual void OnDelete(object sender, EventArgs e)
        {
            if (CanRemove())
                m_Parent.RemoveChild(this, RemoveEvents.RemovedByUser);
        }

        public virtual void OnMoveUp(object sender, EventArgs e) => Move(-1);

        public virtual void OnMoveDown(object sender, EventArgs e) => Move(+1);

        private void Move(int step)
        {
            if (m_Parent == null)
                return;
            ArrayList list = m_Parent.m_Children;
            int i = list.IndexOf(this);
            int j = i + step;
            if (i < 0 || j < 0 || j >= list.Count)
                return;
            list[i] = list[j];
            list[j] = this;
            m_Parent.Refresh(m_Parent);
        }

        public virtual ArrayList GetChildElements() => m_Children;

        /// <summary>Adds the ancestors, nearest first.</summary>
        public virtual void GetParentList(ref ArrayList lParents)
        {
            for (ESelectable p = m_Parent; p != null; p = p.m_Parent)
                lParents.Add(p);
        }

        public bool HasAncestor(ESelectable ancestor)
        {
            for (ESelectable p = m_Parent; p != null; p = p.m_Parent)
                if (p == ancestor)
                    return true;
            return false;
        }

        /// <summary>The nearest ancestor of type T, or null.</summary>
        public T getParent<T>() where T : class
        {
            for (ESelectable p = m_Parent; p != null; p = p.m_Parent)
                if (p is T t)
                    return t;
            return null;
        }

        /// <summary>The direct children of type T, in order.</summary>
        public List<T> getChildren<T>() => m_Children.OfType<T>().ToList();

        /// <summary>All descendants of type T, depth first, each before its own children.</summary>
        public List<T> getSelectables<T>()
        {
            var v = new List<T>();
            foreach (ESelectable c in m_Children.OfType<ESelectable>().ToList())
            {
                if (c is T t)
                    v.Add(t);
                v.AddRange(c.getSelectables<T>());
            }
            return v;
        }

        /// <summary>The nearest siblings of s's own type before and after it among its parent's children (null where there is none).</summary>
        public static void getPrevNextSiblings<T>(T s, out T prev, out T next) where T : ESelectable
        {
            prev = null;
            next = null;
            if (s?.m_Parent == null)
                return;
            List<T> same = s.m_Parent.m_Children.OfType<T>().ToList();
            int i = same.IndexOf(s);
            if (i > 0)
                prev = same[i - 1];
            if (i >= 0 && i + 1 < same.Count)
                next = same[i + 1];
        }

        /// <summary>
        /// The labels from below the nearest ancestor of type stopAt (from below the root when null
        /// or when there is none) down to this node, each followed by '/'.
        /// </summary>
        public string GetTreePath(Type stopAt)
        {
            var names = new List<string>();
            for (ESelectable s = this; s != null; s = s.m_Parent)
            {
                if (s.m_Parent == null || (stopAt != null && stopAt.IsInstanceOfType(s)))
                    break;
                names.Insert(0, s.GetLabel());
            }
            return string.Concat(names.Select(n => n + "/"));
        }

        public string GetTreePath_withoutbuggyendingslash(Type stopAt = null) => GetTreePath(stopAt).TrimEnd('/');

        #endregion

        #region selection and views

        /// <summary>Asks the document (the root) to select sel.</summary>
        public virtual void Select(ESelectable sel) => m_Parent?.Select(sel);

        /// <summary>Asks the document (the root) to redraw sel in every view.</summary>
        public virtual void Refresh(ESelectable sel) => m_Parent?.Refresh(sel);

        public virtual void Refresh() => Refresh(this);

        public virtual void Update(ESelectable sel) => m_Parent?.Update(sel);

        /// <summary>Tells the views that this node changed.</summary>
        public void Update() => Update(this);

        /// <summary>Told by the tree when the node becomes (or stops being) the selected one.</summary>
        public virtual void SetSelected(bool bSelected) { }

        public virtual void OnSelected() { }

        public virtual bool expandToSelection() => false;

        /// <summary>Told when the tree opens item (this node or one below it).</summary>
        public virtual void Expand(ESelectable item) { }

        #endregion

        #region what the tree shows

        public virtual void GetTreeNodeInfo(TreeNodeInfo tni) { }

        public virtual void OnTreeNodeChecked(bool newState) { }

        public virtual bool IsVisibleInTree() => true;

        public virtual bool IsExpanded() => false;

        public virtual bool IsBold() => false;

        public virtual Color GetTextColor() => SystemColors.WindowText;

        /// <summary>Image index in the tree's image list; -1 for none.</summary>
        public virtual int GetImage() => -1;

        public virtual int GetSelectedImage() => GetImage();

        public virtual bool IsEditable() => false;

        /// <summary>A label the user typed is taken when it is not empty.</summary>
        public virtual bool IsValidLabel(string label) => !string.IsNullOrWhiteSpace(label);

        public virtual string GetHelpURL() => null;

        public virtual bool HasContextMenu() => true;

        public virtual bool HasContextMenuItemMoveUp() => false;

        public virtual bool HasContextMenuItemMoveDown() => false;

        public virtual bool HasContextMenuItemDelete() => CanRemove();

        public virtual Image GetContextMenuItemMoveUpIcon() => null;

        public virtual Image GetContextMenuItemMoveDownIcon() => null;

        public virtual Image GetContextMenuItemDeleteIcon() => null;

        /// <summary>Adds the node's own context menu items.</summary>
        public virtual void GetContextMenuItems(ToolStripItemCollection items) { }

        /// <summary>
        /// Handles a click on the node's own item number nIndex (counted over the items added by
        /// GetContextMenuItems); returns the index left for the items of a derived class.
        /// </summary>
        public virtual int OnContextMenuCommand(int nIndex) => nIndex;

        /// <summary>A key pressed while the node is selected; true when handled.</summary>
        public virtual bool OnKeyDown(KeyEventArgs e) => false;

        #endregion

        #region properties

        public virtual void GetDynamicGrid(dynamicGridContent dgc) { }

        public virtual void ExposeGui(AutoControl.Handler v) { }

        /// <summary>Told after a property was edited in a property window.</summary>
        public virtual void OnPropertyChanged(ref int index) { }

        #endregion
    }
}
