namespace Drametix
{
    #region using ...

    using JetBrains.Annotations;
    using System;
    using System.Collections.Generic;
    using Drametix.Uncertainty;

    #endregion // using ...

    #region class DisposeMethodAttribute

    /// <summary>
    /// Marks a method with this attribute to indicate to the compiler and/or code scanner that this method
    /// must be treated in a special way. For convenience these attributes follow the same rules as the
    /// built-in .NET attribute system, inasmuch that one cannot use instance classes like, 'struct',
    /// 'decimal' or 'boolean' etc, but only descriptors/classes that derive from <see cref="Attribute"/>.
    /// </summary>
    /// <remarks>
    /// Specifics:
    /// <list type="bullet">
    ///   <listheader>Disposal</listheader>
    ///   <item>Indicates that a method is responsible for disposing a certain object.</item>
    ///   <item>Corresponding attribute to the <see cref="DisposeResultAttribute"/>.</item>
    /// </list>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DisposeMethodAttribute : Attribute
    {
        #region constructors
        /// <summary>
        /// Instantiates the default <see cref="DisposeMethodAttribute" />.
        /// </summary>
        public DisposeMethodAttribute()
            : base()
        {
        }
        #endregion //constructors
    }

    #endregion // DisposeMethodAttribute class

    #region class DisposeResultAttribute

    /// <summary>
    /// Marks a method with this attribute to indicate to the compiler and/or code scanner that this method
    /// must be treated in a special way. For convenience these attributes follow the same rules as the
    /// built-in .NET attribute system, inasmuch that one cannot use instance classes like, 'struct',
    /// 'decimal' or 'boolean' etc, but only descriptors/classes that derive from <see cref="Attribute"/>.
    /// </summary>
    /// <remarks>
    /// Specifics:
    /// <list type="bullet">
    ///   <listheader>Disposal</listheader>
    ///   <item>Indicates that a method that returns an instance of a 'disposable' object.</item>
    ///   <item>Corresponding attribute to the <see cref="DisposeMethodAttribute"/>.</item>
    /// </list>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DisposeResultAttribute : Attribute
    {
        #region constructors

        /// <summary>
        /// Instantiates the default <see cref="DisposeResultAttribute" />.
        /// </summary>
        public DisposeResultAttribute()
            : base()
        {
        }
        #endregion //constructors
    }
    #endregion // DisposeResultAttribute class

    #region class ImmutableAttribute

    /// <summary>
    /// Marks a class or field as an immutable, i.e. the contents of the attribute cannot be changed if there
    /// is more than one thread/process accessing it at the same time. This would enable the developer to make
    /// safe choices in his/her code when dealing with issues such as concurrency (multi-threading), auto-event-
    /// handler registration, etc.
    /// </summary>
    /// <remarks>
    /// Immutability also means, that if the attribute/class is a complex one, or a collection containing only references,
    /// then the actual contents of the attribute itself must also be immutable (which cannot be determined from this attribute)!
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public sealed class ImmutableAttribute : Attribute
    {
        private readonly string m_Explanation;

        /// <summary>
        /// Initializes a new, fully immutable <see cref="ImmutableAttribute" />.
        /// </summary>
        /// <param name="explanation">The explanation.</param>
        public ImmutableAttribute([NotNull] string explanation)
            : base()
        {
            // The explanation must be non-null. It is held readonly, so the attribute itself
            // cannot change.
            m_Explanation = explanation.NotNull("explanation");
        }

        /// <summary>
        /// Gets the explanation on why this class is immutable.
        /// </summary>
        /// <value>The explanation.</value>
        [NotNull]
        public string Explanation
        {
            get { return m_Explanation; }
        }
    }

    #endregion // class ImmutableAttribute

    #region ExceptionExtensions class

    /// <summary>
    /// Provides extension methods on the <see cref="Exception"/> class.
    /// </summary>
    public static class ExceptionExtensions
    {
        #region IsCritical() method

        /// <summary>
        /// Determines whether the specified exception is deemed critical, i.e. whether the client has especially strict demands on how this
        /// exception is to be handled. This is the case for stack overflow, out-of-memory, thread-abort, SEH and security exceptions.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns><c>True</c> if the exception is a critical one, <c>false</c> otherwise.</returns>
        public static bool IsCritical([NotNull] this Exception exception)
        {
            // The exception is checked before any type test.
            ArgumentHelper.AssertNotNull(exception, "exception");

            // The is tests also match types derived from these five. The check looks only at this
            // exception, not at its InnerException chain.
            return exception is StackOverflowException ||
                   exception is OutOfMemoryException ||
                   exception is System.Threading.ThreadAbortException ||
                   exception is System.Runtime.InteropServices.SEHException ||          // Fatal error SEH = Structured Exception Handling.
                   exception is System.Security.SecurityException;
        }

        #endregion // IsCritical() method

        #region AndInnerExceptions() method

        /// <summary>
        /// Takes the root (provided) exception, together with all of its child inner exceptions,
        /// all the way down until an exception has no inner exceptions anymore.
        /// </summary>
        /// <remarks>
        /// This method is intended to take all exceptions in an exception pipe, for logging purposes.
        /// It retrieves all the (detailed) information that is needed, in order to get the complete
        /// picture implied by the root exception.
        /// </remarks>
        [NotNull]
        public static IEnumerable<Exception> AndInnerExceptions([NotNull] this Exception exception)
        {
            // This is an iterator, so nothing runs until it is enumerated. The root is always
            // yielded first, then each InnerException until one is null. For example, A wrapping
            // B, with B wrapping nothing, yields A then B. Only InnerException is followed, so the
            // extra inner exceptions of an AggregateException are not walked.
            do
            {
                yield return exception;
                exception = exception.InnerException;
            }
            while (exception != null);
        }

        #endregion // AndInnerExceptions() method
    }

    #endregion // ExceptionExtensions class
}
