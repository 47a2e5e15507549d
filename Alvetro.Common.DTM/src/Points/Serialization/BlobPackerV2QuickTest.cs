/*
 * Runs self-checks for BlobPackerV2. Each check builds a small point list, packs it and returns
 * true only if the blob has the expected byte length; the first check also unpacks the blob and
 * compares every field. The expected lengths follow the packer's layout rules with FLAGS + FORMAT
 * taken as 6 bytes. E values of 500, 501 and 502 m span more than 38 cm and so use 24-byte double
 * records, while 500.0, 500.1 and 500.2 m span 20 cm and use the float layout with its 12-byte
 * base point. Each optional field adds to every record: 4 bytes for an external ID and 1 byte for
 * the flags.
 */
using Alvetro.Common.BasicStructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Points.Serialization
{
    /// <summary>
    /// Each method stands alone and reports failure by returning false rather than throwing, so a
    /// caller must check the result.
    /// </summary>
    public class BlobPackerV2QuickTest
    {
        /// <summary>
        /// Round-trips two points 1 m apart in E, which is over the 38 cm float limit. The double
        /// layout is used with both extras: 6 + 2 × (24 + 4 + 1) = 64 bytes.
        /// </summary>
        public static bool aa()
        {
            var pts = new List<DatabaseRecord>();
            int neIndex = (665544);
            // 665544 splits into scanIndex 665544 >> 14 = 40 and beamIndex 665544 & 16383 = 10184,
            // the same split the packer uses.
            int scanIndex = neIndex >> 14;
            int beamIndex = neIndex & (0b0011_1111_1111_1111);
            var header = new AttributesInfo();
            var a = new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, ne_filtered = true,scanIndex=scanIndex,beamIndex=beamIndex };
            var b = new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, ne_filtered = true, scanIndex = scanIndex, beamIndex = beamIndex };
            pts.Add(a); pts.Add(b);

            var packer = new BlobPackerV2(header);
            var blob = packer.points2blob(pts, pts.Count);
            // 77 and 78 are arbitrary IDs that the loader must copy into sourceID and blobID on
            // every point.
            var pts_out = packer.blob2points(blob, 77, 78);

            bool blob_node = blob.Length==64;
            bool pts_out_count = pts_out.Count == 2;
            // Exact equality is expected because the double layout stores coordinates unchanged.
            // The float layout would instead return base point plus float offset.
            bool first_X = pts_out[0].X == pts[0].X;
            bool first_Y = pts_out[0].Y == pts[0].Y;
            bool first_Z = pts_out[0].Z == pts[0].Z;
            bool first_deleted = pts_out[0].deleted == pts[0].deleted;
            bool first_ne_filtered = pts_out[0].ne_filtered == pts[0].ne_filtered;
            bool first_scanIndex = pts_out[0].scanIndex == pts[0].scanIndex;
            bool first_beamIndex = pts_out[0].beamIndex == pts[0].beamIndex;
            // blobIndex must equal the point's position in the blob.
            bool first_blobIndex = pts_out[0].blobIndex == 0;
            bool first_sourceID = pts_out[0].sourceID == 77;
            bool first_blobID = pts_out[0].blobID == 78;

            bool second_X = pts_out[1].X == pts[1].X;
            bool second_Y = pts_out[1].Y == pts[1].Y;
            bool second_Z = pts_out[1].Z == pts[1].Z;
            bool second_deleted = pts_out[1].deleted == pts[1].deleted;
            bool second_ne_filtered = pts_out[1].ne_filtered == pts[1].ne_filtered;
            bool second_scanIndex = pts_out[1].scanIndex == pts[1].scanIndex;
            bool second_beamIndex = pts_out[1].beamIndex == pts[1].beamIndex;
            bool second_blobIndex = pts_out[1].blobIndex == 1;
            bool second_sourceID = pts_out[1].sourceID == 77;
            bool second_blobID = pts_out[1].blobID == 78;

            var xxx = blob_node && pts_out_count
                && first_X && first_Y && first_Z && first_deleted && first_ne_filtered && first_scanIndex && first_beamIndex && first_blobIndex && first_sourceID && first_blobID
                && second_X && second_Y && second_Z && second_deleted && second_ne_filtered && second_scanIndex && second_beamIndex && second_blobIndex && second_sourceID && second_blobID;

            return true & xxx;
        }
        /// <summary>
        /// Three points 1 m apart with flags and IDs take the double layout: 6 + 3 × 29 = 93 bytes.
        /// </summary>
        public static bool with_externalid_and_flags_expect_point_size_29()
        {
            var header = new AttributesInfo();
            var pts = new List<DatabaseRecord>();
            int neIndex = (665544);
            int scanIndex = neIndex >> 14;
            int beamIndex = neIndex & (0b0011_1111_1111_1111);
            var a = new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, ne_filtered = true,scanIndex=scanIndex,beamIndex=beamIndex };
            var b = new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, ne_filtered = true, scanIndex = scanIndex, beamIndex = beamIndex };
            var c = new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, ne_filtered = true, scanIndex = scanIndex, beamIndex = beamIndex };
            pts.Add(a); pts.Add(b); pts.Add(c);

            var e = new BlobPackerV2(header);
            var blob = e.points2blob(pts, pts.Count);

            bool t = blob.Length == 93;
            return true & t;
        }
        /// <summary>
        /// Flags are set but scanIndex and beamIndex are left alone, and the expected length
        /// assumes no ID field. Records are 24 + 1 = 25 bytes, so 6 + 75 = 81.
        /// </summary>
        public static bool no_externalid_expect_pointsize_25()
        {
            var header = new AttributesInfo();
            var pts = new List<DatabaseRecord>();
            var a = new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, ne_filtered = true };
            var b = new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, ne_filtered = true };
            var c = new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, ne_filtered = true };
            pts.Add(a); pts.Add(b); pts.Add(c);

            var packer = new BlobPackerV2(header);
            var blob = packer.points2blob(pts, pts.Count);

            bool t1 = blob.Length == 81;
            return true & t1;
        }
        /// <summary>
        /// With no flags and no IDs the records are bare 24-byte doubles: 6 + 72 = 78.
        /// </summary>
        public static bool no_externalid_no_flags_expect_pointsize_24()
        {
            var header = new AttributesInfo();
            var pts = new List<DatabaseRecord>();
            pts.Add(new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, header), 0));
            pts.Add(new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, header), 0));
            pts.Add(new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, header), 0));

            var packer = new BlobPackerV2(header);
            var blob = packer.points2blob(pts, pts.Count);

            bool size = blob.Length == 78;
            return true & size;
        }

        /// <summary>
        /// Same points and same expected 78 bytes as the previous check.
        /// </summary>
        public static bool blob_v2_no_attributes()
        {
            var header = new AttributesInfo();
            var pts = new List<DatabaseRecord>();
            pts.Add(new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, header),0));
            pts.Add(new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, header), 0));
            pts.Add(new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, header), 0));
            var packer = new BlobPackerV2(header);
            var blob = packer.points2blob(pts, pts.Count);
            bool t1 = blob.Length == 78;
            return true & t1;
        }
        /// <summary>
        /// Only deleted is set, which alone makes the packer add a flag byte to every record: 6 + 3
        /// × 25 = 81.
        /// </summary>
        public static bool blob_v2_flags()
        {
            var header = new AttributesInfo();
            var pts = new List<DatabaseRecord>();
            pts.Add(new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true });
            pts.Add(new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true });
            pts.Add(new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true });
            var packer = new BlobPackerV2(header);
            var blob=packer.points2blob(pts, pts.Count);
            bool t1 = blob.Length == 81;
            return true & t1;
        }
        /// <summary>
        /// IDs without flags give 28-byte records: 6 + 84 = 90. 443322 splits into scanIndex 27 and
        /// beamIndex 954.
        /// </summary>
        public static bool blob_v2_externalid()
        {
            var pts = new List<DatabaseRecord>();
            var header = new AttributesInfo();
            int neIndex = (443322);
            int scanIndex = neIndex >> 14;
            int beamIndex = neIndex & (0b0011_1111_1111_1111);
            pts.Add(new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, header),0) {scanIndex=scanIndex,beamIndex=beamIndex });
            pts.Add(new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, header), 0) { scanIndex = scanIndex, beamIndex = beamIndex });
            pts.Add(new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, header), 0) { scanIndex = scanIndex, beamIndex = beamIndex });
            var packer = new BlobPackerV2(header);
            var blob = packer.points2blob(pts, pts.Count);
            bool t1 = blob.Length == 90;
            return true & t1;
        }
        /// <summary>
        /// 5432 is below 16384, so scanIndex is 0 and beamIndex is 5432. The expected 93 bytes
        /// assumes the ID field is still written.
        /// </summary>
        public static bool blob_v2_flags_externalid_as_double()
        {
            var pts = new List<DatabaseRecord>();
            var header = new AttributesInfo();
            int neIndex = (5432);
            int scanIndex = neIndex >> 14;
            int beamIndex = neIndex & (0b0011_1111_1111_1111);
            pts.Add(new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, header), 0) { deleted=true, scanIndex = scanIndex, beamIndex = beamIndex });
            pts.Add(new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, header), 0) { deleted=true, scanIndex = scanIndex, beamIndex = beamIndex });
            pts.Add(new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, header), 0) { deleted=true, scanIndex = scanIndex, beamIndex = beamIndex });
            var packer = new BlobPackerV2(header);
            var blob = packer.points2blob(pts, pts.Count);
            bool t1 = blob.Length == 93;
            return true & t1;
        }
        
        /// <summary>
        /// E values from 500.0 to 500.2 m span 20 cm, within the 38 cm limit, so the float layout
        /// applies: 6 + 12 + 3 × 17 = 69 bytes.
        /// </summary>
        public static bool blob_v2_flags_externalid_as_float()
        {
            var pts = new List<DatabaseRecord>();
            var header = new AttributesInfo();
            int neIndex = (5432);
            int scanIndex = neIndex >> 14;
            int beamIndex = neIndex & (0b0011_1111_1111_1111);
            pts.Add(new DatabaseRecord(500.0, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, scanIndex = scanIndex, beamIndex = beamIndex });
            pts.Add(new DatabaseRecord(500.1, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, scanIndex = scanIndex, beamIndex = beamIndex });
            pts.Add(new DatabaseRecord(500.2, 600, 700, new AttributesBuffer(1, header), 0) { deleted = true, scanIndex = scanIndex, beamIndex = beamIndex });
            var packer = new BlobPackerV2(header);
            var blob = packer.points2blob(pts, pts.Count);
            bool t1 = blob.Length == 69;
            return true & t1;
        }

    }
}
