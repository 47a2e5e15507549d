using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Drametix.StringExtensions;
using JetBrains.Annotations;

namespace Drametix.Collections {

	/// <summary>
	/// Every method returns a new list and never writes to its source. The edit methods that take
	/// an enumerable enumerate it fully before they return, so a lazy source is walked once per
	/// call.
	/// </summary>
	public static class ImmutableList {


		/// <summary>
		///     Creates the immutable list with the specified elements
		/// </summary>
		/// <typeparam name="T">
		///     The type of the elements
		/// </typeparam>
		/// <param name="elements">
		///     The elements to populate the list with.
		/// </param>
		/// <returns>
		///     An immutable list
		/// </returns>
		[NotNull]
		public static ImmutableList<T> Create<T>( [NotNull] params T[] elements ) {
			ArgumentHelper.AssertNotNull( elements, "elements" );

			return new ImmutableList<T>( elements );
		}



		/// <summary>
		///     Converts an enumerable to an immutable list.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source">The source enumerable.</param>
		/// <returns>
		///     An immutable list containing elements from the given enumerable.
		///     If the enumerable is already immutable, the original is just returned back.
		/// </returns>
		[NotNull]
		public static ImmutableList<T> ToImmutableList<T>( [NotNull] this IEnumerable<T> source ) {
			// An argument that is already an ImmutableList<T> comes back as the same instance, so
			// converting twice costs nothing. Any other source is handed to the constructor.
			return ( source.NotNull( "source" ) as ImmutableList<T> ) ?? new ImmutableList<T>( source );
		}


		/// <summary>
		///     Converts an enumerable to an immutable list with a read/write lock on the source.
		/// </summary>
		/// <remarks>
		///     Use this method when the enumerable is not immutable and <b>WILL</b>
		///     be written to in another thread while this method is called.
		/// </remarks>
		/// <typeparam name="T"></typeparam>
		/// <param name="source">The source enumerable.</param>
		/// <param name="sourceLock">The read/write lock for the source enumerable instance</param>
		/// <returns>An immutable list containing elements from the given enumerable.</returns>
		[NotNull]
		public static ImmutableList<T> ToImmutableListWithLock<T>(
			[NotNull] this IEnumerable<T> source,
			[NotNull] ReaderWriterLockSlim sourceLock ) {

			// The read lock must be held until the conversion has finished. Releasing it sooner
			// would let writers change the source while it is being enumerated.
			sourceLock.NotNull( "sourceLock" ).EnterReadLock();
			try {
				return source.NotNull( "source" ).ToImmutableList();
			}
			finally {
				sourceLock.ExitReadLock();
			}
		}



		/// <summary>
		///     Converts an enumerable to an immutable list with a read/write monitor lock on the source.
		/// </summary>
		/// <remarks>
		///     Use this method when the enumerable is not immutable and <b>WILL</b>
		///     be written to in another thread while this method is called.
		/// </remarks>
		/// <typeparam name="T"></typeparam>
		/// <param name="source">The source enumerable.</param>
		/// <param name="sourceLock">The monitor lock object for the source enumerable instance</param>
		/// <returns>An immutable list containing elements from the given enumerable.</returns>
		[NotNull]
		public static ImmutableList<T> ToImmutableListWithLock<T>(
			[NotNull] this IEnumerable<T> source,
			[NotNull] object sourceLock ) {

			ArgumentHelper.AssertNotNull( source, "source" );
			ArgumentHelper.AssertNotNull( sourceLock, "sourceLock" );
			// This only guards the source if every writer locks on this same object. Monitor.Exit
			// in the finally runs even when enumeration throws.
			Monitor.Enter( sourceLock );
			try {
				return source.ToImmutableList();
			}
			finally {
				Monitor.Exit( sourceLock );
			}
		}




		/// <summary>
		///     Creates an immutable list with items removed from this enumerable
		///     matching the specified item.
		/// </summary>
		/// <typeparam name="T">
		///     The type of the items.
		/// </typeparam>
		/// <param name="source">
		///     The source enumerable
		/// </param>
		/// <param name="predicate">
		///     The predicate to filter the elements to remove
		/// </param>
		/// <returns>An immutable list with matching items removed</returns>
		[NotNull]
		public static ImmutableList<T> WithRemoved<T>(
			[NotNull] this IEnumerable<T> source,
			[NotNull] Func<T, bool> predicate ) {
			predicate.NotNull( "predicate" );
			source.NotNull( "source" );

			// Where is lazy here. The predicate runs only as the constructor walks the result,
			// once for each source element.
			return new ImmutableList<T>(
				source.Where(
					x => !predicate( x )
					) );
		}


