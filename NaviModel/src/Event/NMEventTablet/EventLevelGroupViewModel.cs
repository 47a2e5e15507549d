/*
 * A view-model for a group of event buttons on an event tablet. When built from an EventType, it
 * grows a tree: child types that have children of their own become nested groups, and leaf types
 * become EventLevelViewModel buttons. Setting a group's font size, snap-to mode or create-at mode
 * pushes the value down to the buttons and groups it holds. A timer-driven dirty check raises
 * PropertyChanged for the bound properties. Drag-and-drop moves buttons between groups, buttons
 * and columns by rewriting parent and child links. The context menu can add buttons.
 */
using Alvetro.Common.Utils;
using SelroNor;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using static NaviModel.ButtonTagData;
using static NaviModel.Event.NMEventTablet.ESelectableExtensions;

namespace NaviModel.Event.NMEventTablet
{
    /// <summary>
    /// Also acts as the drop target for dragged buttons. The drop handlers run against the dropped
    /// button's parent and the target's parent, not only against this group.
    /// </summary>
    public class EventLevelGroupViewModel : ENMSelectable, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Backing field for CreateAtModeAfterCreation. Assigning it directly skips the push down
        /// to the buttons that the property setter does.
        /// </summary>
        public string _createAtModeAfterCreation;
        /// <summary>
        /// Holds the EventType this group was built from. It is written under "eventCategory", so
        /// the link survives a save and reload.
        /// </summary>
        private NMReference<EventType> CategoryRef = new NMReference<EventType>();

        /// <summary>
        /// Builds a fresh collection from the current children on every read, and falls back to an
        /// empty list when GetChildren returns null. Bindings only refresh when OnTimer raises
        /// PropertyChanged for this name.
        /// </summary>
        public ObservableCollection<EventLevelViewModel> EventLevels => new ObservableCollection<EventLevelViewModel>(GetChildren<EventLevelViewModel>() ?? new List<EventLevelViewModel>());
        public ObservableCollection<EventLevelGroupViewModel> ChildGroups => new ObservableCollection<EventLevelGroupViewModel>(GetChildren<EventLevelGroupViewModel>() ?? new List<EventLevelGroupViewModel>());

        public EventType Owner { get { return CategoryRef.Target; } }

        public string Name { get { return EModel.Name; } }

        public bool Visible { get { return m_bVisible; } }
        /// <summary>
        /// The default 12.5 matches the default passed to SerializeDouble, so an unchanged size and
        /// an absent value read back the same.
        /// </summary>
        private double _fontSize = 12.5;
        public ButtonTagData.SnapToEnum _snapToAfterCreation;

