// Stand-in for laszip.net (the LASzip reader for .NET), which no registry serves: the called members only.
// It reads uncompressed LAS files (ASPRS LAS 1.0-1.4: header, scaled X/Y/Z and intensity of each point record);
// LASzip-compressed point data (.laz) is refused with a NotSupportedException.
using System;
using System.IO;

namespace laszip.net
{
    public class laszip_header
    {
        public uint number_of_point_records;
        public ulong extended_number_of_point_records;
        public byte point_data_format;
        public ushort point_data_record_length;
        public uint offset_to_point_data;
        public double x_scale_factor, y_scale_factor, z_scale_factor;
        public double x_offset, y_offset, z_offset;
    }

    public class laszip_point
    {
        public int X, Y, Z;
        public ushort intensity;
    }

    public class laszip_dll
    {
        public laszip_header header = new laszip_header();
        public laszip_point point = new laszip_point();
        private BinaryReader reader;
        private byte[] record;

        /// <summary>Opens the file and reads its header; 0 when it is open.</summary>
        public int laszip_open_reader(string file_name, out bool is_compressed)
        {
            var br = new BinaryReader(new FileStream(file_name, FileMode.Open, FileAccess.Read));
            if (new string(br.ReadChars(4)) != "LASF")
            {
                br.Dispose();
                throw new InvalidDataException(file_name + " is not a LAS file");
            }
            br.BaseStream.Position = 94;
            ushort headerSize = br.ReadUInt16();
            header.offset_to_point_data = br.ReadUInt32();
            br.ReadUInt32(); // number of variable length records
            byte format = br.ReadByte();
            header.point_data_record_length = br.ReadUInt16();
            header.number_of_point_records = br.ReadUInt32();
            br.BaseStream.Position = 131;
            header.x_scale_factor = br.ReadDouble();
            header.y_scale_factor = br.ReadDouble();
            header.z_scale_factor = br.ReadDouble();
            header.x_offset = br.ReadDouble();
            header.y_offset = br.ReadDouble();
            header.z_offset = br.ReadDouble();
            if (headerSize >= 375)
            {
                br.BaseStream.Position = 247;
                header.extended_number_of_point_records = br.ReadUInt64();
            }
            // LASzip marks compressed point data by setting bit 7 (or 6) of the point data format.
            is_compressed = (format & 0xC0) != 0;
            header.point_data_format = (byte)(format & 0x3F);
            if (is_compressed)
            {
                br.Dispose();
                throw new NotSupportedException("LASzip-compressed point data is not supported: " + file_name);
            }
            br.BaseStream.Position = header.offset_to_point_data;
            record = new byte[header.point_data_record_length];
            reader = br;
            return 0;
        }

        /// <summary>Reads the next point record into point.</summary>
        public int laszip_read_point()
        {
            if (reader.Read(record, 0, record.Length) != record.Length)
                throw new EndOfStreamException("LAS file ends before its last point");
            point.X = BitConverter.ToInt32(record, 0);
            point.Y = BitConverter.ToInt32(record, 4);
            point.Z = BitConverter.ToInt32(record, 8);
            point.intensity = BitConverter.ToUInt16(record, 12);
            return 0;
        }

        /// <summary>The current point's scaled and offset coordinates.</summary>
        public int laszip_get_coordinates(double[] coordinates)
        {
            coordinates[0] = point.X * header.x_scale_factor + header.x_offset;
            coordinates[1] = point.Y * header.y_scale_factor + header.y_offset;
            coordinates[2] = point.Z * header.z_scale_factor + header.z_offset;
            return 0;
        }
    }
}
