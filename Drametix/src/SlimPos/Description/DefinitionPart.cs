namespace Drametix.SlimPos.Description
{
    #region Namespace Imports

    using System;
    using JetBrains.Annotations;

    #endregion

    /// <summary>
    /// Base class for definition parts
    /// </summary>
    [CLSCompliant(false)]
    [UsedImplicitly]
    internal abstract class DefinitionPart : IImmutable, IEquatable<DefinitionPart>
    {
        #region Fields

        /// <summary>
        /// The name of the part
        /// </summary>
        private readonly string m_Name;

        /// <summary>
        /// The declaration of the part
        /// </summary>
        private readonly string m_Definition;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DefinitionPart"/> class.
        /// </summary>
        /// <param name="name">The part name.</param>
        /// <param name="definition">The part definition.</param>
        protected DefinitionPart([NotNull] string name, [NotNull] string definition)
        {
            // Both name and definition must be non-null. Equals and GetHashCode dereference them
            // without further checks.
            m_Name = name.NotNull("name");
            m_Definition = definition.NotNull("definition");
        }

        #region Properties

        /// <summary>
        /// Gets the declaration of the part
        /// </summary>
        [NotNull, UsedImplicitly]
        public string Definition
        {
            get { return m_Definition; }
        }

        /// <summary>
        /// Gets the part name.
        /// </summary>
        [NotNull, UsedImplicitly]
        public string Name
        {
            get { return m_Name; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public override bool Equals([CanBeNull] object obj)
        {
            // Null, or any object that is not a DefinitionPart, becomes null here and so compares
            // unequal.
            return this.Equals(obj as DefinitionPart);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DefinitionPart"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DefinitionPart"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="DefinitionPart"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public virtual bool Equals([CanBeNull] DefinitionPart other)
        {
            // ReSharper disable once CompareNonConstrainedGenericWithNull
            // Explicitly check for null because of a problem with code-contracts
            if (ReferenceEquals(null, other))
            {   // ReSharper disable HeuristicUnreachableCode
                return false;
                // ReSharper restore HeuristicUnreachableCode
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The comparison is ordinal, so case matters: "Type" and "type" are different parts.
            // Subclasses that add fields override this method to include them.
            return String.Equals(m_Name, other.m_Name, StringComparison.Ordinal) && String.Equals(m_Definition, other.m_Definition, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // This hashes the same two fields that Equals compares, so equal parts hash alike. The
            // multiply by 397 keeps a swapped name and definition from giving the same hash.
            return (m_Name.GetHashCode() * 397) ^ m_Definition.GetHashCode();
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(DefinitionPart left, DefinitionPart right)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal.
            // Otherwise it calls the virtual Equals(object), so subclass overrides apply here too.
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(DefinitionPart left, DefinitionPart right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
