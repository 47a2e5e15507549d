using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Drametix
{
  public static class FuncCompare
  {
    /// <summary>
    /// Creates an <see cref="IEqualityComparer{T}"/> using the <paramref name="toComparable"/> function.
    /// </summary>
    /// <typeparam name="TSource">The type to compare.</typeparam>
    /// <typeparam name="TCompare">The comparable value of the object.</typeparam>
    /// <param name="toComparable">The function to select the comparable value from the object.</param>
    /// <returns>An <see cref="IEqualityComparer{T}"/>.</returns>
    [NotNull]
    public static IEqualityComparer<TSource> On<TSource, TCompare>([NotNull] Func<TSource, TCompare> toComparable)
    {
      toComparable.AssertNotNull("toComparable");

      return EqualityComparer<TCompare>.Default.Select(toComparable);
    }

    /// <summary>
    /// Selects the specified function and create a new <see cref="IEqualityComparer{T}"/> using <paramref name="toComparable"/>.
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    /// <typeparam name="TCompare">The compare type.</typeparam>
    /// <param name="comparer">The comparer.</param>
    /// <param name="toComparable">The function.</param>
    /// <returns>An <see cref="IEqualityComparer{T}"/>.</returns>
    [NotNull]
    public static IEqualityComparer<TSource> Select<TSource, TCompare>([NotNull] this IEqualityComparer<TCompare> comparer, [NotNull] Func<TSource, TCompare> toComparable)
    {
      toComparable.AssertNotNull("toComparable");
      comparer.AssertNotNull("comparer");

      return new Comparer<TSource, TCompare>(comparer, toComparable);
    }

    private sealed class Comparer<TSource, TCompare> : IEqualityComparer<TSource>
    {
      private readonly IEqualityComparer<TCompare> m_Comparer;
      private readonly Func<TSource, TCompare> m_ToComparable;

      public Comparer([NotNull] IEqualityComparer<TCompare> comparer, [NotNull] Func<TSource, TCompare> toComparable)
      {
        m_Comparer = comparer.NotNull("comparer");
        m_ToComparable = toComparable.NotNull("toComparable");
      }

      /// <summary>
      /// Both values are projected before comparing, so the selector must accept null when TSource
      /// can be null.
      /// </summary>
      public bool Equals(TSource x, TSource y)
      {
        var xVal = m_ToComparable(x);
        var yVal = m_ToComparable(y);

        return m_Comparer.Equals(xVal, yVal);
      }

      /// <summary>
      /// The hash comes from the projected value, so it stays consistent with Equals for the same
      /// comparer.
      /// </summary>
      public int GetHashCode(TSource obj)
      {
        var comp = m_ToComparable(obj);

        return m_Comparer.GetHashCode(comp);
      }
    }
  }
}
