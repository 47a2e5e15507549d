using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Drametix.StringExtensions;
using JetBrains.Annotations;

namespace Drametix.Collections
{
  public static class IListExtensions
  {
    /// <summary>
    /// Returns default(T) on an empty list instead of throwing, so a null or zero result cannot
    /// tell "empty" apart from a stored default value.
    /// </summary>
    public static T RemoveLast<T>([NotNull] this IList<T> list)
    {
      var count = list.NotNull("list").Count;
      var last = count - 1;

      if (last < 0) return default(T);

      var item = list[last];
      list.RemoveAt(last);

      return item;
    }

    /// <summary>
    /// An empty list throws ArgumentOutOfRangeException from the indexer, since Count - 1 is -1.
    /// </summary>
    public static T Last<T>([NotNull] this IList<T> list)
    {
      return list[list.NotNull("list").Count - 1];
    }

    /// <summary>
    /// Replaces the <paramref name="item"/> with <paramref name="with"/> in the list.
    /// </summary>
    /// <typeparam name="T">The type of the item.</typeparam>
    /// <param name="list">The list to replace within.</param>
    /// <param name="item">The item to replace.</param>
    /// <param name="with">The item to replace with.</param>
    /// <returns>The <paramref name="list"/> itself.</returns>
    /// <exception cref="InvalidOperationException"><paramref name="item"/> is not in <paramref name="list"/>.</exception>
    [NotNull]
    public static IList<T> Replace<T>([NotNull] this IList<T> list, T item, T with)
    {
      // Only the first occurrence is replaced, found by the list's own equality; the item keeps
      // its index.
      var index = list.NotNull("list").IndexOf(item);

      if (index < 0) throw new InvalidOperationException("Item '{0}' not found in list".Inject(item));

      list.RemoveAt(index);
      list.Insert(index, with);
      return list;
    }

    /// <summary>
    /// Sorts the <paramref name="collection"/> in place using the <paramref name="comparison"/>.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    /// <param name="collection">The collection to sort.</param>
    /// <param name="comparison">The comparison to sort with.</param>
    public static void Sort<T>([NotNull] this ObservableCollection<T> collection, [NotNull] Comparison<T> comparison)
    {
      comparison.AssertNotNull("comparison");

      // The items are copied out and sorted first, so the collection is reordered with Move calls
      // that raise Move notifications instead of a reset.
      var sorted = collection.NotNull("collection").ToList();
      sorted.Sort(comparison);

      Sort(sorted, collection);
    }

    /// <summary>
    /// Sorts the <paramref name="collection"/> in place using the <paramref name="comparison"/>.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    /// <param name="collection">The collection to sort.</param>
    /// <param name="comparison">The comparer to sort with.</param>
    public static void Sort<T>([NotNull] this ObservableCollection<T> collection, [NotNull] IComparer<T> comparison)
    {
      comparison.AssertNotNull("comparison");

      var sorted = collection.NotNull("collection").ToList();
      sorted.Sort(comparison);

      Sort(sorted, collection);
    }

    /// <summary>
    /// Each Move places the item at its sorted index, so after processing indices 0 through k the
    /// first k+1 slots already match the sorted order. With duplicate items the search starts at the
    /// current index, so equal items keep their relative order. Each search is linear,
    /// so the whole pass is quadratic.
    /// </summary>
    private static void Sort<T>([NotNull] IList<T> ordered, [NotNull] ObservableCollection<T> collection)
    {
      for (var i = 0; i < ordered.Count; i++)
      {
        var j = i;
        while (!EqualityComparer<T>.Default.Equals(collection[j], ordered[i])) j++;
        collection.Move(j, i);
      }
    }
  }
}
