/*
 * Serves water-column fan images for each head from the .wcd file beside the configured file,
 * found by swapping its extension. Every query first calls updateIndex, which rebuilds the Index
 * only when the configured path differs from the one it was built for. Building scans the whole
 * .wcd once, keeping only packages of type 107. It groups them by system serial into heads and by
 * ping number into pings, each of which remembers its byte span. A request then re-reads one
 * ping's span and turns its beams into a FanImage with one column per beam and one row per sample.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Runtime.CompilerServices;

namespace NaviModel.Watercolumn.Lormemex
{
	class LormemexProvider : ImageProvider
	{
		string fn;
		/// <summary>
		/// Starts empty with a null fn, so queries before SetFile find no heads and updateIndex
		/// does not rebuild.
		/// </summary>
		Index index = new Index();

		internal override string getFileOrFolderAssociated() => fn;

		public override void SetFile(string wcd_file) => fn = wcd_file;

		internal override bool isValid()
		{
			updateIndex();
			return index.isValid();
		}

		internal override List<HeadInfo> getHeadInfo()
		{
			updateIndex();
			return index.getHeadInfo();
		}

		public override FanImage getImageAtPingNumber(int head, int ping)
		{
			updateIndex();
			return index.getImageAtPingNumber(head, ping);
		}

		public override FanImage getImageAtIndex(int head, int i)
		{
			updateIndex();
			return index.getImageAtIndex(head, i);
		}

		public override DateTime getTimeAtIndex(int head, int i)
		{
			updateIndex();
			return index.getTimeAtIndex(head, i);
		}

		public override FanImage getImageNearestTime(int head, DateTime t)
		{
			updateIndex();
			return index.getImageNearestTime(head, t);
		}

		public override TimeRange getTimeRange()
		{
			updateIndex();
			return index.getTimeRange();
		}

		public override string getOptionName() => "Lormemex";

		/// <summary>
		/// Only the path is stored; the next query after loading sees a path different from the
		/// index's and rescans.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			ser.SerializeFile(ref fn, "File", "");
		}

		/// <summary>
		/// Plain string comparison: a new path causes a full rescan, while the same path is never
		/// rescanned, even if the file changed on disk.
		/// </summary>
		void updateIndex()
		{
			if (fn == index.fn)
				return;

			index = new Index(fn);
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addFile("File", "fn", ".all", null);
		}

		class Index
		{
			public string fn;
			List<Head> heads = new List<Head>();

			public Index()
			{
			}

			/// <summary>
			/// Reads packages in sequence until one ends exactly at file length. Any exception,
			/// including the structural checks in ReadingInfo, is logged and ends the scan, and the
			/// heads collected so far are kept.
			/// </summary>
			public Index(string allfile)
			{
				fn = allfile;
				string wcdfile = Path.ChangeExtension(allfile, ".wcd");
				try
				{
					int start = Environment.TickCount;
					using (var br = new BinaryReader(new FileStream(wcdfile, FileMode.Open, FileAccess.Read)))
					{
						var ri = new ReadingInfo(new Swapper(br, false));
						while (ri.nextPackage())
						{
							if (ri.type == 107)
								onWatercolumn(ri);
						}
					}
					double seconds = (Environment.TickCount - start) * 0.001;
					GlobalSingleton.LogMessage("Indexed in " + seconds.ToString("F1") + " s");
				}
				catch (Exception ex)
				{
					GlobalSingleton.LogError("gbkre " + ex.Message);
				}
			}

			/// <summary>
			/// Both values are split by repeated division. The date's last two decimal digits give
			/// the day, the next two the month and the rest the year. Example: 45296789 ms gives
			/// 789 ms; 45296 s gives 56 s; 754 min gives 34 min, which leaves 12 h, i.e.
			/// 12:34:56.789.
			/// </summary>
			DateTime GetLormemexTime(uint yyyymmdd, uint milliseconds_since_midnight)
			{
				uint date = yyyymmdd;
				int day = (int)(date % 100u);
				date /= 100u;
				int month = (int)(date % 100u);
				int year = (int)(date / 100u);

				uint time = milliseconds_since_midnight;
				int millisecond = (int)(time % 1000u);
				time /= 1000u;
				int second = (int)(time % 60u);
				time /= 60u;
				int minute = (int)(time % 60u);
				int hour = (int)(time / 60u);

				return new DateTime(year, month, day, hour, minute, second, millisecond);
			}

			/// <summary>
			/// Used while indexing with a ushort serial: it finds or appends the head, so a head
			/// exists only once a package for it has been seen.
			/// </summary>
			Head getHead(ushort serial)
			{
				foreach (var head in heads)
				{
					if (head.serial == serial)
						return head;
				}

				var created = new Head(serial);
				heads.Add(created);
				return created;
			}

			/// <summary>
			/// The whole package is parsed only so that readPackageEnd can check its layout;
			/// transmit entries and beams are thrown away. Consecutive packages with the same ping
			/// number on one head extend a single PingInfo, and fileposend moves to the end of the
			/// newest one. The span from fileposbeg to fileposend therefore covers all of that
			/// ping's datagrams and anything stored between them.
			/// </summary>
			void onWatercolumn(ReadingInfo ri)
			{
				var bg = new BitGrabber(ri.readAllPackageBytes(), false);
				var hdr = new header(bg);
				for (int i = 0; i < hdr.numTransmitNtx; i++)
					new Ntx(bg);
				for (int i = 0; i < hdr.numBeamsNrx; i++)
					new Nrx(bg);
				ri.readPackageEnd(bg);

				DateTime t = GetLormemexTime(hdr.time, hdr.ms);
				Head head = getHead(hdr.systemserial);
				PingInfo ping = head.getPingInfo(hdr.pingno);
				if (ping == null)
				{
					ping = new PingInfo(t, hdr.pingno, ri.packagepos);
					head.pings.Add(ping);
				}
				ping.fileposend = ri.nextpackageposition;
				ping.Add(new PingChunk(t, hdr.pingno, hdr.datagramnumber, ri.packagepos, ri.nextpackageposition));
			}

			internal FanImage getImageNearestTime(int head, DateTime t)
			{
				if (heads.Count == 0)
					return null;
				return getHead(head).getNearestImage(t, fn);
			}

			internal FanImage getImageAtPingNumber(int head, int pingno)
			{
				if (heads.Count == 0)
					return null;
				return getHead(head).getImageAtPingNumber(pingno, fn);
			}

			internal FanImage getImageAtIndex(int head, int index)
			{
				if (heads.Count == 0)
					return null;
				return getHead(head).getImageAtIndex(index, fn);
			}

			internal DateTime getTimeAtIndex(int head, int index)
			{
				if (heads.Count == 0)
					return DateTime.MinValue;
				return getHead(head).getTimeAtIndex(index);
			}

			/// <summary>
			/// Queries pass an int, which binds to this overload and not the ushort one, so lookups
			/// never create heads; an unknown id gives null.
			/// </summary>
			Head getHead(int id)
			{
				foreach (var head in heads)
				{
					if (head.serial == id)
						return head;
				}
				return null;
			}

			internal bool isValid() => heads.Count > 0;

			internal List<HeadInfo> getHeadInfo()
			{
				var result = new List<HeadInfo>();
				foreach (var head in heads)
				{
					var info = new HeadInfo();
					info.name = head.serial.ToString();
					info.id = head.serial;
					result.Add(info);
				}
				return result;
			}

			/// <summary>
			/// Heads are created only in onWatercolumn, which adds a ping right away, so First and
			/// Last always have an element. With no heads the range runs from MaxValue to MinValue.
			/// </summary>
			public TimeRange getTimeRange()
			{
				DateTime min = DateTime.MaxValue;
				DateTime max = DateTime.MinValue;
				foreach (var head in heads)
				{
					DateTime first = head.pings.First().t;
					DateTime last = head.pings.Last().t;
					if (first < min)
						min = first;
					if (last > max)
						max = last;
				}
				return new TimeRange(min, max);
			}

			/// <summary>
			/// Pings are kept in the order their packages appear in the file.
			/// </summary>
			[DebuggerDisplay("Head serial={serial} pings={pings.Count}")]
			class Head
			{
				public ushort serial;
				public List<PingInfo> pings = new List<PingInfo>();

				public Head(ushort serial)
				{
					this.serial = serial;
				}

				/// <summary>
				/// Only the last ping is checked, so a ping number merges only with this head's
				/// previous package; if it appears again later, a new PingInfo is started.
				/// </summary>
				public PingInfo getPingInfo(ushort pingno)
				{
					if (pings.Count > 0 && pings.Last().pingno == pingno)
						return pings.Last();
					return null;
				}

				internal FanImage getNearestImage(DateTime tt, string fn)
				{
					double unixtime = Alvetro.Utils.Extensions.ToUnixTime(tt);
					// The search key is each ping's Unix time, compared against the requested time
					// converted the same way.
					PingInfo ping = Alvetro.Common.MGeometry.extensions.BinarySearchForNearestObject(pings, unixtime, k => k.unixtime, false);
					if (ping == null)
						return null;
					return ping.getImage(fn);
				}

				internal FanImage getImageAtPingNumber(int pingno, string fn)
				{
					// Gives the ping with the nearest number, which is not always an exact match.
					PingInfo ping = Alvetro.Common.MGeometry.extensions.BinarySearchForNearestObject(pings, pingno, k => (double)k.pingno, false);
					if (ping == null)
						return null;
					return ping.getImage(fn);
				}

				internal FanImage getImageAtIndex(int index, string fn)
				{
					if (index < 0 || index >= pings.Count)
						return null;
					PingInfo ping = pings[index];
					if (ping == null)
						return null;
					return ping.getImage(fn);
				}

				internal DateTime getTimeAtIndex(int index)
				{
					if (index < 0 || index >= pings.Count)
						return DateTime.MinValue;
					PingInfo ping = pings[index];
					if (ping == null)
						return DateTime.MinValue;
					return ping.t;
				}
			}

			[DebuggerDisplay("PingInfo t={debugtime} pingno={pingno} beg={fileposbeg} end={fileposend} size={fileposend-fileposbeg}")]
			class PingInfo
			{
				public DateTime t;
				public ushort pingno;
				internal long fileposbeg;
				internal long fileposend;
				List<PingChunk> chunks = new List<PingChunk>();

				public string debugtime => t.ToString("HH.mm.ss.fff");

				public double unixtime => Alvetro.Utils.Extensions.ToUnixTime(t);

				public PingInfo(DateTime t, ushort pingno, long position)
				{
					this.t = t;
					this.pingno = pingno;
					fileposbeg = position;
				}

				public void Add(PingChunk c)
				{
					chunks.Add(c);
				}

				/// <summary>
				/// Reopens the .wcd on each call and reads the stored span into memory. Packages of
				/// other types inside the span are skipped, and every type 107 package appends its
				/// beams. hdr ends up holding the last package's header, which supplies sound speed
				/// and sampling frequency.
				/// </summary>
				internal FanImage getImage(string fn)
				{
					string wcdfile = Path.ChangeExtension(fn, ".wcd");
					var beams = new List<Nrx>();
					header hdr = null;

					using (var br = new BinaryReader(new FileStream(wcdfile, FileMode.Open, FileAccess.Read)))
					{
						br.BaseStream.Seek(fileposbeg, SeekOrigin.Begin);
						int size = (int)(fileposend - fileposbeg);
						byte[] data = new byte[size];
						br.BaseStream.Read(data, 0, size);

						var bg = new BitGrabber(data, false);
						while (!bg.atEnd())
						{
							// Here the size field is read raw, so packagesize - 2 bytes follow the
							// start and type bytes; for example, a field of 100 skips 98.
							int packagesize = bg.getInt();
							byte startid = bg.getByte();
							byte type = bg.getByte();
							if (startid != 2)
								return null;

							if (type != 107)
							{
								bg.skip(packagesize - 2);
								continue;
							}

							hdr = new header(bg);
							for (int i = 0; i < hdr.numTransmitNtx; i++)
								new Ntx(bg);
							for (int i = 0; i < hdr.numBeamsNrx; i++)
								beams.Add(new Nrx(bg));

							// Trailer after the beams: a spare byte is skipped when the grabber
							// position is even, the end identifier must be 3, and the ushort that
							// follows is read and discarded.
							if ((bg.pos & 1) == 0)
								bg.skip(1);
							if (bg.getByte() != 3)
								throw new Exception("hrqsr Package end identifier was not 0x03");
							bg.getUShort();
						}
					}

					// Row-major layout with one column per beam: sample y of beam x lands at x +
					// width*y, and beams shorter than the longest are padded with NaN.
					int width = beams.Count;
					int height = findHeight(beams);
					float[] pixels = new float[width * height];

					for (int x = 0; x < width; x++)
					{
						sbyte[] intensities = beams[x].intensities;
						int p = x;
						for (int y = 0; y < intensities.Length; y++)
						{
							pixels[p] = intensities[y];
							p += width;
						}
						for (int y = intensities.Length; y < height; y++)
						{
							pixels[p] = float.NaN;
							p += width;
						}
					}

					// Marks the detected range and the samples 10 either side with -128, the
					// smallest sbyte value, skipping rows outside the image. Example: detected 5
					// marks only rows 5 and 15.
					for (int x = 0; x < width; x++)
					{
						int detected = beams[x].detectedRangeInSamples;
						foreach (int y in new[] { detected - 10, detected, detected + 10 })
						{
							if (0 <= y && y < height)
								pixels[x + width * y] = -128f;
						}
					}

					// Height samples last height / fs seconds, and range is half the distance
					// sound travels in that time. Example: raw 1000000 gives 10000 Hz, so 2000
					// rows take 0.2 s; raw 15000 gives 1500 m/s, so the range is 150 m.
					double samplingFrequency_hz = hdr.samplingFrequency_hz;
					double duration_s = 1.0 / samplingFrequency_hz * height;
					double range_m = hdr.soundSpeed_mps * duration_s / 2.0;
					// Both angles are negated, so when the first beam's angle is not below the
					// last one's, startAngle_deg is at most endAngle_deg.
					EUtil.Assert(beams.First().angle_deg >= beams.Last().angle_deg);
					double startAngle_deg = -beams.First().angle_deg;
					double endAngle_deg = -beams.Last().angle_deg;
					return new FanImage(pixels, width, height, pingno, startAngle_deg, endAngle_deg, range_m, t);
				}

				static int findHeight(List<Nrx> beams)
				{
					int height = 0;
					for (int i = 0; i < beams.Count; i++)
						height = Math.Max(height, beams[i].intensities.Length);
					return height;
				}
			}

			/// <summary>
			/// Record of one datagram, kept in PingInfo.chunks; getImage reads the whole ping span
			/// and does not use these entries.
			/// </summary>
			[DebuggerDisplay("PingInfo t={debugtime} pingno={pingno} chunknumber={datagramnumber}")]
			class PingChunk
			{
				public DateTime t;
				public ushort pingno;
				public ushort datagramnumber;
				public long posbeg;
				public long posend;

				public string debugtime => t.ToString("HH.mm.ss.fff");

				public PingChunk(DateTime t, ushort pingno, ushort datagramnumber, long posbeg, long posend)
				{
					this.t = t;
					this.pingno = pingno;
					this.datagramnumber = datagramnumber;
					this.posbeg = posbeg;
					this.posend = posend;
				}
			}

			class ReadingInfo
			{
				public Swapper sw;
				public long packagepos;
				public int packagesize;
				public long nextpackageposition;
				public long filelength;
				public byte startid;
				public byte type;

				public long position => sw.br.BaseStream.Position;

				public ReadingInfo(Swapper sw)
				{
					this.sw = sw;
					filelength = sw.br.BaseStream.Length;
				}

				public bool atEnd() => nextpackageposition == filelength;

				/// <summary>
				/// The size field counts the bytes after itself, start and type included;
				/// packagesize leaves out those two bytes. The next package therefore begins 4 +
				/// field bytes on. Example: a field of 100 at position 1000 gives packagesize 98
				/// and next position 1104.
				/// </summary>
				public bool nextPackage()
				{
					if (nextpackageposition == filelength)
						return false;

					sw.br.BaseStream.Seek(nextpackageposition, SeekOrigin.Begin);
					packagepos = nextpackageposition;
					packagesize = sw.ReadInt32() - 2;
					nextpackageposition = packagepos + packagesize + 6L;
					startid = sw.ReadByte();
					type = sw.ReadByte();

					if (packagesize < 0)
						throw new Exception("hbke3 Package size was < 0");
					if (startid != 2)
						throw new Exception("j0l3f Package start identifier was no 0x02");
					if (nextpackageposition > filelength)
						throw new Exception("jh7k4 Package size exceeded file size");
					return true;
				}

				public byte[] readAllPackageBytes() => sw.br.ReadBytes(packagesize);

				/// <summary>
				/// After the trailer, the grabber must be used up and the stream must sit at the
				/// computed next package, which confirms that the header and beam counts used
				/// exactly the whole package.
				/// </summary>
				internal void readPackageEnd(BitGrabber bg)
				{
					if ((bg.pos & 1) == 0)
						bg.skip(1);
					if (bg.getByte() != 3)
						throw new Exception("hrqsr Package end identifier was not 0x03");
					bg.getUShort();
					if (!bg.atEnd())
						throw new Exception("jkrcf Package was not interpreted correct");
					if (nextpackageposition != sw.br.BaseStream.Position)
						throw new Exception("qrch7 reading corrupt");
				}
			}

			class header
			{
				public ushort EM_model_number;
				public uint time;
				public uint ms;
				public ushort pingno;
				public ushort systemserial;
				public ushort numdatagrams;
				public ushort datagramnumber;
				public ushort numTransmitNtx;
				public ushort numReceiveBeams;
				public ushort numBeamsNrx;
				public double soundSpeed_mps;
				public double samplingFrequency_hz;
				public short txTimeHeave_cm;
				public byte tvgApplied;
				public sbyte tvgOffset_db;
				public byte scanningInfo;

				/// <summary>
				/// Reads a fixed 38-byte block. Sound speed arrives in tenths of m/s and sampling
				/// frequency in hundredths of Hz, and both are scaled here; the last three bytes
				/// are skipped.
				/// </summary>
				public header(BitGrabber bg)
				{
					EM_model_number = bg.getUShort();
					time = bg.getUInt();
					ms = bg.getUInt();
					pingno = bg.getUShort();
					systemserial = bg.getUShort();
					numdatagrams = bg.getUShort();
					datagramnumber = bg.getUShort();
					numTransmitNtx = bg.getUShort();
					numReceiveBeams = bg.getUShort();
					numBeamsNrx = bg.getUShort();
					soundSpeed_mps = bg.getUShort() * 0.1;
					samplingFrequency_hz = bg.getUInt() * 0.01;
					txTimeHeave_cm = bg.getShort();
					tvgApplied = bg.getByte();
					tvgOffset_db = bg.getSByte();
					scanningInfo = bg.getByte();
					bg.skip(3);
				}
			}

			class Ntx
			{
				public double tiltAngle_deg;
				public double centerFrequency_hz;
				public byte transmitSectorNumber;

				/// <summary>
				/// Six bytes per transmit entry: tilt in hundredths of a degree, frequency in tens
				/// of Hz, and one trailing byte skipped.
				/// </summary>
				public Ntx(BitGrabber bg)
				{
					tiltAngle_deg = bg.getShort() * 0.01;
					centerFrequency_hz = bg.getUShort() * 10;
					transmitSectorNumber = bg.getByte();
					bg.skip(1);
				}
			}

			[DebuggerDisplay("Nrx angle={debugAngle} startRangeSampleNumber={startRangeSampleNumber} numSamples={numSamples}")]
			class Nrx
			{
				public double angle_deg;
				public ushort startRangeSampleNumber;
				public ushort numSamples;
				public ushort detectedRangeInSamples;
				public byte transmitSectorNumber;
				public byte beamNumber;
				public sbyte[] intensities;

				string debugAngle => angle_deg.ToString("F2");

				/// <summary>
				/// Ten fixed bytes followed by numSamples signed intensity bytes; the angle is
				/// stored in hundredths of a degree.
				/// </summary>
				public Nrx(BitGrabber bg)
				{
					angle_deg = bg.getShort() * 0.01;
					startRangeSampleNumber = bg.getUShort();
					numSamples = bg.getUShort();
					detectedRangeInSamples = bg.getUShort();
					transmitSectorNumber = bg.getByte();
					beamNumber = bg.getByte();
					intensities = bg.getSBytes(numSamples);
				}
			}
		}
	}
}
