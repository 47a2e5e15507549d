using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;

namespace Drametix.Uncertainty
{
    #region UncertaintyExtensions class

    /// <summary>
    /// Defines specific extension methods for the <see cref="Maybe{T}" />-type.
    /// </summary>
    public static class UncertaintyExtensions
    {
        #region To<TUnknownType>Maybe() extension methods

        #region ToMaybe() extension method

        /// <summary>
        /// Creates a new instance of the conditional (and strongly typed) structure <see cref="Maybe{T}" />
        /// from the specified value, which may also contain a <c>null</c>-reference.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the actual runtime object, which is compatible with the <see cref="Type"/> of the structure itself.</typeparam>
        /// <param name="valueOrNull">The actual value, or a <c>null</c>-reference.</param>
        /// <returns>A newly created instance of a <see cref="Maybe{T}" />-type.</returns>
        public static Maybe<T> ToMaybe<T>([CanBeNull] this T valueOrNull)
        {
            // The value, null included, goes to the Maybe constructor unchanged. This method adds
            // no check of its own.
            return new Maybe<T>(valueOrNull);
        }

        #endregion // ToMaybe() extension method

        #region As() extension method

        /// <summary>
        /// Performs a (safe) cast of the specified object instance to the given (generic) type, capable of containing a <c>null</c> reference.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the actual runtime object.</typeparam>
        /// <param name="value">The actual value in the form of an <see cref="Object"/>-reference.</param>
        /// <returns>A newly instantiated instance of a <see cref="Maybe{T}"/>, which may be empty if a valid cast was not possible.</returns>
        public static Maybe<T> As<T>([CanBeNull] this object value)
            where T : class
        {
            // The as cast gives null both for a null value and for an object of an unrelated type,
            // so the result cannot tell those two cases apart.
            return new Maybe<T>(value as T);
        }

        #endregion // As() extension method

        #region ToEnumerable() extension method

        /// <summary>
        /// Takes the value of this instance, encapsulated in a <see cref="Maybe{T}"/> and creates a new <b>one-item and/or zero-item</b> <see cref="IEnumerable{T}"/>
        /// depending on the status of the <see cref="Maybe{T}"/> instance (value may be empty, in which case an empty collection is returned).
        /// </summary>
        [NotNull]
        public static IEnumerable<T> ToEnumerable<T>(this Maybe<T> maybe)
        {
            // OrThrow is reached only when HasValue is true, so it cannot throw here. An empty
            // Maybe gives a zero-item sequence and a filled one gives a one-item array.
            return maybe.HasValue
                   ? new[] { maybe.OrThrow() }
                   : Enumerable.Empty<T>();
        }

        #endregion // ToEnumerable() extension method

        #endregion // To<TUnknownType>Maybe() extension methods

        #region WhereHasValue() extension method

        /// <summary>
        /// Selects those items in the enumerable of <see cref="Maybe{T}"/> that have a value, mapped
        /// as the raw type.
        /// </summary>
        /// <typeparam name="T">The type of the resulting enumerable.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>An enumerable containing the values that are 'present' in the source.</returns>
        [NotNull]
        public static IEnumerable<T> WhereHasValue<T>([NotNull] this IEnumerable<Maybe<T>> source)
        {
            // This check runs at call time. The query below is deferred and reads source only when
            // it is enumerated.
            ArgumentHelper.AssertNotNull(source, "source");
            // HasValue is tested before OrThrow, so items without a value are dropped instead of
            // raising.
            return from x in source
                   where x.HasValue
                   select x.OrThrow();
        }

