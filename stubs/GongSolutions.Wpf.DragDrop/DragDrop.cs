// Stands for GongSolutions.Wpf.DragDrop, the WPF drag-and-drop library: the drop-target interface the
// view models implement and the drop/drag descriptions the library hands them while an item is dragged.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>What is being dragged and where it came from.</summary>
    public interface IDragInfo
    {
        IEnumerable SourceCollection { get; }
    }

    /// <summary>A drag over (or drop on) a target: the handler reads the data and target, and
    /// accepts by setting Effects, the adorner and NotHandled.</summary>
    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        /// <summary>Insert index in the source collection, unaffected by sorting or filtering of the view.</summary>
        int UnfilteredInsertIndex { get; }
        DragDropEffects Effects { get; set; }
        Type DropTargetAdorner { get; set; }
        bool NotHandled { get; set; }
    }

    /// <summary>Implemented by whatever accepts drops.</summary>
    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo);
        void DragOver(IDropInfo dropInfo);
        void DragLeave(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    /// <summary>The adorners a drop target can ask for: highlight the target item, or a line at the insert position.</summary>
    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(HighlightAdorner);
        public static Type Insert => typeof(InsertAdorner);

        public sealed class HighlightAdorner { }
        public sealed class InsertAdorner { }
    }
}