		/// <summary>
		///     Creates an immutable list with the specified <paramref name="item"/> removed from this enumerable
		/// </summary>
		/// <typeparam name="T">
		///     The type of the items.
		/// </typeparam>
		/// <param name="source">
		///     The source enumerable
		/// </param>
		/// <param name="item">
		///     The item to be removed.
		/// </param>
		/// <returns>An immutable list with matching items removed</returns>
		[NotNull]
		public static ImmutableList<T> WithRemoved<T>(
			[NotNull] this IEnumerable<T> source, T item ) {

			source.NotNull( "source" );
			// x.Equals is called on each element, so a null element of a reference type throws
			// NullReferenceException. Every equal occurrence is dropped, not only the first. A
			// missing item gives an unchanged copy and no error.
			return
				new ImmutableList<T>(
					source.Where( x => !x.Equals( item ) )
					);
		}




		/// <summary>
		///     Creates an immutable list with the specified <paramref name="items"/> removed from this enumerable, if they exist.
		/// </summary>
		/// <typeparam name="T">
		///     The type of the items.
		/// </typeparam>
		/// <param name="source">
		///     The source enumerable
		/// </param>
		/// <param name="items">
		///     The items to be removed.
		/// </param>
		/// <returns>An immutable list with matching items removed</returns>
		[NotNull]
		public static ImmutableList<T> WithRemoved<T>(
			[NotNull] this IEnumerable<T> source,
			[NotNull] IEnumerable<T> items ) {

			items.NotNull( "items" );
			source.NotNull( "source" );

			// items.Contains is called once for each source element, which makes the cost roughly
			// source length times items length. If items is lazy, it is re-enumerated on every
			// call.
			return
				new ImmutableList<T>( source.Where( x => !items.Contains( x ) ) );
		}




		/// <summary>
		///     Creates an immutable list with the item at the specified <paramref name="index"/>
		///     removed from the specified enumerable
		/// </summary>
		/// <typeparam name="T">
		///     The type of the elements
		/// </typeparam>
		/// <param name="source">
		///     the source enumerable
		/// </param>
		/// <param name="index">
		///     The index of the item to remove.
		/// </param>
		/// <returns>An immutable list with the item removed</returns>
		[NotNull]
		public static ImmutableList<T> WithRemovedAt<T>( [NotNull] this IEnumerable<T> source, int index ) {
			source.NotNull( "source" );
			// The helper throws only after the whole source has been walked. An out-of-range index
			// therefore fails while the list is being built, not before.
			return new ImmutableList<T>( source.AllButItemAtIndex( index ) );
		}



		/// <summary>
		///     Creates an immutable list with the specified <paramref name="count"/> number of items
		///     removed from the existing source enumerable, starting at the specifed <paramref name="index"/>.
		/// </summary>
		/// <typeparam name="T">
		///     The type of the items in the list
		/// </typeparam>
		/// <param name="source">The source enumerable</param>
		/// <param name="index">The index to start removing at.</param>
		/// <param name="count">The number of items to remove.</param>
		/// <returns>
		///     An immutable list with the specified number of items
		///     removed.
		/// </returns>
		[NotNull]
		public static ImmutableList<T> WithRemoveRange<T>( [NotNull] this IEnumerable<T> source, int index, int count ) {
			source.NotNull( "source" );

			// Removing an empty range (count 0) or an index past the end throws, because no
			// position was skipped. For example, index 2 with count 3 on 6 items keeps positions
			// 0, 1 and 5.
			return new ImmutableList<T>( source.AllButItemsAtIndex( index, count ) );
		}




