/*
 * Indexes R2Sonic TruePix data stored in SBD files and reads it back on demand. fromSbd scans
 * every packet once: a type-21 packet gives the offset between the SBD clock and the header's Unix
 * time. Type-10 TPX0 packets give H0 configuration headers and D1 intensity headers, and D1
 * headers are kept with their file position instead of their samples. getPings pairs each D1 with
 * the H0 of the same ping number and stamps each ping with a corrected time. PingInfo later
 * reopens the file to read its D1 samples as a fan image or as beam points.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;

namespace NaviModel.Watercolumn.R2Sonic
{
	public class TruepixIndex
	{
		public string fn;//the sbd file associated with this index
		public List<PingInfo> pings = new List<PingInfo>();  //an index of valid pings. with indices in separate D1 offset from file. Sorted by time.


		public TruepixIndex()
		{
		}

		/// <summary>
		/// Builds the index at once; any exception is logged with code E7122 and leaves pings as
		/// the empty initial list.
		/// </summary>
		public TruepixIndex(string fn)
		{
			this.fn = fn;
			try
			{
				IndexData id = TruepixIndex.fromSbd(fn);

				pings = getPings(id);
			}
			catch (Exception ex)
			{
				GlobalSingleton.LogError("E7122 " + ex.Message);
			}
		}


		/// <summary>
		/// One ping: its H0 configuration, its D1 packets in merge order, and its time both as
		/// DateTime and as Unix seconds, the latter for nearest-time search.
		/// </summary>
		public class PingInfo
		{
			public H0 h0;
			public DateTime t;
			public double unixtime;
			public List<D1Pack> parts=new List<D1Pack>();


			public PingInfo(H0 h0)
			{
				this.h0 = h0;
			}

			internal void add(D1Pack d1)
			{
				parts.Add(d1);
			}

			/// <summary>
			/// Renders the ping into a 240-column float buffer spanning -60 to +60 degrees, with as
			/// many rows as the first part's D1_TotalSamples. Returns null when the ping has no D1
			/// parts.
			/// </summary>
			internal FanImage getImage(string fn)
			{

				double wid_deg = 120;
				int w = 240;
				if (parts.Count == 0) return null;
				int h =(int) parts[0].pack.D1_TotalSamples;

				double halfwidth = wid_deg * 0.5;
				float[] floatBuffer = new float[w * h];
				for (int i = 0; i < floatBuffer.Length; i++)
				{
					floatBuffer[i] = 0;
				}


				using (BinaryReader br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read)))
				{
					for (int i = 0; i < parts.Count; i++)
					{
						D1Pack pk = parts[i];
						// The stored range starts at the section tag, 12 bytes into the TPX0
						// payload, so a valid slice begins with D1.
						br.BaseStream.Seek(pk.filepos.beg, SeekOrigin.Begin);
						int ll = (int)(pk.filepos.end - pk.filepos.beg);

						byte[] d1data = new byte[ll];

						br.BaseStream.Read(d1data, 0, ll);
						if (TruePix.IsOnString(d1data, "D1"))
						{
							BitGrabber bg = new BitGrabber(d1data, true);


							pk.pack.filltexture(bg, floatBuffer, w, h, -halfwidth, halfwidth);

						}

					}
				}

				FanImage filla = new FanImage(floatBuffer, w, h, (int)h0.H0_PingNumber,-halfwidth,halfwidth,h0.H0_RxRange,t);

				return filla;
			}

			/// <summary>
			/// Reads every D1 part of this ping through a reader the caller keeps open and
			/// concatenates their beams; slices not starting with D1 add nothing.
			/// </summary>
			public List<D1.Beam> readBeams(BinaryReader br)
			{
				List<D1.Beam> ans = new List<D1.Beam>();
				for (int i = 0; i < parts.Count; i++)
				{
					D1Pack pk = parts[i];
					br.BaseStream.Seek(pk.filepos.beg, SeekOrigin.Begin);
					int ll = (int)(pk.filepos.end - pk.filepos.beg);

					byte[] d1data = new byte[ll];

					br.BaseStream.Read(d1data, 0, ll);
					if (TruePix.IsOnString(d1data, "D1"))
					{

						BitGrabber bg = new BitGrabber(d1data, true);

						// Sample data starts 56 bytes into the section, the fixed header that
						// D1.fromgrabber reads: 2+2+4+4+4+2+2+32+4 = 56.
						bg.pos = 56;

						List <D1.Beam> bbs= pk.pack.getPointsInPlane(bg);
						ans.AddRange(bbs);

					}

				}

				return ans;

			}
		}

		/// <summary>
		/// Raw results of one scan before pairing; time_offset_hrs stays 0 when no type-21 packet
		/// is seen.
		/// </summary>
		public class IndexData
		{
			public double time_offset_hrs;
			public List<H0> vh0 = new List<H0>();//all h0 that were obtained from idexing.
			public List<D1Pack> vd1 = new List<D1Pack>();//all d1 that were obtained from idexing.




		}



		/// <summary>
		/// The D1 header is parsed during indexing, but its samples stay on disk and are re-read
		/// through filepos.
		/// </summary>
		public class D1Pack
		{
			public D1 pack;//the actual data
			public FilePos filepos; //location in SBD file.

		}

		/// <summary>
		/// Returns an empty IndexData when the file fails to open. Every branch either reads h.size
		/// bytes or calls skipPacket, which moves past the packet before the next readNextPacket.
		/// </summary>
		public static IndexData fromSbd(string fn)
		{
			IndexData id = new IndexData();


			SBDFile f = new SBDFile();
			if (!f.open(fn)) return id;



			while (true)
			{

				SBDFile.PacketHead8_0 h;
				List<SBDFile.SubPacket6_0> sp;
				if (!f.readNextPacket(out h,out sp)) break;


				if (h.spec[0] == 21)
				{
					handleStart(f, h, id);

				}else if (h.spec[0] == 10)
				{
					handleSidescan(f, h, id);
				}
				else
				{
					f.skipPacket();
				}
			}



			f.close();
			return id;
		}

		/// <summary>
		/// Only TPX0 payloads are parsed. An H0 section is stored whole; a D1 section has its
		/// header parsed and its byte range recorded; any other section is read and dropped.
		/// </summary>
		private static void handleSidescan(SBDFile f, SBDFile.PacketHead8_0 h, IndexData id)
		{
			// pos1 is the payload start, so pos2 and pos3 become absolute file offsets.
			long pos1 = f.br.BaseStream.Position;
			if (TruePix.IsOnString(f.peak(4), "TPX0"))
			{
				BitGrabber bg0 = new BitGrabber(f.br.ReadBytes(h.size), true);
				// The TPX0 tag and two 4-byte fields, 12 bytes in all, are skipped to reach the
				// section tag.
				bg0.getString(4);
				bg0.getUInt();
				bg0.getUInt();
				long pos2 = pos1 + bg0.pos;
				long pos3 = pos1 + h.size;


				if (bg0.IsOnString("H0"))
				{
					//0 - H0 - TruPix Configuration
					H0 h0 = H0.fromgrabber(bg0);
					id.vh0.Add(h0);
					return;
				}



				if ((!bg0.IsOnString("D0")) && bg0.IsOnString("D1"))
				{
					//1 - D1 - TruPix Primary Intensity D1 (service 1)
					D1Pack d1 = new D1Pack();
					d1.pack = D1.fromgrabber(bg0);
					d1.filepos = new FilePos(pos2, pos3);
					id.vd1.Add(d1);

					return;
				}


			}
			else
			{
				f.skipPacket();

			}
		}

		/// <summary>
		/// Reads the SBD start-time fields and stores their difference, in hours, from the header's
		/// Unix time. Example: a start time of 02:00:00 against a header time of 00:00:00 UTC on
		/// the same day gives 2.0.
		/// </summary>
		private static void handleStart(SBDFile f, SBDFile.PacketHead8_0 h,IndexData id)
		{
			BitGrabber bg = new BitGrabber(f.br.ReadBytes(h.size), false);
			short year = bg.getShort();
			short month = bg.getShort();
			bg.getShort(); //week day
			short day = bg.getShort();
			short hour = bg.getShort();
			short minute = bg.getShort();
			short second = bg.getShort();
			short milli = bg.getShort();

			// Out-of-range fields make DateTime throw; the exception reaches the constructor's
			// catch.
			DateTime dt_sbd = new DateTime(year, month, day, hour, minute, second, milli);

			// abs_usec is converted to fractional seconds, so 500000 adds 0.5 s.
			DateTime dt_u = DateTimeOffset.FromUnixTimeSeconds(h.abs_sec).AddSeconds(h.abs_usec / 1000000.0).DateTime;
			id.time_offset_hrs = (dt_sbd - dt_u).TotalHours;
		}



		/// <summary>
		/// Creates one PingInfo per H0, sorted by ping number, then merges the sorted D1 list with
		/// two pointers. Example: H0 [1,3] and D1 [1,1,2,3] give ping 1 two parts and ping 3 one
		/// part; D1 2 is dropped. If an H0 number repeats, only its first PingInfo gets parts.
		/// </summary>
		private static List<PingInfo> getPings(IndexData id)
		{



			List<PingInfo> ans = new List<PingInfo>();

			var d1s = id.vd1.OrderBy(k => k.pack.D1_PingNumber).ToList();
			var h0s = id.vh0.OrderBy(k => k.H0_PingNumber).ToList();

			for (int i = 0; i < h0s.Count; i++)
			{
				ans.Add(new PingInfo(h0s[i]));
			}

			int j = 0;
			for (int i = 0; i < d1s.Count; i++)
			{
				// Once the H0 list is exhausted, the remaining D1s have no ping and are ignored.
				if (j >= ans.Count) break;

				uint pingindex = ans[j].h0.H0_PingNumber;
				if (d1s[i].pack.D1_PingNumber == pingindex)
				{
					ans[j].add(d1s[i]);

				}
				else if (d1s[i].pack.D1_PingNumber >= pingindex)
				{
					j++;
					// The i-- retries the same D1 against the next H0.
					i--;
				}
			}

			for (int i = 0; i < ans.Count; i++)
			{
				var h0 = ans[i].h0;

				// Ping time is the H0 seconds plus nanoseconds, shifted by the start-record offset
				// onto the SBD clock.
				DateTime dt_u = DateTimeOffset.FromUnixTimeSeconds(h0.H0_TimeSeconds).DateTime.AddSeconds(h0.H0_TimeNanoseconds / 1000000000.0);
				DateTime dt = dt_u.AddHours(id.time_offset_hrs);

				ans[i].t = dt;
				// The nearest-time search relies on unixtime increasing along this list, which is
				// ordered by ping number.
				ans[i].unixtime = dt.ToUnixTime();
			}

			return ans;
		}





		internal bool isValid()
		{
			return pings.Count > 0;
		}

		internal TimeRange getTimeRange()
		{
			// An empty index has no range, so null is returned.
			if (pings.Count == 0) return null;

			DateTime beg = pings.First().t;
			DateTime end = pings.Last().t;

			return new TimeRange(beg, end);
		}

		internal FanImage getImageNearestTime(int head, DateTime tt)
		{

			if (pings.Count==0) return null;

			double t = tt.ToUnixTime();

			// Returns the image of the ping whose unixtime is closest to the requested time, or
			// null when none is found.
			PingInfo pi = pings.BinarySearchForNearestObject(t, k => k.unixtime, false);

			if (pi == null) return null;

			return pi.getImage(fn);







		}






	}



	/// <summary>
	/// Absolute byte range of a section in the SBD file; end minus beg is the number of bytes read
	/// back.
	/// </summary>
	public class FilePos
	{ 
		public long beg;
		public long end;

		public FilePos(long beg, long end)
		{
			this.beg = beg;
			this.end = end;
		}
	}




	//https://www.r2sonic.com/wp-content/uploads/2014/05/Understanding-the-R2Sonic-Data-File-Format-r2.pdf

	public class H0
	{

		public UInt16 H0_SectionSize;

		public String H0_ModelNumber;
		public String H0_SerialNumber;
		public UInt32 H0_TimeSeconds;
		public UInt32 H0_TimeNanoseconds;
		public UInt32 H0_PingNumber;
		public float H0_PingPeriod;
		public float H0_SoundSpeed;
		public float H0_Frequency;
		public float H0_TxPower;
		public float H0_TxPulseWidth;
		public float H0_TxBeamwidthVert;
		public float H0_TxBeamwidthHoriz;
		public float H0_TxSteeringVert;
		public float H0_TxSteeringHoriz;
		public UInt16 H0_2026ProjTemp;
		public Int16 H0_VTX;
		public float H0_RxBandwidth;
		public float H0_RxSampleRate;
		public float H0_RxRange;
		public float H0_RxGain;
		public float H0_RxSpreading;
		public float H0_RxAbsorption;
		public float H0_RxMountTilt;
		public UInt32 H0_RxMiscInfo;
		public UInt32 H0_reserved;
		public float H0_MoreInfo0;
		public float H0_MoreInfo1;
		public float H0_MoreInfo2;
		public float H0_MoreInfo3;
		public float H0_MoreInfo4;
		public float H0_MoreInfo5;

		/// <summary>
		/// Fields are read in declared order after the 2-byte section tag, so the grabber must sit
		/// on the H0 tag.
		/// </summary>
		public static H0 fromgrabber(BitGrabber bg)
		{
			H0 h0 = new H0();
			bg.skip(2);

			h0.H0_SectionSize = bg.getUShort();
			h0.H0_ModelNumber = bg.getString(12);
			h0.H0_SerialNumber = bg.getString(12);
			h0.H0_TimeSeconds = bg.getUInt();
			h0.H0_TimeNanoseconds = bg.getUInt();
			h0.H0_PingNumber = bg.getUInt();
			h0.H0_PingPeriod = bg.getFloat();
			h0.H0_SoundSpeed = bg.getFloat();
			h0.H0_Frequency = bg.getFloat();
			h0.H0_TxPower = bg.getFloat();
			h0.H0_TxPulseWidth = bg.getFloat();
			h0.H0_TxBeamwidthVert = bg.getFloat();
			h0.H0_TxBeamwidthHoriz = bg.getFloat();
			h0.H0_TxSteeringVert = bg.getFloat();
			h0.H0_TxSteeringHoriz = bg.getFloat();
			h0.H0_2026ProjTemp = bg.getUShort();
			h0.H0_VTX = bg.getShort();
			h0.H0_RxBandwidth = bg.getFloat();
			h0.H0_RxSampleRate = bg.getFloat();
			h0.H0_RxRange = bg.getFloat();
			h0.H0_RxGain = bg.getFloat();
			h0.H0_RxSpreading = bg.getFloat();
			h0.H0_RxAbsorption = bg.getFloat();
			h0.H0_RxMountTilt = bg.getFloat();
			h0.H0_RxMiscInfo = bg.getUInt();
			h0.H0_reserved = bg.getUInt();
			h0.H0_MoreInfo0 = bg.getFloat();
			h0.H0_MoreInfo1 = bg.getFloat();
			h0.H0_MoreInfo2 = bg.getFloat();
			h0.H0_MoreInfo3 = bg.getFloat();
			h0.H0_MoreInfo4 = bg.getFloat();
			h0.H0_MoreInfo5 = bg.getFloat();

			return h0;
		}
	}



	/// <summary>
	/// Header of a D1 section. The samples that follow are read later; each sample is two pairs of
	/// a 16-bit intensity followed by a signed 16-bit angle.
	/// </summary>
	public class D1
	{

		public UInt16 D1_SectionSize;
		public UInt32 D1_PingNumber;
		public UInt32 D1_TotalSamples;
		public UInt32 D1_FirstSample;
		public UInt16 D1_Samples;
		public UInt16 D1_reserved;
		//leave out remaining 32 bytes.
		public float D1_AngleScalingFactor;


		




		/// <summary>
		/// Starting at the section tag, this leaves the grabber 56 bytes in, where sample data
		/// begins.
		/// </summary>
		public static D1 fromgrabber(BitGrabber bg)
		{

			D1 d1 = new D1();

			bg.skip(2);
			d1.D1_SectionSize = bg.getUShort();
			d1.D1_PingNumber = bg.getUInt();
			d1.D1_TotalSamples = bg.getUInt();
			d1.D1_FirstSample = bg.getUInt();
			d1.D1_Samples = bg.getUShort();
			d1.D1_reserved = bg.getUShort();
			bg.skip(32);
			d1.D1_AngleScalingFactor = bg.getFloat();

			return d1;

		}

		public class Beam
		{
			public EVector3D r;
			public ushort i;     //intensity
			public Beam(EVector3D r, ushort i)
			{
				this.r = r;	
				this.i = i;
			}
		}




		/// <summary>
		/// Writes both returns of sample i into row D1_FirstSample+i at the column for their angle.
		/// A later write overwrites an earlier one in the same pixel, and returns outside the
		/// buffer are dropped. bg.pos is reset to 56 here.
		/// </summary>
		public void	filltexture(BitGrabber bg,float[] pixels,int w,int h,double abeg,double aend)
		{
			bg.pos = 56;

			for (int i = 0; i < D1_Samples; i++)
			{

				ushort a1 = bg.getUShort();
				short r1 = bg.getShort();
				ushort a2 = bg.getUShort();
				short r2 = bg.getShort();

				int y = (int) (D1_FirstSample + i);

				setPixel(r1,a1,pixels,w,h,abeg,aend, y);
				setPixel(r2,a2,pixels,w,h,abeg,aend, y);
			}
		}

		/// <summary>
		/// Unlike filltexture, this reads from the current bg.pos, so the caller must set it to 56
		/// first; each sample gives two beams.
		/// </summary>
		public List<Beam> getPointsInPlane(BitGrabber bg)
		{
			var ans = new List<Beam>();
			for (int i = 0; i < D1_Samples; i++)
			{

				ushort a1 = bg.getUShort();
				short r1 = bg.getShort();
				ushort a2 = bg.getUShort();
				short r2 = bg.getShort();


				int irow = (int)(D1_FirstSample + i);



				Beam ss1 = getbeam(r1, a1, irow);
				Beam ss2 = getbeam(r2, a2, irow);

				ans.Add(ss1);
				ans.Add(ss2);

			}

			return ans;
		}

		/// <summary>
		/// Puts the return on +Z at a distance equal to its sample row index, then rotates it by
		/// the angle about -Y.
		/// </summary>
		private Beam getbeam(short angle, ushort intensity,int irow)
		{
			double deg = todeg(angle);

			//rotate into 3d but begun at the transducer face at origo
			return new Beam( new EVector3D(0,0,irow).rotate(deg, new EVector3D(0,-1,0)),intensity);



		}










		private void setPixel(short angle, ushort mag, float[] pixels, int w, int h, double abeg, double aend, int y)
		{
			double angleDeg = todeg(angle);
			// With w 240 spanning -60 to 60: 0 degrees gives floor(119.999995) = 119, and exactly
			// 60 gives 239. The small offset keeps the upper edge inside the buffer.
			int j = (int)Math.Floor((w - 0.00001) * (angleDeg - abeg) / (aend - abeg));

			if (0 <= j && j < w && 0 <= y && y < h)
			{
				pixels[j + y * w] = mag;
			}

		}

		private double todeg(short angle)
		{
			// The raw angle times the scaling factor is in radians. Example: 1000 × 0.0001 = 0.1
			// rad, about 5.73 degrees.
			return 180 * angle * D1_AngleScalingFactor / Math.PI;
		}


	}










}
