namespace Drametix.SlimPos.Description
{
    #region Namespace Imports

    using System;
    using System.Globalization;
    using JetBrains.Annotations;

    #endregion

    /// <summary>
    /// Enumerates a definition element
    /// </summary>
    [CLSCompliant(false)]
    [UsedImplicitly]
    internal sealed class DefinitionElement : DefinitionPart, IEquatable<DefinitionElement>
    {
        #region Public Fields

        /// <summary>
        /// The `Define` identifier
        /// </summary>
        [NotNull]
        public static readonly DefinitionElement Define = Create("define");

        /// <summary>
        /// The `Type` identifier
        /// </summary>
        [NotNull]
        public static readonly DefinitionElement Type = Create("type");

        /// <summary>
        /// The `Struct` identifier
        /// </summary>
        [NotNull]
        public static readonly DefinitionElement Struct = Create("struct");

        #endregion

        #region Fields

        /// <summary>
        /// The attribute text
        /// </summary>
        private readonly string m_Attribute;

        /// <summary>
        /// The number of elements text
        /// </summary>
        private readonly string m_NumberOfElementsString;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DefinitionElement"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="definition">The definition.</param>
        /// <param name="attribute">The attribute name.</param>
        /// <param name="numberOfElementsString">The number of elements as a string.</param>
        public DefinitionElement([NotNull] string name, [NotNull] string definition, [CanBeNull] string attribute, [CanBeNull] string numberOfElementsString)
            : base(name, definition)
        {
            // Attribute and count text may each be null. Create never sets both of them.
            m_Attribute = attribute;
            m_NumberOfElementsString = numberOfElementsString;
        }

        #region Properties

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        [CanBeNull, UsedImplicitly]
        public string Attribute
        {
            get { return m_Attribute; }
        }

        /// <summary>
        /// Gets the number of elements as a string.
        /// </summary>
        [CanBeNull, UsedImplicitly]
        public string NumberOfElementsString
        {
            get { return m_NumberOfElementsString; }
        }

        /// <summary>
        /// Gets the number of elements
        /// </summary>
        public int NumberOfElements
        {
            get
            {
                // Missing count text gives 0. Otherwise the text is parsed with the invariant
                // culture on every read. Int32.Parse throws FormatException for text such as ""
                // (from "x[]") and OverflowException outside the Int32 range.
                return m_NumberOfElementsString != null
                           ? Int32.Parse(m_NumberOfElementsString, CultureInfo.InvariantCulture)
                           : 0;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a <see cref="DefinitionElement"/> for the specified <paramref name="definition"/>.
        /// </summary>
        /// <param name="definition">The definition.</param>
        /// <returns>The created <see cref="DefinitionElement"/> instance.</returns>
        [NotNull, UsedImplicitly]
        public static DefinitionElement Create([NotNull] string definition)
        {
            // The whole text is the name unless a bracket pair is found below. "define", "type"
            // and "struct" contain none, so the predefined elements keep Name equal to Definition.
            string name = definition;
            string attribute = null;
            string numberOfElementsString = null;

            // Round brackets are tried first. Square brackets are examined only when no usable "("
            // ... ")" pair exists, so an element carries an attribute or a count, never both.
            int index = definition.IndexOf("(", StringComparison.OrdinalIgnoreCase);
            int index2 = definition.IndexOf(")", StringComparison.OrdinalIgnoreCase);
            // A ")" must come after the first "(". For "a)b(c", index2 is less than index and the
            // whole text stays the name.
            if ((index >= 0) && (index2 > index))
            {
                // For "pos(abs)", index is 3 and index2 is 7, so the attribute is "abs" (length 7
                // - 3 - 1 = 3) and the name is "pos". For "f(a(b))", the first "(" and the first
                // ")" give "a(b". Text after the closing bracket is kept only in Definition.
                attribute = definition.Substring(index + 1, (index2 - index) - 1);
                name = definition.Substring(0, index);
            }
            else
            {
                index = definition.IndexOf("[", StringComparison.OrdinalIgnoreCase);
                index2 = definition.IndexOf("]", StringComparison.OrdinalIgnoreCase);
                if ((index >= 0) && (index2 > index))
                {
                    // "coord[3]" gives count text "3" and name "coord". "x[]" gives an empty count
                    // text, not null.
                    numberOfElementsString = definition.Substring(index + 1, (index2 - index) - 1);
                    name = definition.Substring(0, index);
                }
            }

            return new DefinitionElement(name, definition, attribute, numberOfElementsString);
        }

        /// <summary>
        /// Convert to a string
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The name as a string</returns>
        public static implicit operator string([CanBeNull] DefinitionElement element)
        {
            // A null element converts to null. Otherwise only the name is returned, so "coord[3]"
            // converts to "coord".
            return (element == null) ? null : element.Name;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DefinitionElement"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DefinitionElement"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="DefinitionElement"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public bool Equals([CanBeNull] DefinitionElement other)
        {
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // ReSharper disable once CompareNonConstrainedGenericWithNull
            // Explicitly check for null because of a problem with code-contracts
            if (ReferenceEquals(other, null))
            {   // ReSharper disable HeuristicUnreachableCode
                return false;
                // ReSharper restore HeuristicUnreachableCode
            }

            // The base. call is non-virtual, so it compares name and definition without looping
            // back through the override below. Because Definition holds the full source text,
            // elements made by Create from equal text are always equal.
            bool baseEquals = base.Equals(other);

            return baseEquals && String.Equals(m_Attribute, other.m_Attribute, StringComparison.Ordinal) && String.Equals(m_NumberOfElementsString, other.m_NumberOfElementsString, StringComparison.Ordinal);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DefinitionPart"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DefinitionPart"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="DefinitionPart"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(DefinitionPart other)
        {
            // Routing the base-typed overload here means a DefinitionElement never equals a part
            // of another DefinitionPart subclass.
            return this.Equals(other as DefinitionElement);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DefinitionElement);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        // ReSharper disable NonReadonlyFieldInGetHashCode
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();

            // A null attribute or count leaves the hash unchanged. This is consistent with Equals,
            // where null matches only null.
            if (m_Attribute != null)
            {
                hash = (hash * 397) ^ m_Attribute.GetHashCode();
            }

            if (m_NumberOfElementsString != null)
            {
                hash = (hash * 397) ^ m_NumberOfElementsString.GetHashCode();
            }

            return hash;
        }
        // ReSharper restore NonReadonlyFieldInGetHashCode

        #endregion
    }
}
