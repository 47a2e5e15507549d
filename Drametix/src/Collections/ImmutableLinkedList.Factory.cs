using System.Linq;
using JetBrains.Annotations;

namespace Drametix.Collections
{
  public static class ImmutableLinkedList
  {
    /// <summary>
    /// Creates an immutable linked list from the provided <paramref name="elements"/>
    /// </summary>
    /// <typeparam name="T">The type of the elements.</typeparam>
    /// <param name="elements">The set of elements to create the list from.</param>
    /// <returns>
    /// The <see cref="ImmutableLinkedList{T}"/> created from <paramref name="elements"/>.
    /// </returns>
    /// <seealso cref="ImmutableLinkedList{T}.Empty"/>
    [NotNull]
    public static ImmutableLinkedList<T> Create<T>([NotNull] params T[] elements)
    {
      elements.AssertNotNull("elements");
      return elements.ToImmutableLinkedList();
    }

    /// <summary>
    /// Creates a <see cref="ImmutableLinkedList{T}"/> from the <paramref name="source"/>.
    /// </summary>
    /// <typeparam name="T">The type of the elements.</typeparam>
    /// <param name="source">The source to create the list from.</param>
    [NotNull]
    public static ImmutableLinkedList<T> ToImmutableLinkedList<T>([NotNull] this System.Collections.Generic.IEnumerable<T> source)
    {
      var list = ImmutableLinkedList<T>.Empty;

      // The source is walked backwards so that prepending rebuilds the original order.
      // Enumerable.Reverse buffers the whole source first.
      foreach (var item in source.NotNull("source").Reverse())
      {
        list = item + list;
      }

      return list;
    }
  }
}
