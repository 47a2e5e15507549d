// Stand-in for laszip.net (the LASzip reader and writer for .NET), which no registry serves: the called members only.
// It reads and writes uncompressed LAS files (ASPRS LAS 1.0-1.4: header, variable length records, point formats 0-10
// with their extra bytes); LASzip-compressed point data (.laz) is refused: the reader throws a NotSupportedException,
// the writer returns an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace laszip.net
{
    public class laszip_header
    {
        public ushort file_source_ID;
        public ushort global_encoding;
        public byte version_major = 1;
        public byte version_minor = 2;
        public byte[] system_identifier = new byte[32];
        /// <summary>
        /// These start as 32 zero bytes, and file_creation_day and file_creation_year start as 0.
        /// laszip.net's clean fills in its own software name and the current date.
        /// </summary>
        public byte[] generating_software = new byte[32];
        public ushort file_creation_day;
        public ushort file_creation_year;
        public ushort header_size = 227;
        public uint number_of_variable_length_records;
        public uint number_of_point_records;
        public uint[] number_of_points_by_return = new uint[5];
        public ulong extended_number_of_point_records;
        public byte point_data_format;
        public ushort point_data_record_length = 20;
        public uint offset_to_point_data = 227;
        public double x_scale_factor = 0.01, y_scale_factor = 0.01, z_scale_factor = 0.01;
        public double x_offset, y_offset, z_offset;
        public double max_x, min_x, max_y, min_y, max_z, min_z;
        public List<laszip_vlr> vlrs = new List<laszip_vlr>();
    }

    public class laszip_vlr
    {
        public ushort reserved;
        public byte[] user_id = new byte[16];
        public ushort record_id;
        public ushort record_length_after_header;
        public byte[] description = new byte[32];
        public byte[] data;
    }

    public class laszip_point
    {
        public int X, Y, Z;
        public ushort intensity;
        public byte return_number;
        public byte number_of_returns_of_given_pulse;
        public byte scan_direction_flag;
        public byte edge_of_flight_line;
        public byte classification;
        public byte synthetic_flag;
        public byte keypoint_flag;
        public byte withheld_flag;
        public sbyte scan_angle_rank;
        public byte user_data;
        public ushort point_source_ID;
        public byte extended_classification_flags;
        public byte extended_scanner_channel;
        public byte extended_classification;
        public byte extended_return_number;
        public byte extended_number_of_returns;
        public short extended_scan_angle;
        public double gps_time;
        public ushort[] rgb = new ushort[4];
        public byte[] wave_packet = new byte[29];
        public int num_extra_bytes;
        public byte[] extra_bytes = new byte[0];
    }

    public class laszip_dll
    {
        // Size of the standard part of a point record by point data format 0-10.
        private static readonly int[] standardSize = { 20, 28, 26, 34, 57, 63, 30, 36, 38, 59, 67 };

        public laszip_header header = new laszip_header();
        public laszip_point point = new laszip_point();
        private BinaryReader reader;
        private BinaryWriter writer;
        private byte[] record;
        private uint pointsWritten;
        private string error;

        public bool HasGPSTime { get { return header.point_data_format != 0 && header.point_data_format != 2; } }
        public bool HasRGB { get { return header.point_data_format == 2 || header.point_data_format == 3 || header.point_data_format == 5 || header.point_data_format == 7 || header.point_data_format == 8 || header.point_data_format == 10; } }
        public bool HasWavePacket { get { return header.point_data_format == 4 || header.point_data_format == 5 || header.point_data_format == 9 || header.point_data_format == 10; } }

        /// <summary>Closes what is open and starts again with an empty header and point; 0 when done.</summary>
        public int laszip_clean()
        {
            reader?.Dispose();
            reader = null;
            writer?.Dispose();
            writer = null;
            header = new laszip_header();
            point = new laszip_point();
            error = null;
            return 0;
        }

        /// <summary>The message of the last error, or null.</summary>
        public string laszip_get_error()
        {
            return error;
        }

        private int fail(string message)
        {
            error = message;
            return 1;
        }

        /// <summary>Opens the file and reads its header and variable length records; 0 when it is open.</summary>
        public int laszip_open_reader(string file_name, out bool is_compressed)
        {
            // A missing file throws from FileStream, and a wrong signature throws
            // InvalidDataException. laszip.net returns 1 for both and leaves the message for
            // laszip_get_error.
            var br = new BinaryReader(new FileStream(file_name, FileMode.Open, FileAccess.Read));
            if (new string(br.ReadChars(4)) != "LASF")
            {
                br.Dispose();
                throw new InvalidDataException(file_name + " is not a LAS file");
            }
            header.file_source_ID = br.ReadUInt16();
            header.global_encoding = br.ReadUInt16();
            // This jumps over the 16 bytes of the project GUID without keeping them. A header read
            // here loses them, and writeHeader puts zeros in their place, while laszip.net keeps
            // them in its project_ID_GUID fields.
            br.BaseStream.Position = 24;
            header.version_major = br.ReadByte();
            header.version_minor = br.ReadByte();
            header.system_identifier = br.ReadBytes(32);
            header.generating_software = br.ReadBytes(32);
            header.file_creation_day = br.ReadUInt16();
            header.file_creation_year = br.ReadUInt16();
            header.header_size = br.ReadUInt16();
            header.offset_to_point_data = br.ReadUInt32();
            header.number_of_variable_length_records = br.ReadUInt32();
            byte format = br.ReadByte();
            header.point_data_record_length = br.ReadUInt16();
            header.number_of_point_records = br.ReadUInt32();
            for (int i = 0; i < 5; i++)
                header.number_of_points_by_return[i] = br.ReadUInt32();
            header.x_scale_factor = br.ReadDouble();
            header.y_scale_factor = br.ReadDouble();
            header.z_scale_factor = br.ReadDouble();
            header.x_offset = br.ReadDouble();
            header.y_offset = br.ReadDouble();
            header.z_offset = br.ReadDouble();
            header.max_x = br.ReadDouble();
            header.min_x = br.ReadDouble();
            header.max_y = br.ReadDouble();
            header.min_y = br.ReadDouble();
            header.max_z = br.ReadDouble();
            header.min_z = br.ReadDouble();
            if (header.header_size >= 375)
            {
                // Of the LAS 1.3 and 1.4 header fields, only the 64-bit point count at byte 247 is
                // read. The waveform start, the extended variable length records and the fifteen
                // per-return counts, which laszip.net reads, stay unset.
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
            br.BaseStream.Position = header.header_size;
            header.vlrs = new List<laszip_vlr>();
            for (uint i = 0; i < header.number_of_variable_length_records; i++)
            {
                var vlr = new laszip_vlr();
                vlr.reserved = br.ReadUInt16();
                vlr.user_id = br.ReadBytes(16);
                vlr.record_id = br.ReadUInt16();
                vlr.record_length_after_header = br.ReadUInt16();
                vlr.description = br.ReadBytes(32);
                vlr.data = br.ReadBytes(vlr.record_length_after_header);
                header.vlrs.Add(vlr);
            }
            br.BaseStream.Position = header.offset_to_point_data;
            record = new byte[header.point_data_record_length];
            point.num_extra_bytes = header.point_data_format < standardSize.Length ? Math.Max(0, record.Length - standardSize[header.point_data_format]) : 0;
            point.extra_bytes = new byte[point.num_extra_bytes];
            reader = br;
            return 0;
        }

        /// <summary>Moves the reader to the point with this index (counted from 0).</summary>
        public int laszip_seek_point(long index)
        {
            if (reader == null)
                return fail("reader is not open");
            reader.BaseStream.Position = header.offset_to_point_data + index * header.point_data_record_length;
            return 0;
        }

        /// <summary>Reads the next point record into point; 1 (see laszip_get_error) when the file has no more.</summary>
        public int laszip_read_point()
        {
            if (reader == null)
                return fail("reader is not open");
            if (reader.Read(record, 0, record.Length) != record.Length)
                return fail("end of file: no point at " + reader.BaseStream.Position);
            byte format = header.point_data_format;
            point.X = BitConverter.ToInt32(record, 0);
            point.Y = BitConverter.ToInt32(record, 4);
            point.Z = BitConverter.ToInt32(record, 8);
            point.intensity = BitConverter.ToUInt16(record, 12);
            int rgbAt, waveAt;
            if (format < 6)
            {
                point.return_number = (byte)(record[14] & 7);
                point.number_of_returns_of_given_pulse = (byte)((record[14] >> 3) & 7);
                point.scan_direction_flag = (byte)((record[14] >> 6) & 1);
                point.edge_of_flight_line = (byte)(record[14] >> 7);
                point.classification = (byte)(record[15] & 31);
                point.synthetic_flag = (byte)((record[15] >> 5) & 1);
                point.keypoint_flag = (byte)((record[15] >> 6) & 1);
                point.withheld_flag = (byte)(record[15] >> 7);
                point.scan_angle_rank = (sbyte)record[16];
                point.user_data = record[17];
                point.point_source_ID = BitConverter.ToUInt16(record, 18);
                if (format != 0 && format != 2)
                    point.gps_time = BitConverter.ToDouble(record, 20);
                rgbAt = format == 2 ? 20 : 28;
                waveAt = format == 4 ? 28 : 34;
            }
            else
            {
                point.extended_return_number = (byte)(record[14] & 15);
                point.extended_number_of_returns = (byte)(record[14] >> 4);
                point.extended_classification_flags = (byte)(record[15] & 15);
                point.extended_scanner_channel = (byte)((record[15] >> 4) & 3);
                point.scan_direction_flag = (byte)((record[15] >> 6) & 1);
                point.edge_of_flight_line = (byte)(record[15] >> 7);
                point.extended_classification = record[16];
                point.user_data = record[17];
                point.extended_scan_angle = BitConverter.ToInt16(record, 18);
                point.point_source_ID = BitConverter.ToUInt16(record, 20);
                point.gps_time = BitConverter.ToDouble(record, 22);
                // The legacy fields carry what fits of the extended ones, as LASzip fills them.
                point.return_number = (byte)Math.Min(7, (int)point.extended_return_number);
                point.number_of_returns_of_given_pulse = (byte)Math.Min(7, (int)point.extended_number_of_returns);
                point.classification = point.extended_classification < 32 ? point.extended_classification : (byte)0;
                point.synthetic_flag = (byte)(point.extended_classification_flags & 1);
                point.keypoint_flag = (byte)((point.extended_classification_flags >> 1) & 1);
                point.withheld_flag = (byte)((point.extended_classification_flags >> 2) & 1);
                point.scan_angle_rank = (sbyte)Math.Max(-90, Math.Min(90, Math.Round(0.006 * point.extended_scan_angle)));
                rgbAt = 30;
                waveAt = format == 9 ? 30 : 38;
            }
            if (HasRGB)
            {
                for (int i = 0; i < 3; i++)
                    point.rgb[i] = BitConverter.ToUInt16(record, rgbAt + 2 * i);
                point.rgb[3] = format == 8 || format == 10 ? BitConverter.ToUInt16(record, 36) : (ushort)0;
            }
            if (HasWavePacket)
                Array.Copy(record, waveAt, point.wave_packet, 0, 29);
            if (point.num_extra_bytes > 0)
                Array.Copy(record, record.Length - point.num_extra_bytes, point.extra_bytes, 0, point.num_extra_bytes);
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

        /// <summary>Closes the reader; the header stays readable.</summary>
        public int laszip_close_reader()
        {
            if (reader == null)
                return fail("reader is not open");
            reader.Dispose();
            reader = null;
            return 0;
        }

        /// <summary>Takes the header's fields for the file to be written; before laszip_open_writer.</summary>
        public int laszip_set_header(laszip_header h)
        {
            if (writer != null)
                return fail("cannot set header after writer was opened");
            // This keeps h itself, where laszip.net copies its fields. laszip_open_writer then
            // rewrites version_minor, header_size, point_data_record_length, the record count and
            // offset_to_point_data in the caller's own object, and later changes to h reach the
            // header being written.
            header = h;
            return 0;
        }

        /// <summary>Adds the GeoAsciiParamsTag record (LASF_Projection 34737); before laszip_open_writer.</summary>
        public int laszip_set_geoascii_params(ushort number, byte[] geoascii_params)
        {
            if (writer != null)
                return fail("cannot set geoascii_params after writer was opened");
            addProjectionVlr(34737, geoascii_params, number);
            return 0;
        }

        /// <summary>Adds the GeoDoubleParamsTag record (LASF_Projection 34736); before laszip_open_writer.</summary>
        public int laszip_set_geodouble_params(ushort number, double[] geodouble_params)
        {
            if (writer != null)
                return fail("cannot set geodouble_params after writer was opened");
            var data = new byte[number * 8];
            Buffer.BlockCopy(geodouble_params, 0, data, 0, data.Length);
            addProjectionVlr(34736, data, data.Length);
            return 0;
        }

        private void addProjectionVlr(ushort recordId, byte[] data, int length)
        {
            header.vlrs.RemoveAll(v => v.record_id == recordId && Encoding.ASCII.GetString(v.user_id).TrimEnd('\0') == "LASF_Projection");
            var vlr = new laszip_vlr { record_id = recordId, record_length_after_header = (ushort)length, data = new byte[length] };
            Array.Copy(data, vlr.data, Math.Min(length, data.Length));
            Array.Copy(Encoding.ASCII.GetBytes("LASF_Projection"), vlr.user_id, 15);
            header.vlrs.Add(vlr);
        }

        /// <summary>Creates the file and writes the header and the variable length records; 0 when it is open.</summary>
        public int laszip_open_writer(string file_name, bool compress)
        {
            if (compress)
                return fail("LASzip compression is not available: " + file_name);
            if (header.point_data_format >= standardSize.Length)
                return fail("point data format " + header.point_data_format + " is not supported");
            if (header.point_data_format >= 6 && header.version_minor < 4)
                header.version_minor = 4;
            header.header_size = (ushort)(header.version_minor >= 4 ? 375 : header.version_minor == 3 ? 235 : 227);
            header.point_data_record_length = (ushort)Math.Max(header.point_data_record_length, standardSize[header.point_data_format]);
            header.number_of_variable_length_records = (uint)header.vlrs.Count;
            uint offset = header.header_size;
            foreach (var vlr in header.vlrs)
                offset += 54u + vlr.record_length_after_header;
            header.offset_to_point_data = offset;
            try
            {
                writer = new BinaryWriter(new FileStream(file_name, FileMode.Create, FileAccess.ReadWrite));
            }
            catch (Exception e)
            {
                return fail("cannot open file '" + file_name + "': " + e.Message);
            }
            writeHeader();
            foreach (var vlr in header.vlrs)
            {
                writer.Write(vlr.reserved);
                writer.Write(vlr.user_id, 0, 16);
                writer.Write(vlr.record_id);
                writer.Write(vlr.record_length_after_header);
                writer.Write(vlr.description, 0, 32);
                writer.Write(vlr.data, 0, vlr.record_length_after_header);
            }
            record = new byte[header.point_data_record_length];
            pointsWritten = 0;
            return 0;
        }

        private void writeHeader()
        {
            long position = writer.BaseStream.Position;
            writer.BaseStream.Position = 0;
            writer.Write(Encoding.ASCII.GetBytes("LASF"));
            writer.Write(header.file_source_ID);
            writer.Write(header.global_encoding);
            writer.Write(new byte[16]);
            writer.Write(header.version_major);
            writer.Write(header.version_minor);
            writer.Write(header.system_identifier, 0, 32);
            writer.Write(header.generating_software, 0, 32);
            writer.Write(header.file_creation_day);
            writer.Write(header.file_creation_year);
            writer.Write(header.header_size);
            writer.Write(header.offset_to_point_data);
            writer.Write(header.number_of_variable_length_records);
            writer.Write(header.point_data_format);
            writer.Write(header.point_data_record_length);
            writer.Write(header.number_of_point_records);
            for (int i = 0; i < 5; i++)
                writer.Write(header.number_of_points_by_return[i]);
            foreach (double d in new[] { header.x_scale_factor, header.y_scale_factor, header.z_scale_factor, header.x_offset, header.y_offset, header.z_offset,
                                         header.max_x, header.min_x, header.max_y, header.min_y, header.max_z, header.min_z })
                writer.Write(d);
            if (header.header_size >= 235)
                writer.Write(0UL); // start of waveform data packet record
            if (header.header_size >= 375)
            {
                writer.Write(0UL); // start of first extended variable length record
                writer.Write(0u);
                writer.Write(Math.Max(header.extended_number_of_point_records, header.number_of_point_records));
                // The fifteen extended per-return counts are always written as zeros, because this
                // header has no field for them; laszip.net writes them from its header.
                writer.Write(new byte[15 * 8]);
            }
            if (position > 0)
                writer.BaseStream.Position = position;
        }

        /// <summary>Copies the fields of p into point, the point the next laszip_write_point writes.</summary>
        public int laszip_set_point(laszip_point p)
        {
            point.X = p.X; point.Y = p.Y; point.Z = p.Z;
            point.intensity = p.intensity;
            point.return_number = p.return_number;
            point.number_of_returns_of_given_pulse = p.number_of_returns_of_given_pulse;
            point.scan_direction_flag = p.scan_direction_flag;
            point.edge_of_flight_line = p.edge_of_flight_line;
            point.classification = p.classification;
            point.synthetic_flag = p.synthetic_flag;
            point.keypoint_flag = p.keypoint_flag;
            point.withheld_flag = p.withheld_flag;
            point.scan_angle_rank = p.scan_angle_rank;
            point.user_data = p.user_data;
            point.point_source_ID = p.point_source_ID;
            point.extended_classification_flags = p.extended_classification_flags;
            point.extended_scanner_channel = p.extended_scanner_channel;
            point.extended_classification = p.extended_classification;
            point.extended_return_number = p.extended_return_number;
            point.extended_number_of_returns = p.extended_number_of_returns;
            point.extended_scan_angle = p.extended_scan_angle;
            point.gps_time = p.gps_time;
            Array.Copy(p.rgb, point.rgb, 4);
            Array.Copy(p.wave_packet, point.wave_packet, 29);
            point.num_extra_bytes = p.num_extra_bytes;
            point.extra_bytes = (byte[])p.extra_bytes.Clone();
            return 0;
        }

        /// <summary>Writes point as the next point record.</summary>
        public int laszip_write_point()
        {
            if (writer == null)
                return fail("writer is not open");
            byte format = header.point_data_format;
            Array.Clear(record, 0, record.Length);
            put(BitConverter.GetBytes(point.X), 0);
            put(BitConverter.GetBytes(point.Y), 4);
            put(BitConverter.GetBytes(point.Z), 8);
            put(BitConverter.GetBytes(point.intensity), 12);
            int rgbAt, waveAt;
            if (format < 6)
            {
                record[14] = (byte)((point.return_number & 7) | (point.number_of_returns_of_given_pulse & 7) << 3 | (point.scan_direction_flag & 1) << 6 | (point.edge_of_flight_line & 1) << 7);
                record[15] = (byte)((point.classification & 31) | (point.synthetic_flag & 1) << 5 | (point.keypoint_flag & 1) << 6 | (point.withheld_flag & 1) << 7);
                record[16] = (byte)point.scan_angle_rank;
                record[17] = point.user_data;
                put(BitConverter.GetBytes(point.point_source_ID), 18);
                if (format != 0 && format != 2)
                    put(BitConverter.GetBytes(point.gps_time), 20);
                rgbAt = format == 2 ? 20 : 28;
                waveAt = format == 4 ? 28 : 34;
            }
            else
            {
                record[14] = (byte)((point.extended_return_number & 15) | (point.extended_number_of_returns & 15) << 4);
                record[15] = (byte)((point.extended_classification_flags & 15) | (point.extended_scanner_channel & 3) << 4 | (point.scan_direction_flag & 1) << 6 | (point.edge_of_flight_line & 1) << 7);
                record[16] = point.extended_classification;
                record[17] = point.user_data;
                put(BitConverter.GetBytes(point.extended_scan_angle), 18);
                put(BitConverter.GetBytes(point.point_source_ID), 20);
                put(BitConverter.GetBytes(point.gps_time), 22);
                rgbAt = 30;
                waveAt = format == 9 ? 30 : 38;
            }
            if (HasRGB)
                for (int i = 0; i < (format == 8 || format == 10 ? 4 : 3); i++)
                    put(BitConverter.GetBytes(point.rgb[i]), rgbAt + 2 * i);
            if (HasWavePacket)
                put(point.wave_packet, waveAt);
            int extra = record.Length - standardSize[format];
            if (extra > 0)
                Array.Copy(point.extra_bytes, 0, record, standardSize[format], Math.Min(extra, point.extra_bytes.Length));
            writer.Write(record);
            pointsWritten++;
            return 0;
        }

        private void put(byte[] bytes, int at)
        {
            Array.Copy(bytes, 0, record, at, bytes.Length);
        }

        /// <summary>Writes the header's fields again over the header of the file being written.</summary>
        public int laszip_update_header(laszip_header h)
        {
            if (writer == null)
                return fail("writer is not open");
            header = h;
            writeHeader();
            return 0;
        }

        /// <summary>Writes the number of points written into the header and closes the file.</summary>
        public int laszip_close_writer()
        {
            if (writer == null)
                return fail("writer is not open");
            header.number_of_point_records = pointsWritten;
            if (header.header_size >= 375)
                header.extended_number_of_point_records = pointsWritten;
            writeHeader();
            writer.Dispose();
            writer = null;
            return 0;
        }
    }
}
