/*
 * Checks the blob packers that turn point lists into byte blobs and back. V2 picks between two
 * layouts by the spread of the points and writes a format code into byte 2. V3 also stores
 * attributes. A reader returns null for a format it does not know or for a blob too short for its
 * header, and reads a truncated blob up to the damage. AssertSame compares records in whole
 * centimetres along with their flags and scan and beam indices.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Points.Serialization;
using Xunit;

namespace Tests.DTM
{
    public class BlobPackerTests
    {
        // Attributes are per block: a point given one gives it to every point sharing the header.
        readonly AttributesInfo Header = new AttributesInfo();

        DatabaseRecord P(double e, double n, double depth)
        {
            return new DatabaseRecord(e, n, depth, new AttributesBuffer(1, Header), 0);
        }

        /// <summary>
        /// Coordinates are compared in whole centimetres, and each record read back must carry its
        /// list position as blobIndex.
        /// </summary>
        static void AssertSame(List<DatabaseRecord> a, List<DatabaseRecord> b)
        {
            Assert.Equal(a.Count, b.Count);
            for (int i = 0; i < a.Count; i++)
            {
                Assert.Equal(a[i].E_cm_asInteger, b[i].E_cm_asInteger);
                Assert.Equal(a[i].N_cm_asInteger, b[i].N_cm_asInteger);
                Assert.Equal(a[i].Depth_cm_asInteger, b[i].Depth_cm_asInteger);
                Assert.Equal(a[i].deleted, b[i].deleted);
                Assert.Equal(a[i].ne_filtered, b[i].ne_filtered);
                Assert.Equal(a[i].scanIndex, b[i].scanIndex);
                Assert.Equal(a[i].beamIndex, b[i].beamIndex);
                Assert.Equal(i, b[i].blobIndex);
            }
        }

        [Fact]
        public void V2PacksCloseAndSpreadPointsAndUnpacksThemEqual()
        {
            var packer = new BlobPackerV2(Header);
            // Span 20 cm: float offsets from a base point.
            var close = new List<DatabaseRecord> { P(500.0, 600.0, 20.5), P(500.1, 600.2, 21.25) };
            close[1].deleted = true;
            // Span 300 m: absolute doubles, with scan/beam ids.
            var spread = new List<DatabaseRecord> { P(100.0, 200.0, 5.0), P(400.0, 200.5, 6.0) };
            foreach (var p in close.Concat(spread)) { p.scanIndex = 40; p.beamIndex = 10184; }
            // One beam id differs, so the check covers values stored per point and not only a
            // value shared by all.
            spread[1].beamIndex = 7;

            // The count passed equals the list length, so every point is packed.
            byte[] closeBlob = packer.points2blob(close, close.Count);
            byte[] spreadBlob = packer.points2blob(spread, spread.Count);

            // Byte 2 holds the format code: 0 for the close set, 1 for the spread set.
            Assert.Equal(0, closeBlob[2]);
            Assert.Equal(1, spreadBlob[2]);
            // The last two arguments, 7 and 8, become the sourceID and blobID of every record read
            // back.
            AssertSame(close, packer.blob2points(closeBlob, 7, 8));
            var back = packer.blob2points(spreadBlob, 7, 8);
            AssertSame(spread, back);
            Assert.Equal(7, back[1].sourceID);
            Assert.Equal(8, back[1].blobID);
        }

        [Fact]
        public void V3PacksAttributesAndUnpacksThemEqual()
        {
            var packer = new BlobPackerV3(Header);
            var pts = new List<DatabaseRecord> { P(100.0, 200.0, 5.0), P(100.5, 210.0, 6.5), P(101.0, 220.0, 7.0) };
            pts[1].ne_filtered = true;
            // Backscatter is set on every point and then changed on the first, so each point's own
            // value must survive.
            foreach (var p in pts) { p.scanIndex = 27; p.beamIndex = 1210; p.backscatter = -20f; }
            pts[0].backscatter = -31.5f;

            var back = packer.blob2points(packer.points2blob(pts, pts.Count), 1, 2);

            AssertSame(pts, back);
            Assert.Equal(-31.5f, back[0].backscatter);
            // X is compared as a double here, beyond the centimetre check in AssertSame.
            Assert.Equal(pts[1].X, back[1].X);
        }

        [Fact]
        public void CorruptBlobsAreRefusedOrReadUpToTheDamage()
        {
            var pts = new List<DatabaseRecord> { P(100.0, 200.0, 5.0), P(100.5, 210.0, 6.5), P(101.0, 220.0, 7.0) };
            var v3 = new BlobPackerV3(Header);
            byte[] blob = v3.points2blob(pts, pts.Count);

            // A V3 blob is an unknown format to the V2 reader.
            Assert.Null(new BlobPackerV2(Header).blob2points(blob, 0, 0));
            // Unknown format code, and a blob too short for its header.
            byte[] badFormat = (byte[])blob.Clone();
            // 9 is not one of the codes the packer writes, so the reader must refuse the blob.
            badFormat[2] = 9;
            Assert.Null(v3.blob2points(badFormat, 0, 0));
            Assert.Null(v3.blob2points(new byte[] { 0 }, 0, 0));
            // Cut inside the last point: the points before the damage are still read.
            byte[] cut = new byte[blob.Length - 30];
            System.Array.Copy(blob, cut, cut.Length);
            // The reader still returns a list here, not null, holding only the points read before
            // the cut.
            var back = v3.blob2points(cut, 0, 0);
            Assert.True(back.Count < pts.Count);
            Assert.Equal(pts[0].Depth_cm_asInteger, back[0].Depth_cm_asInteger);
        }
    }
}
