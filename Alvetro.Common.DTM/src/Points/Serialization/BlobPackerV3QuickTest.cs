/*
 * Round-trip checks for BlobPackerV3: each packs three records differing only in X (500, 501,
 * 502), checks the exact blob length, decodes it and compares with
 * DatabaseRecordUtilities.ListsAreSame, returning true only when both hold. The lengths follow
 * from the format: a 6-byte header plus an XYZ package of 8 header bytes and 3 × 24 coordinate
 * bytes give 86, and each optional package adds 8 bytes plus its per-point payload.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;

namespace Alvetro.Common.DTM.Points.Serialization
{
    public class BlobPackerV3QuickTest
    {
        public static bool blob_v3_no_attributes()
        {
            var attrInfo = new AttributesInfo();
            var pts = new List<DatabaseRecord>();

            pts.Add(new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, attrInfo), 0));
            pts.Add(new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, attrInfo), 0));
            pts.Add(new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, attrInfo), 0));

            var packer = new BlobPackerV3(attrInfo);
            var blob = packer.points2blob(pts, pts.Count);

            // 6 + 8 + 72 = 86, since with no attributes set only the XYZ package is written.
            bool correctSize = blob.Length == 86;

            var pts2 = packer.blob2points(blob, 0, 0);
            bool sameAsOrg = DatabaseRecordUtilities.ListsAreSame(pts, pts2);

            return correctSize && sameAsOrg;
        }

        public static bool blob_v3_flags()
        {
            var attrInfo = new AttributesInfo();
            var pts = new List<DatabaseRecord>();

            var p1 = new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p1.deleted = true;

            var p2 = new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p2.deleted = true;

            var p3 = new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p3.deleted = true;

            pts.Add(p1);
            pts.Add(p2);
            pts.Add(p3);

            var packer = new BlobPackerV3(attrInfo);
            var blob = packer.points2blob(pts, pts.Count);

            // Any deleted point triggers the flags package: 86 + 8 + 3 one-byte flags = 97.
            bool correctSize = blob.Length == 97;

            var pts2 = packer.blob2points(blob, 0, 0);
            bool sameAsOrg = DatabaseRecordUtilities.ListsAreSame(pts, pts2);

            return correctSize && sameAsOrg;
        }

        public static bool blob_v3_externalid()
        {
            var attrInfo = new AttributesInfo();
            var pts = new List<DatabaseRecord>();

            int externalid = 443322;
            // Splits 443322 into scan 27, the bits above 14, and beam 954, the low 14 bits, the
            // same split the reader applies.
            int scan = externalid >> 14;
            int beam = (int)(externalid & 0x3FFF);

            var p1 = new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p1.scanIndex = scan;
            p1.beamIndex = beam;

            var p2 = new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p2.scanIndex = scan;
            p2.beamIndex = beam;

            var p3 = new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p3.scanIndex = scan;
            p3.beamIndex = beam;

            pts.Add(p1);
            pts.Add(p2);
            pts.Add(p3);

            var packer = new BlobPackerV3(attrInfo);
            var blob = packer.points2blob(pts, pts.Count);

            // 86 + 8 + 3 × 4 = 106 with the external id package.
            bool correctSize = blob.Length == 106;

            var pts2 = packer.blob2points(blob, 0, 0);
            bool sameAsOrg = DatabaseRecordUtilities.ListsAreSame(pts, pts2);

            return correctSize && sameAsOrg;
        }

        public static bool blob_v3_backscatter()
        {
            var attrInfo = new AttributesInfo();
            var pts = new List<DatabaseRecord>();

            var p1 = new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p1.backscatter = 52;

            var p2 = new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p2.backscatter = 53;

            var p3 = new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p3.backscatter = 54;

            pts.Add(p1);
            pts.Add(p2);
            pts.Add(p3);

            var packer = new BlobPackerV3(attrInfo);
            var blob = packer.points2blob(pts, pts.Count);

            // 86 + 8 + 12 = 106 with the backscatter package.
            bool correctSize = blob.Length == 106;

            var pts2 = packer.blob2points(blob, 0, 0);
            bool sameAsOrg = DatabaseRecordUtilities.ListsAreSame(pts, pts2);

            return correctSize && sameAsOrg;
        }


        public static bool blob_v3_quality()
        {
            var attrInfo = new AttributesInfo();
            var pts = new List<DatabaseRecord>();

            var p1 = new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p1.quality = 62;

            var p2 = new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p2.quality = 63;

            var p3 = new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p3.quality = 64;

            pts.Add(p1);
            pts.Add(p2);
            pts.Add(p3);

            var packer = new BlobPackerV3(attrInfo);
            var blob = packer.points2blob(pts, pts.Count);

            // Same 106 as backscatter, since quality is also four bytes per point.
            bool correctSize = blob.Length == 106;

            var pts2 = packer.blob2points(blob, 0, 0);
            bool sameAsOrg = DatabaseRecordUtilities.ListsAreSame(pts, pts2);

            return correctSize && sameAsOrg;
        }


        public static bool blob_v3_flags_externalid_backscatter()
        {
            var attrInfo = new AttributesInfo();
            var pts = new List<DatabaseRecord>();

            int externalid = 5432;
            // 5432 is below 16384, so scan is 0 and beam is 5432.
            int scan = externalid >> 14;
            int beam = (int)(externalid & 0x3FFF);

            var p1 = new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p1.backscatter = 52;
            p1.deleted = true;
            p1.scanIndex = scan;
            p1.beamIndex = beam;

            var p2 = new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p2.backscatter = 53;
            p2.deleted = true;
            p2.scanIndex = scan;
            p2.beamIndex = beam;

            var p3 = new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p3.backscatter = 54;
            p3.deleted = true;
            p3.scanIndex = scan;
            p3.beamIndex = beam;

            pts.Add(p1);
            pts.Add(p2);
            pts.Add(p3);

            var packer = new BlobPackerV3(attrInfo);
            var blob = packer.points2blob(pts, pts.Count);

            // 86 + 11 for flags + 20 for external ids + 20 for backscatter = 137, with packages in
            // the writer's fixed order.
            bool correctSize = blob.Length == 137;

            var pts2 = packer.blob2points(blob, 0, 0);
            bool sameAsOrg = DatabaseRecordUtilities.ListsAreSame(pts, pts2);

            return correctSize && sameAsOrg;
        }
    }
}
