/*
 * Reads and writes shapefile sets: geometry in .shp, a record index in .shx, attributes in .dbf
 * through dBase, and a projection file through FileGeodesy. Loading checks the .shx header and
 * walks its records, then parses each .shp record into a PolylineType, PolygonType or PointType in
 * m_vItems, and then loads the .dbf; problems are collected in errors instead of escaping load.
 * Saving writes .shp first, because each item's write, through a shared SaveAssistant, gathers the
 * offset and length pairs that save_shx then emits. File and record header integers are
 * big-endian, shape data is little-endian, and lengths and offsets count 16-bit words.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Alvetro.Utils {
	public partial class ShapeFile {
		/// <summary>
		/// Attribute table for the .dbf; null until read_dbf finds a file, a setter creates it, or
		/// save_dbf fills it with ITEM_NUMBER values.
		/// </summary>
		public dBase attributes;

		/// <summary>
		/// Records in file order; item i matches attribute record i and is written with record
		/// number i+1.
		/// </summary>
		public List<ShapeItem> m_vItems = new List<ShapeItem>();
		public List<string> errors = new List<string>();

		public string m_sFile;

		public ShapeFile() { }

		public void load(string file) {
			// Reset first so errors reflects only this load; an exception, such as
			// InvalidDataException from readParts, ends the load as one message and keeps the
			// items already added.
			errors = new List<string>();
			try {
				m_sFile = file;
				read_shx(file);
				read_shp(file);
				read_dbf(file);
				checkSanity();
			} catch (Exception e) {
				errors.Add(e.Message);
			}
		}

		private void checkSanity() {
			if (m_vItems.Count > 0) {
				var firstType = m_vItems[0].GetType();
			}

			for (int i = 1; i < m_vItems.Count; i++) {
			}
		}

		/// <summary>
		/// Returns true only when both the .shp and .shx writers opened; the .dbf and .prj writes
		/// do not affect the result.
		/// </summary>
		public bool save(string file, SimpleGeodesy geodesy) {
			checkSanity();

			var sa = new SaveAssistant();

			// Must run before save_shx: each item's write appends its offset and length to sa.shx,
			// which save_shx then writes out.
			bool written = save_shp(file, sa);
			save_dbf(file);
			written &= save_shx(file, sa);

			FileGeodesy.writePrj(file, geodesy);

			return written;
		}

		/// <summary>
		/// Writes the same header as the .shp, then the pairs gathered in sa.shx as big-endian word
		/// counts; close patches the file length into the header.
		/// </summary>
		private bool save_shx(string file, SaveAssistant sa) {
			var file_shx = Path.ChangeExtension(file, ".shx");
			var writer = new ShapeWriter(file_shx);
			if (!writer.isOpen()) {
				return false;
			}

			writeHeader(writer);

			foreach (var t in sa.shx) {
				writer.WriteUInt32_big(t);
			}
			writer.close();
			return true;
		}

		/// <summary>
		/// Shape type codes stored in the file header and in each record; Z variants carry z values
		/// and M variants carry measures.
		/// </summary>
		public const int POINT = 1;
		public const int POINTZ = 11;
		public const int POINTM = 0x15;

		public const int POLYLINE = 3;
		public const int POLYLINEZ = 13;
		public const int POLYLINEM = 0x17;

		public const int POLYGON = 5;
		public const int POLYGONZ = 15;
		public const int POLYGONM = 0x19;

		/// <summary>
		/// Writes the 100-byte header: big-endian magic, five zero words, a file-length
		/// placeholder, little-endian version and type, then the extents of all items.
		/// </summary>
		private void writeHeader(ShapeWriter w) {
			int type = 0;
			if (m_vItems.Count > 0) {
				// The header type comes from the first item only; an empty item list writes type
				// 0.
				type = m_vItems[0].type;
			}
			w.WriteUInt32_big(Magic);
			w.WriteInt32(0);
			w.WriteInt32(0);
			w.WriteInt32(0);
			w.WriteInt32(0);
			w.WriteInt32(0);

			// Remembered so that close can seek back and write the final length once every record
			// is written.
			w.position_of_filelength = w.fs.Position;
			w.WriteInt32(0);
			w.WriteInt32(version);
			w.WriteInt32(type);

			// Starts reversed so the first valid measure sets both ends; expandm skips values
			// isValidM rejects.
			double mmin = 1e300;
			double mmax = -1e300;
			var bbox = new EBoundingBox();
			foreach (var m in m_vItems) {
				m.expand(bbox);
				m.expandm(ref mmin, ref mmax);
			}

			// A zmin still at 1e300 is taken to mean no z was added, and both z extents are
			// written as zero.
			if (bbox.zmin == 1e300) {
				bbox.zmin = 0;
				bbox.zmax = 0;
			}

			// Likewise, no valid measure leaves mmin at 1e300, so the m range is written as zero.
			if (mmin == 1e300) {
				mmin = 0;
				mmax = 0;
			}

			w.WriteDouble(bbox.xmin);
			w.WriteDouble(bbox.ymin);
			w.WriteDouble(bbox.xmax);
			w.WriteDouble(bbox.ymax);
			w.WriteDouble(bbox.zmin);
			w.WriteDouble(bbox.zmax);

			w.WriteDouble(mmin);
			w.WriteDouble(mmax);
		}

		/// <summary>
		/// Checks the big-endian magic value, then reads past the other 96 header bytes without
		/// keeping them; the empty ShapeHead only signals success, and a mismatch adds an error and
		/// returns null.
		/// </summary>
		private ShapeHead readHeader(ShapeReader sr) {
			var id = sr.ReadUInt32_big();
			if (id != Magic) {
				errors.Add("Unexpected id in file " + sr.fn + ". Found " + id + ", expected " + Magic);
				return null;
			}
			ShapeHead r = new ShapeHead();
			sr.ReadUInt32_big();
			sr.ReadUInt32_big();
			sr.ReadUInt32_big();
			sr.ReadUInt32_big();
			sr.ReadUInt32_big();
			sr.ReadUInt32_big(); // skip file length
			sr.ReadUInt32(); // version
			sr.ReadUInt32(); // type
			sr.ReadDouble();
			sr.ReadDouble();
			sr.ReadDouble();
			sr.ReadDouble();
			sr.ReadDouble();
			sr.ReadDouble();
			sr.ReadDouble();
			sr.ReadDouble();
			return r;
		}

		/// <summary>
		/// Without attributes, builds a one-column table that numbers records from 1, so item 0
		/// gets ITEM_NUMBER 1.
		/// </summary>
		private void save_dbf(string file) {
			if (attributes == null) {
				attributes = new dBase();
				for (int i = 0; i < m_vItems.Count; i++) {
					attributes.set(i, "ITEM_NUMBER", (i + 1).ToString());
				}
			}
			attributes.head.OptimizeFields();
			var file_dbf = Path.ChangeExtension(file, ".dbf");
			attributes.save(file_dbf);
		}

		/// <summary>
		/// A missing .dbf is not an error and leaves attributes as it was; otherwise a new table
		/// replaces any earlier one.
		/// </summary>
		protected string read_dbf(string shp) {
			var file_dbf = Path.ChangeExtension(shp, ".dbf");
			if (!File.Exists(file_dbf)) {
				return "";
			}
			attributes = new dBase();
			return attributes.load(file_dbf);
		}

		/// <summary>
		/// Checks that the index opens and has a valid header, then reads each 8-byte offset and
		/// length pair without storing it; records come from the .shp alone.
		/// </summary>
		private bool read_shx(string shp) {
			var file_shx = Path.ChangeExtension(shp, ".shx");
			if (!File.Exists(file_shx)) {
				return false;
			}
			var sr = new ShapeReader(file_shx);
			if (!sr.isOpen()) {
				return false;
			}

			var h = readHeader(sr);
			if (h == null) {
				return false;
			}

			// Bytes left after the header; each index record is two 4-byte values, so a 24-byte
			// remainder gives 3 records.
			long fs = sr.br.BaseStream.Length - sr.br.BaseStream.Position;
			long records = fs / 8;
			for (long i = 0; i < records; i++) {
				sr.ReadUInt32_big();
				sr.ReadUInt32_big();
			}
			sr.Close();
			return true;
		}

		/// <summary>
		/// Writes the header, then each item through its own write; SaveAssistant numbers the
		/// records and fills in their lengths, and close patches the total file length.
		/// </summary>
		private bool save_shp(string file, SaveAssistant sa) {
			var writer = new ShapeWriter(Path.ChangeExtension(file, ".shp"));
			if (!writer.isOpen()) {
				return false;
			}
			writeHeader(writer);

			foreach (var m in m_vItems) {
				m.write(sa, writer);
			}
			writer.close();
			return true;
		}

		private void read_shp(string file) {
			var file_shp = Path.ChangeExtension(file, ".shp");
			if (!File.Exists(file_shp)) {
				errors.Add("Shape file " + file_shp + " does not exist");
				return;
			}
			var sr = new ShapeReader(file_shp);
			if (!sr.isOpen()) {
				return;
			}
			if (readHeader(sr) == null) {
				return;
			}

			long fileLength = sr.br.BaseStream.Length;
			// Stops when fewer than 12 bytes remain: the 8-byte record header plus the 4-byte
			// shape type needed to pick an item class.
			while (sr.br.BaseStream.Position + 12 <= fileLength) {
				sr.ReadUInt32_big(); // record number
				uint contentLength = sr.ReadUInt32_big();
				int shapeType = sr.ReadInt32();
				// Content length counts 16-bit words and includes the shape type already read, so
				// 10 words (20 bytes) ends the record 16 bytes past the current position.
				long itemEnd = sr.br.BaseStream.Position + contentLength * 2 - 4;
				// A record that claims more bytes than the file holds stops parsing; items read
				// before it stay in m_vItems.
				if (itemEnd > sr.br.BaseStream.Length) {
					errors.Add("Package size goes beyond file size.");
					return;
				}

				ShapeItem item = null;
				if (shapeType == POLYLINE || shapeType == POLYLINEZ || shapeType == POLYLINEM) {
					item = new PolylineType(shapeType);
				} else if (isPolygonType(shapeType)) {
					item = new PolygonType(shapeType);
				} else if (shapeType == POINT || shapeType == POINTZ) {
					item = new PointType(shapeType);
				} else {
					// Types not handled above, including POINTM, are skipped by seeking to the
					// record end.
					long skip = contentLength * 2 - 4;
					sr.br.BaseStream.Seek(skip, SeekOrigin.Current);
				}

				if (item != null) {
					item.read(sr, itemEnd);
					m_vItems.Add(item);
				}

				// Each item must consume exactly its record; any difference stops the read, so
				// later records are not parsed from a shifted position.
				if (sr.br.BaseStream.Position != itemEnd) {
					errors.Add("Package size mismatch.");
					return;
				}
			}
			sr.Close();
		}

		private static bool isPolygonType(int type) {
			return type == POLYGON || type == POLYGONZ || type == POLYGONM;
		}


		/// <summary>
		/// Base of one record: type holds the shape code, and subclasses read and write their own
		/// content after the record header.
		/// </summary>
		public abstract class ShapeItem {
			public int type;

			public abstract void expand(EBoundingBox bb);

			public abstract void expandm(ref double mmin, ref double mmax);

			public abstract double getAverageZ();

			public abstract void read(ShapeReader sr, long itemEnd);

			public abstract void write(SaveAssistant sa, ShapeWriter writer);

			public abstract int getPointCount();

			public abstract bool hasz();

			public abstract bool hasm();

			public ShapeItem(int type) {
				this.type = type;
			}
		}

		/// <summary>
		/// Shared form for polylines and polygons: parts holds point lists, and vm holds one
		/// measure per point across all parts in order, or is empty.
		/// </summary>
		public class PartsItem : ShapeItem {
			public List<List<EVector3D>> parts = new List<List<EVector3D>>();
			public List<double> vm = new List<double>();

			public PartsItem(int type) : base(type) { }

			public override void expand(EBoundingBox bb) {
				foreach (var part in parts) {
					bb.Add(part);
				}
			}

			/// <summary>
			/// Only values isValidM accepts widen the range.
			/// </summary>
			public override void expandm(ref double mmin, ref double mmax) {
				foreach (var v in vm) {
					if (isValidM(v)) {
						if (v < mmin) {
							mmin = v;
						}
						if (v > mmax) {
							mmax = v;
						}
					}
				}
			}

			/// <summary>
			/// Mean z over every point in all parts, not per part; with no points it returns 0
			/// rather than dividing by zero. z values 1, 3 and 5 give 3.
			/// </summary>
			public override double getAverageZ() {
				double z = 0;
				int n = 0;
				foreach (var part in parts) {
					foreach (var v in part) {
						z += v.z;
						n++;
					}
				}
				if (n == 0) {
					return 0;
				}
				return z / n;
			}

			/// <summary>
			/// Follows the record layout after the type: a bounding box (discarded), the parts,
			/// then for Z types a z range and one z per point, then, if bytes remain before
			/// itemEnd, an m range and one m per point.
			/// </summary>
			public override void read(ShapeReader sr, long itemEnd) {
				sr.ReadDouble();
				sr.ReadDouble();
				sr.ReadDouble();
				sr.ReadDouble();

				parts = readParts(sr);

				// z values come in point order, part by part, and overwrite the 0 that readParts
				// set.
				if (hasz()) {
					sr.ReadDouble();
					sr.ReadDouble();

					for (int i = 0; i < parts.Count; i++) {
						var pn = parts[i];
						for (int k = 0; k < pn.Count; k++) {
							pn[k].z = sr.ReadDouble();
						}
					}
				}

				// Measures are optional, so their presence is judged by the bytes left rather than
				// by the type.
				if (sr.br.BaseStream.Position < itemEnd) {
					sr.ReadDouble(); // mmin
					sr.ReadDouble(); // mmax
					for (int i = 0; i < parts.Count; i++) {
						var pn = parts[i];
						for (int k = 0; k < pn.Count; k++) {
							vm.Add(sr.ReadDouble());
						}
					}

					// One invalid measure discards all of them, so hasm becomes false and no
					// partial m section is written.
					foreach (var v in vm) {
						if (!isValidM(v)) {
							vm = new List<double>();
							break;
						}
					}
				}
			}

			/// <summary>
			/// Builds the xy box from parts, writes closed parts for polygon types, then z data for
			/// Z types and measures when vm has one value per point; SaveAssistant frames the
			/// record and fills in its length.
			/// </summary>
			public override void write(SaveAssistant sa, ShapeWriter writer) {
				sa.featureBeg(writer, type);
				EBoundingBox bb = new EBoundingBox();
				expand(bb);


				// Computed once, so the x/y and z sections use the same lists, which may have been
				// extended.
				var vparts = getClosedPartsForPolygons();

				writer.WriteDouble(bb.xmin);
				writer.WriteDouble(bb.ymin);
				writer.WriteDouble(bb.xmax);
				writer.WriteDouble(bb.ymax);
				writer.writeParts(vparts);

				if (hasz()) {
					writer.WriteDouble(bb.zmin);
					writer.WriteDouble(bb.zmax);
					foreach (var part in vparts) {
						foreach (var v in part) {
							writer.WriteDouble(v.z);
						}
					}
				}

				if (hasm()) {
					double mmin = 1e300;
					double mmax = -1e300;
					expandm(ref mmin, ref mmax);
					writer.WriteDouble(mmin);
					writer.WriteDouble(mmax);
					foreach (var v in vm) {
						writer.WriteDouble(v);
					}
				}

				sa.featureEnd(writer);
			}

			/// <summary>
			/// We seem to have an issue writing shape files and opening these in QGIS.
			/// The issue seems to be that the part line strings do not form closed loops, so they shall be closed.
			/// </summary>
			private List<List<EVector3D>> getClosedPartsForPolygons() {
				// Polyline types are returned unchanged; for polygons, null or empty parts are
				// dropped, and open parts are copied before the first point is appended, so the
				// lists in parts stay unchanged.
				if (!isPolygonType(type)) {
					return parts;
				}
				List<List<EVector3D>> closedParts = new List<List<EVector3D>>();
				foreach (var part in parts) {
					if (part == null || part.Count == 0) {
						continue;
					}
					if (partIsLoop(part)) {
						closedParts.Add(part);
					} else {
						// Example: [A, B, C] becomes [A, B, C, A].
						List<EVector3D> closedPart = new List<EVector3D>(part);
						closedPart.Add(closedPart[0]);
						closedParts.Add(closedPart);
					}

				}
				return closedParts;
			}

			/// <summary>
			/// Parts with three or fewer points never count as loops, so they always get their
			/// first point appended; longer parts are loops when first and last are equal by
			/// equalTo.
			/// </summary>
			private bool partIsLoop(List<EVector3D> part) {
				if (part.Count <= 3) {
					return false;
				}
				return part.First().equalTo(part.Last());
			}


			public override int getPointCount() {
				int c = 0;
				foreach (var p in parts) {
					c += p.Count;
				}
				return c;
			}

			/// <summary>
			/// z depends on the type code alone; the M type codes carry no z here.
			/// </summary>
			public override bool hasz() {
				return type == POLYGONZ || type == POLYLINEZ;
			}

			/// <summary>
			/// Measures count only when vm holds exactly one value per point in parts.
			/// </summary>
			public override bool hasm() {
				return vm != null && vm.Count == getPointCount();
			}
		}

		public partial class PolygonType : PartsItem {
			public PolygonType(int type) : base(type) { }
		}

		public partial class PolylineType : PartsItem {
			public PolylineType(int type) : base(type) { }
		}

		/// <summary>
		/// Single-point record; z is kept only for POINTZ and m only for POINTM.
		/// </summary>
		public class PointType : ShapeItem {
			public EVector3D point;
			/// <summary>
			/// NaN marks no measure, so hasm stays false until read stores a valid value.
			/// </summary>
			double m = double.NaN;
			public PointType(int type) : base(type) { }

			public override bool hasz() {
				return type == POINTZ;
			}

			public override bool hasm() {
				return isValidM(m);
			}

			/// <summary>
			/// For POINTZ, an m that may follow z is read only when bytes remain, then discarded;
			/// other types keep z at 0.
			/// </summary>
			public override void read(ShapeReader sr, long itemEnd) {
				double x = sr.ReadDouble();
				double y = sr.ReadDouble();
				double z = 0;
				if (type == POINTZ) {
					z = sr.ReadDouble();
					if (sr.br.BaseStream.Position < itemEnd) {
						sr.ReadDouble(); // m
					}
				}
				if (type == POINTM) {
					m = sr.ReadDouble();
				}

				point = new EVector3D(x, y, z);
			}

			/// <summary>
			/// z widens the box only for POINTZ, so plain points leave the z range untouched.
			/// </summary>
			public override void expand(EBoundingBox bb) {
				bb.AddXY(point.x, point.y);
				if (type == POINTZ) {
					bb.AddZ(point.z);
				}
			}

			public override void expandm(ref double mmin, ref double mmax) {
				if (!isValidM(m)) {
					return;
				}
				if (m < mmin) {
					mmin = m;
				}
				if (m > mmax) {
					mmax = m;
				}
			}

			public override double getAverageZ() {
				return type == POINTZ ? point.z : 0;
			}

			/// <summary>
			/// Writes x and y, plus z for POINTZ, inside the record framed by SaveAssistant.
			/// </summary>
			public override void write(SaveAssistant sa, ShapeWriter writer) {
				sa.featureBeg(writer, type);
				writer.WriteDouble(point.x);
				writer.WriteDouble(point.y);
				if (type == POINTZ) {
					writer.WriteDouble(point.z);
				}
				sa.featureEnd(writer);
			}

			public override int getPointCount() {
				return 1;
			}
		}

		/// <summary>
		/// Accepts any finite value other than double.MinValue and double.MaxValue;
		/// ShapeWriter.WriteDouble applies this test to every double it writes, coordinates
		/// included.
		/// </summary>
		public static bool isValidM(double k) {
			if (double.IsNaN(k)) {
				return false;
			}
			if (double.IsInfinity(k)) {
				return false;
			}
			if (k == double.MinValue) {
				return false;
			}
			if (k == double.MaxValue) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// State for one save: number is the last record number used, and shx collects alternating
		/// offset and content-length values in words for save_shx; featureBeg and featureEnd must
		/// wrap each record in turn.
		/// </summary>
		public class SaveAssistant {
			public uint number = 0;
			public List<uint> shx = new List<uint>();

			long start_pos = 0;

			internal void featureBeg(ShapeWriter writer, int type) {
				// Record start in 16-bit words; a record starting at byte 100 is stored as 50.
				shx.Add((uint)(writer.fs.Position / 2));
				number++;
				writer.WriteUInt32_big(number);
				// Placeholder for the content length, patched in featureEnd once the record size
				// is known.
				writer.WriteUInt32_big(0);
				// Position just after the length field, so the measured content includes the shape
				// type.
				start_pos = writer.fs.Position;
				writer.WriteInt32(type);
			}

			internal void featureEnd(ShapeWriter writer) {
				// Relies on the record data having been appended, so the stream length is the
				// record end; a record running from byte 108 to 128 stores length 10.
				writer.fs.Seek(start_pos - 4, SeekOrigin.Begin);
				uint length = (uint)((writer.fs.Length - start_pos) / 2);
				writer.WriteUInt32_big(length);
				writer.fs.Seek(0, SeekOrigin.End);

				// Content length for the index is the current end minus the stored start and the
				// 4-word header: start 50 and end 64 give 10.
				long offset = shx[shx.Count - 1] + 4;
				long this_length = writer.fs.Position / 2;
				shx.Add((uint)(this_length - offset));
			}
		}

		const uint Magic = 9994;
		const int version = 1000;

		class ShapeHead {
			public ShapeHead() { }
		}

		/// <summary>
		/// Wraps the output stream; bw stays null when EFile gives no stream, so isOpen must be
		/// checked before writing.
		/// </summary>
		public class ShapeWriter {
			public Stream fs;
			public BinaryWriter bw;
			public long position_of_filelength = 0;
			const long DOUBLE_NAN_REPRESENTATION = 0x7ff8000000000000;

			public ShapeWriter(string file) {
				fs = EFile.writeFileStream(file);
				if (fs != null) {
					bw = new BinaryWriter(fs);
				}
			}

			public bool isOpen() {
				return bw != null;
			}

			/// <summary>
			/// Any value isValidM rejects is replaced by the DOUBLE_NAN_REPRESENTATION bit pattern,
			/// written through the 8-byte long overload.
			/// </summary>
			public void WriteDouble(double d) {
				if (!isValidM(d)) {
					bw.Write(DOUBLE_NAN_REPRESENTATION);
					return;
				}
				bw.Write(d);
			}

			public void WriteInt32(int p) {
				bw.Write(p);
			}

			/// <summary>
			/// Most significant byte first: 0x01020304 is written as 01 02 03 04, unlike the
			/// little-endian WriteInt32.
			/// </summary>
			public void WriteUInt32_big(uint p) {
				byte b0 = (byte)(p >> 24 & 0xFF);
				byte b1 = (byte)(p >> 16 & 0xFF);
				byte b2 = (byte)(p >> 8 & 0xFF);
				byte b3 = (byte)(p >> 0 & 0xFF);
				bw.Write(b0);
				bw.Write(b1);
				bw.Write(b2);
				bw.Write(b3);
			}

			/// <summary>
			/// Must follow writeHeader: it writes the file size in words at the remembered header
			/// position, so a 200-byte file stores 100.
			/// </summary>
			public void close() {
				bw.Flush();
				fs.Seek(position_of_filelength, SeekOrigin.Begin);
				WriteUInt32_big((uint)(fs.Length / 2));
				bw.Close();
			}

			/// <summary>
			/// Writes the part count, the total point count, each part's start index, then the x/y
			/// pairs; parts of 4 and 6 points give starts 0 and 4 and a total of 10.
			/// </summary>
			public void writeParts(List<List<EVector3D>> parts) {
				int points_total = 0;
				foreach (var p in parts) {
					points_total += p.Count;
				}

				WriteInt32(parts.Count);
				WriteInt32(points_total);

				int o = 0;
				foreach (var p in parts) {
					WriteInt32(o);
					o += p.Count;
				}

				foreach (var p in parts) {
					foreach (var pp in p) {
						WriteDouble(pp.x);
						WriteDouble(pp.y);
					}
				}
			}

			/// <summary>
			/// Writes only the xy extent of one item, computed fresh from its points.
			/// </summary>
			public void writebox(ShapeItem si) {
				EBoundingBox bb = new EBoundingBox();
				si.expand(bb);

				WriteDouble(bb.xmin);
				WriteDouble(bb.ymin);
				WriteDouble(bb.xmax);
				WriteDouble(bb.ymax);
			}
		}

		/// <summary>
		/// br stays null when EFile.readFile gives no reader; isOpen must be checked first.
		/// </summary>
		public class ShapeReader {
			public string fn;
			public BinaryReader br;

			public ShapeReader(string file) {
				fn = file;
				br = EFile.readFile(file, false);
			}

			public bool isOpen() {
				return br != null;
			}

			public void Close() {
				if (br != null) {
					br.Close();
				}
			}

			/// <summary>
			/// Reverse of WriteUInt32_big: each byte is shifted in from the right, so bytes 01 02
			/// 03 04 read as 0x01020304.
			/// </summary>
			public uint ReadUInt32_big() {
				uint r = 0;
				for (int i = 0; i < 4; i++) {
					r <<= 8;
					r |= (byte)br.ReadByte();
				}
				return r;
			}

			public uint ReadUInt32() {
				return br.ReadUInt32();
			}

			public int ReadInt32() {
				return br.ReadInt32();
			}

			public double ReadDouble() {
				return br.ReadDouble();
			}
		}

		/// <summary>
		/// Rejects counts whose part indices (4 bytes each) and x/y pairs (16 bytes each) would
		/// exceed the bytes left, then splits the points into parts by their start indices, with z
		/// set to 0 for the caller to fill.
		/// </summary>
		internal static List<List<EVector3D>> readParts(ShapeReader sr) {
			List<List<EVector3D>> r = new List<List<EVector3D>>();
			uint num_parts = sr.ReadUInt32();
			uint num_points = sr.ReadUInt32();

			long remaining = sr.br.BaseStream.Length - sr.br.BaseStream.Position;
			if ((long)num_parts * 4 + (long)num_points * 16 > remaining) {
				throw new InvalidDataException("Part or point count goes beyond file size in " + sr.fn);
			}

			var parts = new uint[num_parts];
			var npoints = new uint[num_parts];

			for (int i = 0; i < num_parts; i++) {
				parts[i] = sr.ReadUInt32();
				// Start indices must not pass num_points and must not decrease, so every derived
				// part size is non-negative.
				if (parts[i] > num_points || (i > 0 && parts[i] < parts[i - 1])) {
					throw new InvalidDataException("Invalid part index in " + sr.fn);
				}
			}

			// Each part runs to the next start and the last one to num_points: starts [0, 4] with
			// 10 points give sizes 4 and 6.
			for (int i = 0; i < num_parts; i++) {
				if (i == num_parts - 1) {
					npoints[i] = num_points - parts[i];
				} else {
					npoints[i] = (parts[i + 1] - parts[i]);
				}
			}

			for (int i = 0; i < num_parts; i++) {
				List<EVector3D> l = new List<EVector3D>();
				for (int k = 0; k < npoints[i]; k++) {
					var x = sr.ReadDouble();
					var y = sr.ReadDouble();
					l.Add(new EVector3D(x, y, 0));
				}
				r.Add(l);
			}

			return r;
		}

		/// <summary>
		/// Saves the rings as a single POLYGON record; the lists are added by reference, and
		/// closing copies them before appending.
		/// </summary>
		public static void saveAsShape(string fn, List<List<EVector3D>> uu, SimpleGeodesy geodesy) {
			ShapeFile shape = new ShapeFile();
			PolygonType pt = new PolygonType(POLYGON);
			shape.m_vItems.Add(pt);

			foreach (var u in uu) {
				pt.parts.Add(u);
			}

			shape.save(fn, geodesy);
		}

		/// <summary>
		/// The setters create an empty table on first use, so attributes can be built without a
		/// loaded .dbf.
		/// </summary>
		public void setAttribute(int record, string column, string value) {
			if (attributes == null) {
				attributes = new dBase();
			}
			attributes.set(record, column, value);
		}

		public void setAttribute(int record, string column, double value) {
			if (attributes == null) {
				attributes = new dBase();
			}
			attributes.set(record, column, value);
		}

		public void setAttributeF(int record, string column, double value) {
			if (attributes == null) {
				attributes = new dBase();
			}
			attributes.setF(record, column, value);
		}

		/// <summary>
		/// True only when there is one attribute record per item.
		/// </summary>
		public bool hasValidAttributes() {
			if (attributes == null) {
				return false;
			}
			return (m_vItems.Count == attributes.records.Count);
		}

		/// <summary>
		/// Returns the non-empty lines not starting with '#', in order, or null when the reader
		/// can't be opened.
		/// </summary>
		public static string[] loadAttributesFile(string csvFile) {
			StreamReader f = EUtil.openStreamReader(csvFile, false, 10000);
			if (f == null) {
				return null;
			}
			List<string> column_names = new List<string>();
			for (; ; ) {
				string s = f.ReadLine();
				if (s == null) {
					break;
				}
				if (s == "") {
					continue;
				}
				if (s.StartsWith("#")) {
					continue;
				}
				column_names.Add(s);
			}
			f.Close();
			return column_names.ToArray();
		}

		public void saveAttributesAsCsv(StreamWriter sw) {
			attributes.saveAsCsv(sw);
		}

		void trim(string[] a) {
			for (int i = 0; i < a.Length; i++) {
				a[i] = a[i].Trim();
			}
		}

		public bool loadAttributes(string csvFile) {
			string[] vals = loadAttributesFile(csvFile);
			return setAttributes(vals);
		}

		/// <summary>
		/// Copies all but the first entry; callers must pass at least one element.
		/// </summary>
		string[] popFirst(string[] v) {
			string[] r = new string[v.Length - 1];
			for (int i = 0; i < r.Length; i++) {
				r[i] = v[i + 1];
			}
			return r;
		}

		public bool setAttributes(string[] csvFile) {
			if (csvFile == null) {
				return false;
			}
			if (csvFile.Length == 0) {
				return false;
			}
			// Any existing table is replaced, not merged.
			this.attributes = new dBase();
			this.attributes.head = new dBase.Head();
			var s0 = csvFile[0].Replace(',', ';').Split(';');
			trim(s0);
			attributes.head.setFields(s0);
			csvFile = popFirst(csvFile);
			for (int i = 0; i < m_vItems.Count; i++) {
				string[] s = null;
				var pos = i;
				if (pos >= csvFile.Length) {
					pos = csvFile.Length - 1;
				}
				if (0 <= pos && pos < csvFile.Length) {
					s = csvFile[pos].Replace(',', ';').Split(';');
					trim(s);
				}
				setAttribute(i, s0, s);
			}

			return true;
		}

		/// <summary>
		/// Fields with no matching value get &lt;NO VALUE&gt;, and values beyond the field count
		/// are ignored; &lt;z&gt;, in any case, becomes the item's average z with two decimals in
		/// invariant culture, so 12.3456 gives 12.35.
		/// </summary>
		public void setAttribute(int record, string[] fields, string[] values) {
			for (int i = 0; i < fields.Length; i++) {
				if (values != null && i < values.Length) {
					var v = values[i];
					if (v.ToLower() == "<z>" && 0 <= record && record < m_vItems.Count) {
						v = m_vItems[record].getAverageZ().ToString("F2", CultureInfo.InvariantCulture);
					}
					setAttribute(record, fields[i], v);
				} else {
					setAttribute(record, fields[i], "<NO VALUE>");
				}
			}
		}
	}
}
