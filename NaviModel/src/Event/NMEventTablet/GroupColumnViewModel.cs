/*
 * Represents one tablet column whose children are EventLevelGroupViewModel groups and standalone
 * EventLevelViewModel levels. Both are exposed to WPF as ObservableCollections rebuilt on each
 * read and refreshed by OnTimer polling. As a drop target it inserts levels into groups, reorders
 * groups, and wraps items dropped on empty space in a new group. Context commands add groups,
 * either empty or from a user-chosen event type, and resize the buttons through
 * EventTabletNode.EditButtonSizes.
 */
using SelroNor;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Event.NMEventTablet
{
    public class GroupColumnViewModel : ENMSelectable, GongSolutions.Wpf.DragDrop.IDropTarget, INotifyPropertyChanged
    {
        #region get & set

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string Name => "";

        public bool Visible => m_bVisible;

        /// <summary>
        /// The configured button width plus an 8-unit margin, so a width of 60 gives 68.
        /// </summary>
        public int MinWidth => GlobalSingleton.NaviModelOptions.GetEventingSettings().m_buttonsizeX + 8;

        /// <summary>
        /// The color is fixed to Aqua, whatever the column holds.
        /// </summary>
        public System.Windows.Media.Color Color => Anchor.GetMediaColorFromDrawingColor(System.Drawing.Color.Aqua);

        /// <summary>
        /// Groups and EventLevels are snapshots of the current children, rebuilt on every get.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<EventLevelGroupViewModel> Groups =>
            new System.Collections.ObjectModel.ObservableCollection<EventLevelGroupViewModel>(GetChildren<EventLevelGroupViewModel>());
        public System.Collections.ObjectModel.ObservableCollection<EventLevelViewModel> EventLevels =>
            new System.Collections.ObjectModel.ObservableCollection<EventLevelViewModel>(GetChildren<EventLevelViewModel>());

        #endregion

        public GroupColumnViewModel()
        {

        }
        /// <summary>
        /// Starts the column with content built from the given event type.
        /// </summary>
        public GroupColumnViewModel(EventType et)
        {
            AddGroup(et);
        }

        /// <summary>
        /// An event type that has child event types becomes a group, and one with none becomes a
        /// single level placed directly in the column. A null child list is treated the same as an
        /// empty one.
        /// </summary>
        private void AddGroup(EventType et)
        {
            var getchildrenofeventtype = et.getChildren<EventType>();
            if(getchildrenofeventtype != null && getchildrenofeventtype.Any())
            {
                var parent = new EventLevelGroupViewModel(et);
                AddChild(parent);
            }
            else
            {
                var parent = new EventLevelViewModel(et);
                AddChild(parent);
            }
        }

        #region drag drop

        public void DragEnter(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
          
        }

        /// <summary>
        /// A group dragged over itself is rejected, and a group over a column gets Highlight. An
        /// event level is accepted with Insert wherever it hovers in this column.
        /// </summary>
        public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            var dataItem = dropInfo.Data as ENMSelectable;

            //when dragging an eventlevelgroup into a groupcolumn (under or above other eventlevels)
            if (dataItem is EventLevelGroupViewModel)
            {
                var targetItem = dropInfo.TargetItem as EventLevelGroupViewModel;

                //target not gv itself
                if (targetItem != null && targetItem == dataItem)
                {
                    return;
                }

                if (dropInfo.TargetItem is GroupColumnViewModel)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    dropInfo.NotHandled = false;
                    return;
                }
            }

            //when dragging an eventlevel (under or above other event levels)
            if (dataItem is EventLevelViewModel)
            {
                dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
                dropInfo.NotHandled = false;
                return;
            }

        }

        public void DragLeave(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
          
        }

        /// <summary>
        /// The same-slot test uses UnfilteredInsertIndex and runs before anything else. A source
        /// without a parent is ignored, so RemoveChild is never called on null.
        /// </summary>
        public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            var sourceItem = dropInfo.Data as ENMSelectable;
            var targetItem = dropInfo.TargetItem as ENMSelectable;

            var insertIndex = dropInfo.UnfilteredInsertIndex;
            var sourceList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection);
            var sourceIndex = sourceList.IndexOf(sourceItem);

            /*dropped on same position*/
            if (sourceIndex == insertIndex && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                return;
            }

            if (sourceItem?.m_Parent == null)
                return;

            if (sourceItem is EventLevelViewModel && targetItem is EventLevelGroupViewModel)
            {
                var targetItem_GroupEventLevel = targetItem as EventLevelGroupViewModel;
                var sourceItem_GroupEventLevel = sourceItem as EventLevelViewModel;
                sourceItem_GroupEventLevel.m_Parent.RemoveChild(sourceItem_GroupEventLevel, ESelectable.RemoveEvents.NotifyParent);

                // The index is clamped after the level has been removed, so a group with 2
                // children and InsertIndex 5 gets the level at 2, which appends it.
                var targetindex = dropInfo.InsertIndex;

                if(targetItem_GroupEventLevel.m_Children.Count < targetindex)
                {
                    targetindex = targetItem_GroupEventLevel.m_Children.Count;
                }
                targetItem_GroupEventLevel.AddChildAt(sourceItem_GroupEventLevel, targetindex);
                return;
            }

            //when dragging an evenlevelgroup amongst other groups
            if (sourceItem is EventLevelGroupViewModel && targetItem is EventLevelGroupViewModel)
            {
                DropEventLevelInGroup(dropInfo);
            }
            
            //when dropping in an empty area of an existing column
            if (targetItem == null)
            {
                DropEventLevelInNewGroup(sourceItem.m_Parent, sourceItem);
            }
        }

        /// <summary>
        /// The source is detached from its old parent before it joins the new group.
        /// </summary>
        private void DropEventLevelInNewGroup(SelroNor.ESelectable sourceMParent, ENMSelectable source)
        {
            sourceMParent.RemoveChild(source, ESelectable.RemoveEvents.NotifyParent);

            var group = new EventLevelGroupViewModel();
            group.AddChild(source);
            AddChild(group);
        }
        /// <summary>
        /// Reorders a group by removing it and then inserting it into the target's parent at
        /// UnfilteredInsertIndex. If both lists are the same and the source came before the index,
        /// the index drops by one: groups [G0,G1,G2] with G0 dropped at 2 become [G1,G2] and index
        /// 1, which places G0 between them.
        /// </summary>
        private static void DropEventLevelInGroup(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            var sourceItem = dropInfo.Data as EventLevelGroupViewModel;
            var targetItem = dropInfo.TargetItem as EventLevelGroupViewModel;
            var targetCollection = dropInfo.TargetCollection;
            var insertIndex = dropInfo.UnfilteredInsertIndex;
            var targetList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(targetCollection);
            var sourceList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection);
            var sourceIndex = sourceList.IndexOf(sourceItem);
            var sourcePaarent = sourceItem?.m_Parent;
            if (sourcePaarent == null)
                return;

            if (targetItem == null)
                return;

            var targetParent = targetItem.m_Parent;
            /* Perform the actual move only when the source is valid */
            if (sourceIndex != -1)
            {
                sourcePaarent.RemoveChild(sourceItem, ESelectable.RemoveEvents.NotifyParent);

                /* Adjust insert index */
                if (Equals(sourceList, targetList) && sourceIndex < insertIndex)
                    insertIndex--;

                // When the target is the dragged group itself, it goes back into its old parent at
                // the adjusted index.
                if (sourceItem == targetItem)
                {
                    sourcePaarent.AddChildAt(sourceItem, insertIndex);
                    return;
                }
            }
            
            targetParent.AddChildAt(sourceItem, insertIndex);
        }
        #endregion

        #region PropertyChanged INotifyImplementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region overrides ENMSelectable

        public override bool OnTimer(int ticks)
        {
            // The group set, the level set and visibility are checked; Groups and EventLevels
            // are notified together.
            int nGroupsOrEventLevels = getSelectablesHash<EventLevelGroupViewModel>();
            // All three values share one "groupcheck" key, so a change in any of them raises all
            // three notifications.
            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "groupcheck").add(nGroupsOrEventLevels).add(getSelectablesHash<EventLevelViewModel>()).add(Visible).isDirty())
            {
                OnPropertyChanged(nameof(Groups));
                OnPropertyChanged(nameof(EventLevels));
                OnPropertyChanged(nameof(Visible));
            }
            return base.OnTimer(ticks);
        }
        /// <summary>
        /// The order of these items must match the order of the checks in OnContextMenuCommand.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Edit button sizes");
            items.Add("Add Group");
            items.Add("Add Group From Event Level");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // After the base has consumed its items, each check uses up one slot, so 0 resizes
            // buttons, 1 adds a group and 2 adds a group from an event level.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (0 == nIndex--)
                EventTabletNode.EditButtonSizes(this);
            if (0 == nIndex--)
                OnAddGroup();
            if (0 == nIndex--)
                OnAddGroupFromEventType();
            return nIndex;
        }
        #endregion

        #region methods GroupColumnViewModel

        /// <summary>
        /// Needs an EventCollection ancestor and offers only event types whose direct parent is
        /// that collection. Cancelling adds nothing.
        /// </summary>
        void OnAddGroupFromEventType()
        {
            var eventTypes = getParent<EventCollection>().getSelectables<EventType>().Where(o => o.m_Parent is EventCollection).ToList();
            EventType eventType = GlobalSingleton.DataModel.getSelectableFromUser("Event Level For Group", GlobalSingleton.MF, eventTypes);

            if (eventType == null)
            {
                return;
            }
            AddGroup(eventType);
        }

        /// <summary>
        /// Appends an empty group with no event type.
        /// </summary>
        void OnAddGroup()
        {
            AddChild(new EventLevelGroupViewModel());
        }

        #endregion
    }
}