		/// <summary>
		///     Creates an immutable list with the specified <paramref name="oldItem"/>
		///     replaced by the specifed <paramref name="newItem"/>.
		/// </summary>
		/// <typeparam name="T">
		///     The type of items
		/// </typeparam>
		/// <param name="source">The source enumerable</param>
		/// <param name="oldItem">the item to remove</param>
		/// <param name="newItem">the item to replace it with</param>
		/// <returns>
		///     The replaced immutable list.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		///     if the old item is not present in the immutable list
		/// </exception>
		[NotNull]
		public static ImmutableList<T> WithReplacement<T>(
			[NotNull] this IEnumerable<T> source, T oldItem, T newItem ) {

			var elements = new List<T>();
			var referenceFound = false;

			foreach ( var x in source.NotNull( "source" ) ) {
				// Every occurrence equal to oldItem is replaced, not just the first. Because
				// x.Equals is used, a null element throws NullReferenceException.
				if ( x.Equals( oldItem ) ) {
					referenceFound = true;
					elements.Add( newItem );
				}
				else {
					elements.Add( x );
				}
			}

			// The check comes after the loop, so nothing is returned unless at least one match was
			// seen.
			if ( !referenceFound ) {
				throw new InvalidOperationException( "Old item not found in collection" );
			}
			return elements.ToImmutableList();
		}




		/// <summary>
		///     Creates an immutable list, replacing the item at the specified <paramref name="index"/> with
		///     the specified <paramref name="replacement"/>
		/// </summary>
		/// <typeparam name="T">
		///     The type of the items
		/// </typeparam>
		/// <param name="source">
		///     The source enumerable
		/// </param>
		/// <param name="index">
		///     The index to replace
		/// </param>
		/// <param name="replacement">
		///     the replacement item
		/// </param>
		/// <returns>An immutable list</returns>
		[NotNull]
		public static ImmutableList<T> WithReplacementAt<T>(
			[NotNull] this IEnumerable<T> source, int index, T replacement ) {
			
			var items = new List<T>();
			var n = 0;
			var found = false;

			foreach ( var x in source.NotNull( "source" ) ) {
				// A negative index, or one at or past the count, never matches. The loop then
				// finishes with found false and the method throws.
				if ( n == index ) {
					found = true;
					items.Add( replacement );
				}
				else {
					items.Add( x );
				}
				n++;
			}

			if ( !found ) {
				throw new InvalidOperationException( "Item at index {0} not found in collection".Inject( index ) );

			}

			return items.ToImmutableList();
		}




		/// <summary>
		///     Creates an immutable list with the specified item added.
		/// </summary>
		/// <typeparam name="T">
		///     The type of items
		/// </typeparam>
		/// <param name="source">
		///     The enumerable source of items
		/// </param>
		/// <param name="item">
		///     The item to add.
		/// </param>
		/// <returns>
		///     An immutable list with the new item added.
		/// </returns>
		[NotNull]
		public static ImmutableList<T> WithAddition<T>( [NotNull] this ICollection<T> source, T item ) {
			source.NotNull( "source" );

			return new ImmutableList<T>( source, item );
		}




		/// <summary>
		///     Creates an immutable list with the specified additional items added to the
		///     source enumerable.
		/// </summary>
		/// <typeparam name="T">
		///     The type of item
		/// </typeparam>
		/// <param name="source">
		///     The source enumerable
		/// </param>
		/// <param name="items">
		///     The items to add.
		/// </param>
		/// <returns>
		///     An immutable list with the new items added.
		/// </returns>
		[NotNull]
		public static ImmutableList<T> WithAddition<T>(
			[NotNull] this ICollection<T> source, [NotNull] IEnumerable<T> items ) {

			items.NotNull( "items" );
			source.NotNull( "source" );

			return new ImmutableList<T>( source.Concat( items ) );
		}



		/// <summary>
		///     Creates an immutable list with the specified item inserted before the
		///     item at the given index.
		/// </summary>
		/// <typeparam name="T">
		///     The type of items in the list
		/// </typeparam>
		/// <param name="source">
		///     The list source
		/// </param>
		/// <param name="index">
		///     The index to insert the item before
		/// </param>
		/// <param name="newItem">
		///     The new item.
		/// </param>
		/// <returns>
		///     A new immutable list with the given item inserted.
		/// </returns>
		[NotNull]
		public static ImmutableList<T> WithInsertion<T>(
			[NotNull] this ICollection<T> source, int index, T newItem ) {

			var items = new List<T>();
			var i = 0;

			// index == Count is allowed and appends the item at the end. A negative index passes
			// this check, matches no position, and returns a plain copy without the new item.
			if ( index > source.NotNull( "source" ).Count ) {
				throw new InvalidOperationException(
					"You cannot insert at an index greater than the count {0} > {1}".Inject(
						index, source.Count ) );
			}

			foreach ( var x in source ) {
				if ( i == index ) {
					items.Add( newItem );
				}
				items.Add( x );
				i++;
			}
			// This covers insertion after the last item, where the loop never reached i == index.
			// An empty source with index 0 yields a single-item list.
			if ( i == index ) {
				items.Add( newItem );
			}
			return items.ToImmutableList();
		}




