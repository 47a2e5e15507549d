/*
 * Converts between strings and fixed-width ASCII byte fields. Pack copies at most size characters
 * into a zero-filled array of exactly size bytes, and Unpack reads back up to the first zero byte.
 * Pack followed by Unpack therefore returns any ASCII text shorter than the field unchanged.
 * ReadAscii and WriteAscii apply the same pair to a BinaryReader or BinaryWriter.
 */
using System;
using System.IO;
using System.Text;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    /// <summary>
    /// Methods to deal with Ascii indicated strings
    /// </summary>
    public static class Ascii
    {
        private static readonly Encoding Encoding = Encoding.ASCII;

        /// <summary>
        /// Converts bytes to Ascii
        /// </summary>
        [NotNull]
        public static string Unpack([NotNull] byte[] bytes)
        {
            ArgumentHelper.AssertNotNull(bytes, "bytes");

            // A zero byte ends the text; with none, the whole array is decoded.
            var indexOfZeroChar = Array.IndexOf<byte>(bytes, 0);
            if (indexOfZeroChar == -1)
                return Encoding.GetString(bytes);
            return Encoding.GetString(bytes, 0, indexOfZeroChar);
        }

        /// <summary>
        /// Pack
        /// </summary>
        [NotNull]
        public static byte[] Pack([NotNull] string text, int size)
        {
            ArgumentHelper.AssertNotNull(text, "text");

            var output = new byte[size];
            // Longer text is cut and shorter text leaves zero padding: Pack("ABCDE", 3) gives
            // "ABC" with no terminator, and Pack("AB", 4) gives 'A','B',0,0.
            int bytesToUse = Math.Min(size, text.Length);
            Encoding.GetBytes(text, 0, bytesToUse, output, 0);
            return output;
        }


        /// <summary>
        /// Read ascii field
        /// </summary>
        [NotNull]
        public static string ReadAscii([NotNull] this BinaryReader reader, int size)
        {
            ArgumentHelper.AssertNotNull(reader, "reader");

            var bytes = reader.ReadBytes(size);
            return Unpack(bytes);
        }

        /// <summary>
        /// Write ascii field
        /// </summary>
        public static void WriteAscii([NotNull] this BinaryWriter writer, [NotNull] string text, int size)
        {
            ArgumentHelper.AssertNotNull(writer, "writer");
            ArgumentHelper.AssertNotNull(text, "text");

            var value = Pack(text, size);
            writer.Write(value);
        }
    }
}
