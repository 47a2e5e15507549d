/*
 * Keeps a private array, filled once by the constructors, and serves every read member of IList<T>
 * straight from it: the indexer, Count, IndexOf, Contains, CopyTo and enumeration. No member
 * assigns the array after construction. The writing members, including the indexer setter, are
 * explicit interface implementations that throw NotSupportedException, so callers reach them only
 * through an IList<T> or ICollection<T> reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;

namespace Drametix.Collections
{
   /// <summary>
   /// A list whose elements are fixed when it is constructed. The source is copied, so later
   /// changes to it are not seen; every writing member of <see cref="IList{T}"/> throws.
   /// </summary>
   [Serializable]
   [DebuggerTypeProxy(typeof(EnumerableDebugView))]
   [DebuggerDisplay("Count = {Count}")]
   public sealed class ImmutableList<T> : IList<T>, IImmutable
   {
      /// <summary>
      /// Gets the empty immutable list.
      /// </summary>
      [NotNull]
      public static readonly ImmutableList<T> Empty = new ImmutableList<T>(new T[0]);

      private readonly T[] m_Items;

      public ImmutableList([NotNull] IEnumerable<T> elements)
      {
         // ToArray copies the elements into a new array, so a lazy source is enumerated once,
         // here.
         m_Items = elements.NotNull("elements").ToArray();
      }

      /// <summary>
      /// Creates the list from <paramref name="elements"/> followed by <paramref name="item"/>.
      /// </summary>
      public ImmutableList([NotNull] IEnumerable<T> elements, T item)
         : this(elements.NotNull("elements").Concat(new[] { item }))
      {
      }

      public int Count
      {
         get { return m_Items.Length; }
      }

      public T this[int index]
      {
         // An index outside 0 to Count - 1 throws IndexOutOfRangeException from the array itself.
         get { return m_Items[index]; }
      }

      T IList<T>.this[int index]
      {
         get { return m_Items[index]; }
         set { throw new NotSupportedException("The list is immutable"); }
      }

      bool ICollection<T>.IsReadOnly
      {
         get { return true; }
      }

      public int IndexOf(T item)
      {
         // Uses the default equality of T, so an empty list or a missing item gives -1.
         return Array.IndexOf(m_Items, item);
      }

      public bool Contains(T item)
      {
         return IndexOf(item) >= 0;
      }

      public void CopyTo(T[] array, int arrayIndex)
      {
         m_Items.CopyTo(array, arrayIndex);
      }

      public IEnumerator<T> GetEnumerator()
      {
         // The cast picks the array's generic enumerator, because an array's own GetEnumerator is
         // non-generic.
         return ((IEnumerable<T>)m_Items).GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      void IList<T>.Insert(int index, T item)
      {
         throw new NotSupportedException("The list is immutable");
      }

      void IList<T>.RemoveAt(int index)
      {
         throw new NotSupportedException("The list is immutable");
      }

      void ICollection<T>.Add(T item)
      {
         throw new NotSupportedException("The list is immutable");
      }

      void ICollection<T>.Clear()
      {
         throw new NotSupportedException("The list is immutable");
      }

      bool ICollection<T>.Remove(T item)
      {
         throw new NotSupportedException("The list is immutable");
      }
   }
}
