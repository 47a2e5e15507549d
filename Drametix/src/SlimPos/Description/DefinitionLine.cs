#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;

#endregion

namespace Drametix.SlimPos.Description
{
    /// <summary>
    /// A line in the SLiMpos definition
    /// </summary>
    internal sealed class DefinitionLine : DefinitionPart, IEquatable<DefinitionLine>
    {
        /// <summary>
        /// Must hold at least one element: the constructor reads the first and last entries for the
        /// base part, so an empty list throws there.
        /// </summary>
        readonly Drametix.Collections.ImmutableList<DefinitionElement> m_Elements;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefinitionLine"/> class.
        /// </summary>
        /// <param name="elements">The elements.</param>
        public DefinitionLine([NotNull] Drametix.Collections.ImmutableList<DefinitionElement> elements)
        : base(elements[elements.Count - 1].Name, elements[0].Name)
        {
            m_Elements = elements;
        }

        /// <summary>
        /// Gets the elements.
        /// </summary>
        [NotNull]
        public Drametix.Collections.ImmutableList<DefinitionElement> Elements
        {
            get
            {
                return m_Elements;
            }
        }

        /// <summary>
        /// Gets the element that contains the name.
        /// </summary>
        [NotNull]
        public DefinitionElement NameElement
        {
            get
            {
                // The last element is the same one whose name the constructor passes to the base
                // part.
                return m_Elements[m_Elements.Count - 1];
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            // Definitions are joined by single spaces in element order, so definitions "A", "B",
            // "C" give "A B C".
            return string.Join(" ", Elements.Select(x => x.Definition));
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a DefinitionLine, including null, becomes null here and so
            // compares unequal.
            return Equals(obj as DefinitionLine);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DefinitionPart" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DefinitionPart" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="DefinitionPart" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(DefinitionPart other)
        {
            // A DefinitionPart of another kind compares unequal, even if its base fields match.
            return Equals(other as DefinitionLine);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DefinitionLine" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DefinitionLine" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="DefinitionLine" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals([CanBeNull] DefinitionLine other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The cheaper base comparison runs first, so the element lists are only walked when it
            // passes.
            return base.Equals(other) && EqualsHelper.EnumeratorEquals(m_Elements, other.m_Elements);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes only the name element, not every element. Equal lines share that element, so
            // this stays consistent with Equals.
            return (base.GetHashCode() * 397) ^ NameElement.GetHashCode();
        }
    }
}
