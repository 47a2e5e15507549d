using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;

namespace Drametix.Collections
{
    /// <summary>
    /// IEnumerable extensions.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Evaluates an <see cref="IEnumerable{T}" /> and returns another <see cref="IEnumerable{T}" /> containing the evaluated data.
        /// </summary>
        /// <typeparam name="T">Collection type</typeparam>
        /// <param name="source">i.e. <code>IEnumerable&lt;Int&gt;</code></param>
        /// <returns>Immediately evaluated <see cref="IEnumerable{T}" /></returns>
        [NotNull]
        public static IEnumerable<T> Evaluate<T>([NotNull] this IEnumerable<T> source)
        {
            // ToArray takes a snapshot, so later changes to the source are not seen, and deferred
            // queries run once here.
            return source.NotNull("source").ToArray();
        }

        [NotNull]
        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>([NotNull]this IEnumerable<T> source)
        {
            // The collection wraps a copied array, so later changes to the source do not show
            // through it.
            return new ReadOnlyCollection<T>(source.ToArray());
        }

        /// <summary>
        /// Invokes each <see cref="Action" /> against the current <see cref="IEnumerable{Action}" />
        /// </summary>
        /// <param name="actions">Collection of actions</param>
        public static void Invoke([InstantHandle, NotNull] this IEnumerable<Action> actions)
        {
            foreach (var action in actions.NotNull("actions"))
            {
                // An exception from one action stops the loop, so the remaining actions are not
                // run.
                action();
            }
        }

        /// <summary>
        /// Invokes <see cref="Func{TReturn}" /> until it returns true
        /// </summary>
        /// <returns>True if any of the actions returned true, false otherwise.</returns>
        public static bool InvokeUntilSuccessful(
            [NotNull, InstantHandle] this IEnumerable<Func<bool>> actions)
        {
            // Any stops at the first function returning true, so later functions are not invoked.
            // An empty sequence returns false.
            return actions.NotNull("actions").Any(action => action());
        }

        /// <summary>
        /// Perform an <see cref="Action{T}" /> against each item of the <see cref="IEnumerable{T}" />.
        /// Any Exceptions thrown will be wrapped in a <see cref="List{Exception}" /> and returned in the function result.
        /// Enumerable items for which Exceptions were thrown are not removed from the source collection.
        /// </summary>
        /// <typeparam name="T">Collection type</typeparam>
        /// <param name="enumerable">i.e. <code>IEnumerable&lt;Int&gt;</code></param>
        /// <param name="action">Action to perform against each value in the <see cref="IEnumerable{T}" />. i.e. <code>i =&gt; {...}</code></param>
        /// <returns>The array of <see cref="Exception" />s thrown by each <see cref="Action{T}" />. Returns null if there are no Exceptions thrown.</returns>
        [CanBeNull]
        public static ImmutableList<Exception> ForEachTryCatch<T>([NotNull] this IEnumerable<T> enumerable,
            [InstantHandle, NotNull] Action<T> action)
        {
            action.AssertNotNull("action");
            // The list is created only on the first failure, so a run with no exceptions allocates
            // nothing and returns null rather than an empty list.
            List<Exception> failures = null;
            foreach (var item in enumerable.NotNull("enumerable"))
            {
                // Every item is still processed after a failure, and exceptions are collected in
                // item order.
                try
                {
                    action(item);
                }
                catch (Exception exception)
                {
                    if (failures == null)
                    {
                        failures = new List<Exception>();
                    }
                    failures.Add(exception);
                }
            }
            // Callers must test for null, not for an empty list.
            return failures == null ? null : new ImmutableList<Exception>(failures);
        }

