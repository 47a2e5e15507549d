using System;

namespace Drametix {
	/// <summary>
	///     Represents a tuple with two items.
	/// </summary>
	/// <typeparam name="T">
	///     The type of the tuple items.
	/// </typeparam>
	public class Pair<T> : Tuple<T, T> {
		


		/// <summary>
		///     Initializes a new instance of the <see cref="Pair{T}"/> class.
		/// </summary>
		/// <param name="item1">
		///     The first item.
		/// </param>
		/// <param name="item2">
		///     The second item
		/// </param>
		public Pair( T item1, T item2 ) : base( item1, item2 ) {
		
		}

	}
}
