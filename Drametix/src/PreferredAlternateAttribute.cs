/*
 * Declares a sealed attribute that hands a word and its alternative, both marked non-null, to its
 * base attribute.
 */
using System;
using JetBrains.Annotations;

namespace Drametix
{
    /// <summary>
    /// May be applied repeatedly to any target, once per pair, and derived members do not inherit
    /// it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class PreferredAlternateAttribute : AlternativeNamingAttribute
    {
        public PreferredAlternateAttribute([NotNull] string word, [NotNull] string alternative)
            : base(word, alternative)
        {
        }
    }
}
