/*
 * Represents an event tablet as a tree node whose children are GroupColumnViewModel columns plus a
 * ShortcutGroupViewModel. It is built from the top-level event types of a referenced
 * EventCollection. WPF binds to properties that rebuild ObservableCollections from the current
 * children on every read, and OnTimer polls for changes and raises PropertyChanged so those
 * snapshots are re-read. As a GongSolutions drop target, DragOver chooses the adorner and effect
 * for each drag case, and Drop hands columns, event-level groups and event levels to helpers that
 * detach the item with RemoveChild before attaching it elsewhere. Context-menu commands add
 * columns and edit font and button sizes, and Serialize stores the collection reference.
 */
using SelroNor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Event.NMEventTablet
{
    public class EventTabletNode : ENMSelectable, GongSolutions.Wpf.DragDrop.IDropTarget, INotifyPropertyChanged
    {
        /// <summary>
        /// The collection is held through an NMReference so that Serialize can write it as a
        /// reference; eventCollection just reads its Target.
        /// </summary>
        NMReference<EventCollection> eventCollectionRef = new NMReference<EventCollection>();
        public EventCollection eventCollection => eventCollectionRef.Target;

        /// <summary>
        /// A new collection is built from the current column children on every get, so the view
        /// sees changes only when OnTimer raises PropertyChanged for Columns.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<GroupColumnViewModel> Columns =>
            new System.Collections.ObjectModel.ObservableCollection<GroupColumnViewModel>(GetChildren<GroupColumnViewModel>());
        /// <summary>
        /// Created on the first getForm call and reused after that.
        /// </summary>
        EventTabletForm _eventTabletForm = null;

        /// <summary>
        /// Null when no ShortcutGroupViewModel is found, because of the null-conditional access.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ShortcutButtonViewModel> Shortcuts =>
            getSelectable<ShortcutGroupViewModel>()?.ShortcutButtons;
        /// <summary>
        /// Reports false when there is no shortcut group.
        /// </summary>
        public bool ShortcutsVisible => getSelectable<ShortcutGroupViewModel>()?.Visible ?? false;

        /// <summary>
        /// Declared "static new" to hide the base type's static of the same name; GetTypeName
        /// routes the instance call here.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "EventTabletNode";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        /// <summary>
        /// The form is created once per node and then returned again on later calls.
        /// </summary>
        public override SelroNor.EDockForm getForm()
        {
            if (_eventTabletForm == null)
                _eventTabletForm = new EventTabletForm(this);
            return _eventTabletForm;
        }
        /// <summary>
        /// Builds no columns, no shortcut group and no collection reference; InitEmptyTablet or
        /// SetEventCollection can fill these in later.
        /// </summary>
        public EventTabletNode()
        {

        }
        /// <summary>
        /// The reference must be set before the name and Init read eventCollection; a collection
        /// named "Events" gives a tablet named "Events Tablet".
        /// </summary>
        public EventTabletNode(EventCollection ec)
        {
            eventCollectionRef.Target = ec;
            EModel.Name = eventCollection.EModel.Name + " Tablet";
            Init();
        }

        /// <summary>
        /// Adds one column for each EventType whose direct parent is the collection; nested event
        /// types are skipped here and come in through their column's own groups. The shortcut group
        /// is added after all the columns.
        /// </summary>
        private void Init()
        {
            foreach (EventType eventType in eventCollection.getSelectables<EventType>().Where(o => o.m_Parent is EventCollection))
            {
                var newViewmodel = new GroupColumnViewModel(eventType);

                AddColumn(newViewmodel);
            }

            AddShortCuts();
        }

        /// <summary>
        /// The group is attached to this node before its own Init runs, and each call adds another
        /// shortcut group.
        /// </summary>
        public void AddShortCuts()
        {
            var shortcutGroup = new ShortcutGroupViewModel();
            AddChild(shortcutGroup);
            shortcutGroup.Init();
        }

        /// <summary>
        /// Only swaps the reference; existing columns and the node name stay as they are.
        /// </summary>
        public void SetEventCollection(EventCollection ec)
        {
            eventCollectionRef.Target = ec;
        }

        /// <summary>
        /// The number is counted after the column is attached. With two columns already present,
        /// the new one becomes "Column 3". Names are not renumbered when columns move or are
        /// removed.
        /// </summary>
        private void AddColumn(GroupColumnViewModel groupColumnViewModel)
        {
            AddChild(groupColumnViewModel);
            groupColumnViewModel.EModel.Name = "Column " + GetChildren<GroupColumnViewModel>()?.Count;
            return;
        }

        #region DragDrop
        public void DragEnter(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
         
        }


        /// <summary>
        /// Sets Insert or Highlight with a Move effect only for the drag cases handled below. Any
        /// other pairing of data and target returns with dropInfo left unchanged.
        /// </summary>
        public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            /*dragging a groupcolumn*/
            if (dropInfo.Data is GroupColumnViewModel)
            {
                var groupColumnFromWhereImGoing = dropInfo.Data as GroupColumnViewModel;
                var targetItem = dropInfo.TargetItem as GroupColumnViewModel;

                /*dropping between groupcolumns*/
                if (targetItem != null && targetItem != groupColumnFromWhereImGoing)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    dropInfo.NotHandled = false;
                    return;
                }

                /*dropping onto the table (empty area)*/
                if (dropInfo.TargetItem is EventTabletNode)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    dropInfo.NotHandled = false;
                    return;
                }
            }

            /*dragging an eventlevel group*/
            if (dropInfo.Data is EventLevelGroupViewModel)
            {
                var eventLevelGroupFromWhereImGoing = dropInfo.Data as EventLevelGroupViewModel;
                var targetItem = dropInfo.TargetItem as EventLevelGroupViewModel;

                /*dropping between eventlevels*/
                if (targetItem != null && targetItem != eventLevelGroupFromWhereImGoing)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    dropInfo.NotHandled = false;
                    return;
                }

                /*dropping onto the table (empty area)*/
                if (dropInfo.TargetItem is EventTabletNode)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    dropInfo.NotHandled = false;
                    return;
                }

                // Here InsertIndex is compared with the child count of the column's parent, which
                // is the tablet and includes the shortcut group. With three columns plus the
                // shortcut group the count is 4, so InsertIndex 2 shows Highlight and InsertIndex
                // 5 shows Insert.
                var targetGroup = dropInfo.TargetItem as GroupColumnViewModel;
                if (targetGroup != null)
                {
                    if (dropInfo.InsertIndex <= targetGroup.m_Parent.m_Children.Count)
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                        dropInfo.Effects = System.Windows.DragDropEffects.Move;
                        dropInfo.NotHandled = false;
                        return;
                    }
                    else
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                        dropInfo.Effects = System.Windows.DragDropEffects.Move;
                        dropInfo.NotHandled = false;
                        return;
                    }
                }
            }
            
            /*dragging an eventlevel out of a group*/
            if (dropInfo.Data is EventLevelViewModel)
            {

                // An event level is accepted over a group, over the tablet, or over a column.
                var targetItem = dropInfo.TargetItem;

                var targetEventGroup = targetItem as EventLevelGroupViewModel;

                /*eventlevel dragged in a group*/
                if (targetEventGroup != null)
                {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                        dropInfo.Effects = System.Windows.DragDropEffects.Move;
                        dropInfo.NotHandled = false;
                        return;     
                }

                /*eventlevel dragged onto the table (empty area)*/
                if (dropInfo.TargetItem is EventTabletNode)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    dropInfo.NotHandled = false;
                    return;
                }

                /*eventlevel dragged between groups in column*/
                var targetColumn = targetItem as GroupColumnViewModel;
                if (targetColumn != null)
                {
                    // Uses < where the group case above uses <=, and the adorners are swapped: an
                    // index below the tablet's child count shows Insert, and any other index shows
                    // Highlight.
                    if (dropInfo.InsertIndex < targetColumn.m_Parent.m_Children.Count)
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                        dropInfo.Effects = System.Windows.DragDropEffects.Move;
                        dropInfo.NotHandled = false;
                        return;
                        
                    }
                    else
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                        dropInfo.Effects = System.Windows.DragDropEffects.Move;
                        dropInfo.NotHandled = false;
                        return;
                    }
                }
            }
        }

        public void DragLeave(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {

        }

        /// <summary>
        /// Each branch acts only when TargetItem is a GroupColumnViewModel; the event-level-group
        /// branch returns once it has handed off.
        /// </summary>
        public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            /*when dragging a group into a column or between columns*/
            var sourceItem_groupColumn = dropInfo.Data as GroupColumnViewModel;

            if(sourceItem_groupColumn != null)
            {
                var targetItem_groupColumn = dropInfo.TargetItem as GroupColumnViewModel;

                if (targetItem_groupColumn != null)
                {
                    DropColumnInColumn(dropInfo, sourceItem_groupColumn, targetItem_groupColumn);
                }
            }

            /*when dragging an eventgroup into a column*/
            var sourceItem_eventLevelGroup = dropInfo.Data as EventLevelGroupViewModel;

            if (sourceItem_eventLevelGroup != null)
            {
                var targetItem_groupColumn = dropInfo.TargetItem as GroupColumnViewModel;

                if (targetItem_groupColumn != null)
                {
                    DropEventLevelInColumn(dropInfo, sourceItem_eventLevelGroup, targetItem_groupColumn);
                    return;
                }
            }

            /*when dragging an eventlevel out of an eventgroup into a group/column*/
            var sourceItem_eventLevel = dropInfo.Data as EventLevelViewModel;

            if (sourceItem_eventLevel != null)
            {
                // Casting to ENMSelectable and then testing the type amounts to checking that
                // TargetItem is a column.
                if(dropInfo.TargetItem as ENMSelectable is GroupColumnViewModel)
                    DropEventLevelInColumn(dropInfo, sourceItem_eventLevel);
            }
        }

        /// <summary>
        /// Takes UnfilteredInsertIndex and the group's position in the drag source collection. A
        /// drop on its own slot in the same collection is ignored. An index equal to the target
        /// list's count, from a different column, moves the group into a newly created column. Any
        /// other in-range index appends the group to the end of the target column, so the index
        /// does not choose its place there. For example, with 3 items in the target list and index
        /// 3 from another column, a new column is made.
        /// </summary>
        private void DropEventLevelInColumn(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo, EventLevelGroupViewModel sourceGroup, GroupColumnViewModel targetColumn)
        {
            var targetCollection = dropInfo.TargetCollection;
            var insertIndex = dropInfo.UnfilteredInsertIndex;
            var targetList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(targetCollection);
            int sourceIndex = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection).IndexOf(sourceGroup);

            /*dropped on same position*/
            if (sourceIndex == insertIndex && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                return;
            }

            /*dropped on empty area*/
            if (insertIndex == targetList.Count && targetColumn != sourceGroup.m_Parent)
            {
                // The group is detached from its old parent before it is attached to the new
                // column, so it never has two parents.
                sourceGroup.m_Parent.RemoveChild(sourceGroup, ESelectable.RemoveEvents.NotifyParent);

                var newGroupColumn = new GroupColumnViewModel();
                newGroupColumn.AddChild(sourceGroup);
                // Going through AddColumn attaches the new column to the tablet and gives it its
                // "Column n" name.
                AddColumn(newGroupColumn);

                return;
            }

            /*drop between groups*/
            if (insertIndex >= 0 && insertIndex <= targetList.Count)
            {
                sourceGroup.m_Parent.RemoveChild(sourceGroup, ESelectable.RemoveEvents.NotifyParent);
                targetColumn.AddChild(sourceGroup);
            }
        }
        /// <summary>
        /// Reorders a column among its siblings. The drop index counts columns only, so it is mapped
        /// to the parent's child list, which also holds the shortcut group.
        /// </summary>
        private static void DropColumnInColumn(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo, GroupColumnViewModel source, GroupColumnViewModel target)
        {
            var targetCollection = dropInfo.TargetCollection;
            var insertIndex = dropInfo.UnfilteredInsertIndex;
            var targetList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(targetCollection);
            var sourceList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection);
            var sourceIndex = sourceList.IndexOf(source);

            // A drop on the column's own slot within the same collection does nothing.
            if (sourceIndex == insertIndex && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                return;
            }
            /* Perform the actual move only when the source is valid */
            if (sourceIndex != -1)
            {
                source.m_Parent.RemoveChild(source, ESelectable.RemoveEvents.NotifyParent);

                /* Adjust insert index */
                if (Equals(sourceList, targetList) && sourceIndex < insertIndex)
                    insertIndex--;
            }
 
            // The column list is rebuilt after the removal. Its entry at insertIndex is then
            // looked up in m_Children to get the raw child index, which steps over the shortcut
            // group.
            var columns = target.m_Parent.m_Children.OfType<GroupColumnViewModel>().ToList();
            if (insertIndex >= 0 && insertIndex < columns.Count)
            {
                target.m_Parent.AddChildAt(source, target.m_Parent.m_Children.IndexOf(columns[insertIndex]));
            }
            else if (insertIndex == columns.Count)
            {
                // An index one past the last column appends the source through AddChild.
                target.m_Parent.AddChild(source);
            }          
        }

        /// <summary>
        /// Uses the filtered InsertIndex, counted among the column's groups only. It detaches the
        /// level, then appends it to the group at that index when one exists. Otherwise it wraps
        /// the level in a new group.
        /// </summary>
        private static void DropEventLevelInColumn(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo, EventLevelViewModel sourceEventLevel)
        {
            var targetItem = dropInfo.TargetItem as GroupColumnViewModel;

            var oldSourceParent = sourceEventLevel?.m_Parent as ENMSelectable;
            int insertIndex = dropInfo.InsertIndex;

            // A level without a parent is left alone before anything is removed.
            if (oldSourceParent == null)
                return;

            oldSourceParent.RemoveChild(sourceEventLevel, ESelectable.RemoveEvents.NotifyParent);

            var groupChildren = targetItem.GetChildren<EventLevelGroupViewModel>();

            if (insertIndex >= 0 && insertIndex < groupChildren.Count)
            {
                var group = groupChildren[insertIndex];
                group.AddChild(sourceEventLevel);
                sourceEventLevel.m_Parent = group;
            }
            else
            {
                var group = new EventLevelGroupViewModel();
                group.AddChild(sourceEventLevel);
                // After one child has been added the group's count is 1, so this test passes only
                // for index 0. That index reaches this branch only when the column has no groups,
                // and then the new group goes in at child 0; every other index appends it.
                if (insertIndex != -1 && insertIndex < group.m_Children.Count)
                    targetItem.AddChildAt(group, insertIndex);
                else
                    targetItem.AddChild(group);
            }
        }
        
        /// <summary>
        /// Builds a column, a group inside it and the level inside that group. The column is
        /// attached with AddChild rather than AddColumn, so it gets no "Column n" name.
        /// </summary>
        private static void AddEventLevelToNewColumn(EventLevelViewModel sourceEventLevel, SelroNor.ESelectable eventTablet)
        {
            var newColumn = new GroupColumnViewModel();
            eventTablet.AddChild(newColumn);

            var newGroup = new EventLevelGroupViewModel();
            newColumn.AddChild(newGroup);
            newGroup.AddChild(sourceEventLevel);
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

        /// <summary>
        /// Hashes the set of columns, of shortcut groups and of shortcut buttons, then compares
        /// them under the keys AA, BB and CC in this node's DirtyCheck list. A notification is
        /// raised only when isDirty reports a change since the last tick, so the rebuilt
        /// collections are not re-read on every timer call.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            int nChild = getSelectablesHash<GroupColumnViewModel>();
            int nShortCutChild = getSelectablesHash<ShortcutGroupViewModel>();
            int nShortCutChild2 = getSelectablesHash<ShortcutButtonViewModel>();

            var dcl = Alvetro.Common.Utils.DirtyCheck.getList(this);
            if (dcl.begin("AA").add(nChild).isDirty())
                OnPropertyChanged(nameof(Columns));
            if (dcl.begin("BB").add(nShortCutChild).add(nShortCutChild2).isDirty())
                OnPropertyChanged(nameof(Shortcuts));
            if (dcl.begin("CC").add(ShortcutsVisible).isDirty())
                OnPropertyChanged(nameof(ShortcutsVisible));

            return base.OnTimer(ticks);
        }

        #endregion

        #region methods eventtablets

        /// <summary>
        /// The base data is written first, then the collection reference under "eventCollection";
        /// that name ties the saved reference to this field.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(eventCollectionRef, "eventCollection");
        }

        /// <summary>
        /// The order of these items must match the order of the checks in OnContextMenuCommand.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Edit Header Font Size");
            items.Add("Edit button sizes");
            items.Add("Add Column");
            items.Add("Add Columns From Event Level");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base consumes its own items and returns an index relative to the items added
            // here. Each check then uses up one slot with a post-decrement: a click on the third
            // own item comes in as 2, becomes 1 and then 0, and runs OnAddColumn. What is left is
            // returned.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (0 == nIndex--)
                EditHeaderFontSizes(this);
            if (0 == nIndex--)
                EditButtonSizes(this);
            if (0 == nIndex--)
                OnAddColumn();
            if (0 == nIndex--)
            {
                OnAddColumnFromEventType();
            }
            return nIndex;
        }

        /// <summary>
        /// Offers 12.5 as the default value. A null result means no values were entered, and
        /// nothing changes. Otherwise the first value is set on every EventLevelGroupViewModel
        /// found under sel. The method is static so that other nodes can call it.
        /// </summary>
        public static void EditHeaderFontSizes(ENMSelectable sel)
        {
            double vdefault = 12.5;

            var lDouble = Alvetro.Utils.EUtil.GetUserDoubles("Edit Header Font Size Sizes", "Header Font Sizes", new List<string> { "Font size" }, new List<double> { vdefault });
            if (lDouble == null)
                return;

           foreach(var headerFontSize in sel.getSelectables<EventLevelGroupViewModel>())
            {
                headerFontSize.GroupFontSize = lDouble[0];
            }
        }

        /// <summary>
        /// Appends an empty column that is named through AddColumn.
        /// </summary>
        void OnAddColumn()
        {
            AddColumn(new GroupColumnViewModel());
        }

        /// <summary>
        /// Needs an EventCollection ancestor. Only event types whose direct parent is the
        /// collection are offered, and a null choice adds nothing.
        /// </summary>
        void OnAddColumnFromEventType()
        {
            var eventTypes = getParent<EventCollection>().getSelectables<EventType>().Where(o => o.m_Parent is EventCollection).ToList();
            EventType eventType = GlobalSingleton.DataModel.getSelectableFromUser("Event Level For Group", GlobalSingleton.MF, eventTypes);

            if (eventType == null)
            {
                return;
            }
            AddColumn(new GroupColumnViewModel(eventType));
        }

        /// <summary>
        /// The current eventing button width and height are offered as defaults. The entered
        /// doubles are cast to int, so 40.7 becomes 40. A single level resizes only itself, while
        /// any other node resizes every level beneath it. The global settings are only read here,
        /// never written.
        /// </summary>
        public static void EditButtonSizes(ENMSelectable sel)
        {
            int dx = GlobalSingleton.NaviModelOptions.GetEventingSettings().m_buttonsizeX;
            int dy = GlobalSingleton.NaviModelOptions.GetEventingSettings().m_buttonsizeY;

            var lDouble = Alvetro.Utils.EUtil.GetUserDoubles("Edit Button Sizes", "Button Sizes", new List<string> { "Width", "Height" }, new List<double> { dx, dy });
            if (lDouble == null)
                return;

            if (sel is EventLevelViewModel l)
            {
                l.setSize((int)lDouble[0], (int)lDouble[1]);
            }
            else
            {
                foreach (var l2 in sel.getSelectables<EventLevelViewModel>())
                    l2.setSize((int)lDouble[0], (int)lDouble[1]);
            }
        }
        #endregion

        /// <summary>
        /// The shortcut group is attached first. The column still becomes "Column 1", because
        /// AddColumn counts only GroupColumnViewModel children.
        /// </summary>
        public void InitEmptyTablet()
        {
            EModel.Name = "Event Tablet";
            AddShortCuts();
            OnAddColumn();
        }
    }


    
}
