using System;
using JetBrains.Annotations;

namespace Drametix
{
    /// <summary>
    ///     Attribute that represents a compound word that can be spelled in an alternative way.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class CompoundAlternateAttribute : AlternativeNamingAttribute
    {
        /// <summary>
        /// Both arguments are marked NotNull and are handed unchanged to the base attribute, which
        /// holds the word and its accepted spelling.
        /// </summary>
        public CompoundAlternateAttribute([NotNull] string word, [NotNull] string alternative)
            : base(word, alternative)
        {
        }
    }
}
