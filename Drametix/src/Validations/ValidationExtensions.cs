/*
 * Throws InvalidOperationException when a value equals, or fails to equal, an expected value. The
 * comparison uses static object.Equals, so null on either side is compared without throwing. The
 * message, or the delegate that builds it, goes through ArgumentExtensions only when the check
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Drametix.Validations
{
    public static class ValidationExtensions
    {
        public static void MustBe<T>(
            [CanBeNull] this T actual,
            [CanBeNull] T expected,
            [NotNull] String message)
        {
            // The message is checked only on the failure path, so a null or empty message passes
            // unnoticed while the values match.
            if (!Equals(actual, expected))
            {
                throw new InvalidOperationException(ArgumentExtensions.NotEmpty(message, "message"));
            }
        }

        public static void MustNotBe<T>(
            [CanBeNull] this T actual,
            [CanBeNull] T expected,
            [NotNull] String message)
        {
            if (Equals(actual, expected))
            {
                throw new InvalidOperationException(ArgumentExtensions.NotEmpty(message, "message"));
            }
        }

        public static void MustNotBe<T>(
            [CanBeNull] this T actual,
            [CanBeNull] T expected,
            [NotNull] Func<String> getMessage)
        {
            if (Equals(actual, expected))
            {
                // The message delegate is invoked only when the check fails, so costly text is
                // built only when it is needed.
                throw new InvalidOperationException(ArgumentExtensions.NotNull(getMessage, "getMessage").Invoke());
            }
        }

        public static void MustNotEqual<T>(
            [CanBeNull] this T actual,
            [CanBeNull] T expected,
            [NotNull] String message)
        {
            // Same rule as the string overload of MustNotBe.
            if (Equals(actual, expected))
            {
                throw new InvalidOperationException(ArgumentExtensions.NotEmpty(message, "message"));
            }
        }

        public static void MustBeEmpty<T>([NotNull] this IEnumerable<T> actual, [NotNull] String message)
        {
            // Any stops at the first element, so a long sequence is not enumerated in full; a
            // non-empty sequence then fails MustBe(false) and throws with the message.
            Boolean isNonEmpty = ArgumentExtensions.NotNull(actual, "actual").Any();
            // Unlike the other methods, this one checks the message before comparing, so a bad
            // message is caught even when the sequence is empty.
            isNonEmpty.MustBe(false, ArgumentExtensions.NotNull(message, "message"));
        }
    }
}
