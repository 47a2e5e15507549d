using JetBrains.Annotations;
namespace Drametix
{
   #region All the IXxxxx classes
   #region IClone

   /// <summary>
   /// Interface to clone an object of the same type as the class.
   /// </summary>
   /// <typeparam name="T">The type of clone.</typeparam>
   public interface IClone<out T>
   {
      /// <summary>
      /// Clones the object.
      /// </summary>
      /// <returns>A clone of the current object.</returns>
      [NotNull]
      T Cloned();
   }

   #endregion
   #region ICopy

   /// <summary>
   /// Interface to copy another object of the same type as the class.
   /// </summary>
   /// <typeparam name="T">The type of copy.</typeparam>
   public interface ICopy<in T>
   {
      /// <summary>
      /// Copies the specified source onto this instance.
      /// </summary>
      /// <param name="source">The source.</param>
      void Copy([NotNull]T source);
   }

   #endregion
   #region IEquivalence

   /// <summary>
   /// Equivalence interface, should ignore identity when comparing equivalence
   /// between two instances.
   /// </summary>
   /// <typeparam name="T">Equivalence type.</typeparam>
   public interface IEquivalence<in T>
   {
      /// <summary>
      /// Equivalences the specified other with a high degree of tolerance.
      /// </summary>
      /// <param name="tolerance">The amount one object can differ from the
      /// others before the objects are considered non-tolerable.
      /// When the tolerance type is propagated as scale (i.e. the tolerance
      /// is relative to the objects magnitude) this is a relative tolerance,
      /// given as a fraction of the objects size. If the propagated tolerance is
      /// linear the tolerance given is the value it is being compared to.</param>
      /// <param name="other">The other object.</param>
      /// <returns><see langword="true"/> if the objects are at least as equivalent as the distance; otherwise <see langword="false"/>.</returns>
      [Pure]
      bool IsEquivalent(double tolerance, [CanBeNull]T other);
   }

   #endregion
   #region ILinkedList

   /// <summary>
   /// State full Linked list interface, consisting
   /// of a head and a tail.
   /// </summary>
   /// <typeparam name="T">The linked list type.</typeparam>
   public interface ILinkedList<out T>
   {
      /// <summary>
      /// Gets the head of the linked list.
      /// </summary>
      [NotNull]
      T Head { get; }

      /// <summary>
      /// Gets the tail of the linked list.
      /// </summary>
      [NotNull]
      ILinkedList<T> Tail { get; }

      /// <summary>
      /// Gets whether the list is empty.
      /// </summary>
      bool IsEmpty { get; }
   }

   #endregion
   #region IReferenceEquals

   /// <summary>
   /// Interface for classes that compares reference in equals implementation.
   /// </summary>
   /// <typeparam name="T">Type to compare.</typeparam>
   public interface IReferenceEquals<in T>
   {
      /// <summary>
      /// Determines whether the specified <see cref="object" /> is equal to this instance.
      /// </summary>
      /// <param name="other">The other.</param>
      /// <returns>
      ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
      /// </returns>
      bool ReferenceEquals(T other);
   }

   #endregion
   #region ISynchronizableWith

   /// <summary>
   /// Flags enumeration that is used by the <see cref="ISynchronizable{TSource,TTarget}"/> interface
   /// to notify what types of changes a synchronization can cause.
   /// </summary>
   [System.Flags]
   public enum SynchronizationUpdates
   {
      /// <summary>
      /// No updates will happen to the collection.
      /// </summary>
      None = 0x00,

      /// <summary>
      /// The collection will be created new entries.
      /// </summary>
      Create = 0x01,

      /// <summary>
      /// The collection will be updated entries.
      /// </summary>
      Update = 0x02,

      /// <summary>
      /// The collection will be removed entries.
      /// </summary>
      Delete = 0x04,
   }

   /// <summary>
   /// Interface for updatable collections that are synchronized with
   /// unmutable enumerables. If it is applicable the collection should provide
   /// an <c>AddOrUpdate</c> method.
   /// </summary>
   /// <typeparam name="TSource">The type of the elements in the incoming collection.</typeparam>
   /// <typeparam name="TTarget">The type of the elements the collection contains.</typeparam>
   /// <exception cref="System.ArgumentNullException">Thrown if collection is <see langword="null" />.</exception>
   public interface ISynchronizable<in TSource, out TTarget>
      : System.Collections.Generic.IEnumerable<TTarget>
   {
      /// <summary>
      /// Synchronizes this collection with the specified collection.
      /// </summary>
      /// <param name="collection">The collection to synchronize with.</param>
      /// <returns>A value denoting what kind of update was done on the collection.</returns>
      SynchronizationUpdates SynchronizeWith(
         [NotNull]System.Collections.Generic.IEnumerable<TSource> collection);
   }

   /// <summary>
   /// Interface for updatable collections that are synchronized with
   /// unmutable enumerables and can add or update new items.
   /// </summary>
   /// <typeparam name="TSource">The type of the elements in the incoming collection.</typeparam>
   /// <typeparam name="TTarget">The type of the elements the collection contains.</typeparam>
   public interface ISynchronizableWithAddOrUpdate<in TSource, out TTarget>
      : ISynchronizable<TSource, TTarget>
   {
      /// <summary>
      /// Adds or updates the specified incoming object to this collection.
      /// </summary>
      /// <param name="source">The incoming object to update this collection with.</param>
      /// <returns>A value denoting what kind of update was done on the collection.</returns>
      SynchronizationUpdates AddOrUpdate(TSource source);
   }

   #endregion
   #region IValueEquals

   /// <summary>
   /// Interface for classes that compares values in equals implementation.
   /// </summary>
   /// <typeparam name="T">Type to compare.</typeparam>
   public interface IValueEquals<in T>
   {
      /// <summary>
      /// Determines whether the specified <see cref="object" /> is equal to this instance.
      /// </summary>
      /// <param name="other">The other.</param>
      /// <returns>
      ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
      /// </returns>
      bool ValueEquals(T other);
   }

   #endregion
   #endregion
}