        public double GroupFontSize
        {
            get => _fontSize;
            // The new size is stored before the prompt, so answering No still changes this group.
            // Only Yes passes it on to nested groups and buttons.
            set
            {
                _fontSize = value;
                if (System.Windows.Forms.MessageBox.Show($"Apply to All buttons in Group {Name} ?", "Font Size", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;

                var groups = getSelectables<EventLevelGroupViewModel>();
                // Each nested group's setter shows its own prompt, so a tree of groups asks once
                // per group.
                foreach (var group in groups)
                    group.GroupFontSize = value;

                var buttons = getSelectables<EventLevelViewModel>();
                foreach (var button in buttons)
                {
                    button.ButtonFontSize = value;
                    // Buttons can hold child buttons, which get the same size here.
                    var ChildButtons = button.getSelectables<EventLevelViewModel>();
                    foreach (var childButton in ChildButtons)
                        childButton.ButtonFontSize = value;
                }
            }
        }

        public ButtonTagData.SnapToEnum SnapToAfterCreation
        {
            get { return _snapToAfterCreation; }
            // Unlike GroupFontSize, this setter applies to all selectables returned here without
            // asking first.
            set
            {
                _snapToAfterCreation = value;
                var buttons = getSelectables<EventLevelViewModel>();
                foreach (var button in buttons)
                    button.SnapToAfterCreation = value;
            }
        }

        public string CreateAtModeAfterCreation
        {
            get { return _createAtModeAfterCreation; }
            set
            {
                _createAtModeAfterCreation = value;
                var buttons = getSelectables<EventLevelViewModel>();
                foreach (var button in buttons)
                    button.CreateAtModeAfterCreation = value;
            }
        }

        public EventLevelGroupViewModel()
        {
            EModel.Name = "Group";
        }
        /// <summary>
        /// Init runs first and builds the whole subtree; the name is then set from the source type,
        /// for example "Doors" becomes "Doors Group".
        /// </summary>
        public EventLevelGroupViewModel(EventType et)
        {
            Init(et);
            EModel.Name = et.EModel.Name + " Group";
        }

        /// <summary>
        /// Adds this group's editable fields to the property grid on top of the base entries. Font
        /// size and snap-to are bound by property name, so the setters above run on edit.
        /// </summary>
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addDouble("Font Size", nameof(GroupFontSize));
            dgc.addCategory("Placement");
            // The lambda reads the current mode each time the grid shows it; clicking runs
            // OnClickChangeCreateEventAtMode.
            dgc.addTextButton("Create at", () => { return CreateAtModeAfterCreation; }, OnClickChangeCreateEventAtMode,
                "Where to create the event");
            dgc.addEnum("Snap to ", nameof(SnapToAfterCreation), "What to snap to when event is created");
        }

        private void OnClickChangeCreateEventAtMode()
        {
            // The user's choice goes through the property setter, so every button in the group
            // gets it too.
            CreateAtModeAfterCreation = CreateAtModes.GetCreateAtModeFromUser(CreateAtModeAfterCreation);
        }

        /// <summary>
        /// Groups are added before leaf buttons. For a type with children A, which has children,
        /// and B, which has none, the result is a nested group for A, then a button for B.
        /// </summary>
        private void Init(EventType et)
        {
            CategoryRef.Target = et;

            // A child counts as a group when it has at least one EventType child of its own; the
            // constructor call recurses down the tree.
            var childGroups = et.getChildren<EventType>().Where((o) => { return o.getChildren<EventType>().Any(); });
            foreach (var child in childGroups)
            {
                var eventLevelEntryGroup = new EventLevelGroupViewModel(child);
                AddChild(eventLevelEntryGroup);
            }

            var eventTypes = et.getChildren<EventType>().Where((o) => { return !o.getChildren<EventType>().Any(); });
            foreach (var e in eventTypes)
            {
                EventLevelViewModel eventEntries = new EventLevelViewModel(e);
                AddChild(eventEntries);
            }

        }

        #region dirty check
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Polled on each timer tick. Each key from "AA" to "EE" keeps the last value seen, and a
        /// change raises PropertyChanged for the matching property. The two getSelectablesHash
        /// values stand in for the children, so adding or removing children refreshes EventLevels
        /// and ChildGroups.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            int eventLevelCount = getSelectablesHash<EventLevelViewModel>();
            int groupCount = getSelectablesHash<EventLevelGroupViewModel>();

            var dl = DirtyCheck.getList(this);
            if (dl.begin("AA").add(Visible).isDirty())
                OnPropertyChanged(nameof(Visible));
            if (dl.begin("BB").add(Name).isDirty())
                OnPropertyChanged(nameof(Name));
            if (dl.begin("CC").add(eventLevelCount).isDirty())
                OnPropertyChanged(nameof(EventLevels));
            if (dl.begin("EE").add(groupCount).isDirty())
                OnPropertyChanged(nameof(ChildGroups));
            if (dl.begin("DD").add(_fontSize).isDirty())
                OnPropertyChanged(nameof(GroupFontSize));
            return base.OnTimer(ticks);
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Writes the base data, then the category reference and the font size. Snap-to and
        /// create-at modes are not written here.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            CategoryRef.SerializeReference<EventType>(ser, "eventCategory");
            ser.SerializeDouble(ref _fontSize, "FontSize", 12.5);
        }
        #endregion

