/*
 * Builds water-column files byte by byte in a temp folder, drops each one through the test window
 * W with the load option answered, and reads the resulting node's fan images by reflection.
 * Datagram and Mwc each write one datagram of the two supported layouts. Wcd writes two pings,
 * told apart by their third beam's first sample (20 * ping). Fan images are fetched by head and
 * ping index on the UI thread through W.Do, and their public fields and getPixel are read through
 * Get and Call.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NaviModel;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB2
{
    // Job B15: a Kongsberg water-column file (.wcd, datagram 107) dropped as "Load water column data" becomes a water
    // column node whose provider indexes its pings per head and gives each ping's fan image (beams x samples).
    public class WaterColumnJobTests
    {
        /// <summary>One water-column datagram of head 7: 1500 m/s, 10 kHz sampling, the beams (30, 0, -30 degrees) with their samples.</summary>
        static void Datagram(BinaryWriter w, ushort ping, uint ms, sbyte[][] beams, byte start = 2)
        {
            // The body is built in memory first because its length has to be written in front of
            // it at the end.
            var m = new MemoryStream();
            var d = new BinaryWriter(m);
            d.Write(start); d.Write((byte)107);
            d.Write((ushort)2040); d.Write(20261213u); d.Write(ms); d.Write(ping); d.Write((ushort)7);
            d.Write((ushort)1); d.Write((ushort)1); d.Write((ushort)1); d.Write((ushort)beams.Length); d.Write((ushort)beams.Length);
            d.Write((ushort)15000); d.Write(1000000u); d.Write((short)0); d.Write((byte)0); d.Write((sbyte)0); d.Write((byte)0); d.Write(new byte[3]);
            d.Write((short)0); d.Write((ushort)30000); d.Write((byte)0); d.Write((byte)0); // one transmit sector
            for (int k = 0; k < beams.Length; k++)
            {
                d.Write((short)(3000 - 3000 * k)); d.Write((ushort)0); d.Write((ushort)beams[k].Length); d.Write((ushort)500); d.Write((byte)0); d.Write((byte)k);
                foreach (var s in beams[k]) d.Write(s);
            }
            // Pads with one byte when m.Length - 2 is even, so that with the three-byte trailer
            // the total length is always even. For example, a 101-byte body gets no pad and ends
            // at 104, while a 100-byte body gets a pad and also ends at 104.
            if ((m.Length - 2) % 2 == 0) d.Write((byte)0);
            d.Write((byte)3); d.Write((ushort)0);
            // Each datagram is preceded by its byte length, which counts the start byte and the
            // trailer.
            w.Write((int)m.Length);
            w.Write(m.ToArray());
        }

        static string Wcd(string path, byte start = 2)
        {
            using (var w = new BinaryWriter(File.Create(path)))
                for (ushort p = 1; p <= 2; p++)
                    Datagram(w, p, 3723004u + 1000u * (p - 1u), new[] { new sbyte[] { 1, 2, 3, 4 }, new sbyte[] { 11, 12, 13, 14 }, new sbyte[] { (sbyte)(20 * p), 22, 23 } }, start);
            return path;
        }

        /// <summary>
        /// Reads a public field by name through reflection; a wrong name gives a null FieldInfo and
        /// throws.
        /// </summary>
        static object Get(object o, string field) => o.GetType().GetField(field).GetValue(o);

        static ENMSelectable Dropped(string f)
        {
            // The load option is answered before the drop, and the new node is then polled for by
            // its type name and the dropped file's name.
            W.Answer("Load water column data");
            W.Drop(f);
            return W.Until(() => DM.getSelectables<ENMSelectable>().FirstOrDefault(s => s.GetType().Name == "NMWaterColumn" && s.EModel.Name == Path.GetFileName(f)));
        }

        [Fact]
        public void B15_ADroppedWcdFileGivesEachPingsFanImage()
        {
            var wc = Dropped(Wcd(Path.Combine(Dir(), "line1.wcd")));
            var t = W.Do(() => wc.getTimeRange());
            Assert.Equal(new DateTime(2026, 12, 13, 1, 2, 3, 4), t.t0);
            Assert.Equal(new DateTime(2026, 12, 13, 1, 2, 4, 4), t.t1);
            // Head 7 with ping index 1 selects the second ping, so beam 2's first sample is 20 * 2
            // = 40 in the pixel check below.
            var fan = W.Do(() => Call(wc, "getFanImageAtIndex", 7, 1));
            var image = Get(fan, "image");
            // The width is the 3 beams, the height is the longest beam's 4 samples, and the angle
            // span runs from the -30 degree beam to the +30 degree beam.
            Assert.Equal(new object[] { 3, 4, 2, -30.0, 30.0 }, new[] { Get(image, "w"), Get(image, "h"), Get(fan, "pingno"), Get(fan, "abeg"), Get(fan, "aend") });
            Assert.Equal(0.3, (double)Get(fan, "range_m"), 6); // 4 samples at 10 kHz, two way at 1500 m/s
            float Px(int x, int y) => (float)Call(fan, "getPixel", x, y);
            // Pixels are indexed as (beam, sample): (0,3) is beam 0's last sample, 4, and (1,1) is
            // beam 1's second sample, 12.
            Assert.Equal(new[] { 4f, 12f, 40f, 23f }, new[] { Px(0, 3), Px(1, 1), Px(2, 0), Px(2, 2) });
            Assert.True(float.IsNaN(Px(2, 3))); // the short beam ends a sample early
        }

        /// <summary>One KMALL water-column datagram (#MWC) of ping 1, head 0: fan `fan` of a ping split over two, 10 kHz, 1500 m/s, no tx sectors.</summary>
        static void Mwc(BinaryWriter w, byte fan, float[] angles, sbyte[][] beams)
        {
            var m = new MemoryStream();
            var d = new BinaryWriter(m);
            d.Write(System.Text.Encoding.ASCII.GetBytes("#MWC")); d.Write((byte)0); d.Write((byte)0); d.Write((short)0); d.Write(1797123723); d.Write(0);
            // Both datagrams declare the ping split into 2 parts, and fan + 1 numbers this one as
            // part 1 or part 2.
            d.Write((ushort)2); d.Write((ushort)(fan + 1)); // partition
            d.Write((ushort)12); d.Write((ushort)1); d.Write((byte)2); d.Write(fan); d.Write((byte)1); d.Write((byte)0); d.Write((byte)0); d.Write((byte)0); d.Write((byte)1); d.Write((byte)0);
            d.Write((ushort)12); d.Write((ushort)0); d.Write((ushort)16); d.Write((short)0); d.Write(0f); // tx info
            d.Write((ushort)16); d.Write((ushort)beams.Length); d.Write((byte)16); d.Write((byte)0); d.Write((byte)0); d.Write((sbyte)0); d.Write(10000f); d.Write(1500f);
            for (int k = 0; k < beams.Length; k++)
            {
                d.Write(angles[k]); d.Write((ushort)0); d.Write((ushort)0); d.Write((ushort)0); d.Write((ushort)beams[k].Length); d.Write(0f);
                foreach (var s in beams[k]) d.Write(s);
            }
            // The size counts the body plus the two 4-byte copies of itself written before and
            // after it.
            int size = (int)m.Length + 8;
            w.Write(size); w.Write(m.ToArray()); w.Write(size);
        }

        [Fact]
        public void B15_AKmwcdPingSplitOverTwoDatagramsGivesAllItsBeams()
        {
            string f = Path.Combine(Dir(), "line2.kmwcd");
            using (var w = new BinaryWriter(File.Create(f)))
            {
                // The first datagram carries the 30 and 0 degree beams and the second carries the
                // -30 degree beam; merged, they form the same three-beam fan as the other format,
                // with 20 as beam 2's first sample.
                Mwc(w, 0, new[] { 30f, 0f }, new[] { new sbyte[] { 1, 2, 3, 4 }, new sbyte[] { 11, 12, 13, 14 } });
                Mwc(w, 1, new[] { -30f }, new[] { new sbyte[] { 20, 22, 23 } });
            }
            var wc = Dropped(f);
            var fan = W.Do(() => Call(wc, "getFanImageAtIndex", 0, 0));
            Assert.NotNull(fan);
            var image = Get(fan, "image");
            Assert.Equal(new object[] { 3, 4, -30.0, 30.0 }, new[] { Get(image, "w"), Get(image, "h"), Get(fan, "abeg"), Get(fan, "aend") });
            float Px(int x, int y) => (float)Call(fan, "getPixel", x, y);
            Assert.Equal(new[] { 4f, 12f, 20f, 23f }, new[] { Px(0, 3), Px(1, 1), Px(2, 0), Px(2, 2) });
        }

        [Fact]
        public void B15_AWcdFileWithoutItsDatagramStartIsReportedAndGivesNoPings()
        {
            // Start byte 9 instead of 2 makes every datagram unreadable, so head 7 has no ping 0
            // and the reader's complaint has to appear in the log.
            var wc = Dropped(Wcd(Path.Combine(Dir(), "bad.wcd"), start: 9));
            Assert.Null(W.Do(() => Call(wc, "getFanImageAtIndex", 7, 0)));
            Assert.Contains("Package start identifier was no 0x02", W.Log());
        }
    }
}
