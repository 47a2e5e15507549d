namespace Drametix.SlimPos
{ 
    using System.IO;
    using System.Text;

    using JetBrains.Annotations;

    /// <summary>
    /// Provides support methods for writing and reading stream content.
    /// </summary>
    internal static class StreamExtensions
    {
        /// <summary>
        ///   Reads a string from the steam based on the length of the string.
        /// </summary>
        /// <param name="stream">Stream from which to read the string.</param>
        /// <param name="length">Length of the string to read.</param>
        /// <returns>String at the current position within the stream.</returns>
        [CanBeNull]
        public static string ReadString([NotNull] this Stream stream, int length = 6)
        {
            ArgumentHelper.AssertNotNull(stream, "stream");

            // The default length of 6 fits the six-digit octal fields of an old-style cpio header.
            var buffer = new byte[length];

            if (stream.Read(buffer, 0, length) == length)
            {
                // Null is returned instead of a partial string when the stream ends early.
                return Encoding.ASCII.GetString(buffer);
            }

            return null;
        }

        /// <summary>
        /// Writes a string to the steam.
        /// </summary>
        /// <param name="stream">Stream onto which to write the string.</param>
        /// <param name="line">String that it needs to written to the steam.</param>
        public static void WriteString([NotNull] this Stream stream, [NotNull] string line)
        {
            ArgumentHelper.AssertNotNull(stream, "stream");
            ArgumentHelper.AssertNotNull(line, "line");

            byte[] buffer = Encoding.ASCII.GetBytes(line);
            stream.Write(buffer, 0, buffer.Length);
        }

        public static void WriteAsOctalString([NotNull] this Stream stream, long value, int length = 6)
        {
            ArgumentHelper.AssertNotNull(stream, "stream");

            // PadLeft never shortens, so a value needing more digits than the length gives a
            // longer field.
            string strValue = System.Convert.ToString(value, 8).PadLeft(length, '0');

            byte[] buffer = Encoding.ASCII.GetBytes(strValue);
            stream.Write(buffer, 0, buffer.Length);
        }
    }
}
