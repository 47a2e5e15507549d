/*
 * Presents one node of the data model tree (the owner) to WPF: its label, a list of its children,
 * a nested view model for the child that holds the current selection, and header and footer action
 * lists. It does not subscribe to model events. Instead, the constructor registers OnTick with
 * GlobalTimer. Each tick feeds child GUIDs, the selected child, the action lists, visibility and
 * the label into named DirtyCheck entries, and raises PropertyChanged only for the values that
 * changed. Every collection property builds a new collection when read, so a notification makes
 * the view rebind. The class is also a drag-drop target that moves child items between Mission
 * parents.
 */
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.WPF;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.Perio.Forms;
using NaviModel.WPF;
using NaviModel.WPF.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace NaviModel.WPF
{
    public class GroupLevelViewModel : ViewModelBase, IListItemWithStatusCallback, IDropTarget
    {
        #region Public Properties

        public string Label
        {
            get
            {
                return Owner?.Label ?? "";
            }
        }

        public bool Visible
        {
            get
            {
                // Shows the selected child's m_bVisible flag, and is false while no child can be
                // resolved.
                return SelectedGroup?.m_bVisible ?? false;
            }
        }
        #endregion Public Properties

        #region Private Properties

        private ENMSelectable SelectedGroup
        {
            get
            {
                return GetSelectedChild();
            }
        }
#endregion Private Properties
        /// <summary>
        /// Finds the direct child of Owner that contains the global selection. When nothing is
        /// selected, or the selection lies outside Owner's subtree, it returns the last child it
        /// remembered. Otherwise it walks m_Parent links upward, so a selection at Owner &gt; A
        /// &gt; B &gt; C steps C, B, A and returns and stores A.
        /// </summary>
        private ENMSelectable GetSelectedChild()
        {
            ENMSelectable selected = GlobalSingleton.DataModel.GetSelectedItem();
            if (selected == null || !selected.HasAncestor(Owner))
            {
                return _lastSelectedChildRef.Target;
            }

            // The null check ends the walk if a parent is not an ENMSelectable, and then null is
            // stored and returned.
            while (selected != null && selected.m_Parent != Owner)
            {
                selected = selected.m_Parent as ENMSelectable;
            }
            _lastSelectedChildRef.Target = selected;
            return selected;
        }

        /// <summary>
        /// Remembers the last resolved child, so selecting something outside this subtree keeps
        /// showing the same child.
        /// </summary>
        private NMReference<ENMSelectable> _lastSelectedChildRef = new NMReference<ENMSelectable>();
        private ICommand _clickCommand;
        public NMReference<ENMSelectable> _ownerRef = new NMReference<ENMSelectable>();

        public ENMSelectable Owner
        {
            get
            {
                return _ownerRef?.Target;
            }
            set
            {
                _ownerRef.Target = value;
            }
        }

        /// <summary>
        /// These are reusable buffers that are cleared and refilled each time the action properties
        /// are read.
        /// </summary>
        private ActionCollection actionHeaderCollection = new ActionCollection("");
        private ActionCollection actionFooterCollection = new ActionCollection("");

        public GroupLevelViewModel(ENMSelectable e)
        {
            Owner = e;
            GlobalTimer.addTimerTarget(OnTick, 500);
        }

        #region Public Properties

        /// <summary>
        /// Wraps each ENMSelectable child in a new item view model, and gives an empty collection
        /// when Owner is null.
        /// </summary>
        public virtual ObservableCollection<ItemWithStatusAndButtonViewModel> ChildrenCollection
        {
            get
            {
                var ret = Owner?.GetChildren<ENMSelectable>().Select(o => new ItemWithStatusAndButtonViewModel(o)).ToList();
                if (ret == null)
                {
                    ret = new List<ItemWithStatusAndButtonViewModel>();
                }
                return new ObservableCollection<ItemWithStatusAndButtonViewModel>(ret);
            }
        }

        public ObservableCollection<GroupLevelViewModel> SelectedChildrenCollection
        {
            get
            {
                // The nested view model is built before the null check. It is returned as a
                // single-item collection only when a child is resolved. SelectedGroup is resolved
                // again on each read.
                var selectedChildVM = new List<GroupLevelViewModel>() { new GroupLevelViewModel(SelectedGroup) };
                if (SelectedGroup != null)
                {
                    return new ObservableCollection<GroupLevelViewModel>(selectedChildVM);
                }
                return new ObservableCollection<GroupLevelViewModel>();
            }


        }
        public ObservableCollection<ActionItemViewModel> HeaderActions
        {
            get
            {
                return new ObservableCollection<ActionItemViewModel>(OwnerHeaderActionItems.Select(o => new ActionItemViewModel(o)));
            }
        }
        public ObservableCollection<ActionItemViewModel> FootActions
        {
            get
            {
                return new ObservableCollection<ActionItemViewModel>(OwnerFootActionItems.Select(o => new ActionItemViewModel(o)));
            }
        }
        #region Header- & Footactions
        /// <summary>
        /// Clears the shared buffer and lets Owner fill it, but only if Owner implements
        /// IHeaderActions. It returns a copy, so a later clear does not change what the caller
        /// holds.
        /// </summary>
        private List<IActionItem> OwnerHeaderActionItems
        {
            get
            {
                actionHeaderCollection.Items.Clear();
                ((Owner as IHeaderActions))?.GetHeaderActions(actionHeaderCollection);
                return actionHeaderCollection.Items.ToList();
            }
        }
        /// <summary>
        /// Footer actions are also requested through IHeaderActions, so an owner without that
        /// interface yields an empty list.
        /// </summary>
        private List<IActionItem> OwnerFootActionItems
        {
            get
            {
                actionFooterCollection.Items.Clear();
                ((Owner as IHeaderActions))?.GetFootActions(actionFooterCollection);

                return actionFooterCollection.Items.ToList();
            }
        }
        #endregion
        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Each block records one value under a name in this instance's DirtyCheck list. It raises
        /// PropertyChanged only when the value differs from the one recorded under that name on an
        /// earlier tick.
        /// </summary>
        protected void OnTick()
        {
            ENMSelectable owner = Owner;
            if (owner == null)
            {
                return;
            }

            List<ENMSelectable> childItems = owner?.GetChildren<ENMSelectable>();
            DirtyCheck.DirtyList dirtyList = DirtyCheck.getList(this);
            // Folds every child GUID into one hash value, so a single entry tracks the whole child
            // list.
            Hash myChildHash = new Hash();
            if (childItems != null)
            {
                foreach (ENMSelectable item in childItems)
                {
                    myChildHash.add(item.GUID.ToString());
                }
            }
            if (dirtyList.begin("GroupOfItems").add(myChildHash.val).isDirty())
            {
                OnPropertyChanged("ChildrenCollection");
            }

            // A different selected child changes both the nested view and the child list, so both
            // are re-announced.
            if (dirtyList.begin("SelectedChildren").add(SelectedGroup?.GUID).isDirty())
            {
                OnPropertyChanged("ChildrenCollection");
                OnPropertyChanged("SelectedChildrenCollection");
                OnPropertyChanged("SelectedGroup");
            }

            // An empty action list is hashed as well, so going from some actions to none raises a
            // notification.
            if (ActionsDirty(OwnerHeaderActionItems, dirtyList, "HeaderActions"))
            {
                OnPropertyChanged("HeaderActions");
            }
            if (ActionsDirty(OwnerFootActionItems, dirtyList, "FootActions"))
            {
                OnPropertyChanged("FootActions");
            }
            if (dirtyList.begin("SelectedVisible").add(Visible).isDirty())
            {
                OnPropertyChanged("Visible");
            }
            // The label is compared by its string hash code.
            if (dirtyList.begin("Label").add(Label.GetHashCode()).isDirty())
            {
                OnPropertyChanged("Label");
            }
        }
        #endregion Protected Methods

        #region Public Methods
        /// <summary>
        /// Combines the GetHashCode of every action into one value and compares it under the given
        /// name. The method is static, so callers supply both the list and the DirtyCheck list.
        /// </summary>
        public static bool ActionsDirty(List<IActionItem> actions, DirtyCheck.DirtyList dirtyCheck, string name)
        {
            Hash actionHash = new Hash();
            foreach (var item in actions)
            {
                var hashCode = item.GetHashCode();
                actionHash.add(hashCode);
            }
            if (dirtyCheck.begin(name).add(actionHash.val).isDirty())
            {
                return true;
            }
            return false;
        }
        #endregion Public Methods
        public ICommand ClickCommand
        {
            get
            {
                // The command is created on first use and then reused.
                return _clickCommand ?? (_clickCommand =
                           new RelayCommand(OnClick, CanExecute));
            }
        }
        protected virtual bool CanExecute()
        {
            return true;
        }
        protected virtual void OnClick()
        {
            // A click selects the owner node itself, not one of its children.
            Owner.Select(Owner);
        }
        public void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        public void OnSecondaryMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Accepts a drag only when the dragged item and the item under the pointer both have a
        /// Mission as parent. It then shows an insert marker with a move effect. In every other
        /// case dropInfo is left untouched.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            ItemWithStatusAndButtonViewModel item = dropInfo.Data as ItemWithStatusAndButtonViewModel;
            if (item == null)
            {
                return;
            }
            ItemWithStatusAndButtonViewModel target = dropInfo.TargetItem as ItemWithStatusAndButtonViewModel;
            object targetC = dropInfo.TargetCollection;
            int index = dropInfo.UnfilteredInsertIndex;

            if (item.Owner.m_Parent is Mission)
            {
                if (target?.Owner.m_Parent is Mission)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                    dropInfo.NotHandled = false;
                }
            }

        }
        public void DragLeave(IDropInfo dropInfo)
        {
        }
        /// <summary>
        /// Moves the dragged entry out of its Mission and into the target item's Mission, at the
        /// target item's position.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            ItemWithStatusAndButtonViewModel item = dropInfo.Data as ItemWithStatusAndButtonViewModel;
            ItemWithStatusAndButtonViewModel target = dropInfo.TargetItem as ItemWithStatusAndButtonViewModel; ;
            IEnumerable targetC = dropInfo.TargetCollection;
            int index = dropInfo.UnfilteredInsertIndex;
            IList targetCollection = TypeUtilities.TryGetList(targetC);

            // Gives the dragged item's index in its source list, or -1 when it is not there, in
            // which case nothing is moved.
            int currentIndex = TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection).IndexOf(item);

            // The position to insert at comes from the target item's index, not from
            // UnfilteredInsertIndex.
            int targetIndex = targetCollection.IndexOf(target);

            Mission sourceParent = item?.Owner.m_Parent as Mission;
            Mission targetParent = target?.Owner.m_Parent as Mission;
            // Dropping an item onto its own index in the same collection is a no-op.
            if (currentIndex == index && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                return;
            }
            if (currentIndex != -1)
            {

                ENMSelectable entryItem = item?.Owner;
                if (sourceParent == null)
                {
                    return;
                }
                if (targetParent == null)
                {
                    return;
                }
                
                // Removes the entry with events, dirty marking and attribute-change notices all
                // suppressed. The re-parenting below edits m_Children directly, so the lists
                // refresh only when a periodic child-hash check sees the new GUIDs.
                sourceParent.RemoveChild(entryItem, ESelectable.RemoveEvents.DontSendEvents | ESelectable.RemoveEvents.DontSetDirty | ESelectable.RemoveEvents.DontSendAttributeChange);

                entryItem.m_Parent = targetParent;

                // With three children in the target Mission, a targetIndex of 3 or more appends,
                // while a targetIndex of 1 inserts before the current second child.
                if (targetIndex >= targetParent.m_Children.Count)
                {
                    targetParent?.m_Children.Add(entryItem);
                }
                else
                {
                    targetParent?.m_Children.Insert(targetIndex, entryItem);

                }
            }
        }
    }
}
