namespace Drametix.SlimPos.Gml
{
    #region Namespace Imports

    using System;
    using JetBrains.Annotations;

    #endregion

    /// <summary>
    /// Enumerates a GML constant
    /// </summary>
    [CLSCompliant(false)]
    [UsedImplicitly]
    internal sealed class GmlConstant : IImmutable, IEquatable<GmlConstant>
    {
        #region Fields

        /// <summary>
        /// The type name
        /// </summary>
        private readonly string m_TypeName;

        /// <summary>
        /// The name of the definition.
        /// </summary>
        private readonly string m_Name;

        /// <summary>
        /// The value
        /// </summary>
        private readonly string m_Value;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GmlConstant"/> class.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public GmlConstant([NotNull] string typeName, [NotNull] string name, [NotNull] string value)
        {
            // All three values must be non-null. GetHashCode dereferences each of them without a
            // check.
            m_TypeName = typeName.NotNull("typeName");
            m_Name = name.NotNull("name");
            m_Value = value.NotNull("value");
        }

        #region Properties

        /// <summary>
        /// Gets the type name.
        /// </summary>
        [NotNull, UsedImplicitly]
        public string TypeName
        {
            get { return m_TypeName; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        [NotNull, UsedImplicitly]
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        [NotNull, UsedImplicitly]
        public string Value
        {
            get { return m_Value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="GmlConstant"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="object"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public override bool Equals([CanBeNull] object obj)
        {
            // Null, or any object that is not a GmlConstant, becomes null here and so compares
            // unequal.
            return Equals(obj as GmlConstant);
        }

        /// <summary>
        /// Determines whether the specified <see cref="GmlConstant"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="GmlConstant"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="GmlConstant"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public bool Equals([CanBeNull] GmlConstant other)
        {
            // ReSharper disable CompareNonConstrainedGenericWithNull
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            // ReSharper restore CompareNonConstrainedGenericWithNull

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // All three parts must match ordinally, so case matters. Two constants with the same
            // name and value but different type names are not equal.
            return string.Equals(m_TypeName, other.m_TypeName, StringComparison.Ordinal) && string.Equals(m_Name, other.m_Name, StringComparison.Ordinal) && string.Equals(m_Value, other.m_Value, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // The multiplications by 397 can overflow. Unchecked lets them wrap instead of
            // throwing, even when the project compiles with overflow checking.
            unchecked
            {
                // The fields hashed here are the ones Equals compares. If Equals changes, this
                // must change with it, or equal constants could hash differently.
                int hashCode = m_TypeName.GetHashCode();
                hashCode = (hashCode * 397) ^ m_Name.GetHashCode();
                hashCode = (hashCode * 397) ^ m_Value.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Determines whether the specified left is equal to right.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns><see langword="true"/> if the specified left is equal to right; otherwise, <see langword="false"/>.</returns>
        [UsedImplicitly]
        public static bool operator ==(GmlConstant left, GmlConstant right)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal before
            // calling Equals(object).
            return Equals(left, right);
        }

        /// <summary>
        /// Determines whether the specified left is not equal to right.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns><see langword="true"/> if the specified left is not equal to right; otherwise, <see langword="false"/>.</returns>
        [UsedImplicitly]
        public static bool operator !=(GmlConstant left, GmlConstant right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
