using System.IO;
using System.IO.Compression;

namespace Alvetro.Utils
{
    // TIFF compression 8 (Adobe Deflate): each strip or tile is one zlib stream (header, deflate data, Adler-32).
    public partial class TiffWriter
    {
        static void writeZlib(byte[] pixels, Stream stream)
        {
            stream.WriteByte(0x78);
            stream.WriteByte(0x9C);
            using (var d = new DeflateStream(stream, CompressionMode.Compress, true))
                d.Write(pixels, 0, pixels.Length);
            uint a = 1, b = 0;
            foreach (byte x in pixels) { a = (a + x) % 65521; b = (b + a) % 65521; }
            uint adler = (b << 16) | a;
            stream.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
        }
    }
}