        /// <summary>
        /// Perform an <see cref="Action{T}" /> against each item of the <see cref="IEnumerable{T}" />.
        /// Any Exceptions thrown will be wrapped in an <see cref="InvalidOperationException" />.
        /// Enumerable items for which Exceptions were thrown are not removed from the source collection.
        /// </summary>
        /// <typeparam name="T">Collection type</typeparam>
        /// <param name="enumerable">i.e. <code>IEnumerable&lt;Int&gt;</code></param>
        /// <param name="action">Action to perform against each value in the <see cref="IEnumerable{T}" />. i.e. <code>i =&gt; {...}</code></param>
        public static void ForEachTryCatchThrow<T>([NotNull] this IEnumerable<T> enumerable,
            [InstantHandle, NotNull] Action<T> action)
        {
            action.AssertNotNull("action");
            // All items are processed before anything is thrown, so the action's side effects on
            // later items still happen.
            var failures = enumerable.ForEachTryCatch(action);
            // Only the first collected exception becomes the inner exception. Any later failures
            // are not carried.
            if (failures != null && failures.Count > 0)
            {
                throw new InvalidOperationException("Failed to process ForEachTryCatch call", failures[0]);
            }
        }

        /// <summary>
        /// Concatenates an enumerable sequence with a single value.
        /// </summary>
        /// <typeparam name="TSource">The collection type</typeparam>
        /// <param name="first">The first sequence</param>
        /// <param name="second">The value to concatenate</param>
        /// <returns>An <see cref="IEnumerable{T}"/> containing the concatenation of both sequences</returns>
        [NotNull]
        public static IEnumerable<TSource> Concat<TSource>([NotNull] this IEnumerable<TSource> first,
            TSource second)
        {
            // Duplicates are kept, and second is appended even when null.
            return first.NotNull("first").Concat(new[] {second});
        }

        /// <summary>
        /// Produces the set union of two sequences by using the default equality comparer.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of the input sequences.</typeparam>
        /// <param name="first">An enumerable whose distinct elements form the first set for the union.</param>
        /// <param name="second">An enumerable whose distinct elements form the second set for the union.</param>
        /// <returns>
        /// A new enumerable sequence that contains the elements that form the set union of two sequences.
        /// </returns>
        [NotNull]
        public static IEnumerable<TSource> Union<TSource>([NotNull] this IEnumerable<TSource> first,
            TSource second)
        {
            // Unlike the Concat overload, this drops duplicates both within first and against
            // second, keeping first-seen order.
            return first.NotNull("first").Union(new[] {second});
        }

        /// <summary>
        /// Determine if all elements in a sequence are true, equivalent to Aggregate(true, and)
        /// </summary>
        /// <param name="source">The sequence of boolean values.</param>
        /// <returns>True if all elements of a sequence are true, false otherwise</returns>
        public static bool AllTrue([NotNull] this IEnumerable<bool> source)
        {
            // An empty sequence returns true. Evaluation stops at the first false.
            return source.NotNull("source").All(x => x);
        }

        /// <summary>
        /// Determine if any elements in a sequence are true, equivalent to Aggregate(false, or)
        /// </summary>
        /// <param name="source">The sequence of boolean values.</param>
        /// <returns>True if any elements in the sequence are true, false otherwise</returns>
        public static bool AnyTrue([NotNull] this IEnumerable<bool> source)
        {
            // An empty sequence returns false. Evaluation stops at the first true.
            return source.NotNull("source").Any(x => x);
        }

        /// <summary>
        /// Determine if all elements in a sequence are not null.
        /// </summary>
        /// <typeparam name="T">The type of the source sequence</typeparam>
        /// <param name="source">The sequence of type T</param>
        /// <returns>True if all elements of a sequence are not null, false otherwise</returns>
        public static bool AllNotNull<T>([NotNull] this IEnumerable<T> source)
            where T : class
        {
            return source.NotNull("source").All(x => x != null);
        }

        /// <summary>
        /// Filters an enumerable to contain on non-null elements, removing all nulls (via lambda comparison). This is equivalent to
        /// source.Where(x => x != null);
        /// </summary>
        /// <typeparam name="T">The type of the source sequence</typeparam>
        /// <param name="source">The sequence of type T</param>
        /// <returns>An enumerable containing all non-null values</returns>
        [NotNull]
        public static IEnumerable<T> WhereNotNull<T>([NotNull] this IEnumerable<T> source)
            where T : class
        {
            return source.NotNull("source").Where(x => x != null);
        }

