/*
 * Reads SEG-Y seismic files: the 3600-byte file header, the 240-byte trace headers and the trace
 * samples, turning each header position into projected metres. Every reader calls begin first,
 * which opens the stream, parses the file header, works out the trace count from the file size and
 * allocates the traces and traceHeaders arrays. The random-access methods seek to 3600 + index ×
 * traceSize and fill those shared arrays, so headers read once are reused. The static entry points
 * build a track preview from a sample of headers, read all headers with progress reports, or load
 * traces in random order on a background task that reports through LoaderData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelroNor;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.EPSG;
using Alvetro.Common.PointCloud;
using System.Threading;

namespace NaviModel
{
/// <summary>
    /// Reader for SEGY format. It has methods for loading all or parts of the segy file.
    /// </summary>
    public class SegY
    {
        /// <summary>
        /// Instances are only created by the static entry points, which call begin before any
        /// per-trace read.
        /// </summary>
        private SegY(){}


        #region Public methods
        /// <summary>
        /// From the SEGY file name, returns a multi line (not yet 2D optimized) and also any track information to go with it.
        /// </summary>
        /// <param name="segyfn"></param>
        /// <param name="optimalRecordDistance_m"></param>
        /// <returns></returns>
        public static EPolyline3D loadTrackPreview(string segyfn, double optimalRecordDistance_m,out bool multilines)
        {
            // Set before the try so the out parameter is assigned even when reading throws.
            multilines = false;
            try
            {
                System.Collections.Generic.List<double> vatt = null;
                System.Collections.Generic.List<EVector3D> vtl = readPreviewLine(segyfn, out vatt, optimalRecordDistance_m, out multilines);

                //clean up of zero positions
                for (int i = 0; i < vtl.Count; i++)
                {
                    // Traces whose coordinate type is not handled get the origin as their
                    // position, so any point with X or Y near zero is dropped. vtl and vatt are
                    // removed together, and i is stepped back so the element shifted into slot i
                    // is also checked.
                    if (Math.Abs(vtl[i].X) < 1e-10 || Math.Abs(vtl[i].Y) < 1e-10)
                    {
                        vtl.RemoveAt(i);
                        vatt.RemoveAt(i);
                        i--;
                    }
                }

                // The attribute array carries, for each remaining point, the file index of the
                // trace it came from.
                return new EPolyline3D(vtl, 1) { m_aAttributeArray = vatt };
            }
            catch (Exception exc)
            {
                GlobalSingleton.LogError("fgbhyexf: " + exc.Message);
            }

            // Reached only after an error has been logged; the caller gets an empty polyline.
            return new EPolyline3D();
        }

        public static SegY.TraceHeader[] loadAllHeaders(progressCallback cb, string segyfn)
        {
            SegY segy = new SegY();
            BinaryReader br = segy.begin(segyfn);
            // Progress is reported about every 1% of traces: for 50000 traces, step is 500 and the
            // callback fires 100 times. The Max(1, …) keeps the modulo valid for files with fewer
            // than 100 traces.
            int step = Math.Max(1, (int)(0.01 * segy.numTraces));
            for (int t = segy.numTraces, i=0; i < t; i++)
            {
                if ((i + 1) % step == 0)
                {
                    cb((double)i / segy.numTraces, "SegY loading all headers");
                }
                // Reading each position fills traceHeaders[i], so the returned array holds a
                // header for every trace.
                segy.readTracePosition(br, i);
            }
            segy.end(br);
            return segy.traceHeaders;
        }

       
        #endregion





        #region Private methods
        /// <summary>
        /// Returns preview points in read order. vatt gets the trace index of each point, at the
        /// same list position. A negative distance selects a fixed-stride scan; otherwise 10 evenly
        /// spaced traces are read and the gaps between them are filled until neighbouring points
        /// are about optimalRecordDistance_m apart. containsMultipleLines reports whether the
        /// headers read carry more than one in-line number.
        /// </summary>
        private static List<EVector3D> readPreviewLine(string segyfn,out List<double>vatt,double optimalRecordDistance_m,out bool containsMultipleLines )
        {
            SegY segy = new SegY();
            BinaryReader br = segy.begin(segyfn);

            List<EVector3D> vtl = new List<EVector3D>();
            vatt = new List<double>();

            int t = segy.numTraces;
            int maxpts = 10;

            if (optimalRecordDistance_m<0)
            {
                //read the file "super" raw and produce a line using every N:th header
                int skipStep = t / 5000;
                skipStep = Math.Max(1, skipStep);
                
                int i = 0;
                while (i < t)
                {
                    EVector3D pos = segy.readTracePosition(br, i);
                    vtl.Add(pos);
                    vatt.Add(i);
                    i += skipStep;
                }
            }
            else
            {
                //Go through all or some of the traces, and determine the density
                //needed for interpolation
                Interpolator ir = new Interpolator(0, maxpts - 1, 0, t - 1);

                while (ir.next())
                {
                    EVector3D p1 = segy.readTracePosition(br, ir.val);
                    if (!ir.first())
                    {
                        double dist = vtl[vtl.Count - 1].Distance(p1);
                        // Number of spacings needed at the wanted distance. A gap of 250 m with
                        // 100 m spacing gives 3, so the gap gets filled. A gap below twice the
                        // spacing gives at most 2 and is left as is.
                        int numOptimal = (int)(dist / optimalRecordDistance_m) + 1;
                        if (numOptimal > 2) //if the sample rate is to low, interpolate additional "dummy" positions
                        {
                            int i0 = ir.previousVal();
                            int i1 = ir.val;
                            // Steps 0..numOptimal map linearly onto the trace range i0..i1. The
                            // first and last values are the two traces already read, so only the
                            // numOptimal − 1 indices between them are read below.
                            Interpolator ir2 = new Interpolator(0, numOptimal, i0, i1);
                            bool inter = false;
                            // Unread slots in traceHeaders are null and count as -1, so while any
                            // header is unread, more than two distinct values means the headers
                            // read so far carry at least two real in-line numbers.
                            if (segy.traceHeaders.Select(x => x != null ? x.in_line_number : -1).Distinct().Count() > 2)
                            {
                                //With more than two distinct line numbers, sample the rest of the file and stop
                                ir2 = new Interpolator(0, 1000, i0, t-1);
                                inter = true;
                            }


                            while (ir2.next())
                            {
                                
                                // The endpoints are skipped because the previous sample is already
                                // in vtl and the current one is appended after the loop.
                                if (!(ir2.first() || ir2.last()))
                                {
                                    int index = ir2.val;
                                    EVector3D p = segy.readTracePosition(br, index);
                                    vtl.Add(p);
                                    vatt.Add(index);
                                }
                            }
                            if (inter)
                            {
                                // Leaves the outer loop before p1 is appended; the wide fill has
                                // already added points up to just before the last trace.
                                break;
                            }
                        }
                    }
                    // The sampled trace is appended after any fill points, so vtl stays ordered by
                    // trace index within each step.
                    vtl.Add(p1);
                    vatt.Add(ir.val);

                }
            }

            List<TraceHeader> tracheheaders = new List<TraceHeader>();
            for (int i=0;i<segy.traceHeaders.Length;i++)
            {
                if (segy.traceHeaders[i]!=null)
                {
                    // Every header read is stamped with its array slot as its file index before
                    // the line-number check.
                    segy.traceHeaders[i].file_Index_number = i;
                    tracheheaders.Add(segy.traceHeaders[i]);
                }
            }
            if (tracheheaders.Select(x => x.in_line_number).Distinct().ToArray().Length > 1)
            {
                containsMultipleLines = true;
            }
            else
            {
                containsMultipleLines = false;
            }

            segy.end(br);
            return vtl;
        }

        /// <summary>
        /// If opening or reading fails, the header is parsed from 3600 zero bytes instead of
        /// throwing.
        /// </summary>
        public static SegY.FileHeader loadFileHeader(string fn)
        {
            byte[] bytes = new byte[3600];
            try
            {
                BinaryReader br = new BinaryReader(new FileStream(fn, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
                bytes = br.ReadBytes(3600);
                br.Close();
            }
            catch (Exception)
            {  }

            return new SegY.FileHeader(bytes);
        }
        /// <summary>
        /// Returns at once with a reader whose traces array fills in the background. The caller
        /// follows progress and completion through loader and can halt the loop with loader.stop().
        /// A TraceIndicies array with more than two entries limits loading to those indices.
        /// </summary>
        public static SegY startReadingTraces(string fn, LoaderData loader, int[] TraceIndicies)
        {
            SegY segy = new SegY();


            BinaryReader br = null;
            try{
                int w = 0;
                // Opening is tried up to 10 times, 100 ms apart, while begin throws. If it never
                // succeeds, the later use of br throws and the empty reader is returned.
                while (br == null && w < 10)
                {
                    w++;
                    try{
                    br = segy.begin(fn);
                    }catch(Exception){Thread.Sleep(100);}
                }


                int t = segy.numTraces;
                List<int> list = new List<int>(t);
                // Starts at 1 because trace 0 is read synchronously below when no index list is
                // given.
                for (int i = 1; i < t; i++)
                {
                    list.Add(i);
                }
                if (TraceIndicies != null && TraceIndicies.Length > 2)
                {
                    list = TraceIndicies.ToList();
                }

                // Random order makes a partially loaded file show traces spread over its whole
                // length rather than only its start.
                Geometry.shufflePoints(list);


                if (TraceIndicies == null)
                {
                    // One trace is read before returning, so the caller has at least one loaded
                    // trace (when the read succeeds) as soon as the method returns.
                    segy.readTrace(br, 0);
                }
                else
                {
                    segy.readTrace(br, list.Min());
                }
                // The background task shares br and the traces array with the returned object; it
                // owns the reader from here on and closes it when the loop ends or is stopped.
                Task.Factory.StartNew(() =>
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (loader.stopped)
                        {
                            break;
                        }
                        int j = list[i];
                        // Negative entries in the index list are skipped.
                        if (j >= 0)
                        {
                            segy.readTrace(br, j);
                            // Dividing by Count − 1 makes progress reach 1 on the last index.
                            loader.setProgress(((double)i) / (list.Count-1));
                        }
                    }
                    segy.end(br);
                    // Set only after the reader is closed, so done means the file is released.
                    loader.done = true;
                });
            }
            catch (Exception) { }
            return segy;
        }


        #region Instance methods

        /// <summary>
        /// One trace: its header and its samples converted to float.
        /// </summary>
        public class Trace
        {
            public TraceHeader header;
            public float[] data;
        }
        /// <summary>
        /// Binary and textual header values parsed from the first 3600 bytes, exposed as read-only
        /// rows of a property grid.
        /// </summary>
        public class FileHeader : dynamicGridContent.IPropertyHost
        {
            /*** File header ***/
            public string[] text;
            public int jobid;
            public int linenumber;
            public int reelnumber;
            public short numberOfDataTracesPerEnsemble;
            public short numberOfAuxilaryTracesPerEnsemble;
            public short sampleInterval;
            public short sampleInterval2;
            public short numSamplesPerDataTrace;
            public short numSamplesPerDataTraceForOriginalFieldRecording;
            public short sampleFormat;
            public ushort ensambleFold;
            public short traceSortingCode;
            public ushort verticalSumCode;
            public ushort sweepFrequencyAtStart_Hz;
            public ushort sweepFrequencyAtEnd_Hz;
            public ushort sweepLength_ms;
            public ushort sweepTypeCode;
            public short unit;
            public uint endian;
            public short version;
            public short fixedLengthTraceFlag;
            public short hasExtendedTextualHeader;
            public long numberOfTraces;

            private string readFriendlytext;

            private string dummy;
            private bool _bigEndian;

            /// <summary>
            /// Byte order is decided first because every binary field depends on it. The calls
            /// without an offset read the fields that follow in SEG-Y binary header order; explicit
            /// offsets jump over unused header ranges.
            /// </summary>
            public FileHeader(byte[] first3600)
            {
                _bigEndian = isBigEndian(first3600);
                BitGrabber bg = new BitGrabber(first3600, _bigEndian);
                text = extractTextHeaders(first3600);
                jobid = bg.getInt(3200);
                linenumber = bg.getInt();
                reelnumber = bg.getInt();
                numberOfDataTracesPerEnsemble = bg.getShort();                
                numberOfAuxilaryTracesPerEnsemble = bg.getShort();                
                sampleInterval = bg.getShort();                            
                sampleInterval2 = bg.getShort();                            
                numSamplesPerDataTrace = bg.getShort();                    
                numSamplesPerDataTraceForOriginalFieldRecording = bg.getShort();   
                sampleFormat = bg.getShort();                       
                ensambleFold = bg.getUShort();                       
                traceSortingCode = bg.getShort();                      
                verticalSumCode = bg.getUShort();                      
                sweepFrequencyAtStart_Hz = bg.getUShort();                    
                sweepFrequencyAtEnd_Hz = bg.getUShort();                   
                sweepLength_ms = bg.getUShort();                           
                sweepTypeCode = bg.getUShort();                          
                unit = bg.getShort(3254);                   
                endian = bg.getUInt(3296);
                version = bg.getShort(3500);                  
                fixedLengthTraceFlag = bg.getShort();                
                hasExtendedTextualHeader = bg.getShort();            
                numberOfTraces = bg.getLong(3512);              

                // The 40 text lines are joined into one string for the property grid.
                readFriendlytext = string.Join(Environment.NewLine,text);
                
                // A leading double quote is removed from the displayed text.
                if(readFriendlytext.StartsWith("\""))
                    readFriendlytext = readFriendlytext.Remove(0, 1);

                if (dummy == null)
                    dummy = "See properties";
            }

            public bool getBigEndian()
            {
                return _bigEndian;
            }

            /// <summary>
            /// Decodes the 40 lines of the EBCDIC textual header.
            /// </summary>
            /// <param name="first3600"></param>
            /// <returns></returns>
            private static string[] extractTextHeaders(byte[] first3600)
            {
                // The SEG-Y textual header is 40 EBCDIC lines of 80 bytes each, decoded with code
                // page 037.
                Encoding enc = Encoding.GetEncoding("IBM037");
                string[] lines = new string[40];
                for (int i = 0; i < 40; i++)
                {
                    // Trailing NUL padding and surrounding whitespace are trimmed from each line.
                    lines[i] = enc.GetString(first3600, i * 80, 80).TrimEnd('\0').Trim();
                }
                return lines;
            }

            /// <summary>
            /// Reads the sample format code at byte 3224 both ways; the valid small code is the
            /// smaller reading. Code 5 stored big-endian is bytes 00 05, which read as 5 big-endian
            /// but 1280 little-endian, giving true.
            /// </summary>
            private bool isBigEndian(byte[] first3600)
            {
                BitGrabber bgBig = new BitGrabber(first3600, true);
                BitGrabber bgSmll = new BitGrabber(first3600, false);
                short bigEndianformatCode = bgBig.getShort(0 + 3224);
                short smalleriennformatCode = bgSmll.getShort(0 + 3224);

                return bigEndianformatCode < smalleriennformatCode;
            }
            
            /// <summary>
            /// The second argument of each row names the field it shows, so these strings must
            /// match the field names above.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addCategory("Header file");
                dgc.addString("Header text", "dummy", readFriendlytext).setReadOnly(true);
                dgc.addInt("Job ID", "jobid", "", 1, "Job identification number.");
                dgc.addInt("Line number", "linenumber", "", 1, "For 3-D poststack data, this will typically contain the in-line number.");
                dgc.addInt("Reel number", "reelnumber", "", 1, "Reel number.");
                dgc.addInt("Number of data traces per ensemble", "numberOfDataTracesPerEnsemble", "", 1, "Mandatory for prestack data");
                dgc.addInt("Number of auxiliary traces per ensemble. ", "numberOfAuxilaryTracesPerEnsemble", "", 1, "Mandatory for prestack data");
                dgc.addInt("Sample interval", "sampleInterval", "", 1, "Microseconds (μs) for time data, Hertz (Hz) for frequencydata, meters (m) or feet (ft) for depth data.");
                dgc.addInt("Sample interval of original field recording", "sampleInterval2", "", 1, "Microseconds (μs) for time data,Hertz (Hz) for frequency data, meters (m) or feet (ft) for depth data");
                dgc.addInt("Number of samples per data trace", "numSamplesPerDataTrace", "", 1, "Note: The sample interval and number of samples in the Binary File Headershould be for the primary set of seismic data traces in the file");
                dgc.addInt("Number of samples per data trace for original field recording", "numSamplesPerDataTraceForOriginalFieldRecording", "", 1, "");
                dgc.addInt("Data sample format code", "sampleFormat", "", 1, "1 = 4-byte IBM floating-point" +
                    "2 = 4-byte, two's complement integer" +
                    "3 = 2-byte, two's complement integer" +
                    "4 = 4-byte fixed-point with gain (obsolete)" +
                    "5 = 4-byte IEEE floating-point" +
                    "6 = 8-byte IEEE floating-point" +
                    "7 = 3-byte two’s complement integer" +
                    "8 = 1-byte, two's complement integer" +
                    "9 = 8-byte, two's complement integer" +
                    "10 = 4-byte, unsigned integer" +
                    "11 = 2-byte, unsigned integer" +
                    "12 = 8-byte, unsigned integer" +
                    "15 = 3-byte, unsigned integer" +
                    "16 = 1-byte, unsigned integer");
                dgc.addInt("Ensemble fold", "ensambleFold", "", 1, "The expected number of data traces per trace ensemble(e.g. the CMP fold).");
                dgc.addInt("Trace sorting code", "traceSortingCode", "", 1, "–1 = Other (should be explained in a user Extended Textual File Headerstanza) " +
                    "0 = Unknown " +
                    "1 = As recorded (no sorting) " +
                    "2 = CDP ensemble " +
                    "3 = Single fold continuous profile " +
                    "4 = Horizontally stacked " +
                    "5 = Common source point " +
                    "6 = Common receiver point " +
                    "7 = Common offset point " +
                    "8 = Common mid-point " +
                    "9 = Common conversion point");
                dgc.addInt("Vertical sum code", "verticalSumCode", "", 1, "1 = no sum," +
                    "2 = two sum,...," +
                    "N = M–1 sum  (M = 2 to 32,767)");
                dgc.addInt("Sweep frequency at start (Hz)", "sweepFrequencyAtStart_Hz", "Hz", 1, "");
                dgc.addInt("Sweep frequency at end (Hz)", "sweepFrequencyAtEnd_Hz", "Hz", 1, "");
                dgc.addInt("Sweep length (ms)", "sweepLength_ms", "ms", 1, "");
                dgc.addInt("Sweep type code", "sweepTypeCode", "", 1, "1 = linear" +
                    "2 = parabolic" +
                    "3 = exponential" +
                    "4 = other");
                dgc.addInt("Measurement system", "unit", "", 1, "If Location Data stanzas are included in the file, thisentry would normally agree with the Location Data stanza.  If there is adisagreement, the last Location Data stanza is the controlling authority. If unitsare mixed, e.g. meters on surface, feet in depth, then a Location Data stanza ismandatory." +
                    "1 = Meters" +
                    "2 = Feet");
                dgc.addInt("Endian", "endian", "", 1, "The integer constant 1690906010 (0102030416).  This is used to allowunambiguous detection of the byte ordering to expect for this SEG-Y file.");
                dgc.addInt("Major SEG-Y Format Revision Number", "version", "", 1, "This is an 8-bit unsigned value with aradix point between the first and second bytes.  Thus for SEG-Y Revision 2.0,as defined in this document, this will be recorded as 0016.  This field ismandatory for all versions of SEG-Y.");
                dgc.addInt("Fixed length trace flag", "fixedLengthTraceFlag", "", 1, "A value of one indicates that all traces in this SEG-Yfile are guaranteed to have the same sample interval, number of trace headerblocks and trace samples, as specified in Binary File Header bytes 3217–3218or 3281–3288, 3517–3518, and 3221–3222 or 3289–3292");
                dgc.addInt("Extended Textual File Header records following theBinary Header", "hasExtendedTextualHeader", "", 1, "If bytes 3521–3528 are nonzero, that field overrides this one. Avalue of zero indicates there are no Extended Textual File Header records (i.e.this file has no Extended Textual File Header(s)).  A value of -1 indicates thatthere are a variable number of Extended Textual File Header records and theend of the Extended Textual File Header is denoted by an ((SEG: EndText))stanza in the final record (Section 6.2).  A positive value indicates that thereare exactly that many Extended Textual File Header records.");
                dgc.addInt("Maximum number of additional 240 byte trace headers", "numberOfTraces", "", 1, "A value of zeroindicates there are no additional 240 byte trace headers.  The actual numberfor a given trace may be supplied in bytes 157–158 of SEG-Y Trace HeaderExtension 1");
            }
        }
        /// <summary>
        /// Fields of one 240-byte trace header at their SEG-Y byte offsets. The position is
        /// computed once at construction with the global data model's geodesy, so that model must
        /// exist before any header is read.
        /// </summary>
        public class TraceHeader
        {
            public TraceHeader(byte[] data240, bool isBigEndian)
            {
                BitGrabber bg = new BitGrabber(data240, isBigEndian);
                this.traceSequenceNumberWithinLine = bg.getInt(0);
                this.traceSequenceNumberWithinFile = bg.getInt(4);
                this.x = bg.getInt(72);
                this.y = bg.getInt(76);
                this.scalar = bg.getShort(70);
                this.type_of_coordinates = bg.getShort(88);
                this.delayTime = bg.getShort(108);
                this.numSamples = bg.getShort(114);
                this.sampleInterval_mysec = bg.getShort(116);
                this.x_ensemble = bg.getInt(180);
                this.y_ensemble = bg.getInt(184);
                this.year = bg.getUShort(156);
                this.day = bg.getUShort(158);
                this.hour = bg.getUShort(160);
                this.minute = bg.getUShort(162);
                this.second = bg.getUShort(164);
                this.cross_line_number = bg.getInt(192);
                this.in_line_number = bg.getInt(188);

                // Computed here so pos_m does not depend on the geodesy in effect at a later time.
                pos_cartesianCoordinates_m = GenerateCartesianCoordinates(GlobalSingleton.DataModel.GetGeodesy());
            }

            /// <summary>
            /// Loads the position in cartesians from lat/long or some coordinate in the SEGY format
            /// </summary>
            /// <param name="_geo"></param>
            /// <returns></returns>
            private EVector3D GenerateCartesianCoordinates(SimpleGeodesy _geo)
            {
                // A negative scalar divides and a positive one multiplies; zero leaves values
                // unscaled. With scalar −100, x = 12345678 becomes 123456.78.
                double usedScalar = 1;
                if (scalar < 0)
                {
                    usedScalar = 1.0 / -scalar;
                }
                else if (scalar > 0)
                {
                    usedScalar = scalar;
                }

                switch (type_of_coordinates)
                {
                    case 1://Cartesian coordinates in meters
                        return new EVector3D((double)x * usedScalar, (double)y * usedScalar, 0);

                    case 2://Seconds of arc
                    case 3://Decimal degrees
                        if(type_of_coordinates==2)
                        {
                            // Arc seconds are turned into degrees, so the value is in degrees for
                            // both cases before projection.
                            usedScalar /= 3600;
                        }
                        // x is taken as longitude and y as latitude when projected to
                        // easting/northing.
                        EVector3D pos = new EVector3D((double)x * usedScalar, (double)y * usedScalar, 0);
                         return _geo.LonLat2EN_m(pos);

                    case 4:// Packed degrees minutes and seconds using the format
                           //   (DDD * 1000000) + (MM * 10000) + (SS * 100) + ss

                        EVector3D pos2 = new EVector3D(EPSGGeodesy_Common.Convert_DDDMMSS_ss((double)x * usedScalar),
                                                       EPSGGeodesy_Common.Convert_DDDMMSS_ss((double)y * usedScalar), 0);
                        return _geo.LonLat2EN_m(pos2);

                    default:
                        // Coordinate types not handled map to the origin, which loadTrackPreview
                        // treats as missing and removes.
                        return new EVector3D(0, 0, 0);
                }
            }


            /// <summary>
            /// day is the day of the year, counted from 1: day 32 gives 1 January of year plus 31
            /// days at the header's time of day. A zero day means no time and returns
            /// DateTime.MinValue.
            /// </summary>
            public DateTime time
            {
                get
                {

                    if (day == 0)
                    {
                        return DateTime.MinValue;
                    }
                    DateTime d = new DateTime((int)year, 1, 1, (int)hour, (int)minute, (int)second);
                    return d.AddDays((double)day-1);
                }
            }


            public int traceSequenceNumberWithinLine;
            public int traceSequenceNumberWithinFile;
            public int x;
            public int y;
            public short scalar;
            public short type_of_coordinates;
            public short delayTime;
            public short numSamples;
            public short sampleInterval_mysec;
            public int x_ensemble;
            public int y_ensemble;


            public ushort year; 
            public ushort day;
            public ushort hour;
            public ushort minute;
            public ushort second;

            public int in_line_number;
            public int cross_line_number;

            /// <summary>
            /// Position of the trace in the file. Set by the reader after construction, not parsed
            /// from the header bytes.
            /// </summary>
            public int file_Index_number;


            public EVector3D pos_m
            {
                get
                {
                    return pos_cartesianCoordinates_m;
                }
            }

            private EVector3D pos_cartesianCoordinates_m;

        }
        #endregion


        #endregion
        public FileHeader fileHeader;
        public Trace[] traces;
        public TraceHeader[] traceHeaders;

        private long _fileSize;
        public int maxSamples
        {
            get
            {

                // Samples per trace from the binary file header, as used for trace sizing.
                return (int)(fileHeader.numSamplesPerDataTrace);
            }
        }
        public int numTraces
        {
            get
            {
                // Every trace is assumed to have the file header's size. With 1000 samples in
                // format 5 (4 bytes each) the size is 4240, so a file of 3600 + 10 × 4240 bytes
                // holds 10 traces. Max keeps a file shorter than 3600 bytes at zero.
                return (int)Math.Max(0, (fileSize - 3600) / (traceSize));
            }
        }

        public int traceSize
        {
            get
            {
                int numSamples = (int)(fileHeader.numSamplesPerDataTrace);
                if (numSamples < 0)
                {
                    throw new InvalidDataException("Invalid SEG-Y number of samples per data trace: " + numSamples);
                }
                // Each trace is its 240-byte header followed by sampleSize bytes per sample.
                return sampleSize(fileHeader.sampleFormat) * numSamples + 240;
            }
        }

        public long fileSize
        {
            get
            {
                return _fileSize;
            }
        }
        /// <summary>
        /// Bytes per sample, indexed by the file header's sample format code.
        /// </summary>
        private static readonly int[] sampleSizes = { 0, 4, 4, 2, 4, 4, 8, 3, 1, 8, 4, 2, 8, 3, 1 };

        private static int sampleSize(short format)
        {
            // Codes outside the table throw instead of giving a trace size of 240.
            if (format < 0 || format >= sampleSizes.Length)
            {
                throw new InvalidDataException("Unsupported SEG-Y sample format code: " + format);
            }
            return sampleSizes[format];
        }

        private BinaryReader begin(string fn)
        {
            System.IO.BinaryReader br;
            // Opened with read sharing, so other readers of the same file are not blocked.
            br = new BinaryReader(new FileStream(fn, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
            _fileSize = br.BaseStream.Length;
            fileHeader = readHeader(br);
            // Both arrays are sized from numTraces, which needs _fileSize and fileHeader set on
            // the lines above.
            traces = new Trace[numTraces];
            traceHeaders = new TraceHeader[numTraces];
            return br;
        }
        private void end(BinaryReader br)
        {
            if (br != null)
                br.Close();
        }
        private static void detectDataType(BinaryReader br)
        {
            long position = br.BaseStream.Position;
            br.BaseStream.Position = 3600 + 240;
            byte[] tempData = br.ReadBytes(800);
            ArrayConverter iconv = ArrayConverter.createConverter(tempData);
            br.BaseStream.Position = position;
        }


        /// <summary>
        /// Returns the cached position if the header was already read; otherwise it seeks to the
        /// trace, parses only its 240-byte header and caches it.
        /// </summary>
        private EVector3D readTracePosition(BinaryReader br, int traceIndex)
        {
            if (traceHeaders[traceIndex] != null)
            {
                return traceHeaders[traceIndex].pos_m;
            }
            br.BaseStream.Position = 3600 + ((long)traceIndex) * ((long)traceSize);
            TraceHeader header = readTraceHeader(br, fileHeader);
            header.file_Index_number = traceIndex;
            traceHeaders[traceIndex] = header;
            return header.pos_m;
        }

        private TraceHeader readTraceHeader(BinaryReader br, int traceIndex)
        {
            br.BaseStream.Position = 3600 + ((long)traceIndex) * ((long)traceSize);
            return readTraceHeader(br, fileHeader);
        }
        /// <summary>
        /// Any read or parse error is swallowed, leaving traces[traceIndex] null. Called from the
        /// background loader, this also fills traceHeaders for the trace.
        /// </summary>
        private void readTrace(BinaryReader br, int traceIndex)
        {
            try
            {
                br.BaseStream.Position = 3600 + ((long)traceIndex) * ((long)traceSize);
                traces[traceIndex] = readTrace(br, fileHeader);
                traces[traceIndex].header.file_Index_number = traceIndex;
                traceHeaders[traceIndex] = traces[traceIndex].header;
            }
            catch(Exception)
            {}
        }

        private static FileHeader readHeader(BinaryReader br)
        {
            return new FileHeader(br.ReadBytes(3600));
        }

        private static TraceHeader readTraceHeader(BinaryReader br, FileHeader fh)
        {

            return new TraceHeader(br.ReadBytes(240), fh.getBigEndian());
        }

        private static Trace readTrace(BinaryReader br, FileHeader fh)
        {
            // Throws for an unsupported format code before any bytes are read.
            int samplesize = sampleSize(fh.sampleFormat);
            TraceHeader th = readTraceHeader(br, fh);
            if (th.numSamples < 0)
            {
                throw new InvalidDataException("Invalid SEG-Y number of samples in trace header: " + th.numSamples);
            }
            // The sample count comes from this trace's own header, not the file header.
            int dataSizeInBytes = th.numSamples * samplesize;

            BitGrabber bg = new BitGrabber(br.ReadBytes(dataSizeInBytes), fh.getBigEndian());
            float[] data = new float[th.numSamples];

            // Reversing the bytes and then the floats restores sample order while flipping the
            // bytes within each 4-byte word. The bits are then taken as IEEE floats.
            if (fh.sampleFormat == 1)
            {
                Array.Reverse(bg.a);
                Buffer.BlockCopy(bg.a, 0, data, 0, bg.a.Length);
                Array.Reverse(data);
            }
            else if (fh.sampleFormat == 2)
            {
                // Integer samples are widened to float one by one through BitGrabber in the file's
                // byte order.
                for (int i = 0; i < th.numSamples; i++)
                {
                    data[i] = bg.getInt();
                }
            }
            else if (fh.sampleFormat == 3)
            {
                for (int i = 0; i < th.numSamples; i++)
                {
                    data[i] = bg.getShort();
                }
            }
            else if (fh.sampleFormat == 5)
            {
                // For big-endian files, reversing the whole byte array flips the bytes inside each
                // 4-byte word but also reverses the word order. Reversing the float array
                // afterwards restores the sample order.
                if (fh.getBigEndian())
                {
                    Array.Reverse(bg.a);
                    Buffer.BlockCopy(bg.a, 0, data, 0, bg.a.Length);
                    Array.Reverse(data);
                }
                else
                {
                    Buffer.BlockCopy(bg.a, 0, data, 0, bg.a.Length);
                }
            }
            // Formats with no branch above return an array of zeros of the right length.
            return new Trace() { header = th, data = data };
        }
        /// <summary>
        /// Null until the trace at index has been loaded.
        /// </summary>
        public Trace getTraceAtIndex(int index)
        {
            return traces[index];
        }

        /// <summary>
        /// Walks integer steps i0..i1 inclusive and maps each step linearly onto v0..v1 with
        /// integer division, exposing the mapped value as val. Call next before reading val.
        /// </summary>
        private class Interpolator
        {
            private int v0;
            private int v1;
            private int i0;
            private int i1;
            public int i;
            public int val;
            public Interpolator(int i0, int i1, int v0, int v1)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.i0 = i0;
                this.i1 = i1;
                // Starts one before i0 so the first next() lands on i0.
                this.i = i0 - 1;
            }
            public bool next()
            {
                // Once the last step is reached, next() returns false without advancing.
                if (this.last())
                {
                    return false;
                }
                i++;
                this.val = this.getVal(i);
                return true;
            }
            public int getVal(int i)
            {
                // For i0 = 0, i1 = 9, v0 = 0, v1 = 999: step 1 gives 999 / 9 = 111 and step 9
                // gives 999. i1 must differ from i0.
                return (i - i0) * (v1 - v0) / (i1 - i0) + v0;
            }
            public bool first()
            {
                return i == i0;
            }
            public bool last()
            {
                return i == i1;
            }
            public int previousVal()
            {
                // Mapped value of the previous step, that is the index used before the current
                // one.
                return getVal(i - 1);
            }

        }

        /// <summary>
        /// Shared between the caller and the background loading task: the caller reads progress and
        /// done and sets stopped through stop(); the task does the reverse.
        /// </summary>
        public class LoaderData
        {
            public double progress;
            public bool stopped;
            public bool done;
            public LoaderData(bool done)
            {
                this.done = done;
            }
            public void stop()
            {
                this.stopped = true;
            }

            public void setProgress(double frac)
            {
                this.progress = frac;
            }
        }

    }
}
