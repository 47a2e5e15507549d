using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Drametix
{
  public static class CoreEnumerableExtensions
  {
    /// <summary>
    /// Returns all the values of the <paramref name="source" />.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    /// <param name="source">The source.</param>
    /// <returns>All the elements from <paramref name="source" />.</returns>
    /// <remarks>
    /// Optimized version of <see cref="Enumerable.ToArray{T}" />.
    /// </remarks>
    [NotNull]
    public static T[] ToArray<T>([NotNull, InstantHandle] this IEnumerable<T> source)
    {
      // Collections are copied in one step at their exact size, without growing a buffer.
      var asCollection = source as ICollection<T>;
      if (asCollection != null)
      {
        var array = new T[asCollection.Count];
        asCollection.CopyTo(array, 0);
        return array;
      }

      var count = 0;
      // The buffer doubles when full: 4, 8, 16 and so on. For 5 items it grows to 8 and the result
      // is trimmed to 5.
      var field = new T[4];

      // The null check is reached only when the collection cast fails, so a null source still
      // throws here.
      foreach (var selector in source.NotNull("source"))
      {
        if (field.Length == count)
        {
          var newField = new T[count * 2];
          Array.Copy(field, 0, newField, 0, count);
          field = newField;
        }
        field[count] = selector;
        count++;
      }

      var result = new T[count];
      Array.Copy(field, 0, result, 0, count);
      return result;
    }

    /// <summary>
    /// Returns all the values of the <paramref name="source" />.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    /// <param name="source">The source.</param>
    /// <returns>All the elements from <paramref name="source" />.</returns>
    /// <remarks>
    /// Optimized version of <see cref="Enumerable.ToArray{T}" />.
    /// </remarks>
    [NotNull]
    public static T[] ToArray<T>([NotNull, InstantHandle] this ICollection<T> source)
    {
      source.AssertNotNull("source");

      var array = new T[source.Count];
      source.CopyTo(array, 0);
      return array;
    }

    /// <summary>
    /// Performs the <paramref name="action"/> on each of the <typeparamref name="T"/>s
    /// in-order of the enumerable.
    /// </summary>
    /// <typeparam name="T">The type of the enumerable.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="action">The action to perform on each element.</param>
    public static void ForEach<T>([NotNull, InstantHandle] this IEnumerable<T> enumerable, [NotNull, InstantHandle] Action<T> action)
    {
      action.AssertNotNull("action");

      foreach (var item in enumerable.NotNull("enumerable"))
      {
        action(item);
      }
    }

    /// <summary>
    /// Returns a value indicating whether the sequence is empty.
    /// </summary>
    /// <typeparam name="T">The type of the sequence.</typeparam>
    /// <param name="source">The source.</param>
    /// <returns><c>true</c> if <paramref name="source" /> has no elements; otherwise, <c>false</c>.</returns>
    public static bool IsEmpty<T>([NotNull, InstantHandle] this IEnumerable<T> source)
    {
      // Any stops after the first element, so only one item is read from a lazy sequence.
      return !source.NotNull("source").Any();
    }
  }
}
