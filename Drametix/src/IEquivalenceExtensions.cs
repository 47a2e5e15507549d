namespace Drametix
{
    #region using ...

    using JetBrains.Annotations;

    #endregion // using ...

    #region class IEquivalenceExtensions

    /// <summary>
    /// Defines some built-in functionality extension to the <see cref="IEquivalence{T}"/> interface.
    /// </summary>
    public static class IEquivalenceExtensions
    {
        /// <summary>
        /// Defines the default equivalence epsilon (1e-10).
        /// </summary>
        public static readonly double EquivalenceEpsilon = 1e-10;

        /// <summary>
        /// Determines whether the specified other object instance is equivalent using <see cref="EquivalenceEpsilon"/> as
        /// the epsilon by which to determine whether two values are equivalent.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="other">The other.</param>
        public static bool IsEquivalent<T>([CanBeNull] this IEquivalence<T> source, [CanBeNull] T other)
        {
            // Being an extension method, this accepts a null source. Two nulls are equivalent, and
            // exactly one null is not.
            if (ReferenceEquals(source, other))
            {
                return true;
            }

            if (ReferenceEquals(source, null) || ReferenceEquals(other, null))
            {
                return false;
            }

            // This forwards with the default epsilon of 1e-10, the same value as the literals in
            // EqualsHelper.
            return source.IsEquivalent(EquivalenceEpsilon, other);
        }
    }

    #endregion // class IEquivalenceExtensions
}
