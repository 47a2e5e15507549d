/*
 * Builds an in-memory index of the water-column datagrams in a binary file and renders single
 * pings from it as fan images. The index is built on first use and rebuilt whenever the file name
 * changes. The provider forwards every query to a private Index, which scans the file once and
 * counts packages by type. For each #MWC datagram it records only the datagram's byte span, filed
 * under a Head keyed by receive transducer index and a PingInfo keyed by ping counter. When an
 * image is requested, PingInfo reopens the file, re-parses each of its chunks and merges their
 * beams. It then lays them out as a beam-per-column texture shaped by the shared
 * ViewSettings.instance options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.DBIO.Kmall;
using Alvetro.Utils;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using System.IO.MemoryMappedFiles;
using System.IO;

namespace NaviModel.Watercolumn.Lormemex
{
    internal class KmwcdProvider : ImageProvider
    {
        /// <summary>
        /// Starts as an empty index whose fn is null, so while no file is set updateIndex never
        /// scans and every query answers as for a file with no heads: isValid is false and images
        /// are null.
        /// </summary>
        Index index = new Index();
        private string fn;
        internal override string getFileOrFolderAssociated()
        {
            return fn;
        }
        /// <summary>
        /// Only stores the name; the scan is deferred to the next query, which reaches updateIndex.
        /// </summary>
        public override void SetFile(string wcd_file)
        {
            fn = wcd_file;
        }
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
        public override string getOptionName()
        {
            return "Kmwcd";
        }
        public override void Serialize(ESerializer ser)
        {
            ser.SerializeFile(ref fn, "File", "");
        }
        /// <summary>
        /// Every query calls this first, so indexing is lazy and happens once per file name. Index
        /// assigns fn before parsing, so a scan that throws still counts as done, and its partial
        /// index stays in use until the name changes.
        /// </summary>
        private void updateIndex()
        {
            if (fn == index.fn) return;
            index = new Index(fn);
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addFile("File", "fn", ".all", null);
        }
        /// <summary>
        /// Holds only positions and keys, never sample data, so building it costs one sequential
        /// pass and images are decoded on demand.
        /// </summary>
        private class Index
        {
            public string fn;
            List<Head> heads = new List<Head>();
            public Index()
            {
            }
            /// <summary>
            /// Reads packages in order until nextPackage returns false. Any exception, from opening
            /// the file or from parsing, is logged and ends the scan, keeping the heads and pings
            /// indexed before it.
            /// </summary>
            public Index(string kmwcd)
            {
                fn = kmwcd;
                try
                {
                    int t0 = Environment.TickCount;
                    Dictionary<string, int> packagecount = new Dictionary<string, int>();
                    using (var bs = new System.IO.BinaryReader(new System.IO.FileStream(kmwcd, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                    {
                        KmwcdReader ri = new KmwcdReader(new Swapper(bs, false));
                        while (ri.nextPackage())
                        {
                            var type = KmwcdReader.stringFromType(ri.type);
                            if (type == "#MWC")
                            {
                                onWatercolumn(ri);
                            }
                            // TryGetValue leaves count at 0 for a type not yet seen, so the first
                            // package of a type stores 1 and later ones increment it.
                            int count = 0;
                            packagecount.TryGetValue(type, out count);
                            count++;
                            packagecount[type] = count;
                        }
                    }
                    logSummary(t0, packagecount);
                }
                catch(Exception e)
                {
                    GlobalSingleton.LogError("gbkre " + e.Message);
                }
            }
            /// <summary>
            /// Writes one log line with the elapsed tick count and the per-type counts sorted by
            /// type name, e.g. "f.kmwcd Indexed in 120 ms, packages: #MWC=40".
            /// </summary>
            private void logSummary(int t0, Dictionary<string, int> packagecount)
            {
                double timeForLoad = Environment.TickCount - t0;
                StringBuilder sb = new StringBuilder();
                sb.Append(System.IO.Path.GetFileName(fn));
                sb.Append(" Indexed in ");
                sb.Append(timeForLoad.ToString());
                sb.Append(" ms,");
                sb.Append(" packages:");
                foreach (var p in packagecount.OrderBy(k => k.Key))
                {
                    sb.Append(" ");
                    sb.Append(p.Key);
                    sb.Append("=");
                    sb.Append(p.Value.ToString());
                }
                GlobalSingleton.LogMessage(sb.ToString());
            }

            /// <summary>
            /// Reads just enough of the datagram to learn its transducer, ping counter and fan
            /// index; the rest of the datagram is left unread here.
            /// </summary>
            private void onWatercolumn(KmwcdReader ri)
            {
                var bb = ri.readBytes(EMdgmMpartition_def.size() + EMdgmMbody_def.size());
                BitGrabber bg = new BitGrabber(bb, false);
                bg.skip(EMdgmMpartition_def.size());
                EMdgmMbody_def body = new EMdgmMbody_def(bg);
                // The byte count was sized to exactly the partition plus body structs, so the
                // grabber must be fully consumed.
                EUtil.Assert(bg.atEnd());

                // A head is created on demand and a ping is added to it right after, so every head
                // in heads holds at least one ping.
                Index.Head head = getHead(body.rxTransducerInd, true);

                DateTime t = ri.t;
                // Only the most recent ping of the head is matched, so chunks join a ping only
                // while they arrive back to back. Counters 5, 5, 6 give two pings, the first with
                // two chunks; 5, 6, 5 would give three pings.
                Index.PingInfo pingInfo = head.getPingInfo(body.pingCnt);
                if (pingInfo == null)
                {
                    pingInfo = new PingInfo(t, body.pingCnt);
                    head.pings.Add(pingInfo);
                }
                // The chunk remembers the span from this package's start to the next package's
                // start, which getImage later re-reads whole.
                pingInfo.Add(new Index.PingChunk(t, body.pingCnt, body.rxFanIndex, ri.packagepos, ri.nextpackageposition));
            }
            /// <summary>
            /// With no heads at all, each lookup returns null or a sentinel before getHead is
            /// asked.
            /// </summary>
            internal FanImage getImageNearestTime(int head, DateTime t)
            {
                if (heads.Count == 0) return null;
                return getHead(head).getNearestImage(t, fn);
            }
            internal FanImage getImageAtPingNumber(int head, int pingno)
            {
                if (heads.Count == 0) return null;
                return getHead(head).getImageAtPingNumber(pingno, fn);
            }
            internal FanImage getImageAtIndex(int head, int index)
            {
                if (heads.Count == 0) return null;
                return getHead(head).getImageAtIndex(index, fn);
            }
            internal DateTime getTimeAtIndex(int head, int index)
            {
                if (heads.Count == 0) return DateTime.MinValue;
                return getHead(head).getTimeAtIndex(index);
            }
            /// <summary>
            /// Linear search by transducer index. Without create it returns null for an unknown
            /// index.
            /// </summary>
            private Head getHead(int transducerIndex, bool create = false)
            {
                foreach (Head k in heads)
                {
                    if (k.transducerIndex == transducerIndex) return k;
                }
                if (!create) return null;
                Head h = new Head(transducerIndex);
                heads.Add(h);
                return h;
            }
            [System.Diagnostics.DebuggerDisplay("Head transducerIndex={transducerIndex} pings={pings.Count}")]
            class Head
            {
                public int transducerIndex;
                public List<PingInfo> pings = new List<PingInfo>();
                public Head(int transducerIndex)
                {
                    this.transducerIndex = transducerIndex;
                }

                /// <summary>
                /// Returns the last ping only if its counter equals pingno, otherwise null; see
                /// onWatercolumn for why this groups consecutive chunks.
                /// </summary>
                public PingInfo getPingInfo(ushort pingno)
                {
                    if (pings.Count > 0)
                    {
                        if (pings.Last().pingno == pingno)
                        {
                            return pings.Last();
                        }
                    }
                    return null;
                }

                /// <summary>
                /// Converts the time to a unix-time double so it can be compared with each ping's
                /// unixtime key. The binary search relies on pings having been appended in
                /// ascending time.
                /// </summary>
                internal FanImage getNearestImage(DateTime tt, string fn)
                {
                    if (pings.Count == 0) return null;
                    double t = tt.ToUnixTime();
                    PingInfo a = pings.BinarySearchForNearestObject(t, k => k.unixtime, false);
                    if (a == null) return null;
                    return a.getImage(fn);
                }
                /// <summary>
                /// Searches on the ping counter the same way, so the list must also be ascending in
                /// counter for the search to be meaningful.
                /// </summary>
                internal FanImage getImageAtPingNumber(int pingno, string fn)
                {
                    PingInfo a = pings.BinarySearchForNearestObject(pingno, k => k.pingno, false);
                    if (a == null) return null;
                    return a.getImage(fn);
                }
                /// <summary>
                /// Here index is a position in this head's ping list, not a ping counter;
                /// out-of-range positions give null.
                /// </summary>
                internal FanImage getImageAtIndex(int index, string fn)
                {
                    if (index < 0) return null;
                    if (index >= pings.Count) return null;
                    PingInfo a = pings[index];
                    if (a == null) return null;
                    return a.getImage(fn);
                }
                /// <summary>
                /// Returns DateTime.MinValue as the "no ping" result for an out-of-range position.
                /// </summary>
                internal DateTime getTimeAtIndex(int index)
                {
                    if (index < 0) return DateTime.MinValue;
                    if (index >= pings.Count) return DateTime.MinValue;
                    PingInfo a = pings[index];
                    if (a == null) return DateTime.MinValue;
                    return a.t;
                }
            }
            /// <summary>
            /// One ping of one head: its time and counter come from the first chunk seen. Every
            /// instance holds at least one chunk because onWatercolumn adds one right after
            /// creating it.
            /// </summary>
            [System.Diagnostics.DebuggerDisplay("PingInfo t={debugtime} pingno={pingno} beg={fileposbeg} end={fileposend} size={fileposend-fileposbeg}")]
            private class PingInfo
            {
                public DateTime t;
                public ushort pingno;
                private List<PingChunk> chunks = new List<PingChunk>();
                public string debugtime { get { return t.ToString("HH.mm.ss.fff"); } }
                /// <summary>
                /// Key used by getNearestImage's binary search.
                /// </summary>
                public double unixtime { get { return t.ToUnixTime(); } }
            
                public PingInfo(DateTime t, ushort pingno)
                {
                    this.t = t;
                    this.pingno = pingno;
                }

                public void Add(PingChunk c)
                {
                    chunks.Add(c);
                }

                /// <summary>
                /// Opens the file anew for each request and re-parses every chunk of the ping; only
                /// the last chunk's tx info and rx info survive the loop, while the beams of all
                /// chunks are gathered.
                /// </summary>
                internal FanImage getImage(string fn)
                {
                    string fileName = fn;
                    EMdgmMWCtxInfo_def wci = null;
                    EMdgmMWCrxInfo_def rxinfo = null;
                    RxData rxdata = null;
                    List<Rx> allBeams = new List<Rx>();
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    using (var reader = new BinaryReader(stream))
                    {
                        for (int i = 0; i < chunks.Count; i++)
                        {
                            // Each chunk is read back exactly over the span recorded while
                            // indexing.
                            reader.BaseStream.Seek(chunks[i].posbeg, SeekOrigin.Begin);
                            int desiredCount = chunks[i].length;

                            byte[] bytes = new byte[desiredCount];
                            reader.BaseStream.Read(bytes, 0, desiredCount);
                            BitGrabber bg = new BitGrabber(bytes, false);
                            bg.skip(20);
                            // The partition and body structs, and the tx data below, are parsed
                            // only to move the grabber forward; their values are discarded.
                            new EMdgmMpartition_def(bg);
                            new EMdgmMbody_def(bg);
                            wci = new EMdgmMWCtxInfo_def(bg);
                            new TxData(bg, wci);
                            rxinfo =                    new EMdgmMWCrxInfo_def(bg);
                            rxdata = new RxData(bg, rxinfo);
                            // Beams from every chunk of the ping are merged before layout, so a
                            // ping split across several datagrams renders as one fan.
                            allBeams.AddRange(rxdata.beams);
                            bg.getInt(); // cksum
                            bg.atEnd();
                        }
                    }
                    // Sorting by descending angle, then negating, makes the first beam the
                    // smallest negated angle, which lands in column 0.
                    List<Rx> beams = allBeams.OrderByDescending(k => k.beamPointAngReVertical_deg).ToList();
                    int w;
                    // Width is the beam count shifted by textureScale, e.g. 256 beams with
                    // textureScale 2 give 1024 columns.
                    w = beams.Count << ViewSettings.instance.textureScale;
                    int h = findHeight(beams);
                    float[] vals = new float[w*h];
                    // Both limits are negated angles, so minA <= maxA and columns run from the
                    // smallest to the largest negated angle.
                    float minA = -beams.Max(k=>k.beamPointAngReVertical_deg);
                    float maxA = -beams.Min(k => k.beamPointAngReVertical_deg);
                    int lastDest = -1;
                    for (int b = 0; b < beams.Count; b++)
                    {
                        float a = -beams[b].beamPointAngReVertical_deg;
                        // Maps the angle linearly onto columns 0..w-1. With w=1024, minA=-60 and
                        // maxA=60, a=0 gives Round(1023*60/120) = Round(511.5) = 512.
                        int destIndex = (int)Math.Round((w - 1) * (a - minA) / (maxA - minA));
                        // When two beams round to the same column, only the first one in sorted
                        // order is kept.
                        if (destIndex != lastDest)
                        {
                            // The texture is row-major with index x + w*y, so stepping destPos by
                            // w walks down one column, one sample per row.
                            int destPos = destIndex;
                            var samples = beams[b].sampleAmplitude05dB_p;
                            for (int i = 0; i < samples.Length; i++)
                            {
                                var val = samples[i];
                                vals[destPos] = val;
                                destPos += w;
                            }
                            // Beams shorter than the tallest beam are padded with NaN to the full
                            // height h.
                            for (int i = samples.Length; i < h; i++)
                            {
                                float val = float.NaN;
                                vals[destPos] = val;
                                destPos += w;
                            }
                            // Fills skipped columns row by row by linear blending between the
                            // previous and the current beam. With lastDest=3 and destIndex=6,
                            // columns 4 and 5 get a1 plus one third and two thirds of (a2-a1). The
                            // first beam lands in column 0, so the gap from lastDest=-1 is 1 and
                            // column -1 is never read.
                            if (destIndex - lastDest > 1 && ViewSettings.instance.interpolateMissingBeams)
                            {
                                destPos = 0;
                                for (int i = 0; i < h; i++)
                                {
                                    float a1 = vals[destPos + lastDest];
                                    float a2 = vals[destPos + destIndex];
                                    float n = destIndex - lastDest;
                                    for (int k = lastDest+1; k < destIndex; k++)
                                    {
                                        float m = (k - lastDest) / n;
                                        float f = (a2 - a1) * m + a1;
                                        vals[destPos + k] = f;
                                    }
                                    destPos += w;
                                }
                            }

                            lastDest = destIndex;
                        }
                    }

                    if (ViewSettings.instance.burnBottomDetection)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            // Maps the texture column back to a beam position in the sorted list
                            // by undoing the textureScale shift.
                            var bottomYpos = beams[x >> ViewSettings.instance.textureScale].detectedRangeInSamples;
                            int y;
                            // Marks rows 10 samples above, at, and 10 samples below the detected
                            // bottom with -128; rows outside 0..h-1 are skipped.
                            y = bottomYpos - 10;
                            if (0 <= y && y < h)
                            {
                                vals[x + w * y] = -128;
                            }

                            y = bottomYpos;
                            if (0 <= y && y < h)
                            {
                                vals[x + w * y] = -128;
                            }

                            y = bottomYpos + 10;
                            if (0 <= y && y < h)
                            {
                                vals[x + w * y] = -128;
                            }
                        }
                    }

                    // Range is one-way distance over h samples using the last chunk's rx info. For
                    // example, 1000 samples at 10000 Hz is 0.1 s, which at 1500 m/s is 75 m after
                    // halving for two-way travel.
                    double hz = rxinfo.sampleFreq_Hz;
                    double t = 1 / hz * h;
                    double range = rxinfo.soundVelocity_mPerSec * t / 2;
                    return new FanImage(vals, w, h, pingno, minA, maxA, range, this.t);
                }

                /// <summary>
                /// Tallest beam in samples, or 0 for an empty list.
                /// </summary>
                private static int findHeight(List<Rx> beams)
                {
                    int h = 0;
                    for (int a = 0; a < beams.Count; a++)
                    {
                        h = Math.Max(h, beams[a].sampleAmplitude05dB_p.Length);
                    }
                    return h;
                }
            }
            /// <summary>
            /// Byte span of one #MWC datagram that belongs to a ping, with the fan index it was
            /// tagged with.
            /// </summary>
            [System.Diagnostics.DebuggerDisplay("PingInfo t={debugtime} pingno={pingno} chunknumber={datagramnumber}")]
            private class PingChunk
            {
                public DateTime t;
                public ushort pingno;
                public ushort datagramnumber;
                public long posbeg;
                public long posend;
                public string debugtime { get { return t.ToString("HH.mm.ss.fff"); } }
                /// <summary>
                /// Span length cast to int, used as the size of the read buffer in getImage.
                /// </summary>
                public int length { get { return (int)(posend-posbeg); } }
                    
                public PingChunk(DateTime t, ushort pingno, ushort datagramnumber, long posbeg, long posend)
                {
                    this.t = t;
                    this.pingno = pingno;
                    this.datagramnumber = datagramnumber;
                    this.posbeg = posbeg;
                    this.posend = posend;
                }
            }

            /// <summary>
            /// True once at least one #MWC datagram has been indexed.
            /// </summary>
            internal bool isValid()
            {
                return heads.Count > 0;
            }
            /// <summary>
            /// Each head is reported with its transducer index as both id and name.
            /// </summary>
            internal List<HeadInfo> getHeadInfo()
            {
                List<HeadInfo> hi = new List<HeadInfo>();
                foreach (Head a in heads)
                {
                    HeadInfo h = new HeadInfo();
                    h.name = a.transducerIndex.ToString();
                    h.id = a.transducerIndex;
                    hi.Add(h);
                }
                return hi;
            }
            /// <summary>
            /// Every head has at least one ping, so First and Last are safe here. With no heads the
            /// result is the inverted range MaxValue..MinValue.
            /// </summary>
            public TimeRange getTimeRange()
            {
                DateTime a = DateTime.MaxValue;
                DateTime b = DateTime.MinValue;
                foreach (Head h in heads)
                {
                    var a1 = h.pings.First().t;
                    var b1 = h.pings.Last().t;
                    if (a1 < a) a = a1;
                    if (b1 > b) b = b1;
                }
                return new TimeRange(a, b);
            }
        }
    }
}