        /// <summary>
        /// Selects those items in the specified source that have a value as a result of applying
        /// the specified <paramref name="selector"/>. In the LINQ sense, this is a combination of
        /// applying <see cref="Enumerable.Select{TSource,TResult}(IEnumerable{TSource},System.Func{TSource,TResult})"/>,
        /// followed by <see cref="WhereHasValue{T}(IEnumerable{Maybe{T}})"/>.
        /// </summary>
        /// <typeparam name="T">The type of the values in the enumeration.</typeparam>
        /// <typeparam name="TResult">The resulting type of the enumeration.</typeparam>
        /// <param name="source">The source value.</param>
        /// <param name="selector">The selector.</param>
        /// <returns>An enumeration of values, as defined by <paramref name="selector"/>.</returns>
        [NotNull]
        public static IEnumerable<TResult> SelectValues<T, TResult>([NotNull] this IEnumerable<T> source, [NotNull] Func<T, Maybe<TResult>> selector)
        {
            // Both arguments are checked before the deferred query is built, so a null argument
            // fails at the call and not at first enumeration.
            ArgumentHelper.AssertNotNull(selector, "selector");
            ArgumentHelper.AssertNotNull(source, "source");

            // The selector runs lazily, once per item, each time the result is enumerated.
            return source.Select(selector)
                         .WhereHasValue();
        }

        #endregion // WhereHasValue() extension method

        #region FirstOrNothing...() extension methods

        /// <summary>
        /// Retrieves the first value of the specified collection, if any, and returns either the value
        /// itself encapsulated as a <see cref="Maybe{T}"/>, or <see cref="Maybe{T}.Nothing"/> if the source
        /// collection is empty.
        /// </summary>
        public static Maybe<T> FirstOrNothing<T>([NotNull] this IEnumerable<T> source)
        {
            // A list is read by index, with no enumerator created. A null source fails this cast
            // too, so it reaches the enumerator branch and the NotNull check there.
            var asList = source as IList<T>;
            if (asList != null)
            {
                if (asList.Count > 0)
                {
                    // The implicit conversion from T to Maybe<T> wraps the item. A list whose
                    // first item is null is still handed to that conversion.
                    return asList[0];
                }
            }
            else
            {
                // The using block disposes the enumerator on the early return as well, which runs
                // any finally blocks in an iterator source. At most one item is read.
                using (IEnumerator<T> enumerator = source.NotNull("source").GetEnumerator())
                {
                    if (enumerator.MoveNext())
                    {
                        return enumerator.Current;
                    }
                }
            }

            return Maybe<T>.Nothing;
        }

        /// <summary>
        /// Retrieves the first value of the specified <see cref="IList{T}"/>, if any, and returns either the value
        /// itself encapsulated as a <see cref="Maybe{T}"/>, or <see cref="Maybe{T}.Nothing"/> if the source
        /// collection is empty.
        /// </summary>
        public static Maybe<T> FirstOrNothing<T>([NotNull] this IList<T> source)
        {
            source.NotNull("source");

            // An empty list gives Nothing. Otherwise index 0 is returned, even if it holds null.
            if (source.Count > 0)
            {
                return source[0];
            }

            return Maybe<T>.Nothing;
        }

        /// <summary>
        /// Retrieves the first value of the specified collection that matches the given predicate, if any, and returns either the value
        /// itself encapsulated as a <see cref="Maybe{T}"/>, or <see cref="Maybe{T}.Nothing"/> if no item in the source
        /// collection matches.
        /// </summary>
        public static Maybe<T> FirstOrNothing<T>([NotNull] this IEnumerable<T> source, [NotNull] Func<T, bool> predicate)
        {
            // The predicate is checked before the source. The first match returns at once, so
            // later items are never read and the predicate is not called on them.
            predicate.NotNull("predicate");

            foreach (T item in source.NotNull("source"))
            {
                if (predicate(item))
                {
                    return item;
                }
            }

            return Maybe<T>.Nothing;
        }

        #endregion // FirstOrNothing() extension methods

        #region Single...() extension method

