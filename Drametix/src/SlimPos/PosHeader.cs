using System;
using System.IO;
using Drametix.Collections;
using JetBrains.Annotations;

namespace Drametix.SlimPos
{
    /// <summary>
    /// The header of each non empty record file within the POS archive.
    /// </summary>
    internal sealed class PosHeader
    {
        #region Constants

        /// <summary>
        /// Represents the prefix in the SlimPos file format identifying headers and trailers.
        /// </summary>
        public const string Identifier = "01BD";
        /// <summary>
        /// Little-endian integer form of the same four identifier bytes as IdentifierAsBytes.
        /// </summary>
        public const int IdentifierAsInteger = 0x44423130;

        /// <summary>
        /// Gets the prefix in the SlimPos file format identifying headers and trailers as bytes.
        /// </summary>
        [NotNull]
        public static readonly byte[] IdentifierAsBytes = { 0x30, 0x31, 0x42, 0x44};

        /// <summary>
        /// The length of the POS Identifier.
        /// </summary>
        public const int IdentifierLength = 4;

        /// <summary>
        /// Fixed header size: identifier, record size and record count, a deleted-map size at
        /// offset 12, and a closing identifier at offset 80.
        /// </summary>
        public const int StaticLength = 84;

        #endregion

        private readonly int m_RecordSize;
        private readonly int m_TotalRecords;
        private readonly ImmutableList<byte> m_DeletedRecordTable;

        /// <summary>
        ///   Initializes a new instance of the <see cref="PosHeader" /> class.
        /// </summary>
        /// <param name="recordSize">Size of the record, including padding bytes.</param>
        /// <param name="totalRecords">Total number of records.</param>
        /// <param name="deletedRecordTable">Lookup table containing the bits that are on when deleted.</param>
        public PosHeader(int recordSize, int totalRecords, [CanBeNull] ImmutableList<byte> deletedRecordTable = null)
        {
            m_RecordSize = recordSize;
            m_TotalRecords = totalRecords;
            m_DeletedRecordTable = deletedRecordTable;
        }

        public int RecordSize
        {
            get { return m_RecordSize; }
        }

        /// <summary>
        ///   Gets the total number of records stored the header.
        /// </summary>
        public int TotalRecords
        {
            get { return m_TotalRecords; }
        }

        /// <summary>
        /// Determines whether the the given record contains deleted information.
        /// </summary>
        /// <param name="record">Record to determine in respect to the deleted table.</param>
        /// <returns>
        /// <c>true</c> if [is deleted] [the specified record]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDeleted(int record)
        {
            // Bit index is shifted by one because entry 0 is the empty record in front of the
            // data; for example record 7 is bit 0 of byte 1.
            int adjustedRecord = record + 1;
            // A missing table means no record is deleted.
            return (m_DeletedRecordTable != null) && ((m_DeletedRecordTable[adjustedRecord / 8] & (1 << (adjustedRecord & 7))) != 0);
        }

        #region Public Methods

        private static void Write([NotNull] byte[] buffer, int offset, int value)
        {
            // BitConverter uses the machine byte order, which is little-endian on the platforms
            // .NET Framework runs on.
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, sizeof(int));
        }
        
        /// <summary>
        /// Writes this header to the stream provided.
        /// </summary>
        /// <param name="stream">Stream that the header needs to be written to.</param>
        public void Write([NotNull] Stream stream)
        {
            ArgumentHelper.AssertNotNull(stream, "stream");

            byte[] buffer = new byte[StaticLength];
            Write(buffer, 0, IdentifierAsInteger);
            Write(buffer, IdentifierLength, m_RecordSize);
            Write(buffer, IdentifierLength + 4, m_TotalRecords);
            // The deleted-map size at offset 12 is left zero, so a written header never announces
            // a deleted map even when a table was passed in.
            Write(buffer, IdentifierLength + 76, IdentifierAsInteger);
            stream.Write(buffer, 0, StaticLength);
        }

