using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    /// <summary>
    /// Field class
    /// </summary>
    public sealed class Field : IImmutable, IEquatable<Field>
    {
        internal const string NotAnArray = "Field is not an array";

        private readonly FieldType m_FieldType;
        private readonly FieldPurpose m_FieldPurpose;
        private readonly int m_NumberOfArrayElements;
        private readonly string m_Name;

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class
        /// </summary>
        /// <param name="field">The field of where this index will refer to.</param>
        /// <param name="arrayIndex">The array index.</param>
        /// <exception cref="ArgumentNullException">if <paramref name="field" /> is <c>null</c></exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="arrayIndex" /> is not in the range of zero and the <see cref="Field.NumberOfArrayElements" />.</exception>
        public Field([NotNull] Field field, int arrayIndex)
        {
            ArgumentHelper.AssertNotNull(field, "field");

            // The array check comes first because a non-array field has a count of zero, which
            // would make the index range below run from 0 to -1.
            if(!field.IsArray)
            {
                throw new InvalidOperationException(NotAnArray);
            }

            if(field.FieldPurpose != FieldPurpose.DynamicArray)
            {
                // A DynamicArray has no fixed size, so any index is accepted for it, even a
                // negative one. For a fixed array of 4 elements, only 0 to 3 pass.
                ArgumentHelper.AssertRange(arrayIndex, "arrayIndex", 0, field.NumberOfArrayElements - 1);
            }

            m_FieldType = field.FieldType;
            m_FieldPurpose = field.FieldPurpose;
            // The element name is the source name plus the index in brackets, formatted
            // invariantly. Field "Items" with index 2 gives "Items[2]".
            m_Name = string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", field.Name, arrayIndex);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class
        /// </summary>
        /// <param name="namePrefix">The name prefix.</param>
        /// <param name="field">The field.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="namePrefix" /> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="field" /> is <c>null</c>.</exception>
        [Obsolete("Use another constructor")]
        public Field([NotNull] string namePrefix, [NotNull] Field field)
        {
            ArgumentHelper.AssertNotNull(namePrefix, "namePrefix");
            ArgumentHelper.AssertNotNull(field, "field");

            m_FieldType = field.FieldType;
            m_FieldPurpose = field.FieldPurpose;
            m_NumberOfArrayElements = field.NumberOfArrayElements;
            // An empty or null prefix keeps the source name as it is. Prefix "Header" with name
            // "Length" gives "Header.Length".
            m_Name = string.IsNullOrEmpty(namePrefix)
                         ? field.Name
                         : string.Format(CultureInfo.InvariantCulture, "{0}.{1}", namePrefix, field.Name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="purpose">The purpose.</param>
        /// <param name="numberOfArrayElements">The number of elements, in case this field is an array.</param>
        /// <param name="name">The name.</param>
        /// <note type="note">
        /// When the <paramref name="type" /> is <see cref="FieldType.EnumerationMember" />, then then
        /// <paramref name="numberOfArrayElements" /> will, regardless its value, always be interpreted
        /// as a value (see <see cref="Field.NumberOfArrayElements" />).
        /// </note>
        /// <note type="note">
        /// If <paramref name="type" /> is not <see cref="FieldType.EnumerationMember" /> then
        /// <paramref name="numberOfArrayElements" /> can not have a negative value
        /// </note>
        public Field(FieldType type, FieldPurpose purpose, int numberOfArrayElements, [CanBeNull] string name)
            : this(type, purpose, numberOfArrayElements, string.Empty, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="purpose">The purpose.</param>
        /// <param name="numberOfArrayElements">The number of elements, in case this field is an array.</param>
        /// <param name="namePrefix">The name prefix.</param>
        /// <param name="name">The name.</param>
        /// <note type="note">
        /// When the <paramref name="type" /> is <see cref="FieldType.EnumerationMember" />, then then
        /// <paramref name="numberOfArrayElements" /> will, regardless its value, always be interpreted
        /// as a value (see <see cref="Field.NumberOfArrayElements" />).
        /// </note>
        /// <note type="note">
        /// If <paramref name="type" /> is not <see cref="FieldType.EnumerationMember" /> then
        /// <paramref name="numberOfArrayElements" /> can not have a negative value
        /// </note>
        internal Field(FieldType type, FieldPurpose purpose, int numberOfArrayElements, [NotNull] string namePrefix, [CanBeNull] string name)
        {
            ArgumentHelper.AssertMember(type, "type");
            ArgumentHelper.AssertMember(purpose, "purpose");

            // For EnumerationMember the count is read as a value, so negatives are allowed there.
            // Every other type needs zero or more, and zero means the field is not an array.
            if (type != FieldType.EnumerationMember)
            {
                ArgumentHelper.AssertPositiveOrZero(numberOfArrayElements, "numberOfArrayElements");
            }

            // A null or empty name is accepted only for the marker types listed below and for
            // None-typed alignment fields. Any other field throws ArgumentNullException, even when
            // the name was empty rather than null.
            if (string.IsNullOrEmpty(name))
            {
                if(    (type != FieldType.StructureStart)
                    && (type != FieldType.StructureEnd)
                    && (type != FieldType.UnionEnd)
                    && (type != FieldType.EnumerationEnd)
                    && (type != FieldType.BitFieldEnd)
                    && (type != FieldType.ArrayIndexStart)
                    && (type != FieldType.ArrayIndexEnd)
                    && ((type != FieldType.Unknown) || (purpose != FieldPurpose.Align)))
                {
                    throw new ArgumentNullException("name", "Name can only be empty for fields with 'end' types");
                }
            }
            else
            {
                switch (type)
                {
                    // These types never keep a name. A name passed in is dropped without error, so
                    // the field compares equal to one built without a name.
                    case FieldType.StructureEnd:
                    case FieldType.UnionEnd:
                    case FieldType.EnumerationEnd:
                    case FieldType.BitFieldEnd:
                    case FieldType.ArrayIndexStart:
                    case FieldType.ArrayIndexEnd:
                        name = string.Empty;
                        break;

                    default:
                        // Alignment fields of any type not listed above also lose their name (see
                        // the else branch), so the identifier rules apply only to non-alignment
                        // fields.
                        if (purpose != FieldPurpose.Align)
                        {
                            switch (type)
                            {
                                // These types skip the identifier check, so their names may
                                // contain characters such as '.', '-' or spaces.
                                case FieldType.EnumerationMember:
                                case FieldType.AssemblyQualifiedTypeName:
                                case FieldType.WellKnownDataFormat:
                                case FieldType.DeviceAlias:
                                    // we allow other names for this particular type of field
                                    break;

                                // Here name is known to be non-empty, so reading name[0] cannot
                                // fail. "_x" and "Value_1" pass. "1x" fails on its first character
                                // and "a-b" on a later one. char.IsLetter accepts any Unicode
                                // letter, not only ASCII ones.
                                default:
                                    {
                                        // we do only allow names that are C#-style names
                                        if (!char.IsLetter(name[0]) && (name[0] != '_'))
                                        {
                                            throw new ArgumentOutOfRangeException("name", name, "First character of a name must be a letter or _");
                                        }

                                        for (int index = 1; index < name.Length; index++)
                                        {
                                            if (!char.IsLetterOrDigit(name[index]) && (name[index] != '_'))
                                            {
                                                throw new ArgumentOutOfRangeException("name", name, "Second and following characters of a name must be letters, '_' or digits");
                                            }
                                        }
                                    }

                                    break;
                            }
                        }
                        else
                        {
                            name = string.Empty;
                        }
                        break;
                }

            }

            m_FieldType = type;
            m_FieldPurpose = purpose;
            m_NumberOfArrayElements = numberOfArrayElements;
            // The prefix is applied only when both the prefix and the name are non-empty, so
            // marker and alignment fields whose names were cleared never gain a dangling "Header."
            // prefix. A null name accepted for a marker type stays null.
            m_Name = string.IsNullOrEmpty(namePrefix) || string.IsNullOrEmpty(name)
                         ? name
                         : string.Format(CultureInfo.InvariantCulture, "{0}.{1}", namePrefix, name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="numberOfArrayElements">The number of elements, in case this field is an array.</param>
        /// <param name="name">The name.</param>
        /// <note type="note">
        /// When the <paramref name="type" /> is <see cref="FieldType.EnumerationMember" />, then then
        /// <paramref name="numberOfArrayElements" /> will, regardless its value, always be interpreted
        /// as a value (see <see cref="Field.NumberOfArrayElements" />).
        /// </note>
        /// <note type="note">
        /// If <paramref name="type" /> is not <see cref="FieldType.EnumerationMember" /> then
        /// <paramref name="numberOfArrayElements" /> can not have a negative value
        /// </note>
        public Field(FieldType type, int numberOfArrayElements, [NotNull] string name)
            : this(type, 0, numberOfArrayElements, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="purpose">The purpose.</param>
        /// <param name="name">The name.</param>
        /// <note type="note">
        /// <see cref="Field.NumberOfArrayElements" /> will always contain the value zero (0).
        /// </note>
        public Field(FieldType type, FieldPurpose purpose, [CanBeNull] string name)
            : this(type, purpose, 0, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <note type="note">
        /// <see cref="Field.NumberOfArrayElements"/> will always contain the value zero (0).
        /// </note>
        public Field(FieldType type, [NotNull] string name) 
            : this(type, FieldPurpose.Normal, 0, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class
        /// </summary>
        /// <param name="type">The type.</param>
        public Field(FieldType type)
            : this(type, FieldPurpose.Normal, 0, null)
        {
        }

        #region Public interface

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        [NotNull]
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public FieldType FieldType
        {
            get { return m_FieldType; }
        }

        /// <summary>
        /// Gets the purpose.
        /// </summary>
        /// <value>
        /// The purpose.
        /// </value>
        public FieldPurpose FieldPurpose
        {
            get { return m_FieldPurpose; }
        }

        /// <summary>
        /// Gets the number of array elements.
        /// </summary>
        /// <value>
        /// The number of array elements.A value of zero (0) means that the field is not an array.
        /// </value>
        public int NumberOfArrayElements
        {
            get { return m_NumberOfArrayElements; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is an array.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is an array; otherwise, <c>false</c>.
        /// </value>
        public bool IsArray
        {
            get 
            {
                // DynamicArray counts as an array whatever its count. Otherwise the field is an
                // array only when the count is non-zero, and EnumerationMember is excluded because
                // its count holds a value.
                return (m_FieldPurpose == FieldPurpose.DynamicArray)
                    // 06047: Enumerations don't have array support
                    || ((m_NumberOfArrayElements != 0) && (m_FieldType != FieldType.EnumerationMember));
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Field: Type={0}, Purpose={1}, NumberOfArrayElements={2}, Name={3}", m_FieldType, m_FieldPurpose, m_NumberOfArrayElements, m_Name);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals([CanBeNull] Field other)
        {
            // All four members take part. Names compare ordinally, so "Length" and "length"
            // differ. A null other gives false.
            return (other != null) && (m_FieldType == other.m_FieldType)
                && (m_FieldPurpose == other.m_FieldPurpose)
                && (m_NumberOfArrayElements == other.m_NumberOfArrayElements)
                && string.Equals(m_Name, other.m_Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals([CanBeNull] object obj)
        {
            // The as-cast turns null or any non-Field object into null, which the typed Equals
            // answers with false.
            return Equals(obj as Field);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Summing the four hashes keeps equal fields at equal hash codes, because Equals
            // compares the same members and the default string hash is ordinal. The name can be
            // null for marker fields built with a null name, so it is guarded here.
            return m_FieldType.GetHashCode() + m_FieldPurpose.GetHashCode() + m_NumberOfArrayElements.GetHashCode() + (m_Name == null ? 0 : m_Name.GetHashCode());
        }

        #endregion
    }
}
