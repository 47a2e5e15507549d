using System;
using JetBrains.Annotations;

namespace Drametix {
	/// <summary>
	///     Operation result that may succeed or fail.  Use <see cref="Result"/> to
	///     create a new instance of a <see cref="Result{T}"/>.
	/// </summary>
	/// <typeparam name="T">
	///     The success type
	/// </typeparam>
	public abstract class Result<T> {

		/// <summary>
		///     Prevents a default instance of the <see cref="Result{T}" /> class from being created.
		/// </summary>
		private Result() {
			
		}

		#region Properties

		/// <summary>
		///     Gets the success value.<br/>
		///     Only successful instances have a <see cref="Success"/>.
		/// </summary>
		public virtual T Success {
			// The base returns default(T) and error instances keep it. Success on an error result
			// therefore reads as null or zero rather than throwing.
			get { return default( T ); }
		}

		/// <summary>
		///     Gets the error of this result.<br/>
		///     Only error instances have an <see cref="Error"/>.
		/// </summary>
		/// <value>
		///     The exception if this instance is an error; otherwise, <c>null</c>.
		/// </value>
		[CanBeNull]
		public virtual Exception Error {
			get { return null; }
		}

		#endregion


		#region Error

		/// <summary>
		///     Private error result class.
		/// </summary>
		private sealed class ErrorResult : Result<T> {
			private readonly Exception m_Error;

			/// <summary>
			/// The field is set once in the constructor and checked for null, so an error result
			/// always reports a non-null Error.
			/// </summary>
			public override Exception Error {
				get { return m_Error; }
			}

			public ErrorResult( [NotNull] Exception error ) {
				m_Error = error.NotNull( "error" );
			}
		}

		#endregion

		#region Success

		/// <summary>
		///     Private success result class
		/// </summary>
		private sealed class SuccessResult : Result<T> {
			private readonly T m_Success;

			public override T Success {
				get { return m_Success; }
			}

			/// <summary>
			/// Null is accepted as a success value for reference types, so "Success is null" does
			/// not mean the result failed.
			/// </summary>
			public SuccessResult( T success ) {
				m_Success = success;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		///     Takes the success value or throws the error.
		/// </summary>
		/// <returns>The success value.</returns>
		public T GetValueOrThrowError() {
			// Error decides the branch, not Success, so a success holding null still returns
			// normally.
			if ( Error == null )
				return Success;
			// Throwing the stored instance replaces its original stack trace with this point.
			throw Error;
		}

		/// <summary>
		///     Converts a value of <typeparamref name="T"/> to a result value.
		/// </summary>
		/// <param name="success">The success value.</param>
		/// <returns>A success result of the specified value.</returns>
		public static explicit operator Result<T>( T success ) {
			// Both subclasses are reached only through these conversions, because the private
			// constructor stops any type outside Result<T> from deriving.
			return new SuccessResult( success );
		}

		/// <summary>
		///     Converts a <see cref="Exception"/> into an error result.
		/// </summary>
		/// <param name="error">The error.</param>
		/// <returns>An error result</returns>
		public static explicit operator Result<T>( Exception error ) {
			return new ErrorResult( error );
		}

		#endregion
	}

	/// <summary>
	///     Utilities for creating <see cref="Result{T}"/> instances.
	/// </summary>
	public static class Result {


		/// <summary>
		///     Creates a success result with the specified value.
		/// </summary>
		/// <typeparam name="T">The result value type.</typeparam>
		/// <param name="value">The success value.</param>
		/// <returns>A success result with the given value.</returns>
		[NotNull]
		public static Result<T> Success<T>( [NotNull] T value ) {
			return ( Result<T> ) value;
		}


		/// <summary>
		///     Creates an error result with the specified exception reason.
		/// </summary>
		/// <typeparam name="T">The result value type.</typeparam>
		/// <param name="reason">The reason.</param>
		/// <returns>An error result with the given exception.</returns>
		[NotNull]
		public static Result<T> Error<T>( [NotNull] Exception reason ) {
			return ( Result<T> ) reason;
		}


		/// <summary>
		///     Creates an error result with the specified reason.
		/// </summary>
		/// <typeparam name="T">The result value type.</typeparam>
		/// <param name="reason">The reason.</param>
		/// <returns>An error result with the given message.</returns>
		[NotNull]
		public static Result<T> Error<T>( [NotNull] string reason ) {
			// The message is wrapped in an InvalidOperationException. The cast to Exception is
			// needed because T could be string, and without it the value-to-result conversion
			// would be chosen.
			return ( Result<T> ) ( Exception ) new InvalidOperationException( reason );
		}


		/// <summary>
		///     Returns the result value or null if <see cref="Result{T}.Error"/> is not null.
		/// </summary>
		/// <typeparam name="T">
		///     The type of the result value.
		/// </typeparam>
		/// <param name="result">
		///     The result instance.
		/// </param>
		/// <returns>
		///     The underlying result value if value exists, otherwise null.
		/// </returns>
		[CanBeNull]
		public static T OrNull<T>( [NotNull] this Result<T> result ) where T : class {
			// This returns null both for errors and for a success holding null, so callers cannot
			// tell the two apart.
			return result.NotNull( "result" ).Error == null ? result.Success : null;
		}
	}
}