        /// <summary>
        /// Retrieves the single value within the enumerable, or returns <see cref="Maybe{T}.Nothing"/> if the enumerable has no elements,
        /// or alternatively throws an <see cref="InvalidOperationException"/> if it has more than one element.
        /// </summary>
        /// <remarks>
        /// To override the default exception thrown, use <see cref="SingleOrNothing{T,TException}(System.Collections.Generic.IEnumerable{T},string)"/>.
        /// </remarks>
        public static Maybe<T> SingleOrNothing<T>([NotNull] this IEnumerable<T> source)
        {
            // For lists the Count alone decides, with no items read: 0 gives Nothing, 1 gives the
            // item, and 2 or more throws.
            var asList = source as IList<T>;
            if (asList != null)
            {
                switch (asList.Count)
                {
                    case 0:
                        return Maybe<T>.Nothing;
                    case 1:
                        return asList[0];
                    default:
                        throw ErrorMoreThanOneMatch();
                }
            }

            // At most two items are read. The second MoveNext only finds out whether there is a
            // surplus, so a long or endless sequence still ends here.
            using (IEnumerator<T> enumerator = source.NotNull("source").GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return Maybe<T>.Nothing;
                }
                T current = enumerator.Current;
                if (!enumerator.MoveNext())
                {
                    return current;
                }
            }

            // This is reached only when a second item exists. The enumerator has already been
            // disposed because the throw sits outside the using block.
            throw ErrorMoreThanOneMatch();
        }

        /// <summary>
        /// Retrieves the single value within the list of items, or returns <see cref="Maybe{T}.Nothing"/> if the list has no elements,
        /// or alternatively throws an <see cref="InvalidOperationException"/> if it has more than one element.
        /// </summary>
        /// <remarks>
        /// To override the default exception thrown, use <see cref="SingleOrNothing{T,TException}(System.Collections.Generic.IList{T},string)"/>.
        /// </remarks>
        public static Maybe<T> SingleOrNothing<T>([NotNull] this IList<T> source)
        {
            // 0 items gives Nothing, 1 gives the item, and 2 or more throws
            // InvalidOperationException.
            switch (source.NotNull("source").Count)
            {
                case 0:
                    return Maybe<T>.Nothing;
                case 1:
                    return source[0];
                default:
                    throw ErrorMoreThanOneMatch();
            }
        }

        /// <summary>
        /// Retrieves the single value within the specified <paramref name="source"/> collection, or <see cref="Maybe{T}.Nothing"/> if the
        /// source collection has no items.
        /// </summary>
        /// <typeparam name="T">The type of the items within the collection.</typeparam>
        /// <typeparam name="TException">The type of the exception to be thrown if the items contains more than one element.</typeparam>
        /// <param name="source">The source collection.</param>
        /// <param name="exceptionMessage">The message of the exception to be thrown if needed.</param>
        public static Maybe<T> SingleOrNothing<T, TException>([NotNull] this IEnumerable<T> source, [NotNull] string exceptionMessage)
            where TException : Exception
        {
            // The message is checked first, then the source. Unlike the one-argument overload, the
            // source is checked before the list test.
            ArgumentHelper.AssertNotNull(exceptionMessage, "exceptionMessage");

            var asList = source.NotNull("source") as IList<T>;
            if (asList != null)
            {
                switch (asList.Count)
                {
                    case 0:
                        return Maybe<T>.Nothing;
                    case 1:
                        return asList[0];
                    default:
                        // The exception comes from TException and the message. TException
                        // therefore needs a constructor that takes a single string.
                        throw Error<TException>(exceptionMessage);
                }
            }

            using (IEnumerator<T> enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return Maybe<T>.Nothing;
                }
                T current = enumerator.Current;
                if (!enumerator.MoveNext())
                {
                    return current;
                }
            }