        #region Context menu
        /// <summary>
        /// The two items are added after the base items, and OnContextMenuCommand counts them in
        /// the same order.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Edit button sizes");
            items.Add("Add Button");
        }

        /// <summary>
        /// The base consumes its own items and returns the index left over. With a leftover 1, the
        /// first test fails and decrements it to 0, so Add Button runs and -1 is returned. With 0,
        /// Edit button sizes runs. The return value lets derived classes go on counting.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
                EventTabletNode.EditButtonSizes(this);
            if (nIndex-- == 0)
            {
                OnAddButton();
            }
            return nIndex;
        }

        private void OnAddButton()
        {
            // The user picks from the EventTypes under the nearest EventCollection ancestor;
            // cancelling returns null and nothing is added.
            EventType byUser = GlobalSingleton.DataModel.getSelectableFromUser<EventType>("Event Level", GlobalSingleton.MF, getParent<EventCollection>().getSelectables<EventType>());
            if (byUser == null)
                return;
            var newGroup = new EventLevelViewModel(byUser);
            AddChild(newGroup);
        }
        #endregion

        #region Drag n drop

        public void DragEnter(IDropInfo dropInfo)
        {

        }

        /// <summary>
        /// Only buttons are accepted. A group target is highlighted as a drop into it, and any
        /// other target shows an insert line. Other data leaves the drop unhandled.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is ENMSelectable && dropInfo.Data is EventLevelViewModel)
            {
                if (dropInfo.TargetItem is EventLevelGroupViewModel)
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                else
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
                dropInfo.NotHandled = false;
            }
        }

        public void DragLeave(IDropInfo dropInfo)
        {

        }

        /// <summary>
        /// Routes the drop by target type: a button, a group, no item, or a column.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            var dropdata = dropInfo.Data as EventLevelViewModel;
            if (dropdata != null)
            {
                // važno, ovo se mora spremiti ovde, zbog dragDrop override-a implementacije u biblioteci
                int index = dropInfo.DragInfo.SourceCollection.TryGetList().IndexOf(dropdata);

                // The parent the button is removed from before it is re-attached.
                var sourceItem = dropdata?.m_Parent as ENMSelectable;
                var targetItem = dropInfo.TargetItem as ENMSelectable;

                if (targetItem is EventLevelViewModel)
                {
                    DropEventLevelInEventLevel(dropInfo);
                    return;
                }

                if (targetItem is EventLevelGroupViewModel)
                {
                    DropEventLevelInGroup(dropInfo);
                    return;
                }

                // Dropping on empty space wraps the button in a new group, puts that group in a
                // new column, and adds the column to this group. An index of -1, meaning the
                // button is not in the source list, does nothing.
                if (targetItem == null)
                {
                    GroupColumnViewModel column = new GroupColumnViewModel();
                    if (index != -1)
                    {
                        if (sourceItem == null)
                            return;

                        sourceItem.RemoveChild(dropdata, ESelectable.RemoveEvents.WithoutPIR);
                        var eventLevelEntryGroup = new EventLevelGroupViewModel();
                        eventLevelEntryGroup.AddChild(dropdata);
                        column.AddChild(eventLevelEntryGroup);
                        AddChild(column);

                    }
                }

                var targetColumn = targetItem as GroupColumnViewModel;
                if (targetColumn != null)
                    DropEventLevelInColumn(dropInfo, targetColumn);
            }
        }

        /// <summary>
        /// Wraps the dropped button in a new group and inserts that group into the column at the
        /// column's own position in the target list.
        /// </summary>
        private static void DropEventLevelInColumn(IDropInfo dropInfo, GroupColumnViewModel targetColumn)
        {
            var dropdata = dropInfo.Data as EventLevelViewModel;
            if (dropdata == null)
                return;
            var targetList = dropInfo.TargetCollection.TryGetList();
            int index = dropInfo.DragInfo.SourceCollection.TryGetList().IndexOf(dropdata);
            var sourceItem = dropdata?.m_Parent as ENMSelectable;
            int targetIndex = targetList.IndexOf(targetColumn);
            if (index != -1)
            {
                if (sourceItem == null)
                    return;

                sourceItem.RemoveChild(dropdata, ESelectable.RemoveEvents.WithoutPIR);
                var eventLevelEntryGroup = new EventLevelGroupViewModel();
                eventLevelEntryGroup.AddChild(dropdata);
                targetColumn.AddChildAt(eventLevelEntryGroup, targetIndex);

            }
        }

        /// <summary>
        /// Nothing happens if the button is dropped back on its own slot in the same collection.
        /// </summary>
        private static void DropEventLevelInGroup(IDropInfo dropInfo)
        {

            var dropdata = dropInfo.Data as EventLevelViewModel;
            if (dropdata == null)
                return;

            var targetCollection = dropInfo.TargetCollection;
            var unfilteredInsertIndex = dropInfo.UnfilteredInsertIndex;
            var targetList = targetCollection.TryGetList();

            int index = dropInfo.DragInfo.SourceCollection.TryGetList().IndexOf(dropdata);
            var sourceItem = dropdata?.m_Parent as ENMSelectable;
            var targetItem = dropInfo.TargetItem as ENMSelectable;
            int targetIndex = targetList.IndexOf(targetItem);
            var targetItemParent = targetItem?.m_Parent as ENMSelectable;

            if (index == unfilteredInsertIndex && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
                return;

            if (index != -1)
            {
                if (sourceItem == null)
                    return;

                if (targetItemParent == null)
                    return;

                sourceItem.RemoveChild(dropdata, ESelectable.RemoveEvents.WithoutPIR);
                // A group whose parent is an EventCollection is a top-level group, so the button
                // becomes its sibling at the group's position. Otherwise it goes into the group's
                // children.
                if (targetItem.m_Parent is EventCollection)
                {

                    // Parent and child lists are edited directly rather than through AddChild, and
                    // an index past the end appends.
                    dropdata.m_Parent = targetItemParent;
                    if (targetIndex < targetItemParent.m_Children.Count)
                    {
                        if (targetItemParent != null)
                            targetItemParent.m_Children.Insert(targetIndex, dropdata);
                    }
                    else
                    {
                        if (targetItemParent != null)
                            targetItemParent.m_Children.Add(dropdata);
                    }
                }
                else
                {
                    dropdata.m_Parent = targetItem;
                    if (targetIndex < targetItem.m_Children.Count)
                    {
                        if (targetItem != null)
                            targetItem.m_Children.Insert(targetIndex, dropdata);
                    }
                    else
                    {
                        if (targetItem != null)
                            targetItem.m_Children.Add(dropdata);

                    }
                }

            }

        }


        /// <summary>
        /// Moves a dropped button next to the target button, under the target's parent.
        /// </summary>
        private static void DropEventLevelInEventLevel(IDropInfo dropInfo)
        {

            var dropdata = dropInfo.Data as EventLevelViewModel;
            if (dropdata == null)
                return;
            var targetCollection = dropInfo.TargetCollection;
            var unfilteredInsertIndex = dropInfo.UnfilteredInsertIndex;
            var targetList = targetCollection.TryGetList();

            int index = dropInfo.DragInfo.SourceCollection.TryGetList().IndexOf(dropdata);
            var sourceItem = dropdata?.m_Parent as ENMSelectable;
            var targetItem = dropInfo.TargetItem as ENMSelectable;
            int targetIndex = targetList.IndexOf(targetItem);
            var targetItemParent = targetItem?.m_Parent as ENMSelectable;

            if (index == unfilteredInsertIndex && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
                return;

            if (index != -1)
            {
                if (sourceItem == null)
                    return;

                if (targetItemParent == null)
                    return;

                sourceItem.RemoveChild(dropdata, ESelectable.RemoveEvents.WithoutPIR);
                dropdata.m_Parent = targetItemParent;
                // For a different parent, the library's InsertIndex is used when it is in range,
                // and the button is appended otherwise. For the same parent, the button is
                // appended when targetIndex is past the end.
                if (targetIndex >= targetItemParent.m_Children.Count || targetItemParent != sourceItem)
                {
                    if (sourceItem != targetItemParent)
                    {
                        int insertIndex = dropInfo.InsertIndex;
                        if (insertIndex > -1 && insertIndex < targetItemParent.m_Children.Count)
                        {
                            if (targetItemParent != null)
                                targetItemParent.m_Children.Insert(insertIndex, dropdata);
                        }
                        else
                        {
                            if (targetItemParent != null)
                                targetItemParent.m_Children.Add(dropdata);
                        }
                    }
                    else
                    {
                        if (targetItemParent != null)
                            targetItemParent.m_Children.Add(dropdata);
                    }
                }
                else
                {
                    // Same parent and in range: for a bound list [a,b,c,d], dropping a on c gives
                    // targetIndex 2. After the removal the children are [b,c,d], so inserting at 2
                    // gives [b,c,a,d].
                    if (targetItemParent != null)
                        targetItemParent.m_Children.Insert(targetIndex, dropdata);
                }
            }
        }
        #endregion

    }
}
