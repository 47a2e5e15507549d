/*
 * Imports survey points from many file formats and from a UDP stream, and hands each batch to the
 * abstract addScan, addLaser and addSideScan methods that subclasses implement. Execute picks one
 * reader from the file name's suffix or URL prefix, and falls back to a native reader library when
 * nothing else matches. Most readers pass their batches through addScan_A, addScan_B or addScan_C.
 * These apply the SourceTransform scales, split flag bytes into deleted and filtered arrays, and
 * take the head id from the low two bits of a mask. Readers report progress through m_dProgress or
 * the native progress callback, and poll abort between batches so they can stop early. Static
 * helpers also test ASCII grids and raster files to decide whether a file holds survey data and to
 * read its CRS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Globalization;
using Alvetro.Common.MGeometry;
using Alvetro.Common.AlertCenter;
using System.Linq;
using Alvetro.Common.Utils;
using Alvetro.DBIO.Kmall;
using Alvetro.Utils;
using HIPS_IO;
using Alvetro.MGeodesy;
using Alvetro.Common.BasicStructure;
using Alvetro.MGeodesy.Definitions;
using Alvetro.MGeodesy.Definitions.CoordinateOperationMethods;
using Drametix.Alvetro.PosReader;
using Drametix.Collections;
using Alvetro.Common.DTM;
using Alvetro.DBIO.Uniform;
using Alvetro.DBIO.Filtering;
using Alvetro.GDAL.Raster;

namespace Alvetro.DBIO
{
	/// <summary>
	/// Subclasses receive every point through the abstract add methods while Execute is running.
	/// They can also override getDataReferenceSystem, addPacket and progressCB.
	/// </summary>
	public abstract class BaseFileImporter : Command
	{
        /// <summary>
        /// These three switches are read only by cppReader, where they decide which native
        /// callbacks get subscribed. The other readers ignore them.
        /// </summary>
        public bool needMultibeam = true;
        public bool needLaser = true;
        public bool needIntensity = true;
        public double IntensityResolution = 1;
        /// <summary>
        /// Its x, y and z scales are applied in addScan_A, addScan_B, addScan_C and addLaserCB. Its
        /// transform2m is used by ascReader and by the XYZ adapter. The side-scan callbacks do not
        /// use it.
        /// </summary>
        public SourceTransform transform = SourceTransform.defaultTransform();

        /// <summary>
        /// These are reusable conversion buffers for multibeam data. addScan_A and addScan_B share
        /// xxx, yyy, zzz, ggg and hhh. addScan_C uses the same coordinate buffers but its own flag
        /// buffers, jjj and kkk, and the float buffers vvv, uuu, ff0 and ff1.
        /// </summary>
        private dbuffer xxx = new dbuffer();
        private dbuffer yyy = new dbuffer();
        private dbuffer zzz = new dbuffer();
        private bbuffer ggg = new bbuffer();
        private bbuffer hhh = new bbuffer();
        private bbuffer jjj = new bbuffer();
        private bbuffer kkk = new bbuffer();
        private fbuffer vvv = new fbuffer();
        private fbuffer uuu = new fbuffer();
        private fbuffer ff0 = new fbuffer();
        private fbuffer ff1 = new fbuffer();
        /// <summary>
        /// Used only by addLaserCB, so laser batches never share buffers with multibeam batches.
        /// </summary>
        private dbuffer ee0 = new dbuffer();
        private dbuffer ee1 = new dbuffer();
        private dbuffer ee2 = new dbuffer();
        private bbuffer ee3 = new bbuffer();
        private bbuffer ee4 = new bbuffer();
        private fbuffer ee5 = new fbuffer();
        private fbuffer ee6 = new fbuffer();
        private fbuffer ee7 = new fbuffer();
        private fbuffer ee8 = new fbuffer();
        /// <summary>
        /// Shared by both side-scan callbacks, addSideScanCB and addSideScanCB2.
        /// </summary>
        private dbuffer ss0 = new dbuffer();
        private dbuffer ss1 = new dbuffer();
        private fbuffer ss2 = new fbuffer();
        private fbuffer ss3 = new fbuffer();
        private fbuffer ss4 = new fbuffer();

        /// <summary>
        /// May be null after construction. cppReader replaces null with the default geodesy, and
        /// hgtReader returns false when it is null. kmallReader, carisReader and ascReader on a
        /// grid that looks geographic all dereference it.
        /// </summary>
        protected SimpleGeodesy m_geo;
        /// <summary>
        /// Never null after commonConstruct, which substitutes an empty list.
        /// </summary>
        protected List<ScanFilterBase> _filters;
        /// <summary>
        /// The path or URL to import. Execute matches its suffix or prefix to choose the reader.
        /// </summary>
        protected String fn;
        /// <summary>
        /// Polled by every reader loop between batches. progressCB also returns its negation to the
        /// native reader.
        /// </summary>
        protected bool abort;
		
        /// <summary>
        /// The geodesy is stored before commonConstruct runs, and commonConstruct sets the filters,
        /// the file name and the command title.
        /// </summary>
        public BaseFileImporter(String fn, SimpleGeodesy geo, List<ScanFilterBase> filters = null) : base("File Importer")
        {
            m_geo = geo; 
			commonConstruct(fn, filters);
        }

        /// <summary>
        /// Arrays can be longer than nbeams because buffers are reused, so implementations must
        /// read only the first nbeams entries. backscatter, quality, range_sec and angle_deg are
        /// null from addScan_A and addScan_B, and filtered is null from the kmall reader. time and
        /// headid are UInt32.MaxValue when a reader has no such value.
        /// </summary>
        public abstract void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg);
        /// <summary>
        /// Called only from addLaserCB, always with headid 0.
        /// </summary>
        public abstract void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg);
        /// <summary>
        /// Called from both side-scan callbacks. x and y arrive on a centimetre scale: metre values
        /// are multiplied by 100, and centimetre integers are offset by E and N.
        /// </summary>
        public abstract void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg);

        private void commonConstruct(String fn, List<ScanFilterBase> filters)
        {
			_filters = filters ?? new List<ScanFilterBase>();

			this.fn = fn;
            
            if (fn.StartsWith("naviedit://"))
            {
                String[] ss = fn.Split(';');
                if (ss.Length == 3)
                {
                    _cmdName = "Import Block Id " + ss[2];
                    return;
                }
            }

            // Only backslashes are treated as separators. A name longer than 20 characters keeps
            // only its last 16, so a 25-character name becomes ".." followed by characters 9 to
            // 24.
            String[] sss = fn.Split('\\');
            String fn2 = sss[sss.Length - 1];
            if (fn2.Length > 20)
                fn2 = ".." + fn2.Substring(fn2.Length - 16);
            _cmdName = "Import " + fn2;

            // FileInfo.Length throws for a missing file or a URL. The catch then leaves the title
            // without the size suffix.
            try
            {
                FileInfo fi = new FileInfo(fn);
                String ss2 = " (" + EUtil.Format(fi.Length) + " bytes)";
                _cmdName += ss2;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null in this class; subclasses may override it.
        /// </summary>
        public virtual ReferenceSystem getDataReferenceSystem()
        {
            return null;
        }

        /// <summary>
        /// Order matters. Suffix tests come first. ascReader, hgtReader and lasReader each return
        /// false when the file is not theirs, which lets the chain go on. ascReader accepts any
        /// file whose first lines form a grid header, whatever its extension. Only unmatched files
        /// reach cppReader.
        /// </summary>
        public override void Execute()
        {
            try
            {
                DateTime now = DateTime.Now;

                // The suffix tests ignore case.
                if (fn.EndsWith(".ned", true, CultureInfo.CurrentCulture))
                    nedReader(fn);
                else if (fn.EndsWith(".xyz", true, CultureInfo.CurrentCulture))
                    xyzReader(fn);
                else if (fn.EndsWith(".xyzi", true, CultureInfo.CurrentCulture))
                    xyziReader(fn);
                else if (fn.EndsWith(".txt", true, CultureInfo.CurrentCulture))
                    xyzReader(fn);
                else if (fn.EndsWith(".pts", true, CultureInfo.CurrentCulture))
                    xyzReader(fn);
                else if (fn.EndsWith(".fau", true, CultureInfo.CurrentCulture))
                    fauReader(fn);
                else if (fn.StartsWith("nsonline://"))
                    nsOnlineReader(fn);
                else if (fn.EndsWith(".kmall", true, CultureInfo.InvariantCulture))
                    kmallReader(fn);
                else if (ascReader(fn))
                {}
                else if (hgtReader(fn))
                {}
                else if (lasReader(fn))
                {}
                else if (fn.StartsWith("hips://"))
                    carisReader(fn.Substring(7), m_geo);
                else if (fn.StartsWith("starfix://"))
                    starfixReader(fn.Substring(10));
                else
                    cppReader();

                // Elapsed time is logged only when the reader returns without throwing.
                TimeSpan ts = DateTime.Now - now;
                Log.message(fn + " read in " + ts.TotalSeconds.ToString() + " seconds");
            }
            catch (Exception ex)
            {
                // Any exception from a reader ends here as an alert, including the SEH exception
                // that cppReader rethrows.
                AlertAbout.Error("E83282", "Error reading file " + ex.Message);
            }
        }

        /// <summary>
        /// Pins the managed arrays and passes them to addScan_C as metre values with intensity.
        /// time and mask are 0, so the head id is 0, and range, angle and flags are null. Used by
        /// lasReader and xyziReader.
        /// </summary>
        private unsafe void addscan(double[] x_m, double[] y_m, double[] z_m, float[] i, int num)
        {
            fixed(double* x = x_m, y = y_m, z = z_m)
            fixed(float* ii = i) addScan_C(0, 0, num, x, y, z, null, null, ii, null);
        }

        /// <summary>
        /// Returns false for any suffix other than .las or .laz, which lets Execute continue its
        /// chain. Points are read one at a time and flushed in batches of 1024. For example, 2500
        /// points give two full batches followed by one of 452.
        /// </summary>
        bool lasReader(String fn)
        {
            if(!fn.ToLower().EndsWith(".las") && !fn.ToLower().EndsWith(".laz")) return false;
            laszip.net.laszip_dll dll = new laszip.net.laszip_dll();
            bool iscompressed;
            dll.laszip_open_reader(fn, out iscompressed);
            // The larger of the legacy and extended point counts is used, so files that fill in
            // only one of the two fields still give the right total.
            ulong cnt = Math.Max(dll.header.number_of_point_records, dll.header.extended_number_of_point_records);
            double[] cc = new double[3];
            const int MaxPoints = 1024;
            double[] x = new double[MaxPoints], y = new double[MaxPoints], z = new double[MaxPoints];
            float[] intensities = new float[MaxPoints];
            int i = 0;
            for(ulong c = 0; c < cnt; ++c)
            {
                dll.laszip_read_point();
                dll.laszip_get_coordinates(cc);
                x[i] = cc[0];
                y[i] = cc[1];
                z[i] = cc[2];
                intensities[i] = dll.point.intensity;
                ++i;
                if(i == MaxPoints)
                {
                    addscan(x, y, z, intensities, i);
                    i = 0;
                }
                m_dProgress = ((double)c) / cnt;
            }
            // Flushes the last partial batch. When the count is an exact multiple of 1024, this
            // call passes zero points.
            addscan(x, y, z, intensities, i);
            return true;
        }

        /// <summary>
        /// Reads HIPS scans until readNextScan returns null or abort is set. Each beam's longitude
        /// and latitude in radians are turned into degrees, optionally shifted, projected to
        /// easting and northing in metres, and stored as whole centimetres. Deleted beams get flag
        /// bit 7 set.
        /// </summary>
        unsafe void carisReader(String fn, SimpleGeodesy geo)
        {
            HipsIO.IHipsReader reader = HipsIO.createReader(fn);
            uint scan_cnt = 0;
            int[]  X = new int[70000];
            int[]  Y = new int[70000];
            int[]  Z = new int[70000];
            byte[]  F = new byte[70000];
            // When Temp holds no "CarisShift" entry, or the entry is not a HelmertTransform, the
            // as-cast gives null and no shift is applied.
            HelmertTransform helmert = Temp.get("CarisShift", false) as HelmertTransform;
            do
            {
                // Progress is computed before each read, so it reaches (n-1)/n rather than 1 after
                // the last scan.
                m_dProgress = ((double)scan_cnt) / reader.getScanCount();
                
                HipsIO.scanData scan = reader.readNextScan();
                if(scan == null) break;
                int beams;
                EVector2D p = new EVector2D();
                for(beams = 0; beams < scan.nBeams; beams++)
                {
                    p.x = scan.lon[beams] * 180.0 / Math.PI;
                    p.y = scan.lat[beams] * 180.0 / Math.PI;

                    if(helmert != null)
                        p = ((CoordinateOperationMethod)helmert).projectBackward(p);
                    p = geo.LonLat2EN_m(p);

                    // The int cast truncates toward zero. For example, 1234.567 m becomes 123456
                    // cm.
                    X[beams] = (int)(p.x * 100);
                    Y[beams] = (int)(p.y * 100);
                    Z[beams] = (int)(scan.depth[beams] * 100);
                    F[beams] = 0;
                    // 0x80 is bit 7, which addScan_A reports as deleted.
                    if(scan.isDeleted(beams)) F[beams] |= 0x80;
                }
                fixed(int* x = X, y = Y, z = Z)
                fixed(byte* f = F)
                    addScan_A(0, 0, 0, beams, scan_cnt, x, y, z, f);
                scan_cnt++;
            }
            while(!abort);
            reader.Dispose();
        }

        /// <summary>
        /// Streams Starfix multibeam records and turns each beam's easting, northing and depth to
        /// centimetre-scale values using the global unit scheme. Rejected beams are flagged, or
        /// dropped when all their values are zero. Each record becomes one addScan_B call.
        /// </summary>
        unsafe void starfixReader(string fn)
        {
            using (var msReader = StarfixMultibeamReader.Create(fn))
            {
                int numRecords = msReader.NumberOfRecordsInFile;

                // Read() is enumerated again here. The import stops without output when the first
                // record is missing or has no beams.
                if (msReader.Read().ElementAtOrDefault(0) == null)
                    return;

                if (!(msReader.Read().ElementAt(0).Xyz.Count > 0))
                    return;

                int scanCnt = 0;

                // The factors are 100 divided by the current unit scales. For example, with a unit
                // scale of 1, an easting of 12.34 becomes 1234.
                double scale2D = 100.0 / GlobalUnitScheme.GetXYUnitScale();
                double scale3D = 100.0 / GlobalUnitScheme.GetZUnitScale();

                foreach (var scan in msReader.Read())
                {
                    // A null record ends the whole import at once, which also skips the final
                    // progress assignment after the loop.
                    if (scan == null)
                        return;

                    var X = new List<double>();
                    var Y = new List<double>();
                    var Z = new List<double>();
                    var F = new List<byte>();
                    double easting = 0;
                    double northing = 0;
                    double waterDepth = 0;
                    byte flags = 0;

                    var beamsArray = scan.Xyz;
                    for (int beamNum = 0; beamNum < beamsArray.Count; beamNum++)
                    {
                        StarfixBeamXyz beam = beamsArray[beamNum];
                        easting = beam.Easting;
                        northing = beam.Northing;
                        waterDepth = beam.WaterDepth;

                        easting *= scale2D;
                        northing *= scale2D;
                        waterDepth *= scale3D;

                        // Flags are reset for each beam so that a rejected beam does not mark the
                        // beams after it.
                        flags = 0;

                        // A beam the record marks as unused keeps its position and gets bit 7,
                        // which makes it deleted. If its easting, northing and depth are all zero
                        // it is skipped completely.
                        if (!scan.ShouldUseBeams[beamNum])
                        {
                            flags |= 0x80;
                            if (easting == 0 && northing == 0 && waterDepth == 0)
                                continue;
                        }
                        X.Add(easting);
                        Y.Add(northing);
                        Z.Add(waterDepth);
                        F.Add(flags);
                    }

                    // Can be smaller than beamsArray.Count because skipped beams are not added.
                    int beamCount = X.Count;
                    fixed (double* x = X.ToArray(), y = Y.ToArray(), z = Z.ToArray())
                    fixed (byte* f = F.ToArray())
                        addScan_B(0, 0, 0, beamCount, UInt32.MaxValue, x, y, z, f);
                    // Progress is the record index over NumberOfRecordsInFile, and it is set to 1
                    // once the loop ends normally.
                    m_dProgress = ((double)scanCnt) / numRecords;
                    if (abort)
                        break;

                    scanCnt++;
                }
            }
            m_dProgress = 1.0;
        }


        /// <summary>
        /// Hands the file to the native WReader and routes its callbacks to this class's conversion
        /// methods. When m_geo is null it is set to the default geodesy first, so that the
        /// projection parameters can be passed.
        /// </summary>
        unsafe void cppReader()
        {
            if (m_geo == null)
                m_geo = SimpleGeodesy.DefaultGeodesy();
            ReaderLib.WReader reader = new ReaderLib.WReader();

            if (needMultibeam)
            {
                // onScanData delivers integer centimetres to addScan_A, and onScanData2 delivers
                // metres with extra channels to addScan_C.
                reader.onScanData += new ReaderLib.onScanDataDel(addScan_A);
                reader.onScanData2 += new ReaderLib.onScanDataDel2(addScan_C);
            }
            if (needLaser)
            {
                reader.onLaserData += new ReaderLib.onLaserDataDel(addLaserCB);
            }
            if (needIntensity)
            {
                reader.onSideScan += new ReaderLib.onSideScanDel(addSideScanCB);
                reader.onSideScan2 += new ReaderLib.onSideScanDel2(addSideScanCB2);
            }
            // Uniform packets and progress are always subscribed, whatever the need flags say.
            reader.onUniform += new ReaderLib.onUniformDel(addUniform);
            reader.onProgress += new ReaderLib.onProgressDel(progressCB);
            try
            {
                if (m_geo != null)
                {
                    AlvetroReferenceSystem ers = m_geo.GetAlvetroReferenceSystem();
                    // The projection is passed field by field, with the projection type as an int
                    // and the zone as a byte.
                    reader.readFileProj(fn, ers.Projection.Latitude, ers.Projection.Longitude, ers.Projection.Scale, ers.Projection.Easting, ers.Projection.Northing, ers.Ellipsoid.InverseFlattening, ers.Ellipsoid.SemiMajor, (int)ers.Projection.ProjectionType, ers.Projection.FirstParallel, ers.Projection.SecondParallel, (byte)ers.Projection.Zone);
                }
                else
                    reader.readFile(fn, "");
            }
            catch (SEHException e)
            {
                // Writes the path and error codes to the crash log, then rethrows so that Execute
                // raises its alert.
                Alvetro.Utils.ECrashLog.sLogMessage("SEH Exception!!");
                Alvetro.Utils.ECrashLog.sLogMessage("wReader Path: " + fn);
                Alvetro.Utils.ECrashLog.sLogMessage($"ErrorCode: {e.ErrorCode} - HResult: {e.HResult}");
                throw;
            }
        }

        unsafe void nsOnlineReader(String fn)
        {
            fn = fn.Replace("nsonline://", "");
            String[] ipp = fn.Split(':', '/');
            if (ipp.Length < 2)
                return;

            IPEndPoint iep;

            try
            {
                iep = new IPEndPoint(IPAddress.Parse(ipp[0]), Int32.Parse(ipp[1]));
            }
            catch (Exception)
            {
                return;
            }

            // Binds to the same port on every local interface. ReuseAddress lets other sockets
            // share that port.
            Socket s = new Socket(iep.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(new IPEndPoint(IPAddress.Any, iep.Port));

            // The byte buffer holds the largest UDP payload. Each sounding takes three 32-bit
            // words, so the coordinate arrays have room for 65536/8 = 8192 soundings, which is
            // more than the 5460 a full datagram can carry.
            Byte[] data = new Byte[65536];
            Int32[] data32 = new Int32[65536/4];
            Int32[] x = new Int32[65536 / 8];
            Int32[] y = new Int32[65536 / 8];
            Int32[] z = new Int32[65536 / 8];
            Byte[] flags = new Byte[65536 / 8];

            // data32 is pinned so that Marshal.Copy can write the received bytes straight into the
            // int array. The handle is freed after the loop.
            GCHandle data_handle = GCHandle.Alloc(data32, GCHandleType.Pinned);
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            EndPoint Remote = (EndPoint)(sender);

            // nodataCount is increased on each pass and reset when a datagram arrives. With 100 ms
            // polls, 100 passes without data give about ten seconds of silence before the loop
            // ends.
            Int32 nodataCount = 0;
            while (!abort)
            {
                nodataCount++;
                if (nodataCount == 100) break;
                Int32 recv;
                try
                {
                    // The timeout is in microseconds, so 100000 means 100 ms. When nothing is
                    // ready, the loop goes back and counts another empty pass.
                    if (!s.Poll(100000, SelectMode.SelectRead)) continue;
                    recv = s.ReceiveFrom(data, ref Remote);
                    nodataCount = 0;
                }
                catch (Exception)
                {
                    break;
                }
                int p = 0;
                // A zero-length datagram ends the stream.
                if (recv <= 0) break;

                // Datagrams from any other address are ignored, even though they do reset the
                // silence counter.
                if (((IPEndPoint)Remote).Address.Equals(iep.Address))
                {
                    Marshal.Copy(data, 0, data_handle.AddrOfPinnedObject(), recv);
                    // recv becomes a count of whole 32-bit words, so trailing bytes that do not
                    // make a full word are dropped.
                    recv /= 4;
                    // The first six words are a header. A datagram is skipped when header word 5
                    // plus 6 is more than the number of words received.
                    p = 6;
                    int n = 0;
                    if (recv < p) continue;
                    if (data32[5] + 6 > recv) continue;
                    // Each sounding is three words. p + 2 < recv makes sure all three are present,
                    // and n is capped at the array size. For example, 36 words give (36 − 6) / 3 =
                    // 10 soundings.
                    while (p + 2 < recv && n < x.Length)
                    {
                        x[n] = data32[p++];
                        y[n] = data32[p++];
                        // The third word holds z above bit 3, taken with an arithmetic shift so
                        // the sign is kept, and four flag bits below it. For example, 0x123 gives
                        // z 0x12 and flags 3.
                        z[n] = data32[p] >> 4;
                        // Only the low four bits are kept, while addScan_A reads bits 7 and 6.
                        // Stream soundings are therefore never marked deleted or filtered.
                        flags[n] = (Byte)(data32[p++] & 0xF);
                        n++;
                    }
                    fixed (Int32* xx = x, yy = y, zz = z)
                    fixed (Byte* f = flags)
                        addScan_A(0, 0, 0, n, Int32.MaxValue, xx, yy, zz, f);
                }
            }
            data_handle.Free();
            s.Close();
        }

        void srtmReader(String fn)
        {
        }

        unsafe void binReader(String fn)
        {
            BinaryReader a = new BinaryReader(new FileStream(fn, FileMode.Open));
            Int32[] X = new Int32[64 * 64];
            Int32[] Y = new Int32[64 * 64];
            Int32[] Z = new Int32[64 * 64];
            Int32 idx = 0;
            for (idx = 0; idx < X.Length; idx++)
            {
                Y[idx] = 0;
                X[idx] = (int)(idx * 400000000.0 / 21600.0) + 1;
            }
            for (Int32 j0 = 0; j0 < 10801; j0 = j0 + 64)
            {
                m_dProgress = (double)j0 / 10801;
                Byte[] data = null;
                try
                {
                    data = a.ReadBytes(21601 * 64 * 2);
                }
                catch (Exception)
                {
                    break;
                }
                fixed (Byte* d0 = data)
                {
                    Int16* d = (Int16*)d0;

                    for (Int32 i0 = 0; i0 < 21601; i0 = i0 + 64)
                    {
                        idx = 0;
                        for (Int32 j = 0; j < 64; j++)
                        {
                            for (Int32 i = 0; i < 64; i++)
                            {
                                X[idx] = (j + i0 + 1) * 10000;
                                Y[idx] = -(j0 + i + 1) * 10000;
                                Z[idx] = -d[i0 + j + i * 21601] * 100;
                                idx++;
                            }
                        }
                        fixed (int* x = X, y = Y, z = Z)
                            addScan_A(0, 0, 0, 64*64, Int32.MaxValue, x, y, z, null);
                    }
                }
                if (abort) break;
            }
            a.Close();
        }

        /// <summary>
        /// Returns false when the file cannot be opened as text or its first lines do not form a
        /// grid header. The reader is closed in both cases.
        /// </summary>
        public static Boolean isAsc(String fn)
        {
            StreamReader sr = EFile.readTextFile(fn, true);
            if (sr == null) return false;

            var hdr = readAscHeader(sr);
            sr.Close();

            return hdr != null;
        }

        /// <summary>
        /// Header values of an ASCII grid. x0 and y0 are the lower-left origin, dx and dy are the
        /// cell sizes, and nodata marks empty cells.
        /// </summary>
        private class GridHeader
        {
            public int ncols;
            public int nrows;
            public double x0;
            public double y0;
            public double dx;
            public double dy;
            public double nodata;

            /// <summary>
            /// Treats the grid as longitude/latitude when its full extent lies within ±180 and ±90
            /// and both cell sizes are below 0.05. For example, x0 = 10 with dx = 0.001 and 1000
            /// columns gives east = 11, so the grid counts as geographic. A projected origin such
            /// as 500000 fails at once on the east test.
            /// </summary>
            internal bool isLikelyGeographic()
            {
                double west = x0;
                double east = x0 + dx * ncols;
                double south = y0;
                double north = y0 + dy * nrows;
                if (west < -180) return false;
                if (east > 180) return false;
                if (south < -90) return false;
                if (north > 90) return false;
                return dx < 0.05 && dy < 0.05;
            }
        }
        /// <summary>
        /// Reads up to seven lines, looks for the header tokens in them, then rewinds the stream so
        /// that the caller reads from the start. Any exception, and any missing required token,
        /// gives null.
        /// </summary>
        private static GridHeader readAscHeader(StreamReader sr)
        {
            try
            {
                var v = new List<String>();
                // Past the end of the file ReadLine returns null, and getToken throws on the null
                // line. A file shorter than seven lines therefore ends up in the catch and returns
                // null.
                for (int q = 0; q < 7; q++)
                    v.Add(sr.ReadLine());

                // The StreamReader has already buffered text beyond these lines. Without
                // discarding that buffer, seeking the base stream would not change what the next
                // ReadLine returns.
                sr.DiscardBufferedData();
                sr.BaseStream.Seek(0, SeekOrigin.Begin);

                Double ncols = 1e300;
                Double nrows = 1e300;
                Double x = 1e300;
                Double y = 1e300;
                Double dx = 1e300;
                Double dy = 1e300;
                Double nodata = 1e300;

                var hdr = new GridHeader();

                // ncols, nrows and nodata_value are required. cellsize sets both dx and dy;
                // without it, separate dx and dy tokens are required.
                if (!getToken("ncols", ref ncols, v)) return null;
                if (!getToken("nrows", ref nrows, v)) return null;
                if (!getToken("nodata_value", ref nodata, v)) return null;
                Double cs = 1e300;
                if (getToken("cellsize", ref cs, v))
                {
                    dx = cs;
                    dy = cs;
                }
                else
                {
                    if (!getToken("dx", ref dx, v)) return null;
                    if (!getToken("dy", ref dy, v)) return null;
                }

                // A center origin and a corner origin are both stored as x0 and y0, and no
                // half-cell shift is applied to either.
                if (!getToken("xllcenter", ref x, v) && !getToken("xllcorner", ref x, v)) return null;
                if (!getToken("yllcenter", ref y, v) && !getToken("yllcorner", ref y, v)) return null;


                // The counts are truncated to ints, so a value of 100.9 becomes 100.
                hdr.ncols = (int)ncols;
                hdr.nrows = (int)nrows;
                hdr.x0 = x;
                hdr.y0 = y;
                hdr.dx = dx;
                hdr.dy = dy;
                hdr.nodata = nodata;
                return hdr;
            }
            catch (Exception)
            {
            }
            return null;
        }
  
        /// <summary>
        /// Reads an .hgt elevation tile whose name has the form N??E???, so only northern and
        /// eastern tiles are accepted. For example, N45E006 gives latitude 45 and longitude 6.
        /// Samples are read row by row from north to south, projected from WGS84 to easting and
        /// northing, and sent as one addScan_B batch per row.
        /// </summary>
        unsafe bool hgtReader(String fn)
        {
            if(!fn.ToLower().EndsWith(".hgt"))
                return false;

            if(m_geo == null)
                return false;

            String base_fn = Path.GetFileNameWithoutExtension(fn);
            if(base_fn.Length != 7) return false;
            if(base_fn[0] != 'N') return false;
            if(base_fn[3] != 'E') return false;

            String base_lat = base_fn.Substring(1, 2);
            // Int32.Parse throws when the name has non-digits in these places, and the exception
            // ends at Execute's alert.
            Int32 lon_deg = Int32.Parse(base_fn.Substring(4, 3));
            Int32 lat_deg = Int32.Parse(base_lat);

            BinaryReader br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read));
            var length = br.BaseStream.Length;
            // The tile must be square, with 2 bytes per sample. For example, 2884802 bytes gives
            // size 1201; any length that is not 2·size² returns false.
            int size = (int)Math.Sqrt(length / 2);
            if (size * size * 2 != length) return false;
            Double[] x = new Double[size];
            Double[] y = new Double[size];
            Double[] z = new Double[size];
            Swapper swap = new Swapper(br, true);
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    short b = swap.ReadInt16();
                    // Column j runs from the west edge to the east edge and row i from the north
                    // edge to the south edge, both in steps of 1/(size−1) degree.
                    Double jdx = lon_deg + j / (double)(size - 1);
                    Double idx = lat_deg + 1 - i / (double)(size - 1);

                    var ep = m_geo.WGS84LonLat2EN_m(new EVector3D(jdx, idx, 0));
                    x[j] = ep.x * 100;
                    y[j] = ep.y * 100;
                    // Heights are negated and scaled by 100. For example, a sample of 120 becomes
                    // −12000.
                    z[j] = -b * 100;
                }

                fixed (double* xx = x, yy = y, zz = z)
                    addScan_B(0, 0, 0, size, UInt32.MaxValue, xx, yy, zz, null);


                m_dProgress = ((double)i) / ((double)size);
                if (abort) break;
            }
            br.Close();
            return true;
        }
		
        /// <summary>
        /// Reads an ASCII grid one text line at a time, treating each line as one row from north to
        /// south. Nodata cells are dropped, the rest are projected if the grid looks geographic,
        /// passed through transform2m, scaled by 100, and sent as one addScan_B batch per row.
        /// Returns false, with the reader closed, when there is no valid header.
        /// </summary>
        unsafe bool ascReader(String fn)
        {
            StreamReader sr = EFile.readTextFile(fn, true);
			if (sr == null) return false;

            var hdr = readAscHeader(sr);
            if (hdr == null)
            {
                sr.Close();
                return false;
            }

            List<double> xl = new List<double>(hdr.ncols);
            List<double> yl = new List<double>(hdr.ncols);
            List<double> zl = new List<double>(hdr.ncols);

            Double[] X = new Double[hdr.ncols];
            Double[] Y = new Double[hdr.ncols];
            Double[] Z = new Double[hdr.ncols];

            // The first row read is the northern one. For example, y0 = 1000, dy = 10 and 5 rows
            // give a starting Y0 of 1040.
            Double Y0 = hdr.y0 + (hdr.nrows - 1) * hdr.dy;

            // Values are compared after rounding to seven decimals, so a nodata of −9999 also
            // matches text such as −9999.00000001.
            const double rnd = 1E+7;
            double nodata = Math.Round(hdr.nodata * rnd);

            bool geographic = hdr.isLikelyGeographic();

            // Progress uses the base stream position, which runs ahead of the lines parsed because
            // of buffering.
            var l = sr.BaseStream.Length;
            for (;;)
            {
                String s = sr.ReadLine();
                if (s == null) break;
                List<double> val = Geometry.parseLine(s);
                // Lines with no numbers are skipped without moving Y0 down.
                if (val.Count == 0) continue;
                Double xx = hdr.x0;


                xl.Clear();
                yl.Clear();
                zl.Clear();

                for (int i = 0; i < val.Count; i++)
                {
                    // Skipped cells still advance xx, so the cells after them keep their correct
                    // column positions.
                    if (Math.Round(val[i] * rnd) != nodata)
                    {
                        var p = new EVector2D(xx, Y0);
                        if(geographic) p = m_geo.LonLat2EN_m(p);

                        double xp = p.x;
                        double yp = p.y;
                        double zp = val[i];
                        double xm, ym, zm;
                        transform.transform2m(xp, yp, zp, out xm, out ym, out zm);

                        xl.Add(xm);
                        yl.Add(ym);
                        zl.Add(zm);
                    }
                    xx += hdr.dx;
                }

                if (xl.Count > 0)
                {
                    // A row with more valid values than ncols makes all three arrays grow to fit.
                    if(xl.Count > X.Length)
                    {
                        X = new double[xl.Count];
                        Y = new double[xl.Count];
                        Z = new double[xl.Count];
                    }
                    for (int i = 0; i < xl.Count; i++)
                    {
                        X[i] = xl[i] * 100.0;
                        Y[i] = yl[i] * 100.0;
                        Z[i] = zl[i] * 100.0;
                    }

                    fixed (double* x = X)
                    fixed (double* y = Y)
                    fixed (double* z = Z)
                        addScan_B(0, 0, 0, xl.Count, UInt32.MaxValue, x, y, z, null);
                }

                m_dProgress = (double)sr.BaseStream.Position / l;
                if (abort)
                    break;

                // Steps one cell south for the next non-empty line.
                Y0 -= hdr.dy;
            }

            sr.Close();
            return true;
        }

        /// <summary>
        /// Finds the first of the lines whose two whitespace-separated parts are the name, ignoring
        /// case, and a number parsed with the invariant culture. A line with a matching name but an
        /// unparsable value leaves value set to 0, and the search continues.
        /// </summary>
        private static bool getToken(String name, ref double value, List<String> v)
        {
            foreach (String line in v)
            {
                String[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && parts[0].ToLower() == name.ToLower() && Double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Input coordinates are integers, offset by E and N and scaled by the transform. Flag bit
        /// 7 becomes deleted and bit 6 becomes filtered. The optional channels are passed as null.
        /// </summary>
        unsafe void addScan_A(int time, int E, int N, int nBeams, uint timeHeadMask, int* x_cm, int* y_cm, int* z_cm, byte* flags)
        {
            double[] x = xxx.copy(x_cm, nBeams, E, transform.xscale);
            double[] y = yyy.copy(y_cm, nBeams, N, transform.yscale);
            double[] z = zzz.copy(z_cm, nBeams, 0, transform.zscale);
            bool[] deleted = ggg.bit(flags, 7, nBeams);
            bool[] filtered = hhh.bit(flags, 6, nBeams);
            uint time2 = (uint)time;
            // Only the low two bits make up the head id. For example, UInt32.MaxValue or
            // Int32.MaxValue both give 3, and 0 gives 0.
            uint ID = (timeHeadMask & 0x3);
            addScan(nBeams, time2, ID, x, y, z, deleted, filtered, null, null, null, null);
        }

		/// <summary>
		/// Same as addScan_A but with double input. It shares the same buffers, so the arrays it
		/// returns belong to the same objects as addScan_A's.
		/// </summary>
		unsafe void addScan_B(int time, int E, int N, int nBeams, uint timeHeadMask, double* x_cm, double* y_cm, double* z_cm, byte* flags)
        {
            double[] x = xxx.copy(x_cm, nBeams, E, transform.xscale);
            double[] y = yyy.copy(y_cm, nBeams, N, transform.yscale);
            double[] z = zzz.copy(z_cm, nBeams, 0, transform.zscale);
            bool[] deleted = ggg.bit(flags, 7, nBeams);
            bool[] filtered = hhh.bit(flags, 6, nBeams);
            uint time2 = (uint)time;
            uint ID = (timeHeadMask & 0x3);
            addScan(nBeams, time2, ID, x, y, z, deleted, filtered, null, null, null, null);
        }

        /// <summary>
        /// Input is in metres, so each axis scale is multiplied by 100. Unlike A and B it also
        /// passes quality, taken from the flag bytes, along with backscatter, range and angle. Its
        /// argument order differs: time, then mask, then count.
        /// </summary>
        unsafe void addScan_C(int time, uint timeHeadMask, int nBeams, double* x_m, double* y_m, double* z_m, float* range_sec, float* angle_deg, float* intensity, byte* flags)
        {
            double[] x = xxx.copy(x_m, nBeams, 0, 100.0 * transform.xscale);
            double[] y = yyy.copy(y_m, nBeams, 0, 100.0 * transform.yscale);
            double[] z = zzz.copy(z_m, nBeams, 0, 100.0 * transform.zscale);
            bool[] deleted = jjj.bit(flags, 7, nBeams);
            bool[] filtered = kkk.bit(flags, 6, nBeams);
            float[] quality = vvv.bits(flags, nBeams, 0, 4);
            float[] backscatter = uuu.copy(intensity, nBeams);
            float[] range = ff0.copy(range_sec, nBeams);
            float[] angle = ff1.copy(angle_deg, nBeams);

            uint time2 = (uint)time;
            uint headID = timeHeadMask & 0x3;

            addScan(nBeams, time2, headID, x, y, z, deleted, filtered, backscatter, quality, range, angle);
        }

        static void assertTimeDeliveredTwice(int time, uint timeHeadMask)
        {
            if (time == -1 && timeHeadMask == 0xFFFFFFFF)
                return;
            int intStatus2 = (int)(timeHeadMask >> 2);
        }

        static void assertQualityIsBetween0and15(float[] quality)
        {
            if (quality == null)
                return;

            bool b = true;

            foreach (var q in quality)
                unchecked
                {
                    b &= (0 <= q && q <= 15);
                }
            if (!b)
                return;
        }

        /// <summary>
        /// Does nothing in this class. Subclasses can override it to handle uniform packets from
        /// the native reader.
        /// </summary>
        public virtual void addPacket(UniformPacket packet)
        {
        }

        /// <summary>
        /// Converts the native packet pointer and forwards only packets that decode to a non-null
        /// result.
        /// </summary>
        unsafe void addUniform(void* data)
        {
            UniformPacket u = UniformPacket.FromPacketPtr(((IntPtr)data));
            if (u != null)
                addPacket(u);
        }
		
        /// <summary>
        /// The native progress arrives as a percentage, so 50 is reported as 0.5. The method
        /// returns false once abort is set.
        /// </summary>
        protected virtual bool progressCB(int progress)
        {
            OnProgressChanged(progress / 100.0, null);
            return !abort;
        }

        /// <summary>
        /// Laser data comes in metres and is scaled by 100 times the transform scales. It is
        /// converted in the ee buffers and always reported with head id 0.
        /// </summary>
        public unsafe void addLaserCB(int time, uint blockID, int nBeams, double* x_m, double* y_m, double* z_m, float* range, float* angle, float* intensity, byte* q)
        {
            double[] x = ee0.copy(x_m, nBeams, 0, 100.0 * transform.xscale);
            double[] y = ee1.copy(y_m, nBeams, 0, 100.0 * transform.yscale);
            double[] z = ee2.copy(z_m, nBeams, 0, 100.0 * transform.zscale);
            bool[] deleted = ee3.bit(q, 7, nBeams);
            bool[] filtered = ee4.bit(q, 6, nBeams);
            float[] quality = ee5.bits(q, nBeams, 0, 4);
            float[] backscatter = ee6.copy(intensity, nBeams);
            float[] range_sec = ee7.copy(range, nBeams);
            float[] angle_deg = ee8.copy(angle, nBeams);
            addLaser(nBeams, (uint)time, 0, x, y, z, deleted, filtered, backscatter, quality, range_sec, angle_deg);
        }

        /// <summary>
        /// Integer coordinates are offset by E and N with a scale of 1. No transform is applied to
        /// side-scan data.
        /// </summary>
        public unsafe void addSideScanCB(int time, int E, int N, int nPoints, int* x_cm, int* y_cm, ushort* intensity, float* range_sec, float* angle_deg)
        {
            double[] x = ss0.copy(x_cm, nPoints, E, 1.0);
            double[] y = ss1.copy(y_cm, nPoints, N, 1.0);
            float[] i = ss2.copy(intensity, nPoints);
            float[] range = ss3.copy(range_sec, nPoints);
            float[] angle = ss4.copy(angle_deg, nPoints);
            addSideScan(time, nPoints, x, y, i, range, angle);
        }

        /// <summary>
        /// Metre coordinates are multiplied by 100 so that both side-scan callbacks pass values on
        /// the same scale.
        /// </summary>
        public unsafe void addSideScanCB2(int time, int nPoints, double* x_m, double* y_m, float* intensity, float* range_sec, float* angle_deg)
        {
            double[] x = ss0.copy(x_m, nPoints, 0, 100.0);
            double[] y = ss1.copy(y_m, nPoints, 0, 100.0);
            float[] i = ss2.copy(intensity, nPoints);
            float[] range = ss3.copy(range_sec, nPoints);
            float[] angle = ss4.copy(angle_deg, nPoints);
            addSideScan(time, nPoints, x, y, i, range, angle);
        }

        /// <summary>
        /// Checks whether data starts with the characters of s, read as single bytes. Data shorter
        /// than s gives false, and any extra bytes are ignored.
        /// </summary>
        private bool compare(String s, byte[] data)
        {
            for (int i = 0; i < s.Length; i++)
            {
                if (i >= data.Length)
                    return false;
                if ((byte)s[i] != data[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Two eight-byte magic strings mark files with a 768-byte header, in native or swapped
        /// byte order. Files without a header are read from byte 0, and their byte order is guessed
        /// from the depth fields of the first 11 records of 24 bytes.
        /// </summary>
        private void fauReader(String fn)
        {
            var br = EFile.readFile(fn, false);
            if (br == null) return;

            byte[] magic = br.ReadBytes(8);
            Stream stream = br.BaseStream;
            if (compare("fau__uaf", magic))
            {
                stream.Seek(768, SeekOrigin.Begin);
                readFauBody(br, false);
            }
            else if (compare("_uaffau_", magic))
            {
                stream.Seek(768, SeekOrigin.Begin);
                readFauBody(br, true);
            }
            else
            {
                stream.Seek(0, SeekOrigin.Begin);
                byte[] head = new byte[264];
                br.Read(head, 0, 264);
                stream.Seek(0, SeekOrigin.Begin);
                long sumBigEndian = 0;
                long sumSwapped = 0;
                for (int i = 0; i < 11; i++)
                {
                    // Bytes 8 to 11 of each record hold d, the third int of fauEntry. They are
                    // assembled as big-endian, and the same value is also byte-swapped for
                    // comparison.
                    int d = head[24 * i + 8] << 24 | head[24 * i + 9] << 16 | head[24 * i + 10] << 8 | head[24 * i + 11];
                    sumBigEndian += d;
                    sumSwapped += byteSwap(d);
                }
                // Picks whichever reading gives the smaller total depth. For example, a depth of
                // 100 read big-endian is 100, but byte-swapped it is 1677721600, so swapping is
                // chosen.
                bool swap = Math.Abs(sumBigEndian) < Math.Abs(sumSwapped);
                readFauBody(br, swap);
            }
            br.Close();
        }

        /// <summary>
        /// Reverses the four bytes of an int, so 0x11223344 becomes 0x44332211. Each byte is masked
        /// after the shift, so sign extension has no effect.
        /// </summary>
        private int byteSwap(int i)
        {
            int r = (i & 0xFF) << 8;
            i >>= 8;
            r = (r | (i & 0xFF)) << 8;
            i >>= 8;
            r = (r | (i & 0xFF)) << 8;
            i >>= 8;
            return r | (i & 0xFF);
        }

        /// <summary>
        /// Reads records in chunks of up to 65536 and marshals each chunk into a fixed-size struct
        /// array. Entries with quality of 128 or more are flagged deleted. Coordinates are
        /// converted through the unit scheme, and each chunk is sent to addScan_B.
        /// </summary>
        private unsafe void readFauBody(BinaryReader br, bool swap)
        {
            Stream stream = br.BaseStream;
            int chunk = 65536;
            double[] X = new double[chunk];
            double[] Y = new double[chunk];
            double[] Z = new double[chunk];
            byte[] F = new byte[chunk];
            byte good = 0;
            byte deleted = 0x80;
            while (stream.Position + 24 <= stream.Length)
            {
                int count = (int)((stream.Length - stream.Position) / 24);
                if (count > chunk)
                    count = chunk;
                byte[] data = br.ReadBytes(count * 24);
                // Reversing the whole chunk reverses both the order of the records and the bytes
                // within each one. Reading the result as fauEntryRev then gives byte-swapped field
                // values, with the records in reverse order.
                if (swap)
                    Array.Reverse(data);
                // The marshalled struct always holds 65536 entries, so a short final chunk is
                // padded with zeros. In the swapped case this happens after the reversal, which
                // keeps the real records at the front.
                if (count != chunk)
                    Array.Resize(ref data, chunk * 24);

                GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                if (swap)
                {
                    var entries = (multiFauEntryRev)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(multiFauEntryRev));
                    for (int i = 0; i < count; i++)
                    {
                        X[i] = entries.arr[i].e;
                        Y[i] = entries.arr[i].n;
                        Z[i] = entries.arr[i].d;
                        // Quality of 128 or more becomes 0x80, which addScan_B reports as deleted.
                        F[i] = entries.arr[i].quality >= 128 ? deleted : good;
                    }
                }
                else
                {
                    var entries = (multiFauEntry)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(multiFauEntry));
                    for (int i = 0; i < count; i++)
                    {
                        X[i] = entries.arr[i].e;
                        Y[i] = entries.arr[i].n;
                        Z[i] = entries.arr[i].d;
                        F[i] = entries.arr[i].quality >= 128 ? deleted : good;
                    }
                }
                handle.Free();

                // Raw values are read as hundredths, turned into metres by the unit scheme and
                // then back into centimetres. For example, if that scheme is identity, 12345 gives
                // 123.45 m and then 12345. Entries past count are converted too, but only count of
                // them are sent.
                for (int i = 0; i < X.Length; i++)
                {
                    X[i] = GlobalUnitScheme.GetXYValueInMeter(X[i] * 0.01) * 100;
                    Y[i] = GlobalUnitScheme.GetXYValueInMeter(Y[i] * 0.01) * 100;
                    Z[i] = GlobalUnitScheme.GetZValueInMeter(Z[i] * 0.01) * 100;
                }

                fixed (double* x = X, y = Y, z = Z)
                fixed (byte* f = F)
                    addScan_B(0, 0, 0, count, UInt32.MaxValue, x, y, z, f);

                m_dProgress = (double)stream.Position / stream.Length;
                if (abort)
                    break;
            }
            m_dProgress = 1;
        }
        
        /// <summary> Stem of a .FAU file chunk. </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        unsafe struct fauEntry
        {
            /// <summary>
            /// Pack=1 and this field order give a record of exactly 24 bytes, which matches the
            /// stride readFauBody reads.
            /// </summary>
            public Int32 n;
            public Int32 e;
            public Int32 d;
            public Int32 sec;
            public Int16 angle;
            public SByte heave;
            public SByte roll;
            public Byte quality;
            public SByte amplitude;
            public SByte pitch;
            public Byte centisec;
        };

        /// <summary> Reversed stem of a .FAU file chunk. </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        unsafe struct fauEntryRev
        {
            /// <summary>
            /// These are the fields of fauEntry in reverse order. A record whose bytes have been
            /// reversed therefore lines up field by field, with each value in swapped byte order.
            /// </summary>
            public Byte centisec;
            public SByte pitch;
            public SByte amplitude;
            public Byte quality;
            public SByte roll;
            public SByte heave;
            public Int16 angle;
            public Int32 sec;
            public Int32 d;
            public Int32 e;
            public Int32 n;
        };

        /// <summary> A chunk of a .FAU file with exactly 65536 entries. The size is part of the struct only because of marshalling.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct multiFauEntry
        {
            /// <summary>
            /// SizeConst must equal chunk in readFauBody, because each chunk is padded to this
            /// length before marshalling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65536)]
            public fauEntry[] arr;
        }

        /// <summary> Reversed chunk of a .FAU file with exactly 65536 entries. The size is part of the struct only because of marshalling.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        unsafe struct multiFauEntryRev
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65536)]
            public fauEntryRev[] arr;
        }

        private void getScale(String xyzline, String key, ref double scale)
        {
            String[] ss = xyzline.Split('=');
            if (ss.Length != 2)
                return;
            if (ss[0].ToLower() != key)
                return;

            Double d = 0;
            if (EUtil.Parse(ss[1], ref d))
                scale = d * 100;
        }

        /// <summary>
        /// Loads the whole file into memory and keeps only lines with exactly four numbers:
        /// easting, northing, depth and intensity. All points go through addscan in a single call,
        /// with no progress updates.
        /// </summary>
        private void xyziReader(String fn)
        {
            var e = new List<Double>();
            var n = new List<Double>();
            var zw = new List<Double>();
            var i = new List<float>();

            foreach(var s in File.ReadAllLines(fn)){
                var v = Geometry.parseLine(s);
                if(v.Count == 4){
                    e.Add(v[0]);
                    n.Add(v[1]);
                    zw.Add(v[2]);
                    i.Add((float)v[3]);
                }
            }
            int num = e.Count;
            double[] ea = e.ToArray();
            double[] na = n.ToArray();
            double[] zwa = zw.ToArray();
            float[] ia = i.ToArray();

            addscan(ea, na, zwa, ia, num);
        }

        /// <summary>
        /// Skips a 272-byte header and walks through records of a 10-byte header plus payload, kept
        /// in a 1 MB sliding buffer. Byte 0 is the record type, bytes 2 and 3 give the payload
        /// length stored in sensorID, and bytes 8 and 9 give the sounding count, both
        /// little-endian. Only 'D' records are decoded, as three int32 values per sounding, and
        /// passed to addScan_A.
        /// </summary>
        private unsafe void nedReader(String fn)
        {
            var br = EFile.readFile(fn, false);
            if (br == null) return;

            Int32[] i32arr = new int[65536*3];
            Byte[] data32 = new Byte[65536*3*4];
            Int32[] x = new Int32[65536];
            Int32[] y = new Int32[65536];
            Int32[] z = new Int32[65536];

            Int32 bufsize = 1000000;
            Byte[] buffer = new Byte[bufsize];
            // pointer starts at bufsize so that the first pass through the loop fills the whole
            // buffer.
            Int32 pointer = bufsize;
            Int32 available = 0;
            br.Read(buffer, 0, 272);
            for (;;)
            {
                // Once more than 800000 bytes are used, the unread tail is moved to the front and
                // the buffer is refilled after it. For example, at pointer 850000 the last 150000
                // bytes are moved and up to 850000 new bytes are read.
                if (pointer > 800000)
                {
                    Double prog = br.BaseStream.Position;
                    prog /= br.BaseStream.Length;
                    if (prog < 0) prog = 0;
                    if (prog > 1) prog = 1;

                    m_dProgress = prog;
                    Array.Copy(buffer, pointer, buffer, 0, (1000000) - pointer);
                    Int32 num = br.Read(buffer, 1000000 - pointer, pointer);
                    available = 1000000 - pointer + num;
                    pointer = 0;
                }
                // Reading stops when a full 10-byte header plus one byte no longer fits in the
                // data available.
                if (pointer + 10 >= available) break;

                Int32 sensorID = buffer[pointer+2] + buffer[pointer+3] * 256;

                if (buffer[pointer] != 'D')
                {
                    pointer += 10 + sensorID;
                    continue;
                }
                // A record that runs past the end of the data available ends the import.
                if (pointer + 10 + sensorID >= available)
                    break;

                Int32 soundings = buffer[pointer+8] + buffer[pointer+9] * 256;
                // Reading stops when the payload is shorter than 12 bytes per sounding. The count
                // is at most 65535, so it always fits the 65536-entry arrays.
                if (sensorID < soundings * 3 * 4) break;

                Array.Copy(buffer, pointer + 10, data32, 0, soundings * 3 *4);
                SimpleTypeConvert.Byte2IntArr(data32, i32arr, soundings * 3);
                Int32 pp = 0;
                for (Int32 i = 0; i < soundings; i++)
                {
                    x[i] = i32arr[pp++];
                    y[i] = i32arr[pp++];
                    z[i] = i32arr[pp++];
                }
                fixed (int* xx = x, yy = y, zz = z)
                    addScan_A(0, 0, 0, soundings, Int32.MaxValue, xx, yy, zz, null);
                pointer += 10 + sensorID;
                if (abort) break;
            }
            br.Close();
            m_dProgress = 1;
        }

        /// <summary>
        /// Parsing is left to Readers.XyzReader. The adapter passes progress, stop requests,
        /// coordinate transforms and point batches back to this importer.
        /// </summary>
        private void xyzReader(String fn)
        {
            var sr = EFile.readTextFile(fn, false);
            if (sr == null) return;
            Readers.XyzReader.execute(sr, new XYZAdapter(this));
        }

        /// <summary>
        /// Forwards batches without a time or head id, using UInt32.MaxValue for both, and without
        /// the optional channels.
        /// </summary>
        private class XYZAdapter : Readers.IXyzReaderCallbacks
        {
            private BaseFileImporter p;
            public XYZAdapter(BaseFileImporter p) { this.p = p; }
            public void progress(double frac) { p.m_dProgress = frac; }
            public bool shouldstop() { return p.abort; }

            public void transform(double ix, double iy, double iz, out double e_m, out double n_m, out double z_m)
            {
                p.transform.transform2m(ix, iy, iz, out e_m, out n_m, out z_m);
            }

            public void addScan(int beams, double[] x, double[] y, double[] z, bool[] deleted, bool[] filtered)
            {
                p.addScan(beams, UInt32.MaxValue, UInt32.MaxValue, x, y, z, deleted, filtered, null, null, null, null);
            }
        }

        /// <summary>
        /// Grow-only scratch arrays shared by all MRZ datagrams of one kmall import. All eight are
        /// replaced together when a request is larger than the current length. The arrays handed
        /// out can be longer than size and still hold values from earlier datagrams.
        /// </summary>
        private class Buffers
        {
            private double[] ee = new double[400];
            private double[] nn = new double[400];
            private double[] zz = new double[400];
            private float[] ii = new float[400];
            private float[] qq = new float[400];
            private float[] rr = new float[400];
            private float[] aa = new float[400];
            private bool[] dd = new bool[400];
            public void getBuffers(int size, out double[] e, out double[] n, out double[] z, out float[] i, out float[] q, out float[] r, out float[] a, out bool[] d)
            {
                if(ee.Length < size)
                {
                    ee = new double[size];
                    nn = new double[size];
                    zz = new double[size];
                    ii = new float[size];
                    qq = new float[size];
                    rr = new float[size];
                    aa = new float[size];
                    dd = new bool[size];
                }
                e = ee; n = nn; z = zz; i = ii; q = qq; r = rr; a = aa; d = dd;
            }
        }

        /// <summary>
        /// Walks the kmall datagrams and decodes only "#MRZ" ones, through onMrz. Progress comes
        /// from the datagram reader after each datagram.
        /// </summary>
        private void kmallReader(String fn)
        {
            var mem = new Buffers();
            var indexer = new Dictionary<string, int>();
            using(var br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read)))
            {
                var ri = new KmwcdReader(new Swapper(br, false));
                while(ri.nextPackage())
                {
                    String s = KmwcdReader.stringFromType(ri.type);
                    if(s == "#MRZ")
                        onMrz(ri, mem);
                    int count = 0;
                    indexer.TryGetValue(s, out count);
                    ++count;
                    indexer[s] = count;
                    m_dProgress = ri.getProgress();
                }
            }
        }

        /// <summary>
        /// BitGrabber reads in sequence, so the parts must be read in datagram order: partition,
        /// body, ping info, sectors, rx info, extra detection classes, soundings, then the sample
        /// data, which is skipped.
        /// </summary>
        private void onMrz(KmwcdReader ri, Buffers mem)
        {
            var q = ri.packagesize - 20;
            var bg = new BitGrabber(ri.readBytes(q), false);
            var part = new EMdgmMpartition_def(bg);
            var mb = new EMdgmMbody_def(bg);
            var pingInfo = new EMdgmMRZ_pingInfo_def(bg);

            var sectors = readSectorInfo(bg, pingInfo.numTxSectors);
            var rxInfo = new EMdgmMRZ_rxInfo_def(bg);
            var extraInfo = readcc(bg, rxInfo.numExtraDetectionClasses);
            var soundings = readqq(bg, rxInfo.numSoundingsMaxMain + rxInfo.numExtraDetections);
            {
                // Skips one 16-bit value for every sample of every sounding, so that the reads
                // after it stay aligned.
                int numSamples = soundings.Sum(s => s.SInumSamples);
                {
                    for(int i=0; i<numSamples; i++)
                    {
                        bg.getShort();
                    }
                }
            }
            var sxc = bg.getInt();

            double[] x, y, z;
            float[] intensity;
            float[] quality;
            float[] range;
            float[] angle;
            bool[] notUsed;
            mem.getBuffers(soundings.Length, out x, out y, out z, out intensity, out quality, out range, out angle, out notUsed);

            // The ping position is projected, and the sounding frame is placed there at the
            // transducer depth. It is rotated by vessel heading minus meridian convergence, so a
            // heading of 90° with 1.5° convergence gives 88.5° from grid north.
            var reference = m_geo.LonLat2EN_m(new EVector2D(pingInfo.longitude_deg, pingInfo.latitude_deg));
            var meridianConvergence = m_geo.MeridianConvergenceLonLat_deg(pingInfo.longitude_deg, pingInfo.latitude_deg);
            var transducerCoordinates = new ECoordSystem3D(new EVector3D(reference, pingInfo.txTransducerDepth_m), 0, 0, pingInfo.headingVessel_deg - meridianConvergence);

            var tmp = new EVector3D();
            var tmp2 = new EVector3D();

            var n = 0;
            for(int i=0; i<soundings.Length; i++)
            {
                // The sounding's y offset goes into tmp.x and its x offset into tmp.y before the
                // frame transform.
                tmp.x = soundings[i].y_reRefPoint_m;
                tmp.y = soundings[i].x_reRefPoint_m;
                tmp.z = soundings[i].z_reRefPoint_m;

                transducerCoordinates.TransformC2P(tmp, tmp2);

                x[n] = tmp2.x * 100;
                y[n] = tmp2.y * 100;
                z[n] = tmp2.z * 100;

                // The quality factor is scaled by 100, and the sounding's reflectivity is sent as
                // backscatter.
                quality[n] = soundings[i].qualityFactor * 100;
                range[n] = soundings[i].twoWayTravelTime_sec;
                angle[n] = soundings[i].beamAngleReRx_deg;
                intensity[n] = soundings[i].reflectivity1_dB;
                // Soundings that fail pointIsGood are sent as deleted. No filtered array is
                // passed.
                notUsed[n] = !pointIsGood(soundings[i]);
                ++n;
            }

            var num = n;
            
            var numSoundings = soundings.Length;

            UInt32 headID = mb.rxTransducerInd;
            // Time is sent as UInt32.MaxValue, and the head id is the body's receiver transducer
            // index.
            addScan(n, UInt32.MaxValue, headID, x, y, z, notUsed, null, intensity, quality, range, angle);
        }

        /// <summary>
        /// A sounding is rejected when detectionMethod is 0 or detectionType is 2. For example,
        /// method 1 with type 0 passes.
        /// </summary>
        private static bool pointIsGood(EMdgmMRZ_sounding_def beam)
        {
            return 0 == (0
                | (beam.detectionMethod == 0 ? 1 : 0)
                | (beam.detectionType == 2 ? 1 : 0)
                );
        }

        /// <summary>
        /// These three helpers read n consecutive structures from the grabber. When n is 0 they
        /// return an empty array and consume nothing.
        /// </summary>
        private EMdgmMRZ_txSectorInfo_def[] readSectorInfo(BitGrabber bg, int n)
        {
            var xs = new EMdgmMRZ_txSectorInfo_def[n];
            for(int i=0; i<n; i++)
                xs[i] = new EMdgmMRZ_txSectorInfo_def(bg);
            return xs;
        }
        private EMdgmMRZ_extraDetClassInfo_def[] readcc(BitGrabber bg, int n)
        {
            var xs = new EMdgmMRZ_extraDetClassInfo_def[n];
            for(int i=0;i<n;i++)
                xs[i] = new EMdgmMRZ_extraDetClassInfo_def(bg);
            return xs;
        }
        private EMdgmMRZ_sounding_def[] readqq(BitGrabber bg, int n)
        {
            var xs = new EMdgmMRZ_sounding_def[n];
            for(int i=0;i<n;i++)
                xs[i] = new EMdgmMRZ_sounding_def(bg);
            return xs;
        }

        /// <summary>
        /// The extension is matched exactly, including the dot and its case. .asc needs the AAIGrid
        /// driver, .bag needs the BAG driver with 2 or 3 bands, and .tif or .tiff needs GTiff with
        /// one band and no color table. Any other extension returns the caller's current status
        /// unchanged.
        /// </summary>
        public static bool IsSurveyFile(String fileName, String fileExtension, bool currentIsSurveyFileStatus, out String errStr, out string crsAsWkt)
        {
            errStr = string.Empty;
            crsAsWkt = string.Empty;

            switch (fileExtension)
            {
                case ".asc":
                    if (!TryOpenRaster(fileName, out errStr, out var ascValidator))
                    {
                        return false;
                    }

                    var ascDriverName = ascValidator.RasterDriverName;
                    // crsAsWkt is filled as soon as the raster opens, even when the driver or band
                    // test then returns false.
                    crsAsWkt = ExtractRasterCrsAsWkt(ascValidator);
                    return string.Compare(ascDriverName, "AAIGrid", StringComparison.Ordinal) == 0;

                case ".bag":
                    if (!TryOpenRaster(fileName, out errStr, out var bagvalidator))
                    {
                        return false;
                    }

                    var bagDriverName = bagvalidator.RasterDriverName;
                    crsAsWkt = ExtractRasterCrsAsWkt(bagvalidator);
                    var isBagDriver = string.Compare(bagDriverName, "BAG", StringComparison.Ordinal) == 0;
                    return (bagvalidator.RasterBandCount == 2 || bagvalidator.RasterBandCount == 3) && isBagDriver;

                case ".tif":
                case ".tiff":
                    if (!TryOpenRaster(fileName, out errStr, out var tiffValidator))
                    {
                        return false;
                    }

                    var driverName = tiffValidator.RasterDriverName;
                    crsAsWkt = ExtractRasterCrsAsWkt(tiffValidator);
                    var isGTiffDriver = string.Compare(driverName, "GTiff", StringComparison.Ordinal) == 0;
                    return tiffValidator.RasterBandCount == 1 && !tiffValidator.RasterBandHasColorTable(1) && isGTiffDriver;
            }

            return currentIsSurveyFileStatus;
        }

        /// <summary>
        /// Tries WKT2, then WKT, then a PROJ string, falling back whenever the previous result is
        /// empty or only whitespace, and returns the result trimmed.
        /// </summary>
        private static string ExtractRasterCrsAsWkt(RasterFacade raster)
        {
            var crsAsWkt = raster.RasterCRS.GetWKT2();
            if (string.IsNullOrEmpty(crsAsWkt.Trim()))
                crsAsWkt = raster.RasterCRS.GetWKT();

            if (string.IsNullOrEmpty(crsAsWkt.Trim()))
                crsAsWkt = raster.RasterCRS.GetProj4();
            return crsAsWkt.Trim();
        }

        /// <summary>
        /// Returns the new facade even when opening fails. errStr then carries TryOpen's message.
        /// </summary>
        private static bool TryOpenRaster(string fileName, out string errStr, out RasterFacade raster)
        {
            raster = new RasterFacade();
            if (!raster.TryOpen(fileName, out errStr))
                return false;
            return true;
        }
    }
}
