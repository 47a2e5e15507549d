using System.IO;
using System.IO.Compression;

namespace Alvetro.Common.Utils
{
    /// <summary>
    /// Compresses the byte blocks the database stores (map tiles, point blobs). An empty block
    /// stays empty both ways, so a missing row reads back as no data.
    /// </summary>
    public static class CompressionTool
    {
        public static byte[] CompressByteArray(byte[] data)
        {
            if (data.Length == 0) return data;
            using (var output = new MemoryStream())
            {
                using (var gz = new GZipStream(output, CompressionMode.Compress))
                {
                    gz.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] DecompressByteArray(byte[] data)
        {
            if (data.Length == 0) return data;
            using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gz.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
