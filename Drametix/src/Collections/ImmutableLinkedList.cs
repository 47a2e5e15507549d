using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Drametix.Collections
{
  /// <summary>
  /// Represents an immutable enumerable type whose pop/push operations are synced to the same symbolic list.
  /// </summary>
  [Serializable]
  [DebuggerTypeProxy(typeof(EnumerableDebugView))]
  [DebuggerDisplay("Count = {Count}")]
  public abstract class ImmutableLinkedList<T> : IEnumerable<T>, ILinkedList<T>, IImmutable
  {
    /// <summary>
    /// Gets the empty immutable list.
    /// </summary>
    [NotNull]
    public static ImmutableLinkedList<T> Empty
    {
      get { return s_Empty; }
    }

    /// <summary>
    /// Gets the element at the head of the list.
    /// </summary>
    /// <value>
    /// The element at the start of the list.
    /// </value>
    public abstract T Head { get; }

    /// <summary>
    /// Gets the tail of the list.
    /// </summary>
    /// <value>
    /// The rest of the elements in the list.
    /// </value>
    [NotNull]
    public abstract ImmutableLinkedList<T> Tail { get; }

    /// <summary>
    /// Gets a value indicating whether is empty.
    /// </summary>
    /// <value>
    ///    <c>true</c> if the list is empty; otherwise, <c>false</c>.
    /// </value>
    public abstract bool IsEmpty { get; }

    /// <summary>
    /// Gets the count of the enumerable.
    /// </summary>
    /// <returns>The number of elements in this collection.</returns>
    /// <remarks>
    /// This is an iterative method as counting the elements of a immutable enumerable
    /// is not a constant time operation.
    /// </remarks>
    public int Count
    {
      // Walks every node, so this takes time proportional to the length of the list.
      get
      {
        var count = 0;
        for (var current = this; !current.IsEmpty; current = current.Tail) count++;
        return count;
      }
    }

    #region ILinkedList Members

    ILinkedList<T> ILinkedList<T>.Tail
    {
      get { return Tail; }
    }

    #endregion

    /// <summary>
    /// Conses the specified value by prepending it to this list.
    /// </summary>
    /// <param name="head">The head value.</param>
    /// <param name="tail">The tail list.</param>
    /// <returns>A new <see cref="ImmutableLinkedList{T}"/> with <paramref name="head"/> cons'd to <paramref name="tail"/>.</returns>
    public static ImmutableLinkedList<T> operator +(T head, ImmutableLinkedList<T> tail)
    {
      // Allocates one node; the tail is shared and not copied, so many lists can share the same
      // tail.
      return new ValueNode(head, tail);
    }

    /// <summary>
    /// Prepends the specified value to the head of this list.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>A new <see cref="ImmutableLinkedList{T}"/> with <paramref name="value"/> cons'd to the head of the <see cref="Tail"/>.</returns>
    [NotNull]
    public ImmutableLinkedList<T> Cons(T value)
    {
      return value + this;
    }

    /// <summary>
    /// Removes the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>A new <see cref="ImmutableLinkedList{T}"/> with the first instance of <paramref name="value"/> removed.</returns>
    [NotNull]
    public ImmutableLinkedList<T> Remove(T value)
    {
      // Uses object.Equals, so value types are boxed and IEquatable overloads on T are not used.
      return RemoveWhere(other => Equals(other, value));
    }

    /// <summary>
    /// Removes the first element that matches the <paramref name="predicate"/>.
    /// </summary>
    /// <param name="predicate">The predicate to use to remove.</param>
    /// <returns>A new <see cref="ImmutableLinkedList{T}"/> with the first element that matches <paramref name="predicate"/> removed.</returns>
    [NotNull]
    public ImmutableLinkedList<T> RemoveWhere([NotNull] Func<T, bool> predicate)
    {
      predicate.AssertNotNull("predicate");

      if (!IsEmpty)
      {
        var current = this;
        // Items before the match are kept on a stack and popped in reverse, so re-consing them
        // onto the tail after the match keeps their original order. Only that prefix is copied;
        // the tail is shared. For [1,2,3,4] with 3 removed, 2 and then 1 are consed onto [4],
        // giving [1,2,4].
        var previous = new Stack<T>();

        do
        {
          var head = current.Head;

          if (predicate(head))
          {
            var result = current.Tail;
            foreach (var item in previous)
            {
              result = item + result;
            }

            return result;
          }

          previous.Push(head);
          current = current.Tail;
        } while (!current.IsEmpty);
      }

      // Returns this same instance when nothing matches, so reference equality shows that nothing
      // was removed.
      return this;
    }

    /// <summary>
    /// Determines whether this instance contains the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    ///   <c>true</c> if this instance contains the specified value; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains(T value)
    {
      for (var current = this; !current.IsEmpty; current = current.Tail)
      {
        if (Equals(current.Head, value)) return true;
      }

      return false;
    }

    /// <summary>
    /// Reverses this instance order.
    /// </summary>
    /// <returns>A new <see cref="ImmutableLinkedList{T}"/> with the order of the elements reversed.</returns>
    [NotNull]
    public ImmutableLinkedList<T> Reverse()
    {
      var remaining = this;
      var empty = Empty;

      while (!remaining.IsEmpty)
      {
        var item = remaining.Head;
        remaining = remaining.Tail;

        empty = empty.Cons(item);
      }

      return empty;
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<T> GetEnumerator()
    {
      var remaining = this;
      while (!remaining.IsEmpty)
      {
        yield return remaining.Head;
        remaining = remaining.Tail;
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    protected ImmutableLinkedList()
    {
    }

    /// <summary>
    /// A single shared empty node per T, so every list of T ends in the same instance.
    /// </summary>
    private static readonly ImmutableLinkedList<T> s_Empty = new EmptyNode();

    private sealed class ValueNode : ImmutableLinkedList<T>
    {
      private readonly T m_Value;
      
      private readonly ImmutableLinkedList<T> m_Tail;

      public override T Head
      {
        get { return m_Value; }
      }

      public override ImmutableLinkedList<T> Tail
      {
        get { return m_Tail; }
      }

      public override bool IsEmpty
      {
        get { return false; }
      }

      public ValueNode(T value, [NotNull] ImmutableLinkedList<T> next)
      {
        m_Value = value;
        m_Tail = next.NotNull("next");
      }
    }

    private sealed class EmptyNode : ImmutableLinkedList<T>
    {
      public override T Head
      {
        get { throw new InvalidOperationException("Cannot get the head of an empty list."); }
      }

      public override ImmutableLinkedList<T> Tail
      {
        get { throw new InvalidOperationException("Cannot get the tail of an empty list."); }
      }

      public override bool IsEmpty
      {
        get { return true; }
      }
    }
  }
}
