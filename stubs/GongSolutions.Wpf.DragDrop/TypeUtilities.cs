// Stands for GongSolutions.Wpf.DragDrop.Utilities.TypeUtilities: getting the editable list behind a
// drag source or drop target collection (the collection itself, or the source of a collection view).
using System.Collections;
using System.ComponentModel;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        /// <summary>The IList behind the enumerable, or null when there is none.</summary>
        public static IList TryGetList(this IEnumerable enumerable)
        {
            if (enumerable is ICollectionView view)
                return view.SourceCollection as IList;
            return enumerable as IList;
        }
    }
}
