namespace Drametix
{
    #region using ...

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using JetBrains.Annotations;

    #endregion // using ...

    #region class EqualsExcludeAttribute

    /// <summary>
    /// Any property where this attribute is applied won't be used as a criteria in mathematical/object equality comparisons.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EqualsExcludeAttribute : Attribute
    {
    }

    #endregion // EqualsExcludeAttribute class

    #region class EqualsHelper

    /// <summary>
    /// Provides specific equals methods and templates for standard value-checking functionality (mostly comparing
    /// fields in an object).
    /// </summary>
    /// <remarks>
    /// An example is the <see cref="ListEquals{T}(System.Collections.Generic.IList{T},System.Collections.Generic.IList{T})" />.
    /// </remarks>
    public static class EqualsHelper
    {
        #region IsEquivalent() methods

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent real numbers,
        /// for a given range of tolerable differences (<paramref name="epsilon"/>).
        /// </summary>
        /// <remarks>
        /// This method attempts to address commonly occurring level of detail/floating point accuracy problems.
        /// Floating point operations entail slight errors in the result: two values are deemed equivalent if their
        /// absolute difference is less than <paramref name="epsilon"/>.
        /// </remarks>
        public static bool IsEquivalent(double leftHandSide, double rightHandSide, double epsilon)
        {
            // The tolerance is absolute and the test is strict less-than. With epsilon 1e-10, 1.0
            // and 1.00000000005 are equivalent but 1.0 and 1.0000000002 are not. An epsilon of 0
            // makes nothing equivalent, not even equal values. NaN is never equivalent to
            // anything. Equal infinities give NaN on subtraction, so they are not equivalent
            // either. Near 1e6 the spacing between doubles is already above 1e-10, so there only
            // identical values pass.
            return Math.Abs(leftHandSide - rightHandSide) < epsilon;
        }

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent real numbers,
        /// for the default range of tolerable differences.
        /// </summary>
        /// <remarks>
        /// Uses an epsilon-value of 1e-10.
        /// </remarks>
        public static bool IsEquivalent(double leftHandSide, double rightHandSide)
        {
            // This 1e-10 is a separate literal from IEquivalenceExtensions.EquivalenceEpsilon and
            // from the list overloads below. Change them together.
            return IsEquivalent(leftHandSide, rightHandSide, 1e-10);
        }

        #endregion // IsEquivalent() methods

        #region Equals() methods

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent, using
        /// their methods defined in their respective implementations of <see cref="IEquatable{T}"/>.
        /// </summary>
        public static bool Equals<TLeft, TRight>(TLeft leftHandSide, TRight rightHandSide)
            where TLeft : IEquatable<TRight>
        {
            // For a value-type TLeft, ReferenceEquals boxes each argument separately and never
            // sees the same reference. Value types therefore always reach Equals below. Two null
            // references count as equal.
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                return true;
            }

            // actually this is not necessary, since they x.Equals(c) yields false since c (or x) is 'null'...
            if (ReferenceEquals(leftHandSide, null)
                || ReferenceEquals(rightHandSide, null))
            {
                // From here on, leftHandSide is non-null, so the Equals call below has a receiver.
                return false;
            }

            // ... for all non-primitives, like string, etc.
            return (leftHandSide.Equals(rightHandSide));
        }

        #endregion // Equals() methods

        #region ValueEquals() methods

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent, using
        /// their methods defined in their respective implementations of <see cref="IValueEquals{T}"/>.
        /// </summary>
        public static bool ValueEquals<TLeft, TRight>(TLeft leftHandSide, TRight rightHandSide)
            where TLeft : IValueEquals<TRight>
        {
            // This follows the same order as Equals above: same reference, then a null on either
            // side, then ValueEquals on the left operand.
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                return true;
            }

            // actually this is not necessary, since they x.Equals(c) yields false since c (or x) is 'null'...
            if (ReferenceEquals(leftHandSide, null)
                || ReferenceEquals(rightHandSide, null))
            {
                return false;
            }

