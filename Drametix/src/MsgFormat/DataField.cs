/*
 * Reads and writes one typed value at a fixed byte offset inside the buffer of a DescribedData,
 * choosing the encoding from the field's FieldType. The Value getter takes the buffer from
 * ReadOnlyBufferDirect, which first runs any data supplier, and decodes it. The setter takes
 * WritableBufferDirect, which throws for read-only data and marks the buffer modified, and encodes
 * into it. Character fields are one byte per character, ended or padded with zero bytes; numbers
 * are read with BitConverter and written through pointers, both in machine byte order. Enumeration
 * members are constants and never touch the buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    /// <summary>
    /// A dynamic described field offers <see cref="Name"/>, <see cref="Value"/> and other metadata.
    /// It allows retrieval and modification of the <see cref="Value"/>. The backing data is
    /// coming from the provided <see cref="DescribedData"/>.
    /// </summary>
    public sealed class DataField
    {
        /// <summary>
        /// Position, size and type of the field; its Offset is used as an absolute index into the
        /// buffer.
        /// </summary>
        private readonly DefinedField m_Field;
        /// <summary>
        /// Owner of the buffer that every read and write goes through; no bytes are cached in this
        /// object.
        /// </summary>
        private readonly DescribedData m_DescribedData;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataField"/> class.
        /// </summary>
        /// <param name="describedData">The described data this <see cref="DataField"/> is based on.</param>
        /// <param name="field">The <see cref="DefinedField"/> that defines the <see cref="DataField"/>.</param>
        public DataField([NotNull] DescribedData describedData, [NotNull] DefinedField field)
        {
            ArgumentHelper.AssertNotNull(describedData, "describedData");
            ArgumentHelper.AssertNotNull(field, "field");

            // A negative offset marks a field whose position is not fixed, so it is rejected here
            // rather than on first access.
            if (field.Offset < 0)
                throw new InvalidOperationException("The offset of the field is not fixed and therefore can't used in a DataField");

            m_Field = field;
            m_DescribedData = describedData;
        }

        [NotNull]
        public IList<DataField> ObtainFields()
        {
            // DescribedData expands an array into one DataField per element; otherwise it lists
            // the child fields shifted by this field's offset, skipping alignment fields and
            // fields named "deleted".
            return m_DescribedData.ObtainFields(this);
        }

        [NotNull]
        private string ExtractStringFromField([NotNull] byte[] buffer)
        {
            // NumberOfArrayElements is the fixed character capacity; zero or negative means no
            // fixed length, so reading may run to the end of the buffer, e.g. offset 10 in a
            // 32-byte buffer allows up to 22 characters.
            var fieldCount = (int)m_Field.Field.NumberOfArrayElements;
            var maximumLength = fieldCount <= 0 ? buffer.Length - m_Field.Offset : fieldCount;
            var value = new char[maximumLength];

            var index = 0;
            for (; index < maximumLength; index++)
            {
                var character = buffer[m_Field.Offset + index];
                // The first zero byte ends the string; without one, all maximumLength bytes are
                // taken.
                if (character == 0)
                    break;

                // Each byte becomes the char with the same code, 0 to 255; no text decoding is
                // applied.
                value[index] = (char)character;
            }

            // index counts only the bytes before the terminator, so bytes 'A', 'B', 0 yield a
            // two-character string.
            return new string(value, 0, index);
        }

        [NotNull]
        public object ExtractValueFromField([NotNull] byte[] buffer)
        {
            ArgumentHelper.AssertNotNull(buffer, "buffer");
            object value;
            // The boxed result type follows the field type: SChar gives int, UChar uint, SInt16
            // short, UInt16 ushort, the 32-bit cases int or uint, and the floating cases float or
            // double.
            switch (m_Field.Field.FieldType)
            {
            case FieldType.String:
                value = ExtractStringFromField(buffer);
                break;
            case FieldType.SChar:
            case FieldType.UChar:
                // A char field with array elements is a character array and is returned as a
                // string; a single char is returned as a number.
                if (m_Field.Field.NumberOfArrayElements != 0)
                {
                    value = ExtractStringFromField(buffer);
                }
                else
                {
                    uint fieldValue = buffer[m_Field.Offset];
                    if (m_Field.Field.FieldType == FieldType.SChar)
                    {
                        // Sign extension by hand: byte 0xF0 has bit 7 set, becomes 0xFFFFFFF0 and
                        // is returned as int -16, while 0x70 stays 112.
                        var sign = (fieldValue & 0x80) != 0;
                        if (sign)
                            fieldValue |= 0xffffff00;
                        value = (int)fieldValue;
                    }
                    else
                    {
                        value = fieldValue;
                    }
                }
                break;
            case FieldType.SInt16:
                value = BitConverter.ToInt16(buffer, m_Field.Offset);
                break;
            case FieldType.UInt16:
                value = BitConverter.ToUInt16(buffer, m_Field.Offset);
                break;
            case FieldType.SInt32:
            // Enumeration and bit-field starts are stored as a signed 32-bit integer.
            case FieldType.EnumerationStart:
            case FieldType.BitFieldStart:
                value = BitConverter.ToInt32(buffer, m_Field.Offset);
                break;
            case FieldType.UInt32:
                value = BitConverter.ToUInt32(buffer, m_Field.Offset);
                break;
            case FieldType.Single:
                value = BitConverter.ToSingle(buffer, m_Field.Offset);
                break;
            case FieldType.Double:
                value = BitConverter.ToDouble(buffer, m_Field.Offset);
                break;
            default:
                // Any other type, including EnumerationMember, has no stored value here; Value
                // returns members before reaching this.
                throw new InvalidOperationException("Can't get value for field with type " + m_Field.Field.FieldType);
            }

            return value;
        }

        private void StoreStringIntoField([NotNull] byte[] buffer, [NotNull] string value)
        {
            var valueLength = value.Length;

            var fieldCount = (int)m_Field.Field.NumberOfArrayElements;
            // With no fixed length the field takes the string plus one zero byte, so "AB" writes 3
            // bytes; with a fixed length of 4, "HELLO" is cut to "HEL" and byte 3 is zero, keeping
            // room for the terminator.
            var maximumLength = fieldCount <= 0 ? valueLength + 1 : fieldCount;

            // Strings are fixed length, force the maximum length by truncating or padding
            if (valueLength >= maximumLength)
                valueLength = maximumLength - 1;

            // The cast keeps only the low byte of each char, so characters above 255 lose their
            // high bits.
            for (var index = 0; index < valueLength; index++)
                buffer[m_Field.Offset + index] = (byte)value[index];

            // Pad out the remainder of the buffer with zeros
            for (var index = valueLength; index < maximumLength; index++)
                buffer[m_Field.Offset + index] = 0;
        }

        public void StoreValueIntoField([NotNull] byte[] buffer, [NotNull] object value)
        {
            ArgumentHelper.AssertNotNull(value, "value");
            ArgumentHelper.AssertNotNull(buffer, "buffer");

            switch (m_Field.Field.FieldType)
            {
            case FieldType.String:
                StoreStringIntoField(buffer, (string)value);
                break;
            case FieldType.SChar:
            case FieldType.UChar:
                // Mirrors the read side: a char array expects a string, and the direct cast throws
                // for any other value type.
                if (m_Field.Field.NumberOfArrayElements != 0)
                {
                    StoreStringIntoField(buffer, (string)value);
                }
                else
                {
                    // Convert.ToSByte and ToByte throw OverflowException outside -128..127 or
                    // 0..255; a signed value is stored as its two's-complement byte, e.g. -16
                    // becomes 0xF0.
                    if (m_Field.Field.FieldType == FieldType.SChar)
                        buffer[m_Field.Offset] = (byte)Convert.ToSByte(value, CultureInfo.CurrentCulture);
                    else
                        buffer[m_Field.Offset] = Convert.ToByte(value, CultureInfo.CurrentCulture);
                }
                break;
            case FieldType.SInt16:
            case FieldType.UInt16:
            case FieldType.SInt32:
            case FieldType.UInt32:
            case FieldType.Single:
            case FieldType.Double:
            case FieldType.EnumerationStart:
            case FieldType.BitFieldStart:
                unsafe
                {
                    // Pinning keeps the buffer from moving while the pointer is written; indexing
                    // buffer at Offset throws if that offset lies outside the array.
                    fixed (byte* localBuffer = &buffer[m_Field.Offset])
                    {
                        // Repeats the outer case list so each type writes its own width of 2, 4 or
                        // 8 bytes; Convert.ChangeType throws for values that can't be converted or
                        // don't fit, and parses strings with the current culture.
                        switch (m_Field.Field.FieldType)
                        {
                        case FieldType.SInt16:
                            *(Int16*)localBuffer = (Int16)Convert.ChangeType(value, typeof(Int16), CultureInfo.CurrentCulture);
                            break;
                        case FieldType.UInt16:
                            *(UInt16*)localBuffer = (UInt16)Convert.ChangeType(value, typeof(UInt16), CultureInfo.CurrentCulture);
                            break;
                        case FieldType.SInt32:
                        case FieldType.EnumerationStart:
                        case FieldType.BitFieldStart:
                            *(Int32*)localBuffer = (Int32)Convert.ChangeType(value, typeof(Int32), CultureInfo.CurrentCulture);
                            break;
                        case FieldType.UInt32:
                            *(UInt32*)localBuffer = (UInt32)Convert.ChangeType(value, typeof(UInt32), CultureInfo.CurrentCulture);
                            break;
                        case FieldType.Single:
                            *(Single*)localBuffer = (Single)Convert.ChangeType(value, typeof(Single), CultureInfo.CurrentCulture);
                            break;
                        case FieldType.Double:
                            *(Double*)localBuffer = (Double)Convert.ChangeType(value, typeof(Double), CultureInfo.CurrentCulture);
                            break;
                        }
                    }
                }
                break;
            default:
                throw new InvalidOperationException("Can't get value for field with type " + m_Field.Field.FieldType);
            }
        }

        [NotNull]
        public DefinedField DefinedField
        {
            get { return m_Field; }
        }

        /// <summary>
        /// Gets the field from the <see cref="DefinedField"/>.
        /// </summary>
        [NotNull]
        public Field Field
        {
            get { return m_Field.Field; }
        }

        /// <summary>
        /// Gets or sets the value of the field.
        /// </summary>
        [NotNull]
        public object Value
        {
            get
            {
                // An enumeration member is a constant whose value is kept in
                // NumberOfArrayElements, so it is returned without reading the buffer.
                if (m_Field.Field.FieldType == FieldType.EnumerationMember)
                    return m_Field.Field.NumberOfArrayElements;

                // Each get goes through ReadOnlyBufferDirect, which calls the data supplier when
                // one was given, so every read sees the supplier's latest fill.
                var buffer = m_DescribedData.ReadOnlyBufferDirect;
                var value = ExtractValueFromField(buffer);
                return value;
            }
            set
            {
                if (m_Field.Field.FieldType == FieldType.EnumerationMember)
                    throw new InvalidOperationException("Field is a constant");

                // WritableBufferDirect throws for read-only data and sets BufferModified before
                // the store, so the flag is set even when the conversion then throws.
                var buffer = m_DescribedData.WritableBufferDirect;
                StoreValueIntoField(buffer, value);
            }
        }
    }
}
