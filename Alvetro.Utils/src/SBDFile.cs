using System;
using System.Collections.Generic;
using System.IO;


namespace Alvetro.Utils
{
	/// <summary>
	/// Reads an SBD survey log packet by packet. No file in the project shows the SBD layout, so the
	/// layout read here is the program's own (all numbers little-endian):
	///   file header:  int32 header size in bytes (counting this field), then the rest of the header;
	///   each packet:  PacketHead8_0 (spec[4], int32 size, uint32 rel_time, uint32 abs_sec,
	///                 uint32 abs_usec, uint16 sub packet count), then that many SubPacket6_0
	///                 (byte id, int32 size), then the packet body of 'size' bytes.
	///   start packet (spec[0] 0x53): body begins with NavibatLogHeader8_2, the log start time as
	///                 eight int16 (year, month, day of week, day, hour, minute, second, millisecond).
	/// After open the stream stands at the first packet; after readNextPacket it stands at the body.
	/// </summary>
	public class SBDFile
	{
		public BinaryReader br;
		long bodyStart;
		int bodySize;

		public class PacketHead8_0
		{
			public byte[] spec;
			public int size;
			public uint rel_time;  // milliseconds after the latest start packet
			public uint abs_sec;   // unix seconds
			public uint abs_usec;
		}

		public class SubPacket6_0
		{
			public byte id;
			public int size;
		}

		public class NavibatLogHeader8_2
		{
			public DateTime time;
		}

		public bool open(string fn)
		{
			if (!File.Exists(fn)) return false;
			br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			if (br.BaseStream.Length < 4) { close(); return false; }
			int headerSize = br.ReadInt32();
			if (headerSize < 4 || headerSize > br.BaseStream.Length) { close(); return false; }
			br.BaseStream.Seek(headerSize, SeekOrigin.Begin);
			return true;
		}

		public void close()
		{
			if (br != null) br.Close();
			br = null;
		}

		/// <summary>
		/// Reads the next packet head and its sub packet heads; false at the end of the file.
		/// </summary>
		public bool readNextPacket(out PacketHead8_0 head, out List<SubPacket6_0> subPackets)
		{
			head = null;
			subPackets = null;
			if (br.BaseStream.Length - br.BaseStream.Position < 22) return false;

			head = new PacketHead8_0();
			head.spec = br.ReadBytes(4);
			head.size = br.ReadInt32();
			head.rel_time = br.ReadUInt32();
			head.abs_sec = br.ReadUInt32();
			head.abs_usec = br.ReadUInt32();
			int n = br.ReadUInt16();

			subPackets = new List<SubPacket6_0>();
			for (int i = 0; i < n; i++)
				subPackets.Add(new SubPacket6_0() { id = br.ReadByte(), size = br.ReadInt32() });

			bodyStart = br.BaseStream.Position;
			bodySize = head.size;
			return bodyStart + bodySize <= br.BaseStream.Length;
		}

		/// <summary>
		/// Moves past the body of the packet last read.
		/// </summary>
		public void skipPacket()
		{
			br.BaseStream.Seek(bodyStart + bodySize, SeekOrigin.Begin);
		}

		/// <summary>
		/// The next count bytes, without moving the stream.
		/// </summary>
		public byte[] peak(int count)
		{
			long pos = br.BaseStream.Position;
			byte[] data = br.ReadBytes(count);
			br.BaseStream.Seek(pos, SeekOrigin.Begin);
			return data;
		}

		/// <summary>
		/// Reads the body of a start packet and moves past it.
		/// </summary>
		public NavibatLogHeader8_2 readStart()
		{
			short year = br.ReadInt16();
			short month = br.ReadInt16();
			br.ReadInt16(); // day of week
			short day = br.ReadInt16();
			short hour = br.ReadInt16();
			short minute = br.ReadInt16();
			short second = br.ReadInt16();
			short milli = br.ReadInt16();
			skipPacket();
			return new NavibatLogHeader8_2() { time = new DateTime(year, month, day, hour, minute, second, milli) };
		}
	}
}