            throw Error<TException>(exceptionMessage);
        }

        /// <summary>
        /// Retrieves the single value within the list of items, or returns <see cref="Maybe{T}.Nothing"/> if the list has no elements,
        /// or alternatively throws an exception of type <typeparamref name="TException"/> if it has more than one element (using the specified
        /// exception message).
        /// </summary>
        /// <remarks>
        /// To use the default exception-handling functionality, see the similar <b>SingleOrNothing()</b> -overloads without the
        /// exception message.</remarks>
        public static Maybe<T> SingleOrNothing<T, TException>([NotNull] this IList<T> source, [NotNull] string exceptionMessage)
            where TException : Exception
        {
            ArgumentHelper.AssertNotNull(exceptionMessage, "exceptionMessage");

            switch (source.NotNull("source").Count)
            {
                case 0:
                    return Maybe<T>.Nothing;
                case 1:
                    return source[0];
                default:
                    throw Error<TException>(exceptionMessage);
            }
        }

        /// <summary>
        /// Retrieves the single value within the enumerable that matches the specified predicate, or returns <see cref="Maybe{T}.Nothing"/>
        /// if no matching element is found, or alternatively throws an <see cref="InvalidOperationException"/> if it has more than one
        /// element that matches the predicate.
        /// </summary>
        public static Maybe<T> SingleOrNothing<T>([NotNull] this IEnumerable<T> source, [NotNull] Func<T, bool> predicate)
        {
            predicate.NotNull("predicate");

            T result = default(T);
            // The count is a long, so sequences longer than int.MaxValue are still counted.
            long count = 0;

            // Every item is visited even after a second match. The predicate runs once per item,
            // and an endless sequence never returns.
            foreach (T item in source.NotNull("source"))
            {
                if (predicate(item))
                {
                    // This keeps the last match, but it is returned only when exactly one item
                    // matched.
                    result = item;
                    count++;
                }
            }

            if (count == 0)
            {
                return Maybe<T>.Nothing;
            }

            if (count == 1)
            {
                return result;
            }

            throw ErrorMoreThanOneMatch();
        }

        #endregion // Single...() extension method

        #region *Error() helper methods

        /// <summary>
        /// Returns an instance of an object of the given type, whose constructor is assumed to take one parameter, a string.
        /// </summary>
        /// <remarks>
        /// Be careful: this helper method assumes that objects are created the same way over and over again. If the type-to-be-instantiated
        /// is different in any way for the several calls on this extension method, then an exception will be thrown (or worse).
        /// </remarks>
        [NotNull]
        private static Exception Error<T>([NotNull] string exceptionMessage)
            where T : Exception
        {
            // The where clause keeps T an Exception type. CachingActivator builds typeof(T) from
            // the message alone.
            return (Exception)CachingActivator.CreateInstance(typeof(T), exceptionMessage);
        }

        /// <summary>
        /// Returns a new instance of a <see cref="InvalidOperationException"/> with a predefined message about the number of matching elements.
        /// </summary>
        [NotNull]
        private static Exception ErrorMoreThanOneMatch()
        {
            // This has the same exception type and text as LINQ's Single throws on a second
            // element, so callers can handle both alike.
            return new InvalidOperationException("Sequence contains more than one element");
        }

        #endregion // *Error() helper methods
    }

    #endregion // UncertaintyExtensions class
}

/// <summary>
///     Suppresses the given code from being analyzed for code coverage.
/// </summary>
/// <remarks>
///     Use this attribute if the code in question is shipped to clients, but testing it isn't required, nor is it possible to cover it fully, for whatever reason.
/// </remarks>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
[SuppressMessage("Microsoft.Design", "CA1050:DeclareTypesInNamespaces", Justification = "NCover expects this in the root namespace")]
public sealed class CoverageExcludeAttribute : Attribute
{
    /// <summary>
    /// This is set once in the constructor, so Reason never changes after the attribute is built.
    /// </summary>
    private readonly String m_Reason;

    /// <summary>
    ///     Initializes a new <see cref = "CoverageExcludeAttribute" /> with the given reason for excluding the code from coverage.
    /// </summary>
    /// <param name="reason">The reason why the decorated object doesn't have to be covered by code.</param>
    /// <remarks>
    ///     The reason why the decorated code should not be analyzed for code coverage.
    ///     This needs to be supplied for code reviews.
    /// </remarks>
    public CoverageExcludeAttribute([NotNull] String reason)
    {
        // The reason passes through NotEmpty before it is stored. The SuppressMessage above keeps
        // the class in the global namespace for the coverage tool.
        m_Reason = Drametix.ArgumentExtensions.NotEmpty(reason, "reason");
    }

    /// <summary>
    ///     Gets the reason for the decorated item to be excluded from code coverage.
    /// </summary>
    /// <value>The reason for excluding the code from coverage.</value>
    [NotNull]
    public String Reason
    {
        get { return m_Reason; }
    }
}
