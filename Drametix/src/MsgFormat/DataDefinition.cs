/*
 * Holds an unchangeable description of a binary record layout and converts it to and from a
 * compact MsgFormat byte block. The description is a flat list of field entries, with matching
 * per-entry offsets and element sizes, plus the record's total size, alignment and a version
 * string. The block is a 16-byte header, then one 10-byte record per field, then a pool of
 * zero-terminated one-byte names that the records point into by index. A private overlay struct
 * copies bytes in and out and byte-swaps multi-byte members when the block uses the other byte
 * order. Nesting is stored inline as start and end marker entries, so GetField, GetFields and
 * Iterate all walk the list while counting depth.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Drametix.Collections;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    public sealed class DataDefinition : IImmutable, IEquatable<DataDefinition>
    {
        /// <summary>
        /// Shared message for every rejection of a malformed byte block in the parsing constructor.
        /// </summary>
        const string NoValidDefinition = "Buffer does not contain a valid data definition";
        internal const string DeletedName = "deleted";
        /// <summary>
        /// Used whenever a definition is built with a null or empty version, so m_Version is never
        /// empty from that constructor.
        /// </summary>
        internal const string DefaultVersion = "1.01.01";
        /// <summary>
        /// Number of version characters kept when serializing; the eighth byte of the header's
        /// version slot holds the terminator.
        /// </summary>
        internal const int VersionLength = 7;
        /// <summary>
        /// Expected value of the header's first byte; parsing rejects any block whose first byte
        /// differs, and serializing always writes it.
        /// </summary>
        const byte MsgFormatVersion = 3;
        /// <summary>
        /// Byte size of one per-field record in the block, matching the Size of MessageFormatField.
        /// </summary>
        const int SizeOfField = 10;
        /// <summary>
        /// Byte size of the block header, matching the Size of MessageFormatHeader; field records
        /// start right after it.
        /// </summary>
        const int SizeOfHeader = 16;
        /// <summary>
        /// Alignment is stored as a single byte in the block, so values above 255 do not survive a
        /// round trip through GetMessageFormatDefinition.
        /// </summary>
        readonly int m_Alignment;
        readonly int m_DataSize;
        readonly string m_Version;
        /// <summary>
        /// Entries in layout order, including start/end markers; m_FieldOffsets and m_FieldSizes
        /// are read by the same index as this list.
        /// </summary>
        readonly ImmutableList<Field> m_Fields;
        /// <summary>
        /// Offset of each entry; GetField and GetFields treat -1 as an unknown offset and keep it
        /// as -1 instead of adding to it.
        /// </summary>
        readonly ImmutableList<int> m_FieldOffsets;
        /// <summary>
        /// Size of one element of each entry; array positions are found by multiplying this by the
        /// element index.
        /// </summary>
        readonly ImmutableList<int> m_FieldSizes;

        public int Alignment
        {
            get { return m_Alignment; }
        }

        public int DataSize
        {
            get { return m_DataSize; }
        }

        [NotNull]
        public string Version
        {
            get { return m_Version; }
        }

        [NotNull]
        public IEnumerable<Field> RawFields
        {
            get { return m_Fields; }
        }

        /// <summary>
        /// Create a definition from prepared field metadata.
        /// </summary>
        /// <param name="fields">Fields of the definition</param>
        /// <param name="fieldOffsets">Offsets of fields</param>
        /// <param name="fieldSizes">Sizes of fields</param>
        /// <param name="numberOfFields">number of fields</param>
        /// <param name="dataSize">calculated size of aggregate structure</param>
        /// <param name="alignment">radius to align to</param>
        /// <param name="version">Version of the data definition</param>
        public DataDefinition(
            [NotNull] IList<Field> fields,
            [NotNull] IList<int> fieldOffsets,
            [NotNull] IList<int> fieldSizes,
            int numberOfFields,
            int dataSize,
            int alignment,
            [NotNull] string version)
        {
            // Only null checks and non-negative counts are enforced; the three lists are not
            // checked to have the same length. The lists are turned into unchangeable copies with
            // ToImmutableList.
            ArgumentHelper.AssertNotNull(fieldSizes, "fieldSizes");
            ArgumentHelper.AssertNotNull(fieldOffsets, "fieldOffsets");
            ArgumentHelper.AssertNotNull(fields, "fields");
            ArgumentHelper.AssertNotNull(version, "version");
            ArgumentHelper.AssertPositiveOrZero(numberOfFields, "numberOfFields");
            ArgumentHelper.AssertPositiveOrZero(dataSize, "dataSize");
            m_Alignment = alignment;
            m_DataSize = dataSize;
            // An empty version is replaced by DefaultVersion rather than stored, matching the
            // default constructor.
            m_Version = string.IsNullOrEmpty(version) ? DefaultVersion : version;
            m_Fields = fields.ToImmutableList();
            m_FieldOffsets = fieldOffsets.ToImmutableList();
            m_FieldSizes = fieldSizes.ToImmutableList();
        }

        /// <summary>
        /// An empty definition: no entries, zero data size, alignment 1 and the default version.
        /// </summary>
        public DataDefinition()
        {
            m_Alignment = 1;
            m_DataSize = 0;
            m_Version = DefaultVersion;
            m_Fields = ImmutableList<Field>.Empty;
            m_FieldOffsets = ImmutableList<int>.Empty;
            m_FieldSizes = ImmutableList<int>.Empty;
        }

        [NotNull]
        unsafe static string GetCString(byte* pointer)
        {
            // Reads bytes until the first zero byte and widens each byte to a char, so only
            // one-byte characters come back unchanged; the caller must make sure a terminator
            // exists.
            StringBuilder name = new StringBuilder();
            while (*pointer != 0)
            {
                name.Append((char) *pointer);
                pointer++;
            }
            return name.ToString();
        }

        [NotNull]
        unsafe static string GetCString(byte* pointer, int maximumLength)
        {
            // Stops at the first zero byte or after maximumLength bytes, whichever comes first, so
            // a name with no terminator at the end of a buffer stays inside the given length.
            StringBuilder name = new StringBuilder();
            for (int index = 0; index < maximumLength && pointer[index] != 0; index++)
            {
                name.Append((char) pointer[index]);
            }
            return name.ToString();
        }

        unsafe static int PutCString(byte* pointer, [NotNull] string value)
        {
            // Writes each character as its low byte, then a zero terminator, and returns the count
            // of bytes written including the terminator. A null or empty value writes only the
            // terminator and returns 1, which is why GetMessageFormatDefinition counts one byte
            // per name plus its length.
            int index = 0;
            if (!string.IsNullOrEmpty(value))
            {
                for (; index < value.Length; index++)
                {
                    pointer[index] = (byte) value[index];
                }
            }
            pointer[index++] = 0;
            return index;
        }

        static short Swap(short value)
        {
            // Swaps the two bytes; the value is cast to ushort first so the right shift does not
            // drag in sign bits. Example: 0x1234 becomes 0x3412, and -2 (0xFFFE) becomes 0xFEFF.
            return (short) ((ushort) value >> 8 | value << 8);
        }

        static ushort Swap(ushort value)
        {
            // Example: 0x00FF becomes 0xFF00; the high bits left over from the left shift are cut
            // off by the ushort cast.
            return (ushort) (value >> 8 | value << 8);
        }

        /// <summary>
        /// One 10-byte field record as stored in the block. For enumeration members the
        /// NumberOfElements and Offset slots together carry a 32-bit value instead of a count and
        /// an offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2, Size = 10)]
        struct MessageFormatField
        {
            public FieldType Type;
            public FieldPurpose Purpose;
            public short NumberOfElements;
            public ushort NameIndex;
            public ushort Size;
            public ushort Offset;

            /// <summary>
            /// Only the 16-bit members are reversed; Type and Purpose are left as stored.
            /// </summary>
            public void Swap()
            {
                NumberOfElements = DataDefinition.Swap(NumberOfElements);
                NameIndex = DataDefinition.Swap(NameIndex);
                Size = DataDefinition.Swap(Size);
                Offset = DataDefinition.Swap(Offset);
            }
        }

        /// <summary>
        /// The 16-byte block header: magic byte, alignment byte, data size, 8-byte version text,
        /// total block size and field count. FormatSize sits at byte 12, which FromNative reads
        /// directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2, Size = 16)]
        unsafe struct MessageFormatHeader
        {
            public byte Magic;
            public byte Alignment;
            public ushort DataSize;
            public fixed byte Version[8];
            public ushort FormatSize;          // Size of format definition block in bytes
            public ushort NumberOfFields;      // number of Fields in this format

            /// <summary>
            /// Magic, Alignment and the version bytes are single bytes and need no swap, so only
            /// the three 16-bit counts are reversed.
            /// </summary>
            public void Swap()
            {
                DataSize = DataDefinition.Swap(DataSize);
                FormatSize = DataDefinition.Swap(FormatSize);
                NumberOfFields = DataDefinition.Swap(NumberOfFields);
            }
        }

        /// <summary>
        /// Lays the header view and the field view over the same 16 bytes, so bytes copied in by
        /// SetData can be read as either struct, and values set through a view can be copied out by
        /// GetData. The field view covers only the first 10 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct MessageFormatAccessor
        {
            private const int MaximumDataSize = 16;
            [FieldOffset(0)]
            unsafe fixed byte m_Data[MaximumDataSize];
            [FieldOffset(0)]
            public MessageFormatHeader Header;
            [FieldOffset(0)]
            public MessageFormatField Field;

            /// <summary>
            /// Copies the first numberOfBytes bytes of the overlay into newData starting at offset.
            /// Callers pass SizeOfHeader or SizeOfField, never more than the 16-byte buffer.
            /// </summary>
            public unsafe void GetData([NotNull] byte[] newData, int offset, int numberOfBytes)
            {
                ArgumentHelper.AssertNotNull(newData, "newData");
                fixed (byte* data = m_Data)
                {
                    fixed (byte* dest = &newData[offset])
                    {
                        for (int index = 0; index < numberOfBytes; index++)
                        {
                            dest[index] = data[index];
                        }
                    }
                }
            }

            /// <summary>
            /// Loads numberOfBytes bytes from newData at offset into the start of the overlay;
            /// bytes past numberOfBytes keep earlier contents, which the field view never reads.
            /// </summary>
            public unsafe void SetData([NotNull] byte[] newData, int offset, int numberOfBytes)
            {
                ArgumentHelper.AssertNotNull(newData, "newData");
                fixed (byte* data = m_Data)
                {
                    fixed (byte* source = &newData[offset])
                    {
                        for (int index = 0; index < numberOfBytes; index++)
                        {
                            data[index] = source[index];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses a block produced by GetMessageFormatDefinition or by native code. nonNative means
        /// the 16-bit values are in the opposite byte order and are swapped before use. Every
        /// structural check throws ArgumentException with NoValidDefinition.
        /// </summary>
        public unsafe DataDefinition(
            [NotNull]byte[] messageFormatDefinition,
            bool nonNative)
        {
            ArgumentHelper.AssertNotNull(messageFormatDefinition, "messageFormatDefinition");
            if (messageFormatDefinition.Length < SizeOfHeader)
            {
                throw new ArgumentException(NoValidDefinition, "messageFormatDefinition");
            }
            MessageFormatAccessor accessor = new MessageFormatAccessor();
            // The header is copied into the overlay first so its members can be read as typed
            // values.
            accessor.SetData(messageFormatDefinition, 0, SizeOfHeader);
            if (nonNative)
            {
                accessor.Header.Swap();
            }
            // Magic is a single byte, so it can be checked after the swap without being affected
            // by it.
            int magic = accessor.Header.Magic;
            if (magic != MsgFormatVersion)
            {
                throw new ArgumentException(NoValidDefinition, "messageFormatDefinition");
            }
            ushort formatSize = accessor.Header.FormatSize;
            ushort numberOfFields = accessor.Header.NumberOfFields;
            // The declared block size must at least hold the header and all field records.
            // Example: 3 fields need 16 + 3*10 = 46 bytes.
            if (formatSize < SizeOfHeader + numberOfFields*SizeOfField)
            {
                throw new ArgumentException(NoValidDefinition, "messageFormatDefinition");
            }
            // The declared size must also fit in the array actually given, so no record is read
            // past its end.
            if (formatSize > messageFormatDefinition.Length)
            {
                throw new ArgumentException(NoValidDefinition, "messageFormatDefinition");
            }
            m_Alignment = accessor.Header.Alignment;
            m_DataSize = accessor.Header.DataSize;
            // Reads at most 8 bytes of version text, stopping early at a terminator.
            m_Version = GetCString(accessor.Header.Version, VersionLength + 1);
            if (numberOfFields == 0)
            {
                m_Fields = ImmutableList<Field>.Empty;
                m_FieldOffsets = ImmutableList<int>.Empty;
                m_FieldSizes = ImmutableList<int>.Empty;
            }
            else
            {
                Field[] fields = new Field[numberOfFields];
                int[] fieldOffsets = new int[numberOfFields];
                int[] fieldSizes = new int[numberOfFields];
                // The name pool runs from just after the last field record to the end of the
                // array, not to FormatSize, so every NameIndex is bounded by this length.
                int nameAreaLength = messageFormatDefinition.Length - (SizeOfHeader + numberOfFields*SizeOfField);
                fixed (byte* v = &messageFormatDefinition[SizeOfHeader + numberOfFields*SizeOfField])
                {
                    for (int index = 0; index < numberOfFields; index++)
                    {
                        // The same overlay is reloaded for each record; it now holds field data in
                        // its first 10 bytes instead of the header.
                        accessor.SetData(messageFormatDefinition, SizeOfHeader + index*SizeOfField, SizeOfField);
                        if (nonNative)
                        {
                            accessor.Field.Swap();
                        }
                        int noOfElements = accessor.Field.NumberOfElements;
                        int offsetToField;
                        if (accessor.Field.Type == FieldType.EnumerationMember)
                        {
                            // For enumeration members the 16-bit count slot and the Offset slot
                            // are joined into one 32-bit value: the count slot's low 16 bits, plus
                            // Offset shifted left by 16 (the value of SizeOfHeader). Example:
                            // count slot 5 and Offset 1 give 65541. Such entries get an offset of
                            // 0.
                            noOfElements = (accessor.Field.NumberOfElements & ushort.MaxValue) | accessor.Field.Offset << SizeOfHeader;
                            offsetToField = 0;
                        }
                        else
                        {
                            offsetToField = accessor.Field.Offset;
                        }
                        int nameIndex = accessor.Field.NameIndex;
                        // A name index outside the pool means the block is malformed; within the
                        // pool, GetCString is limited to the bytes left after the index.
                        if (nameIndex >= nameAreaLength)
                        {
                            throw new ArgumentException(NoValidDefinition, "messageFormatDefinition");
                        }
                        fields[index] = new Field(accessor.Field.Type, accessor.Field.Purpose, noOfElements,
                            GetCString(&v[nameIndex], nameAreaLength - nameIndex));
                        fieldOffsets[index] = offsetToField;
                        fieldSizes[index] = accessor.Field.Size;
                    }
                }
                m_Fields = fields.ToImmutableList();
                m_FieldOffsets = fieldOffsets.ToImmutableList();
                m_FieldSizes = fieldSizes.ToImmutableList();
            }
        }

        /// <summary>
        /// Parses a block in native byte order.
        /// </summary>
        public DataDefinition([NotNull] byte[] messageFormatDefinition)
            : this(messageFormatDefinition, false)
        { }

        [NotNull]
        public static DataDefinition FromNative(IntPtr messageFormatDefinition)
        {
            ArgumentHelper.AssertNotNull(messageFormatDefinition, "messageFormatDefinition");
            // Reads the 16-bit FormatSize at byte 12 of the native header in native order and
            // casts it to ushort, so sizes above 32767 are not treated as negative. It then copies
            // exactly that many bytes and parses them in native order.
            ushort formatSize = (ushort) Marshal.ReadInt16(messageFormatDefinition,
                SizeOfHeader - 4);
            byte[] messageFormatRaw = new byte[formatSize];
            Marshal.Copy(messageFormatDefinition, messageFormatRaw, 0, formatSize);
            return new DataDefinition(messageFormatRaw);
        }

        [NotNull]
        public unsafe byte[] GetMessageFormatDefinition(bool nonnative)
        {
            // Each name takes its length plus one terminator byte in the pool, and null or empty
            // names still take one byte. Example: names "a" and "bc" need 2 + 3 = 5 bytes.
            int totalNameLength = 0;
            for (int index = 0; index < m_Fields.Count; index++)
            {
                string name = m_Fields[index].Name;
                if (!string.IsNullOrEmpty(name))
                {
                    totalNameLength += name.Length;
                }
                totalNameLength++;
            }
            // Example: two fields named "a" and "bc" give 16 + 2*10 + 5 = 41 bytes.
            int totalSize = SizeOfHeader + m_Fields.Count*SizeOfField + totalNameLength;
            // Header sizes are 16-bit, so a data size or block size above 65535 cannot be written
            // and the method throws instead of truncating.
            if (m_DataSize > ushort.MaxValue || totalSize > ushort.MaxValue)
            {
                throw new NotSupportedException("Current Definition exceeds Starfix.Classic MsgFormat limitations");
            }
            byte[] messageFormatDefinition = new byte[totalSize];
            MessageFormatAccessor accessor = new MessageFormatAccessor();
            accessor.Header.Magic = MsgFormatVersion;
            accessor.Header.Alignment = (byte) m_Alignment;
            accessor.Header.DataSize = (ushort) m_DataSize;
            accessor.Header.FormatSize = (ushort) totalSize;
            accessor.Header.NumberOfFields = (ushort) m_Fields.Count;
            // Each character is written as one byte. The version is cut to 7 characters so it fits
            // the 8-byte slot with the terminator.
            PutCString(accessor.Header.Version, m_Version.Length > VersionLength ? m_Version.Substring(0, VersionLength) : m_Version);
            // The header must be swapped before it is copied out, and copied out before the
            // overlay is reused for field records, which overwrite its first 10 bytes.
            if (nonnative)
            {
                accessor.Header.Swap();
            }
            accessor.GetData(messageFormatDefinition, 0, SizeOfHeader);
            if (m_Fields.Count == 0)
            {
                return messageFormatDefinition;
            }
            // v points at the start of the name pool; stringStart is the pool-relative index given
            // to each field record as NameIndex.
            fixed (byte* v = &messageFormatDefinition[SizeOfHeader + m_Fields.Count*SizeOfField])
            {
                int stringStart = 0;
                for (int index = 0; index < m_Fields.Count; index++)
                {
                    Field field = m_Fields[index];
                    accessor.Field.Type = field.FieldType;
                    accessor.Field.Purpose = field.FieldPurpose;
                    // NameIndex is set from the running pool position before this field's name is
                    // written and stringStart moves past it.
                    accessor.Field.NameIndex = (ushort) (stringStart);
                    accessor.Field.Size = (ushort) (m_FieldSizes[index]);
                    // Reverse of the parse: the low 16 bits of the enumeration member's value go
                    // into the count slot and the high 16 bits into the Offset slot, so the offset
                    // list is not written for such entries. Example: 65541 is stored as 5 and 1.
                    if (field.FieldType == FieldType.EnumerationMember)
                    {
                        accessor.Field.NumberOfElements = (short) (field.NumberOfArrayElements & ushort.MaxValue);
                        accessor.Field.Offset = (ushort) (field.NumberOfArrayElements >> 16 & ushort.MaxValue);
                    }
                    else
                    {
                        accessor.Field.NumberOfElements = (short) (field.NumberOfArrayElements);
                        accessor.Field.Offset = (ushort) (m_FieldOffsets[index]);
                    }
                    // Names are written directly into the output array through v; only the 10-byte
                    // record goes through the overlay.
                    stringStart += PutCString(&v[stringStart], field.Name);
                    // Swapping happens after every value is set and before the copy out, so the
                    // record bytes come out in the requested byte order.
                    if (nonnative)
                    {
                        accessor.Field.Swap();
                    }
                    accessor.GetData(messageFormatDefinition, SizeOfHeader + index*SizeOfField, SizeOfField);
                }
            }
            return messageFormatDefinition;
        }

        [NotNull]
        public byte[] GetMessageFormatDefinition()
        {
            return GetMessageFormatDefinition(false);
        }

        /// <summary>
        /// Index 0 ('.') starts a member of a structure or union, and index 1 ('[') starts an array
        /// index.
        /// </summary>
        static readonly char[] s_Separators = new[] {'.', '['};

        [SuppressMessage(@"Microsoft.Usage",
             @"CA2201:DoNotRaiseReservedExceptionTypes",
             Justification = @"Raises IndexOutOfRangeException when an array index is outside its defined limits"),
         NotNull]
        public DefinedField GetField([NotNull] string name)
        {
            // Resolves a path such as "a.b[2][1].c" to the matching entry and its byte offset. It
            // matches one path segment at a time against entries at the current nesting depth.
            // Array indexes are checked against their bounds, and their offsets are added as each
            // segment is matched.
            ArgumentHelper.AssertNotEmpty(name, "name");
            int invalidFieldOffset = 0;
            // searchName is the first path segment; separtorLocation tracks where the part still
            // to be handled begins.
            int separtorLocation = name.IndexOfAny(s_Separators);
            string searchName = separtorLocation < 0 ? name : name.Substring(0, separtorLocation);

            int level = 0;                                           // zero is the base structure here
            // runninglevel is the nesting depth of the current entry and level is the depth of the
            // segment being searched. Once the structure being searched closes, runninglevel drops
            // below level and the loop ends, so a missing member throws MissingFieldException
            // instead of matching an entry outside that structure.
            for (int index = 0, runninglevel = 0; index < m_Fields.Count && runninglevel >= level; index++)
            {
                Field field = m_Fields[index];
                // An unnamed structure start sets the base offset to its own recorded offset and
                // is not counted as a nesting level.
                if (field.FieldType == FieldType.StructureStart
                    && string.IsNullOrEmpty(field.Name))
                {
                    invalidFieldOffset = m_FieldOffsets[index];
                    continue;
                }
                // Closing a structure or union lowers the depth, never below zero.
                if (field.FieldType == FieldType.StructureEnd
                    || field.FieldType == FieldType.UnionEnd)
                {
                    if (runninglevel > 0)
                    {
                        runninglevel--;
                    }
                    continue;
                }
                // Enumeration members, end markers of enumerations, bit fields and array-index
                // directives, and alignment padding are never matched by name.
                if (field.FieldType == FieldType.EnumerationMember)
                {
                    continue;
                }
                if (field.FieldType == FieldType.EnumerationEnd)
                {
                    continue;
                }
                if (field.FieldType == FieldType.BitFieldEnd)
                {
                    continue;
                }
                if (field.FieldType == FieldType.ArrayIndexEnd)
                {
                    continue;
                }
                if (field.FieldPurpose == FieldPurpose.Align)
                {
                    continue;
                }
                // A name matches only at the depth of the segment being searched, with ordinal
                // comparison, so a member of the same name in another nested structure is not
                // matched.
                if (runninglevel == level && searchName.Equals(field.Name, StringComparison.Ordinal))
                {
                    int numberOfElements = field.NumberOfArrayElements;
                    // Handles each "[n]" that directly follows the matched segment, one dimension
                    // per pass.
                    while (separtorLocation > 0
                           && separtorLocation < name.Length
                           && name[separtorLocation] == s_Separators[1])
                    {
                        // A count of zero marks a field that is not an array, so indexing it
                        // fails.
                        if (field.NumberOfArrayElements == 0)
                        {
                            throw new InvalidOperationException("Field " + field.Name + " is not an arry");
                        }
                        int endOfDirectiveOffset = separtorLocation + 1;
                        while (endOfDirectiveOffset < name.Length && name[endOfDirectiveOffset] != ']')
                        {
                            endOfDirectiveOffset++;
                        }
                        string indexDirective = name.Substring(separtorLocation + 1, endOfDirectiveOffset - separtorLocation - 1);
                        int arrayIndex;
                        // An index with no closing ']' or with text that does not parse as an
                        // invariant-culture integer is rejected.
                        if (endOfDirectiveOffset >= name.Length 
                            || ! int.TryParse(indexDirective, NumberStyles.Integer, CultureInfo.InvariantCulture,
                           out arrayIndex))
                        {
                            throw new IndexOutOfRangeException("Array index is invalid " + indexDirective);
                        }
                        separtorLocation = endOfDirectiveOffset + 1;
                        // The bound uses the absolute element count. DynamicArray fields skip the
                        // upper bound and only negative indexes are rejected, because their real
                        // length is not in the definition.
                        if (arrayIndex < 0 
                            || (arrayIndex >= Math.Abs(field.NumberOfArrayElements) 
                            && field.FieldPurpose != FieldPurpose.DynamicArray ))
                        {
                            throw new IndexOutOfRangeException(arrayIndex.ToString(CultureInfo.InvariantCulture));
                        }
                        // The element's position is index times the per-element size. Example:
                        // "pos[2]" with element size 4 adds 8 to the base offset; the field's own
                        // offset is added once the path ends.
                        if (invalidFieldOffset != -1)
                        {
                            invalidFieldOffset += arrayIndex*m_FieldSizes[index];
                        }
                        // A Dimension entry is followed by the entry for the next dimension, so a
                        // further "[n]" is applied to that next entry's size and count.
                        if (field.FieldType == FieldType.Dimension)
                        {
                            field = m_Fields[++index];
                        }
                        else
                        {
                            // A plain array field has only one dimension, so a second "[n]" is an
                            // error.
                            if (separtorLocation < name.Length && name[separtorLocation] == s_Separators[1])
                            {
                                throw new InvalidOperationException("Field " + field.Name +
                                                                    " has not that many dimensions");
                            }
                            // A fully indexed element is a single value, so the returned field
                            // reports no array elements.
                            numberOfElements = 0;
                        }
                    }
                    // A '.' after the segment needs the matched field to be a structure or union.
                    // Its offset is added, and the search moves one level deeper with the next
                    // segment as searchName.
                    if (separtorLocation > 0 && separtorLocation < name.Length && name[separtorLocation] == s_Separators[0])
                    {
                        if (field.FieldType != FieldType.StructureStart &&
                            field.FieldType != FieldType.UnionStart)
                        {
                            throw new InvalidOperationException(field.Name + " is not a structure");
                        }
                        if (invalidFieldOffset != -1)
                        {
                            invalidFieldOffset += m_FieldOffsets[index];
                        }
                        level++;
                        int nameOffset = separtorLocation + 1;
                        separtorLocation = name.IndexOfAny(s_Separators, nameOffset);
                        searchName = separtorLocation < 0 ? name.Substring(nameOffset) : name.Substring(nameOffset, separtorLocation - nameOffset);
                    }
                    else if (separtorLocation < 0 || separtorLocation >= name.Length)
                    {
                        // End of path: the field's own offset is added to the base. Example: base
                        // 0, "pos[2]" with element size 4 and field offset 8 gives 16.
                        if (invalidFieldOffset != -1)
                        {
                            invalidFieldOffset += m_FieldOffsets[index];
                        }
                        // For a multi-dimensional array, index is moved back to the first
                        // Dimension entry. The returned name, size and index come from that entry,
                        // while the type, purpose and count come from the last matched entry.
                        while (index > 0 && m_Fields[index - 1].FieldType == FieldType.Dimension)
                        {
                            index--;
                        }
                        name = m_Fields[index].Name;
                        return new DefinedField(new Field(field.FieldType, field.FieldPurpose, numberOfElements, name),
                            invalidFieldOffset, m_FieldSizes[index], index);
                    }
                }
                // Start markers raise the depth after matching, so the children of a just-matched
                // structure sit at the new search level.
                if (field.FieldType == FieldType.StructureStart || field.FieldType == FieldType.UnionStart)
                {
                    runninglevel++;
                }
            }
            // Thrown when the list ends, or the searched structure closes, without a full match of
            // the path.
            throw new MissingFieldException(name);
        }

        [NotNull]
        public IList<DefinedField> GetFields([CanBeNull] DefinedField parent, bool expandArrays)
        {
            // Lists the direct children of parent, or the top-level entries when parent is null.
            // Children are the entries at exactly one level below the starting depth; deeper
            // entries are walked over only to keep the depth count right.
            List<DefinedField> result = new List<DefinedField>();
            int levelDepth, levelOffset, index;
            if (parent != null)
            {
                if (parent.FieldIndex >= m_Fields.Count)
                {
                    throw new ArgumentException("Field not part of this definition", "parent");
                }
                // An array parent cannot be expanded; the one-argument overload passes true, so an
                // array parent always throws there.
                if (parent.Field.IsArray)
                {
                    if (expandArrays) { throw new NotImplementedException("Array expansion is not yet implemented and might never be"); }
                }
                // Only start markers can have children; listing begins at the entry right after
                // the parent with depth and target depth both 1.
                switch (parent.Field.FieldType)
                {
                    case FieldType.StructureStart:
                    case FieldType.UnionStart:
                    case FieldType.EnumerationStart:
                    case FieldType.BitFieldStart:
                    case FieldType.ArrayIndexStart:
                        levelDepth = levelOffset = 1;
                        index = parent.FieldIndex + 1;
                        break;
                    default:
                        throw new ArgumentException(
                            "Field Type must indicate the Start of a Structure/Union/Enumeration/BitField", "parent");
                }
            }
            else
            {
                levelDepth = levelOffset = 0;
                index = 0;
            }
            int invalidFieldOffset = 0;
            // The loop ends at the end of the list or when the parent's end marker drops the depth
            // below the target.
            while (index < m_Fields.Count && levelDepth >= levelOffset)
            {
                Field field = m_Fields[index];
                // As in GetField, an unnamed structure start replaces the base offset and is
                // itself left out of the result.
                if (field.FieldType == FieldType.StructureStart
                    && string.IsNullOrEmpty(field.Name))
                {
                    invalidFieldOffset = m_FieldOffsets[index];
                    index++;
                    continue;
                }
                // Every kind of end marker lowers the depth by one, never below zero, and is left
                // out of the result.
                if (field.FieldType == FieldType.StructureEnd
                    || field.FieldType == FieldType.UnionEnd
                    || field.FieldType == FieldType.EnumerationEnd
                    || field.FieldType == FieldType.BitFieldEnd
                    || field.FieldType == FieldType.ArrayIndexEnd)
                {
                    if (levelDepth > 0)
                    {
                        levelDepth--;
                    }
                    index++;
                    continue;
                }
                // Pointer entries are left out of the result and do not change the depth.
                if (field.FieldType == FieldType.Pointer)
                {
                    index++;
                    continue;
                }
                if (levelDepth == levelOffset)
                {
                    // An offset of -1, in the base or the entry, makes the reported offset -1;
                    // otherwise it is the base plus the entry's offset.
                    int fieldOffset = invalidFieldOffset == -1 || m_FieldOffsets[index] == -1
                        ? -1
                        : invalidFieldOffset + m_FieldOffsets[index];
                    DefinedField definedField = new DefinedField(field, fieldOffset, m_FieldSizes[index], index);
                    result.Add(definedField);
                }
                // Start markers are added to the result first, then raise the depth so their own
                // children are not listed. Example: for [start "s", a, end, b] with a null parent
                // the result is s and b.
                if (field.FieldType == FieldType.StructureStart || field.FieldType == FieldType.UnionStart
                    || field.FieldType == FieldType.EnumerationStart || field.FieldType == FieldType.BitFieldStart || field.FieldType == FieldType.ArrayIndexStart)
                {
                    levelDepth++;
                }
                index++;
            }
            return result;
        }

        [NotNull]
        public IList<DefinedField> GetFields([CanBeNull] DefinedField parent)
        {
            return GetFields(parent, true);
        }

        [NotNull]
        public DataDefinition Realign(int alignment)
        {
            // Builds a new definition with the given alignment by passing this whole definition to
            // a fresh DataDefinitionBuilder at offset 0.
            DataDefinitionBuilder builder = new DataDefinitionBuilder();
            builder.Start(alignment);
            builder.Add(this, 0, null);
            return builder.Finish();
        }

        public bool Equals([CanBeNull] DataDefinition other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // Offsets and sizes lists are not part of the comparison; two definitions are equal
            // when alignment, data size, version (ordinal) and the entry sequence match.
            return m_Alignment == other.m_Alignment
                && m_DataSize == other.m_DataSize
                && m_Version.Equals(other.m_Version, StringComparison.Ordinal)
                && m_Fields.SequenceEqual(other.m_Fields);
        }

        /// <summary>
        /// Interate throught the Metadata of the definiton, expanding to handle arrays and callbacks to handle where generated arrays are sized based on the content of another field.
        /// </summary>
        int Iterate(
            [NotNull] string namePrefix,
            int startField,
            int offset,
            bool expandArray,
            int maximumArrayExpansion,
            [CanBeNull] Func<DefinedField, int> arrayReferenceResolver,
            [NotNull] Action<DefinedField> action,
            out int endOffset)
        {
            // Walks entries from startField until a StructureEnd or the end of the list. It calls
            // action for each reported entry and moves offset by the space each entry takes. It
            // returns the number of entries consumed, not counting the stopping StructureEnd, and
            // gives the final offset in endOffset.
            int index = startField;
            int increment;
            int outerArraySize, elementsToProcess;
            for (; index < m_Fields.Count && m_Fields[index].FieldType != FieldType.StructureEnd; index += increment)
            {
                increment = 1;                          // assume we step trough one element on each iteration
                Field originalField = m_Fields[index];
                switch (originalField.FieldType)
                {
                    // Unknown entries are allowed only as alignment padding, which is skipped
                    // without advancing the offset.
                    case FieldType.Unknown:
                        if (originalField.FieldPurpose == FieldPurpose.Align)
                        {
                            continue;
                        }
                        throw new NotSupportedException("Unknown Field Type");
                    case FieldType.StructureStart:
                        break;                          // nothing to check yet
                    // Unions cannot be walked, since their members share space and no single
                    // running offset fits them.
                    case FieldType.UnionStart:
                    case FieldType.UnionEnd:
                        throw new NotSupportedException("Can't iterate over union members");
                    case FieldType.EnumerationStart:
                        break;                          // nothing to check yet
                    case FieldType.EnumerationMember:
                        continue;                       // ignore individual enumeration members
                    case FieldType.EnumerationEnd:
                        continue;                       // ignore End-Markers
                    case FieldType.BitFieldStart:
                        break;
                    case FieldType.BitFieldEnd:
                        continue;                       // ignore End-Markers
                    case FieldType.ArrayIndexStart:
                        continue;                       // ignore individual directives
                    case FieldType.ArrayIndexEnd:
                        continue;                       // ignore End-Markers
                    // Markers, enumeration members and pointers are skipped without a callback or
                    // any change to offset.
                    case FieldType.Pointer:
                        continue;                       // pointers are relocated
                }
                if (originalField.IsArray && expandArray != false)
                {
                    // By default the element count is taken from the definition; an
                    // array-reference field may then replace it.
                    elementsToProcess = outerArraySize = originalField.NumberOfArrayElements;
                    if (index > startField)
                    {
                        // Look for array references
                        int refOffset = offset;
                        // Searches backwards from the entry before the array for an ArrayReference
                        // field, stopping at any earlier array. refOffset is found by subtracting
                        // each passed entry's size from the current offset, so it relies on those
                        // entries lying back to back.
                        for (int referenceIndex = index - 1; referenceIndex >= startField; referenceIndex--)
                        {
                            if (m_Fields[referenceIndex].IsArray)
                            {
                                // only one level of referencing possible, stop if we hit another array
                                break;
                            }
                            refOffset -= m_FieldSizes[referenceIndex];
                            // check for array hints
                            if (m_Fields[referenceIndex].FieldPurpose == FieldPurpose.ArrayReference)
                            {
                                // is there a provider and will it give us any results
                                if (arrayReferenceResolver == null)
                                {
                                    throw new NotImplementedException("Array Reference not implemented yet");
                                }
                                // The resolver gets the reference field and its computed offset
                                // and returns the element count to use.
                                elementsToProcess = arrayReferenceResolver.Invoke(new DefinedField(m_Fields[referenceIndex],
                                    refOffset, m_FieldSizes[referenceIndex], referenceIndex));
                                // For a DynamicArray the resolved count also sets the space the
                                // array takes; for a fixed array it only limits how many elements
                                // are reported, and it may not exceed the defined size.
                                if (originalField.FieldPurpose == FieldPurpose.DynamicArray)
                                {
                                    outerArraySize = elementsToProcess;
                                    break;
                                }
                                if (elementsToProcess > outerArraySize)
                                {
                                    throw new InvalidDataException(
                                        "Obtained number of elements from array reference field exceeds definition");
                                }
                                break;
                            }
                        }
                    }
                    // array access limit
                    if (maximumArrayExpansion > 0 && elementsToProcess > maximumArrayExpansion)
                    {
                        elementsToProcess = maximumArrayExpansion;
                    }
                }
                else
                {
                    elementsToProcess = outerArraySize = 1;
                    // An array reported as one unit still takes the space of all its elements.
                    if (originalField.IsArray && originalField.FieldPurpose != FieldPurpose.DynamicArray)
                    {
                        outerArraySize = originalField.NumberOfArrayElements;
                    }
                }
                // A structure with zero elements to report is skipped whole: the scan counts
                // nested structure starts and ends to find the matching end, and increment moves
                // index just past it.
                if (elementsToProcess == 0 && originalField.FieldType == FieldType.StructureStart)
                {
                    // Skip Structure only if it is not included in the callback to "action"
                    int skip = index + 1;
                    for (int level = 1; skip < m_Fields.Count && level > 0; skip++)
                    {
                        switch (m_Fields[skip].FieldType)
                        {
                            case FieldType.StructureStart:
                                level++;
                                break;
                            case FieldType.StructureEnd:
                                level--;
                                break;
                        }
                    }
                    increment = skip - index;
                }
                // NameResolution
                originalField = new Field(
                    originalField.FieldType,
                    // DynamicArrays get the same treatment as arrays since we do know the number of elements at this moment
                    originalField.FieldPurpose == FieldPurpose.DynamicArray ? FieldPurpose.Normal : originalField.FieldPurpose,
                    originalField.FieldPurpose == FieldPurpose.DynamicArray
                        ? outerArraySize
                        : originalField.NumberOfArrayElements,
                    namePrefix,
                    originalField.Name);

                // Character and string arrays are reported as one entry even when arrays are
                // expanded; the space for the rest of their elements is added after the loop.
                bool isStringType = originalField.FieldType == FieldType.SChar
                    || originalField.FieldType == FieldType.UChar
                    || originalField.FieldType == FieldType.String;
                if (isStringType)
                {
                    elementsToProcess = 1;      // At the moment we do not expand Strings
                }
                // Example: 10 elements of size 4, cap 3, offset 0 give callbacks at 0, 4 and 8,
                // then offset 12, then 40 after the remaining 7 elements are added.
                for (int arrayIndex = 0; arrayIndex < elementsToProcess; arrayIndex++)
                {
                    // When expanding, each element gets its own field built from the array entry
                    // and the element index; otherwise the entry is reported as it stands.
                    DefinedField localCopy = new DefinedField(
                        originalField.IsArray && expandArray != false && !isStringType
                            ? new Field(originalField, arrayIndex)
                            : originalField,
                        offset,
                        m_FieldSizes[index],
                        index);
                    action.Invoke(localCopy);
                    if (originalField.FieldType == FieldType.StructureStart)
                    {
                        // A structure's children are walked by recursion from the same starting
                        // offset, using the reported element's name as prefix. Each array element
                        // of the structure walks the same child entries again.
                        increment = Iterate(
                            localCopy.Field.Name,
                            index + 1,
                            offset,
                            expandArray,
                            maximumArrayExpansion,
                            arrayReferenceResolver,
                            action,
                            out endOffset);
                        // adjust for opening and closing entries
                        increment += 2;
                        // A StructureEnd callback is made after the children, carrying the
                        // structure's own starting offset.
                        action.Invoke(
                            new DefinedField(
                                new Field(FieldType.StructureEnd, originalField.FieldPurpose, 0, originalField.Name), offset,
                                m_FieldSizes[index], index));
                        // offset computed from iterating trough sub-elements in case of pointers
                        offset = endOffset;
                    }
                    else
                    {
                        offset += m_FieldSizes[index];
                    }
                }
                // Adds the space of elements that were not reported, such as those cut by the cap
                // or the unexpanded rest of a string. When every element was reported this adds
                // nothing.
                offset += (outerArraySize - elementsToProcess) * m_FieldSizes[index];
            }
            // The count returned is how many entries the caller must step over; the structure case
            // adds 2 for the start and end markers around it.
            endOffset = offset;
            return index - startField;
        }

        /// <summary>
        /// Iterate over all elements
        /// </summary>
        /// <param name="expandArray">expand arrays if true, handle as a single entity if false</param>
        /// <param name="maximumArrayExpansion">arrays beyond this size will not be sent to the action. only works if expandArrays is active. Set to 0 (zero) to allow unlimited array expansions.</param>
        /// <param name="arrayReferenceResolver">provide a means to determine the number of elements in an array by looking up the size in another field. Insert null to ignore cross-references</param>
        /// <param name="action">callback for all fields</param>
        public void Iterate(
            bool expandArray,
            int maximumArrayExpansion,
            [CanBeNull] Func<DefinedField, int> arrayReferenceResolver,
            [NotNull] Action<DefinedField> action)
        {
            // Walks the whole definition from entry 0 at offset 0 with no name prefix; the final
            // offset is dropped.
            ArgumentHelper.AssertNotNull(action, "action");
            int endOffset;
            Iterate(string.Empty, 0, 0, expandArray, maximumArrayExpansion, arrayReferenceResolver, action, out endOffset);
        }

        /// <summary>
        /// Iterate over all arrays once. Arrays will be reported as single unit, structures and types are expanded
        /// </summary>
        /// <param name="arrayReferenceResolver">provide a means to determine the number of elements in an array by looking up the size in another field. Insert null to ignore cross-references</param>
        /// <param name="action">callback for all elements</param>
        public void Iterate(
            [CanBeNull] Func<DefinedField, int> arrayReferenceResolver,
            [NotNull] Action<DefinedField> action)
        {
            // Arrays are reported as single entries with no expansion cap; structures are still
            // walked into.
            ArgumentHelper.AssertNotNull(action, "action");
            Iterate(false, 0, arrayReferenceResolver, action);
        }
    }
}