            // ... for all non-primitives, like string, etc.
            return (leftHandSide.ValueEquals(rightHandSide));
        }

        #endregion // ValueEquals() methods

        #region List<T>-methods

        #region ListEqualsBasic() methods

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent inside, using
        /// <see cref="Object.Equals(object, object)"/> on each element in the lists that are compared.
        /// </summary>
        /// <remarks>
        /// Use this method to compare lists in a simple manner, without target type-checking.
        /// </remarks>
        public static bool ListEqualsBasic<T>([CanBeNull] IList<T> leftHandSide, [CanBeNull] IList<T> rightHandSide)
        {
            // Actually, we cannot put 'this.Count == other.Count' in the outer if-statement, because
            // then a null reference exception might occur (NREX), and with the comparison, that exception would
            // be caught, and return 'true', which is wrong.
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                // The same reference, including two null lists, is equal without reading any
                // items.
                return true;
            }

            if (ReferenceEquals(leftHandSide, null) || ReferenceEquals(rightHandSide, null))
            {
                return false;
            }
            // Counts now match, so the loop runs exactly Count times. Two empty lists are equal.
            if (leftHandSide.Count != rightHandSide.Count)
            {
                return false;
            }

            for (int index = 0; index < leftHandSide.Count && index < rightHandSide.Count; ++index)
            {
                T left = leftHandSide[index];
                T right = rightHandSide[index];
                // Object.Equals treats two null elements as equal and one null as unequal.
                // Otherwise it calls the left element's Equals(object), boxing value types.
                if (!object.Equals(left, right))
                {
                    return false;
                }
            }

            return true;            
        }

        #endregion // ListEqualsBasic() methods

        #region ListEquals() methods

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent inside, using
        /// their methods defined in their respective implementations of <see cref="IEquatable{T}"/>, on each element in the lists
        /// that are compared.
        /// </summary>
        /// <remarks>
        /// Use this method to compare lists in a simple manner, without target type-checking.
        /// </remarks>
        public static bool ListEquals<T>([CanBeNull] IList<T> leftHandSide, [CanBeNull] IList<T> rightHandSide)
            where T : IEquatable<T>
        {
            // Actually, we cannot put 'this.Count == other.Count' in the outer if-statement, because
            // then a null reference exception might occur (NREX), and with the comparison, that exception would
            // be caught, and return 'true', which is wrong.
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                return true;
            }

            if (ReferenceEquals(leftHandSide, null) || ReferenceEquals(rightHandSide, null))
            {
                return false;
            }

            // Now continue checking...
            if (leftHandSide.Count != rightHandSide.Count)
            {
                return false;
            }

            for (int index = 0; index < leftHandSide.Count && index < rightHandSide.Count; ++index)
            {
                T left = leftHandSide[index];
                T right = rightHandSide[index];
                // Inside this class, Equals(left, right) binds to the generic helper above rather
                // than Object.Equals. Comparison goes through IEquatable<T>, and null elements are
                // handled by the helper's null checks.
                if (!Equals(left, right))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent inside, using
        /// their methods defined in their respective implementations of <see cref="IEquatable{T}"/>, on each element in the lists
        /// that are compared.
        /// </summary>
        /// <remarks>
        /// Use this method to compare lists in a thread-safe manner, without target type-checking.
        /// </remarks>
        /// <remarks>
        /// This method simply uses <see cref="ListEquals{T}(System.Collections.Generic.IList{T},System.Collections.Generic.IList{T})"/>, but then
        /// locks the two supplied <paramref name="leftLock"/> and <paramref name="rightLock"/> -collections.
        /// </remarks>
        public static bool ListEqualsWithLock<T>(
            [CanBeNull] IList<T> leftHandSide, [NotNull] object leftLock,
            [CanBeNull] IList<T> rightHandSide, [NotNull] object rightLock)
            where T : IEquatable<T>
        {
            // Both lock objects are checked before any lock is taken.
            ArgumentHelper.AssertNotNull(leftLock, "leftLock");
            ArgumentHelper.AssertNotNull(rightLock, "rightLock");

            try
            {
                // The locks are always taken left first, then right. Callers that compare the same
                // pair from several threads should pass them in one consistent order. Monitor is
                // reentrant, so passing one object for both locks takes and releases it twice.
                System.Threading.Monitor.Enter(leftLock);
                System.Threading.Monitor.Enter(rightLock);

                return ListEquals(leftHandSide, rightHandSide);
            }
            finally
            {
                System.Threading.Monitor.Exit(leftLock);
                System.Threading.Monitor.Exit(rightLock);
            }
        }

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent inside, comparing
        /// each element in the lists within the given tolerance.
        /// </summary>
        /// <remarks>
        /// Use this method to compare real-valued lists (within a certain epsilon range), without target type-checking.
        /// </remarks>
        /// <remarks>
        /// This method simply uses <see cref="IsEquivalent(double, double, double)"/>, and applies it to each of elements
        /// within both lists for the given <paramref name="epsilon"/> value.
        /// </remarks>
        public static bool ListEquivalent([CanBeNull] IList<double> leftHandSide, [CanBeNull] IList<double> rightHandSide, double epsilon)
        {
            // Actually, we cannot put 'this.Count == other.Count' in the outer if-statement, because
            // then a null reference exception might occur (NREX), and with the comparison, that exception would
            // be caught, and return 'true', which is wrong.
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                // A list holding NaN equals itself through this reference check, yet it is not
                // equivalent to a copy of itself.
                return true;
            }

            if (ReferenceEquals(leftHandSide, null) || ReferenceEquals(rightHandSide, null))
            {
                return false;
            }

            // Now continue checking...
            if (leftHandSide.Count != rightHandSide.Count)
            {
                return false;
            }

            for (int index = 0; index < leftHandSide.Count && index < rightHandSide.Count; ++index)
            {
                double left = leftHandSide[index];
                double right = rightHandSide[index];
                // Each element pair uses the same strict, absolute test as IsEquivalent. For
                // example, {1.0, 2.0} against {1.0, 2.00000000005} at 1e-10 is true.
                if (!IsEquivalent(left, right, epsilon))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent inside, comparing
        /// each element in the lists within the default tolerance.
        /// </summary>
        /// <remarks>
        /// Use this method to compare real-valued lists, without target type-checking.
        /// </remarks>
        /// <remarks>
        /// This method simply uses <see cref="ListEquivalent(System.Collections.Generic.IList{double},System.Collections.Generic.IList{double},double)"/>, for the default value.
        /// </remarks>
        public static bool ListEquivalent([CanBeNull] IList<double> leftHandSide, [CanBeNull] IList<double> rightHandSide)
        {
            return ListEquivalent(leftHandSide, rightHandSide, 1e-10);
        }

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent inside, using
        /// their methods defined in their respective implementations of <see cref="IEquivalence{T}"/>, on each element in the lists
        /// that are compared.
        /// </summary>
        /// <remarks>
        /// Use this method to compare real (domain) lists (within a certain epsilon range), without target type-checking.
        /// </remarks>
        /// <remarks>
        /// This method simply uses <see cref="IEquivalence{T}.IsEquivalent(double, T)"/>, and applies it to each of elements
        /// within both lists for the given <paramref name="epsilon"/> value.
        /// </remarks>
        public static bool ListEquivalent<T>([CanBeNull] IList<T> leftHandSide, [CanBeNull] IList<T> rightHandSide, double epsilon)
            where T : IEquivalence<T>
        {
            // Actually, we cannot put 'this.Count == other.Count' in the outer if-statement, because
            // then a null reference exception might occur (NREX), and with the comparison, that exception would
            // be caught, and return 'true', which is wrong.
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                return true;
            }

            if (ReferenceEquals(leftHandSide, null) || ReferenceEquals(rightHandSide, null))
            {
                return false;
            }

            // Now continue checking...
            if (leftHandSide.Count != rightHandSide.Count)
            {
                return false;
            }

            for (int index = 0; index < leftHandSide.Count && index < rightHandSide.Count; ++index)
            {
                T left = leftHandSide[index];
                T right = rightHandSide[index];
                // Equivalence is asked of the left element with epsilon first, so left elements
                // must be non-null.
                if (!left.IsEquivalent(epsilon, right))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equivalent inside, using
        /// their methods defined in their respective implementations of <see cref="IEquivalence{T}"/>, on each element in the lists
        /// that are compared.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Use this method to compare real (domain) lists, without target type-checking.
        /// </para>
        /// <para>
        /// This method simply uses <see cref="IEquivalence{T}.IsEquivalent(double, T)"/>, and applies it to each of elements
        /// within both lists for the given default (1e-10) value.
        /// </para>
        /// </remarks>
        public static bool ListEquivalent<T>([CanBeNull] IList<T> leftHandSide, [CanBeNull] IList<T> rightHandSide)
            where T : IEquivalence<T>
        {
            // The lists are IList<T>, so this resolves to the generic three-argument overload, not
            // the double one.
            return ListEquivalent(leftHandSide, rightHandSide, 1e-10);
        }
        #endregion // ListEquals() methods

        #endregion // List<T>-methods

        #region EnumeratorEquals() methods

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> have the
        /// same contents when enumerated.
        /// </summary>
        /// <remarks>
        /// This function is intended to quickly compare two enumerators. The reason for this is because it is not always
        /// straightforward to convert an enumeration to a list-like container. It is much quicker and more straightforward
        /// to use this method instead, in order to check whether two enumerations are equal.
        /// </remarks>
        /// <returns><c>true</c> if the two enumerators are empty, or if all items are equal as yielded by the enumerator.</returns>
        public static bool EnumeratorEquals<T>([CanBeNull] IEnumerable<T> leftHandSide, [CanBeNull] IEnumerable<T> rightHandSide)
            where T : IEquatable<T>
        {
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                return true;
            }
            if (ReferenceEquals(leftHandSide, null) || ReferenceEquals(rightHandSide, null))
            {
                return false;
            }

            // Both sequences advance in lockstep, so neither length is needed up front. For
            // example, {1,2} against {1,2,3} fails at the third step, where only the right side
            // has an item. Two empty sequences are equal.
            IEnumerator<T> leftEnumerator = leftHandSide.GetEnumerator();
            IEnumerator<T> rightEnumerator = rightHandSide.GetEnumerator();
            bool completed = false;

            while (!completed)
            {
                bool leftHasItem = leftEnumerator.MoveNext();
                bool rightHasItem = rightEnumerator.MoveNext();

                if (leftHasItem != rightHasItem)
                {
                    return false;
                }

                if (!leftHasItem)
                {
                    // both enumerators are done.
                    completed = true;
                }
                else if (!Equals(leftEnumerator.Current, rightEnumerator.Current))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion // EnumeratorEquals() methods

        #region DictionaryEquals() methods

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equal
        /// in key/value pairs.
        /// </summary>
        /// <remarks>
        /// Values must be strongly typed, keys are allowed to have any type. For keys, the default is to search
        /// for equality in key-pairs, before looking for the actual key (keys must have a custom implementation of
        /// the <see cref="IEquatable{T}" />, or have overridden the default .NET Equals - method.
        /// </remarks>
        public static bool DictionaryEquals<TKey,TValue>([CanBeNull] this IDictionary<TKey, TValue> leftHandSide, [CanBeNull] IDictionary<TKey, TValue> rightHandSide)
            where TValue : IEquatable<TValue>
        {
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                return true;
            }
            if (ReferenceEquals(leftHandSide, null) || ReferenceEquals(rightHandSide, null))
            {
                return false;
            }

            // After this count check, finding every left key in the right dictionary is enough to
            // prove the key sets are identical. Counts of 2 and 3, for example, are rejected
            // before any lookup.
            if (leftHandSide.Count != rightHandSide.Count)
            {
                return false;
            }

            // for each (key,value) pair in this instance's dictionary, verify whether
            // it's valid to assume that the other dictionary contains the same value.
            IEnumerator<KeyValuePair<TKey, TValue>> leftEnumerator = leftHandSide.GetEnumerator();
            IEnumerator<KeyValuePair<TKey, TValue>> rightEnumerator = rightHandSide.GetEnumerator();
            // The right enumerator is only used for its keys. Values are looked up by leftKey, so
            // the two dictionaries may enumerate in different orders. With equal counts, both
            // enumerators end together.
            while (leftEnumerator.MoveNext() && rightEnumerator.MoveNext())
            {
                // technically speaking not necessary, but the code is more readable and understandable if
                // we use the contained key for comparison instead of using the iterator directly. Should
                // not impact performance or memory (copies a pointer, and this stuff is inlined by the CLR).
                TKey leftKey = leftEnumerator.Current.Key;
                TKey rightKey = rightEnumerator.Current.Key;

                // Check key-pairs. Even though this seems redudant (or just plainly wrong), this is quite OK.
                // Indeed, if we compare for each key whether the values are identical, we can skip this check,
                // however! O(1) for-dictionaries is always done in better time than O(n) for-lists, by definition.
                // (Besides, the keypair equality is a fast and safe way to verify 'normal' dictionary lookups too).
                if (!leftHandSide.ContainsKey(rightKey) || !rightHandSide.ContainsKey(leftKey))
                {
                    return false;
                }

                // ok, now verify the value of each key, for this instance in the 'other' instance.
                if (!Equals(leftHandSide[leftKey], rightHandSide[leftKey]))
                {
                    return false;
                }

                // are there any keys present in the other dictionary, but not in this one?
                // this is also implicitly checked by the count comparison at the beginning of this method.
            }

            return true;
        }

        /// <summary>
        /// Determines whether <paramref name="leftHandSide"/> and <paramref name="rightHandSide"/> are equal
        /// in key/value pairs in a <see langword="lock"/> -safe way.
        /// </summary>
        /// <remarks>
        /// This method simply calls <see cref="DictionaryEquals{TKey,TValue}"/>, but only after acquiring the <see cref="IDictionary{TKey,TValue}"/>
        /// in a monitor/lock -safe manner. The supplied lock objects may not be null.
        /// </remarks>
        public static bool DictionaryEqualsWithLock<TKey,TValue>([CanBeNull] this IDictionary<TKey, TValue> leftHandSide, [NotNull] object leftLock, [CanBeNull] IDictionary<TKey, TValue> rightHandSide, [NotNull] object rightLock)
            where TValue : IEquatable<TValue>
        {
            ArgumentHelper.AssertNotNull(leftLock, "leftLock");
            ArgumentHelper.AssertNotNull(rightLock, "rightLock");

            try
            {
                // The same ordering rule as ListEqualsWithLock applies: left first, then right,
                // and one object passed for both is taken twice.
                Monitor.Enter(leftLock);
                Monitor.Enter(rightLock);

                return DictionaryEquals(leftHandSide, rightHandSide);
            }
            finally
            {
                Monitor.Exit(leftLock);
                Monitor.Exit(rightLock);
            }
        }

        #endregion // DictionaryEquals() methods
    }

    #endregion // class EqualsHelper
}