        /// <summary>
        /// Returns distinct elements from a sequence by using the IComparer{TCompare} to determine equality of values and the Func{TSource, TCompare} converts TSource to TCompare.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <typeparam name="TCompare">The type of the items of toComparable.</typeparam>
        /// <param name="source">The source values.</param>
        /// <param name="toComparable">The converting Func{TSource, TCompare}.</param>
        /// <returns>All distinct values in source where the final set has a unique value based on toComparable convert value.</returns>
        [JetBrains.Annotations.NotNull]
        public static IEnumerable<TSource> Distinct<TSource, TCompare>(
            [JetBrains.Annotations.NotNull] this IEnumerable<TSource> source,
            [JetBrains.Annotations.NotNull] Func<TSource, TCompare> toComparable)
        {
            toComparable.AssertNotNull("toComparable");
            // Two items count as equal when their converted values match, and the first item seen
            // of each group is the one kept.
            return source.NotNull("source").Distinct(FuncCompare.On(toComparable));
        }

        /// <summary>
        /// Computes and returns a hash code based by enumerating each of the values in the list. If the value is not null, the hash code for that value will be derived and added to the result of the previous item's calculation. This has the effect of creating a sequence based hash code for this enumerable/list.
        /// </summary>
        /// <typeparam name="T">The underlying type of the enumerable.</typeparam>
        /// <param name="source">The enumerable whose sequence hash will be calculated.</param>
        /// <returns>An int value representing a unique hash for this sequence of items.</returns>
        /// <remarks>This has the effect of being able to say: if([list_1].SequenceHash == [list_2].SequenceHash) it is probably true that list_1 == list_2.</remarks>
        public static int SequenceHashCode<T>([NotNull] this IEnumerable<T> source)
        {
            // Overflow must wrap silently rather than throw, since long sequences soon exceed int
            // range. For ints {1, 2}: 17*23+1 = 392, then 392*23+2 = 9018. An empty sequence gives
            // the seed 17.
            unchecked
            {
                const int seed = 17;
                const int multiplier = 23;
                var currentHash = seed;
                foreach (var value in source.NotNull("source"))
                {
                    // Null items are skipped and do not advance the hash, so {null, 1} and {1}
                    // hash alike. Order matters: {1, 2} gives 9018 while {2, 1} gives 9017.
                    if (!ReferenceEquals(value, null))
                    {
                        currentHash = (currentHash*multiplier) + value.GetHashCode();
                    }
                }
                return currentHash;
            }
        }

