using System;
using System.Collections.Generic;
using System.IO;

namespace NaviModel
{
    /// <summary>
    /// Reads the image size and the GeoTIFF tags of a TIFF file's first image (TIFF 6.0 with the
    /// GeoTIFF 1.0 tags): ModelTransformationTag (34264, a 4x4 matrix row by row, null when the
    /// file has none), GeoKeyDirectoryTag (34735, the geo keys) and GeoDoubleParamsTag (34736,
    /// the double values keys point into). The stream is read and closed.
    /// </summary>
    public class GeoTiffReader
    {
        /// <summary>A geo key: its id, the tag holding its value (0: the value is offset itself), count and offset.</summary>
        public class GeoKeyDirectoryEntry
        {
            public int keyid;
            public int tiffTagLocation;
            public int count;
            public int offset;
        }

        public int Width;
        public int Height;
        public double[] transformMatrix;
        public List<GeoKeyDirectoryEntry> geoKeyDirectoryEntries;
        public double[] geoDirectoryData;

        private readonly bool bigEndian;
        private readonly byte[] data;

        public GeoTiffReader(Stream stream)
        {
            using (stream)
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                data = ms.ToArray();
            }
            if (data.Length < 8 || (data[0] != 'I' && data[0] != 'M') || data[0] != data[1])
                throw new InvalidDataException("Not a TIFF file");
            bigEndian = data[0] == 'M';
            if (u16(2) != 42)
                throw new InvalidDataException("Not a classic TIFF file");
            long ifd = u32(4);
            int n = u16(ifd);
            for (int i = 0; i < n; i++)
            {
                long e = ifd + 2 + i * 12;
                int tag = u16(e);
                int type = u16(e + 2);
                int count = (int)u32(e + 4);
                // Values of at most four bytes are held in the entry itself.
                long pos = count * typeSize(type) <= 4 ? e + 8 : u32(e + 8);
                switch (tag)
                {
                    case 256: Width = (int)value(type, pos); break;
                    case 257: Height = (int)value(type, pos); break;
                    case 34264: transformMatrix = doubles(pos, count); break;
                    case 34736: geoDirectoryData = doubles(pos, count); break;
                    case 34735:
                        geoKeyDirectoryEntries = new List<GeoKeyDirectoryEntry>();
                        int keys = u16(pos + 6);
                        for (int k = 0; k < keys && 4 * (k + 1) + 3 < count; k++)
                        {
                            long kp = pos + 8 * (k + 1);
                            geoKeyDirectoryEntries.Add(new GeoKeyDirectoryEntry { keyid = u16(kp), tiffTagLocation = u16(kp + 2), count = u16(kp + 4), offset = u16(kp + 6) });
                        }
                        break;
                }
            }
        }

        private static int typeSize(int type)
        {
            switch (type)
            {
                case 3: case 8: return 2;
                case 4: case 9: case 11: return 4;
                case 5: case 10: case 12: return 8;
                default: return 1;
            }
        }

        private long value(int type, long pos)
        {
            return type == 3 ? u16(pos) : u32(pos);
        }

        private ushort u16(long pos)
        {
            return bigEndian ? (ushort)(data[pos] << 8 | data[pos + 1]) : (ushort)(data[pos] | data[pos + 1] << 8);
        }

        private uint u32(long pos)
        {
            return bigEndian
                ? (uint)(data[pos] << 24 | data[pos + 1] << 16 | data[pos + 2] << 8 | data[pos + 3])
                : (uint)(data[pos] | data[pos + 1] << 8 | data[pos + 2] << 16 | data[pos + 3] << 24);
        }

        private double[] doubles(long pos, int count)
        {
            var ret = new double[count];
            for (int i = 0; i < count; i++)
            {
                var b = new byte[8];
                Array.Copy(data, pos + 8 * i, b, 0, 8);
                if (bigEndian == BitConverter.IsLittleEndian)
                    Array.Reverse(b);
                ret[i] = BitConverter.ToDouble(b, 0);
            }
            return ret;
        }
    }
}
