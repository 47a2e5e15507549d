namespace Drametix.SlimPos
{
    using System;
    using System.IO;
    using System.Linq;

    using Drametix.SlimPos.Cpio;

    using JetBrains.Annotations;

    using MsgFormat;

    /// <summary>
    /// Supports the formation of <see cref="T:Drametix.Alvetro.PosReader.PosFile"/> objects.
    /// </summary>
    public sealed class PosFileWriter : IDisposable
    {
        #region Constants

        /// <summary>
        /// Identification file which needs to be present in all POS-archives.
        /// </summary>
        public const string IdentifierFile = ".POSfile_id_DB";

        /// <summary>
        /// Fixed content written as the session file in every archive; the writer never produces
        /// any other session data.
        /// </summary>
        private static readonly byte[] EmptySessionFile = { 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #endregion

        #region Static Fields and Constants

        private bool m_IsDisposed = false;

        private readonly FileStream m_FileStream;

        private readonly DescribedData m_DescribedData;

        private readonly string m_Description;

        private readonly FileStream m_TemporaryStream;

        private int m_TotalRecords;

        private readonly int m_RecordSize;

        private readonly byte[] m_EmptyRecord;

        private readonly DataField[] m_TimeFields;

        #endregion

        #region Construction

        /// <summary>
        ///   Initializes a new instance of the <see cref="PosFileWriter" /> class.
        /// </summary>
        /// <param name="filePath">Path of the file to write to.</param>
        /// <param name="definition">Data definition of the data to write.</param>
        public PosFileWriter([NotNull] string filePath, [NotNull] DataDefinition definition)
        {
            ArgumentHelper.AssertNotNull(filePath, "filePath");
            ArgumentHelper.AssertNotNull(definition, "definition");

            // Records go to a temporary file first, because the record count in the group header
            // is only known after the last record has been written.
            string temporaryPath = Path.GetTempPath() + Guid.NewGuid() + "posgroup";

            // FileMode.Create truncates an existing file, so none of its old bytes remain after
            // the new archive.
            m_FileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            m_TemporaryStream = File.Open(temporaryPath, FileMode.Create, FileAccess.ReadWrite);
            m_DescribedData = new DescribedData(definition);
            m_RecordSize = m_DescribedData.DataSize;

            m_Description = PosFileType.CreateDescription(definition);

            m_EmptyRecord = new byte[m_RecordSize];
            // Only TimeGps fields are converted on write; the reader selects TimeAnsi fields,
            // which is the purpose these fields are given in the description.
            m_TimeFields = m_DescribedData.ObtainFields().Where(x => x.Field.FieldPurpose == FieldPurpose.TimeGps).ToArray();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the data definition belonging to this POS-file writer.
        /// </summary>
        [NotNull]
        public DescribedData Definition
        {
            get { return m_DescribedData; }
        }

        /// <summary>
        /// Gets the total number of records written.
        /// </summary>
        public int TotalRecords
        {
            get { return m_TotalRecords; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the reference to the given record.
        /// </summary>
        /// <remarks>
        /// This method writes the data in the current buffer to the associated POS-file group file.
        /// </remarks>
        public void WriteRecord()
        {
            // Time values are converted in the shared buffer just for the write and then restored,
            // so the caller's record still holds its own time base afterwards.
            var timefields = new double[m_TimeFields.Length];
            for (int i = 0; i < timefields.Length; i++)
            {
                DataField field = m_TimeFields[i];
                timefields[i] = (double)field.Value;
                field.Value = UnixStarfixTimeConverter.ToUnixTime(timefields[i]);
            }
            
            m_TemporaryStream.Write(m_DescribedData.ReadOnlyBufferDirect, 0, m_RecordSize);

            for (int i = 0; i < timefields.Length; i++)
            {
                m_TimeFields[i].Value = timefields[i];
            }

            m_TotalRecords++;
        }

        /// <summary>
        /// Write all records to the output file.
        /// </summary>
        public void Flush()
        {
            // Every flush rewrites the archive from the start, so calling it more than once gives
            // the same archive, including records added in between.
            m_FileStream.Seek(0, SeekOrigin.Begin);

            var writer = new CpioFileWriter(m_FileStream);
            // The identifier file is added first, since every POS archive must contain it.
            writer.AddEmptyFile(IdentifierFile);

            writer.AddFileWithTextContent("description", m_Description);

            WriteGroupFile(writer);
            WriteSessionFile(writer);
            WriteTagFile(writer);

            writer.Close();
        }

        /// <summary>
        /// Disposes this POS archive.
        /// </summary>
        public void Dispose()
        {
            if (!m_IsDisposed)
            {
                try
                {
                    // Flush runs before the temporary stream is closed, because the group file is
                    // copied from it.
                    Flush();
                    m_TemporaryStream.SetLength(0);
                    m_TemporaryStream.Dispose();
                    m_FileStream.Dispose();
                    File.Delete(m_TemporaryStream.Name);
                }
                finally
                {
                    // Disposal is marked done even when a step throws, so a second Dispose never
                    // flushes again.
                    m_IsDisposed = true;
                }
            }
        }

        #endregion

        #region Helper methods

        private void WriteSessionFile([NotNull] CpioFileWriter writer)
        {
            CpioFileStream stream = writer.AddFile("session");
            stream.Write(EmptySessionFile, 0, 6);
            stream.Dispose();
        }

        private void WriteGroupFile([NotNull] CpioFileWriter writer)
        {
            CpioFileStream stream = writer.AddFile("group0");

            var header = new PosHeader(m_RecordSize, m_TotalRecords);
            header.Write(stream);

            // An empty record comes before the data records, so the records written are shifted by
            // one; the reader skips it with its header length and the deleted map counts from one.
            stream.Write(m_EmptyRecord, 0, m_RecordSize);

            m_TemporaryStream.Seek(0, SeekOrigin.Begin);
            m_TemporaryStream.CopyTo(stream);
            // Seeking back to the end lets WriteRecord append more records after a flush.
            m_TemporaryStream.Seek(0, SeekOrigin.End);

            stream.Write(PosHeader.IdentifierAsBytes, 0, 4);

            stream.Dispose();
        }

        private void WriteTagFile([NotNull] CpioFileWriter writer)
        {
            CpioFileStream stream = writer.AddFile("tag");

            // The tag file has two bytes per record.
            var header = new PosHeader(2, m_TotalRecords, null);
            header.Write(stream);

            // Loops to TotalRecords inclusive, writing one more entry than there are records,
            // which matches the leading empty record of the group file.
            for (int i = 0; i <= m_TotalRecords; i++)
            {
                // Write two empty bytes to accommodate class id and reference id.
                stream.WriteByte(0);
                stream.WriteByte(0);
            }

            stream.Write(PosHeader.IdentifierAsBytes, 0, 4);

            stream.Dispose();
        }

        #endregion
    }
}
