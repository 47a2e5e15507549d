using System;
using System.IO;
using System.Linq;
using Drametix.SlimPos.Cpio;
using JetBrains.Annotations;
using Drametix.MsgFormat;

namespace Drametix.SlimPos
{
    /// <summary>
    ///   Supports the reading of a SlimPos data file.
    /// </summary>
    internal sealed class PosGroupReader : IDisposable
    {
        #region Static Fields and Constants

        /// <summary>
        /// The total length of the header in the data-stream.
        /// </summary>
        private readonly int m_HeaderLength;

        /// <summary>
        /// Stores the fields holding time stamps.
        /// </summary>
        private readonly DataField[] m_TimeFields;

        private readonly FileStream m_Stream;

        private readonly CpioEntry m_EntryInfo;

        private readonly PosHeader m_Header;
        private readonly byte[] m_Buffer;
        private readonly DescribedData m_Data;

        #endregion

        #region Construction

        /// <summary>
        ///   Initializes a new instance of the <see cref="PosGroupReader" /> class.
        /// </summary>
        /// <param name="filePath">Path of the file to read from.</param>
        /// <param name="entryInfo">The information about the group file in the cpio archive structure.</param>
        /// <param name="definition">Definition of the data inside the group.</param>
        public PosGroupReader([NotNull] CpioEntry entryInfo, [NotNull] DataDefinition definition, [NotNull] string filePath)
        {
            ArgumentHelper.AssertNotNull(definition, "definition");

            m_Stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 256 * 1024);
            try
            {
                m_EntryInfo = entryInfo.NotNull("entryInfo");

                // The group header sits at the start of the cpio entry, so the reader positions the
                // shared file stream there before parsing it.
                m_Stream.Seek(entryInfo.FileOffset, SeekOrigin.Begin);
                m_Header = PosHeader.Read(m_Stream, entryInfo.Size);

                // A record size differing from the definition means the definition does not describe
                // this group, and every field offset would be wrong.
                if (m_Header.RecordSize != definition.DataSize)
                {
                    throw new InvalidDataException("Incorrect record size of pos group");
                }

                m_Data = new DescribedData(definition);
                m_TimeFields = m_Data.ObtainFields().Where(x => x.Field.FieldPurpose == FieldPurpose.TimeAnsi).ToArray();

                // Data starts after the fixed 84-byte header and the leading empty record; for example
                // with 40-byte records the first record is at 124 bytes into the entry.
                m_HeaderLength = 84 + m_Header.RecordSize;
                m_Buffer = new byte[m_Header.RecordSize];
            }
            catch
            {
                m_Stream.Dispose();
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets the number of records in the given group.
        /// </summary>
        public int NumberOfRecords
        {
            get { return m_Header.TotalRecords; }
        }

        /// <summary>
        ///   Gets the size of an single record in the cpio entry.
        /// </summary>
        public int RecordSize
        {
            get
            {
                //size includes empty pad byte for four byte alignement
                return (m_Header.RecordSize+3) & (~3);
            }
        }

        /// <summary>
        ///   Gets the fields inside this record that hold time stamps.
        /// </summary>
        [NotNull]
        public DataField[] TimeFields
        {
            get { return m_TimeFields; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the specified record has been flagged as deleted.
        /// </summary>
        /// <param name="recordIndex">Index of the record to verify.</param>
        /// <returns>
        /// <c>true</c> if the specified record is deleted; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDeleted(int recordIndex)
        {
            return m_Header.IsDeleted(recordIndex);
        }

        /// <summary>
        ///   Copies the records at the given index to the buffer provided.
        /// </summary>
        /// <param name="recordIndex">Index of the record to read.</param>
        /// <param name="offset">Position within the buffer to start writing to.</param>
        /// <param name="buffer">Buffer to write the record bytes to.</param>
        public void ReadBytes(int recordIndex, int offset, [NotNull] byte[] buffer)
        {
            ArgumentHelper.AssertNotNull(buffer, "buffer");

            // The multiply is done in long so large record indexes do not overflow int.
            long recordOffset = m_EntryInfo.FileOffset + m_HeaderLength + (long)m_Header.RecordSize * recordIndex;
            // Seeking only when needed keeps reading consecutive records a straight sequential
            // read.
            if (m_Stream.Position != recordOffset)
            {
                m_Stream.Seek(recordOffset, SeekOrigin.Begin);
            }

            // The read count is not checked, so a short read near the end of the entry leaves
            // older bytes in the buffer.
            m_Stream.Read(m_Buffer, 0, m_Header.RecordSize);

            m_Data.SetDataDirect(m_Buffer);

            foreach (DataField field in m_TimeFields)
            {
                var value = (double)field.Value;
                // Zero or negative time stamps are left as they are and not converted, so an empty
                // time stays empty.
                if (value > 0)
                {
                    field.Value = UnixStarfixTimeConverter.ToStarfixTime(value);
                }
            }

            // Copies from the converted data buffer, not from the raw bytes just read, so the
            // caller gets the converted time values.
            Array.Copy(m_Data.ReadOnlyBufferDirect, 0, buffer, offset, m_Header.RecordSize);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            m_Stream.Dispose();
        }

        #endregion
    }
}