        /// <summary>
        /// Reads the header from a stream
        /// </summary>
        /// <param name="stream">Stream to read the header from.</param>
        /// <param name="fileSize">Size of the file for reading trailer.
        /// Forced to 0 when data size is unknown at start of operation (this seems to be the case when not writing to a physical disk drive on NTFS).
        /// </param>
        /// <returns>Parsed Pos Header instance.</returns>
        [NotNull]
        public static PosHeader Read([NotNull] Stream stream, long fileSize)
        {
            ArgumentHelper.AssertNotNull(stream, "stream");

            byte[] buffer = new byte[StaticLength];
            if (stream.Read(buffer, 0, StaticLength) != StaticLength)
            {
                throw new InvalidDataException("Unable to read the full pos header.");
            }

            int id = BitConverter.ToInt32(buffer, 0);
            if (id != IdentifierAsInteger)
            {
                throw new InvalidDataException("Unable to find header identifier.");
            }

            int recordSize = BitConverter.ToInt32(buffer, IdentifierLength);
            int totalRecords = BitConverter.ToInt32(buffer, IdentifierLength + 4);
            // Only whether the map size is zero matters; the map length itself is derived from the
            // record count.
            int deletedSize = BitConverter.ToInt32(buffer, IdentifierLength + 8);

            if (recordSize < 0 || totalRecords < 0)
            {
                throw new InvalidDataException("Invalid record size or number of records in pos header.");
            }

            // Read closing header identifier
            id = BitConverter.ToInt32(buffer, IdentifierLength + 76);
            if (id != IdentifierAsInteger)
            {
                throw new InvalidDataException("Unable to find header identifier.");
            }

            // Obtain deleted records, when necessary.            
            ImmutableList<byte> deletedRecordTable = deletedSize == 0 ? null : ReadDeletedRecordTable(stream, fileSize, totalRecords);

            return new PosHeader(recordSize, totalRecords, deletedRecordTable);
        }

        [NotNull]
        private static ImmutableList<byte> ReadDeletedRecordTable([NotNull] Stream stream, long fileSize, int totalRecords)
        {
            // One bit per record plus the leading empty record, rounded up to whole bytes; for
            // example 10 records need 2 bytes.
            long columnLength = ((long)totalRecords + 1 + 7) / 8;
            // With no known entry size the map is located from the end of the stream, which only
            // works when the entry is the last data in the stream.
            long available = fileSize == 0 ? stream.Length : fileSize - StaticLength;
            // The map is framed by an identifier on both sides, hence the extra 8 bytes.
            if (totalRecords < 0 || columnLength + 8 > available)
            {
                throw new InvalidDataException("Invalid size of map of deleted records");
            }

            int deletedColumnLength = (int)columnLength;
            var deletedTable = new byte[deletedColumnLength];
            var buffer = new byte[4];

            if (fileSize == 0)
            {
                stream.Seek(-deletedColumnLength - 8, SeekOrigin.End);
            }
            else
            {
                // Relative to the position just after the header, this lands at the map's leading
                // identifier at the end of the entry.
                stream.Seek(fileSize - StaticLength - deletedColumnLength - 8, SeekOrigin.Current);
            }

            if (stream.Read(buffer, 0, 4) != 4 || BitConverter.ToInt32(buffer, 0) != IdentifierAsInteger)
            {
                throw new InvalidDataException("Unable to locate start of map of deleted records");
            }

            if (stream.Read(deletedTable, 0, deletedColumnLength) != deletedColumnLength)
            {
                throw new InvalidDataException("Unable to read map of deleted records");
            }

            if (stream.Read(buffer, 0, 4) != 4 || BitConverter.ToInt32(buffer, 0) != IdentifierAsInteger)
            {
                throw new InvalidDataException("Unable to locate end of map of deleted records");
            }

            return ImmutableList.ToImmutableList(deletedTable);
        }

        #endregion
    }
}
