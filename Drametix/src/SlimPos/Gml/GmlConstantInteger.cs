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
    internal sealed class GmlConstantInteger : IEquatable<GmlConstantInteger>
    {
        #region Fields

        /// <summary>
        /// The name of the definition.
        /// </summary>
        private readonly string m_Name;

        /// <summary>
        /// The value
        /// </summary>
        private readonly int m_Value;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GmlConstantInteger"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public GmlConstantInteger([NotNull] string name, int value)
        {
            // Only the name is checked. Any int is accepted as the value, including zero and
            // negatives.
            m_Name = name.NotNull("name");
            m_Value = value;
        }

        #region Properties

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
        [UsedImplicitly]
        public int Value
        {
            get { return m_Value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="GmlConstantInteger"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="object"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public override bool Equals([CanBeNull] object obj)
        {
            // Null, or any object that is not a GmlConstantInteger, becomes null here and so
            // compares unequal.
            return Equals(obj as GmlConstantInteger);
        }

        /// <summary>
        /// Determines whether the specified <see cref="GmlConstantInteger"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="GmlConstantInteger"/> to compare with this instance.</param>
        /// <returns><see langword="true"/> if the specified <see cref="GmlConstantInteger"/> is equal to this instance; otherwise, <see langword="false"/>.</returns>
        public bool Equals([CanBeNull] GmlConstantInteger other)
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

            // The name is compared ordinally and the value numerically. The same name with a
            // different value gives a different constant.
            return string.Equals(m_Name, other.m_Name, StringComparison.Ordinal) && m_Value == other.m_Value;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = m_Name.GetHashCode();
                // Int32.GetHashCode returns the value itself. With a name hash h and value 5, the
                // result is (h * 397) ^ 5, wrapping on overflow.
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
        public static bool operator ==(GmlConstantInteger left, GmlConstantInteger right)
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
        public static bool operator !=(GmlConstantInteger left, GmlConstantInteger right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
