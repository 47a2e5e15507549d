using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;

namespace Drametix.SlimPos.Cpio
{
    /// <summary>
    /// Provides functionality for reading a POSPac OEM archive (CPIO)
    /// </summary>
    internal static class CpioReader
    {
        /// <summary>
        /// Name of the trailer
        /// </summary>
        public const string Trailer = "TRAILER!!!";

        /// <summary>
        /// Reads the headers from the stream in the POS archive format
        /// </summary>
        /// <param name="stream">The stream representing an OEM archive</param>
        [NotNull]
        public static IEnumerable<CpioEntry> ReadHeaders([NotNull] Stream stream)
        {
            CpioEntry entry;
            // The loop ends at the trailer entry or when CpioHeader.Read returns null, so any
            // entries after the trailer are never listed.
            while ((entry = ReadHeader(stream)) != null)
            {
                // The entry is yielded before seeking past its data, so a consumer that reads the
                // stream during iteration moves the position the next header is read from.
                yield return entry;
                if (entry.Size > 0)
                    stream.Seek(entry.Size, SeekOrigin.Current);
            }
        }

        /// <summary>
        /// Reads the headers from the stream in the POS archive format
        /// </summary>
        /// <param name="stream">The stream representing an OEM archive</param>
        /// <returns>Returns null if the trailer was detected</returns>
        [CanBeNull]
        public static CpioEntry ReadHeader([NotNull] Stream stream)
        {
            var header = CpioHeader.Read(stream);

            // The trailer marks the end of the archive and is reported as null, the same as a
            // missing header.
            if (header != null && header.Name != Trailer)
                return new CpioEntry(header.Name, header.FileSize, stream.Position);

            return null;
        }
    }
}
