/*
 * Declares attributes that attach metadata to code elements; none of the code here reads them.
 * Naming attributes carry a word, plus an alternative in the AlternativeNamingAttribute branch,
 * while the dragons and retirement attributes carry a reason string. Release attributes are
 * data-free markers allowed only on methods. ValidatedNotNullAttribute, declared in its own
 * namespace, marks the parameters checked by the assertion methods in AssertionExtensions.
 */
using System;
using JetBrains.Annotations;
using Microsoft.Annotations;

namespace Drametix
{
    /// <summary>
    /// Shared base for the naming attributes; the word is set once in the constructor and exposed
    /// read-only.
    /// </summary>
    public abstract class NamingAttribute : Attribute
    {
        private readonly String m_Word;

        [NotNull]
        public String Word
        {
            get { return m_Word; }
        }

        /// <summary>
        /// The word is stored as given, with no check in this constructor.
        /// </summary>
        protected NamingAttribute([NotNull] String word)
        {
            m_Word = word;
        }
    }

    public abstract class AlternativeNamingAttribute : NamingAttribute
    {
        private readonly String m_Alternative;

        [NotNull]
        public String Alternative
        {
            get { return m_Alternative; }
        }

        protected AlternativeNamingAttribute([NotNull] String word, [NotNull] String alternative)
            : base(word)
        {
            m_Alternative = alternative;
        }
    }

    /// <summary>
    /// AllowMultiple lets one element list several words, and Inherited = false keeps them off
    /// derived types.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class RecognizedWordAttribute : NamingAttribute
    {
        public RecognizedWordAttribute([NotNull] String word)
            : base(word)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class CasingExceptionAttribute : NamingAttribute
    {
        public CasingExceptionAttribute([NotNull] String word)
            : base(word)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class DiscreteExceptionAttribute : NamingAttribute
    {
        public DiscreteExceptionAttribute([NotNull] String word)
            : base(word)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class HereBeDragonsAttribute : Attribute
    {
        private readonly String m_Reason;

        public HereBeDragonsAttribute()
        {
            // The parameterless form stores a fixed default text, so Reason always has a value.
            m_Reason = "No reason given";
        }

        public HereBeDragonsAttribute([NotNull] String reason)
        {
            // The stored reason is whatever ArgumentExtensions.NotEmpty returns for the argument
            // named "reason".
            m_Reason = ArgumentExtensions.NotEmpty(reason, "reason");
        }

        [NotNull]
        public String Reason
        {
            get { return m_Reason; }
        }
    }

    /// <summary>
    /// A marker without data, allowed once per method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReleaseMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReleaseResultAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ToBeRetiredAttribute : Attribute
    {
        private readonly String m_Reason;

        public ToBeRetiredAttribute([NotNull] String reason)
        {
            m_Reason = ArgumentExtensions.NotEmpty(reason, "reason");
        }

        [NotNull]
        public String Reason
        {
            get { return m_Reason; }
        }
    }
}
namespace Microsoft.Annotations
{
    /// <summary>
    /// An empty marker; code analysis matches it by name on a parameter to treat that parameter as
    /// checked for null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
