using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Drametix {

	public static class MaybeExtensions {

		/// <summary>
		///     Returns the value if it HasValue otherwise null.
		/// </summary>
		/// <typeparam name="T">
		///     The reference type.
		/// </typeparam>
		/// <param name="maybe">
		///     The maybe instance.
		/// </param>
		/// <returns>
		///     The underlying value if <see cref="Maybe{T}.HasValue" /> is true,
		///     otherwise null.
		/// </returns>
		[CanBeNull]
		public static T OrNull<T>( this Maybe<T> maybe ) where T : class {
			// This returns null for Nothing. The class constraint is what makes the null cast
			// legal.
			return maybe.Or( ( T )null );
		}



		/// <summary>
		///     Invokes the specified action if <see cref="Maybe{T}.HasValue" />.
		/// </summary>
		/// <typeparam name="T">
		///     The type of the value.
		/// </typeparam>
		/// <param name="maybe">
		///     The maybe value.
		/// </param>
		/// <param name="action">
		///     The action to perform.
		/// </param>
		/// <returns>
		///     The original <paramref name="maybe" /> instance (to allow for chaining).
		/// </returns>
		public static Maybe<T> IfHasValue<T>( this Maybe<T> maybe, [NotNull] Action<T> action ) {
			// The action is checked for null only when there is a value, so a null action on
			// Nothing does not throw.
			if ( maybe.HasValue ) {
				action.NotNull( "action" )( maybe.OrThrow() );
			}
			return maybe;
		}


		/// <summary>
		///     Returns the maybe if it has value and the predicate passes,
		///     otherwise Nothing.
		/// </summary>
		/// <typeparam name="T">
		///     The type of the value.
		/// </typeparam>
		/// <param name="maybe">
		///     The maybe.
		/// </param>
		/// <param name="predicate">
		///     The filter predicate.
		/// </param>
		/// <returns>
		///     The original <paramref name="maybe" /> if  <see cref="Maybe{T}.HasValue" /> is true
		///     and the predicate passes, otherwise <see cref="Maybe{T}.Nothing" />.
		/// </returns>
		public static Maybe<T> Where<T>( this Maybe<T> maybe, [NotNull] Func<T, bool> predicate ) {
			// The predicate runs only when a value is present, and a null predicate on Nothing is
			// not detected.
			return maybe.HasValue && predicate.NotNull( "predicate" )( maybe.OrThrow() ) ? maybe : Maybe<T>.Nothing;
		}




		/// <summary>
		///     Disposes the specified item if <see cref="Maybe{T}.HasValue" />.
		/// </summary>
		/// <typeparam name="T">
		///     The type of the disposable value.
		/// </typeparam>
		/// <param name="disposable">
		///     The maybe disposable.
		/// </param>
		public static void Dispose<T>( this Maybe<T> disposable ) where T : IDisposable {
			// This does nothing for Nothing. The wrapped instance is disposed in place; nothing
			// new is created.
			disposable.IfHasValue( x => x.Dispose() );
		}



		/// <summary>
		///     Returns a new maybe by mapping one value to another type.
		/// </summary>
		/// <typeparam name="TA">
		///     The type of the original value.
		/// </typeparam>
		/// <typeparam name="TB">
		///     The type of the new value.
		/// </typeparam>
		/// <param name="maybeA">
		///     The original maybe.
		/// </param>
		/// <param name="aToB">
		///     The mapping function.
		/// </param>
		/// <returns>
		///     The new maybe if <see cref="Maybe{T}.HasValue" />,
		///     otherwise Nothing.
		/// </returns>
		public static Maybe<TB> Select<TA, TB>( this Maybe<TA> maybeA, [NotNull] Func<TA, TB> aToB ) {
			// The result of aToB is wrapped as it is. Whether a null result yields Nothing depends
			// on the Maybe<TB> constructor.
			return maybeA.HasValue ? new Maybe<TB>( aToB.NotNull( "aToB" )( maybeA.OrThrow() ) ) : Maybe<TB>.Nothing;
		}



		/// <summary>
		///     Returns a new maybe by mapping one value to another maybe.
		/// </summary>
		/// <typeparam name="TA">
		///     The type of the original value.
		/// </typeparam>
		/// <typeparam name="TB">
		///     The type of the new value.
		/// </typeparam>
		/// <param name="maybeA">
		///     The original maybe.
		/// </param>
		/// <param name="aToMaybeB">
		///     The mapping function.
		/// </param>
		/// <returns>
		///     The mapped maybe if <see cref="Maybe{T}.HasValue" />,
		///     otherwise Nothing.
		/// </returns>
		public static Maybe<TB> SelectMany<TA, TB>( this Maybe<TA> maybeA, [NotNull] Func<TA, Maybe<TB>> aToMaybeB ) {
			return maybeA.HasValue ? aToMaybeB.NotNull( "aToMaybeB" )( maybeA.OrThrow() ) : Maybe<TB>.Nothing;
		}



		/// <summary>
		///     Returns a new maybe by mapping one value to another maybe and combining both values.
		/// </summary>
		/// <typeparam name="TA">
		///     The type of the original value.
		/// </typeparam>
		/// <typeparam name="TB">
		///     The intermediate type to project.
		/// </typeparam>
		/// <typeparam name="TC">
		///     The type of the new value
		/// </typeparam>
		/// <param name="maybeA">
		///     The original maybe.
		/// </param>
		/// <param name="aToMaybeB">
		///     The mapping function.
		/// </param>
		/// <param name="abToC">
		///     The function to zip the projected types together.
		/// </param>
		/// <returns>
		///     The new maybe if both values are present, otherwise Nothing.
		/// </returns>
		public static Maybe<TC> SelectMany<TA, TB, TC>(
			this Maybe<TA> maybeA, [NotNull] Func<TA, Maybe<TB>> aToMaybeB,
			[NotNull] Func<TA, TB, TC> abToC ) {

			// Both delegates are checked before anything runs, unlike the single-function
			// overload. A null delegate therefore throws even when maybeA is Nothing.
			abToC.NotNull( "abToC" );
			aToMaybeB.NotNull( "aToMaybeB" );

			// abToC runs only when both a and the Maybe returned for a have values. This is the
			// form that LINQ query syntax with two from clauses compiles to.
			return maybeA.SelectMany( a => aToMaybeB( a ).SelectMany( b => new Maybe<TC>( abToC( a, b ) ) ) );
		}




		/// <summary>
		///     Given a source enumeration of values, projects them into maybe of another type
		///     by using a supplied function.  The resulting enumeration is all the values that resulted
		///     in a supplied maybe.
		/// </summary>
		/// <typeparam name="TA">
		///     The element type of the source enumeration.
		/// </typeparam>
		/// <typeparam name="TB">
		///     The projected type.
		/// </typeparam>
		/// <param name="sequenceA">The source enumeration.</param>
		/// <param name="aToMaybeB">The projection function.</param>
		/// <returns>
		///     A new enumeration of the successfully projected values.
		/// </returns>
		[NotNull]
		public static IEnumerable<TB> SelectMany<TA, TB>(
			[NotNull] this IEnumerable<TA> sequenceA, [NotNull] Func<TA, Maybe<TB>> aToMaybeB ) {

			aToMaybeB.NotNull( "aToMaybeB" );
			sequenceA.NotNull( "sequenceA" );

			// Argument checks run eagerly, but projection is deferred. aToMaybeB runs again for
			// each element every time the result is enumerated.
			return
				sequenceA.Select( aToMaybeB ).Where( x => x.HasValue ).Select( x => x.OrThrow() );
		}





		/// <summary>
		///     Given a source enumeration of values, projects them into maybe of another type
		///     by using a supplied function.  The resulting enumeration is all the values that resulted
		///     in a supplied maybe.
		/// </summary>
		/// <typeparam name="TA">
		///     The element type of the source enumeration.
		/// </typeparam>
		/// <typeparam name="TB">
		///     The intermediate type to project.
		/// </typeparam>
		/// <typeparam name="TC">
		///     The type of the new value.
		/// </typeparam>
		/// <param name="sequenceA">The source enumeration.</param>
		/// <param name="aToMaybeB">The projection function.</param>
		/// <param name="abToC">The zipping function, that combines the source element with the projected element.</param>
		/// <returns>
		///     A new enumeration of the successufully projected values.
		/// </returns>
		[NotNull]
		public static IEnumerable<TC> SelectMany<TA, TB, TC>(
			[NotNull] this IEnumerable<TA> sequenceA, [NotNull] Func<TA, Maybe<TB>> aToMaybeB,
			[NotNull] Func<TA, TB, TC> abToC ) {

			abToC.NotNull( "abToC" );
			aToMaybeB.NotNull( "aToMaybeB" );
			sequenceA.NotNull( "sequenceA" );

			// The call resolves to the sequence overload above. The lambda uses the Maybe
			// overloads, and the cast relies on an explicit conversion from TC to Maybe<TC>.
			return sequenceA.SelectMany( a => aToMaybeB( a ).SelectMany( b => ( Maybe<TC> )abToC( a, b ) ) );
		}
	}
}
