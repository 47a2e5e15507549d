using JetBrains.Annotations;

namespace Drametix.SlimPos.Cpio
{
    /// <summary>
    /// Provides general cpio entry information.
    /// </summary>
    internal sealed class CpioEntry : IImmutable
    {
        private readonly string m_Name;
        private readonly long m_Size;
        private readonly long m_FileOffset;

        /// <summary>
        /// The size and offset are stored as given and are not checked against the archive.
        /// </summary>
        public CpioEntry([NotNull] string name, long size, long fileOffset)
        {
            m_Name = name.NotNull("name");
            m_Size = size;
            m_FileOffset = fileOffset;
        }

        /// <summary>
        /// Gets the name of the entry.
        /// </summary>
        [NotNull]
        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// Gets the size of the entry in number of bytes.
        /// </summary>
        public long Size
        {
            get
            {
                return m_Size;
            }
        }

        /// <summary>
        /// Gets the offset within the file.
        /// </summary>
        public long FileOffset
        {
            get
            {
                return m_FileOffset;
            }
        }
    }
}
