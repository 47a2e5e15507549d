namespace Drametix
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;

	using JetBrains.Annotations;

	using Microsoft.Annotations;

		/// <summary>
		/// A helper class for verifying arguments to your methods and constructors.
		/// </summary>
		public static class ArgumentHelper
		{
			/// <summary>
			/// The message takes one placeholder, the argument name; the offending value is not
			/// included.
			/// </summary>
			private const string AssertValidNumberMessage = "The specified argument, {0}, was not a valid number.";
			/// <summary>
			/// This is internal rather than private, so other code in the assembly can reuse the
			/// same empty-value wording.
			/// </summary>
			internal const string AssertNotEmptyMessage = "The specified argument, {0}, was empty.";

			/// <summary>
			/// Asserts that a specified argument is not null.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="argument"/> is <c>null</c>.
			/// </exception>
			[AssertionMethod, ContractAnnotation("argument:null => halt")]
			[DebuggerHidden]
			public static void AssertNotNull<T>([NotNull][AssertionCondition(AssertionConditionType.IS_NOT_NULL)][NoEnumeration, ValidatedNotNull] T argument, [InvokerParameterName][NotNull] string argumentName)
			{
				// For a non-nullable value type, this comparison is always false, so the check
				// never throws. For Nullable<T>, it throws when HasValue is false.
				if (argument == null)
				{
					// Only the argument name is passed, so the exception uses the framework's
					// standard null message.
					throw new ArgumentNullException(argumentName);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not null.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="argument"/> is a zero-address pointer.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotNull(IntPtr argument, [InvokerParameterName][NotNull] string argumentName)
			{
				// IntPtr.Zero is treated as the null pointer. Any other address passes, whether or
				// not it is valid.
				if (argument == IntPtr.Zero)
				{
					throw new ArgumentNullException(argumentName);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not empty.
			/// </summary>
			/// <param name="length">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentException">
			/// The <paramref name="length"/> is <c>0</c>.
			/// </exception>
			[DebuggerHidden]
			private static void AssertNotEmptyFromSize(int length, [InvokerParameterName][NotNull] string argumentName)
			{
				// Only zero counts as empty. Callers check for null first, because reading Length
				// or Count on null would throw a NullReferenceException.
				if (length == 0)
				{
					string message = string.Format(CultureInfo.InvariantCulture, AssertNotEmptyMessage, argumentName);
					// This uses the message-only constructor, so ParamName is null and the name
					// appears only in the text.
					throw new ArgumentException(message);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not empty.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="argument"/> is <c>null</c>.
			/// </exception>
			/// <exception cref="ArgumentException">
			/// The <paramref name="argument"/> is an empty string <c>&quot;&quot;</c>.
			/// </exception>
			[DebuggerHidden]
			[AssertionMethod, ContractAnnotation("argument:null => halt")]
			public static void AssertNotEmpty([ValidatedNotNull][NotNull][AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// The order matters: the null check must run before Length is read.
				// Whitespace-only strings are not empty here.
				AssertNotNull(argument, argumentName);
				AssertNotEmptyFromSize(argument.Length, argumentName);
			}

			/// <summary>
			/// Asserts that a specified argument is not empty.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="argument"/> is <c>null</c>.
			/// </exception>
			/// <exception cref="ArgumentException">
			/// The <paramref name="argument"/> is an empty array.
			/// </exception>
			[ContractAnnotation("argument:null => halt")]
			[DebuggerHidden]
			[AssertionMethod]
			public static void AssertNotEmpty<T>([ValidatedNotNull][NotNull][AssertionCondition(AssertionConditionType.IS_NOT_NULL)] T[] argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// The null check runs before Length is read. An array whose elements are all null
				// still counts as non-empty.
				AssertNotNull(argument, argumentName);
				AssertNotEmptyFromSize(argument.Length, argumentName);
			}

			/// <summary>
			/// Asserts that a specified argument is not empty.
			/// </summary>
			/// <typeparam name="T">The generic type of the collection.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="argument"/> is <c>null</c>.
			/// </exception>
			/// <exception cref="ArgumentException">
			/// The <paramref name="argument"/> is an empty collection.
			/// </exception>
			[AssertionMethod, ContractAnnotation("argument:null => halt")]
			[DebuggerHidden]
			public static void AssertNotEmpty<T>([ValidatedNotNull][NotNull][AssertionCondition(AssertionConditionType.IS_NOT_NULL)] ICollection<T> argument, [InvokerParameterName][NotNull] string argumentName)
			{
				AssertNotNull(argument, argumentName);
				// Count is read once. A collection that changes on another thread can become empty
				// right after this passes.
				AssertNotEmptyFromSize(argument.Count, argumentName);
			}

			/// <summary>
			/// Asserts that a specified argument is within the specified range.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum valid value for the argument.</param>
			/// <param name="maximum">The maximum valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is not in the range <paramref name="minimum"/> through <paramref name="maximum"/>, inclusive.
			/// </exception>
			[DebuggerHidden]
			private static void ThrowOutOfRangeException<T>([NotNull] T argument, [NotNull] string argumentName, [NotNull] T minimum, [NotNull] T maximum)
			{
				// InvariantCulture keeps the message stable across machines; for example, 2.5 is
				// always shown with a dot, never as "2,5". The {0} placeholder appears twice, so
				// the argument name is printed in both sentences.
				string message = string.Format(CultureInfo.InvariantCulture, "The specified argument, {0}, was outside the range of valid values. The value of {0} was <{1}>, but it was expected to be between <{2}> and <{3}>.", argumentName, argument, minimum, maximum);
				// This constructor overload stores the offending value in ActualValue, so handlers
				// can read it without parsing the message.
				throw new ArgumentOutOfRangeException(argumentName, argument, message);
			}

			/// <summary>
			/// The generic overload is chosen only when no typed overload fits exactly, for example
			/// for decimal, DateTime or TimeSpan. For short, byte, int, long, float and double, the
			/// typed overloads below win overload resolution.
			/// </summary>
			[DebuggerHidden]
			public static void AssertRange<T>([NotNull] T argument, [InvokerParameterName][NotNull] string argumentName, [NotNull] T minimum, [NotNull] T maximum)
				where T : IComparable<T>
			{
				// Unlike the primitive overloads, this uses CompareTo. For double and float,
				// CompareTo orders NaN below every other value, so a NaN argument fails this
				// generic check against a non-NaN minimum but passes the typed overload. The
				// bounds are inclusive, and minimum is expected to be no greater than maximum; if
				// it is, every value fails.
				if (argument.CompareTo(minimum) < 0 || argument.CompareTo(maximum) > 0)
				{
					ThrowOutOfRangeException(argument, argumentName, minimum, maximum);
				}
			}

			/// <summary>
			/// The short and byte arguments widen to int for the comparison, so no overflow can
			/// occur. The values are then boxed as short or byte when passed to the message
			/// formatter.
			/// </summary>
			[DebuggerHidden]
			public static void AssertRange(short argument, [NotNull][InvokerParameterName] string argumentName, short minimum, short maximum)
			{
				// Inclusive on both ends: with minimum 1 and maximum 10, the values 1 and 10 pass
				// while 0 and 11 throw.
				if (argument < minimum || argument > maximum)
				{
					ThrowOutOfRangeException(argument, argumentName, minimum, maximum);
				}
			}

			[DebuggerHidden]
			public static void AssertRange(byte argument, [InvokerParameterName][NotNull] string argumentName, byte minimum, byte maximum)
			{
				if (argument < minimum || argument > maximum)
				{
					ThrowOutOfRangeException(argument, argumentName, minimum, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is within the specified range.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum valid value for the argument.</param>
			/// <param name="maximum">The maximum valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is not in the range <paramref name="minimum"/> through <paramref name="maximum"/>, inclusive.
			/// </exception>
			[DebuggerHidden]
			public static void AssertRange(int argument, [InvokerParameterName][NotNull] string argumentName, int minimum, int maximum)
			{
				// Inclusive on both ends. A call with minimum greater than maximum rejects every
				// value, because no number can satisfy both sides.
				if (argument < minimum || argument > maximum)
				{
					ThrowOutOfRangeException(argument, argumentName, minimum, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is within the specified range.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum valid value for the argument.</param>
			/// <param name="maximum">The maximum valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is not in the range <paramref name="minimum"/> through <paramref name="maximum"/>, inclusive.
			/// </exception>
			[DebuggerHidden]
			public static void AssertRange(long argument, [InvokerParameterName][NotNull] string argumentName, long minimum, long maximum)
			{
				if (argument < minimum || argument > maximum)
				{
					ThrowOutOfRangeException(argument, argumentName, minimum, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is within the specified range.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum valid value for the argument.</param>
			/// <param name="maximum">The maximum valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is not in the range <paramref name="minimum"/> through <paramref name="maximum"/>, inclusive.
			/// </exception>
			[DebuggerHidden]
			public static void AssertRange(float argument, [InvokerParameterName][NotNull] string argumentName, float minimum, float maximum)
			{
				// For float and double, every comparison with NaN is false, so a NaN argument
				// passes this range check silently. Call AssertValidNumber first when NaN must be
				// rejected. The same holds for a NaN minimum or maximum, which disables that
				// bound.
				if (argument < minimum || argument > maximum)
				{
					ThrowOutOfRangeException(argument, argumentName, minimum, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is within the specified range.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum valid value for the argument.</param>
			/// <param name="maximum">The maximum valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is not in the range <paramref name="minimum"/> through <paramref name="maximum"/>, inclusive.
			/// </exception>
			[DebuggerHidden]
			public static void AssertRange(double argument, [NotNull][InvokerParameterName] string argumentName, double minimum, double maximum)
			{
				// NaN passes here for the same reason as in the float overload. Infinities are
				// ordinary values: positive infinity fails any finite maximum, and negative
				// infinity fails any finite minimum.
				if (argument < minimum || argument > maximum)
				{
					ThrowOutOfRangeException(argument, argumentName, minimum, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified FloatingPoint is a valid number (ie not NaN).
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is NaN.
			/// </exception>
			[DebuggerHidden]
			public static void AssertValidNumber(float argument, [InvokerParameterName][NotNull] string argumentName)
			{
				// NaN is the only float value rejected here. Positive and negative infinity count
				// as valid numbers; combine this with a range check to bound those.
				if (float.IsNaN(argument))
				{
					string message = string.Format(CultureInfo.InvariantCulture, AssertValidNumberMessage, argumentName);
					// This uses the two-string constructor, so ActualValue stays null, unlike the
					// range helpers.
					throw new ArgumentOutOfRangeException(argumentName, message);
				}
			}

			/// <summary>
			/// Asserts that a specified FloatingPoint is a valid number (ie not NaN).
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is NaN.
			/// </exception>
			[DebuggerHidden]
			public static void AssertValidNumber(double argument, [InvokerParameterName][NotNull] string argumentName)
			{
				// Same rule as the float overload: only NaN is rejected, while infinities and both
				// signed zeros pass.
				if (double.IsNaN(argument))
				{
					string message = string.Format(CultureInfo.InvariantCulture, AssertValidNumberMessage, argumentName);
					throw new ArgumentOutOfRangeException(argumentName, message);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is equal to the specified value.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="validValue">The valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> does not have a value equal to <paramref name="validValue"/>.
			/// </exception>
			[DebuggerHidden]
			private static void ThrowOutOfRangeExceptionForEqualTo<T>([NotNull] T argument, [NotNull] string argumentName, [NotNull] T validValue)
			{
				// The value is shown in the message, so ActualValue and the text agree.
				string message = string.Format(CultureInfo.InvariantCulture, "The specified argument {0} had a value of {1}. This is not allowed because it is not equal to the specified valid value of {2}", argumentName, argument, validValue);
				throw new ArgumentOutOfRangeException(argumentName, argument, message);
			}

			/// <summary>
			/// Asserts that a specified argument is equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="validValue">The valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> does not have a value equal to <paramref name="validValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertEqualTo(double argument, [NotNull][InvokerParameterName] string argumentName, double validValue)
			{
				// A NaN argument always throws here even when validValue is also NaN, because NaN
				// never equals itself under !=. Positive and negative zero compare equal, so -0.0
				// passes against 0.0.
				if (argument != validValue)
				{
					ThrowOutOfRangeExceptionForEqualTo(argument, argumentName, validValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="validValue">The valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> does not have a value equal to <paramref name="validValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertEqualTo(float argument, [InvokerParameterName][NotNull] string argumentName, float validValue)
			{
				// Same float rules as the double overload: NaN never matches, while -0f and 0f
				// match. Exact equality means a computed 0.1f + 0.2f may not equal a literal 0.3f.
				if (argument != validValue)
				{
					ThrowOutOfRangeExceptionForEqualTo(argument, argumentName, validValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="validValue">The valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> does not have a value equal to <paramref name="validValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertEqualTo(int argument, [NotNull][InvokerParameterName] string argumentName, int validValue)
			{
				if (argument != validValue)
				{
					ThrowOutOfRangeExceptionForEqualTo(argument, argumentName, validValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="validValue">The valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> does not have a value equal to <paramref name="validValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertEqualTo(long argument, [InvokerParameterName][NotNull] string argumentName, long validValue)
			{
				if (argument != validValue)
				{
					ThrowOutOfRangeExceptionForEqualTo(argument, argumentName, validValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="validValue">The valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> does not have a value equal to <paramref name="validValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertEqualTo(Guid argument, [NotNull][InvokerParameterName] string argumentName, Guid validValue)
			{
				if (argument != validValue)
				{
					ThrowOutOfRangeExceptionForEqualTo(argument, argumentName, validValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="validValue">The valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> does not have a value equal to <paramref name="validValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertEqualTo([NotNull] string argument, [NotNull][InvokerParameterName] string argumentName, [NotNull] string validValue)
			{
				// String equality here is ordinal and case-sensitive, so "Abc" does not equal
				// "abc". Two nulls compare equal and pass.
				if (argument != validValue)
				{
					ThrowOutOfRangeExceptionForEqualTo(argument, argumentName, validValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="validValue">The valid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> does not have a value equal to <paramref name="validValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertEqualTo(bool argument, [NotNull][InvokerParameterName] string argumentName, bool validValue)
			{
				if (argument != validValue)
				{
					ThrowOutOfRangeExceptionForEqualTo(argument, argumentName, validValue);
				}
			}

			/// <summary>
			/// Equality is decided by validValue.Equals, so validValue must not be null for a
			/// reference type T, while argument may be null. The argument's own Equals is never
			/// consulted.
			/// </summary>
			public static void AssertEqualTo<T>([NotNull] T argument, [NotNull][InvokerParameterName] string argumentName, [NotNull] T validValue)
				where T : IEquatable<T>
			{
				// Unlike the typed overloads, this carries no DebuggerHidden attribute, so the
				// debugger steps into it.
				if (!validValue.Equals(argument))
				{
					ThrowOutOfRangeExceptionForEqualTo(argument, argumentName, validValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not equal to the specified value.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="invalidValue">The invalid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> has a value of <paramref name="invalidValue"/>.
			/// </exception>
			[DebuggerHidden]
			private static void ThrowOutOfRangeExceptionForNotEqualTo<T>([NotNull] T argument, [NotNull] string argumentName, [NotNull] T invalidValue)
			{
				string message = string.Format(CultureInfo.InvariantCulture, "The specified argument {0} had a value of {1}. This is not allowed because it is equal to the specified invalid value of {2}", argumentName, argument, invalidValue);
				throw new ArgumentOutOfRangeException(argumentName, argument, message);
			}

			/// <summary>
			/// Asserts that a specified argument is not equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="invalidValue">The invalid value for the argument.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> has a value of <paramref name="invalidValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotEqualTo(double argument, [InvokerParameterName][NotNull] string argumentName, double invalidValue)
			{
				// A NaN invalidValue never matches, so passing double.NaN here never rejects
				// anything. Use AssertValidNumber to reject NaN.
				if (argument == invalidValue)
				{
					ThrowOutOfRangeExceptionForNotEqualTo(argument, argumentName, invalidValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="invalidValue">The invalid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> has a value of <paramref name="invalidValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotEqualTo(float argument, [NotNull][InvokerParameterName] string argumentName, float invalidValue)
			{
				// As with doubles, a NaN invalidValue rejects nothing, and -0f is rejected when
				// invalidValue is 0f.
				if (argument == invalidValue)
				{
					ThrowOutOfRangeExceptionForNotEqualTo(argument, argumentName, invalidValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="invalidValue">The invalid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> has a value of <paramref name="invalidValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotEqualTo(int argument, [InvokerParameterName][NotNull] string argumentName, int invalidValue)
			{
				if (argument == invalidValue)
				{
					ThrowOutOfRangeExceptionForNotEqualTo(argument, argumentName, invalidValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="invalidValue">The invalid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> has a value of <paramref name="invalidValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotEqualTo(long argument, [InvokerParameterName][NotNull] string argumentName, long invalidValue)
			{
				if (argument == invalidValue)
				{
					ThrowOutOfRangeExceptionForNotEqualTo(argument, argumentName, invalidValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="invalidValue">The invalid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> has a value of <paramref name="invalidValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotEqualTo(Guid argument, [InvokerParameterName][NotNull] string argumentName, Guid invalidValue)
			{
				if (argument == invalidValue)
				{
					ThrowOutOfRangeExceptionForNotEqualTo(argument, argumentName, invalidValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is not equal to the specified value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="invalidValue">The invalid value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> has a value of <paramref name="invalidValue"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotEqualTo([NotNull] string argument, [NotNull][InvokerParameterName] string argumentName, [NotNull] string invalidValue)
			{
				// Ordinal comparison: only an exact case-sensitive match throws. When both
				// argument and invalidValue are null, that also throws.
				if (argument == invalidValue)
				{
					ThrowOutOfRangeExceptionForNotEqualTo(argument, argumentName, invalidValue);
				}
			}

			[DebuggerHidden]
			public static void AssertNotEqualTo<T>(T argument, [InvokerParameterName][NotNull] string argumentName, T invalidValue)
				where T : IEquatable<T>
			{
				// invalidValue.Equals decides, so invalidValue must be non-null for a reference
				// type T; a null argument only throws when Equals(null) returns true.
				if (invalidValue.Equals(argument))
				{
					ThrowOutOfRangeExceptionForNotEqualTo(argument, argumentName, invalidValue);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than or equal to a maximum value.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than <paramref name="maximum"/>.
			/// </exception>
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Drametix.Naming", "FCA1702:CompoundWordsShouldBeCasedCorrectly2", MessageId = "LessOr", Justification = "Less Or")]
			[DebuggerHidden]
			private static void ThrowLessOrEqualException<T>([NotNull] T argument, [NotNull] string argumentName, [NotNull] T maximum)
			{
				// Same layout as the other comparison messages; only the wording of the bound
				// changes.
				string message = string.Format(CultureInfo.InvariantCulture, "The specified argument, {0} must be less than or equal to {2}. The value of {0} was <{1}>.", argumentName, argument, maximum);
				throw new ArgumentOutOfRangeException(argumentName, argument, message);
			}

			/// <summary>
			/// The suppression only silences a naming rule about the "LessOr" word split; it does
			/// not affect behaviour.
			/// </summary>
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Drametix.Naming", "FCA1702:CompoundWordsShouldBeCasedCorrectly2", MessageId = "LessOr", Justification = "Less Or")]
			[DebuggerHidden]
			public static void AssertLessOrEqual<T>(T argument, [InvokerParameterName][NotNull] string argumentName, T maximum)
					where T : IComparable<T>
			{
				// CompareTo returning exactly zero means equal and passes; only a positive result
				// throws. For example, an argument of 5 passes with maximum 5 and throws with
				// maximum 4.
				if (argument.CompareTo(maximum) > 0)
				{
					ThrowLessOrEqualException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than or equal to a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Drametix.Naming", "FCA1702:CompoundWordsShouldBeCasedCorrectly2", MessageId = "LessOr", Justification = "Less Or")]
			public static void AssertLessOrEqual(short argument, [InvokerParameterName][NotNull] string argumentName, short maximum)
			{
				if (argument > maximum)
				{
					ThrowLessOrEqualException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than or equal to a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Drametix.Naming", "FCA1702:CompoundWordsShouldBeCasedCorrectly2", MessageId = "LessOr", Justification = "Less Or")]
			public static void AssertLessOrEqual(int argument, [InvokerParameterName][NotNull] string argumentName, int maximum)
			{
				if (argument > maximum)
				{
					ThrowLessOrEqualException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than or equal to a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than <paramref name="maximum"/>.
			/// </exception>
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Drametix.Naming", "FCA1702:CompoundWordsShouldBeCasedCorrectly2", MessageId = "LessOr", Justification = "Less Or")]
			[DebuggerHidden]
			public static void AssertLessOrEqual(long argument, [InvokerParameterName][NotNull] string argumentName, long maximum)
			{
				if (argument > maximum)
				{
					ThrowLessOrEqualException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than or equal to a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Drametix.Naming", "FCA1702:CompoundWordsShouldBeCasedCorrectly2", MessageId = "LessOr", Justification = "Less Or")]
			public static void AssertLessOrEqual(float argument, [InvokerParameterName][NotNull] string argumentName, float maximum)
			{
				// NaN compared with > is false, so a NaN argument passes this maximum check.
				if (argument > maximum)
				{
					ThrowLessOrEqualException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than or equal to a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Drametix.Naming", "FCA1702:CompoundWordsShouldBeCasedCorrectly2", MessageId = "LessOr", Justification = "Less Or")]
			public static void AssertLessOrEqual(double argument, [InvokerParameterName][NotNull] string argumentName, double maximum)
			{
				// NaN passes for the same reason. Positive infinity fails any finite maximum.
				if (argument > maximum)
				{
					ThrowLessOrEqualException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than a maximum value.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than or equal to <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			private static void ThrowLessException<T>([NotNull] T argument, [NotNull] string argumentName, [NotNull] T maximum)
			{
				// {2} is the maximum and {1} the actual value; the placeholder order differs from
				// the argument order.
				string message = string.Format(CultureInfo.InvariantCulture, "The specified argument, {0} must be less than {2}. The value of {0} was <{1}>.", argumentName, argument, maximum);
				throw new ArgumentOutOfRangeException(argumentName, argument, message);
			}

			/// <summary>
			/// Asserts that a specified argument is less than a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than or equal to <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertLess<T>([NotNull] T argument, [NotNull][InvokerParameterName] string argumentName, [NotNull] T maximum)
				where T : IComparable<T>
			{
				// Strict: an argument equal to maximum throws. For example, an index of 3 with
				// maximum 3 (a count) is rejected.
				if (argument.CompareTo(maximum) >= 0)
				{
					ThrowLessException<T>(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than or equal to <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertLess(short argument, [InvokerParameterName][NotNull] string argumentName, short maximum)
			{
				// Strict upper bound, so short.MinValue through maximum - 1 pass. A maximum of
				// short.MinValue rejects every value.
				if (argument >= maximum)
				{
					ThrowLessException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than or equal to <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertLess(int argument, [InvokerParameterName][NotNull] string argumentName, int maximum)
			{
				if (argument >= maximum)
				{
					ThrowLessException(argument, argumentName, maximum);
				}
			}
			/// <summary>
			/// Asserts that a specified argument is less than a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than or equal to <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertLess(long argument, [InvokerParameterName][NotNull] string argumentName, long maximum)
			{
				if (argument >= maximum)
				{
					ThrowLessException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than or equal to <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertLess(float argument, [NotNull][InvokerParameterName] string argumentName, float maximum)
			{
				// NaN >= maximum is false, so a NaN argument passes this strict maximum check.
				if (argument >= maximum)
				{
					ThrowLessException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is less than a maximum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximum">The maximum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is greater than or equal to <paramref name="maximum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertLess(double argument, [InvokerParameterName][NotNull] string argumentName, double maximum)
			{
				// Same NaN rule as the float overload. An argument equal to maximum throws.
				if (argument >= maximum)
				{
					ThrowLessException(argument, argumentName, maximum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to a minimum value.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			private static void ThrowGreaterOrEqualException<T>([NotNull] T argument, [NotNull] string argumentName, [NotNull] T minimum)
			{
				// As in the other helpers, the message names the argument twice through {0}.
				string message = string.Format(CultureInfo.InvariantCulture, "The specified argument, {0} must be greater than or equal to {2}. The value of {0} was <{1}>.", argumentName, argument, minimum);
				throw new ArgumentOutOfRangeException(argumentName, argument, message);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreaterOrEqual<T>([NotNull] T argument, [NotNull][InvokerParameterName] string argumentName, [NotNull] T minimum)
				where T : IComparable<T>
			{
				// An argument equal to minimum passes. For the generic form, CompareTo places NaN
				// below everything, so a double NaN fails here against any other minimum.
				if (argument.CompareTo(minimum) < 0)
				{
					ThrowGreaterOrEqualException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreaterOrEqual(short argument, [NotNull][InvokerParameterName] string argumentName, short minimum)
			{
				if (argument < minimum)
				{
					ThrowGreaterOrEqualException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreaterOrEqual(int argument, [InvokerParameterName][NotNull] string argumentName, int minimum)
			{
				if (argument < minimum)
				{
					ThrowGreaterOrEqualException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreaterOrEqual(long argument, [NotNull][InvokerParameterName] string argumentName, long minimum)
			{
				if (argument < minimum)
				{
					ThrowGreaterOrEqualException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreaterOrEqual(float argument, [InvokerParameterName][NotNull] string argumentName, float minimum)
			{
				// NaN < minimum is false, so NaN passes; negative infinity fails any finite
				// minimum.
				if (argument < minimum)
				{
					ThrowGreaterOrEqualException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreaterOrEqual(double argument, [InvokerParameterName][NotNull] string argumentName, double minimum)
			{
				// NaN passes this check as well. -0.0 passes against a minimum of 0.0 because the
				// two zeros compare equal.
				if (argument < minimum)
				{
					ThrowGreaterOrEqualException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than a minimum value.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than or equal to <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			private static void ThrowGreaterException<T>([NotNull] T argument, [NotNull] string argumentName, [NotNull] T minimum)
			{
				// The message shows the exclusive minimum; for example, a minimum of 0 produces
				// "must be greater than 0".
				string message = string.Format(CultureInfo.InvariantCulture, "The specified argument, {0} must be greater than {2}. The value of {0} was <{1}>.", argumentName, argument, minimum);
				throw new ArgumentOutOfRangeException(argumentName, argument, message);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than or equal to <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreater<T>([NotNull] T argument, [NotNull][InvokerParameterName] string argumentName, [NotNull] T minimum)
				where T : IComparable<T>
			{
				// Strict: CompareTo returning zero throws, so an argument equal to minimum is
				// rejected.
				if (argument.CompareTo(minimum) <= 0)
				{
					ThrowGreaterException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than or equal to <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			 public static void AssertGreater(short argument, [NotNull][InvokerParameterName] string argumentName, short minimum)
			{
				// An argument equal to minimum throws. A minimum of short.MaxValue rejects every
				// value.
				if (argument <= minimum)
				{
					ThrowGreaterException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than or equal to <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreater(int argument, [NotNull][InvokerParameterName] string argumentName, int minimum)
			{
				if (argument <= minimum)
				{
					ThrowGreaterException(argument, argumentName, minimum);
				}
			}
			/// <summary>
			/// Asserts that a specified argument is greater than a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than or equal to <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreater(long argument, [NotNull][InvokerParameterName] string argumentName, long minimum)
			{
				if (argument <= minimum)
				{
					ThrowGreaterException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than or equal to <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreater(float argument, [NotNull][InvokerParameterName] string argumentName, float minimum)
			{
				// NaN <= minimum is false, so NaN passes this strict lower bound.
				if (argument <= minimum)
				{
					ThrowGreaterException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than a minimum value.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimum">The minimum value for the argument.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is less than or equal to <paramref name="minimum"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGreater(double argument, [InvokerParameterName][NotNull] string argumentName, double minimum)
			{
				// Same NaN rule; -0.0 is rejected against a minimum of 0.0 because the zeros
				// compare equal.
				if (argument <= minimum)
				{
					ThrowGreaterException(argument, argumentName, minimum);
				}
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to zero.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositiveOrZero<T>(T argument, [NotNull][InvokerParameterName] string argumentName)
				where T : IComparable<T>
			{
				// default(T) is the zero of the numeric types, so this accepts zero and rejects
				// negatives. For decimal, -0.0m compares equal to zero and passes.
				AssertGreaterOrEqual(argument, argumentName, default(T));
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositiveOrZero(short argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// The cast keeps the short overload selected. Without it, 0 is an int and the call
				// would bind to a different overload.
				AssertGreaterOrEqual(argument, argumentName, (short)0);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositiveOrZero(int argument, [NotNull][InvokerParameterName] string argumentName)
			{
				AssertGreaterOrEqual(argument, argumentName, 0);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositiveOrZero(long argument, [NotNull][InvokerParameterName] string argumentName)
			{
				AssertGreaterOrEqual(argument, argumentName, 0L);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositiveOrZero(float argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// The float overload is used, so NaN passes here as it does in
				// AssertGreaterOrEqual.
				AssertGreaterOrEqual(argument, argumentName, 0f);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than or equal to zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositiveOrZero(double argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// The double overload is used, so NaN passes and -0.0 passes, since it equals
				// zero.
				AssertGreaterOrEqual(argument, argumentName, 0d);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than zero.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is zero or a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositive<T>(T argument, [NotNull][InvokerParameterName] string argumentName)
				where T : IComparable<T>
			{
				// Zero is rejected here, unlike in AssertPositiveOrZero; default(T) gives zero for
				// numeric types.
				AssertGreater(argument, argumentName, default(T));
			}

			/// <summary>
			/// Asserts that a specified argument is greater than zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is zero or a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositive(short argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// The cast to short keeps the short overload; without it the int overload would be
				// chosen.
				AssertGreater(argument, argumentName, (short)0);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is zero or a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositive(int argument, [NotNull][InvokerParameterName] string argumentName)
			{
				AssertGreater(argument, argumentName, 0);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is zero or a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositive(long argument, [NotNull][InvokerParameterName] string argumentName)
			{
				AssertGreater(argument, argumentName, 0L);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is zero or a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositive(float argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// The float overload is used, so NaN passes, since the comparison against zero is
				// false.
				AssertGreater(argument, argumentName, 0f);
			}

			/// <summary>
			/// Asserts that a specified argument is greater than zero.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// The <paramref name="argument"/> is zero or a negative value.
			/// </exception>
			[DebuggerHidden]
			public static void AssertPositive(double argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// NaN passes here too, while both 0.0 and -0.0 are rejected.
				AssertGreater(argument, argumentName, 0d);
			}

			/// <summary>
			/// Asserts that a specified argument contains the specified value.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="collection">The collection the value of <paramref name="argument"/> must exist in.</param>
			/// <param name="collectionName">The name of the collection.</param>
			/// <exception cref="ArgumentException">
			/// The <paramref name="argument"/> value is not present in collection <paramref name="collection"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertContains<T>([NotNull] T argument, [NotNull][InvokerParameterName] string argumentName, [NotNull] ICollection<T> collection, [NotNull] string collectionName)
			{
				// Membership uses the collection's own Contains. A HashSet or Dictionary key
				// collection applies its own comparer, while a List uses default equality. For
				// strings in a case-insensitive set, "ABC" would count as present when "abc" is
				// stored.
				if (!collection.NotNull("collection").Contains(argument))
				{
					// The message shows the value and collectionName, for example "The specified
					// argument, id, does not exist in knownIds. The value of id was <7>." It is
					// thrown as a plain ArgumentException, so no ParamName is set.
					string message = string.Format(CultureInfo.InvariantCulture, "The specified argument, {0}, does not exist in {2}. The value of {0} was <{1}>.", argumentName, argument, collectionName);
					throw new ArgumentException(message);
				}
			}

			/// <summary>
			/// Asserts that a specified argument not contains the specified value.
			/// </summary>
			/// <typeparam name="T">The type of the argument to check.</typeparam>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="collection">The collection the value of <paramref name="argument"/> must not exist in.</param>
			/// <param name="collectionName">The name of the collection.</param>
			/// <exception cref="ArgumentException">
			/// The <paramref name="argument"/> value is already present in collection <paramref name="collection"/>.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotContains<T>([NotNull] T argument, [NotNull][InvokerParameterName] string argumentName, [NotNull] ICollection<T> collection, [NotNull] string collectionName)
			{
				// Same membership rule as AssertContains but inverted; this is the check to use
				// before adding an item that must stay unique.
				if (collection.NotNull("collection").Contains(argument))
				{
					// Like AssertContains, this sets no ParamName; the name appears only inside
					// the message text.
					string message = string.Format(CultureInfo.InvariantCulture, "The specified argument, {0}, already exists in {2}. The value of {0} was <{1}>.", argumentName, argument, collectionName);
					throw new ArgumentException(message);
				}
			}

			/// <summary>
			/// Asserts that a specified type allows multiple usages on a single target.
			/// </summary>
			/// <typeparam name="T">The type to check.</typeparam>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentException">
			/// The <typeparamref name="T"/> type does not allow multiple usages on a single target.
			/// </exception>
			[DebuggerHidden]
			public static void AssertAllowMultiple<T>([NotNull] string argumentName)
				where T : Attribute
			{
				// The check reads metadata of the type parameter T only. argumentName is used only
				// for the exception.
				if (!AllowsMultiple<T>())
				{
					throw new ArgumentException(argumentName);
				}
			}

			/// <summary>
			/// Asserts that a specified type does not allow multiple usages on a single target.
			/// </summary>
			/// <typeparam name="T">The type to check.</typeparam>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentException">
			/// The <typeparamref name="T"/> type allows multiple usages on a single target.
			/// </exception>
			[DebuggerHidden]
			public static void AssertNotAllowMultiple<T>([NotNull] string argumentName)
				where T : Attribute
			{
				// The message names the type parameter "T" and shows the attribute's short type
				// name, for example "<MyMarkerAttribute>", not the caller's argument value.
				if (AllowsMultiple<T>())
				{
					const string Message = "The specified argument, {0}, allows multiple usages on a single target. The value of {0} was <{1}>.";
					// "T" is a literal placeholder name, not the caller's argument name.
					string message2 = string.Format(CultureInfo.InvariantCulture, Message, "T", typeof(T).Name);
					// Here argumentName is passed as ParamName, separate from the formatted
					// message.
					throw new ArgumentException(message2, argumentName);
				}
			}

			/// <summary>
			/// This answers false both when the attribute's usage declares AllowMultiple = false
			/// and when no AttributeUsageAttribute is found on the type at all.
			/// </summary>
			private static bool AllowsMultiple<T>() where T : Attribute
			{
				Type attributeType = typeof(T);
				// inherit is false here, so only a usage attribute placed directly on typeof(T) is
				// seen. An AttributeUsage declared only on a base attribute class is not found and
				// counts as not allowing multiple.
				AttributeUsageAttribute usageAttribute = GetAttribute<AttributeUsageAttribute>(attributeType, false);
				return usageAttribute != null && usageAttribute.AllowMultiple;
			}

			/// <summary>
			/// Returns null when the provider carries no attribute of type T, so callers must treat
			/// null as "absent".
			/// </summary>
			[CanBeNull]
			private static T GetAttribute<T>([NotNull] ICustomAttributeProvider provider, bool inherit) where T : Attribute
			{
				// GetCustomAttributes returns an object array whose length is zero when nothing
				// matches. The empty case is handled below rather than by catching an exception.
				object[] result = provider.GetCustomAttributes(typeof(T), inherit);
				// Only the first match is returned. The cast is safe because the call above
				// filtered by typeof(T).
				return result.Length > 0 ? (T)result[0] : null;
			}

			/// <summary>
			/// Asserts that a specified argument does not exceed the maximum or minimum length.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimumLength">The minimum number of characters allowed in the argument.</param>
			/// <param name="maximumLength">The maximum number of characters allowed in the argument.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="argument"/> is <c>null</c>.
			/// </exception>
			/// <exception cref="ArgumentOutOfRangeException">
			/// Exceeds the maximum length.
			/// </exception>
			[DebuggerHidden]
			[AssertionMethod, ContractAnnotation("argument:null => halt")]
			public static void AssertStringLength([NotNull][AssertionCondition(AssertionConditionType.IS_NOT_NULL)][ValidatedNotNull] string argument, [NotNull][InvokerParameterName] string argumentName, int minimumLength, int maximumLength)
			{
				// The null check must come before reading Length. Without it, a null argument
				// would fail as a NullReferenceException instead of an ArgumentNullException that
				// carries the argument name.
				AssertNotNull(argument, argumentName);

				// Both bounds are inclusive, so a string of exactly minimumLength or exactly
				// maximumLength characters passes. For example, with bounds 1 and 5, "abcde"
				// passes and "abcdef" throws.
				if (argument.Length < minimumLength || argument.Length > maximumLength)
				{
					// The length is folded into the strings passed to the shared range formatter,
					// so the message reads like "<6 characters: abcdef>" against "<1 characters>"
					// and "<5 characters>". The full argument text is placed in the message, so a
					// very long string gives a very long message.
					ThrowOutOfRangeException(argument.Length + " characters: " + argument, argumentName, minimumLength + " characters", maximumLength + " characters");
				}
			}

			/// <summary>
			/// Asserts that a specified argument does not exceed the minimum length.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="minimumLength">The minimum number of characters allowed in the argument.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="argument"/> is <c>null</c>.
			/// </exception>
			/// <exception cref="ArgumentOutOfRangeException">
			/// Is shorter than the minimum length.
			/// </exception>
			[DebuggerHidden]
			public static void AssertStringLengthMinimum([NotNull] string argument, [NotNull][InvokerParameterName] string argumentName, int minimumLength)
			{
				// int.MaxValue as the upper bound means only the minimum can ever fail, because a
				// string's Length never exceeds int.MaxValue.
				AssertStringLength(argument, argumentName, minimumLength, int.MaxValue);
			}

			/// <summary>
			/// Asserts that a specified argument does not exceed the maximum length.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <param name="maximumLength">The maximum number of characters allowed in the argument.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="argument"/> is <c>null</c>.
			/// </exception>
			/// <exception cref="ArgumentOutOfRangeException">
			/// Exceeds the maximum length.
			/// </exception>
			[DebuggerHidden]
			public static void AssertStringLengthMaximum([NotNull] string argument, [NotNull][InvokerParameterName] string argumentName, int maximumLength)
			{
				// A minimum of zero never fails, because Length is never negative. Only the
				// maximum and the null check remain in effect.
				AssertStringLength(argument, argumentName, 0, maximumLength);
			}

			/// <summary>
			/// Asserts the specified argument achieves the minimum string length.
			/// </summary>
			/// <param name="argument">The string to test.</param>
			/// <param name="argumentName">The name of the argument.</param>
			[DebuggerHidden]
			public static void AssertStringContainsText([NotNull] string argument, [NotNull][InvokerParameterName] string argumentName)
			{
				// A minimum of one rejects both null and the empty string. Whitespace-only strings
				// such as " " still pass, because only the length is measured.
				AssertStringLength(argument, argumentName, 1, int.MaxValue);
			}

			/// <summary>
			/// Asserts a Guid is not empty.
			/// </summary>
			/// <param name="argument">The value of the argument to check.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentException">
			/// <paramref name="argument"/> is an empty Guid.
			/// </exception>
			[DebuggerHidden]
			public static void AssertGuidNotEmpty(Guid argument, [InvokerParameterName][NotNull] string argumentName)
			{
				argument.NotEmpty(argumentName);

				// Guid.Empty, the all-zero value, is the only value rejected.
				if (argument.Equals(Guid.Empty))
				{
					string message = string.Format(CultureInfo.InvariantCulture, AssertNotEmptyMessage, argumentName);
					throw new ArgumentException(message);
				}
			}

			/// <summary>
			/// Asserts an Enum is a member of the specific Enumeration.
			/// </summary>
			/// <typeparam name="TEnumType">The type of the Enumeration.</typeparam>
			/// <param name="argument">The value of the Enumeration.</param>
			/// <param name="argumentName">The name of the argument to check.</param>
			/// <exception cref="ArgumentOutOfRangeException">
			/// <paramref name="argument"/> is not a member of the Enumeration.
			/// </exception>
			[DebuggerHidden]
			public static void AssertMember<TEnumType>(TEnumType argument, [InvokerParameterName][NotNull] string argumentName)
				where TEnumType : struct
			{
				// Enum.IsDefined matches only values declared in the enum. A combination of flags
				// that has no named member of its own, or any integer cast to the enum type, fails
				// this check. The boxed argument must be of TEnumType itself; the struct
				// constraint lets other value types compile, but IsDefined rejects those at run
				// time with an exception of its own.
				if (!Enum.IsDefined(typeof(TEnumType), argument))
				{
					const string Message = "The specified argument, {0}, was was passed as {1}, but that is not a member of the {2} enumeration type";
					// typeof(TEnumType) is formatted as the type's full name, including its
					// namespace.
					string message = string.Format(CultureInfo.InvariantCulture, Message, argumentName, argument, typeof(TEnumType));
					// Only the message string is passed, so ActualValue is not set.
					throw new ArgumentOutOfRangeException(message);
				}
			}

			[DebuggerHidden]
			public static void AssertFileExists([NotNull] string argument, [InvokerParameterName][NotNull] string argumentName)
			{
				// This runs before FileInfo is built because the FileInfo constructor throws on a
				// null or empty path. Checking first makes those cases report the caller's
				// argument name with the helper's own message.
				AssertNotEmpty(argument, argumentName);
				var fileInfo = new FileInfo(argument);
				// FileInfo.Exists is false for a path that names a directory, and also when the
				// file cannot be reached because of permissions. Those cases therefore throw here
				// as "can't find file" rather than as an access error.
				if (!fileInfo.Exists)
				{
					// The path text goes into the message and argumentName goes into ParamName.
					throw new ArgumentException("Can't find file " + argument, argumentName);
				}
			}
		}

}
