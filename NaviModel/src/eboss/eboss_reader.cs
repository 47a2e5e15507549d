/*
 * Reads a file of chunks into an eboss_model. Each chunk has a 16-byte header (start, type,
 * version, timestamp, payload length) followed by the payload. Volume chunks and one navigation
 * chunk type are parsed, and the rest are skipped. Reading stops quietly at the end of the file,
 * or at the first header or payload that would run past it. The track is then sorted by time with
 * duplicate times removed. read_eboss_file turns any exception into an error message and returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;



namespace NaviModel.eboss {
	class eboss_reader {
		const UInt16 CHUNKTYPE_VOLUME = 4000;
		const UInt16 CHUNKTYPE_EVO = 4034;
		/// <summary>
		/// 180/π, used to convert radians to degrees.
		/// </summary>
		const double RAD2DEG = 57.29577951308232;

		public static eboss_model read_eboss_file(string fn, out string error) {
			error = null;
			try {
				return read_unsafe(fn);
			}
			catch (OutOfMemoryException) {
				error = "Not enough memory to read the eboss file.";
			}
			catch (Exception gp) {
				error = "Error reading eboss file: " + gp.Message;
			}

			return null;
		}
		/// <summary>
		/// An empty file stops at the first length check and yields an empty model.
		/// </summary>
		static eboss_model read_unsafe(string fn) {
			eboss_model m = new eboss_model();
			using (BinaryReader br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read))) {
				long length = br.BaseStream.Length;
				long pos = 0;

				do {
					if ((pos + 16) > length) break;
					pos += 16;

					Int32 start_byte = br.ReadInt32();
					UInt16 chunktype = br.ReadUInt16();
					UInt16 version = br.ReadUInt16();
					Int32 timestamp = br.ReadInt32();
					Int32 len = br.ReadInt32();
					// pos counts the header plus len, while the parsers advance the stream
					// themselves, so the two stay aligned only if each parser consumes exactly len
					// bytes.
					if ((pos + len) > length) break;
					pos += len;

					if (chunktype == CHUNKTYPE_VOLUME) {
						volume v = read_volumechunk(br);
						m.volumes.Add(v);
					}
					else if (chunktype == CHUNKTYPE_EVO) {
						track_record m0 = read_atlas(br);
						m.track.Add(m0);
					}
					else {
						//ignoring
						br.BaseStream.Seek(len, SeekOrigin.Current);
					}
				} while (pos != length);
			}
			sortrecords(m.track);
			return m;
		}

		private static void sortrecords(List<track_record> track) {
			track.Sort((track_record a, track_record b) => a.time_s.CompareTo(b.time_s));
			// After sorting, a record whose time equals the next one is dropped and x steps back
			// to recheck; for example, times 1, 2, 2, 3 become 1, 2, 3. Which of the equal records
			// survives depends on the unstable Sort.
			for (int x = 0; x < track.Count-1; x++) {
				if (track[x].time_s == track[x + 1].time_s) {
					track.RemoveAt(x);
					x--;
				}
			}
		}

		private static track_record read_atlas(BinaryReader br) {
			track_record tr = new track_record();
			// Skips 12 payload bytes before the fields.
			br.BaseStream.Seek(12, SeekOrigin.Current);
			tr.tel_mg = br.ReadUInt32();
			tr.tel_ln = br.ReadUInt32();
			tr.tel_id = br.ReadUInt32();
			Int32 tstampsec = br.ReadInt32();
			Int32 tstampusec = br.ReadInt32();
			tr.nav_mode = br.ReadInt16();
			tr.validity_bits = br.ReadInt16();
			tr.lat_deg = br.ReadDouble()*RAD2DEG;
			tr.lon_deg = br.ReadDouble() * RAD2DEG;
			tr.depth = br.ReadSingle();
			tr.alt = br.ReadSingle();
			tr.roll = (float)(br.ReadSingle() * RAD2DEG);
			tr.pitch = (float)(br.ReadSingle() * RAD2DEG);
			tr.heading = (float)(br.ReadSingle() * RAD2DEG);
			tr.speedx_mps = br.ReadSingle();
			tr.speedy_mps = br.ReadSingle();
			tr.speedz_mps = br.ReadSingle();
			tr.wx = br.ReadSingle();
			tr.wy = br.ReadSingle();
			tr.wz = br.ReadSingle();
			tr.accx = br.ReadSingle();
			tr.accy = br.ReadSingle();
			tr.accz = br.ReadSingle();
			tr.cur_x = br.ReadSingle();
			tr.cur_y = br.ReadSingle();
			tr.soundvel = br.ReadSingle();

			// Whole seconds plus microseconds; for example, 10 and 250000 give 10.25.
			tr.time_s = (double)tstampsec + tstampusec * 1.0e-6;

			return tr;
		}

		private static volume read_volumechunk(BinaryReader br) {
			volume vol = new volume();
			vol.dxv = br.ReadSingle();
			vol.dyv = br.ReadSingle();
			vol.dzv = br.ReadSingle();
			// The counts are stored as floats and truncated to int.
			vol.numx = (int)br.ReadSingle();
			vol.numy = (int)br.ReadSingle();
			vol.numz = (int)br.ReadSingle();
			vol.time_s = br.ReadDouble();
			vol.samples = readVolume(br, vol.numx * vol.numy * vol.numz);
			return vol;
		}

		static float[] readVolume(BinaryReader br, int num_samples) {
			// If the stream ends early, ReadBytes returns fewer bytes and the remaining floats
			// stay 0; the bytes are copied in machine byte order.
			byte[] ansi = br.ReadBytes((int)num_samples * 4);
			float[] out_floats = new float[num_samples];
			Buffer.BlockCopy(ansi, 0, out_floats, 0, ansi.Length);
			return out_floats;
		}

		private static bool volumes_are_sorted_in_time(List<volume> volumes) {
			for (int k = 1; k < volumes.Count; k++) {
				double tboef = volumes[k - 1].time_s;
				double tthis = volumes[k].time_s;
				if (!(tboef < tthis)) return false;
			}
			return true;
		}

		private static bool track_is_sorted_in_time(List<track_record> track) {
			for (int k = 1; k < track.Count; k++) {
				double tboef = track[k - 1].time_s;
				double tthis = track[k].time_s;
				if (!(tboef < tthis)) return false;
			}
			return true;
		}

	}
}