        /// <summary>
        /// Evaluates the specified enumerable and returns a Pair{List{T}} with the first list set of items that pass the criteria [true case], and the second list containing items that fail the criteria (false case)
        /// </summary>
        /// <typeparam name="T">The underlying type of each of the items in the list, and partitioned lists.</typeparam>
        /// <param name="source">The source enumerable to evaluate.</param>
        /// <param name="predicate">The predicate used to determine true | false for each item.</param>
        /// <returns>A Pair{List{T}} with the first list set of items that pass the criteria [true case], and the second list containing items that fail the criteria (false case)</returns>
        [NotNull]
        public static Pair<ImmutableList<T>> Partition<T>(
            [JetBrains.Annotations.NotNull, InstantHandle] this IEnumerable<T> source,
            [InstantHandle, JetBrains.Annotations.NotNull] Func<T, bool> predicate)
        {
            source.AssertNotNull("source");
            predicate.AssertNotNull("predicate");
            var passingItems = new List<T>();
            var failingItems = new List<T>();
            // The predicate runs exactly once per item, and both lists keep the source order.
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    passingItems.Add(item);
                }
                else
                {
                    failingItems.Add(item);
                }
            }
            // Every item lands in exactly one of the two lists, so their counts sum to the source
            // count.
            return new Pair<ImmutableList<T>>(passingItems.ToImmutableList(), failingItems.ToImmutableList());
        }

        /// <summary>
        /// Zips a pair of sequences and creates an IEnumerable{Tuple{TFirst, TSecond}}
        /// </summary>
        /// <typeparam name="TFirst">The underlying type of the first sequence.</typeparam>
        /// <typeparam name="TSecond">The underlying type of the second sequence.</typeparam>
        /// <param name="first">The first sequence.</param>
        /// <param name="second">The second sequence.</param>
        /// <returns>An IEnumerable{Tuple{TFirst, TSecond}}</returns>
        [NotNull]
        public static IEnumerable<Tuple<TFirst, TSecond>> Zip<TFirst, TSecond>(
            [NotNull] this IEnumerable<TFirst> first,
            [NotNull] IEnumerable<TSecond> second)
        {
            second.AssertNotNull("second");
            first.AssertNotNull("first");
            // The pairs stop at the end of the shorter sequence, and extra items in the longer one
            // are ignored.
            return Enumerable.Zip(first, second, Tuple.Create);
        }

        [NotNull]
        public static IEnumerable<T> Concatenate<T>([NotNull] this IEnumerable<IEnumerable<T>> collection)
        {
            // The outer sequence is walked eagerly here, but the inner sequences are only chained
            // and are read later, when the result is enumerated.
            var enumerator = collection.NotNull("collection").GetEnumerator();
            var current = Enumerable.Empty<T>();
            // The first inner sequence is returned as-is rather than concatenated onto an empty
            // one. An empty outer sequence yields an empty result.
            if (enumerator.MoveNext())
            {
                current = enumerator.Current;
            }
            while (enumerator.MoveNext())
            {
                // Each further inner sequence adds one more level of nested Concat, so reading the
                // result walks through that chain.
                current = current.Concat(enumerator.Current);
            }
            return current;
        }

        [NotNull]
        public static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(
            [NotNull] this IEnumerable<Tuple<TKey, TValue>> source)
        {
            // A duplicate key or a null Item1 makes ToDictionary throw, and no partial dictionary
            // is returned.
            return source.NotNull("source").ToDictionary(x => x.Item1, x => x.Item2);
        }

        [NotNull]
        public static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(
            [NotNull] this IEnumerable<Tuple<TKey, TValue>> source, [NotNull] IEqualityComparer<TKey> comparer)
        {
            comparer.AssertNotNull(nameof(comparer));
            // Key equality, and so which keys count as duplicates, follows the given comparer.
            return source.NotNull("source").ToDictionary(x => x.Item1, x => x.Item2, comparer);
        }

        [NotNull]
        public static IEnumerable<T> Append<T>([NotNull] this IEnumerable<T> head, T tail)
        {
            foreach (var elem in head.NotNull("head"))
                yield return elem;

            // Tail is yielded even when null.
            yield return tail;
        }

        [NotNull]
        public static IEnumerable<T> Append<T>([NotNull] this IEnumerable<T> head, [NotNull] params T[] tail)
        {
            tail.AssertNotNull(nameof(tail));

            foreach (var elem in head.NotNull("head"))
                yield return elem;

            // The params items follow head in their array order.
            foreach (var elem in tail)
                yield return elem;
        }

        [NotNull]
        public static IEnumerable<T> Append<T>(
            [NotNull] this IEnumerable<T> head, [NotNull] IEnumerable<T> tail)
        {
            tail.AssertNotNull(nameof(tail));

            foreach (var elem in head.NotNull("head"))
                yield return elem;

            foreach (var elem in tail)
                yield return elem;
        }

        [NotNull]
        public static IEnumerable<T> Prepend<T>([NotNull] this IEnumerable<T> tail, T head)
        {
            tail.AssertNotNull(nameof(tail));

            // Head comes before every element of tail, even when head is null.
            yield return head;

            foreach (var elem in tail)
                yield return elem;
        }

        [NotNull]
        public static IEnumerable<T> Prepend<T>([NotNull] this IEnumerable<T> tail, [NotNull] params T[] head)
        {
            tail.AssertNotNull(nameof(tail));

            // The params items come first in their array order, then the whole of tail.
            foreach (var elem in head.NotNull("head"))
                yield return elem;

            foreach (var elem in tail)
                yield return elem;
        }

        [NotNull]
        public static IEnumerable<T> Prepend<T>(
            [NotNull] this IEnumerable<T> tail, [NotNull] IEnumerable<T> head)
        {
            tail.AssertNotNull(nameof(tail));

            foreach (var elem in head.NotNull("head"))
                yield return elem;

            foreach (var elem in tail)
                yield return elem;
        }
    }
}
