using System;
using JetBrains.Annotations;

namespace Drametix.Collections
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Gets the element and creates it if it is not available.
        /// </summary>
        [NotNull]
        public static T GetOrCreate<T>([NotNull] this T[] array, int index)
            where T : class, new()
        {
            ArgumentHelper.AssertNotNull(array, "array");
            // The index is not checked here, so an out-of-range index throws from the array access
            // itself.
            var res = array[index];
            if (res == null)
            {
                // A missing slot is filled in place, so later calls with the same index return the
                // same instance.
                res = CachingActivator.CreateInstance<T>();
                array[index] = res;
            }
            return res;
        }

        /// <summary>
        /// Provides an object equality comparison for an ordered sequence.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="first">The first sequence.</param>
        /// <param name="second">The second sequence.</param>
        /// <returns>false if the objects are different</returns>
        public static bool SequenceEquals<T>([CanBeNull] this T[] first, [CanBeNull] T[] second)
            where T : IEquatable<T>
        {
            // Two null arrays count as equal, but a single null against an array does not.
            if (ReferenceEquals(first, second))
                return true;
            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
                return false;

            if (first.Length != second.Length)
                return false;

            for (var index = 0; index < first.Length; index++)
            {
                // Elements are compared through IEquatable; a null element in the first array
                // throws rather than comparing.
                if (!first[index].Equals(second[index]))
                    return false;
            }

            return true;
        }
    }
}
