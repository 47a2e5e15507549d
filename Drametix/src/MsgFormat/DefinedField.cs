using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    /// <summary>
    /// Pairs a field definition with its resolved position and element size in one message layout.
    /// </summary>
    public sealed class DefinedField
    {
        private readonly Field m_Field;
        private readonly int m_Offset;
        private readonly int m_Size;
        private readonly int m_FieldIndex;

        internal DefinedField([NotNull] Field field, int offset, int size, int fieldIndex)
        {
            m_Field = field;
            m_Offset = offset;
            m_Size = size;
            m_FieldIndex = fieldIndex;
        }

        /// <summary>
        /// Gets the field definition.
        /// </summary>
        [NotNull]
        public Field Field
        {
            get { return m_Field; }
        }

        internal int FieldIndex
        {
            get { return m_FieldIndex; }
        }

        /// <summary>
        /// Gets the absolute offset of the field in the memory block.
        /// </summary>
        public int Offset
        {
            get { return m_Offset; }
        }

        /// <summary>
        /// Gets the size of the field in the memory block.
        /// </summary>
        public int Size
        {
            get { return m_Size; }
        }

        /// <summary>
        /// Gets the size of the field in the memory block in bytes, or -1 if the size is dynamic.
        /// </summary>
        internal int TotalSize
        {
            get
            {
                // A dynamic array's length comes from data, so no fixed total size exists and -1
                // is returned instead.
                if (m_Field.FieldPurpose == FieldPurpose.DynamicArray)
                    return -1;

                // Arrays multiply the element size by the count: 4 elements of 8 bytes give 32;
                // non-arrays report just one element.
                return m_Field.NumberOfArrayElements != 0 ? m_Field.NumberOfArrayElements * m_Size : m_Size;
            }
        }

        /// <summary>
        /// If the referenced field is an array, gets a specific element in the array.
        /// </summary>
        /// <param name="entry">Index into the array</param>
        /// <exception cref="InvalidOperationException">Thrown if the field is not an array</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the <paramref name="entry"/>
        /// is greater than the number of entries in the array.</exception>
        [NotNull]
        public DefinedField Element(int entry)
        {
            if (!m_Field.IsArray)
                throw new InvalidOperationException("Field is not an array");

            // Valid entries run from 0 to NumberOfArrayElements - 1 inclusive.
            ArgumentHelper.AssertRange(entry, "entry", 0, m_Field.NumberOfArrayElements - 1);

            // Elements are packed contiguously: entry 3 with size 8 starting at offset 100 sits at
            // 124.
            var offset = m_Offset + entry * m_Size;
            return new DefinedField(new Field(m_Field, entry), offset, m_Size, m_FieldIndex);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "Field: {0}, Offset={1}, Size={2}, FieldIndex={3}",
                                 m_Field, m_Offset, m_Size, m_FieldIndex);
        }
    }
}
