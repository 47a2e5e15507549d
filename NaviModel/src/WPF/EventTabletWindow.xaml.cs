using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using NaviModel.Event;
using NaviModel.Event.NMEventTablet;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;


namespace NaviModel.WPF {

  /// <summary>
  /// Builds a throwaway tablet control per call just to look up its XAML resources.
  /// </summary>
  public class TemplateSelector : System.Windows.Controls.DataTemplateSelector
  {
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      FrameworkElement element = container as FrameworkElement;
      EventTabletControl tablet = new EventTabletControl();
      tablet.InitializeComponent();
      if (element != null)
      {
        if (item is GroupColumnViewModel)
        {
          return tablet.FindResource("ColumnGroupTemplate") as DataTemplate;
        }
        if (item is EventLevelGroupViewModel)
        {
          return tablet.FindResource("EventLevelGroupTemplate") as DataTemplate;
        }
        if (item is EventLevelViewModel)
        {
          return tablet.FindResource("EventTypeTemplate") as DataTemplate;
        }
      }
      else
      {
        // Without a framework element container an empty template is returned; unknown item types
        // get null.
        return new DataTemplate();
      }
      return null;
    }
  }

  /// <summary>
  /// Interaction logic for EventTablet.xaml
  /// </summary>
  public partial class EventTabletWindow : Window, IDropTarget {
    NMReference<EventCollection> eventCollectionRef = new NMReference<EventCollection>();
    EventCollection eventCollection => eventCollectionRef.Target;

    ObservableCollection<GroupColumnViewModel> _columns = new ObservableCollection<GroupColumnViewModel>();
    public ObservableCollection<GroupColumnViewModel> Columns => _columns;
    public EventTabletWindow(EventCollection ec) {
      InitializeComponent();
      eventCollectionRef.Target = ec;
      // Only event types whose parent is the collection itself become columns, each starting with
      // one group.
      foreach (var eventLevel in ec.getSelectables<EventType>().Where((o) => o.m_Parent is EventCollection)) {
        GroupColumnViewModel vm = new GroupColumnViewModel();
        vm.Groups.Add(new EventLevelGroupViewModel(eventLevel));
        _columns.Add(vm);
      }
      DataContext = this;
    }

    // This is a callback from the DragDrop library.
    #region [ Drag ]
    public void DragEnter(IDropInfo dropInfo) {
    }

    /// <summary>
    /// Leaving NotHandled and Effects untouched rejects the drop; only the listed source/target
    /// pairings accept a move.
    /// </summary>
    public void DragOver(IDropInfo dropInfo) {
      if (dropInfo.Data is GroupColumnViewModel sourceItem) {
        var targetCollection = dropInfo.TargetCollection;
        // Dropping a column on itself is not offered.
        if (dropInfo.TargetItem is GroupColumnViewModel targetItem && targetItem != sourceItem) {
          // This is a list
          dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
          dropInfo.Effects = DragDropEffects.Move;
          dropInfo.NotHandled = false;
        } else if (dropInfo.TargetItem is EventTabletWindow) {
          // // This is an entire collection
          dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
          dropInfo.Effects = DragDropEffects.Move;
          dropInfo.NotHandled = false;
        }
      }
      if (dropInfo.Data is EventLevelGroupViewModel sourceItem2) {
        var targetCollection = dropInfo.TargetCollection;
        if (dropInfo.TargetItem is EventLevelGroupViewModel targetItem && targetItem != sourceItem2) {
          // This is a list
          dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
          dropInfo.Effects = DragDropEffects.Move;
          dropInfo.NotHandled = false;
        } else if (dropInfo.TargetItem is EventTabletWindow) {
          // // This is an entire collection
          dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
          dropInfo.Effects = DragDropEffects.Move;
          dropInfo.NotHandled = false;
        } else if (dropInfo.TargetItem is GroupColumnViewModel) {
          dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
          dropInfo.Effects = DragDropEffects.Move;
          dropInfo.NotHandled = false;
        }
      }

    }

    public void DragLeave(IDropInfo dropInfo) {
    }

    public void Drop(IDropInfo dropInfo) {
      if (dropInfo.Data is GroupColumnViewModel sourceItem && dropInfo.TargetItem is GroupColumnViewModel) {
        var targetCollection = dropInfo.TargetCollection;
        // Unfiltered index keeps positions right if the view is sorted or filtered.
        int targetIndex = dropInfo.UnfilteredInsertIndex;
        IList targetList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(targetCollection);

        // Find the position and index of the source
        var sourceCollection = dropInfo.DragInfo.SourceCollection;
        IList sourceList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(sourceCollection);
        int sourceIndex = sourceList.IndexOf(sourceItem);

        // Dropping back in place in the same list is a no-op.
        if (sourceIndex == targetIndex && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
          return;

        if (sourceIndex != -1) {
          // Remove the source from the list.
          sourceList.RemoveAt(sourceIndex);

          // If the source list is the same as the target list and the
          // target index is after the source index, then after removing the
          // source we need to shift the target up one.
          if (Object.Equals(sourceList, targetList) && sourceIndex < targetIndex) {
            --targetIndex;
          }
        }
        // Insert the source onto the target.
        targetList.Insert(targetIndex++, sourceItem);
      }
      // A dragged group always becomes its own new column at the drop position, not merged into
      // the target column.
      if (dropInfo.Data is EventLevelGroupViewModel sourceItem2 && dropInfo.TargetItem is GroupColumnViewModel) {
        var targetCollection = dropInfo.TargetCollection;
        int targetIndex = dropInfo.UnfilteredInsertIndex;
        IList targetList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(targetCollection);

        // Find the position and index of the source
        var sourceCollection = dropInfo.DragInfo.SourceCollection;
        IList sourceList = GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities.TryGetList(sourceCollection);
        int sourceIndex = sourceList.IndexOf(sourceItem2);

        if (sourceIndex == targetIndex && dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
          return;

        if (sourceIndex != -1) {
          // Remove the source from the list.
          sourceList.RemoveAt(sourceIndex);

          // If the source list is the same as the target list and the
          // target index is after the source index, then after removing the
          // source we need to shift the target up one.
          if (Object.Equals(sourceList, targetList) && sourceIndex < targetIndex) {
            --targetIndex;
          }
        }
        // At the end the new column is appended; otherwise inserted at the index.
        if (targetIndex == targetList.Count) {
          // add empty column
          GroupColumnViewModel viewModel = new GroupColumnViewModel();
          viewModel.Groups.Add(sourceItem2);
          targetList.Add(viewModel);
        } else if (targetIndex >= 0 && targetIndex <= targetList.Count) {
          // add empty column
          GroupColumnViewModel viewModel = new GroupColumnViewModel();
          viewModel.Groups.Add(sourceItem2);
          targetList.Insert(targetIndex, viewModel);
        }
      }

    }
    #endregion
  }
}
