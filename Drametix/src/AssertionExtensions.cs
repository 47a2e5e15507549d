using System;
using System.Data;
using System.Diagnostics;
using JetBrains.Annotations;
using Microsoft.Annotations;

namespace Drametix
{
    /// <summary>
    /// Guard helpers that return their argument so a check can sit inline in an expression; every
    /// failure throws ConstraintException rather than an argument exception.
    /// </summary>
    public static class AssertionExtensions
    {
        /// <summary>
        /// Asserts that the specified value is not null.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value.</param>
        /// <returns>The not null value.</returns>
        /// <exception cref="ConstraintException"><paramref name="value"/> is unexpectedly null.</exception>
        [AssertionMethod, ContractAnnotation("value:null => halt; => notnull"), DebuggerHidden, NotNull]
        public static T NotNull<T>([CanBeNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL), ValidatedNotNull] this T value)
            where T : class
        {
            // Reference check only, since T is constrained to class; a class that overloads == is
            // still compared as a reference here.
            if (value == null)
            {
                throw new ConstraintException("Specified value is unexpectedly null");
            }
            return value;
        }

        /// <summary>
        /// Asserts that the specified value is not zero.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The value</returns>
        /// <exception cref="ConstraintException"><paramref name="value"/> is unexpectedly Zero.</exception>
        [DebuggerHidden, AssertionMethod]
        public static IntPtr NotNull(this IntPtr value)
        {
            // IntPtr has no null, so IntPtr.Zero is treated as the missing handle or pointer.
            if (value == IntPtr.Zero)
            {
                throw new ConstraintException("Specified value is unexpectedly Zero");
            }
            return value;
        }

        /// <summary>
        /// Asserts that the specified value is not empty.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The not empty value.</returns>
        /// <exception cref="ConstraintException"><paramref name="value"/> is unexpectedly empty.</exception>
        [DebuggerHidden, AssertionMethod, NotNull, ContractAnnotation("value:null => halt; => notnull")]
        public static string NotEmpty(
            [CanBeNull, ValidatedNotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] this string value)
        {
            // Null and "" both fail with the same "Empty" message, so a caller cannot tell which
            // one it was from the message alone.
            if (String.IsNullOrEmpty(value))
            {
                throw new ConstraintException("Specified value is unexpectedly Empty");
            }
            return value;
        }

        /// <summary>
        /// Asserts that the specified value is not empty.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The not empty value.</returns>
        /// <exception cref="ConstraintException"><paramref name="value"/> is unexpectedly empty.</exception>
        [DebuggerHidden, AssertionMethod]
        public static Guid NotEmpty(this Guid value)
        {
            // Only the all-zero Guid is rejected; any other value passes unchanged.
            if (value.Equals(Guid.Empty))
            {
                throw new ConstraintException("Specified value is unexpectedly Empty");
            }
            return value;
        }
    }
}
