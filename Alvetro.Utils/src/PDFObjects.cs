using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Alvetro.Utils.PDFObjects
{
    /// <summary>
    /// The innermost stage of a PDF stream's filter chain: passes the bytes on to the file's
    /// stream, and closing it leaves that stream open (the file goes on after "endstream").
    /// </summary>
    public class dummyStream : encodeStream
    {
        public dummyStream(Stream str) : base(str) { }

        public override void Write(byte[] buffer, int offset, int count)
        {
            output.Write(buffer, offset, count);
        }

        public override void Close()
        {
            output.Flush();
        }
    }

    /// <summary>
    /// Reads back what PdfFile wrote into a PDF: the metadata stream (the object of type
    /// METADATA), inflated when it is written /FlateDecode.
    /// </summary>
    public class PdfFileReader
    {
        private readonly byte[] data;
        private readonly string text;

        public PdfFileReader(byte[] pdfFile)
        {
            data = pdfFile;
            // Latin-1 keeps one char per byte, so string positions are byte positions.
            text = Encoding.GetEncoding(28591).GetString(pdfFile);
        }

        /// <summary>The metadata text, or null when the file has none.</summary>
        public string getMetadata()
        {
            int type = text.IndexOf("/Type/METADATA", StringComparison.Ordinal);
            if (type < 0) return null;
            int dictStart = text.LastIndexOf(" obj", type, StringComparison.Ordinal);
            int start = text.IndexOf("stream\n", type, StringComparison.Ordinal);
            if (start < 0) return null;
            start += "stream\n".Length;
            int end = text.IndexOf("endstream", start, StringComparison.Ordinal);
            if (end < 0) return null;
            string dict = text.Substring(Math.Max(0, dictStart), start - Math.Max(0, dictStart));
            int len = end - start;
            if (len > 0 && data[start + len - 1] == '\n') len--;
            if (!dict.Contains("/FlateDecode"))
                return Encoding.UTF8.GetString(data, start, len);
            // Two zlib header bytes precede the raw deflate data.
            using (var ms = new MemoryStream(data, start + 2, Math.Max(0, len - 2)))
            using (var inflate = new DeflateStream(ms, CompressionMode.Decompress))
            using (var sr = new StreamReader(inflate, Encoding.UTF8))
            {
                try
                {
                    return sr.ReadToEnd();
                }
                catch (InvalidDataException)
                {
                    return null;
                }
            }
        }
    }
}