		/// <summary>
		///     Determines whether the specified source collection contains an item.
		/// </summary>
		/// <typeparam name="T">The type of items in the collection</typeparam>
		/// <param name="source">The source collection</param>
		/// <param name="itemToMatch">The item to match</param>
		/// <param name="comparer">The equality comparer</param>
		/// <returns>
		///     True if a matching item is found, otherwise false.
		/// </returns>
		public static bool Contains<T>(
			[NotNull] this ICollection<T> source, T itemToMatch, [NotNull] IEqualityComparer<T> comparer ) {
			comparer.NotNull( "comparer" );

			// This is a linear scan using the given comparer. It does not use the collection's own
			// Contains, so a HashSet source gets no fast lookup.
			foreach ( var x in source.NotNull( "source" ) ) {
				if ( comparer.Equals( x, itemToMatch ) ) {
					return true;
				}
			}
			return false;
		}



		/// <summary>
		///     Returns the index of the item matching the specified <paramref name="itemToMatch"/>,
		///     otherwise -1 if no match in the source collection.
		/// </summary>
		/// <typeparam name="T">The type of items in the collection</typeparam>
		/// <param name="source">The source collection</param>
		/// <param name="itemToMatch">The item to match</param>
		/// <param name="comparer">The equality comparer</param>
		/// <returns>
		///     0 or greater if successful, otherwise -1 if no match
		/// </returns>
		public static int IndexOf<T>(
			[NotNull] this ICollection<T> source, T itemToMatch, [NotNull] IEqualityComparer<T> comparer ) {
			comparer.NotNull( "comparer" );

			var i = 0;
			// Positions follow the collection's enumeration order, so the result is meaningful
			// only for ordered collections.
			foreach ( var x in source.NotNull( "source" ) ) {
				if ( comparer.Equals( x, itemToMatch ) ) {
					return i;
				}
				i++;
			}
			return -1;
		}





		/// <summary>
		///     Returns a enumerable of items excluding the item at the specified index
		/// </summary>
		/// <typeparam name="T">
		///     The type of items in the list
		/// </typeparam>
		/// <param name="source">The source enumerable of items</param>
		/// <param name="index">The index of the item to omit from the out result</param>
		/// <returns>
		///     An enumerable of items with the specified item removed.
		/// </returns>
		[NotNull]
		private static IEnumerable<T> AllButItemAtIndex<T>( [NotNull] this IEnumerable<T> source, int index ) {
			// This is an iterator, so nothing runs until the caller enumerates. The exception for
			// a missing index is raised only after every other item has been yielded.
			var i = 0;
			var found = false;

			foreach ( var x in source.NotNull( "source" ) ) {
				if ( i != index )
					yield return x;
				else
					found = true;
				i++;
			}
			if ( !found ) {
				throw new InvalidOperationException( "Item at index {0} not found in collection".Inject( index ) );
			}
		}



		/// <summary>
		///     Returns a enumerable of items excluding the items in the specified range
		/// </summary>
		/// <typeparam name="T">
		///     the type of items in the list
		/// </typeparam>
		/// <param name="source">The source enumerable of items</param>
		/// <param name="index">The index of the first item to omit from the out result</param>
		/// <param name="count">The number of items to remove</param>
		/// <returns>
		///     An enumerable of items with the specified items removed.
		/// </returns>
		[NotNull]
		private static IEnumerable<T> AllButItemsAtIndex<T>(
			[NotNull] this IEnumerable<T> source, int index, int count ) {
			var i = 0;
			var found = false;
			// end is inclusive. For index 2 and count 3, end is 4, so positions 2, 3 and 4 are
			// skipped. A large index plus count can overflow int.
			var end = index + count - 1;

			foreach ( var x in source.NotNull( "source" ) ) {
				if ( i < index || i > end )
					yield return x;
				else
					found = true;
				i++;
			}
			// found stays false unless at least one position falls inside the range. The error
			// message reports only the start index.
			if ( !found ) {
				throw new InvalidOperationException( "Item at index {0} not found in collection".Inject( index ) );
			}
		}
	}
}
